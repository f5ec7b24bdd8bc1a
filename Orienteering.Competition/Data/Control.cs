/*
 * A control point, set apart from other Object records only by its type.
 */
using System;

namespace Orienteering.Data
{
    public class Control : Object
    {
        public Control()
        {
        }

        public Control(double x, double y, int number, Stage stage)
            : base(x, y, number, stage)
        {
        }
    }
}

/*
 * A start point of a stage, told apart from other Object records only by its type.
 */
using System;

namespace Orienteering.Data
{
    public class Start : Object
    {
        public Start()
        {
        }

        public Start(double x, double y, int number, Stage stage)
            : base(x, y, number, stage)
        {
        }
    }
}

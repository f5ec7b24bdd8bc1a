/*
 * Base record for the points of a stage: map coordinates X and Y, a number and the owning stage.
 * Start, Control and Finish inherit it. Save only registers the point, while Stage.AddObject
 * checks numbers first.
 */
using System;

namespace Orienteering.Data
{
    public class Object
    {
        public Object()
        {
        }

        public Object(double x, double y, int number, Stage stage)
        {
            X = x;
            Y = y;
            Number = number;
            Stage = stage;
        }

        #region Get/Set

        public double X { get; set; }

        public double Y { get; set; }

        public int Number { get; set; }

        public Stage Stage { get; set; }

        #endregion Get/Set

        public void Save(DataBase dataBase)
        {
            DataBase.Join(dataBase.Objects, this);
        }
    }
}

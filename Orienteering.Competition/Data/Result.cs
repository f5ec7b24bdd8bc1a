/*
 * One runner's result in a category, with start and finish times and a ResultType. The stage is
 * reached through Category.Course.Stage, and Save joins the result to the database once.
 */
using System;
using Orienteering.Standard;

namespace Orienteering.Data
{
    public class Result
    {
        #region Get/Set

        public Runner Runner { get; set; }

        public Category Category { get; set; }

        public DateTime Start { get; set; }

        public DateTime Finish { get; set; }

        public ResultType ResultType { get; set; }

        #endregion Get/Set

        public void Save(DataBase dataBase)
        {
            DataBase.Join(dataBase.Results, this);
        }
    }
}

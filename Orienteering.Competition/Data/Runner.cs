/*
 * A runner with a name, registration number and club. Like the other records, it is saved into the
 * shared DataBase and finds its results by scanning the result list for itself. Its result on a
 * stage is reached through the result's category and course.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Orienteering.Data
{
    public class Runner
    {
        #region Get/Set

        public string Name { get; set; }

        public int RegNumber { get; set; }

        public Club Club { get; set; }

        #endregion Get/Set

        public void Save(DataBase dataBase)
        {
            DataBase.Join(dataBase.Runners, this);
        }

        public void Delete(DataBase dataBase)
        {
            // Removing the runner's results first leaves no result pointing at a runner that is no
            // longer listed.
            dataBase.Results.RemoveAll(result => result.Runner == this);
            dataBase.Runners.Remove(this);
        }

        public List<Result> Results(DataBase dataBase)
        {
            return dataBase.Results.Where(result => result.Runner == this).ToList();
        }

        public Result Result(Stage stage, DataBase dataBase)
        {
            // Returns the first of this runner's results whose category's course lies on that
            // stage, or throws DoesntExist.
            return DataBase.Find(Results(dataBase), result => result.Category.Course.Stage == stage);
        }
    }
}

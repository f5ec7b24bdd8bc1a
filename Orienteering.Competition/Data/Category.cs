/*
 * A category ties a name to a course and holds FirstTime and Interval. It registers itself in a
 * DataBase through Save. It finds its results by scanning the database's result list for records
 * that point at this very instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Orienteering.Data
{
    public class Category
    {
        public Category()
        {
        }

        public Category(string name, Course course)
        {
            Name = name;
            Course = course;
        }

        #region Get/Set

        public string Name { get; set; }

        public Course Course { get; set; }

        public int FirstTime { get; set; }

        public int Interval { get; set; }

        #endregion Get/Set

        public void Save(DataBase dataBase)
        {
            DataBase.Join(dataBase.Categories, this);
        }

        public void Delete(DataBase dataBase)
        {
            // Results go first, so none is left pointing at a category that the database no longer
            // lists.
            dataBase.Results.RemoveAll(result => result.Category == this);
            dataBase.Categories.Remove(this);
        }

        public List<Result> Results(DataBase dataBase)
        {
            return dataBase.Results.Where(result => result.Category == this).ToList();
        }
    }
}

/*
 * A named course of one stage that keeps its own ordered list of points, apart from the database's
 * object list. Save registers only the course itself. Categories are found by scanning the
 * database for ones whose Course is this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Orienteering.Data
{
    public class Course
    {
        private List<Object> objects = new List<Object>();

        public Course()
        {
        }

        public Course(string name, Stage stage)
        {
            Name = name;
            Stage = stage;
        }

        #region Get/Set

        public string Name { get; set; }

        public Stage Stage { get; set; }

        public List<Object> Objects
        {
            get { return objects; }
        }

        #endregion Get/Set

        /// <summary>
        /// Appends in call order, which becomes the order of the course; repeats are kept, so one
        /// point may appear twice.
        /// </summary>
        public void AddObject(Object obj)
        {
            objects.Add(obj);
        }

        public void Save(DataBase dataBase)
        {
            DataBase.Join(dataBase.Courses, this);
        }

        public List<Category> Categories(DataBase dataBase)
        {
            return dataBase.Categories.Where(category => category.Course == this).ToList();
        }

        public Category Category(string name, DataBase dataBase)
        {
            return DataBase.Find(Categories(dataBase), category => category.Name == name);
        }
    }
}

/*
 * A stage of a competition, from which its points, courses and categories are queried. It stores
 * none of them: each query filters the shared DataBase lists by reference back to this stage.
 * Objects and courses are matched directly, and categories and results through Course.Stage.
 * AddObject and AddCourse set that back reference before saving. The Take lookups build on the
 * Contains lists and DataBase.Find, throwing DoesntExist when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Orienteering.Standard;

namespace Orienteering.Data
{
    public class Stage
    {
        public Stage()
        {
        }

        public Stage(int number, string organizer, Competition competition)
        {
            Number = number;
            Organizer = organizer;
            Competition = competition;
        }

        #region Get/Set

        public int Number { get; set; }

        public string Organizer { get; set; }

        public string MapPath { get; set; }

        public DateTime StartTime { get; set; }

        public Competition Competition { get; set; }

        #endregion Get/Set

        public void Save(DataBase dataBase)
        {
            DataBase.Join(dataBase.Stages, this);
        }

        public void AddObject(Object obj, DataBase dataBase)
        {
            // A number is unique within each exact runtime type on this stage: start 1 and finish
            // 1 can coexist, but a second control 31 throws AlreadyExists.
            if (Objects(dataBase).Any(other => other.GetType() == obj.GetType() && other.Number == obj.Number))
                throw new AlreadyExists();
            // Setting Stage before Save is what makes the point appear in Objects for this stage;
            // a point built for another stage is moved here.
            obj.Stage = this;
            obj.Save(dataBase);
        }

        public void AddCourse(Course course, DataBase dataBase)
        {
            // Course names are not checked, so Course(name) returns the first of any duplicates.
            course.Stage = this;
            course.Save(dataBase);
        }

        #region Contains

        public List<Object> Objects(DataBase dataBase)
        {
            return dataBase.Objects.Where(obj => obj.Stage == this).ToList();
        }

        /// <summary>
        /// Keeps the order in which points were saved.
        /// </summary>
        public List<Start> Starts(DataBase dataBase)
        {
            return Objects(dataBase).OfType<Start>().ToList();
        }

        public List<Control> Controls(DataBase dataBase)
        {
            return Objects(dataBase).OfType<Control>().ToList();
        }

        public List<Finish> Finishes(DataBase dataBase)
        {
            return Objects(dataBase).OfType<Finish>().ToList();
        }

        public List<Course> Courses(DataBase dataBase)
        {
            return dataBase.Courses.Where(course => course.Stage == this).ToList();
        }

        public List<Category> Categories(DataBase dataBase)
        {
            // A category belongs to a stage only through its course.
            return dataBase.Categories.Where(category => category.Course.Stage == this).ToList();
        }

        #endregion Contains

        #region Take

        public Start Start(int number, DataBase dataBase)
        {
            return DataBase.Find(Starts(dataBase), start => start.Number == number);
        }

        public Control Control(int number, DataBase dataBase)
        {
            return DataBase.Find(Controls(dataBase), control => control.Number == number);
        }

        public Finish Finish(int number, DataBase dataBase)
        {
            return DataBase.Find(Finishes(dataBase), finish => finish.Number == number);
        }

        public Course Course(string name, DataBase dataBase)
        {
            return DataBase.Find(Courses(dataBase), course => course.Name == name);
        }

        public Category Category(string name, DataBase dataBase)
        {
            return DataBase.Find(Categories(dataBase), category => category.Name == name);
        }

        public Result Result(string name, DataBase dataBase)
        {
            // Searches every result and matches the runner by name, so two runners with the same
            // name resolve to whichever result was saved first.
            return DataBase.Find(dataBase.Results,
                result => result.Runner.Name == name && result.Category.Course.Stage == this);
        }

        #endregion Take
    }
}

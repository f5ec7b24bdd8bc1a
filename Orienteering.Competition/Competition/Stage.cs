/*
 * Represents one stage of a competition: its number, organizer, map path and start time, the
 * start, control and finish objects placed on it, and its courses. Creation goes through SaveNew,
 * which refuses a stage number already used in the competition. The XML constructor restores a
 * stage from the element Xml writes: attributes first, then the stage is stored, then its objects,
 * then its courses. Lookup methods wrap data-layer records in new objects on each call, and
 * StartList and Results write per-category tables of tr and td rows to a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Orienteering.Data;
using System.Xml;
using Orienteering.Standard;

namespace Orienteering.Competition
{
    public class Stage
    {
        /// <summary>
        /// Backing record; each getter and lookup reads through it, and changes reach storage only
        /// through Save or the Add methods.
        /// </summary>
        internal Data.Stage data;

        /// <summary>
        /// Stores the new stage right away; throws AlreadyExists when the competition already has a
        /// stage with this number.
        /// </summary>
        public Stage(int num, string organiz, Competition comp, DataBase dataBase)
        {
            data = new Data.Stage(num, organiz, comp.data);
            SaveNew(dataBase);
        }

        /// <summary>
        /// The competition is linked before the attribute loop because SaveNew looks up the number
        /// within it, and SaveNew runs only after the number has been read.
        /// </summary>
        public Stage(XmlNode xml, Competition comp, DataBase dataBase)
        {
            data = new Data.Stage();
            this.Competition = comp;

            foreach (XmlAttribute att in xml.Attributes)
            {
                if (att.Name == "number")
                    Number = Convert.ToInt32(att.Value);
                if (att.Name == "organizer")
                    Organizer = att.Value;
                if (att.Name == "mapPath")
                    MapPath = att.Value;
                if (att.Name == "startTime")
                    StartTime = Convert.ToDateTime(att.Value);
            }
            SaveNew(dataBase);

            // Objects from every objects element are added in a first pass over the children, so
            // all are stored before any course is read, whatever order the elements appear in.
            foreach (XmlNode node in xml.ChildNodes)
            {
                if (node.Name == "objects")
                {
                    foreach (XmlNode objNode in node.ChildNodes)
                    {
                        if (objNode.Name == "start")
                            AddObject(new Start(objNode, this), dataBase);
                        if (objNode.Name == "control")
                            AddObject(new Control(objNode, this), dataBase);
                        if (objNode.Name == "finish")
                            AddObject(new Finish(objNode, this), dataBase);
                    }
                }
            }

            // Courses are built in a second pass; each Course constructor receives this stage and
            // the database, and the created object is not kept here.
            foreach (XmlNode node in xml.ChildNodes)
            {
                if (node.Name == "courses")
                {
                    foreach (XmlNode couNode in node.ChildNodes)
                    {
                        if (couNode.Name == "course")
                            new Course(couNode, this, dataBase);
                    }
                }
            }
        }

        public Stage(Data.Stage _data)
        {
            data = _data;
        }

        #region Get/Set

        public DateTime StartTime
        {
            get { return data.StartTime; }
            set { data.StartTime = value; }
        }

        public string MapPath
        {
            get { return data.MapPath; }
            set { data.MapPath = value; }
        }

        public int Number
        {
            get { return data.Number; }
            set { data.Number = value; }
        }

        public string Organizer
        {
            get { return data.Organizer; }
            set { data.Organizer = value; }
        }

        /// <summary>
        /// Each read wraps the linked record in a new Competition.
        /// </summary>
        public Competition Competition
        {
            get { return new Competition(data.Competition); }
            set { data.Competition = value.data; }
        }

        /// <summary>
        /// Uses the lookup as an existence test: if a stage with this number is found,
        /// AlreadyExists is thrown. Only when the lookup throws DoesntExist is the record saved.
        /// AlreadyExists and any other exception from the lookup pass through to the caller.
        /// </summary>
        private void SaveNew(DataBase dataBase)
        {
            try
            {
                Competition.Stage(Number, dataBase);
                throw new Standard.AlreadyExists();
            }
            catch (Standard.DoesntExist)
            {
                Save(dataBase);
            }
        }

        #endregion Get/Set

        public void Save(DataBase dataBase)
        {
            data.Save(dataBase.data);
        }

        public void AddCourse(Course course, DataBase dataBase)
        {
            data.AddCourse(course.data, dataBase.data);
        }

        public void AddObject(Object obj, DataBase dataBase)
        {
            data.AddObject(obj.data, dataBase.data);
        }

        #region Contains

        /// <summary>
        /// Rebuilds each stored object as its concrete wrapper by testing the record type. Records
        /// that are none of Start, Control or Finish are left out of the list.
        /// </summary>
        public List<Object> Objects(DataBase dataBase)
        {
            List<Object> result = new List<Object>();
            foreach (Data.Object dataObj in data.Objects(dataBase.data))
            {
                if (dataObj is Data.Start)
                    result.Add(new Start(dataObj as Data.Start));
                if (dataObj is Data.Control)
                    result.Add(new Control(dataObj as Data.Control));
                if (dataObj is Data.Finish)
                    result.Add(new Finish(dataObj as Data.Finish));
            }
            return result;
        }

        public List<Course> Courses(DataBase dataBase)
        {
            List<Course> result = new List<Course>();
            foreach (Data.Course course in data.Courses(dataBase.data))
                result.Add(new Course(course));
            return result;
        }

        public List<Start> Starts(DataBase dataBase)
        {
            List<Start> results = new List<Start>();
            foreach (Data.Start start in data.Starts(dataBase.data))
                results.Add(new Start(start));
            return results;
        }

        public List<Finish> Finishes(DataBase dataBase)
        {
            List<Finish> results = new List<Finish>();
            foreach (Data.Finish finish in data.Finishes(dataBase.data))
                results.Add(new Finish(finish));
            return results;
        }

        public List<Control> Controls(DataBase dataBase)
        {
            List<Control> results = new List<Control>();
            foreach (Data.Control control in data.Controls(dataBase.data))
                results.Add(new Control(control));
            return results;
        }

        public List<Category> Categories(DataBase dataBase)
        {
            List<Category> result = new List<Category>();
            foreach (Data.Category cat in data.Categories(dataBase.data))
                result.Add(new Category(cat));
            return result;
        }

        #endregion Contains

        #region Take

        /// <summary>
        /// Each lookup in this region delegates to the data layer by name or number and wraps the
        /// record it returns in a new object.
        /// </summary>
        public Category Category(string name, DataBase dataBase)
        {
            return new Category(data.Category(name, dataBase.data));
        }

        public Course Course(string name, DataBase dataBase)
        {
            return new Course(data.Course(name, dataBase.data));
        }

        public Start Start(int num, DataBase dataBase)
        {
            return new Start(data.Start(num, dataBase.data));
        }

        public Control Control(int num, DataBase dataBase)
        {
            return new Control(data.Control(num, dataBase.data));            
        }

        public Finish Finish(int num, DataBase dataBase)
        {
            return new Finish(data.Finish(num, dataBase.data));
        }

        public Result Result(string name, DataBase dataBase)
        {
            return new Result(data.Result(name, dataBase.data));
        }

        #endregion Take

        #region XML

        /// <summary>
        /// Writes attributes, then objects, then courses, the order the XML constructor reads them.
        /// The start time is written in the current culture's format, and the constructor parses it
        /// back the same way.
        /// </summary>
        public XmlNode Xml(XmlDocument xml, DataBase dataBase)
        {
            XmlNode stage = xml.CreateNode(XmlNodeType.Element, "stage", "");
            XmlAttribute number = (XmlAttribute)xml.CreateNode(XmlNodeType.Attribute, "number", "");
            number.Value = Number.ToString();
            stage.Attributes.Append(number);

            XmlAttribute organizer = (XmlAttribute)xml.CreateNode(XmlNodeType.Attribute, "organizer", "");
            organizer.Value = Organizer;
            stage.Attributes.Append(organizer);

            XmlAttribute mapPath = (XmlAttribute)xml.CreateNode(XmlNodeType.Attribute, "mapPath", "");
            mapPath.Value = MapPath;
            stage.Attributes.Append(mapPath);

            XmlAttribute startTime = (XmlAttribute)xml.CreateNode(XmlNodeType.Attribute, "startTime", "");
            startTime.Value = Convert.ToString(StartTime);
            stage.Attributes.Append(startTime);

            XmlNode objects = xml.CreateNode(XmlNodeType.Element, "objects", "");
            foreach (Object obj in Objects(dataBase))
                objects.AppendChild(obj.Xml(xml));
            stage.AppendChild(objects);

            XmlNode courses = xml.CreateNode(XmlNodeType.Element, "courses", "");
            foreach (Course course in Courses(dataBase))
                courses.AppendChild(course.Xml(xml, dataBase));
            stage.AppendChild(courses);

            return stage;
        }

        /// <summary>
        /// Builds a document with a table root and one child per category from Category.StartList,
        /// then writes it to path. File.Create replaces any existing file, and the output is
        /// indented UTF-8 with an XML declaration.
        /// </summary>
        public void StartList(String path, DataBase dataBase)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode table = doc.CreateNode(XmlNodeType.Element, "table", "");
            doc.AppendChild(table);

            foreach (Category category in Categories(dataBase))
                table.AppendChild(category.StartList(doc, dataBase));

            System.IO.FileStream stream = System.IO.File.Create(path);
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = false;
            settings.Encoding = System.Text.Encoding.UTF8;
            System.Xml.XmlWriter write = XmlWriter.Create(stream, settings);
            doc.WriteTo(write);
            // The writer is flushed before the stream is closed so that its buffered content
            // reaches the file.
            write.Flush();
            stream.Close();
        }

        /// <summary>
        /// Works like StartList, but each category contributes its results table from
        /// Category.Results.
        /// </summary>
        public void Results(String path, DataBase dataBase)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode table = doc.CreateNode(XmlNodeType.Element, "table", "");
            doc.AppendChild(table);

            foreach (Category category in Categories(dataBase))
                table.AppendChild(category.Results(doc, dataBase));

            System.IO.FileStream stream = System.IO.File.Create(path);
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = false;
            settings.Encoding = System.Text.Encoding.UTF8;
            System.Xml.XmlWriter write = XmlWriter.Create(stream, settings);
            doc.WriteTo(write);
            write.Flush();
            stream.Close();
        }

        #endregion XML
    }
}

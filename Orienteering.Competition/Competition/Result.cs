/*
 * Wraps a stored result record that ties one runner to a category, with start and finish times and
 * an outcome. Every property reads or writes the wrapped record, and the relation getters build a
 * fresh wrapper around the linked record on each call. A result comes from code, from a stored
 * record, or from a result element written by Xml; the first and last of these save themselves
 * right away. Xml emits the attributes the XML constructor reads back, while StartTime and
 * ResultXml each render one table row for the listings built elsewhere.
 */
using System;
using System.Linq;
using Orienteering.Data;
using System.Data.SqlClient;
using System.Xml;

namespace Orienteering.Competition
{
    public class Result
    {
        /// <summary>
        /// Backing record shared with the data layer; properties change it in memory, and changes
        /// reach storage only through Save.
        /// </summary>
        internal Data.Result data;

        public Result()
        {
            data = new Data.Result();
        }

        /// <summary>
        /// Builds a result with no outcome for a runner and stores it immediately. The category is
        /// optional because its setter dereferences the value and would throw on null.
        /// </summary>
        public Result(Category category, Runner runner, DataBase dataBase)
        {
            data = new Data.Result();
            if (category != null)
                this.Category = category;
            Runner = runner;
            ResultType = Standard.ResultType.None;
            Save(dataBase);
        }

        public Result(Data.Result _data)
        {
            data = _data;
        }

        /// <summary>
        /// Rebuilds a result from a result element and saves it. The first pass reads times,
        /// outcome and the stage number, and the stage is found through the runner's club and
        /// competition. Times are parsed with the current culture, the same format Xml writes them
        /// in.
        /// </summary>
        public Result(XmlNode xml, Runner runner, DataBase dataBase)
        {
            data = new Data.Result();
            Stage stage = null;

            foreach (XmlAttribute att in xml.Attributes)
            {
                if (att.Name == "start")
                    Start = Convert.ToDateTime(att.Value);
                if (att.Name == "finish")
                    Finish = Convert.ToDateTime(att.Value);
                if (att.Name == "stage")
                    stage = runner.Club.Competition.Stage(Convert.ToInt32(att.Value), dataBase);
                // Only Disq, None and Ok are recognized; any other text leaves the outcome as the
                // new record had it.
                if (att.Name == "resultType")
                    switch (att.Value)
                    {
                        case "Disq":
                            ResultType = Standard.ResultType.Disq;
                            break;
                        case "None":
                            ResultType = Standard.ResultType.None;
                            break;
                        case "Ok" :
                            ResultType = Standard.ResultType.Ok;
                            break;
                    }
            }
            Runner = runner;
            // A second pass is needed because attribute order is free: the category is looked up
            // by name inside the stage, which must already be known from the first pass.
            foreach (XmlAttribute att in xml.Attributes)
            {
                if (att.Name == "category")
                    Category = stage.Category(att.Value, dataBase);
            }
            Save(dataBase);
        }

        #region Get/Set

        /// <summary>
        /// Each read wraps the linked record in a new Runner, so two reads return distinct objects
        /// over the same data.
        /// </summary>
        public Runner Runner
        {
            get { return new Runner(data.Runner); }
            set { data.Runner = value.data; }
        }

        public Category Category
        {
            get { return new Category(data.Category); }
            set { data.Category = value.data; }
        }

        public DateTime Start
        {
            get { return data.Start; }
            set { data.Start = value; }
        }

        public DateTime Finish
        {
            get { return data.Finish; }
            set { data.Finish = value; }
        }

        public Standard.ResultType ResultType
        {
            get { return data.ResultType; }
            set { data.ResultType = value; }
        }

        #endregion Get/Set

        #region XML

        public XmlNode Xml(XmlDocument xml)
        {
            // Writes the attribute set the XML constructor reads back. The stage number is reached
            // through category, course and stage, so the category must be linked to a course.
            XmlNode result = xml.CreateNode(XmlNodeType.Element, "result", "");
            XmlAttribute category = (XmlAttribute)xml.CreateNode(XmlNodeType.Attribute, "category", "");
            category.Value = Category.Name;
            result.Attributes.Append(category);

            XmlAttribute stage = (XmlAttribute)xml.CreateNode(XmlNodeType.Attribute, "stage", "");
            stage.Value = Category.Course.Stage.Number.ToString();
            result.Attributes.Append(stage);

            XmlAttribute start = (XmlAttribute)xml.CreateNode(XmlNodeType.Attribute, "start", "");
            start.Value = Convert.ToString(Start);
            result.Attributes.Append(start);

            XmlAttribute finish = (XmlAttribute)xml.CreateNode(XmlNodeType.Attribute, "finish", "");
            finish.Value = Convert.ToString(Finish);
            result.Attributes.Append(finish);

            XmlAttribute resultType = (XmlAttribute)xml.CreateNode(XmlNodeType.Attribute, "resultType", "");
            // Writes enum names such as Ok or Disq, which the constructor's switch matches.
            resultType.Value = Convert.ToString(ResultType);
            result.Attributes.Append(resultType);

            return result;
        }

        public XmlNode StartTime(XmlDocument xml, int rank)
        {
            XmlNode line = xml.CreateNode(XmlNodeType.Element, "tr", "");

            XmlNode rankCell = xml.CreateNode(XmlNodeType.Element, "td", "");
            rankCell.InnerText = rank.ToString() + ".";
            line.AppendChild(rankCell);

            XmlNode name = xml.CreateNode(XmlNodeType.Element, "td", "");
            name.InnerText = Runner.Name;
            line.AppendChild(name);

            XmlNode timeCell = xml.CreateNode(XmlNodeType.Element, "td", "");
            // Offset from the stage's start time; for example, a stage start of 10:00:00 and a
            // runner start of 10:12:30 give 00:12:30.
            timeCell.InnerText = (Start - Category.Course.Stage.StartTime).ToString();
            line.AppendChild(timeCell);

            return line;            
        }

        public XmlNode ResultXml(XmlDocument xml, int rank)
        {
            XmlNode line = xml.CreateNode(XmlNodeType.Element, "tr", "");

            XmlNode rankCell = xml.CreateNode(XmlNodeType.Element, "td", "");

            // A rank of zero or less leaves the cell empty, for runners listed without a place.
            if(rank > 0)
                rankCell.InnerText = rank.ToString() + ".";
            else
                rankCell.InnerText = "";
            line.AppendChild(rankCell);

            XmlNode name = xml.CreateNode(XmlNodeType.Element, "td", "");
            name.InnerText = Runner.Name;
            line.AppendChild(name);

            XmlNode result = xml.CreateNode(XmlNodeType.Element, "td", "");
            // Running time is shown only for Ok; for example, a start of 10:12:30 and a finish of
            // 10:58:00 give 00:45:30. Disq shows DISQ, and None leaves the cell empty.
            if (ResultType == Standard.ResultType.Ok)            
                result.InnerText = (Finish - Start).ToString();                         
            else if (ResultType == Standard.ResultType.Disq)
                result.InnerText = "DISQ";
            line.AppendChild(result);

            return line;
        }

        #endregion XML

        /// <summary>
        /// Persists the backing record through the data layer's own database object.
        /// </summary>
        public void Save(DataBase dataBase)
        {
            data.Save(dataBase.data);
        }
    }
}

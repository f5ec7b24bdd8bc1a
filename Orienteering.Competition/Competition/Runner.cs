/*
 * Wraps a stored runner record that belongs to a club and holds a name and a registration number.
 * Properties read and write the record, while Results and Result reach the runner's results
 * through the data layer, one per stage. The XML constructor rebuilds a runner and its nested
 * results from the element that Xml writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Orienteering.Data;
using Orienteering.Standard;
using System.Data.SqlClient;
using System.Xml;

namespace Orienteering.Competition
{
    public class Runner
    {
        /// <summary>
        /// Backing record; the Club getter wraps its linked club in a new object on every read.
        /// </summary>
        internal Data.Runner data;

        public Runner(Club club)
        {
            data = new Data.Runner();
            this.Club = club;
        }

        public Runner(Data.Runner data)
        {
            this.data = data;
        }

        /// <summary>
        /// Reads the name and regNumber attributes, stores the runner, then builds each nested
        /// result element. Saving comes first so that each result, which links to this runner and
        /// saves itself, refers to a runner already stored. The Result objects are not kept; they
        /// live only in storage.
        /// </summary>
        public Runner(XmlNode xml, Club club, DataBase dataBase)
        {
            data = new Data.Runner();
            this.Club = club;
            foreach (XmlAttribute att in xml.Attributes)
            {
                if (att.Name == "name")
                    Name = att.Value;
                if (att.Name == "regNumber")
                    RegNumber = Convert.ToInt32(att.Value);
            }
            Save(dataBase);            

            // Child elements other than result are skipped.
            foreach (XmlNode node in xml.ChildNodes)
            {
                if (node.Name == "result")
                    new Result(node, this, dataBase);
            } 
        }

        #region Get/Set

        public string Name
        {
            get { return data.Name; }
            set { data.Name = value; }
        }

        public int RegNumber
        {
            get { return data.RegNumber; }
            set { data.RegNumber = value; }
        }

        public Club Club
        {
            get { return new Club(data.Club); }
            set { data.Club = value.data; }
        }

        #endregion Get/Set

        public void Save(DataBase dataBase)
        {
            data.Save(dataBase.data);
        }

        public void Delete(DataBase dataBase)
        {
            data.Delete(dataBase.data);
        }

        /// <summary>
        /// Wraps each stored result of this runner in a new Result.
        /// </summary>
        public List<Result> Results(DataBase dataBase)
        {
            List<Result> result = new List<Result>();
            foreach (Data.Result dataResult in data.Results(dataBase.data))
                result.Add(new Result(dataResult));
            return result;
        }

        /// <summary>
        /// Gets the result for one stage, which the data layer finds from the stage record.
        /// </summary>
        public Result Result(Stage stage, DataBase dataBase)
        {
            return new Result(data.Result(stage.data, dataBase.data));
        }

        #region XML

        public XmlNode Xml(XmlDocument xml, DataBase dataBase)
        {
            XmlNode runner = xml.CreateNode(XmlNodeType.Element, "runner", "");
            XmlAttribute name = (XmlAttribute)xml.CreateNode(XmlNodeType.Attribute, "name", "");
            name.Value = Name;
            runner.Attributes.Append(name);

            XmlAttribute regNumber = (XmlAttribute)xml.CreateNode(XmlNodeType.Attribute, "regNumber", "");
            regNumber.Value = RegNumber.ToString();
            runner.Attributes.Append(regNumber);

            // Results are nested inside the runner element, the shape the XML constructor reads
            // back.
            foreach (Result result in Results(dataBase))
                runner.AppendChild(result.Xml(xml));

            return runner;
        }

        #endregion XML
    }
}

/*
 * Category wraps a data-layer category record and routes every property through it. Its
 * constructors build the record from a name and course, from an existing record, or from a
 * category XML element. The name and XML constructors look the name up in the course and save only
 * when that lookup throws DoesntExist. DrawTimes shuffles the category's results and gives each
 * one a start time. StartList and Results turn the same results into table rows sorted by start
 * time or by elapsed time.
 */
namespace Orienteering.Competition
{
	public class Category
	{
		internal Orienteering.Data.Category data;

		/// <summary>
		/// If the course already has a category with this name, the lookup returns without error
		/// and nothing is saved, so the new object stays unsaved.
		/// </summary>
		public Category(string _name, Course _course, DataBase dataBase)
		{
			data = new Orienteering.Data.Category(_name, _course.data);
			try
			{
				_course.Category(Name, dataBase);
			}
			catch (Orienteering.Standard.DoesntExist)
			{
				Save(dataBase);
			}
		}

		public Category(Orienteering.Data.Category _data)
		{
			data = _data;
		}

		public Category(System.Xml.XmlNode xml, Course cour, DataBase dataBase)
		{
			data = new Orienteering.Data.Category();
			// Unknown attributes are ignored, and missing ones keep the defaults of the record's
			// parameterless constructor; Convert.ToInt32 throws FormatException on non-numeric
			// text.
			foreach (System.Xml.XmlAttribute item in xml.Attributes)
			{
				if (item.Name == "name")
				{
					Name = item.Value;
				}
				if (item.Name == "firstTime")
				{
					FirstTime = System.Convert.ToInt32(item.Value);
				}
				if (item.Name == "interval")
				{
					Interval = System.Convert.ToInt32(item.Value);
				}
			}
			// Course is set before the lookup and Save so the saved record points at the course
			// record.
			Course = cour;
			try
			{
				cour.Category(Name, dataBase);
			}
			catch (Orienteering.Standard.DoesntExist)
			{
				Save(dataBase);
			}
		}

		public string Name
		{
			get
			{
				return data.Name;
			}
			set
			{
				data.Name = value;
			}
		}

		public Course Course
		{
			get
			{
				// Each read builds a new Course wrapper, so two reads give different objects over
				// the same record.
				return new Course(data.Course);
			}
			set
			{
				data.Course = value.data;
			}
		}

		public int FirstTime
		{
			get
			{
				return data.FirstTime;
			}
			set
			{
				data.FirstTime = value;
			}
		}

		public int Interval
		{
			get
			{
				return data.Interval;
			}
			set
			{
				data.Interval = value;
			}
		}

		/// <summary>
		/// Runs a Fisher-Yates shuffle: position i swaps with a random position from i to the end,
		/// then gets stage start plus i*Interval + FirstTime minutes. With FirstTime 10 and
		/// Interval 2, the third entry (i=2) starts 14 minutes after the stage start. Each result
		/// is saved as soon as it is placed.
		/// </summary>
		public void DrawTimes(DataBase dataBase)
		{
			System.Collections.Generic.List<Result> list = Results(dataBase);
			System.Random random = new System.Random();
			for (int i = 0; i < list.Count; i++)
			{
				int index = i + random.Next(list.Count - i);
				Result value = list[i];
				list[i] = list[index];
				list[index] = value;
				list[i].Start = Course.Stage.StartTime;
				// The stage start is assigned first and then offset; AddMinutes returns a new
				// value, so the result must be assigned back.
				list[i].Start = list[i].Start.AddMinutes(i * Interval + FirstTime);
				list[i].Save(dataBase);
			}
		}

		/// <summary>
		/// Queries the database on every call and wraps each record in a new Result.
		/// </summary>
		public System.Collections.Generic.List<Result> Results(DataBase dataBase)
		{
			System.Collections.Generic.List<Result> list = new System.Collections.Generic.List<Result>();
			foreach (Orienteering.Data.Result item in data.Results(dataBase.data))
			{
				list.Add(new Result(item));
			}
			return list;
		}

		public void Save(DataBase dataBase)
		{
			data.Save(dataBase.data);
		}

		public void Delete(DataBase dataBase)
		{
			data.Delete(dataBase.data);
		}

		public System.Xml.XmlNode Xml(System.Xml.XmlDocument xml)
		{
			System.Xml.XmlNode xmlNode = xml.CreateNode("element", "category", "");
			System.Xml.XmlAttribute name = (System.Xml.XmlAttribute)xml.CreateNode("attribute", "name", "");
			name.Value = Name;
			xmlNode.Attributes.Append(name);
			System.Xml.XmlAttribute firstTime = (System.Xml.XmlAttribute)xml.CreateNode("attribute", "firstTime", "");
			firstTime.Value = FirstTime.ToString();
			xmlNode.Attributes.Append(firstTime);
			System.Xml.XmlAttribute interval = (System.Xml.XmlAttribute)xml.CreateNode("attribute", "interval", "");
			interval.Value = Interval.ToString();
			xmlNode.Attributes.Append(interval);
			return xmlNode;
		}

		public System.Xml.XmlNode StartList(System.Xml.XmlDocument xml, DataBase dataBase)
		{
			// Builds one row whose header cell spans 3 columns with the category name, followed by
			// one child per result in start order, numbered from 1.
			System.Xml.XmlNode xmlNode = xml.CreateNode("element", "tr", "");
			System.Xml.XmlNode header = xml.CreateNode("element", "th", "");
			header.InnerText = Name;
			xmlNode.AppendChild(header);
			System.Xml.XmlAttribute xmlAttribute = (System.Xml.XmlAttribute)xml.CreateNode("attribute", "colspan", "");
			xmlAttribute.Value = "3";
			header.Attributes.Append(xmlAttribute);
			System.Collections.Generic.List<StartComp> list = new System.Collections.Generic.List<StartComp>();
			foreach (Result item in Results(dataBase))
			{
				list.Add(new StartComp(item));
			}
			list.Sort();
			for (int i = 0; i < list.Count; i++)
			{
				xmlNode.AppendChild(list[i].Result.StartTime(xml, i + 1));
			}
			return xmlNode;
		}

		/// <summary>
		/// Only results of type Ok are ranked, by elapsed time from 1 upward; Disq results follow
		/// in database order with rank -1, and every other result type is left out. The database is
		/// queried twice.
		/// </summary>
		public System.Xml.XmlNode Results(System.Xml.XmlDocument xml, DataBase dataBase)
		{
			System.Xml.XmlNode xmlNode = xml.CreateNode("element", "tr", "");
			System.Xml.XmlNode header = xml.CreateNode("element", "th", "");
			header.InnerText = Name;
			xmlNode.AppendChild(header);
			System.Xml.XmlAttribute xmlAttribute = (System.Xml.XmlAttribute)xml.CreateNode("attribute", "colspan", "");
			xmlAttribute.Value = "3";
			header.Attributes.Append(xmlAttribute);
			System.Collections.Generic.List<FinishComp> list = new System.Collections.Generic.List<FinishComp>();
			foreach (Result item in Results(dataBase))
			{
				if (item.ResultType == Orienteering.Standard.ResultType.Ok)
				{
					list.Add(new FinishComp(item));
				}
			}
			list.Sort();
			for (int i = 0; i < list.Count; i++)
			{
				xmlNode.AppendChild(list[i].Result.ResultXml(xml, i + 1));
			}
			foreach (Result item in Results(dataBase))
			{
				if (item.ResultType == Orienteering.Standard.ResultType.Disq)
				{
					xmlNode.AppendChild(item.ResultXml(xml, -1));
				}
			}
			return xmlNode;
		}

		private class StartComp : System.IComparable<StartComp>
		{
			public Result Result;

			public StartComp(Result result)
			{
				Result = result;
			}

			/// <summary>
			/// An earlier start sorts first; equal starts fall back to string.CompareTo on the
			/// runner names.
			/// </summary>
			public int CompareTo(StartComp a)
			{
				if (a.Result.Start < Result.Start)
				{
					return 1;
				}
				else if (a.Result.Start > Result.Start)
				{
					return -1;
				}
				return Result.Runner.Name.CompareTo(a.Result.Runner.Name);
			}
		}

		private class FinishComp : System.IComparable<FinishComp>
		{
			public Result Result;

			public System.TimeSpan Time;

			public FinishComp(Result result)
			{
				Result = result;
				// Elapsed time is Finish minus Start, so sorting by it ranks the fastest runner
				// first.
				Time = result.Finish - result.Start;
			}

			public int CompareTo(FinishComp a)
			{
				if (a.Time < Time)
				{
					return 1;
				}
				else if (a.Time > Time)
				{
					return -1;
				}
				return Result.Runner.Name.CompareTo(a.Result.Runner.Name);
			}
		}
	}
}

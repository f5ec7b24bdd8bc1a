/*
 * Course wraps a data-layer course record tied to a stage. The XML constructor reads the name,
 * resolves each start, control and finish child by number against the stage and adds it to the
 * course in order. It then saves the course if the stage has no course of that name, and only then
 * builds its category children. Objects and Length rebuild the ordered list of points, Categories
 * and Category read from the database, and Xml writes point references followed by categories.
 */
namespace Orienteering.Competition
{
	public class Course
	{
		internal Orienteering.Data.Course data;

		public Course(string _name, Stage _stage)
		{
			data = new Orienteering.Data.Course(_name, _stage.data);
		}

		public Course(System.Xml.XmlNode xml, Stage _stage, DataBase dataBase)
		{
			data = new Orienteering.Data.Course();
			foreach (System.Xml.XmlAttribute item in xml.Attributes)
			{
				if (item.Name == "name")
				{
					Name = item.Value;
				}
			}
			Stage = _stage;
			// Category elements are held back until the course is saved, because the Category
			// constructor looks up and saves under this course.
			System.Collections.Generic.List<System.Xml.XmlNode> list = new System.Collections.Generic.List<System.Xml.XmlNode>();
			foreach (System.Xml.XmlNode childNode in xml.ChildNodes)
			{
				// A child without a number attribute is looked up as number 0.
				int num = 0;
				foreach (System.Xml.XmlAttribute attribute in childNode.Attributes)
				{
					if (attribute.Name == "number")
					{
						num = System.Convert.ToInt32(attribute.Value);
					}
				}
				if (childNode.Name == "start")
				{
					AddObject(new Start(data.Stage.Start(num, dataBase.data)));
				}
				if (childNode.Name == "control")
				{
					AddObject(new Control(data.Stage.Control(num, dataBase.data)));
				}
				if (childNode.Name == "finish")
				{
					AddObject(new Finish(data.Stage.Finish(num, dataBase.data)));
				}
				if (childNode.Name == "category")
				{
					list.Add(childNode);
				}
			}
			try
			{
				// A successful lookup means the name is taken, so AlreadyExists is thrown; only
				// DoesntExist leads to Save.
				Stage.Course(Name, dataBase);
				throw new Orienteering.Standard.AlreadyExists();
			}
			catch (Orienteering.Standard.DoesntExist)
			{
				Save(dataBase);
			}
			foreach (System.Xml.XmlNode item in list)
			{
				if (item.Name == "category")
				{
					new Category(item, this, dataBase);
				}
			}
		}

		public Course(Orienteering.Data.Course _data)
		{
			data = _data;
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

		public Stage Stage
		{
			get
			{
				return new Stage(data.Stage);
			}
			set
			{
				data.Stage = value.data;
			}
		}

		/// <summary>
		/// Each data object becomes the wrapper of its runtime type in the stored order; an object
		/// that is none of Start, Control or Finish is skipped.
		/// </summary>
		public System.Collections.Generic.List<Object> Objects
		{
			get
			{
				System.Collections.Generic.List<Object> list = new System.Collections.Generic.List<Object>();
				foreach (Orienteering.Data.Object item in data.Objects)
				{
					if (item is Orienteering.Data.Start)
					{
						list.Add(new Start(item as Orienteering.Data.Start));
					}
					if (item is Orienteering.Data.Control)
					{
						list.Add(new Control(item as Orienteering.Data.Control));
					}
					if (item is Orienteering.Data.Finish)
					{
						list.Add(new Finish(item as Orienteering.Data.Finish));
					}
				}
				return list;
			}
		}

		/// <summary>
		/// Sums the straight-line distances between consecutive points: (0,0), (3,4), (3,10) gives
		/// 5 + 6 = 11. An empty or one-point course gives 0.
		/// </summary>
		public double Length
		{
			get
			{
				System.Collections.Generic.List<Object> list = Objects;
				double num = 0.0;
				for (int i = 0; i + 1 < list.Count; i++)
				{
					num += hypot(list[i].X - list[i + 1].X, list[i].Y - list[i + 1].Y);
				}
				return num;
			}
		}

		private double hypot(double a, double b)
		{
			return System.Math.Sqrt(a * a + b * b);
		}

		public System.Collections.Generic.List<Category> Categories(DataBase dataBase)
		{
			System.Collections.Generic.List<Category> list = new System.Collections.Generic.List<Category>();
			foreach (Orienteering.Data.Category item in data.Categories(dataBase.data))
			{
				list.Add(new Category(item));
			}
			return list;
		}

		public Category Category(string name, DataBase dataBase)
		{
			return new Category(data.Category(name, dataBase.data));
		}

		public void AddObject(Object x)
		{
			data.AddObject(x.data);
		}

		public void Save(DataBase dataBase)
		{
			data.Save(dataBase.data);
		}

		/// <summary>
		/// Points are written by number only, through XmlRef; their coordinates do not appear in
		/// this element.
		/// </summary>
		public System.Xml.XmlNode Xml(System.Xml.XmlDocument xml, DataBase dataBase)
		{
			System.Xml.XmlNode xmlNode = xml.CreateNode("element", "course", "");
			System.Xml.XmlAttribute xmlAttribute = (System.Xml.XmlAttribute)xml.CreateNode("attribute", "name", "");
			xmlAttribute.Value = Name;
			xmlNode.Attributes.Append(xmlAttribute);
			foreach (Object obj in Objects)
			{
				xmlNode.AppendChild(obj.XmlRef(xml));
			}
			foreach (Category item in Categories(dataBase))
			{
				xmlNode.AppendChild(item.Xml(xml));
			}
			return xmlNode;
		}
	}
}

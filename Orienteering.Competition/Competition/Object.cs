/*
 * Object is the abstract base of Start, Control and Finish, holding the data-layer record and
 * forwarding X, Y, Number and Stage to it. Each subclass supplies XmlRef, the element that names
 * the point by number. Xml adds X and Y attributes to that element, and Set fills the record from
 * those same attributes, so the two form a round trip.
 */
namespace Orienteering.Competition
{
	public abstract class Object
	{
		internal Orienteering.Data.Object data;

		public abstract System.Xml.XmlNode XmlRef(System.Xml.XmlDocument xml);

		public Object()
		{
		}

		public Object(Orienteering.Data.Object _data)
		{
			data = _data;
		}

		public Object(double _x, double _y, int _number, Stage _stage)
		{
			data = new Orienteering.Data.Object(_x, _y, _number, _stage.data);
		}

		public Object(System.Xml.XmlNode xml, Stage _stage)
		{
			data = new Orienteering.Data.Object();
			Set(xml, _stage);
		}

		public double X
		{
			get
			{
				return data.X;
			}
			set
			{
				data.X = value;
			}
		}

		public double Y
		{
			get
			{
				return data.Y;
			}
			set
			{
				data.Y = value;
			}
		}

		public int Number
		{
			get
			{
				return data.Number;
			}
			set
			{
				data.Number = value;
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

		public System.Xml.XmlNode Xml(System.Xml.XmlDocument xml)
		{
			System.Xml.XmlNode xmlNode = XmlRef(xml);
			System.Xml.XmlAttribute x = (System.Xml.XmlAttribute)xml.CreateNode("attribute", "X", "");
			x.Value = X.ToString();
			xmlNode.Attributes.Append(x);
			System.Xml.XmlAttribute y = (System.Xml.XmlAttribute)xml.CreateNode("attribute", "Y", "");
			y.Value = Y.ToString();
			xmlNode.Attributes.Append(y);
			return xmlNode;
		}

		/// <summary>
		/// Unknown attributes are ignored and missing ones keep the record's defaults; the stage is
		/// set after all attributes are read.
		/// </summary>
		protected void Set(System.Xml.XmlNode xml, Stage _stage)
		{
			foreach (System.Xml.XmlAttribute item in xml.Attributes)
			{
				if (item.Name == "X")
				{
					X = System.Convert.ToDouble(item.Value);
				}
				if (item.Name == "Y")
				{
					Y = System.Convert.ToDouble(item.Value);
				}
				if (item.Name == "number")
				{
					Number = System.Convert.ToInt32(item.Value);
				}
			}
			Stage = _stage;
		}
	}
}

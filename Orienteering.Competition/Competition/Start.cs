/*
 * Start is an Object whose record is a data-layer start, built from coordinates and a stage, from
 * an existing record, or from XML attributes via Object.Set. XmlRef writes only a start element
 * with its number attribute, which Course.Xml uses to list a course's start and which the Course
 * XML constructor resolves through the stage by number.
 */
namespace Orienteering.Competition
{
	public class Start : Object
	{
		public Start(double _x, double _y, int _number, Stage _stage)
		{
			data = new Orienteering.Data.Start(_x, _y, _number, _stage.data);
		}

		public Start(Orienteering.Data.Start _data)
		{
			data = _data;
		}

		public Start(System.Xml.XmlNode xml, Stage _stage)
		{
			data = new Orienteering.Data.Start();
			Set(xml, _stage);
		}

		public override System.Xml.XmlNode XmlRef(System.Xml.XmlDocument xml)
		{
			System.Xml.XmlNode xmlNode = xml.CreateNode("element", "start", "");
			System.Xml.XmlAttribute xmlAttribute = (System.Xml.XmlAttribute)xml.CreateNode("attribute", "number", "");
			xmlAttribute.Value = Number.ToString();
			xmlNode.Attributes.Append(xmlAttribute);
			return xmlNode;
		}
	}
}

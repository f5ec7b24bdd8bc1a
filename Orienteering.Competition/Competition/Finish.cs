/*
 * Finish is an Object whose record is a data-layer finish, built from coordinates and a stage,
 * from an existing record, or from XML attributes via Object.Set. XmlRef writes only a finish
 * element with its number attribute, which Course.Xml uses to list a course's finish and which the
 * Course XML constructor resolves through the stage by number.
 */
namespace Orienteering.Competition
{
	public class Finish : Object
	{
		public Finish(double _x, double _y, int _number, Stage _stage)
		{
			data = new Orienteering.Data.Finish(_x, _y, _number, _stage.data);
		}

		public Finish(Orienteering.Data.Finish _data)
		{
			data = _data;
		}

		public Finish(System.Xml.XmlNode xml, Stage _stage)
		{
			data = new Orienteering.Data.Finish();
			Set(xml, _stage);
		}

		public override System.Xml.XmlNode XmlRef(System.Xml.XmlDocument xml)
		{
			System.Xml.XmlNode xmlNode = xml.CreateNode("element", "finish", "");
			System.Xml.XmlAttribute xmlAttribute = (System.Xml.XmlAttribute)xml.CreateNode("attribute", "number", "");
			xmlAttribute.Value = Number.ToString();
			xmlNode.Attributes.Append(xmlAttribute);
			return xmlNode;
		}
	}
}

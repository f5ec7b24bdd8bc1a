/*
 * Club wraps a data-layer club record and forwards its name, abbreviation, country and competition
 * to it. The XML constructor sets the competition, reads the attributes, and throws AlreadyExists
 * if the competition already holds a club with the same abbreviation. It then saves the club and
 * builds a Runner from each runner child element. Xml writes the same attributes and nests each
 * runner's element.
 */
namespace Orienteering.Competition
{
	public class Club
	{
		internal Orienteering.Data.Club data;

		public Club(Competition competition)
		{
			data = new Orienteering.Data.Club();
			Competition = competition;
		}

		public Club(Orienteering.Data.Club data)
		{
			this.data = data;
		}

		/// <summary>
		/// This constructor neither sets a competition nor saves.
		/// </summary>
		public Club(string name, string abbr, string country)
		{
			data = new Orienteering.Data.Club(name, abbr, country);
		}

		public Club(System.Xml.XmlNode xml, Competition comp, DataBase dataBase)
		{
			data = new Orienteering.Data.Club();
			Competition = comp;
			foreach (System.Xml.XmlAttribute item in xml.Attributes)
			{
				if (item.Name == "name")
				{
					Name = item.Value;
				}
				if (item.Name == "abbreviation")
				{
					// The check runs before this club is saved, so it cannot match the club
					// itself; when it throws, nothing from this element is saved.
					if (comp.Clubs(item.Value, dataBase).Count > 0)
					{
						throw new Orienteering.Standard.AlreadyExists();
					}
					Abbreviation = item.Value;
				}
				if (item.Name == "country")
				{
					Country = item.Value;
				}
			}
			// Saving comes before the runners because each Runner constructor is handed this club.
			Save(dataBase);
			foreach (System.Xml.XmlNode childNode in xml.ChildNodes)
			{
				if (childNode.Name == "runner")
				{
					new Runner(childNode, this, dataBase);
				}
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

		public string Abbreviation
		{
			get
			{
				return data.Abbreviation;
			}
			set
			{
				data.Abbreviation = value;
			}
		}

		public string Country
		{
			get
			{
				return data.Country;
			}
			set
			{
				data.Country = value;
			}
		}

		public Competition Competition
		{
			get
			{
				return new Competition(data.Competition);
			}
			set
			{
				data.Competition = value.data;
			}
		}

		public void Save(DataBase dataBase)
		{
			data.Save(dataBase.data);
		}

		public System.Collections.Generic.List<Runner> Runners(DataBase dataBase)
		{
			System.Collections.Generic.List<Runner> list = new System.Collections.Generic.List<Runner>();
			foreach (Orienteering.Data.Runner item in data.Runners(dataBase.data))
			{
				list.Add(new Runner(item));
			}
			return list;
		}

		public System.Xml.XmlNode Xml(System.Xml.XmlDocument xml, DataBase dataBase)
		{
			System.Xml.XmlNode xmlNode = xml.CreateNode("element", "club", "");
			System.Xml.XmlAttribute name = (System.Xml.XmlAttribute)xml.CreateNode("attribute", "name", "");
			name.Value = Name.ToString();
			xmlNode.Attributes.Append(name);
			System.Xml.XmlAttribute abbreviation = (System.Xml.XmlAttribute)xml.CreateNode("attribute", "abbreviation", "");
			abbreviation.Value = Abbreviation;
			xmlNode.Attributes.Append(abbreviation);
			System.Xml.XmlAttribute country = (System.Xml.XmlAttribute)xml.CreateNode("attribute", "country", "");
			country.Value = Country;
			xmlNode.Attributes.Append(country);
			foreach (Runner item in Runners(dataBase))
			{
				xmlNode.AppendChild(item.Xml(xml, dataBase));
			}
			return xmlNode;
		}
	}
}

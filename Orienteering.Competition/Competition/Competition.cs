/*
 * Competition is the root of the tree: it creates and saves its record, lists its clubs and
 * stages, and moves the whole tree to and from a file. Save(path) writes stages and then clubs as
 * nested XML and stores it gzip-compressed. Open decompresses a file and rebuilds the tree through
 * the XML constructor, which saves the competition first and then each stage and club in document
 * order.
 */
namespace Orienteering.Competition
{
	public class Competition
	{
		internal Orienteering.Data.Competition data;

		public Competition(string _name, DataBase dataBase)
		{
			data = new Orienteering.Data.Competition(_name);
			Save(dataBase);
		}

		public Competition(Orienteering.Data.Competition _data)
		{
			data = _data;
		}

		public Competition(System.Xml.XmlNode xml, DataBase dataBase)
		{
			data = new Orienteering.Data.Competition();
			foreach (System.Xml.XmlAttribute item in xml.Attributes)
			{
				if (item.Name == "name")
				{
					Name = item.Value;
				}
			}
			// The record is saved before any children are built because Stage and Club receive
			// this competition and refer to its record.
			Save(dataBase);
			foreach (System.Xml.XmlNode childNode in xml.ChildNodes)
			{
				if (childNode.Name == "stage")
				{
					new Stage(childNode, this, dataBase);
				}
				if (childNode.Name == "club")
				{
					new Club(childNode, this, dataBase);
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

		/// <summary>
		/// Filters by abbreviation in the data layer; the Club XML constructor uses a non-empty
		/// result to reject a duplicate abbreviation.
		/// </summary>
		public System.Collections.Generic.List<Club> Clubs(string abbr, DataBase dataBase)
		{
			System.Collections.Generic.List<Club> list = new System.Collections.Generic.List<Club>();
			foreach (Orienteering.Data.Club item in data.Clubs(abbr, dataBase.data))
			{
				list.Add(new Club(item));
			}
			return list;
		}

		public System.Collections.Generic.List<Club> Clubs(DataBase dataBase)
		{
			System.Collections.Generic.List<Club> list = new System.Collections.Generic.List<Club>();
			foreach (Orienteering.Data.Club item in data.Clubs(dataBase.data))
			{
				list.Add(new Club(item));
			}
			return list;
		}

		public System.Collections.Generic.List<Stage> Stages(DataBase dataBase)
		{
			System.Collections.Generic.List<Stage> list = new System.Collections.Generic.List<Stage>();
			foreach (Orienteering.Data.Stage item in data.Stages(dataBase.data))
			{
				list.Add(new Stage(item));
			}
			return list;
		}

		public Stage Stage(int num, DataBase dataBase)
		{
			return new Stage(data.Stage(num, dataBase.data));
		}

		public void Save(DataBase dataBase)
		{
			data.Save(dataBase.data);
		}

		/// <summary>
		/// Builds the document in memory, writes it indented as UTF-8 with an XML declaration,
		/// gzip-compresses the bytes into a second memory stream, and writes those bytes to the
		/// path.
		/// </summary>
		public void Save(string path, DataBase dataBase)
		{
			System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
			System.Xml.XmlNode xmlNode = xmlDocument.CreateNode("element", "competition", "");
			System.Xml.XmlAttribute xmlAttribute = (System.Xml.XmlAttribute)xmlDocument.CreateNode("attribute", "name", "");
			xmlAttribute.Value = Name;
			xmlNode.Attributes.Append(xmlAttribute);
			foreach (Stage item in Stages(dataBase))
			{
				xmlNode.AppendChild(item.Xml(xmlDocument, dataBase));
			}
			foreach (Club item in Clubs(dataBase))
			{
				xmlNode.AppendChild(item.Xml(xmlDocument, dataBase));
			}
			xmlDocument.AppendChild(xmlNode);
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings
			{
				Indent = true,
				OmitXmlDeclaration = false,
				Encoding = System.Text.Encoding.UTF8
			};
			System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(memoryStream, settings);
			xmlDocument.WriteTo(writer);
			// Flush pushes any buffered writer output into the stream before its length is read.
			writer.Flush();
			byte[] buffer = new byte[(int)memoryStream.Length];
			memoryStream.Seek(0L, System.IO.SeekOrigin.Begin);
			memoryStream.Read(buffer, 0, (int)memoryStream.Length);
			memoryStream.Close();
			System.IO.MemoryStream compressedStream = new System.IO.MemoryStream();
			// leaveOpen keeps compressedStream usable after Close, and Close writes the end of the
			// gzip data, so the bytes are read only after it.
			System.IO.Compression.GZipStream gZipStream = new System.IO.Compression.GZipStream(compressedStream, System.IO.Compression.CompressionMode.Compress, leaveOpen: true);
			gZipStream.Write(buffer, 0, buffer.Length);
			gZipStream.Close();
			// Any existing file at the path is removed before a new one is created.
			if (System.IO.File.Exists(path))
			{
				System.IO.File.Delete(path);
			}
			System.IO.FileStream fileStream = System.IO.File.Create(path);
			buffer = new byte[(int)compressedStream.Length];
			compressedStream.Seek(0L, System.IO.SeekOrigin.Begin);
			compressedStream.Read(buffer, 0, (int)compressedStream.Length);
			fileStream.Write(buffer, 0, buffer.Length);
			fileStream.Close();
		}

		public static Competition Open(string path, DataBase dataBase)
		{
			System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			System.IO.Compression.GZipStream gZipStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress, leaveOpen: true);
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			// Decompresses one byte at a time into memory until end of stream (-1).
			while (true)
			{
				try
				{
					int num = gZipStream.ReadByte();
					if (num == -1)
					{
						break;
					}
					memoryStream.WriteByte((byte)num);
				}
				catch
				{
					break;
				}
			}
			gZipStream.Close();
			stream.Close();
			memoryStream.Seek(0L, System.IO.SeekOrigin.Begin);
			System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while loading.
			xmlDocument.XmlResolver = null;
			xmlDocument.Load(memoryStream);
			memoryStream.Close();
			// The root element's name is not checked; its name attribute and stage and club
			// children are read regardless.
			return new Competition(xmlDocument.DocumentElement, dataBase);
		}
	}
}

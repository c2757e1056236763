using System;
using System.Collections.Generic;
using System.Xml;

namespace RentaZo.DocConverters.XML
{
	/// <summary>
	/// The imported entities of a configuration: entity names with their values. It is saved as the
	/// last section of a configuration, after CustomEntities.
	/// </summary>
	[Serializable]
	public class ImportedEntityCollection_v2
	{
		private const string Tag_ImportedEntities = "ImportedEntities";
		private const string Tag_ImportedEntity = "ImportedEntity";
		private const string Att_Name = "name";
		private const string Att_Value = "value";

		[Serializable]
		public class Entity_v2
		{
			public string name;
			public string val;
		}

		public List<Entity_v2> chars = new List<Entity_v2>();

		/// <summary>
		/// The list closes with a full end tag, so Load finds the end even when it is empty.
		/// </summary>
		internal void Save(XmlTextWriter config)
		{
			config.WriteStartElement(Tag_ImportedEntities);
			foreach (Entity_v2 ent in chars)
			{
				config.WriteStartElement(Tag_ImportedEntity);
				config.WriteAttributeString(Att_Name, ent.name);
				config.WriteAttributeString(Att_Value, ent.val);
				config.WriteEndElement();
			}
			config.WriteFullEndElement();
		}

		/// <summary>
		/// Reads the section that follows the reader's position; a file without one gives an empty
		/// collection.
		/// </summary>
		internal static ImportedEntityCollection_v2 Load(XmlTextReader config)
		{
			ImportedEntityCollection_v2 ret = new ImportedEntityCollection_v2();
			if (!config.ReadToFollowing(Tag_ImportedEntities))
				return ret;
			config.Read();
			while (config.NodeType == XmlNodeType.Element && config.Name == Tag_ImportedEntity)
			{
				Entity_v2 ent = new Entity_v2();
				ent.name = config.GetAttribute(Att_Name);
				ent.val = config.GetAttribute(Att_Value);
				ret.chars.Add(ent);
				config.Read();
			}
			return ret;
		}
	}
}

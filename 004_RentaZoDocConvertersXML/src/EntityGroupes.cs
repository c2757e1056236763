using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace RentaZo.DocConverters.XML
{
	/// <summary>
	/// One standard set of named entities: its names with their character codes. The set is read
	/// from the assembly's resource Entities.NAME, one "name hexcode" pair a line, taken from the
	/// W3C XML Entity Definitions for Characters (2010); names that stand for two characters are
	/// not in it.
	/// </summary>
	public class EntityGroup
	{
		private Dictionary<string, int> codes = new Dictionary<string, int>();
		private Dictionary<int, string> names = new Dictionary<int, string>();

		internal EntityGroup(string resource)
		{
			using (StreamReader sr = new StreamReader(typeof(EntityGroup).Assembly.GetManifestResourceStream("Entities." + resource)))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					string[] parts = line.Split(' ');
					int code = int.Parse(parts[1], NumberStyles.HexNumber);
					codes[parts[0]] = code;
					// Where several names share a code, the first one in the set answers for it.
					if (!names.ContainsKey(code)) names.Add(code, parts[0]);
				}
			}
		}

		/// <summary>
		/// The character code of the name (case-sensitive), or -1 when the set has no such name.
		/// </summary>
		public int getEntity(string name)
		{
			int code;
			return codes.TryGetValue(name, out code) ? code : -1;
		}

		/// <summary>
		/// The name of the character code, or null when the set has none.
		/// </summary>
		public string getEntity(int code)
		{
			string name;
			return names.TryGetValue(code, out name) ? name : null;
		}
	}

	/// <summary>
	/// The sixteen entity sets, one per XmlEntityGroupes value.
	/// </summary>
	public static class EntityGroupes
	{
		public static readonly EntityGroup XMLPredefined = new EntityGroup("XMLPredefined");
		public static readonly EntityGroup HTMLSymbol = new EntityGroup("HTMLSymbol");
		public static readonly EntityGroup HTMLSpecial = new EntityGroup("HTMLSpecial");
		public static readonly EntityGroup HTMLLatin1 = new EntityGroup("HTMLLatin1");
		public static readonly EntityGroup ISOAMSAArrows = new EntityGroup("ISOAMSAArrows");
		public static readonly EntityGroup ISOAMSBBinaryOperators = new EntityGroup("ISOAMSBBinaryOperators");
		public static readonly EntityGroup ISOAMSCDelimiters = new EntityGroup("ISOAMSCDelimiters");
		public static readonly EntityGroup ISOAMSNNegatedRelations = new EntityGroup("ISOAMSNNegatedRelations");
		public static readonly EntityGroup ISOAMSOOrdinary = new EntityGroup("ISOAMSOOrdinary");
		public static readonly EntityGroup ISOAMSRRelations = new EntityGroup("ISOAMSRRelations");
		public static readonly EntityGroup ISOTECH = new EntityGroup("ISOTECH");
		public static readonly EntityGroup ISOPUB = new EntityGroup("ISOPUB");
		public static readonly EntityGroup ISODIA = new EntityGroup("ISODIA");
		public static readonly EntityGroup ISONUM = new EntityGroup("ISONUM");
		public static readonly EntityGroup MMLALIAS = new EntityGroup("MMLALIAS");
		public static readonly EntityGroup MMLEXTRA = new EntityGroup("MMLEXTRA");
	}
}

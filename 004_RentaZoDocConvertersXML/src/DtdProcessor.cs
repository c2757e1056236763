using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using RentaZo.Common;

namespace RentaZo.DocConverters.XML
{
	/// <summary>
	/// Reads a DTD for the tags it declares (&lt;!ELEMENT&gt;) and their attributes
	/// (&lt;!ATTLIST&gt;). Parameter entities are not expanded, so declarations made through them
	/// are not found.
	/// </summary>
	internal class DtdProcessor
	{
		private static readonly Regex Comment = new Regex("<!--.*?-->", RegexOptions.Singleline);
		private static readonly Regex Element = new Regex(@"<!ELEMENT\s+([^\s>%]+)");
		private static readonly Regex AttList = new Regex(@"<!ATTLIST\s+([^\s>%]+)((?:[^>""']|""[^""]*""|'[^']*')*)>");
		/// <summary>
		/// One attribute definition: name, type (a word or an enumeration) and default.
		/// </summary>
		private static readonly Regex AttDef = new Regex(@"([^\s""'()|]+)\s+(?:\([^)]*\)|NOTATION\s*\([^)]*\)|\S+)\s+(?:#REQUIRED|#IMPLIED|(?:#FIXED\s+)?(?:""[^""]*""|'[^']*'))");

		private List<string> tagNames = new List<string>();
		private Dictionary<string, List<string>> attributes = new Dictionary<string, List<string>>();

		/// <summary>
		/// A DTD that cannot be read is reported as a noncritical problem and gives no tags.
		/// </summary>
		public DtdProcessor(string path)
		{
			string dtd;
			try
			{
				dtd = Comment.Replace(File.ReadAllText(path), "");
			}
			catch (IOException e)
			{
				AsyncProcessingBase.ProcessingNoncriticalException.Throw(e.Message);
				return;
			}
			foreach (Match m in Element.Matches(dtd))
			{
				if (!tagNames.Contains(m.Groups[1].Value)) tagNames.Add(m.Groups[1].Value);
			}
			foreach (Match m in AttList.Matches(dtd))
			{
				List<string> atts;
				if (!attributes.TryGetValue(m.Groups[1].Value, out atts))
				{
					atts = new List<string>();
					attributes.Add(m.Groups[1].Value, atts);
				}
				foreach (Match a in AttDef.Matches(m.Groups[2].Value))
				{
					if (!atts.Contains(a.Groups[1].Value)) atts.Add(a.Groups[1].Value);
				}
			}
		}

		/// <summary>
		/// The declared tag names, in the order of the DTD.
		/// </summary>
		public string[] FoundTagNames
		{
			get { return tagNames.ToArray(); }
		}

		/// <summary>
		/// A new list of the tag's declared attributes; empty for a tag without any.
		/// </summary>
		public List<string> GetTagAttributes(string tagname)
		{
			List<string> atts;
			return attributes.TryGetValue(tagname, out atts) ? new List<string>(atts) : new List<string>();
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using RentaZo.Common;

namespace RentaZo.DocConverters.XML
{
	/// <summary>
	/// A sample XML file of a configuration with the encoding it is read with, and what its last
	/// reading found: the tags with their attributes and occurrences (line spans), whether each
	/// tag looks inline, and the entities the file uses.
	/// </summary>
	[Serializable]
	internal class SampleFile
	{
		private const string Tag_SampleFile = "SampleFile";
		private const string Att_Path = "path";
		private const string Att_EncodingKey = "encodingkey";

		private string path;
		private int encodingKey;
		/// <summary>
		/// The encoding the last reading found (declared or detected), for the occurrence text.
		/// </summary>
		private Encoding readEncoding;
		private XmlTagList_v2 tags = new XmlTagList_v2();
		private List<string> entities = new List<string>();

		/// <summary>
		/// An element being read, with the tags found directly in it.
		/// </summary>
		private class OpenElement
		{
			public bool HasText;
			public List<XmlTag_v2> Children = new List<XmlTag_v2>();
		}

		public SampleFile(string path) : this(path, XmlFilterConfiguration_v2.SameAsOriginalEncodingKey)
		{
		}

		public SampleFile(string path, int encodingKey)
		{
			this.path = path;
			this.encodingKey = encodingKey;
		}

		public string Path
		{
			get { return path; }
		}

		/// <summary>
		/// SameAsOriginalEncodingKey reads the file with the encoding it declares.
		/// </summary>
		public int EncodingKey
		{
			get { return encodingKey; }
			set { encodingKey = value; }
		}

		/// <summary>
		/// The file's size in bytes, which is what reading it reports as progress.
		/// </summary>
		internal long GetTagListUpdateMaxProgress()
		{
			FileInfo fi = new FileInfo(path);
			return fi.Exists ? fi.Length : 0;
		}

		internal void ReadTagList(TaglistUpdateProcessForm tupf)
		{
			Read(tupf, true);
		}

		internal void ReadEntityList(TaglistUpdateProcessForm tupf)
		{
			Read(tupf, false);
		}

		/// <summary>
		/// Reads the file from its start and rebuilds the tag list (readTags) or the entity list.
		/// A tag is taken for inline when its parent element holds text beside it. A file that
		/// cannot be read to its end is reported as a noncritical problem and keeps what was found
		/// until then.
		/// </summary>
		private void Read(TaglistUpdateProcessForm tupf, bool readTags)
		{
			if (readTags) tags = new XmlTagList_v2(); else entities = new List<string>();
			List<OpenElement> open = new List<OpenElement>();
			try
			{
				using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					XmlTextReader xtr = encodingKey == XmlFilterConfiguration_v2.SameAsOriginalEncodingKey ? new XmlTextReader(fs)
						: new XmlTextReader(new StreamReader(fs, Encoding.GetEncoding(encodingKey)));
					xtr.XmlResolver = null;
					long reported = 0;
					while (xtr.Read())
					{
						readEncoding = xtr.Encoding;
						// The innermost open element: the parent of a new tag, or the element an end tag closes.
						OpenElement top = open.Count > 0 ? open[open.Count - 1] : null;
						switch (xtr.NodeType)
						{
							case XmlNodeType.Element:
								bool empty = xtr.IsEmptyElement;
								string name = xtr.Name;
								int line = xtr.LineNumber;
								List<string> atts = new List<string>();
								while (xtr.MoveToNextAttribute())
								{
									atts.Add(xtr.Name);
									while (!readTags && xtr.ReadAttributeValue())
									{
										if (xtr.NodeType == XmlNodeType.EntityReference) AddEntity(xtr.Name);
									}
								}
								if (readTags)
								{
									XmlTag_v2 tag = tags.AddTag(name, atts.ToArray(), line, empty ? line : -1, top != null && top.HasText);
									if (top != null) top.Children.Add(tag);
								}
								if (!empty) open.Add(new OpenElement());
								break;
							case XmlNodeType.EndElement:
								if (readTags)
								{
									tags.AddEndOccurence(xtr.Name, xtr.LineNumber);
									if (top.HasText)
									{
										foreach (XmlTag_v2 child in top.Children) child.Inline = true;
									}
								}
								open.RemoveAt(open.Count - 1);
								break;
							case XmlNodeType.EntityReference:
								if (!readTags) AddEntity(xtr.Name);
								if (top != null) top.HasText = true;
								break;
							case XmlNodeType.Text:
							case XmlNodeType.CDATA:
								if (top != null) top.HasText = true;
								break;
						}
						if (fs.Position > reported)
						{
							tupf.AddProgress(fs.Position - reported);
							reported = fs.Position;
						}
					}
				}
			}
			catch (Exception e) when (e is IOException || e is XmlException)
			{
				AsyncProcessingBase.ProcessingNoncriticalException.Throw(path + ": " + e.Message);
			}
		}

		private void AddEntity(string name)
		{
			if (!entities.Contains(name)) entities.Add(name);
		}

		private XmlTag_v2 FindTag(string tagname)
		{
			foreach (XmlTag_v2 tag in tags)
			{
				if (tag.Name == tagname) return tag;
			}
			return null;
		}

		/// <summary>
		/// The tag names found, in the order of their first occurrence.
		/// </summary>
		internal List<string> GetTagNames()
		{
			List<string> ret = new List<string>();
			foreach (XmlTag_v2 tag in tags)
			{
				ret.Add(tag.Name);
			}
			return ret;
		}

		internal List<string> GetTagAttributes(string tagname)
		{
			XmlTag_v2 tag = FindTag(tagname);
			return tag == null ? new List<string>() : tag.GetAttributeNames();
		}

		internal bool GetInlineHeuristicForTag(string tagname)
		{
			XmlTag_v2 tag = FindTag(tagname);
			return tag != null && tag.Inline;
		}

		/// <summary>
		/// A new list of the entity names used, each once; the predefined and character entities
		/// are resolved while reading and are not among them.
		/// </summary>
		internal List<string> GetEntities()
		{
			return new List<string>(entities);
		}

		internal int GetTagOccurenceCount(string tagname)
		{
			XmlTag_v2 tag = FindTag(tagname);
			return tag == null ? 0 : tag.GetOccurenceCount();
		}

		internal int GetSameOccurenceCount(string tagname, int idx)
		{
			XmlTag_v2 tag = FindTag(tagname);
			return tag == null ? 0 : tag.GetSameOccurenceCount(idx);
		}

		/// <summary>
		/// The file's lines the idx-th occurrence of the tag spans. Where an earlier occurrence
		/// starts on the same line, or the tag was not closed, only its first line is given.
		/// </summary>
		internal string GetTagOccurence(string tagname, int idx)
		{
			XmlTag_v2 tag = FindTag(tagname);
			if (tag == null) return "";
			int begin = tag.GetOccurenceStart(idx);
			int end = tag.GetSameOccurenceCount(idx) == 0 ? Math.Max(begin, tag.GetOccurenceEnd(idx)) : begin;
			StringBuilder ret = new StringBuilder();
			using (StreamReader sr = encodingKey == XmlFilterConfiguration_v2.SameAsOriginalEncodingKey ? new StreamReader(path, readEncoding ?? Encoding.UTF8, true)
				: new StreamReader(path, Encoding.GetEncoding(encodingKey)))
			{
				string text;
				for (int line = 1; line <= end && (text = sr.ReadLine()) != null; line++)
				{
					if (line < begin) continue;
					if (ret.Length > 0) ret.Append(Environment.NewLine);
					ret.Append(text);
				}
			}
			return ret.ToString();
		}

		/// <summary>
		/// Writes one empty element; Load reads it back.
		/// </summary>
		internal void Save(XmlTextWriter config)
		{
			config.WriteStartElement(Tag_SampleFile);
			config.WriteAttributeString(Att_Path, path);
			config.WriteAttributeString(Att_EncodingKey, encodingKey.ToString());
			config.WriteEndElement();
		}

		/// <summary>
		/// Expects the reader on a SampleFile element and leaves it after the element; null when
		/// the element or one of its attributes is missing.
		/// </summary>
		internal static SampleFile Load(XmlTextReader config, XmlFilterConfiguration_v2.XmlConfigVersion detectedversion)
		{
			if (config.NodeType != XmlNodeType.Element || config.Name != Tag_SampleFile)
				return null;
			if (!config.MoveToAttribute(Att_Path))
				return null;
			string path = config.Value;
			if (!config.MoveToAttribute(Att_EncodingKey))
				return null;
			SampleFile ret = new SampleFile(path, int.Parse(config.Value));
			config.Read();
			return ret;
		}
	}
}

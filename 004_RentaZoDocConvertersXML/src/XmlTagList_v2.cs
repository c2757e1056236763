/*
 * Collects the distinct tag names seen in a document, merging the attribute names and begin/end
 * lines of every occurrence of a name into one XmlTag_v2 entry. Enumerating the list yields those
 * entries in first-seen order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RentaZo.Common;

namespace RentaZo.DocConverters.XML
{
    /// <summary>
    /// This class contains the list of XML tags found in the document
    /// </summary>
    [Serializable]
    internal class XmlTagList_v2
	{
		private ArrayList tags = new ArrayList();

		public XmlTagList_v2()
		{
		}

		/// <summary>
		/// Names are matched exactly. For an existing tag, inline can only be switched on, so one
		/// inline occurrence keeps the tag inline.
		/// </summary>
		internal XmlTag_v2 AddTag(string name, string[] attributes, int beginLine, int endLine, bool inline)
		{
			foreach (XmlTag_v2 tag in tags)
			{
				if (tag.Name == name)
				{
					tag.AddAttributes(attributes);
					tag.AddOccurence(beginLine, endLine);
					if (inline) tag.Inline = true;
					return tag;
				}
			}
            XmlTag_v2 t = new XmlTag_v2(name);
            t.AddAttributes(attributes);
            t.AddOccurence(beginLine, endLine);
            t.Inline = inline;
            tags.Add(t);
			return t;
		}

        /// <summary>
        /// Closes the most recent open occurrence of the first tag with this name; an unknown name
        /// is ignored.
        /// </summary>
        public void AddEndOccurence(string name, int line)
		{
			foreach (XmlTag_v2	 tag in tags)
			{
				if (tag.Name == name)
				{
					tag.AddEndOccurence(line);
					break;
				}
			}
		}

        public IEnumerator GetEnumerator()
		{
			return tags.GetEnumerator();
		}
	}
}

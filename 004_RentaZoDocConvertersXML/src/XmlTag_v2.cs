/*
 * Holds the conversion settings for one XML tag name: inline or structural, placeholder,
 * non-translated, whitespace handling, context or comment role, segment-break options, and
 * XmlAttribute_v2 settings for its attributes. It also records up to 16 begin/end line pairs for
 * the places where the tag occurs, exposed through the occurrence getters by slot index. Save
 * writes a Tag element and hands each attribute to XmlAttribute_v2.Save, and Load reads it back
 * the same way, returning null if any part is missing or rejected. IsNonTranslatable,
 * BreakSegmentAfterTag and HasContextOrCommentSettings apply these settings to a concrete tag or
 * summarise them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using RentaZo.Common;
using System.Globalization;


namespace RentaZo.DocConverters.XML
{
    /// <summary>
    /// This class contains XML tag related definitions of a configuration of XML file conversion
    /// </summary>
    [Serializable]
	public class XmlTag_v2
	{

        private const string Tag_Tag = "Tag";
        private const string Att_Name = "name";
        private const string Att_Placeholder = "placeholder";
        private const string Att_Inline = "inline";
        private const string Att_IsContext = "iscontxt";
		private const string Att_NonTranslated = "nontranslated";
        private const string Att_WSHandling = "wshandling";
        private const string Val_Yes = "yes";
        private const string Val_No = "no";
        private const string Tag_Attributes = "Attributes";
        private const string Att_IsComment = "iscomment";
        private const string Att_BreakSegmentAfterTag = "breaksegmentaftertag";
        private const string Att_TreatAsSegmentPartBreak = "treatassegmentpartbreak";
        private const string Att_HideTranslatableAttsInDynamicNontransCase = "hidetranslatableattsindynamicnontranscase";
        private const string Att_BreakSegmentAtNewLineIfTagIsWsPreserve = "breaksegmentatnewlineiftagiswspreserve";

		private string name = "";
        /// <summary>
        /// Holds only XmlAttribute_v2 entries. AddAttributes and AddAttribute skip names already
        /// present, while Load adds each loaded entry as it comes.
        /// </summary>
        private ArrayList attributes = new ArrayList();
        private bool inline = false;
        private bool nontrans = false;
        private bool placeholder = false;
        private WSHandlingType wshandling = WSHandlingType.Inherit;
        private bool isContextID = false;
        private bool isComment = false;
        private bool treatAsSegmentPart = false;
        /// <summary>
        /// Defaults to true, and Load keeps true when the setting is absent from the file.
        /// </summary>
        private bool hideTranslatableAttsInDynamicNontransCase = true;
        private bool breakSegmentAtNewLineIfTagIsWsPreserve = false;

        private SegmentBreakType breakSegmentAfterTag = SegmentBreakType.none;
        /// <summary>
        /// Says which end of the tag ends a segment; BreakSegmentAfterTag(ITag) turns each member
        /// into a decision.
        /// </summary>
        [Serializable]
        public enum SegmentBreakType
        {
            none,
            BreakAfterOpenTag,
            BreakAfterCloseTag,
            BreakAfterAnyTag
        }

        public bool TreatAsSegmentPart
        {
            set { treatAsSegmentPart = value; }
            get { return treatAsSegmentPart; }
        }

        public bool BreakSegmentAtNewLineIfTagIsWsPreserve
        {
            set { breakSegmentAtNewLineIfTagIsWsPreserve = value; }
            get { return breakSegmentAtNewLineIfTagIsWsPreserve; }
        }
        /// <summary>
        /// Write-only; the value is used by Save and BreakSegmentAfterTag(ITag).
        /// </summary>
        public SegmentBreakType BreakSegmentAfterTagType { set { breakSegmentAfterTag = value; } }

		/// <summary>
		/// Up to 16 occurrences, each with the begin line in column 0 and the end line in column 1.
		/// A begin line of 0 marks a free slot, and AddEndOccurence treats an end line of -1 as not
		/// yet recorded.
		/// </summary>
		private int[,] occurences = new int[16, 2];

		public XmlTag_v2(string name)
		{
			// Trimmed once here, and Name trims again on every read.
			this.name = name.Trim();
		}

		/// <summary>
		/// constructs a xml tag item by copying the argument
		/// </summary>
		public XmlTag_v2(XmlTag_v2 t)
		{
			// Attributes are deep-copied through the XmlAttribute_v2 copy constructor. The
			// occurrence table is not copied, so the copy starts with no occurrences.
			attributes.Clear();
			foreach (XmlAttribute_v2 a in t.attributes)
			{
				attributes.Add(new XmlAttribute_v2(a));
			}

			inline = t.inline;
			isContextID = t.isContextID;
			isComment = t.isComment;
			name = t.name;
			nontrans = t.nontrans;
			wshandling = t.wshandling;
			breakSegmentAfterTag = t.breakSegmentAfterTag;
			placeholder = t.placeholder;
			treatAsSegmentPart = t.treatAsSegmentPart;
			hideTranslatableAttsInDynamicNontransCase = t.hideTranslatableAttsInDynamicNontransCase;
            breakSegmentAtNewLineIfTagIsWsPreserve = t.breakSegmentAtNewLineIfTagIsWsPreserve;
		}

		public string Name
		{
			get { return name.Trim(); }
		}

		public bool Inline
		{
			set { inline = value; }
			get { return inline; }
		}

        public bool HideTranslatableAttsInDynamicNontransCase
        {
            set { hideTranslatableAttsInDynamicNontransCase = value; }
            get { return hideTranslatableAttsInDynamicNontransCase; }
        }

		public bool Placeholder
		{
			set { placeholder = value; }
			get { return placeholder; }
		}

        public bool NonTranslated
        {
            set { nontrans = value; }
            get { return nontrans; }
        }

        public WSHandlingType WSHandling
        {
            set { wshandling = value; }
            get { return wshandling; }
        }

        public bool IsComment
		{
			set { isComment = value; }
			get { return isComment; }
		}

        public bool IsContextID
        {
            set { isContextID = value; }
            get { return isContextID; }
        }

		/// <summary>
		/// Adds an XmlAttribute_v2 for each name not yet present, compared exactly with the stored
		/// trimmed names. A name repeated within the argument is added once, because the second
		/// pass finds the entry just added.
		/// </summary>
		public void AddAttributes(string[] attributenames)
		{
			for (int j = 0; j < attributenames.Length; j++)
			{
				bool found = false;
				foreach (XmlAttribute_v2 a in attributes)
				{
					if (a.Name == attributenames[j])
						found = true;
				}
				if (!found) attributes.Add(new XmlAttribute_v2(attributenames[j]));
			}
		}

		/// <summary>
		/// Fills the first free slot; once all 16 are used, further occurrences are dropped without
		/// notice.
		/// </summary>
		public void AddOccurence(int beginline, int endline)
		{
			for (int i = 0; i < 16; i++)
			{
				if (occurences[i, 0] == 0)
				{
					occurences[i, 0] = beginline;
					occurences[i, 1] = endline;
					return;
				}
			}

		}

		public void AddEndOccurence(int line)
		{
			for (int i = 15; i >= 0; i--)
			{
				if (occurences[i, 0] != 0 && occurences[i, 1] == -1)
				{
					occurences[i, 1] = line;
					return;
				}
			}
		}

		public List<string> GetAttributeNames()
		{
			List<string> ret = new List<string>();
			foreach (XmlAttribute_v2 a in attributes)
			{
				if (!ret.Contains(a.Name)) ret.Add(a.Name);
			}

			return ret;
		}

        /// <summary>
        /// Returns the first attribute whose trimmed name matches, or null. In case-insensitive
        /// mode both names are lower-cased with the invariant culture, and the exact comparison
        /// below is skipped.
        /// </summary>
        public XmlAttribute_v2 GetAttribute(string name, bool handleNameCaseInsensitive)
        {
            foreach (XmlAttribute_v2 o in attributes) 
            {
                if (handleNameCaseInsensitive)
                    if (o.Name.ToLower(CultureInfo.InvariantCulture) == name.ToLower(CultureInfo.InvariantCulture))
						return o;
                    else
                        continue;
				
            if (o.Name == name)
				return o;
			}
			return null;
		}

        public XmlAttribute_v2 GetAttribute(string name)
        {
            return GetAttribute(name, false);
        }

		internal void RemoveAttribute(string attname)
		{
            // Walks backwards so that RemoveAt does not shift entries still to be visited; every
            // entry with this name is removed.
            for (int i = attributes.Count - 1; i >= 0; i--)
			{
                if ((attributes[i] as XmlAttribute_v2).Name == attname)
                    attributes.RemoveAt(i);
			}
		}

		/// <summary>
		/// Returns the number of occurences. 
		/// The occurences can be accessed with GetOccurenceStart(int idx) and GetOccurenceEnd(int idx) functions
		/// </summary>
		internal int GetOccurenceCount()
		{
			// occurences.Length counts both columns (32), so halving it gives the 16 slots. The
			// index of the first free slot equals the count because slots fill in order; a full
			// table gives 16.
			for (int i = 0; i < occurences.Length / 2; i++)
			{
				if (occurences[i, 0] == 0) return i;
			}
			return 16;
		}

		/// <summary>
		/// Returns the ith occurence's starting line
		/// </summary>
		internal int GetOccurenceStart(int idx)
		{
			return occurences[idx, 0];
		}

		/// <summary>
		/// Returns the ith occurence's ending line.
		/// Use this function only if the result of GetSameOccurenceCount(int) is 0
		/// </summary>
		internal int GetOccurenceEnd(int idx)
		{
			return occurences[idx, 1];
		}

		/// <summary>
		/// Returns the number of occurences with the same beginning line as the ith.
		/// </summary>
		internal int GetSameOccurenceCount(int idx)
		{
			int cnt = 0;
			for (int i = idx-1; i >=0; i--)
			{
				if (occurences[i, 0] == occurences[idx, 0]) cnt++;
			}
			return cnt;
		}

		/// <summary>
		/// The inline or structural abbreviation always comes first, and every later entry is
		/// preceded by a semicolon. The whitespace entry is always added, so the result contains at
		/// least one semicolon.
		/// </summary>
		internal string GetInfo()
		{
			string info = "";
			if (inline)
			{
				info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevInline");
			}
			else
			{
				info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevStruct");
			}
			if (nontrans)
			{
				info += ";" + RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevNonTrans");
			}
			if (placeholder)
			{
				info += ";" + RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevPlaceholder");
			}

			info += ";";
			switch (wshandling)
			{
				case WSHandlingType.Inherit:
					info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevInherit");
					break;
				case WSHandlingType.Normalize:
					info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevNormalize");
					break;
				case WSHandlingType.Preserve:
					info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevPreserve");
					break;
			}
			if (isContextID)
			{
				info += ";" + RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevContext");
			}

			if (isComment)
			{
				info += ";" + RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevComment");
			}

			return info;
		}

		/// <summary>
		/// Summary of the first attribute with exactly this name, or an empty string if there is
		/// none.
		/// </summary>
		internal string GetInfo(string attname)
		{
			foreach (XmlAttribute_v2 a in attributes)
			{
				if (a.Name == attname)
				{
					return a.GetInfo();
				}
			}

			return "";
		}

		#region Functions for storing and retrieving filter configuration object
		/// <summary>
		/// Booleans are written as "yes" or "no", and enums through ToString as the member names
		/// that Load matches.
		/// </summary>
		internal void Save(XmlTextWriter config)
		{
			config.WriteStartElement(Tag_Tag);
			config.WriteAttributeString(Att_Name, name.Trim());
			config.WriteAttributeString(Att_Inline, inline ? Val_Yes : Val_No);
			config.WriteAttributeString(Att_Placeholder, placeholder ? Val_Yes : Val_No);
			config.WriteAttributeString(Att_IsContext, isContextID ? Val_Yes : Val_No);
			config.WriteAttributeString(Att_IsComment, isComment ? Val_Yes : Val_No);
			config.WriteAttributeString(Att_NonTranslated, nontrans ? Val_Yes : Val_No);
			config.WriteAttributeString(Att_WSHandling, wshandling.ToString());
			config.WriteAttributeString(Att_BreakSegmentAfterTag, breakSegmentAfterTag.ToString());
			config.WriteAttributeString(Att_TreatAsSegmentPartBreak, treatAsSegmentPart ? Val_Yes : Val_No);
			config.WriteAttributeString(Att_HideTranslatableAttsInDynamicNontransCase, hideTranslatableAttsInDynamicNontransCase ? Val_Yes : Val_No);
			config.WriteAttributeString(Att_BreakSegmentAtNewLineIfTagIsWsPreserve, breakSegmentAtNewLineIfTagIsWsPreserve ? Val_Yes : Val_No);

			config.WriteStartElement(Tag_Attributes);
			foreach (XmlAttribute_v2 a in attributes)
			{
				a.Save(config);
			}
			// A full end tag is written even with no attributes, because Load reads the node after
			// the Attributes start and expects this end tag there.
			config.WriteFullEndElement();

			config.WriteFullEndElement();
		}

		/// <summary>
		/// Reads a Tag element at the reader's position. The name, inline, placeholder, iscontxt,
		/// nontranslated and wshandling settings must be present or null is returned; the others
		/// are optional and keep the field defaults. On success the reader is past the Tag end tag.
		/// </summary>
		internal static XmlTag_v2 Load(XmlTextReader config, XmlFilterConfiguration_v2.XmlConfigVersion detectedversion)
		{
			if (config.NodeType != XmlNodeType.Element || config.Name != Tag_Tag)
				return null;

			if (!config.MoveToAttribute(Att_Name))
				return null;

			XmlTag_v2 ret = new XmlTag_v2(config.Value.Trim());

			if (!config.MoveToAttribute(Att_Inline))
				return null;
			ret.inline = (config.Value == Val_Yes);

			if (!config.MoveToAttribute(Att_Placeholder))
				return null;
			ret.placeholder = (config.Value == Val_Yes);

			if (!config.MoveToAttribute(Att_IsContext))
				return null;
			ret.isContextID = (config.Value == Val_Yes);

			if (!config.MoveToAttribute(Att_IsComment))
				ret.isComment = false; // default value
			else 
				ret.isComment = (config.Value == Val_Yes);

			if (!config.MoveToAttribute(Att_NonTranslated))
				return null;
			ret.nontrans = (config.Value == Val_Yes);

			if (!config.MoveToAttribute(Att_WSHandling))
				return null;
			// An unknown value leaves the default Inherit.
			switch (config.Value)
			{
				case "Inherit":
					ret.wshandling = WSHandlingType.Inherit;
					break;
				case "Preserve":
					ret.wshandling = WSHandlingType.Preserve;
					break;
				case "Normalize":
					ret.wshandling = WSHandlingType.Normalize;
					break;
			}

			if (!config.MoveToAttribute(Att_BreakSegmentAfterTag))
				ret.breakSegmentAfterTag = SegmentBreakType.none;
			else switch (config.Value)
			{
				// The default shares the none branch, so an unknown value gives none.
				default: 
				case "none": 
					ret.breakSegmentAfterTag = SegmentBreakType.none;
					break;
				case "BreakAfterOpenTag": 
					ret.breakSegmentAfterTag = SegmentBreakType.BreakAfterOpenTag;
					break;
				case "BreakAfterCloseTag":
					ret.breakSegmentAfterTag = SegmentBreakType.BreakAfterCloseTag;
					break;
				case "BreakAfterAnyTag":
					ret.breakSegmentAfterTag = SegmentBreakType.BreakAfterAnyTag;
					break;
			}



			if (!config.MoveToAttribute(Att_TreatAsSegmentPartBreak))
				ret.treatAsSegmentPart = false;
			else ret.treatAsSegmentPart = (config.Value == Val_Yes);

			// default true
			if (config.MoveToAttribute(Att_HideTranslatableAttsInDynamicNontransCase))
				ret.hideTranslatableAttsInDynamicNontransCase = (config.Value == Val_Yes);


			if (!config.MoveToAttribute(Att_BreakSegmentAtNewLineIfTagIsWsPreserve))
				ret.breakSegmentAtNewLineIfTagIsWsPreserve = false;
			else ret.breakSegmentAtNewLineIfTagIsWsPreserve = (config.Value == Val_Yes);


			// The Attributes element is required. Each child is read by XmlAttribute_v2.Load,
			// which consumes its whole element, and one rejected attribute rejects the tag. The
			// two ReadEndElement calls consume the Attributes end tag and then the Tag end tag.
			if (!config.ReadToFollowing(Tag_Attributes))
				return null;

			config.Read();
			while (config.Name != Tag_Attributes && !config.EOF)
			{
				// detectedversion is passed through unchanged.
				XmlAttribute_v2 att = XmlAttribute_v2.Load(config, detectedversion);
				if (att == null)
					return null;

				ret.attributes.Add(att);
			}
			config.ReadEndElement();
			config.ReadEndElement();

			return ret;
		}

		#endregion
		/// <summary>
		/// An attribute whose name is already present is ignored, so the existing settings stay.
		/// </summary>
		public void AddAttribute(XmlAttribute_v2 aa)
		{
			foreach (XmlAttribute_v2 x in attributes)
				if (x.Name == aa.Name)
					return;

			attributes.Add(aa);
		}

        /// <summary>
        /// True if the tag is marked non-translated. Otherwise each configured attribute's rule is
        /// checked against the tag's value for that name, and a missing attribute triggers only
        /// NonTransIfNotSpecified. Example: a rule NonTransIfSpecified with values {"x"} gives true
        /// for lang="x", while lang="y" or no lang does not trigger it.
        /// </summary>
        public bool IsNonTranslatable(ITag tag)
        {
            if (this.NonTranslated)
                return this.NonTranslated;

            List<string> values = new List<string>();
            foreach (XmlAttribute_v2 a in attributes)
            {
                bool same = false;
                string val = null;
                // Names are matched exactly; if several tag attributes share the name, the last
                // one's value is used.
                foreach (Attr b in tag.Attributes)
                    if (b.Name == a.Name)
                        val = b.Value;
                
                if (val == null)
                {
                    if (a.NonTransType == AttributeNontranslatebleTypeForTag.NonTransIfNotSpecified)
                        return true;
                    else
                        continue;
                }

                switch (a.NonTransType)
                {
                    case AttributeNontranslatebleTypeForTag.NonTransIfNotSpecified:
                        // get all specified values
                        values.Clear();
                        values.AddRange(a.NonTransValues);

                        // check if found value among the specified
                        foreach (string x in values)
                            if (x == val) { same = true; break; }

                        // if not found among the specified... return true;
                        if (!same)
                            return true;

                        break;

                    case AttributeNontranslatebleTypeForTag.NonTransIfSpecified:
                        // get all specified values
                        values.Clear();
                        values.AddRange(a.NonTransValues);

                        // check if found value among the specified
                        foreach (string x in values)
                            if (x == val) { same = true; break; }

                        // if found among the specified... return true;
                        if (same)
                            return true;

                        break;

                    default:
                        continue;
                }
            }

            return false;
        }

        /// <summary>
        /// Inline tags always report false, even with context, comment or attribute settings.
        /// Otherwise the result is true if the tag is a context ID or comment, or any of its
        /// attributes has a context or comment setting.
        /// </summary>
        internal bool HasContextOrCommentSettings
        {
            get
            {
                if (inline)
                    return false;

                if (isContextID || isComment)
                    return true;

                foreach (XmlAttribute_v2 a in attributes)
                    if (a.HasContextOrCommentSettings)
                        return true;

                return false;
            }
        }

        /// <summary>
        /// BreakAfterCloseTag accepts every tag type except Open, and BreakAfterOpenTag every type
        /// except Close, so a tag that is neither open nor close qualifies under both.
        /// </summary>
        public bool BreakSegmentAfterTag(ITag tag)
        {
            if (this.breakSegmentAfterTag == SegmentBreakType.none)
                return false;


            if (this.breakSegmentAfterTag == SegmentBreakType.BreakAfterAnyTag)
                return true;


            if (this.breakSegmentAfterTag == SegmentBreakType.BreakAfterCloseTag && tag.Type != ITagType.Open)
                return true;


            if (this.breakSegmentAfterTag == SegmentBreakType.BreakAfterOpenTag && tag.Type != ITagType.Close)
                return true;

            return false;
        }

        internal int AttributeCount { get { return attributes.Count; } }
	}
}

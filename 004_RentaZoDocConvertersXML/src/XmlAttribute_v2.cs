/*
 * Holds the conversion settings for one XML attribute name. These cover whether its value is
 * translatable (fixed yes or no, or decided by name/value conditions on the other attributes of
 * the same tag), the required and filtered flags, the context and comment roles, and a
 * non-translatable rule with its list of specified values. Save writes these settings as an
 * Attribute element with two child lists. The static Load reads that element back from the
 * reader's current position and returns null when a required setting is missing or not recognised.
 * IsTranslatable applies the translatability setting to a concrete tag, while GetInfo and
 * HasContextOrCommentSettings summarise the settings for the owning XmlTag_v2.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

using RentaZo.Common;

namespace RentaZo.DocConverters.XML
{
    /// <summary>
    /// This class contains XML attribute related definitions of a configuration of XML file conversion
    /// </summary>
    [Serializable]
	public class XmlAttribute_v2
	{
        // function implementing public members related to the AttributeTranslatabilityType property
		#region public AttributeTranslatabilityType functions
        AttributeTranslatabilityType translatable = AttributeTranslatabilityType.no;

		public AttributeTranslatabilityType Translatable
		{
				set 
				{
					translatable = value;
				}
				get {return translatable;}
		}
		#endregion


		/// <summary>
		/// Element and attribute names of the saved configuration. Save and Load both use them, so
		/// renaming one changes the stored format, and files written with the old name would no
		/// longer load.
		/// </summary>
		private const string Tag_Attribute = "Attribute";
        private const string Att_Name = "name";
        private const string Att_Translatable = "translatable";
        private const string Att_Required = "required";
        private const string Att_Filtered = "filtered";
        private const string Att_Context = "context";
        private const string Att_Comment = "comment";
        private const string Att_NonTransType = "nontranstype";
        private const string Tag_NonTransSpecificValues = "NonTransSpecificValues";
        private const string Tag_NonTransSpecificValue = "NonTransSpecificValue";
        private const string Att_Value = "value";
        /// <summary>
        /// Boolean settings are stored as these two strings; Load treats anything other than "yes"
        /// as false.
        /// </summary>
        private const string Val_Yes = "yes";
        private const string Val_No = "no";
        private const string Tag_TranslatabilityConditions = "TranslatabilityConditions";
        private const string Tag_TranslatabilityCondition = "TranslatabilityCondition";

        #region public Required and Filtered bool properties

        string name;
		bool required = false;
		bool filtered = false;

		/// <summary>
		/// Trimmed on every read because the constructor stores the name as given; XmlTag_v2
		/// compares attributes through this trimmed form.
		/// </summary>
		public string Name
		{
			get { return name.Trim(); }
		}

		public bool Required
		{
			set { required = value; }
			get { return required; }
		}

		public bool Filtered
		{
			set { filtered = value; }
			get { return filtered; }
		}
		#endregion

        // functions implementing public members related to the Context property
        # region public Context property related functions
        AttributeContextCommentType context = AttributeContextCommentType.None;

        public AttributeContextCommentType ContextType
        {
            set
            {
                context = value;
            }
            get { return context; }
        }
        #endregion
         
        // functions implementing public members related to the Comment property
        # region public Comment property related functions
        AttributeContextCommentType comment = AttributeContextCommentType.None;

        public AttributeContextCommentType CommentType
        {
            set
            {
                comment = value;
            }
            get
            {
                return comment;
            }
        }
        #endregion

        // functions implementing public members related to the NonTranslated checkbox on config panel
        #region public NonTransType property related functions
        AttributeNontranslatebleTypeForTag nontranstype = AttributeNontranslatebleTypeForTag.None;

        public AttributeNontranslatebleTypeForTag NonTransType
        {
            set
            {
                nontranstype = value;
            }
            get
            {
                return nontranstype;
            }
        }
        #endregion


		#region public TranslatabilityConditionAttribute
		// struct and functions implementing public members related to the Specified Values, that will be or not be translatable
		private List<string> specifiedValues = new List<string>();

		/// <summary>
		/// Returns a new array filled from the list, so changing the array does not change the
		/// stored values; an empty list gives an empty array.
		/// </summary>
		public string[] NonTransValues
		{
			get 
			{
				string[] res = new string[specifiedValues.Count];
				for (int i = 0; i < specifiedValues.Count; i++)
				{
					res[i] = specifiedValues[i];
				}
				return res;
			}
		}

		/// <summary>
		/// Replaces the list with the distinct values of the argument in first-seen order, e.g.
		/// {"a","b","a"} stores {"a","b"}; a null argument throws when enumerated.
		/// </summary>
		public void SetNonTransValues(string[] values)
		{
			specifiedValues.Clear();
			foreach (string x in values)
			{
				if (!specifiedValues.Contains(x))
					specifiedValues.Add(x);
			}
		}

		/// <summary>
		/// One condition: the name and the exact value that another attribute of the same tag must
		/// have for IsTranslatable to count the condition as met.
		/// </summary>
		[Serializable]
		private struct TranslatabilityCondition
		{
			public string attname;
			public string attval;
		}

		/// <summary>
		/// Filled only by Load and the copy constructor within this class. An empty list makes
		/// TranslatableIfAttNameValuePresent evaluate to false and
		/// TranslatableIfAttNameValueNotPresent to true.
		/// </summary>
		private List<TranslatabilityCondition> translatabilityConditions = new List<TranslatabilityCondition>();

		#endregion

		public XmlAttribute_v2(string name)
		{
			this.name = name;
		} 

		/// <summary>
		/// constructs a xml attribute item by copying the argument
		/// </summary>
        public XmlAttribute_v2(XmlAttribute_v2 a)
		{
			context = a.context;
			comment = a.comment;
			filtered = a.filtered;
			name = a.name;
            nontranstype = a.nontranstype;
			required = a.required;

			// Values and conditions are copied entry by entry into this object's own lists, so
			// later edits to one object's lists do not affect the other.
			specifiedValues.Clear();
			foreach (string s in a.specifiedValues)
			{
				specifiedValues.Add(s);
			}

			translatable = a.translatable;
			translatabilityConditions.Clear();
			TranslatabilityCondition tc;
			foreach (TranslatabilityCondition t in a.translatabilityConditions)
			{
				tc = new TranslatabilityCondition();
				tc.attval = t.attval;
				tc.attname = t.attname;
                translatabilityConditions.Add(tc);
			}
		}

		#region functions implementing private members
		/// <summary>
		/// Builds a short summary from localised abbreviations in a fixed order: translated (only
		/// for yes, not for the conditional modes), required, filtered, non-translatable rule,
		/// context, comment. A semicolon goes only between entries, so with just required and
		/// filtered set the result is those two abbreviations joined by one semicolon, and with
		/// nothing set it is empty.
		/// </summary>
		internal string GetInfo()
		{
			string info = "";
			if (translatable == AttributeTranslatabilityType.yes)
			{
				info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevTranslatedAtt");
			}
			if (required)
			{
				if (info.Length != 0) info += ";";
				info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevRequired");
			}
			if (filtered)
			{
				if (info.Length != 0) info += ";";
				info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevFiltered");
			}
			
			switch (nontranstype)
			{
				case AttributeNontranslatebleTypeForTag.NonTransIfNotSpecified:
					if (info.Length != 0) info += ";";
					info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevListedTranslateAtt");
					break;
				case AttributeNontranslatebleTypeForTag.NonTransIfSpecified:
					if (info.Length != 0) info += ";";
					info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevListedNontranslateAtt");
					break;
				default:
					break;
			}


			switch (context)
			{
				case AttributeContextCommentType.Content:
					if (info.Length != 0) info += ";";
					info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevContextForChildren");
					break;
				case AttributeContextCommentType.ContentAndSibling:
					if (info.Length != 0) info += ";";
					info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevContextForSibling");
					break;
				default: break;
			}

			switch (comment)
			{
				case AttributeContextCommentType.Content:
					if (info.Length != 0) info += ";";
					info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevCommentForChildren");
					break;
				case AttributeContextCommentType.ContentAndSibling:
					if (info.Length != 0) info += ";";
					info += RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevCommentForSibling");
					break;
				default: break;
			}

			return info;
		}
		#endregion


		#region Functions for storing and retrieving filter configuration object
		/// <summary>
		/// Writes one Attribute element with the settings as XML attributes, followed by a
		/// NonTransSpecificValues list and a TranslatabilityConditions list. Enums are written with
		/// ToString, which yields the member names that Load switches on.
		/// </summary>
		internal void Save(XmlTextWriter config)
		{
            config.WriteStartElement(Tag_Attribute);
			config.WriteAttributeString(Att_Name, name.Trim());

			config.WriteAttributeString(Att_Translatable, translatable.ToString());
			config.WriteAttributeString(Att_Required, required ? Val_Yes : Val_No);
			config.WriteAttributeString(Att_Filtered, filtered ? Val_Yes : Val_No);
			config.WriteAttributeString(Att_Context, context.ToString());
			config.WriteAttributeString(Att_Comment, comment.ToString());
			config.WriteAttributeString(Att_NonTransType, nontranstype.ToString());
            config.WriteStartElement(Tag_NonTransSpecificValues);
			foreach (string s in specifiedValues)
			{
                config.WriteStartElement(Tag_NonTransSpecificValue);
				config.WriteAttributeString(Att_Value, s);
				config.WriteEndElement();
			}
			// A full end tag is written even for an empty list, because Load reads the node after
			// the list start and expects the list's own end tag there; a self-closing list would
			// make Load return null.
			config.WriteFullEndElement();

			config.WriteStartElement(Tag_TranslatabilityConditions);
			foreach (TranslatabilityCondition t in translatabilityConditions)
			{
                config.WriteStartElement(Tag_TranslatabilityCondition);
				config.WriteAttributeString(Att_Name, t.attname);
				config.WriteAttributeString(Att_Value, t.attval);
				config.WriteEndElement();
			}
			// The same holds here: with a self-closing list, Load would step past it onto the
			// Attribute end tag and lose its place.
			config.WriteFullEndElement();


			config.WriteFullEndElement();
		}

		/// <summary>
		/// Reads an Attribute element at the reader's current position and, on success, leaves the
		/// reader after its end tag. The name, translatable, required, filtered, context and
		/// nontranstype settings must be present or null is returned; comment is optional and
		/// defaults to None.
		/// </summary>
		internal static XmlAttribute_v2 Load(XmlTextReader config, XmlFilterConfiguration_v2.XmlConfigVersion detectedversion)
		{
            if (config.NodeType != XmlNodeType.Element || config.Name != Tag_Attribute)
				return null;

            if (!config.MoveToAttribute(Att_Name))
				return null;

			// Trimmed here as well as by the Name getter.
			XmlAttribute_v2 ret = new XmlAttribute_v2(config.Value.Trim());

            if (!config.MoveToAttribute(Att_Translatable))
				return null;

            TranslatabilityCondition tc;
            // Accepts exactly the four member names that Save writes; anything else, including a
            // different letter case, rejects the whole element.
            switch (config.Value)
            {
                case Val_Yes:
                    ret.translatable = AttributeTranslatabilityType.yes;
                    break;
                case Val_No:
                    ret.translatable = AttributeTranslatabilityType.no;
                    break;
                case "TranslatableIfAttNameValueNotPresent":
                    ret.translatable = AttributeTranslatabilityType.TranslatableIfAttNameValueNotPresent;
                    break;
                case "TranslatableIfAttNameValuePresent":
                    ret.translatable = AttributeTranslatabilityType.TranslatableIfAttNameValuePresent;
                    break;
                default:
                    return null;
            }

            if (!config.MoveToAttribute(Att_Required))
				return null;
            // Any value other than "yes", including an unexpected string, gives false.
            ret.required = (config.Value == Val_Yes);

            if (!config.MoveToAttribute(Att_Filtered))
				return null;
            ret.filtered = (config.Value == Val_Yes);

            if (!config.MoveToAttribute(Att_Context))
				return null;
			switch (config.Value)
			{
				case "None":
                    ret.context = AttributeContextCommentType.None;
					break;
				case "Content":
                    ret.context = AttributeContextCommentType.Content;
					break;
				case "ContentAndSibling":
                    ret.context = AttributeContextCommentType.ContentAndSibling;
					break;
				default:
					return null;
			}

            // A missing comment setting means None, so elements written without it still load; a
            // present but unknown value still rejects the element.
            if (!config.MoveToAttribute(Att_Comment))
                ret.comment = AttributeContextCommentType.None;
            else switch (config.Value)
            {
                case "None":
                    ret.comment = AttributeContextCommentType.None;
                    break;
                case "Content":
                    ret.comment = AttributeContextCommentType.Content;
                    break;
                case "ContentAndSibling":
                    ret.comment = AttributeContextCommentType.ContentAndSibling;
                    break;
                default:
                    return null;
            }

            if (!config.MoveToAttribute(Att_NonTransType))
                return null;

            // With no default branch, an unrecognised value keeps the field's initial None instead
            // of rejecting the element.
            switch (config.Value)
            {
                case "None":
                    ret.nontranstype = AttributeNontranslatebleTypeForTag.None;
                    break;
                case "NonTransIfSpecified":
                    ret.nontranstype = AttributeNontranslatebleTypeForTag.NonTransIfSpecified;
                    break;
                case "NonTransIfNotSpecified":
                    ret.nontranstype = AttributeNontranslatebleTypeForTag.NonTransIfNotSpecified;
                    break;
            }

            // Skips forward to the values list, which must be present. Read then moves to its
            // first child, or to the list's end tag when it is empty.
            if (!config.ReadToFollowing(Tag_NonTransSpecificValues))
				return null;
			config.Read();
			// Each child must be a NonTransSpecificValue element with a value attribute, or null
			// is returned. Values are added as read, without the duplicate check of
			// SetNonTransValues. After MoveToAttribute the reader sits on the attribute, and Read
			// moves on to the next node.
			while (config.Name != Tag_NonTransSpecificValues && !config.EOF)
			{
                if (config.Name != Tag_NonTransSpecificValue)
					return null;
                if (!config.MoveToAttribute(Att_Value))
					return null;

				ret.specifiedValues.Add(config.Value);

				config.Read();
			}
			// Consumes the list's end tag so the reader stands on whatever follows it.
			config.ReadEndElement();

			// The conditions list is optional and is read only when it directly follows the values
			// list.
			if (config.Name == Tag_TranslatabilityConditions)
			{
				config.Read();
				ret.translatabilityConditions.Clear();
                // Loops while the current node is a TranslatabilityCondition; each one needs both
                // name and value attributes or the element is rejected.
                while (config.Name == Tag_TranslatabilityCondition)
                {
                    tc = new TranslatabilityCondition();

                    if (!config.MoveToAttribute(Att_Name))
                        return null;
                    tc.attname = config.Value;

                    if (!config.MoveToAttribute(Att_Value))
                        return null;
                    tc.attval = config.Value;

                    ret.translatabilityConditions.Add(tc);

                    config.Read();
                }
                config.ReadEndElement();
			}

            // Skips any remaining nodes up to the Attribute end tag and then consumes it, leaving
            // the reader on the next sibling.
            while (config.Name != Tag_Attribute && !config.EOF)
            {
				config.Read();
			}
			config.ReadEndElement();

            return ret;
		}

		#endregion


		/// <summary>
		/// True when either context or comment is Content or ContentAndSibling; None on both gives
		/// false. XmlTag_v2.HasContextOrCommentSettings asks this of each attribute.
		/// </summary>
		internal bool HasContextOrCommentSettings
		{
			get
			{
				switch (context)
				{
					case AttributeContextCommentType.Content:
					case AttributeContextCommentType.ContentAndSibling:
						return true;
					default:
						switch (comment)
						{
							case AttributeContextCommentType.Content:
							case AttributeContextCommentType.ContentAndSibling:
								return true;
							default:
								return false;
						}

				}

			}
		}

		//returns false if the current attribute is not translatable within the tag
        public bool IsTranslatable(ITag tag, bool handleNamesCaseInsensitive)
        {
			// The fixed modes answer without inspecting the tag.
			if (this.translatable == AttributeTranslatabilityType.yes)
			{
				// solved
                return true;
			}

			if (this.translatable == AttributeTranslatabilityType.no)
			{
				// solved
				return false;
			}
            

			// True as soon as any tag attribute matches any condition. A match needs the same name
			// (exact, or lower-cased with the invariant culture when handleNamesCaseInsensitive is
			// set) and exactly the same value, compared with case. Example: with condition
			// type=code, type="code" gives true and type="Code" gives false.
			if (this.translatable == AttributeTranslatabilityType.TranslatableIfAttNameValuePresent)
            {

				foreach (Attr att in tag.Attributes)
					foreach (TranslatabilityCondition x in translatabilityConditions)
					{
						if (x.attname == att.Name || (handleNamesCaseInsensitive && x.attname.ToLower(CultureInfo.InvariantCulture) == att.Name.ToLower(CultureInfo.InvariantCulture)))
						{
							if (x.attval == att.Value)
							{
								// found conditions...
								// solved
								return true;
							}
						}
					}
				
				// !!! reaching this point means not solved condition.
				return false;
            }


			// Mirror of the case above: false on the first matching attribute and true otherwise,
			// so type="code" gives false here.
			if (this.translatable == AttributeTranslatabilityType.TranslatableIfAttNameValueNotPresent)
			{

				foreach (Attr att in tag.Attributes)
					foreach (TranslatabilityCondition x in translatabilityConditions)
					{
                        if (x.attname == att.Name || (handleNamesCaseInsensitive && x.attname.ToLower(CultureInfo.InvariantCulture) == att.Name.ToLower(CultureInfo.InvariantCulture)))
                            if (x.attval == att.Value)
                                // found conditions...
                                // solved
                                return false;

					}
				
				// !!! reaching this point means not solved condition.
				// solved
				return true;
			}

			// Reached only if translatable holds a value outside the four handled members.
			throw new Exception("This should be unreachable code!");
		}


    }
}

/*
 * Holds the settings of an XML document filter: sample files and an optional sample DTD used to
 * discover tags, encoding and whitespace options, the handled tags with their attributes, the
 * enabled entity groups, custom entities and imported entities. Most setters and list edits mark
 * the object Dirty only when something really changes, and they raise the sample file, tag or
 * entity list events. SaveDataContent and LoadDataContent write and read a single
 * RentaZoFilterConfiguration element whose children are looked up in a fixed order. Migrate and
 * ConvertToLegacyFormat map to and from the legacy XMLFilterConfiguration. During conversion,
 * GetEntity, GetEntityCount, TagList and GetHandledTagPrototype answer lookups, checking custom
 * entities before the enabled groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using RentaZo.Common;
using RentaZo.Common.Application;
using RentaZo.Common.ResFx;
using RentaZo.DocConverterFramework;

namespace RentaZo.DocConverters.XML
{		
	/// <summary>
	/// Serializable, so every field except dtdproc goes through binary serialization. The parsed
	/// DTD is not kept and is rebuilt on demand by ReadTagLists or ReadEntityLists.
	/// </summary>
	[Serializable]
	public class XmlFilterConfiguration_v2 : DocumentConverterConfigurationBase
	{
		/// <summary>
		/// Names of the two synthetic inline tags and their single attribute. TagList builds these
		/// tags fresh and appends them after the handled tags on every call; they are never stored
		/// in handledTags and so are never saved.
		/// </summary>
		public const string EntityTagName = "mq:ch";
		public const string EntityAttributeName = "val";
		public const string InlineNonTransTagName = "mq:nt";
		public const string InlineNonTransAttributeName = "val";
		
		/// <summary>
		/// Sentinel meaning "use the input encoding". It is stored in outputEncodingKey and in
		/// per-file keys, OeName maps it to the input encoding, and GetStoredEncodingForFile also
		/// returns it for a path it does not know.
		/// </summary>
		public const int SameAsOriginalEncodingKey = -1;

		/// <summary>
		/// Booleans are stored as these two strings. On load, any value other than the exact "yes"
		/// reads as false, so "Yes" or "1" would switch an option off.
		/// </summary>
		private const string Val_Yes = "yes";
		private const string Val_No = "no";
		/// <summary>
		/// Element and attribute names shared by SaveDataContent and LoadDataContent. Renaming one
		/// makes files that were already written unreadable, because the reader looks each name up
		/// literally.
		/// </summary>
		private const string Tag_SampleFileList = "SampleFileList";
		private const string Att_Name = "name";
		private const string Att_Version = "version";
		private const string Tag_SampleDTDPath = "SampleDTDPath";
		private const string Att_Value = "value";
		private const string Tag_GeneralOptions = "GeneralOptions";
		private const string Att_LogWarnings = "logwarnings";
		private const string Att_ImportComments = "importcomments";
		private const string Att_DetectEncoding = "detectencoding";
		private const string Att_InputEncodingKey = "inputencodingkey";
		private const string Att_OutputEncodingKey = "outputencodingkey";
		private const string Att_NormalizeWS = "normalizews";
		private const string Att_ObserveXmlSpaceAttribute = "observexmlspace";
		private const string Att_RestoreEntities = "restoreentities";
		private const string Att_AssocDTD = "assocdtd";
		private const string Att_TreatNewLinesAsSegmentBreak = "treatnewlinesassegmentbreak";
		private const string Att_HasProcessingInstructionAttributes = "hasprocessinginstructionattributes";
		private const string Tag_HandledTags = "HandledTags";
		/// <summary>
		/// The spelling "EntityGroupes" is part of the stored format and must match in both the
		/// writer and the reader.
		/// </summary>
		private const string Tag_EntityGroupes = "EntityGroupes";
		private const string Tag_EntityGroupe = "EntityGroupe";
		private const string Tag_CustomEntities = "CustomEntities";

		/// <summary>
		/// Written to the filtername attribute. LoadDataContent rejects any file whose filtername
		/// is not exactly this string.
		/// </summary>
		public const string Val_FilterName = "XML Filter";

		/// <summary>
		/// Raised with no arguments after a list changes, and null-checked before each call. The
		/// sample file event comes from the add and remove methods. The tag event comes from
		/// AddHandledTag(string), PopulateHandledTagsFromSampleFiles, RemoveTag and Clear. The
		/// entity event comes from PopulateEntityListFromSampleFiles, RemoveEntity and
		/// AddHandledEntity.
		/// </summary>
		public event SimpleEventHandler SampleFileListChangedEvent;
		public event SimpleEventHandler TagListChangedEvent;
		public event SimpleEventHandler EntityListChangedEvenet;

		/// <summary>
		/// Version string written on save. V2 is the only value, so LoadDataContent accepts only
		/// the literal "V2".
		/// </summary>
		private XmlConfigVersion CurrentVersion { get { return XmlConfigVersion.V2; } }
		
		/// <summary>
		/// ImportConfiguration produces only Success, SuccessMigration and IncorrectFile.
		/// </summary>
		public enum ConfigImportResult
		{			
			Success, UsedName, IncorrectFile, SuccessMigration
		}

		/// <summary>
		/// Parsed from the version attribute. Adding a value means adding a case to both switches
		/// in LoadDataContent.
		/// </summary>
		internal enum XmlConfigVersion
		{
			V2
		}
		
		/// <summary>
		/// Stays null until it is assigned. LoadDataContent only checks that the name attribute
		/// exists and never reads its value, so LoadBuiltInConfigFile sets the name from the file
		/// name instead.
		/// </summary>
		private string name = null;
		/// <summary>
		/// ArrayList of SampleFile objects. AddSampleFile keeps the paths unique by exact string
		/// comparison.
		/// </summary>
		private ArrayList sampleFiles = new ArrayList();
		private string sampleDTDPath = null;
		/// <summary>
		/// Parsed form of sampleDTDPath, created lazily by ReadTagLists or ReadEntityLists. The
		/// SampleDTDPath setter and CopyData reset it to null so that the next read parses the
		/// current path.
		/// </summary>
		[NonSerialized]
		private DtdProcessor dtdproc = null;

		private bool logWarnings = false;

		private bool importComments = false;
		
		private bool detectEncoding = true;
		/// <summary>
		/// Defaults to the UTF-8 code page, while the output key defaults to the "same as input"
		/// sentinel.
		/// </summary>
		private int inputEncodingKey = Encoding.UTF8.CodePage;
		private int outputEncodingKey = SameAsOriginalEncodingKey;
		private bool normalizeWhiteSpace = true;
		private bool treatNewLineAsSegmentBreak = false;
		private bool observeSpaceAttribute = true;
		private bool restoreCustomEntities = false;
		private string dtdname = null;
		/// <summary>
		/// List of XmlTag_v2. Both AddHandledTag overloads skip existing names, but LoadDataContent
		/// adds whatever the file holds, which is why RemoveTag removes every entry with a matching
		/// name.
		/// </summary>
		protected ArrayList handledTags = new ArrayList();

		/// <summary>
		/// Boxed XmlEntityGroupes values. Their order is the lookup order of GetEntity,
		/// GetEntity(int) and GetEntityCount.
		/// </summary>
		private ArrayList supportedEntityGroupes = new ArrayList();
		/// <summary>
		/// Custom entities. AddHandledEntity and LoadDataContent append without checking for
		/// duplicate names or codes.
		/// </summary>
		private ArrayList handledEntities = new ArrayList();

		private ImportedEntityCollection_v2 iec = new ImportedEntityCollection_v2();

		/// <summary>
		/// Entries are matched against a name lowercased with the invariant culture, so an entry
		/// only matches if it is itself stored in lowercase.
		/// </summary>
		protected List<string> EmptyOpenTags = new List<string>();
		public ImportedEntityCollection_v2 ImportedEntities { get	{ return iec; } }

		/// <summary>
		/// This class only ever sets it to true; clearing it is left to whoever owns the object.
		/// </summary>
		private bool dirty;
		public bool Dirty	{ get { return dirty; } set { dirty = value; } }

		private bool hasProcessingInstructionAttributes = false;
		public bool HasProcessingInstructionAttributes
		{
			get { return hasProcessingInstructionAttributes; }
			set { hasProcessingInstructionAttributes = value; }
		}

		/// <summary>
		/// Delegates to the two-flag constructor with true and false.
		/// </summary>
		public XmlFilterConfiguration_v2() : this(true, false) { }

		/// <summary>
		/// Every new configuration starts with XMLPredefined enabled. AddSupportedEntityGroup sets
		/// Dirty, so a freshly built instance is already Dirty. A file loaded into it keeps
		/// XMLPredefined even when the file does not list that group.
		/// </summary>
		public XmlFilterConfiguration_v2(bool xmlc, bool basicf) : base(xmlc, basicf)
		{
			AddSupportedEntityGroup(XmlEntityGroupes.XMLPredefined);
		}
		
		/// <summary>
		/// Makes two passes over handledTags. The first counts the inline tags to size the array,
		/// and the second fills it in list order. For example, three handled tags of which two are
		/// inline give an array of length 2. An attribute counts as translatable only when its
		/// Translatable value is yes.
		/// </summary>
		public override XmlITag[] GetInlineTagsInfo()
		{
			int c = 0;
			for (int i = 0; i < handledTags.Count; i++)
			{
				if ((handledTags[i] as XmlTag_v2).Inline) c++;
			}

			XmlITag[] ret = new XmlITag[c];
			c = 0;

			for (int i = 0; i < handledTags.Count; i++)
			{
				if ((handledTags[i] as XmlTag_v2).Inline)
				{
					XmlTag_v2 tag = handledTags[i] as XmlTag_v2;
					
					// Assumes AttributeCount equals the number of names returned by
					// GetAttributeNames, since the array is sized from one and indexed from the
					// other.
					XmlIAttribute[] iatts = new XmlIAttribute[tag.AttributeCount];
					List<string> attnames = tag.GetAttributeNames();
					for (int a = 0; a < tag.AttributeCount; a++)
					{
						XmlAttribute_v2 att = tag.GetAttribute(attnames[a]);
						iatts[a] = new XmlIAttribute(att.Name, att.Required, att.Translatable == AttributeTranslatabilityType.yes);
					}
					
					ret[c++] = new XmlITag(tag.Name, tag.Placeholder, iatts);
				}
			}

			return ret;
		}

		/// <summary>
		/// The argument is lowercased with the invariant culture before the lookup, and a null name
		/// throws.
		/// </summary>
		public virtual bool TreatOpenTagAsEmpty(string tagname)
		{
			return EmptyOpenTags.Contains(tagname.ToLower(CultureInfo.InvariantCulture));
		}


		// This one is used by IDML, where the TUs are not in a segmented document, and not only constructed
		// from a list of tags and attributes.
		public override ITag GetHandledTagPrototype(string name, List<string> attnames)
		{
			ITag tag;
			int i;
			
			// A configuration named exactly "inx" bypasses handledTags. Every given attribute name
			// becomes a filtered attribute with TextHolderSegment -1.
			if (this.name == "inx")
			{
				tag = new ITag();
				tag.Name = name;

				tag.Attributes = new Attr[attnames.Count];
				for (i = 0; i < tag.Attributes.Length; ++i)
				{
					tag.Attributes[i] = new Attr();
					tag.Attributes[i].Name = attnames[i];
					tag.Attributes[i].Filtered = true;
					tag.Attributes[i].TextHolderSegment = -1;
				}

				return tag;
			}

			// Outside the "inx" case, the lookup is by exact tag name. An unknown tag gives null,
			// and the attnames argument is ignored because the attributes come from the stored tag
			// definition.
			XmlTag_v2 ourTag = GetTag(name);
			if (ourTag == null)
			{
				return null;
			}
				
			tag = new ITag();
			tag.Name = ourTag.Name;

			List<string> ournames = ourTag.GetAttributeNames();
			tag.Attributes = new Attr[ournames.Count];
			for (i = 0; i < ournames.Count; ++i)
			{
				XmlAttribute_v2 ourAtt = ourTag.GetAttribute(ournames[i]);
				tag.Attributes[i] = new Attr();
				Attr attr = tag.Attributes[i];
				attr.Name = ourAtt.Name;
				attr.Filtered = ourAtt.Filtered;
				attr.TextHolderSegment = -1;
			}

			return tag;
		}

		public override string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
		public string SampleDTDPath
		{
			get
			{
				return sampleDTDPath;
			}
			set
			{
				// An unchanged value returns early. Any other value drops the parsed DTD, so the
				// next ReadTagLists or ReadEntityLists parses the new file.
				if (sampleDTDPath == value) return;
				dtdproc = null;
				Dirty = true;
				sampleDTDPath = value;
			}
		}

		public bool LogWarnings
		{
			get
			{
				return logWarnings;
			}
			set
			{
				// Each option setter from here on returns early when the value is unchanged, so
				// assigning the same value leaves Dirty as it was.
				if (logWarnings == value) return;
				Dirty = true;
				logWarnings = value;
			}
		}
		public bool ImportComments
		{
			get
			{
				return importComments;
			}
			set
			{
				if (importComments == value) return;
				Dirty = true;
				importComments = value;
			}
		}
		public bool DetectEncoding
		{
			get
			{
				return detectEncoding;
			}
			set
			{
				if (detectEncoding == value) return;
				Dirty = true;
				detectEncoding = value;
			}
		}
		public bool NormalizeWhiteSpaceByDef
		{
			get
			{
				return normalizeWhiteSpace;
			}
			set
			{
				if (normalizeWhiteSpace == value) return;
				Dirty = true;
				normalizeWhiteSpace = value;
			}
		}
		public bool TreatNewLineAsSegmentBreak
		{
			get
			{
				return treatNewLineAsSegmentBreak;
			}
			set
			{				
				if (treatNewLineAsSegmentBreak == value) return;
				Dirty = true;
				treatNewLineAsSegmentBreak = value;
			}
		}
		public bool ObserveSpaceAttribute
		{
			get
			{
				return observeSpaceAttribute;
			}
			set
			{
				if (observeSpaceAttribute == value) return;
				Dirty = true;
				observeSpaceAttribute = value;
			}
		}
		public bool RestoreCustomEntities
		{
			get
			{
				return restoreCustomEntities;
			}
			set
			{
				if (restoreCustomEntities == value) return;
				Dirty = true;
				restoreCustomEntities = value;
			}
		}
		public int InputEncodingKey
		{
			get
			{
				return inputEncodingKey;
			}
			set
			{
				// No range check is made here. An invalid code page only fails later, when OeName
				// calls Encoding.GetEncoding.
				if (inputEncodingKey == value) return;
				Dirty = true;
				inputEncodingKey = value;
			}
		}
		public int OutputEncodingKey
		{
			get
			{
				return outputEncodingKey;
			}
			set
			{
				if (outputEncodingKey == value) return;
				Dirty = true;
				outputEncodingKey = value;
			}
		}
		public string DtdName
		{
			get
			{
				return dtdname;
			}
			set
			{
				if (dtdname == value) return;
				Dirty = true;
				dtdname = value;
			}
		}

		public void AddSampleFile(string[] files)
		{
			// Adds each path not already present. Dirty and one event follow only if at least one
			// path was new. For example, ["a","b","a"] with "a" already stored adds only "b" and
			// raises the event once.
			bool changed = false;
			foreach (string filepath in files)
			{
				bool newly_added = AddSampleFile(filepath);
				changed = newly_added ? true : changed;
			}			
			if (changed)
			{
				if (SampleFileListChangedEvent != null) SampleFileListChangedEvent();
				Dirty = true;
			}
		}

		public void RemoveSampleFile(string[] files)
		{
			bool changed = false;
			foreach (string filepath in files)
			{
				bool removed = RemoveSampleFile(filepath);
				// The call to RemoveSampleFile sits on the line before, so it runs for every path
				// even after changed becomes true.
				changed = changed ? true : removed;
			}
			if (changed)
			{
				Dirty = true;
				if (SampleFileListChangedEvent != null) SampleFileListChangedEvent();
			}
		}
		public void RemoveAllSampleFiles()
		{
			// An already empty list raises no event and leaves Dirty unchanged.
			bool changed = sampleFiles.Count > 0;
			sampleFiles.Clear();
			if (changed)
			{
				Dirty = true;
				if (SampleFileListChangedEvent != null) SampleFileListChangedEvent();
			}
		}

		private bool RemoveSampleFile(string s)
		{
			foreach (SampleFile sf in sampleFiles)
			{
				if (sf.Path == s)
				{
					// Returning right after Remove is required: continuing the foreach over a
					// modified ArrayList would throw InvalidOperationException. Only the first
					// entry with that path is removed.
					sampleFiles.Remove(sf);
					return true;
				}
			}
			return false;
		}
		private bool AddSampleFile(string path)
		{
			foreach (SampleFile sf in sampleFiles)
			{
				// Paths are compared case-sensitively, so "A.xml" and "a.xml" become two separate
				// sample files.
				if (sf.Path == path) return false;
			}
			SampleFile nsf = new SampleFile(path);
			sampleFiles.Add(nsf);
			return true;
		}

		public string[] SampleFilePaths
		{
			get
			{
				// Builds a new array on every call, in the order the files were added.
				string[] ret = new string[sampleFiles.Count];
				for (int i = 0; i < sampleFiles.Count; i++)
				{
					ret[i] = (sampleFiles[i] as SampleFile).Path;
				}
				return ret;
			}
		}
		public int GetStoredEncodingForFile(string path)
		{
			foreach (SampleFile sf in sampleFiles)
			{
				if (sf.Path == path) return sf.EncodingKey;
			}
			// An unknown path gives the same result as a file whose encoding is set to "same as
			// original".
			return SameAsOriginalEncodingKey;
		}
		public void SetStoredEncodingForFile(string path, int key)
		{
			// An unknown path is ignored silently. Dirty is set only when the stored key actually
			// changes.
			foreach (SampleFile sf in sampleFiles)
			{
				if (sf.Path == path)
				{
					if (sf.EncodingKey == key) return;
					Dirty = true;
					sf.EncodingKey = key;
					return;
				}
			}
		}

		internal void ReadTagLists(TaglistUpdateProcessForm tupf)
		{
			// Each sample file reads its tags with progress reported to the form. The DTD is
			// parsed only once, and only for a non-empty path; GetSampleFileTagNames and
			// PopulateAttributesFromSampleFiles consult the DTD only after this has created it.
			foreach (SampleFile sf in sampleFiles)
			{
				sf.ReadTagList(tupf);
			}

			if (dtdproc == null && SampleDTDPath != null && SampleDTDPath.Length > 0)
			{
				dtdproc = new DtdProcessor(sampleDTDPath);
			}
		}

		internal void AddHandledTag(string name)
		{
			// Exact, case-sensitive name check. An existing name returns without marking Dirty or
			// raising the event.
			foreach (XmlTag_v2 hdt in handledTags)
			{
				if (hdt.Name == name) return;
			}
			Dirty = true;
			handledTags.Add(new XmlTag_v2(name));
			if (TagListChangedEvent != null) TagListChangedEvent();
		}
		internal List<string> GetSampleFileTagNames()
		{
			// Union of tag names in first-seen order, taking the sample files first and the DTD
			// last. For example, file one [p,b], file two [b,i] and DTD [i,ul] give [p,b,i,ul].
			List<string> ret = new List<string>();
			foreach (SampleFile sf in sampleFiles)
			{
				List<string> tarr = sf.GetTagNames();
				foreach (string name in tarr)
				{
					if (!ret.Contains(name)) ret.Add(name);
				}
			}

			if (dtdproc != null)
			{
				string[] tarr = dtdproc.FoundTagNames;
				foreach (string name in tarr)
				{
					if (!ret.Contains(name)) ret.Add(name);
				}
			}

			return ret;
		}
		
		public override void SaveDataContent(Stream stream)
		{
			// The child elements are written in the exact order LoadDataContent searches for them
			// with ReadToFollowing. Reordering them here without changing the reader breaks
			// loading.
			using (XmlTextWriter xtw = new XmlTextWriter(stream, Encoding.UTF8))
			{
				xtw.Formatting = System.Xml.Formatting.Indented;
				xtw.WriteStartElement("RentaZoFilterConfiguration");
				xtw.WriteAttributeString("filtername", Val_FilterName);
				xtw.WriteAttributeString(Att_Version, CurrentVersion.ToString());
				xtw.WriteAttributeString(Att_Name, name);
				// The lists end with WriteFullEndElement so an empty list still has an explicit
				// end tag. The reader's Read after the start tag then lands on that end tag and
				// its loop stops, instead of running past into the next element.
				xtw.WriteStartElement(Tag_SampleFileList);
				foreach (SampleFile sf in sampleFiles)
				{
					sf.Save(xtw);
				}
				xtw.WriteFullEndElement();
				// This element carries only an attribute, so a short empty element is enough; the
				// reader never looks inside it.
				xtw.WriteStartElement(Tag_SampleDTDPath);
				xtw.WriteAttributeString(Att_Value, sampleDTDPath);
				xtw.WriteEndElement();
				xtw.WriteStartElement(Tag_GeneralOptions);
				// The general options share one element as attributes. Booleans are written as the
				// yes/no strings, and encoding keys as integers, with -1 meaning "same as input".
				xtw.WriteAttributeString(Att_LogWarnings, logWarnings ? Val_Yes : Val_No);
				xtw.WriteAttributeString(Att_ImportComments, importComments ? Val_Yes : Val_No);
				xtw.WriteAttributeString(Att_DetectEncoding, detectEncoding ? Val_Yes : Val_No);
				xtw.WriteAttributeString(Att_InputEncodingKey, inputEncodingKey.ToString());
				xtw.WriteAttributeString(Att_OutputEncodingKey, outputEncodingKey.ToString());
				xtw.WriteAttributeString(Att_NormalizeWS, normalizeWhiteSpace ? Val_Yes : Val_No);
				xtw.WriteAttributeString(Att_ObserveXmlSpaceAttribute, observeSpaceAttribute ? Val_Yes : Val_No);
				xtw.WriteAttributeString(Att_RestoreEntities, restoreCustomEntities ? Val_Yes : Val_No);
				xtw.WriteAttributeString(Att_AssocDTD, dtdname);
				xtw.WriteAttributeString(Att_TreatNewLinesAsSegmentBreak, treatNewLineAsSegmentBreak ? Val_Yes : Val_No);
				xtw.WriteAttributeString(Att_HasProcessingInstructionAttributes, hasProcessingInstructionAttributes ? Val_Yes : Val_No);
				xtw.WriteEndElement();
				xtw.WriteStartElement(Tag_HandledTags);
				foreach (XmlTag_v2 tag in handledTags)
				{
					tag.Save(xtw);
				}
				xtw.WriteFullEndElement();
				xtw.WriteStartElement(Tag_EntityGroupes);
				// Each group is written by its enum name, which the reader's switch has to match
				// literally.
				foreach (XmlEntityGroupes eg in supportedEntityGroupes)
				{
					xtw.WriteStartElement(Tag_EntityGroupe);
					xtw.WriteAttributeString(Att_Value, eg.ToString());
					xtw.WriteEndElement();
				}
				xtw.WriteFullEndElement();
				xtw.WriteStartElement(Tag_CustomEntities);
				foreach (XmlEntity_v2 ce in handledEntities)
				{
					ce.Save(xtw);
				}
				xtw.WriteFullEndElement();
				// The imported entity collection follows the custom entity list directly.
				// LoadDataContent calls ImportedEntityCollection_v2.Load right after that list's
				// loop.
				iec.Save(xtw);

				xtw.WriteFullEndElement();
			}
		}

		public static XmlFilterConfiguration_v2 LoadBuiltInConfigFile(string filename)
		{
			// This is a substring test, so any path that contains the
			// ResourceStorage.ResourcesRootFolder text is refused with an ApplicationException.
			if (filename.Contains(ResourceStorage.ResourcesRootFolder))
			{
				throw new ApplicationException("An Xml filter configuration which is a resource must not be loaded this way. Only the built-in configurations can be loaded by this function.");
			}
			XmlFilterConfiguration_v2 nfc = null;
			using (Stream strm = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// Loads into a fresh instance, because LoadDataContent appends to the lists
				// instead of replacing them.
				nfc = new XmlFilterConfiguration_v2();
				nfc.LoadDataContent(strm);
				// The name is taken from the file name without its extension, so "Docbook.xml"
				// becomes "Docbook", whatever the name attribute inside says.
				nfc.name = Path.GetFileNameWithoutExtension(filename);
			}
			return nfc;
		}

		public override void LoadDataContent(Stream stream)
		{
			// Appends to the existing lists and leaves fields at their current values when an
			// attribute is missing, so it expects a freshly constructed instance. Structural
			// problems throw InvalidDataException; a non-numeric encoding key throws from
			// int.Parse.
			using (XmlTextReader xtr = new XmlTextReader(stream))
			{
				// With Significant whitespace handling, the indentation written by SaveDataContent
				// is skipped, so Read moves from one element straight to the next.
				xtr.WhitespaceHandling = WhitespaceHandling.Significant;
				// With no resolver, external DTDs and entities referenced by the configuration
				// file are not fetched.
				xtr.XmlResolver = null;
				
				// The header check requires the root element, a filtername equal to
				// Val_FilterName, and the presence of both the name and version attributes.
				if (!xtr.ReadToFollowing("RentaZoFilterConfiguration"))
				{
					throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
				}
				if (!xtr.MoveToAttribute("filtername"))
				{
					throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
				}
				if (xtr.Value != Val_FilterName)
				{
					throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
				}
				if (!xtr.MoveToAttribute(Att_Name))
				{
					throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
				}
				if (!xtr.MoveToAttribute(Att_Version))
				{
					throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
				}				

				XmlConfigVersion ver;
				// Only the literal "V2" is accepted; any other version string is treated as a
				// corrupt file.
				switch (xtr.Value)
				{
					case "V2":
						ver = XmlConfigVersion.V2;
						break;

					default:
						throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
				}
				
				switch (ver)
				{
					case XmlConfigVersion.V2:
						// List pattern used for every list below: find the start tag, Read onto
						// the first child or the end tag, then call Load until the reader reaches
						// the list's end tag or EOF. The loop relies on each Load moving the
						// reader forward, and a null result aborts the whole load.
						if (!xtr.ReadToFollowing(Tag_SampleFileList))
						{
							throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
						}
						xtr.Read();
						while (xtr.Name != Tag_SampleFileList && !xtr.EOF)
						{
							SampleFile sf = SampleFile.Load(xtr, ver);
							if (sf == null)
							{
								throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
							}
							sampleFiles.Add(sf);
						}
						if (!xtr.ReadToFollowing(Tag_SampleDTDPath))
						{
							throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
						}
						// The DTD path is optional; without the attribute it keeps its current
						// value.
						if (xtr.MoveToAttribute(Att_Value))
						{
							sampleDTDPath = xtr.Value;
						}
						if (!xtr.ReadToFollowing(Tag_GeneralOptions))
						{
							throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
						}
						// Each option attribute is optional and keeps the constructor default when
						// absent. For example, a file without treatnewlinesassegmentbreak leaves
						// that option false.
						if (xtr.MoveToAttribute(Att_LogWarnings))
						{
							logWarnings = (xtr.Value == Val_Yes);
						}
						if (xtr.MoveToAttribute(Att_ImportComments))
						{
							importComments = (xtr.Value == Val_Yes);
						}
						
						if (xtr.MoveToAttribute(Att_DetectEncoding))
						{
							detectEncoding = (xtr.Value == Val_Yes);
						}
						if (xtr.MoveToAttribute(Att_InputEncodingKey))
						{
							// Parsed with int.Parse, which matches the ToString used when saving;
							// the output key can legitimately be -1.
							inputEncodingKey = int.Parse(xtr.Value);
						}
						if (xtr.MoveToAttribute(Att_OutputEncodingKey))
						{
							outputEncodingKey = int.Parse(xtr.Value);
						}
						if (xtr.MoveToAttribute(Att_NormalizeWS))
						{
							normalizeWhiteSpace = (xtr.Value == Val_Yes);
						}
						if (xtr.MoveToAttribute(Att_ObserveXmlSpaceAttribute))
						{
							observeSpaceAttribute = (xtr.Value == Val_Yes);
						}
						if (xtr.MoveToAttribute(Att_RestoreEntities))
						{
							restoreCustomEntities = (xtr.Value == Val_Yes);
						}

						if (xtr.MoveToAttribute(Att_AssocDTD))
						{
							dtdname = xtr.Value;
						}

						if (xtr.MoveToAttribute(Att_TreatNewLinesAsSegmentBreak))
						{
							treatNewLineAsSegmentBreak = (xtr.Value == Val_Yes);
						}

						if (xtr.MoveToAttribute(Att_HasProcessingInstructionAttributes))
						{
							hasProcessingInstructionAttributes = (xtr.Value == Val_Yes);
						}

						if (!xtr.ReadToFollowing(Tag_HandledTags))
						{
							throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
						}
						xtr.Read();
						while (xtr.Name != Tag_HandledTags && !xtr.EOF)
						{
							XmlTag_v2 tag = XmlTag_v2.Load(xtr, ver);
							if (tag == null)
							{
								throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
							}
							handledTags.Add(tag);
						}
						// Every child must be an EntityGroupe element, or the load fails. A child
						// without a value attribute is skipped. A known name is added through
						// AddSupportedEntityGroup, which ignores XMLPredefined because the
						// constructor already enabled it.
						if (!xtr.ReadToFollowing(Tag_EntityGroupes))
						{
							throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
						}
						xtr.Read();
						while (xtr.Name != Tag_EntityGroupes && !xtr.EOF)
						{
							if (xtr.Name != Tag_EntityGroupe)
							{
								throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
							}
							if (xtr.MoveToAttribute(Att_Value))
							{
								switch (xtr.Value)
								{
									case "XMLPredefined":
										AddSupportedEntityGroup(XmlEntityGroupes.XMLPredefined);
										break;
									case "HTMLSymbol":
										AddSupportedEntityGroup(XmlEntityGroupes.HTMLSymbol);
										break;
									case "HTMLSpecial":
										AddSupportedEntityGroup(XmlEntityGroupes.HTMLSpecial);
										break;
									case "HTMLLatin1":
										AddSupportedEntityGroup(XmlEntityGroupes.HTMLLatin1);
										break;
									case "ISOAMSAAddedMathSymbols_Arrows":
										AddSupportedEntityGroup(XmlEntityGroupes.ISOAMSAAddedMathSymbols_Arrows);
										break;
									case "ISOAMSBAddedMathSymbols_BinaryOperators":
										AddSupportedEntityGroup(XmlEntityGroupes.ISOAMSBAddedMathSymbols_BinaryOperators);
										break;
									case "ISOAMSCAddedMathSymbols_Delimiters":
										AddSupportedEntityGroup(XmlEntityGroupes.ISOAMSCAddedMathSymbols_Delimiters);
										break;
									case "ISOAMSNAddedMathSymbols_NegatedRelations":
										AddSupportedEntityGroup(XmlEntityGroupes.ISOAMSNAddedMathSymbols_NegatedRelations);
										break;
									case "ISOAMSOAddedMathSymbols_Ordinary":
										AddSupportedEntityGroup(XmlEntityGroupes.ISOAMSOAddedMathSymbols_Ordinary);
										break;
									case "ISOAMSRAddedMathSymbols_Relations":
										AddSupportedEntityGroup(XmlEntityGroupes.ISOAMSRAddedMathSymbols_Relations);
										break;
									case "ISOTECHGeneralTechnical":
										AddSupportedEntityGroup(XmlEntityGroupes.ISOTECHGeneralTechnical);
										break;
									case "ISOPUBPublishing":
										AddSupportedEntityGroup(XmlEntityGroupes.ISOPUBPublishing);
										break;
									case "ISODIADiacriticalMarcs":
										AddSupportedEntityGroup(XmlEntityGroupes.ISODIADiacriticalMarcs);
										break;
									case "ISONUMNumericAndLineDrawing":
										AddSupportedEntityGroup(XmlEntityGroupes.ISONUMNumericAndLineDrawing);
										break;
									case "MMLALIASMathMLAliases":
										AddSupportedEntityGroup(XmlEntityGroupes.MMLALIASMathMLAliases);
										break;
									case "MMLEXTRAMathMLAdditions":
										AddSupportedEntityGroup(XmlEntityGroupes.MMLEXTRAMathMLAdditions);
										break;
									// An unknown group name aborts the load rather than being
									// ignored.
									default:
										throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
								}
							}
							// Moves from the attribute to the next sibling, or to the end tag that
							// stops the loop.
							xtr.Read();
						}
						if (!xtr.ReadToFollowing(Tag_CustomEntities))
						{
							throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
						}
						xtr.Read();
						// Same list pattern as above, for custom entities.
						while (xtr.Name != Tag_CustomEntities && !xtr.EOF)
						{
							XmlEntity_v2 entity = XmlEntity_v2.Load(xtr, ver);
							if (entity == null)
							{
								throw new InvalidDataException("Filter configuration resource data file is corrupt or does not match filter.");
							}
							handledEntities.Add(entity);
						}
						// Replaces the collection built by the constructor with the one read from
						// the file.
						iec = ImportedEntityCollection_v2.Load(xtr);
						break;

					default:
						break;
				}
			}
		}

		public static bool ExportConfiguration(XmlFilterConfiguration_v2 config, string exportpath)
		{
			try
			{
				// FileMode.Create overwrites an existing file at exportpath.
				using (Stream strm = new FileStream(exportpath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					config.SaveDataContent(strm);
				}
				FileInfo fi = new FileInfo(exportpath);
				// All three timestamps are set to the current time after writing.
				fi.CreationTime = DateTime.Now;
				fi.LastWriteTime = DateTime.Now;
				fi.LastAccessTime = DateTime.Now;
				return true;
			}
			catch
			{
			}
			
			return false;
		}
		public static XmlFilterConfiguration_v2 ImportConfiguration(string path, out ConfigImportResult result)
		{
			XmlFilterConfiguration_v2 ret_cfg = null;
			XMLFilterConfiguration ret_old = null;

			// Dispatches on the lowercased extension, so "Config.MXF" is handled as ".mxf". .mxbf
			// and .mxf go to the legacy loaders, and .xml goes to LoadBuiltInConfigFile. Any other
			// extension leaves both results null.
			switch (Path.GetExtension(path).ToLower(CultureInfo.InvariantCulture))
			{
				case ".mxbf":
					ret_old = XMLFilterConfiguration.getDeserializedFromPath(path);
					break;
				case ".mxf":
					ret_old = XMLFilterConfiguration.getDeserializedXml(path);
					break;
				case ".xml":
					ret_cfg = LoadBuiltInConfigFile(path);
					break;
			}

			// A null result from either loader, or an unsupported extension, gives IncorrectFile.
			// Exceptions thrown by LoadBuiltInConfigFile are not caught here.
			if (ret_cfg == null && ret_old == null) { result = ConfigImportResult.IncorrectFile; return null; }

			if (ret_cfg == null && ret_old != null)
			{
				ret_cfg = Migrate(ret_old);
			}

			// A legacy file that migrated successfully reports SuccessMigration, and a native .xml
			// file reports Success.
			result = (ret_old == null) ? ConfigImportResult.Success : ConfigImportResult.SuccessMigration;
			return ret_cfg;
		}
		public static XmlFilterConfiguration_v2 Migrate(XMLFilterConfiguration migrate)
		{
			// A null legacy configuration gives null.
			if (migrate == null) return null;
			XmlFilterConfiguration_v2 ret = new XmlFilterConfiguration_v2();
			ret.name = migrate.name;
			// OeName maps the legacy encoding name to outputEncodingKey, and a null name becomes
			// the UTF-8 code page.
			ret.OeName = migrate.OeName;
			// Whitespace observation and normalization are both switched off for migrated
			// configurations, even though new configurations default to true.
			ret.ObserveSpaceAttribute = false;
			ret.normalizeWhiteSpace = false;

			XMLTagList tgl = migrate.getHandledTagList();
			if (tgl != null)
			{
				for (int i = 0; i < tgl.getCount(); i++)
				{
					XMLTag mtg = tgl.getTag(i);
					XmlTag_v2 ntg = new XmlTag_v2(mtg.name);
					ntg.Inline = mtg.inline;
					ntg.NonTranslated = mtg.nontrans;
					// Migrated tags inherit whitespace handling; the other tag settings are copied
					// one to one.
					ntg.WSHandling = WSHandlingType.Inherit;
					ntg.Placeholder = mtg.placeholder;
					for (int p = 0; p < mtg.getHandledAttributeCount(); p++)
					{
						XMLAttribute matt = mtg.getHandledAttribute(p);
						XmlAttribute_v2 natt = new XmlAttribute_v2(matt.name);
						natt.Filtered = matt.filtered;
						natt.Translatable = matt.translatable ? AttributeTranslatabilityType.yes : AttributeTranslatabilityType.no;
						natt.Required = matt.required;
						ntg.AddAttribute(natt);
					}

					// This overload skips duplicate names silently and raises no event.
					ret.AddHandledTag(ntg);
				}
			}
			ArrayList grps = migrate.getSelectedEntityGroupes();
			if (grps != null)
			{
				for (int i = 0; i < grps.Count; i++)
				{
					// Legacy group numbers 0 to 15 map to the enum values in this order, and any
					// other number is ignored. ConvertToLegacyFormat uses the reverse mapping, so
					// the two switches must stay in step.
					switch ((int)grps[i])
					{
						case 0:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.XMLPredefined);
							break;
						case 1:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.HTMLSymbol);
							break;
						case 2:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.HTMLSpecial);
							break;
						case 3:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.HTMLLatin1);
							break;
						case 4:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.ISOAMSAAddedMathSymbols_Arrows);
							break;
						case 5:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.ISOAMSBAddedMathSymbols_BinaryOperators);
							break;
						case 6:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.ISOAMSCAddedMathSymbols_Delimiters);
							break;
						case 7:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.ISOAMSNAddedMathSymbols_NegatedRelations);
							break;
						case 8:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.ISOAMSOAddedMathSymbols_Ordinary);
							break;
						case 9:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.ISOAMSRAddedMathSymbols_Relations);
							break;
						case 10:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.ISOTECHGeneralTechnical);
							break;
						case 11:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.ISOPUBPublishing);
							break;
						case 12:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.ISODIADiacriticalMarcs);
							break;
						case 13:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.ISONUMNumericAndLineDrawing);
							break;
						case 14:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.MMLALIASMathMLAliases);
							break;
						case 15:
							ret.AddSupportedEntityGroup(XmlEntityGroupes.MMLEXTRAMathMLAdditions);
							break;
					}
				}
			}
			XMLEntityList mel = migrate.getHandledEntityList();
			if (mel != null)
			{
				for (int i = 0; i < mel.getCount(); i++)
				{
					XMLEntity men = mel.getEntity(i);
					XmlEntity_v2 nen = new XmlEntity_v2(men.name);
					// In the legacy format a negative code marks a tag-represented entity. Such an
					// entity gets code 0 and type RentaZoTag here, and every other code stays a
					// Character entity.
					nen.Character = (men.cod < 0) ? 0 : men.cod;
					nen.Type = (men.cod < 0) ? EntityRepresentationType.RentaZoTag : EntityRepresentationType.Character;
					// ret is a new local instance with no handlers attached yet, so the entity
					// event raised by AddHandledEntity reaches nobody.
					ret.AddHandledEntity(nen.Name, nen.Type, nen.Character);					
				}
			}

			return ret;
		}

		public static void Migrate()
		{
			// Each legacy entry is a string array whose first element is the configuration name.
			ArrayList olds = XMLFilterConfiguration.getFilterConfigurationsList();
			DirectoryInfo nconfdir = new DirectoryInfo(AppPreferences.Instance.ConfigsPath);
			if (!nconfdir.Exists) nconfdir.Create();

			FileInfo[] nconfs = nconfdir.GetFiles("*.xml");
			// Drops every legacy configuration whose name already matches an .xml file in
			// ConfigsPath, compared case-sensitively. The loop walks backwards so that RemoveAt
			// does not shift entries it has not yet visited.
			for(int i = olds.Count - 1; i >= 0; --i)
			{
				for(int j = 0; j < nconfs.Length; ++j)
				{
					if (Path.GetFileNameWithoutExtension(nconfs[j].Name) == ((string[])olds[i])[0])
					{
						olds.RemoveAt(i);
						break;
					}
				}
			}

			for (int i = 0; i < olds.Count; ++i)
			{
				// Each remaining legacy configuration is migrated and written to
				// ConfigsPath\Name.xml, replacing any existing file of that name.
				XmlFilterConfiguration_v2 nfc = Migrate(XMLFilterConfiguration.getDeserialized(((string[])olds[i])[0]));
				using (Stream fs = new FileStream(AppPreferences.Instance.ConfigsPath + "\\" + nfc.Name + ".xml",
													FileMode.Create, FileAccess.Write, FileShare.None))
					nfc.SaveDataContent(fs);
			}
		}

		/// <summary>
		/// Provides backward compatibility.
		/// </summary>
		public static XMLFilterConfiguration ConvertToLegacyFormat(XmlFilterConfiguration_v2 config)
		{
			// The legacy object also keeps a reference to the v2 configuration in NewTypeConfig.
			// Options it has no field for, such as encoding detection, whitespace handling and
			// sample files, are reachable only through that reference.
			XMLFilterConfiguration migrated = new XMLFilterConfiguration();

			migrated.NewTypeConfig = config;

			// Reading OeName calls Encoding.GetEncoding, so an invalid stored code page throws
			// here.
			migrated.OeName = config.OeName;
			migrated.RestoreCustomEntities = config.restoreCustomEntities;
			migrated.SupportsBasicFormating = config.SupportsBasicFormating;
			migrated.SupportsXmlCommands = config.SupportsXmlCommands;
			migrated.name = config.name;

			// Tag list
			XMLTagList migtl = new XMLTagList();
			foreach (XmlTag_v2 ntag in config.handledTags)
			{
				XMLTag mtag = new XMLTag();
				mtag.inline = ntag.Inline;
				mtag.name = ntag.Name;
				mtag.nontrans = ntag.NonTranslated;
				mtag.placeholder = ntag.Placeholder;
				// The legacy format stores structural as a separate flag; it is always the
				// opposite of Inline.
				mtag.structural = !ntag.Inline;

				ArrayList atts = new ArrayList();
				List<string> attnames = ntag.GetAttributeNames();
				foreach (string attname in attnames)
				{
					XmlAttribute_v2 nat = ntag.GetAttribute(attname);
					XMLAttribute mat = new XMLAttribute(nat.Name);
					mat.filtered = nat.Filtered;
					mat.required = nat.Required;
					mat.translatable = nat.Translatable == AttributeTranslatabilityType.yes;
					atts.Add(mat);
				}
				mtag.handledatts = atts;

				migtl.tags.Add(mtag);
			}
			migrated.tlHandled = migtl;

			// Entity groups
			ArrayList eg = new ArrayList();
			// The reverse of the number mapping in Migrate: the enum order gives the numbers 0 to
			// 15.
			foreach (XmlEntityGroupes egl in config.supportedEntityGroupes)
			{
				switch(egl)
				{
					case XmlEntityGroupes.XMLPredefined:
						eg.Add(0);
						break;
					case XmlEntityGroupes.HTMLSymbol:
						eg.Add(1);
						break;
					case XmlEntityGroupes.HTMLSpecial:
						eg.Add(2);
						break;
					case XmlEntityGroupes.HTMLLatin1:
						eg.Add(3);
						break;
					case XmlEntityGroupes.ISOAMSAAddedMathSymbols_Arrows:
						eg.Add(4);
						break;
					case XmlEntityGroupes.ISOAMSBAddedMathSymbols_BinaryOperators:
						eg.Add(5);
						break;
					case XmlEntityGroupes.ISOAMSCAddedMathSymbols_Delimiters:
						eg.Add(6);
						break;
					case XmlEntityGroupes.ISOAMSNAddedMathSymbols_NegatedRelations:
						eg.Add(7);
						break;
					case XmlEntityGroupes.ISOAMSOAddedMathSymbols_Ordinary:
						eg.Add(8);
						break;
					case XmlEntityGroupes.ISOAMSRAddedMathSymbols_Relations:
						eg.Add(9);
						break;
					case XmlEntityGroupes.ISOTECHGeneralTechnical:
						eg.Add(10);
						break;
					case XmlEntityGroupes.ISOPUBPublishing:
						eg.Add(11);
						break;
					case XmlEntityGroupes.ISODIADiacriticalMarcs:
						eg.Add(12);
						break;
					case XmlEntityGroupes.ISONUMNumericAndLineDrawing:
						eg.Add(13);
						break;
					case XmlEntityGroupes.MMLALIASMathMLAliases:
						eg.Add(14);
						break;
					case XmlEntityGroupes.MMLEXTRAMathMLAdditions:
						eg.Add(15);
						break;
				}
			}
			migrated.entitygroupes = eg;

			// Custom entities
			ArrayList eul = new ArrayList();
			foreach (XmlEntity_v2 neu in config.handledEntities)
			{
				XMLEntity meu = new XMLEntity();
				// The character and code start from the stored code, and the next lines overwrite
				// them for tag entities.
				meu.charvalue = ((char)neu.Character).ToString();
				meu.cod = neu.Character;
				meu.name = neu.Name;
				// Any representation other than Character, RentaZoTag or InlineTag alike, is
				// flagged as a tag in the legacy format: code -2 and no character.
				meu.tag = neu.Type != EntityRepresentationType.Character;
				if (meu.tag) { meu.cod = -2; meu.charvalue = ""; }
				eul.Add(meu);
			}
			migrated.elHandled = new XMLEntityList();
			migrated.elHandled.entities = eul;
			
			// Imported entities
			migrated.iecImportedEntities = new ImportedEntityCollection();
			// Only the name and value of each imported entity are carried over into the legacy
			// collection.
			foreach (ImportedEntityCollection_v2.Entity_v2 ent2 in config.iec.chars)
			{
				ImportedEntityCollection.Entity ent = new ImportedEntityCollection.Entity();
				ent.name = ent2.name;
				ent.val = ent2.val;
				migrated.iecImportedEntities.chars.Add(ent);
			}

			return migrated;
		}

		public void AddHandledTag(XmlTag_v2 tt)
		{
			// Unlike the string overload, this one neither marks Dirty nor raises the tag event.
			// An existing name is skipped silently.
			foreach (XmlTag_v2 hdt in handledTags)
			{
				if (hdt.Name == tt.Name) return;
			}
			handledTags.Add(tt);
		}

		internal void PopulateHandledTagsFromSampleFiles()
		{
			// Tag names found in the sample files and the DTD. A name that is not handled yet
			// becomes a new tag with an inline guess. New and existing tags alike then receive the
			// attributes seen in the samples.
			List<string> curtags = GetSampleFileTagNames();

			List<string> mytgs = GetTagNames();
			bool changed = false;
			foreach (string tn in curtags)
			{
				XmlTag_v2 nt = null;
				if (!mytgs.Contains(tn))
				{
					changed = true;
					nt = new XmlTag_v2(tn);
					nt.Inline = GetInlineHeuristicForTag(nt.Name);
					handledTags.Add(nt);
				}
				else
				{
					nt = GetTag(tn);
				}
				PopulateAttributesFromSampleFiles(nt);
			}
			// Dirty and the event reflect only newly added tags; attributes merged into existing
			// tags do not set either.
			if (changed)
			{
				Dirty = true;
				if (TagListChangedEvent != null) TagListChangedEvent();
			}
		}
		private bool GetInlineHeuristicForTag(string tagname)
		{
			// A tag counts as inline if any single sample file's heuristic says so.
			foreach (SampleFile sf in sampleFiles)
			{
				if (sf.GetInlineHeuristicForTag(tagname)) return true;
			}
			return false;
		}

		private void PopulateAttributesFromSampleFiles(XmlTag_v2 acttag)
		{			
			// Merges the attribute names each sample file reports for the tag, then the ones the
			// DTD lists, when a DTD has been parsed.
			foreach (SampleFile sf in sampleFiles)
			{
				List<string> atts = sf.GetTagAttributes(acttag.Name);
				acttag.AddAttributes(atts.ToArray());
			}
			if (dtdproc != null)
			{
				List<string> atts = dtdproc.GetTagAttributes(acttag.Name);
				acttag.AddAttributes(atts.ToArray());
			}
		}
		public List<string> GetTagNames()
		{
			// Handled tag names with duplicates removed, in list order.
			List<string> ret = new List<string>();
			foreach (XmlTag_v2 tag in handledTags)
			{
				if (!ret.Contains(tag.Name)) ret.Add(tag.Name);
			}
			return ret;
		}
		public XmlTag_v2 GetTag(string name, bool handleTagNamesCaseInsensitive)
		{
			// Returns the first tag whose name matches exactly, or, when the flag is set, whose
			// invariant-lowercased name matches. For example, "Para" finds "para" only with the
			// flag true.
			foreach (XmlTag_v2 tag in handledTags)
			{
				if (tag.Name == name || (handleTagNamesCaseInsensitive && tag.Name.ToLower(CultureInfo.InvariantCulture) == 
					name.ToLower(CultureInfo.InvariantCulture))) return tag;
			}
			return null;
		}
		public XmlTag_v2 GetTag(string name)
		{
			return GetTag(name, false);
		}
		internal void RemoveTag(string name)
		{
			bool changed = false;
			// Walks backwards so that RemoveAt does not skip the element after a removed one.
			// Every tag with the name is removed.
			for (int i = handledTags.Count - 1; i >= 0; i--)
			{
				if ((handledTags[i] as XmlTag_v2).Name == name)
				{
					handledTags.RemoveAt(i);
					changed = true;
				}
			}
			if (changed)
			{
				Dirty = true;
				if (TagListChangedEvent != null) TagListChangedEvent();
			}
		}

		internal void AddHandledAtt(string tagname, string attname)
		{
			// Adds the attribute to every tag with that name. Dirty is set for any match, even if
			// the attribute was already present.
			foreach (XmlTag_v2 tag in handledTags)
			{
				if (tag.Name == tagname)
				{
					tag.AddAttributes(new string[] { attname });
					Dirty = true;
				}
			}
		}

		internal void Clear()
		{
			// Clears only the handled tags; sample files and entities stay. An empty list raises
			// no event.
			if (handledTags.Count == 0) return;
			Dirty = true;
			handledTags.Clear();
			if (TagListChangedEvent != null) TagListChangedEvent();
		}

		internal void RemoveAttribute(string tagname, string attname)
		{
			// Marks Dirty for every tag with that name, whether or not the attribute existed on
			// it.
			foreach (XmlTag_v2 tag in handledTags)
			{
				if (tag.Name == tagname)
				{
					Dirty = true;
					tag.RemoveAttribute(attname);
				}
			}
		}
		internal string[] GetSampleFilePaths(string name)
		{
			List<string> sfid = new List<string>();
			foreach (SampleFile sf in sampleFiles)
			{
				// Paths of the sample files whose tag list contains the name, each path listed
				// once.
				if (sf.GetTagNames().Contains(name) && !sfid.Contains(sf.Path))
				{
					sfid.Add(sf.Path);
				}
			}
			return sfid.ToArray();
		}

		internal int GetTagOccurenceCount(string tagname, string filepath)
		{
			// Occurrence lookups go to the first sample file with that exact path. An unknown path
			// gives 0 or an empty string.
			foreach (SampleFile sf in sampleFiles)
			{
				if (sf.Path == filepath) return sf.GetTagOccurenceCount(tagname);
			}
			return 0;
		}

		internal string GetTagOccurence(string tagname, string filepath, int idx)
		{
			foreach (SampleFile sf in sampleFiles)
			{
				if (sf.Path == filepath) return sf.GetTagOccurence(tagname, idx);
			}
			return "";
		}

		internal int GetSameOccurenceCount(string tagname, string filepath, int idx)
		{
			foreach (SampleFile sf in sampleFiles)
			{
				if (sf.Path == filepath) return sf.GetSameOccurenceCount(tagname, idx);
			}
			return 0;
		}

		internal string GetTagInfo(string tagname)
		{
			// Information of the first handled tag with that name, or an empty string when the
			// name is not handled.
			foreach (XmlTag_v2 tag in handledTags)
			{
				if (tag.Name == tagname) return tag.GetInfo();
			}
			return "";
		}
		internal string GetAttributeInfo(string tagname, string attname)
		{
			foreach (XmlTag_v2 tag in handledTags)
			{
				if (tag.Name == tagname) return tag.GetInfo(attname);
			}
			return "";
		}

		public void AddSupportedEntityGroup(XmlEntityGroupes e)
		{
			// Each group is stored at most once, and Dirty is set only when a group is really
			// added.
			if (!supportedEntityGroupes.Contains(e))
			{
				Dirty = true;
				supportedEntityGroupes.Add(e);
			}
		}
		public void RemoveSupportedEntityGroup(XmlEntityGroupes e)
		{
			// Keeps removing until the count stops shrinking, so every copy goes. For [A,B] the
			// first Remove leaves 1; inside the loop lc becomes 1, Remove does nothing, Dirty is
			// set, and the loop ends. A group that is absent never enters the loop and leaves
			// Dirty unchanged.
			int lc = supportedEntityGroupes.Count;
			supportedEntityGroupes.Remove(e);
			while (lc > supportedEntityGroupes.Count)
			{
				lc = supportedEntityGroupes.Count;
				supportedEntityGroupes.Remove(e);
				Dirty = true;
			}
		}

		internal void PopulateEntityListFromSampleFiles()
		{
			bool changed = false;
			// Adds each entity name from each sample file that is not yet handled. Later files are
			// checked against a list that already holds earlier files' additions, so a name seen
			// in two files is added once.
			foreach (SampleFile sf in sampleFiles)
			{
				List<string> entityNames = sf.GetEntities();
				foreach (XmlEntity_v2 e in handledEntities)
				{
					if (entityNames.Contains(e.Name)) entityNames.Remove(e.Name);
				}
				foreach (string entityName in entityNames)
				{
					handledEntities.Add(new XmlEntity_v2(entityName));
					changed = true;
				}
			}
			if (changed)
			{
				Dirty = true;
				if (EntityListChangedEvenet != null) EntityListChangedEvenet();
			}
		}
		
		internal List<string> GetCustomEntityNames()
		{
			// Custom entity names with duplicates removed, in list order.
			List<string> ret = new List<string>();

			foreach (XmlEntity_v2 ntt in handledEntities)
			{
				if (!ret.Contains(ntt.Name)) ret.Add(ntt.Name);
			}
			return ret;
		}

		internal string GetCustomEntityInformation(string name)
		{
			foreach (XmlEntity_v2 e in handledEntities)
			{
				if (e.Name == name)
				{
					return e.GetInfo();
				}
			}
			return "";
		}

		internal string GetCustomEntityCharacter(string name)
		{
			foreach (XmlEntity_v2 e in handledEntities)
			{
				if (e.Name == name)
				{
					// A character is produced only for codes above 0, so tag entities, which carry
					// 0 or -1, give an empty string. For example, code 65 gives "A".
					return e.Character > 0 ? ((char)e.Character).ToString() : "";
				}
			}
			return "";
		}
		internal string GetCustomEntityCode(string name)
		{
			foreach (XmlEntity_v2 e in handledEntities)
			{
				if (e.Name == name)
				{
					// Same rule as above, but returns the decimal code, so code 65 gives "65".
					return e.Character > 0 ? e.Character.ToString() : "";
				}
			}
			return "";
		}
		internal XmlEntity_v2 GetCustomEntity(string name)
		{
			foreach (XmlEntity_v2 e in handledEntities)
			{
				if (e.Name == name)
				{
					return e;
				}
			}
			return null;
		}

		internal void RemoveEntity(string name)
		{
			bool changed = false;
			// Walks backwards to remove every entity with the name without skipping any; the event
			// fires once.
			for (int i = handledEntities.Count - 1; i >= 0; i--)
			{
				if ((handledEntities[i] as XmlEntity_v2).Name == name)
				{
					handledEntities.RemoveAt(i);
					changed = true;
				}
			}
			if (changed)
			{
				Dirty = true;
				if (EntityListChangedEvenet != null) EntityListChangedEvenet();
			}
		}

		public void AddHandledEntity(string name, EntityRepresentationType ert, int code)
		{
			// Appends without checking for an existing name or code, and does not set Dirty.
			XmlEntity_v2 e = new XmlEntity_v2(name);
			e.Type = ert;
			e.Character = code;
			handledEntities.Add(e);
			if (EntityListChangedEvenet != null) EntityListChangedEvenet();
		}

		internal List<XmlEntityGroupes> GetSupportedEntityGroupes()
		{
			// Enabled groups with duplicates removed, in stored order.
			List<XmlEntityGroupes> ret = new List<XmlEntityGroupes>();
			foreach (XmlEntityGroupes neg in supportedEntityGroupes)
			{
				if (!ret.Contains(neg)) ret.Add(neg);
			}
			return ret;
		}
		internal bool CheckEntityConsistency()
		{
			// Returns false as soon as a Character entity repeats the code of any earlier entity,
			// whatever that earlier entity's type. For example, a tag entity with code 0 followed
			// by a Character entity with code 0 gives false.
			List<int> chars = new List<int>();
			foreach (XmlEntity_v2 ent in handledEntities)
			{
				if (chars.Contains(ent.Character) && ent.Type == EntityRepresentationType.Character)
				{
					return false;
				}
				chars.Add(ent.Character);				
			}
			return true;
		}

		internal List<XmlEntity_v2> GetInconsistentEntities()
		{
			// Returns copies of every Character entity whose code is held by more than one
			// Character entity. For example, A(char 160), B(char 160) and C(tag 0) give copies of
			// A and B, and C is not included.
			List<XmlEntity_v2> ret = new List<XmlEntity_v2>();
			List<int> repeatedCodes = new List<int>();
			List<int> seenCodes = new List<int>();
			
			foreach (XmlEntity_v2 ent in handledEntities)
			{
				// The first Character entity with a code goes to seenCodes, and any later one records
				// that code in repeatedCodes, so the second pass can also pick up the first holder.
				if (!seenCodes.Contains(ent.Character) && ent.Type == EntityRepresentationType.Character)
				{
					seenCodes.Add(ent.Character);
				}
				else if (ent.Type == EntityRepresentationType.Character)
				{
					repeatedCodes.Add(ent.Character);
				}
			}
			foreach (XmlEntity_v2 ent in handledEntities)
			{
				if (repeatedCodes.Contains(ent.Character) && ent.Type == EntityRepresentationType.Character)
				{
					XmlEntity_v2 ne = new XmlEntity_v2(ent.Name);
					ne.Type = ent.Type;
					ne.Character = ent.Character;
					ret.Add(ne);
				}
			}
			return ret;
		}

		internal void CopyData(XmlFilterConfiguration_v2 orig, bool copyname)
		{
			// Replaces this configuration's data with orig's. Entities, tags and sample files
			// become new objects, and the parsed DTD is dropped. No list events are raised here.
			detectEncoding = orig.detectEncoding;
			dtdname = orig.dtdname;
			dtdproc = null;
			handledEntities.Clear();
			foreach (XmlEntity_v2 ent in orig.handledEntities)
			{
				handledEntities.Add(new XmlEntity_v2(ent.Name, ent.Type, ent.Character));
			}
			handledTags.Clear();
			foreach (XmlTag_v2 ht in orig.handledTags)
			{
				handledTags.Add(new XmlTag_v2(ht));
			}
			importComments = orig.importComments;
			inputEncodingKey = orig.inputEncodingKey;
			logWarnings = orig.logWarnings;
			// With copyname false, this configuration keeps its own name.
			if (copyname) name = orig.name;
			normalizeWhiteSpace = orig.normalizeWhiteSpace;
			treatNewLineAsSegmentBreak = orig.treatNewLineAsSegmentBreak;
			observeSpaceAttribute = orig.observeSpaceAttribute;
			outputEncodingKey = orig.outputEncodingKey;
			restoreCustomEntities = orig.restoreCustomEntities;
			sampleDTDPath = orig.sampleDTDPath;
			hasProcessingInstructionAttributes = orig.hasProcessingInstructionAttributes;
			sampleFiles.Clear();
			foreach (SampleFile sf in orig.sampleFiles)
			{
				// Only the path and encoding key of each sample file are passed on.
				sampleFiles.Add(new SampleFile(sf.Path, sf.EncodingKey));
			}
			// The group list is refilled through AddSupportedEntityGroup, so copying any group
			// leaves this configuration Dirty.
			supportedEntityGroupes.Clear();
			foreach (XmlEntityGroupes grp in orig.supportedEntityGroupes)
			{
				AddSupportedEntityGroup(grp);
			}
			iec = new ImportedEntityCollection_v2();
			// The imported entity entries are added from orig's collection into a new collection.
			foreach (ImportedEntityCollection_v2.Entity_v2 ent in orig.iec.chars)
			{
				iec.chars.Add(ent);
			}
			// Guarded against null before clearing, then filled with orig's entries.
			if (EmptyOpenTags == null) EmptyOpenTags = new List<string>();
			EmptyOpenTags.Clear();
			if (orig.EmptyOpenTags != null)
			{
				EmptyOpenTags.AddRange(orig.EmptyOpenTags);
			}
		}

		public override void CopyData(DocumentConverterConfigurationBase config)
		{
			// The base data is always copied. Only a v2 source also gets the XML-specific fields,
			// including the name.
			base.CopyData(config);
			if (!(config is XmlFilterConfiguration_v2))
			{
				return;
			}
			XmlFilterConfiguration_v2 orig = config as XmlFilterConfiguration_v2;
			CopyData(orig, true);
		}
		public void ClearImportedEntities()
		{
			// Creates the collection if it is null, then empties it; Dirty is not changed.
			if (iec == null) iec = new ImportedEntityCollection_v2();
			iec.chars.Clear();
		}

		public bool HasContextOrCommentSettings
		{
			get
			{
				// True if any handled tag has context or comment settings.
				foreach (XmlTag_v2 tag in handledTags)
				{
					if (tag.HasContextOrCommentSettings)
					{
						return true;
					}
				}
				return false;
			}
		}

		public XmlEntity_v2 GetEntity(string p)
		{
			// A custom entity with the exact name wins, and a copy is returned.
			foreach (XmlEntity_v2 ent in handledEntities)
			{
				if (ent.Name == p)
				{
					// It's important to make a new copy, since the Filter will modify this entity.
					return new XmlEntity_v2(ent.Name, ent.Type, ent.Character);
				}
			}

			// Try the system entities
			XmlEntity_v2 ret = new XmlEntity_v2(p, EntityRepresentationType.RentaZoTag, -1);
			int tmp = -1;
			// Searches the enabled groups in stored order, where getEntity returning -1 means the
			// name is unknown to that group. A hit does not end the loop, because break only
			// leaves the switch. When several enabled groups define the name, the last one in the
			// list sets the code.
			for (int eg = 0; eg < supportedEntityGroupes.Count; ++eg)
			{
				switch ((XmlEntityGroupes)(supportedEntityGroupes[eg]))
				{
					case XmlEntityGroupes.XMLPredefined:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.XMLPredefined.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.HTMLSymbol:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.HTMLSymbol.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.HTMLSpecial:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.HTMLSpecial.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.HTMLLatin1:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.HTMLLatin1.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.ISOAMSAAddedMathSymbols_Arrows:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSAArrows.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.ISOAMSBAddedMathSymbols_BinaryOperators:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSBBinaryOperators.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.ISOAMSCAddedMathSymbols_Delimiters:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSCDelimiters.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.ISOAMSNAddedMathSymbols_NegatedRelations:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSNNegatedRelations.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.ISOAMSOAddedMathSymbols_Ordinary:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSOOrdinary.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.ISOAMSRAddedMathSymbols_Relations:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSRRelations.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.ISOTECHGeneralTechnical:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOTECH.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.ISOPUBPublishing:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOPUB.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.ISODIADiacriticalMarcs:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISODIA.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.ISONUMNumericAndLineDrawing:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISONUM.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.MMLALIASMathMLAliases:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.MMLALIAS.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
					case XmlEntityGroupes.MMLEXTRAMathMLAdditions:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.MMLEXTRA.getEntity(p);
						if (tmp == -1) continue;
						ret.Character = tmp;
						ret.Type = EntityRepresentationType.Character;
						break;
				}
			}

			// Only names that nothing resolved get here still as RentaZoTag, and they go back to
			// the filter as inline tags with code -1.
			if (ret.Type == EntityRepresentationType.RentaZoTag) ret.Type = EntityRepresentationType.InlineTag;

			return ret;
		}

		public override object GetEntity(int id)
		{
			// A custom entity with the matching code wins whatever its type, and a copy is
			// returned.
			foreach (XmlEntity_v2 ent in handledEntities)
			{
				if (ent.Character == id)
				{
					// It's important to make a new copy, since the Filter will modify this entity.
					return new XmlEntity_v2(ent.Name, ent.Type, ent.Character);
				}
			}

			// Try the system entities
			string tmp = null;
			// Unlike the name lookup, this returns at the first enabled group that names the code,
			// as a Character entity. The result is null if nothing matches.
			for (int eg = 0; eg < supportedEntityGroupes.Count; ++eg)
			{
				switch ((XmlEntityGroupes)(supportedEntityGroupes[eg]))
				{
					case XmlEntityGroupes.XMLPredefined:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.XMLPredefined.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.HTMLSymbol:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.HTMLSymbol.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.HTMLSpecial:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.HTMLSpecial.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.HTMLLatin1:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.HTMLLatin1.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.ISOAMSAAddedMathSymbols_Arrows:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSAArrows.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.ISOAMSBAddedMathSymbols_BinaryOperators:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSBBinaryOperators.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.ISOAMSCAddedMathSymbols_Delimiters:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSCDelimiters.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.ISOAMSNAddedMathSymbols_NegatedRelations:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSNNegatedRelations.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.ISOAMSOAddedMathSymbols_Ordinary:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSOOrdinary.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.ISOAMSRAddedMathSymbols_Relations:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSRRelations.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.ISOTECHGeneralTechnical:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOTECH.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.ISOPUBPublishing:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOPUB.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.ISODIADiacriticalMarcs:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISODIA.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.ISONUMNumericAndLineDrawing:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISONUM.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.MMLALIASMathMLAliases:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.MMLALIAS.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
					case XmlEntityGroupes.MMLEXTRAMathMLAdditions:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.MMLEXTRA.getEntity(id);
						if (tmp != null)
							return new XmlEntity_v2(tmp, EntityRepresentationType.Character, id);
						break;
				}
				
			}

			return null;
		}
		public override int GetEntityCount(int id)
		{
			// Counts the custom entities with this code and adds one for each enabled group that
			// names it. For example, one custom entity plus two groups that both map the code give
			// 3.
			int ret = 0;
			foreach (XmlEntity_v2 ent in handledEntities)
			{
				if (ent.Character == id)
				{
					++ret;
				}
			}

			// Try the system entities
			string tmp = null;
			for (int eg = 0; eg < supportedEntityGroupes.Count; ++eg)
			{
				switch ((XmlEntityGroupes)(supportedEntityGroupes[eg]))
				{
					case XmlEntityGroupes.XMLPredefined:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.XMLPredefined.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.HTMLSymbol:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.HTMLSymbol.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.HTMLSpecial:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.HTMLSpecial.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.HTMLLatin1:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.HTMLLatin1.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.ISOAMSAAddedMathSymbols_Arrows:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSAArrows.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.ISOAMSBAddedMathSymbols_BinaryOperators:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSBBinaryOperators.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.ISOAMSCAddedMathSymbols_Delimiters:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSCDelimiters.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.ISOAMSNAddedMathSymbols_NegatedRelations:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSNNegatedRelations.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.ISOAMSOAddedMathSymbols_Ordinary:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSOOrdinary.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.ISOAMSRAddedMathSymbols_Relations:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOAMSRRelations.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.ISOTECHGeneralTechnical:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOTECH.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.ISOPUBPublishing:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISOPUB.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.ISODIADiacriticalMarcs:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISODIA.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.ISONUMNumericAndLineDrawing:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.ISONUM.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.MMLALIASMathMLAliases:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.MMLALIAS.getEntity(id);
						if (tmp != null)
							++ret;
						break;
					case XmlEntityGroupes.MMLEXTRAMathMLAdditions:
						tmp = RentaZo.DocConverters.XML.EntityGroupes.MMLEXTRA.getEntity(id);
						if (tmp != null)
							++ret;
						break;
				}

			}

			return ret;
		}
		public override bool IsValidXmlConfig { get { return true; } }
		
		public override string OeName
		{
			get
			{
				// The sentinel -1 resolves to the input encoding. For example, input 65001 with
				// output -1 gives "utf-8".
				if (outputEncodingKey == SameAsOriginalEncodingKey) return Encoding.GetEncoding(inputEncodingKey).WebName;
				return Encoding.GetEncoding(outputEncodingKey).WebName;
			}
			set
			{
				
				// A null name stores the UTF-8 code page, not the "same as input" sentinel. Any
				// other name is resolved with Encoding.GetEncoding, which throws for unknown
				// names. The setter does not set Dirty.
				if (value == null) outputEncodingKey = Encoding.UTF8.CodePage; else
				outputEncodingKey = Encoding.GetEncoding(value).CodePage;
			}
		}
		public override object TagList
		{
			get
			{
				// Builds a new list on every call. It holds the handled tag objects themselves,
				// not copies, followed by the two synthetic inline tags.
				List<XmlTag_v2> ret = new List<XmlTag_v2>();
				foreach (XmlTag_v2 t in handledTags)
				{
					ret.Add(t);
				}
				XmlTag_v2 ct = new XmlTag_v2(EntityTagName);
				ct.Inline = true;
				ct.IsContextID = false;
				ct.NonTranslated = false;
				ct.WSHandling = WSHandlingType.Inherit;
				ct.AddAttribute(new XmlAttribute_v2(EntityAttributeName));
				ret.Add(ct);
				ct = new XmlTag_v2(InlineNonTransTagName);
				ct.Inline = true;
				ct.IsContextID = false;
				ct.NonTranslated = false;
				ct.WSHandling = WSHandlingType.Inherit;
				ct.AddAttribute(new XmlAttribute_v2(InlineNonTransAttributeName));
				ret.Add(ct);
				return ret;
			}
		}

		internal long GetTagListUpdateMaxProgress()
		{
			// Sum of each sample file's maximum progress, used to size a progress display covering
			// all files.
			long ret = 0;
			foreach (SampleFile sf in sampleFiles)
			{
				ret += sf.GetTagListUpdateMaxProgress();
			}
			return ret;
		}

		internal void ReadEntityLists(TaglistUpdateProcessForm tupf)
		{
			// Same sequence as ReadTagLists, applied to entity lists; the DTD is parsed here too
			// if it does not exist yet.
			foreach (SampleFile sf in sampleFiles)
			{
				sf.ReadEntityList(tupf);
			}
			if (dtdproc == null && SampleDTDPath != null && SampleDTDPath.Length > 0)
			{
				dtdproc = new DtdProcessor(sampleDTDPath);
			}
		}

		public bool IsInlineTag(string tagname)
		{
			// A null or unknown name gives false, and the lookup is case-sensitive.
			if (tagname == null) return false;
			XmlTag_v2 t = GetTag(tagname);
			if (t == null) return false;
			return t.Inline;
		}
	}
}

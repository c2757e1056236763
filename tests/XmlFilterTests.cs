/*
 * Checks the XML filter configuration: saving and loading, import and export including the legacy
 * formats, reading sample files and a DTD through the progress dialog, entity lookup, the rules
 * the filter asks for, copying, and the filter's Stack and legacy entity list. xUnit makes a new
 * instance for every test, so the constructor gives each test its own temporary folder and points
 * AppPreferences.Instance.ConfigsPath at its configs subfolder, and Dispose deletes it. Files are
 * made with write(), and save() and norm() turn XML into one unformatted form so whole documents
 * compare as strings. FullConfig and sampleConfig are the starting points of most tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using RentaZo.Common;
using RentaZo.Common.Application;
using RentaZo.Common.ResFx;
using RentaZo.DocConverterFramework;
using RentaZo.DocConverters.XML;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The XML filter configuration (004). Files go to a temporary folder, which is also
	/// AppPreferences.Instance.ConfigsPath (the configurations and the legacy store).
	/// </summary>
	[Collection("XmlFilter")]
	public class XmlFilterTests : IDisposable
	{
		/// <summary>
		/// A GUID in the name keeps each instance's folder apart from any other.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "rz-xml-" + Guid.NewGuid().ToString("N"));
		readonly string configs;

		/// <summary>
		/// Every section of a configuration, in the order and form SaveDataContent writes it.
		/// </summary>
		const string FullConfig = @"<RentaZoFilterConfiguration filtername=""XML Filter"" version=""V2"" name=""full"">
<SampleFileList><SampleFile path=""/s/a.xml"" encodingkey=""1250"" /><SampleFile path=""/s/b.xml"" encodingkey=""-1"" /></SampleFileList>
<SampleDTDPath value=""/s/doc.dtd"" />
<GeneralOptions logwarnings=""yes"" importcomments=""yes"" detectencoding=""no"" inputencodingkey=""1252"" outputencodingkey=""28592"" normalizews=""no"" observexmlspace=""no"" restoreentities=""yes"" assocdtd=""doc.dtd"" treatnewlinesassegmentbreak=""yes"" hasprocessinginstructionattributes=""yes"" />
<HandledTags>
<Tag name=""p"" inline=""no"" placeholder=""no"" iscontxt=""yes"" iscomment=""no"" nontranslated=""no"" wshandling=""Preserve"" breaksegmentaftertag=""BreakAfterCloseTag"" treatassegmentpartbreak=""yes"" hidetranslatableattsindynamicnontranscase=""no"" breaksegmentatnewlineiftagiswspreserve=""yes""><Attributes>
<Attribute name=""title"" translatable=""TranslatableIfAttNameValuePresent"" required=""yes"" filtered=""yes"" context=""Content"" comment=""ContentAndSibling"" nontranstype=""NonTransIfSpecified""><NonTransSpecificValues><NonTransSpecificValue value=""hidden"" /></NonTransSpecificValues><TranslatabilityConditions><TranslatabilityCondition name=""type"" value=""note"" /></TranslatabilityConditions></Attribute>
</Attributes></Tag>
<Tag name=""b"" inline=""yes"" placeholder=""yes"" iscontxt=""no"" iscomment=""yes"" nontranslated=""yes"" wshandling=""Normalize"" breaksegmentaftertag=""none"" treatassegmentpartbreak=""no"" hidetranslatableattsindynamicnontranscase=""yes"" breaksegmentatnewlineiftagiswspreserve=""no""><Attributes></Attributes></Tag>
</HandledTags>
<EntityGroupes><EntityGroupe value=""XMLPredefined"" /><EntityGroupe value=""HTMLLatin1"" /><EntityGroupe value=""MMLEXTRAMathMLAdditions"" /></EntityGroupes>
<CustomEntities><Entity name=""co"" type=""RentaZoTag"" unicode=""0"" /><Entity name=""half"" type=""Character"" unicode=""189"" /></CustomEntities>
<ImportedEntities><ImportedEntity name=""ver"" value=""1.0"" /></ImportedEntities>
</RentaZoFilterConfiguration>";

		public XmlFilterTests()
		{
			// ConfigsPath is global, so it is set before any test body runs; the shared Collection
			// name keeps xUnit from running classes of that collection in parallel.
			configs = Path.Combine(dir, "configs");
			Directory.CreateDirectory(configs);
			AppPreferences.Instance.ConfigsPath = configs;
		}

		public void Dispose()
		{
			// Deletes recursively, configs subfolder included.
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// The name is taken relative to the test folder and may include a subfolder such as
		/// "configs/".
		/// </summary>
		string write(string name, string text)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		static string save(XmlFilterConfiguration_v2 c)
		{
			MemoryStream ms = new MemoryStream();
			// SaveDataContent writes into memory; the bytes are decoded as UTF-8 and normalized.
			c.SaveDataContent(ms);
			return norm(Encoding.UTF8.GetString(ms.ToArray()));
		}

		static string norm(string xml)
		{
			// A leading byte order mark is stripped first. Parse without PreserveWhitespace drops
			// the whitespace between elements, and DisableFormatting writes no indentation, so
			// both sides become one line.
			return XElement.Parse(xml.TrimStart('\uFEFF')).ToString(SaveOptions.DisableFormatting);
		}

		XmlFilterConfiguration_v2 loadFull()
		{
			XmlFilterConfiguration_v2.ConfigImportResult r;
			// Imports FullConfig from a file and fails the test unless the result is Success.
			XmlFilterConfiguration_v2 c = XmlFilterConfiguration_v2.ImportConfiguration(write("full.xml", FullConfig), out r);
			Assert.Equal(XmlFilterConfiguration_v2.ConfigImportResult.Success, r);
			return c;
		}

		static ITag itag(ITagType type, params string[] nameValues)
		{
			ITag t = new ITag();
			t.Type = type;
			// Arguments come as name, value pairs; a trailing odd name is dropped by the integer
			// division.
			t.Attributes = new Attr[nameValues.Length / 2];
			for (int i = 0; i < t.Attributes.Length; i++)
				t.Attributes[i] = new Attr { Name = nameValues[2 * i], Value = nameValues[2 * i + 1] };
			return t;
		}

		/// <summary>
		/// A configuration with an inline tag "b" (attributes "href" translatable and required, "x"),
		/// a structural "p", custom entities and a group beside the predefined one.
		/// </summary>
		static XmlFilterConfiguration_v2 sampleConfig(string name)
		{
			XmlFilterConfiguration_v2 c = new XmlFilterConfiguration_v2();
			c.Name = name;
			XmlTag_v2 b = new XmlTag_v2("b");
			b.Inline = true;
			b.Placeholder = true;
			XmlAttribute_v2 href = new XmlAttribute_v2("href");
			href.Translatable = AttributeTranslatabilityType.yes;
			href.Required = true;
			b.AddAttribute(href);
			XmlAttribute_v2 x = new XmlAttribute_v2("x");
			x.Filtered = true;
			b.AddAttribute(x);
			c.AddHandledTag(b);
			c.AddHandledTag(new XmlTag_v2("p"));
			// A new configuration already has XMLPredefined, so the checks expect it before this
			// group.
			c.AddSupportedEntityGroup(XmlEntityGroupes.ISOTECHGeneralTechnical);
			c.AddHandledEntity("half", EntityRepresentationType.Character, 189);
			// "co" is stored as a tag entity with code 0, unlike "half", which is a character.
			c.AddHandledEntity("co", EntityRepresentationType.RentaZoTag, 0);
			c.ImportedEntities.chars.Add(new ImportedEntityCollection_v2.Entity_v2 { name = "ver", val = "1.0" });
			return c;
		}

		// Job 1: save and load keep every section.
		[Fact]
		public void SaveExportLoadImportKeepEverySection()
		{
			XmlFilterConfiguration_v2 c = loadFull();
			Assert.Equal("full", c.Name);
			// Saving what was loaded must reproduce FullConfig exactly, and so must saving after
			// export and a reload from the configs folder.
			Assert.Equal(norm(FullConfig), save(c));

			string exported = Path.Combine(configs, "full.xml");
			Assert.True(XmlFilterConfiguration_v2.ExportConfiguration(c, exported));
			XmlFilterConfiguration_v2 back = XmlFilterConfiguration_v2.LoadBuiltInConfigFile(exported);
			Assert.Equal(norm(FullConfig), save(back));

			// Every option marks a saved configuration as changed.
			back.Dirty = false;
			back.TreatNewLineAsSegmentBreak = !back.TreatNewLineAsSegmentBreak;
			Assert.True(back.Dirty);
		}

		[Theory]
		[InlineData("filtername=\"XML Filter\"", "filtername=\"Text Filter\"")]
		[InlineData("version=\"V2\"", "version=\"V1\"")]
		[InlineData("HandledTags", "Tags")]
		[InlineData("value=\"HTMLLatin1\"", "value=\"Latin1\"")]
		[InlineData("<Entity name=\"co\" type=\"RentaZoTag\"", "<Entity name=\"co\" type=\"Tag\"")]
		[InlineData("wshandling=\"Preserve\"", "")]
		[InlineData("context=\"Content\"", "context=\"Everything\"")]
		public void LoadRejectsOtherFilterVersionOrLayout(string from, string to)
		{
			// Guards that the text to change is in the fixture, so no case passes with an
			// unchanged file. The cases alter the filter name, the version, a section name, a
			// group, an entity type, a required attribute and a context value, and each load must
			// throw InvalidDataException.
			Assert.Contains(from, FullConfig);
			string path = write("bad.xml", FullConfig.Replace(from, to));
			Assert.Throws<InvalidDataException>(() => XmlFilterConfiguration_v2.LoadBuiltInConfigFile(path));
		}

		[Fact]
		public void ImportRefusesResourcesAndOtherFiles()
		{
			// A path under the resources root is refused with ApplicationException.
			Assert.Throws<ApplicationException>(() => XmlFilterConfiguration_v2.LoadBuiltInConfigFile(Path.Combine(ResourceStorage.ResourcesRootFolder, "x.xml")));
			XmlFilterConfiguration_v2.ConfigImportResult r;
			// A ".txt" file and a ".mxbf" file that holds no binary data both give a null
			// configuration and IncorrectFile; export into a missing folder returns false.
			Assert.Null(XmlFilterConfiguration_v2.ImportConfiguration(write("c.txt", FullConfig), out r));
			Assert.Equal(XmlFilterConfiguration_v2.ConfigImportResult.IncorrectFile, r);
			Assert.Null(XmlFilterConfiguration_v2.ImportConfiguration(write("c.mxbf", "not binary"), out r));
			Assert.Equal(XmlFilterConfiguration_v2.ConfigImportResult.IncorrectFile, r);
			Assert.False(XmlFilterConfiguration_v2.ExportConfiguration(sampleConfig("x"), Path.Combine(dir, "no", "such", "x.xml")));
		}

		static void assertSameAsSample(XmlFilterConfiguration_v2 m, string name)
		{
			// Checks everything sampleConfig built: tag and attribute order, the flags, "x" left
			// not translatable, both entity groups and both custom entities.
			Assert.Equal(name, m.Name);
			Assert.Equal(new[] { "b", "p" }, m.GetTagNames());
			XmlTag_v2 b = m.GetTag("b");
			Assert.True(b.Inline && b.Placeholder && !m.GetTag("p").Inline);
			Assert.Equal(new[] { "href", "x" }, b.GetAttributeNames());
			Assert.True(b.GetAttribute("href").Required);
			Assert.Equal(AttributeTranslatabilityType.yes, b.GetAttribute("href").Translatable);
			Assert.True(b.GetAttribute("x").Filtered);
			Assert.Equal(AttributeTranslatabilityType.no, b.GetAttribute("x").Translatable);
			Assert.Equal(new List<XmlEntityGroupes> { XmlEntityGroupes.XMLPredefined, XmlEntityGroupes.ISOTECHGeneralTechnical }, m.GetSupportedEntityGroupes());
			Assert.Equal(new[] { "half", "co" }, m.GetCustomEntityNames());
			Assert.Equal(189, m.GetCustomEntity("half").Character);
		}

		// Job 2: legacy files are imported and migrated.
		[Fact]
		public void LegacyConfigurationsAreImportedAndMigrated()
		{
			XmlFilterConfiguration_v2 orig = sampleConfig("old");
			orig.OeName = "windows-1251";
			// In legacy form "co", the second custom entity, becomes a tag with code −2; Migrate
			// restores it as a tag, and the output encoding comes back from OeName as 1251.
			XMLFilterConfiguration legacy = XmlFilterConfiguration_v2.ConvertToLegacyFormat(orig);
			Assert.Equal("1.0", ((ImportedEntityCollection.Entity)legacy.iecImportedEntities.chars[0]).val);
			Assert.True(legacy.elHandled.getEntity(1).isTag() && legacy.elHandled.getEntity(1).getCod() == -2);
			XmlFilterConfiguration_v2 back = XmlFilterConfiguration_v2.Migrate(legacy);
			assertSameAsSample(back, "old");
			Assert.Equal(EntityRepresentationType.RentaZoTag, back.GetEntity("co").Type);
			Assert.Equal(1251, back.OutputEncodingKey);

			// The legacy object is written both ways: binary into configs as ".mxbf" and XML
			// outside it as ".mxf". Each imports with SuccessMigration.
			string mxbf = Path.Combine(configs, "old.mxbf");
			using (Stream s = File.Create(mxbf))
				new BinaryFormatter().Serialize(s, legacy);
			string mxf = Path.Combine(dir, "old.mxf");
			using (Stream s = File.Create(mxf))
				new XmlSerializer(typeof(XMLFilterConfiguration)).Serialize(s, legacy);
			foreach (string path in new[] { mxbf, mxf })
			{
				XmlFilterConfiguration_v2.ConfigImportResult r;
				XmlFilterConfiguration_v2 m = XmlFilterConfiguration_v2.ImportConfiguration(path, out r);
				Assert.Equal(XmlFilterConfiguration_v2.ConfigImportResult.SuccessMigration, r);
				assertSameAsSample(m, "old");
				Assert.Equal(EntityRepresentationType.RentaZoTag, m.GetEntity("co").Type);
			}

			// Migrate() writes old.xml, and leaves kept.xml that already stands for kept.mxbf.
			File.Copy(mxbf, Path.Combine(configs, "kept.mxbf"));
			string kept = write("configs/kept.xml", "mine");
			XmlFilterConfiguration_v2.Migrate();
			assertSameAsSample(XmlFilterConfiguration_v2.LoadBuiltInConfigFile(Path.Combine(configs, "old.xml")), "old");
			Assert.Equal("mine", File.ReadAllText(kept));
		}

		// Job 3: sample files and a DTD, read through the progress dialog.
		[Fact]
		public void SampleFilesAndDtdFillTagsAttributesAndEntities()
		{
			// "a.xml" has two "p" elements at top level and two inside "note", entity "ent1"
			// (already custom), "x2" inside an attribute value and the predefined "amp".
			string a = write("a.xml", "<doc>\n<p id=\"1\">Hello <b>big</b> &ent1; &amp;\nworld</p>\n<p id=\"2\" lang=\"en&x2;\"><b>x</b></p>\n<note><p>a</p><p>b</p></note>\n</doc>");
			string b = write("b.xml", "<doc><q/></doc>");
			XmlFilterConfiguration_v2 c = new XmlFilterConfiguration_v2();
			XmlTag_v2 p = new XmlTag_v2("p");
			p.AddAttribute(new XmlAttribute_v2("keep"));
			c.AddHandledTag(p);
			c.AddHandledEntity("ent1", EntityRepresentationType.Character, 65);
			c.AddSampleFile(new[] { a, b });
			// The commented-out ELEMENT must be ignored; "extra" and the ATTLIST attributes come
			// only from the DTD.
			c.SampleDTDPath = write("doc.dtd", "<!-- <!ELEMENT commented ANY> -->\n<!ELEMENT doc (p|note)*>\n<!ELEMENT extra EMPTY>\n"
				+ "<!ATTLIST p class CDATA #IMPLIED\n align (left|right) \"left\">\n<!ATTLIST extra ref IDREF #REQUIRED>");
			// ShowDialog runs the update and returns OK when it ends.
			using (TaglistUpdateProcessForm f = new TaglistUpdateProcessForm(c))
				Assert.Equal(DialogResult.OK, f.ShowDialog());

			// The existing "p" stays first; new tags follow in the order found, the files first
			// and the DTD last. New attributes follow the existing "keep".
			Assert.Equal(new[] { "p", "doc", "b", "note", "q", "extra" }, c.GetTagNames());
			Assert.Equal(new[] { "keep", "id", "lang", "class", "align" }, c.GetTag("p").GetAttributeNames());
			Assert.Equal(new[] { "ref" }, c.GetTag("extra").GetAttributeNames());
			Assert.True(c.IsInlineTag("b"));
			Assert.False(c.IsInlineTag("note") || c.IsInlineTag("doc"));
			// "x2" is new and becomes a tag entity; "amp" is predefined and is not added.
			Assert.Equal(new[] { "ent1", "x2" }, c.GetCustomEntityNames());
			Assert.Equal(EntityRepresentationType.RentaZoTag, c.GetEntity("x2").Type);

			// Occurrences are kept per tag and file: four of "p" in "a.xml", none of "q" there.
			// The stored text uses Environment.NewLine for the line break.
			Assert.Equal(new[] { a }, c.GetSampleFilePaths("p"));
			Assert.Equal(4, c.GetTagOccurenceCount("p", a));
			Assert.Equal("<p id=\"1\">Hello <b>big</b> &ent1; &amp;" + Environment.NewLine + "world</p>", c.GetTagOccurence("p", a, 0));
			// For the fourth "p" (index 3) the stored text is the whole "note" element, and
			// GetSameOccurenceCount gives 0 for index 2 and 1 for index 3.
			Assert.Equal(0, c.GetSameOccurenceCount("p", a, 2));
			Assert.Equal(1, c.GetSameOccurenceCount("p", a, 3));
			Assert.Equal("<note><p>a</p><p>b</p></note>", c.GetTagOccurence("p", a, 3));
			Assert.Equal(0, c.GetTagOccurenceCount("q", a));

			string l2 = Path.Combine(dir, "l2.xml");
			// The file is written in ISO-8859-2 and declares that encoding, and its non-Latin-1
			// letters must come back intact after a second update.
			File.WriteAllText(l2, "<?xml version=\"1.0\" encoding=\"ISO-8859-2\"?>\n<doc>\n<sor>H\u0171t\u0151 \u00e9s f\u0151t\u0151</sor>\n</doc>", Encoding.GetEncoding(28592));
			c.AddSampleFile(new[] { l2 });
			using (TaglistUpdateProcessForm f = new TaglistUpdateProcessForm(c))
				Assert.Equal(DialogResult.OK, f.ShowDialog());
			Assert.Equal("<sor>H\u0171t\u0151 \u00e9s f\u0151t\u0151</sor>", c.GetTagOccurence("sor", l2, 0));
		}

		[Fact]
		public void UpdateGoesOnPastUnreadableFiles()
		{
			XmlFilterConfiguration_v2 c = new XmlFilterConfiguration_v2();
			// A malformed file, a missing file and a missing DTD do not stop the update: the
			// dialog still returns OK, the tags read before the error are kept, and the undefined
			// entity "e" is recorded.
			c.AddSampleFile(new[] { write("bad.xml", "<r><ok/>&e;<broken></r>"), Path.Combine(dir, "missing.xml") });
			c.SampleDTDPath = Path.Combine(dir, "missing.dtd");
			using (TaglistUpdateProcessForm f = new TaglistUpdateProcessForm(c))
				Assert.Equal(DialogResult.OK, f.ShowDialog());
			Assert.Equal(new[] { "r", "ok", "broken" }, c.GetTagNames());
			Assert.Equal(new[] { "e" }, c.GetCustomEntityNames());
		}

		// Job 4: entities from custom entities first, then from each enabled group.
		[Fact]
		public void EntitiesResolveFromCustomThenGroups()
		{
			XmlFilterConfiguration_v2 c = new XmlFilterConfiguration_v2();
			c.AddSupportedEntityGroup(XmlEntityGroupes.HTMLSymbol);
			c.AddSupportedEntityGroup(XmlEntityGroupes.ISONUMNumericAndLineDrawing);
			c.AddHandledEntity("arrow", EntityRepresentationType.Character, 0x2192);
			c.AddHandledEntity("amp", EntityRepresentationType.RentaZoTag, 0);

			// A custom entity comes first, so "amp" resolves to the custom tag instead of the
			// predefined character.
			XmlEntity_v2 e = c.GetEntity("amp");
			Assert.Equal(EntityRepresentationType.RentaZoTag, e.Type);
			e = c.GetEntity("rarr");
			Assert.Equal(EntityRepresentationType.Character, e.Type);
			Assert.Equal(0x2192, e.Character);
			Assert.Equal(0xBD, c.GetEntity("frac12").Character);
			// An unknown name gives an InlineTag entity with character −1, not null.
			e = c.GetEntity("nosuch");
			Assert.Equal(EntityRepresentationType.InlineTag, e.Type);
			Assert.Equal(-1, e.Character);

			// By code the custom "arrow" wins for U+2192; "<" resolves through the predefined
			// group, and a code that no entity has gives null.
			Assert.Equal("arrow", ((XmlEntity_v2)c.GetEntity(0x2192)).Name);
			Assert.Equal("lt", ((XmlEntity_v2)c.GetEntity('<')).Name);
			Assert.Null(c.GetEntity(0xE000));
			// Three names have U+2192: the custom one and one from each enabled group, so removing
			// HTMLSymbol leaves two.
			Assert.Equal(3, c.GetEntityCount(0x2192));
			Assert.Equal(0, c.GetEntityCount(0xE000));

			c.RemoveSupportedEntityGroup(XmlEntityGroupes.HTMLSymbol);
			Assert.Equal(EntityRepresentationType.InlineTag, c.GetEntity("hearts").Type);
			Assert.Equal(2, c.GetEntityCount(0x2192));

			// With XMLPredefined removed, "amp" still resolves through HTMLSpecial.
			c = new XmlFilterConfiguration_v2();
			c.RemoveSupportedEntityGroup(XmlEntityGroupes.XMLPredefined);
			c.AddSupportedEntityGroup(XmlEntityGroupes.HTMLSpecial);
			Assert.Equal(0x26, c.GetEntity("amp").Character);
		}

		[Theory]
		[InlineData(XmlEntityGroupes.XMLPredefined, "amp", 0x26)]
		[InlineData(XmlEntityGroupes.HTMLSymbol, "alefsym", 0x2135)]
		[InlineData(XmlEntityGroupes.HTMLSpecial, "bdquo", 0x201E)]
		[InlineData(XmlEntityGroupes.HTMLLatin1, "aacute", 0xE1)]
		[InlineData(XmlEntityGroupes.ISOAMSAAddedMathSymbols_Arrows, "angzarr", 0x237C)]
		[InlineData(XmlEntityGroupes.ISOAMSBAddedMathSymbols_BinaryOperators, "ac", 0x223E)]
		[InlineData(XmlEntityGroupes.ISOAMSCAddedMathSymbols_Delimiters, "dlcorn", 0x231E)]
		[InlineData(XmlEntityGroupes.ISOAMSNAddedMathSymbols_NegatedRelations, "gnap", 0x2A8A)]
		[InlineData(XmlEntityGroupes.ISOAMSOAddedMathSymbols_Ordinary, "ang", 0x2220)]
		[InlineData(XmlEntityGroupes.ISOAMSRAddedMathSymbols_Relations, "ape", 0x224A)]
		[InlineData(XmlEntityGroupes.ISOTECHGeneralTechnical, "acd", 0x223F)]
		[InlineData(XmlEntityGroupes.ISOPUBPublishing, "blank", 0x2423)]
		[InlineData(XmlEntityGroupes.ISODIADiacriticalMarcs, "acute", 0xB4)]
		[InlineData(XmlEntityGroupes.ISONUMNumericAndLineDrawing, "ast", 0x2A)]
		[InlineData(XmlEntityGroupes.MMLALIASMathMLAliases, "angle", 0x2220)]
		[InlineData(XmlEntityGroupes.MMLEXTRAMathMLAdditions, "af", 0x2061)]
		public void EachGroupAnswersOnlyWhileEnabled(XmlEntityGroupes group, string name, int code)
		{
			XmlFilterConfiguration_v2 c = new XmlFilterConfiguration_v2();
			// Every group but XMLPredefined is off in a new configuration, so its name is unknown
			// until the group is added. The reverse lookup then gives back the same name, and the
			// count of 1 means no other enabled group has that code.
			if (group != XmlEntityGroupes.XMLPredefined)
			{
				Assert.Equal(-1, c.GetEntity(name).Character);
				c.AddSupportedEntityGroup(group);
			}
			Assert.Equal(code, c.GetEntity(name).Character);
			Assert.Equal(name, ((XmlEntity_v2)c.GetEntity(code)).Name);
			Assert.Equal(1, c.GetEntityCount(code));
		}

		[Fact]
		public void ConsistencyChecksFindDuplicateCharacterCodes()
		{
			XmlFilterConfiguration_v2 c = new XmlFilterConfiguration_v2();
			// Two character entities may not share a code, but a tag entity with the same code as
			// a character does not conflict; adding "a2" makes "a" and "a2" the inconsistent pair.
			c.AddHandledEntity("a", EntityRepresentationType.Character, 65);
			c.AddHandledEntity("t", EntityRepresentationType.RentaZoTag, 65);
			c.AddHandledEntity("b", EntityRepresentationType.Character, 66);
			Assert.True(c.CheckEntityConsistency());
			Assert.Empty(c.GetInconsistentEntities());
			c.AddHandledEntity("a2", EntityRepresentationType.Character, 65);
			Assert.False(c.CheckEntityConsistency());
			Assert.Equal(new[] { "a", "a2" }, c.GetInconsistentEntities().Select(x => x.Name));
			c.RemoveEntity("a");
			c.RemoveEntity("a2");
			c.AddHandledEntity("a", EntityRepresentationType.Character, 65);
			Assert.False(c.CheckEntityConsistency());
		}

		// Job 5: what the filter asks of a configuration.
		[Fact]
		public void FilterRulesOfAConfiguration()
		{
			XmlFilterConfiguration_v2 c = sampleConfig("rules");
			// Only inline tags are listed, and each attribute carries its Required and
			// Translatable flags.
			XmlITag it = c.GetInlineTagsInfo().Single();
			Assert.Equal("b", it.Name);
			Assert.True(it.Placeholder);
			Assert.Equal(new[] { "href:True:True", "x:False:False" }, it.Attributes.Select(x => x.Name + ":" + x.Required + ":" + x.Translatable));

			// The prototype takes its attributes from the configured tag and ignores the passed
			// name "other"; TextHolderSegment starts at −1.
			ITag proto = c.GetHandledTagPrototype("b", new List<string> { "other" });
			Assert.Equal("b", proto.Name);
			Assert.Equal(new[] { "href:False:-1", "x:True:-1" }, proto.Attributes.Select(x => x.Name + ":" + x.Filtered + ":" + x.TextHolderSegment));
			// An unknown tag has no prototype under this name; under "inx" it gets one whose
			// attributes are exactly the passed names, each filtered.
			Assert.Null(c.GetHandledTagPrototype("i", new List<string>()));
			c.Name = "inx";
			proto = c.GetHandledTagPrototype("i", new List<string> { "k", "l" });
			Assert.Equal("i", proto.Name);
			Assert.Equal(new[] { "k:True", "l:True" }, proto.Attributes.Select(x => x.Name + ":" + x.Filtered));

			// TagList adds two inline tags after the handled ones, "mq:ch" and "mq:nt", the last
			// with one attribute "val".
			List<XmlTag_v2> tl = (List<XmlTag_v2>)c.TagList;
			Assert.Equal(new[] { "b", "p", "mq:ch", "mq:nt" }, tl.Select(t => t.Name));
			Assert.True(tl[2].Inline && tl[3].Inline);
			Assert.Equal(new[] { "val" }, tl[3].GetAttributeNames());

			Assert.True(c.IsInlineTag("b"));
			// IsInlineTag returns false for a structural tag, an unknown name and null.
			Assert.False(c.IsInlineTag("p") || c.IsInlineTag("nosuch") || c.IsInlineTag(null));
			Assert.False(c.HasContextOrCommentSettings);
			// IsContextID on "b" leaves HasContextOrCommentSettings false, while IsComment on "p"
			// turns it true.
			c.GetTag("b").IsContextID = true;
			Assert.False(c.HasContextOrCommentSettings);
			c.GetTag("p").IsComment = true;
			Assert.True(c.HasContextOrCommentSettings);

			// The output name defaults to "utf-8" and follows InputEncodingKey: 28591 gives
			// "iso-8859-1". Setting a name sets OutputEncodingKey, and null returns to "utf-8".
			Assert.Equal("utf-8", c.OeName);
			c.InputEncodingKey = 28591;
			Assert.Equal("iso-8859-1", c.OeName);
			c.OeName = "iso-8859-2";
			Assert.Equal(28592, c.OutputEncodingKey);
			c.OeName = "windows-1251";
			Assert.Equal("windows-1251", c.OeName);
			c.OeName = null;
			Assert.Equal("utf-8", c.OeName);
		}

		[Fact]
		public void TagAndAttributeRulesOfALoadedConfiguration()
		{
			XmlFilterConfiguration_v2 c = loadFull();
			XmlTag_v2 p = c.GetTag("p");
			// With true the attribute is found despite the case of "TITLE".
			XmlAttribute_v2 title = p.GetAttribute("TITLE", true);
			// "title" is translatable only when the tag has type="note". The name matches
			// case-sensitively unless the second argument is true, and the opposite rule turns
			// each answer around, so a tag with no attributes counts as translatable.
			Assert.True(title.IsTranslatable(itag(ITagType.Open, "type", "note"), false));
			Assert.False(title.IsTranslatable(itag(ITagType.Open, "type", "other"), false));
			Assert.False(title.IsTranslatable(itag(ITagType.Open, "TYPE", "note"), false));
			Assert.True(title.IsTranslatable(itag(ITagType.Open, "TYPE", "note"), true));
			title.Translatable = AttributeTranslatabilityType.TranslatableIfAttNameValueNotPresent;
			Assert.False(title.IsTranslatable(itag(ITagType.Open, "type", "note"), false));
			Assert.True(title.IsTranslatable(itag(ITagType.Open), false));

			// With NonTransIfSpecified the value "hidden" makes "p" non-translatable. With
			// NonTransIfNotSpecified any other value, or a missing attribute, does. "b" is
			// non-translatable whatever its attributes.
			Assert.True(p.IsNonTranslatable(itag(ITagType.Open, "title", "hidden")));
			Assert.False(p.IsNonTranslatable(itag(ITagType.Open, "title", "shown")));
			Assert.False(p.IsNonTranslatable(itag(ITagType.Open)));
			title.NonTransType = AttributeNontranslatebleTypeForTag.NonTransIfNotSpecified;
			Assert.False(p.IsNonTranslatable(itag(ITagType.Open, "title", "hidden")));
			Assert.True(p.IsNonTranslatable(itag(ITagType.Open, "title", "shown")));
			Assert.True(p.IsNonTranslatable(itag(ITagType.Open)));
			Assert.True(c.GetTag("b").IsNonTranslatable(itag(ITagType.Open)));

			// BreakAfterCloseTag breaks after close and empty tags, not open ones;
			// BreakAfterOpenTag reverses that for open and close; "b" never breaks.
			Assert.True(p.BreakSegmentAfterTag(itag(ITagType.Close)) && p.BreakSegmentAfterTag(itag(ITagType.Empty)));
			Assert.False(p.BreakSegmentAfterTag(itag(ITagType.Open)));
			p.BreakSegmentAfterTagType = XmlTag_v2.SegmentBreakType.BreakAfterOpenTag;
			Assert.False(p.BreakSegmentAfterTag(itag(ITagType.Close)));
			Assert.True(p.BreakSegmentAfterTag(itag(ITagType.Open)));
			Assert.False(c.GetTag("b").BreakSegmentAfterTag(itag(ITagType.Close)));

			// The info strings list the tag's and the attribute's options joined by ";", in the
			// order shown.
			Assert.Equal("struct;preserve;context", c.GetTagInfo("p"));
			Assert.Equal("inline;nontrans;placeholder;normalize;comment", c.GetTagInfo("b"));
			title.Translatable = AttributeTranslatabilityType.yes;
			Assert.Equal("trans;required;filtered;trans if listed;context for content;comment for siblings", c.GetAttributeInfo("p", "title"));
			Assert.Equal("tag", c.GetCustomEntityInformation("co"));
			Assert.Equal("char", c.GetCustomEntityInformation("half"));
		}

		[Fact]
		public void CopyDataMakesAnIndependentCopy()
		{
			XmlFilterConfiguration_v2 orig = loadFull();
			orig.SupportsBasicFormating = true;
			// CopyData carries over the two support flags and every saved section.
			XmlFilterConfiguration_v2 copy = new XmlFilterConfiguration_v2(false, false);
			copy.CopyData((DocumentConverterConfigurationBase)orig);
			Assert.Equal(save(orig), save(copy));
			Assert.True(copy.SupportsXmlCommands && copy.SupportsBasicFormating);
			// Changing the copy's attributes and tags leaves the original's saved form equal to
			// FullConfig, so the tags and attributes are not shared.
			copy.GetTag("p").GetAttribute("title").SetNonTransValues(new[] { "x" });
			copy.GetTag("b").Inline = false;
			Assert.Equal(norm(FullConfig), save(orig));

			XmlFilterConfiguration_v2 other = new XmlFilterConfiguration_v2();
			// With false as the second argument the name is not copied and stays null.
			other.CopyData(orig, false);
			Assert.Null(other.Name);
		}

		/// <summary>
		/// A configuration whose filter treats some open tags as empty.
		/// </summary>
		class EmptyTagsConfiguration : XmlFilterConfiguration_v2
		{
			/// <summary>
			/// EmptyOpenTags is reached through the subclass; lookups ignore case and CopyData
			/// carries the list over.
			/// </summary>
			public EmptyTagsConfiguration() { EmptyOpenTags.Add("br"); }
		}

		[Fact]
		public void OpenTagsTreatedAsEmptyMatchAnyCase()
		{
			XmlFilterConfiguration_v2 c = new EmptyTagsConfiguration();
			Assert.True(c.TreatOpenTagAsEmpty("BR"));
			Assert.False(c.TreatOpenTagAsEmpty("p"));
			XmlFilterConfiguration_v2 copy = new XmlFilterConfiguration_v2();
			copy.CopyData((DocumentConverterConfigurationBase)c);
			Assert.True(copy.TreatOpenTagAsEmpty("br"));
		}

		// Job 6: the filter's Stack.
		[Fact]
		public void StackResolvesWhitespaceHandling()
		{
			// The constructor gives the default handling used while nothing is pushed.
			Stack s = new Stack(WSHandlingType.Normalize, true);
			Assert.Equal(WSHandlingType.Normalize, s.WSHandlingType);
			// A tag pushed with Inherit takes the handling from below it; "c" inherits Preserve
			// from "b".
			s.Push("a", 1, 1, WSHandlingType.Inherit, false);
			Assert.Equal(WSHandlingType.Normalize, s.WSHandlingType);
			s.Push("b", 2, 1, WSHandlingType.Preserve, true);
			s.Push("c", 3, 1, WSHandlingType.Inherit, false);
			Assert.Equal(WSHandlingType.Preserve, s.WSHandlingType);
			Assert.True(s.IsStructuralContent);
			// Inline handlings stack above the tags: "j" inherits Normalize from "i", and
			// structural content returns only when both are popped.
			s.PushInlineWSHandling("i", WSHandlingType.Normalize);
			s.PushInlineWSHandling("j", WSHandlingType.Inherit);
			Assert.Equal(WSHandlingType.Normalize, s.WSHandlingType);
			Assert.False(s.IsStructuralContent);
			s.PopInlineWSHandling("j");
			Assert.Equal(WSHandlingType.Normalize, s.WSHandlingType);
			s.PopInlineWSHandling("i");
			Assert.True(s.IsStructuralContent);
			// Pop removes "c" and leaves "a" and "b", so the top is "b" with the break flag it was
			// pushed with.
			s.Pop();
			Assert.Equal("b", s.TopTagName);
			Assert.True(s.BreakSegmentAtNewLineIfTagIsWsPreserve);
			Assert.Equal(2, s.Count);

			// When the second constructor argument is false, a tag pushed with Normalize reports
			// Preserve.
			Stack plain = new Stack(WSHandlingType.Normalize, false);
			plain.Push("a", 1, 1, WSHandlingType.Normalize, false);
			Assert.Equal(WSHandlingType.Preserve, plain.WSHandlingType);
			// Inherit left unresolved is reported, not thrown.
			Assert.Equal(WSHandlingType.Inherit, new Stack(WSHandlingType.Inherit, true).WSHandlingType);
		}

		[Fact]
		public void StackInlineHandlingOutsideAnyTagUsesAPlaceholder()
		{
			Stack s = new Stack(WSHandlingType.Normalize, true);
			// Outside any tag, inline handling does not change Count, and Pop does not end the
			// inline state; only PopInlineWSHandling does, after which there is no top tag.
			s.PushInlineWSHandling("i", WSHandlingType.Preserve);
			Assert.Equal(0, s.Count);
			Assert.False(s.IsStructuralContent);
			Assert.Equal(WSHandlingType.Preserve, s.WSHandlingType);
			s.Pop();
			Assert.False(s.IsStructuralContent);
			s.PopInlineWSHandling("i");
			Assert.True(s.IsStructuralContent);
			Assert.Null(s.TopTagName);
		}

		[Fact]
		public void StackContextsAndComments()
		{
			string nl = Environment.NewLine;
			Stack s = new Stack(WSHandlingType.Normalize, true);
			// At base level the context is set and the call returns true; the first level pushed
			// starts with empty context and comment.
			Assert.True(s.SetContextForContent("base"));
			s.AddCommentForContent("c0");
			Assert.Equal("base", s.Context);
			s.Push("a", 1, 1, WSHandlingType.Inherit, false);
			Assert.Equal("", s.Context);
			Assert.Equal("", s.Comment);
			Assert.True(s.SetContextForContent("ctxA"));
			// "b" inherits "ctxA"; setting "ctxB" there returns false but still applies to "b",
			// and popping "b" brings back "ctxA".
			s.Push("b", 2, 1, WSHandlingType.Inherit, false);
			Assert.Equal("ctxA", s.Context);
			Assert.False(s.SetContextForContent("ctxB"));
			Assert.Equal("ctxB", s.Context);
			s.Pop();
			Assert.Equal("ctxA", s.Context);

			s.Push("b", 2, 1, WSHandlingType.Inherit, false);
			// A context for content and sibling outlives the pop of the level that set it and
			// applies to the level below.
			Assert.False(s.SetContextForContentAndSibling("sib"));
			s.Pop();
			Assert.Equal("sib", s.Context);

			// Comments gather with a NewLine after each. A content comment leaves with its level,
			// a sibling comment stays one level lower, and popping to base shows "c0" alone.
			s.AddCommentForContent("c1");
			s.Push("b", 2, 1, WSHandlingType.Inherit, false);
			s.AddCommentForContentAndSibling("c2");
			s.AddCommentForContent("c3");
			Assert.Equal("c1" + nl + "c2" + nl + "c3" + nl, s.Comment);
			s.Pop();
			Assert.Equal("c1" + nl + "c2" + nl, s.Comment);
			s.Pop();
			Assert.Equal("c0", s.Comment);

			// On the only pushed level, sibling comment and context reach the base after the pop;
			// the base's "c0" is joined to "c4" by one NewLine.
			s.Push("only", 1, 1, WSHandlingType.Inherit, false);
			s.AddCommentForContentAndSibling("c4");
			s.SetContextForContentAndSibling("top");
			s.Pop();
			Assert.Equal("c0" + nl + "c4", s.Comment);
			Assert.Equal("top", s.Context);
		}

		// Job 7: the legacy entity list.
		[Fact]
		public void LegacyEntityListFindsSharedCodes()
		{
			XMLEntityList l = new XMLEntityList();
			// "x" added twice counts once, so the list holds five entities.
			l.addEntity("x");
			l.addEntity("x");
			// Two tag entities share code −2 but do not break consistency; the character entity
			// "five2" sharing 5 with "five" does.
			l.addEntity("t1", "", -2);
			l.addEntity("t2", "", -2);
			l.addEntity("five", "5", 5);
			l.addEntity("seven", "7", 7);
			Assert.Equal(5, l.getCount());
			Assert.True(l.CheckConsistency());
			Assert.Equal(0, l.GetInconsistentEntities().getCount());
			Assert.True(l.getEntity(2).isTag());
			l.addEntity("five2", "5", 5);
			Assert.False(l.CheckConsistency());
			XMLEntityList bad = l.GetInconsistentEntities();
			Assert.Equal(new[] { "five", "five2" }, Enumerable.Range(0, bad.getCount()).Select(i => bad.getEntity(i).getName()));
			Assert.Equal("5", bad.getEntity(1).getCharValue());
			// Looked up by name, the list returns the entity's code, or −1 for an unknown name.
			Assert.Equal(5, l.getEntity("five"));
			Assert.Equal(-1, l.getEntity("nosuch"));
		}
	}
}

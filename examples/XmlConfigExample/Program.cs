// Makes an XML filter configuration from a sample XML file, prints what it learned, saves it and
// reads it back. Usage: XmlConfigExample.exe sample.xml config.xml (it shows a progress window).
using System;
using System.IO;
using RentaZo.DocConverters.XML;

static class Program
{
	static int Main(string[] args)
	{
		// Wrong usage exits with 2; a failed export exits with 1, so scripts can tell the two
		// apart.
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: XmlConfigExample sample.xml config.xml");
			return 2;
		}
		XmlFilterConfiguration_v2 config = new XmlFilterConfiguration_v2();
		config.Name = Path.GetFileNameWithoutExtension(args[1]);
		config.AddSupportedEntityGroup(XmlEntityGroupes.HTMLLatin1);
		config.AddSupportedEntityGroup(XmlEntityGroupes.HTMLSymbol);
		config.AddSampleFile(new string[] { Path.GetFullPath(args[0]) });
		// ShowDialog blocks, so the listing below reads the configuration only after the form has
		// closed.
		using (TaglistUpdateProcessForm form = new TaglistUpdateProcessForm(config))
			form.ShowDialog();

		foreach (string name in config.GetTagNames())
		{
			XmlTag_v2 tag = config.GetTag(name);
			Console.WriteLine("tag {0} ({1}) attributes: {2}", name, tag.Inline ? "inline" : "structural",
				string.Join(", ", tag.GetAttributeNames()));
		}
		// The last name is no entity in either added group.
		foreach (string name in new string[] { "amp", "copy", "hearts", "eacute", "product", "nosuch" })
		{
			XmlEntity_v2 ent = config.GetEntity(name);
			Console.WriteLine("&{0}; -> {1}, code {2}", name, ent.Type, ent.Character);
		}
		// 0xE9 is code point U+00E9, the one the next line prints.
		XmlEntity_v2 byCode = (XmlEntity_v2)config.GetEntity(0xE9);
		Console.WriteLine("U+00E9 -> &{0};", byCode.Name);

		if (!XmlFilterConfiguration_v2.ExportConfiguration(config, args[1]))
		{
			Console.Error.WriteLine("could not write " + args[1]);
			return 1;
		}
		// Loading the exported file back checks that the export gave a readable configuration.
		XmlFilterConfiguration_v2 back = XmlFilterConfiguration_v2.LoadBuiltInConfigFile(args[1]);
		Console.WriteLine("saved {0}: read back {1} tags", args[1], back.GetTagNames().Count);
		return 0;
	}
}

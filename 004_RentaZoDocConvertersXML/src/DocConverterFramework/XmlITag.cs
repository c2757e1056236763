using System;

namespace RentaZo.DocConverterFramework
{
	/// <summary>
	/// An inline tag a configuration hands to the filter: its name, whether it stands as a
	/// placeholder, and its attributes.
	/// </summary>
	[Serializable]
	public class XmlITag
	{
		private string name;
		private bool placeholder;
		private XmlIAttribute[] attributes;

		public XmlITag(string name, bool placeholder, XmlIAttribute[] attributes)
		{
			this.name = name;
			this.placeholder = placeholder;
			this.attributes = attributes;
		}

		public string Name { get { return name; } }
		public bool Placeholder { get { return placeholder; } }
		public XmlIAttribute[] Attributes { get { return attributes; } }
	}

	/// <summary>
	/// An attribute of an XmlITag: whether the tag must have it and whether its value is
	/// translated.
	/// </summary>
	[Serializable]
	public class XmlIAttribute
	{
		private string name;
		private bool required;
		private bool translatable;

		public XmlIAttribute(string name, bool required, bool translatable)
		{
			this.name = name;
			this.required = required;
			this.translatable = translatable;
		}

		public string Name { get { return name; } }
		public bool Required { get { return required; } }
		public bool Translatable { get { return translatable; } }
	}
}

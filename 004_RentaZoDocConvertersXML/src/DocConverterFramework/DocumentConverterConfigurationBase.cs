using System;
using System.Collections.Generic;
using System.IO;
using RentaZo.Common;

namespace RentaZo.DocConverterFramework
{
	/// <summary>
	/// The configuration of a document converter (import filter): what the filter asks of it while
	/// it converts, and how it is saved and loaded.
	/// </summary>
	[Serializable]
	public abstract class DocumentConverterConfigurationBase
	{
		private bool supportsXmlCommands;
		private bool supportsBasicFormating;

		protected DocumentConverterConfigurationBase(bool xmlc, bool basicf)
		{
			supportsXmlCommands = xmlc;
			supportsBasicFormating = basicf;
		}

		public bool SupportsXmlCommands
		{
			get { return supportsXmlCommands; }
			set { supportsXmlCommands = value; }
		}

		public bool SupportsBasicFormating
		{
			get { return supportsBasicFormating; }
			set { supportsBasicFormating = value; }
		}

		public abstract string Name { get; set; }

		/// <summary>
		/// Name of the encoding the converted document is written with.
		/// </summary>
		public abstract string OeName { get; set; }

		public abstract bool IsValidXmlConfig { get; }

		/// <summary>
		/// The tags the filter handles, in the converter's own type.
		/// </summary>
		public abstract object TagList { get; }

		public abstract XmlITag[] GetInlineTagsInfo();

		/// <summary>
		/// The inline tag the filter makes of a document tag with this name and these attribute
		/// names, or null when the tag is not handled.
		/// </summary>
		public abstract ITag GetHandledTagPrototype(string name, List<string> attnames);

		/// <summary>
		/// The entity for a character code, or null when none is known.
		/// </summary>
		public abstract object GetEntity(int id);

		/// <summary>
		/// How many known entities stand for a character code.
		/// </summary>
		public abstract int GetEntityCount(int id);

		public abstract void SaveDataContent(Stream stream);

		public abstract void LoadDataContent(Stream stream);

		/// <summary>
		/// Copies the settings every converter's configuration has; a converter copies its own
		/// after calling this.
		/// </summary>
		public virtual void CopyData(DocumentConverterConfigurationBase config)
		{
			supportsXmlCommands = config.supportsXmlCommands;
			supportsBasicFormating = config.supportsBasicFormating;
		}
	}
}

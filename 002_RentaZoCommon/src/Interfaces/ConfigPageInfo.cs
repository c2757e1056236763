using System;

namespace RentaZo.Common.Interfaces
{
	/// <summary>
	/// Used to store informations about config pages, that can be displayed in configuration.
	/// </summary>
	public class ConfigPageInfo
	{
		#region Delegates
		/// <summary>
		/// The uiCreate delegate
		/// </summary>
		/// <param name="sender"></param>
		public delegate void ConfigPageCreateDelegate(object sender);
		#endregion

		#region Fields
		/// <summary>
		/// Set once by the constructor and exposed only through getters, so an instance never
		/// changes after creation; any of these may be null because the constructor checks none of
		/// them.
		/// </summary>
		private string configPageName;
		private string label;
		private string description;
		private Type controlType;
		/// <summary>
		/// Optional; when the page uses a function object this usually instantiates and initializes
		/// it before the control is used.
		/// </summary>
		private ConfigPageCreateDelegate cpCreateDelegate;
		/// <summary>
		/// Copied as given and only read back through AlwaysInitMode; this class itself does
		/// nothing with it.
		/// </summary>
		private bool alwaysInitMode;
		#endregion

		/// <summary>
		/// Constructs the ConfigPageInfo instance with the given parameters.
		/// </summary>
		/// <param name="configPageName">
		/// A key name to query the config page. 
		/// If the configuration wants to use a #IConfigPageIF control, then this key name shuld be unique in the list of ConfigPageInfo
		/// objects.
		/// </param>
		/// <param name="label">
		/// A label that is shown when displaying the ConfigPageeInfo object.
		/// The list of #Label  and #configPageName should be unique in the list of ConfigPageInfo objects.
		/// </param>
		/// <param name="description">
		/// Description that is shown when displaying the ConfigPageInfo object.
		/// </param>
		/// <param name="controlType">
		/// A type(from #System.Windows.Forms.Control or web user control or other UserControl) 
		/// implementing #IConfigPageIF and can be used as UI with a type that implements
		/// #IConfigFunctionIF. If the config page uses a function object, then in most cases the #CpCreateDelegate member should be
		/// set to a method that instantiates and initializes the function object. This config page control can get hold of the 
		/// function object through property #IConfigPageIF.ConfigFunction.
		/// </param>
		public ConfigPageInfo(string configPageName, string label, string description, Type controlType, 
			ConfigPageCreateDelegate cpCreateDelegate, bool alwaysInitMode)
		{
			// Values are stored without validation, so uniqueness of the page name and label
			// across a list is up to whoever builds the list.
			this.configPageName = configPageName;
			this.label = label;
			this.description = description;
			this.controlType = controlType;
			this.cpCreateDelegate = cpCreateDelegate;
			this.alwaysInitMode = alwaysInitMode;

		}

		/// <summary>
		/// see #ConfigPageInfo
		/// </summary>
		public string ConfigPageName
		{
			get
			{
				return configPageName;
			}
		}
		/// <summary>
		/// see #ConfigPageInfo
		/// </summary>
		public string Label
		{
			get
			{
				return label;
			}
		}

		/// <summary>
		/// see #ConfigPageInfo
		/// </summary>
		public string Description
		{
			get
			{
				return description;
			}
		}
		/// <summary>
		/// see #ConfigPageInfo
		/// </summary>
		public Type ControlType
		{
			get
			{
				return controlType;
			}
		}
		/// <summary>
		/// see #ConfigPageInfo
		/// </summary>
		public ConfigPageCreateDelegate CPCreateDelegate
		{
			get
			{
				return cpCreateDelegate;
			}
		}

		/// <summary>
		/// see #ConfigPageInfo
		/// </summary>
		public bool AlwaysInitMode
		{
			get
			{
				return alwaysInitMode;
			}
		}



		#region Object methods
		/// <summary>
		/// Lists and combo boxes that display the object without a custom formatter show the label
		/// here, so a null label appears as an empty entry.
		/// </summary>
		public override string ToString()
		{
			// Returns the property rather than the field, so an override of Label would also
			// change what is shown.
			return Label;
		}

		#endregion
	}
}

/*
 * Stores three auto-update flags in an XML file under the common application data folder and reads
 * them back, and can also take two of those flags from a machine-wide registry key. SaveToFile
 * writes a root element holding one empty child element per flag, each with a value attribute.
 * ReadFromFile accepts exactly that shape. Both file methods hold the same static lock, so within
 * one process a read never sees a half-written file. ReadFromRegistry does not use the lock and
 * does not touch the file.
 */
using System;
using System.Text;
using System.Xml;
using System.Threading;
using System.IO;
using Microsoft.Win32;

namespace RentaZo.Common.Application
{
	public class AutoUpdateSettings
	{
		/// <summary>
		/// These defaults hold only for objects built with new; ReadFromFile uses false for any
		/// flag missing from the file, so the two can differ.
		/// </summary>
		public bool AutoUpdateEnabled = true;
		public bool AutoUpdateAutoInstall = false;
		public bool UpdateAvailable = false;

		/// <summary>
		/// Shared by ReadFromFile and SaveToFile to serialize them across threads of one process;
		/// it does not coordinate separate processes.
		/// </summary>
		static private object fileLockObject = new object();
		static private string stgsFileName = "AutoUpdateSettings.xml";

		/// <summary>
		/// Walks the current element's attributes and returns the last one named value, or null if
		/// there is none; anything other than the exact string "true" then counts as false.
		/// </summary>
		private static string getValue (XmlTextReader reader)
		{
			string returnValue = null;
			while (reader.MoveToNextAttribute ())
				if (reader.Name == "value")
					returnValue = reader.Value;
			return returnValue;
		}

		public static AutoUpdateSettings ReadFromFile ()
		{
			AutoUpdateSettings returnValues = null;

			bool autoUpdateEnabled = false;
			bool autoUpdateAutoInstall = false; 
			bool updateAvailable = false;

			Monitor.Enter (fileLockObject);
			try
			{

				XmlTextReader reader = null;

				bool rootElementFound = false;
				
				// A missing or malformed file makes the reader throw; the finally blocks close the
				// reader and release the lock, and the exception reaches the caller.
				try
				{
					string file = Environment.GetFolderPath (Environment.SpecialFolder.CommonApplicationData);
					file = Path.Combine (file, "RentaZo");
					file = Path.Combine (file, stgsFileName);
					reader = new XmlTextReader (file);
					// With no resolver, the reader loads no external DTDs or entities referenced
					// by the file.
					reader.XmlResolver = null;
					bool rootElementOpened = false;
					while (reader.Read ())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							if (rootElementOpened)
							{
								if (!reader.IsEmptyElement)
									// we don't save any complex variables
									break;
								if (reader.Name == "AutoUpdateEnabled")
								{
									if (getValue (reader) == "true")
										autoUpdateEnabled = true;
								}
								else if (reader.Name == "AutoUpdateAutoInstall")
								{
									if (getValue (reader) == "true")
										autoUpdateAutoInstall = true;
								}
								else if (reader.Name == "UpdateAvailable")
								{
									if (getValue (reader) == "true")
										updateAvailable = true;
								}
								else
									// unknown element name
									break;
							}
							else
							{
								// A self-closed or wrongly named first element ends the scan with
								// rootElementFound still false, so the method returns null.
								if (reader.IsEmptyElement)
									break;
								if (reader.Name != "AutoUpdateSettings")
									break;
								rootElementOpened = true;
							}
						}
						else if (reader.NodeType == XmlNodeType.EndElement)
						{
							// Only the root's own closing tag marks the file as complete; a file
							// cut off before it, or a stray closing tag, yields null.
							if (!rootElementOpened || reader.Name != "AutoUpdateSettings")
								break;

							rootElementFound = true;
							break;
						}
					}
				}
				finally
				{
					if (reader != null)
						reader.Close ();
				}

				// Flags absent from a complete file stay false; a root holding only
				// AutoUpdateEnabled value="true" gives true, false, false.
				if (rootElementFound)
				{
					returnValues = new AutoUpdateSettings ();

					returnValues.AutoUpdateEnabled = autoUpdateEnabled;
					returnValues.AutoUpdateAutoInstall = autoUpdateAutoInstall;
					returnValues.UpdateAvailable = updateAvailable;
				}
			}
			finally
			{
				Monitor.Exit (fileLockObject);
			}

			return returnValues;
		}

		/// <summary>
		/// Overwrites the file completely; the RentaZo folder under common application data has to
		/// exist already, or the writer throws.
		/// </summary>
		public static void SaveToFile (AutoUpdateSettings stgs)
		{
			Monitor.Enter (fileLockObject);
			try
			{
				XmlTextWriter writer = null;
				try
				{
					string file = Environment.GetFolderPath (Environment.SpecialFolder.CommonApplicationData);
					file = Path.Combine (file, "RentaZo");
					file = Path.Combine (file, stgsFileName);
					// The writer creates or truncates the file, so a failure partway can leave it
					// incomplete, and ReadFromFile then returns null.
					writer = new XmlTextWriter (file, Encoding.UTF8);
					writer.WriteStartDocument ();
					writer.WriteWhitespace ("\r\n");
					writer.WriteStartElement ("AutoUpdateSettings");
					writer.WriteWhitespace ("\r\n");

					writer.WriteStartElement ("AutoUpdateEnabled");
					writer.WriteAttributeString ("value", stgs.AutoUpdateEnabled ? "true" : "false");
					writer.WriteEndElement ();
					writer.WriteWhitespace ("\r\n");

					writer.WriteStartElement ("AutoUpdateAutoInstall");
					writer.WriteAttributeString ("value", stgs.AutoUpdateAutoInstall ? "true" : "false");
					writer.WriteEndElement ();
					writer.WriteWhitespace ("\r\n");

					writer.WriteStartElement ("UpdateAvailable");
					writer.WriteAttributeString ("value", stgs.UpdateAvailable ? "true" : "false");
					writer.WriteEndElement ();
					writer.WriteWhitespace ("\r\n");

					writer.WriteEndElement ();
					writer.WriteWhitespace ("\r\n");
					writer.Flush ();
				}
				finally
				{
					if (writer != null)
						writer.Close ();
				}

			}
			finally
			{
				Monitor.Exit (fileLockObject);
			}
		}

		public static AutoUpdateSettings ReadFromRegistry ()
		{
			AutoUpdateSettings retVal = new AutoUpdateSettings ();

			try
			{
				RegistryKey rk = null;

				// A missing key turns the flag off. A value of any other type, such as a DWORD,
				// becomes null through the as cast and also reads as false.
				rk = Registry.LocalMachine.OpenSubKey (@"SOFTWARE\Bridarix", false);
				if (rk == null)
				{
					retVal.AutoUpdateEnabled = false;
				}
				else
				{
					string data = rk.GetValue ("AutoUpdateEnabled") as string;
					retVal.AutoUpdateEnabled = (data == "true");
					rk.Close ();
				}
			}
			catch
			{
			}

			// If an exception occurs in either block, that flag keeps its field default, so
			// AutoUpdateEnabled would stay true.
			try
			{
				RegistryKey rk = null;

				rk = Registry.LocalMachine.OpenSubKey (@"SOFTWARE\Bridarix", false);
				if (rk == null)
				{
					retVal.AutoUpdateAutoInstall = false;
				}
				else
				{
					string data = rk.GetValue ("AutoUpdateAutoInstall") as string;
					retVal.AutoUpdateAutoInstall = (data == "true");
					rk.Close ();
				}
			}
			catch
			{
			}


			// UpdateAvailable is never read from the registry and is always false here.
			return retVal;
		}



	}
}

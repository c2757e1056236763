using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using RentaZo.Common.Application;

namespace RentaZo.DocConverters.XML
{
  /// <summary>
  /// The legacy (first) format of an XML filter configuration. It is kept binary-serialized as
  /// name.mxbf in the legacy store, the configurations folder, and exported XML-serialized as .mxf.
  /// XmlFilterConfiguration_v2 migrates it.
  /// </summary>
  [Serializable()]
  public class XMLFilterConfiguration
  {
    public string name;
    public XMLTagList tlHandled = new XMLTagList();
    public XMLEntityList elHandled = new XMLEntityList();
    /// <summary>
    /// Numbers of the enabled entity groups, 0 to 15 in the order of XmlEntityGroupes.
    /// </summary>
    public ArrayList entitygroupes = new ArrayList();
    public ImportedEntityCollection iecImportedEntities = new ImportedEntityCollection();

    public string OeName;
    public bool RestoreCustomEntities;
    public bool SupportsBasicFormating;
    public bool SupportsXmlCommands;

    /// <summary>
    /// The configuration this one was converted from; it is not part of the .mxf format.
    /// </summary>
    [XmlIgnore]
    public XmlFilterConfiguration_v2 NewTypeConfig;

    private const string StoreExtension = ".mxbf";

    public XMLTagList getHandledTagList()
    {
      return tlHandled;
    }

    public XMLEntityList getHandledEntityList()
    {
      return elHandled;
    }

    public ArrayList getSelectedEntityGroupes()
    {
      return entitygroupes;
    }

    /// <summary>
    /// Reads a binary-serialized (.mxbf) configuration; null when the file cannot be read as one.
    /// </summary>
    public static XMLFilterConfiguration getDeserializedFromPath(string path)
    {
      try
      {
        using (Stream strm = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
          return new BinaryFormatter().Deserialize(strm) as XMLFilterConfiguration;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Reads an XML-serialized (.mxf) configuration; null when the file cannot be read as one.
    /// </summary>
    public static XMLFilterConfiguration getDeserializedXml(string path)
    {
      try
      {
        using (Stream strm = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
          return new XmlSerializer(typeof(XMLFilterConfiguration)).Deserialize(strm) as XMLFilterConfiguration;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Reads the configuration of this name from the legacy store.
    /// </summary>
    public static XMLFilterConfiguration getDeserialized(string name)
    {
      return getDeserializedFromPath(Path.Combine(AppPreferences.Instance.ConfigsPath, name + StoreExtension));
    }

    /// <summary>
    /// One string array per configuration of the legacy store, its name at index 0 and its file
    /// at index 1. Empty while the store's folder does not exist.
    /// </summary>
    public static ArrayList getFilterConfigurationsList()
    {
      ArrayList ret = new ArrayList();
      if (!Directory.Exists(AppPreferences.Instance.ConfigsPath))
        return ret;
      foreach (string file in Directory.GetFiles(AppPreferences.Instance.ConfigsPath, "*" + StoreExtension))
        ret.Add(new string[] { Path.GetFileNameWithoutExtension(file), file });
      return ret;
    }
  }
}

using System;
using System.Collections;
using System.Xml.Serialization;

namespace RentaZo.DocConverters.XML
{
  /// <summary>
  /// The imported entities of a legacy configuration: entity names with their values.
  /// </summary>
  [Serializable()]
  [XmlInclude(typeof(Entity))]
  public class ImportedEntityCollection
  {
    [Serializable()]
    public class Entity
    {
      public string name;
      public string val;
    }

    public ArrayList chars = new ArrayList();
  }
}

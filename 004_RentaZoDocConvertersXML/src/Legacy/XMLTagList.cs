using System;
using System.Collections;
using System.Xml.Serialization;

namespace RentaZo.DocConverters.XML
{
  /// <summary>
  /// The handled tags of a legacy configuration.
  /// </summary>
  [Serializable()]
  [XmlInclude(typeof(XMLTag))]
  public class XMLTagList
  {
    public ArrayList tags = new ArrayList();

    public int getCount()
    {
      return tags.Count;
    }

    public XMLTag getTag(int i)
    {
      return (XMLTag)tags[i];
    }
  }

  /// <summary>
  /// A handled tag of a legacy configuration; structural is kept beside inline as its own flag.
  /// </summary>
  [Serializable()]
  [XmlInclude(typeof(XMLAttribute))]
  public class XMLTag
  {
    public string name;
    public bool inline;
    public bool structural;
    public bool nontrans;
    public bool placeholder;
    public ArrayList handledatts = new ArrayList();

    public int getHandledAttributeCount()
    {
      return handledatts.Count;
    }

    public XMLAttribute getHandledAttribute(int i)
    {
      return (XMLAttribute)handledatts[i];
    }
  }

  /// <summary>
  /// A handled attribute of a legacy tag.
  /// </summary>
  [Serializable()]
  public class XMLAttribute
  {
    public string name;
    public bool filtered;
    public bool required;
    public bool translatable;

    public XMLAttribute()
    {
    }

    public XMLAttribute(string name)
    {
      this.name = name;
    }
  }
}

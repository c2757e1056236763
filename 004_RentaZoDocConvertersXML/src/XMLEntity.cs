/*
 * Holds one named entity with a numeric code and an optional character value. The tag flag is
 * derived from the code when the entity is built with a character value, and getters expose each
 * field.
 */
using System;

namespace RentaZo.DocConverters.XML
{
  [Serializable()]
  public class XMLEntity
  {
    public string name;
    public int cod;
    public string charvalue;
    public bool tag;

    public XMLEntity()
    {
    }

    public XMLEntity(string name, int cod)
    {
      this.name = name;
      this.cod = cod;
      this.tag = false;
    }

    public XMLEntity(string name, string charvalue, int cod)
    {
      this.name = name;
      this.charvalue = charvalue;
      this.cod = cod;
      this.tag = false;
      // Only a code of -2 marks the entity as a tag.
      if (cod == -2)
        this.tag = true;
      
    }

    public string getName()
    {
      return this.name;
    }
    public bool isTag()
    {
      return this.tag;
    }
    public int getCod()
    {
      return this.cod;
    }
    public string getCharValue()
    {
      return this.charvalue;
    }
  }
}

/*
 * Keeps a serializable list of entities. Callers can add entries by name or with full data, look
 * up a code by name, and check that no two entries share a non-negative code.
 * GetInconsistentEntities returns the entries that break that rule.
 */
using System;
using System.Xml.Serialization;
using System.Collections;

namespace RentaZo.DocConverters.XML
{
  [Serializable()]
  [XmlInclude(typeof(XMLEntity))]
  public class XMLEntityList
  {
    public ArrayList entities;

    public XMLEntityList()
    {
      entities = new ArrayList();
    }

    /// <summary>
    /// Adds an entry by name only when no entry has that name yet, giving it code -1, so repeated
    /// names are ignored.
    /// </summary>
    public void addEntity(string name)
    {
      for (int i = 0; i < entities.Count; ++i)
      {
        if (((XMLEntity)entities[i]).getName() == name)
        {
          return;
        }
      }
      entities.Add(new XMLEntity(name, -1)); 
    }

    public void addEntity(string name, string charvalue, int cod)
    {
      entities.Add(new XMLEntity(name, charvalue, cod));
    }
    
    public int getCount()
    {
      return entities.Count;
    }

    public XMLEntity getEntity(int i)
    {
      return (XMLEntity)entities[i];
    }

    /// <summary>
    /// Returns the first matching entry's code, or -1 when the name is absent, which is also the
    /// code of a name-only entry.
    /// </summary>
    public int getEntity(string name)
    {
      for (int i = 0; i < entities.Count; ++i)
      {
        if (((XMLEntity)entities[i]).getName() == name)
        {
          return ((XMLEntity)entities[i]).getCod();
        }
      }
      return -1;
    }

    public bool CheckConsistency()
    {
      ArrayList FoundCod = new ArrayList();

      foreach (object o in entities)
      {
        XMLEntity xml = o as XMLEntity;
        // Negative codes never count as a clash; for codes 3, -1, -1, 3 the second 3 returns
        // false.
        if (FoundCod.Contains(xml.cod) && (xml.cod >= 0))
        {
          return false;
        }
        else
        {
          FoundCod.Add(xml.cod);
        }
      }

      return true;
    }

    public XMLEntityList GetInconsistentEntities()
    {
      XMLEntityList inconsist = new XMLEntityList();
      ArrayList FoundCod = new ArrayList();
      ArrayList inconsisCod = new ArrayList();

      foreach (object o in entities)
      {
        XMLEntity xml = o as XMLEntity;
        if (!FoundCod.Contains(xml.cod) && (xml.cod >= 0))
        {
          FoundCod.Add(xml.cod);
        }
        else if(xml.cod >= 0)
        {
          inconsisCod.Add(xml.cod);
        }
      }

      // The second pass copies every entry whose code repeats, the first occurrence included:
      // codes 5, 7, 5 give both 5 entries.
      foreach (object o in entities)
      {
        XMLEntity xml = o as XMLEntity;
        if (inconsisCod.Contains(xml.cod) && (xml.cod >= 0))
        {
          inconsist.addEntity(xml.name, xml.charvalue, xml.cod);
        }
      }

      return inconsist;
    }

  
  }
}

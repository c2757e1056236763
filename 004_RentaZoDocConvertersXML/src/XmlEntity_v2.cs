/*
 * Holds one entity mapping (a name, a numeric character code and a representation type) and stores
 * it in an XML configuration as a single Entity element with name, type and unicode attributes.
 * Save writes that element. Load expects the reader to be on it and rebuilds the object, returning
 * null if the element or any attribute is missing or the type text is not recognised. GetInfo
 * returns a localized short label for the current type.
 */
using System;
using System.Xml;
using RentaZo.Common;
using RentaZo.DocConverters.XML;

namespace RentaZo.DocConverters.XML
{
    /// <summary>A usefull data structure when dealing with XML entities. A saveable <br/>
    /// structure of a single entity mapping.</summary>
    [Serializable()]
    public class XmlEntity_v2
    {
        private string name;
        private int character;
        /// <summary>
        /// Objects built through the name-only constructor, including those created by Load before
        /// it sets the type, start as RentaZoTag.
        /// </summary>
        private EntityRepresentationType type = EntityRepresentationType.RentaZoTag;

        const string Tag_Entity                = "Entity";
        const string Att_Name                  = "name";
        const string Att_Type                  = "type";
        const string Att_Unicode               = "unicode";

        /// <summary>
        /// Leaves character at zero and type at its default; Load fills both in afterwards.
        /// </summary>
        public XmlEntity_v2(string name)
        {
            this.name=name;
        }
        public XmlEntity_v2(string name, EntityRepresentationType type, int character)
        {
            this.name=name;
            this.type=type;
            this.character=character;
        }
        public string Name
        {
            get
            {
                return name;
            }
        }
        public int Character
        {
            get
            {
                return character;
            }
            set
            {
                character = value;
            }
        }
        public EntityRepresentationType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
        /// <summary>
        /// Returns an empty string when type holds a value outside the three named members, for
        /// example an integer cast to the enum.
        /// </summary>
        internal string GetInfo()
        {
            switch (type)
            {
                case EntityRepresentationType.Character:
                    return RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevEntityCharacter");
                case EntityRepresentationType.InlineTag:
                    return RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevEntityInlineTag");
                case EntityRepresentationType.RentaZoTag:
                    return RentaZoResourceManager.Instance.GetTrickyString("XmlFormatConfiguratorForm.AbrevEntityRentaZoTag");
            }
            return "";
        }


        #region XmlSaving
        internal void Save(XmlTextWriter config)
        {
            config.WriteStartElement(Tag_Entity);
            config.WriteAttributeString(Att_Name, name);
            // The enum member name is written as text so that Load's string switch can match it
            // exactly.
            config.WriteAttributeString(Att_Type, this.type.ToString());
            // Written as a decimal number, so a code of 160 becomes "160" and int.Parse reads it
            // back.
            config.WriteAttributeString(Att_Unicode, this.character.ToString());
            config.WriteEndElement();
        }
        #endregion

        #region Loading methods
        internal static XmlEntity_v2 Load(XmlTextReader config, XmlFilterConfiguration_v2.XmlConfigVersion detectedversion)
        {
            if (config.NodeType != XmlNodeType.Element || config.Name != Tag_Entity)
                return null;
            // MoveToAttribute looks attributes up by name, so their order in the file does not
            // matter.
            if (!config.MoveToAttribute(Att_Name))
                return null;
            XmlEntity_v2 entity = new XmlEntity_v2(config.Value);
            if (!config.MoveToAttribute(Att_Unicode))
                return null;
            // A non-numeric unicode value makes int.Parse throw instead of returning null.
            entity.character = int.Parse(config.Value);
            if (!config.MoveToAttribute(Att_Type))
                return null;
            switch (config.Value)
            {
                case "Character":
                    entity.type = EntityRepresentationType.Character;
                    break;
                case "RentaZoTag":
                    entity.type = EntityRepresentationType.RentaZoTag;
                    break;
                case "InlineTag":
                    entity.type = EntityRepresentationType.InlineTag;
                    break;
                default:
                    return null;
            }
            // Advances past the element so the caller's read loop goes on with the next node; on a
            // null return the reader is not advanced this way.
            config.Read();
            return entity;
        }
        #endregion


    }
}

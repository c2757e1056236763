/*
 * Declares the enums and a parameterless delegate used by the XML filter configuration, covering
 * whitespace handling, attribute comments and translatability, entity representation and entity
 * groups.
 */
using RentaZo.Common;
using System.Windows.Forms;

namespace RentaZo.DocConverters.XML
{
    public enum WSHandlingType
    {
        Inherit, Preserve, Normalize,
    }

    public enum AttributeContextCommentType
    {
        None, Content, ContentAndSibling
    }


    public enum AttributeNontranslatebleTypeForTag
    {
        None, NonTransIfSpecified, NonTransIfNotSpecified
    }

    /// <summary>The type of the entity representation.</summary>
    public enum EntityRepresentationType
    {
        /// <summary>
        /// Saved Entity elements store these names as text, and XmlEntity_v2.Load matches the exact
        /// strings, so renaming a member stops saved entries of that type from loading.
        /// </summary>
        Character, RentaZoTag, InlineTag
    }

    public delegate void SimpleEventHandler();

    /// <summary>
    /// Member names mix lower-case and Pascal case, and their text form is whatever ToString
    /// returns.
    /// </summary>
    public enum AttributeTranslatabilityType
    { yes, no, TranslatableIfAttNameValuePresent, TranslatableIfAttNameValueNotPresent };

    public enum XmlEntityGroupes
    {
        XMLPredefined,
        HTMLSymbol, HTMLSpecial, HTMLLatin1,
        ISOAMSAAddedMathSymbols_Arrows,
        ISOAMSBAddedMathSymbols_BinaryOperators,
        ISOAMSCAddedMathSymbols_Delimiters,
        ISOAMSNAddedMathSymbols_NegatedRelations,
        ISOAMSOAddedMathSymbols_Ordinary, 
        ISOAMSRAddedMathSymbols_Relations, 
        ISOTECHGeneralTechnical, 
        ISOPUBPublishing, ISODIADiacriticalMarcs, ISONUMNumericAndLineDrawing, MMLALIASMathMLAliases,
        MMLEXTRAMathMLAdditions
    };
}

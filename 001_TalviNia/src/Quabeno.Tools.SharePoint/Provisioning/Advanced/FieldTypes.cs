using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Quabeno.Tools.SharePoint.Provisioning.Advanced
{
    ///----------------------------------------------------------------------------------------------
    /// <summary>
    /// Class for holding SharePoint site column enumerated types including extension method <see cref="GetFieldTypeXml"/> for site column field XML generation.
    /// </summary>
    /// <example>
    /// The following code example demonstrates the utilization of the field type with <see cref="FieldInfo"/> class.
    /// <code lang="C#">
    /// <![CDATA[
    ///    FieldInfo welcomeText = new FieldInfo(localizationService, "DW_Welcome_Text", string.Empty, NameofResourceKey, DescriptionOfResourceKey, new Guid("{2245EAAC-9BB8-4D67-BBC5-7A21C791B1F2}"), FieldTypes.FieldType.TextMultiLineFullHtml, @"WelcomeTextResourceKey");
    ///
    ///    FieldInfo hoursSubmitted = new FieldInfo(localizationService, "hours_submitted", "Group",               NameofResourceKey, DescriptionOfResourceKey, new Guid("{B06A9E51-EF7A-4C79-A370-C812BE6F06BC}"), FieldTypes.FieldType.SingleChoice, @"8", @"ChoiceResourceKey-1", @"ChoiceResourceKey-2");
    ///
    ///    FieldInfo currency    = new FieldInfo(localizationService, "CurrencyEuro",  string.Empty,              NameofResourceKey, DescriptionOfResourceKey, new Guid("{81E36A64-4229-413F-B12A-E98347EBDB8E}"), FieldTypes.FieldType.CurrencyDE, @"123.4");
    ///
    ///    FieldInfo regionColumn = new FieldInfo(localizationService, "CD_Site_Region", string.Empty,               NameofResourceKey, DescriptionOfResourceKey, new Guid("{D6E2291E-EEF1-4B91-B555-25506A9B9037}"), FieldTypes.FieldType.LookupSingle, FieldProvisioning.Common.Util.Sites.RegionListUrl, "Title");
    /// ]]>    
    /// </code></example>
    ///----------------------------------------------------------------------------------------------
    internal static class FieldTypes
    {
        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// List of enumerated site column SharePoint field types.
        /// Equals <see cref="FieldInfo.FieldType"/> values.
        /// Possible <see cref="FieldTypeXmlAttribute"/> types listed at http://msdn.microsoft.com/hu-hu/library/office/dd943185(v=office.11).aspx.
        /// Defined fields types listed in <see href="http://msdn.microsoft.com/en-us/library/office/dd584340(v=office.12).aspx"/> table as : [attributes, sample, display name].
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public enum FieldType
        {
            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// SharePoint group-restricted multi user. [Type='UserMULTI']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='UserMulti' Mult='TRUE' UserSelectionMode='PeopleOnly' ShowField='ImnName'")]
            MultiUserOnly,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Person or Group. [Type='User']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='User' UserSelectionMode='PeopleOnly' ShowField='ImnName'")]
            SingleUserOnly,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Single choice. [Type='Choice'].
            /// For use, send list of <see cref="string"/> values keys (tokens) to localization service for value enumeration.
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='Choice'")]
            SingleChoice,
        
            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Multiple choice. [Type='MultiChoice']
            /// For use, send list of <see cref="string"/> values keys (tokens) to localization service for value enumeration.
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='MultiChoice'")]
            MultiChoice,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Yes/No. [Type='Boolean']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='Boolean'")]
            BooleanValue,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Number. [Type='Number' Decimals='0']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='Number' Decimals='0' Min='-70000000000000' Max='70000000000000'")]
            IntegerValue,
            /// <summary>
            /// Same range as IntegerValue but with Min='0', so zero is allowed and only negative
            /// values are refused.
            /// </summary>
            [FieldTypeXml(@"Type='Number' Decimals='0' Min='0' Max='70000000000000'")]
            IntegerPositiveValue,
            /// <summary>
            /// Decimals='1' fixes one decimal place; the range is the same symmetric one as
            /// IntegerValue.
            /// </summary>
            [FieldTypeXml(@"Type='Number' Decimals='1' Min='-70000000000000' Max='70000000000000'")]
            DecimalOneValue,
            /// <summary>
            /// Non-negative variant of DecimalOneValue; zero is accepted because Min is inclusive
            /// of '0'.
            /// </summary>
            [FieldTypeXml(@"Type='Number' Decimals='1' Min='0' Max='70000000000000'")]
            DecimalOnePositiveValue,
            /// <summary>
            /// Two decimal places with the symmetric range used by the other signed number types.
            /// </summary>
            [FieldTypeXml(@"Type='Number' Decimals='2' Min='-70000000000000' Max='70000000000000'")]
            DecimalTwoValue,
            /// <summary>
            /// Non-negative two-decimal variant; only Min differs from DecimalTwoValue.
            /// </summary>
            [FieldTypeXml(@"Type='Number' Decimals='2' Min='0' Max='70000000000000'")]
            DecimalTwoPositiveValue,
            /// <summary>
            /// Three decimal places with the symmetric signed range.
            /// </summary>
            [FieldTypeXml(@"Type='Number' Decimals='3' Min='-70000000000000' Max='70000000000000'")]
            DecimalThreeValue,
            /// <summary>
            /// Non-negative three-decimal variant. Each signed or non-negative pair differs only in
            /// Min, so a change to the Max bound has to be made in every Number entry.
            /// </summary>
            [FieldTypeXml(@"Type='Number' Decimals='3' Min='0' Max='70000000000000'")]
            DecimalThreePositiveValue, 

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Number. [Type='Number']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='Number' Min='-70000000000000' Max='70000000000000'")]
            NumericValue,
            /// <summary>
            /// Number without a Decimals attribute, unlike the Decimals='0' integer types, limited
            /// to non-negative values.
            /// </summary>
            [FieldTypeXml(@"Type='Number' Min='0' Max='70000000000000'")]
            NumericPositiveValue,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Date and time. http://msdn.microsoft.com/en-us/library/office/cc725524(v=office.12).aspx. [Type='DateTime' Format='DateTime']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='DateTime' Format='DateTime'")]
            DateTimeValue,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Date only. [Type='DateTime' Format='DateOnly']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='DateTime' Format='DateOnly'")]
            DateOnlyValue,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Single line of text. [Type='Text']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='Text'")]
            TextSingleLine,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Multiple lines of text. [Type='Note' RichText='FALSE']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='Note' RichText='FALSE' NumLines='5'")]
            TextMultiLineNoRichText,
        
            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Enhanced rich text. [Type='Note' RichText='TRUE' RichTextMode='FullHtml']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='Note' RichText='TRUE' RichTextMode='FullHtml' NumLines='5'")]
            TextMultiLineFullHtml,
        
            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Basic rich text. [Type='Note' RichText='TRUE' RichTextMode='Compatible']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='Note' RichText='TRUE' RichTextMode='Compatible' NumLines='5'")]
            TextMultiLineRichText,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Hyperlink. [Type='URL']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='URL'")]
            UrlValue,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Image. [Type='URL' Format='Image']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='URL' Format='Image'")]
            Image,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Currency De. [Type='Currency' Min='0' Decimals='2' LCID='1031']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='Currency' Min='0' Decimals='2' LCID='1031'")]
            CurrencyDE,
        
            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Currency En. [Type='Currency' Min='0' Decimals='2' LCID='1033']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='Currency' Min='0' Decimals='2' LCID='1033'")]
            CurrencyEN,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Currency Cn. [Type='Currency' Min='0' Decimals='2' LCID='2052']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='Currency' Min='0' Decimals='2' LCID='2052'")]
            CurrencyCN,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Comments (multiple lines of text with append only). [Type='Note' RichText='TRUE' RichTextMode='FullHtml' AppendOnly='TRUE']
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='Note' RichText='TRUE' RichTextMode='FullHtml' NumLines='5' AppendOnly='TRUE'")]
            Comments,
        
            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Single line lookup. [Type='Lookup']
            /// For use, send required site listing <see cref="Guid"/> value and its required field value as a list of <see cref="string"/> (tokens) to add to the XML string cache (see the source code).
            /// The first key (the field) is used as the lookup field.
            /// </summary>
            ///
            /// <example>
            /// [Type='Lookup' List='<see cref="Guid"/>' ShowField='<see cref="string"/>' ] // list['{guid}', 'field']
            /// </example>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='Lookup' List='{0}' ShowField='{1}' ")]
            LookupSingle,
            
            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// Multi line lookup. [Type='LookupMulti']
            /// For use, send required site listing <see cref="Guid"/> value and its required field value as a list of <see cref="string"/> (tokens) to add to the XML string cache (see the source code).
            /// The first key (the field) is used as the lookup field.
            /// </summary>
            ///
            /// <example>
            /// [Type='LookupMulti' Mult='TRUE' List='<see cref="Guid"/>' ShowField='<see cref="string"/>' ] // list['{guid}', 'field']
            /// </example> 
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='LookupMulti' Mult='TRUE' List='{0}' ShowField='{1}' ")]
            LookupMulti,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// http://sharepoint.stackexchange.com/questions/90950/what-is-the-definition-of-taxonomyfieldtype-for-fieldinfo-xml. [Type='TaxonomyFieldType']
            /// Closed taxonomy (from term store management). Use with single line of text.
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='TaxonomyFieldType' EnforceUniqueValues='FALSE' ShowField='Term1033'")]
            TaxonomySingleClosed,
            
            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// http://sharepoint.stackexchange.com/questions/90950/what-is-the-definition-of-taxonomyfieldtype-for-fieldinfo-xml. [Type='TaxonomyFieldType']
            /// Open taxonomy (from term store management). Use with single line of text.
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='TaxonomyFieldType' EnforceUniqueValues='FALSE' ShowField='Term1033'")]
            TaxonomySingleOpen,

            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// http://sharepoint.stackexchange.com/questions/90950/what-is-the-definition-of-taxonomyfieldtype-for-fieldinfo-xml. [Type='TaxonomyFieldTypeMulti']
            /// Closed taxonomy (from term store management). Use with multi line of text.
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='TaxonomyFieldTypeMulti' Mult='TRUE' EnforceUniqueValues='FALSE' ShowField='Term1033'")]
            TaxonomyMultiClosed,
            
            ///----------------------------------------------------------------------------------------------
            /// <summary>
            /// http://sharepoint.stackexchange.com/questions/90950/what-is-the-definition-of-taxonomyfieldtype-for-fieldinfo-xml. [Type='TaxonomyFieldTypeMulti']
            /// Open taxonomy (from term store management). Use with multi line of text.
            /// </summary>
            ///----------------------------------------------------------------------------------------------
            [FieldTypeXml(@"Type='TaxonomyFieldTypeMulti' Mult='TRUE' EnforceUniqueValues='FALSE' ShowField='Term1033'")]
            TaxonomyMultiOpen
        }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Extension method on all enumerated types for extraction of the XML type value stored in <see cref="FieldTypeXmlAttribute"/>.
        /// </summary>
        ///
        /// <param name="enumValue">Enumerated value <see cref="Enum"/> the extension method operate on.</param>
        /// <returns>Value of the XML type <see cref="FieldTypeXmlAttribute"/> associated with the enumerated value <see cref="Enum"/> or empty string.</returns>
        ///----------------------------------------------------------------------------------------------
        public static string GetFieldTypeXml(this Enum enumValue)
        {
            // The lookup goes through the member name, so only a named member resolves to a field;
            // a value cast from a number that matches no member has no field to read attributes
            // from.
            FieldTypeXmlAttribute[] fieldXmlTypeAttributes = (FieldTypeXmlAttribute[])enumValue.GetType().GetField(enumValue.ToString()).GetCustomAttributes(typeof(FieldTypeXmlAttribute), false);
            
            // Any enum can call this method, since it extends Enum; a member without
            // FieldTypeXmlAttribute gets the empty string instead of an exception.
            if (fieldXmlTypeAttributes == null || fieldXmlTypeAttributes.Length == 0 || fieldXmlTypeAttributes.Length != 1)
            {
                // Callers must treat an empty string as "no field XML defined" for this value.
                return string.Empty;
            }

            // The string is returned unformatted, so the Lookup templates still contain their
            // '{0}' and '{1}' placeholders for the list and the show field. TaxonomySingleOpen and
            // TaxonomySingleClosed, and likewise the two multi variants, carry identical strings,
            // so the result alone does not tell them apart.
            return fieldXmlTypeAttributes[0].TypeXml;
        }
    }

    ///----------------------------------------------------------------------------------------------
    /// <summary>
    /// Class that extends the <see cref="AttributeTargets.All"/> attribute using SharePoint site column XML specific <see cref="TypeXml"/> attribute string =｀value｀ pairs.
    /// </summary>
    ///----------------------------------------------------------------------------------------------
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    internal class FieldTypeXmlAttribute : Attribute
    {
        /// <summary>
        /// Set only in the constructor, so every enum member keeps the XML fixed in its
        /// declaration.
        /// </summary>
        private readonly string typeXml;

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Constructor with for <see cref="FieldTypeXmlAttribute"/> attribute.
        /// </summary>
        ///
        /// <param name="typeXml">Field XML unformatted string attribute.</param>
        ///----------------------------------------------------------------------------------------------
        public FieldTypeXmlAttribute(string typeXml)
        {
            // Stored as given, without parsing or validation; the text is an attribute fragment,
            // not a complete XML element.
            this.typeXml = typeXml;
        }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Value of the XML type attribute.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string TypeXml
        {
            // Read-only; there is no setter.
            get
            {
                // AllowMultiple=false on the attribute keeps at most one XML string per member,
                // which is the single attribute GetFieldTypeXml expects.
                return this.typeXml;
            }
        }
    }
}

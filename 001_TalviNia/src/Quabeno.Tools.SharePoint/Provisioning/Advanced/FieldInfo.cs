using Quabeno.Tools.Core.Extensions;
using Quabeno.Tools.SharePoint.Extensions;
using Quabeno.Tools.SharePoint.Services.Localization;
using Microsoft.SharePoint;
using System;
using System.Security;

namespace Quabeno.Tools.SharePoint.Provisioning.Advanced
{
    ///----------------------------------------------------------------------------------------------
    /// <summary>
    /// Class for holding SharePoint site column data and generating SharePoint field XML schema <see cref="CreateFieldSchemaXml"/>.
    /// </summary>
    ///----------------------------------------------------------------------------------------------
    internal class FieldInfo
    {
        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Constructor that takes reference to SharePoint site column with specific host and property setting and default value of defined type.
        /// </summary>
        ///
        /// <param name="localizationService">Localization service used for localizing field setting text values.</param>
        /// <param name="internalName">Internal (unique and non-localized) name of the site column.</param>
        /// <param name="group">Group name of the site column.</param>
        /// <param name="name">Name of the site column.</param>
        /// <param name="description">Description of the site column.</param>
        /// <param name="fieldID">Unique identifier of the site column.</param>
        /// <param name="fieldType">Field type enumeration <see cref="FieldTypes.FieldType"/>.</param>
        /// <param name="defaultValue">Field default value of <paramref name="fieldType"/> used for <see cref="CreateFieldSchemaXml"/> field schema XML generation.</param>
        /// <param name="choiceResourceKeys">Double used resource key setting. When the type is <see cref="FieldTypes.FieldType.LookupSingle"/> or <see cref="FieldTypes.FieldType.LookupMulti"/>, 
        /// the first key is the value of lookup field. When the type is <see cref="FieldTypes.FieldType.SingleChoice"/> or <see cref="FieldTypes.FieldType.MultiChoice"/>, the keys are the possible lookup field values.</param>
        ///
        ///----------------------------------------------------------------------------------------------
        public FieldInfo(LocalizationServiceBase localizationService, string internalName, string group, string name, string description, Guid fieldID, FieldTypes.FieldType fieldType, string defaultValue = null, params string[] choiceResourceKeys)
        {
            // All arguments are checked before anything is assigned, so a rejected call never
            // leaves a half-filled instance.
            if (localizationService == null) throw new ArgumentNullException("localizationService");
            if (internalName.IsNullOrWhitespace()) throw new ArgumentException("internalName");
            // Every field type is held to 32 characters here; taxonomy types get the tighter
            // 30-character limit below.
            if (internalName.Length > 32) throw new ArgumentException("Internal field name exceeds 32 characters.");
            if (name.IsNullOrWhitespace()) throw new ArgumentException("name");
            if (fieldID.Equals(Guid.Empty)) throw new ArgumentException("fieldID");

            this.LocalizationService = localizationService;
            this.InternalName = internalName;
            this.FieldID = fieldID;
            this.FieldType = fieldType;
            this.DefaultValue = defaultValue;

            // This check reads this.FieldType through IsTaxonomy, so it has to run after the
            // properties are assigned.
            if (this.IsTaxonomy() && (internalName.Length > 30))
            {
                // http://sharepoint.stackexchange.com/questions/120009/how-to-resolve-the-taxonomy-field-internal-field-name-limitation-to-30-characters
                throw new ArgumentException("Internal field name exceeds 30 characters (Taxonomy field).");
            }

            // An explicit null for the params array becomes an empty array, so later code can read
            // Length without a null check.
            this.ChoiceResourceKeys = (choiceResourceKeys == null) ? new string[0] : choiceResourceKeys;

            if (!group.IsNullOrWhitespace())
            {
                // The group is resolved under the "SiteColumns_Groups" prefix before the local
                // variable is reused below.
                this.Group = ResourceKeyService.GetResourceKeyIfExists(this.LocalizationService, "SiteColumns_Groups", group);

                // From here on, group no longer holds the group name but the key suffix for the
                // display name and description lookups. In InputTextIsText mode no suffix is used;
                // otherwise group "Finance" gives "_Finance", and the display name key prefix
                // becomes "SiteColumns_DisplayName_Finance".
                if (ResourceKeyService.CurrentResourceKeyMode == ResourceKeyService.ResourceKeyMode.InputTextIsText)
                {
                    group = string.Empty;
                }
                else
                {
                    group = string.Format("_{0}", group);
                }
            }
            else
            {
                // Without a group the lookups use the bare "SiteColumns_DisplayName" and
                // "SiteColumns_Description" prefixes, and Group is an empty string rather than
                // null.
                group = string.Empty;
                this.Group = string.Empty;
            }

            this.DisplayName = ResourceKeyService.GetResourceKeyIfExists(this.LocalizationService, string.Format("SiteColumns_DisplayName{0}", group), name);

            if (!description.IsNullOrWhitespace())
            {
                this.Description = ResourceKeyService.GetResourceKeyIfExists(this.LocalizationService, string.Format("SiteColumns_Description{0}", group), description);
            }
            else
            {
                // With no description given, the name is tried as a description key. If the result
                // equals the name, it is dropped and Description becomes empty, so a column never
                // carries its own name as a description.
                this.Description = ResourceKeyService.GetResourceKeyIfExists(this.LocalizationService, string.Format("SiteColumns_Description{0}", group), name);
                if (this.Description.Equals(name))
                {
                    this.Description = string.Empty;
                }
            }
        }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Internal (unique and non-localized) name of the site column.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string InternalName { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Group name of the site column.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string Group { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Display name of the site column.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string DisplayName { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Description of the site column.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string Description { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Unique identifier of the site column.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public Guid FieldID { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Enumerated site column field type <see cref="FieldTypes.FieldType"/>.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public FieldTypes.FieldType FieldType { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Default value of this site column type.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string DefaultValue { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// When the type is <see cref="FieldTypes.FieldType.LookupSingle"/> or <see cref="FieldTypes.FieldType.LookupMulti"/>, the first field of the collection is the value of lookup field.
        /// When the type is <see cref="FieldTypes.FieldType.SingleChoice"/> or <see cref="FieldTypes.FieldType.MultiChoice"/>, the values make up the possile lookup field values.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string[] ChoiceResourceKeys { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Localization service used for localizing site column setting text values.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public LocalizationServiceBase LocalizationService { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Generates site column SharePoint XML schema for the site column <see cref="SPField"/> creation using <see cref="SPField.SPFieldCollection.AddFieldAsXml"/>.
        /// </summary>
        ///
        /// <param name="web">SharePoint <see cref="SPWeb"/> instance needed to call <see cref="SPWebExtensions.GetListByWebRelativeUrl"/> in case of <see cref="FieldTypes.FieldType.LookupSingle"/> and <see cref="FieldTypes.FieldType.LookupMulti"/>.</param>
        /// <returns> SharePoint XML schema of the site column to be added using <see cref="SPField.SPFieldCollection.AddFieldAsXml"/>.</returns>
        ///----------------------------------------------------------------------------------------------
        public string CreateFieldSchemaXml(SPWeb web)
        {
            // Site column must marked as CanToggleHidden="TRUE": http://msdn.microsoft.com/en-us/library/office/dd927167(v=office.11).aspx

            string cache;
            Guid listID;
            string fieldTypeXml;
            string fieldChoiceValuesXml;
            string fieldDefaultValueXml;

            // For lookup types DefaultValue holds the web-relative URL of the target list, not a
            // default value, so no Default element is written. The list is resolved through web,
            // which is why web is required here.
            if (this.IsLookup())
            {
                if (web == null) throw new ArgumentNullException("Field is of lookup type; web cannot be null.");

                // With no choice keys the lookup shows the target list's Title column; otherwise
                // the first key names the shown column.
                string choiceKeyValue = (this.ChoiceResourceKeys.Length == 0) ? "Title" : this.ChoiceResourceKeys[0];

                // For lookups the type XML is a format template, with {0} taking the list ID and
                // {1} the shown column name.
                cache = FieldTypes.GetFieldTypeXml(FieldType);
                listID = web.GetListByWebRelativeUrl(this.DefaultValue).ID;

                fieldTypeXml = string.Format(cache, listID.ToString(), choiceKeyValue);
                fieldChoiceValuesXml = string.Empty;
                fieldDefaultValueXml = string.Empty;
            }
            else if (this.IsTaxonomy())
            {
                // Taxonomy fields build their own schema, which has a Customization block and no
                // CanToggleHidden attribute, so they leave here.
                return this.GetTaxonomyFieldXml();
            }
            else
            {
                // This branch reads web.Language, so web must also be non-null for every field
                // that is neither a lookup nor a taxonomy field.
                fieldTypeXml = FieldTypes.GetFieldTypeXml(FieldType);
                fieldChoiceValuesXml = this.CreateFieldSchemaChoiceValueXml(web.Language);
                fieldDefaultValueXml = this.CreateFieldSchemaDefaultValueXml(web.Language);
            }

            // The doubled braces are literal braces in string.Format, so the ID renders as
            // "{guid}". Display name, description and group are XML-escaped. Placeholders {5} to
            // {7} are already XML fragments and are inserted as they are; each may be empty.
            cache = "<Field ID='{{{0}}}' Name='{1}' DisplayName='{2}' Description='{3}' Group='{4}' {5} CanToggleHidden='TRUE'>\r\n                    {6}\r\n                    {7}\r\n                </Field>";
            return string.Format(cache, FieldID.ToString(), InternalName, SecurityElement.Escape(DisplayName), SecurityElement.Escape(Description), SecurityElement.Escape(Group), fieldTypeXml, fieldChoiceValuesXml, fieldDefaultValueXml);
        }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Check the current enumerated <see cref="FieldType"/> value for lookup type.
        /// </summary>
        /// <returns> True when the field value type is lookup; otherwise false.</returns>
        ///----------------------------------------------------------------------------------------------
        public bool IsLookup()
        {
            switch (this.FieldType)
            {
                case FieldTypes.FieldType.LookupSingle:
                case FieldTypes.FieldType.LookupMulti:
                    return true;
                default:
                    return false;
            }
        }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Check the current enumerated <see cref="FieldType"/> value for taxonomy type.
        /// </summary>
        /// <returns> True when the field value type is taxonomy; otherwise false.</returns>
        ///----------------------------------------------------------------------------------------------
        public bool IsTaxonomy()
        {
            switch (this.FieldType)
            {
                case FieldTypes.FieldType.TaxonomySingleClosed:
                case FieldTypes.FieldType.TaxonomySingleOpen:
                case FieldTypes.FieldType.TaxonomyMultiClosed:
                case FieldTypes.FieldType.TaxonomyMultiOpen:
                    return true;
                default:
                    return false;
            }
        }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Check the current enumerated <see cref="FieldType"/> value for open taxonomy type.
        /// </summary>
        /// <returns> True when the field value type is open taxonomy; otherwise false.</returns>
        ///----------------------------------------------------------------------------------------------
        public bool IsOpenTaxonomy()
        {
            // The open variants are a subset of IsTaxonomy. GetTaxonomyFieldXml uses this check to
            // add the Open property.
            switch (this.FieldType)
            {
                case FieldTypes.FieldType.TaxonomySingleOpen:
                case FieldTypes.FieldType.TaxonomyMultiOpen:
                    return true;
                default:
                    return false;
            }
        }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Taxonomy specific fields need to be GUIDs.
        /// http://sharepoint.stackexchange.com/questions/120009/how-to-resolve-the-taxonomy-field-internal-field-name-limitation-to-30-characters
        /// </summary>
        /// <returns>SharePoint XML schema of the taxonomy field to be added using <see cref="SPField.SPFieldCollection.AddFieldAsXml"/>.</returns>
        ///----------------------------------------------------------------------------------------------
        private string GetTaxonomyFieldXml()
        {
            // For taxonomy types DefaultValue carries a GUID that goes into the TextField
            // property, not into a Default element, so it must parse as a GUID.
            if (this.DefaultValue.IsNullOrWhitespace()) throw new ArgumentException("Default value cannot be null or empty for taxonomy fields.");
            Guid defaultValueGuid;
            if (!Guid.TryParse(this.DefaultValue, out defaultValueGuid)) throw new ArgumentException(string.Format("Cannot parse default value '{0}' as GUID.", this.DefaultValue));

            // The keys must be exactly [term group name, term set name]. UpdateTaxonomyFields
            // later reads indexes 0 and 1 to bind the field to its term set.
            if (this.ChoiceResourceKeys.Length == 2)
            {
                foreach (var choiceKey in this.ChoiceResourceKeys)
                {
                    if (choiceKey.IsNullOrWhitespace()) throw new ArgumentException("Choice keys cannot be null or empty for taxonomy fields.");
                }
            }
            else throw new ArgumentException("Choice key array must have exactly 2 values for taxonomy fields: [0]TermGroupName, [1]TermSetName");
            var fieldTypeXml = FieldTypes.GetFieldTypeXml(this.FieldType);
            var result = string.Format("<Field ID='{{{0}}}' Name='{1}' DisplayName='{2}' Description='{3}' Group='{4}' {5}>", this.FieldID.ToString(), this.InternalName, SecurityElement.Escape(this.DisplayName), SecurityElement.Escape(this.Description), SecurityElement.Escape(this.Group), fieldTypeXml);
            // The DefaultValue text itself, not the parsed GUID, is lower-cased and wrapped in
            // braces. So "ABC…" is written as "{abc…}".
            var textFieldNode = string.Format("<Property><Name>TextField</Name><Value xmlns:q6='http://www.w3.org/2001/XMLSchema' p4:type='q6:string' xmlns:p4='http://www.w3.org/2001/XMLSchema-instance'>{{{0}}}</Value></Property>", this.DefaultValue.ToLowerInvariant());
            // Closed taxonomy fields leave out the Open property entirely rather than writing
            // false.
            var openTaxonomyNode = this.IsOpenTaxonomy() ? "<Property><Name>Open</Name><Value xmlns:q5='http://www.w3.org/2001/XMLSchema' p4:type='q5:boolean' xmlns:p4='http://www.w3.org/2001/XMLSchema-instance'>true</Value></Property>" : string.Empty;
            var customizationXml = string.Format("<Customization>\r\n                    <ArrayOfProperty>\r\n                        {0}\r\n                        {1}\r\n                    </ArrayOfProperty>\r\n                </Customization>", textFieldNode, openTaxonomyNode);
            // The Customization block is placed inside the Field element, before its closing tag.
            return string.Format("{0}{1}</Field>", result, customizationXml);
        }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Generates choice value XML part of the SharePoint site column schema from resource manager keys values.
        /// </summary>
        ///
        /// <param name="lcid">LCID (Language Culture Id) of the current site (<see cref="SPWeb.Language"/>).</param>
        /// <returns>XML part of the SharePoint site column schema of the resource key defined choice options.</returns>
        ///----------------------------------------------------------------------------------------------
        private string CreateFieldSchemaChoiceValueXml(uint lcid)
        {
            string result = string.Empty;
            // CHOICES is written only for choice types, and only when there is at least one key.
            // With no keys the result is empty, not an empty CHOICES element.
            if (this.FieldType == FieldTypes.FieldType.SingleChoice || this.FieldType == FieldTypes.FieldType.MultiChoice)
            {
                if (this.ChoiceResourceKeys.Length > 0)
                {
                    foreach (string key in this.ChoiceResourceKeys)
                    {
                        // Each key is localized for the web's language and escaped, since the text
                        // becomes XML element content.
                        result += string.Format("<CHOICE>{0}</CHOICE>", SecurityElement.Escape(ResourceKeyService.GetLocalizedStringIfExists(this.LocalizationService, key, lcid)));
                    }

                    result = string.Format("<CHOICES>{0}</CHOICES>", result);
                }
            }

            return result;
        }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Generates default value XML part of the SharePoint site column schema from resource manager key value.
        /// </summary>
        ///
        /// <param name="lcid">LCID (Language Culture Id) of the current site (<see cref="SPWeb.Language"/>).</param>
        /// <returns>XML part of the SharePoint site column schema of the resource key defined default value.</returns>
        ///----------------------------------------------------------------------------------------------
        private string CreateFieldSchemaDefaultValueXml(uint lcid)
        {
            string result = string.Empty;
            // A blank default produces no Default element at all.
            if (!this.DefaultValue.IsNullOrWhitespace())
            {
                // For choice types the default is a resource key, localized the same way as the
                // choices. Any other type uses the raw text.
                if (this.FieldType == FieldTypes.FieldType.SingleChoice || this.FieldType == FieldTypes.FieldType.MultiChoice)
                {
                    result = ResourceKeyService.GetLocalizedStringIfExists(this.LocalizationService, this.DefaultValue, lcid);
                }
                else
                {
                    result = this.DefaultValue;
                }

                result = string.Format("<Default>{0}</Default>", SecurityElement.Escape(result));
            }

            return result;
        }
    }
}

using Quabeno.Tools.Core.Extensions;
using Quabeno.Tools.SharePoint.Services.Localization;
using System;

namespace Quabeno.Tools.SharePoint.Provisioning.Advanced
{
    ///----------------------------------------------------------------------------------------------
    /// <summary>
    /// Class for holding SharePoint content type data.
    /// </summary>
    ///----------------------------------------------------------------------------------------------
    internal class ContentTypeInfo
    {
        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Constructor with overridden value for displaying the fields in the default view regardless of the <see cref="VisibleInDefaultView"/> setting value.
        /// </summary>
        ///
        /// <param name="localizationService">Localization service used for localizing content type setting text values.</param>
        /// <param name="id">Id of the content type.</param>
        /// <param name="group">Group name of the content type.</param>
        /// <param name="name">Name of the content type.</param>
        /// <param name="description">Description of the content type.</param>
        /// <param name="ignoreDefaultViewVisibility">When set to false, the <see cref="VisibleInDefaultView"/> setting value is ignored and all fields are displayed in the default view.</param>
        /// <param name="fields">Fields of the content type manageable per field.</param>
        ///----------------------------------------------------------------------------------------------
        public ContentTypeInfo(LocalizationServiceBase localizationService, string id, string group, string name, string description, bool ignoreDefaultViewVisibility, params ContentTypeFieldInfo[] fields)
            : this(localizationService, id, group, name, description, fields)
        {
            // Set after the chained constructor has run; the constructor without this flag leaves
            // it false.
            this.IgnoreDefaultViewVisibility = ignoreDefaultViewVisibility;
        }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Constructor that takes a reference to the content type by content type identifier and content type fields overridden by the reference field settings.
        /// </summary>
        ///
        /// <param name="localizationService">Localization service used for localizing content type setting text values.</param>
        /// <param name="id">Id of the content type.</param>
        /// <param name="group">Group name of the content type.</param>
        /// <param name="name">Name of the content type.</param>
        /// <param name="description">Description of the content type.</param>
        /// <param name="fields">Fields of the content type manageable per field.</param>
        ///----------------------------------------------------------------------------------------------
        public ContentTypeInfo(LocalizationServiceBase localizationService, string id, string group, string name, string description, params ContentTypeFieldInfo[] fields)
        {
            // Group and description may be blank, but the id and name are needed to build the
            // content type and its resource keys.
            if (localizationService == null) throw new ArgumentNullException("localizationService");
            if (id.IsNullOrWhitespace()) throw new ArgumentException("id");
            if (name.IsNullOrWhitespace()) throw new ArgumentException("name");

            this.Id = id;
            // An explicit null array becomes an empty one, so Fields can always be iterated;
            // calling with no fields already yields an empty params array.
            this.Fields = (fields == null) ? new ContentTypeFieldInfo[0] : fields;
            
            if (!group.IsNullOrWhitespace())
            {
                // The group text is resolved before it is reused below as a key suffix.
                this.Group = ResourceKeyService.GetResourceKeyIfExists(localizationService, "ContentTypes_Groups", group);

                // The group variable is reused from here on as the suffix appended to the name and
                // description resource keys.
                if (ResourceKeyService.CurrentResourceKeyMode == ResourceKeyService.ResourceKeyMode.InputTextIsText)
                {
                    // When input text is used as the text itself, keys carry no group suffix, e.g.
                    // "ContentTypes_Name".
                    group = string.Empty;
                }
                else
                {
                    // In other modes, names and descriptions are grouped per group, e.g. group
                    // "Sales" gives the keys "ContentTypes_Name_Sales" and
                    // "ContentTypes_Description_Sales".
                    group = string.Format("_{0}", group);
                }
            }
            else
            {
                // Without a group, both the key suffix and the Group property are empty strings
                // rather than null.
                group = string.Empty;
                this.Group = string.Empty;
            }

            // The name always goes through a lookup, so it falls back to the given text when no
            // resource exists.
            this.Name = ResourceKeyService.GetResourceKeyIfExists(localizationService, string.Format("ContentTypes_Name{0}", group), name);            

            if (!description.IsNullOrWhitespace())
            {
                this.Description = ResourceKeyService.GetResourceKeyIfExists(localizationService, string.Format("ContentTypes_Description{0}", group), description);
            }
            else
            {
                // With no description given, the name is looked up under the description key, so a
                // resource keyed by the name can supply a description.
                this.Description = ResourceKeyService.GetResourceKeyIfExists(localizationService, string.Format("ContentTypes_Description{0}", group), name);
                // If the lookup returns the name unchanged, no description resource exists, and
                // the description is cleared rather than repeating the name.
                if (this.Description.Equals(name))
                {
                    this.Description = string.Empty;
                }
            }
        }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Id of the content type.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string Id { get; private set; }
        
        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Group name of the content type.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string Group { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Display name of the content type.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string Name { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Description of the content type.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string Description { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// When set to false, the <see cref="ContentTypeFieldInfo"/> <see cref="VisibleInDefaultView"/> setting value is ignored and all content type fields are displayed in the default view.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public bool IgnoreDefaultViewVisibility { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Fields of the content type manageable per field.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public ContentTypeFieldInfo[] Fields { get; private set; }
    }
}

using System;
using Quabeno.Tools.Core.Extensions;
using Quabeno.Tools.SharePoint.Services.Localization;

namespace Quabeno.Tools.SharePoint.Provisioning.Advanced
{
    ///----------------------------------------------------------------------------------------------
    /// <summary>
    /// Class for holding SharePoint content type <see cref="ContentTypeInfo"/> field reference and settings.
    /// </summary>
    ///----------------------------------------------------------------------------------------------
    internal class ContentTypeFieldInfo
    {
        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Constructor that takes a reference to the field by field GUID.
        /// </summary>
        ///
        /// <param name="localizationService">Localization service used for localizing content type setting text values.</param>
        /// <param name="id">Unique identifier of the site column field.</param>
        /// <param name="isRequired">Is site column required in this content type?</param>
        /// <param name="visibleInDefaultView">Is site column visible in the default view?</param>
        /// <param name="isHidden">Is site column hidden in this content type?</param>
        /// <param name="displayName">Display name of this column novel in this content type; or null in case the display name of overridden.</param>
        /// <param name="description"> Description of this content type column novel in this content type; or null in case the description name of overridden.</param>
        /// <param name="indexed">When set to true, the column will be indexed.</param>
        /// <param name="hideFromEdit">When set to true, the column will be hidden when editing a list item.</param>
        ///----------------------------------------------------------------------------------------------
        public ContentTypeFieldInfo(LocalizationServiceBase localizationService, Guid id, bool isRequired, bool visibleInDefaultView = true, bool isHidden = false, string displayName = null, string description = null, bool indexed = false, bool hideFromEdit = false)
        {
            // Validation runs before any property is set, so a rejected call leaves no partly
            // built object.
            if (localizationService == null) throw new ArgumentNullException("localizationService");
            // Guid.Empty is reserved for the internal-name form of the reference, so a GUID
            // reference must carry a real identifier.
            if (id.Equals(Guid.Empty)) throw new ArgumentException("id");
            // A required column hidden from the edit form could never be filled in, so the
            // combination is rejected for both constructor forms.
            if (isRequired && hideFromEdit) throw new ArgumentException("Fields cannot be required and read only.");

            this.ID = id;
            // Empty rather than null marks that the column is referenced by ID; exactly one of ID
            // or InternalName is ever set.
            this.InternalName = string.Empty;
            this.IsRequired = isRequired;
            this.VisibleInDefaultView = visibleInDefaultView;
            this.IsHidden = isHidden;
            this.Indexed = indexed;
            this.HideFromEdit = hideFromEdit;

            // Display name and description are resolved last, after validation, so the
            // localization service is only queried for accepted input.
            this.SetResourceKeys(localizationService, displayName, description);
        }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Constructor that takes a reference to the field by field internal name.
        /// </summary>
        ///
        /// <param name="localizationService">Localization service used for localizing content type setting text values.</param>
        /// <param name="internalName">Internal name of the site column field.</param>
        /// <param name="isRequired">Is site column required in this content type?</param>
        /// <param name="visibleInDefaultView">Is site column visible in the default view?</param>
        /// <param name="isHidden">Is site column hidden in this content type?</param>
        /// <param name="displayName">Display name of this column novel in this content type; or null in case the display name of overridden.</param>
        /// <param name="description"> Description of this content type column novel in this content type; or null in case the description name of overridden.</param>
        /// <param name="indexed">When set to true, the column will be indexed.</param>
        /// <param name="hideFromEdit">When set to true, the column will be hidden when editing a list item.</param>
        ///----------------------------------------------------------------------------------------------
        public ContentTypeFieldInfo(LocalizationServiceBase localizationService, string internalName, bool isRequired, bool visibleInDefaultView = true, bool isHidden = false, string displayName = null, string description = null, bool indexed = false, bool hideFromEdit = false)
        {
            if (localizationService == null) throw new ArgumentNullException("localizationService");
            // Blank or whitespace-only names are rejected as well as null, because the internal
            // name is the only reference to the column in this form.
            if (internalName.IsNullOrWhitespace()) throw new ArgumentException("internalName");
            if (isRequired && hideFromEdit) throw new ArgumentException("Fields cannot be required and read only.");

            // Guid.Empty here is the marker that the column is referenced by InternalName,
            // mirroring the empty InternalName of the GUID constructor.
            this.ID = Guid.Empty;
            this.InternalName = internalName;
            this.IsRequired = isRequired;
            this.VisibleInDefaultView = visibleInDefaultView;
            this.IsHidden = isHidden;
            this.Indexed = indexed;
            this.HideFromEdit = hideFromEdit;

            // Same ordering as the GUID constructor: text values are resolved only after every
            // check has passed.
            this.SetResourceKeys(localizationService, displayName, description);
        }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Unique identifier of the site column field.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public Guid ID { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Internal unique field name of the site column field.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string InternalName { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Is site column required in this content type?
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public bool IsRequired { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Returns localized display name enumerated from resources file.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string DisplayName { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Returns localized field description enumerated from resources file.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public string Description { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Is site column visible in the default view?
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public bool VisibleInDefaultView { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Is site column hidden in this content type?
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public bool IsHidden { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// When set to true, the column will be indexed.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public bool Indexed { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// When set to true, the column will be hidden when editing a list item.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public bool HideFromEdit { get; private set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Sets the display name and description of the field from resource keys, if defined (otherwise parameter input values are used).
        /// </summary>
        ///
        /// <param name="localizationService">Localization service used for localizing content type setting text values.</param>
        /// <param name="displayName">Display name of the content type field.</param>
        /// <param name="description">Description of the content type field.</param>
        ///----------------------------------------------------------------------------------------------
        private void SetResourceKeys(LocalizationServiceBase localizationService, string displayName, string description)
        {
            // A null or whitespace display name leaves DisplayName null, which means the content
            // type does not override the site column's own name.
            if (!displayName.IsNullOrWhitespace())
            {
                // All field display names share the single "ContentTypeFields_DisplayName"
                // category; the given text itself selects the resource, and it is returned
                // unchanged when no resource exists.
                this.DisplayName = ResourceKeyService.GetResourceKeyIfExists(localizationService, "ContentTypeFields_DisplayName", displayName);
            }

            // As with the display name, a blank description leaves Description null, so there is
            // no override rather than an empty one.
            if (!description.IsNullOrWhitespace())
            {
                // Descriptions use their own "ContentTypeFields_Description" category, so the same
                // text can map to different resources for names and descriptions.
                this.Description = ResourceKeyService.GetResourceKeyIfExists(localizationService, "ContentTypeFields_Description", description);
            }
        }
    }
}

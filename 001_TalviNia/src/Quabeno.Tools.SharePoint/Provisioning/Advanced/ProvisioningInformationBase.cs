using Quabeno.Tools.SharePoint.Services.Localization;
using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Provisioning.Advanced
{
    ///----------------------------------------------------------------------------------------------
    /// <summary>
    /// Class holding SharePoint assets resource keys used by <see cref="SPSolution.Provisioning"/> to create, check, update, and delete all site column and content types fields and settings.
    /// </summary>
    /// <example>
    /// The following code example demonstrates the extension of the abstract class.
    /// <code lang="C#">
    /// <![CDATA[
    /// using Quabeno.Tools.SharePoint.Services.Localization;
    /// using Quabeno.Tools.SharePoint.Provisioning.Advanced;
    /// using System;
    ///
    /// protected class ProvisioningInformation : ProvisioningInformationBase
    /// {
    ///    public override LocalizationServiceBase LocalizationServiceInstance
    ///    {
    ///        get { return localizationServiceInstance; }
    ///    }
    ///
    ///    public override FieldInfo[] SiteColumns
    ///    {
    ///        get
    ///        {
    ///            if (this.SiteColumnsInternal == null)
    ///            {
    ///                this.SiteColumnsInternal = new FieldInfo[]
    ///                {
    ///                    new FieldInfo(localizationService, "DW_Welcome_Text", string.Empty,  "HierarchicalBoxServicePageEditWelcomeText_Title_Text",                                                                                                            new Guid        ("{9F646E6A-E331-41EC-ABB3-A94ED8C7D1E5}"), FieldTypes.FieldType.TextMultiLineFullHtml, "HierarchicalBoxServicePageEditWelcomeText_Title_DefaultValue"),
    ///                    new FieldInfo(localizationService, "hours_submitted",  "Group",                    NameofResourceKey,                                                                                                                                                      new Guid        ("{B06A9E51-EF7A-4C79-A370-C812BE6F06BC}"), FieldTypes.FieldType.SingleChoice,         "8", "SingleChoiceResourceKey-1", "SingleChoiceResourceKey-2"),
    ///                    new FieldInfo(localizationService, "CurrencyEuro",     string.Empty,               NameofResourceKey,                                                                                                                                                      new Guid        ("{81E36A64-4229-413F-B12A-E98347EBDB8E}"), FieldTypes.FieldType.CurrencyDE,            "1.0"),
    ///                    new FieldInfo(localizationService, "CD_EuropeOnly",    string.Empty,               "HierarchicalBoxServicePageEditEuropeOnly_SiteColumn_Text",                                                                                                             new Guid        ("{C330F215-D716-4AB8-BE46-9B97DE08E16D}"), FieldTypes.FieldType.BooleanValue,          string.Format("{0}", GeneralConstants.Boolean.False)),
    ///                    new FieldInfo(localizationService, "PageHelpText",     string.Empty,               "HierarchicalBoxServicePageEditInfoBarHelpText_SiteColumn_Text",                                                                                                        new Guid        ("{007258C5-A613-47C6-84E4-4100E9036A8D}"), FieldTypes.FieldType.TextMultiLineFullHtml, "HierarchicalBoxServicePageEditInfoBarHelpText_SiteColumn_DefaultValue"),                    
    ///                    new FieldInfo(localizationService, "CD_Site_Region",   string.Empty,               "HierarchicalBoxServicePageEditInfoBarHelpText_SiteColumn_Text",                                                                                                        new Guid        ("{D6E2291E-EEF1-4B91-B555-25506A9B9037}"), FieldTypes.FieldType.LookupSingle,          PageProvisioningUtil.Sites.RegionListUrl, "SingleLookupFieldValueResourceKey"),
    ///
    ///            };
    ///        }
    ///    }
    ///
    ///    public override string[] ReadOnlySiteColumns
    ///    {
    ///        get
    ///        {
    ///            if (this.ReadOnlySiteColumnsInternal == null)
    ///            {
    ///                this.ReadOnlySiteColumnsInternal = new string[]
    ///                {
    ///                    "_SharedFileLink",                                                                                                                                              
    ///                    "_SharedFileLinkNumberOfAccesses",
    ///                };
    ///            }
    ///
    ///            return this.ReadOnlySiteColumnsInternal;
    ///        }
    ///    }
    ///
    ///    public override ContentTypeInfo[] ContentTypes
    ///    {
    ///        get
    ///        {
    ///            if (this.ContentTypesInternal == null)
    ///            {
    ///                this.ContentTypesInternal = new ContentTypeInfo[]
    ///                {
    ///                    new ContentTypeInfo(localizationService, GeneralConstants.ContentTypeIDs.HierarchicalBoxServicePageEdit,      FieldProvisioning.Common.Constants.ContentTypes.Group, "HierarchicalBoxServicePageEdit_ContentType_Name",       "HierarchicalBoxServicePageEdit_ContentType_Description",
    ///                                        new ContentTypeFieldInfo(localizationService, FieldProvisioning.Common.Constants.SiteColumnIDs.DW_Welcome_Text,                         true,  true,  false),
    ///                                        new ContentTypeFieldInfo(localizationService, FieldProvisioning.Common.Constants.SiteColumnIDs.hours_submitted,                         true,  true,  false),
    ///                                        new ContentTypeFieldInfo(localizationService, FieldProvisioning.Common.Constants.SiteColumnIDs.CurrencyEuro,                            true,  false, false),
    ///                                        new ContentTypeFieldInfo(localizationService, FieldProvisioning.Common.Constants.SiteColumnIDs.CD_EuropeOnly,                           false, true,  false, string.Empty, "HierarchicalBoxServicePageEditEuropeOnly_ContentTypeDescription_Text"),
    ///                                        new ContentTypeFieldInfo(localizationService, FieldProvisioning.Common.Constants.SiteColumnIDs.PageHelpText,                            false, true,  false, string.Empty, "HierarchicalBoxServicePageEditInfoBarHelpText_SiteColumn_Description"),
    ///                                        new ContentTypeFieldInfo(localizationService, FieldProvisioning.Common.Constants.SiteColumnIDs.CD_Site_Region,                          true,  true,  false)
    ///                                    )
    ///                };
    ///             }
    ///
    ///             return this.ContentTypesInternal;
    ///        }
    ///    }
    /// }
    /// ]]>    
    /// </code></example>
    ///----------------------------------------------------------------------------------------------
    internal abstract class ProvisioningInformationBase
    {
        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Instance of the <see cref="LocalizationServiceBase"/> used by <see cref="ResourceKeyService"/> for enumerating resources during site column, and content type provisioning.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public abstract LocalizationServiceBase LocalizationServiceInstance { get; }
        
        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Required site column field provisioning information <see cref="FieldInfo"/> collection including generating SharePoint site column field XML schema.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public abstract FieldInfo[] SiteColumns { get; } 

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Site columns (field)<see cref="SPField.InternalName"/> unique names (array of <see cref="string"/>) to be marked as read-only in <see cref="SPList"/> lists and <see cref="SPDocumentLibrary"/> document libraries.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public abstract string[] ReadOnlySiteColumns { get; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Content type field setting <see cref="ContentTypeInfo"/> collection.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public abstract ContentTypeInfo[] ContentTypes { get; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// List of SharePoint implemented library columns <see cref="FieldInfo.InternalName"/> and column types <see cref="ContentTypeFieldInfo"/> mathcing the specified columns <see cref="ContentTypeInfo"/>.
        /// Application site column and content type fields <see cref="ListInfo.InternalName"/> are checked, created and provisioned in selected application specific lists.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        public abstract ListInfo[] Lists { get; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Internal site column field provisioning information <see cref="FieldInfo"/> collection including generating SharePoint site column field XML schema for caching.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        protected FieldInfo[] SiteColumnsInternal { get; set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Internal site columns (array of <see cref="string"/>) to be marked as read-only in <see cref="SPList"/> lists and <see cref="SPDocumentLibrary"/> document libraries.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        protected string[] ReadOnlySiteColumnsInternal { get; set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Internal content type field setting <see cref="ContentTypeInfo"/> collection.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        protected ContentTypeInfo[] ContentTypesInternal { get; set; }

        ///----------------------------------------------------------------------------------------------
        /// <summary>
        /// Internal list of SharePoint implemented library columns <see cref="FieldInfo.InternalName"/> and column types <see cref="ContentTypeFieldInfo"/> mathcing the specified columns <see cref="ContentTypeInfo"/>.
        /// Application site column and content type fields <see cref="ListInfo.InternalName"/> are checked, created and provisioned in selected application specific lists.
        /// </summary>
        ///----------------------------------------------------------------------------------------------
        protected ListInfo[] ListsInternal { get; set; }
    }
}

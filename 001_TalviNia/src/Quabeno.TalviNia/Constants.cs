using System;

namespace Quabeno.TalviNia
{
    using Microsoft.SharePoint;
    using Tools.Core;

    /// <summary>
    /// Defines string and Guid constants for various purposes
    /// </summary>
    public static class Constants
    {
        #region Standard string constants and values
        /// <summary>
        /// Gets the document library url for file share files.
        /// </summary>
        public const string LibraryUrl = "TalviNiaShares";

        /// <summary>
        /// The size of the buffer when using a stream to send a file as a response to a download request.
        /// </summary>
        public const int DownloadBufferSize = 0x2000;

        /// <summary>
        /// The maximum size of an uploadable file in MB.
        /// If this value is exceeded, an error is returned to the client.
        /// The limit applies to the
        /// whole document, not to individual streams. Streams can still be downloaded after the limit is
        /// exceeded.
        /// </summary>
        public const uint UploadLimitFileSize = 0x80000000u; // = 2048 MB
        
        /// <summary>
        /// Defines the threshold when a download is considered to be of greater size, so that e.g. updating of the metadata of the file share should occur in a background thread.
        /// 524.288.000 Byte = 500 MB.
        /// </summary>
        public const int LongOperationSizeThreshold = 500 * MegaByteInBytes;

        /// <summary>
        /// One megabyte in byte.
        /// </summary>
        public const int MegaByteInBytes = 1048576;

        /// <summary>
        /// Gets a symbol that symbolizes an "unlimited" number.
        /// </summary>
        public const string UnlimitedShareSymbol = "\u221E";

        /// <summary>
        /// Gets the file id separator.
        /// </summary>
        public const string FileIdSeparator = "__";

        /// <summary>
        /// Gets the "unlimited" number.
        /// </summary>
        public const int Unlimited = -1;

        /// <summary>
        /// Gets the name of the form used for external users.
        /// </summary>
        public const string ExternalFormName = "FileShare.aspx";

        /// <summary>
        /// Gets the name of the form used to edit and create file share item metadata.
        /// </summary>
        public const string ShareFormName = "CreateShare.aspx";

        /// <summary>
        /// The name of the SharePoint Solution.
        /// </summary>
        public const string SolutionFolderName = "Quabeno.TalviNia";
        #endregion

        #region Standard numeric constants
        /// <summary>
        /// Gets the product's version number
        /// </summary>
        public static readonly VersionNumber ProductVersion = new VersionNumber(2, 1, 3, 201611070835);
        #endregion

        #region Standard identifier constants (e.g. product id)

        /// <summary>
        /// Gets the product id.
        /// </summary>
        public static Guid ProductId = new Guid("858C81CF-30A6-4E03-8B0E-811D822F287D");

        /// <summary>
        /// Gets or sets the default language.
        /// </summary>
        public static int[] DefaultLanguages = { 1031, 1033 };

        /// <summary>
        /// Gets the id of the file point feature.
        /// </summary>
        public static Guid TalviNiaFeatureId = new Guid("41c13f43-919d-463e-9891-e7440c393404");

        #endregion

        #region Quabeno TalviNia Module
        /// <summary>
        /// Contains keys for some custom list item properties (Property Bag)
        /// </summary>
        public static class FolderPropertyKeys
        {
            /// <summary>
            /// Indicates whether the file share folder is valid (content type has been changed to Shared Folder)
            /// Is true it is valid, not true then it is not.
            /// </summary>
            public static string FolderIsValid = "LSFP_FolderIsValid";

            /// <summary>
            /// Indicates whether the files share creator shall receive a email.
            /// </summary>
            public static string NotifyCreator = "LSFP_NotifyMe";

            /// <summary>
            /// Indicates whether the email of the file share creator shall be revealed to the external recipipent.
            /// </summary>
            public static string UseCreatorEmail = "LSFP_ShowMyEmail";
        }
        
        /// <summary>
        /// Contains all standard content type ids.
        /// </summary>
        public static class ContentTypeIds
        {
            /// <summary>
            /// Gets the shared folder content type 
            /// </summary>
            public static readonly SPContentTypeId SharedFolder = new SPContentTypeId("0x012000D5AE50924D874668800F73F297A94B4C");
        }

        /// <summary>
        /// Contains all custom field ids.
        /// </summary>
        public static class Fields
        {
            /// <summary>
            /// Contains ids of all custom fields.
            /// </summary>
            public static class Ids
            {
                /// <summary>
                /// Gets the url field
                /// </summary>
                public const string Url = "c29e077d-f466-4d8e-8bbe-72b66c5f205c";

                /// <summary>
                /// Gets the file size field
                /// </summary>
                public const string FileSize = "8fca95c0-9b7d-456f-8dae-b41ee2728b85";

                #region Share Fields
                /// <summary>
                /// Share field ids. Each one has a counterpart of the same member name under Names.
                /// A field id identifies the field itself, so changing a value here points the code
                /// at a different field from any created with the old id. Unlike Url and FileSize
                /// above, these are Guid values rather than strings.
                /// </summary>
                public static readonly Guid Limit = new Guid("1ABB3E77-D11C-4B06-A207-CADA7067F09D");

                public static readonly Guid LimitStorage = new Guid("88795708-1265-4128-B9FE-A077E60E2C62");

                public static readonly Guid LimitDisplay = new Guid("36928A15-6DB1-4C6B-A9E7-055656415FD1");

                public static readonly Guid Usage = new Guid("A125A1F0-0B6A-489F-8D82-E42A5694D019");

                public static readonly Guid UsageStorage = new Guid("03BBAAE3-BA89-4ADA-9585-656C5C01B96B");

                public static readonly Guid UsageDisplay = new Guid("E96E4059-3BEF-40B7-99E9-903421575877");

                public static readonly Guid RemainingDisplay = new Guid("8A3CEA1A-E36A-4768-A60A-98D8D955FE5C");

                /// <summary>
                /// Share entries are read with DatesInUtc set in ShareRepository, so a value read
                /// from the time limit arrives in UTC.
                /// </summary>
                public static readonly Guid TimeLimit = new Guid("D1E33E66-5E65-4416-B0BE-E73AE01A6875");

                /// <summary>
                /// The active flag is a Boolean field. ShareRepository.GetActiveEntities matches it
                /// against the value 1.
                /// </summary>
                public static readonly Guid Active = new Guid("122FE7D2-E6C5-4677-8E2C-27A431F8A0BB");

                public static readonly Guid ShareLink = new Guid("860472F0-5FF1-4EDC-81DC-C096722F8DEF");

                public static readonly Guid Owners = new Guid("DA3162AB-6C24-4F66-971C-C29EFB36B223");

                public static readonly Guid Members = new Guid("8B8A3BC1-AA4E-48A8-9B41-BEC9E3E3986E");

                public static readonly Guid AllowDownloads = new Guid("D5417428-75EF-4C2A-A14A-5E3896AA6C55");

                public static readonly Guid AllowUploads = new Guid("11744219-9915-4094-BD63-3360443C156E");

                /// <summary>
                /// This has no doc comment, and it sits outside the Share Fields region, unlike its
                /// counterpart in Names.
                /// </summary>
                public static readonly Guid Expired = new Guid("D3A950B4-3464-4EA2-8C5A-BB56749295D6");
                #endregion
            }

            /// <summary>
            /// Contains names (static names/internal names) of all custom fields.
            /// </summary>
            public static class Names
            {
                #region Share Fields
                /// <summary>
                /// Internal names are what CAML FieldRef Name attributes refer to. They must match
                /// the fields exactly, or queries on them fail or return nothing.
                /// </summary>
                public const string Limit = "LSFP_Limit";

                public const string LimitStorage = "LSFP_LimitStorage";

                public const string LimitDisplay = "LSFP_LimitDisplay";

                public const string Usage = "LSFP_Usage";

                public const string UsageStorage = "LSFP_UsageStorage";

                public const string UsageDisplay = "LSFP_UsageDisplay";

                public const string RemainingDisplay = "LSFP_RemainingDisplay";

                public const string TimeLimit = "LSFP_TimeLimit";

                /// <summary>
                /// ShareRepository.GetActiveEntities uses the literal "LSFP_Active" rather than
                /// this constant, so a rename here must also be made there.
                /// </summary>
                public const string Active = "LSFP_Active";

                public const string ShareLink = "LSFP_ShareLink";

                public const string Owners = "LSFP_Owners";

                public const string Members = "LSFP_Members";

                public const string AllowDownloads = "LSFP_AllowDownloads";

                public const string AllowUploads = "LSFP_AllowUploads";

                #endregion

                /// <summary>
                /// Gets the expired field.
                /// </summary>
                public const string Expired = "LSFP_Expired";
            }
        }

        /// <summary>
        /// contains default values for all configurations that can be set via the file point configuration page (the feature's settings link (located in the site collection features page, in the web application "General Settings" page or in the web application full access user policy management).
        /// </summary>
        public static class ConfigurationDefaultValues
        {
            /// <summary>
            /// Gets the default value of the HideExpiryDate-configuration.
            /// </summary>
            public const bool HideExpiryDate = false;

            /// <summary>
            ///  Gets the default value of the HideDownloadLimit-configuration.
            /// </summary>
            public const bool HideDownloadLimit = false;

            /// <summary>
            ///  Gets the default value of the DirectDownload-configuration.
            /// </summary>
            public const bool DirectDownload = false;
        }

        /// <summary>
        /// contains all the keys/names for property bag keys that can be used to configure the file point. Change the value of a property with corresponding to the keys to change a specific setting of the file point.
        /// </summary>
        public static class ConfigurationPropertyKeys
        {
            /// <summary>
            /// Gets the delete after the expiry date was reached configuration.
            /// The value is a number of days: the share folder is recycled that many days after its expiry date was reached (no value: never).
            /// </summary>
            public const string DeleteAfterExpiryDate = "lsfp_deleteAfterExpiryDateWasReached";

            /// <summary>
            /// Gets the file point library weburl configuration.
            /// This must be set to the URL of the web that contains the feature.
            /// </summary>
            public const string FilePointLibraryWeb = "lsfp_libraryweb";

            /// <summary>
            /// Gets the configuration of the URL that Quabeno TalviNia shall considered the "external url" or "extranet url" or "intranet url".
            /// Use this url during configuration of your Reverse Proxy.
            /// </summary>
            public const string ExternalUrl = "lsfp_externalurl";

            /// <summary>
            /// Gets the configuration of the maximum download count.
            /// </summary>
            public const string MaxDownloadCount = "lsfp_maxdownloadcount";

            /// <summary>
            /// Gets a configuration, whether FilePoint shall allow direct downloads by users without an explicit download request.
            /// </summary>
            public const string DirectDownload = "lsfp_directdownload";

            /// <summary>
            /// Gets a configuration, how many days after the current date is the maximum allowed date of the expiry date.
            /// </summary>
            public const string MaxDaysUntilExpiry = "lsfp_maxdaysuntilexpiry";

            /// <summary>
            /// Gets a configuration, how many MB is the maximum allowed quota per File Point folder.
            /// </summary>
            public const string MaxQuota = "lsfp_maxquota";
        }
        #endregion
    }
}

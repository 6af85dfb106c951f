/*
 * Creates and configures the TalviNiaShares share library on a web. Site columns and calculated
 * columns come first, then a share content type, the library, its content types and views, and
 * finally the custom forms for that content type. ProvisionLibrary builds two ProvisioningPlan
 * objects that an Engine applies, then edits the created list directly through the SharePoint
 * object model. The calculated-column formulas are kept in one raw form that uses internal field
 * names and English function names. ResolveListFormula rewrites that raw form for a concrete list,
 * and EnsureListCalculatedColumnFormulas writes the rewritten formulas onto an existing library.
 * Both public entry points log any exception and then rethrow it.
 */
namespace Quabeno.TalviNia.Services {
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Security;
    using Quabeno.Tools.Core.Extensions;
    using Quabeno.Tools.SharePoint.Extensions;
    using Quabeno.Tools.SharePoint.Provisioning;
    using Quabeno.Tools.SharePoint;
    #endregion
    
    public static class ProvisioningService {

        // *********************************************************
        #region Region - Private Constants

        private const string ResourceBaseString = "$Resources:Quabeno.TalviNia,";

        #region Content Type Group

        /// <summary>
        /// Group name given to each site column and to the share content type created in this
        /// class.
        /// </summary>
        private const string Group =  "$Resources:Quabeno.TalviNia,Feature_FilePoint_Title";

        #endregion

        #endregion




        // *********************************************************
        #region Region - Methods

        public static void ProvisionLibrary(SPWeb web) {

            // A null web is rejected before the try block, so this exception is thrown without
            // being logged.
            if (web == null)
                throw new ArgumentNullException("web");

            try {

                // The work is passed as the second, parameterless callback.
                // EnsureListCalculatedColumnFormulas puts its list-taking callback in the first
                // slot and null here, so the two methods fill opposite slots of the same check on
                // the library URL.
                ProvisioningActions.ExecuteOnListExistence(web.Url + "/TalviNiaShares", null, () => { 

                    // Site columns get their own plan first because the plan below links them into
                    // the content type, and the Expired column is later looked up by id.
                    ProvisionFields( web );



                    // The actions queued on this plan (content type, its field links, the library
                    // and the list content types) run when engine.Provision is called below.
                    var plan = new ProvisioningPlan();

                    // 1. Ensure Content Types

                    // Share Content Type
                    plan.AddAction( new SiteContentTypeProvisioning(ProvisioningType.Ensure) { 
                        ID = Constants.ContentTypeIds.SharedFolder.ToString(),
                        Name = ResourceBaseString + "ContentTypes_Share_Title",
                        Description = ResourceBaseString + "ContentTypes_Share_Description",
                        Group = Group
                    } );
            


                    // 2. Configure Content Type Fields
                
                    // Shared Content type Fields
                    ProvisioningActions.AddFieldsToSiteContentType( plan, web, Constants.ContentTypeIds.SharedFolder,
                        "LSFP_Limit",
                        "LSFP_Usage",
                        "LSFP_LimitStorage",
                        "LSFP_UsageStorage",
                        "LSFP_LimitDisplay",
                        "LSFP_UsageDisplay",
                        "LSFP_RemainingDisplay",
                        "LSFP_TimeLimit",
                        "LSFP_Active",
                        "LSFP_Expired",
                        "LSFP_ShareLink",
                        "LSFP_Owners",
                        "LSFP_Members",
                        "LSFP_AllowDownloads",
                        "LSFP_AllowUploads"
                    );
                        


                    #region 3. Ensure Library

                    // 3. Ensure Library
                    plan.AddAction( new ListProvisioning(ProvisioningType.Ensure) {
                        URL = "TalviNiaShares",
                        Title = ResourceBaseString + "Lists_Library_Title",
                        Description = ResourceBaseString + "Lists_Library_Description",
                        TemplateType = SPListTemplateType.DocumentLibrary
                    } );
                        
                    // Attaches the share content type and the built-in Link to a Document content
                    // type to the library by its URL, so the list can hold items of both types.
                    plan.AddAction( new ListContentTypeProvisioning(ProvisioningType.Ensure, "TalviNiaShares", Constants.ContentTypeIds.SharedFolder.ToString()) );
                    plan.AddAction( new ListContentTypeProvisioning(ProvisioningType.Ensure, "TalviNiaShares", SPBuiltInContentTypeId.LinkToDocument.ToString()) );
                    

                    // execute provisioning
                    var engine = new Engine();
                    // Applying the plan is what creates the library, so the list lookup below must
                    // come after this call.
                    engine.Provision(plan, web);

                    #endregion

                    #region 4. Configure / Provision List
                
                    // The library is hidden, with grid editing and folder creation off and
                    // NavigateForFormsPages set so forms open as pages; the single Update call
                    // saves all five settings together.
                    var shareList = web.GetListByWebRelativeUrl("TalviNiaShares");
                    shareList.ContentTypesEnabled = true;
                    shareList.Hidden = true;
                    shareList.DisableGridEditing = true;
                    shareList.NavigateForFormsPages = true;
                    shareList.EnableFolderCreation = false;
                    shareList.Update();
                    
                    // The next two blocks make sure the Expired column is on the web's share
                    // content type and on the list's copy of it, whatever the plan's field links
                    // produced.
                    SPField expFld = web.Fields[Constants.Fields.Ids.Expired];
                    SPContentType sharedFolderCT = shareList.ParentWeb.ContentTypes[Constants.ContentTypeIds.SharedFolder];
                    // The check by internal name keeps a rerun from adding the field a second
                    // time.
                    if (!sharedFolderCT.Fields.ContainsField(expFld.InternalName)) {
                        sharedFolderCT.Fields.Add( expFld );
                        sharedFolderCT.Update();
                    }

                    // The library holds a child of the site content type with its own id.
                    // BestMatch returns the list content type id closest to the site id, and that
                    // copy needs its own field link.
                    SPContentTypeId listSharedFolderCTID = shareList.ContentTypes.BestMatch(Constants.ContentTypeIds.SharedFolder);
                    SPContentType listSharedFolderCT = shareList.ContentTypes[listSharedFolderCTID];
                    if (!listSharedFolderCT.Fields.ContainsField(expFld.InternalName)) {
                        // The column is added to the list before the link is created, so the link
                        // refers to a column the list already has.
                        if (!shareList.Fields.ContainsField(expFld.InternalName)) {
                            shareList.Fields.Add(expFld);
                            shareList.Update();
                        }

                        listSharedFolderCT.FieldLinks.Add( new SPFieldLink(expFld) );
                        listSharedFolderCT.Update();
                    }
                    

                    // Existing views are removed first by their localized URLs and then by their
                    // titles, so a rerun rebuilds them instead of adding duplicates. Eight of the
                    // ten named here are created again below.
                    ProvisioningActions.RemoveViews( shareList,
                        LocalizationService.Instance.GetLocalizedString("Views_AllShares_Url"),
                        LocalizationService.Instance.GetLocalizedString("Views_AllSharesActive_Url"),
                        LocalizationService.Instance.GetLocalizedString("Views_AllSharesInactive_Url"),
                        LocalizationService.Instance.GetLocalizedString("Views_AllDownloads_Url"),
                        LocalizationService.Instance.GetLocalizedString("Views_AllUploads_Url"),
                        LocalizationService.Instance.GetLocalizedString("Views_AllTeamShares_Url"),
                        LocalizationService.Instance.GetLocalizedString("Views_AllDownloadsAndUploads_Url"),
                        LocalizationService.Instance.GetLocalizedString("Views_MyRelevantShares_Url"),
                        LocalizationService.Instance.GetLocalizedString("Views_MyShares_Url"),
                        LocalizationService.Instance.GetLocalizedString("Views_AllExpiredShares_Url")
                    );

                    // This second pass matches titles resolved with web.Language, while the URL
                    // pass above calls GetLocalizedString without a language.
                    ProvisioningActions.RemoveViews( shareList,
                        LocalizationService.Instance.GetLocalizedString("Views_AllShares_Title", web.Language),
                        LocalizationService.Instance.GetLocalizedString("Views_AllSharesActive_Title", web.Language),
                        LocalizationService.Instance.GetLocalizedString("Views_AllSharesInactive_Title", web.Language),
                        LocalizationService.Instance.GetLocalizedString("Views_AllDownloads_Title", web.Language),
                        LocalizationService.Instance.GetLocalizedString("Views_AllUploads_Title", web.Language),
                        LocalizationService.Instance.GetLocalizedString("Views_AllTeamShares_Title", web.Language),
                        LocalizationService.Instance.GetLocalizedString("Views_AllDownloadsAndUploads_Title", web.Language),
                        LocalizationService.Instance.GetLocalizedString("Views_MyRelevantShares_Title", web.Language),
                        LocalizationService.Instance.GetLocalizedString("Views_MyShares_Title", web.Language),
                        LocalizationService.Instance.GetLocalizedString("Views_AllExpiredShares_Title", web.Language)
                    );



                    // AllShares orders by Title, with LSFP_Active also passed to the order-by
                    // helper. It shows every view column and is the only view created with true as
                    // its final argument.
                    ProvisioningActions.CreateView( shareList, LocalizationService.Instance.GetLocalizedString("Views_AllShares_Url"),
                        ResourceBaseString + "Views_AllShares_Title",
                        ProvisioningActions.CreateOrderByViewQuery("Title", true, "LSFP_Active"),
                        GetViewFields(),
                        15,
                        true,
                        true
                    );

                    // MyShares filters on the Author field through the user-check helper.
                    ProvisioningActions.CreateView( shareList, LocalizationService.Instance.GetLocalizedString("Views_MyShares_Url"),
                        ResourceBaseString + "Views_MyShares_Title",
                        ProvisioningActions.CreateUserCheckQuery( "Author", true, null, "", null, false, true, "Title" ),
                        GetViewFields(),
                        15,
                        true,
                        false
                    );

                    // MyRelevantShares builds its user check on both LSFP_Members and LSFP_Owners.
                    ProvisioningActions.CreateView( shareList, LocalizationService.Instance.GetLocalizedString("Views_MyRelevantShares_Url"),
                        ResourceBaseString + "Views_MyRelevantShares_Title",
                        ProvisioningActions.CreateUserCheckQuery( "LSFP_Members", true, null, "LSFP_Owners", null, true, false, "Title" ),
                        GetViewFields(),
                        15,
                        true,
                        false
                    );

                    // AllTeamShares uses a null check on LSFP_Members and LSFP_Owners.
                    ProvisioningActions.CreateView( shareList, LocalizationService.Instance.GetLocalizedString("Views_AllTeamShares_Url"),
                        ResourceBaseString + "Views_AllTeamShares_Title",
                        ProvisioningActions.CreateIsNullCheckQuery( "LSFP_Members", false, "LSFP_Owners", false, false, "Title" ),
                        GetViewFields(),
                        15,
                        true,
                        false
                    );

                    // The active and inactive views filter LSFP_Active on true and on false. They
                    // drop the LSFP_Active column, which would hold the same value on every row.
                    ProvisioningActions.CreateView( shareList, LocalizationService.Instance.GetLocalizedString("Views_AllSharesActive_Url"),
                        ResourceBaseString + "Views_AllSharesActive_Title",
                        ProvisioningActions.CreateBooleanCheckQuery( "LSFP_Active", true, "", false, true, "Title" ),
                        GetViewFields( false ),
                        15,
                        true,
                        false
                    );
                    
                    ProvisioningActions.CreateView( shareList, LocalizationService.Instance.GetLocalizedString("Views_AllSharesInactive_Url"),
                        ResourceBaseString + "Views_AllSharesInactive_Title",
                        ProvisioningActions.CreateBooleanCheckQuery( "LSFP_Active", false, "", false, true, "Title" ),
                        GetViewFields( false ),
                        15,
                        true,
                        false
                    );

                    // The uploads and expired views each filter a Boolean column on true. They
                    // keep LSFP_Active but drop LSFP_AllowUploads from the columns.
                    ProvisioningActions.CreateView( shareList, LocalizationService.Instance.GetLocalizedString("Views_AllUploads_Url"),
                        ResourceBaseString + "Views_AllUploads_Title",
                        ProvisioningActions.CreateBooleanCheckQuery( "LSFP_AllowUploads", true, "", false, true, "Title" ),
                        GetViewFields( true, false ),
                        15,
                        true,
                        false
                    );

                    ProvisioningActions.CreateView( shareList, LocalizationService.Instance.GetLocalizedString("Views_AllExpiredShares_Url"),
                        ResourceBaseString + "Views_AllExpiredShares_Title",
                        ProvisioningActions.CreateBooleanCheckQuery( "LSFP_Expired", true, "", false, true , "Title" ),
                        GetViewFields( true, false ),
                        15,
                        true,
                        false
                    );



                    // Makes LSFP_Owners required on the web-level share content type.
                    ProvisioningActions.SetFieldsRequired(web.ContentTypes[Constants.ContentTypeIds.SharedFolder], true, 
                        "LSFP_Owners"
                    );
                    #endregion





                    // Passing false selects the CreateShare page URLs rather than clearing the
                    // forms.
                    SetContentTypeForms( web, false );
                });
            }
            catch (Exception ex) {
                // The full exception text is logged, then the bare throw rethrows the same
                // exception with its original stack trace.
                LoggingService.Instance.LogUnexpected(string.Format("Exception occured in ProvisioningService.Provision: {0}", ex.ToString()));
                throw;
            }
        }




        /// <summary>
        /// Entry point for all list provisioning; the share library is the only list it creates.
        /// </summary>
        public static void ProvisionAllLists(SPWeb web) {
            ProvisionLibrary(web);
        }




        /// <summary>
        /// Rewrites the three display formulas on an existing share library to use that list's
        /// field titles and, for a German UI culture, German function names. ProvisionFields only
        /// puts the raw versions on the site columns.
        /// </summary>
        public static void EnsureListCalculatedColumnFormulas(SPWeb web) {
            
            if (web == null)
                throw new ArgumentNullException("web");

            LoggingService.Instance.LogMedium("TalviNia.ProvisioningService: Ensuring list calculated column formulas...");

            try {


                // The formula update is the first callback, which receives the list; null fills
                // the second slot, so nothing else runs through this call.
                ProvisioningActions.ExecuteOnListExistence(web.Url + "/TalviNiaShares", list => { 
                
                    
                    LoggingService.Instance.LogMedium("TalviNia.ProvisioningService: List found, setting formulas.");

                    // Each formula is resolved against this list and written to the list's own
                    // calculated column.
                    UpdateCalucatedFieldFormula(list, "LSFP_LimitDisplay", GetLimitDisplayFormula(list));
                    UpdateCalucatedFieldFormula(list, "LSFP_UsageDisplay", GetUsageDisplayFormula(list));
                    UpdateCalucatedFieldFormula(list, "LSFP_RemainingDisplay", GetRemainingDisplayFormula(list));

                }, null);
            }
            catch (Exception ex) {
                LoggingService.Instance.LogUnexpected(string.Format("Exception occured in ProvisioningService.EnsureListCalculatedColumnFormulas: {0}", ex.ToString()));
                throw;
            }
        }

        
        


        /// <summary>
        /// Public counterparts of the private raw formulas: each returns the raw text after
        /// ResolveListFormula has rewritten it for the given list.
        /// </summary>
        public static string GetLimitDisplayFormula(SPList list) {
             return ResolveListFormula(list, GetLimitDisplayFormula());
        }

        public static string GetUsageDisplayFormula(SPList list) {
            return ResolveListFormula(list, GetUsageDisplayFormula());
        }

        public static string GetRemainingDisplayFormula(SPList list) {
            return ResolveListFormula(list, GetRemainingDisplayFormula());
        }








        #endregion







        // *********************************************************
        #region Region - Private Methods

        private static string[] GetViewFields(bool status = true, bool mode = true) {

            // The column order is fixed: file name, share link, people, the three display columns,
            // time limit, the optional columns, then modification data. Here status adds
            // LSFP_Active and mode adds LSFP_AllowUploads. With both defaults all 13 columns are
            // returned, and GetViewFields(false) returns 12.
            var result = new List<String>();
            result.Add("LinkFilename");
            result.Add("LSFP_ShareLink");
            result.Add("LSFP_Members");
            result.Add("LSFP_Owners");
            result.Add("LSFP_LimitDisplay");
            result.Add("LSFP_RemainingDisplay");
            result.Add("LSFP_UsageDisplay");
            result.Add("LSFP_TimeLimit");
            if (status)
                result.Add("LSFP_Active");
            if (mode)
                result.Add("LSFP_AllowUploads");
            result.Add("Modified");
            result.Add("Editor");
            result.Add("Author");
            return result.ToArray();
        }



        /// <summary>
        /// Sets the share content type's three form URLs in one call. With clear false the first
        /// two get CreateShare.aspx and the third gets the same page with view=1; with clear true
        /// all three are empty strings.
        /// </summary>
        private static void SetContentTypeForms(SPWeb web, bool clear) {
                    
            var url = string.Empty;
            var view = string.Empty;
            var urlBase = "_layouts/15/Quabeno.TalviNia/forms/CreateShare.aspx";

            if (!clear) {
                url = urlBase;
                view = urlBase + "?view=1";
            }

            // apply to Content Type
            web.SetContentTypeFormUrl( Constants.ContentTypeIds.SharedFolder, url, url, view);

        }








        #region Fields and Content Type Provisioning

        /// <summary>
        /// Builds and applies the first plan: twelve plain site columns and three calculated Text
        /// columns, each with a fixed id from Constants.Fields.Ids and this class's Group. The
        /// columns the formulas read are queued earlier in the same plan.
        /// </summary>
        private static void ProvisionFields(SPWeb web) {

            var plan = new ProvisioningPlan();


            // Limit and LimitStorage take -1 as their minimum and have no default; the display
            // formulas show ∞ for any negative value.
            plan.AddAction(
                ProvisioningActions.CreateFieldProvisioningAction(Constants.Fields.Ids.Limit, 
                    "LSFP_Limit", 
                    ResourceBaseString + "Fields_Limit_Title", 
                    ResourceBaseString + "Fields_Limit_Description", 
                    Group,
                    SPFieldType.Number,
                    string.Empty, 
                    "Decimals=\"0\"", 
                    "Min=\"-1\""
                )
            );

            
            // The formulas divide LimitStorage by 1048576 to show MB, so its values are bytes; for
            // example, 10485760 displays as 10 MB.
            plan.AddAction( 
                ProvisioningActions.CreateFieldProvisioningAction(Constants.Fields.Ids.LimitStorage, 
                    "LSFP_LimitStorage", 
                    ResourceBaseString + "Fields_LimitStorage_Title", 
                    ResourceBaseString + "Fields_LimitStorage_Description", 
                    Group,
                    SPFieldType.Number,
                    string.Empty,
                    "Decimals=\"0\"",
                    "Min=\"-1\""
                )
            );


            // Usage and UsageStorage start at 0 and have a minimum of 0.
            plan.AddAction(
                ProvisioningActions.CreateFieldProvisioningAction(Constants.Fields.Ids.Usage, 
                    "LSFP_Usage", 
                    ResourceBaseString + "Fields_Usage_Title", 
                    ResourceBaseString + "Fields_Usage_Description", 
                    Group,
                    SPFieldType.Number, 
                    "0", 
                    "Decimals=\"0\"", 
                    "Min=\"0\""
                )
            );


            plan.AddAction(
                ProvisioningActions.CreateFieldProvisioningAction(Constants.Fields.Ids.UsageStorage, 
                    "LSFP_UsageStorage", 
                    ResourceBaseString + "Fields_UsageStorage_Title", 
                    ResourceBaseString + "Fields_UsageStorage_Description", 
                    Group,
                    SPFieldType.Number, 
                    "0", 
                    "Decimals=\"0\"", 
                    "Min=\"0\""
                )
            );



            // Downloads default to allowed ("1") and uploads to off ("0"). LSFP_AllowDownloads
            // gates every part of the three display formulas.
            plan.AddAction( 
                ProvisioningActions.CreateFieldProvisioningAction(Constants.Fields.Ids.AllowDownloads, 
                    "LSFP_AllowDownloads", 
                    ResourceBaseString + "Fields_AllowDownload_Title", 
                    ResourceBaseString + "Fields_AllowDownload_Description", 
                    Group,
                    SPFieldType.Boolean, 
                    "1" 
                )
            );


            plan.AddAction(
                ProvisioningActions.CreateFieldProvisioningAction(Constants.Fields.Ids.AllowUploads, 
                    "LSFP_AllowUploads", 
                    ResourceBaseString + "Fields_AllowUpload_Title",
                    ResourceBaseString + "Fields_AllowUpload_Description",
                    Group,
                    SPFieldType.Boolean,
                    "0"
                )
            );


            // The time limit stores a date without a time part.
            plan.AddAction( 
                ProvisioningActions.CreateFieldProvisioningAction(Constants.Fields.Ids.TimeLimit, 
                    "LSFP_TimeLimit", 
                    ResourceBaseString + "Fields_TimeLimit_Title", 
                    ResourceBaseString + "Fields_TimeLimit_Description", 
                    Group,
                    SPFieldType.DateTime, 
                    string.Empty, 
                    "Format=\"DateOnly\"" 
                )
            );


            // New shares default to active and, below, to not expired.
            plan.AddAction( 
                ProvisioningActions.CreateFieldProvisioningAction(Constants.Fields.Ids.Active, 
                    "LSFP_Active", 
                    ResourceBaseString + "Fields_Active_Title", 
                    ResourceBaseString + "Fields_Active_Description", 
                    Group,
                    SPFieldType.Boolean, 
                    "1" 
                )
            );  


            plan.AddAction( 
                ProvisioningActions.CreateFieldProvisioningAction(Constants.Fields.Ids.Expired, 
                    "LSFP_Expired", 
                    ResourceBaseString + "Fields_Expired_Title", 
                    ResourceBaseString + "Fields_Expired_Description", 
                    Group,
                    SPFieldType.Boolean, 
                    "0" 
                )
            );




            plan.AddAction( 
                ProvisioningActions.CreateFieldProvisioningAction(Constants.Fields.Ids.ShareLink, 
                    "LSFP_ShareLink", 
                    ResourceBaseString + "Fields_ShareLink_Title",
                    ResourceBaseString + "Fields_ShareLink_Description",
                    Group,
                    SPFieldType.URL,
                    string.Empty
                )
            );


            // Owners and Members are multi-value user columns defined the same way.
            plan.AddAction( 
                ProvisioningActions.CreateFieldProvisioningAction(Constants.Fields.Ids.Owners, 
                    "LSFP_Owners", 
                    ResourceBaseString + "Fields_Owners_Title", 
                    ResourceBaseString + "Fields_Owners_Description", 
                    Group,
                    SPFieldType.User, 
                    string.Empty, 
                    "Mult=\"TRUE\"",
                    "UserSelectionMode=\"1\""
                )
            );


            plan.AddAction( 
                ProvisioningActions.CreateFieldProvisioningAction(Constants.Fields.Ids.Members, 
                    "LSFP_Members", 
                    ResourceBaseString + "Fields_Members_Title", 
                    ResourceBaseString + "Fields_Members_Description", 
                    Group,
                    SPFieldType.User, 
                    string.Empty,
                    "Mult=\"TRUE\"",
                    "UserSelectionMode=\"1\""
                )
            );









            // Calculated Fields ******************************************************************

            // LSFP_LimitDisplay
            var limitDisplayFormula = GetLimitDisplayFormula();
            // The raw formula still uses bracketed internal names and entity-encoded operators;
            // the trailing names are the columns it reads.
            plan.AddAction( 
                ProvisioningActions.CreateCalucaltedColumnProvisioningAction( Constants.Fields.Ids.LimitDisplay, 
                    "LSFP_LimitDisplay",
                    ResourceBaseString + "Fields_LimitDisplay_Title", 
                    ResourceBaseString + "Fields_LimitDisplay_Description", 
                    Group,
                    SPFieldType.Text, 
                    limitDisplayFormula,
                    "LSFP_AllowDownloads", "LSFP_AllowUploads", "LSFP_Limit", "LSFP_LimitStorage"
                )
            );


            // LSFP_UsageDisplay
            var usageDisplayFormula = GetUsageDisplayFormula();
            plan.AddAction( 
                ProvisioningActions.CreateCalucaltedColumnProvisioningAction( Constants.Fields.Ids.UsageDisplay, 
                    "LSFP_UsageDisplay", 
                    ResourceBaseString + "Fields_UsageDisplay_Title", 
                    ResourceBaseString + "Fields_UsageDisplay_Description", 
                    Group,
                    SPFieldType.Text, 
                    usageDisplayFormula,
                    "LSFP_AllowDownloads", "LSFP_AllowUploads", "LSFP_Usage", "LSFP_UsageStorage"
                )
            );
    

            // LSFP_RemainingDisplay
            var remainingDisplayFormula = GetRemainingDisplayFormula();
            plan.AddAction( 
                ProvisioningActions.CreateCalucaltedColumnProvisioningAction( Constants.Fields.Ids.RemainingDisplay, 
                    "LSFP_RemainingDisplay", 
                    ResourceBaseString + "Fields_RemainingDisplay_Title", 
                    ResourceBaseString + "Fields_RemainingDisplay_Description", 
                    Group,
                    SPFieldType.Text, 
                    remainingDisplayFormula, 
                    "LSFP_AllowDownloads", "LSFP_AllowUploads", "LSFP_Limit", "LSFP_LimitStorage", "LSFP_Usage", "LSFP_UsageStorage"
                )
            );

            

            var engine = new Engine();

            engine.Provision( plan, web );
        }


        /// <summary>
        /// Produces "&lt;downloads&gt; / &lt;MB&gt;" text, or an empty string when
        /// LSFP_AllowDownloads is false. A negative limit shows ∞; otherwise bytes are divided by
        /// 1048576 and rounded down to two decimals. Limit 5 with LimitStorage 15728640 gives "5
        /// Download(s) / 15 MB". The operators are written as &amp;amp; and &amp;amp;lt;, which
        /// ResolveListFormula decodes into &amp; and &lt;.
        /// </summary>
        private static string GetLimitDisplayFormula() {

            return "=IF([LSFP_AllowDownloads],IF([LSFP_Limit]&amp;lt;0,\"∞ Download(s)\",MAX([LSFP_Limit],0)&amp;\" Download(s)\"), \"\")"
                + "&amp;IF([LSFP_AllowDownloads], \" / \", \"\")"
                + "&amp;IF([LSFP_AllowDownloads],IF([LSFP_LimitStorage]&amp;lt;0,\"∞ MB\",MAX(ROUNDDOWN([LSFP_LimitStorage]/1048576, 2),0)&amp;\" MB\"),\"\")";
        }


        /// <summary>
        /// Uses the same layout for consumption: Usage 3 with UsageStorage 5242880 gives "3
        /// Download(s) / 5 MB". There is no ∞ branch, and MAX(...,0) keeps a negative stored value
        /// from showing below zero.
        /// </summary>
        private static string GetUsageDisplayFormula() {

            return "=IF([LSFP_AllowDownloads],MAX([LSFP_Usage],0)&amp;\" Download(s)\",\"\")"
                + "&amp;IF([LSFP_AllowDownloads], \" / \", \"\")"
                + "&amp;IF([LSFP_AllowDownloads],MAX(ROUNDDOWN([LSFP_UsageStorage]/1048576,2),0)&amp;\" MB\",\"\")";
        }


        /// <summary>
        /// Remaining is limit minus usage, floored at 0: Limit 5 with Usage 7 gives "0
        /// Download(s)". LimitStorage 10485760 minus UsageStorage 3145728 gives 7 MB. A negative
        /// limit shows ∞ whatever the usage.
        /// </summary>
        private static string GetRemainingDisplayFormula() {

            return "=IF([LSFP_AllowDownloads],IF([LSFP_Limit]&amp;lt;0,\"∞ Download(s)\",MAX([LSFP_Limit]-[LSFP_Usage],0)&amp;\" Download(s)\"), \"\")"
                + "&amp;IF([LSFP_AllowDownloads], \" / \", \"\")"
                + "&amp;IF([LSFP_AllowDownloads],IF([LSFP_LimitStorage]&amp;lt;0,\"∞ MB\",MAX(ROUNDDOWN(([LSFP_LimitStorage]-[LSFP_UsageStorage])/1048576, 2),0)&amp;\" MB\"),\"\")";
        }
        #endregion










        /// <summary>
        /// Turns a raw formula into the form a given list accepts. It decodes the entities, swaps
        /// function names and separators for a German web UI culture, and replaces each
        /// [InternalName] with the field's display title as read under the web's UI culture.
        /// </summary>
        private static string ResolveListFormula(SPList list, string formula) { 
                
            // Titles with spaces must end up in brackets, but brackets drive the loop below. These
            // two tokens mark such titles until the loop ends, so a wrapped title is not parsed
            // again.
            var replaceToken = "|||";
            var replaceTokenReplace = "¿¿¿";

            // Two decodes turn &amp;lt; into &lt; and then into <, and turn &amp; into &; a single
            // decode would leave &lt; in the formula.
            var escapedFormula = HttpUtility.HtmlDecode(HttpUtility.HtmlDecode(formula));

            // The thread's UI culture is switched so field titles are read in the web's language.
            // The finally block restores it even when a lookup throws.
            var currentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            try {
                System.Threading.Thread.CurrentThread.CurrentUICulture = list.ParentWeb.UICulture;

                // LCID 1031 is the German (Germany) locale. These are plain substring swaps over
                // the whole formula, done before field names are replaced, so titles are not
                // affected by them.
                if (list.ParentWeb.UICulture.LCID == 1031) {
                    escapedFormula = escapedFormula.Replace("ROUNDDOWN", "ABRUNDEN");
                    escapedFormula = escapedFormula.Replace("IF", "WENN");
                    escapedFormula = escapedFormula.Replace(",", ";");
                }
              
                // Each pass takes the first bracket pair and replaces every occurrence of that
                // name, so the loop ends once no raw pair remains. For example, [LSFP_Limit] with
                // the title "Download Limit" becomes |||Download Limit¿¿¿ and finally [Download
                // Limit], while the title "Limit" becomes plain Limit.
                while (escapedFormula.Contains("[") && escapedFormula.Contains("]") && escapedFormula.IndexOf("[") < escapedFormula.IndexOf("]")) {
                       
                    var internalName = escapedFormula.Substring(escapedFormula.IndexOf("[")+1, escapedFormula.IndexOf("]") - escapedFormula.IndexOf("[")-1);

                    // figure out the replacement value for the field
                    var fld = list.Fields.GetFieldByInternalName( internalName );
                    if (fld.Title.Contains(" "))
                        escapedFormula = escapedFormula.Replace("[" + internalName + "]", replaceToken + fld.Title + replaceTokenReplace);
                    else
                        escapedFormula = escapedFormula.Replace("[" + internalName + "]", fld.Title);
                    

                }
            }
            finally {
                System.Threading.Thread.CurrentThread.CurrentUICulture = currentCulture;
            }

            // The marker tokens are turned back into brackets only after the loop has finished.
            return escapedFormula.Replace(replaceToken, "[").Replace(replaceTokenReplace, "]");
        }
        
        
        /// <summary>
        /// Logs the list's full URL and the formula, then writes the formula to the list's column.
        /// The cast throws InvalidCastException if that column is not a calculated field.
        /// </summary>
        private static void UpdateCalucatedFieldFormula(SPList list, string fieldInternalName, string formula) {

             LoggingService.Instance.LogMedium(string.Format("TalviNia.ProvisioningService: In list '{0}' field '{1}' - setting formula to:   {2}", (list.ParentWebUrl.TrimEnd('/') + list.RootFolder.Url), fieldInternalName, formula));

             var calcFld = (SPFieldCalculated)list.Fields.GetFieldByInternalName(fieldInternalName);
             calcFld.Formula = formula;
             calcFld.Update(true);
        }
        #endregion

    }


}

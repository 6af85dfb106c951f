using System;
using System.Runtime.InteropServices;

namespace Quabeno.TalviNia.Features
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    using Quabeno.TalviNia.Services;

    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>
    [Guid("d98d6902-5b03-4344-b8cd-9fc74d380d40")]
    public class QuabenoTalviNiaEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Activates the feature in the web application.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <exception cref="Exception">Caused by a missing ls:FilePoint instance feature.</exception>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Set default path to file point feature, if web was found
            // (don't overwrite an existing property)
            string filePointUrl = string.Empty;

            // the value of the SPSecurity.CatchAccessDeniedException is swallowed afterwards, we should store it and reset it later.
            var originalCatchAccessDeniedExceptionValue = SPSecurity.CatchAccessDeniedException;
            try
            {
                // Only a web-application-scoped parent runs the lookup. Otherwise the URL stays
                // empty and the exception at the end is thrown.
                if (properties.Feature.Parent is SPWebApplication)
                {
                    // to e.g. prevent user level permission issues
                    SPSecurity.RunWithElevatedPrivileges(() =>
                    {
                        // This is switched off inside the elevated block and restored in the
                        // finally clause, so the caller's setting survives both success and
                        // failure.
                        SPSecurity.CatchAccessDeniedException = false;

                        SPFarm farm = ((SPWebApplication)properties.Feature.Parent).Farm;
                        SPWebApplicationCollection webApplications = SPWebService.ContentService.WebApplications;
                        // A missing farm property becomes an empty string here. An existing
                        // non-blank value is kept as is and no search runs.
                        filePointUrl = Convert.ToString(farm.Properties[Constants.ConfigurationPropertyKeys.FilePointLibraryWeb]);

                        if (string.IsNullOrWhiteSpace(filePointUrl))
                        {
                            // Search the FilePoint web, hoping that the first found is the right one...
                            foreach (SPWebApplication webApp in webApplications)
                            {
                                // The inner break keeps the first feature found in this web
                                // application. The check below then stops the outer loop at the
                                // first web application that yielded a URL.
                                foreach (SPFeature feature in webApp.QueryFeatures(Constants.TalviNiaFeatureId))
                                {
                                    filePointUrl = ((SPWeb)feature.Parent).Url;
                                    break;
                                }

                                if (!string.IsNullOrEmpty(filePointUrl))
                                {
                                    break;
                                }
                            }

                            // This is written even when the search found nothing. A blank value
                            // makes the next activation search again.
                            farm.Properties[Constants.ConfigurationPropertyKeys.FilePointLibraryWeb] = filePointUrl;
                            farm.Update();
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown. They surface only through the empty-URL
                // check below.
                LoggingService.Instance.LogUnexpected("Error activating actions feature: " + e);
            }
            finally
            {
                SPSecurity.CatchAccessDeniedException = originalCatchAccessDeniedExceptionValue;
            }

            // If feature was not found, throw an exception which cannot be ignored (the administrator needs to know of this error...).
            if (string.IsNullOrWhiteSpace(filePointUrl))
            {
                LoggingService.Instance.LogHigh("ls:FilePoint feature not found in farm.");
                // The localized message is a format string whose single argument is the feature
                // title joined to the feature ID by " / ".
                throw new Exception(string.Format(LocalizationService.Instance.GetLocalizedString("Feature_FilePoint_Actions_Error_NoFilePointWebs"), LocalizationService.Instance.GetLocalizedString("Feature_FilePoint_Title") + " / " + Constants.TalviNiaFeatureId));
            }
        }
    }
}

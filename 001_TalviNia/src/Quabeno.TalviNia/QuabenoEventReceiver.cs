using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Quabeno.TalviNia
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
    [Guid("36708997-98ba-4566-82e7-e2e4bd0c7e81")]
    public class QuabenoEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Applies the application content to the local server after the feature is installed.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            // Applies the application content only to the server this runs on; other servers in
            // the farm are not touched by this call.
            SPFarm.Local.Services.GetValue<SPWebService>().ApplyApplicationContentToLocalServer();
        }

        /// <summary>
        /// Executes the activate.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                LoggingService.Instance.LogHigh("Executing feature activation of Quabeno.TalviNia");
                // Parent is cast to SPWeb, so the feature must be web-scoped; any other scope
                // throws InvalidCastException, which is logged below and rethrown.
                ProvisioningService.ProvisionAllLists((SPWeb)properties.Feature.Parent);
                LoggingService.Instance.LogHigh("Feature activation of Quabeno.TalviNia completed");
            }
            catch (Exception e)
            {
                LoggingService.Instance.LogUnexpected("Unexpected exception while executing feature activation of Quabeno.TalviNia: " + e);
                // Rethrowing makes SharePoint report activation as failed instead of leaving a
                // half-provisioned web marked active.
                throw;
            }
        }

        /// <summary>
        /// Upgrades the feature by provisioning the lists, ensuring the calculated column formulas and the validity of the folder names.
        /// </summary>
        /// <param name="properties">SPFeatureReceiverProperties properties object.</param>
        /// <param name="upgradeActionName">SPFeatureReceiverProperties upgradeActionName parameter.</param>
        /// <param name="parameters">SPFeatureReceiverProperties parameters collection.</param>
        public override void FeatureUpgrading(SPFeatureReceiverProperties properties, string upgradeActionName, IDictionary<string, string> parameters)
        {
            try
            {
                SPWeb web = (SPWeb)properties.Feature.Parent;

                LoggingService.Instance.LogMedium(string.Format("Upgrading feature '{0}' in web '{1}'...", properties.Feature.Definition.DisplayName, web.Url));

                // Lists are provisioned first so that the formula and folder-name steps find every
                // list they work on, including ones this upgrade adds.
                ProvisioningService.ProvisionAllLists(web);
                ProvisioningService.EnsureListCalculatedColumnFormulas(web);
                UpgradeService.EnsureValidFolderNames(web);

                LoggingService.Instance.LogMedium(string.Format("Feature '{0}' upgrade in web '{1}' completed.", properties.Feature.Definition.DisplayName, web.Url));
            }
            catch (Exception ex)
            {
                LoggingService.Instance.LogUnexpected(string.Format("Unexpected exception during FeatureUpgrading for feature '{0}':   {1}", properties.Feature.Definition.DisplayName, ex.ToString()));
                // Rethrown so the upgrade is reported as failed.
                throw;
            }

            // Reached only when all three steps succeeded, because the catch always rethrows.
            base.FeatureUpgrading(properties, upgradeActionName, parameters);
        }
    }
}

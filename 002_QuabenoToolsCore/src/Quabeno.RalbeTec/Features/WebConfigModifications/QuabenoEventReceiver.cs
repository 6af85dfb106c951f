namespace Quabeno.RalbeTec.Features.WebConfigModifications
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using Quabeno.RalbeTec.NavigationProviders;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Security;

    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("1512b0eb-dfbb-421d-b0c4-0e02f04876b5")]
    public class QuabenoEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Called after the feature is activated.
        /// </summary>
        /// <param name="properties">An object that represents the properties of the event that triggered the feature <see cref="T:Microsoft.SharePoint.SPFeatureReceiverEventArgs" />.</param>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Clean web config from old stuff
            this.RemoveExistingModifications();

            // Create hardcoded provider entry
            SPWebService contentService = SPWebService.ContentService;
            // The assembly-qualified name includes the assembly version, so each new build can
            // yield a different entry. RemoveExistingModifications runs first so that older
            // entries owned by this receiver are dropped before this one is added.
            string providerType = typeof(TopNavigationProvider).AssemblyQualifiedName;
            // EnsureChildNode uses Name as an XPath to find an existing node. It must match the
            // attributes written by Value, or every apply appends another copy. Owner is the key
            // RemoveExistingModifications matches on, so renaming or moving this class leaves
            // earlier entries behind.
            SPWebConfigModification providerAdd = new SPWebConfigModification
            {
                Path = @"configuration/system.web/siteMap/providers",
                Name = @"add[@name='QuabenoRalbeTecTopNavigationProvider'][@type='" + providerType + "']",
                Sequence = 0,
                Owner = typeof(QuabenoEventReceiver).FullName,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value =
                    @"<add name='QuabenoRalbeTecTopNavigationProvider' type='" + providerType + @"' />"
            };

            // Add only changes the in-memory collection. Update persists it to the farm, and
            // ApplyWebConfigModifications writes it into the web.config files.
            contentService.WebConfigModifications.Add(providerAdd);
            contentService.Update();
            contentService.ApplyWebConfigModifications();
        }

        /// <summary>
        /// Called before the feature is deactivated.
        /// </summary>
        /// <param name="properties">An object that represents the properties of the event that triggered the feature <see cref="T:Microsoft.SharePoint.SPFeatureReceiverEventArgs" />.</param>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // Kick web config mods
            this.RemoveExistingModifications();
        }

        /// <summary>
        /// Removes every web.config modification whose Owner equals this receiver's full type name,
        /// ignoring case. Entries with a null Owner are skipped.
        /// </summary>
        private void RemoveExistingModifications()
        {
            SPWebService contentService = SPWebService.ContentService;
            string ownerName = typeof(QuabenoEventReceiver).FullName;
            var configmods = contentService.WebConfigModifications;
            // ToArray takes a snapshot, because removing items while enumerating the live
            // collection would invalidate the enumerator.
            foreach (var modification in configmods.Where(n => n.Owner != null && n.Owner.Equals(ownerName, StringComparison.InvariantCultureIgnoreCase)).ToArray())
            {
                configmods.Remove(modification);
            }

            // Persist the removals before applying, so the web.config files are rewritten without
            // the removed entries.
            contentService.Update();
            contentService.ApplyWebConfigModifications();
        }
    }
}

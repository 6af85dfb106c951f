/*
 * Timer job that finds every web where the product feature is active, across all content web
 * applications, and runs the expired-share cleanup on each. GetFilePointWebs lazily yields these
 * webs, and Execute processes them one at a time inside a single try block.
 */
using Quabeno.TalviNia.Services;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;

namespace Quabeno.TalviNia.TimerJobs
{
    public class MaintenanceJob : SPJobDefinition
    {
        public const string JobName = "QuabenoTalviNiaMaintenanceJob";

        /// <summary>
        /// SharePoint needs this parameterless constructor to rehydrate the persisted job
        /// definition.
        /// </summary>
        public MaintenanceJob() : base() { }

        /// <summary>
        /// The Job lock type means a single server runs each scheduled instance.
        /// </summary>
        public MaintenanceJob(SPService service)
            : base(JobName, service, null, SPJobLockType.Job)
        {
            this.Title = MaintenanceJob.JobName;
        }

        public override string DisplayName { get { return LocalizationService.Instance.GetLocalizedString("TimerJobs_Maintenance_Title"); } }
        public override string Description { get { return LocalizationService.Instance.GetLocalizedString("TimerJobs_Maintenance_Description"); } }

        /// <summary>
        /// The catch wraps the whole loop, so an exception on one web is logged and the remaining
        /// webs wait until the next run.
        /// </summary>
        public override void Execute(Guid targetInstanceId)
        {
            try
            {
                LoggingService.Instance.LogHigh("Maintenance started");

                foreach (var filePointWeb in GetFilePointWebs())
                {
                    // Disposes the web's site collection once that web has been processed.
                    using (filePointWeb.Site)
                    {
                        LoggingService.Instance.LogMedium("Maintenance started on web " + filePointWeb.ServerRelativeUrl.TrimEnd('/'));

                        FolderService.DisableExpiredShares(filePointWeb);
                    
                        LoggingService.Instance.LogMedium("Maintenance completed on web " + filePointWeb.ServerRelativeUrl.TrimEnd('/'));
                    }
                }

                LoggingService.Instance.LogHigh("Maintenance completed");
            }
            catch (Exception exc)
            {
                LoggingService.Instance.LogUnexpected("Maintenance caused an unexpected exception: " + exc.ToString());
            }
        }

        private IEnumerable<SPWeb> GetFilePointWebs()
        {
            foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications)
            {
                // A web application for which the query returns null is skipped.
                var features = webApplication.QueryFeatures(Constants.TalviNiaFeatureId);
                if (features == null)
                    continue;

                foreach (SPFeature feature in features)
                {
                    yield return feature.Parent as SPWeb;
                }
            }
        }
    }
}

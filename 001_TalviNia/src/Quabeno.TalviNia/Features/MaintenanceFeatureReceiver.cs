using System;
using System.Runtime.InteropServices;

namespace Quabeno.TalviNia.Features
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    using Quabeno.TalviNia.Services;
    using Quabeno.TalviNia.TimerJobs;

    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>
    [Guid("c15aab10-b2b8-46c9-8ef1-321d66eaf346")]
    public class MaintenanceFeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Activates the feature.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                // The job is registered on the farm timer service. Errors are logged and rethrown,
                // so activation fails rather than leaving the feature active without its job.
                this.AddJobDefinition(this.GetParentService(), "QuabenoTalviNiaMaintenanceJob");
            }
            catch (Exception e)
            {
                LoggingService.Instance.LogUnexpected("Error activating maintenance feature: " + e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Deactivates the feature.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                this.DeleteJobDefinition(this.GetParentService(), "QuabenoTalviNiaMaintenanceJob");
            }
            catch (Exception e)
            {
                // Errors here are logged and swallowed, so a missing or undeletable job never
                // blocks deactivation.
                LoggingService.Instance.LogUnexpected("Error deactivating maintenance feature: " + e);
            }
        }

        /// <summary>
        /// Deletes the job definition.
        /// </summary>
        /// <param name="service">The SPService</param>
        /// <param name="jobName">The job name.</param>
        private void DeleteJobDefinition(SPService service, string jobName)
        {
            // Only the first definition with a matching name is deleted. If none matches, nothing
            // happens.
            foreach (SPJobDefinition job in service.JobDefinitions)
            {
                if (job.Name == jobName)
                {
                    job.Delete();
                    return;
                }
            }
        }

        /// <summary>
        /// Adds the job definition.
        /// </summary>
        /// <param name="service">The SPService</param>
        /// <param name="jobName">The job name.</param>
        private void AddJobDefinition(SPService service, string jobName)
        {
            // An existing definition of this name is removed first, so activating again replaces
            // the job instead of adding a second one.
            this.DeleteJobDefinition(service, "QuabenoTalviNiaMaintenanceJob");

            // With a window of minute 0 to 59, the timer service may start the job at any minute
            // within each hour.
            SPHourlySchedule schedule = new SPHourlySchedule();
            schedule.BeginMinute = 0;
            schedule.EndMinute = 59;

            MaintenanceJob newJob = new MaintenanceJob(service) { Schedule = schedule };
            newJob.Update();
        }

        /// <summary>
        /// Gets the SPService with update permissions.
        /// </summary>
        /// <returns>The SPService with update permissions.</returns>
        private SPService GetParentService()
        {
            // Job definitions attached to the local timer service are farm-scoped.
            return SPFarm.Local.TimerService;
        }
    }
}

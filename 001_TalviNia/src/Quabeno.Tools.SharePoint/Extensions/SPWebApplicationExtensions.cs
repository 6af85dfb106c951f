namespace Quabeno.Tools.SharePoint.Extensions
{
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Adds additional helper methods for the <see cref="SPWebApplication"/> class.
    /// </summary>
    internal static class SPWebApplicationExtensions
    {
        /// <summary>
        /// Deletes a <see cref="SPJobDefinition"/> with the specified name from the specified <see cref="SPWebApplication"/>.
        /// </summary>
        /// <param name="webApp">The <see cref="SPWebApplication"/> from which to delete the timer job.</param>
        /// <param name="jobName">The name of the timer job.</param>
        public static void DeleteTimerJobDefinition(this SPWebApplication webApp, string jobName)
        {
            // Names are compared ordinally and case-sensitively; no match leaves the web
            // application unchanged.
            foreach (SPJobDefinition job in webApp.JobDefinitions)
            {
                if (job.Name == jobName)
                {
                    job.Delete();
                    // Stops after the first deletion, so later jobs with the same name remain.
                    break;
                }
            }
        }
    }
}

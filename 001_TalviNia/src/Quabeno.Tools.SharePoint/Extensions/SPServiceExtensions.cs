namespace Quabeno.Tools.SharePoint.Extensions
{
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Adds additional helper methods for the <see cref="SPService"/> class.
    /// </summary>
    internal static class SPServiceExtensions
    {
        /// <summary>
        /// Deletes a <see cref="SPJobDefinition"/> with the specified name from the specified <see cref="SPService"/>.
        /// </summary>
        /// <param name="service">The <see cref="SPService"/> from which to delete the timer job.</param>
        /// <param name="jobName">The name of the timer job.</param>
        public static void DeleteTimerJobDefinition(this SPService service, string jobName)
        {
            // Name comparison is ordinal and case-sensitive; when nothing matches, nothing
            // happens.
            foreach (SPJobDefinition job in service.JobDefinitions)
            {
                if (job.Name == jobName)
                {
                    job.Delete();
                    // Only the first job with the name is deleted, and the collection is not
                    // enumerated further after the delete.
                    break;
                }
            }
        }
    }
}

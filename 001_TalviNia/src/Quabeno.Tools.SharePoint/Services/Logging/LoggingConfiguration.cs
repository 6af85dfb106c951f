/*
 * Groups the logging areas a logging service registers. The first area passed becomes the default
 * that the service's shorter Log overloads use, and CreateDiagnosticsAreas converts every area
 * into SharePoint form.
 */
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabeno.Tools.SharePoint.Services.Logging
{
    [Serializable]
    public class LoggingConfiguration
    {
        public LoggingConfiguration() 
        { }

        public LoggingConfiguration(params LoggingArea[] areas)
        {
            if (areas != null && areas.Length > 0)
            {
                Areas = areas;
                DefaultArea = areas.First();
            }
        }

        public IEnumerable<LoggingArea> Areas { get; set; }
        public LoggingArea DefaultArea { get; set; }

        /// <summary>
        /// Returns an empty list when Areas is null. Any area or category without a name makes this
        /// throw InvalidOperationException.
        /// </summary>
        public IEnumerable<SPDiagnosticsArea> CreateDiagnosticsAreas()
        {
            List<SPDiagnosticsArea> diagnosticsAreas = new List<SPDiagnosticsArea>();

            if (Areas != null)
                diagnosticsAreas.AddRange(Areas.Select((a) => a.CreateDiagnosticsArea()));

            return diagnosticsAreas;
        }
    }
}

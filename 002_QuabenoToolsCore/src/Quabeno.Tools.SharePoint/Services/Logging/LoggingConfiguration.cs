/*
 * Holds the logging areas and the one used as default, and turns the areas into SharePoint
 * diagnostics areas on request.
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
        {
        }

        public LoggingConfiguration(params LoggingArea[] areas)
        {
            if (areas != null && areas.Length > 0)
            {
                Areas = areas;
                // The first area passed becomes the default: new LoggingConfiguration(a, b) sets
                // DefaultArea to a, while null or no arguments leave both properties null.
                DefaultArea = areas[0];
            }
        }

        /// <summary>
        /// Die zu erstellenden Bereiche
        /// </summary>
        public IEnumerable<LoggingArea> Areas { get; set; }

        /// <summary>
        /// Der zum Einsatz bei der vereinfachten Protokollierung standardmäßig zu nehmende Protokollierungsbereich
        /// </summary>
        public LoggingArea DefaultArea { get; set; }

        public IEnumerable<SPDiagnosticsArea> CreateDiagnosticsAreas()
        {
            var result = new List<SPDiagnosticsArea>();
            if (Areas != null)
            {
                // AddRange runs the projection at once; with Areas null, the result is an empty
                // list.
                result.AddRange(Areas.Select(a => a.CreateDiagnosticsArea()));
            }

            return result;
        }
    }
}

/*
 * Describes one named diagnostics area and its categories as plain serializable data, and turns it
 * into an SPDiagnosticsArea on demand.
 */
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabeno.Tools.SharePoint.Services.Logging
{
    [Serializable]
    public class LoggingArea
    {
        public LoggingArea()
            : this(string.Empty, new LoggingCategory[] { })
        { }

        /// <summary>
        /// The first category becomes DefaultCategory. With no categories, both Categories and
        /// DefaultCategory stay null, and the logging service's two-argument Log then writes
        /// nothing.
        /// </summary>
        public LoggingArea(string name, params LoggingCategory[] categories)
        {
            Name = name;
            if (categories != null && categories.Length > 0)
            {
                Categories = categories;
                DefaultCategory = categories.First();
            }
        }

        public string Name { get; set; }
        public IEnumerable<LoggingCategory> Categories { get; set; }
        public LoggingCategory DefaultCategory { get; set; }

        public SPDiagnosticsArea CreateDiagnosticsArea()
        {
            List<SPDiagnosticsCategory> categories = new List<SPDiagnosticsCategory>();

            if (Categories != null)
                categories.AddRange(Categories.Select((c) => c.CreateDiagnosticsCategory()));

            // The name check comes after the categories are converted, so an unnamed category
            // throws before this area's own name is checked. A null Categories gives an area with
            // an empty category list.
            if (string.IsNullOrEmpty(Name))
                throw new InvalidOperationException("The logging area doesn't have a valid name");

            return new SPDiagnosticsArea(Name, categories);
        }
    }
}

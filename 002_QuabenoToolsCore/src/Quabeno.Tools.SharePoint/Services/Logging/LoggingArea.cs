using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Quabeno.Tools.SharePoint.Services.Logging
{
    /// <summary>
    /// Container class that defines an logging area with all its categories
    /// </summary>
    [Serializable]
    public class LoggingArea
    {
        /// <summary>
        /// Creates an unnamed area without categories; Name has to be set before
        /// CreateDiagnosticsArea is called.
        /// </summary>
        public LoggingArea()
            : this(string.Empty, new LoggingCategory[0])
        {
        }

        /// <summary>
        /// Constructor for a logging area
        /// </summary>
        /// <param name="name">The name of the logging area</param>
        /// <param name="categories">The categories to be used in the logging area</param>
        public LoggingArea(string name, params LoggingCategory[] categories)
        {
            Name = name;

            // For a null or empty list, Categories and DefaultCategory stay null.
            if (categories != null && categories.Length > 0)
            {
                Categories = categories;
                // The first category given becomes the default.
                DefaultCategory = categories[0];
            }
        }

        /// <summary>
        /// The name of the logging area
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Contains the categories that belong to the logging area
        /// </summary>
        public IEnumerable<LoggingCategory> Categories { get; set; }

        /// <summary>
        /// The default category to use when a trace call is done, but no category is specified
        /// </summary>
        public LoggingCategory DefaultCategory { get; set; }

        /// <summary>
        /// Creates an SPDiagnosticsArea object
        /// </summary>
        /// <returns>A defined logging area</returns>
        public SPDiagnosticsArea CreateDiagnosticsArea()
        {
            List<SPDiagnosticsCategory> cats = new List<SPDiagnosticsCategory>();

            if (this.Categories != null)
            {
                // Categories are converted before the name check, so an unnamed category throws
                // before a missing area name is reported.
                cats.AddRange(this.Categories.Select(c => c.CreateDiagnosticsCategory()));
            }

            // An area is never created with an empty name.
            if (string.IsNullOrEmpty(this.Name))
            {
                throw new InvalidOperationException("The logging area doesn't have a valid name");
            }

            return new SPDiagnosticsArea(Name, cats);
        }
    }
}

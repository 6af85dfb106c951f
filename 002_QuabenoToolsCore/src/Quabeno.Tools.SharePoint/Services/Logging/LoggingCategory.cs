using System;
using Microsoft.SharePoint.Administration;

namespace Quabeno.Tools.SharePoint.Services.Logging
{
    /// <summary>
    /// Container class that defines a logging category with its default trace and event severity
    /// </summary>
    [Serializable]
    public class LoggingCategory
    {
        /// <summary>The default trace severity for all categories</summary>
        public const TraceSeverity DefaultTraceServerity = TraceSeverity.Medium;

        /// <summary>The default event severity for all categories</summary>
        public const EventSeverity DefaultEventSeverity = EventSeverity.Information;

        /// <summary>
        /// Both shorter constructors use the same severities as DefaultTraceServerity and
        /// DefaultEventSeverity.
        /// </summary>
        public LoggingCategory() : this(string.Empty, TraceSeverity.Medium, EventSeverity.Information) { }
        public LoggingCategory(string name) : this(name, TraceSeverity.Medium, EventSeverity.Information) { }

        /// <summary>
        /// Constructor for a logging category
        /// </summary>
        /// <param name="name">The name of the logging category</param>
        /// <param name="traceSeverity">The trace severity</param>
        /// <param name="eventSeverity">The event severity</param>
        public LoggingCategory(string name, TraceSeverity traceSeverity, EventSeverity eventSeverity)
        {
            Name = name;
            TraceSeverity = traceSeverity;
            EventSeverity = eventSeverity;
        }

        /// <summary>
        /// The name of the logging category
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The category trace severity 
        /// </summary>
        public TraceSeverity TraceSeverity { get; set; }

        /// <summary>
        /// The category event severity
        /// </summary>
        public EventSeverity EventSeverity { get; set; }

        /// <summary>
        /// Creates an SPDiagnosticsCategory object
        /// </summary>
        /// <returns>A defined logging category</returns>
        public SPDiagnosticsCategory CreateDiagnosticsCategory()
        {
            // Name is checked only when the SharePoint category is built, not in the constructor
            // or the setter. This lets an unnamed category exist until then.
            if (string.IsNullOrEmpty(this.Name))
            {
                throw new InvalidOperationException("The logging category doesn't have a valid name");
            }
            return new SPDiagnosticsCategory(this.Name, this.TraceSeverity, this.EventSeverity);
        }
    }
}

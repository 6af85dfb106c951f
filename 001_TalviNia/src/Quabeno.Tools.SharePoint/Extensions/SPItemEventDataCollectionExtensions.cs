using System;
using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Extensions
{
    internal static class SPItemEventDataCollectionExtensions
    {
        /// <summary>
        /// Gets the value as a string for the specified collection item, replacing any field name identifiers as required.
        /// </summary>
        /// <param name="collection">This collection.</param>
        /// <param name="identifier">A Field name or internal name identifier in a string format..</param>
        /// <returns>The collection item as a string.</returns>
        /// <remarks>
        /// This extension method performs a workaround for what seems to be a bug in the SharePoint event framework.
        /// The framework has a problem with replacing certain characters in the property/field name with its required "_x****_" representation.
        /// For example, when retrieving a list item event, the id="<i>Department_x0020_Name</i>" parameter in the
        /// <i>SPListItemEventType.BeforeProperties</i> or <i>SPListItemEventType.AfterProperties</i> XML data
        /// is in an invalid format, as it is expected to be id="<i>Department Name</i>". This results in an exception thrown when
        /// attempting to access any collection item with that parameter, so the workaround handles this first.
        /// </remarks>
        public static string GetValueAsString(this SPItemEventDataCollection collection, string identifier)
        {
            // Only the encoded space "_x0020_" is decoded here, and any other "_x****_" sequence
            // passes through unchanged. A null identifier throws at this call.
            var fixedIdentifier = identifier.Replace("_x0020_", " ");
            // Convert.ToString turns a missing (null) value into an empty string instead of null.
            return Convert.ToString(collection[fixedIdentifier]);
        }
    }
}

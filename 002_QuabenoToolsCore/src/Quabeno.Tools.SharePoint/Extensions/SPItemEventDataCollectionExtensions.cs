using System;
using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Extensions
{
    internal static class SPItemEventDataCollectionExtensions
    {
        public static string GetValueAsString(this SPItemEventDataCollection collection, string identifier)
        {
            // encoded space token in the identifier is turned back into a space
            var key = identifier.Replace("_x0020_", " ");

            // Convert.ToString turns a null value into an empty string, so this never returns
            // null.
            return Convert.ToString(collection[key]);
        }
    }
}

/*
 * Finds a content type in a collection by exact, case-sensitive name, returning the first match or
 * null when none matches.
 */
using System.Linq;

using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Extensions
{
    internal static class SPContentTypeCollectionExtensions
    {
        public static SPContentType GetByName(this SPContentTypeCollection collection, string name)
        {
            return collection.Cast<SPContentType>().Where(ct => ct.Name == name).FirstOrDefault();
        }
    }
}

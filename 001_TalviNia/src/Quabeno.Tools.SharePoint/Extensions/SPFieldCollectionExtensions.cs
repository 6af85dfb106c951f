/*
 * Walks a field collection and re-points every lookup field's LookupList property to a list ID.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;

namespace Quabeno.Tools.SharePoint.Extensions
{
	internal static class SPFieldCollectionExtensions
	{
		public static void EnsureListIdAsLookupListProperty(this SPFieldCollection fields, bool pushChangesToLists)
		{
			// The lookup fields are copied to a list first, so each field is updated while a
			// snapshot is enumerated rather than the live collection.
			foreach (var lookupField in fields.Cast<SPField>().Where(f => f.Type == SPFieldType.Lookup).Cast<SPFieldLookup>().ToList())
			{
				lookupField.EnsureListIdAsLookupListProperty(fields.Web, pushChangesToLists);
			}
		}
	}
}

/*
 * Looks up a content type's field link by internal name or by ID, returning null instead of
 * throwing when it is absent.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Quabeno.Tools.Core.Extensions;

namespace Quabeno.Tools.SharePoint.Extensions
{
	internal static class SPContentTypeExtensions
	{
		public static SPFieldLink GetFieldLinkSafe(this SPContentType ctype, string internalName)
		{
			return ctype.FieldLinks.Cast<SPFieldLink>().Where(f => f.Name == internalName).FirstOrDefault();
		}

		public static SPFieldLink GetFieldLinkSafe(this SPContentType ctype, Guid id)
		{
			return ctype.FieldLinks.Cast<SPFieldLink>().Where(f => f.Id.Equals(id)).FirstOrDefault();
		}

		public static SPFieldLink GetFieldLinkSafe(this SPContentType ctype, Guid fieldGuid, string internalName)
		{
			// The ID wins when set; the name is used only for Guid.Empty, e.g. empty ID with
			// "Title" searches by name, and a blank name then gives null.
			if (fieldGuid != Guid.Empty)
			{
				return ctype.GetFieldLinkSafe(fieldGuid);
			}
			else if (!StringExtensions.IsNullOrWhitespace(internalName))
			{
				return ctype.GetFieldLinkSafe(internalName);
			}
			return null;
		}
	}
}

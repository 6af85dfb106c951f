using System;
using System.Reflection;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;

namespace Quabeno.Tools.SharePoint.Extensions
{
	internal static class SPFieldLookupExtensions
	{
		/// <summary>
		/// Rewrites LookupList from a web-relative URL to the target list's ID.
		/// </summary>
		public static void EnsureListIdAsLookupListProperty(this SPFieldLookup lookupField, SPWeb parentWeb, bool pushChangesToLists)
		{
			var targetList = lookupField.LookupList;

			// Process only field in the current web
			if (String.IsNullOrEmpty(targetList)
				|| targetList == "Self" || targetList == "UserInfo" || targetList == "AppPrincipals")
			{
				return;
			}

			// A value that already parses as a GUID needs no change.
			if (Guid.TryParse(targetList, out var listOrSiteId))
				return;

			if (!String.IsNullOrWhiteSpace(targetList) && targetList.ToLower().StartsWith("$resources"))
				targetList = SPUtility.GetLocalizedString(targetList, null, parentWeb.Language);

			// A value that still starts with the $Resources token after localization did not
			// resolve.
			if (targetList.ToLower().StartsWith("$resources"))
				throw new InvalidOperationException("Failed to resolve list URL resource " + targetList);

			using (var lookupWeb = parentWeb.Site.OpenWeb(lookupField.LookupWebId))
			{
				try
				{
					var targetListObj = lookupWeb.GetListByWebRelativeUrl(targetList);
					lookupField.UpdateLookupListProperty(targetListObj, pushChangesToLists);
				}
				catch (Exception ex)
				{
					throw new InvalidOperationException("Failed to link lookup field \"" + lookupField.InternalName + "\"property to list " + targetList + ": " + ex, ex);
				}
			}
		}

		/// <summary>
		/// Updates lookup field <see cref="SPFieldLookup.LookupList"/> property with the provided lookup list ID.
		/// </summary>
		/// <param name="lookupField">The lookup field.</param>
		/// <param name="lookupList">The lookup list.</param>
		/// <param name="pushChangesToLists">if set to <c>true</c> [push changes to lists].</param>
		public static void UpdateLookupListProperty(this SPFieldLookup lookupField, SPList lookupList, bool pushChangesToLists)
		{
			lookupField.UpdateLookupListProperty(lookupList.ID, pushChangesToLists);
		}

		/// <summary>
		/// Updates lookup field <see cref="SPFieldLookup.LookupList"/> property with the provided lookup list id.
		/// </summary>
		/// <param name="lookupField">The lookup field.</param>
		/// <param name="lookupListId">The lookup list id.</param>
		/// <param name="pushChangesToLists">if set to <c>true</c> [push changes to lists].</param>
		public static void UpdateLookupListProperty(this SPFieldLookup lookupField, Guid lookupListId,
			bool pushChangesToLists)
		{
			// Writes the "List" attribute through the non-public SetFieldAttributeValue. The "B"
			// format writes the ID in braces with hyphens.
			lookupField.GetType().GetMethod("SetFieldAttributeValue", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(lookupField, new object[] { "List", lookupListId.ToString("B") });
			// With pushChangesToLists, Update also applies the change to the list-level copies of
			// the field.
			lookupField.Update(pushChangesToLists);
		}
	}
}

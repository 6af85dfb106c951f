/*
 * Manages the folders that represent shares in the TalviNiaShares list, along with the per-share
 * SharePoint groups and permission levels that guard them. Folders are located either by a
 * Guid-named path or by name, and are created under the list root. EnsureShareGroupsAndPermissions
 * gives each share folder an owner group and a member group, named with the folder Guid, and
 * breaks the folder's permission inheritance. CheckShareStatus derives a status from the entity's
 * time limit and remaining use count, and can persist it through ChangeShareStatus.
 * DisableExpiredShares walks every share entity: CheckAndDeleteShare removes invalid, overdue or
 * untitled shares, owners of expired shares are notified, and localized share groups that match no
 * remaining folder name are deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using Constants = Quabeno.TalviNia.Constants;
using Microsoft.SharePoint;
using Quabeno.TalviNia.Data;
using Quabeno.TalviNia.Extensions;
using Quabeno.Tools.SharePoint.Extensions;
using Quabeno.Tools.Core;
using Quabeno.Tools.Core.Extensions;
using Quabeno.Tools.SharePoint.Services.Licensing;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;

namespace Quabeno.TalviNia.Services
{
    /// <summary>
    /// Service for interacting with share folders
    /// </summary>
    public static class FolderService
    {
        /// <summary>
        /// Runs elevated, so the folder can be removed regardless of the caller's rights. The
        /// share's groups are removed before the folder itself is deleted. Nothing happens for
        /// Guid.Empty or a folder that does not exist.
        /// </summary>
        public static void DeleteFolder(SPWeb web, Guid folderId)
        {
            web.RunAsElevatedUnsafeUpdate((elvSite, elvWeb) =>
            {
                var folder = GetFolder(elvWeb, folderId);
                if (folder != null && folder.Exists)
                {
                    RemoveGroupsOfShare(web, folderId);
                    folder.Delete();
                }
            });
        }

        /// <summary>
        /// Returns true when the share was removed in one of three ways: its folder is marked
        /// invalid, its folder's deletion date has been reached, or the entity has a blank title.
        /// Returns false for a null entity and for every other share, so the caller can treat the
        /// share as still live.
        /// </summary>
        public static bool CheckAndDeleteShare(SPWeb web, ShareEntity entity)
        {            
            if (entity != null)
            {
                var folder = entity.GetAssignedFolder(web);
                if (folder != null && folder.Exists)
                {
                    // The deletion checks run only when the folder carries the validity property;
                    // a folder without it falls straight through to the title check.
                    if (folder.Properties.ContainsKey(Constants.FolderPropertyKeys.FolderIsValid))
                    {
                        // A folder flagged invalid is deleted outright rather than recycled. This
                        // happens before any status or configuration is read.
                        if (!Convert.ToBoolean(folder.Properties[Constants.FolderPropertyKeys.FolderIsValid]))
                        {
                            folder.Delete();
                            return true;
                        }

                        // The status is read without persisting it, so this check never changes
                        // the stored Active or Expired flags.
                        var status = CheckShareStatus(web, entity, false);
                        var config = ConfigurationService.LoadConfiguration(web);

                        var deletionDate = CalculateDeletionDate(status, config, entity);
                        if (deletionDate.HasValue)
                            if (deletionDate.Value.Date <= DateTime.UtcNow.Date)
                            {
                                // An overdue folder goes to the recycle bin instead of being
                                // deleted outright, unlike the invalid-folder case above.
                                folder.Recycle();
                                return true;
                            }
                    }
                }
                // An untitled entity is removed from the repository together with its groups. This
                // runs even when no folder exists for it.
                if (string.IsNullOrWhiteSpace(entity.Title))
                {
                    RemoveGroupsOfShare(web, entity.GetFolderId());
                    var repo = RepositoryService.CreateShareRepository(web);
                    repo?.Delete(entity.ItemId);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null unless the entity has a time limit, the configuration sets
        /// DeleteAfterExpired, and the status is Expired. Example: a time limit plus
        /// DeleteAfterExpired of 30 gives a date 30 days after the limit. The entity is
        /// dereferenced without a null check.
        /// </summary>
        public static DateTime? CalculateDeletionDate(SharingStatus status, Configuration config, ShareEntity entity)
        {
            DateTime? result = null;

            if (entity.TimeLimit != null)
                if (config.DeleteAfterExpired != null && status == SharingStatus.Expired)
                    result = entity.TimeLimit.Value.AddDays(config.DeleteAfterExpired.Value);

            return result;
        }

        /// <summary>
        /// First pass: every share entity is checked, and the folder name of each share that
        /// survives CheckAndDeleteShare is collected. Second pass: for each supported UI culture,
        /// site groups whose name contains a localized base title are found, and any that contain
        /// none of the collected names are removed. A null web or repository does nothing.
        /// </summary>
        public static void DisableExpiredShares(SPWeb web)
        {
            if (web != null)
            {
                var remainingShareNames = new List<string>();
                var repo = RepositoryService.CreateShareRepository(web);
                if (repo != null)
                {
                    foreach (var item in repo.GetEntities())
                    {
                        var notificationSent = false;
                        var sendResult = false;
                        // Only shares that were not removed take part in status handling and are
                        // kept in the list used for group cleanup.
                        if (!CheckAndDeleteShare(web, item))
                        {
                            remainingShareNames.Add(item.FolderName);
                            var status = CheckShareStatus(web, item, false);
                            // Statuses other than Active, Disabled and Invalid trigger a
                            // notification.
                            if (status != SharingStatus.Active
                                && status != SharingStatus.Disabled
                                && status != SharingStatus.Invalid)
                                if (item.Active || !item.Expired)
                                {
                                    notificationSent = true;
                                    sendResult = NotificationService.SendNotificationToOwner(web, item,
                                        NotificationTemplate.ShareLimitReached, new string[] { }, Constants.DefaultLanguages);

                                }                                                                               

                            // The stored flags are updated whenever a notification was attempted,
                            // even if sending it failed; the failure is only logged.
                            if (notificationSent)
                            {
                                if(status== SharingStatus.Expired)
                                ChangeShareStatus(web, item, false, true);
                                else if (status == SharingStatus.Disabled)
                                    ChangeShareStatus(web, item, false, false);
                                if (!sendResult)
                                    LoggingService.Instance.LogHigh(@"Error sending file expired notification mail");
                            }
                        }
                    }

                    // A separate SPSite and SPWeb are opened from the URL and disposed by the
                    // using blocks.
                    using (var site = new SPSite(web.Url))
                    {
                        using (var elvWeb = site.OpenWeb())
                        {
                            var changesNeeded = false;
                            // Group names are matched per supported UI culture, so groups created
                            // under any language's base title are found.
                            foreach (System.Globalization.CultureInfo ci in elvWeb.SupportedUICultures)
                            {
                                var membergroupName = LocalizationService.Instance.GetLocalizedString("Groups_Members_Base_Title", ci.LCID);
                                var ownersgroupName = LocalizationService.Instance.GetLocalizedString("Groups_Owners_Base_Title", ci.LCID);
                                // The matching groups are copied to an array before removal, so
                                // the site group collection is not enumerated while it is being
                                // changed.
                                var groupsToDelete = elvWeb.SiteGroups.Cast<SPGroup>()
                                    .Where(g => g.Name.Contains(membergroupName) || g.Name.Contains(ownersgroupName))
                                    .ToArray();
                                for (int i = 0; i < groupsToDelete.Length; i++)
                                {
                                    var group = groupsToDelete[i];
                                    if (!remainingShareNames.Any(gn => group.Name.Contains(gn)))
                                    {
                                        elvWeb.SiteGroups.RemoveByID(group.ID);
                                        changesNeeded = true;
                                    }
                                }
                            }
                            // The web is updated once, only if at least one group was removed.
                            if (changesNeeded)
                                elvWeb.Update();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs elevated and returns true only when the folder exists and both groups could be
        /// found after being ensured. Any exception is logged and yields false. The success flag is
        /// set inside the lambda, so a missing folder leaves it false.
        /// </summary>
        public static bool EnsureShareGroupsAndPermissions(SPWeb web, Guid folderHash, SPUser groupOwner, SPUser[] owners, SPUser[] members)
        {
            var success = false;
            try
            {
                web.RunAsElevatedUnsafeUpdate((elvsite, elvWeb) =>
                {
                    var folder = GetFolder(elvWeb, folderHash);
                    if (folder != null)
                    {
                        var entity = RepositoryService.GetEntityFromFolder(folder);
                        // Group names are the localized base title, a space, and the folder Guid.
                        // RemoveGroupsOfShare relies on this by matching groups on the Guid text.
                        var membergroupName = LocalizationService.Instance.GetLocalizedString("Groups_Members_Base_Title")
                                                + " "
                                                + folderHash;
                        var ownersgroupName = LocalizationService.Instance.GetLocalizedString("Groups_Owners_Base_Title")
                                              + " "
                                              + folderHash;

                        // The custom owner and member permission levels must exist before the role
                        // assignments below look them up by name.
                        EnsurePermissionLevels(elvWeb);

                        var siteGroups = elvWeb.SiteGroups.Cast<SPGroup>().ToList();

                        if (!siteGroups.Any(g => g.Name.Equals(ownersgroupName)))
                        {
                            // A missing group is created with groupOwner as both owner and default
                            // user, and the web is updated immediately after each addition.
                            elvWeb.SiteGroups.Add(ownersgroupName, groupOwner, groupOwner, LocalizationService.Instance.GetLocalizedString("Groups_Owners_Description"));
                            elvWeb.Update();
                        }

                        if (!siteGroups.Any(g => g.Name.Equals(membergroupName)))
                        {
                            elvWeb.SiteGroups.Add(membergroupName, groupOwner, groupOwner, LocalizationService.Instance.GetLocalizedString("Groups_Members_Description"));
                            elvWeb.Update();
                        }

                        // The groups are read again so that groups created just above are found.
                        siteGroups = elvWeb.SiteGroups.Cast<SPGroup>().ToList();

                        var ownerGroup = siteGroups.FirstOrDefault(g => g.Name.Equals(ownersgroupName));
                        if (ownerGroup != null)
                        {
                            // Membership is replaced rather than merged: every current user is
                            // removed first, then the given owners and the entity's owner are
                            // added.
                            ownerGroup.Users.Cast<SPUser>().ToList().ForEach(u => ownerGroup.RemoveUser(u));
                            owners.ToList().ForEach(og => ownerGroup.AddUser(og));
                            if (entity != null)
                            {
                                ownerGroup.AddUser(entity.GetOwner(elvWeb));
                            }
                            // These settings restrict membership visibility to group members and
                            // stop members from editing membership or requesting to join or leave.
                            ownerGroup.OnlyAllowMembersViewMembership = true;
                            ownerGroup.AllowMembersEditMembership = false;
                            ownerGroup.AllowRequestToJoinLeave = false;
                            ownerGroup.Update();
                        }

                        var memberGroup = siteGroups.FirstOrDefault(g => g.Name.Equals(membergroupName));
                        if (memberGroup != null)
                        {
                            memberGroup.Users.Cast<SPUser>().ToList().ForEach(u => memberGroup.RemoveUser(u));
                            members.ToList().ForEach(og => memberGroup.AddUser(og));
                            memberGroup.OnlyAllowMembersViewMembership = true;
                            memberGroup.AllowMembersEditMembership = false;
                            memberGroup.AllowRequestToJoinLeave = false;
                            memberGroup.Update();
                        }

                        if (ownerGroup != null
                            && memberGroup != null)
                        {
                            // Breaks inheritance without copying the parent's role assignments and
                            // clears unique permissions below the folder, so only the two share
                            // groups get explicit access here.
                            folder.Item.BreakRoleInheritance(false, true);

                            var ownerRoleName = LocalizationService.Instance.GetLocalizedString("Roles_Owners_Title");
                            var ownerRole = elvWeb.RoleDefinitions.Cast<SPRoleDefinition>()
                                .FirstOrDefault(ord => ord.Name.Equals(ownerRoleName));
                            var ownerRoleAssignment = new SPRoleAssignment(ownerGroup);
                            ownerRoleAssignment.RoleDefinitionBindings.Add(ownerRole);
                            folder.Item.RoleAssignments.Add(ownerRoleAssignment);

                            var memberRoleName = LocalizationService.Instance.GetLocalizedString("Roles_Members_Title");
                            var memberRole = elvWeb.RoleDefinitions.Cast<SPRoleDefinition>()
                                .FirstOrDefault(ord => ord.Name.Equals(memberRoleName));
                            var memberRoleAssignment = new SPRoleAssignment(memberGroup);
                            memberRoleAssignment.RoleDefinitionBindings.Add(memberRole);
                            folder.Item.RoleAssignments.Add(memberRoleAssignment);
                            // SystemUpdate with false saves the permission changes without
                            // creating a new item version.
                            folder.Item.SystemUpdate(false);
                        }
                        else
                        {
                            success = false;
                            // This return only leaves the lambda; success stays false and the
                            // method returns false.
                            return;
                        }
                        success = true;
                    }
                });
            }
            catch (Exception e)
            {
                LoggingService.Instance.LogUnexpected("Error setting permissions for share folder " + folderHash + ", with exception " + e);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// The expiry check comes before the use-limit check, so an expired share reports an
        /// expired status even when its limit is also used up. With disableShare set, the new state
        /// is persisted: expired shares get Active false and Expired true, exhausted shares get
        /// Active false and Expired false. Null yields Invalid.
        /// </summary>
        public static SharingStatus CheckShareStatus(SPWeb web, ShareEntity entity, bool disableShare)
        {
            if (entity == null)
                return SharingStatus.Invalid;
            if (entity.TimeLimit != null)
            {
                if (entity.IsExpired())
                {
                    if (disableShare)
                    {
                        ChangeShareStatus(web, entity, false, true);
                        return SharingStatus.ExpiredSendNotification;
                    }
                    
                    return SharingStatus.Expired;
                }
            }
            // A limit counts only when it is set and above Constants.Unlimited; the share is then
            // Disabled once the remaining count is zero or less.
            if (entity.Limit != null && entity.Limit > Constants.Unlimited && entity.GetLimitRemaining() <= 0)
            {
                if (disableShare)
                    ChangeShareStatus(web, entity, false, false);
                return SharingStatus.Disabled;
            }
            return SharingStatus.Active;
        }

        /// <summary>
        /// Returns null when the name is blank, when the TalviNiaShares list is missing, when the
        /// current user lacks AddListItems on it, or when an exception occurs (which is logged). An
        /// existing folder with that name is reused rather than duplicated.
        /// </summary>
        public static SPFolder CreateFolderInRoot(SPWeb filePointWeb, string folderName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(folderName))
                {
                    LoggingService.Instance.LogHigh(@"Failed to create folder in root, because of missing folder name - returning null");
                    return null;
                }
                var serverRelativeFolderUrl = string.Empty;
                var shareList = filePointWeb.TryGetList("TalviNiaShares");
                if (shareList != null && shareList.DoesUserHavePermissions(SPBasePermissions.AddListItems))
                {
                    var rootFolderFullUrl = string.Empty;
                    var listRootFolder = shareList.RootFolder;
                    
                    // The trailing slash is trimmed and one is appended, so a root URL with or
                    // without a trailing slash yields exactly one separator before the folder
                    // name.
                    rootFolderFullUrl = string.Concat(listRootFolder.ServerRelativeUrl.TrimEnd(new char[] { '/' }), "/");
                    var newFolderUrl = rootFolderFullUrl + folderName.Trim(new char[] { '/' });
                    var newFolder = filePointWeb.GetFolder(newFolderUrl);

                    if (newFolder == null || !newFolder.Exists)
                        listRootFolder.ExecuteUnsafeAction(f => { newFolder = f.SubFolders.Add(folderName); });
                    serverRelativeFolderUrl =  newFolder.Url;
                }
                else
                    return null;

                // The folder is fetched again by URL, so the returned object is a fresh lookup
                // rather than the one from the Add call.
                return filePointWeb.GetFolder(serverRelativeFolderUrl);
            }
            catch (Exception e)
            {
                LoggingService.Instance.LogUnexpected("Failed to create folder \"" + folderName + "\" in library root: " + e);
            }
            return null;
        }

        /// <summary>
        /// Builds the path from the web's server-relative URL, the TalviNiaShares list name and the
        /// Guid in its default hyphenated format. Guid.Empty and folders that do not exist both
        /// yield null.
        /// </summary>
        public static SPFolder GetFolder(SPWeb web, Guid folderId)
        {

            LoggingService.Instance.LogVerbose(typeof(FolderService).FullName + ".GetFolder");
            if (Guid.Empty != folderId)
            {
                var spFolder = web.GetFolder(string.Format("{0}/{1}/{2}", web.ServerRelativeUrl.TrimEnd(new char[] { '/' }), "TalviNiaShares", folderId.ToString()));
                if (spFolder != null && spFolder.Exists)
                    return spFolder;
            }
            return null;
        }

        /// <summary>
        /// Only direct children of the list root are searched. The name must match exactly, and the
        /// list's "forms" folder is skipped regardless of case. A blank name or a missing list
        /// yields null.
        /// </summary>
        public static SPFolder GetFolder(SPWeb web, string folderName)
        {
            if (!folderName.IsNullOrWhitespace())
            {
                var shares = web.TryGetList("TalviNiaShares");
                if (shares != null)
                {
                    foreach (SPFolder folder in shares.RootFolder.SubFolders)
                    {
                        if (folder.Name.ToLowerInvariant() != "forms" && folder.Name == folderName && folder.Exists)
                        {
                            return folder;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes every site group whose name contains the Guid text, which covers both share
        /// groups named in EnsureShareGroupsAndPermissions. Errors are logged and not rethrown.
        /// AllowUnsafeUpdates is restored to its earlier value in every case.
        /// </summary>
        public static void RemoveGroupsOfShare(SPWeb web, Guid folderHash)
        {
            LoggingService.Instance.LogVerbose(typeof(FolderService).FullName + ".RemoveGroupsOfShare");
            var previousAllowUnsafeUpdates = web.AllowUnsafeUpdates;
            try
            {
                web.AllowUnsafeUpdates = true;
                // The matches are copied to a list before removal, so the collection is not
                // modified while it is being filtered.
                var groupstoDelete = web.SiteGroups.Cast<SPGroup>().Where(g => g.Name.Contains(folderHash.ToString())).ToList();
                groupstoDelete.ForEach(g =>
                {
                    web.SiteGroups.RemoveByID(g.ID);
                });
                web.Update();
            }
            catch (Exception e)
            {
                LoggingService.Instance.LogUnexpected("Error deleting groups for share " + folderHash + ", with exception " + e);
            }
            finally
            {
                web.AllowUnsafeUpdates = previousAllowUnsafeUpdates;
            }
        }

        /// <summary>
        /// Creates the owner and member permission levels under their localized names when they are
        /// missing. The owner level is a copy of the built-in Administrator role definition. The
        /// member level grants only viewing, opening and adding of list items and pages.
        /// </summary>
        private static void EnsurePermissionLevels(SPWeb web)
        {
            LoggingService.Instance.LogVerbose(typeof(FolderService).FullName + ".EnsurePermissionLevels");
            var ownerRoleName = LocalizationService.Instance.GetLocalizedString("Roles_Owners_Title");
            var ownersPermissionLevel = web.RoleDefinitions.Cast<SPRoleDefinition>().FirstOrDefault(rd => rd.Name.Equals(ownerRoleName));
            if (ownersPermissionLevel == null)
            {
                ownersPermissionLevel = new SPRoleDefinition(web.RoleDefinitions.GetByType(SPRoleType.Administrator)) { Name = ownerRoleName, Description = ownerRoleName };
                web.RoleDefinitions.Add(ownersPermissionLevel);
                web.Update();
            }

            var memberRoleName = LocalizationService.Instance.GetLocalizedString("Roles_Members_Title");
            var membersPermissionLevel = web.RoleDefinitions.Cast<SPRoleDefinition>().FirstOrDefault(rd => rd.Name.Equals(memberRoleName));
            if (membersPermissionLevel == null)
            {
                membersPermissionLevel = new SPRoleDefinition { Name = memberRoleName, Description = memberRoleName, BasePermissions = SPBasePermissions.ViewListItems | SPBasePermissions.AddListItems | SPBasePermissions.OpenItems | SPBasePermissions.ViewFormPages | SPBasePermissions.Open | SPBasePermissions.ViewPages };
                web.RoleDefinitions.Add(membersPermissionLevel);
                web.Update();
            }
        }

        /// <summary>
        /// Writes the Active and Expired flags onto the entity and saves it through the share
        /// repository. Nothing is saved when the entity or the repository is null.
        /// </summary>
        private static void ChangeShareStatus(SPWeb web, ShareEntity entity, bool active, bool expired)
        {
            LoggingService.Instance.LogVerbose(typeof(FolderService).FullName + ".DisableShare");
            if (entity != null)
            {
                var rep = RepositoryService.CreateShareRepository(web);
                if (rep != null)
                {
                    entity.Active = active;
                    entity.Expired = expired;
                    rep.Update(entity);                    
                }
            }
        }
    }
}

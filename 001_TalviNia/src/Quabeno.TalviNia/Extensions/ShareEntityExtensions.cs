/*
 * Derives figures and display strings for a share from its limits and usage, locates its folder
 * and owner, and decides expiry and validity. The update helpers recompute usage from the folder
 * and save through a new share repository. They return silently when edit permission, the folder
 * or the repository is missing.
 */
using System;
using Microsoft.SharePoint;
using Quabeno.TalviNia.Data;
using System.Globalization;
using Quabeno.TalviNia.Extensions;
using Quabeno.TalviNia.Services;
using System.Linq;

namespace Quabeno.TalviNia.Extensions
{
    public static class ShareEntityExtensions
    {
        /// <summary>
        /// Integer division truncates, so 5,500,000 bytes gives 5. A null or negative limit gives
        /// Constants.Unlimited.
        /// </summary>
        public static long GetStorageLimitInMegaByte(this ShareEntity entity)
        {
            if (entity.StorageLimit.HasValue && entity.StorageLimit.Value >= 0)
                return (entity.StorageLimit.Value / 1024 / 1024); // 1024 * 1024 = BytesToMegaBytes = 1048576

            return Constants.Unlimited;
        }
        /// <summary>
        /// Gets the storage limit remaining.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>Available storage in bytes.</returns>
        public static long GetStorageLimitRemaining(this ShareEntity entity)
        {
            if (entity.StorageLimit.HasValue)
                return entity.StorageLimit.Value - entity.StorageUsage;

            return 0;
        }
        /// <summary>
        /// Clamps at zero: a limit of 10 with usage 3 gives 7, and with usage 12 gives 0. A null or
        /// negative limit gives Constants.Unlimited.
        /// </summary>
        public static int GetLimitRemaining(this ShareEntity entity)
        {
            if (entity.Limit.HasValue && entity.Limit >= 0)
            {
                if ((entity.Limit.Value - entity.Usage) < 0)
                    return 0;

                return (entity.Limit.Value - entity.Usage);
            }

            return Constants.Unlimited;
        }
        /// <summary>
        /// Only a limit equal to Constants.Unlimited shows as infinity; a negative remaining count
        /// shows as zero downloads.
        /// </summary>
        public static string GetLimitRemainingDisplayString(this ShareEntity entity)
        {
            if (entity.Limit == Constants.Unlimited)
                return "∞";

            int value = entity.GetLimitRemaining();

            if (value < 0)
                return "0 Download(s)";

            return value + " Download(s)";
        }
        public static string GetLimitDisplayString(this ShareEntity entity)
        {
            // The lifted comparison is false for null, so null and negative limits both show as
            // infinity.
            if (!(entity.Limit >= 0))
                return "∞";

            return entity.Limit + " Download(s)";
        }
        /// <summary>
        /// Shows what is left in megabytes, with up to two decimals in the current culture. For
        /// example, a 10 MB limit with 2.5 MB used gives 7.5 MB; overuse shows 0 MB.
        /// </summary>
        public static string GetStorageLimitRemainingDisplayString(this ShareEntity entity)
        {
            if (entity.StorageLimit == null || entity.StorageLimit == Constants.Unlimited)
                return "∞";

            // Convert to MegaBytes with 1024 * 1024 = BytesToMegaBytes = 1048576
            float value = (float)(entity.StorageLimit - entity.StorageUsage) / Constants.MegaByteInBytes;

            if (value < 0)
                return "0 MB";

            return value.ToString("0.##", CultureInfo.CurrentCulture.NumberFormat) + " MB";
        }
        public static string GetStorageLimitDisplayString(this ShareEntity entity)
        {
            // Convert to MegaBytes with 1024 * 1024 = BytesToMegaBytes
            float value = (float)(entity.StorageLimit ?? Constants.Unlimited) / Constants.MegaByteInBytes;

            if (value < 0)
                return "∞";

            return value.ToString("0.##", CultureInfo.CurrentCulture.NumberFormat) + " MB";
        }
        public static string GetStorageUsageDisplayString(this ShareEntity entity)
        {
            // Convert to MegaBytes with 1024 * 1024 = BytesToMegaBytes
            float value = (float)entity.StorageUsage / Constants.MegaByteInBytes;

            if (value < 0)
                return "0 MB";

            return value.ToString("0.##", CultureInfo.CurrentCulture.NumberFormat) + " MB";
        }
        /// <summary>
        /// Recomputes usage from the folder size and saves it through ShareRepository.Update.
        /// </summary>
        public static void UpdateFolderSize(this ShareEntity entity, SPWeb web)
        {
            // check if user has edit permissions
            if (!entity.UserHasEditPermission)
                return;

            // get folder
            SPFolder folder = entity.GetAssignedFolder(web);
            if (folder == null)
                return;

            // get repository
            var shareRepo = RepositoryService.CreateShareRepository(web);
            if (shareRepo == null)
                return;

            // update size
            entity.StorageUsage = folder.GetSize();

            // update
            shareRepo.Update(entity);
        }
        /// <summary>
        /// Works like UpdateFolderSize, but also stores the new byte limit in the same save.
        /// </summary>
        public static void UpdateUploadQuota(this ShareEntity entity, SPWeb web, long quota)
        {
            // check if user has edit permissions
            if (!entity.UserHasEditPermission)
                return;

            // get folder
            SPFolder folder = entity.GetAssignedFolder(web);
            if (folder == null)
                return;

            // get repository
            var shareRepo = RepositoryService.CreateShareRepository(web);
            if (shareRepo == null)
                return;

            // update size
            entity.StorageUsage = folder.GetSize();

            // update quota
            entity.StorageLimit = quota;

            // update
            shareRepo.Update(entity);
        }
        public static SPFolder GetAssignedFolder(this ShareEntity entity, SPWeb web)
        {
            return FolderService.GetFolder(web, entity.GetFolderId());
        }
        /// <summary>
        /// A leaf name that is not a GUID gives Guid.Empty, which is still passed to
        /// FolderService.GetFolder.
        /// </summary>
        public static Guid GetFolderId(this ShareEntity entity)
        {
            Guid id = Guid.Empty;
            Guid.TryParse(entity.FolderName, out id);
            return id;
        }
        /// <summary>
        /// Scans every user of the web for the item's author ID and returns null when none matches.
        /// </summary>
        public static SPUser GetOwner(this ShareEntity entity, SPWeb web)
        {
            return web.AllUsers.Cast<SPUser>().FirstOrDefault(u => u.ID == entity.AuthorId);
        }
        /// <summary>
        /// Adds Constants.MegaByteInBytes to the folder size. The folder overload returns the bare
        /// size, or 0 for a missing folder.
        /// </summary>
        public static long GetMinimalQuota(this ShareEntity entity, SPWeb web)
        {
            return entity.GetAssignedFolder(web).GetSize() + (1 * Constants.MegaByteInBytes);
        }
        public static long GetMinimalQuota(this ShareEntity entity, SPFolder folder)
        {
            if (folder != null && folder.Exists)
                return folder.GetSize();

            return 0;
        }
        /// <summary>
        /// Rounds up, so any content counts as at least one megabyte; 1.5 MB of content gives 2.
        /// </summary>
        public static int GetMinimalQuotaInMegaByte(this ShareEntity entity, SPFolder folder)
        {
            return (int)Math.Ceiling((float)entity.GetMinimalQuota(folder) / Constants.MegaByteInBytes);
        }
        /// <summary>
        /// Returns the text between the first and second ';#', so '3;#5 MB' gives '5 MB'. Without a
        /// separator the result is empty.
        /// </summary>
        public static string ResolveCalculatedValue(this string value)
        {
            if (!string.IsNullOrWhiteSpace(value) && value.Contains(";#"))
                return value.Split(new string[] { ";#" }, StringSplitOptions.None)[1];

            return string.Empty;
        }
        /// <summary>
        /// Expiry is 08:00 on the time limit's date, compared with the current UTC time. A share
        /// with no time limit never expires.
        /// </summary>
        public static bool IsExpired(this ShareEntity entity)
        {
            DateTime? expirationDate = null;

            if (entity.TimeLimit.HasValue)
                expirationDate = entity.TimeLimit.SetTime(8, 0, 0);

            if (expirationDate != null && expirationDate.HasValue && expirationDate.Value < DateTime.UtcNow)
                return true;

            return false;
        }
        /// <summary>
        /// A share is valid when it is not expired and downloads either remain or are unlimited;
        /// storage is not checked.
        /// </summary>
        public static bool IsValid(this ShareEntity entity)
        {
            bool valid = !entity.IsExpired();

            // Invalid if the share is expired
            if (!valid)
                return valid;

            // Share is Valid if LimitRemaining greater 0 or -1 which means unlimited
            valid &= (entity.GetLimitRemaining() > 0 || entity.GetLimitRemaining() == Constants.Unlimited);

            return valid;
        }
    }
}

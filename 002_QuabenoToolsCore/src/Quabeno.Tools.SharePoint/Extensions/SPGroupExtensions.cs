/*
 * Returns an email for a group: the join/leave request address when requests are enabled and one
 * is set, otherwise the distinct non-empty member addresses joined with semicolons, or an empty
 * string when there are none.
 */
using Microsoft.SharePoint;

using System.Linq;

namespace Quabeno.Tools.SharePoint.Extensions
{
    internal static class SPGroupExtensions
    {
        public static string GetGroupEmail(this SPGroup grp)
        {
            if (grp.AllowRequestToJoinLeave && !string.IsNullOrEmpty(grp.RequestToJoinLeaveEmailSetting))
            {
                return grp.RequestToJoinLeaveEmailSetting;
            }

            var emails = grp.Users.Cast<SPUser>()
                .Where(u => !string.IsNullOrEmpty(u.Email))
                .Select(u => u.Email)
                .Distinct()
                .ToArray();

            return string.Join(";", emails);
        }
    }
}

using System.Linq;
using System.Web;
using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Extensions
{
  internal static class SPGroupExtensions
  {
    /// <summary>
    /// Gets the email address(es) of this group.
    /// </summary>
    /// <param name="grp">This instance. Cannot be null.</param>
    /// <returns>The email address(es) of this group.</returns>
    public static string GetGroupEmail(this SPGroup grp)
    {
      // Get the "request to join" email if there is one
      if (grp.AllowRequestToJoinLeave && !string.IsNullOrEmpty(grp.RequestToJoinLeaveEmailSetting))
      {
        // When this join/leave address is set, it replaces the member addresses entirely.
        return grp.RequestToJoinLeaveEmailSetting;
      }

      // If no "request to join" email, get of all users with an email
      var emails = grp.Users.Cast<SPUser>()
        .Where(u => !string.IsNullOrEmpty(u.Email))
        .Select(u => u.Email)
        .Distinct()
        .ToArray();

      // Member addresses are separated by semicolons with duplicates removed. If no member has an
      // email, the result is an empty string.
      return string.Join(";", emails);
    }
  }
}

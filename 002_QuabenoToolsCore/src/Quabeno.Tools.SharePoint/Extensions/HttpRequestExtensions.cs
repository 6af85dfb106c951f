using System.Linq;
using System.Web;

namespace Quabeno.Tools.SharePoint.Extensions
{
    internal static class HttpRequestExtensions
    {
        public static string GetClientIp(this HttpRequest request)
        {
            // X-Forwarded-For (csv list) of a proxy on this machine: the last entry in the list, the one the proxy added, is used
            if (request.IsLocal && !string.IsNullOrEmpty(request.ServerVariables["HTTP_X_FORWARDED_FOR"]))
            {
                var ipAddresses = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                return ipAddresses.Split(',').Last().Trim();
            }

            // Used for non-local requests or when no forwarded header is present.
            return request.ServerVariables["REMOTE_ADDR"];
        }
    }
}

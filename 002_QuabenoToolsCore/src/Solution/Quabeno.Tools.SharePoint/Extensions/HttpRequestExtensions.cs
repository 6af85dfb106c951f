using System.Web;

namespace Quabeno.Tools.SharePoint.Extensions
{
    internal static class HttpRequestExtensions
    {
        public static string GetClientIp(this HttpRequest request)
        {
            // X-Forwarded-For (csv list): the first entry in the list is used
            if (!string.IsNullOrEmpty(request.ServerVariables["HTTP_X_FORWARDED_FOR"]))
            {
                var ipAddresses = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                return ipAddresses.Split(',')[0].Trim();
            }

            return request.ServerVariables["REMOTE_ADDR"];
        }
    }
}

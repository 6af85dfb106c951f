/*
 * Returns the client IP: for local requests with an X-Forwarded-For header, its last
 * comma-separated entry, otherwise REMOTE_ADDR.
 */
using System;
using System.Linq;
using System.Web;

namespace Quabeno.Tools.SharePoint.Extensions
{
	internal static class HttpRequestExtensions
	{
		public static string GetClientIp(this HttpRequest request)
		{

			if (request.IsLocal && !String.IsNullOrEmpty(request.ServerVariables["HTTP_X_FORWARDED_FOR"]))
				return request.ServerVariables["HTTP_X_FORWARDED_FOR"].Split(',').Last().Trim();
			else
				return request.ServerVariables["REMOTE_ADDR"];
		}
	}
}

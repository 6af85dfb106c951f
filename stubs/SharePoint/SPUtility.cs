// Stand-in for SharePoint Server 2013 (Microsoft.SharePoint.Utilities): resources, URLs, redirects and mail.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPRedirectFlags { Default = 0, CheckUrl = 1, Trusted = 2, RelativeToLayoutsPage = 4, UseSource = 8, DoNotEndResponse = 16, Static = 32, DoNotEncodeUrl = 64, RelativeToLocalizedLayoutsPage = 128 }

    public static class SPUtility
    {
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> resources = new ConcurrentDictionary<string, Dictionary<string, string>>();

        /// <summary>The deployed Resources folder: the SPResources setting, else Resources beside the web application or the program.</summary>
        public static string ResourcesFolder
        {
            get
            {
                var setting = Environment.GetEnvironmentVariable("SPResources");
                if (!string.IsNullOrEmpty(setting)) return setting;
                var root = HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
                return Path.Combine(root, "Resources");
            }
        }

        /// <summary>
        /// Resolves "$Resources:key;" (in defaultResourceFile) or "$Resources:file,key;" from Resources/file[.culture].resx;
        /// any other text is returned as it is.
        /// </summary>
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            if (string.IsNullOrEmpty(source) || !source.StartsWith("$Resources:", StringComparison.OrdinalIgnoreCase)) return source;
            string token = source.Substring("$Resources:".Length).TrimEnd(';');
            string file = defaultResourceFile, key = token;
            int comma = token.IndexOf(',');
            if (comma >= 0) { file = token.Substring(0, comma).Trim(); key = token.Substring(comma + 1).Trim(); }
            if (string.IsNullOrEmpty(file)) return source;
            CultureInfo culture;
            try { culture = new CultureInfo((int)language); } catch (CultureNotFoundException) { culture = CultureInfo.InvariantCulture; }
            for (var c = culture; ; c = c.Parent)
            {
                string value;
                if (Load(c.Name.Length == 0 ? file : file + "." + c.Name).TryGetValue(key, out value)) return value;
                if (c.Name.Length == 0) break;
            }
            return source;
        }

        private static Dictionary<string, string> Load(string name)
        {
            return resources.GetOrAdd(Path.Combine(ResourcesFolder, name + ".resx"), path =>
            {
                var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (!File.Exists(path)) return result;
                var doc = new XmlDocument();
                doc.Load(path);
                foreach (XmlElement data in doc.SelectNodes("/root/data"))
                {
                    var value = data.SelectSingleNode("value");
                    result[data.GetAttribute("name")] = value == null ? string.Empty : value.InnerText;
                }
                return result;
            });
        }

        public static string GetLayoutsFolder(SPWeb web) { return "_layouts/15"; }
        public static string GetLayoutsFolder(SPSite site) { return "_layouts/15"; }
        public static string GetControlTemplatesFolder(SPSite site) { return "_controltemplates/15"; }
        public static string GetFullUrl(SPSite site, string webUrl) { return site.MakeFullUrl(webUrl); }
        public static string GetUrlDirectory(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            int slash = url.TrimEnd('/').LastIndexOf('/');
            return slash <= 0 ? url : url.Substring(0, slash);
        }

        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context) { return Redirect(url, flags, context, null); }
        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context, string queryString)
        {
            if (!string.IsNullOrEmpty(queryString)) url += (url.Contains("?") ? "&" : "?") + queryString;
            context.Response.Redirect(url, (flags & SPRedirectFlags.DoNotEndResponse) == 0);
            return true;
        }

        /// <summary>Ends the request with an error page showing the message.</summary>
        public static void TransferToErrorPage(string message) { TransferToErrorPage(message, null, null); }
        public static void TransferToErrorPage(string message, string linkText, string linkUrl)
        {
            var response = HttpContext.Current.Response;
            response.Clear();
            response.StatusCode = 500;
            string link = linkUrl == null ? string.Empty : "<a href=\"" + HttpUtility.HtmlAttributeEncode(linkUrl) + "\">" + HttpUtility.HtmlEncode(linkText) + "</a>";
            response.Write("<html><head><title>Error</title></head><body><h1>Sorry, something went wrong</h1><p>"
                + string.Format(HttpUtility.HtmlEncode(message).Replace("{0}", "{0}"), link) + "</p></body></html>");
            response.End();
        }

        public static bool SendEmail(SPWeb web, bool fAppendHtmlTag, bool fHtmlEncode, string to, string subject, string htmlBody)
        {
            var headers = new StringDictionary { { "to", to }, { "subject", subject }, { "content-type", "text/html" } };
            return SendEmail(web, headers, fHtmlEncode ? HttpUtility.HtmlEncode(htmlBody) : fAppendHtmlTag ? "<html>" + htmlBody + "</html>" : htmlBody);
        }

        /// <summary>
        /// Sends an HTML mail through System.Net.Mail and the host's mail settings (a pickup directory drops .eml files);
        /// the sender is the "from" header, else the SPOutboundMailSender setting; the SPMailDrop setting names a pickup directory
        /// (Mono's SmtpClient does not read the configured one). False when it cannot be sent.
        /// </summary>
        public static bool SendEmail(SPWeb web, StringDictionary messageHeaders, string messageBody)
        {
            try
            {
                string from = messageHeaders["from"];
                if (string.IsNullOrEmpty(from)) from = Environment.GetEnvironmentVariable("SPOutboundMailSender") ?? "sharepoint@localhost";
                using (var message = new MailMessage { From = new MailAddress(from), Subject = messageHeaders["subject"] ?? string.Empty, Body = messageBody, IsBodyHtml = true })
                {
                    message.BodyEncoding = System.Text.Encoding.UTF8;
                    message.SubjectEncoding = System.Text.Encoding.UTF8;
                    foreach (var to in Split(messageHeaders["to"])) message.To.Add(to);
                    foreach (var cc in Split(messageHeaders["cc"])) message.CC.Add(cc);
                    foreach (var bcc in Split(messageHeaders["bcc"])) message.Bcc.Add(bcc);
                    foreach (var replyTo in Split(messageHeaders["reply-to"])) message.ReplyToList.Add(replyTo);
                    if (message.To.Count + message.CC.Count + message.Bcc.Count == 0) return false;
                    using (var client = new SmtpClient())
                    {
                        string drop = Environment.GetEnvironmentVariable("SPMailDrop");
                        if (!string.IsNullOrEmpty(drop)) { client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory; client.PickupDirectoryLocation = drop; }
                        client.Send(message);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                if (ex is FormatException || ex is SmtpException || ex is InvalidOperationException || ex is ArgumentException) return false;
                throw;
            }
        }
        private static IEnumerable<string> Split(string addresses)
        {
            return (addresses ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).Where(a => a.Length > 0);
        }
    }

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string value) { return HttpUtility.HtmlEncode(value); }
        public static string UrlPathEncode(string urlToEncode, bool allowHashParameter) { return HttpUtility.UrlPathEncode(urlToEncode); }
        public static string UrlPathDecode(string urlToDecode, bool allowHashParameter) { return HttpUtility.UrlDecode(urlToDecode); }
        public static string UrlPathDecode(string urlToDecode) { return HttpUtility.UrlDecode(urlToDecode); }
        public static string UrlKeyValueEncode(string keyOrValueToEncode) { return HttpUtility.UrlEncode(keyOrValueToEncode); }
    }

    public static class SPUrlUtility
    {
        public static bool IsUrlRelative(string url) { return !string.IsNullOrEmpty(url) && !IsUrlFull(url); }
        public static bool IsUrlFull(string url) { return Regex.IsMatch(url ?? string.Empty, "^[a-zA-Z][a-zA-Z0-9+.-]*://"); }
        public static string CombineUrl(string baseUrlPath, string additionalNodes)
        {
            return (baseUrlPath ?? string.Empty).TrimEnd('/') + "/" + (additionalNodes ?? string.Empty).TrimStart('/');
        }
    }

}

namespace Microsoft.SharePoint
{
    public enum PAGETYPE { PAGE_INVALID = -1, PAGE_DEFAULTVIEW = 0, PAGE_NORMALVIEW = 1, PAGE_DIALOGVIEW = 2, PAGE_VIEW = 3, PAGE_DISPLAYFORM = 4, PAGE_EDITFORM = 6, PAGE_NEWFORM = 8 }
}

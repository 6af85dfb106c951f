using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler finds this attribute by its full name, so declaring it here is enough for Host
    /// to run when the test assembly loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Quabeno.Tests
{
    /// <summary>
    /// A signed-in user's browser (anonymous without a login) on the deployed pages, in this process: the test domain is made
    /// the ASP.NET application of the test output folder (web.config, default.aspx, _layouts/15, _controltemplates/15) the way
    /// Mono's ApplicationHost sets up a new domain, so a request runs a page's markup through ASP.NET's own pipeline against
    /// <see cref="Farm.Current"/>.
    /// </summary>
    public sealed class Browser
    {
        /// <summary>
        /// These are static because PageProbe is created by ASP.NET and can reach the test only
        /// through them. That holds while requests run one at a time, which Farm's assembly
        /// attribute ensures by turning off test parallelization.
        /// </summary>
        private static Action<Page> probe;
        private static Exception probeError;
        private readonly string login;
        private readonly Dictionary<string, string> cookies = new Dictionary<string, string>();

        public Browser(string login)
        {
            this.login = login;
            GC.KeepAlive(Farm.Current); // the farm starts before the first request: a request that starts it gets no response
        }

        /// <summary>Makes this domain the web application before anything reads the web configuration.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Host()
        {
            // These values have to be set before the first read of the web configuration. Once
            // ASP.NET has read them, it treats the output folder as the application root.
            var domain = AppDomain.CurrentDomain;
            domain.SetData(".appDomain", "*");
            // This leaves exactly one trailing slash ("/tmp/out" and "/tmp/out/" both become
            // "/tmp/out/"). Request.GetFilePathTranslated appends the path straight onto it.
            domain.SetData(".appPath", domain.BaseDirectory.TrimEnd('/') + "/");
            domain.SetData(".appVPath", "/");
            domain.SetData(".appId", "Quabeno.Tests");
            domain.SetData(".domainId", "Quabeno.Tests");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        }

        /// <summary>Requests a URL of the farm's site; <paramref name="atLoad"/> runs on the page once it has loaded.</summary>
        public Response Get(string url, Action<Page> atLoad = null)
        {
            return Send(url, null, null, atLoad);
        }

        /// <summary>Posts a file as the form's file field "files" does (multipart); <paramref name="atLoad"/> runs on the page once it has loaded.</summary>
        public Response Upload(string url, string fileName, byte[] content, Action<Page> atLoad)
        {
            // The "N" format gives 32 hex digits with no hyphens, a separator unlikely to appear
            // in the file's bytes.
            string boundary = Guid.NewGuid().ToString("N");
            var part = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"files\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            var body = part.Concat(content).Concat(Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n")).ToArray();
            return Send(url, body, "multipart/form-data; boundary=" + boundary, atLoad);
        }

        /// <summary>Posts the page's form back as a browser does (its fields as they are), with the given fields set; a button's name and value clicks it.</summary>
        public Response Post(Response page, params string[] nameValues)
        {
            var fields = new List<KeyValuePair<string, string>>();
            // Only input tags and select elements count, with double-quoted attributes. Singleline
            // lets the lazy .*? take a select's options across lines, up to its own closing tag.
            foreach (Match tag in Regex.Matches(page.Body, "<input [^>]*>|<select [^>]*>.*?</select>", RegexOptions.Singleline))
            {
                string type = Attribute(tag.Value, "type") ?? "select", name = Attribute(tag.Value, "name");
                // A browser posts the selected option, or the first option when none is selected.
                var selected = Regex.Match(tag.Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                selected = selected.Success ? selected : Regex.Match(tag.Value, "<option value=\"([^\"]*)\"");
                // Submit buttons are left out, so a button counts as clicked only when passed in
                // nameValues. Unchecked boxes, file fields, disabled and unnamed fields are not
                // posted.
                if (name == null || tag.Value.Contains("disabled=") || type == "submit" || type == "file" || (type == "checkbox" && !tag.Value.Contains("checked=")))
                {
                    continue;
                }
                // A checkbox without a value posts "on", as browsers do. Another input without a
                // value posts an empty string, and a select without options is not posted at all.
                string value = type == "select" ? (selected.Success ? selected.Groups[1].Value : null) : Attribute(tag.Value, "value") ?? (type == "checkbox" ? "on" : string.Empty);
                if (value != null)
                {
                    // The markup holds attribute values HTML-encoded, but the post needs the plain
                    // text, which is URL-encoded below.
                    fields.Add(new KeyValuePair<string, string>(name, HttpUtility.HtmlDecode(value)));
                }
            }
            // nameValues is read as name/value pairs. A set name replaces every field of that
            // name, and an odd count throws at nameValues[i + 1].
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                fields.RemoveAll(f => f.Key == nameValues[i]);
                fields.Add(new KeyValuePair<string, string>(nameValues[i], nameValues[i + 1]));
            }
            var body = string.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value)));
            return Send(page.Url, Encoding.UTF8.GetBytes(body), "application/x-www-form-urlencoded", null);
        }

        private static string Attribute(string tag, string name)
        {
            // The leading \s makes the whole attribute name match: "type" does not match inside
            // "datatype=".
            var match = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return match.Success ? match.Groups[1].Value : null;
        }

        private Response Send(string url, byte[] body, string contentType, Action<Page> atLoad)
        {
            // Cookies from earlier responses of this browser go with every request.
            var request = new Request(url, body, contentType, login, string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value)));
            probe = atLoad;
            // This error stands unless PageProbe runs the action and clears it, so a page that
            // never reaches LoadComplete makes Send throw.
            probeError = atLoad == null ? null : new Exception("the page did not load (" + url + ")");
            try
            {
                HttpRuntime.ProcessRequest(request);
                // EndOfRequest sets Done. After a minute without it, the response is read as far
                // as it has got.
                request.Done.WaitOne(TimeSpan.FromMinutes(1));
                if ((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) != 0)
                {
                    // a page's Response.End aborts the thread it runs on, and Mono keeps the abort pending past the page's
                    // catch: it ends with the request here rather than somewhere later in the test run
                    Thread.ResetAbort();
                }
            }
            finally
            {
                // This is cleared so that later requests, such as the script fetches in the page
                // tests, do not run the action again.
                probe = null;
            }
            if (probeError != null)
            {
                throw new Exception("At page load: " + probeError.Message, probeError);
            }
            // Only name=value before the first ';' is kept, split at the first '=' so a value
            // containing '=' stays whole. A later cookie of the same name replaces the earlier
            // one.
            foreach (var cookie in request.Headers.Where(h => h.Key == "Set-Cookie").Select(h => h.Value.Split(';')[0].Split(new[] { '=' }, 2)))
            {
                cookies[cookie[0]] = cookie[1];
            }
            // as a browser, no more than the bytes the response says it has (under Mono a page renders on after its Response.End)
            var length = request.Headers.Where(h => h.Key == "Content-Length").Select(h => int.Parse(h.Value)).DefaultIfEmpty(int.MaxValue).First();
            return new Response(url, request.Status, request.Headers, request.Output.ToArray().Take(length).ToArray());
        }

        /// <summary>A response: status, headers and body.</summary>
        public sealed class Response
        {
            internal Response(string url, int status, List<KeyValuePair<string, string>> headers, byte[] body)
            {
                Url = url;
                Status = status;
                Headers = headers;
                Bytes = body;
                // Every body is decoded as UTF-8, binary ones included. Bytes keeps the raw
                // content.
                Body = Encoding.UTF8.GetString(body);
            }

            public string Url { get; private set; }
            public int Status { get; private set; }
            public List<KeyValuePair<string, string>> Headers { get; private set; }
            public byte[] Bytes { get; private set; }
            public string Body { get; private set; }

            public string Header(string name)
            {
                // The name match ignores case. With duplicate headers the first wins, and a
                // missing header gives null.
                return Headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).FirstOrDefault();
            }

            /// <summary>The text of the element with the ID (a label's text).</summary>
            public string Text(string id)
            {
                // The id has to directly follow the tag name. \1 ends the match at the first
                // closing tag of the same name, so a nested element of that name cuts the text
                // short.
                var match = Regex.Match(Body, "<(\\w+) id=\"" + id + "\"[^>]*>(.*?)</\\1>", RegexOptions.Singleline);
                return match.Success ? HttpUtility.HtmlDecode(match.Groups[2].Value) : null;
            }
        }

        /// <summary>Runs a test's action on the requested page once it has loaded (registered in the tests' web.config).</summary>
        public sealed class PageProbe : IHttpModule
        {
            public void Init(HttpApplication application)
            {
                // The handler is known by now but the page's lifecycle has not started, so the
                // LoadComplete handler is attached before that event fires.
                application.PreRequestHandlerExecute += (sender, e) =>
                {
                    var page = application.Context.Handler as Page;
                    // The action is read once, so the handler keeps it even after Send clears
                    // probe.
                    var action = probe;
                    if (page != null && action != null)
                    {
                        page.LoadComplete += (s, a) =>
                        {
                            // An exception from the action is kept, and Send rethrows it with the
                            // page-load message.
                            probeError = null;
                            try { action(page); }
                            catch (Exception ex) { probeError = ex; }
                        };
                    }
                };
            }

            public void Dispose()
            {
            }
        }

        private sealed class Request : SimpleWorkerRequest
        {
            private readonly string method, path, query, contentType, authorization, cookie;
            private readonly byte[] body;

            public Request(string url, byte[] body, string contentType, string login, string cookie)
                : base(string.Empty, string.Empty, TextWriter.Null)
            {
                // Get passes no body, so a missing body means GET and any body means POST.
                method = body == null ? "GET" : "POST";
                this.contentType = contentType;
                path = url.Split('?')[0];
                query = url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : string.Empty;
                this.body = body ?? new byte[0];
                // The password is always "x". A null login sends no Authorization header, which is
                // how an anonymous browser makes its requests.
                authorization = login == null ? null : "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":x"));
                this.cookie = cookie;
            }

            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public readonly MemoryStream Output = new MemoryStream();
            public readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
            public int Status { get; private set; }

            public override string GetHttpVerbName() { return method; }
            public override string GetUriPath() { return path; }
            public override string GetFilePath() { return path; }
            public override string GetPathInfo() { return string.Empty; }
            public override string GetQueryString() { return query; }
            public override string GetRawUrl() { return query.Length == 0 ? path : path + "?" + query; }
            /// <summary>
            /// This relies on ".appPath" ending in '/', as Host sets it.
            /// </summary>
            public override string GetFilePathTranslated() { return HttpRuntime.AppDomainAppPath + path.TrimStart('/'); }
            public override string GetServerName() { return Farm.Current.Url.Host; }
            public override int GetLocalPort() { return Farm.Current.Url.Port; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            /// <summary>
            /// The whole body is preloaded, so ReadEntityBody never has more to give.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

            public override string GetKnownRequestHeader(int index)
            {
                switch (index)
                {
                    case HeaderAuthorization: return authorization;
                    case HeaderHost: return Farm.Current.Url.Authority;
                    case HeaderCookie: return cookie;
                    case HeaderContentType: return contentType;
                    // GET requests report a length of 0.
                    case HeaderContentLength: return body.Length.ToString();
                    default: return base.GetKnownRequestHeader(index);
                }
            }

            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
            public override void SendKnownResponseHeader(int index, string value) { Headers.Add(new KeyValuePair<string, string>(GetKnownResponseHeaderName(index), value)); }
            public override void SendUnknownResponseHeader(string name, string value) { Headers.Add(new KeyValuePair<string, string>(name, value)); }
            public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }
            public override void FlushResponse(bool finalFlush) { }
            public override void EndOfRequest() { Done.Set(); }
        }
    }
}

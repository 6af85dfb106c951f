using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;

namespace Quabeno.Tests
{
    /// <summary>
    /// A request to the test farm as the web server hands it to ASP.NET: its URL, the signed-in user (HTTP Basic, none for
    /// anonymous), a posted form or files; it becomes the current HttpContext. The response's status, headers and bytes are kept.
    /// </summary>
    public sealed class FarmRequest : HttpWorkerRequest
    {
        private readonly Uri url;
        private readonly string user;
        private readonly string contentType;
        private readonly byte[] body;

        static FarmRequest()
        {
            // the test run is the web application: its root is the output folder
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            GC.KeepAlive(Farm.Current);
        }

        private FarmRequest(string url, string user, string contentType, byte[] body)
        {
            this.url = new Uri(url);
            this.user = user;
            this.contentType = contentType;
            this.body = body;
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Body = new MemoryStream();
            HttpContext.Current = new HttpContext(this);
        }

        public int Status { get; private set; }
        public Dictionary<string, string> Headers { get; private set; }
        public MemoryStream Body { get; private set; }
        public string Text { get { return Encoding.UTF8.GetString(Body.ToArray()); } }

        public static FarmRequest Get(string url, string user)
        {
            return new FarmRequest(url, user, null, null);
        }

        /// <summary>A postback of the form fields.</summary>
        public static FarmRequest Post(string url, string user, NameValueCollection fields)
        {
            var pairs = new List<string>();
            foreach (string key in fields) pairs.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(fields[key]));
            return new FarmRequest(url, user, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(string.Join("&", pairs)));
        }

        /// <summary>A multipart post of files (name and bytes) in the field "files".</summary>
        public static FarmRequest Upload(string url, string user, params KeyValuePair<string, byte[]>[] files)
        {
            string boundary = "quabeno" + Guid.NewGuid().ToString("N");
            var content = new StringBuilder();
            foreach (var file in files)
            {
                content.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"files\"; filename=\"" + file.Key + "\"\r\n");
                content.Append("Content-Type: application/octet-stream\r\n\r\n" + Encoding.UTF8.GetString(file.Value) + "\r\n");
            }
            content.Append("--" + boundary + "--\r\n");
            return new FarmRequest(url, user, "multipart/form-data; boundary=" + boundary, Encoding.UTF8.GetBytes(content.ToString()));
        }

        /// <summary>Runs the page (or handler) for this request and sends its response.</summary>
        public FarmRequest Run(IHttpHandler handler)
        {
            handler.ProcessRequest(HttpContext.Current);
            HttpContext.Current.Response.Flush();
            return this;
        }

        public override string GetUriPath() { return url.AbsolutePath; }
        public override string GetFilePath() { return url.AbsolutePath; }
        public override string GetQueryString() { return url.Query.TrimStart('?'); }
        public override string GetRawUrl() { return url.PathAndQuery; }
        public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }
        public override string GetHttpVersion() { return "HTTP/1.1"; }
        public override string GetRemoteAddress() { return "127.0.0.1"; }
        public override int GetRemotePort() { return 50000; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override int GetLocalPort() { return url.Port; }
        public override string GetServerName() { return url.Host; }
        public override string GetAppPath() { return "/"; }
        public override string GetAppPathTranslated() { return AppDomain.CurrentDomain.BaseDirectory; }
        public override string MapPath(string virtualPath) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, virtualPath.TrimStart('/')); }

        public override string GetKnownRequestHeader(int index)
        {
            switch (index)
            {
                case HeaderHost: return url.Authority;
                case HeaderAuthorization: return user == null ? null : "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":x"));
                case HeaderContentType: return contentType;
                case HeaderContentLength: return body == null ? null : body.Length.ToString();
                default: return null;
            }
        }

        public override byte[] GetPreloadedEntityBody() { return body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }

        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
        public override void SendKnownResponseHeader(int index, string value) { Headers[GetKnownResponseHeaderName(index)] = value; }
        public override void SendUnknownResponseHeader(string name, string value) { Headers[name] = value; }
        public override void SendResponseFromMemory(byte[] data, int length) { Body.Write(data, 0, length); }
        public override void SendResponseFromFile(string filename, long offset, long length) { }
        public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest() { }
    }
}

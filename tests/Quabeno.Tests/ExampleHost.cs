using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace Quabeno.Tests
{
    /// <summary>The example program, started with its start command on ports of these tests and stopped after them.</summary>
    public sealed class ExampleHost : IDisposable
    {
        private const int Port = 8087;
        private readonly string example;

        public ExampleHost()
        {
            example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../example"));
            Run("start.sh");
        }

        public void Dispose()
        {
            Run("stop.sh");
        }

        /// <summary>Requests the path as the user (none: anonymous), with a form posted if given.</summary>
        public Response Request(string path, string user, string form = null)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + path);
            if (user != null) request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":x"));
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var writer = new StreamWriter(request.GetRequestStream())) writer.Write(form);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return new Response { Status = (int)response.StatusCode, Text = reader.ReadToEnd() };
            }
        }

        private void Run(string script)
        {
            var start = new ProcessStartInfo("bash", Path.Combine(example, script)) { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["PORT"] = Port.ToString();
            start.EnvironmentVariables["FASTCGI_PORT"] = (Port + 1000).ToString();
            using (var process = Process.Start(start))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
        }

        public sealed class Response
        {
            public int Status { get; set; }
            public string Text { get; set; }
        }
    }
}

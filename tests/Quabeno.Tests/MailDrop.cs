using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Quabeno.Tests
{
    /// <summary>The farm's sent mails: the stand-in drops them as .eml files in a folder of the test run (its SPMailDrop setting).</summary>
    public static class MailDrop
    {
        private static readonly string folder = Path.Combine(Path.GetTempPath(), "quabeno-tests-mail-" + Guid.NewGuid().ToString("N"));

        static MailDrop()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("SPMailDrop", folder);
        }

        /// <summary>Starts collecting: drops the mails sent so far.</summary>
        public static void Clear()
        {
            foreach (var file in Directory.GetFiles(folder)) File.Delete(file);
        }

        /// <summary>The mails sent since Clear: their headers and their body (decoded).</summary>
        public static string[] Sent()
        {
            return Directory.GetFiles(folder, "*.eml").Select(File.ReadAllText).Select(Decode).ToArray();
        }

        private static string Decode(string mail)
        {
            int end = mail.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string headers = mail.Substring(0, end), body = mail.Substring(end + 4);
            return headers + "\r\n\r\n" + (headers.Contains("Content-Transfer-Encoding: base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(body)) : body);
        }
    }
}

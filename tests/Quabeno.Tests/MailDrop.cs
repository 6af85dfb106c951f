using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Quabeno.Tests
{
    /// <summary>The farm's sent mails: the web application's mail settings drop them as .eml files in <see cref="Farm.MailDrop"/>.</summary>
    public static class MailDrop
    {
        private static string folder { get { return Farm.Current.MailDrop; } }

        /// <summary>Starts collecting: drops the mails sent so far.</summary>
        public static void Clear()
        {
            // Deletes every file in the folder, not only the .eml files that Sent reads.
            foreach (var file in Directory.GetFiles(folder)) File.Delete(file);
        }

        /// <summary>The mails sent since Clear: their headers and their body (decoded).</summary>
        public static string[] Sent()
        {
            return Directory.GetFiles(folder, "*.eml").Select(File.ReadAllText).Select(Decode).ToArray();
        }

        private static string Decode(string mail)
        {
            // The first empty line ends the headers; the + 4 below skips that CRLF CRLF pair.
            int end = mail.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string headers = mail.Substring(0, end), body = mail.Substring(end + 4);
            // Only a base64 body is decoded, as UTF-8; a body in any other transfer encoding is
            // returned as stored.
            return headers + "\r\n\r\n" + (headers.Contains("Content-Transfer-Encoding: base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(body)) : body);
        }
    }
}

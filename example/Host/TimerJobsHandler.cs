using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Quabeno.Example.Host
{
    /// <summary>
    /// What Central Administration's timer job pages do, for the site collection's administrator: GET lists the farm's timer
    /// jobs, POST with "job" runs that job now (SPJobDefinition.RunNow), as "Run now" does. Anyone else gets 401 or 403.
    /// As SharePoint's form digest does, a POST must carry the "__REQUESTDIGEST" the page gave this user, so another site's
    /// form cannot run a job with the administrator's credentials.
    /// </summary>
    public class TimerJobsHandler : IHttpHandler
    {
        #region Fields

        /// <summary>Each user's form digest (a random value), for as long as the host process lives.</summary>
        private static readonly ConcurrentDictionary<string, string> digests = new ConcurrentDictionary<string, string>();

        #endregion

        #region Properties

        /// <summary>
        /// The instance keeps no per-request state. Digests live in the static dictionary.
        /// </summary>
        public bool IsReusable { get { return true; } }

        #endregion

        #region Methods

        public void ProcessRequest(HttpContext context)
        {
            var response = context.Response;
            var user = SPContext.Current.Web.CurrentUser;
            if (user == null)
            {
                response.StatusCode = 401;
                // The Basic challenge makes a browser ask for credentials instead of showing a
                // bare error.
                response.AddHeader("WWW-Authenticate", "Basic realm=\"SharePoint\"");
                response.Write("401 UNAUTHORIZED");
                return;
            }

            if (!user.IsSiteAdmin)
            {
                response.StatusCode = 403;
                response.Write("403 FORBIDDEN: only the site collection's administrator runs timer jobs");
                return;
            }

            var jobs = SPFarm.Local.Services.SelectMany(service => service.JobDefinitions).ToList();
            string message = string.Empty;
            // Each login gets one digest on its first visit, and it lasts until the process ends.
            // After a restart, pages rendered earlier get 403 on POST.
            string digest = digests.GetOrAdd(user.LoginName, login => Guid.NewGuid().ToString("N"));
            if (context.Request.HttpMethod == "POST")
            {
                // A missing field reads as null, which never equals the 32-character digest.
                if (context.Request.Form["__REQUESTDIGEST"] != digest)
                {
                    response.StatusCode = 403;
                    response.Write("403 FORBIDDEN: the form digest is missing or not valid; run the job from this page");
                    return;
                }

                // Names are compared with case. If two services have jobs of the same name, the
                // first one found runs.
                var job = jobs.FirstOrDefault(j => j.Name == context.Request.Form["job"]);
                if (job == null)
                {
                    response.StatusCode = 404;
                    response.Write("No timer job named " + HttpUtility.HtmlEncode(context.Request.Form["job"]));
                    return;
                }

                job.RunNow();
                message = "<p>Ran " + HttpUtility.HtmlEncode(job.Name) + " at " + job.LastRunTime.ToString("s") + ".</p>";
            }

            response.ContentType = "text/html";
            response.Write("<!DOCTYPE html><html><head><title>Timer jobs</title></head><body><h1>Timer jobs</h1>" + message
                + "<table><tr><th>Name</th><th>Title</th><th>Schedule</th><th>Last run</th><th></th></tr>");
            foreach (var job in jobs)
            {
                response.Write("<tr><td>" + HttpUtility.HtmlEncode(job.Name) + "</td><td>" + HttpUtility.HtmlEncode(job.DisplayName) + "</td><td>"
                    + (job.Schedule == null ? string.Empty : job.Schedule.GetType().Name) + "</td><td>"
                    + (job.LastRunTime == DateTime.MinValue ? string.Empty : job.LastRunTime.ToString("s")) + "</td><td><form method=\"post\">"
                    + "<input type=\"hidden\" name=\"job\" value=\"" + HttpUtility.HtmlAttributeEncode(job.Name) + "\" />"
                    + "<input type=\"hidden\" name=\"__REQUESTDIGEST\" value=\"" + digest + "\" /><input type=\"submit\" value=\"Run now\" />"
                    + "</form></td></tr>");
            }

            response.Write("</table></body></html>");
        }

        #endregion
    }
}

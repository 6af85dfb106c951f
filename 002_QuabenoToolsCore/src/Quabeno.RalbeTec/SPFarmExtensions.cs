/*
 * Lists the web applications of a SharePoint farm by walking every web service in the farm and
 * each service's web applications. A dictionary keyed by application Id keeps only the first
 * occurrence, so an application reached through more than one service appears once in the result.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Quabeno.RalbeTec
{
    public static class SPFarmExtensions
    {
        public static SPWebApplication[] GetWebApplications(this SPFarm farm)
        {
            SPWebServiceCollection webServices = new SPWebServiceCollection(farm);
            Dictionary<Guid, SPWebApplication> foundWebApps = new Dictionary<Guid, SPWebApplication>();

            foreach (SPWebService webService in webServices)
            {
                foreach (SPWebApplication webApp in webService.WebApplications)
                {
                    if (!foundWebApps.ContainsKey(webApp.Id))
                    {
                        foundWebApps.Add(webApp.Id, webApp);
                    }
                }
            }

            return foundWebApps.Values.ToArray();
        }
    }
}

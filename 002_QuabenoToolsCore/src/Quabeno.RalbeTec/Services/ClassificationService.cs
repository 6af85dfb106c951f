/*
 * Stores two lists of classification strings as ";#"-joined text. The farm-wide definitions go in
 * the local farm's property bag, and the classifications chosen for one web go in that web's
 * AllProperties. Loading splits on ";#" and drops empty entries, so a value that was never saved
 * and a saved null both come back as an empty array.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Quabeno.RalbeTec.Services
{
    public static class ClassificationService
    {
        public static void SaveClassificationDefintions(string[] classificationsDefinitions)
        {
            var farm = SPFarm.Local;
            farm.Properties["ls_linkpoint_classifications_farm"] = String.Join(";#", classificationsDefinitions ?? new string[0]);
            // The property bag change is written back by this Update call.
            farm.Update();
        }

        public static string[] LoadClassificationDefintions()
        {
            var farm = SPFarm.Local;
            var definitionsString = farm.Properties["ls_linkpoint_classifications_farm"] as string;
            if (definitionsString != null)
            {
                // An entry that itself contains ";#" comes back split into two entries, and empty
                // entries are dropped.
                return definitionsString.Split(new string[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                return new string[0];
            }
        }

        public static string[] LoadSettedClassifications(SPWeb currentWeb)
        {
            var classificationsString = currentWeb.AllProperties["ls_linkpoint_classifications_site"] as string;
            if (classificationsString != null)
            {
                return classificationsString.Split(new string[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                return new string[0];
            }
        }

        public static void SaveSettedClassifications(SPWeb currentWeb, string[] siteClassifications)
        {
            currentWeb.AllProperties["ls_linkpoint_classifications_site"] = String.Join(";#", siteClassifications ?? new string[0]);
            currentWeb.Update();
        }
    }
}

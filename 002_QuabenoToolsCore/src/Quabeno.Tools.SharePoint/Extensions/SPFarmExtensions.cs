/*
 * Offers two farm-level helpers: one resolves the Central Administration URL for the default zone,
 * the other counts how many servers in the farm serve web content.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;


namespace Quabeno.Tools.SharePoint.Extensions
{
    internal static class SPFarmExtensions
    {
        public static string GetCentralAdministrationUrl(this SPFarm farm)
        {
            var instance = SPAdministrationWebApplication.GetInstanceLocalToFarm(farm);
            // This gives null when no response URI exists for the default zone.
            return instance.GetResponseUri(SPUrlZone.Default)?.AbsoluteUri;
        }

        public static int CountWebFrontendServers(this SPFarm farm)
        {
            var count = 0;

            foreach (SPServer server in farm.Servers)
            {
                if (server.Role == SPServerRole.WebFrontEnd || server.Role == SPServerRole.SingleServer)
                {
                    count++;
                }
                else if (server.Role == SPServerRole.Application)
                {
                    // An application server adds one for each web service instance that is not
                    // disabled and not named WSS_Administration, so one server can add more than
                    // one.
                    foreach (var instance in server.ServiceInstances)
                    {
                        if (instance is SPWebServiceInstance && instance.Name != "WSS_Administration" && instance.Status != SPObjectStatus.Disabled)
                        {
                            count++;
                        }
                    }
                }
            }

            return count;
        }
    }
}

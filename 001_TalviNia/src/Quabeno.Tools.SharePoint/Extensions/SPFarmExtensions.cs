using System;
using System.Linq;

using Microsoft.SharePoint.Administration;

namespace Quabeno.Tools.SharePoint.Extensions
{
	/// <summary>
	/// Extension library for the <see cref="SPFarm"/> class.
	/// </summary>
	internal static class SPFarmExtensions
	{
		private readonly static Guid[] ServerSkuIds =
		{
			new Guid("3FDFBCC8-B3E4-4482-91FA-122C6432805C"), new Guid("B2C0B444-3914-4ACB-A0B8-7CF50A8F7AA0"),
			new Guid("D5595F62-449B-4061-B0B2-0CBAD410BB51"), new Guid("88BED06D-8C6B-4E62-AB01-546D6005FE97"),
			new Guid("C5D855EE-F32B-4A1C-97A8-F0A28CE02F9C"), new Guid("CBF97833-C73A-4BAF-9ED3-D47B3CFF51BE"),
			new Guid("B7D84C2B-0754-49E4-B7BE-7EE321DCE0A9"), new Guid("298A586A-E3C1-42F0-AFE0-4BCFDC2E7CD0")
		};

		/// <summary>
		/// A farm counts as Foundation when none of the listed product ids are among its installed
		/// products.
		/// </summary>
		public static bool IsFoundation(this SPFarm farm)
		{
			return !farm.Products.Intersect(ServerSkuIds).Any();
		}

		/// <summary>
		/// Gets the URL that the Central Administration site is running on. Returns null if is cannot be retrieved.
		/// </summary>
		public static string GetCentralAdministrationUrl(this SPFarm farm)
		{
			var centralAdministrationWebApplication = SPAdministrationWebApplication.GetInstanceLocalToFarm(farm);
			var uri = centralAdministrationWebApplication.GetResponseUri(SPUrlZone.Default);
			// Null when no response URI is set for the default zone.
			return uri == null ? null : uri.AbsoluteUri;
		}

		/// <summary>
		/// Counts the number of SharePoint web front end (WFE) servers.
		/// </summary>
		/// <param name="farm">The farm.</param>
		public static int CountWebFrontendServers(this SPFarm farm)
		{
			var result = 0;
			foreach (SPServer server in farm.Servers)
			{
				// A single server counts as one front end.
				if (server.Role == SPServerRole.WebFrontEnd || server.Role == SPServerRole.SingleServer)
				{
					result++;
				}
				else if (server.Role == SPServerRole.Application)
				{
					// An application server adds one for each web service instance that is not
					// disabled and not named WSS_Administration. Two such instances add two.
					foreach (SPServiceInstance si in server.ServiceInstances)
					{
						if (si is SPWebServiceInstance && si.Name != "WSS_Administration" && si.Status != SPObjectStatus.Disabled)
						{
							result++;
						}
					}
				}
			}
			return result;
		}
	}
}

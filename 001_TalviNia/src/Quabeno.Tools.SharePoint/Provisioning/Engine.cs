using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Provisioning
{
    /// <summary>
    /// Performs provisioning action in relation to an instance of a class implementing <see cref="Provisioning" />.
    /// </summary>
    internal class Engine
    {
        /// <summary>
        /// Invokes a provisioning action.
        /// </summary>
        /// <param name="plan">A provisioning plan.</param>
        /// <param name="web">SP web the provisioning is to take place on.</param>
        public void Provision(ProvisioningPlan plan, SPWeb web)
        {
            plan.Web = web;
            for (int i = 0; i < plan.Count; i++)
            {
                plan.GetProvisioning(i).Provision();
            }
        }
    }
}

namespace Quabeno.Tools.SharePoint.Provisioning
{
    /// <summary>
    /// Represents a single provisioning action.
    /// </summary>
    public abstract class Provisioning
    {
        /// <summary>
        /// Starts the provisioning process.
        /// </summary>
        public abstract void Provision();

        /// <summary>
        /// Gets or sets the type of the provisioning.
        /// This property determines the behavior of the provisioning action (create, ensure...).
        /// </summary>
        /// <value>
        /// The type of the provisioning.
        /// </value>
        public ProvisioningType Type { get; set; }

        /// <summary>
        /// Gets or sets the provisioning plan that this provision action is part of.
        /// </summary>
        /// <value>
        /// The provisioning plan.
        /// </value>
        public ProvisioningPlan Plan { get; set; }
    }
}

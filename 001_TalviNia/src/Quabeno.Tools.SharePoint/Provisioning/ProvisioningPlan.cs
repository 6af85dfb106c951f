using Microsoft.SharePoint;
using System.Collections.Generic;

namespace Quabeno.Tools.SharePoint.Provisioning
{
    /// <summary>
    /// Represents a provisioning plan to be executed at a provided Web (<see cref="Web"/>).
    /// This class is the root of checking, creating, and ensuring site assets (SharePoint fields etc.).
    /// </summary>
    /// <seealso cref="Provisioning"/>
    public class ProvisioningPlan
    {
        /// <summary>
        /// Actions are kept in the order they were added; the index passed to GetProvisioning
        /// refers to this order.
        /// </summary>
        private IList<Provisioning> actions;

        /// <summary>
        /// Constructs a new instance of the <see cref="ProvisioningPlan"/> class.
        /// </summary>
        public ProvisioningPlan()
        {
            // A new plan starts empty, with Count 0.
            this.actions = new List<Provisioning>();
        }

        /// <summary>
        /// Gets or sets the web where the provisioning will be executed.
        /// </summary>
        /// <value>
        /// The web.
        /// </value>
        public SPWeb Web { get; set; }

        /// <summary>
        /// Gets the count of actions being executed.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count { get { return this.actions.Count; } }

        /// <summary>
        /// Adds the action.
        /// </summary>
        /// <param name="provisioning">The provisioning.</param>
        public void AddAction(Provisioning provisioning)
        {
            // The plan is attached before the action is stored, because Provision reads Plan.Web.
            // A null action fails here, so the list never holds null.
            provisioning.Plan = this;
            // Adding the same action twice stores it twice.
            this.actions.Add(provisioning);
        }

        /// <summary>
        /// Gets the provisioning.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public Provisioning GetProvisioning(int index)
        {
            // Valid indices run from 0 to Count - 1; any other index throws from the list indexer.
            return this.actions[index];
        }
    }
}

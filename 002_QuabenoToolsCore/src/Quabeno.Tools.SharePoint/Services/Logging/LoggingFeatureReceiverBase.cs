/*
 * Feature receiver that creates and saves a logging service when the feature is installed and
 * deletes it while uninstalling; subclasses decide how the service is created and looked up.
 */
using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Services.Logging
{
    internal abstract class LoggingFeatureReceiverBase : SPFeatureReceiver
    {
        public abstract LoggingServiceBase CreateLoggingServiceInstance();

        public abstract LoggingServiceBase GetLoggingServiceInstance();

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            LoggingServiceBase service = this.CreateLoggingServiceInstance();
            service.Update(true);
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            LoggingServiceBase service = this.GetLoggingServiceInstance();
            // The lookup may return null, in which case uninstalling deletes nothing.
            if (service != null)
            {
                service.Delete();
            }
        }
    }
}

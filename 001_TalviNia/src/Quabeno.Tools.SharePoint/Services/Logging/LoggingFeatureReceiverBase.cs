/*
 * Feature receiver that saves a farm logging service when its feature is installed and deletes it
 * when the feature is uninstalled; subclasses supply the service for each step.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Quabeno.Tools.SharePoint.Services.Logging
{
    abstract class LoggingFeatureReceiverBase : SPFeatureReceiver
    {
        public abstract LoggingServiceBase CreateLoggingServiceInstance();

        public abstract LoggingServiceBase GetLoggingServiceInstance();

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            LoggingServiceBase loggingSvc = CreateLoggingServiceInstance();
            
            // Saves the newly created service object through SharePoint's persisted-object Update,
            // passing true.
            loggingSvc.Update(true);
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            LoggingServiceBase loggingSvc = GetLoggingServiceInstance();

            // A null service means there is nothing to remove, so uninstalling then does nothing.
            if (loggingSvc != null) loggingSvc.Delete();
        }
    }
}

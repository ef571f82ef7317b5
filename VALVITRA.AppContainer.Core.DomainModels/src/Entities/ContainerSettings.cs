/*
 * Bundle passed to SaveSettings, whose fields match the getters that the settings repository and
 * service expose.
 */
namespace VALVITRA.AppContainer.Core.DomainModels.Entities
{
    public class ContainerSettings
    {
        public string AppIdentifier { get; set; }
        public string ApiBaseUrl { get; set; }
        public string ApiKey { get; set; }
        public string ApplicationVersionNumber { get; set; }
        public string SalesRepDefaultPhotoUrl { get; set; }
        public string AnalyticsKey { get; set; }
        public bool EnableProductUpdates { get; set; }

        public bool ChatbotEnabled { get; set; }
    }
}

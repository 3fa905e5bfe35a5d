/*
 * Supplies the notification server address, which falls back to a fixed default when the setting
 * is missing, and the topic name.
 */
namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleJalneLixInfoService : IGoogleJalneLixInfoService
    {
        public string JalneLixAddress => Server.Config.AppSettings.Get("JalneLixAddress") ?? "https://agent2.notify-hub.example:8443";

        public string TopicName => "jalnelix";
    }
}

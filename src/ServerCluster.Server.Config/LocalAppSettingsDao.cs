namespace PELDEBEX.ServerCluster.Server.Config;

/// <summary>
/// The local settings from App.config.
/// </summary>
public class LocalAppSettingsDao : ILocalAppSettingsDao
{
  public string PublicSubscriptionAccessKey => AppSettings.Get("PublicSubscriptionAccessKey");
  public string PublicSubscriptionAccessSecret => AppSettings.Get("PublicSubscriptionAccessSecret");
}

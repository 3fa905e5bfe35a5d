namespace PELDEBEX.ServerCluster.Server.Config;

/// <summary>
/// The server's local settings.
/// </summary>
public interface ILocalAppSettingsDao
{
  string PublicSubscriptionAccessKey { get; }
  string PublicSubscriptionAccessSecret { get; }
}

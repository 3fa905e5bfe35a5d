using PELDEBEX.ServerCluster.Server.Config;

namespace PELDEBEX.ServerCluster.Sync.Google.Auth;

/// <summary>
/// The OAuth client id and secret of the settings.
/// </summary>
public class GoogleAuthInfoService : IGoogleAuthInfoService
{
  public string GetGoogleAuthClientId() => AppSettings.Get("GoogleClientId");

  public string GetGoogleAuthClientSecret() => AppSettings.Get("GoogleClientSecret");
}

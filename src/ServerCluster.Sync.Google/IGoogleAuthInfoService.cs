namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The OAuth client the back end presents to Google.
/// </summary>
public interface IGoogleAuthInfoService
{
  string GetGoogleAuthClientId();
  string GetGoogleAuthClientSecret();
}

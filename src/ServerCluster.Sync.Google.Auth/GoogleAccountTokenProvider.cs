using Google.Apis.Auth.OAuth2;

namespace PELDEBEX.ServerCluster.Sync.Google.Auth;

/// <summary>
/// The credential of one account's stored token.
/// </summary>
public class GoogleAccountTokenProvider
{
  public GoogleAccountTokenProvider(UserCredential userCredential)
  {
    UserCredential = userCredential;
  }

  public UserCredential UserCredential { get; }
}

using PELDEBEX.ServerCluster.Sync.Google.Auth;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Gives the credential of the account whose stored token has the given id.
/// </summary>
public interface IGoogleAccountTokenProviderFactory
{
  Task<GoogleAccountTokenProvider> CreateTokenProvider(Guid googleTokenId);
}

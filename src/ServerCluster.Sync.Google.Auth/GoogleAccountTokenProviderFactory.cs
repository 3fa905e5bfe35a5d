using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google.Auth;

/// <summary>
/// Finds the account whose stored token has the id and builds a credential from its refresh token,
/// refreshed at the token server of the settings, as the API services' own credentials are.
/// </summary>
public class GoogleAccountTokenProviderFactory : IGoogleAccountTokenProviderFactory
{
  private readonly ISyncAccountService syncAccountService;
  private readonly IGoogleAuthInfoService googleAuthInfoService;

  public GoogleAccountTokenProviderFactory(ISyncAccountService syncAccountService, IGoogleAuthInfoService googleAuthInfoService)
  {
    this.syncAccountService = syncAccountService;
    this.googleAuthInfoService = googleAuthInfoService;
  }

  public async Task<GoogleAccountTokenProvider> CreateTokenProvider(Guid googleTokenId)
  {
    var account = (await syncAccountService.LoadAllGoogleAccount()).First(e => e.Token.Id == googleTokenId);
    var flow = new GoogleAuthorizationCodeFlow(new TokenServerFlowInitializer
    {
      ClientSecrets = new ClientSecrets
      {
        ClientId = googleAuthInfoService.GetGoogleAuthClientId(),
        ClientSecret = googleAuthInfoService.GetGoogleAuthClientSecret()
      }
    });
    return new GoogleAccountTokenProvider(new UserCredential(flow, account.EmailAddress, new TokenResponse { RefreshToken = account.Token.RefreshToken }));
  }
}

using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using PELDEBEX.ServerCluster.Server.Config;

namespace PELDEBEX.ServerCluster.Sync.Google.Auth;

/// <summary>
/// A Google flow initializer whose token server is the GoogleTokenServerUrl setting (Google's own when
/// empty); the token server URL can only be given to the initializer's constructor.
/// </summary>
public class TokenServerFlowInitializer : GoogleAuthorizationCodeFlow.Initializer
{
  public TokenServerFlowInitializer()
    : base(GoogleAuthConsts.OidcAuthorizationUrl, AppSettings.Get("GoogleTokenServerUrl") ?? GoogleAuthConsts.OidcTokenUrl, GoogleAuthConsts.RevokeTokenUrl)
  {
  }
}

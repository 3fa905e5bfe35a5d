/*
 * Builds Google Calendar, People and Gmail client services for derived sync classes, each
 * configured with the same API root from settings and the same application name. A client can be
 * built from a stored token id, which awaits a credential from the token provider factory, or
 * directly from a raw refresh token. In the refresh-token path, a credential is assembled locally
 * from the configured client id and secret. Nothing is cached, so every call creates a new
 * initializer and client.
 */
using System;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Services;
using Google.Apis.Calendar.v3;
using Google.Apis.Gmail.v1;
using System.Reflection;
using Google.Apis.PeopleService.v1;
using PELDEBEX.Utils.Common;
using PELDEBEX.ServerCluster.Server.Config;
using Microsoft.Extensions.Logging;

namespace PELDEBEX.ServerCluster.Sync.Google;

public abstract class GoogleApiService
{
	private readonly IGoogleAccountTokenProviderFactory m_googleAccountTokenProviderFactory;
    private readonly IGoogleAuthInfoService m_googleAuthInfoService;
    protected readonly ILogger m_logger;

    protected GoogleApiService(IGoogleAccountTokenProviderFactory googleAccountTokenProviderFactory, IGoogleAuthInfoService googleAuthInfoService)
	{
		m_googleAccountTokenProviderFactory = googleAccountTokenProviderFactory;
        m_googleAuthInfoService = googleAuthInfoService;
        // GetCurrentMethod here is the constructor, so its declaring type is always
        // GoogleApiService and every subclass logs under the base class category.
        m_logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType!);
    }

    /// <summary>
    /// The token-id overloads await the factory and reuse its UserCredential as the HTTP client
    /// initializer.
    /// </summary>
    protected async Task<CalendarService> CreateCalendarService(Guid googleTokenId)
    {
        var initializer = await CreateInitializer(googleTokenId);
        return new CalendarService(initializer);
    }

    protected async Task<PeopleServiceService> CreatePeopleServiceService(Guid googleTokenId)
    {
        var initializer = await CreateInitializer(googleTokenId);
        return new PeopleServiceService(initializer);
    }

    protected async Task<GmailService> CreateGmailService(Guid googleTokenId)
    {
        var initializer = await CreateInitializer(googleTokenId);
        return new GmailService(initializer);
    }

    /// <summary>
    /// The refresh-token overloads are synchronous because the credential is built in memory with
    /// no factory lookup.
    /// </summary>
    protected CalendarService CreateCalendarService(string refreshToken)
    {
        return new CalendarService(Initializer(refreshToken));
    }
    
    protected GmailService CreateGmailService(string refreshToken)
	{
		return new GmailService(Initializer(refreshToken));
    }

    private async Task<BaseClientService.Initializer> CreateInitializer(Guid googleTokenId)
    {
        var googleTokenProvider = await m_googleAccountTokenProviderFactory.CreateTokenProvider(googleTokenId);
        return new BaseClientService.Initializer
        {
            HttpClientInitializer = googleTokenProvider.UserCredential,
            BaseUri = AppSettings.Get("GoogleApiRoot"),
            ApplicationName = "PeldebexSyncService",
        };
    }

    private BaseClientService.Initializer Initializer(string refreshToken)
    {
        return new BaseClientService.Initializer
        {
            HttpClientInitializer = UserCredential(refreshToken),
            BaseUri = AppSettings.Get("GoogleApiRoot"),
            ApplicationName = "PeldebexSyncService"
        };
    }

    private UserCredential UserCredential(string refreshToken)
    {
        var clientSecrets = new ClientSecrets
        {
            ClientId = m_googleAuthInfoService.GetGoogleAuthClientId(),
            ClientSecret = m_googleAuthInfoService.GetGoogleAuthClientSecret()

        };
        // Only the refresh token is set, so the response carries no access token when the
        // credential is built.
        var token = new TokenResponse
        {

            RefreshToken = refreshToken
        };
        // The flow holds the client secrets the credential needs to exchange the refresh token.
        var googleAuthorizationCodeFlow = new GoogleAuthorizationCodeFlow(new Auth.TokenServerFlowInitializer
        {
            ClientSecrets = clientSecrets
        });

        return new UserCredential(googleAuthorizationCodeFlow, null!, token);
    }
}

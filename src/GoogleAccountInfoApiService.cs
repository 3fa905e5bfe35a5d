/*
 * Reads Google account details for a user known only by a refresh token: display name, owned
 * calendars, Gmail labels and the inbox label. Each public method builds a fresh API client
 * through CreateServiceInitializer and disposes it when the method ends, so no per-user state
 * survives between calls. The client's credential combines the application's client id and secret,
 * taken from IGoogleAuthInfoService, with the caller's refresh token. Its base URI comes from the
 * "GoogleApiRoot" setting. Three methods log failures and rethrow them wrapped in
 * ApplicationException, while GetInboxLabel lets exceptions pass through unchanged.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Oauth2.v2;
using Google.Apis.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PELDEBEX.Utils.Common;
using PELDEBEX.ServerCluster.Server.Config;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleAccountInfoApiService : IGoogleAccountInfoApiService
    {
        private readonly ILogger logger;
        private readonly IGoogleAuthInfoService googleAuthInfoService;

        public GoogleAccountInfoApiService(IGoogleAuthInfoService googleAuthInfoService)
        {
            // The logger category is the declaring type found by reflection, so it follows this
            // class even if the class is renamed.
            logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
            this.googleAuthInfoService = googleAuthInfoService;
        }

        private CalendarService CreateCalendarService(string refreshToken)
        {
            return new CalendarService(CreateServiceInitializer(refreshToken));
        }

        private GmailService CreateEmailService(string refreshToken)
        {
            return new GmailService(CreateServiceInitializer(refreshToken));
        }

        private Oauth2Service CreateUserInfoService(string refreshToken)
        {
            return new Oauth2Service(CreateServiceInitializer(refreshToken));
        }

        /// <summary>
        /// All three client types share this initializer, so they use the same credential setup and
        /// base URI.
        /// </summary>
        private BaseClientService.Initializer CreateServiceInitializer(string refreshToken)
        {
            var credential = GetGoogleUserCredential(refreshToken);
            return new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                BaseUri = AppSettings.Get("GoogleApiRoot"),
                ApplicationName = "Synchro-NET"
            };
        }

        public async Task<string> GetUserDisplayName(string refreshToken)
        {
            try
            {
                // The using declaration disposes the client once the name has been read or an
                // exception leaves the method.
                using var userInfoService = CreateUserInfoService(refreshToken);
                var userInfo = await userInfoService.Userinfo.Get().ExecuteAsync();
                return userInfo.Name;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error in Google REST API during call to get user information");
                // The original exception stays available as InnerException after the wrap.
                throw new System.ApplicationException("Error in Google REST API during call to get user information", ex);
            }
        }

        public async Task<IList<CalendarListEntry>> LoadAllCalendars(string refreshToken)
        {
            try
            {
                using var calendarService = CreateCalendarService(refreshToken);
                var calendars = await calendarService.CalendarList.List().ExecuteAsync();
                // Keeps only calendars whose AccessRole matches "owner" under EqualsInvariant, so
                // shared or read-only calendars are dropped.
                return calendars.Items
                    .Where(e => e.AccessRole.EqualsInvariant("owner"))
                    .ToList();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error in Google REST API during call to list calendars");
                throw new System.ApplicationException("Error in Google REST API during call to list calendars", ex);
            }
        }

        public async Task<IList<Label>> LoadAllEmailLabels(string refreshToken)
        {
            try
            {
                using var emailService = CreateEmailService(refreshToken);
                // "me" makes the call act on the account that owns the refresh token.
                var emailLabels = await emailService.Users.Labels.List("me").ExecuteAsync();
                return emailLabels.Labels;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error in Google REST API during call to get user information");
                throw new System.ApplicationException("Error in Google REST API during call to get user information", ex);
            }
        }

        public async Task<Label> GetInboxLabel(string refreshToken)
        {
            // Unlike the other public methods, there is no catch here, so API errors reach the
            // caller unwrapped and are not logged.
            using var emailService = CreateEmailService(refreshToken);
            var inboxLabels = await emailService.Users.Labels.Get("me", "Inbox").ExecuteAsync();
            return inboxLabels;
        }

        /// <summary>
        /// A new flow and credential are built on every call, and the client id and secret are
        /// looked up again each time.
        /// </summary>
        private UserCredential GetGoogleUserCredential(string refreshToken)
        {
            var clientSecrets = new ClientSecrets()
            {
                ClientId = googleAuthInfoService.GetGoogleAuthClientId(),
                ClientSecret = googleAuthInfoService.GetGoogleAuthClientSecret()
            };
            var tokenResponse = new TokenResponse()
            {
                RefreshToken = refreshToken
            };
            var flow = new GoogleAuthorizationCodeFlow(new Auth.TokenServerFlowInitializer
            {
                ClientSecrets = clientSecrets
            });
            // The user id is null, and the token response carries only a refresh token with no
            // access token, so the credential must obtain an access token through the flow when
            // the first request is sent.
            return new UserCredential(flow, null, tokenResponse);
        }
    }
}

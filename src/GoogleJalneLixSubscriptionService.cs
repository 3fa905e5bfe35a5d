/*
 * Keeps a SignalR hub connection to the notification server, which is stored on the caller's
 * subscription record. ReConnect builds and starts a connection when the record has none and
 * restarts one that is not Connected. Otherwise it does nothing. Each new connection registers one
 * handler per listener-dictionary entry. It authenticates with a token that is fetched over HTTP
 * using the stored access key, the access secret and the email address.
 */
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.Utils.Common;
using PELDEBEX.Utils.Web;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleJalneLixSubscriptionService : IGoogleJalneLixSubscriptionService
    {
        private IGoogleJalneLixInfoService _googleJalneLixInfoService;
        private ILocalAppSettingsDao _localAppSettingsDao;
        private readonly ILogger _logger;

        public GoogleJalneLixSubscriptionService(IGoogleJalneLixInfoService googleJalneLixInfoService, ILocalAppSettingsDao localAppSettingsDao)
        {
            _googleJalneLixInfoService = googleJalneLixInfoService;
            _localAppSettingsDao = localAppSettingsDao;
            _logger = AppLogger.CreateLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
        }

        /// <summary>
        /// Returns true when a connection was created or restarted and false when it was already
        /// connected. The listener dictionary is only used when the record has no connection yet,
        /// so changing it later does not affect an existing connection.
        /// </summary>
        public async Task<bool> ReConnect(
            GoogleJalneLixSubscriptionInfo googleJalneLixSubscriptionInfo,
            string emailAddress,
            IDictionary<string, Action<ISet<string>>> listenerDic)
        {
            var hubConnection = googleJalneLixSubscriptionInfo.HubConnection;

            if (hubConnection == null)
            {
                // The new connection is stored back on the record so that later calls restart or
                // reuse it instead of building another.
                googleJalneLixSubscriptionInfo.HubConnection = await Connect(emailAddress, listenerDic);
                return true;
            }

            if (IsConnected(hubConnection) == false)
            {
                await StartConnection(hubConnection);
                return true;
            }

            return false;
        }

        private async Task<HubConnection> Connect(
            string emailAddress,
            IDictionary<string, Action<ISet<string>>> listenerDic)
        {
            var uriBuilder = new UriBuilder(_googleJalneLixInfoService.JalneLixAddress);
            // Setting Path replaces any path in the configured address, so "host:8443/x" becomes
            // "host:8443/gmailHub".
            uriBuilder.Path = $"/gmailHub";

            var hubConnection = new HubConnectionBuilder()
                .WithUrl(uriBuilder.Uri, options =>
                {
                    // The client calls this provider when it connects, so each start or restart
                    // fetches a new token rather than reusing an old one.
                    options.AccessTokenProvider = () => GetJalneLixToken(emailAddress);
                })
                .Build();

            foreach (var keyValuePair in listenerDic)
            {
                var key = keyValuePair.Key;

                // Each handler captures its own dictionary entry, so a message named by a key
                // invokes only that key's action.
                hubConnection.On<ISet<string>>(key, (resourceTypes) =>
                {
                    try
                    {
                        keyValuePair.Value(resourceTypes);
                    }
                    catch (Exception e)
                    {
                        // A failing listener is logged and its exception is swallowed here, so it
                        // is not passed on to the connection's message dispatch.
                        _logger.LogError(e, $"Xử lý báo có thay đổi");
                    }
                });
            }

            await StartConnection(hubConnection);

            return hubConnection;
        }

        private async Task<string> GetJalneLixToken(string emailAddress)
        {
            var accessKey = _localAppSettingsDao.PublicSubscriptionAccessKey;
            var accessSecret = _localAppSettingsDao.PublicSubscriptionAccessSecret;

            // A new HttpClient is created for each token request and disposed when the request
            // finishes.
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(_googleJalneLixInfoService.JalneLixAddress);

                var response = await client.PostAsJsonAsync("/api/AuthToken", new Dictionary<string, string>
                {
                    { "accessKey", accessKey },
                    { "accessSecret", accessSecret },
                    { "emailAddress", emailAddress },
                });

                response.EnsureSuccessResponse();

                // The whole response body is returned unchanged as the bearer token.
                var jalneLixToken = await response.Content.ReadAsStringAsync();

                return jalneLixToken;
            }
        }

        private bool IsConnected(HubConnection hubConnection)
        {
            return hubConnection.State == HubConnectionState.Connected;
        }

        private Task StartConnection(HubConnection hubConnection)
        {
            return hubConnection.StartAsync();
        }
    }
}

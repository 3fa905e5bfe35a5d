/*
 * Keeps a live subscription for one Google account and turns its calendar notifications into sync
 * triggers. Each Run asks the subscription service to reconnect with one shared info object that
 * holds the hub connection, and registers NotifyCalendarEvent as the handler for the Google
 * calendar event key. A successful reconnect raises ReconnectEvent; any exception is logged and
 * raises ConnectErrorEvent, and retrying is left to the next ten-second Interval. Dispose stops
 * the hub connection kept in that same info object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleAccountCalendarJalneLixSubscriptionService : IGoogleAccountCalendarJalneLixSubscriptionService
    {
        private static readonly ILogger _logger = AppLogger.CreateLogger(MethodInfo.GetCurrentMethod()?.DeclaringType);
        private readonly GoogleAccount _googleAccount;
        private readonly IGoogleJalneLixSubscriptionService _googleJalneLixSubscriptionService;
        private readonly IGoogleAccountCalendarSubscriptionService _googleAccountCalendarSubscriptionService;
        private readonly IGoogleAccountEventService _googleAccountEventService;
        private readonly GoogleJalneLixSubscriptionInfo _googleJalneLixSubscriptionInfo;

        public GoogleAccountCalendarJalneLixSubscriptionService(GoogleAccount googleAccount, IGoogleJalneLixSubscriptionService googleJalneLixSubscriptionService, IGoogleAccountCalendarSubscriptionService googleAccountCalendarSubscriptionService, IGoogleAccountEventService googleAccountEventService)
        {
            _googleAccount = googleAccount;
            _googleJalneLixSubscriptionService = googleJalneLixSubscriptionService;
            _googleAccountCalendarSubscriptionService = googleAccountCalendarSubscriptionService;
            _googleAccountEventService = googleAccountEventService;
            // One info object is created per instance and reused by every Run, so reconnects and
            // Dispose see the same hub connection.
            _googleJalneLixSubscriptionInfo = new GoogleJalneLixSubscriptionInfo();
        }

        public string Name => "GoogleAccountCalendarJalneLixSubscriptionService";

        /// <summary>
        /// Derived from the calendar subscription service's Index, for example 5 gives 6, so this
        /// service always sits one after it.
        /// </summary>
        public int Index => _googleAccountCalendarSubscriptionService.Index + 1;

        public bool AutoSync => true;

        public TimeSpan Interval => TimeSpan.FromSeconds(10);

        public Task Initialize()
        {
            return Task.CompletedTask;
        }

        public async Task Run(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
        {
            try
            {
                var result = await _googleJalneLixSubscriptionService.ReConnect(_googleJalneLixSubscriptionInfo,
                    _googleAccount.EmailAddress, new Dictionary<string, Action<ISet<string>>>
                    {
                        {
                            GoogleJalneLixSubscriptionEvent.GoogleCalendarEvent, NotifyCalendarEvent
                        }
                    });

                // ReConnect's boolean decides whether listeners hear of a reconnect; false raises
                // no event.
                if (result)
                {
                    ReconnectEvent?.Invoke();
                }
            }
            catch (Exception e)
            {
                // The exception is swallowed, so Run completes normally and the next period can
                // try again.
                _logger.LogError(e, $"{Name} reconnect error, it will retry in next check period");
                ConnectErrorEvent?.Invoke();
            }
        }

        public async Task Dispose()
        {
            // A null connection means there is nothing to stop.
            if (_googleJalneLixSubscriptionInfo.HubConnection != null)
            {
                try
                {
                    await _googleJalneLixSubscriptionInfo.HubConnection.StopAsync(default);
                }
                catch (Exception e)
                {
                    // Stop failures are logged rather than rethrown, so Dispose still completes.
                    _logger.LogError(e, $"{Name} stop hub connection error");
                }
            }
        }

        public event Action ReconnectEvent;
        public event Action ConnectErrorEvent;

        private void NotifyCalendarEvent(ISet<string> e)
        {
            // Notifications whose set lacks the calendar type name are ignored, so only calendar
            // changes trigger a sync.
            if (!e.Contains(Constants.CalendarTypeName))
            {
                return;
            }

            try
            {
                // Failures are logged here so they do not escape into the subscription callback.
                _googleAccountEventService.TriggerCalendarSyncEvent();
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Service manual trigger fail");
            }
        }
    }
}

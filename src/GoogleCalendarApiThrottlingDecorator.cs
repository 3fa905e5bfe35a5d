/*
 * Wraps another Google Calendar API service so that every one of its six operations first awaits
 * the throttling service, keyed by the caller's Google token id with a fixed 100 ms duration, and
 * only then forwards the unchanged arguments to the wrapped service. The wrapped service's result
 * or exception reaches the caller as is.
 */
using System;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3.Data;

using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google {

    public class GoogleCalendarApiThrottlingDecorator
        : IGoogleCalendarApiService {

        /// <summary>
        /// Assigned only in the constructor; every call is forwarded to this instance after
        /// throttling.
        /// </summary>
        private IGoogleCalendarApiService _decoratedGoogleCalendarApiService;
        private IThrottlingService<Guid> _throttlingService;

        /// <summary>
        /// Applies to every method alike, so the calls share one delay setting rather than each
        /// having its own.
        /// </summary>
        private readonly TimeSpan _throttlingDuration;

        public GoogleCalendarApiThrottlingDecorator(
                IGoogleCalendarApiService decoratedGoogleCalendarApiService,
                IThrottlingService<Guid> throttlingService) {
            this._decoratedGoogleCalendarApiService = decoratedGoogleCalendarApiService;
            this._throttlingService = throttlingService;

            this._throttlingDuration = TimeSpan.FromMilliseconds(100);
        }

        public async Task<Event> Get(
                Guid googleTokenId, string calendarId, string eventId) {
            // Throttling is awaited before the forward, so if it throws, the wrapped call never
            // runs. The key is the token id, so different tokens are passed to the throttler as
            // separate keys.
            await this._throttlingService.Throttle(
                googleTokenId, this._throttlingDuration);

            return await this._decoratedGoogleCalendarApiService.Get(
                googleTokenId, calendarId, eventId);
        }

        public async Task<Event> Save(
                Guid googleTokenId, string calendarId, Event @event) {
            await this._throttlingService.Throttle(
                googleTokenId, this._throttlingDuration);

            return await this._decoratedGoogleCalendarApiService.Save(
                googleTokenId, calendarId, @event);
        }

        public async Task<Event> Update(
            Guid googleTokenId, string calendarId, Event @event) {
            await this._throttlingService.Throttle(
                googleTokenId, this._throttlingDuration);

            return await this._decoratedGoogleCalendarApiService.Update(
                googleTokenId, calendarId, @event);
        }

        public async Task Delete(
            Guid googleTokenId, string calendarId, string eventId) {
            await this._throttlingService.Throttle(
                googleTokenId, this._throttlingDuration);

            await this._decoratedGoogleCalendarApiService.Delete(
                googleTokenId, calendarId, eventId);
        }

        /// <summary>
        /// A null sync token, the default, is forwarded as null; this decorator does not choose
        /// between a full and an incremental load.
        /// </summary>
        public async Task<SyncApiResult<Event>> LoadAllHeaders(
                Guid googleTokenId, string calendarId, string nextSyncToken = null) {
            await this._throttlingService.Throttle(
                googleTokenId, this._throttlingDuration);

            return await this._decoratedGoogleCalendarApiService.LoadAllHeaders(
                googleTokenId, calendarId, nextSyncToken);
        }

        /// <summary>
        /// Same throttle-then-forward order as the other methods.
        /// </summary>
        public async Task<string> GetICalUID(
                Guid googleTokenId, string calendarId, string eventId) {
            await this._throttlingService.Throttle(
                googleTokenId, this._throttlingDuration);
            
            return await this._decoratedGoogleCalendarApiService.GetICalUID(
                googleTokenId, calendarId, eventId);
        }

    }

}

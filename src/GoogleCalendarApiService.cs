/*
 * Wraps Google Calendar event operations (get, insert, update, delete, full or incremental
 * listing, and iCalUID lookup) for a stored Google token id. Each method builds its own calendar
 * service through the base class's CreateCalendarService and disposes it when the call ends, so
 * calls share no client state. Delete and GetICalUID absorb missing-event errors, while other API
 * errors reach the caller. LoadAllHeaders pages through the list results and returns the collected
 * events together with the sync token for the next incremental run.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleCalendarApiService
        : GoogleApiService, IGoogleCalendarApiService
    {
        public GoogleCalendarApiService(
            IGoogleAccountTokenProviderFactory googleAccountTokenProviderFactory,
            IGoogleAuthInfoService googleAuthInfoService)
            : base(googleAccountTokenProviderFactory, googleAuthInfoService)
        {
        }

        /// <inheritdoc/>
        public async Task<global::Google.Apis.Calendar.v3.Data.Event> Get(
            Guid googleTokenId, string calendarId, string eventId)
        {
            using (var service = await CreateCalendarService(googleTokenId))
            {
                // http://developers.google.com/google-apps/calendar/v3/reference/events/get
                return await service.Events.Get(calendarId, eventId).ExecuteAsync();
            }
        }

        /// <inheritdoc/>
        public async Task<global::Google.Apis.Calendar.v3.Data.Event> Save(Guid googleTokenId, string calendarId, global::Google.Apis.Calendar.v3.Data.Event @event)
        {
            using (var service = await CreateCalendarService(googleTokenId))
            {
                return await service.Events.Insert(@event, calendarId).ExecuteAsync();
            }
        }

        /// <inheritdoc/>
        public async Task<global::Google.Apis.Calendar.v3.Data.Event> Update(Guid googleTokenId, string calendarId, global::Google.Apis.Calendar.v3.Data.Event @event)
        {
            using (var service = await CreateCalendarService(googleTokenId))
            {
                // The target event is taken from @event.Id, so the event passed in must already
                // carry its Google id.
                return await service.Events.Update(@event, calendarId, @event.Id).ExecuteAsync();
            }
        }

        /// <inheritdoc/>
        public async Task Delete(Guid googleTokenId, string calendarId, string eventId)
        {
            try
            {
                using (var service = await CreateCalendarService(googleTokenId))
                {
                    await service.Events.Delete(calendarId, eventId).ExecuteAsync();
                }
            }
            catch (global::Google.GoogleApiException tx)
            {
                // Gone or NotFound means the event is already absent, so repeated deletes succeed
                // quietly; any other status is rethrown with its original stack.
                if (tx.HttpStatusCode != HttpStatusCode.Gone &&
                    tx.HttpStatusCode != HttpStatusCode.NotFound)
                {
                    throw;
                }
            }
        }

        /// <inheritdoc/>
        public async Task<SyncApiResult<global::Google.Apis.Calendar.v3.Data.Event>> LoadAllHeaders(
            Guid googleTokenId, string calendarId, string nextSyncToken = null)
        {
            // Partial-response mask: items carry only these properties, and nextSyncToken and
            // nextPageToken must stay listed or the loop and the returned result lose their
            // tokens.
            var fields = "nextSyncToken,nextPageToken,items(id,iCalUID,organizer,start,end,summary,attendees,recurrence,creator,description,visibility,reminders,transparency,colorId,updated,status,recurringEventId,originalStartTime,location)";
            var items = new List<global::Google.Apis.Calendar.v3.Data.Event>();
            global::Google.Apis.Calendar.v3.Data.Events events;

            using (var service = await CreateCalendarService(googleTokenId))
            {
                var googleEventsListRequest = service.Events.List(calendarId);
                do
                {
                    googleEventsListRequest.MaxResults = 500;
                    // With SingleEvents false, recurring series come back as one master event with
                    // its recurrence rules, and exceptions come back as separate items with
                    // recurringEventId set.
                    googleEventsListRequest.SingleEvents = false;
                    googleEventsListRequest.Fields = fields;
                    // sorting option (only supported when next sync token is null)
                    googleEventsListRequest.OrderBy = EventsResource.ListRequest.OrderByEnum.Updated;
                    // A sync token turns the request into an incremental listing of changes since
                    // that token, and ordering is cleared because it cannot be combined with a
                    // sync token.
                    if (nextSyncToken != null)
                    {
                        googleEventsListRequest.SyncToken = nextSyncToken;
                        googleEventsListRequest.OrderBy = null;
                    }

                    events = await googleEventsListRequest.ExecuteAsync();
                    items.AddRange(events.Items);
                    // Pauses 100 ms after every page, so a listing of three pages adds about 300
                    // ms.
                    await Task.Delay(100);
                    // The loop stops when a page has no next page token, and the sync token is
                    // read from that final response in the return below.
                    googleEventsListRequest.PageToken = events.NextPageToken;
                }
                while (events.NextPageToken != null);
            }

            return new SyncApiResult<global::Google.Apis.Calendar.v3.Data.Event>(items, events.NextSyncToken);
        }

        /// <inheritdoc/>
        public async Task<string> GetICalUID(Guid googleTokenId, string calendarId, string eventId)
        {
            string fields = "iCalUID";

            using (var service = await CreateCalendarService(googleTokenId))
            {
                var request = service.Events.Get(calendarId, eventId);
                // Requests only the iCalUID field, keeping the response minimal.
                request.Fields = fields;
                try
                {
                    var result = await request.ExecuteAsync();
                    return result.ICalUID;
                }
                catch (global::Google.GoogleApiException tx)
                {
                    // NotFound yields null so callers can treat a missing event as having no
                    // iCalUID; any other status is rethrown.
                    if (tx.HttpStatusCode == HttpStatusCode.NotFound)
                        return null;
                    else throw;
                }
            }
        }      
    }
}

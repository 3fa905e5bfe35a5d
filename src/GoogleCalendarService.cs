/*
 * Wraps the Google Calendar v3 API for one user. The constructor builds an OAuth user credential
 * from the given access and refresh tokens and the client id and secret read from settings. Every
 * other method sends its requests through the single CalendarService created there. Owned
 * calendars are listed and mapped into Folder records, event listing walks every result page, and
 * the remaining methods each run one synchronous get, update, insert or delete request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Email.Capture;

using PELDEBEX.ServerCluster.Server.Config;
using EventReminder = PELDEBEX.ServerCluster.Email.Capture.EventReminder;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleCalendarService : IGoogleCalendarService
    {
        private readonly CalendarService _service;

        public GoogleCalendarService(ILocalAppSettingsDao localAppSettingsDao, string accessToken, string refreshToken)
        {
            // The token is assembled by hand with a fixed Bearer type and a one-hour lifetime; the
            // refresh token lets the auth flow obtain a new access token once this one counts as
            // expired.
            var credentials = new TokenResponse
            {
                AccessToken = accessToken,
                TokenType = "Bearer",
                ExpiresInSeconds = 3600,
                RefreshToken = refreshToken,
                Issued = new DateTime(2015, 2, 10, 18, 3, 41, 834)
            };

            var secrets = new ClientSecrets
            {
                ClientId = localAppSettingsDao.GoogleSyncClientId,
                ClientSecret = localAppSettingsDao.GoogleSyncClientSecret
            };

            var initializer = new GoogleAuthorizationCodeFlow.Initializer
            {
                ClientSecrets = secrets
            };

            var authFlow = new GoogleAuthorizationCodeFlow(initializer);
            // Requests made through the service below are authorized by this credential, which
            // combines the flow's client secrets with the supplied tokens.
            var credential = new UserCredential(authFlow, "", credentials);

            _service = new CalendarService(new BaseClientService.Initializer {
                HttpClientInitializer = credential,
                ApplicationName = "Scripti"});

        }

   
        
        public IList<CalendarListEntry> LoadAllCalendars()
        {

            var calendarRequest = _service.CalendarList.List();
            var calendarResponse = calendarRequest.Execute();
            // Keeps only entries whose AccessRole equals "owner" ignoring case, so shared or
            // read-only calendars never become folders.
            var onlyOwnedCalendars =
                calendarResponse.Items.Where(e => StringUtils.EqualsIgnoreCase(e.AccessRole, "owner")).ToList();

            return onlyOwnedCalendars;
        }

        public IList<Folder> LoadAllCalendarFolders()
        {
            var calendarList = LoadAllCalendars();
            var folders = calendarList.Select( c =>
                {
                    // A null Selected counts as not default, and a calendar without default
                    // reminders gets a null Reminders list rather than an empty one.
                    var f = new Folder
                                {
                                    EntryId = c.Id,
                                    Path = c.Summary,
                                    Type = FolderType.Event,
                                    IsDefault = c.Selected ?? false,
                                    DefaultTimeZoneId = c.TimeZone,
                                    Reminders = c.DefaultReminders == null ? null : c.DefaultReminders.Select(r => 
                                        new EventReminder
                                        {
                                            Method = Utilities.ParseEnum<ReminderMethod>(r.Method, true),
                                            Minutes = r.Minutes
                                        }).ToList()

                                };
                    return f;
                }
                ).ToList();
            return folders;
        }

        public IList<Event> LoadAllEvents(string calendarId, DateTime startTime)
        {

            var request = _service.Events.List(calendarId);
            // Caps each page at 100 events; the loop below still fetches every page.
            request.MaxResults = 100;
            // Recurring events come back as their series rather than expanded into single
            // occurrences.
            request.SingleEvents = false;

            // DateTime.MinValue passes through unchanged; any other start time is converted to
            // local time.
            var localStartTime = (startTime==DateTime.MinValue)? DateTime.MinValue : startTime.ToLocalTime();
 
            
                // For incremental syncs from a recent date, only ask for events
                // updated since that date, including deleted ones.

                if (startTime > DateTime.Now.AddDays(-20))
                {
                    // Example: a start time five days ago sets UpdatedMin and includes deleted
                    // events; one thirty days ago or MinValue skips this and lists every current
                    // event.
                    request.UpdatedMin = localStartTime;
                    request.ShowDeleted = true;
                }
            

            //get all events ordered by LastModified
            request.OrderBy = EventsResource.ListRequest.OrderByEnum.Updated;

            var allEvents = new List<Event>();
            var query = request.Execute();
            // A first page with no items yields an empty list; otherwise pages are appended until
            // no NextPageToken remains.
            while(query.Items!=null)
            {

                allEvents.AddRange(query.Items);
                if(query.NextPageToken == null) break;
                request.PageToken = query.NextPageToken;
                query = request.Execute();
            }
         
            return allEvents;
        }

        public Event LoadEvent(string calendarId, string eventId)
        {
            var request = _service.Events.Get(calendarId, eventId);

            var googleEvent = request.Execute();
            
            return googleEvent;

        }

        public Event UpdateEvent(string calendarId, Event @event)
        {
            // The event's own Id selects which event is replaced, so the passed event must already
            // carry it.
            var request = _service.Events.Update(@event, calendarId, @event.Id);

            var googleEvent = request.Execute();

            return googleEvent;
        }


        public Event SaveEvent(string calendarId, Event @event)
        {
            // Returns the event as stored by the server, including fields it assigns such as the
            // Id.
            var request = _service.Events.Insert(@event, calendarId);
            var googleEvent = request.Execute();
            return googleEvent;
        }

        public void DeleteEvent(string calendarId, string eventId)
        {
            var request = _service.Events.Delete(calendarId, eventId);
            request.Execute();

        }
        
    }
}

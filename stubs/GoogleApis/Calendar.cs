// Stands in for the Google client library Google.Apis.Calendar.v3 (not served): only what the module uses.
using System;
using System.Collections.Generic;
using Google.Apis.Services;
using Google.Apis.StandIn;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : StandInService
    {
        public CalendarService(Initializer initializer) : base(initializer)
        {
            Events = new EventsResource(this);
            Channels = new ChannelsResource(this);
            CalendarList = new CalendarListResource(this);
        }

        protected override string DefaultRoot => "https://www.googleapis.com/";
        public override string Name => "calendar";
        public override string BasePath => "calendar/v3/";
        public virtual EventsResource Events { get; }
        public virtual ChannelsResource Channels { get; }
        public virtual CalendarListResource CalendarList { get; }
    }

    public class EventsResource
    {
        private readonly IClientService service;
        public EventsResource(IClientService service) => this.service = service;

        /// <summary>
        /// Get and Update share EventRequest here and differ only in method and body; in Google's
        /// library they are separate GetRequest and UpdateRequest classes with their own optional
        /// parameters.
        /// </summary>
        public virtual EventRequest Get(string calendarId, string eventId) => new EventRequest(service, calendarId, eventId, "GET", null);
        public virtual InsertRequest Insert(Data.Event body, string calendarId) => new InsertRequest(service, body, calendarId);
        public virtual EventRequest Update(Data.Event body, string calendarId, string eventId) => new EventRequest(service, calendarId, eventId, "PUT", body);
        public virtual DeleteRequest Delete(string calendarId, string eventId) => new DeleteRequest(service, calendarId, eventId);
        public virtual ListRequest List(string calendarId) => new ListRequest(service, calendarId);
        public virtual WatchRequest Watch(Data.Channel body, string calendarId) => new WatchRequest(service, body, calendarId);

        /// <summary>events.get, and events.update, which answers with the event too.</summary>
        public class EventRequest : StandInRequest<Data.Event>
        {
            public EventRequest(IClientService service, string calendarId, string eventId, string method, Data.Event body)
                : base(service, method, "calendars/{calendarId}/events/{eventId}", body)
            {
                CalendarId = calendarId;
                EventId = eventId;
            }

            [RequestParameter("calendarId", RequestParameterType.Path)] public virtual string CalendarId { get; }
            [RequestParameter("eventId", RequestParameterType.Path)] public virtual string EventId { get; }
        }

        public class InsertRequest : StandInRequest<Data.Event>
        {
            public InsertRequest(IClientService service, Data.Event body, string calendarId)
                : base(service, "POST", "calendars/{calendarId}/events", body) => CalendarId = calendarId;

            [RequestParameter("calendarId", RequestParameterType.Path)] public virtual string CalendarId { get; }
        }

        public class DeleteRequest : StandInRequest<string>
        {
            public DeleteRequest(IClientService service, string calendarId, string eventId)
                : base(service, "DELETE", "calendars/{calendarId}/events/{eventId}")
            {
                CalendarId = calendarId;
                EventId = eventId;
            }

            [RequestParameter("calendarId", RequestParameterType.Path)] public virtual string CalendarId { get; }
            [RequestParameter("eventId", RequestParameterType.Path)] public virtual string EventId { get; }
        }

        /// <summary>
        /// Google's events ListRequest also takes query parameters such as timeMin, timeMax and
        /// showDeleted, which this stub cannot send.
        /// </summary>
        public class ListRequest : StandInRequest<Data.Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service, "GET", "calendars/{calendarId}/events") => CalendarId = calendarId;

            [RequestParameter("calendarId", RequestParameterType.Path)] public virtual string CalendarId { get; }
            [RequestParameter("maxResults", RequestParameterType.Query)] public virtual int? MaxResults { get; set; }
            [RequestParameter("singleEvents", RequestParameterType.Query)] public virtual bool? SingleEvents { get; set; }
            [RequestParameter("orderBy", RequestParameterType.Query)] public virtual OrderByEnum? OrderBy { get; set; }
            [RequestParameter("syncToken", RequestParameterType.Query)] public virtual string SyncToken { get; set; }
            [RequestParameter("pageToken", RequestParameterType.Query)] public virtual string PageToken { get; set; }

            public enum OrderByEnum
            {
                [StringValue("startTime")] StartTime,
                [StringValue("updated")] Updated,
            }
        }

        public class WatchRequest : StandInRequest<Data.Channel>
        {
            public WatchRequest(IClientService service, Data.Channel body, string calendarId)
                : base(service, "POST", "calendars/{calendarId}/events/watch", body) => CalendarId = calendarId;

            [RequestParameter("calendarId", RequestParameterType.Path)] public virtual string CalendarId { get; }
        }
    }

    public class ChannelsResource
    {
        private readonly IClientService service;
        public ChannelsResource(IClientService service) => this.service = service;

        public virtual StopRequest Stop(Data.Channel body) => new StopRequest(service, body);

        public class StopRequest : StandInRequest<string>
        {
            public StopRequest(IClientService service, Data.Channel body) : base(service, "POST", "channels/stop", body) { }
        }
    }

    public class CalendarListResource
    {
        private readonly IClientService service;
        public CalendarListResource(IClientService service) => this.service = service;

        /// <summary>
        /// Google's calendarList ListRequest takes parameters such as pageToken and minAccessRole;
        /// this one takes none, so a caller cannot ask for a later page.
        /// </summary>
        public virtual ListRequest List() => new ListRequest(service);

        public class ListRequest : StandInRequest<Data.CalendarList>
        {
            public ListRequest(IClientService service) : base(service, "GET", "users/me/calendarList") { }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    /// <summary>
    /// Google's Event also has fields such as creator, htmlLink and attachments, which this class
    /// has no property for.
    /// </summary>
    public class Event : Schema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("iCalUID")] public virtual string ICalUID { get; set; }
        [JsonProperty("status")] public virtual string Status { get; set; }
        [JsonProperty("recurringEventId")] public virtual string RecurringEventId { get; set; }
        [JsonProperty("originalStartTime")] public virtual EventDateTime OriginalStartTime { get; set; }
        [JsonProperty("updated")] public virtual DateTime? Updated { get; set; }
        [JsonProperty("summary")] public virtual string Summary { get; set; }
        [JsonProperty("location")] public virtual string Location { get; set; }
        [JsonProperty("description")] public virtual string Description { get; set; }
        [JsonProperty("transparency")] public virtual string Transparency { get; set; }
        [JsonProperty("start")] public virtual EventDateTime Start { get; set; }
        [JsonProperty("end")] public virtual EventDateTime End { get; set; }
        [JsonProperty("recurrence")] public virtual IList<string> Recurrence { get; set; }
        [JsonProperty("attendees")] public virtual IList<EventAttendee> Attendees { get; set; }
        [JsonProperty("organizer")] public virtual OrganizerData Organizer { get; set; }
        [JsonProperty("reminders")] public virtual RemindersData Reminders { get; set; }

        public class OrganizerData
        {
            [JsonProperty("email")] public virtual string Email { get; set; }
            [JsonProperty("displayName")] public virtual string DisplayName { get; set; }
            [JsonProperty("self")] public virtual bool? Self { get; set; }
        }

        public class RemindersData
        {
            [JsonProperty("useDefault")] public virtual bool? UseDefault { get; set; }
            [JsonProperty("overrides")] public virtual IList<EventReminder> Overrides { get; set; }
        }
    }

    public class EventDateTime : Schema
    {
        [JsonProperty("date")] public virtual string Date { get; set; }
        [JsonProperty("dateTime")] public virtual DateTime? DateTime { get; set; }
        [JsonProperty("timeZone")] public virtual string TimeZone { get; set; }
    }

    public class EventAttendee : Schema
    {
        [JsonProperty("email")] public virtual string Email { get; set; }
        [JsonProperty("displayName")] public virtual string DisplayName { get; set; }
        [JsonProperty("responseStatus")] public virtual string ResponseStatus { get; set; }
        [JsonProperty("self")] public virtual bool? Self { get; set; }
        [JsonProperty("organizer")] public virtual bool? Organizer { get; set; }
    }

    public class EventReminder : Schema
    {
        [JsonProperty("method")] public virtual string Method { get; set; }
        [JsonProperty("minutes")] public virtual int? Minutes { get; set; }
    }

    public class Events : Schema
    {
        [JsonProperty("items")] public virtual IList<Event> Items { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        [JsonProperty("nextSyncToken")] public virtual string NextSyncToken { get; set; }
    }

    /// <summary>
    /// Google's Channel also has expiration, kind and resourceUri, which this class does not hold.
    /// </summary>
    public class Channel : Schema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("resourceId")] public virtual string ResourceId { get; set; }
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("address")] public virtual string Address { get; set; }
        [JsonProperty("token")] public virtual string Token { get; set; }
    }

    public class CalendarList : Schema
    {
        [JsonProperty("items")] public virtual IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry : Schema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("summary")] public virtual string Summary { get; set; }
        [JsonProperty("timeZone")] public virtual string TimeZone { get; set; }
        [JsonProperty("accessRole")] public virtual string AccessRole { get; set; }
        [JsonProperty("primary")] public virtual bool? Primary { get; set; }
        [JsonProperty("defaultReminders")] public virtual IList<EventReminder> DefaultReminders { get; set; }
    }
}

/*
 * Declares calendar operations on the Google Calendar v3 data types: listing calendars and
 * folders, and loading, saving, updating and deleting events inside a calendar given by its id.
 */
using Google.Apis.Calendar.v3.Data;
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Email.Capture;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public interface IGoogleCalendarService
    {
        IList<CalendarListEntry> LoadAllCalendars();

        IList<Folder> LoadAllCalendarFolders();

        IList<Event> LoadAllEvents(string calendarId, DateTime startTime);

        Event LoadEvent(string calendarId, string eventId);

        Event UpdateEvent(string calendarId, Event @event);

        Event SaveEvent(string calendarId, Event @event);

        void DeleteEvent(string calendarId, string eventId);
    }
}

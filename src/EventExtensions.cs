/*
 * Builds a sync header for a Google Calendar event, keyed by calendar and event id, with a UTC
 * timestamp and an iCal UID that GoogleCalendarUtils helps make unique for each recurring
 * instance.
 */
using System;
using Google.Apis.Calendar.v3.Data;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public static class EventExtensions
    {
        public static GoogleEventHeader ToEventHeader(this Event @event,
            string calendarId)
        {
            bool isRecurring = !string.IsNullOrWhiteSpace(@event.RecurringEventId);
            string uid = @event.ICalUID;
            
            if (isRecurring)
            {
                // Google Calendar event's ICalUID is missing date time part for re-schedule events
                var zeroDateTimeInOriginalTimeZone =
                    GoogleCalendarUtils.GetDateTimeInOriginalTimeZone(@event.OriginalStartTime);
                // The suffix is an underscore plus the original start, in the event's own zone,
                // formatted from year down to milliseconds with literal T and Z.
                uid = string.Format("{0}_{1:yyyyMMddTHHmmssfffZ}", @event.ICalUID, zeroDateTimeInOriginalTimeZone);
            }

            return new GoogleEventHeader
            {
                Id = new GoogleEventId { CalendarId = calendarId, Id = @event.Id },
                Timestamp = @event.Updated?.ToUniversalTime() ?? DateTime.MinValue,
                UId = uid,
                IsRemoved = @event.Status.EqualsInvariant("cancelled") && !isRecurring
            };
        }
    }
}

/*
 * Turns a Google Calendar start or end value into a DateTime in the event's own time zone, first
 * mapping the IANA zone name to a Windows zone id.
 */
using System;
using Google.Apis.Calendar.v3.Data;
using PELDEBEX.Utils.Mail;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public static class GoogleCalendarUtils
    {
        public static DateTime GetDateTimeInOriginalTimeZone(EventDateTime eventDateTime)
        {
            if (eventDateTime.DateTime == null)
            {
                // All-day events carry only a date string, which is parsed with no time zone
                // applied.
                return DateTime.Parse(eventDateTime.Date);
            }

            var original = eventDateTime.TimeZone;
            if (!string.IsNullOrWhiteSpace(original) &&
                CalendarUtils.OlsonToWindows.TryGetValue(original, out var windowsTimeZoneId))
            {
                var timeZone = TimeZoneConverter.TZConvert.GetTimeZoneInfo(windowsTimeZoneId);
                // The value is normalised to UTC before it is converted into the mapped zone.
                var utc = eventDateTime.DateTime.Value.ToUniversalTime();
                return TimeZoneInfo.ConvertTimeFromUtc(utc, timeZone);
            }
            else
            {
                // When the zone is missing or not mapped, the date and time are returned as the
                // event carries them.
                return eventDateTime.DateTime.Value;
            }
        }
    }
}

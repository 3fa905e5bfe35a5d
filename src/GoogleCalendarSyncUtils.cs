/*
 * Converts events between Google Calendar API objects and the PELDEBEX calendar model, in both
 * directions. Inbound, the public CalendarToGoogleCalendar wraps an event in a GoogleCalendar and
 * hands the single-event fields to its private overload. It then turns the first recurrence rule
 * and any exception instances into a Recurrence with per-date exceptions. Outbound,
 * UpdateGoogleEvent writes a CalendarLong's fields onto a new or existing Google event, merging
 * attendees and rebuilding reminder overrides in place. The two static time-zone maps are shared
 * by both directions, and modified and created stamps are kept in UTC with their millisecond part
 * removed.
 */
namespace PELDEBEX.ServerCluster.Sync.Google
{
    #region using directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using DDay.iCal;

    using CommonLibrary = PELDEBEX.Library.CommonLibrary;

    using PELDEBEX.ServerCluster.Calendar;
    using PELDEBEX.ServerCluster.Common;

    using global::Google.Apis.Calendar.v3.Data;

    using Calendar = PELDEBEX.ServerCluster.Calendar.Calendar;
    using DayOfWeek = PELDEBEX.ServerCluster.Calendar.DayOfWeek;
    using EventReminder = PELDEBEX.ServerCluster.Email.Capture.EventReminder;
    using RecurrenceType = PELDEBEX.ServerCluster.Calendar.RecurrenceType;
    #endregion

    public partial class GoogleCalendarSyncUtils
    {
        #region Fields

        /// <summary>
        /// Maps a Windows TimeZoneInfo id to a list of Google time zone ids; outbound conversion
        /// reads only the first entry listed for the server's local zone, so that entry is the zone
        /// new events are written with.
        /// </summary>
        private static readonly IDictionary<string, IList<string>> _windowsTimeZoneIdToGoogleTimeZoneIds;

        /// <summary>
        /// Maps a Google time zone id back to one Windows TimeZoneInfo id; a recurring series whose
        /// start zone has no entry here keeps the server's local zone.
        /// </summary>
        private static readonly IDictionary<string, string> _googleTimeZoneIdToWindowsTimeZoneId;

        #endregion

        #region Methods (1) 

        #region Public Methods (1) 

        /// <summary>
        ///  Convert a Google Calendar event to PELDEBEX calendar.
        /// </summary>
        public static GoogleCalendar CalendarToGoogleCalendar(global::Google.Apis.Calendar.v3.Data.Event @event, string emailAddress,
           IList<EventReminder> defaultReminders, IList<global::Google.Apis.Calendar.v3.Data.Event> recurrenceExceptions = null)
        {
            if (@event == null) throw new ArgumentNullException("@event");
            if (emailAddress == null) throw new ArgumentNullException("emailAddress");

            // A missing Updated stamp becomes DateTime.MinValue and is kept as is rather than
            // passed through ToUniversalTime.
            DateTime modified = @event.Updated ?? DateTime.MinValue;
            // Keep Modified in UTC
            modified = (modified == DateTime.MinValue) ? DateTime.MinValue :
                modified.ToUniversalTime();

            // Truncate Modified with 3 decimals, so we won't have 
            // Google Sync loops due to MS SQL truncating this value
            DateTime modified2 = modified - TimeSpan.FromMilliseconds(modified.Millisecond);

            // Example: an update stamp of 10:15:30.789 UTC is stored as 10:15:30.000 after its 789
            // milliseconds are subtracted.
            var googleCalendar = new GoogleCalendar()
            {
                GoogleId = @event.Id,
                Modified = modified2,
                IsDeleted = (@event.Status == "cancelled")
            };

            // A cancelled event is returned with only its id, stamp and deleted flag; CalendarLong
            // is not filled, so callers must check IsDeleted before reading it.
            if (googleCalendar.IsDeleted)
                return googleCalendar;

            // The private overload fills subject, times, participants and reminders; the
            // recurrence work below only adds to the CalendarLong it returns.
            googleCalendar.CalendarLong = CalendarToGoogleCalendar(@event, emailAddress, defaultReminders);

            if ((@event.Recurrence != null) && (@event.Recurrence.Count > 0))
            {

                // Only the first recurrence line is read; any further lines in the list are not
                // looked at.
                string rule = @event.Recurrence[0];

                IRecurrencePattern rp  = GetRecurrence(rule);

                // When no pattern comes back, the event stays a plain single event with no
                // Recurrence attached.
                if (rp != null)
                {
                    googleCalendar.CalendarLong.Calendar.RecurrenceType = RecurrenceType.Series;

                    // Defaults: the series copies the master event's times, has no end, and uses
                    // the server's local zone until the Google start zone is mapped below.
                    var eventRecurrence = new Recurrence
                    {
                        AllDay = googleCalendar.CalendarLong.Calendar.AllDay,
                        StartTime = googleCalendar.CalendarLong.Calendar.StartTime,
                        EndTime = googleCalendar.CalendarLong.Calendar.EndTime,
                        Range = RecurrenceRange.NoEnd,
                        TimeZoneInfoId = TimeZoneInfo.Local.Id
                    };

                    // Only the master event's start zone is read; when it is null or unmapped the
                    // local default stays.
                    var timeZoneId = @event.Start.TimeZone;

                    if (timeZoneId != null)
                    {
                        string mappedTimeZoneInfoId;

                        if (_googleTimeZoneIdToWindowsTimeZoneId.TryGetValue(timeZoneId, out mappedTimeZoneInfoId))
                            eventRecurrence.TimeZoneInfoId = mappedTimeZoneInfoId;
                    }

                    // An UNTIL date becomes the series end time, replacing the master event's end
                    // copied above.
                    if (rp.Until != DateTime.MinValue)
                    {
                        eventRecurrence.EndTime = rp.Until;
                        eventRecurrence.Range = RecurrenceRange.EndAfterDate;
                    }

                    // COUNT is checked after UNTIL, so if a rule carried both, the
                    // occurrence-count range wins.
                    if (rp.Count > 0)
                    {
                        eventRecurrence.OccurrenceCount = rp.Count;
                        eventRecurrence.Range = RecurrenceRange.EndAfterOccurrences;
                    }

                    // The frequency is mapped by enum member name, which relies on the DDay
                    // frequency names matching RecurrenceFrequency names, e.g. Weekly to Weekly.
                    eventRecurrence.RecurrenceFrequency =
                        Utilities.ParseEnum<RecurrenceFrequency>(rp.Frequency.ToString());


                    // Every BYDAY entry is ORed into the DayOfWeek flags, e.g. BYDAY=MO,WE,FR sets
                    // Monday, Wednesday and Friday together for a weekly series.
                    foreach (IWeekDay weekDay in rp.ByDay)
                        eventRecurrence.DayOfWeek |= Utilities.ParseEnum<DayOfWeek>(weekDay.DayOfWeek.ToString());

                    // Only the first BYMONTHDAY value is kept, since the model holds one day of
                    // month.
                    if (rp.ByMonthDay.Count > 0)
                        eventRecurrence.DayOfMonth = rp.ByMonthDay[0];


                    // For monthly and yearly rules the ORed flags are replaced by the first BYDAY
                    // day alone. Its ordinal picks the week: a positive offset is parsed from its
                    // digits, so 2TU gives "2"; -1 or Int32.MinValue gives Last_Weekday; any other
                    // value, such as -2, falls to First_Weekday.
                    if (((eventRecurrence.RecurrenceFrequency == RecurrenceFrequency.Yearly)
                        || (eventRecurrence.RecurrenceFrequency == RecurrenceFrequency.Monthly))
                        && (rp.ByDay.Count > 0))
                    {
                            
                            //The day of recurrence month.
                            IWeekDay w = rp.ByDay[0];
                            eventRecurrence.DayOfWeek = Utilities.ParseEnum<DayOfWeek>(w.DayOfWeek.ToString());

                            if(w.Offset > 0)
                            //The week of recurrence month.
                                eventRecurrence.WeekOfMonth = Utilities.ParseEnum<WeekOfMonth>(w.Offset.ToString(CultureInfo.InvariantCulture));
                            else if(w.Offset == Int32.MinValue || w.Offset == -1)
                                eventRecurrence.WeekOfMonth = WeekOfMonth.Last_Weekday;
                            else
                                eventRecurrence.WeekOfMonth = WeekOfMonth.First_Weekday;
                    }

                    // Yearly rules need a month of year; every other frequency gets -1 there.
                    if (eventRecurrence.RecurrenceFrequency == RecurrenceFrequency.Yearly)
                    {

                        // BYMONTH is used when present, taking only its first value.
                        if (rp.ByMonth.Count > 0)
                        {
                            eventRecurrence.MonthOfYear = rp.ByMonth[0];
                        }
                        else
                        {
                            // Without BYMONTH, month and day come from the series start converted
                            // into the series zone (ConvertTime reads the value's Kind), so near
                            // midnight they can differ from the date in another zone; all-day
                            // starts are parsed from the date string directly.
                            var start = @event.Start.DateTime != null
                                ? TimeZoneInfo.ConvertTime(@event.Start.DateTime.Value, TimeZoneInfo.FindSystemTimeZoneById(eventRecurrence.TimeZoneInfoId))
                                : DateTime.Parse(@event.Start.Date);

                            eventRecurrence.MonthOfYear = start.Month;
                            eventRecurrence.DayOfMonth = start.Day;
                        }
                    }
                    else
                        eventRecurrence.MonthOfYear = -1;

                    // INTERVAL becomes the periodicity; e.g. FREQ=WEEKLY;INTERVAL=2 repeats every
                    // second week.
                    eventRecurrence.Periodicity = rp.Interval;

                    
                    // FindSystemTimeZoneById throws TimeZoneNotFoundException when the mapped id
                    // is not installed on this machine, which aborts the whole conversion.
                    TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(eventRecurrence.TimeZoneInfoId);

                    // The list is created even when no exceptions are passed, so a converted
                    // series always carries a non-null exception list.
                    eventRecurrence.RecurrenceExceptions = new List<RecurrenceException>();

                    // Process Recurrence Exceptions (probably added on receiving)
                    if (recurrenceExceptions != null)
                    {
                        foreach (var e in recurrenceExceptions)
                        {

                            DateTime exModified = (e.Updated != null && (e.Updated != DateTime.MinValue)) ? 
                                e.Updated.Value.ToUniversalTime() : DateTime.MinValue;

                            // An exception instance updated later than the series advances the
                            // series Modified stamp, again without milliseconds, so a change to
                            // one instance also counts as a change to the series.
                            if (exModified > googleCalendar.Modified)
                                googleCalendar.Modified = exModified - TimeSpan.FromMilliseconds(exModified.Millisecond);

                            // Strip time
                            DateTime originalDateUtc = e.OriginalStartTime.DateTime != null
                                ? e.OriginalStartTime.DateTime.Value
                                : DateTime.Parse(e.OriginalStartTime.Date);

                            // Exceptions are keyed by their original calendar date in the series
                            // time zone, not by the time of day. An occurrence at 23:30 in that
                            // zone keeps its own date even when the UTC value falls on the next
                            // day. An all-day occurrence's date is taken as it is.
                            DateTime date = e.OriginalStartTime.DateTime != null ? TimeZoneInfo.ConvertTime(originalDateUtc, TimeZoneInfo.Local, timeZone).Date : originalDateUtc.Date;

                            // Cancelled instances become deleted dates with no event data; all
                            // others are converted in full through the private overload.
                            if (e.Status == "cancelled")
                            {
                                // ["2015-01-07"] = Deleted
                                RecurrenceException re = new RecurrenceException
                                {
                                    Deleted = true,
                                    OriginalDate = date
                                };

                                eventRecurrence.RecurrenceExceptions.Add(re);
                            }
                            else
                            {
                                CalendarLong c = GoogleCalendarSyncUtils.CalendarToGoogleCalendar(e, emailAddress, defaultReminders);
                                // Marked Single so the instance is not handled as a series of its
                                // own.
                                c.Calendar.RecurrenceType = RecurrenceType.Single;

                                RecurrenceException item = new RecurrenceException
                                {
                                    Deleted = false,
                                    CalendarLong = c,
                                    OriginalDate = date
                                };

                                eventRecurrence.RecurrenceExceptions.Add(item);
                            }
                        }
                    }
                    // The recurrence is attached only after all exceptions have been built.
                    googleCalendar.CalendarLong.Recurrence = eventRecurrence;
                }
            }

            return googleCalendar;
        }
        #endregion 

        #region Private Methods (2) 

        /// <summary>
        ///  Convert a single Google Calendar event to a PELDEBEX calendar, without its recurrence.
        /// </summary>
        /// <param name="c">
        ///     The Google Calendar event.
        /// </param>
        /// <param name="emailAddress">
        ///     The email address of the calendar owner.
        /// </param>
        /// <param name="defaultReminders">
        ///     The reminders used when the event uses the default ones.
        /// </param>
        /// <returns>
        ///  The PELDEBEX calendar.
        /// </returns>
        private static CalendarLong CalendarToGoogleCalendar(global::Google.Apis.Calendar.v3.Data.Event c, string emailAddress, IList<EventReminder> defaultReminders)
        {
            // No null check here: c, c.Start and c.End are dereferenced directly, so callers must
            // pass a complete event.
            DateTime modified = c.Updated ?? DateTime.MinValue;
            // Keep Modified in UTC
            modified = (modified == DateTime.MinValue) ? DateTime.MinValue :
                modified.ToUniversalTime();

            // Truncate Modified with 3 decimals, so we won't have 
            // Google Sync loops due to MS SQL truncating this value
            DateTime modified2 = modified - TimeSpan.FromMilliseconds(modified.Millisecond);

            // Created gets the same MinValue handling and millisecond cut as Modified before being
            // kept in UTC.
            DateTime creationTime = c.Created ?? DateTime.MinValue;
            DateTime createdOn = (creationTime == DateTime.MinValue) ? DateTime.MinValue : (creationTime - TimeSpan.FromMilliseconds(creationTime.Millisecond)).ToUniversalTime();

            var calendarLong = new CalendarLong
                {
                    Calendar = new Calendar
                    {
                    },
                };

            // Timeds
            if ((c.Start.DateTime != null) && (c.End.DateTime != null))
            {
                // An event counts as timed only when both start and end carry a DateTime;
                // otherwise both Date strings must be present or DateTime.Parse throws.
                calendarLong.Calendar.StartTime = c.Start.DateTime.Value.ToUniversalTime();
                calendarLong.Calendar.EndTime = c.End.DateTime.Value.ToUniversalTime();
                calendarLong.Calendar.AllDay = false;
            }
            else // All Day
            {
                // The parsed date has Unspecified kind, which ToUniversalTime treats as server
                // local; e.g. 2015-01-07 on a UTC+1 server is stored as 2015-01-06 23:00 UTC.
                // Google's end date is exclusive, so a one-day event ends at the next local
                // midnight.
                calendarLong.Calendar.StartTime = DateTime.Parse(c.Start.Date).ToUniversalTime();
                calendarLong.Calendar.EndTime = DateTime.Parse(c.End.Date).ToUniversalTime();
                calendarLong.Calendar.AllDay = true;
            }
            calendarLong.Calendar.Subject = c.Summary;
            calendarLong.Calendar.Location = c.Location;
            calendarLong.BodyText = c.Description;

            calendarLong.Calendar.CreatedOn = createdOn;
            calendarLong.Calendar.ModifiedOn = modified2;

            // The iCalendar UID is copied unchanged and is what the PELDEBEX-meeting test below
            // reads.
            calendarLong.Calendar.UID = c.ICalUID;

            if (c.Organizer != null)
            {
                calendarLong.Calendar.Organizer = c.Organizer.Email;
                calendarLong.Calendar.OrganizerName = c.Organizer.DisplayName;
            }

            // Attendees flagged as organizer are skipped, so Participants holds only the other
            // attendees and the organizer lives in Organizer alone.
            var attendeeList = new List<Participant>();

            if (c.Attendees != null)
                foreach (var attendee in c.Attendees)
                {
                    if (attendee.Organizer == true)
                    {
                        continue;
                    }

                    var participant = new Participant
                    {
                        Email = attendee.Email,
                        Name = attendee.DisplayName,
                    };

                    // Any response status other than the three matched, including declined, maps
                    // to Unknown.
                    switch (attendee.ResponseStatus)
                    {
                        case "accepted":
                            participant.Status = ParticipantStatus.Accepted;
                            break;
                        case "needsAction":
                            participant.Status = ParticipantStatus.InitialStatus;
                            break;
                        case "tentative":
                            participant.Status = ParticipantStatus.Tentative;
                            break;
                        default: // "unknown"
                            participant.Status = ParticipantStatus.Unknown;
                            break;
                    }

                    attendeeList.Add(participant);
                }

            calendarLong.Calendar.Participants = attendeeList.ToArray();

            // An event with at least one non-organizer attendee is a Meeting; it is a PELDEBEX
            // meeting only when its UID also ends with the fixed domain suffix.
            calendarLong.Calendar.CalendarType = attendeeList.Count > 0 ? CalendarType.Meeting : CalendarType.Appointment;
            calendarLong.Calendar.IsPELDEBEXMeeting = attendeeList.Count > 0 && !string.IsNullOrWhiteSpace(c.ICalUID)
                && c.ICalUID.EndsWith("@vfcloud.com");

            // MeetingStatus is set only for meetings; an appointment keeps whatever default the
            // Calendar has.
            if (attendeeList.Count > 0)
                if (CommonLibrary.StringUtils.EqualsIgnoreCase(calendarLong.Calendar.Organizer, emailAddress))
                {
                    // If we're organizer, status OK if all are accepted
                    bool allAccepted = attendeeList.All(x => x.Status == ParticipantStatus.Accepted);

                    // Organizer match ignores case. Example: attendees Accepted and Tentative give
                    // InProgress; all Accepted give Transmitted.
                    calendarLong.Calendar.MeetingStatus = allAccepted ? MeetingStatus.Transmitted : MeetingStatus.InProgress;
                }
                else
                {
                    // If we're attendee, the status depends on my own response
                    var me = attendeeList.SingleOrDefault(x => x.Email == emailAddress);

                    // As attendee, the own entry is found by exact address match, and
                    // SingleOrDefault throws if that address appears twice; an accepted or
                    // tentative reply gives Transmitted, anything else or no entry gives
                    // Requested.
                    if ((me != null) && (me.Status == ParticipantStatus.Accepted || me.Status == ParticipantStatus.Tentative))
                        calendarLong.Calendar.MeetingStatus = MeetingStatus.Transmitted;
                    else
                        calendarLong.Calendar.MeetingStatus = MeetingStatus.Requested;
                }

            // With no reminder data from Google, Reminders is left as the new CalendarLong has it
            // rather than set to an empty list.
            if (c.Reminders != null)
            {
                IList<Reminder> reminders = new List<Reminder>();

                // UseDefault copies the calendar defaults, which must be non-null here; each
                // method name is parsed into ReminderType and a missing minute count becomes 30.
                if (c.Reminders.UseDefault == true)
                {
                    foreach (var eventReminder in defaultReminders)
                    {
                        // Notified compares the reminder moment with now: a 10:00 UTC start with
                        // 30 minutes gives 09:30, so at 09:45 UTC Notified is true; with StartTime
                        // at MinValue it is not set.
                        var r = new Reminder
                        {
                            ReminderType = Utilities.ParseEnum<ReminderType>(eventReminder.Method.ToString()),
                            SourceType = ReminderSourceType.Explicit,
                            TimeBeforeStart = eventReminder.Minutes ?? 30,
                        };

                        // If we have a valid Start date, then we can determine the Notified status.
                        //
                        // We assume that:
                        // 1) If we have a reminder, then we should have most of the data in the db as well
                        // i.e. calendarLong.Calendar.StartTime may have been pre-set elsewhere
                        // 2) If the start date is smaller than now, then we assume reminder threshold has passed.
                        if (calendarLong.Calendar.StartTime != DateTime.MinValue)
                            r.Notified = calendarLong.Calendar.StartTime.AddMinutes(-r.TimeBeforeStart) < DateTime.UtcNow;

                        reminders.Add(r);
                    }
                }
                else
                    if (c.Reminders.Overrides != null)
                        foreach (global::Google.Apis.Calendar.v3.Data.EventReminder eventReminder in c.Reminders.Overrides)
                        {
                            var reminder = new Reminder();

                            // Only email, popup and SMS overrides are kept; the continue in the
                            // default case moves to the next override, so other methods are
                            // dropped. A missing minute count becomes 5 here, not 30 as for
                            // defaults.
                            switch (eventReminder.Method)
                            {
                                case "email":
                                    reminder.ReminderType = ReminderType.Email;
                                    break;

                                case "popup":
                                    reminder.ReminderType = ReminderType.Popup;
                                    break;

                                case "SMS":
                                    reminder.ReminderType = ReminderType.SMS;
                                    break;

                                default:
                                    // We cannot handle others ATM
                                    continue;
                            }

                            reminder.SourceType = ReminderSourceType.Explicit;
                            reminder.TimeBeforeStart = eventReminder.Minutes ?? 5;

                            // If we have a valid Start date, then we can determine the Notified status.
                            //
                            // We assume that:
                            // 1) If we have a reminder, then we should have most of the data in the db as well
                            // i.e. calendarLong.Calendar.StartTime may have been pre-set elsewhere
                            // 2) If the start date is smaller than now, then we assume reminder threshold has passed.
                            if (calendarLong.Calendar.StartTime != DateTime.MinValue)
                                reminder.Notified = calendarLong.Calendar.StartTime.AddMinutes(-reminder.TimeBeforeStart) < DateTime.UtcNow;

                            reminders.Add(reminder);
                        }

                calendarLong.Reminders = reminders;
            }

            return calendarLong;
        }

        /// <summary>
        /// Convert a VFCalendar to a Google's meeting object..
        /// </summary>
        /// <param name="googleCalendar">
        /// PELDEBEX calendar to need convert.
        /// </param>
        /// <returns>
        /// A Google's calendar object.
        /// </returns>
        public static GoogleEvent GoogleCalendarToCalendar(GoogleCalendar googleCalendar, string calendarTimeZoneInfoId, IList<EventReminder> defaultReminders)
        {
            // CalendarLong and its Calendar must both be set; either one missing is reported as
            // ArgumentOutOfRangeException on googleCalendar.
            if (googleCalendar == null) throw new ArgumentNullException("googleCalendar");
            if (googleCalendar.CalendarLong == null) throw new ArgumentOutOfRangeException("googleCalendar", "CalendarLong");
            if (googleCalendar.CalendarLong.Calendar == null) throw new ArgumentOutOfRangeException("googleCalendar", "Calendar");

            // The blank event starts with empty attendee and override lists, so there are no
            // existing attendees to merge or remove.
            GoogleEvent result = new GoogleEvent { EventEntry = new global::Google.Apis.Calendar.v3.Data.Event { Attendees = new List<global::Google.Apis.Calendar.v3.Data.EventAttendee>(), Reminders = new global::Google.Apis.Calendar.v3.Data.Event.RemindersData { Overrides = new List<global::Google.Apis.Calendar.v3.Data.EventReminder>() } } };

            // The time zone id and default reminders are passed through unchanged.
            return UpdateGoogleCalendar(googleCalendar, result, calendarTimeZoneInfoId, defaultReminders);
        }

        /// <summary>
        /// Builds a Google event from scratch by applying the CalendarLong to a new, empty Event.
        /// </summary>
        private static global::Google.Apis.Calendar.v3.Data.Event UpdateGoogleEvent(CalendarLong c, IList<EventReminder> defaultReminders)
        {
            return UpdateGoogleEvent(c, new global::Google.Apis.Calendar.v3.Data.Event(), defaultReminders);
        }

        /// <summary>
        /// Writes a CalendarLong onto the given Google event in place and returns that same
        /// instance; fields the model does not carry, such as the Google id, are left untouched.
        /// </summary>
        private static global::Google.Apis.Calendar.v3.Data.Event UpdateGoogleEvent(CalendarLong c, global::Google.Apis.Calendar.v3.Data.Event e, IList<EventReminder> defaultReminders)
        {
            var cal = c.Calendar;

            e.Summary = cal.Subject;
            e.Description = c.BodyText;
            e.Location = cal.Location;

            string timeZone = null;

            // An existing start zone is kept so updating an event does not move it to another
            // zone; only an event without one takes the server's zone.
            if (e.Start != null)
                timeZone = e.Start.TimeZone;

            if (timeZone == null)
            {
                // The server's Windows zone id must be a key of the map, else the indexer throws
                // KeyNotFoundException; the first Google id listed for it is used.
                timeZone = _windowsTimeZoneIdToGoogleTimeZoneIds[TimeZoneInfo.Local.Id][0];
            }

            // All Day
            if (cal.AllDay)
            {
                // https://developers.google.com/google-apps/calendar/v3/reference/events#resource
                // An all-day event can span multiple days. Note that as of the v3 API the 
                // end date is exclusive (the event ends at 00:00:00 of that date)

                e.Start = new EventDateTime { Date = cal.StartTime.ToLocalTime().ToString("yyyy-MM-dd"), TimeZone = timeZone }; ;
                // Both dates are the local calendar dates of the stored UTC times, mirroring the
                // inbound parse: 2015-01-06 23:00 UTC on a UTC+1 server is written as 2015-01-07.
                e.End = new EventDateTime { Date = cal.EndTime.ToLocalTime().ToString("yyyy-MM-dd"), TimeZone = timeZone };
            }
            else // Timeds
            {
                // Timed events are sent as server-local DateTime values labelled with the zone
                // chosen above.
                e.Start = new EventDateTime { DateTime = cal.StartTime.ToLocalTime(), TimeZone = timeZone };
                e.End = new EventDateTime { DateTime = cal.EndTime.ToLocalTime(), TimeZone = timeZone };
            }

            e.ICalUID = cal.UID;
            
            // Google Flavour
            switch (cal.MeetingStatus)
            {
                // Only Transmitted maps to confirmed; every other meeting status sends an empty
                // status string.
                case MeetingStatus.Transmitted:
                    e.Status = "confirmed";
                    break;

                default:
                    e.Status = "";
                    break;
            }

            // An existing OrganizerData object is reused and only its email is set; without an
            // organizer address the organizer data is removed.
            if (!string.IsNullOrWhiteSpace(cal.Organizer))
            {
                if (e.Organizer == null)
                    e.Organizer = new global::Google.Apis.Calendar.v3.Data.Event.OrganizerData();

                e.Organizer.Email = cal.Organizer;
            }
            else
                e.Organizer = null;

            IList<global::Google.Apis.Calendar.v3.Data.EventAttendee> attendeesToRemove;

            // Attendees whose address is absent from Participants are removed first, and
            // Participants must be non-null. When the participants came from the inbound
            // conversion, the organizer's attendee entry is removed here too and re-added below.
            if (e.Attendees != null)
            {
                // Attendees to remove, i.e attendees which don't exist in PELDEBEX.
                attendeesToRemove = e.Attendees.Where(x => !cal.Participants.Any(y => y.Email == x.Email))
                    .ToList();

                foreach (var attendee in attendeesToRemove)
                {
                    e.Attendees.Remove(attendee);
                }
            }
            else
                e.Attendees = new List<global::Google.Apis.Calendar.v3.Data.EventAttendee>();

            // Each participant updates the attendee with the same exact address or appends a new
            // one; SingleOrDefault throws if two existing attendees share an address.
            foreach (var participant in cal.Participants)
            {
                var attendee = e.Attendees.SingleOrDefault(x => x.Email == participant.Email);

                if (attendee == null)
                {
                    attendee = new global::Google.Apis.Calendar.v3.Data.EventAttendee();
                    e.Attendees.Add(attendee);
                }

                attendee.Email = participant.Email;
                attendee.DisplayName = participant.Name;

                // The status mapping is the inverse of the inbound one, with any other status sent
                // as unknown.
                switch (participant.Status)
                {
                    case ParticipantStatus.Accepted:
                        attendee.ResponseStatus = "accepted";
                        break;

                    case ParticipantStatus.InitialStatus:
                        attendee.ResponseStatus = "needsAction";
                        break;

                    case ParticipantStatus.Tentative:
                        attendee.ResponseStatus = "tentative";
                        break;

                    default:
                        attendee.ResponseStatus = "unknown";
                        break;
                }
            }

            // With attendees and an organizer present, the organizer must also appear as an
            // attendee; a missing one is inserted at index 0 as accepted and flagged Organizer.
            if (e.Attendees.Count > 0 && !string.IsNullOrWhiteSpace(cal.Organizer))
            {
                // Both organizer and attendee cannot be the same.

                var currentOrganizer = e.Attendees.SingleOrDefault(x => x.Email == cal.Organizer);

                if (currentOrganizer == null)
                {
                    currentOrganizer = new global::Google.Apis.Calendar.v3.Data.EventAttendee();

                    // Fix expects that the 1st attendee should be the organizer
                    e.Attendees.Insert(0, currentOrganizer);

                    currentOrganizer.Email = cal.Organizer;
                    currentOrganizer.DisplayName = cal.OrganizerName;
                    currentOrganizer.ResponseStatus = "accepted";
                    currentOrganizer.Organizer = true;
                }
            }

            // The override list is emptied on every call, so reminders are rebuilt from the model
            // rather than merged with Google's.
            if (e.Reminders == null)
                e.Reminders = new global::Google.Apis.Calendar.v3.Data.Event.RemindersData();

            if (e.Reminders.Overrides == null)
                e.Reminders.Overrides = new List<global::Google.Apis.Calendar.v3.Data.EventReminder>();
            else
                e.Reminders.Overrides.Clear();

            // When the model's reminders match the calendar defaults, Google is told to use its
            // defaults and no overrides are sent; otherwise each model reminder becomes an
            // explicit override.
            if (!AreDefaultReminders(c.Reminders, defaultReminders))
            {
                e.Reminders.UseDefault = false;

                foreach (var reminder in c.Reminders)
                {
                    // Minutes take TimeBeforeStart directly; reminder types other than email,
                    // popup and SMS reach the continue in the default case and are skipped.
                    global::Google.Apis.Calendar.v3.Data.EventReminder r = new global::Google.Apis.Calendar.v3.Data.EventReminder { Minutes = reminder.TimeBeforeStart };

                    switch (reminder.ReminderType)
                    {
                        case ReminderType.Email:
                            r.Method = "email";
                            break;

                        case ReminderType.Popup:
                            r.Method = "popup";
                            break;

                        case ReminderType.SMS:
                            r.Method = "SMS";
                            break;

                        default:
                            // We cannot handle others ATM
                            continue;
                    }

                    e.Reminders.Overrides.Add(r);
                }
            }
            else
            {
                e.Reminders.UseDefault = true;
                e.Reminders.Overrides.Clear();
            }

            return e;
        }
        #endregion 
        #endregion 
    }
}

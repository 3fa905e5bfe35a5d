/*
 * Converts calendar entries in both directions between Google Calendar events (wrapped in
 * GoogleEvent with the calendar id they belong to) and the internal JalneLixCalendar record, for
 * one Google account at a time. Init must run before either conversion: it stores the account and
 * takes the default sync folder's id and time zone, which both directions read. The
 * Google-to-internal path fills times, body, free/busy, organizer, participants, meeting status,
 * reminders and a recurrence built from the event's first recurrence string. It also links
 * modified or cancelled instances to their series. The reverse path rebuilds the Google event,
 * picks time zones, writes attendees, uses the folder's default reminders when they match and
 * serializes the recurrence through ToRecurrencePattern.
 */
namespace PELDEBEX.ServerCluster.Sync.Google
{
    using Calendar;

    using global::Google.Apis.Calendar.v3.Data;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using PELDEBEX.ServerCluster.Module;
    using PELDEBEX.ServerCluster.Sync.Import;
    using PELDEBEX.Utils.Common;
    using PELDEBEX.Utils.Mail;

    using DayOfWeek = Calendar.DayOfWeek;
    using RecurrenceRange = Calendar.RecurrenceRange;
    using WeekOfMonth = Calendar.WeekOfMonth;
    using EventReminder = global::Google.Apis.Calendar.v3.Data.EventReminder;
    using MailDayOfWeek = PELDEBEX.Utils.Mail.DayOfWeek;
    using MailWeekOfMonth = PELDEBEX.Utils.Mail.WeekOfMonth;
    using MailRecurrenceRange = PELDEBEX.Utils.Mail.RecurrenceRange;
    using MailReminderType = PELDEBEX.Utils.Mail.ReminderType;

    /// <summary>
    ///     The Google calendar SyncEngine convert service.
    /// </summary>
    public class GoogleCalendarSyncEngineConvertService :
        DefaultSyncEngineConvertService<JalneLixCalendar, GoogleEvent>,
        IGoogleCalendarSyncEngineConvertService
    {
        /// <summary>
        /// Clock used only as the fallback start and end when a timed Google event carries no
        /// DateTime.
        /// </summary>
        private readonly IDateTime dateTime;

        /// <summary>
        /// Set by Init; both conversions dereference it, so calling them before Init fails with a
        /// NullReferenceException.
        /// </summary>
        private GoogleAccount googleAccount;
        /// <summary>
        /// Id of the default sync folder; new Google events created by ConvertJalneLixToExternal
        /// are placed in this calendar.
        /// </summary>
        private string googleCalendarId;
        /// <summary>
        /// Olson zone of the default folder, used when an event has no start zone and as the source
        /// for Windows zone lookups in recurrence handling.
        /// </summary>
        private string googleTimeZoneId;

        /// <summary>
        ///     Initializes a new instance of the <see cref="GoogleCalendarSyncEngineConvertService"/> class.
        /// </summary>
        /// <param name="dateTime">
        ///     The date time.
        /// </param>
        public GoogleCalendarSyncEngineConvertService(IDateTime dateTime)
        {
            this.dateTime = dateTime;
        }

        /// <summary>
        ///     Initialize the service
        /// </summary>
        /// <param name="account">
        ///     The Account.
        /// </param>
        /// <returns>
        ///     A task of nothing.
        /// </returns>
        public override async Task Init(AccountBase account)
        {
            // The base class keeps the account as this.Account, whose OwnerId is later stamped on
            // converted entries.
            await base.Init(account);

            // The cast throws InvalidCastException if a non-Google account is passed.
            this.googleAccount = (GoogleAccount)account;

            // First throws InvalidOperationException when no folder is flagged IsDefault; if
            // several are, the first one in configuration order wins.
            var defaultFolder = this.googleAccount.Config.CalendarSyncFolders.First(x => x.IsDefault);
            this.googleCalendarId = defaultFolder.Id;
            this.googleTimeZoneId = defaultFolder.DefaultTimeZoneId;
        }

        /// <summary>
        ///     This function convert <see cref="GoogleEvent"/> class to <see cref="JalneLixCalendar"/> class.
        /// </summary>
        /// <param name="externalEntity">
        ///     The Google Event Object.
        /// </param>
        /// <param name="jalneLixEntity">
        ///     The JalneLix Calendar Object.
        /// </param>
        /// <returns>
        ///     The Object after Convertation.
        /// </returns>
        public override Task<JalneLixCalendar> ConvertExternalToJalneLix(GoogleEvent externalEntity, JalneLixCalendar jalneLixEntity = null)
        {
            if (externalEntity == null)
            {
                throw new ArgumentNullException(nameof(externalEntity), Global.NullParameterMessage);
            }

            var event0 = externalEntity.Event;
            if (event0 == null)
            {
                throw new ArgumentOutOfRangeException(nameof(externalEntity), Global.InvalidSubObjectMessage);
            }

            if (jalneLixEntity == null)
            {
                // A new entry gets an empty Calendar so the assignments below always have a
                // target; an entry passed in is updated in place and returned.
                jalneLixEntity = new JalneLixCalendar { CalendarLong = { Calendar = new global::PELDEBEX.ServerCluster.Calendar.Calendar() } };
            }

            var calendarLong = jalneLixEntity.CalendarLong;
            var calendar = calendarLong.Calendar;

            calendar.Subject = event0.Summary;

            calendar.Location = event0.Location;
            // Google marks all-day events by filling Date instead of DateTime; both ends must have
            // it for the all-day branch, otherwise the event is read as timed.
            if (!string.IsNullOrWhiteSpace(event0.Start?.Date) && !string.IsNullOrWhiteSpace(event0.End?.Date))
            {
                calendar.AllDay = true;
                // ParseExact throws FormatException for anything that is not exactly
                // year-month-day; the result has DateTimeKind.Unspecified.
                calendar.StartTime = DateTime.ParseExact(
                    event0.Start.Date,
                    "yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture);

                calendar.EndTime = DateTime.ParseExact(
                    event0.End.Date,
                    "yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                calendar.AllDay = false;
                // Timed values are stored in UTC; a missing start or end falls back to the current
                // UTC time from the injected clock, so the entry never has a default DateTime.
                calendar.StartTime = event0.Start?.DateTime?.ToUniversalTime() ?? this.dateTime.UtcNow;
                calendar.EndTime = event0.End?.DateTime?.ToUniversalTime() ?? this.dateTime.UtcNow;
            }

            calendar.UID = event0.ICalUID;

            var description = event0.Description;
            // Descriptions that already contain a tag or an entity are kept verbatim; plain text
            // is wrapped so BodyText always holds HTML or null.
            if (this.IsHtml(description))
            {
                calendarLong.BodyText = description;
            }
            else
            {
                // Empty or whitespace-only descriptions become null rather than an empty HTML
                // shell.
                calendarLong.BodyText = string.IsNullOrWhiteSpace(description)
                                            ? null
                                            : "<html><body>" + description + "</body></html>";
            }

            // Transparent means free and maps to status 0; anything else (opaque or none) is busy,
            // status 2. The reverse mapping sends transparent only for 0, so other status ids
            // round-trip as busy.
            calendarLong.Calendar.VisualStatusId = event0.Transparency == "transparent" ? 0 : 2;
            // The loop finds whether the event's calendar is a primary folder and remembers the
            // last primary folder seen, which is the organizer fallback below.
            var isPrimaryCalendar = false;
            GoogleCalendarFolder primaryFolder = null;
            foreach (var folder in this.googleAccount.Config.CalendarSyncFolders)
            {
                if (folder.IsPrimary)
                {
                    primaryFolder = folder;
                    if (externalEntity.CalendarId == folder.Id)
                    {
                        isPrimaryCalendar = true;
                    }
                }
            }

            if (isPrimaryCalendar)
            {
                // Only events from a primary calendar keep Google's organizer; others are
                // attributed to the primary folder (its Id and Path) or, if no folder is primary,
                // to the account's own address and name.
                calendarLong.Calendar.Organizer = event0.Organizer?.Email;
                calendarLong.Calendar.OrganizerName = event0.Organizer?.DisplayName;
            }
            else
            {
                calendarLong.Calendar.Organizer = primaryFolder?.Id ?? this.googleAccount.EmailAddress;
                calendarLong.Calendar.OrganizerName = primaryFolder?.Path ?? this.googleAccount.FullName;
            }

            var participants = new List<Participant>();
            var selfAttendee = (EventAttendee)null;
            // A missing attendee list is treated as empty, which makes the entry an appointment
            // rather than a meeting.
            foreach (var attendee in event0.Attendees ?? new List<EventAttendee>())
            {
                // The self attendee is recorded even when it is also the organizer, because its
                // response decides the meeting status for received invitations.
                if (attendee.Self == true)
                {
                    selfAttendee = attendee;
                }

                // The organizer is left out of Participants; it is carried by the Organizer fields
                // instead.
                if (attendee.Organizer != true)
                {
                    var participant = new Participant { Name = attendee.DisplayName, Email = attendee.Email };
                    // Any response other than the three listed, such as tentative or a missing
                    // value, becomes UNKNOWN.
                    switch (attendee.ResponseStatus)
                    {
                        case "accepted":
                            participant.Status = ParticipantStatus.ACCEPTED;
                            break;

                        case "needsAction":
                            participant.Status = ParticipantStatus.AWAITING;
                            break;

                        case "declined":
                            participant.Status = ParticipantStatus.NOT_ACCEPTED;
                            break;

                        default:
                            participant.Status = ParticipantStatus.UNKNOWN;
                            break;
                    }

                    participants.Add(participant);
                }
            }

            calendar.Participants = participants.ToArray();
            // Having at least one non-organizer attendee is what makes the entry a MEETING.
            calendar.CalendarType = participants.Count > 0 ? CalendarType.MEETING : CalendarType.APPOINTMENT;
            if (participants.Count > 0)
            {
                // When this account organizes the meeting it counts as cancelled only if every
                // participant declined; with participants accepted and declined mixed it stays
                // MEETING.
                if (event0.Organizer?.Self == true)
                {
                    var allDeclined = participants.All(p => p.Status == ParticipantStatus.NOT_ACCEPTED);
                    calendar.MeetingStatus = allDeclined ? MeetingStatus.MEETING_CANCELED : MeetingStatus.MEETING;
                }
                else
                {
                    // For received invitations only the account's own response matters: a declined
                    // self attendee cancels it, anything else, including no self attendee, gives
                    // MEETING_RECEIVED.
                    var declined = selfAttendee != null && StringUtils.EqualsInvariant(selfAttendee.ResponseStatus, "declined");
                    calendar.MeetingStatus = declined ? MeetingStatus.MEETING_CANCELED : MeetingStatus.MEETING_RECEIVED;
                }
            }
            else
            {
                calendar.MeetingStatus = MeetingStatus.IRRELEVENT;
            }

            // With UseDefault the reminders come from the folder whose Id equals the event's
            // calendar id; Single throws if no folder or several folders match. Folder methods are
            // turned into Google's lower-case names so both sources share one shape; without
            // UseDefault the event's overrides are used, and null gives an empty list.
            var reminders = (event0.Reminders?.UseDefault == true
                                ? (this.googleAccount.Config.CalendarSyncFolders.Single(x => x.Id == externalEntity.CalendarId).Reminders ?? Array.Empty<Module.EventReminder>())
                                    .Select(e => new EventReminder { Method = this.EReminderType2StringLowerCase(e.Method), Minutes = e.Minutes })
                                : event0.Reminders?.Overrides)
                            ?? Array.Empty<EventReminder>();

            var calendarLongReminders = new List<Reminder>();
            foreach (var reminder in reminders)
            {
                var calendarLongReminder = new Reminder
                                  {
                                      ReminderType = StringToEReminderType(reminder.Method),
                                      TimeBeforeStart = reminder.Minutes ?? 0
                                  };
                calendarLongReminders.Add(calendarLongReminder);
            }

            // Existing Reminder objects are updated by position instead of replacing the
            // collection, so the entry keeps the same list instance.
            this.ReplaceReminders(calendarLong.Reminders, calendarLongReminders);

            // Owner and creator are set only when still empty, so an existing entry keeps them;
            // the modifier is overwritten on every conversion.
            var entityId = this.Account.OwnerId;
            if (calendar.OwnerId == Guid.Empty)
            {
                calendar.OwnerId = entityId;
            }

            if (calendar.CreatedBy == Guid.Empty)
            {
                calendar.CreatedBy = entityId;
            }

            calendar.ModifiedBy = entityId;

            // Only the first recurrence string is parsed; any further rules in the list are
            // ignored.
            if (event0.Recurrence?.Count > 0)
            {
                var recurrence = CalendarUtils.DeserializeRecurrencePattern(event0.Recurrence[0]);
                calendar.RecurrenceType = RecurrenceType.RECURRING_SERIES;
                var calendarRecurrence = calendarLong.Recurrence ?? new Recurrence();
                calendarRecurrence.AllDay = calendar.AllDay;
                calendarRecurrence.StartTime = calendar.StartTime;
                calendarRecurrence.EndTime = calendar.EndTime;
                // Defaults for an open-ended series: no end, no occurrence count and the server's
                // local zone, each replaced below when the parsed rule or the event's zone
                // provides a value.
                calendarRecurrence.Range = RecurrenceRange.NO_END_DATE;
                calendarRecurrence.TimeZoneInfoId = TimeZoneInfo.Local.Id;
                calendarRecurrence.Periodicity = recurrence.Interval;
                calendarRecurrence.OccurrenceCount = 0;
                // The Google start zone is an Olson id; it replaces the local default only when
                // the OlsonToWindows table knows it.
                if (CalendarUtils.OlsonToWindows.TryGetValue(event0.Start?.TimeZone ?? string.Empty, out var windowsTimezoneId))
                {
                    calendarRecurrence.TimeZoneInfoId = windowsTimezoneId;
                }

                // A parsed EndTime of DateTime.MinValue means the rule has no end date.
                if (recurrence.EndTime != DateTime.MinValue)
                {
                    if (calendar.AllDay)
                    {
                        calendarRecurrence.EndTime = recurrence.EndTime;
                    }
                    else
                    {
                        // For timed series the end becomes the rule's end date at the event's end
                        // time of day, stepped back one day if that lands after the rule's end
                        // instant. For example, a rule ending at 09:00 on some day with an event
                        // ending at 10:00 gives 10:00 on the previous day.
                        var dateTime = recurrence.EndTime.Date + calendar.EndTime.TimeOfDay;
                        calendarRecurrence.EndTime = dateTime > recurrence.EndTime ? dateTime.AddDays(-1) : dateTime;
                    }

                    calendarRecurrence.Range = RecurrenceRange.END_BY_DATE;
                }

                // Checked after the end date, so a rule with a count ends up as
                // END_AFTER_N_OCCURENCES even if an end date was also parsed.
                if (recurrence.Count > 0)
                {
                    calendarRecurrence.Range = RecurrenceRange.END_AFTER_N_OCCURENCES;
                    calendarRecurrence.OccurrenceCount = recurrence.Count;
                }

                // Frequency, week of month and weekday flags are carried across by enum member
                // name between the mail and calendar enums.
                calendarRecurrence.RecurrenceFrequency =
                    EquatableUtils.ParseEnum<RecurrenceFrequency>(recurrence.FrequencyType.ToString(), false);
                calendarRecurrence.DayOfWeek = ToCalendarDaysOfWeek(recurrence.DayOfWeek);
                calendarRecurrence.DayOfMonth = recurrence.DayOfMonth;
                calendarRecurrence.WeekOfMonth = EquatableUtils.ParseEnum<WeekOfMonth>(recurrence.WeekOfMonth.ToString(), false);
                calendarRecurrence.MonthOfYear = recurrence.MonthOfYear;
                if (recurrence.FrequencyType == FrequencyType.DAILY)
                {
                    if (recurrence.DayOfWeek == MailDayOfWeek.None || recurrence.DayOfWeek == MailDayOfWeek.All)
                    {
                        calendarRecurrence.DayOfWeek = DayOfWeek.All;
                    }
                    else if (recurrence.DayOfWeek == MailDayOfWeek.Weekdays)
                    {
                        calendarRecurrence.DayOfWeek = DayOfWeek.Weekdays;
                    }
                    else
                    {
                        calendarRecurrence.RecurrenceFrequency = RecurrenceFrequency.WEEKLY;
                    }
                }
                else if (recurrence.FrequencyType == FrequencyType.WEEKLY)
                {
                    // A weekly rule without days recurs on the weekday of the start, taken in the
                    // event's own zone so a UTC shift cannot move it to a neighbouring day.
                    if (recurrence.DayOfWeek == MailDayOfWeek.None)
                    {
                        var originalDate = GoogleCalendarUtils.GetDateTimeInOriginalTimeZone(event0.Start);
                        calendarRecurrence.DayOfWeek = EquatableUtils.ParseEnum<DayOfWeek>(originalDate.DayOfWeek.ToString(), false);
                    }
                }
                else if (recurrence.FrequencyType == FrequencyType.MONTHLY || recurrence.FrequencyType == FrequencyType.YEARLY)
                {
                    // Monthly or yearly rules that name neither a week nor a day of month fall
                    // back to the start's day, and yearly rules without a month to the start's
                    // month.
                    if (recurrence.WeekOfMonth == MailWeekOfMonth.None && recurrence.DayOfMonth == 0)
                    {
                        calendarRecurrence.DayOfMonth = GoogleCalendarUtils.GetDateTimeInOriginalTimeZone(event0.Start).Day;
                    }

                    if (recurrence.FrequencyType == FrequencyType.YEARLY && recurrence.MonthOfYear == 0)
                    {
                        calendarRecurrence.MonthOfYear = GoogleCalendarUtils.GetDateTimeInOriginalTimeZone(event0.Start).Month;
                    }
                }

                // Existing exceptions on a reused Recurrence are kept; a new one gets an empty
                // list so callers can add to it.
                calendarRecurrence.RecurrenceExceptions ??= new List<RecurrenceException>();
                calendarLong.Recurrence = calendarRecurrence;
            }
            else
            {
                // Set before the instance check below, which may still override it with an
                // exception type.
                calendar.RecurrenceType = RecurrenceType.SINGLE_APPOINTMENT;
                calendarLong.Recurrence = null;
            }

            // A RecurringEventId marks this event as one instance of a series, so it becomes an
            // exception of that series rather than a standalone item.
            if (!string.IsNullOrWhiteSpace(event0.RecurringEventId))
            {
                jalneLixEntity.GoogleRecurringEventId = new GoogleEventId
                                                           {
                                                               // i.e. base occurence not a modified one
                                                               Id = event0.RecurringEventId,
                                                               CalendarId = externalEntity.CalendarId,
                                                           };
                // A cancelled instance is a deleted occurrence; any other status is a modified
                // one.
                calendar.RecurrenceType = StringUtils.EqualsInvariant(event0.Status, "cancelled")
                                              ? RecurrenceType.RECURRING_EXCEPTION_DELETED
                                              : RecurrenceType.RECURRING_EXCEPTION;
                // The occurrence's original start, taken in its own zone and cut to the date,
                // identifies which occurrence this exception replaces.
                calendar.OriginalDate = GoogleCalendarUtils.GetDateTimeInOriginalTimeZone(event0.OriginalStartTime).Date;
            }
            else
            {
                // Cleared so an entry that was once an exception loses its series link when the
                // event is no longer an instance.
                jalneLixEntity.GoogleRecurringEventId = null;
            }

            return Task.FromResult(jalneLixEntity);
        }

        /// <summary>
        ///     This function convert <see cref="JalneLixCalendar"/> class to <see cref="GoogleEvent"/> class.
        /// </summary>
        /// <param name="jalneLixEntity">
        ///     The JalneLix JalneLixCalendar Object.
        /// </param>
        /// <param name="externalEntity">
        ///     The Google Event Object.
        /// </param>
        /// <returns>
        ///     The Object after Convertation.
        /// </returns>
        public override Task<GoogleEvent> ConvertJalneLixToExternal(JalneLixCalendar jalneLixEntity, GoogleEvent externalEntity = null)
        {
            if (jalneLixEntity == null)
            {
                throw new ArgumentNullException(nameof(jalneLixEntity));
            }

            if (jalneLixEntity.CalendarLong == null)
            {
                throw new ArgumentOutOfRangeException(nameof(jalneLixEntity), Global.InvalidSubObjectMessage);
            }

            if (jalneLixEntity.CalendarLong.Calendar == null)
            {
                throw new ArgumentOutOfRangeException(nameof(jalneLixEntity), Global.InvalidSubObjectTypeMessage);
            }

            if (externalEntity == null)
            {
                // New events go to the default calendar chosen in Init; an existing event is
                // updated in place and returned.
                externalEntity = new GoogleEvent
                                     {
                                         CalendarId = this.googleCalendarId,
                                         Event = new Event(),
                                     };
            }

            var event0 = externalEntity.Event;
            var calendarLong = jalneLixEntity.CalendarLong;
            var calendar = calendarLong.Calendar;

            event0.Summary = calendar.Subject;

            event0.Description = calendarLong.BodyText;

            event0.Location = calendar.Location;

            // An existing event keeps its start zone; only events without one get the default
            // folder zone.
            string timezoneId = null;
            if (event0.Start != null)
            {
                timezoneId = event0.Start.TimeZone;
            }

            timezoneId ??= this.googleTimeZoneId;

            if (calendar.AllDay)
            {
                // All-day dates are written as year-month-day text with no time part.
                event0.Start = new EventDateTime
                                   {
                                       Date = calendar.StartTime.ToString("yyyy-MM-dd"),
                                       TimeZone = timezoneId,
                                   };
                event0.End = new EventDateTime
                                 {
                                     Date = calendar.EndTime.ToString("yyyy-MM-dd"),
                                     TimeZone = timezoneId,
                                 };
            }
            else
            {
                // Stored times are UTC; ToLocalTime converts them to the server's zone (an
                // Unspecified kind is treated as UTC), and Google reads the value together with
                // TimeZone.
                event0.Start = new EventDateTime
                                   {
                                       DateTime = calendar.StartTime.ToLocalTime(),
                                       TimeZone = timezoneId,
                                   };
                event0.End = new EventDateTime
                                 {
                                     DateTime = calendar.EndTime.ToLocalTime(),
                                     TimeZone = timezoneId,
                                 };
            }

            event0.Transparency = jalneLixEntity.CalendarLong.Calendar.VisualStatusId == 0 ? "transparent" : null;

            // Attendees are written only for meetings with participants; anything else clears them
            // on the Google side.
            if (calendar.CalendarType == CalendarType.MEETING && calendar.Participants?.Length > 0)
            {
                string selfDisplayName;
                string selfEmail;
                // For a received meeting the self attendee is built from calendar.Organizer, used
                // as both name and email; otherwise it is the account's own name and address.
                if (calendar.MeetingStatus == MeetingStatus.MEETING_RECEIVED)
                {
                    selfDisplayName = calendar.Organizer;
                    selfEmail = calendar.Organizer;
                }
                else
                {
                    selfDisplayName = this.googleAccount.FullName;
                    selfEmail = this.googleAccount.EmailAddress;
                }

                // The self attendee is always written first and marked accepted.
                var selfAttendee = new EventAttendee
                {
                    DisplayName = selfDisplayName,
                    Email = selfEmail,
                    ResponseStatus = "accepted",
                };
                event0.Attendees = new List<EventAttendee>();
                event0.Attendees.Add(selfAttendee);
                foreach (var p in calendar.Participants)
                {
                    // A participant whose email equals the self email is skipped so that address
                    // is not written twice.
                    if (!StringUtils.EqualsInvariant(p.Email, selfEmail))
                    {
                        var attendee = new EventAttendee();
                        event0.Attendees.Add(attendee);
                        attendee.Email = p.Email;
                        attendee.DisplayName = p.Name;
                        switch (p.Status)
                        {
                            case ParticipantStatus.ACCEPTED:
                                attendee.ResponseStatus = "accepted";
                                break;

                            case ParticipantStatus.NOT_ACCEPTED:
                                attendee.ResponseStatus = "declined";
                                break;

                            case ParticipantStatus.AWAITING:
                                attendee.ResponseStatus = "needsAction";
                                break;

                            // Any status other than accepted, declined or awaiting is written as
                            // none.
                            default:
                                attendee.ResponseStatus = "none";
                                break;
                        }
                    }
                }
            }
            else
            {
                event0.Attendees = null;
            }

            var reminders = new List<EventReminder>();
            foreach (var reminder in calendarLong.Reminders ?? Array.Empty<Reminder>())
            {
                // The method is the lower-case enum name, giving popup or email.
                var remind = new EventReminder
                                 {
                                     Minutes = reminder.TimeBeforeStart,
                                     Method = reminder.ReminderType.ToString().ToLower()
                                 };
                reminders.Add(remind);
            }

            // FirstOrDefault gives null when no folder matches the event's calendar; AreEqual then
            // reports a match only if there are no reminders.
            var eventFolder = this.googleAccount.Config.CalendarSyncFolders.FirstOrDefault(x => x.Id == externalEntity.CalendarId);
            // UseDefault starts false so an event with no reminders and a folder that has defaults
            // ends with no reminders at all.
            event0.Reminders = new Event.RemindersData { UseDefault = false };
            // When the reminders equal the folder defaults, in any order, the event is switched to
            // the defaults and overrides are cleared, so later folder changes still apply to it.
            if (this.AreEqual(reminders, eventFolder?.Reminders))
            {
                event0.Reminders.UseDefault = true;
                event0.Reminders.Overrides = null;
            }
            else if (reminders.Count > 0)
            {
                event0.Reminders.Overrides = reminders;
            }

            var recurrence = calendarLong.Recurrence;
            if (calendar.RecurrenceType == RecurrenceType.RECURRING_SERIES)
            {
                if (recurrence == null)
                {
                    throw new ArgumentOutOfRangeException(nameof(jalneLixEntity), Global.NullSubObjectMessage);
                }

                // With no stored zone the folder's Olson zone is mapped to Windows. If that
                // mapping fails, tzId is null and the zone lookup throws.
                var tzId = recurrence.TimeZoneInfoId;
                // Only a missing or whitespace zone id triggers the mapping; a stored id is passed
                // through unchanged.
                if (string.IsNullOrWhiteSpace(recurrence.TimeZoneInfoId))
                {
                    CalendarUtils.OlsonToWindows.TryGetValue(this.googleTimeZoneId, out tzId);
                }

                var tzInfo = TimeZoneConverter.TZConvert.GetTimeZoneInfo(tzId);
                // The zone is needed to turn the stored UTC end date into the end of the local
                // day.
                var recurrencePattern = this.ToRecurrencePattern(recurrence, tzInfo);
                externalEntity.Event.Recurrence = new List<string> { recurrencePattern };
                // The series itself has no occurrence id, so it is reset to empty.
                externalEntity.RecurrenceId = Guid.Empty;
            }
            else
            {
                externalEntity.Event.Recurrence = null;
            }

            switch (calendar.RecurrenceType)
            {
                case RecurrenceType.RECURRING_EXCEPTION:
                case RecurrenceType.RECURRING_EXCEPTION_DELETED:
                    // Serialize Extra Params to Open it in correct Timezone and resolve the id
                    var windowsTimeZoneId = recurrence?.TimeZoneInfoId;
                    if (string.IsNullOrWhiteSpace(recurrence?.TimeZoneInfoId))
                    {
                        timezoneId = this.googleTimeZoneId;
                        CalendarUtils.OlsonToWindows.TryGetValue(timezoneId, out windowsTimeZoneId);
                    }
                    else
                    {
                        if (CalendarUtils.WindowsToOlson.TryGetValue(windowsTimeZoneId, out var olsonTzs))
                        {
                            timezoneId = olsonTzs[0];
                        }
                    }

                    // The Windows zone is kept on the wrapper so the occurrence can be resolved in
                    // the same zone it was created in.
                    externalEntity.TimeZoneInfoId = windowsTimeZoneId;
                    event0.OriginalStartTime = new EventDateTime
                                                   {
                                                       // for all-day case also need time zone since, for instance, start time
                                                       // in modified occurence can be different from the start time in
                                                       // the original occurence
                                                       TimeZone = timezoneId,
                                                   };
                    // Only the date of OriginalDate is sent: as text for all-day events, as
                    // midnight of that date for timed ones.
                    var originalDate = calendar.OriginalDate.Date;
                    if (calendar.AllDay)
                    {
                        event0.OriginalStartTime.Date = originalDate.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        event0.OriginalStartTime.DateTime = originalDate;
                    }

                    // Set original timezone when serializing original event for exceptions
                    // https://developers.google.com/google-apps/calendar/concepts#updating_instances
                    event0.Start.TimeZone = timezoneId;
                    event0.End.TimeZone = timezoneId;
                    // The occurrence id comes from the entry so the wrapper points at the
                    // occurrence being replaced.
                    externalEntity.RecurrenceId = calendar.RecurrenceId;
                    break;
            }

            // Deleted exceptions are sent as cancelled instances; every other type clears any
            // earlier status.
            if (calendar.RecurrenceType == RecurrenceType.RECURRING_EXCEPTION_DELETED)
            {
                event0.Status = "cancelled";
            }
            else
            {
                event0.Status = null;
            }

            // Clears any recurrence left on a reused event once the entry is a single appointment.
            if (calendar.RecurrenceType == RecurrenceType.SINGLE_APPOINTMENT)
            {
                event0.Recurrence = null;
                externalEntity.RecurrenceId = Guid.Empty;
            }

            return Task.FromResult(externalEntity);
        }

        /// <summary>
        /// Builds the mail-library recurrence pattern from the stored Recurrence and serializes it
        /// to the string Google stores; it is the reverse of the parsing done in
        /// ConvertExternalToJalneLix.
        /// </summary>
        private string ToRecurrencePattern(Recurrence recurrenceInfo, TimeZoneInfo timeZoneInfo)
        {
            var recurrence = new RecurrencePattern
                                 {
                                     FrequencyType = EquatableUtils.ParseEnum<FrequencyType>(recurrenceInfo.RecurrenceFrequency.ToString(), false)
                                 };
            // A zero or negative periodicity leaves the pattern's own interval untouched.
            if (recurrenceInfo.Periodicity > 0)
            {
                recurrence.Interval = recurrenceInfo.Periodicity;
            }

            if (recurrenceInfo.Range == RecurrenceRange.END_BY_DATE)
            {
                recurrence.Range = MailRecurrenceRange.EndByDate;
                if (recurrenceInfo.AllDay)
                {
                    // All-day end dates are sent as they are, only marked as UTC, with no zone
                    // conversion.
                    recurrence.EndTime = DateTime.SpecifyKind(recurrenceInfo.EndTime, DateTimeKind.Utc);
                }
                else
                {
                    // Timed series end at the last second of the end date in the series zone,
                    // converted back to UTC. For example, an end at 22:30 UTC in a zone at UTC+2
                    // is 00:30 local on the next day, so the result is 23:59:59 local of that day,
                    // which is 21:59:59 UTC.
                    var endTime = TimeZoneInfo.ConvertTimeFromUtc(recurrenceInfo.EndTime, timeZoneInfo);
                    var dateTime = TimeZoneInfo.ConvertTimeToUtc(endTime.Date.AddDays(1).AddSeconds(-1), timeZoneInfo);

                    recurrence.EndTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
                }
            }

            if (recurrenceInfo.Range == RecurrenceRange.END_AFTER_N_OCCURENCES)
            {
                recurrence.Range = MailRecurrenceRange.EndAfterNOccurences;
                recurrence.Count = recurrenceInfo.OccurrenceCount;
            }

            if (recurrence.FrequencyType == FrequencyType.DAILY || recurrence.FrequencyType == FrequencyType.WEEKLY)
            {
                // Every day is written as no day list rather than a list of all seven days.
                if (recurrenceInfo.DayOfWeek == DayOfWeek.All)
                {
                    recurrence.DayOfWeek = MailDayOfWeek.None;
                }
                else
                {
                    // Each weekday bit is copied one by one, so Monday plus Wednesday in the
                    // calendar enum becomes Monday plus Wednesday in the mail enum.
                    if ((DayOfWeek.Monday & recurrenceInfo.DayOfWeek) > 0)
                    {
                        recurrence.DayOfWeek |= MailDayOfWeek.Monday;
                    }

                    if ((DayOfWeek.Tuesday & recurrenceInfo.DayOfWeek) > 0)
                    {
                        recurrence.DayOfWeek |= MailDayOfWeek.Tuesday;
                    }

                    if ((DayOfWeek.Wednesday & recurrenceInfo.DayOfWeek) > 0)
                    {
                        recurrence.DayOfWeek |= MailDayOfWeek.Wednesday;
                    }

                    if ((DayOfWeek.Thursday & recurrenceInfo.DayOfWeek) > 0)
                    {
                        recurrence.DayOfWeek |= MailDayOfWeek.Thursday;
                    }

                    if ((DayOfWeek.Friday & recurrenceInfo.DayOfWeek) > 0)
                    {
                        recurrence.DayOfWeek |= MailDayOfWeek.Friday;
                    }

                    if ((DayOfWeek.Saturday & recurrenceInfo.DayOfWeek) > 0)
                    {
                        recurrence.DayOfWeek |= MailDayOfWeek.Saturday;
                    }

                    if ((DayOfWeek.Sunday & recurrenceInfo.DayOfWeek) > 0)
                    {
                        recurrence.DayOfWeek |= MailDayOfWeek.Sunday;
                    }
                }
            }

            if (recurrence.FrequencyType == FrequencyType.MONTHLY || recurrence.FrequencyType == FrequencyType.YEARLY)
            {
                // A fixed day of month is written only when no week of month is set; the relative
                // form below is used otherwise.
                if (recurrenceInfo.WeekOfMonth == WeekOfMonth.None)
                {
                    recurrence.DayOfMonth = recurrenceInfo.DayOfMonth;
                }
            }

            if (recurrence.FrequencyType == FrequencyType.YEARLY)
            {
                recurrence.MonthOfYear = recurrenceInfo.MonthOfYear;
            }

            if (recurrence.FrequencyType == FrequencyType.MONTHLY || recurrence.FrequencyType == FrequencyType.YEARLY)
            {
                if (recurrenceInfo.WeekOfMonth != WeekOfMonth.None)
                {
                    recurrence.WeekOfMonth =
                        EquatableUtils.ParseEnum<MailWeekOfMonth>(recurrenceInfo.WeekOfMonth.ToString(), false);
                    // Only a single weekday is copied for relative monthly or yearly rules;
                    // combined values such as all days or weekdays leave the day unset.
                    switch (recurrenceInfo.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                        case DayOfWeek.Tuesday:
                        case DayOfWeek.Wednesday:
                        case DayOfWeek.Thursday:
                        case DayOfWeek.Friday:
                        case DayOfWeek.Saturday:
                        case DayOfWeek.Sunday:
                            recurrence.DayOfWeek = EquatableUtils.ParseEnum<MailDayOfWeek>(
                                recurrenceInfo.DayOfWeek.ToString(),
                                false);
                            break;
                    }
                }
            }

            return CalendarUtils.SerializeRecurrencePattern(recurrence);
        }

        /// <summary>
        /// The pattern matches any text between angle brackets or a non-breaking space entity, so
        /// for example "a &lt; b &gt; c" also counts as HTML; null or whitespace is never HTML.
        /// </summary>
        private bool IsHtml(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return false;
            }

            const string MatchTags = @"<[^>]+>|&nbsp;";

            return System.Text.RegularExpressions.Regex.IsMatch(content, MatchTags);
        }

        /// <summary>
        /// Turns a folder reminder type into the lower-case method name used for Google reminders;
        /// any type other than POPUP or EMAIL throws.
        /// </summary>
        private string EReminderType2StringLowerCase(MailReminderType reminderType)
        {
            switch (reminderType)
            {
                case MailReminderType.POPUP:
                    return "popup";
                case MailReminderType.EMAIL:
                    return "email";
                default:
                    throw new ArgumentOutOfRangeException(nameof(reminderType), reminderType, "Unknown or unsupported reminder type.");
            }
        }

        /// <summary>
        /// Reads a Google reminder method without regard to case; null or any name other than popup
        /// or email throws ArgumentOutOfRangeException.
        /// </summary>
        private static Entity.ReminderType StringToEReminderType(string reminderType)
        {
            switch (reminderType?.ToLower(System.Globalization.CultureInfo.InvariantCulture))
            {
                case "popup":
                    return Entity.ReminderType.POPUP;
                case "email":
                    return Entity.ReminderType.EMAIL;
                default:
                    throw new ArgumentOutOfRangeException(nameof(reminderType), reminderType, @"Unknown or unsupported reminder type.");
            }
        }

        /// <summary>
        /// Converts a flag set of mail weekdays into calendar weekdays by matching each of the
        /// seven days by name and keeping those whose bit is set, so a set with Tuesday and Friday
        /// becomes Tuesday plus Friday; an empty set returns None.
        /// </summary>
        private static DayOfWeek ToCalendarDaysOfWeek(MailDayOfWeek dayOfWeek)
        {
            var days = new List<DayOfWeek>
                           {
                               DayOfWeek.Monday,
                               DayOfWeek.Tuesday,
                               DayOfWeek.Wednesday,
                               DayOfWeek.Thursday,
                               DayOfWeek.Friday,
                               DayOfWeek.Saturday,
                               DayOfWeek.Sunday,
                           };

            var result = DayOfWeek.None;
            foreach (var curr in days)
            {
                if ((dayOfWeek & EquatableUtils.ParseEnum<MailDayOfWeek>(curr.ToString(), false)) > 0)
                {
                    result = result | curr;
                }
            }

            return result;
        }

        /// <summary>
        /// Makes list hold the same reminders as reminders by overwriting entries by position,
        /// appending extras and removing the tail. For example, with three existing entries and one
        /// new one, index 0 is overwritten and indices 2 and 1 are removed, highest first so the
        /// indices stay valid.
        /// </summary>
        private void ReplaceReminders(IList<Reminder> list, IList<Reminder> reminders)
        {
            for (var i = 0; i < reminders.Count; i++)
            {
                if (list.Count > i)
                {
                    list[i].ReminderType = reminders[i].ReminderType;
                    list[i].TimeBeforeStart = reminders[i].TimeBeforeStart;
                }
                else
                {
                    list.Add(reminders[i]);
                }
            }

            for (var i = list.Count - 1; i >= reminders.Count; i--)
            {
                list.RemoveAt(i);
            }
        }

        /// <summary>
        /// Reports whether two reminder sets hold the same method and minutes pairs regardless of
        /// order; two empty or null sets are equal and an empty set never equals a non-empty one.
        /// </summary>
        private bool AreEqual(IList<EventReminder> reminders, IList<Module.EventReminder> folder)
        {
            if ((reminders == null || reminders.Count == 0) && (folder == null || folder.Count == 0))
            {
                return true;
            }

            if (reminders == null || reminders.Count == 0)
            {
                return false;
            }

            if (folder == null || folder.Count == 0)
            {
                return false;
            }

            if (folder.Count != reminders.Count)
            {
                return false;
            }

            // reminders is now assumed to contain the same number of elements as folder
            var fCopy = new Module.EventReminder[folder.Count];
            // Matching swaps elements, so it works on a copy and the folder's configured list is
            // not reordered.
            folder.CopyTo(fCopy, 0);

            var f = fCopy.ToList();
            for (var i = 0; i < reminders.Count; i++)
            {
                int j;
                // Each match is swapped into position i and the search for the next reminder
                // starts at i + 1, so a folder entry is matched at most once. For example, event
                // [email 10, popup 30] against folder [popup 30, email 10]: email 10 matches index
                // 1 and is swapped to index 0, then popup 30 matches index 1, so the result is
                // true.
                for (j = i; j < f.Count; j++)
                {
                    if (StringUtils.EqualsInvariant(reminders[i].Method, f[j].Method.ToString()))
                    {
                        if (reminders[i].Minutes == f[j].Minutes)
                        {
                            if (i != j)
                            {
                                var temp = f[j];
                                f[j] = f[i];
                                f[i] = temp;
                            }

                            break;
                        }
                    }
                }

                // Reaching the end without a break means this reminder has no unmatched
                // counterpart, so the sets differ.
                if (j == f.Count)
                {
                    return false;
                }
            }

            return true;
        }
    }
}

/*
 * Copies calendar data between the internal CalendarLong model and Google Calendar events in both
 * directions, covering reminders, recurrence rules and per-occurrence exceptions.
 * UpdateJalneLixCalendar merges a Google-side calendar into an existing internal record in place.
 * UpdateGoogleCalendar builds a fresh GoogleEvent: it delegates field mapping to
 * UpdateGoogleEvent, builds an RRULE string through GetRecurrenceRules, then adds one Google
 * exception Event per recurrence exception. AddNewException goes the other way, folding Google
 * exception events into the recurrence exception list keyed by original date. Occurrence times
 * move between the recurrence's TimeZoneInfoId zone and the machine's local time, and the two
 * directions use mirror-image conversions.
 */
namespace PELDEBEX.ServerCluster.Sync.Google
{
    using DDay.iCal;
    using DDay.iCal.Serialization.iCalendar;
    using global::Google.Apis.Calendar.v3.Data;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using PELDEBEX.ServerCluster.Calendar;
    using PELDEBEX.ServerCluster.Common;
    using PELDEBEX.ServerCluster.Email.Capture;
    using Calendar = PELDEBEX.ServerCluster.Calendar.Calendar;
    using DayOfWeek = PELDEBEX.ServerCluster.Calendar.DayOfWeek;
    using Event = global::Google.Apis.Calendar.v3.Data.Event;
    using EventReminder = PELDEBEX.ServerCluster.Email.Capture.EventReminder;

    public partial class GoogleCalendarSyncUtils
    {
        /// <summary>
        /// Returns true only when both lists are non-null, have equal counts, and every default's
        /// Minutes equals the TimeBeforeStart of some reminder. Order is ignored, so reminders
        /// {30,10} against defaults {10,30} gives true.
        /// </summary>
        private static bool AreDefaultReminders(IList<Reminder> reminders, IList<EventReminder> defaultReminders) {
            if (reminders == null || defaultReminders == null) return false;
            if (reminders.Count != defaultReminders.Count) return false;
            return defaultReminders.Select(d => reminders.FirstOrDefault(m => m.TimeBeforeStart == d.Minutes)).All(m => m != null);
        }

        /// <summary>
        /// Overwrites dest's fields with the source's and returns the same dest instance rather
        /// than a copy. The source must carry a CalendarLong with a Calendar, and the Google-side
        /// values win for every copied field.
        /// </summary>
        public static CalendarLong UpdateJalneLixCalendar(GoogleCalendar srcCalendar, CalendarLong destCalendar) {
            if (srcCalendar == null) throw new ArgumentNullException("srcCalendar");
			if (srcCalendar.CalendarLong == null) throw new ArgumentOutOfRangeException("srcCalendar", "srcCalendar.CalendarLong cannot be null.");
            if (srcCalendar.CalendarLong.Calendar == null) throw new ArgumentOutOfRangeException("srcCalendar", "srcCalendar.CalendarLong.Calendar cannot be null.");
            if (destCalendar == null) throw new ArgumentNullException("destCalendar");

            destCalendar.Calendar.Subject = srcCalendar.CalendarLong.Calendar.Subject;
            destCalendar.Calendar.Location = srcCalendar.CalendarLong.Calendar.Location;
            destCalendar.BodyText = srcCalendar.CalendarLong.BodyText;
            destCalendar.Calendar.StartTime = srcCalendar.CalendarLong.Calendar.StartTime;
            destCalendar.Calendar.EndTime = srcCalendar.CalendarLong.Calendar.EndTime;
            destCalendar.Calendar.AllDay = srcCalendar.CalendarLong.Calendar.AllDay;
            destCalendar.Calendar.UID = srcCalendar.CalendarLong.Calendar.UID;
            destCalendar.Calendar.CalendarType = srcCalendar.CalendarLong.Calendar.CalendarType;
            destCalendar.Calendar.IsPELDEBEXMeeting = srcCalendar.CalendarLong.Calendar.IsPELDEBEXMeeting;
            destCalendar.Calendar.MeetingStatus = srcCalendar.CalendarLong.Calendar.MeetingStatus;
            destCalendar.Calendar.OriginalDate = srcCalendar.CalendarLong.Calendar.OriginalDate;
            destCalendar.Calendar.RecurrenceType = srcCalendar.CalendarLong.Calendar.RecurrenceType;
            destCalendar.Calendar.Participants = srcCalendar.CalendarLong.Calendar.Participants;

            // Walks the source reminders and matches each one against dest by the pair of
            // TimeBeforeStart and ReminderType.
            IList<Reminder> updatedReminders = srcCalendar.CalendarLong.Reminders;
            foreach (Reminder reminder in updatedReminders) {
                // SingleOrDefault throws if destCalendar already holds two reminders with the same
                // TimeBeforeStart and ReminderType, so dest reminder time and type pairs must be unique.
                Reminder currentReminder = destCalendar.Reminders.SingleOrDefault(m => m.TimeBeforeStart == reminder.TimeBeforeStart && m.ReminderType == reminder.ReminderType);
                if (currentReminder != null) {
                    currentReminder.TimeBeforeStart = reminder.TimeBeforeStart; //this code if required when updating the reminder times
                } else {
                    // The source reminder object itself is stamped with dest's calendar Id and
                    // appended, so after this the same instance sits in both lists.
                    reminder.CalendarId = destCalendar.Calendar.Id;
                    destCalendar.Reminders.Add(reminder);
                }
            }

            // Pruning is keyed on ReminderType and time. A dest reminder survives only if a
            // source reminder has both its type and its TimeBeforeStart.
            // An empty source list removes every dest reminder.
            var newReminderKeys = srcCalendar.CalendarLong.Reminders.Select(m => new { m.ReminderType, m.TimeBeforeStart }).ToList();
            // Anonymous types compare by property values, so a freshly built key matches an equal
            // one in newReminderKeys. Example: source {A,10},{B,30} and dest {A,10},{A,30}: the
            // loop adds {B,30}, and pruning then drops {A,30}, leaving {A,10},{B,30}.
            destCalendar.Reminders = destCalendar.Reminders.Where(m => newReminderKeys.Contains(new { m.ReminderType, m.TimeBeforeStart })).ToList();

            // When the source has a recurrence, dest's existing Recurrence object is reused and
            // its fields overwritten. Only a dest without one gets a new instance.
            if (srcCalendar.CalendarLong.Recurrence != null) {
                if (destCalendar.Recurrence == null) {
                    destCalendar.Recurrence = new Recurrence();
                }
                destCalendar.Recurrence.RecurrenceFrequency = srcCalendar.CalendarLong.Recurrence.RecurrenceFrequency;
                destCalendar.Recurrence.Range = srcCalendar.CalendarLong.Recurrence.Range;
                destCalendar.Recurrence.Periodicity = srcCalendar.CalendarLong.Recurrence.Periodicity;
                destCalendar.Recurrence.OccurrenceCount = srcCalendar.CalendarLong.Recurrence.OccurrenceCount;
                destCalendar.Recurrence.StartTime = srcCalendar.CalendarLong.Recurrence.StartTime;
                destCalendar.Recurrence.EndTime = srcCalendar.CalendarLong.Recurrence.EndTime;
                destCalendar.Recurrence.AllDay = srcCalendar.CalendarLong.Recurrence.AllDay;
                destCalendar.Recurrence.TimeZoneInfoId = srcCalendar.CalendarLong.Recurrence.TimeZoneInfoId;
                destCalendar.Recurrence.DayOfWeek = srcCalendar.CalendarLong.Recurrence.DayOfWeek;
                destCalendar.Recurrence.DayOfMonth = srcCalendar.CalendarLong.Recurrence.DayOfMonth;
                destCalendar.Recurrence.WeekOfMonth = srcCalendar.CalendarLong.Recurrence.WeekOfMonth;
                destCalendar.Recurrence.MonthOfYear = srcCalendar.CalendarLong.Recurrence.MonthOfYear;
                destCalendar.Recurrence.RecurrenceExceptions = srcCalendar.CalendarLong.Recurrence.RecurrenceExceptions;
            }
            else {
                // A source without recurrence turns dest into a single event, dropping its rule
                // and all its exceptions.
                destCalendar.Recurrence = null;
            }

            return destCalendar;
        }

        /// <summary>
        /// Builds a new GoogleEvent for pushing the internal calendar to Google. Dest's existing
        /// entry is only read here and never modified by this method's own statements.
        /// </summary>
        public static GoogleEvent UpdateGoogleCalendar(GoogleCalendar srcCalendar, GoogleEvent destCalendar, string calendarTimeZoneId, IList<EventReminder> defaultReminders) {
            if (srcCalendar == null) throw new ArgumentNullException("srcCalendar");
            if (srcCalendar.CalendarLong == null) throw new ArgumentOutOfRangeException("srcCalendar", "srcCalendar.CalendarLong cannot be null.");
            if (srcCalendar.CalendarLong.Calendar == null) throw new ArgumentOutOfRangeException("srcCalendar", "srcCalendar.CalendarLong.Calendar cannot be null.");
            if (destCalendar == null) throw new ArgumentNullException("destCalendar");
            if (destCalendar.EventEntry == null) throw new ArgumentOutOfRangeException("destCalendar", "destCalendar.EventEntry cannot be null.");

            GoogleEvent googleEvent = new GoogleEvent();
            googleEvent.EventEntry = destCalendar.EventEntry; // retains the original event value in the updateEvent for comparision.

            CalendarLong calendarLong = srcCalendar.CalendarLong;
            Calendar calendar = calendarLong.Calendar;

            // The entry built from the source, dest's current entry and the default reminders
            // replaces the one assigned just above.
            googleEvent.EventEntry = UpdateGoogleEvent(srcCalendar.CalendarLong, destCalendar.EventEntry, defaultReminders);

            Recurrence recurrence = calendarLong.Recurrence;
            if (recurrence != null) {
                // The RRULE zone is dest's start zone, falling back to calendarTimeZoneId when
                // that is null.
                string timeZone = destCalendar.EventEntry.Start.TimeZone ?? calendarTimeZoneId;
                // FindSystemTimeZoneById throws TimeZoneNotFoundException for an unknown id, so
                // the recurrence must carry a zone id known to this machine.
                TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(recurrence.TimeZoneInfoId);

                string recurrenceValue = GetRecurrenceRules(recurrence, calendar.StartTime, calendar.EndTime, timeZone);

                // The Google event gets exactly one recurrence line, the RRULE, replacing whatever
                // list UpdateGoogleEvent left.
                googleEvent.EventEntry.Recurrence = new List<string> { recurrenceValue };
                foreach (RecurrenceException calendarRecurrence in calendarLong.Recurrence.RecurrenceExceptions) {
                    DateTime originalDate = calendarRecurrence.OriginalDate;
                    
                    // calendar.StartTime and EndTime are treated as UTC and turned into wall-clock
                    // time in the recurrence zone. Only their clock parts and day span are used
                    // below, so each occurrence keeps the series' local time even across
                    // daylight-saving changes.
                    DateTime startTime = TimeZoneInfo.ConvertTimeFromUtc(calendar.StartTime, timeZoneInfo);
                    DateTime endTime = TimeZoneInfo.ConvertTimeFromUtc(calendar.EndTime, TimeZoneInfo.FindSystemTimeZoneById(recurrence.TimeZoneInfoId));
                    string exceptionTimeZone = googleEvent.EventEntry.Start.TimeZone;
                    EventDateTime originalStartTime;
                    // All-day occurrences are identified by date only, formatted yyyy-MM-dd.
                    if (calendar.AllDay) {
                        originalStartTime = new EventDateTime {
                            Date = originalDate.ToString("yyyy-MM-dd"),
                            TimeZone = exceptionTimeZone
                        };
                    }
                    else {
                        // For timed events, the original occurrence is rebuilt as day D at the
                        // series' wall-clock time, then converted from the recurrence zone to
                        // machine local time. Example: StartTime 14:00 UTC in a UTC+2 zone gives
                        // 16:00 on D in that zone, which is then shifted to local time.
                        // AddNewException reverses this conversion to recover D.
                        originalStartTime = new EventDateTime {
                            DateTime = TimeZoneInfo.ConvertTime(originalDate.Date.AddHours(startTime.Hour).AddMinutes(startTime.Minute).AddSeconds(startTime.Second), timeZoneInfo, TimeZoneInfo.Local),
                            TimeZone = exceptionTimeZone
                        };
                    }

                    // A deleted occurrence becomes a minimal cancelled Event carrying the
                    // occurrence's own start and end.
                    if (calendarRecurrence.Deleted) {
                        var exception = new Event {
                            OriginalStartTime = originalStartTime
                        };
                        if (calendar.AllDay) {
                            exception.Start = new EventDateTime {
                                Date = originalDate.ToString("yyyy-MM-dd"),
                                TimeZone = exceptionTimeZone
                            };
                            // The all-day end date is the day after the original date, so the
                            // cancelled instance covers exactly one day.
                            exception.End = new EventDateTime {
                                Date = originalDate.AddDays(1).ToString("yyyy-MM-dd"),
                                TimeZone = exceptionTimeZone
                            };
                        }
                        else {
                            DateTime convertedStartTime = TimeZoneInfo.ConvertTime(new DateTime(originalDate.Year, originalDate.Month, originalDate.Day, startTime.Hour, startTime.Minute, startTime.Second), timeZoneInfo, TimeZoneInfo.Local);
                            // The end keeps the series' day span. Example: start 22:00 and end
                            // 01:00 the next day in the recurrence zone gives a span of 1, so the
                            // end becomes D+1 at 01:00 before conversion to local time.
                            DateTime convertedEndTime = TimeZoneInfo.ConvertTime(new DateTime(originalDate.Year, originalDate.Month, originalDate.Day, endTime.Hour, endTime.Minute, endTime.Second).AddDays((endTime.Date - startTime.Date).Days), timeZoneInfo, TimeZoneInfo.Local);
                            exception.Start = new EventDateTime {
                                DateTime = convertedStartTime,
                                TimeZone = exceptionTimeZone
                            };
                            exception.End = new EventDateTime {
                                DateTime = convertedEndTime,
                                TimeZone = exceptionTimeZone
                            };
                        }
                        // Links the exception to its parent series through the id of dest's
                        // existing Google event.
                        exception.RecurringEventId = destCalendar.EventEntry.Id;
                        exception.Status = "cancelled";

                        googleEvent.Exceptions.Add(exception);
                    }
                    else {
                        // A modified occurrence is built from its own CalendarLong. Here only the
                        // linkage to the series and the original start are added on top.
                        Event updateEvent = UpdateGoogleEvent(calendarRecurrence.CalendarLong, defaultReminders);
                        updateEvent.OriginalStartTime = originalStartTime;
                        updateEvent.RecurringEventId = destCalendar.EventEntry.Id;
                        googleEvent.Exceptions.Add(updateEvent);
                    }
                }
            }
            return googleEvent;
        }

        /// <summary>
        /// Merges Google exception events into srcCalendar's recurrence exception list in place and
        /// returns the same instance. A calendar without recurrence is returned untouched and
        /// ignores the events.
        /// </summary>
        public static GoogleCalendar AddNewException(GoogleCalendar srcCalendar, string emailAddress, IList<Event> recurrenceExceptions, IList<EventReminder> defaultReminders) {
            if (recurrenceExceptions == null) throw new ArgumentNullException("recurrenceExceptions");
            if (srcCalendar.CalendarLong.Recurrence == null) return srcCalendar; // single event

            string recurrenceTimeZone = srcCalendar.CalendarLong.Recurrence.TimeZoneInfoId;
            TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(recurrenceTimeZone);

            IList<RecurrenceException> calendarRecurrenceExceptions = srcCalendar.CalendarLong.Recurrence.RecurrenceExceptions;

            foreach (Event googleEvent in recurrenceExceptions) {              
                DateTime originalDate;
                // Timed originals are converted from machine local time into the recurrence zone
                // and cut to a date. This mirrors the conversion in UpdateGoogleCalendar, so the
                // date matches the OriginalDate keys stored there.
                if (googleEvent.OriginalStartTime.DateTime.HasValue) {
                    DateTime dateTimeOriginalStart = googleEvent.OriginalStartTime.DateTime.Value;
                    originalDate = TimeZoneInfo.ConvertTime(dateTimeOriginalStart, TimeZoneInfo.Local, tzi).Date;
                }
                else {
                    // All-day originals carry only a yyyy-MM-dd date, which is parsed as is.
                    originalDate = DateTime.Parse(googleEvent.OriginalStartTime.Date);
                }

                // Exceptions are keyed by OriginalDate. Any existing entry for the date is removed
                // first, so the Google version replaces it. SingleOrDefault throws if the list
                // already holds two entries for that date.
                RecurrenceException existingRecurrenceException = calendarRecurrenceExceptions.SingleOrDefault(m => m.OriginalDate == originalDate);
                calendarRecurrenceExceptions.Remove(existingRecurrenceException);
                // A cancelled Google instance is recorded as a deleted exception with no
                // CalendarLong.
                if (googleEvent.Status == "cancelled") {
                    RecurrenceException recurrence = new RecurrenceException {
                        Deleted = true,
                        OriginalDate = originalDate
                    };
                    calendarRecurrenceExceptions.Add(recurrence);
                    continue;
                }

                CalendarLong exceptionCalendar = ParseExceptionCalendar(googleEvent, emailAddress, defaultReminders);
                // The parsed exception is marked as an instance of the series and stamped with the
                // same original date used as the key.
                exceptionCalendar.Calendar.RecurrenceType = RecurrenceType.RecurrenceInstance;

                exceptionCalendar.Calendar.OriginalDate = originalDate;

                RecurrenceException calendarRecurrenceException = new RecurrenceException {
                    Deleted = false,
                    CalendarLong = exceptionCalendar,
                    OriginalDate = originalDate
                };

                calendarRecurrenceExceptions.Add(calendarRecurrenceException);
            }
            return srcCalendar;
        }

        /// <summary>
        /// Builds a DDay.iCal recurrence pattern from the internal Recurrence and returns it
        /// serialized as an RRULE string. Frequency is mapped by enum name, so RecurrenceFrequency
        /// names must match FrequencyType names, or ParseEnum fails.
        /// </summary>
        internal static string GetRecurrenceRules(Recurrence recurrence, DateTime startTime, DateTime endTime, string oldTimeZoneId) {
            RecurrencePattern recurrencerule = new RecurrencePattern {
                Frequency = Utilities.ParseEnum<FrequencyType>(recurrence.RecurrenceFrequency.ToString())
            };
            // A Periodicity of zero or less leaves the pattern's default interval.
            if (recurrence.Periodicity > 0)
                recurrencerule.Interval = recurrence.Periodicity;
            if (recurrence.Range == RecurrenceRange.EndOnDate) {
                // SpecifyKind only relabels EndTime as UTC without shifting it, so EndTime must
                // already hold a UTC value.
                recurrencerule.Until = DateTime.SpecifyKind(recurrence.EndTime, DateTimeKind.Utc);
            }
            // EndOnDate and EndAfterOccurrences are exclusive, so at most one of UNTIL or COUNT is
            // set. Any other range sets neither, giving an open-ended rule.
            if (recurrence.Range == RecurrenceRange.EndAfterOccurrences) recurrencerule.Count = recurrence.OccurrenceCount;
            // DayOfWeek is tested as a bit set, and each set day adds one BYDAY entry from Sunday
            // through Saturday. Example: Monday|Wednesday yields BYDAY=MO,WE.
            if (recurrencerule.Frequency == FrequencyType.Weekly || recurrencerule.Frequency == FrequencyType.Daily) {
                if ((DayOfWeek.Sunday & recurrence.DayOfWeek) > 0) {
                    var dayofweek = new DDay.iCal.WeekDay(System.DayOfWeek.Sunday);
                    recurrencerule.ByDay.Add(dayofweek);
                }
                if ((DayOfWeek.Monday & recurrence.DayOfWeek) > 0) {
                    var dayofweek = new DDay.iCal.WeekDay(System.DayOfWeek.Monday);
                    recurrencerule.ByDay.Add(dayofweek);
                }
                if ((DayOfWeek.Tuesday & recurrence.DayOfWeek) > 0) {
                    var dayofweek = new DDay.iCal.WeekDay(System.DayOfWeek.Tuesday);
                    recurrencerule.ByDay.Add(dayofweek);
                }
                if ((DayOfWeek.Wednesday & recurrence.DayOfWeek) > 0) {
                    var dayofweek = new DDay.iCal.WeekDay(System.DayOfWeek.Wednesday);
                    recurrencerule.ByDay.Add(dayofweek);
                }
                if ((DayOfWeek.Thursday & recurrence.DayOfWeek) > 0) {
                    var dayofweek = new DDay.iCal.WeekDay(System.DayOfWeek.Thursday);
                    recurrencerule.ByDay.Add(dayofweek);
                }
                if ((DayOfWeek.Friday & recurrence.DayOfWeek) > 0) {
                    var dayofweek = new DDay.iCal.WeekDay(System.DayOfWeek.Friday);
                    recurrencerule.ByDay.Add(dayofweek);
                }
                if ((DayOfWeek.Saturday & recurrence.DayOfWeek) > 0) {
                    var dayofweek = new DDay.iCal.WeekDay(System.DayOfWeek.Saturday);
                    recurrencerule.ByDay.Add(dayofweek);
                }
            }
            if (recurrencerule.Frequency == FrequencyType.Monthly || recurrencerule.Frequency == FrequencyType.Yearly) {
                // Day of month is added only within 1..31. Other values, including 0, add no
                // BYMONTHDAY.
                if (recurrence.DayOfMonth > 0 && recurrence.DayOfMonth <= 31) recurrencerule.ByMonthDay.Add(recurrence.DayOfMonth);
            }

            if (recurrencerule.Frequency == FrequencyType.Yearly) {
                // MonthOfYear is passed through as-is (1 = January) and only when within 1..12.
                if (recurrence.MonthOfYear >= 1 && recurrence.MonthOfYear <= 12) recurrencerule.ByMonth.Add(recurrence.MonthOfYear);
            }

            if (recurrencerule.Frequency == FrequencyType.Monthly || recurrencerule.Frequency == FrequencyType.Yearly) {
                // WeekOfMonth is mapped to FrequencyOccurrence by enum name. The switch matches
                // single days only, so a combined day mask adds nothing. Example: a week name
                // mapping to the second occurrence with Tuesday gives a BYDAY entry of 2TU.
                if (recurrence.WeekOfMonth != 0) {
                    FrequencyOccurrence monthlyWeek = Utilities.ParseEnum<FrequencyOccurrence>(recurrence.WeekOfMonth.ToString());
                    switch (recurrence.DayOfWeek) {
                        case DayOfWeek.Sunday:
                        case DayOfWeek.Monday:
                        case DayOfWeek.Tuesday:
                        case DayOfWeek.Wednesday:
                        case DayOfWeek.Thursday:
                        case DayOfWeek.Friday:
                        case DayOfWeek.Saturday:
                            var dayOfTheWeek = new DDay.iCal.WeekDay(Utilities.ParseEnum<System.DayOfWeek>(recurrence.DayOfWeek.ToString()), monthlyWeek);
                            recurrencerule.ByDay.Add(dayOfTheWeek);
                            break;
                    }
                }
            }
            return RecurrenceToString(recurrencerule);
        }

        #region Region Recurrence
        /// <summary>
        /// Parses an RRULE string back into a pattern. The as-cast yields null when the
        /// deserializer returns something that is not an IRecurrencePattern.
        /// </summary>
        internal static IRecurrencePattern GetRecurrence(string rules) {
            var serializer = new RecurrencePatternSerializer();
            var recurrencePattern = serializer.Deserialize(new StringReader(rules)) as IRecurrencePattern;
            return recurrencePattern;
        }

        /// <summary>
        /// Serializes a pattern with the same serializer that GetRecurrence reads, so the two
        /// round-trip. Formatting with {0} returns the string unchanged, or an empty string if the
        /// serializer returns null.
        /// </summary>
        internal static string RecurrenceToString(IRecurrencePattern recurrencePattern) {
            var serializer = new RecurrencePatternSerializer();
            string recurrenceString = serializer.SerializeToString(recurrencePattern);
            return string.Format("{0}", recurrenceString);
        }
        #endregion

    }
}

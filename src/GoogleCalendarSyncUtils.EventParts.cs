/*
 * Converts calendar data between Google Calendar API objects and JalneLix calendar, event,
 * participant and authorization types, using static helpers that keep no state. Attendee lists
 * pass through GetParticipants, which keeps only attendees the calendar does not know yet and maps
 * each Google response string through DetermineAttendeeStatus. UpdateParticipantAndAttendeeStatus
 * maps statuses the other way. Reminders and recurrence are turned into Google's override list and
 * RRULE, DTSTART, DTEND and EXDATE strings. UpdateAuthorizations reconciles Google access rules
 * with stored authorizations, and several helpers change the lists or objects passed in rather
 * than returning copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Calendar.v3.Data;
using PELDEBEX.Library.CommonLibrary;
using Event = PELDEBEX.ServerCluster.Calendar.Event;
using EventType = Google.Apis.Calendar.v3.Data.Event;
using EventReminder = PELDEBEX.ServerCluster.Email.Capture.EventReminder;
using AttendeeResponseStatus = PELDEBEX.ServerCluster.Calendar.AttendeeResponseStatus;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Email.Capture;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public partial class GoogleCalendarSyncUtils
    {
        #region GetOrganizer

        /// <summary>
        /// Chooses the event's organizer from attendees that are already JalneLix participants.
        /// When Google names no organizer, it returns the first attendee flagged as organizer, or
        /// null. When an attendee's email matches Google's organizer case-insensitively, that list
        /// entry is returned as it is, whatever its Organizer flag.
        /// </summary>
        public static Participant GetOrganizer(EventType cEvent, List<Participant> attendees)
        {
            if (cEvent.Organizer == null)
                return attendees.FirstOrDefault(e => e.Organizer);

            //Google's organizer's email can be different from the event's attendee organize's email.  For example:  in a 
            //pool calendar, the organizer's email is the pool calendar's email.                
            else if (attendees.Any(e => StringUtils.EqualsIgnoreCase(e.Email, cEvent.Organizer.Email)))
                return attendees.First(e => StringUtils.EqualsIgnoreCase(e.Email, cEvent.Organizer.Email));
            else
            {
                // With no email match it falls back to the flagged organizer, then to the first
                // attendee. For example, attendees [a, b(flagged)] give b, and [a, c] with none
                // flagged give a.
                var organizer = attendees.FirstOrDefault(e => e.Organizer);
                if (organizer == null)
                    organizer = attendees.FirstOrDefault();
                // A new Participant is built instead of setting the flag on the list entry, so the
                // caller's attendee list is left unchanged. An empty attendee list returns null.
                if (organizer != null)
                    organizer = new Participant { Email = organizer.Email, Name = organizer.Name, Organizer = true, Status = organizer.Status };

                return organizer;
            }
        }
        #endregion

        #region GetRSVP

        /// <summary>
        /// Returns true when any attendee is NoResponse, NotAttending or Tentative. The loop does
        /// not stop early, so the last match decides nothing more than the first. A null list, an
        /// empty list, or a list whose statuses are all outside those three gives false.
        /// </summary>
        public static bool GetRSVP(List<Participant> attendees)
        {
            if (attendees == null)
                return false;

            bool isNoOrTentative = false;
            foreach(var attendee in attendees)
            {
                if (attendee.Status == ParticipantStatus.NoResponse || attendee.Status == ParticipantStatus.NotAttending || attendee.Status == ParticipantStatus.Tentative)
                    isNoOrTentative = true;
            }

            return isNoOrTentative;
        }
        #endregion

        #region GetParticipants

        /// <summary>
        /// Builds participants only for Google attendees the calendar does not already list,
        /// matching on email case-insensitively. Attendees already present, attendees with no email
        /// and attendees Google flags as organizer are all left out, so the result holds only
        /// additions. Without a Google event or attendee list, the method returns the calendar's
        /// own participant list instance.
        /// </summary>
        public static List<Participant> GetParticipants(Calendar.Calendar calendar, EventType cEvent)
        {
            if (cEvent == null || cEvent.Attendees == null)
                return calendar.Participants;

            var participants = new List<Participant>();

            //Remove organizer from the list
            var newAttendees = cEvent.Attendees.Where(e => e.Organizer == null || e.Organizer == false).ToList();

            foreach (var attendee in newAttendees)
            {
                // calendar.Organizer is compared as an email against each attendee to find
                // JalneLix's organizer among Google's attendees.
                var organizer = calendar.Organizer;

                var participant = new Participant();
                participant.Email = attendee.Email;
                participant.Name = attendee.DisplayName;

                if (attendee.Email != null && calendar.Participants.All(e => !StringUtils.EqualsIgnoreCase(e.Email, attendee.Email))) 
                {
                    if (attendee.Optional == true)
                        participant.IsOptional = true;

                    //Note: this property is included for calendars managed by calendar resources, and is not applicable to user calendars.
                    participant.IsResource = false;

                    if (StringUtils.EqualsIgnoreCase(attendee.Email, organizer)) 
                    {
                        // When Google reports an organizer whose email differs from this
                        // attendee's (compared with != here, unlike the case-insensitive match
                        // above), the attendee is replaced by a participant built from Google's
                        // organizer and marked Tentative. The optional flag set above is dropped
                        // with it.
                        if (cEvent.Organizer != null && attendee.Email != cEvent.Organizer.Email)
                        {
                            participant = new Participant { Email = cEvent.Organizer.Email, Name = cEvent.Organizer.DisplayName, Organizer = true, Status = ParticipantStatus.Tentative };
                        }
                        else
                        {
                            participant.Organizer = true;

                            //Google always marks the creator's response status as "needsAction"  even when they are the event's creator.  This is undesireable
                            //since if the event modified in JalneLix then it is marked as "Tentative" (if optional) or "Invited" status.  This causes display issues since
                            //the Calendar UI thinks the Organizer had not initially accepted and is showing a conflicting warning in the UI.
                            participant.Status = ParticipantStatus.Accepted;
                        }          
                        
                    }
                    else
                    {
                        // Other attendees get their Google response mapped. Being optional only
                        // changes the result for a needsAction response.
                        var status = DetermineAttendeeStatus(attendee.ResponseStatus, participant.IsOptional);
                        participant.Status = status;              
                    }

                    participants.Add(participant);
                }
            }

            return participants;
        }
        #endregion

        #region DetermineAttendeeStatus 

        /// <summary>
        /// Parses Google's response string into AttendeeResponseStatus with ToEnum, then maps it to
        /// a JalneLix status. Declined becomes NotAttending. NeedsAction becomes Tentative for an
        /// optional attendee and Invited otherwise. Any value that matches none of the listed cases
        /// falls through to Invited.
        /// </summary>
        public static ParticipantStatus DetermineAttendeeStatus(string participantGoogleResponseStatus, bool isOptional)
        {
            var status = participantGoogleResponseStatus.ToEnum<AttendeeResponseStatus>();
            switch (status)
            {
                case AttendeeResponseStatus.Accepted:
                    return ParticipantStatus.Accepted;
                case AttendeeResponseStatus.Declined:
                    return ParticipantStatus.NotAttending;

                case AttendeeResponseStatus.NeedsAction:
                    return isOptional ? ParticipantStatus.Tentative : ParticipantStatus.Invited;

                case AttendeeResponseStatus.TentativelyAccepted:
                    return ParticipantStatus.Tentative;

                default:
                    return ParticipantStatus.Invited;
            }

        }
        #endregion

        #region GetReminder

        /// <summary>
        /// Turns JalneLix's reminder collection into Google's reminder form, with one override for
        /// each minutes value present. The order is email, then popup, then OverrideReminderMinutes
        /// sent with the SMS method; for example, email 30 and popup 10 give two overrides.
        /// UseDefault is always false, so an empty collection still yields an empty override list
        /// rather than Google's default reminders. Null input returns null.
        /// </summary>
        public static Reminders GetReminder(EventReminderCollection reminders)
        {
            if (reminders == null)
                return null;

            var googleReminders = new Reminders();
            var eventReminders = new List<EventReminder>();

            if (reminders.EmailReminderMinutes.HasValue)
            {
                var reminder = new EventReminder { Minutes = reminders.EmailReminderMinutes, Method = ConvertReminderType(ReminderType.Email) };
                eventReminders.Add(reminder);
            }
            if (reminders.PopupReminderMinutes.HasValue)
            {
                var reminder = new EventReminder { Minutes = reminders.PopupReminderMinutes, Method = ConvertReminderType(ReminderType.Popup) };
                eventReminders.Add(reminder);
            }
            if (reminders.OverrideReminderMinutes.HasValue)
            {
                var reminder = new EventReminder { Minutes = reminders.OverrideReminderMinutes, Method = ConvertReminderType(ReminderType.SMS) };
                eventReminders.Add(reminder);
            }

            googleReminders.UseDefault = false;
            googleReminders.Overrides = eventReminders;
            return googleReminders;
        }
        #endregion

        #region DetermineReminderType

        /// <summary>
        /// Reverses GetReminder. Each override's Method is compared with the string form of
        /// GetReminderType for email and popup, and any other method lands in
        /// OverrideReminderMinutes. If two overrides share a kind, the later one wins. With no
        /// overrides, the collection is returned as newly constructed.
        /// </summary>
        public static EventReminderCollection DetermineReminderType(Reminders reminders)
        {
            var eventReminders = new EventReminderCollection();

            if (reminders.Overrides != null)
            {
                foreach (var reminder in reminders.Overrides)
                {
                    if (reminder.Method == GetReminderType(ReminderType.Email).ToString())
                        eventReminders.EmailReminderMinutes = reminder.Minutes;
                    else if (reminder.Method == GetReminderType(ReminderType.Popup).ToString())
                        eventReminders.PopupReminderMinutes = reminder.Minutes;
                    else
                        eventReminders.OverrideReminderMinutes = reminder.Minutes;
                }
            }


            return eventReminders;
        }
        #endregion

        #region AreParticipantsEqual

        /// <summary>
        /// Compares two attendee arrays position by position on email and response status, both
        /// case-insensitively. Order matters: [a, b] against [b, a] counts as unequal. Any null
        /// array, including both being null, gives false.
        /// </summary>
        public static bool AreParticipantsEqual(EventAttendee[] participants1, EventAttendee[] participants2)
        {
            if (participants1 == null || participants2 == null)
                return false;
            if (participants1.Length != participants2.Length)
                return false;
            for (int index = 0; index < participants1.Length; index++)
            {
                if (!StringUtils.EqualsIgnoreCase(participants1[index].Email, participants2[index].Email))
                    return false;
                if (!StringUtils.EqualsIgnoreCase(participants1[index].ResponseStatus, participants2[index].ResponseStatus))
                    return false;
            }
            return true;
        }
        #endregion

        #region DetermineIfAttendeeNeedsRSVP

        /// <summary>
        /// Reports whether any attendee new to the calendar still has an open response, meaning it
        /// maps to Tentative or Invited. New here means it has an email, is not Google's organizer
        /// and is not in calendar.Participants. The same isOptional applies to every attendee, so
        /// with isOptional true a needsAction attendee counts through Tentative. Attendees who
        /// accepted or declined never make it true.
        /// </summary>
        public static bool DetermineIfAttendeeNeedsRSVP(List<EventAttendee> googleAttendees, Calendar.Calendar calendar, bool isOptional)
        {
            //Need to calculate if is a major/minor change.
            var newAttendees = googleAttendees.Where(e => e.Email != null && (e.Organizer == null || !e.Organizer.Value) &&
                calendar.Participants.All(c => !StringUtils.EqualsIgnoreCase(c.Email, e.Email))).ToList();

            foreach (var attendee in newAttendees)
            {
                var status = DetermineAttendeeStatus(attendee.ResponseStatus, isOptional);
                if (status == ParticipantStatus.Tentative || status == ParticipantStatus.Invited)
                    return true;
            }
            return false;
        }
        #endregion

        #region UpdateParticipantAndAttendeeStatus

        /// <summary>
        /// googleAttendee is the attendee on the Google end and participant is the attendee on the 
        /// JalneLix end.  Based upon the updated informaiton contained within participant, the corresponding googleAttendee status
        /// is updated.
        /// </summary>
        public static void UpdateParticipantAndAttendeeStatus(EventAttendee googleAttendee, Participant participant)
        {
            // Each branch writes the lowercased enum name into ResponseStatus. A participant
            // status outside these four leaves googleAttendee untouched.
            if (participant.Status == ParticipantStatus.Accepted)
            {
                googleAttendee.ResponseStatus = AttendeeResponseStatus.Accepted.ToString().ToLower();
            }
            else if (participant.Status == ParticipantStatus.NotAttending)
            {
                googleAttendee.ResponseStatus = AttendeeResponseStatus.Declined.ToString().ToLower();
            }
            else if (participant.Status == ParticipantStatus.Tentative)
            {
                //Tentative and Optional go hand in hand.
                googleAttendee.ResponseStatus = AttendeeResponseStatus.TentativelyAccepted.ToString().ToLower();
                // This also changes the JalneLix participant, so the caller sees IsOptional set
                // after the call.
                participant.IsOptional = true;
            }
            else if (participant.Status == ParticipantStatus.Invited)
            {
                googleAttendee.ResponseStatus = AttendeeResponseStatus.NeedsAction.ToString().ToLower();
            }
        }
        #endregion

        #region OrganizerAlwaysAccepts

        /// <summary>
        /// This is a Google hack.  Google always sets the status of the event's creator 'needsAction' even when the creator is
        /// the event's creator.  Because this status is not changed, there is no way to determine if it was modified by the User on the
        /// JalneLix side.
        /// </summary>
        public static void OrganizerAlwaysAccepts(Event cEvent)
        {
            // Only the first participant flagged as organizer is changed. If none is flagged, the
            // event is left as it is.
            var organizer = cEvent.Participants.FirstOrDefault(e => e.Organizer);
            if (organizer != null)
            {
                organizer.Status = ParticipantStatus.Accepted;
            }
        }
        #endregion

        #region GetEventRecurrence

        /// <summary>
        /// Builds Google's recurrence list as four strings in a fixed order: RRULE, DTSTART, DTEND,
        /// EXDATE. The EXDATE entry is an empty string when there are no exceptions. Timed events
        /// use UTC start and end, while all-day events keep their dates and move the end back one
        /// day. For example, a daily pattern with Frequency 3 that ends after 10 occurrences gives
        /// RRULE:FREQ=DAILY;WKST=MO;INTERVAL=3;COUNT=10;
        /// </summary>
        public static IList<string> GetEventRecurrence(RecurrencePattern pattern, Event cEvent) {
            IList<string> recurrence = new List<string>();
            var eventStart = cEvent.IsAllDay ? cEvent.Start : cEvent.Start.ToUTC();
            var start = "DTSTART:" + eventStart.GetFormattedDate(GoogleSyncConstants.GOOGLE_DATETIME_FORMAT);

            var eventEnd = cEvent.IsAllDay ? cEvent.End.AddDays(-1) : cEvent.End.ToUTC();
            var end = "DTEND:" + eventEnd.GetFormattedDate(GoogleSyncConstants.GOOGLE_DATETIME_FORMAT);

            // rule starts as null, and null pieces disappear when concatenated. A Period outside
            // the four cases therefore leaves an RRULE holding only the interval, count and until
            // parts.
            string rule = null;

            switch (pattern.Period)
            {
                case RecurrencePeriod.Daily: {
                        rule += "FREQ=DAILY;WKST=MO;";
                        break;
                    }
                case RecurrencePeriod.Weekly: {
                        // A weekly pattern without a weekday is written as daily, and BYDAY is
                        // then left out. WeekStart must have a value here.
                        var freq = !pattern.Weekday.HasValue ? "FREQ=DAILY;" : "FREQ=WEEKLY;";
                        var wkst = "WKST=" + RecurrencePattern.GetWeekDay(pattern.WeekStart.Value) + ";";
                        var byDay = !pattern.Weekday.HasValue ? null : "BYDAY=" + RecurrencePattern.GetWeekDays(pattern.Weekday.Value) + ";";

                        rule += freq + wkst + byDay;
                        break;
                    }
                case RecurrencePeriod.Monthly:
                    {
                        // In the nth-weekday form, MonthNth picks BYSETPOS 1 to 4, and any other
                        // value becomes 5. Weekday must have a value.
                        if (pattern.MonthNth.HasValue)
                        {
                            string bysetpos = null;
                            switch (pattern.MonthNth) {
                                case RecurrenceMonthNth.First: {
                                        bysetpos = "BYSETPOS=1;";
                                        break;
                                    }
                                case RecurrenceMonthNth.Second: {
                                        bysetpos = "BYSETPOS=2;";
                                        break;
                                    }
                                case RecurrenceMonthNth.Third: {
                                        bysetpos = "BYSETPOS=3;";
                                        break;
                                    }
                                case RecurrenceMonthNth.Fourth: {
                                        bysetpos = "BYSETPOS=4;";
                                        break;
                                    }
                                default: {
                                        bysetpos = "BYSETPOS=5;";
                                        break;
                                    }
                            }
                            rule += "FREQ=MONTHLY;WKST=MO;BYDAY=" + RecurrencePattern.GetWeekInitial(pattern.Weekday.Value) + ";" + bysetpos; 
                        }
                        else
                        {
                            // The day-of-month form uses the start computed above, so a timed
                            // event takes its UTC day; a start on the 15th gives BYMONTHDAY=15.
                            rule += "FREQ=MONTHLY;WKST=MO;BYMONTHDAY=" + eventStart.Day + ";";
                        }
                        break;
                    }
                case RecurrencePeriod.Yearly:
                    {
                        rule += "FREQ=YEARLY;";
                        break;
                    }
            }

            // INTERVAL appears only when Frequency is above 1, so Frequency 2 gives INTERVAL=2;.
            // COUNT and UNTIL each depend on a different PatternEndType, so at most one is
            // written. UNTIL comes from the event's End plus one day in UTC.
            var interval = pattern.Frequency > 1 ? "INTERVAL=" + pattern.Frequency + ";" : null;
            var count = pattern.PatternEndType == PatternEndType.RecursNumber ? "COUNT=" + pattern.NumberOfOccurrences + ";" : null;
            var until = pattern.PatternEndType != PatternEndType.RecursByDate ? null :
                "UNTIL=" + cEvent.End.AddDays(1).ToUTC().GetFormattedDate(GoogleSyncConstants.GOOGLE_DATETIME_FORMAT) + ";";

            string exceptionDates = "";
            if (cEvent.RecurrenceExceptions != null && cEvent.RecurrenceExceptions.Any()) 
            {
                var exceptions = "";
                // Every exception's original date is followed by a comma, so two exceptions give
                // EXDATE:x,y, with a comma after the last one too.
                cEvent.RecurrenceExceptions.ForEach(e =>
                {
                    exceptions += e.OriginalDate.ToLocalZuluTimeStamp() + ",";
                });
                exceptionDates = "EXDATE:" + exceptions;
            }

            recurrence.Add("RRULE:" + rule + interval + count + until);
            recurrence.Add(start);
            recurrence.Add(end);
            recurrence.Add(exceptionDates);

            return recurrence;
        }
        #endregion

        #region Authorization Methods

        #region UpdateAuthorizations

        /// <summary>
        /// Reconciles Google access rules with stored authorizations. A rule whose converted email
        /// (case-insensitive) and role match no entry in authList becomes a new Authorization added
        /// to appendList, and each matched entry is removed from authList. Afterwards authList
        /// holds only the stored authorizations with no Google counterpart. With a null authList,
        /// nothing is appended either.
        /// </summary>
        public static void UpdateAuthorizations(PELDEBEX.ServerCluster.Calendar.Calendar calendar,
            List<AccessControlRule> filteredAuths, List<PELDEBEX.ServerCluster.Calendar.Authorization> authList,
            List<Authorization> appendList)
        {
            if (authList != null)
            {
                var deleteList = new List<PELDEBEX.ServerCluster.Calendar.Authorization>();
                //Skip the already added authories
                foreach (var ruleGoogle in filteredAuths)
                {
                    var auth = authList.FirstOrDefault(e => StringUtils.EqualsIgnoreCase(e.Email, ruleGoogle.ConvertToGoogleEmail()) && e.Permission == ConvertAuthorizationRole(ruleGoogle.Role));
                    if (auth == null)
                        appendList.Add(CreateAuth(ruleGoogle, calendar.Id));
                    else
                    {
                        deleteList.Add(auth);
                    }
                }

                // Matched entries are removed only after the loop, so every rule is checked
                // against the full original list. Two identical rules both match the same entry,
                // and neither is appended.
                foreach (var delAuth in deleteList)
                {
                    authList.Remove(delAuth);
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates an authorization for a Google rule, flagged IsNewItem and tied to headerId,
        /// which UpdateAuthorizations passes as the calendar's Id. Email and permission use the
        /// same conversions as the matching in UpdateAuthorizations.
        /// </summary>
        public static Authorization CreateAuth(AccessControlRule ruleGoogle, Guid headerId)
        {
            var auth = new Authorization();
            auth.CreateDate = DateUtils.GetCurrentDateWithTimeInMilliseconds();

            auth.Email = ruleGoogle.ConvertToGoogleEmail();
            auth.HeaderId = headerId;
            auth.IsNewItem = true;
            auth.Permission = ConvertAuthorizationRole(ruleGoogle.Role);

            return auth;
        }

        #endregion

    }
}

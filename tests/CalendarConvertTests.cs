/*
 * Checks GoogleCalendarSyncEngineConvertService both ways, from a Google Event to the product's
 * calendar item and back, plus the header built from an event. Service() initializes a converter
 * with an account whose single folder is the primary, in Europe/Madrid, with a 10-minute popup
 * default; that zone and that default are what the tests expect applied. Timed builds a Google
 * event in that folder, and Product builds a product item, both starting at the fixed instant
 * Start. Start lies late in the UTC day, so dates taken in the Madrid zone differ from the UTC
 * ones.
 */
using Google.Apis.Calendar.v3.Data;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.Utils.Common;
using DayOfWeek = PELDEBEX.ServerCluster.Calendar.DayOfWeek;
using EventReminder = Google.Apis.Calendar.v3.Data.EventReminder;
using ReminderType = PELDEBEX.ServerCluster.Entity.ReminderType;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

/// <summary>The calendar conversion rules both ways (GoogleCalendarSyncEngineConvertService).</summary>
public class CalendarConvertTests
{
  private const string Ana = "ana@example.com";
  /// <summary>
  /// 23:30 UTC in winter is 00:30 the next day in Madrid (UTC+1), which is what moves the day of
  /// month in the recurrence test.
  /// </summary>
  private static readonly DateTime Start = new DateTime(2030, 1, 30, 23, 30, 0, DateTimeKind.Utc);

  private static async Task<GoogleCalendarSyncEngineConvertService> Service()
  {
    var service = new GoogleCalendarSyncEngineConvertService(new SystemDateTime());
    await service.Init(new GoogleAccount
    {
      OwnerId = Guid.NewGuid(), EmailAddress = Ana, FullName = "Ana Test",
      Config =
      {
        CalendarSyncFolders =
        {
          new GoogleCalendarFolder
          {
            // The folder id equals the account's address, and both flags are set, so this folder
            // is both primary and default.
            Id = Ana, IsDefault = true, IsPrimary = true, DefaultTimeZoneId = "Europe/Madrid",
            Reminders = new List<Module.EventReminder> { new Module.EventReminder { Method = Utils.Mail.ReminderType.POPUP, Minutes = 10 } },
          },
        },
      },
    });
    return service;
  }

  /// <summary>
  /// Without arguments, recurrence stays null, so Timed() is a single event.
  /// </summary>
  private static GoogleEvent Timed(params string[] recurrence) => new GoogleEvent
  {
    CalendarId = Ana,
    Event = new Event
    {
      Summary = "s", Recurrence = recurrence.Length == 0 ? null : recurrence,
      Start = new EventDateTime { DateTime = Start, TimeZone = "Europe/Madrid" }, End = new EventDateTime { DateTime = Start.AddHours(1), TimeZone = "Europe/Madrid" },
    },
  };

  private static JalneLixCalendar Product(RecurrenceType type = RecurrenceType.SINGLE_APPOINTMENT, Recurrence recurrence = null) => new JalneLixCalendar
  {
    CalendarLong = { Calendar = new Calendar.Calendar { Subject = "s", StartTime = Start, EndTime = Start.AddHours(1), RecurrenceType = type }, Recurrence = recurrence },
  };

  [Fact]
  public async Task GoogleRecurrenceBecomesTheProductsInTheEventsZone()
  {
    var service = await Service();
    // The tuple's last item is the zone as a Windows time zone ID, which is what the converter is
    // expected to store for the event's Europe/Madrid.
    var monthly = (await service.ConvertExternalToJalneLix(Timed("RRULE:FREQ=MONTHLY;UNTIL=20300601T000000Z"))).CalendarLong.Recurrence;
    // The day of month is the start's in Madrid (31), not in UTC (30); UNTIL becomes the last occurrence's end before it.
    Assert.Equal((RecurrenceFrequency.MONTHLY, 31, RecurrenceRange.END_BY_DATE, new DateTime(2030, 5, 31, 0, 30, 0), "Romance Standard Time"),
      (monthly.RecurrenceFrequency, monthly.DayOfMonth, monthly.Range, monthly.EndTime, monthly.TimeZoneInfoId));

    // A daily rule limited by BYDAY is expected to become weekly on those days, and COUNT=4
    // becomes an end after 4 occurrences.
    var daily = (await service.ConvertExternalToJalneLix(Timed("RRULE:FREQ=DAILY;BYDAY=MO,WE;COUNT=4"))).CalendarLong.Recurrence;
    Assert.Equal((RecurrenceFrequency.WEEKLY, DayOfWeek.Monday | DayOfWeek.Wednesday, RecurrenceRange.END_AFTER_N_OCCURENCES, 4),
      (daily.RecurrenceFrequency, daily.DayOfWeek, daily.Range, daily.OccurrenceCount));
  }

  [Fact]
  public async Task ProductRecurrenceBecomesAnRruleEndingAtTheEndOfTheLastDayInItsZone()
  {
    var service = await Service();
    var weekly = new Recurrence
    {
      RecurrenceFrequency = RecurrenceFrequency.WEEKLY, DayOfWeek = DayOfWeek.Monday | DayOfWeek.Wednesday, Periodicity = 2,
      Range = RecurrenceRange.END_BY_DATE, EndTime = new DateTime(2030, 5, 10, 8, 0, 0, DateTimeKind.Utc), TimeZoneInfoId = "Romance Standard Time",
    };
    // The end at 08:00 UTC falls in summer time, UTC+2 in that zone. The end of that local day,
    // 23:59:59, is 21:59:59 UTC in UNTIL. Periodicity 2 gives INTERVAL=2, and the day flags give
    // BYDAY=MO,WE.
    Assert.Equal("RRULE:FREQ=WEEKLY;INTERVAL=2;UNTIL=20300510T215959Z;BYDAY=MO,WE",
      (await service.ConvertJalneLixToExternal(Product(RecurrenceType.RECURRING_SERIES, weekly))).Event.Recurrence.Single());

    var lastFriday = new Recurrence { RecurrenceFrequency = RecurrenceFrequency.MONTHLY, WeekOfMonth = WeekOfMonth.Last, DayOfWeek = DayOfWeek.Friday };
    // The last week of the month becomes the -1 prefix on BYDAY. With no periodicity or range set,
    // no INTERVAL, UNTIL or COUNT appears.
    Assert.Equal("RRULE:FREQ=MONTHLY;BYDAY=-1FR", (await service.ConvertJalneLixToExternal(Product(RecurrenceType.RECURRING_SERIES, lastFriday))).Event.Recurrence.Single());
  }

  [Fact]
  public async Task AllDayTravelsAsDatesAndTimedAsInstantsWithTheFolderZone()
  {
    var service = await Service();
    var allDay = Product();
    allDay.CalendarLong.Calendar.AllDay = true;
    allDay.CalendarLong.Calendar.StartTime = new DateTime(2030, 3, 8);
    allDay.CalendarLong.Calendar.EndTime = new DateTime(2030, 3, 9);
    var e = (await service.ConvertJalneLixToExternal(allDay)).Event;
    // All-day items go out as date-only strings with no DateTime, and the end date is the day
    // after the start.
    Assert.Equal(("2030-03-08", "2030-03-09", (DateTime?)null), (e.Start.Date, e.End.Date, e.Start.DateTime));

    var timed = (await service.ConvertJalneLixToExternal(Product())).Event;
    // A timed item keeps its instant and takes the folder's zone name, with no Date.
    Assert.Equal((Start, "Europe/Madrid", (string)null), (timed.Start.DateTime.Value.ToUniversalTime(), timed.Start.TimeZone, timed.Start.Date));

    // Converting the all-day event back restores AllDay and the same start and end dates.
    var back = (await service.ConvertExternalToJalneLix(new GoogleEvent { CalendarId = Ana, Event = e })).CalendarLong.Calendar;
    Assert.Equal((true, new DateTime(2030, 3, 8), new DateTime(2030, 3, 9)), (back.AllDay, back.StartTime, back.EndTime));

    var opaque = Timed();
    opaque.Event.Transparency = "opaque";
    Assert.Equal(2, (await service.ConvertExternalToJalneLix(opaque)).CalendarLong.Calendar.VisualStatusId);
  }

  [Fact]
  public async Task RemindersFollowTheFolderDefaultsOrTravelAsOverrides()
  {
    var service = await Service();
    var byDefault = Timed();
    // UseDefault is expected to take the folder's default reminders, so popup 10 comes back.
    byDefault.Event.Reminders = new Event.RemindersData { UseDefault = true };
    Assert.Equal(new[] { (ReminderType.POPUP, 10) },
      (await service.ConvertExternalToJalneLix(byDefault)).CalendarLong.Reminders.Select(r => (r.ReminderType, r.TimeBeforeStart)));

    var own = Timed();
    // Overrides are taken as they are, with the method mapped to the product's reminder type.
    own.Event.Reminders = new Event.RemindersData { UseDefault = false, Overrides = new List<EventReminder> { new EventReminder { Method = "email", Minutes = 30 } } };
    Assert.Equal(new[] { (ReminderType.EMAIL, 30) }, (await service.ConvertExternalToJalneLix(own)).CalendarLong.Reminders.Select(r => (r.ReminderType, r.TimeBeforeStart)));

    var product = Product();
    product.CalendarLong.Reminders.Add(new Reminder { ReminderType = ReminderType.POPUP, TimeBeforeStart = 10 });
    var same = (await service.ConvertJalneLixToExternal(product)).Event.Reminders;
    // Reminders equal to the folder defaults go out as UseDefault with no overrides.
    Assert.Equal((true, (IList<EventReminder>)null), (same.UseDefault, same.Overrides));
    product.CalendarLong.Reminders.Add(new Reminder { ReminderType = ReminderType.EMAIL, TimeBeforeStart = 30 });
    // Once one reminder differs from the defaults, every reminder goes out as an override with a
    // lower-case method, the default popup included.
    var other = (await service.ConvertJalneLixToExternal(product)).Event.Reminders;
    Assert.False(other.UseDefault);
    Assert.Equal(new[] { ("popup", 10), ("email", 30) }, other.Overrides.Select(o => (o.Method, o.Minutes.Value)).ToArray());
  }

  [Fact]
  public async Task AttendeeStatusesMapBothWaysAndTheOwnDeclineCancelsAnInvitation()
  {
    var service = await Service();
    var meeting = Timed();
    meeting.Event.Organizer = new Event.OrganizerData { Email = Ana, Self = true };
    meeting.Event.Attendees = new List<EventAttendee>
    {
      new EventAttendee { Email = Ana, Organizer = true, Self = true, ResponseStatus = "accepted" },
      new EventAttendee { Email = "bob@x", ResponseStatus = "accepted" }, new EventAttendee { Email = "carol@x", ResponseStatus = "needsAction" },
      new EventAttendee { Email = "dan@x", ResponseStatus = "declined" }, new EventAttendee { Email = "eve@x", ResponseStatus = "tentative" },
    };
    // The own attendee is the organizer and is dropped from the participants, so five attendees
    // become four. needsAction maps to AWAITING, declined to NOT_ACCEPTED and tentative to
    // UNKNOWN.
    var calendar = (await service.ConvertExternalToJalneLix(meeting)).CalendarLong.Calendar;
    Assert.Equal((CalendarType.MEETING, MeetingStatus.MEETING), (calendar.CalendarType, calendar.MeetingStatus));
    Assert.Equal(new[] { ParticipantStatus.ACCEPTED, ParticipantStatus.AWAITING, ParticipantStatus.NOT_ACCEPTED, ParticipantStatus.UNKNOWN },
      calendar.Participants.Select(p => p.Status).ToArray());

    var product = Product();
    product.CalendarLong.Calendar = calendar;
    // Only the first three participants go back out, so the last attendee is absent. The own
    // address is added again first as accepted.
    calendar.Participants = calendar.Participants.Take(3).ToArray();
    Assert.Equal(new[] { (Ana, "accepted"), ("bob@x", "accepted"), ("carol@x", "needsAction"), ("dan@x", "declined") },
      (await service.ConvertJalneLixToExternal(product)).Event.Attendees.Select(a => (a.Email, a.ResponseStatus)));

    meeting.Event.Organizer = new Event.OrganizerData { Email = "bob@x" };
    meeting.Event.Attendees[0].Organizer = false;
    meeting.Event.Attendees[0].ResponseStatus = "declined";
    // When someone else organizes and the own attendee has declined, the invitation becomes
    // cancelled.
    Assert.Equal(MeetingStatus.MEETING_CANCELED, (await service.ConvertExternalToJalneLix(meeting)).CalendarLong.Calendar.MeetingStatus);
  }

  [Fact]
  public void AnOccurrenceIsKnownByItsOriginalStartInTheSeriesZoneAndOnlyASingleEventIsRemovedByCancelling()
  {
    var occurrence = new Event
    {
      Id = "s1_x", ICalUID = "s1@google.com", RecurringEventId = "s1", Status = "cancelled",
      OriginalStartTime = new EventDateTime { DateTime = new DateTime(2030, 3, 11, 8, 30, 0, DateTimeKind.Utc), TimeZone = "Europe/Madrid" },
    };
    var header = occurrence.ToEventHeader(Ana);
    // The UId joins the iCal UID and the original start in the series zone with an underscore.
    // 08:30 UTC is 09:30 in Madrid in winter time, written with milliseconds and a Z suffix. A
    // cancelled occurrence is not marked removed, while a cancelled event with no series is.
    Assert.Equal(("s1@google.com_20300311T093000000Z", false), (header.UId, header.IsRemoved));
    Assert.True(new Event { Id = "e1", Status = "cancelled" }.ToEventHeader(Ana).IsRemoved);
  }
}

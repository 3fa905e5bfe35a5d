/*
 * Runs one Google calendar refresh service, built by the composition's component factory, through
 * five passes against the StandIn server and checks both sides after each pass. Seed fills the
 * server with the account's calendars and events, and SaveAccount writes the account to
 * accounts.json in a new DataFolder. Before the service is created, the product gets a contact and
 * an appointment through the composition. Run drives each pass, Product reads the product side and
 * Events reads the server side. The passes share the server state, the data folder and the product
 * store, so each step depends on what the earlier ones left.
 */
using Google.Apis.Calendar.v3.Data;
using Newtonsoft.Json.Linq;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Property;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.Utils.Json;
using PELDEBEX.Utils.Web;
using EntityType = PELDEBEX.ServerCluster.Object.EntityType;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

/// <summary>The calendar refresh component of an account with two calendar folders, against the stand-in.</summary>
[Collection("StandIn")]
public class CalendarSyncTests(StandIn standIn)
{
  /// <summary>
  /// Ids of the three seeded calendars: Ana is both the account's address and its primary calendar,
  /// Team is a second folder from the start, and Extra is only added to the account later.
  /// </summary>
  private const string Ana = "ana@example.com", Team = "team-ana@group.calendar.google.com", Extra = "extra-ana@group.calendar.google.com";

  /// <summary>
  /// Each Seed call replaces the whole server state with this text, so posting it again at the end
  /// puts the events back as written here. Series instances carry recurringEventId and
  /// originalStartTime instead of their own id, and the cancelled one has no summary.
  /// </summary>
  private const string Seed = """
    { "clients": [ { "clientId": "local-client-id", "clientSecret": "local-client-secret" } ],
      "hub": { "accessKey": "local-access-key", "accessSecret": "local-access-secret" },
      "accounts": [ { "email": "ana@example.com", "name": "Ana Test", "refreshToken": "refresh-ana",
        "calendars": [
          { "id": "ana@example.com", "summary": "ana@example.com", "timeZone": "Europe/Madrid", "accessRole": "owner", "primary": true },
          { "id": "team-ana@group.calendar.google.com", "summary": "Team", "timeZone": "Europe/Madrid", "accessRole": "owner" },
          { "id": "extra-ana@group.calendar.google.com", "summary": "Extra", "timeZone": "Europe/Madrid", "accessRole": "owner" } ],
        "events": [
          { "calendarId": "ana@example.com", "id": "single1", "summary": "Dentist",
            "start": { "dateTime": "2030-03-05T10:00:00+01:00", "timeZone": "Europe/Madrid" }, "end": { "dateTime": "2030-03-05T11:00:00+01:00", "timeZone": "Europe/Madrid" },
            "attendees": [ { "email": "ana@example.com", "responseStatus": "accepted", "organizer": true }, { "email": "bob@example.com", "responseStatus": "accepted" } ] },
          { "calendarId": "team-ana@group.calendar.google.com", "id": "allday1", "summary": "Holiday", "transparency": "transparent",
            "start": { "date": "2030-03-08" }, "end": { "date": "2030-03-09" } },
          { "calendarId": "ana@example.com", "id": "series1", "summary": "Standup", "recurrence": [ "RRULE:FREQ=WEEKLY;COUNT=6;BYDAY=MO" ],
            "start": { "dateTime": "2030-03-04T09:00:00+01:00", "timeZone": "Europe/Madrid" }, "end": { "dateTime": "2030-03-04T09:15:00+01:00", "timeZone": "Europe/Madrid" } },
          { "calendarId": "ana@example.com", "recurringEventId": "series1", "summary": "Standup (moved)",
            "originalStartTime": { "dateTime": "2030-03-11T09:00:00+01:00", "timeZone": "Europe/Madrid" },
            "start": { "dateTime": "2030-03-12T11:00:00+01:00", "timeZone": "Europe/Madrid" }, "end": { "dateTime": "2030-03-12T11:15:00+01:00", "timeZone": "Europe/Madrid" } },
          { "calendarId": "ana@example.com", "recurringEventId": "series1", "status": "cancelled",
            "originalStartTime": { "dateTime": "2030-03-18T09:00:00+01:00", "timeZone": "Europe/Madrid" } },
          { "calendarId": "extra-ana@group.calendar.google.com", "id": "extra1", "summary": "Offsite",
            "start": { "dateTime": "2030-04-01T08:00:00Z" }, "end": { "dateTime": "2030-04-01T16:00:00Z" } },
          { "calendarId": "extra-ana@group.calendar.google.com", "id": "series2", "summary": "Yoga", "recurrence": [ "RRULE:FREQ=DAILY;COUNT=3" ],
            "start": { "dateTime": "2030-04-02T07:30:00Z" }, "end": { "dateTime": "2030-04-02T08:30:00Z" } },
          { "calendarId": "extra-ana@group.calendar.google.com", "recurringEventId": "series2", "summary": "Yoga (late)",
            "originalStartTime": { "dateTime": "2030-04-03T07:30:00Z" },
            "start": { "dateTime": "2030-04-03T18:30:00Z" }, "end": { "dateTime": "2030-04-03T19:30:00Z" } } ] } ] }
    """;

  [Fact]
  public async Task RefreshSyncsBothWaysWithSeriesDeletionsQueuedItemsAddedFoldersAndLostTokens()
  {
    // The server is seeded before the data folder and composition exist, so the first pass sees
    // exactly these events.
    await standIn.Seed(Seed);
    // A new folder per test keeps accounts.json and the sync state files apart from other runs.
    AppSettings.DataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    var composition = new BackEndComposition();
    // All six directions are on, so additions, updates and deletions flow both from Google and
    // from the product.
    var sync = new GoogleSyncConfig
    {
      IsEnabled = true, IsSyncAddFromExternal = true, IsSyncUpdateFromExternal = true, IsSyncDeleteFromExternal = true,
      IsSyncAddFromJalneLix = true, IsSyncUpdateFromJalneLix = true, IsSyncDeleteFromJalneLix = true,
    };
    // Token.Id is the key the CalendarApi calls below use, and the refresh token matches the
    // seeded account's refreshToken.
    var account = new GoogleAccount
    {
      Id = Guid.NewGuid(), OwnerId = Guid.NewGuid(), Version = 1, EmailAddress = Ana, FullName = "Ana Test", AutoSync = true,
      Token = { Id = Guid.NewGuid(), RefreshToken = "refresh-ana" },
      Config =
      {
        CalendarSyncConfig = sync,
        CalendarSyncFolders =
        {
          new GoogleCalendarFolder { Id = Ana, Path = "Ana Test", IsDefault = true, IsPrimary = true, DefaultTimeZoneId = "Europe/Madrid" },
          new GoogleCalendarFolder { Id = Team, Path = "Team", DefaultTimeZoneId = "Europe/Madrid" },
        },
      },
    };
    SaveAccount(account);
    // Bob's address is an attendee of the Dentist event, so after the first pass that event is
    // expected to be linked to this contact.
    var bob = await composition.Contacts.Save(new ContactLong
    {
      Contact = new Contact { FirstName = "Bob" }, OwnerEntity = new Object.Entity(EntityType.User, account.OwnerId),
      EmailAddresses = { new EmailAddress { Email = "bob@example.com" } },
    }, null, null);
    // The HTML body is wrapped as an MHT file and stored, and the later check on the Google
    // description expects its list markup to come through.
    var body = MhtUtils.ConvertHtmlBodyToMhtFile("<html><body><p>Agenda:</p><ul><li>Costs</li></ul></body></html>", "");
    // A UTC appointment that exists only in the product: the first pass is expected to push it to
    // Google, and the second to delete it there.
    var appointment = await composition.Calendars.Save(new CalendarLong
    {
      Calendar = new Calendar.Calendar
      {
        OwnerId = account.OwnerId, Subject = "Budget review", VisualStatusId = 2, BodyBinaryFileId = composition.Files.Store(body),
        StartTime = new DateTime(2030, 3, 6, 15, 0, 0, DateTimeKind.Utc), EndTime = new DateTime(2030, 3, 6, 16, 0, 0, DateTimeKind.Utc),
      },
    });
    // One service object serves every pass below; it is not rebuilt after the folder change.
    var refresh = composition.ComponentFactory.CreateGoogleAccountCalendarRefreshService(account);

    // First run: Google's events come in, the product's appointment goes out.
    await Run(refresh);
    var items = await Product(composition, account);
    var dentist = items["Dentist"];
    // 10:00 at +01:00 is expected as 09:00, so start times are compared as UTC readings; DateTime
    // equality ignores Kind. An event with attendees is expected as a MEETING.
    Assert.Equal((CalendarType.MEETING, new DateTime(2030, 3, 5, 9, 0, 0)), (dentist.Calendar.CalendarType, dentist.Calendar.StartTime));
    // The only relation is to Bob's contact as a TO recipient; the organizer, who is the account
    // itself, gets none.
    Assert.Equal(new[] { (EntityType.Contact, bob.Contact.Id, ItemDirection.TO) }, dentist.ItemRelations.Select(r => (r.LeftType, r.LeftId, r.Direction)));
    var holiday = items["Holiday"].Calendar;
    // The all-day event keeps its date range with the exclusive end on the following day, and
    // transparency "transparent" is expected as VisualStatusId 0.
    Assert.Equal((true, new DateTime(2030, 3, 8), new DateTime(2030, 3, 9), 0), (holiday.AllDay, holiday.StartTime, holiday.EndTime, holiday.VisualStatusId));
    var series = items["Standup"];
    // COUNT=6 and BYDAY=MO come through as the occurrence count and the weekday, and the event's
    // IANA zone is expected as a Windows zone id.
    Assert.Equal((RecurrenceType.RECURRING_SERIES, RecurrenceFrequency.WEEKLY, Calendar.DayOfWeek.Monday, 6, "Romance Standard Time"),
      (series.Calendar.RecurrenceType, series.Recurrence.RecurrenceFrequency, series.Recurrence.DayOfWeek, series.Recurrence.OccurrenceCount, series.Recurrence.TimeZoneInfoId));
    var moved = items["Standup (moved)"].Calendar;
    // The moved instance joins the series through the shared RecurrenceId. Its original start
    // gives OriginalDate as a date alone, and 11:00 at +01:00 gives a UTC start of 10:00.
    Assert.Equal((RecurrenceType.RECURRING_EXCEPTION, series.Calendar.RecurrenceId, new DateTime(2030, 3, 11), new DateTime(2030, 3, 12, 10, 0, 0)),
      (moved.RecurrenceType, moved.RecurrenceId, moved.OriginalDate, moved.StartTime));
    // The cancelled instance has no subject, so Product keys it by its header id and it is found
    // here by its recurrence type.
    var cancelled = items.Values.Single(c => c.Calendar.RecurrenceType == RecurrenceType.RECURRING_EXCEPTION_DELETED).Calendar;
    Assert.Equal((series.Calendar.RecurrenceId, new DateTime(2030, 3, 18)), (cancelled.RecurrenceId, cancelled.OriginalDate));
    // Without this, both instances could match a series whose RecurrenceId was never set.
    Assert.NotEqual(Guid.Empty, series.Calendar.RecurrenceId);
    // The appointment lands in the primary calendar, and its description carries the HTML of the
    // stored body.
    var budget = (await Events(Ana)).Single(e => (string)e["summary"] == "Budget review");
    Assert.Contains("<ul><li>Costs</li></ul>", (string)budget["description"]);
    // Both sides are turned into UTC because the server may answer with an offset.
    Assert.Equal(DateTime.Parse("2030-03-06T15:00:00Z").ToUniversalTime(), ((DateTime)budget["start"]["dateTime"]).ToUniversalTime());

    // Second run: the event moved at Google moves in the product; the appointment deleted in the product goes at Google.
    var dentistEvent = await composition.CalendarApi.Get(account.Token.Id, Ana, "single1");
    // 12:00 UTC here is expected back as 12:00 in the product, the UTC reading again.
    dentistEvent.Start = new EventDateTime { DateTime = new DateTime(2030, 3, 7, 12, 0, 0, DateTimeKind.Utc), TimeZone = "Europe/Madrid" };
    dentistEvent.End = new EventDateTime { DateTime = new DateTime(2030, 3, 7, 13, 0, 0, DateTimeKind.Utc), TimeZone = "Europe/Madrid" };
    await composition.CalendarApi.Update(account.Token.Id, Ana, dentistEvent);
    // Deleting in the product before the pass gives the service a product-side deletion to carry
    // out.
    await composition.Calendars.Delete(appointment.Calendar.Id);
    await Run(refresh);
    var movedDentist = (await Product(composition, account))["Dentist"];
    // The relation count stays 1, so the update must not add a second link to Bob.
    Assert.Equal((new DateTime(2030, 3, 7, 12, 0, 0), 1), (movedDentist.Calendar.StartTime, movedDentist.ItemRelations.Count));
    // At Google the deleted appointment stays in the state with status cancelled rather than being
    // removed.
    Assert.Equal("cancelled", (string)(await Events(Ana)).Single(e => (string)e["id"] == (string)budget["id"])["status"]);

    // A queued deleted event id is removed from the product on the next run.
    composition.CalendarDeletedItems.AddDeletedItem(new GoogleEventId { CalendarId = Team, Id = "allday1" });
    await Run(refresh);
    Assert.False((await Product(composition, account)).ContainsKey("Holiday"));

    // A folder added to the account reloads all calendars fully: the unchanged Holiday comes back with the new folder's event.
    account.Config.CalendarSyncFolders.Add(new GoogleCalendarFolder { Id = Extra, Path = "Extra", DefaultTimeZoneId = "Europe/Madrid" });
    SaveAccount(account);
    await Run(refresh);
    items = await Product(composition, account);
    // Holiday has been gone from the product since the queued delete. It returns because the full
    // reload takes every event Google still has.
    Assert.True(items.ContainsKey("Offsite") && items.ContainsKey("Holiday"));
    // An instance whose original start has no zone keeps that start's time of day in its UId.
    var states = File.ReadAllText(Path.Combine(AppSettings.DataFolder, "GoogleCalendarSyncEntityState.json"));
    // The original start at 07:30 UTC shows as T073000000Z, giving hours, minutes, seconds and
    // milliseconds followed by Z, after the series id and @google.com.
    Assert.Contains("series2@google.com_20300403T073000000Z", states);

    // Google forgets the sync tokens (410): the run reloads in full and takes the events as Google now has them.
    await standIn.Seed(Seed);
    await Run(refresh);
    // 09:00 is the UTC reading of the seeded 10:00 at +01:00, and it replaces the 12:00 left by
    // the second pass.
    Assert.Equal(new DateTime(2030, 3, 5, 9, 0, 0), (await Product(composition, account))["Dentist"].Calendar.StartTime);
  }

  /// <summary>
  /// Overwrites accounts.json with this single account; the folder added later reaches the passes
  /// only through this file.
  /// </summary>
  private static void SaveAccount(GoogleAccount account)
  {
    File.WriteAllText(Path.Combine(AppSettings.DataFolder, "accounts.json"), new[] { account }.ToJson());
  }

  /// <summary>
  /// One pass followed by Dispose. The test runs the same service object again after Dispose.
  /// </summary>
  private static async Task Run(IGoogleAccountCalendarRefreshService refresh)
  {
    await refresh.Run(null, CancellationToken.None);
    await refresh.Dispose();
  }

  /// <summary>The product's calendar entries of the owner, by subject (the cancelled occurrence has none).</summary>
  private static async Task<Dictionary<string, CalendarLong>> Product(BackEndComposition composition, GoogleAccount account)
  {
    var items = new Dictionary<string, CalendarLong>();
    // All headers from DateTime.MinValue are read, and removed ones are skipped, so deleted items
    // drop out of the map.
    foreach (var header in (await composition.Calendars.LoadAllHeaders(account.OwnerId, DateTime.MinValue)).Where(h => !h.IsRemoved))
    {
      var item = await composition.Calendars.Get(header.Id);
      // A later item with the same subject replaces an earlier one in the map.
      items[item.Calendar.Subject ?? header.Id.ToString()] = item;
    }
    return items;
  }

  private async Task<IList<JToken>> Events(string calendarId)
  {
    // Only the first account in the server state is read, and its events are filtered by calendar
    // id.
    return (await standIn.State())["accounts"][0]["events"].Where(e => (string)e["calendarId"] == calendarId).ToList();
  }
}

/*
 * Drives the Google account components that the composition's component factory builds, against
 * the StandIn fixture. Each test checks effects on both sides: the product's contact, calendar and
 * mail stores, and the fixture's recorded state of calendar channels and the Gmail watch. Each
 * test resets the fixture, copies the example accounts.json into a new temporary folder set as
 * AppSettings.DataFolder, and builds a new composition. StartService wires the components the way
 * the sync service expects, and Dispose stops a service a test started. Google-side changes go
 * over HTTP with a token from the fixture, and WaitUntil polls because the syncs run on background
 * tasks.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Json;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

/// <summary>
/// The per-account sync service behind the licence: the seven components of the example account (data.example),
/// created by the composition's component factory as GoogleAccountSyncServiceFactory creates them,
/// against the stand-in seeded with stubs/seed.json.
/// </summary>
[Collection("StandIn")]
public class AccountServiceTests : IDisposable
{
  /// <summary>
  /// This is the calendar whose channel is seeded with a two-day-old record, so it is the one
  /// expected to be renewed.
  /// </summary>
  private const string Work = "work-anna@group.calendar.google.com";
  private readonly StandIn standIn;
  private readonly GoogleAccount account;
  private readonly BackEndComposition composition;
  /// <summary>
  /// The hubs and the sync service share this instance, so a hub push reaches the service's sync
  /// triggers. The test counts calendar pushes through it.
  /// </summary>
  private readonly GoogleAccountEventService events = new GoogleAccountEventService();
  /// <summary>
  /// StartService sets this field, so it stays null in tests that build components directly, and
  /// Dispose checks it with ?. for that reason.
  /// </summary>
  private GoogleAccountSyncService service;
  /// <summary>
  /// Event handlers that may fire on other threads update these counters with Interlocked.
  /// </summary>
  private int hubsUp, hubErrors, calendarPushes;

  public AccountServiceTests(StandIn standIn)
  {
    this.standIn = standIn;
    standIn.Reset().Wait();
    // The folder that holds data.example is the parent of the folder holding the seed file.
    var root = Path.GetDirectoryName(Path.GetDirectoryName(standIn.SeedFile));
    var accountsJson = File.ReadAllText(Path.Combine(root, "data.example", "accounts.json"));
    // A new GUID-named folder for each test keeps stored subscription records and mail files from
    // one test out of the next. AppSettings is process-wide, so the tests must not run in
    // parallel.
    AppSettings.DataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    File.WriteAllText(Path.Combine(AppSettings.DataFolder, "accounts.json"), accountsJson);
    // The test drives the first account of the same JSON that was written into the data folder.
    account = accountsJson.FromJson<List<GoogleAccount>>()[0];
    composition = new BackEndComposition();
    events.CalendarSyncEvent += () => Interlocked.Increment(ref calendarPushes);
  }

  [Fact]
  public async Task StartRunsTheComponentsTheRefreshesSyncOnTheirIntervalAndStopClosesAndDisposesThem()
  {
    // A one-second interval lets the refresh components pick up Google-side changes without any
    // push.
    account.CheckIntervalBySeconds = 1;
    await StartService();
    // The condition holds once both hubs have connected and the seeded contacts, the seeded
    // calendar event and the seeded mail have reached the product's stores.
    await WaitUntil(async () => hubsUp == 2 && (await Contacts()).Count == 2 && (await Subjects()).Contains("Dentist") && MailFiles().Length > 0);

    // Only the periodic contact refresh can pick up this contact, so seeing it shows the interval
    // works.
    await Google(HttpMethod.Post, "v1/people:createContact", new { names = new[] { new { givenName = "Dora", familyName = "Dev" } } });
    await WaitUntil(async () => (await Contacts()).Count == 3);

    await service.Stop();
    var pushesBefore = calendarPushes;
    // After Stop, neither a new Google event nor an account change may cause a calendar push in
    // the next half second. The two channels are still there, which shows the stopped components
    // no longer react to account changes; the next test shows that a live component stops its
    // channels on a change.
    await Google(HttpMethod.Post, "calendar/v3/calendars/anna@example.com/events", Event("After stop"));
    composition.AccountEvents.OnAccountChanged(account, OperationType.Update);
    await Task.Delay(500);
    Assert.Equal(pushesBefore, calendarPushes);
    Assert.Equal(2, (await Channels()).Count);
  }

  [Fact]
  public async Task ChannelsAreKeptUnderTheAccountsKeysRenewedAfterADayAndStoppedOnAnAccountChange()
  {
    var seed = JObject.Parse(File.ReadAllText(standIn.SeedFile));
    // The seed gets two channels already present at Google, one per calendar, with ids that match
    // the stored records below.
    seed["accounts"][0]["channels"] = JArray.FromObject(new[] { Channel("fresh", "anna@example.com"), Channel("old", Work) });
    await standIn.Seed(seed);
    // The stored records mark the primary calendar's channel as made an hour ago and the other as
    // made two days ago. So the run is expected to keep the first and replace only the second.
    await composition.Store.UpdatePersistentData("SubscriptionData-Calendar-anna@example.com", new Dictionary<string, GoogleCalendarSubscriptionInfo>
    {
      ["anna@example.com"] = new GoogleCalendarSubscriptionInfo { IsSuccess = true, LastCallDateTime = DateTime.UtcNow.AddHours(-1), ChannelId = "fresh", ResourceId = "fresh-resource" },
      [Work] = new GoogleCalendarSubscriptionInfo { IsSuccess = true, LastCallDateTime = DateTime.UtcNow.AddDays(-2), ChannelId = "old", ResourceId = "old-resource" },
    }.ToJson());
    // The components here are built and run by hand, once each, so the check does not depend on
    // the scheduler's timing.
    var calendarChannels = composition.ComponentFactory.CreateGoogleAccountCalendarSubscriptionService(account);
    var mailChannel = composition.ComponentFactory.CreateGoogleAccountEmailSubscriptionService(account);
    IDefaultAccountComponentService[] components = { calendarChannels, mailChannel };
    foreach (var component in components)
      await component.Initialize();
    await RunAll(components);

    var channels = await Channels();
    var renewed = channels.Single(c => c["calendarId"].ToString() == Work)["id"].ToString();
    // OrderBy on id != "fresh" sorts false before true, which puts the kept channel first whatever
    // order the fixture returns.
    Assert.Equal(new[] { "fresh", renewed }, channels.Select(c => c["id"].ToString()).OrderBy(id => id != "fresh"));
    Assert.NotEqual("old", renewed);
    Assert.Equal(new[] { "INBOX", "Label_1" }, (await GmailWatch())["labelIds"].ToObject<string[]>());
    var stored = (await composition.Store.GetPersistentData("SubscriptionData-Calendar-anna@example.com")).Data.FromJson<Dictionary<string, GoogleCalendarSubscriptionInfo>>();
    Assert.Equal(renewed, stored[Work].ChannelId);
    Assert.True((await composition.Store.GetPersistentData("SubscriptionData-Email-anna@example.com")).Data.FromJson<GoogleEmailSubscriptionInfo>().IsSuccess);

    // An account change is expected to remove every channel and the Gmail watch and to clear the
    // calendar record. The next run then creates two channels whose ids differ from both earlier
    // ones.
    composition.AccountEvents.OnAccountChanged(account, OperationType.Update);
    await WaitUntil(async () => (await Channels()).Count == 0 && await GmailWatch() == null);
    Assert.Null((await composition.Store.GetPersistentData("SubscriptionData-Calendar-anna@example.com")).Data);
    await RunAll(components);
    Assert.Equal(2, (await Channels()).Select(c => c["id"].ToString()).Except(new[] { "fresh", renewed }).Count());
    Assert.NotNull(await GmailWatch());
    foreach (var component in components)
      await component.Dispose();
  }

  /// <summary>
  /// An account change that finds no subscription (a second change before the next run, or no
  /// record at start) has nothing to stop; its handler is async void, so a throw ends the process.
  /// </summary>
  [Fact]
  public async Task AnAccountChangeWithNoSubscriptionStopsNothing()
  {
    // The new data folder holds no subscription record, so both handlers have nothing to stop.
    // Awaiting them directly turns any throw into a test failure rather than an unobserved one.
    await new CalendarChannels(account, composition).Changed(account.Token.RefreshToken);
    await new MailChannel(account, composition).Changed(account.Token.RefreshToken);
    Assert.Empty(await Channels());
  }

  /// <summary>
  /// Subclasses that expose the protected OnAccountChanged, built from the composition's
  /// subscriptions, store and account events.
  /// </summary>
  private class CalendarChannels(GoogleAccount account, BackEndComposition c)
    : GoogleAccountCalendarSubscriptionService(account, c.Subscriptions, c.Store, c.AccountEvents)
  {
    public Task Changed(string refreshToken) => OnAccountChanged(refreshToken);
  }

  private class MailChannel(GoogleAccount account, BackEndComposition c)
    : GoogleAccountEmailSubscriptionService(account, c.Subscriptions, c.Store, c.AccountEvents, c.JalneLixInfo)
  {
    public Task Changed(string refreshToken) => OnAccountChanged(refreshToken);
  }

  [Fact]
  public async Task HubPushesOfGoogleChangesStartTheSyncsWithinSeconds()
  {
    // With a one-hour interval, a periodic refresh cannot explain a change seen within 20 seconds,
    // so only a hub push can start these syncs.
    account.CheckIntervalBySeconds = 3600;
    await StartService();
    await WaitUntil(async () => hubsUp == 2 && (await Channels()).Count == 2 && (await Subjects()).Contains("Dentist") && MailFiles().Length > 0);

    await Google(HttpMethod.Post, "calendar/v3/calendars/anna@example.com/events", Event("Pushed meeting"));
    await WaitUntil(async () => (await Subjects()).Contains("Pushed meeting"), 20);
    await standIn.AddMessage("anna@example.com", "From: Bob <bob@example.com>\r\nTo: Anna <anna@example.com>\r\nSubject: Pushed mail\r\n" +
      "Message-ID: <pushed-1@example.com>\r\nContent-Type: text/plain\r\n\r\nHello\r\n", "INBOX");
    // The condition is met when a mail file in the mail folder contains the new message's Subject
    // header.
    await WaitUntil(async () => MailFiles().Any(f => File.ReadAllText(f).Contains("Subject: Pushed mail")), 20);
  }

  [Fact]
  public async Task ARefusedHubTokenIsRetriedOnTheNextRun()
  {
    var seed = JObject.Parse(File.ReadAllText(standIn.SeedFile));
    // A different hub access secret makes the hub refuse the token on the first run.
    seed["hub"]["accessSecret"] = "another-secret";
    await standIn.Seed(seed);
    // The mail hub is built alone with its own channel component. The counters are plain
    // increments because Run is awaited on this thread.
    var hub = composition.ComponentFactory.CreateGoogleAccountEmailJalneLixSubscriptionService(account, composition.ComponentFactory.CreateGoogleAccountEmailSubscriptionService(account), events);
    hub.ConnectErrorEvent += () => hubErrors++;
    hub.ReconnectEvent += () => hubsUp++;

    await hub.Run(null, CancellationToken.None);
    Assert.Equal((1, 0), (hubErrors, hubsUp));
    // After Reset the next Run connects, so the hub does not remember the first refusal.
    await standIn.Reset();
    await hub.Run(null, CancellationToken.None);
    Assert.Equal((1, 1), (hubErrors, hubsUp));
    await hub.Dispose();
  }

  public void Dispose()
  {
    // Dispose blocks with Wait because IDisposable.Dispose cannot be async.
    service?.Stop().Wait();
  }

  /// <summary>
  /// The account's sync service as GoogleAccountSyncServiceFactory.CreateSyncService builds it.
  /// </summary>
  private async Task StartService()
  {
    // Each hub is given the channel component for its own data and the shared events instance. The
    // service receives every component together with the progress entry for this account and the
    // composition's account events.
    var factory = composition.ComponentFactory;
    var calendarChannels = factory.CreateGoogleAccountCalendarSubscriptionService(account);
    var mailChannel = factory.CreateGoogleAccountEmailSubscriptionService(account);
    var calendarHub = factory.CreateGoogleAccountCalendarJalneLixSubscriptionService(account, calendarChannels, events);
    var mailHub = factory.CreateGoogleAccountEmailJalneLixSubscriptionService(account, mailChannel, events);
    calendarHub.ReconnectEvent += () => Interlocked.Increment(ref hubsUp);
    mailHub.ReconnectEvent += () => Interlocked.Increment(ref hubsUp);
    var components = new List<IDefaultAccountComponentService> { calendarChannels, mailChannel, calendarHub, mailHub,
      factory.CreateGoogleAccountContactRefreshService(account), factory.CreateGoogleAccountCalendarRefreshService(account), factory.CreateGoogleAccountEmailRefreshService(account) };
    service = new GoogleAccountSyncService(account, components, composition.Progress.Get(account.Id), composition.AccountEvents, events);
    await service.Start();
  }

  private static async Task RunAll(IEnumerable<IDefaultAccountComponentService> components)
  {
    // Runs the components one after another with no progress and no cancellation.
    foreach (var component in components)
      await component.Run(null, CancellationToken.None);
  }

  /// <summary>
  /// Headers marked removed are left out, so the count covers only contacts that still exist.
  /// </summary>
  private async Task<IList<JalneLixContactHeader>> Contacts() => (await composition.Contacts.LoadAllHeaders(account.OwnerId, Constants.MinSyncDate)).Where(h => !h.IsRemoved).ToList();

  private async Task<List<string>> Subjects()
  {
    var subjects = new List<string>();
    // Each calendar item is loaded to read its subject. An item that cannot be loaded adds null
    // rather than failing.
    foreach (var header in await composition.Calendars.LoadAllHeaders(account.OwnerId, Constants.MinSyncDate))
      subjects.Add((await composition.Calendars.Get(header.Id))?.Calendar.Subject);
    return subjects;
  }

  private string[] MailFiles() => Directory.GetFiles(composition.Mail.MailFolder);

  private async Task<JObject> State() => (JObject)(await standIn.State())["accounts"][0];

  /// <summary>
  /// Returns null when gmailWatch is missing or is not an object, which the tests read as no watch.
  /// </summary>
  private async Task<JToken> GmailWatch() => (await State())["gmailWatch"] is JObject watch ? watch : null;

  private async Task<List<JToken>> Channels() => (await State())["channels"].ToList();

  /// <summary>
  /// The resource id is the channel id with "-resource", which matches the ResourceId values stored
  /// in the subscription records.
  /// </summary>
  private static object Channel(string id, string calendarId) => new { id, resourceId = id + "-resource", calendarId, expiration = "9999999999999" };

  private static object Event(string summary) => new
  {
    summary, start = new { dateTime = "2026-12-22T10:00:00+01:00" }, end = new { dateTime = "2026-12-22T11:00:00+01:00" }
  };

  /// <summary>
  /// A change made in Google through the stand-in's API, as the account's owner.
  /// </summary>
  private static async Task Google(HttpMethod method, string path, object body)
  {
    using var http = new HttpClient { BaseAddress = new Uri(StandIn.Url) };
    // Each call gets a new access token through the fixture's refresh_token grant before it sends
    // the JSON body.
    var token = await http.PostAsync("token", new FormUrlEncodedContent(new Dictionary<string, string>
    {
      ["grant_type"] = "refresh_token", ["refresh_token"] = "refresh-anna", ["client_id"] = "local-client-id", ["client_secret"] = "local-client-secret"
    }));
    var request = new HttpRequestMessage(method, path) { Content = new StringContent(body.ToJson(), Encoding.UTF8, "application/json") };
    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", JObject.Parse(await token.Content.ReadAsStringAsync())["access_token"].ToString());
    (await http.SendAsync(request)).EnsureSuccessStatusCode();
  }

  /// <summary>
  /// Polls every 100 ms. The test fails only when the condition is still false after the given
  /// number of seconds, 30 by default.
  /// </summary>
  private static async Task WaitUntil(Func<Task<bool>> condition, int seconds = 30)
  {
    for (var waited = Stopwatch.StartNew(); !await condition(); await Task.Delay(100))
      Assert.True(waited.Elapsed < TimeSpan.FromSeconds(seconds), "timed out");
  }
}

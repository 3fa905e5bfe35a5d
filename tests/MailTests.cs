/*
 * Checks mail import and sending against the StandIn server's Gmail through a BackEndComposition.
 * Start gives each test a new data folder with the account in accounts.json, and posts the example
 * seed with the first account's messages replaced. The import test runs the refresh service three
 * times. The first pass covers the seeded mail, the second follows the history to a new message,
 * and the third starts from a stored history id of 1 and falls back to a date query. The send test
 * sets up the account's send service on the composition's mail events and checks which sends it
 * takes and how a refused refresh token ends.
 */
using Newtonsoft.Json.Linq;
using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Json;
using PELDEBEX.Utils.Mail;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

/// <summary>
/// The mail refresh component (as the composition's component factory makes it) and the
/// per-account send service, against the stand-in's Gmail.
/// </summary>
[Collection("StandIn")]
public class MailTests(StandIn standIn)
{
  private const string Anna = "anna@example.com";

  [Fact]
  public async Task ImportPutsSelectedMailIntoThePickUpFolderThenFollowsTheHistoryAndFallsBackToTheDate()
  {
    var account = Account();
    // INBOX and Label_1 are synced; INBOX counts as incoming and Label_1 as outgoing.
    account.Config.EmailSyncFolders = new List<GoogleEmailFolder> { new() { Id = "INBOX" }, new() { Id = "Label_1" } };
    account.Config.IncomingEmailSyncFolders = new List<GoogleEmailFolder> { new() { Id = "INBOX" } };
    account.Config.OutgoingEmailSyncFolders = new List<GoogleEmailFolder> { new() { Id = "Label_1" } };
    // Mail with an internal date before SyncAfter is left out.
    account.Config.EmailSyncConfig = new GoogleEmailSyncConfig { IsEnabled = true, SyncAfter = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc) };
    // The mailbox as it grew (the stand-in numbers the history in this order): oldest first.
    var app = await Start(account, new[]
    {
      Message("Old mail", "bob@example.com", "2025-06-01T08:00:00Z", "INBOX"),
      Message("Inbox mail", "bob@example.com", "2026-12-10T08:00:00Z", "INBOX", "UNREAD"),
      Message("Work mail sent", Anna, "2026-12-11T08:00:00Z", "Label_1", "INBOX", "SENT"),
      Message("Work mail received", "carol@client.example", "2026-12-11T09:00:00Z", "Label_1"),
      Message("Spam mail", "spam@example.com", "2026-12-12T08:00:00Z", "SPAM"),
      Message("Other label", "bob@example.com", "2026-12-12T09:00:00Z", "Label_2"),
    });

    // Nothing after a date: Gmail leaves the message list out of its answer.
    Assert.Empty((await app.EmailApi.LoadAllHeaders(account.Token.Id, new DateTime(2027, 1, 1))).Messages);
    // Old mail is older than SyncAfter, and Spam mail and Other label sit in no synced folder, so
    // none of them is picked up.
    await Run(app, account);
    // A mail under both folders gives one file per direction; under the outgoing label only the
    // account's own mail is outgoing.
    Assert.Equal(new[] { ("Inbox mail", "Incoming"), ("Work mail received", "Incoming"), ("Work mail sent", "Incoming"), ("Work mail sent", "Outgoing") }, PickedUp(app));
    // Nothing is left in the account's temp folder once the files are in the pick-up folder.
    Assert.Empty(Directory.GetFiles(app.TempFolders.GetTempFolderPath(Anna)));

    // AddMessage writes a history record, so the second pass can find the message through the
    // stored history id.
    await standIn.AddMessage(Anna, Raw("Later mail", "bob@example.com"), "INBOX");
    await Run(app, account);
    // The earlier files stay and only the new message is added, so nothing is imported twice.
    Assert.Equal(new[] { "Inbox mail", "Later mail", "Work mail received", "Work mail sent", "Work mail sent" }, PickedUp(app).Select(e => e.Subject));
    Assert.Contains(("Later mail", "Incoming"), PickedUp(app));

    // A stored history id that Gmail no longer knows (404): the same pass queries by date.
    var key = Anna + " Sync Info";
    var info = (await app.Store.GetPersistentData(key)).Data.FromJson<GoogleEmailSyncInfo>();
    info.ExternalSyncHeaderInfo.HistoryId = 1;
    await app.Store.UpdatePersistentData(key, info.ToJson());
    await standIn.AddMessage(Anna, Raw("After a lost history", "bob@example.com"), "INBOX");
    await Run(app, account);
    // The new message arrives by date, and the older ones are still not duplicated.
    Assert.Equal(new[] { "After a lost history", "Inbox mail", "Later mail", "Work mail received", "Work mail sent", "Work mail sent" }, PickedUp(app).Select(e => e.Subject));
    // The pass stores a new history id instead of keeping 1.
    Assert.NotEqual(1ul, (await app.Store.GetPersistentData(key)).Data.FromJson<GoogleEmailSyncInfo>().ExternalSyncHeaderInfo.HistoryId);
  }

  [Fact]
  public async Task TheSendEventOfTheAccountSendsThroughGmailAndOthersAreLeftAlone()
  {
    var account = Account();
    // An empty message list, so the only message later in the state is the one sent.
    var app = await Start(account, Array.Empty<JObject>());
    // The sender is built on the composition's mail events and send service, Init is called before
    // any Send, and using disposes it at the end.
    using var sender = new GoogleAccountEmailSendService(account, app.MailEvents, app.EmailSend);
    sender.Init();
    var eml = Path.Combine(AppSettings.DataFolder, "out.eml");
    File.WriteAllText(eml, Raw("Sent from the product", Anna));

    // An id of an account the sender does not serve: Send reports false.
    Assert.False(await app.MailEvents.Send(Guid.NewGuid(), eml));
    Assert.True(await app.MailEvents.Send(account.Id, eml));

    var sent = (await standIn.State())["accounts"][0]["messages"].Single();
    // The sent message carries only the SENT label.
    Assert.Equal(new[] { "SENT" }, sent["labelIds"].Select(e => (string)e));
    Assert.Contains("Subject: Sent from the product", (string)sent["raw"]);

    // A refresh token that Google refuses: the send fails, and the event says so.
    account.Token.RefreshToken = "refresh-revoked";
    File.WriteAllText(Path.Combine(AppSettings.DataFolder, "accounts.json"), new[] { account }.ToJson());
    // The failure reaches the caller as an exception instead of a false result.
    await Assert.ThrowsAnyAsync<Exception>(() => app.MailEvents.Send(account.Id, eml));
    // Still only the first message: nothing was sent with the refused token.
    Assert.Single((await standIn.State())["accounts"][0]["messages"]);
  }

  private static GoogleAccount Account() => new()
  {
    Id = Guid.NewGuid(), OwnerId = Guid.NewGuid(), Version = 1, EmailAddress = Anna,
    Token = new GoogleAccountToken { Id = Guid.NewGuid(), RefreshToken = "refresh-anna" }
  };

  /// <summary>
  /// Each call makes a new data folder, writes the account, seeds the server and then builds the
  /// composition, in that order.
  /// </summary>
  private async Task<BackEndComposition> Start(GoogleAccount account, JObject[] messages)
  {
    AppSettings.DataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    File.WriteAllText(Path.Combine(AppSettings.DataFolder, "accounts.json"), new[] { account }.ToJson());
    // The example seed is kept, except that the first account's messages are replaced by the given
    // list.
    var seed = JObject.Parse(File.ReadAllText(standIn.SeedFile));
    seed["accounts"][0]["messages"] = new JArray(messages);
    await standIn.Seed(seed);
    return new BackEndComposition();
  }

  /// <summary>
  /// A new component from the factory for each pass, run once and then disposed.
  /// </summary>
  private static async Task Run(BackEndComposition app, GoogleAccount account)
  {
    var component = app.ComponentFactory.CreateGoogleAccountEmailRefreshService(account);
    await component.Run(null, CancellationToken.None);
    await component.Dispose();
  }

  /// <summary>Subject and folder header(s) of each .eml file in the pick-up folder.</summary>
  private static IEnumerable<(string Subject, string Folder)> PickedUp(BackEndComposition app) =>
    Directory.GetFiles(app.Mail.MailFolder).Select(e => MimeKit.MimeMessage.Load(e))
      .Select(e => (e.Subject, string.Join(",", e.Headers.Where(h => h.Field == InternalEmailHeaderType.GetHeaderName(EmailHeaderType.EmailFolder)).Select(h => h.Value))))
      .OrderBy(e => e.Subject).ThenBy(e => e.Item2).ToList();

  /// <summary>
  /// internalDate is passed as the given string. Raw writes the same Date header for every message,
  /// so only internalDate tells the messages apart by time.
  /// </summary>
  private static JObject Message(string subject, string from, string date, params string[] labels) =>
    new() { ["raw"] = Raw(subject, from), ["internalDate"] = date, ["labelIds"] = new JArray(labels) };

  /// <summary>
  /// To is Bob when the sender is the account and the account otherwise. The headers end at the
  /// blank CRLF line, before the body.
  /// </summary>
  private static string Raw(string subject, string from) =>
    $"From: {from}\r\nTo: {(from == Anna ? "bob@example.com" : Anna)}\r\nSubject: {subject}\r\nDate: Thu, 10 Dec 2026 08:00:00 +0000\r\n\r\nText of {subject}.\r\n";
}

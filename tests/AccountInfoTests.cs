/*
 * Checks the account-info service that BackEndComposition exposes, against the StandIn fixture
 * seeded with one account. The seed has one OAuth client and one account with three calendars and
 * a mixed label list. The tests cover three things: a refresh-token check, the calendar folder
 * list built from the owned calendars, and the email folder tree built from the labels. The
 * constructor seeds the fixture before it builds the composition, so each test sees the same
 * seeded account.
 */
namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

/// <summary>
/// Account info through the composition against the stand-in Google.
/// </summary>
[Collection("StandIn")]
public class AccountInfoTests
{
  /// <summary>
  /// Some calendars and labels are here to be left out. The reader-only calendar and the labels
  /// SENT and CATEGORY_PERSONAL do not appear in the expected folders. The primary calendar is
  /// listed last so that the expected order shows it is moved first. Label_2 is seeded before its
  /// parent Label_1.
  /// </summary>
  private const string Seed = """
    { "clients": [ { "clientId": "local-client-id", "clientSecret": "local-client-secret" } ],
      "accounts": [ { "email": "anna@example.com", "name": "Anna Example", "refreshToken": "refresh-anna",
        "calendars": [
          { "id": "work-anna", "summary": "Work", "timeZone": "Europe/London", "accessRole": "owner", "defaultReminders": [ { "method": "email", "minutes": 30 } ] },
          { "id": "team", "summary": "Team", "timeZone": "Europe/Paris", "accessRole": "reader", "defaultReminders": [] },
          { "id": "anna@example.com", "summary": "anna@example.com", "timeZone": "Europe/Berlin", "accessRole": "owner", "primary": true,
            "defaultReminders": [ { "method": "popup", "minutes": 10 } ] } ],
        "labels": [ "SENT", "INBOX", "CATEGORY_SOCIAL", "CATEGORY_PERSONAL", "CATEGORY_FORUMS", { "id": "Label_2", "name": "Work/Clients" }, { "id": "Label_1", "name": "Work" } ] } ] }
    """;

  private readonly IGoogleAccountInfoService info;

  public AccountInfoTests(StandIn standIn)
  {
    // xUnit makes a new instance for each test, so each test seeds the fixture again. The call
    // blocks with Wait because a constructor cannot await.
    standIn.Seed(Seed).Wait();
    info = new BackEndComposition().AccountInfo;
  }

  [Fact]
  public async Task TestSucceedsForTheAccountsRefreshTokenAndFailsWithAMessageForAnUnknownOne()
  {
    var good = await info.Test("refresh-anna");
    var bad = await info.Test("refresh-unknown");

    Assert.True(good.Successful);
    Assert.False(bad.Successful);
    // invalid_grant is the OAuth 2.0 error code for a refresh token the token endpoint does not
    // accept.
    Assert.Contains("invalid_grant", bad.Message);
  }

  [Fact]
  public async Task CalendarFoldersAreTheOwnedCalendarsWithThePrimaryFirstUnderTheUsersName()
  {
    var folders = await info.LoadAllCalendarFolders("refresh-anna");

    // In the expected list the primary calendar comes first and its path is the account's full
    // name, while the other owned calendar keeps its summary. The reader-only calendar is absent.
    // The flags pair is True only for the primary. Reminder methods come back upper-case, so email
    // 30 becomes EMAIL 30.
    Assert.Equal(new[] { "anna@example.com|Anna Example|Europe/Berlin|True|POPUP 10", "work-anna|Work|Europe/London|False|EMAIL 30" },
      folders.Select(f => $"{f.Id}|{f.Path}|{f.DefaultTimeZoneId}|{f.IsPrimary && f.IsDefault}|{string.Join(",", f.Reminders.Select(r => $"{r.Method} {r.Minutes}"))}"));
  }

  [Fact]
  public async Task EmailFoldersAreTheLabelTree()
  {
    // Name and Path differ only for system, category and nested labels. Inbox gets a title-cased
    // name, each category is named from its id suffix and keeps its id as its path, and the
    // virtual parent's path is the shared CATEGORY_ prefix. Each parent comes before its children.
    var folders = await info.LoadAllEmailFolders("refresh-anna");

    // INBOX only of the plain system labels, the categories under one virtual parent (without
    // CATEGORY_PERSONAL), "Work/Clients" as "Clients" under "Work".
    Assert.Equal(new[]
      {
        "INBOX|Inbox|Inbox||False", "virtual_parent|virtual_parent|CATEGORY_||True",
        "CATEGORY_FORUMS|Forums|CATEGORY_FORUMS|virtual_parent|False", "CATEGORY_SOCIAL|Social|CATEGORY_SOCIAL|virtual_parent|False",
        "Label_1|Work|Work||True", "Label_2|Clients|Work/Clients|Label_1|False"
      },
      folders.Select(f => $"{f.Id}|{f.Name}|{f.Path}|{f.ParentId}|{f.HasChildren}"));
    // Only the virtual parent cannot be selected.
    Assert.Equal(new[] { "virtual_parent" }, folders.Where(f => !f.CanSelect).Select(f => f.Id));
  }
}

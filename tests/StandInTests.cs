using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

/// <summary>The stand-in's answers that the back end's fallbacks rest on (410 full reload, 404 date query).</summary>
[Collection("StandIn")]
public class StandInTests(StandIn standIn)
{
  private async Task<HttpClient> Google()
  {
    await standIn.Reset();
    var http = new HttpClient { BaseAddress = new Uri(StandIn.Url) };
    var form = new FormUrlEncodedContent(new Dictionary<string, string>
    {
      ["grant_type"] = "refresh_token", ["refresh_token"] = "refresh-anna",
      ["client_id"] = "local-client-id", ["client_secret"] = "local-client-secret",
    });
    var token = JObject.Parse(await (await http.PostAsync("token", form)).Content.ReadAsStringAsync());
    http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
    return http;
  }

  [Fact]
  public async Task CalendarSyncTokenGivesDeletionsAndAnOldTokenIsGone()
  {
    var http = await Google();
    var full = JObject.Parse(await http.GetStringAsync("calendar/v3/calendars/primary/events"));
    (await http.DeleteAsync("calendar/v3/calendars/primary/events/evt1single")).EnsureSuccessStatusCode();

    var changes = JObject.Parse(await http.GetStringAsync($"calendar/v3/calendars/primary/events?syncToken={full["nextSyncToken"]}"));
    Assert.Equal("cancelled", (string)changes["items"].Single()["status"]);

    await standIn.Reset();
    var gone = await http.GetAsync($"calendar/v3/calendars/primary/events?syncToken={changes["nextSyncToken"]}");
    Assert.Equal((HttpStatusCode)410, gone.StatusCode);
    Assert.Equal(410, (int)JObject.Parse(await gone.Content.ReadAsStringAsync())["error"]["code"]);
  }

  [Fact]
  public async Task GmailHistoryGivesNewMessagesAndAnUnknownIdIsNotFound()
  {
    var http = await Google();
    var start = (string)(await standIn.State())["accounts"][0]["historyId"];
    var added = await standIn.AddMessage("anna@example.com", "Subject: new\r\n\r\nbody", "INBOX");

    var history = JObject.Parse(await http.GetStringAsync($"gmail/v1/users/me/history?startHistoryId={start}&historyTypes=messageAdded"));
    Assert.Equal((string)added["id"], (string)history["history"].Single()["messagesAdded"][0]["message"]["id"]);

    var notFound = await http.GetAsync("gmail/v1/users/me/history?startHistoryId=1");
    Assert.Equal(404, (int)JObject.Parse(await notFound.Content.ReadAsStringAsync())["error"]["code"]);
  }
}

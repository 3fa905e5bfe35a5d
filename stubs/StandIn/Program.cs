// Stands in for Google's servers (OAuth token, userinfo, Calendar v3, Gmail v1, People v1) and the
// JalneLix notification hub, on one local port, with its state in memory.
// Start: dotnet stubs/StandIn/bin/Debug/net10.0/StandIn.dll stubs/seed.json [--urls http://127.0.0.1:5080] [--parent <pid>]
//
// Routes (relative to the Google root http://127.0.0.1:5080/; every Google API route needs
// "Authorization: Bearer <token from POST /token>"; errors are Google's JSON error shape):
//   POST   token                                             refresh_token grant -> access_token
//   GET    oauth2/v2/userinfo
//   GET    calendar/v3/users/me/calendarList
//   GET    calendar/v3/calendars/{calendarId}/events          pageToken, maxResults, syncToken (410), showDeleted, orderBy
//   POST   calendar/v3/calendars/{calendarId}/events          insert
//   GET    calendar/v3/calendars/{calendarId}/events/{id}
//   PUT    calendar/v3/calendars/{calendarId}/events/{id}     update (full replace)
//   DELETE calendar/v3/calendars/{calendarId}/events/{id}     marks it cancelled (404 unknown, 410 already deleted)
//   POST   calendar/v3/calendars/{calendarId}/events/watch
//   POST   calendar/v3/channels/stop
//   GET    gmail/v1/users/{userId}/labels                     userId "me" or the account's email
//   GET    gmail/v1/users/{userId}/labels/{id}                id matched regardless of case
//   GET    gmail/v1/users/{userId}/messages                   q (after:), includeSpamTrash, pageToken, maxResults
//   GET    gmail/v1/users/{userId}/messages/{id}              format raw|full|metadata|minimal
//   POST   gmail/v1/users/{userId}/messages/send              {raw}
//   GET    gmail/v1/users/{userId}/history                    startHistoryId (404 unknown), historyTypes
//   POST   gmail/v1/users/{userId}/watch, .../stop
//   POST   batch/gmail/v1                                     multipart/mixed of application/http GETs
//   GET    v1/people/me/connections                           pageToken, pageSize, requestSyncToken, syncToken (410)
//   GET    v1/people/{id}
//   POST   v1/people:createContact
//   PATCH  v1/people/{id}:updateContact                       updatePersonFields; metadata.sources' etag checked
//   DELETE v1/people/{id}:deleteContact
//   PATCH  v1/people/{id}:updateContactPhoto                  {photoBytes}
//   DELETE v1/people/{id}:deleteContactPhoto
//   GET    v1/contactGroups, POST v1/contactGroups
//   GET    _photos/{email}/{photoId}                          contact photo bytes (URLs handed out in photos[].url)
// Hub (JalneLix address = the same server):
//   POST   api/AuthToken                                      {accessKey, accessSecret, emailAddress} -> token text
//   SignalR gmailHub                                         token required; connections grouped by email
// Stand-in only:
//   POST   _admin/seed                                        replaces the whole state (seed JSON)
//   GET    _admin/state                                       the whole state
//   POST   _admin/gmail/{email}/messages                      {raw (plain RFC 822), labelIds, internalDate?}
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.HttpResults;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

var seedFile = args.FirstOrDefault(a => a.EndsWith(".json", StringComparison.OrdinalIgnoreCase));
var builder = WebApplication.CreateBuilder(args.Where(a => a != seedFile).ToArray());
Server.Base = (builder.Configuration["urls"] ?? "http://127.0.0.1:5080").Split(';')[0].TrimEnd('/');
builder.WebHost.UseUrls(Server.Base);
builder.Logging.ClearProviders().AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
builder.Services.AddSignalR();
builder.Services.AddRequestDecompression(); // the Google client gzips request bodies, as Google accepts
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull);
var app = builder.Build();
GmailHub.Hubs = app.Services.GetRequiredService<IHubContext<GmailHub>>();
app.UseRequestDecompression();

if (seedFile != null) Server.Seed(JsonSerializer.Deserialize<State>(File.ReadAllText(seedFile), Server.Json));

app.Use(async (c, next) =>
{
    await next();
    Console.WriteLine($"{c.Request.Method} {c.Request.Path}{c.Request.QueryString} -> {c.Response.StatusCode}");
});

app.MapPost("/token", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    lock (Server.Lock)
    {
        var client = Server.State.Clients.FirstOrDefault(c => c.ClientId == f["client_id"] && c.ClientSecret == f["client_secret"]);
        var account = Server.State.Accounts.FirstOrDefault(a => a.RefreshToken == f["refresh_token"]);
        if (f["grant_type"] != "refresh_token" || client == null || account == null)
            return Results.Json(new { error = "invalid_grant", error_description = "Bad Request" }, statusCode: 400);
        var token = "ya29." + Server.NewId();
        Server.Tokens[token] = account.Email;
        return Results.Json(new { access_token = token, expires_in = 3599, token_type = "Bearer", scope = "" });
    }
});

app.MapGet("/oauth2/v2/userinfo", (HttpContext c) => Api.Run(c, a =>
    Results.Json(new { id = a.Id, email = a.Email, verified_email = true, name = a.Name })));

GoogleCalendar.Map(app);
Gmail.Map(app);
People.Map(app);
GmailHub.Map(app);

app.MapPost("/_admin/seed", (JsonElement seed) =>
{
    lock (Server.Lock) Server.Seed(seed.Deserialize<State>(Server.Json));
    return Results.Ok();
});
app.MapGet("/_admin/state", () => { lock (Server.Lock) return Results.Text(JsonSerializer.Serialize(Server.State, Server.Json), "application/json"); });

app.Start();
Console.WriteLine($"StandIn listening on {Server.Base}");
// --parent <pid>: stop when that process (a test run) ends, so no stand-in outlives it.
if (int.TryParse(app.Configuration["parent"], out var parent))
    _ = System.Diagnostics.Process.GetProcessById(parent).WaitForExitAsync().ContinueWith(_ => app.StopAsync());
app.WaitForShutdown();

public static class Api
{
    /// <summary>Runs a Google API call for the account of the bearer token, under the state lock.</summary>
    public static IResult Run(HttpContext c, Func<Account, IResult> f)
    {
        try
        {
            lock (Server.Lock) return OmitEmptyLists(c, f(Caller(c)));
        }
        catch (ApiError e) { return e.Result(); }
    }

    /// <summary>Gmail and People leave empty lists out of their answers (Calendar keeps "items": []).</summary>
    static IResult OmitEmptyLists(HttpContext c, IResult r)
    {
        if (r is JsonHttpResult<JsonObject> { Value: { } o } && !c.Request.Path.StartsWithSegments("/calendar"))
            foreach (var p in o.Where(p => p.Value is JsonArray { Count: 0 }).Select(p => p.Key).ToList()) o.Remove(p);
        return r;
    }

    static Account Caller(HttpContext c)
    {
        var h = c.Request.Headers.Authorization.ToString();
        if (!h.StartsWith("Bearer ")) throw new ApiError(401, "Request is missing required authentication credential.", "required", "UNAUTHENTICATED");
        if (!Server.Tokens.TryGetValue(h[7..].Trim(), out var email) || Server.Find(email) is not { } a)
            throw new ApiError(401, "Request had invalid authentication credentials.", "authError", "UNAUTHENTICATED");
        return a;
    }

    public static int? Int(this HttpRequest r, string key) => int.TryParse(r.Query[key], out var v) ? v : null;
    public static bool Bool(this HttpRequest r, string key) => string.Equals(r.Query[key], "true", StringComparison.OrdinalIgnoreCase);
}

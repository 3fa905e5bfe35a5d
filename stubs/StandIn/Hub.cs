// Stands in for the JalneLix notification hub (the relay of Google's pushes): the token endpoint,
// the SignalR hub /gmailHub grouped by email, and the pushes the back end listens for.
using Microsoft.AspNetCore.SignalR;

public class GmailHub : Hub
{
    /// <summary>Hub method names and set entries (the back end's GoogleJalneLixSubscriptionEvent.GoogleCalendarEvent,
    /// Constants.CalendarTypeName, Consts.GmailJalneLixSubscriptionKey and Consts.GmailSyncTask).</summary>
    public const string CalendarMethod = "GoogleCalendarEvent", CalendarSetEntry = "Calendar";
    public const string MailMethod = "GmailNotification", MailSetEntry = "GmailSyncTask";

    public static IHubContext<GmailHub> Hubs;
    /// <summary>Issued hub tokens -> email.</summary>
    static readonly Dictionary<string, string> Tokens = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/api/AuthToken", (Dictionary<string, string> b) =>
        {
            var get = (string k) => b.FirstOrDefault(p => p.Key.Equals(k, StringComparison.OrdinalIgnoreCase)).Value;
            lock (Server.Lock)
            {
                if (get("accessKey") != Server.State.Hub.AccessKey || get("accessSecret") != Server.State.Hub.AccessSecret || string.IsNullOrEmpty(get("emailAddress")))
                    return Results.Unauthorized();
                var token = "hub." + Server.NewId();
                Tokens[token] = get("emailAddress").ToLowerInvariant();
                return Results.Text(token);
            }
        });
        // The hub needs a token from /api/AuthToken (query access_token or bearer header).
        app.Use(async (c, next) =>
        {
            if (c.Request.Path.StartsWithSegments("/gmailHub") && Email(c) == null) c.Response.StatusCode = 401;
            else await next();
        });
        app.MapHub<GmailHub>("/gmailHub");
    }

    static string Email(HttpContext c)
    {
        var t = c.Request.Query["access_token"].ToString();
        if (t == "" && c.Request.Headers.Authorization.ToString() is { } h && h.StartsWith("Bearer ")) t = h[7..].Trim();
        lock (Server.Lock) return Tokens.GetValueOrDefault(t);
    }

    public override async Task OnConnectedAsync()
    {
        if (Email(Context.GetHttpContext()) is { } email) await Groups.AddToGroupAsync(Context.ConnectionId, email);
        else Context.Abort();
    }

    /// <summary>Invokes a hub method on the email's connections with a set of resource type names.</summary>
    public static void Push(string email, string method, params string[] set)
    {
        Console.WriteLine($"push {method} [{string.Join(",", set)}] -> {email}");
        _ = Hubs.Clients.Group(email.ToLowerInvariant()).SendAsync(method, set);
    }
}

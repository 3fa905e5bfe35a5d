// Stands in for Google's servers and the notification hub: the in-memory state, seeded from JSON
// (the shape of stubs/seed.json), plus the JSON helpers and Google's error shape.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

public class State
{
    public List<Client> Clients { get; set; } = new();
    public HubKeys Hub { get; set; } = new();
    public List<Account> Accounts { get; set; } = new();
}

public class Client { public string ClientId { get; set; } public string ClientSecret { get; set; } }

public class HubKeys { public string AccessKey { get; set; } public string AccessSecret { get; set; } }

/// <summary>One Google account. Fields starting with "_" in the JSON objects are the stand-in's own.</summary>
public class Account
{
    public string Email { get; set; }
    public string Name { get; set; }
    public string Id { get; set; }
    public string RefreshToken { get; set; }
    public List<JsonObject> Calendars { get; set; } = new();
    public List<JsonObject> Events { get; set; } = new();
    public List<JsonNode> Labels { get; set; } = new();
    public List<JsonObject> Messages { get; set; } = new();
    public List<JsonObject> People { get; set; } = new();
    public List<JsonObject> ContactGroups { get; set; } = new();
    /// <summary>Contact photos: photo id -> base64 bytes, served at /_photos/{email}/{id}.</summary>
    public Dictionary<string, string> Photos { get; set; } = new();
    /// <summary>Calendar watch channels (events.watch), each with its calendarId.</summary>
    public List<JsonObject> Channels { get; set; } = new();
    /// <summary>The Gmail watch (users.watch), null when stopped.</summary>
    public JsonObject GmailWatch { get; set; }
    /// <summary>Gmail history records (messagesAdded), oldest first.</summary>
    public List<JsonObject> History { get; set; } = new();
    /// <summary>The mailbox's current history id; ids below HistoryFloor are unknown (404).</summary>
    public ulong HistoryId { get; set; }
    public ulong HistoryFloor { get; set; }
    /// <summary>Change counter behind the Calendar and People sync tokens.</summary>
    public long Seq { get; set; }
}

/// <summary>An API error, answered in Google's JSON error shape.</summary>
public class ApiError(int code, string text, string reason, string status = null) : Exception
{
    public int Code => code;
    public IResult Result()
    {
        var e = new JsonObject
        {
            ["code"] = code, ["message"] = text,
            ["errors"] = new JsonArray(new JsonObject { ["message"] = text, ["domain"] = "global", ["reason"] = reason }),
        };
        if (status != null) e["status"] = status;
        return Results.Json(new JsonObject { ["error"] = e }, statusCode: code);
    }
}

public static class Server
{
    public static readonly object Lock = new();
    public static State State = new();
    /// <summary>Bumped on every seed: older sync tokens and history ids become unknown.</summary>
    public static int Gen;
    /// <summary>The server's own address (for photo URLs).</summary>
    public static string Base = "http://127.0.0.1:5080";
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    /// <summary>Issued access tokens -> account email.</summary>
    public static readonly Dictionary<string, string> Tokens = new();

    public static string Now => Rfc(DateTime.UtcNow);
    public static string Rfc(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
    public static long NowMs => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    public static string NewId() => Guid.NewGuid().ToString("N");
    public static string Str(this JsonNode n, string key) => n?[key]?.ToString();
    public static JsonObject Obj(this JsonNode n) => (JsonObject)n.DeepClone();
    public static Account Find(string email) => State.Accounts.FirstOrDefault(a => a.Email.Equals(email, StringComparison.OrdinalIgnoreCase));

    /// <summary>A copy without the stand-in's own fields ("_seq", ...) and the given extra keys.</summary>
    public static JsonObject Out(JsonObject o, params string[] drop)
    {
        var c = o.Obj();
        foreach (var k in c.Select(p => p.Key).Where(k => k.StartsWith('_') || drop.Contains(k)).ToList()) c.Remove(k);
        return c;
    }

    public static string B64Url(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).Replace('+', '-').Replace('/', '_');
    public static string FromB64Url(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/').TrimEnd('=');
        return Encoding.UTF8.GetString(Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=')));
    }

    /// <summary>A sync token of this seed generation; an unknown one is answered with 410.</summary>
    public static string SyncToken(string kind, Account a) => $"{kind}{Gen}x{a.Seq}";
    public static long ParseSyncToken(string kind, string token, Account a)
    {
        var p = token.StartsWith(kind) ? token[kind.Length..].Split('x') : [];
        if (p.Length != 2 || p[0] != Gen.ToString() || !long.TryParse(p[1], out var seq) || seq > a.Seq)
            throw new ApiError(410, "Sync token is no longer valid, a full sync is required.", "fullSyncRequired", "FAILED_PRECONDITION");
        return seq;
    }

    /// <summary>One page of items by offset; the page token is the next offset.</summary>
    public static (List<T> Page, string Next) Page<T>(List<T> items, string pageToken, int? max, int defaultMax)
    {
        var from = int.TryParse(pageToken, out var o) ? o : 0;
        var size = Math.Max(1, max ?? defaultMax);
        return (items.Skip(from).Take(size).ToList(), from + size < items.Count ? (from + size).ToString() : null);
    }

    /// <summary>Replaces the whole state with a seed (same shape as the state) and fills what Google would.</summary>
    public static void Seed(State seed)
    {
        Gen++;
        foreach (var (a, i) in seed.Accounts.Select((a, i) => (a, i)))
        {
            a.Id ??= (100000000000000000000m + i + 1).ToString();
            a.HistoryFloor = a.HistoryId = (ulong)Gen * 100000;
            a.Seq = 0;
            var events = a.Events; a.Events = new();
            foreach (var e in events) GoogleCalendar.Store(a, e.Str("calendarId") ?? GoogleCalendar.Primary(a), e, false);
            a.Labels = a.Labels.Select((l, i) => Gmail.Label(l, i)).ToList<JsonNode>();
            var messages = a.Messages; a.Messages = new(); a.History = new();
            foreach (var m in messages) Gmail.Add(a, m, false);
            People.SeedAccount(a);
        }
        State = seed;
    }
}

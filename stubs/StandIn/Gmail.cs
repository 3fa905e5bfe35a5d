// Stands in for Google's servers: Gmail v1 (labels, messages with raw RFC 822 content, history,
// send, watch/stop, the batch endpoint). A new message under a watched label is pushed through the
// notification hub, as Gmail's Pub/Sub push and the relay would.
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;

public static class Gmail
{
    const string P = "/gmail/v1/users/{userId}/";
    static readonly string[] SystemLabels = ["INBOX", "SENT", "DRAFT", "SPAM", "TRASH", "STARRED", "IMPORTANT", "UNREAD", "CHAT",
        "CATEGORY_PERSONAL", "CATEGORY_SOCIAL", "CATEGORY_PROMOTIONS", "CATEGORY_UPDATES", "CATEGORY_FORUMS"];
    static readonly HttpClient Loop = new();

    public static void Map(WebApplication app)
    {
        app.MapGet(P + "labels", (HttpContext c) => Run(c, a =>
            Results.Json(new JsonObject { ["labels"] = new JsonArray(a.Labels.Select(l => l.DeepClone()).ToArray()) })));

        app.MapGet(P + "labels/{id}", (HttpContext c, string id) => Run(c, a =>
            Results.Json(a.Labels.FirstOrDefault(l => l.Str("id").Equals(id, StringComparison.OrdinalIgnoreCase))?.DeepClone() ?? throw NotFound())));

        app.MapGet(P + "messages", (HttpContext c) => Run(c, a =>
        {
            var q = c.Request.Query;
            IEnumerable<JsonObject> ms = a.Messages;
            // Only after: terms of q are applied; any other search term is ignored, while Gmail
            // applies its full search syntax. A labelIds query parameter is not read either.
            foreach (var term in q["q"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(t => t.StartsWith("after:")))
            {
                var t = Epoch(term[6..]);
                ms = ms.Where(m => Ms(m) >= t);
            }
            if (!c.Request.Bool("includeSpamTrash")) ms = ms.Where(m => !LabelsOf(m).Any(l => l is "SPAM" or "TRASH"));
            var all = ms.OrderByDescending(Ms).ToList();
            var (page, next) = Server.Page(all, q["pageToken"], Math.Min(c.Request.Int("maxResults") ?? 100, 500), 100);
            var r = new JsonObject
            {
                ["messages"] = new JsonArray(page.Select(m => (JsonNode)new JsonObject { ["id"] = m.Str("id"), ["threadId"] = m.Str("threadId") }).ToArray()),
                ["resultSizeEstimate"] = all.Count,
            };
            if (next != null) r["nextPageToken"] = next;
            return Results.Json(r);
        }));

        app.MapGet(P + "messages/{id}", (HttpContext c, string id) => Run(c, a =>
        {
            var m = a.Messages.FirstOrDefault(x => x.Str("id") == id) ?? throw NotFound();
            var o = Server.Out(m);
            var raw = m.Str("raw") ?? "";
            var format = c.Request.Query["format"].ToString().ToLowerInvariant();
            if (format == "raw") o["raw"] = Server.B64Url(raw);
            else
            {
                o.Remove("raw");
                // The full format gives only the top-level headers and a mimeType, without the
                // body or parts Gmail returns. The metadata format lists every header, not only
                // those named in metadataHeaders.
                if (format != "minimal") o["payload"] = Payload(raw);
            }
            return Results.Json(o);
        }));

        app.MapPost(P + "messages/send", (HttpContext c, JsonObject b) => Run(c, a =>
        {
            string raw;
            try { raw = Server.FromB64Url(b.Str("raw") ?? throw new FormatException()); }
            catch (FormatException) { throw new ApiError(400, "Invalid value for ByteString", "invalidArgument"); }
            var m = Add(a, new JsonObject { ["raw"] = raw, ["threadId"] = b.Str("threadId"), ["labelIds"] = new JsonArray("SENT") }, true);
            return Results.Json(new JsonObject { ["id"] = m.Str("id"), ["threadId"] = m.Str("threadId"), ["labelIds"] = m["labelIds"].DeepClone() });
        }));

        app.MapGet(P + "history", (HttpContext c) => Run(c, a =>
        {
            var q = c.Request.Query;
            if (!ulong.TryParse(q["startHistoryId"], out var start)) throw new ApiError(400, "Invalid startHistoryId", "invalidArgument");
            // An id from before the window (or from an earlier seed) or from the future is unknown.
            if (start < a.HistoryFloor || start > a.HistoryId) throw NotFound();
            var types = q["historyTypes"];
            // Only messageAdded records are ever written, so naming any other history type gives
            // an empty list. A labelId parameter is not read, unlike Gmail's history list.
            var recs = a.History.Where(h => ulong.Parse(h.Str("id")) > start
                && (types.Count == 0 || types.Any(t => t.Equals("messageAdded", StringComparison.OrdinalIgnoreCase)))).ToList();
            var (page, next) = Server.Page(recs, q["pageToken"], Math.Min(c.Request.Int("maxResults") ?? 100, 500), 100);
            var r = new JsonObject { ["historyId"] = a.HistoryId.ToString() };
            if (page.Count > 0) r["history"] = new JsonArray(page.Select(h => h.DeepClone()).ToArray());
            if (next != null) r["nextPageToken"] = next;
            return Results.Json(r);
        }));

        app.MapPost(P + "watch", (HttpContext c, JsonObject b) => Run(c, a =>
        {
            // topicName is stored without any check, whereas Gmail refuses a watch whose topic is
            // missing or cannot be published to.
            a.GmailWatch = new JsonObject
            {
                ["topicName"] = b.Str("topicName"), ["labelIds"] = b["labelIds"]?.DeepClone() ?? new JsonArray(),
                ["historyId"] = a.HistoryId.ToString(), ["expiration"] = (Server.NowMs + 7 * 86400000L).ToString(),
            };
            return Results.Json(new JsonObject { ["historyId"] = a.HistoryId.ToString(), ["expiration"] = a.GmailWatch.Str("expiration") });
        }));

        app.MapPost(P + "stop", (HttpContext c) => Run(c, a => { a.GmailWatch = null; return Results.NoContent(); }));

        app.MapPost("/batch/gmail/v1", (HttpRequest r) => Batch(r.HttpContext));

        app.MapPost("/_admin/gmail/{email}/messages", (string email, JsonObject b) =>
        {
            lock (Server.Lock) return Results.Json(Add(Server.Find(email) ?? throw new BadHttpRequestException("unknown account"), b, true));
        });
    }

    /// <summary>Runs a call for the token's account; the userId is "me" or the account's email.</summary>
    static IResult Run(HttpContext c, Func<Account, IResult> f) => Api.Run(c, a => { Check(c, a); return f(a); });
    static void Check(HttpContext c, Account a)
    {
        var u = c.Request.RouteValues["userId"]?.ToString();
        if (u != "me" && !string.Equals(u, a.Email, StringComparison.OrdinalIgnoreCase)) throw new ApiError(403, "Delegation denied for " + a.Email, "forbidden");
    }

    static ApiError NotFound() => new(404, "Requested entity was not found.", "notFound", "NOT_FOUND");
    static long Ms(JsonObject m) => long.Parse(m.Str("internalDate"));
    static IEnumerable<string> LabelsOf(JsonNode m) => (m["labelIds"] as JsonArray ?? []).Select(l => l.ToString());

    /// <summary>after: takes epoch seconds or yyyy/MM/dd (UTC); the result is in ms.</summary>
    static long Epoch(string s) => long.TryParse(s, out var sec) ? sec * 1000
        : new DateTimeOffset(DateTime.ParseExact(s, ["yyyy/M/d", "yyyy-M-d"], null, System.Globalization.DateTimeStyles.None), TimeSpan.Zero).ToUnixTimeMilliseconds();

    /// <summary>A seeded label: a name or an object; system label ids are their names.</summary>
    public static JsonNode Label(JsonNode l, int i)
    {
        var o = l as JsonObject is { } x ? x.Obj() : new JsonObject { ["name"] = l.ToString() };
        var name = o.Str("name") ?? o.Str("id");
        var sys = SystemLabels.Contains(name) || SystemLabels.Contains(o.Str("id"));
        o["id"] ??= sys ? name : $"Label_{i + 1}";
        o["name"] ??= name;
        o["type"] ??= sys ? "system" : "user";
        return o;
    }

    /// <summary>Stores a message (raw = plain RFC 822 text) with a new history record; through the API
    /// it is pushed when it carries a watched label.</summary>
    public static JsonObject Add(Account a, JsonObject body, bool api)
    {
        var m = body.Obj();
        m["id"] ??= Server.NewId()[..16];
        m["threadId"] ??= m.Str("id");
        m["labelIds"] ??= new JsonArray();
        var raw = m.Str("raw") ?? "";
        var date = m.Str("internalDate");
        m["internalDate"] = (date == null ? Server.NowMs : long.TryParse(date, out var ms) ? ms : DateTimeOffset.Parse(date).ToUnixTimeMilliseconds()).ToString();
        m["sizeEstimate"] = Encoding.UTF8.GetByteCount(raw);
        var text = raw.Replace("\r\n", "\n");
        var bodyText = text.Contains("\n\n") ? text[(text.IndexOf("\n\n") + 2)..] : "";
        m["snippet"] = string.Join(' ', bodyText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) is var sn && sn.Length > 100 ? sn[..100] : sn;
        m["historyId"] = (++a.HistoryId).ToString();
        a.Messages.Add(m);
        var added = new JsonObject { ["id"] = m.Str("id"), ["threadId"] = m.Str("threadId"), ["labelIds"] = m["labelIds"].DeepClone() };
        a.History.Add(new JsonObject
        {
            ["id"] = a.HistoryId.ToString(),
            ["messages"] = new JsonArray(new JsonObject { ["id"] = m.Str("id"), ["threadId"] = m.Str("threadId") }),
            ["messagesAdded"] = new JsonArray(new JsonObject { ["message"] = added }),
        });
        if (api && a.GmailWatch is { } w && long.Parse(w.Str("expiration")) > Server.NowMs
            && (w["labelIds"] is not JsonArray { Count: > 0 } wl || wl.Any(l => LabelsOf(m).Contains(l.ToString()))))
            GmailHub.Push(a.Email, GmailHub.MailMethod, GmailHub.MailSetEntry);
        return m;
    }

    /// <summary>The top-level headers of the message, for the full and metadata formats.</summary>
    static JsonObject Payload(string raw)
    {
        var headers = new JsonArray();
        foreach (var line in raw.Replace("\r\n", "\n").Split('\n').TakeWhile(l => l != ""))
        {
            if ((line.StartsWith(' ') || line.StartsWith('\t')) && headers.Count > 0)
                headers[^1]["value"] = headers[^1].Str("value") + " " + line.Trim();
            else if (line.IndexOf(':') is var i and > 0)
                headers.Add(new JsonObject { ["name"] = line[..i], ["value"] = line[(i + 1)..].Trim() });
        }
        var type = headers.FirstOrDefault(h => h.Str("name").Equals("Content-Type", StringComparison.OrdinalIgnoreCase))?.Str("value")?.Split(';')[0];
        return new JsonObject { ["mimeType"] = type ?? "text/plain", ["headers"] = headers };
    }

    /// <summary>The batch endpoint: each application/http part is sent to this server in order and
    /// answered as one application/http part of a multipart/mixed response.</summary>
    static async Task<IResult> Batch(HttpContext c)
    {
        var boundary = MediaTypeHeaderValue.Parse(c.Request.ContentType).Parameters.First(p => p.Name == "boundary").Value.Trim('"');
        var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
        var self = $"{c.Request.Scheme}://{c.Request.Host}";
        var outer = "batch_" + Server.NewId();
        var sb = new StringBuilder();
        // No limit is put on the number of parts, while Gmail limits a batch to 100 calls. Each
        // answer part is labelled application/json whatever content type the inner response has.
        foreach (var part in text.Split("--" + boundary).Skip(1).Where(p => !p.StartsWith("--")))
        {
            var lines = part.Replace("\r\n", "\n").Split('\n');
            var i = 0;
            while (lines[i] == "") i++;
            string id = null;
            for (; lines[i] != ""; i++)
                if (lines[i].StartsWith("Content-ID:", StringComparison.OrdinalIgnoreCase)) id = lines[i][11..].Trim();
            while (lines[i] == "") i++;
            var request = lines[i++].Split(' ');
            var path = Uri.TryCreate(request[1], UriKind.Absolute, out var u) ? u.PathAndQuery : request[1];
            var msg = new HttpRequestMessage(new HttpMethod(request[0]), self + path);
            string contentType = null;
            for (; i < lines.Length && lines[i] != ""; i++)
            {
                var (name, value) = (lines[i][..lines[i].IndexOf(':')], lines[i][(lines[i].IndexOf(':') + 1)..].Trim());
                if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = value;
                else if (!name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) msg.Headers.TryAddWithoutValidation(name, value);
            }
            var content = string.Join("\n", lines.Skip(i + 1)).Trim();
            if (content != "") msg.Content = new StringContent(content, Encoding.UTF8, MediaTypeHeaderValue.Parse(contentType ?? "application/json"));
            if (msg.Headers.Authorization == null && c.Request.Headers.Authorization.ToString() is { Length: > 0 } auth)
                msg.Headers.TryAddWithoutValidation("Authorization", auth);
            using var resp = await Loop.SendAsync(msg);
            sb.Append($"--{outer}\r\nContent-Type: application/http\r\n");
            if (id != null) sb.Append($"Content-ID: <response-{id.Trim('<', '>')}>\r\n");
            sb.Append($"\r\nHTTP/1.1 {(int)resp.StatusCode} {resp.ReasonPhrase}\r\nContent-Type: application/json; charset=UTF-8\r\n\r\n");
            sb.Append(await resp.Content.ReadAsStringAsync()).Append("\r\n");
        }
        sb.Append($"--{outer}--\r\n");
        return Results.Text(sb.ToString(), $"multipart/mixed; boundary={outer}");
    }
}

// Stands in for Google's servers: Calendar v3 (calendarList, events with paging and sync tokens,
// recurring series with exception instances, watch channels). A change in a calendar with a live
// channel is pushed through the notification hub, as Google's push and the relay would.
using System.Text.Json.Nodes;

public static class GoogleCalendar
{
    const string P = "/calendar/v3/";

    public static void Map(WebApplication app)
    {
        app.MapGet(P + "users/me/calendarList", (HttpContext c) => Api.Run(c, a => Results.Json(new JsonObject
        {
            ["kind"] = "calendar#calendarList",
            ["items"] = new JsonArray(a.Calendars.Select(cal =>
            {
                var o = Server.Out(cal);
                o["kind"] = "calendar#calendarListEntry";
                o["defaultReminders"] ??= new JsonArray();
                return (JsonNode)o;
            }).ToArray()),
        })));

        app.MapGet(P + "calendars/{calId}/events", (HttpContext c, string calId) => Api.Run(c, a =>
        {
            var cal = Calendar(a, calId, false);
            calId = cal.Str("id");
            var q = c.Request.Query;
            // Without a sync token, filters such as timeMin, timeMax, q and singleEvents are not
            // applied. A recurring series comes back as its stored master and exception items,
            // never expanded into occurrences as Google does with singleEvents.
            var items = a.Events.Where(e => e.Str("calendarId") == calId).ToList();
            if (q["syncToken"].ToString() is { Length: > 0 } token)
            {
                // Google refuses a sync token together with these parameters.
                if (new[] { "iCalUID", "orderBy", "privateExtendedProperty", "q", "sharedExtendedProperty", "timeMin", "timeMax", "updatedMin" }.Any(q.ContainsKey))
                    throw new ApiError(400, "Sync token cannot be used with the given query parameters.", "invalid");
                var seq = Server.ParseSyncToken("cal", token, a);
                items = items.Where(e => (long)e["_seq"] > seq).ToList();
            }
            // Deleted single events are left out unless showDeleted; cancelled instances of a series stay.
            else if (!c.Request.Bool("showDeleted"))
                items = items.Where(e => e.Str("status") != "cancelled" || e["recurringEventId"] != null).ToList();
            // Only orderBy=updated changes the order. orderBy=startTime is ignored here, while
            // Google sorts by start time.
            if (q["orderBy"] == "updated") items = items.OrderBy(e => e.Str("updated")).ToList();
            var (page, next) = Server.Page(items, q["pageToken"], c.Request.Int("maxResults"), 250);
            var r = new JsonObject
            {
                ["kind"] = "calendar#events", ["summary"] = cal.Str("summary"), ["timeZone"] = cal.Str("timeZone"),
                ["accessRole"] = cal.Str("accessRole"), ["updated"] = Server.Now,
                ["defaultReminders"] = cal["defaultReminders"]?.DeepClone() ?? new JsonArray(),
                ["items"] = new JsonArray(page.Select(e => (JsonNode)Server.Out(e, "calendarId")).ToArray()),
            };
            if (next != null) r["nextPageToken"] = next;
            else r["nextSyncToken"] = Server.SyncToken("cal", a);
            return Results.Json(r);
        }));

        app.MapPost(P + "calendars/{calId}/events", (HttpContext c, string calId, JsonObject body) => Api.Run(c, a =>
            Results.Json(Server.Out(Store(a, Calendar(a, calId, true).Str("id"), body, true), "calendarId"))));

        // An occurrence of a series with no stored exception gives 404 here, while Google returns
        // that instance.
        app.MapGet(P + "calendars/{calId}/events/{id}", (HttpContext c, string calId, string id) => Api.Run(c, a =>
            Results.Json(Server.Out(Event(a, Calendar(a, calId, false).Str("id"), id), "calendarId"))));

        app.MapPut(P + "calendars/{calId}/events/{id}", (HttpContext c, string calId, string id, JsonObject body) => Api.Run(c, a =>
        {
            calId = Calendar(a, calId, true).Str("id");
            // An occurrence not yet stored as an exception becomes one.
            if (Find(a, calId, id) == null && body.Str("recurringEventId") != null)
            {
                body["id"] = id;
                return Results.Json(Server.Out(Store(a, calId, body, true), "calendarId"));
            }
            return Results.Json(Server.Out(Replace(a, Event(a, calId, id), body, true), "calendarId"));
        }));

        app.MapDelete(P + "calendars/{calId}/events/{id}", (HttpContext c, string calId, string id) => Api.Run(c, a =>
        {
            calId = Calendar(a, calId, true).Str("id");
            var e = Event(a, calId, id);
            if (e.Str("status") == "cancelled") throw new ApiError(410, "Resource has been deleted", "deleted");
            // Deleting a series cancels its exception instances too.
            foreach (var x in a.Events.Where(x => x == e || (x.Str("calendarId") == calId && x.Str("recurringEventId") == id)).ToList())
            {
                x["status"] = "cancelled";
                Changed(a, calId, x, true);
            }
            return Results.NoContent();
        }));

        app.MapPost(P + "calendars/{calId}/events/watch", (HttpContext c, string calId, JsonObject b) => Api.Run(c, a =>
        {
            calId = Calendar(a, calId, false).Str("id");
            // type and address are stored as given and not checked, whereas Google requires a
            // web_hook channel with an HTTPS address.
            var ch = new JsonObject
            {
                ["kind"] = "api#channel", ["id"] = b.Str("id") ?? Server.NewId(), ["resourceId"] = Server.NewId(),
                ["resourceUri"] = $"{Server.Base}{P}calendars/{Uri.EscapeDataString(calId)}/events?alt=json",
                ["token"] = b.Str("token"), ["expiration"] = b.Str("expiration") ?? (Server.NowMs + 7 * 86400000L).ToString(),
                ["type"] = b.Str("type"), ["address"] = b.Str("address"), ["calendarId"] = calId,
            };
            a.Channels.Add(ch);
            return Results.Json(Server.Out(ch, "type", "address", "calendarId"));
        }));

        app.MapPost(P + "channels/stop", (HttpContext c, JsonObject b) => Api.Run(c, a =>
        {
            var ch = a.Channels.FirstOrDefault(x => x.Str("id") == b.Str("id") && x.Str("resourceId") == b.Str("resourceId"))
                ?? throw new ApiError(404, $"Channel '{b.Str("id")}' not found for project", "notFound");
            a.Channels.Remove(ch);
            return Results.NoContent();
        }));
    }

    public static string Primary(Account a) =>
        a.Calendars.FirstOrDefault(c => c["primary"]?.ToString() == "true")?.Str("id") ?? a.Email;

    static JsonObject Calendar(Account a, string id, bool write)
    {
        if (id == "primary") id = Primary(a);
        var c = a.Calendars.FirstOrDefault(x => x.Str("id") == id) ?? throw new ApiError(404, "Not Found", "notFound");
        if (write && c.Str("accessRole") is not ("owner" or "writer"))
            throw new ApiError(403, "You need to have writer access to this calendar.", "requiredAccessLevel");
        return c;
    }

    static JsonObject Find(Account a, string calId, string id) =>
        a.Events.FirstOrDefault(e => e.Str("calendarId") == calId && e.Str("id") == id);

    static JsonObject Event(Account a, string calId, string id) => Find(a, calId, id) ?? throw new ApiError(404, "Not Found", "notFound");

    /// <summary>The occurrence key of an original start: "yyyyMMdd" for a date, the UTC instant otherwise.</summary>
    static string Instant(JsonNode t) =>
        t?.Str("date") is { } d ? d.Replace("-", "")
        : t?.Str("dateTime") is { } dt ? DateTimeOffset.Parse(dt).UtcDateTime.ToString("yyyyMMdd'T'HHmmss'Z'") : null;

    /// <summary>Inserts an event (seed or API). An instance (recurringEventId + originalStartTime)
    /// creates or overrides that occurrence of its series.</summary>
    public static JsonObject Store(Account a, string calId, JsonObject body, bool api)
    {
        var e = body.Obj();
        e["calendarId"] = calId;
        if (e.Str("recurringEventId") is { } mid)
        {
            var master = Event(a, calId, mid);
            var key = Instant(e["originalStartTime"]) ?? throw new ApiError(400, "Missing original start time.", "invalid");
            var old = a.Events.FirstOrDefault(x => x.Str("calendarId") == calId && x.Str("recurringEventId") == mid && Instant(x["originalStartTime"]) == key);
            if (old != null) return Replace(a, old, e, api);
            e["id"] ??= mid + "_" + key;
            e["iCalUID"] ??= master.Str("iCalUID");
        }
        if (e.Str("id") is { } id && Find(a, calId, id) != null) throw new ApiError(409, "The requested identifier already exists.", "duplicate");
        e["id"] ??= Server.NewId();
        e["iCalUID"] ??= e.Str("id") + "@google.com";
        e["created"] ??= Server.Now;
        Fill(a, calId, e);
        a.Events.Add(e);
        Changed(a, calId, e, api);
        return e;
    }

    /// <summary>Update: a full replace keeping the event's identity.</summary>
    static JsonObject Replace(Account a, JsonObject old, JsonObject body, bool api)
    {
        var e = body.Obj();
        e["id"] = old.Str("id");
        e["calendarId"] = old.Str("calendarId");
        foreach (var k in new[] { "iCalUID", "created", "recurringEventId", "originalStartTime" })
            if (e[k] == null && old[k] != null) e[k] = old[k].DeepClone();
        e["status"] ??= "confirmed";
        Fill(a, e.Str("calendarId"), e);
        a.Events[a.Events.IndexOf(old)] = e;
        Changed(a, e.Str("calendarId"), e, api);
        return e;
    }

    static void Fill(Account a, string calId, JsonObject e)
    {
        var primary = calId == Primary(a);
        e["kind"] = "calendar#event";
        e["status"] ??= "confirmed";
        e["sequence"] ??= 0;
        e["reminders"] ??= new JsonObject { ["useDefault"] = true };
        e["creator"] ??= new JsonObject { ["email"] = a.Email, ["self"] = true };
        e["organizer"] ??= new JsonObject
        {
            ["email"] = primary ? a.Email : calId, ["displayName"] = primary ? a.Name : a.Calendars.First(c => c.Str("id") == calId).Str("summary"), ["self"] = true,
        };
        foreach (var at in (e["attendees"] as JsonArray ?? []).OfType<JsonObject>())
            if (string.Equals(at.Str("email"), a.Email, StringComparison.OrdinalIgnoreCase)) at["self"] = true;
    }

    static void Changed(Account a, string calId, JsonObject e, bool api)
    {
        e["_seq"] = ++a.Seq;
        e["etag"] = $"\"{a.Seq}\"";
        if (api || e["updated"] == null) e["updated"] = Server.Now;
        if (api && a.Channels.Any(ch => ch.Str("calendarId") == calId && long.Parse(ch.Str("expiration")) > Server.NowMs))
            GmailHub.Push(a.Email, GmailHub.CalendarMethod, GmailHub.CalendarSetEntry);
    }
}

// Stands in for Google's servers: People v1 (connections with sync tokens, contacts, contact
// photos served from this server, contact groups and their members).
using System.Text.Json.Nodes;

/// <summary>
/// Keeps each account's contacts, contact groups and photo bytes in memory, and answers People
/// calls from them under the shared state lock. Each change raises the account's Seq, which builds
/// both the etags and the sync tokens. So a sync token here stays valid until the next seed, unlike
/// Google, whose sync tokens expire after seven days.
/// </summary>
public static class People
{
    const string MyContacts = "contactGroups/myContacts";
    /// <summary>A 1x1 PNG: the placeholder photo Google gives a contact without one.</summary>
    const string DefaultPhotoBytes = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

    public static void Map(WebApplication app)
    {
        app.MapGet("/v1/people/me/connections", (HttpContext c) => Api.Run(c, a =>
        {
            var q = c.Request.Query;
            var items = a.People.ToList();
            if (q["syncToken"].ToString() is { Length: > 0 } token)
            {
                var seq = Server.ParseSyncToken("ppl", token, a);
                items = items.Where(p => (long)p["_seq"] > seq).ToList();
            }
            else items = items.Where(p => !Deleted(p)).ToList();
            // Server.Page turns a pageSize of 0 into pages of one item, while Google treats 0 as
            // its default of 100. No upper bound of 1000 is enforced either.
            var (page, next) = Server.Page(items, q["pageToken"], c.Request.Int("pageSize"), 100);
            var r = new JsonObject
            {
                ["connections"] = new JsonArray(page.Select(p => (JsonNode)Masked(c.Request, p)).ToArray()),
                ["totalPeople"] = items.Count, ["totalItems"] = items.Count,
            };
            if (next != null) r["nextPageToken"] = next;
            else if (c.Request.Bool("requestSyncToken")) r["nextSyncToken"] = Server.SyncToken("ppl", a);
            return Results.Json(r);
        }));

        app.MapPost("/v1/people:createContact", (HttpContext c, JsonObject b) => Api.Run(c, a =>
        {
            b.Remove("resourceName");
            return Results.Json(Server.Out(Create(a, b, true)));
        }));

        app.MapGet("/v1/people/{rid}", (HttpContext c, string rid) => Api.Run(c, a => Results.Json(Masked(c.Request, Person(a, rid)))));

        app.MapMethods("/v1/people/{rid}", ["PATCH"], (HttpContext c, string rid, JsonObject b) => Api.Run(c, a =>
        {
            var p = Person(a, rid.Split(':')[0]);
            switch (rid.Split(':').ElementAtOrDefault(1))
            {
                case "updateContact":
                    var fields = c.Request.Query["updatePersonFields"].SelectMany(f => f.Split(',')).Select(f => f.Trim()).Where(f => f != "").ToList();
                    if (fields.Count == 0) throw new ApiError(400, "updatePersonFields mask is required. Please specify one or more valid paths.", "badRequest", "INVALID_ARGUMENT");
                    // Google needs the contact source read before, with its etag.
                    var source = (b["metadata"]?["sources"] as JsonArray ?? []).FirstOrDefault()
                        ?? throw new ApiError(400, "Request must set person.metadata.sources.", "badRequest", "INVALID_ARGUMENT");
                    if (source.Str("etag") != p.Str("etag"))
                        throw new ApiError(400, "Request person.etag is different than the current person.etag. Clear local cache and get the latest person.", "failedPrecondition", "FAILED_PRECONDITION");
                    foreach (var f in fields)
                        if (b[f] != null) p[f] = b[f].DeepClone(); else p.Remove(f);
                    Fill(p);
                    Changed(a, p, true);
                    return Results.Json(Server.Out(p));
                // This case and deleteContactPhoto always answer with the person. Google returns
                // the person only when the request sets personFields.
                case "updateContactPhoto":
                    SetPhoto(a, p, b.Str("photoBytes"));
                    Changed(a, p, true);
                    return Results.Json(new JsonObject { ["person"] = Server.Out(p) });
                default: throw new ApiError(404, "Not Found", "notFound");
            }
        }));

        app.MapDelete("/v1/people/{rid}", (HttpContext c, string rid) => Api.Run(c, a =>
        {
            var p = Person(a, rid.Split(':')[0]);
            switch (rid.Split(':').ElementAtOrDefault(1))
            {
                case "deleteContact":
                    p["metadata"]["deleted"] = true;
                    Changed(a, p, true);
                    return Results.Json(new JsonObject());
                case "deleteContactPhoto":
                    SetPhoto(a, p, null);
                    Changed(a, p, true);
                    return Results.Json(new JsonObject { ["person"] = Server.Out(p) });
                default: throw new ApiError(404, "Not Found", "notFound");
            }
        }));

        app.MapGet("/v1/contactGroups", (HttpContext c) => Api.Run(c, a =>
        {
            var (page, next) = Server.Page(a.ContactGroups, c.Request.Query["pageToken"], c.Request.Int("pageSize"), 30);
            var r = new JsonObject
            {
                ["contactGroups"] = new JsonArray(page.Select(g =>
                {
                    var o = Server.Out(g);
                    o["memberCount"] = a.People.Count(p => !Deleted(p) && Groups(p).Contains(g.Str("resourceName")));
                    return (JsonNode)o;
                }).ToArray()),
                ["totalItems"] = a.ContactGroups.Count,
            };
            if (next != null) r["nextPageToken"] = next;
            return Results.Json(r);
        }));

        app.MapPost("/v1/contactGroups", (HttpContext c, JsonObject b) => Api.Run(c, a =>
        {
            var name = b["contactGroup"].Str("name");
            if (string.IsNullOrWhiteSpace(name)) throw new ApiError(400, "Contact group name must not be empty.", "badRequest", "INVALID_ARGUMENT");
            if (a.ContactGroups.Any(g => g.Str("groupType") == "USER_CONTACT_GROUP" && g.Str("name") == name))
                throw new ApiError(409, "Contact group name already exists.", "alreadyExists", "ALREADY_EXISTS");
            var g = Group(new JsonObject { ["name"] = name });
            a.ContactGroups.Add(g);
            return Results.Json(Server.Out(g));
        }));

        app.MapGet("/_photos/{email}/{id}", (string email, string id) =>
        {
            lock (Server.Lock)
                return Server.Find(email)?.Photos.GetValueOrDefault(id) is { } b64 ? Results.Bytes(Convert.FromBase64String(b64), "image/jpeg") : Results.NotFound();
        });
        app.MapGet("/_photos/default", () => Results.Bytes(Convert.FromBase64String(DefaultPhotoBytes), "image/png"));
    }

    public static void SeedAccount(Account a)
    {
        if (!a.ContactGroups.Any(g => g.Str("resourceName") == MyContacts))
            a.ContactGroups.Insert(0, new JsonObject { ["resourceName"] = MyContacts, ["name"] = "myContacts", ["formattedName"] = "My Contacts", ["groupType"] = "SYSTEM_CONTACT_GROUP" });
        a.ContactGroups = a.ContactGroups.Select(Group).ToList();
        var people = a.People;
        a.People = new();
        foreach (var p in people) Create(a, p, false);
    }

    /// <summary>A read answers only the fields its mask names (personFields or requestMask.includeField,
    /// required) with resourceName and etag; a deleted contact keeps its metadata.</summary>
    static JsonObject Masked(HttpRequest r, JsonObject p)
    {
        var fields = r.Query["personFields"].Concat(r.Query["requestMask.includeField"]).SelectMany(f => f.Split(',')).Select(f => f.Trim().Replace("person.", "")).ToList();
        if (fields.Count == 0) throw new ApiError(400, "personFields mask is required. Please specify one or more valid paths.", "badRequest", "INVALID_ARGUMENT");
        var o = Server.Out(p);
        foreach (var k in o.Select(x => x.Key).Where(k => k is not ("resourceName" or "etag") && !fields.Contains(k) && !(k == "metadata" && Deleted(p))).ToList()) o.Remove(k);
        return o;
    }

    static bool Deleted(JsonObject p) => p["metadata"]?["deleted"]?.ToString() == "true";
    static IEnumerable<string> Groups(JsonObject p) =>
        (p["memberships"] as JsonArray ?? []).Select(m => m?["contactGroupMembership"]?.Str("contactGroupResourceName"));
    static JsonObject Membership(string rn) => new()
    {
        ["contactGroupMembership"] = new JsonObject { ["contactGroupId"] = rn.Split('/')[^1], ["contactGroupResourceName"] = rn },
    };

    static JsonObject Person(Account a, string id) =>
        a.People.FirstOrDefault(p => p.Str("resourceName") == "people/" + id && !Deleted(p)) ?? throw new ApiError(404, "Requested entity was not found.", "notFound", "NOT_FOUND");

    static JsonObject Group(JsonObject g)
    {
        g = g.Obj();
        g["resourceName"] ??= "contactGroups/" + Server.NewId()[..12];
        g["groupType"] ??= "USER_CONTACT_GROUP";
        g["formattedName"] ??= g.Str("name");
        g["etag"] = "%" + Server.NewId()[..12];
        return g;
    }

    /// <summary>Creates a contact (seed or API); a seeded one may carry "photoBytes" (base64).</summary>
    static JsonObject Create(Account a, JsonObject body, bool api)
    {
        var p = body.Obj();
        p["resourceName"] ??= "people/c" + Random.Shared.NextInt64(1L << 60);
        if (a.People.Any(x => x.Str("resourceName") == p.Str("resourceName"))) throw new ApiError(409, "Contact already exists.", "alreadyExists", "ALREADY_EXISTS");
        var photo = p.Str("photoBytes");
        p.Remove("photoBytes");
        p["memberships"] ??= new JsonArray();
        if (!Groups(p).Contains(MyContacts)) ((JsonArray)p["memberships"]).Add(Membership(MyContacts));
        Fill(p);
        a.People.Add(p);
        if (photo != null || p["photos"] == null) SetPhoto(a, p, photo);
        Changed(a, p, api);
        return p;
    }

    /// <summary>What Google computes: display names, both membership ids.</summary>
    static void Fill(JsonObject p)
    {
        foreach (var n in (p["names"] as JsonArray ?? []).OfType<JsonObject>())
            if (string.Join(" ", new[] { "givenName", "middleName", "familyName" }.Select(k => n.Str(k)).Where(v => !string.IsNullOrEmpty(v))) is { Length: > 0 } dn)
                n["displayName"] = dn;
        foreach (var m in (p["memberships"] as JsonArray ?? []).Select(m => m?["contactGroupMembership"]).OfType<JsonObject>())
        {
            m["contactGroupResourceName"] ??= "contactGroups/" + m.Str("contactGroupId");
            m["contactGroupId"] ??= m.Str("contactGroupResourceName").Split('/')[^1];
        }
    }

    /// <summary>Sets the contact's photo (base64 bytes) or, with null, puts back the default placeholder.</summary>
    static void SetPhoto(Account a, JsonObject p, string b64)
    {
        if (p["photos"]?[0]?.Str("url") is { } oldUrl) a.Photos.Remove(oldUrl.Split('/')[^1]);
        var id = b64 == null ? null : Server.NewId()[..12];
        if (b64 != null)
        {
            try { Convert.FromBase64String(b64); }
            catch (FormatException) { throw new ApiError(400, "Invalid photo bytes.", "badRequest", "INVALID_ARGUMENT"); }
            a.Photos[id] = b64;
        }
        var photo = new JsonObject
        {
            ["metadata"] = new JsonObject { ["primary"] = true, ["source"] = new JsonObject { ["type"] = b64 == null ? "PROFILE" : "CONTACT", ["id"] = p.Str("resourceName").Split('/')[^1] } },
            ["url"] = b64 == null ? $"{Server.Base}/_photos/default" : $"{Server.Base}/_photos/{Uri.EscapeDataString(a.Email)}/{id}",
        };
        if (b64 == null) photo["default"] = true;
        p["photos"] = new JsonArray(photo);
    }

    /// <summary>A change: new etag, update time and sync sequence.</summary>
    static void Changed(Account a, JsonObject p, bool api)
    {
        p["_seq"] = ++a.Seq;
        var etag = $"%{Server.Gen}x{a.Seq}";
        p["etag"] = etag;
        var meta = p["metadata"] as JsonObject ?? new JsonObject();
        p["metadata"] = meta;
        var time = !api && meta["sources"]?[0]?.Str("updateTime") is { } t ? t : Server.Now;
        meta["sources"] = new JsonArray(new JsonObject { ["type"] = "CONTACT", ["id"] = p.Str("resourceName").Split('/')[^1], ["etag"] = etag, ["updateTime"] = time });
        meta["objectType"] = "PERSON";
    }
}

/*
 * Integration tests that drive the API over HTTP through a shared fixture's client and helpers.
 * They cover feature-flag editing and evaluation, device sync with paging and conflict resolution,
 * provisioning-code lookup and admin edits, and a few served endpoints. Each test seeds its own
 * data, either by POST requests or by raw SQL inserts into SyncChanges through the fixture, and
 * then asserts on status codes and JSON bodies. Flag keys carry a per-test prefix so the tests do
 * not collide on them.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace SchoolApi.Tests;

/// <summary>
/// The collection attribute makes every test in "api" share one ApiFixture instance and run one
/// after another, so data written by one test stays visible to later ones.
/// </summary>
[Collection("api")]
public class PlatformTests(ApiFixture api)
{
    private HttpClient Client => api.Client;

    /// <summary>
    /// Builds an anonymous payload whose property names match the flag JSON. The defaults give an
    /// enabled flag with no role or school restriction and a rollout of "100". Rollout is sent as a
    /// string, so values such as "-1" and "0" go through as written.
    /// </summary>
    private static object Flag(string key, bool enabled = true, string? roles = null, string? schools = null,
        DateTime? start = null, DateTime? end = null, string rollout = "100") => new
    {
        featureKey = key, featureName = key + " name", isEnabled = enabled, enabledForRole = roles,
        enabledForSchool = schools, startDate = start, endDate = end, rolloutPercentage = rollout
    };

    /// <summary>
    /// Calls the check endpoint and returns only its isEnabled field. The query can carry userRole
    /// or schoolId, and an empty query checks with neither.
    /// </summary>
    private async Task<bool> Check(string key, string query = "")
    {
        var result = await api.GetJson<JsonElement>($"/api/FeatureFlags/{key}/check{query}");
        return result.GetProperty("isEnabled").GetBoolean();
    }

    [Fact]
    public async Task Feature_flags_are_created_listed_edited_and_toggled()
    {
        // The second flag is created disabled, so the later edit and toggle start from different
        // states.
        var created = await Client.PostAsJsonAsync("/api/FeatureFlags", Flag("ff.marks"));
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        Assert.Equal(HttpStatusCode.Created, (await Client.PostAsJsonAsync("/api/FeatureFlags", Flag("ff.fees", false))).StatusCode);

        var all = await api.GetJson<JsonElement>("/api/FeatureFlags");
        var keys = all.EnumerateArray().Select(f => f.GetProperty("featureKey").GetString()).ToList();
        Assert.Contains("ff.marks", keys);
        Assert.Contains("ff.fees", keys);

        // PUT sends a whole flag that enables ff.fees and restricts it to the Bursar role. The GET
        // that follows confirms both fields were stored.
        var edited = await Client.PutAsJsonAsync("/api/FeatureFlags/ff.fees", Flag("ff.fees", true, roles: "Bursar"));
        Assert.Equal(HttpStatusCode.OK, edited.StatusCode);
        var fees = await api.GetJson<JsonElement>("/api/FeatureFlags/ff.fees");
        Assert.Equal("Bursar", fees.GetProperty("enabledForRole").GetString());
        Assert.True(fees.GetProperty("isEnabled").GetBoolean());

        // The toggle body carries the target state false rather than asking for a flip, and the
        // check endpoint then reports the flag off.
        var toggled = await Client.PatchAsJsonAsync("/api/FeatureFlags/ff.marks/toggle", false);
        Assert.Equal(HttpStatusCode.OK, toggled.StatusCode);
        Assert.False(await Check("ff.marks"));

        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("/api/FeatureFlags/ff.unknown")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.PatchAsJsonAsync("/api/FeatureFlags/ff.unknown/toggle", true)).StatusCode);
    }

    [Fact]
    public async Task Feature_flag_evaluation_follows_window_roles_schools_and_rollout()
    {
        // now is read once, so the future and past windows sit a full day on either side of
        // evaluation time.
        var now = DateTime.UtcNow;
        var flags = new[]
        {
            Flag("ev.open"),
            Flag("ev.future", start: now.AddDays(1)),
            Flag("ev.past", end: now.AddDays(-1)),
            Flag("ev.roles", roles: "Admin, Teacher"),
            Flag("ev.schools", schools: "1, 7"),
            Flag("ev.nobody", rollout: "-1"),
            Flag("ev.zero", rollout: "0"),
        };
        foreach (var flag in flags)
            Assert.Equal(HttpStatusCode.Created, (await Client.PostAsJsonAsync("/api/FeatureFlags", flag)).StatusCode);

        Assert.True(await Check("ev.open"));
        Assert.False(await Check("ev.future"));
        Assert.False(await Check("ev.past"));
        // Role matching ignores case and the space after the comma in "Admin, Teacher". With no
        // userRole given (next checks), the role list does not exclude the flag.
        Assert.True(await Check("ev.roles", "?userRole=teacher"));
        Assert.False(await Check("ev.roles", "?userRole=Parent"));
        Assert.True(await Check("ev.roles"));
        // School IDs are matched against the list "1, 7": 7 passes and 2 fails.
        Assert.True(await Check("ev.schools", "?schoolId=7"));
        Assert.False(await Check("ev.schools", "?schoolId=2"));
        Assert.False(await Check("ev.nobody"));
        // Rollout 0 is checked 300 times so that any random bucketing would very likely show a
        // true at least once. Every call must return false.
        for (var i = 0; i < 300; i++)
            Assert.False(await Check("ev.zero"));
        // A key that was never created reports false instead of an error status.
        Assert.False(await Check("ev.missing"));

        // The per-user map evaluates the flags for a Parent at school 7. ev.roles is excluded by
        // role, while ev.schools passes on the school.
        var forUser = await api.GetJson<Dictionary<string, bool>>("/api/FeatureFlags/user/features?userRole=Parent&schoolId=7");
        Assert.True(forUser["ev.open"]);
        Assert.False(forUser["ev.roles"]);
        Assert.True(forUser["ev.schools"]);
    }

    /// <summary>
    /// Registers a device and requires 200. Registering an existing device ID again also succeeds.
    /// </summary>
    private async Task Register(string device) =>
        Assert.Equal(HttpStatusCode.OK, (await Client.PostAsJsonAsync("/api/Sync/register",
            new { deviceId = device, clientName = "Office " + device, deviceType = "Desktop", appVersion = "1.0" })).StatusCode);

    /// <summary>
    /// Inserts a change row with SQL, bypassing the API, so the sync endpoints have server-side
    /// changes to return. ChangeType is fixed to UPDATE, and NewValues is a minimal JSON object
    /// holding the ID. The doubled braces in the interpolated string produce literal braces.
    /// </summary>
    private Task AddChange(string type, int id, string status, DateTime at) => api.ExecuteSql(
        "INSERT INTO SyncChanges (EntityType, EntityId, ChangeType, ChangedAt, SyncStatus, NewValues) VALUES (@t, @id, 'UPDATE', @at, @s, @v)",
        ("@t", type), ("@id", id), ("@at", at), ("@s", status), ("@v", $"{{\"id\":{id}}}"));

    [Fact]
    public async Task Sync_registers_clients_pushes_operations_and_pages_server_changes()
    {
        await Register("dev-a");
        await Register("dev-b");
        var registered = await (await Client.PostAsJsonAsync("/api/Sync/register",
            new { deviceId = "dev-a", clientName = "Office A", deviceType = "Desktop", appVersion = "1.1" })).Content.ReadFromJsonAsync<JsonElement>();
        // The repeat registration of dev-a must still hand back a non-empty authToken.
        Assert.False(string.IsNullOrEmpty(registered.GetProperty("authToken").GetString()));

        // The two pending changes are one minute apart, which gives a fixed order for paging.
        var t0 = new DateTime(2026, 1, 5, 8, 0, 0);
        await AddChange("SyncPageTest", 1, "PENDING", t0);
        await AddChange("SyncPageTest", 2, "PENDING", t0.AddMinutes(1));

        // batchSize 1 limits each response to one change. The two pending operations check that
        // each gets a successful result echoing its entityId as serverEntityId, for both UPDATE
        // and CREATE.
        var request = new
        {
            deviceId = "dev-a", batchSize = 1,
            pendingOperations = new[]
            {
                new { clientTransactionId = "tx-1", entityType = "AttStudentAttendance", entityId = 5, operationType = "UPDATE", entityData = "{\"attendanceId\":5}", clientTimestamp = t0 },
                new { clientTransactionId = "tx-2", entityType = "Other", entityId = 9, operationType = "CREATE", entityData = "{}", clientTimestamp = t0 },
            }
        };
        var first = await (await Client.PostAsJsonAsync("/api/Sync/sync", request)).Content.ReadFromJsonAsync<JsonElement>();
        var results = first.GetProperty("operationResults").EnumerateArray().ToList();
        Assert.Equal(new[] { 5, 9 }, results.Select(r => r.GetProperty("serverEntityId").GetInt32()));
        Assert.All(results, r => Assert.True(r.GetProperty("success").GetBoolean()));
        // The first page holds the earlier change, entity 1, and hasMore reports that more remain.
        Assert.Equal(1, first.GetProperty("changes")[0].GetProperty("entityId").GetInt32());
        Assert.True(first.GetProperty("hasMore").GetBoolean());

        // A second call with no pending operations returns entity 2, so progress from the first
        // call carries over.
        var second = await (await Client.PostAsJsonAsync("/api/Sync/sync", new { deviceId = "dev-a", batchSize = 1 })).Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(2, second.GetProperty("changes")[0].GetProperty("entityId").GetInt32());

        var unknown = await Client.PostAsJsonAsync("/api/Sync/sync", new { deviceId = "dev-unregistered" });
        Assert.Equal(HttpStatusCode.Unauthorized, unknown.StatusCode);
    }

    [Fact]
    public async Task Change_feed_catalogue_and_conflict_resolution()
    {
        // One PENDING row and one CONFLICT row show that the feed returns both statuses, filtered
        // by entity type.
        var at = new DateTime(2026, 2, 1, 9, 0, 0);
        await AddChange("FinPayment", 41, "PENDING", at);
        await AddChange("FinInvoice", 42, "CONFLICT", at.AddMinutes(1));

        // since is one second before the first change, so both rows fall after it.
        var feed = await (await Client.PostAsJsonAsync("/api/Sync/changes",
            new { deviceId = "dev-feed", since = at.AddSeconds(-1), entityTypes = new[] { "FinPayment", "FinInvoice" } })).Content.ReadFromJsonAsync<JsonElement>();
        var changes = feed.GetProperty("changes").EnumerateArray().ToList();
        Assert.Equal(new[] { 41, 42 }, changes.Select(c => c.GetProperty("entityId").GetInt32()));

        var entities = await api.GetJson<JsonElement>("/api/Sync/entities");
        var invoice = entities.GetProperty("entities").EnumerateArray().Single(e => e.GetProperty("entityType").GetString() == "FinInvoice");
        // The catalogue's lastModified for FinInvoice equals the ChangedAt of its only row.
        Assert.Equal(at.AddMinutes(1), invoice.GetProperty("lastModified").GetDateTime());

        // The changeId of the CONFLICT row is taken from the feed. Resolving it returns 200 and a
        // second attempt returns 404.
        var conflictId = changes[1].GetProperty("changeId").GetInt32();
        var resolve = new { changeId = conflictId, resolution = "SERVER_WINS" };
        Assert.Equal(HttpStatusCode.OK, (await Client.PostAsJsonAsync("/api/Sync/conflict/resolve", resolve)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.PostAsJsonAsync("/api/Sync/conflict/resolve", resolve)).StatusCode);
    }

    [Fact]
    public async Task Provisioning_resolves_codes_and_admin_edits_them()
    {
        // Codes are trimmed and matched without regard to case: " local " resolves, and so does
        // BRANCH2 for the code stored as Branch2. An empty code gives 400 and an unknown one 404.
        var resolved = await (await Client.PostAsJsonAsync("/api/provisioning/resolve", new { code = " local " })).Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("http://127.0.0.1:5000", resolved.GetProperty("baseUrl").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsJsonAsync("/api/provisioning/resolve", new { code = "" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.PostAsJsonAsync("/api/provisioning/resolve", new { code = "nope" })).StatusCode);

        // Listing codes without the admin header is refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Client.GetAsync("/api/provisioning/codes")).StatusCode);

        // An upsert sent with the fixture's admin token returns the full code map. The existing
        // code appears under the key LOCAL, and the new one appears under Branch2 as sent.
        using var upsert = new HttpRequestMessage(HttpMethod.Post, "/api/provisioning/codes") { Content = JsonContent.Create(new { code = "Branch2", baseUrl = "http://127.0.0.1:5002" }) };
        upsert.Headers.Add("X-Admin-Token", ApiFixture.AdminToken);
        var codes = await (await Client.SendAsync(upsert)).Content.ReadFromJsonAsync<Dictionary<string, string>>();
        Assert.Equal("http://127.0.0.1:5002", codes!["Branch2"]);
        Assert.True(codes.ContainsKey("LOCAL"));

        var found = await (await Client.PostAsJsonAsync("/api/provisioning/resolve", new { code = "BRANCH2" })).Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("http://127.0.0.1:5002", found.GetProperty("baseUrl").GetString());

        using var delete = new HttpRequestMessage(HttpMethod.Delete, "/api/provisioning/codes/Branch2");
        delete.Headers.Add("X-Admin-Token", ApiFixture.AdminToken);
        // Delete also returns the remaining map, which must no longer contain Branch2.
        var left = await (await Client.SendAsync(delete)).Content.ReadFromJsonAsync<Dictionary<string, string>>();
        Assert.False(left!.ContainsKey("Branch2"));
    }

    [Fact]
    public async Task Update_manifest_sync_health_and_photos_are_served()
    {
        var latest = await api.GetJson<JsonElement>("/api/update/latest");
        Assert.False(string.IsNullOrEmpty(latest.GetProperty("latestVersion").GetString()));
        Assert.Equal(HttpStatusCode.OK, (await Client.GetAsync("/api/Sync/health")).StatusCode);

        // The bytes are written straight into the fixture's photo folder and fetched back through
        // /photos, which must return them unchanged.
        var bytes = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 };
        await File.WriteAllBytesAsync(Path.Combine(api.PhotoFolder, "S0001.jpg"), bytes);
        Assert.Equal(bytes, await Client.GetByteArrayAsync("/photos/S0001.jpg"));
    }
}

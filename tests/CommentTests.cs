/*
 * Integration tests that drive the school API over HTTP through a shared fixture, and check
 * comment descriptors with their mark-ranged texts, comment types, report comments, term dates,
 * report-card headers and the report-card cache. Small helpers wrap the fixture's Send and GetJson
 * calls, unwrap the "data" or "result" envelope, and create descriptors and texts, so each test
 * reads as a sequence of requests and the answers it expects. Cache tests first build a class with
 * AssessmentTests helpers, then trigger a refresh and check the outcome through the cache
 * endpoints or by querying the cache table directly. Global rows a test adds, such as grade bands,
 * are removed again in a finally block.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace SchoolApi.Tests;

/// <summary>
/// Comment and report jobs C1-C15: comment descriptors and texts, comment types, the comment
/// for a mark, copies, mark-range validation, report comments, term dates, report-card headers and
/// the report-card cache.
/// Each test uses its own academic years and classes, because the database is shared.
/// </summary>
[Collection("api")]
public class CommentTests(ApiFixture api)
{
    /// <summary>
    /// Passes straight through to the fixture, with 200 OK as the default expected status, so
    /// callers only name a status when they expect something else.
    /// </summary>
    private Task<JsonElement> Send(HttpMethod method, string url, object? body = null, HttpStatusCode expected = HttpStatusCode.OK) =>
        api.Send(method, url, body, expected);

    /// <summary>
    /// Reads a GET response and returns only its "data" member, which is where the comment
    /// endpoints put their payload.
    /// </summary>
    private async Task<JsonElement> Data(string url) => (await api.GetJson<JsonElement>(url)).GetProperty("data");

    /// <summary>
    /// Creates an active descriptor and returns its new id, read from the "data" member of the 201
    /// Created response; the comment type defaults to Conduct, which is the type ByMark looks up.
    /// </summary>
    private async Task<int> Descriptor(int year, string term, string cls, string type = "Conduct") =>
        (await Send(HttpMethod.Post, "/api/Comment", new { academicYear = year, term, @class = cls, commentType = type, isActive = true },
            HttpStatusCode.Created)).GetProperty("data").GetInt32();

    /// <summary>
    /// Adds one mark range with its text under a descriptor and returns the new text id; min and
    /// max are sent as given, so the API's own range checks decide whether the call succeeds.
    /// </summary>
    private async Task<int> Text(int descriptorId, decimal min, decimal max, string text, bool active = true) =>
        (await Send(HttpMethod.Post, "/api/Comment/texts", new { commentDescriptorId = descriptorId, minMark = min, maxMark = max, commentText = text, isActive = active },
            HttpStatusCode.Created)).GetProperty("data").GetInt32();

    /// <summary>
    /// Looks up the text for a mark, always for the Conduct type; tests pass NotFound as the
    /// expected status when no active text should match.
    /// </summary>
    private Task<JsonElement> ByMark(int year, string term, string cls, decimal mark, HttpStatusCode expected = HttpStatusCode.OK) =>
        Send(HttpMethod.Post, "/api/Comment/get-by-mark", new { academicYear = year, term, @class = cls, commentType = "Conduct", mark }, expected);

    /// <summary>
    /// The null-forgiving operator assumes the property holds a JSON string; a missing property
    /// throws from GetProperty instead.
    /// </summary>
    private static string Str(JsonElement element, string property) => element.GetProperty(property).GetString()!;

    /// <summary>
    /// Keeps the array order returned by the API, so tests that compare these lists also check the
    /// order of the texts.
    /// </summary>
    private static List<string> Texts(JsonElement texts) => texts.EnumerateArray().Select(t => Str(t, "commentText")).ToList();

    /// <summary>
    /// Base route of the cache endpoints, shared by Refresh, CachedStudents and the cache tests.
    /// </summary>
    private const string Cache = "/api/ReportCache";

    /// <summary>
    /// Class <paramref name="cls"/> of year/term T1 taking <paramref name="subject"/> (two papers, see
    /// AssessmentTests.Build): students cls-01 and cls-02 in stream North, category Day, cls-03 in stream
    /// South, category Boarder. cls-01 has paper 1 marks A1 3, A2 2, EOT 70 and paper 2 EXAM 45; cls-02
    /// paper 2 EXAM 20; cls-03 none.
    /// </summary>
    private async Task CacheClass(string year, string cls, string subject)
    {
        // Reuses the assessment tests' setup helpers against the same fixture, so the class,
        // subject and marks are built the same way in both test classes.
        var assessment = new AssessmentTests(api);
        var setup = await assessment.Build(year, "T1", cls, subject);
        // The third student is added directly with its own stream and category instead of through
        // Enrol, which gives the class two streams (North and South) and two categories for the
        // filter tests.
        await Send(HttpMethod.Post, "/api/Master/bulk-insert", new[] { new { studentNumber = cls + "-03", firstName = "Sam", lastName = "South" } });
        await Send(HttpMethod.Post, "/api/Basic/add-students-to-term", new
        {
            academicYear = year, term = "T1", students = new[] { new { studentNumber = cls + "-03", @class = cls, stream = "South", category = "Boarder" } }
        });
        // Enrol returns a map from student number to id, and the marks below are keyed by these
        // ids.
        var ids = await assessment.Enrol(year, "T1", cls, cls + "-01", cls + "-02");
        await assessment.ConfigureClass(year, "T1", cls, (subject, true, null));
        int first = ids[cls + "-01"], second = ids[cls + "-02"];
        // Only the first two students get marks, so the cache must still hold rows for cls-03,
        // whose marks are all empty.
        await assessment.Marks((first, setup.C["A1"], 3), (first, setup.C["A2"], 2), (first, setup.C["EOT"], 70), (first, setup.C["EXAM"], 45),
            (second, setup.C["EXAM"], 20));
    }

    /// <summary>
    /// Cache endpoints wrap their outcome in "result" rather than "data"; the caller reads status
    /// and rowsAffected from it.
    /// </summary>
    private async Task<JsonElement> Refresh(string route, object body) =>
        (await Send(HttpMethod.Post, $"{Cache}/{route}", body)).GetProperty("result");

    /// <summary>
    /// The query parameter is named class_, not class, and stream is appended only when given, so a
    /// null stream counts the whole class.
    /// </summary>
    private async Task<int> CachedStudents(string year, string cls, string? stream = null) =>
        (await api.GetJson<JsonElement>($"{Cache}/student-count?academicYear={year}&term=T1&class_={cls}{(stream == null ? "" : "&stream=" + stream)}"))
            .GetProperty("count").GetInt32();

    /// <summary>The class's cache rows as text, read straight from the table (no endpoint reads its marks).</summary>
    private async Task<List<string>> CacheRows(string year, string cls)
    {
        // Reads the table directly because the tests need the per-paper marks, which the cache
        // endpoints do not return.
        await using var connection = new Microsoft.Data.SqlClient.SqlConnection(api.ConnectionString);
        await connection.OpenAsync();
        await using var command = new Microsoft.Data.SqlClient.SqlCommand(
            "SELECT StudentNumber, Stream, Category, SubjectCode, PaperOrder, A1, A2, CW, EOT_Mark, Total_Score, Grade, SubjectTotal, SubjectGrade, Points " +
            "FROM dbo.ReportCardCache WHERE AcademicYear = @Year AND Term = 'T1' AND Class = @Class ORDER BY StudentNumber, PaperOrder", connection);
        // Year and class are bound as parameters; the term is fixed to T1 in the SQL because every
        // cached class here is built for T1.
        command.Parameters.AddWithValue("@Year", year);
        command.Parameters.AddWithValue("@Class", cls);
        var rows = new List<string>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
            rows.Add(string.Join(" ", Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? "-" : Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
        return rows;
    }

    // ---------------- C1-C15: one test per job ----------------

    [Fact]
    public async Task C1_comment_descriptors_are_created_listed_edited_and_deleted()
    {
        var first = await Descriptor(2201, "T1", "C1A");
        var second = await Descriptor(2201, "T2", "C1B", "Academic");
        // Filtering by year and term returns only the T1 descriptor, even though both belong to
        // year 2201.
        Assert.Equal([first], (await Data("/api/Comment?academicYear=2201&term=T1")).EnumerateArray().Select(d => d.GetProperty("commentDescriptorId").GetInt32()));
        // The filter value "academic" is lowercase yet matches the descriptor stored as
        // "Academic", so the test expects comment-type filtering to ignore case.
        Assert.Equal([second], (await Data("/api/Comment?academicYear=2201&term=T2&commentType=academic")).EnumerateArray().Select(d => d.GetProperty("commentDescriptorId").GetInt32()));
        // Order() sorts the ids before the comparison, so this check does not depend on the order
        // the API lists them in.
        Assert.Equal([first, second], (await Data("/api/Comment?academicYear=2201")).EnumerateArray().Select(d => d.GetProperty("commentDescriptorId").GetInt32()).Order());

        await Send(HttpMethod.Put, $"/api/Comment/{second}", new { commentDescriptorId = second, academicYear = 2201, term = "T3", @class = "C1C", commentType = "Academic", isActive = true });
        var edited = await Data($"/api/Comment/{second}");
        Assert.Equal(["T3", "C1C"], new[] { "term", "class" }.Select(p => Str(edited, p)));
        // The body carries the first descriptor's id while the route names the second, and the
        // test expects BadRequest when they differ.
        await Send(HttpMethod.Put, $"/api/Comment/{second}", new { commentDescriptorId = first, academicYear = 2201, term = "T1", @class = "C1A", commentType = "Conduct" },
            HttpStatusCode.BadRequest);

        // A delete without a query flag is soft: the exists check reports false, yet a GET still
        // returns the row with isActive false.
        await Send(HttpMethod.Delete, $"/api/Comment/{first}");
        Assert.False((await Data($"/api/Comment/{first}/exists")).GetBoolean());
        Assert.False((await Data($"/api/Comment/{first}")).GetProperty("isActive").GetBoolean());
        // softDelete=false removes the row, after which both GET and a second delete answer
        // NotFound.
        await Send(HttpMethod.Delete, $"/api/Comment/{first}?softDelete=false");
        await Send(HttpMethod.Get, $"/api/Comment/{first}", expected: HttpStatusCode.NotFound);
        await Send(HttpMethod.Delete, $"/api/Comment/{first}", expected: HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task C2_comment_texts_are_added_read_edited_and_deleted()
    {
        var descriptor = await Descriptor(2202, "T1", "C2A");
        var low = await Text(descriptor, 0, 49.99m, "Keep trying");
        var high = await Text(descriptor, 50, 100, "Good work");
        // The texts come back in the order they were added, which here is also rising mark order,
        // whether read from the texts route or embedded in the descriptor.
        Assert.Equal(["Keep trying", "Good work"], Texts(await Data($"/api/Comment/{descriptor}/texts")));
        Assert.Equal(["Keep trying", "Good work"], Texts((await Data($"/api/Comment/{descriptor}")).GetProperty("texts")));

        // The update raises the high range's minimum from 50 to 60, which leaves marks 50 to 59.99
        // without a text; the update still succeeds.
        await Send(HttpMethod.Put, $"/api/Comment/texts/{high}", new { commentTextId = high, commentDescriptorId = descriptor, minMark = 60, maxMark = 100, commentText = "Very good", isActive = true });
        var edited = await Data($"/api/Comment/texts/{high}");
        Assert.Equal("Very good", Str(edited, "commentText"));
        Assert.Equal(60m, edited.GetProperty("minMark").GetDecimal());

        // A range whose minimum equals its maximum (70 to 70) is rejected with BadRequest, so the
        // minimum has to be strictly below the maximum.
        var bad = await Send(HttpMethod.Post, "/api/Comment/texts", new { commentDescriptorId = descriptor, minMark = 70, maxMark = 70, commentText = "Flat" }, HttpStatusCode.BadRequest);
        Assert.Equal("Minimum mark must be less than maximum mark", Str(bad, "message"));

        // Soft-deleting the low text hides it from exists and from the descriptor's text list,
        // while the high text stays.
        await Send(HttpMethod.Delete, $"/api/Comment/texts/{low}");
        Assert.False((await Data($"/api/Comment/texts/{low}/exists")).GetBoolean());
        Assert.True((await Data($"/api/Comment/texts/{high}/exists")).GetBoolean());
        // A hard delete of a text that is already soft-deleted still succeeds, and then GET
        // answers NotFound.
        await Send(HttpMethod.Delete, $"/api/Comment/texts/{low}?softDelete=false");
        await Send(HttpMethod.Get, $"/api/Comment/texts/{low}", expected: HttpStatusCode.NotFound);
        Assert.Equal(["Very good"], Texts(await Data($"/api/Comment/{descriptor}/texts")));
    }

    [Fact]
    public async Task C3_comment_types_are_added_renamed_and_deleted_unless_still_used()
    {
        var created = await Send(HttpMethod.Post, "/api/Comment/types", new { commentType = "C3 Head", isActive = true }, HttpStatusCode.Created);
        var id = created.GetProperty("data").GetInt32();
        Assert.Contains("C3 Head", (await Data("/api/Comment/types")).EnumerateArray().Select(t => Str(t, "commentType")));

        // The rename also sets isActive to false, and the descriptor below can still be created
        // with the inactive type.
        await Send(HttpMethod.Put, $"/api/Comment/types/{id}", new { commentTypeId = id, commentType = "C3 Class", isActive = false });
        var renamed = await Data($"/api/Comment/types/{id}");
        Assert.Equal("C3 Class", Str(renamed, "commentType"));
        Assert.False(renamed.GetProperty("isActive").GetBoolean());

        // Using the type in a descriptor blocks its plain deletion: the delete answers NotFound
        // and the following GET shows the type is still there.
        await Descriptor(2203, "T1", "C3A", "C3 Class");
        await Send(HttpMethod.Delete, $"/api/Comment/types/{id}", expected: HttpStatusCode.NotFound);
        await Send(HttpMethod.Get, $"/api/Comment/types/{id}");
        // forceDelete=true removes the type even though a descriptor still uses it.
        await Send(HttpMethod.Delete, $"/api/Comment/types/{id}?forceDelete=true");
        await Send(HttpMethod.Get, $"/api/Comment/types/{id}", expected: HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task C4_the_comment_for_a_mark_is_the_text_whose_range_holds_it()
    {
        var descriptor = await Descriptor(2204, "T1", "C4A");
        await Text(descriptor, 0, 49.99m, "Weak");
        var good = await Text(descriptor, 50, 100, "Strong");
        // A second class in the same year and term has a range that also holds 72.5, so the lookup
        // must be scoped by class to return "Strong".
        await Text(await Descriptor(2204, "T1", "C4B"), 50, 100, "Other class");

        var comment = (await ByMark(2204, "T1", "C4A", 72.5m)).GetProperty("data");
        Assert.Equal(good, comment.GetProperty("commentTextId").GetInt32());
        Assert.Equal("Strong", Str(comment, "commentText"));
    }

    [Fact]
    public async Task C5_comment_texts_are_inserted_updated_and_deleted_in_bulk()
    {
        // Builds one bulk-insert body for year 2205, T1, class C5A, Conduct, with every text
        // active; called with no tuples it sends an empty comments list.
        object Bulk(params (decimal Min, decimal Max, string Text)[] texts) => new
        {
            academicYear = 2205, term = "T1", @class = "C5A", commentType = "Conduct",
            comments = texts.Select(t => new { minMark = t.Min, maxMark = t.Max, commentText = t.Text, isActive = true })
        };
        // No descriptor exists yet for this period, so the first call creates one and returns the
        // number of texts inserted, here 2.
        Assert.Equal(2, (await Send(HttpMethod.Post, "/api/Comment/bulk-insert", Bulk((0, 49.99m, "Weak"), (50, 79.99m, "Fair")))).GetProperty("data").GetInt32());
        // The second call adds to the same descriptor, which is why the lookup below finds a
        // single descriptor with all three texts.
        Assert.Equal(1, (await Send(HttpMethod.Post, "/api/Comment/bulk-insert", Bulk((80, 100, "Top")))).GetProperty("data").GetInt32());
        var descriptor = (await Data("/api/Comment?academicYear=2205&term=T1&class=C5A")).EnumerateArray().Single().GetProperty("commentDescriptorId").GetInt32();
        var texts = await Data($"/api/Comment/{descriptor}/texts");
        Assert.Equal(["Weak", "Fair", "Top"], Texts(texts));
        // 79.99 is the upper edge of the "Fair" range (50 to 79.99), so the lookup includes the
        // maximum.
        Assert.Equal("Fair", Str((await ByMark(2205, "T1", "C5A", 79.99m)).GetProperty("data"), "commentText"));
        // An empty comments list is rejected with BadRequest.
        await Send(HttpMethod.Post, "/api/Comment/bulk-insert", Bulk(), HttpStatusCode.BadRequest);

        // Ids come from the snapshot read before the edits, so they remain usable after texts are
        // deleted.
        int Id(int i) => texts[i].GetProperty("commentTextId").GetInt32();
        object Edit(int id, decimal min, decimal max, string text) =>
            new { commentTextId = id, commentDescriptorId = descriptor, minMark = min, maxMark = max, commentText = text, isActive = true };
        // Only the first and third texts change; the middle one stays "Fair", which the next
        // assertion checks.
        await Send(HttpMethod.Put, "/api/Comment/bulk-update", new[] { Edit(Id(0), 0, 49.99m, "Poor"), Edit(Id(2), 80, 100, "Excellent") });
        Assert.Equal(["Poor", "Fair", "Excellent"], Texts(await Data($"/api/Comment/{descriptor}/texts")));
        // Deleting both ids in one call returns true and leaves only the third text in the list.
        Assert.True((await Send(HttpMethod.Delete, "/api/Comment/bulk-delete", new[] { Id(0), Id(1) })).GetProperty("data").GetBoolean());
        Assert.Equal(["Excellent"], Texts(await Data($"/api/Comment/{descriptor}/texts")));
        // The batch includes Id(0), which is already deleted, and the test expects the call to
        // return false.
        Assert.False((await Send(HttpMethod.Delete, "/api/Comment/bulk-delete", new[] { Id(0), Id(2) })).GetProperty("data").GetBoolean());
    }

    [Fact]
    public async Task C6_comments_are_copied_to_another_period_once()
    {
        var source = await Descriptor(2206, "T1", "C6A");
        await Text(source, 0, 59.99m, "Improve");
        await Text(source, 60, 100, "Fine");
        // The inactive text is not copied: the copy below reports 2 texts, not 3.
        await Text(source, 0, 10, "Retired", active: false);
        object Copy(string targetType) => new
        {
            sourceAcademicYear = 2206, sourceTerm = "T1", sourceClass = "C6A", sourceCommentType = "Conduct",
            targetAcademicYear = 2206, targetTerm = "T2", targetClass = "C6B", targetCommentType = targetType
        };

        // The copy creates a T2 descriptor for class C6B and returns the number of texts copied.
        Assert.Equal(2, (await Send(HttpMethod.Post, "/api/Comment/copy-periods", Copy("Conduct"))).GetProperty("data").GetInt32());
        var target = (await Data("/api/Comment?academicYear=2206&term=T2&class=C6B")).EnumerateArray().Single();
        Assert.Equal("Conduct", Str(target, "commentType"));
        Assert.Equal(["Improve", "Fine"], Texts(await Data($"/api/Comment/{target.GetProperty("commentDescriptorId").GetInt32()}/texts")));
        // A mark of 60 is the lower edge of the copied "Fine" range, which shows the ranges arrive
        // unchanged.
        Assert.Equal("Fine", Str((await ByMark(2206, "T2", "C6B", 60)).GetProperty("data"), "commentText"));

        // Copying again with type "conduct" copies nothing, so the test expects the existing
        // target, stored as "Conduct", to be matched without regard to case and not copied a
        // second time.
        Assert.Equal(0, (await Send(HttpMethod.Post, "/api/Comment/copy-periods", Copy("conduct"))).GetProperty("data").GetInt32());
        // A different target type creates a second descriptor in the same period, which the count
        // of two descriptors for T2 confirms.
        Assert.Equal(2, (await Send(HttpMethod.Post, "/api/Comment/copy-periods", Copy("Academic"))).GetProperty("data").GetInt32());
        Assert.Equal(2, (await Data("/api/Comment?academicYear=2206&term=T2")).GetArrayLength());

        // The body has no target comment type, and the test expects the copy to keep the source
        // type, Conduct.
        var sameType = new { sourceAcademicYear = 2206, sourceTerm = "T1", sourceClass = "C6A", sourceCommentType = "Conduct", targetAcademicYear = 2206, targetTerm = "T3", targetClass = "C6B" };
        Assert.Equal(2, (await Send(HttpMethod.Post, "/api/Comment/copy-periods", sameType)).GetProperty("data").GetInt32());
        Assert.Equal("Conduct", Str((await Data("/api/Comment?academicYear=2206&term=T3&class=C6B")).EnumerateArray().Single(), "commentType"));
    }

    [Fact]
    public async Task C7_mark_ranges_that_cover_the_scale_are_valid()
    {
        var descriptor = await Descriptor(2207, "T1", "C7A");
        // The high range is added before the low one, yet the test expects the set to be valid, so
        // the check does not depend on the order the texts were added.
        await Text(descriptor, 50, 100, "Pass");
        await Text(descriptor, 0, 49.99m, "Fail");

        // Sends a GET through Send rather than Data because the message sits next to "data" in the
        // same response.
        var result = await Send(HttpMethod.Get, $"/api/Comment/{descriptor}/validate");
        Assert.Equal("Mark ranges are valid", Str(result, "message"));
        Assert.True(result.GetProperty("data").GetProperty("isValid").GetBoolean());
        Assert.Empty(result.GetProperty("data").GetProperty("issues").EnumerateArray());
    }

    [Fact]
    public async Task C8_filter_options_list_the_descriptors_years_terms_classes_and_types()
    {
        // Each value is unique to this test, so finding it in the options shows the descriptor was
        // included; other tests' values may also be present.
        await Descriptor(2208, "C8T", "C8A", "C8 Type");
        var options = await Data("/api/Comment/filteroptions");
        // Each tuple pairs an options key with the value this test's descriptor adds to it.
        foreach (var (key, value) in new[] { ("AcademicYears", "2208"), ("Terms", "C8T"), ("Classes", "C8A"), ("CommentTypes", "C8 Type") })
            Assert.Contains(value, options.GetProperty(key).EnumerateArray().Select(o => o.GetString()));
    }

    [Fact]
    public async Task C9_report_comments_are_saved_listed_edited_and_deleted()
    {
        // Builds a report comment for year "2209", T1, class C9A with range 0 to 49; stream and
        // condition type vary, and the condition value is fixed at "1".
        object Comment(string text, string? stream = null, string condition = "Mark") => new
        {
            academicYear = "2209", term = "T1", @class = "C9A", stream, commentType = "Head Teacher", minMark = 0, maxMark = 49,
            conditionType = condition, conditionValue = "1", commentText = text
        };
        await Send(HttpMethod.Post, "/api/reports/comments/save", Comment("Work harder"));
        await Send(HttpMethod.Post, "/api/reports/comments/save", Comment("Division one", "East", "Division"));
        // This save matches the first on every field but the text, and the listing below holds
        // only two comments, so the test expects it to replace the first one rather than add a
        // third.
        await Send(HttpMethod.Post, "/api/reports/comments/save", Comment("Work much harder"));

        var list = await api.GetJson<JsonElement>("/api/reports/comments?academicYear=2209&term=T1&class=C9A");
        Assert.Equal(["Work much harder", "Division one"], Texts(list));
        var id = list[0].GetProperty("commentId").GetInt32();
        var stored = await api.GetJson<JsonElement>($"/api/reports/comments/{id}");
        // A comment saved without a stream comes back with no stream property at all, not with a
        // null one.
        Assert.False(stored.TryGetProperty("stream", out _));
        Assert.Equal(49m, stored.GetProperty("maxMark").GetDecimal());
        Assert.Equal("Division", Str(list[1], "conditionType"));

        // Updating by id can change both the text and the stream; the stored stream goes from none
        // to West.
        await Send(HttpMethod.Put, $"/api/reports/comments/{id}", Comment("Try again", "West"));
        var edited = await api.GetJson<JsonElement>($"/api/reports/comments/{id}");
        Assert.Equal(["Try again", "West"], new[] { "commentText", "stream" }.Select(p => Str(edited, p)));

        await Send(HttpMethod.Delete, $"/api/reports/comments/{id}");
        await Send(HttpMethod.Get, $"/api/reports/comments/{id}", expected: HttpStatusCode.NotFound);
        Assert.Equal(["Division one"], Texts(await api.GetJson<JsonElement>("/api/reports/comments?academicYear=2209&term=T1&class=C9A")));

        // A plain comment sends no stream, condition type or condition value, and uses range 50 to
        // 100.
        object Plain(string text) => new { academicYear = "2209", term = "T1", @class = "C9A", commentType = "Head Teacher", minMark = 50, maxMark = 100, commentText = text };
        await Send(HttpMethod.Post, "/api/reports/comments/save", Plain("Well done"));
        var plain = (await api.GetJson<JsonElement>("/api/reports/comments?academicYear=2209&term=T1&class=C9A")).EnumerateArray().Single(c => Str(c, "commentText") == "Well done");
        // With no condition sent, the stored comment has no conditionType property.
        Assert.False(plain.TryGetProperty("conditionType", out _));
        // An update without condition fields still changes the text.
        await Send(HttpMethod.Put, $"/api/reports/comments/{plain.GetProperty("commentId").GetInt32()}", Plain("Very well done"));
        Assert.Equal("Very well done", Str(await api.GetJson<JsonElement>($"/api/reports/comments/{plain.GetProperty("commentId").GetInt32()}"), "commentText"));
    }

    [Fact]
    public async Task C10_term_dates_are_set_and_read_per_year_and_term()
    {
        // Year is fixed at "2210"; dates are sent as yyyy-MM-dd strings and read back as DateTime
        // values.
        Task<JsonElement> Set(string term, string begin, string end, string next) => Send(HttpMethod.Post, "/api/reports/term-setup/set-dates",
            new { academicYear = "2210", term, termBegin = begin, termEnd = end, nextTermBegin = next });
        await Set("T2", "2210-05-20", "2210-08-15", "2210-09-10");
        await Set("T1", "2210-02-01", "2210-04-30", "2210-05-20");
        // A second call for T1 overwrites its dates; the reads below see 3 February and 2 May, not
        // the first call's values.
        await Set("T1", "2210-02-03", "2210-05-02", "2210-05-20");

        var t1 = await api.GetJson<JsonElement>("/api/reports/term-setup/2210/T1");
        Assert.Equal(new DateTime(2210, 2, 3), t1.GetProperty("termBegin").GetDateTime());
        Assert.Equal(new DateTime(2210, 5, 2), t1.GetProperty("termEnd").GetDateTime());
        Assert.Equal(new DateTime(2210, 5, 20), t1.GetProperty("nextTermBegin").GetDateTime());

        var year = await api.GetJson<JsonElement>("/api/reports/term-setup?academicYear=2210");
        // T2 was set before T1, yet the year list returns T1 first, so the test expects terms in
        // term order, not in the order they were set.
        Assert.Equal(["T1", "T2"], year.EnumerateArray().Select(t => Str(t, "term")));
        Assert.Contains("2210", (await api.GetJson<JsonElement>("/api/reports/term-setup")).EnumerateArray().Select(t => Str(t, "academicYear")));
        // T3 was never set for this year, so reading it answers NotFound.
        await Send(HttpMethod.Get, "/api/reports/term-setup/2210/T3", expected: HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task C11_report_card_header_lists_the_active_students_of_a_class_term()
    {
        object Student(string number, string first) => new { studentNumber = number, firstName = first, lastName = "Header", defaultHouse = "Blue" };
        // Creates four master records, all with house Blue so the header check can read
        // defaultHouse.
        await Send(HttpMethod.Post, "/api/Master/bulk-insert", new[] { Student("RH-01", "Ava"), Student("RH-02", "Ben"), Student("RH-03", "Cal"), Student("RH-04", "Dan") });
        // RH-04 goes to another class with no stream or category, so it must never appear in the
        // C11A lists below.
        await Send(HttpMethod.Post, "/api/Basic/add-students-to-term", new
        {
            academicYear = "2211", term = "T1", students = new object[]
            {
                new { studentNumber = "RH-01", @class = "C11A", stream = "East", category = "Day", paymentCode = "PAY1" },
                new { studentNumber = "RH-02", @class = "C11A", stream = "West", category = "Boarder" },
                new { studentNumber = "RH-03", @class = "C11A", stream = "East", category = "Boarder" },
                new { studentNumber = "RH-04", @class = "C11B" },
            }
        });
        // RH-03 is excluded from the term, so it drops out of every header list even though it is
        // still recorded in C11A.
        await Send(HttpMethod.Post, "/api/Basic/exclude-student-from-term",
            new { academicYear = "2211", term = "T1", @class = "C11A", students = new[] { new { studentNumber = "RH-03" } } });

        static List<string> Numbers(JsonElement rows) => rows.EnumerateArray().Select(s => Str(s, "studentNumber")).ToList();
        var all = await api.GetJson<JsonElement>("/api/reports/student-info?academicYear=2211&term=T1&class=C11A&stream=East&category=Day");
        Assert.Equal(["RH-01"], Numbers(all));
        // Checks that the header row joins master fields (names, house) with term fields (payment
        // code, class, stream, year, term, category).
        Assert.Equal(["Ava", "Header", "Blue", "PAY1", "C11A", "East", "2211", "T1", "Day"],
            new[] { "firstName", "lastName", "defaultHouse", "paymentCode", "class", "stream", "academicYear", "term", "category" }.Select(p => Str(all[0], p)));
        Assert.True(all[0].GetProperty("studentTermId").GetInt32() > 0);
        Assert.Equal(["RH-02"], Numbers(await api.GetJson<JsonElement>("/api/reports/student-info?academicYear=2211&term=T1&class=C11A&stream=West&category=Boarder")));
        // East Boarder matches only RH-03, which is excluded, so the result is an empty array.
        Assert.Empty(await api.GetJson<JsonElement[]>("/api/reports/student-info?academicYear=2211&term=T1&class=C11A&stream=East&category=Boarder"));
        // With no stream or category filter both remaining active students are returned; sorting
        // removes any dependence on the API's order.
        Assert.Equal(["RH-01", "RH-02"], Numbers(await api.GetJson<JsonElement>("/api/reports/student-info?academicYear=2211&term=T1&class=C11A")).Order());
    }

    [Fact]
    public async Task C12_cache_status_statistics_and_summary_describe_the_cached_classes()
    {
        await CacheClass("2312", "CS12", "CS12MTC");
        await Refresh("refresh", new { academicYear = "2312", term = "T1", @class = "CS12" });

        var status = await api.GetJson<JsonElement>($"{Cache}/status");
        Assert.True(status.GetProperty("isReady").GetBoolean());
        var statistics = status.GetProperty("statistics");
        Assert.True(statistics.GetProperty("isCacheReady").GetBoolean());
        // Lower bounds only, because the shared database may hold cached classes from other tests;
        // this class alone adds 3 students and 6 rows (two papers each).
        Assert.True(statistics.GetProperty("studentCount").GetInt32() >= 3 && statistics.GetProperty("totalRows").GetInt32() >= 6);

        // Keeps only this test's class and formats each summary entry as year, term, stream,
        // student count and subject records.
        static List<string> Classes(JsonElement summary) => summary.EnumerateArray().Where(s => Str(s, "class") == "CS12")
            .Select(s => $"{Str(s, "academicYear")} {Str(s, "term")} {Str(s, "stream")} {s.GetProperty("studentCount")} {s.GetProperty("subjectRecords")}").ToList();
        var both = await api.GetJson<JsonElement>($"{Cache}/statistics");
        Assert.True(both.GetProperty("statistics").GetProperty("classCombinations").GetInt32() >= 1);
        // North holds two students with two paper rows each (4 records) and South one student (2
        // records), so the summary counts one record per student per paper.
        Assert.Equal(["2312 T1 North 2 4", "2312 T1 South 1 2"], Classes(both.GetProperty("summary")));
        Assert.Equal(["2312 T1 North 2 4", "2312 T1 South 1 2"], Classes((await api.GetJson<JsonElement>($"{Cache}/summary")).GetProperty("summary")));
    }

    [Fact]
    public async Task C13_refresh_rebuilds_a_class_by_stream_by_category_whole_or_all_classes()
    {
        await CacheClass("2313", "CS13", "CS13MTC");
        object Body(string? stream = null, string? category = null) => new { academicYear = "2313", term = "T1", @class = "CS13", stream, category };

        var south = await Refresh("refresh-with-stream", Body(stream: "South"));
        // Refreshing only stream South writes the one South student's two paper rows, hence 2 rows
        // and a cached count of 1.
        Assert.Equal("SUCCESS 2", $"{Str(south, "status")} {south.GetProperty("rowsAffected")}");
        Assert.Equal(1, await CachedStudents("2313", "CS13"));
        // Category Day covers the two North students, 2 students by 2 papers giving 4 rows, and
        // the South rows from the previous refresh stay, so the class count becomes 3.
        Assert.Equal(4, (await Refresh("refresh-with-category", Body(category: "Day"))).GetProperty("rowsAffected").GetInt32());
        Assert.Equal(3, await CachedStudents("2313", "CS13"));
        // A whole-class refresh rewrites all 6 rows; the stream and category routes called without
        // a filter also rebuild all 6.
        Assert.Equal(6, (await Refresh("refresh", Body())).GetProperty("rowsAffected").GetInt32());
        Assert.Equal(6, (await Refresh("refresh-with-stream", new { academicYear = "2313", term = "T1", @class = "CS13" })).GetProperty("rowsAffected").GetInt32());
        Assert.Equal(6, (await Refresh("refresh-with-category", new { academicYear = "2313", term = "T1", @class = "CS13" })).GetProperty("rowsAffected").GetInt32());
        // Refresh-all covers every class in the shared database, so only a lower bound is checked
        // here.
        Assert.True((await Refresh("refresh-all", new { })).GetProperty("rowsAffected").GetInt32() >= 6);
        // After five rebuilds the table still holds exactly 6 rows for this class, so each refresh
        // replaces rows instead of adding to them.
        Assert.Equal(6, (await CacheRows("2313", "CS13")).Count);

        // A body with no class is rejected with BadRequest.
        await Send(HttpMethod.Post, $"{Cache}/refresh", new { academicYear = "2313", term = "T1" }, HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task C14_cache_check_and_student_count_follow_the_filter()
    {
        await CacheClass("2314", "CS14", "CS14MTC");
        // Before any refresh the check reports the class as not valid with no cached students.
        var before = await api.GetJson<JsonElement>($"{Cache}/validate?academicYear=2314&term=T1&class_=CS14");
        Assert.Equal("False 0", $"{before.GetProperty("isValid")} {before.GetProperty("studentCount")}");

        await Refresh("refresh", new { academicYear = "2314", term = "T1", @class = "CS14" });
        // The stream filter narrows the check to North's two students, and the response echoes the
        // stream.
        var north = await api.GetJson<JsonElement>($"{Cache}/validate?academicYear=2314&term=T1&class_=CS14&stream=North");
        Assert.Equal("True 2 North", $"{north.GetProperty("isValid")} {north.GetProperty("studentCount")} {Str(north, "stream")}");
        Assert.Equal(3, await CachedStudents("2314", "CS14"));
        Assert.Equal(1, await CachedStudents("2314", "CS14", "South"));
    }

    [Fact]
    public async Task C15_clearing_the_cache_removes_only_the_filtered_rows()
    {
        await CacheClass("2315", "CS15", "CS15MTC");
        await Refresh("refresh", new { academicYear = "2315", term = "T1", @class = "CS15" });
        object Clear(string? stream = null) => new { academicYear = "2315", term = "T1", @class = "CS15", stream };

        // Clearing South leaves the two North students cached.
        Assert.True((await Send(HttpMethod.Post, $"{Cache}/clear", Clear("South"))).GetProperty("cleared").GetBoolean());
        Assert.Equal(2, await CachedStudents("2315", "CS15"));
        Assert.True((await Send(HttpMethod.Post, $"{Cache}/clear", Clear())).GetProperty("cleared").GetBoolean());
        Assert.Equal(0, await CachedStudents("2315", "CS15"));
        // Clearing an already empty selection answers OK but with cleared false and a message, not
        // an error status.
        var again = await Send(HttpMethod.Post, $"{Cache}/clear", Clear());
        Assert.Equal("False No cache to clear", $"{again.GetProperty("cleared")} {Str(again, "message")}");
    }

    // ---------------- Rules ----------------

    [Fact]
    public async Task Comment_for_a_mark_includes_both_edges_prefers_the_higher_range_and_skips_inactive_texts()
    {
        // Ranges 0 to 50 and 50 to 80 share the mark 50, 80.01 to 100 starts just above 80, and an
        // inactive text overlaps the top of the scale.
        var descriptor = await Descriptor(2221, "T1", "CMA");
        await Text(descriptor, 0, 50, "Low");
        await Text(descriptor, 50, 80, "Middle");
        await Text(descriptor, 80.01m, 100, "Top");
        await Text(descriptor, 90, 100, "Hidden", active: false);

        async Task<string> At(decimal mark) => Str((await ByMark(2221, "T1", "CMA", mark)).GetProperty("data"), "commentText");
        // 50 lies in both of the first two ranges and gets "Middle", so the higher range wins; 80
        // and 80.01 fall on either side of the gap; at 100 the inactive "Hidden" is skipped and
        // "Top" is returned.
        Assert.Equal(["Low", "Middle", "Middle", "Top", "Top"], [await At(0), await At(50), await At(80), await At(80.01m), await At(100)]);

        // 100.01 is above every range, so no text matches and the lookup answers NotFound.
        await ByMark(2221, "T1", "CMA", 100.01m, HttpStatusCode.NotFound);
        // No descriptor exists for T2, which also gives NotFound.
        await ByMark(2221, "T2", "CMA", 60, HttpStatusCode.NotFound);
        // After a soft delete of the descriptor its texts are no longer found for any mark.
        await Send(HttpMethod.Delete, $"/api/Comment/{descriptor}");
        await ByMark(2221, "T1", "CMA", 60, HttpStatusCode.NotFound);
        // A blank comment type finds nothing and answers NotFound rather than BadRequest.
        await Send(HttpMethod.Post, "/api/Comment/get-by-mark", new { academicYear = 2221, term = "T1", @class = "CMA", commentType = " ", mark = 60 }, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Mark_range_validation_reports_overlaps_as_errors_and_gaps_as_warnings()
    {
        var empty = await Descriptor(2222, "T1", "VRA");
        var none = await Data($"/api/Comment/{empty}/validate");
        // A descriptor with no texts is reported as not valid, with a summary instead of issues.
        Assert.False(none.GetProperty("isValid").GetBoolean());
        Assert.Equal("No comment texts to validate", Str(none, "summary"));

        var descriptor = await Descriptor(2222, "T1", "VRB");
        // 0 to 40 and 40 to 60 share the mark 40, which is an overlap; 60 to 60.01 is one
        // hundredth of a mark apart and counts as adjoining; 70 to 70.5 leaves a gap.
        var low = await Text(descriptor, 0, 40, "Low");
        await Text(descriptor, 40, 60, "Mid");
        var upper = await Text(descriptor, 60.01m, 70, "Upper");
        await Text(descriptor, 70.5m, 100, "Top");

        var result = await Data($"/api/Comment/{descriptor}/validate");
        Assert.False(result.GetProperty("isValid").GetBoolean());
        var issues = result.GetProperty("issues").EnumerateArray()
            .Select(i => $"{Str(i, "severity")}:{i.GetProperty("affectedCommentId").GetInt32()}").ToList();
        // The list holds exactly two issues: the overlap is an Error against the lower of the two
        // texts, and the gap is a Warning against the text below it; the 60 to 60.01 step raises
        // nothing.
        Assert.Equal([$"Error:{low}", $"Warning:{upper}"], issues);
    }

    [Fact]
    public async Task Cache_rows_hold_the_paper_results_and_the_graded_average_of_the_papers()
    {
        await CacheClass("2321", "CSR", "CSRMTC");
        var grades = new List<int>();
        // Adds three grade bands of width 29.99 starting at 0, 50 and 80, and keeps their ids so
        // the finally block can delete them.
        foreach (var (min, grade) in new[] { (0m, "F9"), (50m, "C5"), (80m, "D1") })
            grades.Add((await Send(HttpMethod.Post, "/api/GradeScale", new { minMark = min, maxMark = min + 29.99m, grade, remark = grade, isActive = true },
                HttpStatusCode.Created)).GetProperty("data").GetProperty("gradeId").GetInt32());
        // The bands are global rows in the shared database, so the finally block removes them even
        // when an assertion fails.
        try
        {
            await Refresh("refresh", new { academicYear = "2321", term = "T1", @class = "CSR" });
            // Row fields are student, stream, category, subject, paper, A1, A2, CW, EOT_Mark,
            // Total_Score, Grade, SubjectTotal, SubjectGrade and Points. CSR-01's subject total
            // 81.34 is the mean of its paper totals (72.67 + 90) / 2 = 81.335; CSR-02's is 40.00,
            // its only paper total, so a paper without a total is left out of the mean. CSR-03 has
            // no marks but still gets one row per paper, all empty.
            Assert.Equal([
                "CSR-01 North Day CSRMTC 1 3.00 2.00 16.67 70.00 72.67 C5 81.34 D1 1",
                "CSR-01 North Day CSRMTC 2 45.00 - - - 90.00 D1 81.34 D1 1",
                "CSR-02 North Day CSRMTC 1 - - - - - - 40.00 F9 3",
                "CSR-02 North Day CSRMTC 2 20.00 - - - 40.00 F9 40.00 F9 3",
                "CSR-03 South Boarder CSRMTC 1 - - - - - - - - -",
                "CSR-03 South Boarder CSRMTC 2 - - - - - - - - -"], await CacheRows("2321", "CSR"));
        }
        finally
        {
            // Deletes each band added above, whatever the outcome of the refresh and the
            // assertions.
            foreach (var id in grades) await Send(HttpMethod.Delete, $"/api/GradeScale/{id}");
        }
    }
}

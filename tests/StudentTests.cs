/*
 * Covers the student endpoints over HTTP: master records under /api/Master, term placements and
 * rosters under /api/Basic, and photo lists and path helpers under /api/StudentPhoto. Helpers
 * build request bodies and wrap the fixture's Send and GetJson. Most assertions read back through
 * the fast master search or the term roster rather than relying on the write responses. Because
 * other tests share the database, count checks use Contains, before-and-after differences, or
 * searches on surnames and numbers unique to a test. Several tests chain steps, so later
 * assertions depend on the state that earlier calls leave.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace SchoolApi.Tests;

/// <summary>
/// Student jobs S1-S10: master records, term enrolment, photos. Each test uses its own student
/// numbers, academic years and classes, because the database is shared with the other tests.
/// </summary>
[Collection("api")]
public class StudentTests(ApiFixture api)
{
    private HttpClient Client => api.Client;

    /// <summary>
    /// Builds a master-record body with the API's camelCase field names. Class and stream go in as
    /// defaultClass and defaultStream, and any argument left out, including status and the student
    /// number, is sent as null.
    /// </summary>
    private static object Student(string? number, string first, string last, string? cls = null, string? stream = null,
        string? gender = null, string? status = null, string? category = null, string? paymentCode = null,
        string? otherName = null) => new
    {
        studentNumber = number, firstName = first, lastName = last, otherName, gender, defaultClass = cls,
        defaultStream = stream, category, paymentCode, status
    };

    /// <summary>
    /// Routes through the fixture's Send with its expected status; the body defaults to none.
    /// </summary>
    private Task<JsonElement> Send(HttpMethod method, string url, object? body = null, HttpStatusCode expected = HttpStatusCode.OK) =>
        api.Send(method, url, body, expected);

    private Task<JsonElement> Post(string url, object body, HttpStatusCode expected = HttpStatusCode.OK) =>
        Send(HttpMethod.Post, url, body, expected);

    /// <summary>
    /// GETs a URL and returns its data property; GetProperty throws KeyNotFoundException if the
    /// reply has none.
    /// </summary>
    private async Task<JsonElement> Data(string url) => (await api.GetJson<JsonElement>(url)).GetProperty("data");

    /// <summary>POST /api/Master/bulk-{mode}; returns the rows affected.</summary>
    private async Task<int> Import(string mode, params object[] students) =>
        (await Post($"/api/Master/bulk-{mode}", students)).GetProperty("rowsAffected").GetInt32();

    /// <summary>
    /// Takes the student rows as plain objects so tests can vary their field names, as the
    /// className and defaultClass rows further down do.
    /// </summary>
    private Task<JsonElement> Enrol(string year, string term, params object[] students) =>
        Post("/api/Basic/add-students-to-term", new { academicYear = year, term, students });

    private Task<JsonElement> Exclude(string year, string term, string cls, params string[] numbers) =>
        Post("/api/Basic/exclude-student-from-term",
            new { academicYear = year, term, @class = cls, students = numbers.Select(n => new { studentNumber = n }) });

    /// <summary>
    /// query is appended as is, so it must begin with "&amp;". Without filters the roster lists the
    /// term's active placements, as S7 shows.
    /// </summary>
    private Task<JsonElement> Roster(string year, string term, string query = "") =>
        Data($"/api/Basic/by-year-term-class?academicYear={year}&term={term}{query}");

    private static List<string> Numbers(JsonElement students) =>
        students.EnumerateArray().Select(s => s.GetProperty("studentNumber").GetString()!).ToList();

    /// <summary>
    /// Single throws when the number is missing or appears twice, so a duplicated row fails the
    /// test.
    /// </summary>
    private static JsonElement Find(JsonElement students, string number) =>
        students.EnumerateArray().Single(s => s.GetProperty("studentNumber").GetString() == number);

    private static string Text(JsonElement element, string property) => element.GetProperty(property).GetString()!;

    // ---------------- S1-S10: one test per job ----------------

    [Fact]
    public async Task S1_master_list_pages_by_last_student_id_with_search_and_status()
    {
        // Three students with the surname Fastlist, the third Inactive; Import returns
        // rowsAffected.
        Assert.Equal(3, await Import("insert", Student("S1-01", "Ann", "Fastlist", "S1A"), Student("S1-02", "Ben", "Fastlist"),
            Student("S1-03", "Cat", "Fastlist", status: "Inactive")));
        // A primary parent for the first student only, so parent fields can be compared for a
        // student with and without parents.
        await api.Send(HttpMethod.Post, "/api/Parents", new { parentName = "S1 Mother", studentNumber = "S1-01", relationship = "Mother", isPrimary = true });

        // The lower-case search still matches Fastlist, and pageSize=2 cuts the page after the
        // first two rows, numbered 1 and 2.
        var first = await api.GetJson<JsonElement>("/api/Master/fast?search=fastlist&pageSize=2");
        Assert.Equal(["S1-01", "S1-02"], Numbers(first));
        Assert.Equal([1, 2], first.EnumerateArray().Select(s => s.GetProperty("rowNum").GetInt32()));
        var ann = first[0];
        Assert.Equal("Ann", Text(ann, "firstName"));
        Assert.Equal("S1A", Text(ann, "defaultClass"));
        Assert.Equal("Active", Text(ann, "status"));
        Assert.Equal("1 S1 Mother", $"{ann.GetProperty("parentCount").GetInt32()} {Text(ann, "primaryParentName")}");
        // parentsJson holds a JSON string with PascalCase property names, so it is parsed
        // separately from the outer response.
        var parent = JsonDocument.Parse(Text(ann, "parentsJson")).RootElement.EnumerateArray().Single();
        Assert.Equal("S1 Mother Mother True", $"{Text(parent, "ParentName")} {Text(parent, "Relationship")} {parent.GetProperty("IsPrimary").GetBoolean()}");
        Assert.Equal(0, first[1].GetProperty("parentCount").GetInt32());
        // A student with no parents has a count of 0 and no parentsJson property at all.
        Assert.False(first[1].TryGetProperty("parentsJson", out _));

        // Keyset paging: passing the second row's studentId as lastStudentId returns the rows
        // after it, here only S1-03.
        var next = await api.GetJson<JsonElement>($"/api/Master/fast?search=Fastlist&pageSize=2&lastStudentId={first[1].GetProperty("studentId").GetInt32()}");
        Assert.Equal(["S1-03"], Numbers(next));

        // The status filter splits the same three students; searching S1- matches on student
        // number.
        Assert.Equal(["S1-01", "S1-02"], Numbers(await api.GetJson<JsonElement>("/api/Master/fast?search=Fastlist&status=Active")));
        Assert.Equal(["S1-03"], Numbers(await api.GetJson<JsonElement>("/api/Master/fast?search=S1-&status=Inactive")));
    }

    [Fact]
    public async Task S2_student_is_created_edited_and_deleted_with_the_next_number()
    {
        // The next number is read first, and the create call must assign exactly that number, so
        // the two calls rely on no student being created between them.
        var next = Text(await api.GetJson<JsonElement>("/api/Master/next-number"), "data");
        var created = await Post("/api/Master/create", new { firstName = "Dora", lastName = "Createtest", defaultClass = "S2A", gender = "F" });
        var dora = created.GetProperty("data");
        Assert.Equal(next, Text(dora, "studentNumber"));
        Assert.Equal("Active", Text(dora, "status"));
        // Without an entryDate, the new student is dated today by local date.
        Assert.Equal(DateTime.Now.Date, dora.GetProperty("entryDate").GetDateTime().Date);

        // Upsert with an existing number updates in place: same studentId, new class.
        var edited = await Post("/api/Master/upsert", new { studentNumber = next, firstName = "Dora", lastName = "Edited", defaultClass = "S2B" });
        Assert.Equal("Student updated successfully", Text(edited, "message"));
        Assert.Equal(dora.GetProperty("studentId").GetInt32(), edited.GetProperty("data").GetProperty("studentId").GetInt32());
        Assert.Equal("S2B", Text(edited.GetProperty("data"), "defaultClass"));

        // Upsert without a number creates a student with a generated STD number.
        var made = await Post("/api/Master/upsert", new { firstName = "Eve", lastName = "Upsertnew" });
        Assert.Equal("Student created successfully", Text(made, "message"));
        Assert.StartsWith("STD", Text(made.GetProperty("data"), "studentNumber"));

        // A first name made only of whitespace counts as missing.
        var blank = await Post("/api/Master/create", new { firstName = " ", lastName = "Nofirst" }, HttpStatusCode.BadRequest);
        Assert.Equal("FirstName is required", Text(blank, "message"));

        // Deleting by the lower-cased number succeeds, so the number is matched regardless of
        // case; the second delete finds nothing and answers 404.
        await Send(HttpMethod.Delete, $"/api/Master/{next.ToLowerInvariant()}");
        await Send(HttpMethod.Delete, $"/api/Master/{next}", expected: HttpStatusCode.NotFound);
        Assert.Empty((await api.GetJson<JsonElement>("/api/Master/fast?search=Createtest")).EnumerateArray());
    }

    [Fact]
    public async Task S3_bulk_import_inserts_updates_and_upserts()
    {
        // The counts are rowsAffected: 2 inserted, 1 updated, and for upsert one update plus one
        // insert make 2.
        Assert.Equal(2, await Import("insert", Student("S3-01", "Fay", "Bulkimport"), Student("S3-02", "Gus", "Bulkimport")));
        Assert.Equal(1, await Import("update", Student("S3-02", "Gus", "Bulkimport", cls: "S3A")));
        Assert.Equal(2, await Import("upsert", Student("S3-01", "Fay", "Bulkimport", stream: "North"), Student("S3-03", "Hal", "Bulkimport")));

        var all = await api.GetJson<JsonElement>("/api/Master/fast?search=Bulkimport");
        Assert.Equal(["S3-01", "S3-02", "S3-03"], Numbers(all));
        // The update set the class of S3-02, and the upsert set the stream of S3-01.
        Assert.Equal("S3A", Text(Find(all, "S3-02"), "defaultClass"));
        Assert.Equal("North", Text(Find(all, "S3-01"), "defaultStream"));

        var empty = await Post("/api/Master/bulk-insert", Array.Empty<object>(), HttpStatusCode.BadRequest);
        Assert.Equal("No students provided", Text(empty, "message"));
    }

    [Fact]
    public async Task S4_enrollment_dashboard_counts_today_s_admissions()
    {
        // Totals are taken before and after the import and compared as differences, since other
        // tests also add students.
        var before = (await Data("/api/Master/enrollment-dashboard")).GetProperty("summary");
        Assert.Equal(2, await Import("insert", Student("S4-01", "Lea", "Dash", "S4A", gender: "F", paymentCode: "S4PAY"),
            Student("S4-02", "Max", "Dash", "S4A", gender: "M", status: "Inactive")));

        var after = await Data("/api/Master/enrollment-dashboard");
        var summary = after.GetProperty("summary");
        int Added(string name) => summary.GetProperty(name).GetInt32() - before.GetProperty(name).GetInt32();
        Assert.Equal(2, Added("totalStudents"));
        Assert.Equal(1, Added("activeStudents"));
        Assert.Equal(1, Added("inactiveStudents"));
        // Both students are entered today, so every admission window grows by 2.
        foreach (var window in new[] { "admissionsToday", "admissionsThisWeek", "admissionsThisMonth", "admissionsThisYear" })
            Assert.Equal(2, Added(window));

        int Group(string groups, string name) => after.GetProperty(groups).EnumerateArray()
            .Single(g => Text(g, "groupName") == name).GetProperty("totalCount").GetInt32();
        // Both new students have class S4A, yet the S4A group is expected to count 1, so the
        // Inactive one is not counted there.
        Assert.Equal(1, Group("classGroups", "S4A"));
        Assert.Equal(1, Group("paymentCodeGroups", "S4PAY"));
        // Other students added this month fall in the same month group, so only a lower bound is
        // checked.
        Assert.True(Group("monthlyAdmissions", DateTime.Now.ToString("yyyy-MM")) >= 2);
        // Latest admissions list the later insert first: S4-02 before S4-01.
        Assert.Equal(["S4-02", "S4-01"], Numbers(after.GetProperty("latestAdmissions")).Take(2));
    }

    [Fact]
    public async Task S5_term_roster_lists_and_counts_the_students_of_a_term()
    {
        await Import("insert", Student("S5-01", "Nia", "Roster"), Student("S5-02", "Oto", "Roster"), Student("S5-03", "Pam", "Roster"));
        // Three placements: one with stream and category, one with stream only, and one with class
        // only.
        await Enrol("2095", "T1",
            new { studentNumber = "S5-01", @class = "S5A", stream = "East", category = "Day" },
            new { studentNumber = "S5-02", @class = "S5A", stream = "West" },
            new { studentNumber = "S5-03", @class = "S5B" });

        var roster = await Roster("2095", "T1");
        Assert.Equal(["S5-01", "S5-02", "S5-03"], Numbers(roster));
        var nia = Find(roster, "S5-01");
        Assert.Equal("S5A", Text(nia, "class"));
        Assert.Equal("Day", Text(nia, "category"));
        Assert.Equal("Active", Text(nia, "status"));
        Assert.True(nia.GetProperty("studentTermId").GetInt32() > 0);

        // The class and stream filters narrow to one student. className=All leaves the class
        // unfiltered, while the search matches the first name regardless of case.
        Assert.Equal(["S5-01"], Numbers(await Roster("2095", "T1", "&className=S5A&stream=East")));
        Assert.Equal(["S5-03"], Numbers(await Roster("2095", "T1", "&className=All&search=pam")));

        // Counts group by class, then by class and stream; S5-03 has no stream, so its group shows
        // nothing after the slash.
        var counts = await Data("/api/Basic/count-by-year-term?academicYear=2095&term=T1");
        Assert.Equal(3, counts.GetProperty("totalStudents").GetInt32());
        Assert.Equal(["S5A:2", "S5B:1"], counts.GetProperty("byClass").EnumerateArray()
            .Select(c => $"{Text(c, "class")}:{c.GetProperty("studentCount").GetInt32()}"));
        Assert.Equal(["S5A/East:1", "S5A/West:1", "S5B/:1"], counts.GetProperty("byClassAndStream").EnumerateArray()
            .Select(c => $"{Text(c, "class")}/{Text(c, "stream")}:{c.GetProperty("studentCount").GetInt32()}"));
    }

    [Fact]
    public async Task S6_students_missing_from_a_term_and_between_terms_are_found()
    {
        await Import("insert", Student("S6-01", "Quin", "Missing", "S6A"), Student("S6-02", "Rae", "Missing", "S6A"),
            Student("S6-03", "Sol", "Missing", "S6B", status: "Inactive"));
        // S6-01 and S6-02 are placed in T1, only S6-02 in T2, and the Inactive S6-03 nowhere.
        await Enrol("2096", "T1", new { studentNumber = "S6-01", @class = "S6A" }, new { studentNumber = "S6-02", @class = "S6A" });
        await Enrol("2096", "T2", new { studentNumber = "S6-02", @class = "S6A" });

        // Other tests' students may also be missing from this term, so membership is checked
        // rather than the whole list. The Inactive student is left out even though it is unplaced.
        var missingT2 = Numbers(await Data("/api/Basic/missing-in-term?academicYear=2096&term=T2"));
        Assert.Contains("S6-01", missingT2);
        Assert.DoesNotContain("S6-02", missingT2);
        Assert.DoesNotContain("S6-03", missingT2);

        // Placed in T1 but not in T2: only S6-01, returned with its T1 class and placement id as
        // well as its default class.
        var between = await Data("/api/Basic/missing-between-terms?academicYear=2096&sourceTerm=T1&targetTerm=T2");
        Assert.Equal(["S6-01"], Numbers(between));
        Assert.Equal("S6A", Text(between[0], "class"));
        Assert.Equal("S6A", Text(between[0], "defaultClass"));
        Assert.True(between[0].GetProperty("studentTermId").GetInt32() > 0);

        // A term of a single encoded space is refused with 400.
        await Send(HttpMethod.Get, "/api/Basic/missing-in-term?academicYear=2096&term=%20", expected: HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task S7_students_are_added_to_a_term_and_excluded_from_it()
    {
        await Import("insert", Student("S7-01", "Tom", "Enrol", "S7A"), Student("S7-02", "Uli", "Enrol", "S7A"));
        // The second row gives its class as defaultClass rather than class, and both rows count as
        // added.
        var added = await Enrol("2097", "T1", new { studentNumber = "S7-01", @class = "S7A" }, new { studentNumber = "S7-02", defaultClass = "S7A" });
        Assert.Equal(2, added.GetProperty("data").GetProperty("successCount").GetInt32());
        Assert.Equal("Added 2 student(s) to term successfully.", Text(added, "message"));

        var excluded = await Exclude("2097", "T1", "S7A", "S7-01");
        Assert.Equal("Successfully excluded 1 student(s).", Text(excluded, "message"));
        // The plain roster drops the excluded student, which appears again under status=INACTIVE.
        Assert.Equal(["S7-02"], Numbers(await Roster("2097", "T1")));
        Assert.Equal(["S7-01"], Numbers(await Roster("2097", "T1", "&status=INACTIVE")));
    }

    [Fact]
    public async Task S8_term_placements_are_edited_one_by_one_and_in_bulk()
    {
        await Import("insert", Student("S8-01", "Vera", "Placement"), Student("S8-02", "Wes", "Placement"));
        await Enrol("2098", "T1", new { studentNumber = "S8-01", @class = "S8A" }, new { studentNumber = "S8-02", @class = "S8A" });
        // The existing T1 placement id of S8-02, needed to edit that row through the bulk call.
        var wesTermId = Find(await Roster("2098", "T1"), "S8-02").GetProperty("studentTermId").GetInt32();

        // The single upsert changes the existing T1 placement of S8-01 to class S8B and adds a
        // stream and section.
        var single = await Post("/api/Basic/upsert-student-term", new
        {
            studentNumber = "S8-01", academicYear = "2098", term = "T1", @class = "S8B", stream = "North",
            section = "Boarding", category = "Day", status = "Active"
        });
        Assert.True(single.GetProperty("success").GetBoolean());

        // In the bulk call, a row carrying an existing studentTermId edits that placement, and a
        // row with 0 adds a new placement, here in T2.
        var bulk = await Post("/api/Basic/bulk", new
        {
            rows = new object[]
            {
                new { studentTermId = wesTermId, studentNumber = "S8-02", academicYear = "2098", term = "T1", @class = "S8C", stream = "South", status = "Active" },
                new { studentTermId = 0, studentNumber = "S8-01", academicYear = "2098", term = "T2", @class = "S8B", paymentCode = "S8PAY", status = "Active" },
            }
        });
        Assert.True(bulk.GetProperty("data").GetBoolean());

        var t1 = await Roster("2098", "T1");
        Assert.Equal(["S8B", "North", "Boarding"], new[] { "class", "stream", "section" }.Select(p => Text(Find(t1, "S8-01"), p)));
        Assert.Equal(["S8C", "South"], new[] { "class", "stream" }.Select(p => Text(Find(t1, "S8-02"), p)));
        var t2 = await Roster("2098", "T2");
        Assert.Equal(["S8-01"], Numbers(t2));
        Assert.Equal("S8PAY", Text(t2[0], "paymentCode"));
    }

    [Fact]
    public async Task S9_photo_grid_lists_groups_and_offers_filters()
    {
        // S9-01 has an other name; S9-03 has class S9B and no stream.
        await Import("insert", Student("S9-01", "Tia", "Photogrid", "S9A", "Blue", otherName: "Ann"),
            Student("S9-02", "Uma", "Photogrid", "S9A", "Blue"), Student("S9-03", "Vic", "Photogrid", "S9B"));
        await Enrol("2099", "T1",
            new { studentNumber = "S9-01", @class = "S9A", stream = "Blue", category = "Day" },
            new { studentNumber = "S9-02", @class = "S9A", stream = "Blue", category = "Day" },
            new { studentNumber = "S9-03", @class = "S9B" });
        await Enrol("2099", "T2", new { studentNumber = "S9-01", @class = "S9A", stream = "Blue", category = "Day" });

        var list = await Data("/api/StudentPhoto?search=Photogrid&className=S9A");
        Assert.Equal(["S9-01", "S9-02"], Numbers(list));
        // The full name lists surname, first name and other name in that order. The file name is
        // the same words upper-cased and joined by plus signs.
        Assert.Equal("Photogrid Tia Ann", Text(list[0], "fullName"));
        Assert.Equal("PHOTOGRID+TIA+ANN", Text(list[0], "photoFileName"));
        // The directory is PhotoFolder, then CLASS, then the class and the stream.
        Assert.Equal(Path.Combine(api.PhotoFolder, "CLASS", "S9A", "Blue"), Text(list[0], "photoDirectory"));
        // The year and term filter leaves the T2 placement, which only S9-01 has.
        Assert.Equal(["S9-01"], Numbers(await Data("/api/StudentPhoto?search=Photogrid&academicYear=2099&term=T2")));

        // Groups are keyed by year, term and class and sorted here, so only their contents are
        // compared, not the order the API returns.
        var groups = (await Data("/api/StudentPhoto/grouped?academicYear=2099")).EnumerateArray()
            .Select(g => $"{Text(g, "academicYear")}/{Text(g, "term")}/{Text(g, "class")}:{string.Join(",", Numbers(g.GetProperty("students")))}")
            .Order().ToList();
        Assert.Equal(["2099/T1/S9A:S9-01,S9-02", "2099/T1/S9B:S9-03", "2099/T2/S9A:S9-01"], groups);

        var options = await Data("/api/StudentPhoto/filter-options");
        // The options also hold values from other tests, so each one is checked with Contains.
        Assert.Contains("2099", options.GetProperty("academicYears").EnumerateArray().Select(o => o.GetString()));
        Assert.Contains("T2", options.GetProperty("terms").EnumerateArray().Select(o => o.GetString()));
        Assert.Contains("S9B", options.GetProperty("classes").EnumerateArray().Select(o => o.GetString()));
        Assert.Contains("Blue", options.GetProperty("streams").EnumerateArray().Select(o => o.GetString()));
        Assert.Contains("Day", options.GetProperty("categories").EnumerateArray().Select(o => o.GetString()));
    }

    [Fact]
    public async Task S10_photo_directory_and_file_name_are_computed_and_a_missing_photo_is_not_found()
    {
        // The directory path is built from class and stream alone, so two class names give two
        // paths.
        Assert.Equal(Path.Combine(api.PhotoFolder, "CLASS", "S10A", "Green"),
            Text(await api.GetJson<JsonElement>("/api/StudentPhoto/photo-directory?className=S10A&stream=Green"), "data"));
        Assert.Equal(Path.Combine(api.PhotoFolder, "CLASS", "S11B", "Green"),
            Text(await api.GetJson<JsonElement>("/api/StudentPhoto/photo-directory?className=S11B&stream=Green"), "data"));
        // Names are upper-cased and joined by plus signs, and otherNames is left out when not
        // given.
        Assert.Equal("DOE+JANE+ANN",
            Text(await api.GetJson<JsonElement>("/api/StudentPhoto/photo-filename?lastName=Doe&firstName=Jane&otherNames=Ann"), "data"));
        Assert.Equal("DOE+JANE", Text(await api.GetJson<JsonElement>("/api/StudentPhoto/photo-filename?lastName=doe&firstName=jane"), "data"));

        await Send(HttpMethod.Get, "/api/StudentPhoto/photo-filename?firstName=Jane", expected: HttpStatusCode.BadRequest);
        // %2B is an encoded plus, so this asks for DOE+JANE.png under year 2100 and class S10A,
        // which does not exist.
        await Send(HttpMethod.Get, "/api/StudentPhoto/file/2100/S10A/DOE%2BJANE.png", expected: HttpStatusCode.NotFound);
    }

    // ---------------- Rules and error paths ----------------

    [Fact]
    public async Task Next_student_number_skips_numbers_already_taken()
    {
        var next = Text(await api.GetJson<JsonElement>("/api/Master/next-number"), "data");
        // Numbers are STD followed by at least five digits.
        Assert.Matches(@"^STD\d{5,}$", next);
        // Taking that number by a plain insert must push next-number past it.
        Assert.Equal(1, await Import("insert", Student(next, "Xan", "Taken")));

        var after = Text(await api.GetJson<JsonElement>("/api/Master/next-number"), "data");
        Assert.NotEqual(next, after);
        // Create uses the new next number and keeps an entryDate given in the request.
        var created = await Post("/api/Master/create", new { firstName = "Yul", lastName = "Nexttaken", entryDate = new DateTime(2024, 1, 15) });
        Assert.Equal(after, Text(created.GetProperty("data"), "studentNumber"));
        Assert.Equal(new DateTime(2024, 1, 15), created.GetProperty("data").GetProperty("entryDate").GetDateTime());
    }

    [Fact]
    public async Task Bulk_import_counts_only_the_rows_it_saves()
    {
        // The padded BK-02 is stored trimmed, as Find below shows, and the null number gets a
        // generated STD number; all three rows count.
        Assert.Equal(3, await Import("insert", Student("BK-01", "Ada", "Countimport"), Student(" BK-02 ", "Bo", "Countimport"),
            Student(null, "Cy", "Countimport")));
        // A number already present is skipped and not counted, and the existing row keeps its
        // first name.
        Assert.Equal(1, await Import("insert", Student("BK-01", "Ada", "Duplicate"), Student("BK-03", "Di", "Countimport")));
        // Update matches bk-02 regardless of case; BK-99 matches nothing and is not counted.
        Assert.Equal(1, await Import("update", Student("bk-02", "Bo", "Countimport", cls: "BKA"), Student("BK-99", "No", "One")));
        // Upsert updates BK-03, inserts BK-04 and generates a number for the null row, which makes
        // 3.
        Assert.Equal(3, await Import("upsert", Student("BK-03", "Di", "Countimport", "BKB"), Student("BK-04", "Ed", "Countimport"),
            Student(null, "Flo", "Countimport")));

        var all = await api.GetJson<JsonElement>("/api/Master/fast?search=Countimport");
        var numbers = Numbers(all);
        // Six rows: BK-01 to BK-04 plus the two generated from null numbers.
        Assert.Equal(6, numbers.Count);
        Assert.Equal(2, numbers.Count(n => n.StartsWith("STD")));
        Assert.Equal("Ada", Text(Find(all, "BK-01"), "firstName"));
        Assert.Equal("BKA", Text(Find(all, "BK-02"), "defaultClass"));
        Assert.Equal("BKB", Text(Find(all, "BK-03"), "defaultClass"));

        // A row with a null first name makes the whole call fail with 500, and the valid BK-05 row
        // in the same batch is not saved either.
        var failed = await Post("/api/Master/bulk-upsert", new[] { Student("BK-05", "Gil", "Countimport"), Student(null, null!, "Countimport") },
            HttpStatusCode.InternalServerError);
        Assert.False(failed.GetProperty("success").GetBoolean());
        Assert.DoesNotContain("BK-05", Numbers(await api.GetJson<JsonElement>("/api/Master/fast?search=Countimport")));
    }

    [Fact]
    public async Task Adding_to_a_term_counts_failures_and_excluding_keeps_the_student_out_of_the_missing_list()
    {
        await Import("insert", Student("AX-01", "Hugo", "Addexclude", "AXA"), Student("AX-02", "Ida", "Addexclude", "AXA"),
            Student("AX-03", "Jon", "Addexclude"));

        // Four rows: AX-01 with className instead of class, the same number padded and
        // lower-cased, AX-03 with no class, and the unknown AX-99. One is added and two fail, so
        // one row lands in neither count; AX-01 is the one added, as the repeat below shows.
        var added = await Enrol("2081", "T1",
            new { studentNumber = "AX-01", className = "AXA" },
            new { studentNumber = " ax-01 ", @class = "AXA" },
            new { studentNumber = "AX-03" },
            new { studentNumber = "AX-99", @class = "AXA" });
        Assert.Equal(1, added.GetProperty("data").GetProperty("successCount").GetInt32());
        Assert.Equal(2, added.GetProperty("data").GetProperty("failedCount").GetInt32());

        // Adding a student already placed in the term adds nobody and returns 400.
        var again = await Post("/api/Basic/add-students-to-term",
            new { academicYear = "2081", term = "T1", students = new[] { new { studentNumber = "AX-01", @class = "AXA" } } }, HttpStatusCode.BadRequest);
        Assert.Equal("No selected students were added to term.", Text(again, "message"));
        Assert.False(again.GetProperty("success").GetBoolean());

        // AX-02 was never placed in T1, yet after the exclusion it is listed there as INACTIVE.
        // Excluded students leave the missing list, while AX-03 stays on it.
        await Exclude("2081", "T1", "AXA", "AX-01", "AX-02");
        var missing = Numbers(await Data("/api/Basic/missing-in-term?academicYear=2081&term=T1"));
        Assert.Contains("AX-03", missing);
        Assert.DoesNotContain("AX-01", missing);
        Assert.DoesNotContain("AX-02", missing);
        Assert.Equal(["AX-01", "AX-02"], Numbers(await Roster("2081", "T1", "&status=INACTIVE")));

        // Adding the excluded AX-01 again makes its T1 placement active, with the new class AXB.
        await Enrol("2081", "T1", new { studentNumber = "AX-01", @class = "AXB" });
        var active = await Roster("2081", "T1");
        Assert.Equal(["AX-01"], Numbers(active));
        Assert.Equal("AXB", Text(active[0], "class"));

        // The padded year and term still match. AX-01 is excluded even though it now sits in AXB
        // and the request names AXA, and the unknown AX-99 is reported as one failure.
        var partial = await Post("/api/Basic/exclude-student-from-term", new { academicYear = " 2081 ", term = "T1 ", @class = "AXA", students = new[] { new { studentNumber = "AX-01" }, new { studentNumber = "AX-99" } } });
        Assert.Equal("Successfully excluded 1 student(s). Failed: 1.", Text(partial, "message"));
        Assert.Empty((await Roster("2081", "T1")).EnumerateArray());
        await Post("/api/Basic/exclude-student-from-term", new { academicYear = "2081", term = "T1", @class = " ", students = new[] { new { studentNumber = "AX-03" } } },
            HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task Missing_between_terms_skips_students_inactive_in_the_source_or_placed_in_the_target()
    {
        await Import("insert", Student("MB-01", "Kai", "Between"), Student("MB-02", "Liv", "Between"), Student("MB-03", "Mo", "Between"),
            Student("MB-04", "Ned", "Between"));
        // All four start in T1, with MB-04 in class MBB and stream Red.
        await Enrol("2082", "T1", new { studentNumber = "MB-01", @class = "MBA" }, new { studentNumber = "MB-02", @class = "MBA" },
            new { studentNumber = "MB-03", @class = "MBA" }, new { studentNumber = "MB-04", @class = "MBB", stream = "Red" });
        // MB-02 becomes inactive in the source term, MB-03 is recorded in the target term by an
        // exclusion there, and MB-01 gets master status Left. Each removes one student from the
        // result.
        await Exclude("2082", "T1", "MBA", "MB-02");
        await Exclude("2082", "T2", "MBA", "MB-03");
        await Import("update", Student("MB-01", "Kai", "Between", status: "Left"));

        var between = await Data("/api/Basic/missing-between-terms?academicYear=2082&sourceTerm=T1&targetTerm=T2");
        Assert.Equal(["MB-04"], Numbers(between));
        Assert.Equal(["MBB", "Red"], new[] { "class", "stream" }.Select(p => Text(between[0], p)));

        // An empty targetTerm is refused with 400.
        await Send(HttpMethod.Get, "/api/Basic/missing-between-terms?academicYear=2082&sourceTerm=T1&targetTerm=", expected: HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task Term_placement_of_an_unknown_student_fails()
    {
        // A placement row for an unknown number fails the whole call with 500, and nothing is
        // added to that term.
        var failed = await Post("/api/Basic/bulk", new { rows = new[] { new { studentTermId = 0, studentNumber = "ZZ-99", academicYear = "2083", term = "T1", @class = "ZZA" } } },
            HttpStatusCode.InternalServerError);
        Assert.False(failed.GetProperty("success").GetBoolean());
        Assert.Empty((await Roster("2083", "T1")).EnumerateArray());
    }
}

/*
 * Drives the program's assessment endpoints end to end over HTTP through the shared ApiFixture,
 * creating subjects, papers, assessment configurations, class subject lists, enrolments and marks
 * with small helpers that post JSON and pull ids out of the data property of each reply. Build
 * combines those helpers into one two-paper configuration, while Enrol and ConfigureClass prepare
 * the students and class subjects that the marks and optional-subject tests need. Because the
 * database and program outlive each test, tests key their data by their own codes, years and
 * classes, and the grade-scale bands of the marks test are deleted in finally.
 */
using System.Net;
using System.Text.Json;

namespace SchoolApi.Tests;

/// <summary>
/// Assessment jobs A1-A12: subjects, papers, components, assessment configurations, grade scale,
/// class and optional subjects, marks. Each test uses its own subject codes, academic years, classes
/// and student numbers, because the database is shared with the other tests.
/// </summary>
[Collection("api")]
public class AssessmentTests(ApiFixture api)
{
    /// <summary>
    /// Base route of the assessment configuration endpoints; /configuration, /paper, /component,
    /// /copy and /structure are appended to it.
    /// </summary>
    private const string Config = "/api/assessment-configuration";

    /// <summary>
    /// Thin wrappers over ApiFixture.Send that default the expected status to 200 OK, so a test
    /// fails at once on any other status.
    /// </summary>
    private Task<JsonElement> Send(HttpMethod method, string url, object? body = null, HttpStatusCode expected = HttpStatusCode.OK) =>
        api.Send(method, url, body, expected);

    private Task<JsonElement> Post(string url, object body, HttpStatusCode expected = HttpStatusCode.OK) =>
        api.Send(HttpMethod.Post, url, body, expected);

    private Task<JsonElement> Get(string url, HttpStatusCode expected = HttpStatusCode.OK) => api.Send(HttpMethod.Get, url, null, expected);

    /// <summary>
    /// Unwraps the data property of a JSON reply; a non-JSON reply gives the default element, on
    /// which GetProperty throws.
    /// </summary>
    private async Task<JsonElement> Data(string url) => (await Get(url)).GetProperty("data");

    /// <summary>
    /// GetProperty throws when the property is absent, so tests that read fields which may be left
    /// out use TryGetProperty instead.
    /// </summary>
    private static string Text(JsonElement element, string property) => element.GetProperty(property).GetString()!;

    private static int Int(JsonElement element, string property) => element.GetProperty(property).GetInt32();

    private static IEnumerable<string> Texts(JsonElement list, string property) => list.EnumerateArray().Select(e => Text(e, property));

    private static string Message(JsonElement response) => Text(response, "message");

    /// <summary>
    /// Each code must come back 201 Created, so posting a code that the shared database already
    /// holds fails the test.
    /// </summary>
    private async Task Subjects(params string[] codes)
    {
        foreach (var code in codes)
            await Post("/api/Subjects", new { subjectCode = code, subjectName = code + " subject" }, HttpStatusCode.Created);
    }

    /// <summary>
    /// Creates an active catalogue paper and returns its paperId, which ConfigPaper later links
    /// into a configuration.
    /// </summary>
    private async Task<int> Paper(string subject, string name, int order) =>
        Int((await Post("/api/Paper/subject-papers", new { subjectCode = subject, paperName = name, paperOrder = order, isActive = true })).GetProperty("data"), "paperId");

    private async Task<int> PaperComponent(int paperId, string code, decimal maxScore) =>
        Int((await Post("/api/Paper/components", new { paperId, componentCode = code, maxScore, isActive = true })).GetProperty("data"), "componentId");

    /// <summary>Adds the students to the master list and to the term (stream North, category Day); returns number → StudentTermId.</summary>
    internal async Task<Dictionary<string, int>> Enrol(string year, string term, string cls, params string[] numbers)
    {
        // Upserts the students into the master list before adding them to the term by student
        // number, then reads the roster for the whole year and term, not only the class;
        // ToDictionary throws if a number occurs twice there.
        await Post("/api/Master/bulk-upsert", numbers.Select(n => new { studentNumber = n, firstName = "F" + n, lastName = "L" + n }).ToArray());
        await Post("/api/Basic/add-students-to-term", new
        {
            academicYear = year, term, students = numbers.Select(n => new { studentNumber = n, @class = cls, stream = "North", category = "Day" })
        });
        var roster = await Data($"/api/Basic/by-year-term-class?academicYear={year}&term={term}");
        return roster.EnumerateArray().ToDictionary(s => Text(s, "studentNumber"), s => Int(s, "studentTermId"));
    }

    /// <summary>
    /// Sends each subject with its compulsory flag and an optional place limit; A9 shows that a
    /// second call replaces the class's earlier list for that year and term.
    /// </summary>
    internal Task<JsonElement> ConfigureClass(string year, string term, string cls, params (string Code, bool Compulsory, int? Max)[] subjects) =>
        Post("/api/OptionalSubjects/configure-class", new
        {
            academicYear = year, term, @class = cls,
            subjects = subjects.Select(s => new { subjectCode = s.Code, isCompulsory = s.Compulsory, maxStudents = s.Max })
        });

    /// <summary>
    /// Replaces one student term's optional choices; an empty array clears them, which the last
    /// test relies on.
    /// </summary>
    private Task<JsonElement> SaveChoices(int studentTermId, string[] codes, HttpStatusCode expected = HttpStatusCode.OK) =>
        Post("/api/OptionalSubjects/save-student-subjects", new { studentTermId, subjectCodes = codes }, expected);

    /// <summary>
    /// Saves the configuration for year, term, class and subject and returns its id; A6 shows the
    /// same keys give back the same id.
    /// </summary>
    private async Task<int> Configuration(string year, string term, string cls, string subject) =>
        Int((await Post(Config + "/configuration", new { academicYear = year, term, className = cls, subjectCode = subject })).GetProperty("data"), "assessmentConfigurationId");

    /// <summary>
    /// Links a catalogue paper into a configuration and returns the configurationPaperId; A6 shows
    /// linking the same paper again returns the same id and only changes the display order.
    /// </summary>
    private async Task<int> ConfigPaper(int configurationId, int paperId, int order) =>
        Int((await Post(Config + "/paper", new { assessmentConfigurationId = configurationId, paperId, displayOrder = order })).GetProperty("data"), "configurationPaperId");

    /// <summary>
    /// Returns the configurationComponentId; max and weight stay null unless given, which suits
    /// CALCULATED and RESULT components, while the refusal test shows an ASSESSMENT component
    /// without a maximum is rejected.
    /// </summary>
    private async Task<int> Component(int configurationPaperId, string code, string type, decimal? max = null, decimal? weight = null, int order = 1) =>
        Int((await Post(Config + "/component", new
        {
            configurationPaperId, componentCode = code, componentType = type, maxScore = max, weightPercentage = weight, componentOrder = order
        })).GetProperty("data"), "configurationComponentId");

    /// <summary>
    /// Builds the structure query; A5 shows term and class match regardless of case.
    /// </summary>
    private static string Structure(string year, string term, string cls, string subject) =>
        $"{Config}/structure?academicYear={year}&term={term}&className={cls}&subjectCode={subject}";

    /// <summary>
    /// C maps a key to its configurationComponentId, with paper 2's TOTAL keyed P2TOTAL because
    /// paper 1's TOTAL already holds that key; Paper1 and Paper2 are configuration paper ids, not
    /// catalogue paper ids.
    /// </summary>
    internal sealed record Setup(int ConfigurationId, int Paper1, int Paper2, Dictionary<string, int> C);

    /// <summary>
    /// A subject with two papers, configured for the year/term/class: paper 1 has A1, A2 (out of 3),
    /// CW (CALCULATED, 20%), EOT (out of 100, 80%) and TOTAL (RESULT); paper 2 has EXAM (out of 50) and TOTAL.
    /// </summary>
    internal async Task<Setup> Build(string year, string term, string cls, string subject)
    {
        await Subjects(subject);
        var id = await Configuration(year, term, cls, subject);
        // Each Paper call creates the catalogue paper that ConfigPaper then links, with display
        // orders 1 and 2 matching the paper orders.
        var p1 = await ConfigPaper(id, await Paper(subject, "Paper 1", 1), 1);
        var p2 = await ConfigPaper(id, await Paper(subject, "Paper 2", 2), 2);
        // EOT passes max 100, weight 80 and order 4 by position; CW has only a weight and each
        // TOTAL has neither. The initializer's awaits run in written order, so components are
        // created paper by paper in componentOrder.
        var c = new Dictionary<string, int>
        {
            ["A1"] = await Component(p1, "A1", "ASSESSMENT", 3, order: 1),
            ["A2"] = await Component(p1, "A2", "ASSESSMENT", 3, order: 2),
            ["CW"] = await Component(p1, "CW", "CALCULATED", weight: 20, order: 3),
            ["EOT"] = await Component(p1, "EOT", "ASSESSMENT", 100, 80, 4),
            ["TOTAL"] = await Component(p1, "TOTAL", "RESULT", order: 5),
            ["EXAM"] = await Component(p2, "EXAM", "ASSESSMENT", 50, order: 1),
            ["P2TOTAL"] = await Component(p2, "TOTAL", "RESULT", order: 2),
        };
        return new Setup(id, p1, p2, c);
    }

    /// <summary>
    /// Each row names a configurationComponentId from Setup.C, not a catalogue componentId; a null
    /// mark goes out as JSON null, which the tests use to clear a stored mark.
    /// </summary>
    internal Task<JsonElement> Marks(params (int StudentTermId, int ComponentId, decimal? Mark)[] rows) =>
        Post("/api/Marks/bulk", new { rows = rows.Select(r => new { studentTermId = r.StudentTermId, componentId = r.ComponentId, mark = r.Mark }) });

    /// <summary>
    /// kind picks the endpoint: load-grid returns a row per student and configured component,
    /// mark-entry only the components that take entered marks.
    /// </summary>
    private Task<JsonElement> Grid(string year, string term, string cls, string subject, string kind = "load-grid") =>
        Post($"/api/Marks/{kind}", new { academicYear = year, term, @class = cls, subjectCode = subject });

    /// <summary>A grid row as "student paper component mark grade".</summary>
    private static IEnumerable<string> Cells(JsonElement grid) => grid.EnumerateArray().Select(r =>
        $"{Text(r, "studentNumber")} {Text(r, "paperName")} {Text(r, "componentCode")} " +
        $"{(r.TryGetProperty("mark", out var m) ? m.GetDecimal().ToString("0.##") : "-")} {(r.TryGetProperty("grade", out var g) ? g.GetString() : "-")}");

    // ---------------- A1-A12: one test per job ----------------

    [Fact]
    public async Task A1_subject_catalogue_keeps_unique_upper_case_codes_and_edits_them()
    {
        // Code and name are sent padded and in lower case and come back trimmed, with the code
        // upper-cased.
        var bio = (await Post("/api/Subjects", new { subjectCode = " a1bio ", subjectName = " Biology " }, HttpStatusCode.Created)).GetProperty("data");
        Assert.Equal(["A1BIO", "Biology"], new[] { Text(bio, "subjectCode"), Text(bio, "subjectName") });
        var id = Int(bio, "subjectId");
        // A1Bio differs from the saved code only in case, yet it is refused with 409 and the
        // message shows the normalised code.
        var duplicate = await Post("/api/Subjects", new { subjectCode = "A1Bio", subjectName = "Other" }, HttpStatusCode.Conflict);
        Assert.Equal("Subject code 'A1BIO' already exists.", Message(duplicate));

        // Lookup by code also answers lower-case input.
        Assert.Equal(id, Int(await Data("/api/Subjects/code/a1bio"), "subjectId"));
        Assert.Contains("A1BIO", Texts(await Data("/api/Subjects"), "subjectCode"));
        Assert.Contains("A1BIO", Texts(await Data("/api/Paper/subjects"), "subjectCode"));

        // A new code is taken by the subject's papers too.
        var paper = await Paper("A1BIO", "Theory", 1);
        // The rename normalises the new code as creation does, carries it to the paper created
        // above and leaves the old code unknown (404).
        var edited = await Send(HttpMethod.Put, $"/api/Subjects/{id}", new { subjectCode = "a1bi2", subjectName = "Life science" });
        Assert.Equal("A1BI2", Text(edited.GetProperty("data"), "subjectCode"));
        Assert.Equal("Life science", Text(await Data($"/api/Subjects/{id}"), "subjectName"));
        Assert.Equal("A1BI2", Text(await Data($"/api/Paper/subject-papers/{paper}"), "subjectCode"));
        await Get("/api/Subjects/code/A1BIO", HttpStatusCode.NotFound);

        // After the subject is deleted its paper is still readable, but its JSON no longer has a
        // subjectCode property.
        await Send(HttpMethod.Delete, $"/api/Subjects/{id}");
        await Get($"/api/Subjects/{id}", HttpStatusCode.NotFound);
        Assert.False((await Data($"/api/Paper/subject-papers/{paper}")).TryGetProperty("subjectCode", out _));
    }

    [Fact]
    public async Task A2_subjects_of_a_class_are_those_configured_for_it()
    {
        // A2ART is configured as optional, so it shows up in the class list and among the optional
        // subjects both with and without the filtering query; A2-01 is not enrolled by this test.
        await Subjects("A2ENG", "A2ART");
        await ConfigureClass("2182", "T1", "A2X", ("A2ENG", true, null), ("A2ART", false, null));
        Assert.Equal(["A2ART", "A2ENG"], Texts(await Data("/api/Subjects/class/A2X"), "subjectCode").Order());
        var optional = await Data("/api/Subjects/optional?studentNumber=A2-01&academicYear=2182&term=T1&className=A2X&stream=North");
        Assert.Contains("A2ART", Texts(optional, "subjectCode"));
        Assert.Contains("A2ART", Texts(await Data("/api/Subjects/optional"), "subjectCode"));
    }

    [Fact]
    public async Task A3_subject_papers_are_searched_edited_and_deleted()
    {
        await Subjects("A3PHY");
        var practical = await Paper("A3PHY", "Practical", 2);
        var theory = await Paper("A3PHY", "Theory", 1);
        // Practical is created first with order 2, yet search lists Theory first, so results
        // follow paperOrder; the lower-case subject code still matches.
        Assert.Equal(["Theory", "Practical"], Texts(await Data("/api/Paper/subject-papers/search?subjectCode=a3phy"), "paperName"));
        Assert.Contains(practical, (await Data("/api/Paper/subject-papers")).EnumerateArray().Select(p => Int(p, "paperId")));

        // PUT replaces every field, including switching the paper off.
        await Send(HttpMethod.Put, $"/api/Paper/subject-papers/{practical}", new { subjectCode = "A3PHY", paperName = "Practicals", paperOrder = 3, isActive = false });
        var read = await Data($"/api/Paper/subject-papers/{practical}");
        Assert.Equal("Practicals 3 False", $"{Text(read, "paperName")} {Int(read, "paperOrder")} {read.GetProperty("isActive").GetBoolean()}");

        await Send(HttpMethod.Delete, $"/api/Paper/subject-papers/{theory}");
        await Get($"/api/Paper/subject-papers/{theory}", HttpStatusCode.NotFound);
        // A second delete of the same id answers 404 rather than success.
        await Send(HttpMethod.Delete, $"/api/Paper/subject-papers/{theory}", expected: HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task A4_paper_components_are_kept_per_paper_and_go_with_it()
    {
        await Subjects("A4CHE");
        var paper = await Paper("A4CHE", "Theory", 1);
        var a1 = await PaperComponent(paper, "A1", 3);
        var eot = await PaperComponent(paper, "EOT", 100);
        // The same components are found by paper id, by subject code and inside the paper's own
        // JSON, each time as A1 then EOT.
        Assert.Equal(["A1", "EOT"], Texts(await Data($"/api/Paper/components/search?paperId={paper}"), "componentCode"));
        Assert.Equal(["A1", "EOT"], Texts(await Data("/api/Paper/components/search?subjectCode=A4CHE"), "componentCode"));
        Assert.Equal(["A1", "EOT"], Texts((await Data($"/api/Paper/subject-papers/{paper}")).GetProperty("paperComponents"), "componentCode"));

        await Send(HttpMethod.Put, $"/api/Paper/components/{eot}", new { paperId = paper, componentCode = "EOT", maxScore = 80, isActive = true });
        Assert.Equal(80m, (await Data($"/api/Paper/components/{eot}")).GetProperty("maxScore").GetDecimal());
        await Send(HttpMethod.Delete, $"/api/Paper/components/{a1}");
        await Get($"/api/Paper/components/{a1}", HttpStatusCode.NotFound);

        // Deleting the paper takes its remaining component EOT with it.
        await Send(HttpMethod.Delete, $"/api/Paper/subject-papers/{paper}");
        await Get($"/api/Paper/components/{eot}", HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task A5_structure_shows_the_configured_papers_and_components()
    {
        var setup = await Build("2185", "T1", "A5X", "A5MTC");
        // Term and class go out in lower case and still find the configuration saved as T1 and
        // A5X.
        var structure = await Data(Structure("2185", "t1", "a5x", "A5MTC"));
        Assert.Equal(setup.ConfigurationId, Int(structure.GetProperty("configuration"), "assessmentConfigurationId"));
        Assert.Equal(["Paper 1", "Paper 2"], Texts(structure.GetProperty("papers"), "paperName"));
        // Both papers' components come in one flat list, paper 1's five before paper 2's two, so
        // index 3 below is EOT.
        Assert.Equal(["A1", "A2", "CW", "EOT", "TOTAL", "EXAM", "TOTAL"], Texts(structure.GetProperty("components"), "componentCode"));
        var eot = structure.GetProperty("components")[3];
        // allowMarkEntry is true for this ASSESSMENT component; A6 shows it false for a CALCULATED
        // one.
        Assert.Equal("ASSESSMENT 100 80 True", $"{Text(eot, "componentType")} {eot.GetProperty("maxScore").GetDecimal():0} " +
            $"{eot.GetProperty("weightPercentage").GetDecimal():0} {eot.GetProperty("allowMarkEntry").GetBoolean()}");

        // An unconfigured term answers 200 with no configuration property and an empty papers
        // array.
        var none = await Data(Structure("2185", "T2", "A5X", "A5MTC"));
        Assert.False(none.TryGetProperty("configuration", out _));
        Assert.Empty(none.GetProperty("papers").EnumerateArray());
    }

    [Fact]
    public async Task A6_configuration_is_built_edited_and_switched_off()
    {
        await Subjects("A6GEO");
        var paper = await Paper("A6GEO", "Paper 1", 1);
        // Padded and lower-case keys are saved trimmed and upper-cased, and saving the same keys
        // again returns the same id instead of a second configuration.
        var saved = (await Post(Config + "/configuration", new { academicYear = " 2186 ", term = "t1", className = "a6x", subjectCode = "a6geo" })).GetProperty("data");
        Assert.Equal(["2186", "T1", "A6X", "A6GEO"], new[] { "academicYear", "term", "className", "subjectCode" }.Select(p => Text(saved, p)));
        var id = Int(saved, "assessmentConfigurationId");
        Assert.Equal(id, await Configuration("2186", "T1", "A6X", "A6GEO"));

        // Order 0 and then 2 for the same paper give one configurationPaperId; the structure below
        // shows display order 2 kept.
        var configPaper = await ConfigPaper(id, paper, 0);
        Assert.Equal(configPaper, await ConfigPaper(id, paper, 2));
        // Without a name the component takes its code as name; the type is upper-cased, and a
        // CALCULATED component reports allowMarkEntry false and isCalculated true.
        var cw = (await Post(Config + "/component", new { configurationPaperId = configPaper, componentCode = " cw ", componentType = "calculated", weightPercentage = 20 })).GetProperty("data");
        Assert.Equal("CW CW CALCULATED False True", $"{Text(cw, "componentCode")} {Text(cw, "componentName")} {Text(cw, "componentType")} " +
            $"{cw.GetProperty("allowMarkEntry").GetBoolean()} {cw.GetProperty("isCalculated").GetBoolean()}");
        var eot = await Component(configPaper, "EOT", "ASSESSMENT", 100, 80, 2);
        // Sending configurationComponentId turns the save into an edit of EOT, changing its name
        // to End of term and its maximum to 60.
        var renamed = (await Post(Config + "/component", new
        {
            configurationComponentId = eot, configurationPaperId = configPaper, componentCode = "EOT", componentName = "End of term",
            componentType = "ASSESSMENT", maxScore = 60, componentOrder = 2
        })).GetProperty("data");
        Assert.Equal("End of term 60", $"{Text(renamed, "componentName")} {renamed.GetProperty("maxScore").GetDecimal():0}");

        // Component removal answers with a message at the top level, paper removal below with a
        // success flag inside data.
        var removed = await Send(HttpMethod.Delete, $"{Config}/component/{eot}");
        Assert.Equal("Component removed successfully.", Message(removed));
        var structure = await Data(Structure("2186", "T1", "A6X", "A6GEO"));
        Assert.Equal([2], structure.GetProperty("papers").EnumerateArray().Select(p => Int(p, "displayOrder")));
        Assert.Equal(["CW"], Texts(structure.GetProperty("components"), "componentCode"));
        // Removing the configuration paper also removes CW, so the structure's component list is
        // empty.
        Assert.True((await Send(HttpMethod.Delete, $"{Config}/paper/{configPaper}")).GetProperty("data").GetProperty("success").GetBoolean());
        Assert.Empty((await Data(Structure("2186", "T1", "A6X", "A6GEO"))).GetProperty("components").EnumerateArray());

        // PATCH switches the configuration off and returns it with isActive false.
        var off = await Send(HttpMethod.Patch, $"{Config}/configuration/{id}/status", new { isActive = false });
        Assert.False(off.GetProperty("data").GetProperty("isActive").GetBoolean());
    }

    [Fact]
    public async Task A7_copy_puts_the_papers_and_components_under_another_term_and_class()
    {
        var setup = await Build("2187", "T1", "A7X", "A7MTC");
        // The target term has a leading space and the class is lower case; the copy is saved as
        // 2187, T2, A7Y with the source's subject and a new id.
        var copy = (await Post(Config + "/copy", new
        {
            sourceAssessmentConfigurationId = setup.ConfigurationId, targetAcademicYear = "2187", targetTerm = " t2", targetClassName = "a7y"
        })).GetProperty("data");
        Assert.Equal(["2187", "T2", "A7Y", "A7MTC"], new[] { "academicYear", "term", "className", "subjectCode" }.Select(p => Text(copy, p)));
        Assert.NotEqual(setup.ConfigurationId, Int(copy, "assessmentConfigurationId"));

        var structure = await Data(Structure("2187", "T2", "A7Y", "A7MTC"));
        var papers = structure.GetProperty("papers").EnumerateArray().Select(p => Int(p, "configurationPaperId")).ToList();
        Assert.Equal(["Paper 1", "Paper 2"], Texts(structure.GetProperty("papers"), "paperName"));
        Assert.Equal(["A1", "A2", "CW", "EOT", "TOTAL", "EXAM", "TOTAL"], Texts(structure.GetProperty("components"), "componentCode"));
        // Every copied component points at one of the copy's own configuration papers, none of
        // which is the source's paper 1, so the copy has papers of its own.
        Assert.All(structure.GetProperty("components").EnumerateArray(), c => Assert.Contains(Int(c, "configurationPaperId"), papers));
        Assert.DoesNotContain(setup.Paper1, papers);

        // Copying onto a target that already has this subject is refused with 400; an unknown
        // source id is refused too, tried against T3 where no copy exists.
        var again = await Post(Config + "/copy", new { sourceAssessmentConfigurationId = setup.ConfigurationId, targetAcademicYear = "2187", targetTerm = "T2", targetClassName = "A7Y" },
            HttpStatusCode.BadRequest);
        Assert.Equal("The target already has an assessment configuration for this subject.", Message(again));
        var unknown = await Post(Config + "/copy", new { sourceAssessmentConfigurationId = int.MaxValue, targetAcademicYear = "2187", targetTerm = "T3", targetClassName = "A7Y" },
            HttpStatusCode.BadRequest);
        Assert.Equal("Source assessment configuration not found.", Message(unknown));
    }

    [Fact]
    public async Task A8_grade_scale_rows_are_created_edited_and_deleted()
    {
        // Grade and remark come back trimmed, the grade upper-cased.
        var row = (await Post("/api/GradeScale", new { minMark = 1.5, maxMark = 2.5, grade = " a8 ", remark = " Try ", isActive = true }, HttpStatusCode.Created)).GetProperty("data");
        var id = Int(row, "gradeId");
        Assert.Equal("A8 Try", $"{Text(row, "grade")} {Text(row, "remark")}");
        // Min 3 above max 2 is refused with 400 and the message below.
        var refused = await Post("/api/GradeScale", new { minMark = 3, maxMark = 2, grade = "X", remark = "" }, HttpStatusCode.BadRequest);
        Assert.Equal("MinMark cannot be greater than MaxMark", Message(refused));

        // The edit lowers min to 1, renames the grade and switches the row off; the read back
        // shows all three changes.
        await Send(HttpMethod.Put, $"/api/GradeScale/{id}", new { minMark = 1, maxMark = 2, grade = "a8b", remark = "Edited", isActive = false });
        var read = await Data($"/api/GradeScale/{id}");
        Assert.Equal("A8B Edited 1 False", $"{Text(read, "grade")} {Text(read, "remark")} {read.GetProperty("minMark").GetDecimal():0} {read.GetProperty("isActive").GetBoolean()}");
        Assert.Contains(id, (await Data("/api/GradeScale")).EnumerateArray().Select(g => Int(g, "gradeId")));

        await Send(HttpMethod.Delete, $"/api/GradeScale/{id}");
        await Get($"/api/GradeScale/{id}", HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task A9_class_subjects_of_a_term_are_replaced_as_a_set()
    {
        await Subjects("A9MTC", "A9ART", "A9MUS");
        // Prints code:compulsory:max; maxStudents must be absent from the JSON when unset, since
        // TryGetProperty succeeds on a JSON null and GetInt32 would then throw.
        static IEnumerable<string> Rows(JsonElement list) => list.EnumerateArray().Select(s =>
            $"{Text(s, "subjectCode")}:{s.GetProperty("isCompulsory").GetBoolean()}:{(s.TryGetProperty("maxStudents", out var m) ? m.GetInt32() : null)}");
        const string url = "/api/OptionalSubjects/class-subjects?academicYear=2189&term=T1&class=A9X";

        // The expected order fits compulsory subjects first, then by code: A9MTC, then A9ART
        // before A9MUS.
        await ConfigureClass("2189", "T1", "A9X", ("A9MTC", true, null), ("A9ART", false, 20), ("A9MUS", false, null));
        Assert.Equal(["A9MTC:True:", "A9ART:False:20", "A9MUS:False:"], Rows(await Get(url)));
        // The second call drops A9MUS, makes A9ART compulsory and removes its limit of 20; the
        // list then holds just these two, A9ART before A9MTC as both are compulsory.
        var again = await ConfigureClass("2189", "T1", "A9X", ("A9MTC", true, null), ("A9ART", true, null));
        Assert.Equal(2, Int(again.GetProperty("data"), "subjectsConfigured"));
        Assert.Equal(["A9ART:True:", "A9MTC:True:"], Rows(await Get(url)));
        // Class subjects are kept per term, so T2 has none.
        Assert.Empty((await Get("/api/OptionalSubjects/class-subjects?academicYear=2189&term=T2&class=A9X")).EnumerateArray());

        // An empty subject list and a blank term are each refused with 400 and their own message.
        var none = await Post("/api/OptionalSubjects/configure-class", new { academicYear = "2189", term = "T1", @class = "A9X", subjects = Array.Empty<object>() },
            HttpStatusCode.BadRequest);
        Assert.Equal("No subjects provided", Message(none));
        var blank = await Post("/api/OptionalSubjects/configure-class", new { academicYear = "2189", term = " ", @class = "A9X", subjects = new[] { new { subjectCode = "A9MTC" } } },
            HttpStatusCode.BadRequest);
        Assert.Equal("Error: Academic year, term, class and subject code are required.", Message(blank));
    }

    [Fact]
    public async Task A10_students_take_the_optional_subjects_of_their_class()
    {
        await Subjects("A10MTC", "A10ART", "A10MUS");
        // Students are enrolled before the class subjects are configured; both use year 2190, term
        // T1 and class A10X.
        var ids = await Enrol("2190", "T1", "A10X", "A10-01", "A10-02", "A10-03");
        await ConfigureClass("2190", "T1", "A10X", ("A10MTC", true, null), ("A10ART", false, null), ("A10MUS", false, null));
        // Builds the register-subject body for A10ART with the given action and student numbers.
        object Register(string action, params string[] numbers) =>
            new { academicYear = "2190", term = "T1", @class = "A10X", subjectCode = "A10ART", action, studentNumbers = numbers };

        // After Enroll for A10-01 and A10-02 and Unenroll for A10-02, only A10-01 holds A10ART;
        // A10-03 chooses through save-student-subjects, one code in lower case.
        var enrolled = await Post("/api/OptionalSubjects/register-subject", Register("Enroll", "A10-01", "A10-02"));
        Assert.Equal("Successfully enrolled students in A10ART", Message(enrolled));
        var unenrolled = await Post("/api/OptionalSubjects/register-subject", Register("Unenroll", "A10-02"));
        Assert.Equal("Successfully unenrolled students in A10ART", Message(unenrolled));
        Assert.Equal("Student optional subjects saved successfully", Message(await SaveChoices(ids["A10-03"], ["a10mus", "A10ART"])));

        // Only optional subjects are offered, A10MTC being compulsory, and A10ART is marked
        // selected for A10-01.
        var available = await Get($"/api/OptionalSubjects/available-subjects?studentTermId={ids["A10-01"]}&class=A10X");
        Assert.Equal(["A10ART:True", "A10MUS:False"], available.EnumerateArray().Select(s => $"{Text(s, "subjectCode")}:{s.GetProperty("isSelected").GetBoolean()}"));

        var entry = await Get("/api/OptionalSubjects/optional-entry?academicYear=2190&term=T1&className=A10X&stream=North&category=Day");
        // Each row reads rowNum, number, selected|compulsory|still available, then selected
        // count/available count. Example: A10-02 chose nothing, so both optional subjects stay
        // available and the counts are 0/2; A10-03's choices are listed A10ART, A10MUS although
        // saved the other way round.
        Assert.Equal(["1 A10-01 A10ART|A10MTC|A10MUS 1/1", "2 A10-02 |A10MTC|A10ART, A10MUS 0/2", "3 A10-03 A10ART, A10MUS|A10MTC| 2/0"],
            entry.EnumerateArray().Select(s => $"{Int(s, "rowNum")} {Text(s, "studentNumber")} {Text(s, "selectedOptionalSubjects")}|" +
                $"{Text(s, "compulsorySubjects")}|{Text(s, "availableOptionalSubjects")} {Int(s, "optionalCount")}/{Int(s, "availableOptionalCount")}"));
        // Category Boarding finds nobody, since Enrol puts everyone in Day; with stream and
        // category left out all three students are listed.
        Assert.Empty((await Get("/api/OptionalSubjects/optional-entry?academicYear=2190&term=T1&className=A10X&stream=North&category=Boarding")).EnumerateArray());
        Assert.Equal(["A10-01", "A10-02", "A10-03"], Texts(await Get("/api/OptionalSubjects/optional-entry?academicYear=2190&term=T1&className=A10X"), "studentNumber"));
    }

    [Fact]
    public async Task A11_optional_subjects_not_carried_into_the_next_term_are_found()
    {
        await Subjects("A11ART", "A11MUS");
        // A11-03 is enrolled only in T1, so it has no target-term row to report.
        var t1 = await Enrol("2191", "T1", "A11X", "A11-01", "A11-02", "A11-03");
        var t2 = await Enrol("2191", "T2", "A11X", "A11-01", "A11-02");
        foreach (var term in new[] { "T1", "T2" })
            await ConfigureClass("2191", term, "A11X", ("A11ART", false, null), ("A11MUS", false, null));
        // A11-01 drops A11MUS between the terms while A11-02 keeps the same choice, so only A11-01
        // is expected below.
        await SaveChoices(t1["A11-01"], ["A11ART", "A11MUS"]);
        await SaveChoices(t1["A11-02"], ["A11ART"]);
        await SaveChoices(t1["A11-03"], ["A11ART"]);
        await SaveChoices(t2["A11-01"], ["A11ART"]);
        await SaveChoices(t2["A11-02"], ["A11ART"]);

        const string url = "/api/OptionalSubjects/missing-optional-subjects?academicYear=2191&sourceTerm=T1&targetTerm=T2&className=A11X";
        var row = Assert.Single((await Data(url)).EnumerateArray());
        Assert.Equal(["A11-01", "A11ART, A11MUS", "A11ART", "T1", "T2"],
            new[] { "studentNumber", "termOneOptionalSubjects", "selectedOptionalSubjects", "sourceTerm", "targetTerm" }.Select(p => Text(row, p)));
        // The reported studentTermId is the T2 one, not the T1 id.
        Assert.Equal(t2["A11-01"], Int(row, "studentTermId"));
        // Enrol puts everyone in stream North, so a South filter finds nothing.
        Assert.Empty((await Data(url + "&stream=South")).EnumerateArray());
    }

    [Fact]
    public async Task A12_marks_are_saved_in_bulk_and_shown_in_the_grids()
    {
        var setup = await Build("2192", "T1", "A12X", "A12MTC");
        var ids = await Enrol("2192", "T1", "A12X", "A12-01", "A12-02");
        await ConfigureClass("2192", "T1", "A12X", ("A12MTC", true, null));
        // Three marks for two students across both papers go in one bulk call; the expected -
        // grades assume no active grade band covers these marks.
        await Marks((ids["A12-01"], setup.C["A1"], 2), (ids["A12-01"], setup.C["EOT"], 70.5m), (ids["A12-02"], setup.C["EXAM"], 40));

        var grid = await Grid("2192", "T1", "A12X", "A12MTC");
        // Two students times seven configured components give 14 rows, including rows where no
        // mark was entered.
        Assert.Equal(14, grid.GetArrayLength());
        Assert.Contains("A12-01 Paper 1 A1 2 -", Cells(grid));
        Assert.Contains("A12-01 Paper 1 EOT 70.5 -", Cells(grid));
        Assert.Contains("A12-02 Paper 2 EXAM 40 -", Cells(grid));
        // The first row belongs to A12-01 and A1 and carries the subject type, the compulsory
        // subject list and a gradedDate property.
        var first = grid[0];
        Assert.Equal($"{ids["A12-01"]} {setup.C["A1"]} COMPULSORY A12MTC", $"{Int(first, "studentTermId")} {Int(first, "componentId")} " +
            $"{Text(first, "subjectType")} {Text(first, "compulsorySubjects")}");
        Assert.True(first.TryGetProperty("gradedDate", out _));

        // Mark entry leaves out CW and both TOTAL rows, so 2 students times 4 components (A1, A2,
        // EOT, EXAM) give 8 rows.
        var entry = await Grid("2192", "T1", "A12X", "A12MTC", "mark-entry");
        Assert.Equal(["A1", "A2", "EOT", "EXAM"], Texts(entry, "componentCode").Distinct());
        Assert.Equal(8, entry.GetArrayLength());

        // An empty rows array is refused with 400.
        await Post("/api/Marks/bulk", new { rows = Array.Empty<object>() }, HttpStatusCode.BadRequest);
    }

    // ---------------- rules the jobs rest on ----------------

    [Fact]
    public async Task Configuration_save_refuses_incomplete_or_invalid_input()
    {
        // Term T9 and class A6Y keep this configuration apart from A6's T1 and A6X in the same
        // year.
        await Subjects("A6ERR");
        var id = await Configuration("2186", "T9", "A6Y", "A6ERR");
        // Posts to the configuration route plus path, expects 400 and compares the message.
        async Task Refused(string path, object body, string message) =>
            Assert.Equal(message, Message(await Post(Config + path, body, HttpStatusCode.BadRequest)));

        await Refused("/configuration", new { academicYear = "2186", term = " ", className = "A6Y", subjectCode = "A6ERR" }, "Term is required.");
        // paperId 0 is refused as no paper given.
        await Refused("/paper", new { assessmentConfigurationId = id, paperId = 0 }, "Paper is required.");
        var configPaper = await ConfigPaper(id, await Paper("A6ERR", "Paper 1", 1), 1);
        // The component checks go in turn: an unknown type, an ASSESSMENT component without a
        // maximum, a weight over 100, and an edit of a component id that does not exist.
        await Refused("/component", new { configurationPaperId = configPaper, componentCode = "X", componentType = "exam" }, "Invalid component type.");
        await Refused("/component", new { configurationPaperId = configPaper, componentCode = "X", componentType = "ASSESSMENT" },
            "Maximum mark is required for mark entry components.");
        await Refused("/component", new { configurationPaperId = configPaper, componentCode = "X", componentType = "RESULT", weightPercentage = 101 },
            "Weight percentage must be between 0 and 100.");
        await Refused("/component", new { configurationComponentId = int.MaxValue, configurationPaperId = configPaper, componentCode = "X", componentType = "RESULT" },
            "Assessment configuration component not found.");
        // A status change for an unknown configuration answers 400, while deleting an unknown
        // component answers 200 with success false inside data.
        var status = await Send(HttpMethod.Patch, $"{Config}/configuration/{int.MaxValue}/status", new { isActive = true }, HttpStatusCode.BadRequest);
        Assert.Equal("Assessment configuration not found.", Message(status));
        var missing = (await Send(HttpMethod.Delete, $"{Config}/component/{int.MaxValue}")).GetProperty("data");
        Assert.Equal("False Component not found.", $"{missing.GetProperty("success").GetBoolean()} {Text(missing, "message")}");
    }

    [Fact]
    public async Task Components_and_papers_with_marks_are_not_removed_until_the_marks_are_cleared()
    {
        // Its own year 2194 and class A14X; the single student gets one mark on A1 of paper 1.
        var setup = await Build("2194", "T1", "A14X", "A14MTC");
        var student = (await Enrol("2194", "T1", "A14X", "A14-01"))["A14-01"];
        await ConfigureClass("2194", "T1", "A14X", ("A14MTC", true, null));
        await Marks((student, setup.C["A1"], 2));

        // Deletes a configuration component or paper and returns success flag and message as one
        // string; refusals here still come back with status 200.
        async Task<string> Delete(string what, int id)
        {
            var result = (await Send(HttpMethod.Delete, $"{Config}/{what}/{id}")).GetProperty("data");
            return $"{result.GetProperty("success").GetBoolean()} {Text(result, "message")}";
        }
        Assert.Equal("False The component has marks entered and cannot be removed.", await Delete("component", setup.C["A1"]));
        // setup.Paper1 is the configuration paper id, refused as well because A1 under it holds a
        // mark.
        Assert.Equal("False The paper has marks entered and cannot be removed.", await Delete("paper", setup.Paper1));

        // Saving a null mark clears A1's mark, after which both removals succeed and only Paper 2
        // remains.
        await Marks((student, setup.C["A1"], null));
        Assert.Equal("True Component removed successfully.", await Delete("component", setup.C["A1"]));
        Assert.Equal("True Paper removed successfully.", await Delete("paper", setup.Paper1));
        Assert.Equal(["Paper 2"], Texts((await Data(Structure("2194", "T1", "A14X", "A14MTC"))).GetProperty("papers"), "paperName"));
    }

    [Fact]
    public async Task Marks_make_the_calculated_and_result_components_and_their_grades()
    {
        // Year 2193 and class A13X keep these marks apart from A12's.
        var setup = await Build("2193", "T1", "A13X", "A13MTC");
        var ids = await Enrol("2193", "T1", "A13X", "A13-01", "A13-02");
        await ConfigureClass("2193", "T1", "A13X", ("A13MTC", true, null));
        var grades = new List<int>();
        // Three bands cover 0 to 100: F9 below 50, C5 from 50 to 79.99, D1 from 80; their ids are
        // kept for the deletion in finally.
        foreach (var (min, max, grade) in new[] { (0m, 49.99m, "F9"), (50m, 79.99m, "C5"), (80m, 100m, "D1") })
            grades.Add(Int((await Post("/api/GradeScale", new { minMark = min, maxMark = max, grade, remark = grade + " remark", isActive = true },
                HttpStatusCode.Created)).GetProperty("data"), "gradeId"));
        try
        {
            // ann and ben are the StudentTermIds of the two students.
            int ann = ids["A13-01"], ben = ids["A13-02"];
            // A pair sent twice keeps its highest mark; CW takes no entered marks; a NULL mark clears one.
            await Marks((ann, setup.C["A1"], 2), (ann, setup.C["A1"], 3), (ann, setup.C["A2"], 2), (ann, setup.C["EOT"], 70),
                (ann, setup.C["CW"], 20), (ben, setup.C["A1"], 1), (ben, setup.C["EXAM"], 45));
            // Clears ben's A1 mark from the first call, so his paper 1 rows end up empty.
            await Marks((ben, setup.C["A1"], null));

            // The expected numbers fit a weighted calculation graded by percentage of the maximum:
            // CW = (3 + 2) / (3 + 3) × 20 = 16.67, about 83% and so D1; TOTAL = 16.67 + 70 × 80 /
            // 100 = 72.67, C5; A2 is 2 of 3, 67%, C5; EXAM 45 of 50 is 90, D1, as is paper 2's
            // TOTAL. The 20 sent for CW did not replace its computed value, and Ann has no EXAM
            // mark, so her paper 2 rows stay empty.
            Assert.Equal([
                "A13-01 Paper 1 A1 3 D1", "A13-01 Paper 1 A2 2 C5", "A13-01 Paper 1 CW 16.67 D1", "A13-01 Paper 1 EOT 70 C5",
                "A13-01 Paper 1 TOTAL 72.67 C5", "A13-01 Paper 2 EXAM - -", "A13-01 Paper 2 TOTAL - -",
                "A13-02 Paper 1 A1 - -", "A13-02 Paper 1 A2 - -", "A13-02 Paper 1 CW - -", "A13-02 Paper 1 EOT - -",
                "A13-02 Paper 1 TOTAL - -", "A13-02 Paper 2 EXAM 45 D1", "A13-02 Paper 2 TOTAL 90 D1"], Cells(await Grid("2193", "T1", "A13X", "A13MTC")));
            // The first grid row, A13-01's A1, carries the remark of its D1 band.
            Assert.Equal("D1 remark", Text((await Grid("2193", "T1", "A13X", "A13MTC"))[0], "remark"));

            // An inactive configuration has no grid.
            await Send(HttpMethod.Patch, $"{Config}/configuration/{setup.ConfigurationId}/status", new { isActive = false });
            // Once the configuration is switched off, the same grid request returns no rows.
            Assert.Equal(0, (await Grid("2193", "T1", "A13X", "A13MTC")).GetArrayLength());
        }
        finally
        {
            // The bands are deleted even when an assertion fails, so they cannot grade marks in
            // other tests sharing the database, such as A12, which expects no grades.
            foreach (var id in grades) await Send(HttpMethod.Delete, $"/api/GradeScale/{id}");
        }
    }

    [Fact]
    public async Task Optional_subject_choices_keep_to_the_class_and_its_places()
    {
        await Subjects("A15MTC", "A15ART");
        // A15ART is optional with a limit of one place; A15MTC is compulsory.
        var ids = await Enrol("2195", "T1", "A15X", "A15-01", "A15-02");
        await ConfigureClass("2195", "T1", "A15X", ("A15MTC", true, null), ("A15ART", false, 1));

        await SaveChoices(ids["A15-01"], ["A15ART"]);
        // With A15-01 holding the only place, A15-02's choice is refused with 400; choosing the
        // compulsory A15MTC is refused as well.
        Assert.Equal("Database error: The subject has no places left.", Message(await SaveChoices(ids["A15-02"], ["A15ART"], HttpStatusCode.BadRequest)));
        Assert.Equal("Database error: Only optional subjects of the student's class can be chosen.",
            Message(await SaveChoices(ids["A15-02"], ["A15MTC"], HttpStatusCode.BadRequest)));

        // An empty list removes every choice, which frees the place.
        await SaveChoices(ids["A15-01"], []);
        // After A15-01's choices are cleared, A15-02 takes the freed place, and the entry grid
        // shows A15-01 with an empty selection.
        await SaveChoices(ids["A15-02"], ["A15ART"]);
        var grid = await Get("/api/OptionalSubjects/optional-entry?academicYear=2195&term=T1&className=A15X&stream=North&category=Day");
        Assert.Equal(["A15-01:", "A15-02:A15ART"], grid.EnumerateArray().Select(s => $"{Text(s, "studentNumber")}:{Text(s, "selectedOptionalSubjects")}"));
    }
}

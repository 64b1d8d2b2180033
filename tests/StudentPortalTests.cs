/*
 * Drives the student portal end to end over HTTP. Students are seeded through the master and term
 * endpoints and given a login by an administrator-signed provision call. They then log in and use
 * their own bearer token against the portal's profile, password, attendance, assessment and
 * timetable views. Send is the single path for every request: it checks the expected status and
 * returns the parsed JSON body, and the small helpers wrap it per endpoint. Tests that need
 * attendance, marks or lessons borrow the setup helpers of the attendance, assessment and
 * timetable test classes with the same fixture.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace SchoolApi.Tests;

/// <summary>
/// Student portal jobs M7-M10: login with a JWT, own profile and password change, own attendance,
/// assessment and timetable, and an administrator provisioning a student's login. No code of the program issues an Admin token, so
/// these tests sign one with the Jwt settings the program validates, as an outside sign-in would.
/// Each test uses its own student numbers, academic years and classes.
/// </summary>
[Collection("api")]
public class StudentPortalTests(ApiFixture api)
{
    private const string Portal = "/api/StudentPortal";

    /// <summary>A token with the given role, signed like the program's own with src/appsettings.json's Jwt settings.</summary>
    private static string SignToken(string name, string role)
    {
        // Reads the copy of appsettings.json in the test output folder, so its Issuer, Audience
        // and Key must match what the running program validates, or the admin calls would be
        // rejected.
        using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
        var jwt = settings.RootElement.GetProperty("Jwt");
        // Name and role go in as ClaimTypes URIs, whose names end in "/name" and "/role", the same
        // suffixes M7 looks for in the program's own tokens. The token is HMAC-SHA256 signed with
        // the UTF-8 bytes of Key and lasts ten minutes.
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = jwt.GetProperty("Issuer").GetString(),
            Audience = jwt.GetProperty("Audience").GetString(),
            Subject = new ClaimsIdentity([new Claim(ClaimTypes.Name, name), new Claim(ClaimTypes.Role, role)]),
            Expires = DateTime.UtcNow.AddMinutes(10),
            SigningCredentials = new SigningCredentials(
                new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt.GetProperty("Key").GetString()!)), SecurityAlgorithms.HmacSha256)
        });
    }

    /// <summary>
    /// Signed once, when the class is first used, and shared by every test here, so its ten-minute
    /// lifetime starts at that moment.
    /// </summary>
    private static readonly string AdminToken = SignToken("portal-admin", "SystemAdmin");

    /// <summary>
    /// Sends one request, with a JSON body only when body is not null and a bearer header only when
    /// token is not null, and asserts that the status equals expected. Returns the parsed body, or
    /// a default JsonElement when the response is empty or not JSON; GetProperty throws on that
    /// default.
    /// </summary>
    private async Task<JsonElement> Send(HttpMethod method, string url, object? body, string? token, HttpStatusCode expected = HttpStatusCode.OK)
    {
        using var request = new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) };
        if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var response = await api.Client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // The failure message carries the method, URL, numeric status and response body, so a
        // wrong status shows what the server said.
        Assert.True(response.StatusCode == expected, $"{method} {url}: {(int)response.StatusCode} {text}");
        // Clone detaches the root element from the parsed document, so it can be returned and read
        // after this method ends.
        return text.Length > 0 && response.Content.Headers.ContentType?.MediaType?.Contains("json") == true
            ? JsonDocument.Parse(text).RootElement.Clone() : default;
    }

    /// <summary>
    /// Seeds students in two steps: master records first, each with gender F and house Kagwa, then
    /// a placement in the given year and term with stream East. Neither call carries a token. M7
    /// expects exactly these values back in the login profile.
    /// </summary>
    private async Task AddStudents(string year, string term, params (string Number, string First, string Last, string Class)[] students)
    {
        await Send(HttpMethod.Post, "/api/Master/bulk-insert",
            students.Select(s => new { studentNumber = s.Number, firstName = s.First, lastName = s.Last, gender = "F", defaultHouse = "Kagwa" }), null);
        await Send(HttpMethod.Post, "/api/Basic/add-students-to-term",
            new { academicYear = year, term, students = students.Select(s => new { studentNumber = s.Number, @class = s.Class, stream = "East" }) }, null);
    }

    /// <summary>
    /// Uses the administrator token unless another is given; passing a student's token is how the
    /// role check is exercised.
    /// </summary>
    private Task<JsonElement> Provision(string number, string password, HttpStatusCode expected = HttpStatusCode.OK, string? token = null) =>
        Send(HttpMethod.Post, $"{Portal}/accounts/provision", new { studentNumber = number, password }, token ?? AdminToken, expected);

    private Task<JsonElement> Login(string number, string password, HttpStatusCode expected = HttpStatusCode.OK) =>
        Send(HttpMethod.Post, $"{Portal}/login", new { studentNumber = number, password }, null, expected);

    /// <summary>
    /// Logs in expecting 200 and returns data.token, so a failed login stops the test at Send's
    /// assertion.
    /// </summary>
    private async Task<string> Token(string number, string password) => Text((await Login(number, password)).GetProperty("data"), "token");

    private Task<JsonElement> Me(string? token, HttpStatusCode expected = HttpStatusCode.OK) => Send(HttpMethod.Get, $"{Portal}/me", null, token, expected);

    private Task<JsonElement> ChangePassword(string token, string current, string next, HttpStatusCode expected = HttpStatusCode.OK) =>
        Send(HttpMethod.Post, $"{Portal}/change-password", new { currentPassword = current, newPassword = next }, token, expected);

    /// <summary>
    /// The ! only silences the null warning; a missing property throws KeyNotFoundException from
    /// GetProperty.
    /// </summary>
    private static string Text(JsonElement element, string property) => element.GetProperty(property).GetString()!;

    /// <summary>The student's own rows of a view (attendance, assessment, timetable), each as ParentTests.Show gives it.</summary>
    private async Task<List<string>> Mine(string view, string token, params string[] properties) =>
        (await Send(HttpMethod.Get, $"{Portal}/{view}", null, token)).EnumerateArray().Select(r => ParentTests.Show(r, properties)).ToList();

    /// <summary>
    /// Reads data.mustChangePassword from a login response; provisioning sets it and a successful
    /// change clears it, as M8 and the reset test show.
    /// </summary>
    private static bool MustChange(JsonElement login) => login.GetProperty("data").GetProperty("mustChangePassword").GetBoolean();

    // ---------------- M7-M10: one test per job ----------------

    [Fact]
    public async Task M10_admin_provisions_a_student_login()
    {
        await AddStudents("2061", "T1", ("SP10-01", "Ada", "Provision", "P10A"));

        var provisioned = await Provision("SP10-01", "first-pass");
        Assert.True(provisioned.GetProperty("success").GetBoolean());
        // A successful provision returns the student number as data.
        Assert.Equal("SP10-01", Text(provisioned, "data"));
        Assert.Equal("Student portal account provisioned.", Text(provisioned, "message"));
        // The provisioned password works at once, but the login is flagged for a password change.
        Assert.True(MustChange(await Login("SP10-01", "first-pass")));
    }

    [Fact]
    public async Task M7_two_students_log_in_and_each_token_names_its_own_student()
    {
        // Two students in different classes, so a mixed-up token or profile would show the wrong
        // class.
        await AddStudents("2062", "T2", ("SP7-01", "Bea", "Login", "P7A"), ("SP7-02", "Cal", "Login", "P7B"));
        await Provision("SP7-01", "bea-pass");
        await Provision("SP7-02", "cal-pass");

        foreach (var (number, password, name, cls) in new[] { ("SP7-01", "bea-pass", "Bea Login", "P7A"), ("SP7-02", "cal-pass", "Cal Login", "P7B") })
        {
            var login = (await Login(number, password)).GetProperty("data");
            var claims = new JsonWebTokenHandler().ReadJsonWebToken(Text(login, "token"));
            // The program's token carries the student number, not the student's name, as its name
            // claim and Student as its role; both are found by ClaimTypes URI suffix.
            Assert.Equal(number, claims.Claims.Single(c => c.Type.EndsWith("/name")).Value);
            Assert.Equal("Student", claims.Claims.Single(c => c.Type.EndsWith("/role")).Value);
            Assert.True(login.GetProperty("expiresAt").GetDateTime() > DateTime.UtcNow);
            var profile = login.GetProperty("profile");
            // The profile values trace back to AddStudents: the first and last name joined, gender
            // F, house Kagwa, the term placement and stream East.
            Assert.Equal([number, name, "F", "Kagwa", "2062", "T2", cls, "East"],
                new[] { "studentNumber", "studentName", "gender", "house", "academicYear", "term", "class", "stream" }.Select(p => Text(profile, p)));
            Assert.True(profile.GetProperty("studentTermId").GetInt32() > 0);
        }
    }

    [Fact]
    public async Task M8_each_student_reads_own_profile_and_changes_own_password()
    {
        await AddStudents("2063", "T1", ("SP8-01", "Dan", "Profile", "P8A"), ("SP8-02", "Eva", "Profile", "P8B"));
        await Provision("SP8-01", "dan-pass");
        await Provision("SP8-02", "eva-pass");
        var dan = await Token("SP8-01", "dan-pass");
        var eva = await Token("SP8-02", "eva-pass");

        // Each token reads only its own profile; the class field tells the two apart.
        var danProfile = (await Me(dan)).GetProperty("data");
        Assert.Equal(["SP8-01", "Dan Profile", "P8A"], new[] { "studentNumber", "studentName", "class" }.Select(p => Text(danProfile, p)));
        var evaProfile = (await Me(eva)).GetProperty("data");
        Assert.Equal(["SP8-02", "P8B"], new[] { "studentNumber", "class" }.Select(p => Text(evaProfile, p)));

        var changed = await ChangePassword(dan, "dan-pass", "dan-new-pass");
        Assert.Equal("Password changed successfully.", Text(changed, "message"));
        // After the change, the new password logs in without the change flag and the old one is
        // refused with 401. The other student's flag is untouched.
        Assert.False(MustChange(await Login("SP8-01", "dan-new-pass")));
        await Login("SP8-01", "dan-pass", HttpStatusCode.Unauthorized);
        Assert.True(MustChange(await Login("SP8-02", "eva-pass")));
    }

    [Fact]
    public async Task M9_each_student_reads_own_attendance_assessment_and_timetable()
    {
        await AddStudents("2068", "T1", ("SP9-01", "Jo", "Own", "P9A"), ("SP9-02", "Kim", "Own", "P9B"));
        // Per student: number, password, class, subject code, attendance status and exam mark. The
        // two differ in every field, so a row reaching the other token would fail the match.
        var students = new[] { ("SP9-01", "jo-pass", "P9A", "SP9MTC", "Present", 45m), ("SP9-02", "kim-pass", "P9B", "SP9ENG", "Absent", 20m) };
        var attendance = new AttendanceTests(api);
        // One attendance period serves both classes; its name and 07:30 start come back in each
        // attendance row.
        var session = await attendance.CreateSession("M9 Morning", new TimeSpan(7, 30, 0), new TimeSpan(12, 0, 0), active: false);
        var assessment = new AssessmentTests(api);
        var tokens = new List<string>();
        // For each student: provision and log in, record attendance for 2031-03-03, set up the
        // subject for the class, and enter an exam mark against the studentTermId from the login
        // profile.
        foreach (var (number, password, cls, subject, status, exam) in students)
        {
            await Provision(number, password);
            var login = (await Login(number, password)).GetProperty("data");
            tokens.Add(Text(login, "token"));
            await attendance.Save("2068", cls, "2031-03-03", session, (number, status));
            var setup = await assessment.Build("2068", "T1", cls, subject);
            await assessment.ConfigureClass("2068", "T1", cls, (subject, true, null));
            await assessment.Marks((login.GetProperty("profile").GetProperty("studentTermId").GetInt32(), setup.C["EXAM"], exam));
            // The report cache is refreshed per class after that class's marks are entered and
            // before any assessment read.
            await Send(HttpMethod.Post, "/api/ReportCache/refresh", new { academicYear = "2068", term = "T1", @class = cls }, null);
        }
        var timetable = new TimetableTests(api);
        // One teacher takes SP9MTC with P9A and SP9ENG with P9B.
        await timetable.Teacher(9951, "2068", ("SP9MTC", "P9A", null, 1), ("SP9ENG", "P9B", null, 1));
        var periods = await timetable.Periods("2068");
        // The term dates cover Monday 2031-03-03 to Friday 2031-03-07, the week in which the two
        // lessons below are dated.
        await Send(HttpMethod.Post, "/api/reports/term-setup/set-dates",
            new { academicYear = "2068", term = "T1", termBegin = "2031-03-03", termEnd = "2031-03-07", nextTermBegin = "2031-04-07" }, null);
        // Monday's lesson uses the first period and Tuesday's the second.
        await timetable.SaveWeek(9951, "2031-03-03",
            [TimetableTests.Lesson(99511, "2031-03-03", periods[0]), TimetableTests.Lesson(99512, "2031-03-04", periods[1])]);

        // Each token returns only its own attendance row: Present for the first student and Absent
        // for the second.
        Assert.Equal(["2031-03-03T00:00:00 M9 Morning 07:30:00 Present"], await Mine("attendance", tokens[0], "attendanceDate", "periodName", "startTime", "status"));
        Assert.Equal(["2031-03-03T00:00:00 M9 Morning 07:30:00 Absent"], await Mine("attendance", tokens[1], "attendanceDate", "periodName", "startTime", "status"));
        // Exam marks of 45 and 20 are expected back as 90 and 40, both as the total and in the
        // last column, and only the token's own subject appears.
        Assert.Equal(["SP9-01 SP9MTC 90 - 90"], await Mine("assessment", tokens[0], "studentNumber", "subjectCode", "totalScore", "paper1Score", "paper2Score"));
        Assert.Equal(["SP9-02 SP9ENG 40 - 40"], await Mine("assessment", tokens[1], "studentNumber", "subjectCode", "totalScore", "paper1Score", "paper2Score"));
        // Monday's first period shows as day 1, period 1 for P9A, and Tuesday's second period as
        // day 2, period 2 for P9B. Neither student sees the other class's lesson.
        Assert.Equal(["P9A 1 1 SP9MTC"], await Mine("timetable", tokens[0], "class", "dayOfWeek", "periodNumber", "subjectCode"));
        Assert.Equal(["P9B 2 2 SP9ENG"], await Mine("timetable", tokens[1], "class", "dayOfWeek", "periodNumber", "subjectCode"));
    }

    // ---------------- Rules and error paths ----------------

    [Fact]
    public async Task Mistakes_are_refused_with_their_message()
    {
        await AddStudents("2064", "T1", ("SPX-01", "Fay", "Mistake", "PXA"));
        await Provision("SPX-01", "fay-pass");

        // A wrong password for a known student and an unknown number both give 401 with the same
        // message, so the two cases cannot be told apart from the reply.
        var wrong = await Login("SPX-01", "not-fay", HttpStatusCode.Unauthorized);
        Assert.False(wrong.GetProperty("success").GetBoolean());
        Assert.Equal("Invalid student number or password.", Text(wrong, "message"));
        Assert.Equal("Invalid student number or password.", Text(await Login("SPX-99", "fay-pass", HttpStatusCode.Unauthorized), "message"));

        // Provisioning checks that an active student with the number exists and that the password
        // has at least 6 characters; "short" has 5.
        var unknown = await Provision("SPX-99", "some-pass", HttpStatusCode.BadRequest);
        Assert.Equal("An active student with this number was not found.", Text(unknown, "message"));
        Assert.Equal("Password must be at least 6 characters.", Text(await Provision("SPX-01", "short", HttpStatusCode.BadRequest), "message"));

        // Role rules: no token gives 401, a Student token on provisioning gives 403, and the admin
        // token on the student's own profile also gives 403.
        await Me(null, HttpStatusCode.Unauthorized);
        var fay = await Token("SPX-01", "fay-pass");
        await Provision("SPX-01", "fay-pass", HttpStatusCode.Forbidden, fay);
        await Me(AdminToken, HttpStatusCode.Forbidden);
        // A wrong current password gives 400, and the login that follows shows the old password
        // still works.
        Assert.Equal("Current password is incorrect.", Text(await ChangePassword(fay, "not-fay", "fay-next", HttpStatusCode.BadRequest), "message"));
        await Login("SPX-01", "fay-pass");
    }

    [Fact]
    public async Task Provisioning_again_resets_a_changed_password_and_asks_for_a_change_again()
    {
        await AddStudents("2065", "T1", ("SPR-01", "Gil", "Reset", "PRA"));
        await Provision("SPR-01", "gil-pass");
        await ChangePassword(await Token("SPR-01", "gil-pass"), "gil-pass", "gil-own");

        // Provisioning an existing account replaces whatever password the student set and turns
        // the change flag back on.
        await Provision("SPR-01", "gil-reset");
        await Login("SPR-01", "gil-own", HttpStatusCode.Unauthorized);
        Assert.True(MustChange(await Login("SPR-01", "gil-reset")));
    }

    [Fact]
    public async Task An_inactive_student_cannot_log_in_be_provisioned_or_use_an_old_token()
    {
        await AddStudents("2066", "T1", ("SPI-01", "Hal", "Inactive", "PIA"));
        await Provision("SPI-01", "hal-pass");
        var hal = await Token("SPI-01", "hal-pass");
        // Marks the student Inactive in the master record through the bulk update; the token
        // obtained earlier stays signed and unexpired.
        await Send(HttpMethod.Post, "/api/Master/bulk-update", new[] { new { studentNumber = "SPI-01", status = "Inactive" } }, null);

        // Login and provisioning both need an active student. The old token is still accepted, yet
        // /me answers 404 and change-password answers 400, each with its own message.
        await Login("SPI-01", "hal-pass", HttpStatusCode.Unauthorized);
        Assert.Equal("An active student with this number was not found.", Text(await Provision("SPI-01", "hal-pass", HttpStatusCode.BadRequest), "message"));
        Assert.Equal("Student profile not found.", Text(await Me(hal, HttpStatusCode.NotFound), "message"));
        Assert.Equal("Student account could not be verified.", Text(await ChangePassword(hal, "hal-pass", "hal-next", HttpStatusCode.BadRequest), "message"));
    }

    [Fact]
    public async Task The_profile_shows_the_latest_active_term_and_a_student_with_none_still_logs_in()
    {
        await AddStudents("2067", "T1", ("SPT-01", "Ivy", "Terms", "PTA"));
        // A second placement in the same year, in T2 and class PTB, without a stream.
        await Send(HttpMethod.Post, "/api/Basic/add-students-to-term",
            new { academicYear = "2067", term = "T2", students = new[] { new { studentNumber = "SPT-01", @class = "PTB" } } }, null);
        await Provision("SPT-01", "ivy-pass");
        var ivy = await Token("SPT-01", "ivy-pass");
        async Task<string> Placement()
        {
            var profile = (await Me(ivy)).GetProperty("data");
            // The program leaves null properties out of its JSON.
            string? Opt(string p) => profile.TryGetProperty(p, out var value) ? value.GetString() : null;
            // Encodes the profile as term, class and whether studentTermId is positive; an absent
            // term or class leaves its slot blank.
            return $"{Opt("term")}/{Opt("class")}/{profile.GetProperty("studentTermId").GetInt32() > 0}";
        }
        Task Exclude(string term, string cls) => Send(HttpMethod.Post, "/api/Basic/exclude-student-from-term",
            new { academicYear = "2067", term, @class = cls, students = new[] { new { studentNumber = "SPT-01" } } }, null);

        // With placements in T1 and T2, the profile reports T2. Excluding T2 falls back to T1, and
        // excluding both leaves no term, no class and no positive studentTermId.
        Assert.Equal("T2/PTB/True", await Placement());
        await Exclude("T2", "PTB");
        Assert.Equal("T1/PTA/True", await Placement());
        await Exclude("T1", "PTA");
        Assert.Equal("//False", await Placement());
        // Without an active term, the assessment view answers 404, yet login still succeeds and
        // still returns the student's name.
        await Send(HttpMethod.Get, $"{Portal}/assessment", null, ivy, HttpStatusCode.NotFound);
        Assert.Equal("Ivy Terms", Text((await Login("SPT-01", "ivy-pass")).GetProperty("data").GetProperty("profile"), "studentName"));
    }
}

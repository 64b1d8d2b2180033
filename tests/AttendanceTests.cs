/*
 * Drives the attendance API end to end through the shared fixture and checks its JSON answers.
 * Small helpers wrap the fixture's Send for GET, POST, PUT and DELETE, unwrap the "data" envelope,
 * and flatten each JSON row into a "value|value|..." string so whole result sets compare as string
 * lists. A typical test enrols students with Enrol, writes marks with Save (bulk-session), then
 * reads a register, summary, report or history endpoint. Session and punch tests first turn off
 * every active session and add their own, because which session is current or which session a
 * punch belongs to depends on every active session.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace SchoolApi.Tests;

/// <summary>
/// Attendance jobs T1-T13: register, sessions, summaries, holidays, activities, reports, biometric
/// logs. Each test uses its own academic year (30NN), class, student numbers and dates, because the
/// database is shared with the other tests. Sessions are global: the tests that read the current
/// session or assign punches to sessions first deactivate every active session.
/// </summary>
[Collection("api")]
public class AttendanceTests(ApiFixture api)
{
    /// <summary>
    /// Used only where the raw HttpResponseMessage is needed, as in T2, to read a 500 status and a
    /// plain-text body that the JSON helpers would not return.
    /// </summary>
    private HttpClient Client => api.Client;

    /// <summary>
    /// Every call passes its expected status on to the fixture's Send; the default is 200, so a
    /// test that expects 201, 400, 404 or 500 must say so.
    /// </summary>
    private Task<JsonElement> Send(HttpMethod method, string url, object? body = null, HttpStatusCode expected = HttpStatusCode.OK) =>
        api.Send(method, url, body, expected);

    private Task<JsonElement> Post(string url, object body, HttpStatusCode expected = HttpStatusCode.OK) =>
        Send(HttpMethod.Post, url, body, expected);

    private Task<JsonElement> Get(string url, HttpStatusCode expected = HttpStatusCode.OK) => Send(HttpMethod.Get, url, null, expected);

    /// <summary>
    /// GetProperty throws KeyNotFoundException when the response has no "data" member, so this
    /// helper suits only enveloped endpoints; bare answers such as the session list go through Get.
    /// </summary>
    private async Task<JsonElement> Data(string url) => (await Get(url)).GetProperty("data");

    /// <summary>Adds the students (number, first and last name, stream) and enrols them in the class for term T1.</summary>
    private async Task Enrol(string year, string cls, params (string Number, string First, string Last, string? Stream)[] students)
    {
        // Makes two requests in order: the master insert with names only, then the T1 term
        // enrolment that adds class, stream and category.
        await Post("/api/Master/bulk-insert", students.Select(s => new { studentNumber = s.Number, firstName = s.First, lastName = s.Last }).ToArray());
        // Category comes from the stream: "S" gives Boarding and anything else, null included,
        // gives Day. This is why T1's ATT1-3 (stream S) is the only row in the category=Boarding
        // register.
        await Post("/api/Basic/add-students-to-term", new
        {
            academicYear = year, term = "T1",
            students = students.Select(s => new { studentNumber = s.Number, @class = cls, stream = s.Stream, category = s.Stream == "S" ? "Boarding" : "Day" })
        });
    }

    /// <summary>POST bulk-session: one session's marks (student number, status) for the class on a date.</summary>
    internal Task<JsonElement> Save(string year, string cls, string date, int session, params (string Number, string? Status)[] marks) =>
        Post("/api/Attendance/bulk-session", new
        {
            academicYear = year, term = "T1", className = cls, attendanceDate = date, sessionNo = session,
            records = marks.Select(m => new { studentNumber = m.Number, status = m.Status })
        });

    /// <summary>
    /// Always reads term T1 and returns the "data" array of the student's marks for that year.
    /// </summary>
    private Task<JsonElement> History(string year, string number) => Data($"/api/Attendance/student/{number}/attendance?academicYear={year}&term=T1");

    /// <summary>
    /// Returns "" both when the property is missing and when it holds JSON null, since
    /// JsonElement.ToString gives "" for null. Booleans come out as "True" or "False", and numbers
    /// and dates come out as their raw JSON text.
    /// </summary>
    private static string Text(JsonElement e, string property) => e.TryGetProperty(property, out var p) ? p.ToString() : "";

    /// <summary>
    /// Throws if the property is missing or is not a 32-bit integer, so it is used only for members
    /// that every row must have.
    /// </summary>
    private static int Int(JsonElement e, string property) => e.GetProperty(property).GetInt32();

    /// <summary>The properties' values as "value1|value2|..." ("" for a missing one).</summary>
    private static string Row(JsonElement row, params string[] properties) => string.Join("|", properties.Select(p => Text(row, p)));

    /// <summary>
    /// Keeps the server's array order. Assert.Equal on its result therefore also checks ordering,
    /// while Assert.Equivalent with strict: true is used where the order is not fixed.
    /// </summary>
    private static List<string> Rows(JsonElement rows, params string[] properties) => rows.EnumerateArray().Select(r => Row(r, properties)).ToList();

    /// <summary>
    /// Formats the decimal to two places, for example 1 present out of 3 records gives 33.333… and
    /// then "33.33", and 5 of 9 gives "55.56".
    /// </summary>
    private static string Percent(JsonElement row, string property) => row.GetProperty(property).GetDecimal().ToString("0.00");

    /// <summary>
    /// Lists every session and deletes each one whose isActive is true. T4 shows that a deleted
    /// session stays in the list as inactive, so this turns sessions off rather than removing them.
    /// </summary>
    private async Task DeactivateActiveSessions()
    {
        foreach (var s in (await Get("/api/attendance/sessions")).EnumerateArray().Where(s => s.GetProperty("isActive").GetBoolean()))
            await Send(HttpMethod.Delete, $"/api/attendance/sessions/{Int(s, "sessionNo")}");
    }

    /// <summary>
    /// Sends times as hh:mm:ss, so 7 hours becomes "07:00:00", and returns the sessionNo taken from
    /// the created session in the response.
    /// </summary>
    internal async Task<int> CreateSession(string name, TimeSpan start, TimeSpan end, bool active = true) =>
        Int(await Post("/api/attendance/sessions", new { sessionName = name, startTime = start.ToString(@"hh\:mm\:ss"), endTime = end.ToString(@"hh\:mm\:ss"), isActive = active }), "sessionNo");

    /// <summary>
    /// Writes the device row straight to the table with a fixed model, address, port 4370, machine
    /// 3 and location, then finds its id by listing devices.
    /// </summary>
    private async Task<int> AddDevice(string name)
    {
        await api.ExecuteSql("INSERT INTO dbo.att_BiometricDevice (DeviceName, DeviceModel, IPAddress, Port, MachineNo, CommKey, Location) VALUES (@n, N'K40', N'10.0.0.7', 4370, 3, 0, N'Main gate')", ("@n", name));
        // Single throws if no device or more than one device has this name, so every test passes
        // its own device name.
        return Int((await Data("/api/AttendanceAuto/devices")).EnumerateArray().Single(d => Text(d, "deviceName") == name), "deviceId");
    }

    // ---------------- T1-T13: one test per job ----------------

    [Fact]
    public async Task T1_register_lists_the_term_s_students_with_their_session_marks()
    {
        // Three students in class AT1. Cy (stream S) gets no marks at all, and Ann is marked in
        // both sessions of the same date.
        await Enrol("3001", "AT1", ("ATT1-1", "Ann", "Alpha", "N"), ("ATT1-2", "Bob", "Beta", "N"), ("ATT1-3", "Cy", "Gamma", "S"));
        await Save("3001", "AT1", "2030-01-07", 1, ("ATT1-1", "Present"), ("ATT1-2", "Late"));
        await Save("3001", "AT1", "2030-01-07", 2, ("ATT1-1", "Absent"));

        const string url = "/api/Attendance/register?academicYear=3001&term=T1&className=AT1";
        var register = await Get(url + "&attendanceDate=2030-01-07&session=1");
        // The session 1 register lists every enrolled student in rowNum order, including unmarked
        // Cy, who carries sessionNo 1 and an empty status.
        Assert.Equal(["1|ATT1-1|Ann|N|1|Present", "2|ATT1-2|Bob|N|1|Late", "3|ATT1-3|Cy|S|1|"],
            Rows(register.GetProperty("data"), "rowNum", "studentNumber", "firstName", "stream", "sessionNo", "status"));
        Assert.Equal(3, Int(register, "totalCount"));
        Assert.All(register.GetProperty("data").EnumerateArray(), r => Assert.Equal(new DateTime(2030, 1, 7), r.GetProperty("attendanceDate").GetDateTime()));

        // With session=All the result has one row per saved mark. An unmarked student still
        // appears once, with sessionNo 0, so totalCount is 4 rows for 3 students.
        var allSessions = await Get(url + "&attendanceDate=2030-01-07&session=All");
        Assert.Equal(["ATT1-1|1|Present", "ATT1-1|2|Absent", "ATT1-2|1|Late", "ATT1-3|0|"],
            Rows(allSessions.GetProperty("data"), "studentNumber", "sessionNo", "status"));
        Assert.Equal(4, Int(allSessions, "totalCount"));

        // Stream filtering is by value. "ALL" and "All" must give the same list, and the category
        // filter works without a class name.
        Assert.Equal(["ATT1-3"], Rows((await Get(url + "&stream=S")).GetProperty("data"), "studentNumber"));
        Assert.Equal(Rows((await Get(url + "&stream=ALL")).GetProperty("data"), "studentNumber"), Rows((await Get(url + "&stream=All")).GetProperty("data"), "studentNumber"));
        Assert.Equal(["ATT1-3"], Rows((await Get("/api/Attendance/register?academicYear=3001&term=T1&category=Boarding")).GetProperty("data"), "studentNumber"));
        // Filtering by student number without a session or date returns both of Ann's sessions,
        // session 1 first.
        Assert.Equal(["1|Present", "2|Absent"], Rows((await Get(url + "&studentNumber=ATT1-1")).GetProperty("data"), "sessionNo", "status"));
    }

    /// <summary>
    /// Saving a session again for the same class and date replaces that session's marks. The
    /// student's other session on that date stays untouched, and nothing is duplicated.
    /// </summary>
    [Fact]
    public async Task T2_bulk_session_save_then_resave_keeps_one_row_per_student_date_and_session()
    {
        await Enrol("3002", "AT2", ("ATT2-1", "Dan", "Delta", "N"), ("ATT2-2", "Eve", "Epsilon", "N"));
        await Save("3002", "AT2", "2030-01-14", 1, ("ATT2-1", "Present"), ("ATT2-2", null));
        await Save("3002", "AT2", "2030-01-14", 2, ("ATT2-1", "Present"));
        await Save("3002", "AT2", "2030-01-14", 1, ("ATT2-1", "Absent"), ("ATT2-2", "Present"));

        // Strict equivalence checks the two rows without fixing their order; ATT2-1's session 1
        // now reads Absent after the second save.
        Assert.Equivalent(new[] { "2030-01-14T00:00:00|1|Absent|N", "2030-01-14T00:00:00|2|Present|N" },
            Rows(await History("3002", "ATT2-1"), "attendanceDate", "session", "status", "stream"), strict: true);
        // ATT2-2 was first sent with a null status. After the resave it has exactly one row, with
        // status Present.
        Assert.Equal(["1|Present"], Rows(await History("3002", "ATT2-2"), "session", "status"));

        // a missing date (0001-01-01) does not fit SQL Server's datetime: 500 with the code's message
        using var response = await Client.PostAsJsonAsync("/api/Attendance/bulk-session", new { academicYear = "3002", term = "T1", className = "AT2", sessionNo = 1, records = new[] { new { studentNumber = "ATT2-1", status = "Present" } } });
        // The raw client is used because this failure answers with a plain-text message rather
        // than the JSON envelope, and the body must match exactly.
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal("An error occurred while saving bulk session", await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Sessions are global, so every active session is turned off first; afterwards the only
    /// candidates are the ones this test creates.
    /// </summary>
    [Fact]
    public async Task T3_current_session_is_the_active_one_whose_window_holds_the_server_time()
    {
        await DeactivateActiveSessions();
        // With no active session, /current answers 404, and server-session leaves out
        // currentSessionNo but still reports today's date.
        await Get("/api/attendance/sessions/current", HttpStatusCode.NotFound);
        var none = await Get("/api/Attendance/server-session");
        Assert.False(none.TryGetProperty("currentSessionNo", out _));
        Assert.Equal(DateTime.Now.Date, none.GetProperty("serverDate").GetDateTime());

        var max = new TimeSpan(23, 59, 59);
        // Offsets the test machine's local time of day and clamps it to 00:00:00–23:59:59 so the
        // window never wraps into another day. At 23:30, for example, At(1) gives 23:59:59 rather
        // than 00:30.
        TimeSpan At(double hours) => TimeSpan.FromTicks(Math.Clamp((DateTime.Now.TimeOfDay + TimeSpan.FromHours(hours)).Ticks, 0, max.Ticks));
        // This session has the same window as "AT3 now" but is inactive, so it must not be the one
        // chosen.
        await CreateSession("AT3 switched off", At(-1), At(1), active: false);
        var now = await CreateSession("AT3 now", At(-1), At(1));
        // Starts an hour after now, so its window does not yet hold the current time.
        var later = await CreateSession("AT3 later", At(1), At(2));

        var current = await Get("/api/attendance/sessions/current");
        Assert.Equal(now, Int(current, "sessionNo"));
        Assert.Equal("AT3 now", Text(current, "sessionName"));
        Assert.True(current.GetProperty("isActive").GetBoolean());
        var server = await Get("/api/Attendance/server-session");
        Assert.Equal(now, Int(server, "currentSessionNo"));
        Assert.Equal("AT3 now", Text(server, "currentSessionName"));

        // Once "now" is off, no active window holds the current time and /current is 404 again.
        // "later" is turned off afterwards so that no session of this test stays active for other
        // tests.
        await Send(HttpMethod.Delete, $"/api/attendance/sessions/{now}");
        await Get("/api/attendance/sessions/current", HttpStatusCode.NotFound);
        await Send(HttpMethod.Delete, $"/api/attendance/sessions/{later}");
    }

    [Fact]
    public async Task T4_sessions_are_created_listed_edited_and_deactivated()
    {
        // The edit sends no endTime, and the returned session has none. The 12:30 end from
        // creation is not carried over.
        var no = await CreateSession("AT4 Morning", new TimeSpan(7, 0, 0), new TimeSpan(12, 30, 0));
        var edited = await Send(HttpMethod.Put, $"/api/attendance/sessions/{no}", new { sessionName = "AT4 Early", startTime = "06:45:00", isActive = true });
        Assert.Equal($"{no}|AT4 Early|06:45:00||True", Row(edited, "sessionNo", "sessionName", "startTime", "endTime", "isActive"));
        // An unknown session number answers 404 for both edit and delete.
        await Send(HttpMethod.Put, "/api/attendance/sessions/999999", new { sessionName = "AT4 None" }, HttpStatusCode.NotFound);

        await Send(HttpMethod.Delete, $"/api/attendance/sessions/{no}");
        await Send(HttpMethod.Delete, "/api/attendance/sessions/999999", null, HttpStatusCode.NotFound);
        // After its delete the session is still listed, now with isActive False, and its edited
        // name and start time remain.
        var listed = (await Get("/api/attendance/sessions")).EnumerateArray().Single(s => Int(s, "sessionNo") == no);
        Assert.Equal("AT4 Early|06:45:00|False", Row(listed, "sessionName", "startTime", "isActive"));
    }

    [Fact]
    public async Task T5_daily_summary_calendar_stats_and_dashboard_count_the_class_s_marks()
    {
        // Three students are marked on two fixed February days and on today's UTC date, so the
        // dashboard, which is asked only for year and term, sees today's marks.
        await Enrol("3005", "AT5", ("ATT5-1", "Fay", "Foxtrot", "N"), ("ATT5-2", "Gil", "Golf", "N"), ("ATT5-3", "Hana", "Hotel", "N"));
        await Save("3005", "AT5", "2030-02-04", 1, ("ATT5-1", "Present"), ("ATT5-2", "Absent"), ("ATT5-3", "Late"));
        await Save("3005", "AT5", "2030-02-05", 1, ("ATT5-1", "Present"), ("ATT5-2", "Present"), ("ATT5-3", "Excused"));
        var today = DateTime.UtcNow.Date.ToString("yyyy-MM-dd");
        await Save("3005", "AT5", today, 1, ("ATT5-1", "Present"), ("ATT5-2", "Absent"), ("ATT5-3", "Present"));

        const string filter = "academicYear=3005&term=T1&className=AT5";
        var daily = await Data($"/api/Attendance/summary/daily?{filter}&attendanceDate=2030-02-04");
        // One Present, one Absent and one Late out of 3 records gives 33.33%, so only Present
        // counts toward the percentage here.
        Assert.Equal("3|1|1|1|0|0", Row(daily, "totalRecords", "presentCount", "absentCount", "lateCount", "excusedCount", "halfDayCount"));
        Assert.Equal("33.33", Percent(daily, "attendancePercentage"));
        // A date with no marks gives totalRecords 0, and presentCount is absent, which means null.
        var empty = await Data($"/api/Attendance/summary/daily?{filter}&attendanceDate=2030-02-06");
        Assert.Equal(0, Int(empty, "totalRecords"));
        Assert.False(empty.TryGetProperty("presentCount", out _));

        // One row per marked day of February in date order, with the weekday name. The Excused
        // mark on the 5th is counted separately, not as present or absent.
        Assert.Equal(["2030-02-04T00:00:00|Monday|3|1|1|1|0", "2030-02-05T00:00:00|Tuesday|3|2|0|0|1"],
            Rows(await Data($"/api/Attendance/calendar?{filter}&month=2&year=2030"), "attendanceDate", "dayName", "totalStudents", "presentCount", "absentCount", "lateCount", "excusedCount"));

        // Counts every mark of the class in the term, today's included: Present 1+2+2=5, Absent
        // 1+0+1=2, Late 1 and Excused 1, so 9 in all, which makes 5/9 = 55.56%.
        Assert.Equivalent(new[] { "Present|5|55.56", "Absent|2|22.22", "Late|1|11.11", "Excused|1|11.11" },
            (await Data($"/api/Attendance/stats?{filter}")).EnumerateArray().Select(s => Row(s, "status", "count") + "|" + Percent(s, "percentage")), strict: true);

        var dashboard = await Data("/api/Attendance/dashboard?academicYear=3005&term=T1");
        // Today's marks are 2 Present and 1 Absent out of 3, which gives 66.67%.
        Assert.Equal("3|2|1|0", Row(dashboard, "totalStudents", "presentToday", "absentToday", "lateArrivals"));
        Assert.Equal("66.67", Percent(dashboard, "presentPercentage"));
    }

    [Fact]
    public async Task T6_a_student_s_history_and_monthly_trend()
    {
        // One student has two sessions on 4 March and one on 1 April.
        await Enrol("3006", "AT6", ("ATT6-1", "Ivy", "India", "N"));
        await Save("3006", "AT6", "2030-03-04", 1, ("ATT6-1", "Present"));
        await Save("3006", "AT6", "2030-03-04", 2, ("ATT6-1", "Absent"));
        await Save("3006", "AT6", "2030-04-01", 1, ("ATT6-1", "Present"));

        var history = await History("3006", "ATT6-1");
        var rows = Rows(history, "attendanceDate", "session", "status", "class", "academicYear", "term");
        // The history lists the newest date first. The order of the two same-day sessions is not
        // fixed, so they are compared without order.
        Assert.Equal("2030-04-01T00:00:00|1|Present|AT6|3006|T1", rows[0]);
        Assert.Equivalent(new[] { "2030-03-04T00:00:00|1|Present|AT6|3006|T1", "2030-03-04T00:00:00|2|Absent|AT6|3006|T1" }, rows.Skip(1), strict: true);
        Assert.All(history.EnumerateArray(), r => Assert.True(Int(r, "attendanceId") > 0));

        // One row per month in month order: March has 2 records with 1 present (50.00), and April
        // has 1 of 1 (100.00).
        Assert.Equal(["3|March|2|1|1|50.00", "4|April|1|1|0|100.00"],
            (await Data("/api/Attendance/trend?academicYear=3006&studentNumber=ATT6-1")).EnumerateArray()
                .Select(t => Row(t, "monthNumber", "monthName", "totalRecords", "presentCount", "absentCount") + "|" + Percent(t, "attendancePercentage")));
    }

    [Fact]
    public async Task T7_parent_access_check_returns_the_student_s_attendance()
    {
        // A single Late mark that every successful access check must return.
        await Enrol("3007", "AT7", ("ATT7-1", "Jo", "Juliet", "N"));
        await Save("3007", "AT7", "2030-03-11", 1, ("ATT7-1", "Late"));

        const string url = "/api/ParentAttendance/verify-access?studentNumber=ATT7-1&parentId=P1&parentPhone=0700&accessCode=X";
        // With year and term given, the check succeeds, returns the mark and adds a timestamp. The
        // parent fields sent alongside do not change the result.
        var access = await Get(url + "&academicYear=3007&term=T1");
        Assert.True(access.GetProperty("success").GetBoolean());
        Assert.Equal(["2030-03-11T00:00:00|1|Late"], Rows(access.GetProperty("data"), "attendanceDate", "session", "status"));
        Assert.True(access.TryGetProperty("timestamp", out _));

        // Leaving out the term gives 400, while leaving out all parent fields still returns the
        // data. Only the student number has a message of its own when missing.
        await Get(url + "&academicYear=3007", HttpStatusCode.BadRequest);
        var byNumber = await Get("/api/ParentAttendance/verify-access?studentNumber=ATT7-1&academicYear=3007&term=T1");
        Assert.Equal(["2030-03-11T00:00:00|1|Late"], Rows(byNumber.GetProperty("data"), "attendanceDate", "session", "status"));
        Assert.Equal("A student number is required to access attendance information.", Text(await Get("/api/ParentAttendance/verify-access", HttpStatusCode.BadRequest), "message"));
    }

    [Fact]
    public async Task T8_public_holidays_are_created_listed_edited_and_deleted()
    {
        // Creating a holiday answers 201, and its createdDate is today's local date.
        var created = await Post("/api/Attendance/holidays", new { academicYear = "3008", holidayName = "AT8 Founders", holidayDate = "2030-03-18", description = "Closed" }, HttpStatusCode.Created);
        var id = Int(created.GetProperty("data"), "holidayId");
        Assert.Equal(DateTime.Now.Date, created.GetProperty("data").GetProperty("createdDate").GetDateTime().Date);

        // The edit sends no description and the returned holiday has none, so fields left out of a
        // PUT come back empty.
        var edited = await Send(HttpMethod.Put, $"/api/Attendance/holidays/{id}", new { academicYear = "3008", holidayName = "AT8 Heroes", holidayDate = "2030-03-19" });
        Assert.Equal($"{id}|AT8 Heroes|2030-03-19T00:00:00|", Row(edited.GetProperty("data"), "holidayId", "holidayName", "holidayDate", "description"));
        Assert.Equal(["AT8 Heroes"], Rows(await Data("/api/Attendance/holidays?academicYear=3008"), "holidayName"));

        // An unknown id answers 404 with a message that names the id.
        var unknown = await Send(HttpMethod.Put, "/api/Attendance/holidays/999999", new { academicYear = "3008", holidayName = "AT8 None", holidayDate = "2030-03-20" }, HttpStatusCode.NotFound);
        Assert.Equal("Public holiday with ID 999999 not found", Text(unknown, "message"));

        // Unlike sessions, deleting a holiday answers 200 with data true, or with data false when
        // the id is unknown, not 404.
        Assert.True((await Send(HttpMethod.Delete, $"/api/Attendance/holidays/{id}")).GetProperty("data").GetBoolean());
        Assert.Empty((await Data("/api/Attendance/holidays?academicYear=3008")).EnumerateArray());
        Assert.False((await Send(HttpMethod.Delete, "/api/Attendance/holidays/999999")).GetProperty("data").GetBoolean());
    }

    [Fact]
    public async Task T9_school_activities_are_created_listed_edited_and_deleted()
    {
        // The activity is created with a type, which the later edit does not send.
        var created = await Post("/api/Attendance/activities", new { academicYear = "3009", activityName = "AT9 Sports day", activityDate = "2030-03-25", activityType = "Sports" }, HttpStatusCode.Created);
        var id = Int(created.GetProperty("data"), "activityId");

        // The edit adds a description and leaves out activityType, and the listing then shows an
        // empty type.
        await Send(HttpMethod.Put, $"/api/Attendance/activities/{id}", new { academicYear = "3009", activityName = "AT9 Music day", activityDate = "2030-03-26", description = "Hall" });
        Assert.Equal([$"{id}|AT9 Music day|2030-03-26T00:00:00|Hall|"],
            Rows(await Data("/api/Attendance/activities?academicYear=3009"), "activityId", "activityName", "activityDate", "description", "activityType"));
        // Editing an unknown id answers 404, but deleting one answers 200 with data false.
        await Send(HttpMethod.Put, "/api/Attendance/activities/999999", new { academicYear = "3009", activityName = "AT9 None", activityDate = "2030-03-27" }, HttpStatusCode.NotFound);

        await Send(HttpMethod.Delete, $"/api/Attendance/activities/{id}");
        Assert.Empty((await Data("/api/Attendance/activities?academicYear=3009")).EnumerateArray());
        Assert.False((await Send(HttpMethod.Delete, "/api/Attendance/activities/999999")).GetProperty("data").GetBoolean());
    }

    /// <summary>
    /// Class ATn of year n: Amy and Ben in stream E, Cal in stream W; the week of Monday 2030-05-06
    /// with a public holiday on Wednesday 05-08 and marks on Monday (two sessions), Tuesday and Thursday.
    /// </summary>
    private async Task ReportWeek(string year)
    {
        // The class and student numbers are built from the year, for example class "AT3010" with
        // students "ATR3010-1" to "-3". Cal (stream W) is marked only in Monday's first session.
        var cls = "AT" + year;
        await Enrol(year, cls, ("ATR" + year + "-1", "Amy", "Able", "E"), ("ATR" + year + "-2", "Ben", "Boyd", "E"), ("ATR" + year + "-3", "Cal", "Cole", "W"));
        await Post("/api/Attendance/holidays", new { academicYear = year, holidayName = "Midweek", holidayDate = "2030-05-08" }, HttpStatusCode.Created);
        await Save(year, cls, "2030-05-06", 1, ("ATR" + year + "-1", "Present"), ("ATR" + year + "-2", "Absent"), ("ATR" + year + "-3", "Present"));
        await Save(year, cls, "2030-05-06", 2, ("ATR" + year + "-1", "Absent"), ("ATR" + year + "-2", "Late"));
        await Save(year, cls, "2030-05-07", 1, ("ATR" + year + "-1", "Present"), ("ATR" + year + "-2", "Present"));
        await Save(year, cls, "2030-05-09", 1, ("ATR" + year + "-1", "Excused"));
    }

    [Fact]
    public async Task T10_daily_weekly_and_monthly_reports_show_each_student_s_days()
    {
        // Uses the shared week under year 3010; the week-full test builds the same week under
        // 3014.
        await ReportWeek("3010");
        const string filter = "academicYear=3010&term=T1&className=AT3010";

        // The stream E, session 1 daily report leaves out Cal and shows Amy Present and Ben Absent
        // for that session.
        Assert.Equal(["ATR3010-1|Amy|Present|2030-05-06T00:00:00", "ATR3010-2|Ben|Absent|2030-05-06T00:00:00"],
            Rows(await Data($"/api/Attendance/report/daily?{filter}&stream=E&attendanceDate=2030-05-06&sessionId=1"), "studentNumber", "firstName", "attendanceStatus", "attendanceDate"));
        // Without sessionId there is one row per student in student order, and stream=ALL gives
        // the same rows as no stream at all.
        Assert.Equal(["Present", "Late", "Present"], Rows(await Data($"/api/Attendance/report/daily?{filter}&stream=ALL&attendanceDate=2030-05-06"), "attendanceStatus"));
        Assert.Equal(["Present", "Late", "Present"], Rows(await Data($"/api/Attendance/report/daily?{filter}&attendanceDate=2030-05-06"), "attendanceStatus"));
        // 12 May 2030 is a Sunday, yet its week is the one that starts on Monday the 6th: 3
        // students × 7 days = 21 rows. The month gives 3 × 31 = 93 rows.
        Assert.Equal(21, (await Data($"/api/Attendance/report/weekly?{filter}&dateInWeek=2030-05-12")).GetArrayLength());
        Assert.Equal(93, (await Data($"/api/Attendance/report/monthly?{filter}&dateInMonth=2030-05-20")).GetArrayLength());
        Assert.Equal(["ATR3010-1", "ATR3010-2", "ATR3010-3"], Rows(await Data($"/api/Attendance/report/monthly/summary?{filter}&dateInMonth=2030-05-01"), "studentNumber"));

        var weekly = await Data($"/api/Attendance/report/weekly?{filter}&stream=W&dateInWeek=2030-05-12");
        // Cal's week: unmarked school days (Tuesday, Thursday, Friday) show as Absent, Wednesday
        // as Holiday and the weekend as Weekend.
        Assert.Equal(["Present", "Absent", "Holiday", "Absent", "Absent", "Weekend", "Weekend"], Rows(weekly, "attendanceStatus"));
        Assert.Equal("2030-05-06T00:00:00", Text(weekly[0], "attendanceDate"));

        var monthly = await Data($"/api/Attendance/report/monthly?{filter}&stream=ALL&dateInMonth=2030-05-20");
        Assert.Equal(93, monthly.GetArrayLength());
        // The monthly report starts with Amy on 1 May, an unmarked school day, which shows as
        // Absent.
        Assert.Equal("ATR3010-1|2030-05-01T00:00:00|Absent", Rows(monthly, "studentNumber", "attendanceDate", "attendanceStatus")[0]);

        // May 2030: 8 weekend days, 1 holiday, 22 school days
        Assert.Equal(["ATR3010-1|2|20|1|8|31|9.09", "ATR3010-2|2|20|1|8|31|9.09"],
            Rows(await Data($"/api/Attendance/report/monthly/summary?{filter}&stream=E&dateInMonth=2030-05-01"), "studentNumber", "presentDays", "absentDays", "holidayDays", "weekendDays", "totalDays", "attendancePercentage"));
    }

    [Fact]
    public async Task T10_weekly_full_report_counts_present_absent_holiday_and_weekend_days()
    {
        // 9 May is the Thursday of the same Monday-to-Sunday week as in the report above.
        await ReportWeek("3014");
        var week = await Data("/api/Attendance/report/weekly-full?academicYear=3014&term=T1&className=AT3014&stream=E&dateInWeek=2030-05-09");
        // Without a stream filter there are summaries for all 3 students; with stream E there are
        // two.
        Assert.Equal(3, (await Data("/api/Attendance/report/weekly-full?academicYear=3014&term=T1&className=AT3014&dateInWeek=2030-05-09")).GetProperty("studentSummaries").GetArrayLength());

        // Seven days per student, Amy first. Her Thursday Excused and Ben's Monday Late are kept
        // as statuses in the daily records.
        Assert.Equal(["Present", "Present", "Holiday", "Excused", "Absent", "Weekend", "Weekend", "Late", "Present", "Holiday", "Absent", "Absent", "Weekend", "Weekend"],
            Rows(week.GetProperty("dailyRecords"), "attendanceStatus"));
        // Amy: Monday and Tuesday present, with Thursday's Excused and Friday counted as absent.
        // Ben: Monday's Late and Tuesday counted as present. Each student has 1 holiday and 2
        // weekend days out of 7.
        Assert.Equal(["ATR3014-1|2|2|1|2|7", "ATR3014-2|2|2|1|2|7"],
            Rows(week.GetProperty("studentSummaries"), "studentNumber", "presentCount", "absentCount", "holidayCount", "weekendCount", "totalDays"));
        // Monday has 2 present (Amy Present, Ben Late), and Thursday has 2 absent, Amy's Excused
        // among them.
        Assert.Equal(["Monday|2|0|0|0|2", "Tuesday|2|0|0|0|2", "Wednesday|0|0|2|0|2", "Thursday|0|2|0|0|2", "Friday|0|2|0|0|2", "Saturday|0|0|0|2|2", "Sunday|0|0|0|2|2"],
            Rows(week.GetProperty("dailySummaries"), "dayName", "presentCount", "absentCount", "holidayCount", "weekendCount", "totalStudents"));
        // 14 records over 7 days for 2 students. The 50 equals 4 present over the 8 records left
        // after the holiday and weekend days.
        Assert.Equal("2|4|4|2|4|14|7|50", Row(week.GetProperty("overallSummary"), "totalStudents", "totalPresent", "totalAbsent", "totalHoliday", "totalWeekend", "totalRecords", "totalDays", "overallAttendanceRate"));
    }

    [Fact]
    public async Task T11_devices_are_listed_and_students_mapped_to_a_device_user_or_card()
    {
        // The insert gives no active flag, yet the device is listed as active, along with the
        // fixed values from AddDevice.
        var id = await AddDevice("AT11 Gate");
        var device = (await Data("/api/AttendanceAuto/devices")).EnumerateArray().Single(d => Int(d, "deviceId") == id);
        Assert.Equal("K40|10.0.0.7|4370|3|0|Main gate|True", Row(device, "deviceModel", "ipAddress", "port", "machineNo", "commKey", "location", "isActive"));

        await Enrol("3011", "AT11", ("ATT11-1", "Kim", "Kilo", "N"));
        // A student can be mapped by device user id and, in a second post, by card. Both posts
        // must succeed.
        Assert.Equal("Student biometric mapping saved successfully.", Text(await Post("/api/AttendanceAuto/student-map", new { studentNumber = "ATT11-1", deviceUserId = "1101" }), "message"));
        await Post("/api/AttendanceAuto/student-map", new { studentNumber = "ATT11-1", rfiduid = "C1101" });

        // A missing student number and a mapping with neither a user id nor a card each answer 400
        // with their own message.
        Assert.Equal("StudentNumber is required.", Text(await Post("/api/AttendanceAuto/student-map", new { deviceUserId = "1102" }, HttpStatusCode.BadRequest), "message"));
        Assert.Equal("Either DeviceUserId or RFIDUID is required.", Text(await Post("/api/AttendanceAuto/student-map", new { studentNumber = "ATT11-1" }, HttpStatusCode.BadRequest), "message"));
    }

    [Fact]
    public async Task T12_raw_punches_are_received_one_or_many_and_listed_by_scan_date()
    {
        // One punch is posted alone and two in bulk. The bulk answer reports how many rows it
        // received.
        var device = await AddDevice("AT12 Door");
        await Post("/api/AttendanceAuto/logs", new { deviceId = device, machineNo = 3, deviceUserId = "1201", scanDateTime = "2030-06-03T07:45:00", verifyMode = 1, inOutMode = 0 });
        var bulk = await Post("/api/AttendanceAuto/logs/bulk", new object[]
        {
            new { deviceId = device, machineNo = 3, rfiduid = "C1202", scanDateTime = "2030-06-03T23:59:00" },
            new { deviceId = device, machineNo = 3, deviceUserId = "1201", scanDateTime = "2030-06-04T08:00:00" }
        });
        Assert.Equal(2, Int(bulk.GetProperty("data"), "receivedRows"));

        // A toDate of the 3rd still includes the 23:59 punch. Source is Biometric for a user id
        // and RFID for a card, and verifyMode and inOutMode stay empty when they are not sent.
        var logs = await Data("/api/AttendanceAuto/logs?fromDate=2030-06-03&toDate=2030-06-03");
        Assert.Equal(["AT12 Door|1201||2030-06-03T07:45:00|1|0|Biometric|False", "AT12 Door||C1202|2030-06-03T23:59:00|||RFID|False"],
            Rows(logs, "deviceName", "deviceUserId", "rfiduid", "scanDateTime", "verifyMode", "inOutMode", "attendanceSource", "isProcessed"));
        // unset columns are null (left out of the JSON, not ""), so an unlinked punch has no student number
        Assert.Equal(["deviceUserId", "rfiduid"],
            logs.EnumerateArray().SelectMany(r => new[] { "deviceUserId", "rfiduid", "studentNumber" }.Where(p => r.TryGetProperty(p, out _))).ToList());
        // The count of 3 includes the 07:45 punch, so the 15:00 in fromDate does not exclude
        // earlier punches on that day, and the 4th's punch is inside the range.
        Assert.Equal(3, (await Data("/api/AttendanceAuto/logs?fromDate=2030-06-03T15:00:00&toDate=2030-06-04")).GetArrayLength());

        // A deviceId of 0 counts as missing, and an empty bulk array is rejected with 400.
        Assert.Equal("DeviceId is required.", Text(await Post("/api/AttendanceAuto/logs", new { deviceId = 0, machineNo = 3, scanDateTime = "2030-06-03T09:00:00" }, HttpStatusCode.BadRequest), "message"));
        await Post("/api/AttendanceAuto/logs/bulk", Array.Empty<object>(), HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task T13_processing_turns_mapped_punches_into_attendance_once()
    {
        // Only the two sessions created here may be active, because punches are assigned to
        // sessions by time of day.
        await DeactivateActiveSessions();
        var morning = await CreateSession("AT13 Morning", new TimeSpan(8, 0, 0), new TimeSpan(12, 0, 0));
        var afternoon = await CreateSession("AT13 Afternoon", new TimeSpan(13, 0, 0), new TimeSpan(16, 0, 0));
        var device = await AddDevice("AT13 Gate");
        await Enrol("3013", "AT13", ("ATT13-1", "Lea", "Lima", "N"), ("ATT13-2", "Max", "Mike", "N"), ("ATT13-3", "Ned", "November", "N"));
        await Post("/api/AttendanceAuto/student-map", new { studentNumber = "ATT13-1", deviceUserId = "1301" });
        await Post("/api/AttendanceAuto/student-map", new { studentNumber = "ATT13-2", rfiduid = "C1302" });
        // ATT13-2 is marked Absent by hand before processing, so processing must update an
        // existing row rather than add one.
        await Save("3013", "AT13", "2030-06-10", morning, ("ATT13-2", "Absent"));

        Task Punch(string? user, string? card, string at) => Post("/api/AttendanceAuto/logs", new { deviceId = device, machineNo = 1, deviceUserId = user, rfiduid = card, scanDateTime = "2030-06-10T" + at });
        // ATT13-1 punches at 07:50, before the morning's 08:00 start, then at 11:55 and 13:05. The
        // first two end up as the morning's in and out times.
        await Punch("1301", null, "07:50:00");
        await Punch("1301", null, "11:55:00");
        await Punch("1301", null, "13:05:00");
        await Punch(null, "C1302", "08:20:00");
        // User 1303 is mapped to no student yet, so this punch cannot be linked.
        await Punch("1303", null, "08:05:00");
        Task Process() => Post("/api/AttendanceAuto/process", new { fromDate = "2030-06-10", toDate = "2030-06-10" });
        await Process();

        string[] columns = ["session", "status", "timeIn", "timeOut", "remarks"];
        // The afternoon has a single punch, so it gets a time in but no time out. Rows made by
        // processing carry the remark Biometric.
        Assert.Equivalent(new[] { $"{morning}|Present|07:50:00|11:55:00|Biometric", $"{afternoon}|Present|13:05:00||Biometric" }, Rows(await History("3013", "ATT13-1"), columns), strict: true);
        // The hand-saved Absent row becomes Present with time in 08:20 but keeps its empty remark.
        Assert.Equal([$"{morning}|Present|08:20:00||"], Rows(await History("3013", "ATT13-2"), columns));
        Assert.Empty((await History("3013", "ATT13-3")).EnumerateArray());
        // Logs are listed in scan-time order. Only the unmapped 08:05 punch stays unprocessed and
        // without a student number.
        Assert.Equal(["ATT13-1|True", "|False", "ATT13-2|True", "ATT13-1|True", "ATT13-1|True"],
            Rows(await Data("/api/AttendanceAuto/logs?fromDate=2030-06-10&toDate=2030-06-10"), "studentNumber", "isProcessed"));

        // processed punches are not processed again; a student mapped later and a later punch are
        await Process();
        // A second run adds nothing, because every linked punch is already processed.
        Assert.Equal(2, (await History("3013", "ATT13-1")).GetArrayLength());
        // Mapping 1303 now lets the earlier unprocessed 08:05 punch count for ATT13-3 on the next
        // run.
        await Post("/api/AttendanceAuto/student-map", new { studentNumber = "ATT13-3", deviceUserId = "1303" });
        // 12:10 falls between the two sessions and is assigned to the afternoon. The earlier time
        // becomes time in and the old 13:05 becomes time out.
        await Punch("1301", null, "12:10:00");
        await Process();
        Assert.Contains($"{afternoon}|Present|12:10:00|13:05:00|Biometric", Rows(await History("3013", "ATT13-1"), columns));
        // After the third run all three students are Present in the morning session, ATT13-3
        // through the newly mapped punch.
        Assert.Equal(["Present", "Present", "Present"],
            Rows(await Data($"/api/Attendance/report/daily?academicYear=3013&term=T1&className=AT13&stream=N&attendanceDate=2030-06-10&sessionId={morning}"), "attendanceStatus"));

        // Turns both sessions off so that they do not stay active for other tests.
        await Send(HttpMethod.Delete, $"/api/attendance/sessions/{morning}");
        await Send(HttpMethod.Delete, $"/api/attendance/sessions/{afternoon}");
    }
}

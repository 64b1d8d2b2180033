/*
 * Integration tests that drive the timetable HTTP endpoints through the shared api fixture, and
 * seed the rows no endpoint writes with raw SQL. The helpers build on one another: Teacher seeds a
 * staff member, a termly record and allocations; Periods and Room create the periods and rooms
 * that lessons point at; Lesson and SaveWeek shape a week's lessons for saving or validation. Each
 * test seeds its teacher first, then creates periods and rooms, saves weeks, and reads the results
 * back through the GET endpoints.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace SchoolApi.Tests;

/// <summary>
/// Timetable jobs M1-M6 and the pick-lists M11. No endpoint writes staff, allocations, term dates,
/// departments or roles, so those rows are inserted directly. Each test has its own academic year,
/// staff ids, rooms and weeks, because the database is shared with the other tests.
/// </summary>
[Collection("api")]
public class TimetableTests(ApiFixture api)
{
    /// <summary>
    /// Prepends the timetable route and hands the expected status on to api.Send, so each test
    /// names only the path after "/api/timetable/".
    /// </summary>
    private Task<JsonElement> Call(HttpMethod method, string url, object? body = null, HttpStatusCode expected = HttpStatusCode.OK) =>
        api.Send(method, "/api/timetable/" + url, body, expected);

    private Task<JsonElement> Get(string url, HttpStatusCode expected = HttpStatusCode.OK) => Call(HttpMethod.Get, url, null, expected);

    /// <summary>
    /// GetProperty throws if the property is missing. The ! only silences the nullable warning, so
    /// a JSON null still comes back as null.
    /// </summary>
    private static string Text(JsonElement e, string property) => e.GetProperty(property).GetString()!;
    private static int Int(JsonElement e, string property) => e.GetProperty(property).GetInt32();

    /// <summary>
    /// A teacher of a year's term "T1": staff member and termly record both with <paramref name="id"/>;
    /// allocation i (from 1) of it gets id*10+i.
    /// </summary>
    internal async Task Teacher(int id, string year, params (string Subject, string Class, string? Stream, int Periods)[] allocations)
    {
        // SQL Server allows IDENTITY_INSERT on only one table per session, so each table is
        // switched off before the next is switched on. FirstName "Teacher" and LastName set to the
        // id produce the "Teacher 9401" name that later tests assert.
        await api.ExecuteSql("""
            SET IDENTITY_INSERT dbo.sft_StaffMaster ON;
            INSERT INTO dbo.sft_StaffMaster (StaffId, StaffNumber, FirstName, LastName) VALUES (@Id, N'TT-' + CAST(@Id AS NVARCHAR(10)), N'Teacher', CAST(@Id AS NVARCHAR(10)));
            SET IDENTITY_INSERT dbo.sft_StaffMaster OFF;
            SET IDENTITY_INSERT dbo.sft_StaffTermly ON;
            INSERT INTO dbo.sft_StaffTermly (StaffTermlyId, StaffId, AcademicYear, Term) VALUES (@Id, @Id, @Year, N'T1');
            SET IDENTITY_INSERT dbo.sft_StaffTermly OFF;
            """, ("@Id", id), ("@Year", year));
        // Allocation ids follow id*10+i+1, so teacher 9401's two allocations become 94011 and
        // 94012. With no allocations the loop is skipped, as in M5. A null stream must be passed
        // as DBNull.Value to store SQL NULL.
        for (int i = 0; i < allocations.Length; i++)
            await api.ExecuteSql("""
                SET IDENTITY_INSERT dbo.sft_StaffAllocation ON;
                INSERT INTO dbo.sft_StaffAllocation (StaffAllocationId, StaffTermlyId, SubjectCode, ClassName, Stream, PeriodsPerWeek)
                VALUES (@Id, @Teacher, @Subject, @Class, @Stream, @Periods);
                SET IDENTITY_INSERT dbo.sft_StaffAllocation OFF;
                """, ("@Id", id * 10 + i + 1), ("@Teacher", id), ("@Subject", allocations[i].Subject), ("@Class", allocations[i].Class),
                ("@Stream", (object?)allocations[i].Stream ?? DBNull.Value), ("@Periods", allocations[i].Periods));
    }

    /// <summary>Saves the year's settings with periods 1 (08:00-08:40) and 2 (08:40-09:20); returns their ids.</summary>
    internal async Task<int[]> Periods(string year)
    {
        // Leaves schoolLevel unset and marks Monday as the only teaching day.
        var saved = await Call(HttpMethod.Put, "settings", new
        {
            academicYear = year, term = "T1", teachingDays = new[] { new { isoDayOfWeek = 1, isTeachingDay = true } },
            periods = new[]
            {
                new { periodNumber = 1, periodName = "P1", startTime = "08:00:00", endTime = "08:40:00", isBreak = false },
                new { periodNumber = 2, periodName = "P2", startTime = "08:40:00", endTime = "09:20:00", isBreak = false }
            }
        });
        // M2 shows the response lists periods by periodNumber, so p[0] is period 1 and p[1] is
        // period 2.
        return saved.GetProperty("periods").EnumerateArray().Select(p => Int(p, "periodId")).ToArray();
    }

    internal async Task<int> Room(string code) => Int(await Call(HttpMethod.Post, "rooms", new { roomCode = code, roomName = "Room " + code }), "roomId");

    /// <summary>
    /// The lessonId is passed only when resaving an existing lesson, as the validate test does to
    /// move one. isLocked and remarks are fixed here.
    /// </summary>
    internal static object Lesson(int allocation, string date, int period, int? room = null, int? lessonId = null) =>
        new { lessonId, staffAllocationId = allocation, lessonDate = date, periodId = period, roomId = room, isLocked = false, remarks = (string?)null };

    /// <summary>
    /// When validateOnly is set, the same body goes to POST validate instead of PUT teacher-week.
    /// The version comes from a teacher-week read; tests that save a week that has never been saved
    /// pass none.
    /// </summary>
    internal Task<JsonElement> SaveWeek(int teacher, string week, object[] lessons, string? version = null, bool validateOnly = false,
        HttpStatusCode expected = HttpStatusCode.OK) =>
        Call(validateOnly ? HttpMethod.Post : HttpMethod.Put, validateOnly ? "validate" : "teacher-week",
            new { staffTermlyId = teacher, weekStart = week, lessons, expectedVersion = version }, expected);

    /// <summary>
    /// Flattens each lesson to "date Pn subject class", so one assertion checks both the content
    /// and the order.
    /// </summary>
    private static List<string> Lessons(JsonElement lessons) => lessons.EnumerateArray()
        .Select(l => $"{Text(l, "lessonDate")} P{Int(l, "periodNumber")} {Text(l, "subjectCode")} {Text(l, "className")}").ToList();

    // ---------------- M1-M6, M11: one test per job ----------------

    [Fact]
    public async Task M1_term_weeks_are_the_monday_weeks_of_the_term_dates()
    {
        // Term dates sit outside the timetable route, so this call uses api.Send directly.
        await api.Send(HttpMethod.Post, "/api/reports/term-setup/set-dates",
            new { academicYear = "TT-M1", term = "T1", termBegin = "2031-01-08", termEnd = "2031-03-26", nextTermBegin = "2031-04-20" });

        var weeks = await Get("term-weeks?academicYear=TT-M1&term=T1");
        // termBegin 2031-01-08 is a Wednesday, so week 1 starts on Monday 2031-01-06. termEnd
        // 2031-03-26 falls in the week of Monday 2031-03-24, which is 77 days, or 11 weeks, later,
        // giving 12 weeks that each end on a Sunday.
        Assert.Equal(12, weeks.GetArrayLength());
        Assert.Equal("1 2031-01-06 2031-01-12", $"{Int(weeks[0], "weekNumber")} {Text(weeks[0], "weekStart")} {Text(weeks[0], "weekEnd")}");
        Assert.Equal("12 2031-03-24 2031-03-30", $"{Int(weeks[11], "weekNumber")} {Text(weeks[11], "weekStart")} {Text(weeks[11], "weekEnd")}");
        // An unknown term yields an empty array rather than an error.
        Assert.Empty((await Get("term-weeks?academicYear=TT-M1&term=T9")).EnumerateArray());
    }

    [Fact]
    public async Task M2_settings_are_saved_and_read_back_per_school_level()
    {
        // The periods are sent out of order, and Saturday is included as a non-teaching day.
        var saved = await Call(HttpMethod.Put, "settings", new
        {
            academicYear = "TT-M2", term = "T1", schoolLevel = "PRIMARY",
            teachingDays = new[] { new { isoDayOfWeek = 1, isTeachingDay = true }, new { isoDayOfWeek = 6, isTeachingDay = false } },
            periods = new[]
            {
                new { periodNumber = 2, periodName = "Break", startTime = "10:00:00", endTime = "10:20:00", isBreak = true },
                new { periodNumber = 1, periodName = "First", startTime = "08:00:00", endTime = "08:40:00", isBreak = false }
            }
        });
        var read = await Get("settings?academicYear=TT-M2&term=T1&schoolLevel=PRIMARY");
        // The PUT response has the same shape and content as the later GET.
        Assert.Equal(saved.ToString(), read.ToString());
        Assert.Equal(["1 Monday True", "6 Saturday False"], read.GetProperty("teachingDays").EnumerateArray()
            .Select(d => $"{Int(d, "isoDayOfWeek")} {Text(d, "dayName")} {d.GetProperty("isTeachingDay").GetBoolean()}"));
        // Periods come back sorted by number, and day names are filled in from isoDayOfWeek.
        Assert.Equal(["1 First 08:00:00-08:40:00 False", "2 Break 10:00:00-10:20:00 True"], read.GetProperty("periods").EnumerateArray()
            .Select(p => $"{Int(p, "periodNumber")} {Text(p, "periodName")} {Text(p, "startTime")}-{Text(p, "endTime")} {p.GetProperty("isBreak").GetBoolean()}"));
        // Settings without schoolLevel are a separate set, so the PRIMARY periods do not appear
        // here.
        Assert.Empty((await Get("settings?academicYear=TT-M2&term=T1")).GetProperty("periods").EnumerateArray());
    }

    [Fact]
    public async Task M3_rooms_are_added_edited_and_listed()
    {
        // isActive comes back True although the request omits it.
        var lab = await Call(HttpMethod.Post, "rooms", new { roomCode = "M3-LAB", roomName = "Lab", roomType = "LAB", capacity = 40 });
        var id = Int(lab, "roomId");
        Assert.Equal("M3-LAB Lab LAB 40 True", $"{Text(lab, "roomCode")} {Text(lab, "roomName")} {Text(lab, "roomType")} {Int(lab, "capacity")} {lab.GetProperty("isActive").GetBoolean()}");

        // Capacity is omitted from the edit and reads back as null, so the edit replaces the
        // fields instead of merging them.
        var edited = await Call(HttpMethod.Put, $"rooms/{id}", new { roomCode = "M3-LAB", roomName = "Old lab", isActive = false });
        Assert.Equal(id, Int(edited, "roomId"));
        Assert.Equal(JsonValueKind.Null, edited.GetProperty("capacity").ValueKind);

        bool Listed(JsonElement rooms) => rooms.EnumerateArray().Any(r => Int(r, "roomId") == id && Text(r, "roomName") == "Old lab");
        // The default listing hides inactive rooms, and activeOnly=false includes them.
        Assert.False(Listed(await Get("rooms")));
        Assert.True(Listed(await Get("rooms?activeOnly=false")));

        // A POST that carries a roomId is refused with 400, and a PUT to an unknown id answers
        // 409, not 404.
        await Call(HttpMethod.Post, "rooms", new { roomId = id, roomCode = "M3-X", roomName = "X" }, HttpStatusCode.BadRequest);
        await Call(HttpMethod.Put, "rooms/99999", new { roomCode = "M3-X", roomName = "X" }, HttpStatusCode.Conflict);
    }

    [Fact]
    public async Task M4_a_saved_teacher_week_shows_in_the_week_progress_and_blocks()
    {
        // Allocation 94011 is MAT M4-S1 EAST with 2 periods, and 94012 is MAT M4-S2 with no stream
        // and 1 period.
        await Teacher(9401, "TT-M4", ("MAT", "M4-S1", "EAST", 2), ("MAT", "M4-S2", null, 1));
        var p = await Periods("TT-M4");
        var room = await Room("M4-R1");

        // 2031-03-03 is a Monday. A week with no lessons still returns the teacher and a version
        // for the first save.
        var empty = await Get("teacher-week?staffTermlyId=9401&weekStart=2031-03-03");
        Assert.Equal("Teacher 9401", Text(empty.GetProperty("teacher"), "teacherName"));
        Assert.Empty(empty.GetProperty("lessons").EnumerateArray());

        var saved = await SaveWeek(9401, "2031-03-03",
            [Lesson(94011, "2031-03-03", p[0], room), Lesson(94011, "2031-03-05", p[1]), Lesson(94012, "2031-03-03", p[1])],
            Text(empty.GetProperty("teacher"), "version"));
        // lessonCount is 3 and problemCount is 0, so the week is valid and saved.
        Assert.Equal("3 0 True True", $"{Int(saved, "lessonCount")} {Int(saved, "problemCount")} {saved.GetProperty("isValid").GetBoolean()} {saved.GetProperty("saved").GetBoolean()}");

        var week = await Get("teacher-week?staffTermlyId=9401&weekStart=2031-03-03");
        Assert.Equal(Text(saved, "version"), Text(week.GetProperty("teacher"), "version"));
        // The lessons are sent in another order but come back ordered by date and then period.
        Assert.Equal(["2031-03-03 P1 MAT M4-S1", "2031-03-03 P2 MAT M4-S2", "2031-03-05 P2 MAT M4-S1"], Lessons(week.GetProperty("lessons")));
        var first = week.GetProperty("lessons")[0];
        // Each lesson carries its room code, its period times and isoDayOfWeek 1 for a Monday
        // lesson.
        Assert.Equal("M4-R1 08:00:00 08:40:00 1", $"{Text(first, "roomCode")} {Text(first, "startTime")} {Text(first, "endTime")} {Int(first, "isoDayOfWeek")}");

        // 94011 has two lessons against 2 periods per week and 94012 has one against 1, so both
        // are complete.
        Assert.Equal(["94011:2/2 True", "94012:1/1 True"], (await Get("allocation-progress?staffTermlyId=9401&weekStart=2031-03-03")).EnumerateArray()
            .Select(a => $"{Int(a, "staffAllocationId")}:{Int(a, "scheduledPeriods")}/{Int(a, "periodsPerWeek")} {a.GetProperty("isComplete").GetBoolean()}"));
        // week-blocks repeats the saved lessons, and the following week, 2031-03-10, has none.
        var blocks = await Get("week-blocks?staffTermlyId=9401&weekStart=2031-03-03");
        Assert.Equal(Lessons(week.GetProperty("lessons")), Lessons(blocks.GetProperty("lessons")));
        Assert.Empty((await Get("week-blocks?staffTermlyId=9401&weekStart=2031-03-10")).GetProperty("lessons").EnumerateArray());
    }

    [Fact]
    public async Task M5_teacher_unavailability_is_added_and_removed()
    {
        await Teacher(9501, "TT-M5");
        // createdBy is filled in as SYSTEM because the request does not send it.
        var added = await Call(HttpMethod.Post, "unavailability",
            new { staffTermlyId = 9501, unavailableDate = "2031-03-12", startTime = "09:00:00", endTime = "10:30:00", reason = "Clinic" });
        var id = Int(added, "unavailableId");
        Assert.Equal("2031-03-12 09:00:00-10:30:00 Clinic SYSTEM", $"{Text(added, "unavailableDate")} {Text(added, "startTime")}-{Text(added, "endTime")} {Text(added, "reason")} {Text(added, "createdBy")}");

        // Deleting under another teacher's termly id answers 409. The row survives, since the next
        // delete succeeds, and deleting it a second time answers 409 again.
        await Call(HttpMethod.Delete, $"unavailability/{id}?staffTermlyId=9401", expected: HttpStatusCode.Conflict);
        var removed = await Call(HttpMethod.Delete, $"unavailability/{id}?staffTermlyId=9501");
        Assert.Equal(id, Int(removed, "unavailableId"));
        await Call(HttpMethod.Delete, $"unavailability/{id}?staffTermlyId=9501", expected: HttpStatusCode.Conflict);
    }

    [Fact]
    public async Task M6_a_class_week_holds_the_lessons_of_every_teacher_of_the_class()
    {
        // Teacher 9601 has allocations in the same class on streams EAST (96011) and WEST (96012),
        // and 9602 teaches M6-S1 with no stream.
        await Teacher(9601, "TT-M6", ("MAT", "M6-S1", "EAST", 2), ("MAT", "M6-S1", "WEST", 2));
        await Teacher(9602, "TT-M6", ("ENG", "M6-S1", null, 2));
        var p = await Periods("TT-M6");
        await SaveWeek(9601, "2031-03-17", [Lesson(96011, "2031-03-17", p[0]), Lesson(96012, "2031-03-17", p[1])]);
        await SaveWeek(9602, "2031-03-17", [Lesson(96021, "2031-03-18", p[0])]);

        // Filtering on stream EAST keeps the EAST lesson and the stream-less ENG lesson but drops
        // the WEST one.
        Assert.Equal(["2031-03-17 P1 MAT M6-S1", "2031-03-18 P1 ENG M6-S1"],
            Lessons(await Get("class-week?academicYear=TT-M6&term=T1&weekStart=2031-03-17&className=M6-S1&stream=EAST")));
        // Without a stream all three lessons return, ordered by date, so the 18th's ENG lesson is
        // last.
        var all = await Get("class-week?academicYear=TT-M6&term=T1&weekStart=2031-03-17&className=M6-S1");
        Assert.Equal(3, all.GetArrayLength());
        Assert.Equal("Teacher 9602", Text(all[2], "teacherName"));
        // The same class in another term has no lessons.
        Assert.Empty((await Get("class-week?academicYear=TT-M6&term=T2&weekStart=2031-03-17&className=M6-S1")).EnumerateArray());
    }

    [Fact]
    public async Task M11_department_and_role_pick_lists()
    {
        // The role's DepartmentId is looked up by name because the department's identity is
        // generated.
        await api.ExecuteSql("""
            INSERT INTO dbo.Departments (DepartmentName) VALUES (N'M11 Sciences');
            INSERT INTO dbo.Roles (RoleName, DepartmentId) SELECT N'M11 Lab technician', DepartmentId FROM dbo.Departments WHERE DepartmentName = N'M11 Sciences';
            """);
        var departments = await api.GetJson<JsonElement>("/api/Lookups/departments");
        // Contains is used rather than an exact list because the database is shared with other
        // tests.
        Assert.Contains(departments.EnumerateArray(), d => Text(d, "department") == "M11 Sciences" && Int(d, "id") > 0);
        var roles = await api.GetJson<JsonElement>("/api/Lookups/roles");
        Assert.Contains(roles.EnumerateArray(), r => Text(r, "role") == "M11 Lab technician" && Int(r, "id") > 0);
    }

    // ---------------- rules the jobs rest on ----------------

    [Fact]
    public async Task Validate_only_saves_nothing_and_a_stale_version_is_refused()
    {
        await Teacher(9701, "TT-V", ("BIO", "V-S1", null, 2));
        var p = await Periods("TT-V");

        // Validation reports a valid week without saving it, which the next read confirms.
        var checkedWeek = await SaveWeek(9701, "2031-03-24", [Lesson(97011, "2031-03-24", p[0])], validateOnly: true);
        Assert.Equal("True False The week is valid.", $"{checkedWeek.GetProperty("isValid").GetBoolean()} {checkedWeek.GetProperty("saved").GetBoolean()} {Text(checkedWeek, "message")}");
        Assert.Empty((await Get("teacher-week?staffTermlyId=9701&weekStart=2031-03-24")).GetProperty("lessons").EnumerateArray());

        var never = Text((await Get("teacher-week?staffTermlyId=9701&weekStart=2031-03-24")).GetProperty("teacher"), "version");
        var first = Text(await SaveWeek(9701, "2031-03-24", [Lesson(97011, "2031-03-24", p[0])], never), "version");
        // After the first save, the old version is refused with 409 both by save and by validate,
        // so validate checks the version too.
        await SaveWeek(9701, "2031-03-24", [], never, expected: HttpStatusCode.Conflict);
        await SaveWeek(9701, "2031-03-24", [], never, validateOnly: true, expected: HttpStatusCode.Conflict);
        var lesson = (await Get("teacher-week?staffTermlyId=9701&weekStart=2031-03-24")).GetProperty("lessons")[0];
        // Passing the stored lessonId moves that lesson to Tuesday P2 instead of adding another,
        // and the version changes.
        var second = await SaveWeek(9701, "2031-03-24", [Lesson(97011, "2031-03-25", p[1], lessonId: Int(lesson, "lessonId"))], first);
        Assert.NotEqual(first, Text(second, "version"));
        Assert.Equal(["2031-03-25 P2 BIO V-S1"], Lessons((await Get("teacher-week?staffTermlyId=9701&weekStart=2031-03-24")).GetProperty("lessons")));

        // A version string the API cannot accept answers 400 rather than 409.
        await SaveWeek(9701, "2031-03-24", [], "AAAA", expected: HttpStatusCode.BadRequest);
        // 2031-03-25 is a Tuesday, so it is refused as a week start.
        await SaveWeek(9701, "2031-03-25", [], expected: HttpStatusCode.BadRequest);
        // Termly id 9799 was never seeded, and the API answers 409.
        await SaveWeek(9799, "2031-03-24", [], expected: HttpStatusCode.Conflict);
    }

    [Fact]
    public async Task A_week_that_meets_a_class_room_or_unavailability_is_not_saved()
    {
        // 98011 is CHE C-S1 EAST for 9801. 98021 is PHY C-S1 and 98022 is PHY C-S2 for 9802.
        await Teacher(9801, "TT-C", ("CHE", "C-S1", "EAST", 2));
        await Teacher(9802, "TT-C", ("PHY", "C-S1", null, 2), ("PHY", "C-S2", null, 2));
        var p = await Periods("TT-C");
        var room = await Room("C-R1");
        await SaveWeek(9801, "2031-03-31", [Lesson(98011, "2031-03-31", p[0], room)]);
        // 08:30-09:00 on 2031-04-01 overlaps both P1 (08:00-08:40) and P2 (08:40-09:20).
        var busy = Int(await Call(HttpMethod.Post, "unavailability",
            new { staffTermlyId = 9802, unavailableDate = "2031-04-01", startTime = "08:30:00", endTime = "09:00:00" }), "unavailableId");

        // Each call sends a new week for 9802 without a version and returns only the first
        // problem's message.
        async Task<string> Problem(params object[] lessons) => Text(await SaveWeek(9802, "2031-03-31", lessons), "message");
        // A stream-less C-S1 lesson clashes with 9801's C-S1 EAST lesson in the same period.
        Assert.Equal("Lesson 1: the class already has a lesson in this period.", await Problem(Lesson(98021, "2031-03-31", p[0])));
        // C-S2 avoids the class clash, but the room is already used by 9801's lesson.
        Assert.Equal("Lesson 1: the room is taken in this period.", await Problem(Lesson(98022, "2031-03-31", p[0], room)));
        Assert.Equal("Lesson 1: the teacher is unavailable at this time.", await Problem(Lesson(98022, "2031-04-01", p[0])));
        // Lesson numbers are 1-based positions in the request, so the second of two same-period
        // lessons is the one reported.
        Assert.Equal("Lesson 2: the teacher already has a lesson in this period.", await Problem(Lesson(98022, "2031-04-02", p[0]), Lesson(98021, "2031-04-02", p[0])));
        // 2031-04-07 is the next Monday, outside the week of 2031-03-31.
        Assert.Equal("Lesson 1: the date is not in the week.", await Problem(Lesson(98022, "2031-04-07", p[0])));
        // 98011 belongs to teacher 9801, not 9802.
        Assert.Equal("Lesson 1: the allocation is not an active allocation of this teacher.", await Problem(Lesson(98011, "2031-04-02", p[1])));
        // None of the refused weeks stored anything.
        Assert.Empty((await Get("teacher-week?staffTermlyId=9802&weekStart=2031-03-31")).GetProperty("lessons").EnumerateArray());

        var blocks = await Get("week-blocks?staffTermlyId=9802&weekStart=2031-03-31");
        Assert.Equal([busy], blocks.GetProperty("unavailability").EnumerateArray().Select(u => Int(u, "unavailableId")));
        await Call(HttpMethod.Delete, $"unavailability/{busy}?staffTermlyId=9802");
        blocks = await Get("week-blocks?staffTermlyId=9802&weekStart=2031-03-31");
        Assert.Empty(blocks.GetProperty("unavailability").EnumerateArray());
        Assert.Empty(blocks.GetProperty("termUnavailability").EnumerateArray());
        // Once the unavailability is removed, the lesson refused at 246 saves.
        Assert.True((await SaveWeek(9802, "2031-03-31", [Lesson(98022, "2031-04-01", p[0])])).GetProperty("saved").GetBoolean());
    }

    [Fact]
    public async Task Settings_keep_a_period_id_and_refuse_a_period_that_ends_before_it_starts()
    {
        var before = await Periods("TT-P");
        // The resave sends only period 2, with a new name and times, and no teaching days.
        var resaved = await Call(HttpMethod.Put, "settings", new
        {
            academicYear = "TT-P", term = "T1", teachingDays = Array.Empty<object>(),
            periods = new[] { new { periodNumber = 2, periodName = "Second", startTime = "08:45:00", endTime = "09:25:00", isBreak = false } }
        });
        var period = Assert.Single(resaved.GetProperty("periods").EnumerateArray());
        // Period 2 keeps its earlier id, while period 1 and the teaching days are dropped, so the
        // save replaces the whole set.
        Assert.Equal($"{before[1]} Second", $"{Int(period, "periodId")} {Text(period, "periodName")}");
        Assert.Empty(resaved.GetProperty("teachingDays").EnumerateArray());
        // Saving both periods again yields the same two ids as the first save.
        Assert.Equal(before, await Periods("TT-P"));

        var wrong = await Call(HttpMethod.Put, "settings", new
        {
            academicYear = "TT-P", term = "T1", teachingDays = Array.Empty<object>(),
            periods = new[] { new { periodNumber = 1, periodName = "Back", startTime = "09:00:00", endTime = "08:00:00", isBreak = false } }
        }, HttpStatusCode.BadRequest);
        Assert.Equal("Every period requires valid start and end times.", Text(wrong, "message"));
        // The refused save leaves the two stored periods untouched.
        Assert.Equal(2, (await Get("settings?academicYear=TT-P&term=T1")).GetProperty("periods").GetArrayLength());
    }
}

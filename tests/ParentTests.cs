/*
 * Exercises the parent endpoints through the shared ApiFixture: parent records and their student
 * links, online registration and approval, login and password change, student access requests, and
 * the ParentPortal views that only an approved link opens. Helpers chain into the usual setup:
 * students are imported and enrolled, a parent registers and is approved, a request is made and
 * approved, and only then do portal calls succeed. Each status change is read back through a
 * different route from the one that made it. Later tests build portal data with the Attendance,
 * Assessment, Finance and Timetable test classes on the same fixture.
 */
using System.Net;
using System.Text.Json;

namespace SchoolApi.Tests;

/// <summary>
/// Parent jobs R1-R9 and R11: parent records and their student links, online registration, login and
/// requests, the parent's students and the access check. Each test uses its own student numbers,
/// phone numbers, usernames and academic year, because the database is shared with the other tests.
/// </summary>
[Collection("api")]
public class ParentTests(ApiFixture api)
{
    /// <summary>
    /// Six characters, the shortest password R4 shows registration accepts; registrations and
    /// logins here use it unless a test changes it.
    /// </summary>
    private const string Password = "secret1";

    /// <summary>
    /// Every call goes through the fixture with the status the caller expects; on error paths the
    /// returned envelope is still read for its message.
    /// </summary>
    private Task<JsonElement> Call(HttpMethod method, string url, object? body = null, HttpStatusCode expected = HttpStatusCode.OK) =>
        api.Send(method, url, body, expected);

    private Task<JsonElement> Get(string url, HttpStatusCode expected = HttpStatusCode.OK) => Call(HttpMethod.Get, url, null, expected);
    private Task<JsonElement> Post(string url, object body, HttpStatusCode expected = HttpStatusCode.OK) => Call(HttpMethod.Post, url, body, expected);
    /// <summary>
    /// A PUT without a body sends an empty object; the approve, reject, restore and revoke routes
    /// are called this way.
    /// </summary>
    private Task<JsonElement> Put(string url, object? body = null, HttpStatusCode expected = HttpStatusCode.OK) => Call(HttpMethod.Put, url, body ?? new { }, expected);
    private Task<JsonElement> Delete(string url, HttpStatusCode expected = HttpStatusCode.OK) => Call(HttpMethod.Delete, url, null, expected);

    /// <summary>
    /// A missing property reads as an empty string, and a present string comes back as is; the
    /// value must be a string or the read throws.
    /// </summary>
    private static string Text(JsonElement element, string property) =>
        element.TryGetProperty(property, out var value) ? value.GetString()! : "";

    /// <summary>
    /// Error responses carry their text under "message" in the same envelope as the data.
    /// </summary>
    private static string Message(JsonElement response) => Text(response, "message");

    /// <summary>The row's properties as "value value ...": numbers without trailing zeros, "-" for a missing one.</summary>
    internal static string Show(JsonElement row, params string[] properties) => string.Join(" ", properties.Select(p =>
        !row.TryGetProperty(p, out var v) ? "-" : v.ValueKind == JsonValueKind.Number ? v.GetDecimal().ToString("0.##") : v.ToString()));

    /// <summary>Imports the students and enrols them in class PC of the year's T1.</summary>
    private Task Students(string year, params string[] numbers) => StudentsIn(year, "PC", numbers);

    /// <summary>
    /// Imports with first name "Kid" and the number as last name, so portal names read "Kid
    /// &lt;number&gt;", then enrols every student in the given class for T1 without a section.
    /// </summary>
    private async Task StudentsIn(string year, string cls, params string[] numbers)
    {
        await Post("/api/Master/bulk-insert", numbers.Select(n => new { studentNumber = n, firstName = "Kid", lastName = n }));
        await Post("/api/Basic/add-students-to-term",
            new { academicYear = year, term = "T1", students = numbers.Select(n => new { studentNumber = n, @class = cls }) });
    }

    /// <summary>
    /// Office-created parent linked to one student; the phone is "07" plus the name, which the
    /// login rule test uses to try logging in as such a parent; returns the new id from data.
    /// </summary>
    private async Task<int> CreateParent(string name, string studentNumber, bool isPrimary = false) =>
        (await Post("/api/Parents", new { parentName = name, phoneNumber = "07" + name, studentNumber, relationship = "Mother", isPrimary }))
        .GetProperty("data").GetInt32();

    /// <summary>
    /// Names are derived from the username, "Parent &lt;username&gt;" and "Kid &lt;username&gt;";
    /// the account stays PENDING until approved, and the parent id is returned.
    /// </summary>
    private async Task<int> Register(string username, string phone, string password = Password) =>
        (await Post("/api/Parents/online/register", new
        {
            parentName = "Parent " + username, phoneNumber = phone, username, password, registrationStudentName = "Kid " + username
        })).GetProperty("data").GetProperty("parentId").GetInt32();

    /// <summary>
    /// Approval turns the registration ACTIVE, which login and student requests both need.
    /// </summary>
    private async Task<int> ActiveOnlineParent(string username, string phone)
    {
        var id = await Register(username, phone);
        await Put($"/api/Parents/online/{id}/approve");
        return id;
    }

    private Task<JsonElement> Login(string phone, string username, string password, HttpStatusCode expected = HttpStatusCode.OK) =>
        Post("/api/Parents/online/login", new { phoneNumber = phone, username, password }, expected);

    /// <summary>
    /// The request's own response is not used: the link id is found by reading the parent's request
    /// list and taking the row for the number, which must be the only one there.
    /// </summary>
    private async Task<int> Request(int parentId, string studentNumber, bool isPrimary = false)
    {
        await Post($"/api/Parents/online/{parentId}/student-request", new { studentNumber, relationship = "Aunt", isPrimary });
        return Link(await Links($"/api/Parents/online/{parentId}/student-requests"), studentNumber).GetProperty("parentStudentId").GetInt32();
    }

    private async Task<JsonElement> Links(string url) => (await Get(url)).GetProperty("data");

    private static JsonElement Link(JsonElement links, string studentNumber) =>
        links.EnumerateArray().Single(l => Text(l, "studentNumber") == studentNumber);

    /// <summary>
    /// Missing properties come out as empty strings, keeping list positions aligned with the rows.
    /// </summary>
    private static List<string> Values(JsonElement rows, string property) =>
        rows.EnumerateArray().Select(r => Text(r, property)).ToList();

    /// <summary>
    /// Reads the status from the student's side, picking this parent's row, so cancelled, removed
    /// and revoked links still show there with their status.
    /// </summary>
    private async Task<string> LinkStatus(string studentNumber, int parentId) =>
        Text((await Links($"/api/Parents/student/{studentNumber}")).EnumerateArray().Single(l => l.GetProperty("parentId").GetInt32() == parentId),
            "relationshipStatus");

    /// <summary>
    /// Status comes from the office read route, which also returns INACTIVE, REJECTED and EXPIRED
    /// accounts.
    /// </summary>
    private async Task<string> ParentStatus(int parentId) => Text((await Get($"/api/Parents/{parentId}")).GetProperty("data"), "status");

    /// <summary>An ACTIVE online parent whose requests for the students the school approved.</summary>
    private async Task<int> LinkedParent(string username, string phone, params string[] numbers)
    {
        // Each listed student's request is made and approved in turn, so the returned parent can
        // open the portal views for all of them.
        var id = await ActiveOnlineParent(username, phone);
        foreach (var number in numbers) await Put($"/api/Parents/online/student-request/{await Request(id, number)}/approve");
        return id;
    }

    /// <summary>One of the portal's views of a student (attendance, assessment, finance, timetable) for the year's T1.</summary>
    private Task<JsonElement> View(string view, int parentId, string studentNumber, string year, string query = "",
        HttpStatusCode expected = HttpStatusCode.OK) =>
        Get($"/api/ParentPortal/{view}/{parentId}/{studentNumber}?academicYear={year}&term=T1{query}", expected);

    /// <summary>
    /// The access check behind the portal; its data carries the student term id and link details,
    /// and a refusal is 401.
    /// </summary>
    private Task<JsonElement> Authorize(int parentId, string studentNumber, string year, string term = "T1",
        HttpStatusCode expected = HttpStatusCode.OK) =>
        Get($"/api/ParentPortal/authorize/{parentId}/{studentNumber}?academicYear={year}&term={term}", expected);

    // ---------------- R1-R9, R11: one test per job ----------------

    [Fact]
    public async Task R1_parents_are_listed_searched_and_read_with_their_student_links()
    {
        await Students("2380", "PR1-01", "PR1-02");
        var mother = await CreateParent("R1Mother", "PR1-01");
        // The father is created as primary, the mother is not.
        var father = await CreateParent("R1Father", "PR1-01", isPrimary: true);

        var all = (await Get("/api/Parents")).GetProperty("data");
        Assert.Contains("R1Mother", Values(all, "parentName"));
        // Search matches a fragment of the name regardless of case; the single match counts one
        // linked student.
        var found = (await Get("/api/Parents?searchTerm=r1moth")).GetProperty("data");
        Assert.Equal(["R1Mother"], Values(found, "parentName"));
        Assert.Equal(1, found[0].GetProperty("studentCount").GetInt32());

        var one = (await Get($"/api/Parents/{mother}")).GetProperty("data");
        Assert.Equal(["R1Mother", "07R1Mother", "ACTIVE"], new[] { "parentName", "phoneNumber", "status" }.Select(p => Text(one, p)));
        // Office-created parents get a number of "PAR" followed by at least five digits; an
        // unknown id is 404.
        Assert.Matches(@"^PAR\d{5,}$", Text(one, "parentNumber"));
        await Get("/api/Parents/999999", HttpStatusCode.NotFound);

        var ofStudent = await Links("/api/Parents/student/PR1-01");
        // Links for the student come in creation order, and office-created links are APPROVED at
        // once.
        Assert.Equal(["R1Mother", "R1Father"], Values(ofStudent, "parentName"));
        Assert.Equal([false, true], ofStudent.EnumerateArray().Select(l => l.GetProperty("isPrimary").GetBoolean()));
        Assert.Equal(["APPROVED", "APPROVED"], Values(ofStudent, "relationshipStatus"));

        var ofParent = await Links($"/api/Parents/{father}/students");
        Assert.Equal(["PR1-01"], Values(ofParent, "studentNumber"));
        Assert.Equal(["Kid", "Mother"], new[] { "firstName", "relationship" }.Select(p => Text(ofParent[0], p)));
        // A student without parents gives an empty list, not an error.
        Assert.Empty((await Links("/api/Parents/student/PR1-02")).EnumerateArray());
    }

    [Fact]
    public async Task R2_parent_is_created_edited_deactivated_and_restored()
    {
        await Students("2381", "PR2-01");
        var id = await CreateParent("R2Parent", "PR2-01");
        Assert.Equal(1, (await Links($"/api/Parents/{id}/students")).GetArrayLength());

        // The edit trims the name: " R2Edited " is stored as "R2Edited".
        await Put($"/api/Parents/{id}", new { parentName = " R2Edited ", phoneNumber = "0781", email = "r2@example.org", occupation = "Nurse" });
        var edited = (await Get($"/api/Parents/{id}")).GetProperty("data");
        Assert.Equal(["R2Edited", "0781", "r2@example.org", "Nurse"], new[] { "parentName", "phoneNumber", "email", "occupation" }.Select(p => Text(edited, p)));
        // Editing an unknown parent is 400, unlike reads, which give 404.
        await Put("/api/Parents/999999", new { parentName = "Nobody" }, HttpStatusCode.BadRequest);

        // Delete only deactivates: the parent stays readable as INACTIVE, and a second delete is
        // 404.
        await Delete($"/api/Parents/{id}");
        Assert.Equal("INACTIVE", await ParentStatus(id));
        await Delete($"/api/Parents/{id}", HttpStatusCode.NotFound);
        // Restore makes the parent ACTIVE again; restoring one that is already active is 400.
        await Put($"/api/Parents/{id}/restore");
        Assert.Equal("ACTIVE", await ParentStatus(id));
        await Put($"/api/Parents/{id}/restore", expected: HttpStatusCode.BadRequest);

        // A create naming an unknown student fails with 400, and the search shows no parent row
        // was left behind.
        var unknown = await Post("/api/Parents", new { parentName = "R2Orphan", studentNumber = "PR2-99" }, HttpStatusCode.BadRequest);
        Assert.Equal("Failed to create parent: Student not found.", Message(unknown));
        Assert.Empty((await Get("/api/Parents?searchTerm=R2Orphan")).GetProperty("data").EnumerateArray());
    }

    [Fact]
    public async Task R3_links_are_added_edited_made_primary_removed_and_restored()
    {
        await Students("2382", "PR3-01", "PR3-02");
        var first = await CreateParent("R3First", "PR3-01", isPrimary: true);
        var second = await CreateParent("R3Second", "PR3-02");

        // Linking a second parent as primary takes the primary flag from the first, and the SMS
        // flag is stored as sent.
        await Post($"/api/Parents/{second}/students", new { studentNumber = "PR3-01", relationship = "Uncle", isPrimary = true, canReceiveSMS = false });
        // The duplicate check ignores case: "pr3-01" matches the existing link to PR3-01.
        var again = await Post($"/api/Parents/{second}/students", new { studentNumber = "pr3-01" }, HttpStatusCode.BadRequest);
        Assert.Equal("Failed to link parent to student: The parent is already linked to this student.", Message(again));
        var links = await Links("/api/Parents/student/PR3-01");
        Assert.Equal(["R3First:False", "R3Second:True"], links.EnumerateArray()
            .Select(l => $"{Text(l, "parentName")}:{l.GetProperty("isPrimary").GetBoolean()}"));
        Assert.False(links[1].GetProperty("canReceiveSMS").GetBoolean());
        var firstLink = links[0].GetProperty("parentStudentId").GetInt32();

        // The edit changes the relationship and clears primary; the primary route then hands
        // primary back to the first parent.
        await Put($"/api/Parents/student-link/{firstLink}", new { relationship = "Guardian", isPrimary = false, canReceiveSMS = true, canReceiveEmail = false });
        Assert.Equal("Guardian", Text(Link(await Links($"/api/Parents/{first}/students"), "PR3-01"), "relationship"));
        await Put($"/api/Parents/student-link/{firstLink}/primary");
        Assert.Equal([true, false], (await Links("/api/Parents/student/PR3-01")).EnumerateArray().Select(l => l.GetProperty("isPrimary").GetBoolean()));

        // Removing marks the link REMOVED and drops it from the parent's student count; a removed
        // link cannot be removed again or made primary.
        await Delete($"/api/Parents/student-link/{firstLink}");
        Assert.Equal("REMOVED", await LinkStatus("PR3-01", first));
        Assert.Equal(0, (await Get($"/api/Parents/{first}")).GetProperty("data").GetProperty("studentCount").GetInt32());
        await Delete($"/api/Parents/student-link/{firstLink}", HttpStatusCode.NotFound);
        await Put($"/api/Parents/student-link/{firstLink}/primary", expected: HttpStatusCode.BadRequest);
        // Restore brings the link back as APPROVED; restoring it again is 400.
        await Put($"/api/Parents/student-link/{firstLink}/restore");
        Assert.Equal("APPROVED", await LinkStatus("PR3-01", first));
        await Put($"/api/Parents/student-link/{firstLink}/restore", expected: HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task R4_online_registration_waits_as_pending_and_reports_its_status()
    {
        // Five characters is one too few; as the registration failed, no status exists for that
        // username.
        var shortPassword = await Post("/api/Parents/online/register",
            new { parentName = "R4", phoneNumber = "0784", username = "r4short", password = "abc12", registrationStudentName = "Kid" }, HttpStatusCode.BadRequest);
        Assert.Equal("Password must be at least 6 characters.", Message(shortPassword));
        await Get("/api/Parents/online/registration-status?username=r4short", HttpStatusCode.NotFound);

        var registered = (await Post("/api/Parents/online/register", new
        {
            parentName = "R4 Parent", phoneNumber = "0784", username = "r4parent", password = Password, registrationStudentName = "R4 Kid", email = "r4@example.org"
        })).GetProperty("data");
        // A new registration is PENDING and has no parent number yet, read here as an empty
        // string.
        Assert.Equal(["PENDING", ""], new[] { "status", "parentNumber" }.Select(p => Text(registered, p)));

        // Status can be looked up by phone alone.
        var status = (await Get("/api/Parents/online/registration-status?phoneNumber=0784")).GetProperty("data");
        Assert.Equal(registered.GetProperty("parentId").GetInt32(), status.GetProperty("parentId").GetInt32());
        Assert.Equal(["R4 Parent", "r4parent", "PENDING", "R4 Kid"], new[] { "parentName", "username", "status", "registrationStudentName" }.Select(p => Text(status, p)));
        // The server clock must be within five minutes of the test's, and the expiry date falls 30
        // days after it.
        var serverDate = status.GetProperty("serverDate").GetDateTime();
        Assert.InRange(serverDate, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
        Assert.Equal(serverDate.AddDays(30).Date, status.GetProperty("registrationExpiresDate").GetDateTime().Date);

        // When phone and username are both given they must belong to the same account, otherwise
        // 404.
        await Get("/api/Parents/online/registration-status?phoneNumber=0784&username=someoneelse", HttpStatusCode.NotFound);
        // Usernames are unique regardless of case: "R4PARENT" clashes with "r4parent".
        var taken = await Post("/api/Parents/online/register",
            new { parentName = "R4 Other", phoneNumber = "0785", username = "R4PARENT", password = Password, registrationStudentName = "Kid" }, HttpStatusCode.BadRequest);
        Assert.Equal("Parent registration failed: The username is already taken.", Message(taken));
    }

    [Fact]
    public async Task R5_online_parent_logs_in_reads_the_profile_and_changes_the_password()
    {
        var id = await ActiveOnlineParent("r5parent", "0785");
        // A wrong password and an unknown phone both give 401.
        var wrong = await Login("0785", "r5parent", "wrong12", HttpStatusCode.Unauthorized);
        Assert.Equal("Invalid username, phone number or password.", Message(wrong));
        await Login("0799", "r5parent", Password, HttpStatusCode.Unauthorized);

        // Login trims the spaces around phone and username, and the returned account has no
        // password hash.
        var parent = (await Login(" 0785 ", " r5parent ", Password)).GetProperty("data");
        Assert.Equal(id, parent.GetProperty("parentId").GetInt32());
        Assert.Equal("ACTIVE", Text(parent, "status"));
        Assert.False(parent.TryGetProperty("passwordHash", out _));

        // The profile of an approved online parent carries a PAR number; an unknown id is 404.
        var profile = (await Get($"/api/Parents/online/{id}/profile")).GetProperty("data");
        Assert.Equal(["Parent r5parent", "r5parent", "Kid r5parent"], new[] { "parentName", "username", "registrationStudentName" }.Select(p => Text(profile, p)));
        Assert.Matches(@"^PAR\d{5,}$", Text(profile, "parentNumber"));
        await Get("/api/Parents/online/999999/profile", HttpStatusCode.NotFound);

        // After the change the old password fails both the change check and login, and the new one
        // logs in.
        var changed = await Put($"/api/Parents/online/{id}/password", new { currentPassword = Password, newPassword = "secret2" });
        Assert.Equal("Password changed successfully.", Message(changed));
        var stale = await Put($"/api/Parents/online/{id}/password", new { currentPassword = Password, newPassword = "secret3" }, HttpStatusCode.BadRequest);
        Assert.Equal("Current password is incorrect.", Message(stale));
        await Login("0785", "r5parent", Password, HttpStatusCode.Unauthorized);
        await Login("0785", "r5parent", "secret2");
    }

    [Fact]
    public async Task R6_registrations_are_approved_rejected_and_expired()
    {
        // Two registrations may share a phone number when their usernames differ.
        var approved = await Register("r6approved", "0786");
        var rejected = await Register("r6rejected", "0786");
        var expiring = await Register("r6expiring", "0787");
        var pending = Values((await Get("/api/Parents/online/pending-registrations")).GetProperty("data"), "username");
        Assert.Contains("r6approved", pending);
        Assert.Contains("r6rejected", pending);

        // Approve and reject act only on PENDING accounts, so repeating or crossing them is 400.
        await Put($"/api/Parents/online/{approved}/approve");
        await Put($"/api/Parents/online/{rejected}/reject");
        Assert.Equal(["ACTIVE", "REJECTED"], [await ParentStatus(approved), await ParentStatus(rejected)]);
        await Put($"/api/Parents/online/{approved}/approve", expected: HttpStatusCode.BadRequest);
        await Put($"/api/Parents/online/{rejected}/approve", expected: HttpStatusCode.BadRequest);
        await Put($"/api/Parents/online/{approved}/reject", expected: HttpStatusCode.BadRequest);

        // Direct SQL backdates one pending registration's expiry by a day so that the expire run
        // has something to pick up.
        await api.ExecuteSql("UPDATE dbo.asst_ParentOnlineAccount SET RegistrationExpiresDate = DATEADD(DAY, -1, GETDATE()) WHERE ParentId = @id",
            ("@id", expiring));
        // The run returns how many it expired; 1 holds only while no other pending registration in
        // the shared database is past its date, and a second run right after finds 0.
        var expired = await Post("/api/Parents/online/expire-pending", new { });
        Assert.Equal(1, expired.GetProperty("data").GetInt32());
        Assert.Equal("EXPIRED", await ParentStatus(expiring));
        Assert.DoesNotContain("r6expiring", Values((await Get("/api/Parents/online/pending-registrations")).GetProperty("data"), "username"));
        Assert.Equal(0, (await Post("/api/Parents/online/expire-pending", new { })).GetProperty("data").GetInt32());
    }

    [Fact]
    public async Task R7_parent_requests_and_cancels_a_student()
    {
        await Students("2387", "PR7-01", "PR7-02");
        var id = await ActiveOnlineParent("r7parent", "0788");
        var other = await ActiveOnlineParent("r7other", "0789");

        // An online parent's requests start PENDING and keep the relationship sent, here Aunt.
        var first = await Request(id, "PR7-01", isPrimary: true);
        await Request(id, "PR7-02");
        var requests = await Links($"/api/Parents/online/{id}/student-requests");
        Assert.Equal(["PR7-01", "PR7-02"], Values(requests, "studentNumber"));
        Assert.Equal(["PENDING", "PENDING"], Values(requests, "relationshipStatus"));
        Assert.Equal("Aunt", Text(requests[0], "relationship"));

        // Duplicate requests are caught regardless of case, and an unknown student is refused with
        // its own message.
        var twice = await Post($"/api/Parents/online/{id}/student-request", new { studentNumber = "pr7-01" }, HttpStatusCode.BadRequest);
        Assert.Equal("Student access request failed: The student has already been requested.", Message(twice));
        var unknown = await Post($"/api/Parents/online/{id}/student-request", new { studentNumber = "PR7-99" }, HttpStatusCode.BadRequest);
        Assert.Equal("Student access request failed: Student not found.", Message(unknown));

        // Another parent cannot cancel this request (400); its owner can, which marks it CANCELLED
        // and drops it from the request list.
        await Delete($"/api/Parents/online/{other}/student-request/{first}", HttpStatusCode.BadRequest);
        await Delete($"/api/Parents/online/{id}/student-request/{first}");
        Assert.Equal("CANCELLED", await LinkStatus("PR7-01", id));
        await Delete($"/api/Parents/online/{id}/student-request/{first}", HttpStatusCode.BadRequest);
        Assert.Equal(["PR7-02"], Values(await Links($"/api/Parents/online/{id}/student-requests"), "studentNumber"));

        // Requesting again after cancelling reuses the same link id instead of adding a row.
        Assert.Equal(first, await Request(id, "PR7-01"));
        // A PENDING account may not request students.
        var pending = await Register("r7pending", "0790");
        var notActive = await Post($"/api/Parents/online/{pending}/student-request", new { studentNumber = "PR7-01" }, HttpStatusCode.BadRequest);
        Assert.Equal("Student access request failed: The parent account is not active.", Message(notActive));
    }

    [Fact]
    public async Task R8_school_approves_rejects_and_revokes_student_requests()
    {
        await Students("2388", "PR8-01", "PR8-02");
        // The office parent holds primary before the online request.
        await CreateParent("R8Office", "PR8-01", isPrimary: true);
        var id = await ActiveOnlineParent("r8parent", "0791");
        var approved = await Request(id, "PR8-01", isPrimary: true);
        var rejected = await Request(id, "PR8-02");
        // Both requests wait in the school's pending queue until acted on.
        var waiting = (await Get("/api/Parents/online/pending-student-requests")).GetProperty("data").EnumerateArray()
            .Select(l => l.GetProperty("parentStudentId").GetInt32()).ToList();
        Assert.Contains(approved, waiting);
        Assert.Contains(rejected, waiting);

        // Once the primary request is approved, the office link is no longer primary and the
        // online parent's is.
        await Put($"/api/Parents/online/student-request/{approved}/approve");
        await Put($"/api/Parents/online/student-request/{rejected}/reject");
        Assert.Equal(["APPROVED", "REJECTED"], [await LinkStatus("PR8-01", id), await LinkStatus("PR8-02", id)]);
        Assert.Equal(["R8Office:False", "Parent r8parent:True"], (await Links("/api/Parents/student/PR8-01")).EnumerateArray()
            .Select(l => $"{Text(l, "parentName")}:{l.GetProperty("isPrimary").GetBoolean()}"));
        // Approving twice and revoking a rejected request are both 400; only an approved link can
        // be revoked, and only once.
        await Put($"/api/Parents/online/student-request/{approved}/approve", expected: HttpStatusCode.BadRequest);
        await Put($"/api/Parents/online/student-request/{rejected}/revoke", expected: HttpStatusCode.BadRequest);

        await Put($"/api/Parents/online/student-request/{approved}/revoke");
        Assert.Equal("REVOKED", await LinkStatus("PR8-01", id));
        await Put($"/api/Parents/online/student-request/{approved}/revoke", expected: HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task R9_parent_lists_the_students_it_reaches_on_both_routes()
    {
        await Students("2389", "PR9-01", "PR9-02");
        // PR9-01 is also enrolled in T2, class PD, stream East, giving the portal two terms to
        // pick from.
        await Post("/api/Basic/add-students-to-term",
            new { academicYear = "2389", term = "T2", students = new[] { new { studentNumber = "PR9-01", @class = "PD", stream = "East" } } });
        var id = await ActiveOnlineParent("r9parent", "0792");
        await Put($"/api/Parents/online/student-request/{await Request(id, "PR9-01")}/approve");
        // PR9-02 stays pending and must not appear among the parent's students.
        await Request(id, "PR9-02");

        var linked = await Links($"/api/Parents/online/{id}/students");
        Assert.Equal(["PR9-01"], Values(linked, "studentNumber"));
        Assert.Equal(["APPROVED", "ACTIVE"], new[] { "relationshipStatus", "parentStatus" }.Select(p => Text(linked[0], p)));

        // The portal list is per term: T1 gives class PC, T2 class PD and stream East, each with
        // its own student term id.
        var t1 = await Links($"/api/ParentPortal/students/{id}?academicYear=2389&term=T1");
        Assert.Equal(["PR9-01", "APPROVED", "Active", "2389", "T1", "PC"],
            new[] { "studentNumber", "linkStatus", "studentTermStatus", "academicYear", "term", "class" }.Select(p => Text(t1[0], p)));
        var t2 = (await Links($"/api/ParentPortal/students/{id}?academicYear=2389&term=T2"))[0];
        Assert.Equal(["PD", "East"], new[] { "class", "stream" }.Select(p => Text(t2, p)));
        Assert.NotEqual(t1[0].GetProperty("studentTermId").GetInt32(), t2.GetProperty("studentTermId").GetInt32());
        // For a term with no enrolment the student is still listed but carries no student term id.
        var t3 = (await Links($"/api/ParentPortal/students/{id}?academicYear=2389&term=T3"))[0];
        Assert.False(t3.TryGetProperty("studentTermId", out _));
        Assert.Equal("PR9-01", Text(t3, "studentNumber"));
        // With neither year nor term, the latest enrolment, T2, is chosen.
        var latest = (await Links($"/api/ParentPortal/students/{id}"))[0];
        Assert.Equal(["2389", "T2", "PD"], new[] { "academicYear", "term", "class" }.Select(p => Text(latest, p)));
    }

    [Fact]
    public async Task R10_dashboard_shows_the_parent_students_requests_term_holidays_and_announcements_on_both_routes()
    {
        await Students("2392", "PD-01", "PD-02");
        var id = await LinkedParent("r10parent", "0796", "PD-01");
        await Request(id, "PD-02");
        // The term dates define the current term; one holiday falls inside it and one after it
        // ends.
        await Post("/api/reports/term-setup/set-dates",
            new { academicYear = "2392", term = "T1", termBegin = "2030-01-06", termEnd = "2030-04-05", nextTermBegin = "2030-05-04" });
        foreach (var (name, date) in new[] { ("R10 Heroes", "2030-03-09"), ("R10 Later", "2030-06-09") })
            await Post("/api/Attendance/holidays", new { academicYear = "2392", holidayName = name, holidayDate = date }, HttpStatusCode.Created);
        // Announcements are inserted directly: one for parents, one for staff and one whose end
        // date has passed.
        await api.ExecuteSql("INSERT INTO dbo.asst_Announcement (Title, Message, IsPinned, TargetAudience, EndDate) VALUES " +
            "(N'R10 Sports day', N'Friday', 1, N'PARENTS', NULL), (N'R10 Staff', N'Meeting', 0, N'STAFF', NULL), (N'R10 Past', N'Gone', 0, NULL, '2020-01-01')");

        var portal = (await Get($"/api/ParentPortal/dashboard/{id}?academicYear=2392&term=T1")).GetProperty("data");
        Assert.Equal(["Parent r10parent", "r10parent"], new[] { "parentName", "username" }.Select(p => Text(portal.GetProperty("parent"), p)));
        // Approved students appear under students with their class; pending requests are listed
        // apart.
        Assert.Equal(["PD-01:PC:APPROVED"], portal.GetProperty("students").EnumerateArray().Select(s => $"{Text(s, "studentNumber")}:{Text(s, "class")}:{Text(s, "linkStatus")}"));
        Assert.Equal(["PD-02:PENDING"], portal.GetProperty("pendingStudents").EnumerateArray().Select(s => $"{Text(s, "studentNumber")}:{Text(s, "linkStatus")}"));
        Assert.Equal("2030-01-06T00:00:00", Text(portal.GetProperty("currentTerm"), "termBegin"));
        // The term spans 90 days counting both ends and has not begun, so elapsed and progress are
        // 0 and all 90 remain; days until start is recomputed from today, and UPCOMING holds only
        // while the start is still ahead.
        Assert.Equal($"90 0 90 {(new DateTime(2030, 1, 6) - DateTime.Today).Days} 0 UPCOMING", Show(portal.GetProperty("termSummary"),
            "totalDays", "daysElapsed", "daysRemaining", "daysUntilStart", "progressPercentage", "status"));
        // Only the holiday inside the term is listed.
        Assert.Equal(["R10 Heroes"], Values(portal.GetProperty("holidays"), "title"));
        // Parent-targeted announcements are shown; staff-only and ended ones are not.
        var announcements = Values(portal.GetProperty("announcements"), "title");
        Assert.Contains("R10 Sports day", announcements);
        Assert.DoesNotContain("R10 Staff", announcements);
        Assert.DoesNotContain("R10 Past", announcements);

        // The office route returns the same dashboard: same term, students, pending requests,
        // holidays and announcements.
        var office = (await Get($"/api/Parents/online/{id}/dashboard?academicYear=2392&term=T1")).GetProperty("data");
        Assert.Equal(portal.GetProperty("currentTerm").GetProperty("termId").GetInt32(), office.GetProperty("currentTerm").GetProperty("termId").GetInt32());
        Assert.Equal([id], office.GetProperty("students").EnumerateArray().Select(s => s.GetProperty("parentId").GetInt32()));
        Assert.Equal(["PD-02"], Values(office.GetProperty("pendingStudents"), "studentNumber"));
        Assert.Equal(["R10 Heroes"], Values(office.GetProperty("holidays"), "title"));
        Assert.Equal(announcements, Values(office.GetProperty("announcements"), "title"));

        // With no year or term given, pending requests are still shown.
        var anyTerm = (await Get($"/api/ParentPortal/dashboard/{id}")).GetProperty("data");
        Assert.Equal(["PD-02:PENDING"], anyTerm.GetProperty("pendingStudents").EnumerateArray().Select(s => $"{Text(s, "studentNumber")}:{Text(s, "linkStatus")}"));

        // A PENDING parent is refused on both routes with 400.
        var pending = await Register("r10pending", "0796");
        await Get($"/api/ParentPortal/dashboard/{pending}?academicYear=2392&term=T1", HttpStatusCode.BadRequest);
        Assert.Equal("Parent account was not found.", Message(await Get($"/api/Parents/online/{pending}/dashboard", HttpStatusCode.BadRequest)));
    }

    [Fact]
    public async Task R11_access_check_returns_the_student_s_term_for_a_linked_parent()
    {
        await Students("2390", "PR11-01", "PR11-02");
        var id = await ActiveOnlineParent("r11parent", "0793");
        await Put($"/api/Parents/online/student-request/{await Request(id, "PR11-01")}/approve");

        // The access check returns the same student term id as the class roster, along with class
        // and statuses.
        var access = (await Authorize(id, "PR11-01", "2390")).GetProperty("data");
        var roster = (await Get("/api/Basic/by-year-term-class?academicYear=2390&term=T1")).GetProperty("data").EnumerateArray()
            .Single(s => Text(s, "studentNumber") == "PR11-01");
        Assert.Equal(roster.GetProperty("studentTermId").GetInt32(), access.GetProperty("studentTermId").GetInt32());
        Assert.Equal(["PC", "APPROVED", "ACTIVE"], new[] { "class", "linkStatus", "parentStatus" }.Select(p => Text(access, p)));

        // An unlinked student is 401 with a message, and so is a term the student is not enrolled
        // in.
        var refused = await Authorize(id, "PR11-02", "2390", expected: HttpStatusCode.Unauthorized);
        Assert.Equal("You are not authorized to access this student.", Message(refused));
        await Authorize(id, "PR11-01", "2390", "T2", HttpStatusCode.Unauthorized);
    }

    [Fact]
    public async Task R12_attendance_shows_the_student_s_own_session_marks_within_the_dates()
    {
        await Students("2393", "PT-01", "PT-02");
        var id = await LinkedParent("r12parent", "0797", "PT-01");
        // Attendance data comes from the AttendanceTests helpers sharing this fixture.
        var attendance = new AttendanceTests(api);
        var session = await attendance.CreateSession("R12 Morning", new TimeSpan(8, 0, 0), new TimeSpan(12, 0, 0), active: false);
        await attendance.Save("2393", "PC", "2030-02-04", session, ("PT-01", "Present"), ("PT-02", "Absent"));
        await attendance.Save("2393", "PC", "2030-02-05", session, ("PT-01", "Late"), ("PT-02", "Present"));

        // Each mark is flattened with Show; dates arrive as ISO strings, and the two consecutive
        // days carry day-of-week numbers 1 and 2.
        static List<string> Marks(JsonElement rows) => rows.EnumerateArray().Select(r => Show(r, "attendanceDate", "dayOfWeek", "periodName", "startTime", "status")).ToList();
        Assert.Equal(["2030-02-04T00:00:00 1 R12 Morning 08:00:00 Present", "2030-02-05T00:00:00 2 R12 Morning 08:00:00 Late"],
            Marks((await View("attendance", id, "PT-01", "2393")).GetProperty("data")));
        // Equal start and end dates narrow the view to that single day.
        Assert.Equal(["2030-02-05T00:00:00 2 R12 Morning 08:00:00 Late"],
            Marks((await View("attendance", id, "PT-01", "2393", "&startDate=2030-02-05&endDate=2030-02-05")).GetProperty("data")));
        // Another student in the same class is 401 for this parent.
        await View("attendance", id, "PT-02", "2393", expected: HttpStatusCode.Unauthorized);
    }

    [Fact]
    public async Task R13_assessment_shows_the_student_s_report_card_results()
    {
        var assessment = new AssessmentTests(api);
        var setup = await assessment.Build("2394", "T1", "PE", "PE13MTC");
        var ids = await assessment.Enrol("2394", "T1", "PE", "PE-01", "PE-02");
        await assessment.ConfigureClass("2394", "T1", "PE", ("PE13MTC", true, null));
        var grades = new List<int>();
        // Temporary grade bands are created for these results and deleted in the finally block
        // whatever happens.
        foreach (var (min, grade) in new[] { (0m, "F9"), (50m, "C5"), (80m, "D1") })
            grades.Add((await Post("/api/GradeScale", new { minMark = min, maxMark = min + 19.99m, grade, remark = grade + " remark", isActive = true },
                HttpStatusCode.Created)).GetProperty("data").GetProperty("gradeId").GetInt32());
        try
        {
            int ann = ids["PE-01"], ben = ids["PE-02"];
            await assessment.Marks((ann, setup.C["A1"], 3), (ann, setup.C["A2"], 2), (ann, setup.C["EOT"], 70), (ann, setup.C["EXAM"], 45),
                (ben, setup.C["EXAM"], 20));
            // The cache refresh runs before the grade bands are deleted, yet the later view still
            // shows D1 and C5, so the grades it shows are the ones the refresh stored.
            await Post("/api/ReportCache/refresh", new { academicYear = "2394", term = "T1", @class = "PE" });
        }
        finally
        {
            foreach (var grade in grades) await Delete($"/api/GradeScale/{grade}");
        }
        var id = await LinkedParent("r13parent", "0798", "PE-01");

        var rows = (await View("assessment", id, "PE-01", "2394")).GetProperty("data");
        // Show prints numbers with at most two decimals, so a stored total comes back as 81.34.
        Assert.Equal([$"{ids["PE-01"]} PE-01 PE13MTC PE13MTC subject 81.34 D1 D1 remark 1 72.67 C5 C5 remark 90 D1 COMPULSORY"], rows.EnumerateArray().Select(r =>
            Show(r, "studentTermId", "studentNumber", "subjectCode", "subjectName", "totalScore", "grade", "remark", "points", "paper1Score", "paper1Grade",
                "paper1Remark", "paper2Score", "paper2Grade", "subjectCategory")));
        await View("assessment", id, "PE-02", "2394", expected: HttpStatusCode.Unauthorized);
    }

    [Fact]
    public async Task R14_finance_shows_the_student_s_balance_charges_and_payments()
    {
        await Students("2395", "PF-01", "PF-02");
        // Fees come from FinanceTests' internal helpers on the same fixture: tuition of 500
        // charged to class PC.
        var finance = new FinanceTests(api);
        await finance.Structure("2395", "T1", "PC", await finance.FeeType("R14-TUI", "Tuition"), 500);
        await finance.Generate("2395", "T1", "PC");
        var id = await LinkedParent("r14parent", "0799", "PF-01");
        // The student term id for the payment is taken from the access check.
        var termId = (await Authorize(id, "PF-01", "2395")).GetProperty("data").GetProperty("studentTermId").GetInt32();
        var receipt = await finance.Pay(termId, 200, "Cash");

        var data = (await View("finance", id, "PF-01", "2395")).GetProperty("data");
        // 500 expected less 200 paid leaves 300 with no discount, so the status is PARTIAL.
        Assert.Equal("PF-01 Kid PF-01 PC 500 200 300 0 PARTIAL",
            Show(data, "studentNumber", "studentName", "className", "totalExpected", "totalPaid", "outstandingBalance", "discountAmount", "paymentStatus"));
        Assert.Equal(["Tuition:500:FEE_STRUCTURE"], FinanceTests.Lines(data.GetProperty("charges")));
        Assert.Equal([$"{receipt} 200 Cash"], data.GetProperty("payments").EnumerateArray().Select(p => Show(p, "paymentId", "amount", "paymentMethod")));
        await View("finance", id, "PF-02", "2395", expected: HttpStatusCode.Unauthorized);
    }

    [Fact]
    public async Task R15_timetable_shows_the_lessons_of_the_student_s_class_in_the_term_s_week()
    {
        await StudentsIn("2396", "PG", "PG-01");
        await StudentsIn("2396", "PH", "PH-01");
        var timetable = new TimetableTests(api);
        // Teacher, periods, room and the week's lessons come from TimetableTests; the second
        // lesson is saved without a room.
        await timetable.Teacher(9901, "2396", ("MAT", "PG", null, 1), ("ENG", "PH", null, 1));
        var periods = await timetable.Periods("2396");
        var room = await timetable.Room("R15-R1");
        await Post("/api/reports/term-setup/set-dates", new { academicYear = "2396", term = "T1", termBegin = "2031-03-03", termEnd = "2031-03-07", nextTermBegin = "2031-04-07" });
        await timetable.SaveWeek(9901, "2031-03-03",
            [TimetableTests.Lesson(99011, "2031-03-03", periods[0], room), TimetableTests.Lesson(99012, "2031-03-04", periods[1])]);
        var id = await LinkedParent("r15parent", "0800", "PG-01", "PH-01");

        async Task<List<string>> Lessons(string number) => (await View("timetable", id, number, "2396")).GetProperty("data").EnumerateArray()
            .Select(l => Show(l, "class", "dayOfWeek", "periodNumber", "startTime", "subjectCode", "room", "lessonType")).ToList();
        Assert.Equal(["PG 1 1 08:00:00 MAT Room R15-R1 SUBJECT"], await Lessons("PG-01"));
        // Each student sees only its own class's lesson; the roomless lesson prints "-" for room.
        Assert.Equal(["PH 2 2 08:40:00 ENG - SUBJECT"], await Lessons("PH-01"));
    }

    // ---------------- Rules and error paths ----------------

    [Fact]
    public async Task Login_only_while_the_account_is_active()
    {
        // A PENDING account cannot log in and gets its own message.
        var id = await Register("loginrule", "0794");
        var pending = await Login("0794", "loginrule", Password, HttpStatusCode.Unauthorized);
        Assert.Equal("This parent account is not authorized to log in.", Message(pending));

        await Put($"/api/Parents/online/{id}/approve");
        await Login("0794", "loginrule", Password);
        // Deactivating blocks login until the parent is restored.
        await Delete($"/api/Parents/{id}");
        await Login("0794", "loginrule", Password, HttpStatusCode.Unauthorized);
        await Put($"/api/Parents/{id}/restore");
        await Login("0794", "loginrule", Password);

        // A rejected account cannot log in either.
        await Put($"/api/Parents/online/{await Register("loginrejected", "0794")}/reject");
        await Login("0794", "loginrejected", Password, HttpStatusCode.Unauthorized);
        // The student comes from the create route, which returns a generated number; an
        // office-created parent has no online account, so login with its name and phone fails and
        // its online profile is 404.
        var office = await CreateParent("LoginOffice", (await Post("/api/Master/create", new { firstName = "Kid", lastName = "Loginrule" }))
            .GetProperty("data").GetProperty("studentNumber").GetString()!);
        await Login("07LoginOffice", "LoginOffice", Password, HttpStatusCode.Unauthorized);
        await Get($"/api/Parents/online/{office}/profile", HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task A_parent_reaches_a_student_only_through_an_approved_link()
    {
        await Students("2391", "PA-01");
        var id = await ActiveOnlineParent("accessrule", "0795");
        var link = await Request(id, "PA-01");
        // A pending request gives no access.
        await Authorize(id, "PA-01", "2391", expected: HttpStatusCode.Unauthorized);

        await Put($"/api/Parents/online/student-request/{link}/approve");
        await Authorize(id, "PA-01", "2391");
        // Deactivating the parent blocks access and empties its approved-student list.
        await Delete($"/api/Parents/{id}");
        await Authorize(id, "PA-01", "2391", expected: HttpStatusCode.Unauthorized);
        Assert.Empty((await Links($"/api/Parents/online/{id}/students")).EnumerateArray());
        await Put($"/api/Parents/{id}/restore");

        // Removing the link blocks access; restoring it gives access back.
        await Delete($"/api/Parents/student-link/{link}");
        await Authorize(id, "PA-01", "2391", expected: HttpStatusCode.Unauthorized);
        await Put($"/api/Parents/student-link/{link}/restore");
        await Authorize(id, "PA-01", "2391");

        // Revoking ends access, and both student lists come back empty.
        await Put($"/api/Parents/online/student-request/{link}/revoke");
        await Authorize(id, "PA-01", "2391", expected: HttpStatusCode.Unauthorized);
        Assert.Empty((await Links($"/api/Parents/online/{id}/students")).EnumerateArray());
        Assert.Empty((await Links($"/api/ParentPortal/students/{id}?academicYear=2391&term=T1")).EnumerateArray());
    }
}

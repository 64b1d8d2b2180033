/*
 * Drives the finance endpoints end to end through the shared ApiFixture and checks the JSON they
 * return. Small helpers build request bodies and unwrap the response envelope's "data" property.
 * Each test creates fee types and structures, enrols students, generates their fees, then takes
 * payments, discounts or term-balance actions and reads ledgers, summaries and receipts to check
 * the totals. Fee generation has to follow enrolment and structure setup, and payments and
 * discounts need a student-term id read back from the ledger. Several helpers are internal so that
 * ParentTests can build fees and payments for the parent's finance view.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace SchoolApi.Tests;

/// <summary>
/// Finance jobs F1-F11: fee types and structures, generated student fees, payments and receipts,
/// balances, previous-term balances and discounts. Students are enrolled through the student
/// endpoints; each test uses its own academic year, classes and student numbers.
/// </summary>
[Collection("api")]
public class FinanceTests(ApiFixture api)
{
    /// <summary>
    /// Base route for every finance URL here; being a constant, it also lets F10 declare its list
    /// URL as a constant string.
    /// </summary>
    private const string F = "/api/Finance";

    /// <summary>
    /// Every request goes through the fixture's Send with the status the caller expects, OK unless
    /// stated; error-path tests pass the other status and still get the parsed envelope, which they
    /// read for its message.
    /// </summary>
    private Task<JsonElement> Call(HttpMethod method, string url, object? body = null, HttpStatusCode expected = HttpStatusCode.OK) =>
        api.Send(method, url, body, expected);

    private Task<JsonElement> Post(string url, object body, HttpStatusCode expected = HttpStatusCode.OK) => Call(HttpMethod.Post, url, body, expected);

    /// <summary>
    /// Unwraps the envelope for GET reads: the payload sits under "data", while error checks read
    /// "message" from the same envelope through Call.
    /// </summary>
    private async Task<JsonElement> Data(string url) => (await Call(HttpMethod.Get, url)).GetProperty("data");

    /// <summary>
    /// Creates an active fee type and returns its new id from data.feeTypeId; internal so other
    /// test classes can set up fees with it.
    /// </summary>
    internal async Task<int> FeeType(string code, string name) =>
        (await Post($"{F}/fee-types", new { feeCode = code, feeName = name, isActive = true }))
            .GetProperty("data").GetProperty("feeTypeId").GetInt32();

    /// <summary>
    /// Body for both create and update; a null section is sent as null, which the server stores as
    /// "ALL" (see F2), and such a structure is charged to every section of the class (see F3).
    /// </summary>
    private static object StructureBody(string year, string term, string cls, int feeTypeId, decimal amount, string? section = null) =>
        new { academicYear = year, term, @class = cls, section, feeTypeId, amount };

    /// <summary>
    /// Posts the structure and returns its id; generation later charges it to the students whose
    /// class and section match.
    /// </summary>
    internal async Task<int> Structure(string year, string term, string cls, int feeTypeId, decimal amount, string? section = null) =>
        (await Post($"{F}/fees/structure", StructureBody(year, term, cls, feeTypeId, amount, section)))
            .GetProperty("data").GetProperty("feeStructureId").GetInt32();

    /// <summary>Adds the students (number, section) to the master list and to the class for the term.</summary>
    private async Task Enrol(string year, string term, string cls, params (string Number, string Section)[] students)
    {
        // Master records go through the upsert route, so a student posted again for a second term
        // (F9, F10) does not fail; the last name is the student number, so names read "Pupil
        // <number>".
        await Post("/api/Master/bulk-upsert", students.Select(s => new { studentNumber = s.Number, firstName = "Pupil", lastName = s.Number }));
        // Then places each student in the class and section for the year's term; generation and
        // the ledger work from these term rows.
        await Post("/api/Basic/add-students-to-term", new
        {
            academicYear = year, term, students = students.Select(s => new { studentNumber = s.Number, @class = cls, section = s.Section })
        });
    }

    /// <summary>
    /// Charges the class's structures to its enrolled students; F3 shows that a repeat run adds
    /// only the charges still missing, so calling it again does not double totals.
    /// </summary>
    internal Task Generate(string year, string term, string cls) =>
        Post($"{F}/fees/generate", new { academicYear = year, term, @class = cls });

    /// <summary>
    /// One ledger row per student of the class and term; query carries extra filters already
    /// prefixed with "&amp;".
    /// </summary>
    private Task<JsonElement> Ledger(string year, string term, string cls, string query = "") =>
        Data($"{F}/student-fee-ledger?academicYear={year}&term={term}&className={cls}{query}");

    /// <summary>
    /// Single throws unless exactly one row has the number, so a missing or duplicated student
    /// fails the test right here.
    /// </summary>
    private static JsonElement Row(JsonElement rows, string number) =>
        rows.EnumerateArray().Single(r => r.GetProperty("studentNumber").GetString() == number);

    private static decimal Money(JsonElement row, string property) => row.GetProperty(property).GetDecimal();

    /// <summary>
    /// Payments and discounts need the student-term id, which is read from the class ledger, so the
    /// student must already appear in that ledger.
    /// </summary>
    private async Task<int> TermId(string year, string term, string cls, string number) =>
        Row(await Ledger(year, term, cls), number).GetProperty("studentTermId").GetInt32();

    /// <summary>
    /// Records a payment received by "clerk" and returns the transaction id, which the payment list
    /// reports as paymentId; a null method is stored as "Cash" (see F6).
    /// </summary>
    internal async Task<int> Pay(int studentTermId, decimal amount, string? method = null, string? reference = null) =>
        (await Post($"{F}/process-payment", new { studentTermId, amount, paymentMethod = method, referenceNumber = reference, receivedBy = "clerk" }))
            .GetProperty("data").GetProperty("transactionId").GetInt32();

    /// <summary>
    /// Always targets term T1 with reason "Sibling"; the caller sets the expected status so the
    /// zero-amount rejection can be checked too.
    /// </summary>
    private Task Discount(int studentTermId, string number, string year, string cls, decimal amount, HttpStatusCode expected = HttpStatusCode.OK) =>
        Post($"{F}/student-fee-discount", new { studentTermId, studentNumber = number, academicYear = year, term = "T1", @class = cls, amount, reason = "Sibling" }, expected);

    /// <summary>
    /// Flattens charge rows to "fee:amount:source" with the amount printed as a whole number, so a
    /// 600.00 tuition line becomes "Tuition:600:FEE_STRUCTURE"; internal because ParentTests checks
    /// the portal's charges the same way.
    /// </summary>
    internal static string[] Lines(JsonElement charges) =>
        charges.EnumerateArray().Select(c => $"{c.GetProperty("feeName").GetString()}:{c.GetProperty("amount").GetDecimal():0}:{c.GetProperty("chargeSource").GetString()}").ToArray();

    // ---------------- F1-F11: one test per job ----------------

    [Fact]
    public async Task F1_fee_types_are_created_edited_listed_and_deleted()
    {
        var id = await FeeType("F1-LIB", "Library");
        // The edit makes the type optional and inactive; the list still returns it afterwards, so
        // inactive types are not filtered out of the list.
        var edited = await Call(HttpMethod.Put, $"{F}/fee-types/{id}", new { feeCode = "F1-LIB", feeName = "Library fee", description = "Books", isOptional = true, isActive = false });
        Assert.Equal(id, edited.GetProperty("data").GetProperty("feeTypeId").GetInt32());

        var listed = (await Data($"{F}/fee-types")).EnumerateArray().Single(t => t.GetProperty("feeTypeId").GetInt32() == id);
        Assert.Equal("Library fee", listed.GetProperty("feeName").GetString());
        Assert.Equal("Books", listed.GetProperty("description").GetString());
        Assert.True(listed.GetProperty("isOptional").GetBoolean());
        Assert.False(listed.GetProperty("isActive").GetBoolean());

        // A delete answers data true; a second delete of the same id still returns OK, carrying
        // the not-found message instead of an error status.
        Assert.True((await Call(HttpMethod.Delete, $"{F}/fee-types/{id}")).GetProperty("data").GetBoolean());
        Assert.DoesNotContain((await Data($"{F}/fee-types")).EnumerateArray(), t => t.GetProperty("feeTypeId").GetInt32() == id);
        Assert.Equal("Fee type not found", (await Call(HttpMethod.Delete, $"{F}/fee-types/{id}")).GetProperty("message").GetString());

        // a fee type that a fee structure uses stays
        var used = await FeeType("F1-USED", "Used");
        // Once a structure refers to the type, deleting it fails with a server error and the type
        // stays listed.
        await Structure("2071", "T1", "F1A", used, 10);
        await Call(HttpMethod.Delete, $"{F}/fee-types/{used}", expected: HttpStatusCode.InternalServerError);
        Assert.Contains((await Data($"{F}/fee-types")).EnumerateArray(), t => t.GetProperty("feeTypeId").GetInt32() == used);
    }

    [Fact]
    public async Task F2_fee_structures_are_created_read_updated_and_deleted()
    {
        var tuition = await FeeType("F2-TUI", "Tuition");
        // Created without a section: the response shows section "ALL", status Active, the fee
        // type's name joined in and the due date parsed from the ISO string.
        var created = (await Post($"{F}/fees/structure", new { academicYear = "2072", term = "T1", @class = "F2A", feeTypeId = tuition, amount = 400.50m, dueDate = "2072-02-15" })).GetProperty("data");
        var id = created.GetProperty("feeStructureId").GetInt32();
        Assert.Equal("ALL", created.GetProperty("section").GetString());
        Assert.Equal("Active", created.GetProperty("status").GetString());
        Assert.Equal("Tuition", created.GetProperty("feeName").GetString());
        Assert.Equal(new DateTime(2072, 2, 15), created.GetProperty("dueDate").GetDateTime());

        // The update moves the structure to 450 and section Boarding; the single read confirms the
        // section was stored, not only echoed back.
        var updated = (await Call(HttpMethod.Put, $"{F}/fees/structure/{id}", StructureBody("2072", "T1", "F2A", tuition, 450m, "Boarding"))).GetProperty("data");
        Assert.Equal(450m, Money(updated, "amount"));
        Assert.Equal("Boarding", (await Data($"{F}/fees/structure/{id}")).GetProperty("section").GetString());
        Assert.Contains((await Data($"{F}/fees/structure")).EnumerateArray(), s => s.GetProperty("feeStructureId").GetInt32() == id);

        // After the delete, both read and update give 404, while deleting an id with no record
        // answers OK with data false rather than an error.
        var deleted = await Call(HttpMethod.Delete, $"{F}/fees/structure/{id}");
        Assert.True(deleted.GetProperty("data").GetBoolean());
        await Call(HttpMethod.Get, $"{F}/fees/structure/{id}", expected: HttpStatusCode.NotFound);
        await Call(HttpMethod.Put, $"{F}/fees/structure/{id}", StructureBody("2072", "T1", "F2A", tuition, 1m), HttpStatusCode.NotFound);
        Assert.DoesNotContain((await Data($"{F}/fees/structure")).EnumerateArray(), s => s.GetProperty("feeStructureId").GetInt32() == id);
        Assert.False((await Call(HttpMethod.Delete, $"{F}/fees/structure/999999")).GetProperty("data").GetBoolean());

        // A fee type id with no record makes the create fail with a server error.
        await Post($"{F}/fees/structure", StructureBody("2072", "T1", "F2A", 987654, 1m), HttpStatusCode.InternalServerError);
    }

    [Fact]
    public async Task F3_generating_fees_charges_the_class_by_section_once()
    {
        var tuition = await FeeType("F3-TUI", "Tuition");
        var board = await FeeType("F3-BRD", "Boarding");
        // Worked case: tuition 500 for every section, boarding 300 for section Boarding only, and
        // 999 tuition for another class that must not leak in; a Day student owes 500, a Boarding
        // one 500 + 300 = 800.
        await Structure("2073", "T1", "F3A", tuition, 500);
        await Structure("2073", "T1", "F3A", board, 300, "Boarding");
        await Structure("2073", "T1", "F3B", tuition, 999);
        await Enrol("2073", "T1", "F3A", ("F3-01", "Day"), ("F3-02", "Boarding"));

        // Generating twice leaves those totals unchanged, so a repeat run does not charge the same
        // structure again.
        await Generate("2073", "T1", "F3A");
        await Generate("2073", "T1", "F3A");
        var ledger = await Ledger("2073", "T1", "F3A");
        Assert.Equal(500m, Money(Row(ledger, "F3-01"), "totalExpected"));
        Assert.Equal(800m, Money(Row(ledger, "F3-02"), "totalExpected"));

        // a run after a new structure and a new student adds only what is missing
        await Structure("2073", "T1", "F3A", await FeeType("F3-LAB", "Lab"), 20);
        await Enrol("2073", "T1", "F3A", ("F3-03", "Day"));
        await Generate("2073", "T1", "F3A");
        ledger = await Ledger("2073", "T1", "F3A");
        Assert.Equal([520m, 820m, 520m], ledger.EnumerateArray().Select(r => Money(r, "totalExpected")));
    }

    [Fact]
    public async Task F4_a_student_s_fee_lines_are_listed()
    {
        await Structure("2074", "T1", "F4A", await FeeType("F4-TUI", "Tuition"), 250);
        await Enrol("2074", "T1", "F4A", ("F4-01", "Day"));
        await Generate("2074", "T1", "F4A");

        // The student's fee lines carry the class and the name built from the master record; an
        // unknown student number gives an empty list, not an error.
        var line = Assert.Single((await Data($"{F}/student/F4-01/fees")).EnumerateArray());
        Assert.Equal("Tuition", line.GetProperty("feeName").GetString());
        Assert.Equal(250m, Money(line, "amount"));
        Assert.Equal("F4A", line.GetProperty("className").GetString());
        Assert.Equal("Pupil F4-01", line.GetProperty("studentName").GetString());
        Assert.Empty((await Data($"{F}/student/F4-NONE/fees")).EnumerateArray());
    }

    [Fact]
    public async Task F5_class_ledger_and_charges_show_each_student_s_fees()
    {
        var tuition = await FeeType("F5-TUI", "Tuition");
        await Structure("2075", "T1", "F5A", tuition, 600);
        // The optional bus fee of 100 applies to section Day only, so the Day student owes 600 +
        // 100 = 700 and the Boarding student 600.
        await Post($"{F}/fees/structure", new { academicYear = "2075", term = "T1", @class = "F5A", section = "Day", feeTypeId = await FeeType("F5-BUS", "Bus"), amount = 100, isOptional = true });
        await Enrol("2075", "T1", "F5A", ("F5-01", "Day"), ("F5-02", "Boarding"));
        await Generate("2075", "T1", "F5A");

        var ledger = await Ledger("2075", "T1", "F5A");
        Assert.Equal(["F5-01", "F5-02"], ledger.EnumerateArray().Select(r => r.GetProperty("studentNumber").GetString()));
        var first = Row(ledger, "F5-01");
        // With no payment yet, paid is 0, outstanding equals expected and the status is UNPAID.
        Assert.Equal((700m, 0m, 700m, "UNPAID"), (Money(first, "totalExpected"), Money(first, "totalPaid"), Money(first, "outstandingBalance"), first.GetProperty("paymentStatus").GetString()));
        Assert.Equal(["F5-02"], (await Ledger("2075", "T1", "F5A", "&section=Boarding")).EnumerateArray().Select(r => r.GetProperty("studentNumber").GetString()));
        // The section filter leaves only the Boarding student, and search ignores case: "f5-01"
        // still finds F5-01.
        Assert.Equal(["F5-01"], (await Ledger("2075", "T1", "F5A", "&searchTerm=f5-01")).EnumerateArray().Select(r => r.GetProperty("studentNumber").GetString()));

        var url = $"{F}/student-fee-charges?academicYear=2075&term=T1&className=F5A";
        // Without a student filter, charges come grouped by student in ledger order: Tuition then
        // Bus for the Day student, then Tuition for the Boarding one.
        Assert.Equal(["Tuition:600:FEE_STRUCTURE", "Bus:100:FEE_STRUCTURE", "Tuition:600:FEE_STRUCTURE"], Lines(await Data(url)));
        // Filtered to the Day student, the second line is the bus charge, which carries its
        // section and optional flag.
        var bus = (await Data($"{url}&studentTermId={first.GetProperty("studentTermId").GetInt32()}"))[1];
        Assert.Equal("Day", bus.GetProperty("section").GetString());
        Assert.True(bus.GetProperty("isOptional").GetBoolean());
    }

    [Fact]
    public async Task F6_payments_are_taken_and_listed_for_the_student_s_term()
    {
        await Structure("2076", "T1", "F6A", await FeeType("F6-TUI", "Tuition"), 1000);
        await Enrol("2076", "T1", "F6A", ("F6-01", "Day"));
        await Generate("2076", "T1", "F6A");
        var termId = await TermId("2076", "T1", "F6A", "F6-01");

        // The first payment names a method and a reference; the second omits both.
        var first = await Pay(termId, 300, "Bank", "BK-6");
        var second = await Pay(termId, 150.25m);
        // Transaction ids increase, and the payment list returns the payments in that order.
        Assert.True(second > first);

        var payments = await Data($"{F}/student-payments?academicYear=2076&term=T1&studentNumber=F6-01");
        Assert.Equal([first, second], payments.EnumerateArray().Select(p => p.GetProperty("paymentId").GetInt32()));
        Assert.Equal(("Bank", "BK-6", "GENERAL"), (payments[0].GetProperty("paymentMethod").GetString(), payments[0].GetProperty("referenceNumber").GetString(), payments[0].GetProperty("paymentType").GetString()));
        // The omitted method is stored as Cash, the amount keeps its two decimals, and every
        // payment gets a receipt number starting "RCPT-".
        Assert.Equal(("Cash", 150.25m), (payments[1].GetProperty("paymentMethod").GetString(), Money(payments[1], "amount")));
        Assert.StartsWith("RCPT-", payments[1].GetProperty("receiptNumber").GetString());

        // A student-term id with no record is a server error whose message still arrives in the
        // envelope.
        var unknown = await Post($"{F}/process-payment", new { studentTermId = 987654, amount = 5 }, HttpStatusCode.InternalServerError);
        Assert.Equal("Student term not found.", unknown.GetProperty("message").GetString());
    }

    [Fact]
    public async Task F7_latest_payments_and_a_receipt_by_its_number()
    {
        await Structure("2077", "T1", "F7A", await FeeType("F7-TUI", "Tuition"), 800);
        await Enrol("2077", "T1", "F7A", ("F7-01", "Day"));
        await Generate("2077", "T1", "F7A");
        var termId = await TermId("2077", "T1", "F7A", "F7-01");
        await Pay(termId, 200);
        await Pay(termId, 100, "Mobile", "MM-7");

        // Newest first: top=2 returns the 100 payment ahead of the 200 one, which holds only if no
        // other payment is recorded between these calls.
        var latest = await Data($"{F}/latest-payments?top=2");
        Assert.Equal([100m, 200m], latest.EnumerateArray().Select(p => Money(p, "amountPaid")));
        Assert.Equal(("F7-01", "F7A", "clerk", termId), (latest[0].GetProperty("studentNumber").GetString(), latest[0].GetProperty("className").GetString(),
            latest[0].GetProperty("receivedBy").GetString(), latest[0].GetProperty("studentTermId").GetInt32()));

        var number = latest[0].GetProperty("receiptNumber").GetString();
        var receipt = await Data($"{F}/receipt-by-number?receiptNumber={number}");
        // The receipt for the 100 payment shows 800 - 200 = 600 as the balance before it and 600 -
        // 100 = 500 after.
        Assert.Equal((100m, 600m, 500m), (Money(receipt, "amountPaid"), Money(receipt, "previousBalance"), Money(receipt, "newBalance")));
        Assert.Equal(("Mobile", "MM-7"), (receipt.GetProperty("paymentMethod").GetString(), receipt.GetProperty("referenceNumber").GetString()));
        // Only the verification code's length, 12, is checked, not its content.
        Assert.Equal(12, receipt.GetProperty("verificationCode").GetString()!.Length);
        Assert.Equal("Pupil F7-01", receipt.GetProperty("student").GetProperty("studentName").GetString());

        // An unknown receipt number is 404; a blank one, sent as an encoded space, is 400.
        await Call(HttpMethod.Get, $"{F}/receipt-by-number?receiptNumber=RCPT-NONE", expected: HttpStatusCode.NotFound);
        await Call(HttpMethod.Get, $"{F}/receipt-by-number?receiptNumber=%20", expected: HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task F8_term_summary_totals_expected_paid_and_outstanding()
    {
        var tuition = await FeeType("F8-TUI", "Tuition");
        await Structure("2078", "T1", "F8A", tuition, 700);
        await Structure("2078", "T1", "F8B", tuition, 900);
        await Enrol("2078", "T1", "F8A", ("F8-01", "Day"), ("F8-02", "Day"));
        await Enrol("2078", "T1", "F8B", ("F8-03", "Day"));
        await Generate("2078", "T1", "F8A");
        await Generate("2078", "T1", "F8B");
        await Pay(await TermId("2078", "T1", "F8B", "F8-03"), 400);

        // Totals span every class of the term: 2 × 700 + 900 = 2300 expected, 400 paid, 2300 - 400
        // = 1900 outstanding; a term with no data gives 0 rather than an error.
        var summary = await Data($"{F}/summary?academicYear=2078&term=T1");
        Assert.Equal((2300m, 400m, 1900m), (Money(summary, "totalExpected"), Money(summary, "totalPaid"), Money(summary, "outstandingBalance")));
        Assert.Equal(0m, Money(await Data($"{F}/summary?academicYear=2078&term=T9"), "totalExpected"));
    }

    [Fact]
    public async Task F9_a_student_s_balance_is_that_of_the_latest_term()
    {
        var tuition = await FeeType("F9-TUI", "Tuition");
        await Structure("2079", "T1", "F9A", tuition, 300);
        await Structure("2079", "T2", "F9A", tuition, 350);
        await Enrol("2079", "T1", "F9A", ("F9-01", "Day"));
        await Enrol("2079", "T2", "F9A", ("F9-01", "Day"));
        await Generate("2079", "T1", "F9A");
        await Generate("2079", "T2", "F9A");
        // Only the T2 term row receives the payment.
        await Pay(await TermId("2079", "T2", "F9A", "F9-01"), 50);

        // The balance route picks the latest term, T2: 350 expected, 50 paid, 300 outstanding; the
        // unpaid T1 fee of 300 is not added in.
        var balance = await Data($"{F}/student/F9-01/balance");
        Assert.Equal(("2079", "T2", "F9A"), (balance.GetProperty("academicYear").GetString(), balance.GetProperty("term").GetString(), balance.GetProperty("className").GetString()));
        Assert.Equal((350m, 50m, 300m), (Money(balance, "totalExpected"), Money(balance, "totalPaid"), Money(balance, "outstandingBalance")));

        // An unknown student still answers OK, echoing its number with a zero balance.
        var unknown = await Data($"{F}/student/F9-NONE/balance");
        Assert.Equal(("F9-NONE", 0m), (unknown.GetProperty("studentNumber").GetString(), Money(unknown, "outstandingBalance")));
    }

    [Fact]
    public async Task F10_previous_term_balances_are_decided_and_carried_forward_once()
    {
        var tuition = await FeeType("F10-TUI", "Tuition");
        await Structure("2080", "T1", "F10A", tuition, 500);
        await Structure("2080", "T2", "F10A", tuition, 600);
        await Enrol("2080", "T1", "F10A", ("F10-01", "Day"), ("F10-02", "Day"), ("F10-03", "Day"));
        await Enrol("2080", "T2", "F10A", ("F10-01", "Day"), ("F10-02", "Day"));
        await Generate("2080", "T1", "F10A");
        await Generate("2080", "T2", "F10A");
        // Worked case at 500 for T1: F10-01 pays 200 and owes 300, F10-02 pays nothing and owes
        // 500, F10-03 pays all 500 and has no T2 enrolment.
        await Pay(await TermId("2080", "T1", "F10A", "F10-01"), 200);
        await Pay(await TermId("2080", "T1", "F10A", "F10-03"), 500);

        const string list = $"{F}/previous-term-balances?academicYear=2080&fromTerm=T1&toTerm=T2&className=F10A&searchTerm=F10";
        // F10-03 is left out; it has both a zero balance and no T2 term, so this case does not
        // show which of the two keeps it off the list.
        Assert.Equal(["F10-01", "F10-02"], (await Data($"{F}/previous-term-balances?academicYear=2080&fromTerm=T1&toTerm=T2&className=F10A")).EnumerateArray().Select(r => r.GetProperty("studentNumber").GetString()));
        var pending = await Data(list + "&status=PENDING");
        Assert.Equal(["F10-01", "F10-02"], pending.EnumerateArray().Select(r => r.GetProperty("studentNumber").GetString()));
        // Before any decision the first row shows expected 500, paid 200 and previous balance 300,
        // with currentStatus "Active".
        Assert.Equal((500m, 200m, 300m, "Active"), (Money(pending[0], "expectedAmount"), Money(pending[0], "paidAmount"), Money(pending[0], "previousBalance"), pending[0].GetProperty("currentStatus").GetString()));

        // F10-01's balance is carried forward with an approver, F10-02's written off without one;
        // the action endpoint takes the rows back exactly as the list returned them.
        await Post($"{F}/previous-term-balance-action", new { academicYear = "2080", fromTerm = "T1", toTerm = "T2", actionCode = "CARRY_FORWARD", approvedBy = "head", students = new[] { pending[0] } });
        await Post($"{F}/previous-term-balance-action", new { academicYear = "2080", fromTerm = "T1", toTerm = "T2", actionCode = "WRITE_OFF", students = new[] { pending[1] } });
        // The status=Active filter still lists both rows, each now carrying the action chosen for
        // it.
        Assert.Equal(["CARRY_FORWARD", "WRITE_OFF"], (await Data(list + "&status=Active")).EnumerateArray().Select(r => r.GetProperty("actionStatus").GetString()));

        var post = new { academicYear = "2080", fromTerm = "T1", toTerm = "T2", @class = "F10A", approvedBy = "bursar" };
        // Posting a second time must not carry the balance twice.
        await Post($"{F}/previous-term-balances/post-to-new-term", post);
        await Post($"{F}/previous-term-balances/post-to-new-term", post);

        var t2 = await Ledger("2080", "T2", "F10A");
        // In T2, F10-01 owes the new 600 plus the carried 300 = 900, while F10-02's written-off
        // 500 is not brought over, leaving 600.
        Assert.Equal((300m, 900m), (Money(Row(t2, "F10-01"), "carriedForwardAmount"), Money(Row(t2, "F10-01"), "outstandingBalance")));
        Assert.Equal(600m, Money(Row(t2, "F10-02"), "outstandingBalance"));
        var charges = await Data($"{F}/student-fee-charges?academicYear=2080&term=T2&className=F10A&studentTermId={Row(t2, "F10-01").GetProperty("studentTermId").GetInt32()}");
        // The carried balance becomes a charge line of its own, sourced CARRIED_FORWARD and listed
        // before tuition.
        Assert.Equal(["Balance brought forward:300:CARRIED_FORWARD", "Tuition:600:FEE_STRUCTURE"], Lines(charges));
        // Only the carried-forward row reaches POSTED; the written-off one does not.
        Assert.Equal(["F10-01"], (await Data(list + "&status=POSTED")).EnumerateArray().Select(r => r.GetProperty("studentNumber").GetString()));
    }

    [Fact]
    public async Task F11_a_discount_lowers_the_expected_fee()
    {
        await Structure("2081", "T1", "F11A", await FeeType("F11-TUI", "Tuition"), 900);
        await Enrol("2081", "T1", "F11A", ("F11-01", "Day"), ("F11-02", "Day"));
        await Generate("2081", "T1", "F11A");
        var termId = await TermId("2081", "T1", "F11A", "F11-01");

        // A zero discount is rejected with 400.
        await Discount(termId, "F11-01", "2081", "F11A", 0, HttpStatusCode.BadRequest);
        await Discount(termId, "F11-01", "2081", "F11A", 100);
        // A second discount for the same student term replaces the first: the stored amount is
        // 150, not 100 + 150.
        await Discount(termId, "F11-01", "2081", "F11A", 150);
        // A student-term id with no record is not an error here: the call answers OK with data
        // false.
        var saved = await Post($"{F}/student-fee-discount", new { studentTermId = 987654, studentNumber = "F11-01", academicYear = "2081", term = "T1", @class = "F11A", amount = 5 });
        Assert.False(saved.GetProperty("data").GetBoolean());

        var discounts = await Data($"{F}/student-discount-ledger?academicYear=2081&term=T1&className=F11A");
        var row = Row(discounts, "F11-01");
        // 900 allocated less the 150 discount gives 750 expected; the student without a discount
        // keeps 900.
        Assert.Equal((900m, 150m, 750m, "Sibling"), (Money(row, "allocatedFee"), Money(row, "discountAmount"), Money(row, "expectedFee"), row.GetProperty("reason").GetString()));
        Assert.Equal(900m, Money(Row(discounts, "F11-02"), "expectedFee"));

        var ledger = Row(await Ledger("2081", "T1", "F11A"), "F11-01");
        // The class ledger counts the discounted 750 as expected, while grossOutstandingBalance
        // stays at the undiscounted 900 because nothing has been paid.
        Assert.Equal((750m, 150m, 900m), (Money(ledger, "totalExpected"), Money(ledger, "discountAmount"), Money(ledger, "grossOutstandingBalance")));
    }

    // ---------------- rules the jobs rest on ----------------

    [Fact]
    public async Task Payments_lower_the_balance_and_set_the_payment_status()
    {
        await Structure("2082", "T1", "F12A", await FeeType("F12-TUI", "Tuition"), 400);
        await Enrol("2082", "T1", "F12A", ("F12-01", "Day"));
        await Generate("2082", "T1", "F12A");
        var termId = await TermId("2082", "T1", "F12A", "F12-01");

        // Re-reads the ledger after each payment and returns the student's outstanding balance
        // with its status.
        async Task<(decimal, string?)> Balance()
        {
            var row = Row(await Ledger("2082", "T1", "F12A"), "F12-01");
            return (Money(row, "outstandingBalance"), row.GetProperty("paymentStatus").GetString());
        }
        // Against 400 owed: paying 150 leaves 250 (PARTIAL), another 250 reaches 0 (PAID), and a
        // further 10 is accepted and takes the balance to -10 (OVERPAID).
        await Pay(termId, 150);
        Assert.Equal((250m, "PARTIAL"), await Balance());
        await Pay(termId, 250);
        Assert.Equal((0m, "PAID"), await Balance());
        await Pay(termId, 10);
        Assert.Equal((-10m, "OVERPAID"), await Balance());
    }
}

/*
 * Reads and writes school finance records (fee structures and types, student fees, invoices,
 * payments, receipts, balances, discounts and previous-term carry-forwards) by calling SQL Server
 * stored procedures. Most methods build SqlParameter arrays and pass them to one of three private
 * helpers. One helper runs a procedure without reading results, one maps each result row onto a
 * DTO by column name through MapReaderTo, and one reads the first column of each row as a scalar.
 * Blank inputs usually become DBNull or a fixed default such as Active. Grid, ledger, receipt and
 * carry-forward methods open their own SqlCommand and read named columns by hand, so their column
 * lists are fixed in code. Several create, update and delete methods read the row back afterwards,
 * so their result reflects what the database holds after the call.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Finance;
using System.Data;
using Microsoft.Extensions.Logging;

namespace LanvoVik.Repositories.Finance;

/// <summary>
/// Implements IFinanceRepository only through stored procedures and keeps no cached data. Between
/// calls an instance holds only the connection string and the injected services.
/// </summary>
public class FinanceRepositorySP : IFinanceRepository
{
    /// <summary>
    /// Read only in the constructor, to obtain the connection string. No query goes through Entity
    /// Framework, so changes tracked on this context are not part of these procedure calls and
    /// share no transaction with them.
    /// </summary>
    private readonly SchoolDbContext _context;
    private readonly ILogger<FinanceRepositorySP> _logger;
    /// <summary>
    /// Every method creates its own SqlConnection from this string and opens and disposes it within
    /// the call. The repository therefore never holds an open connection between calls.
    /// </summary>
    private readonly string _connectionString;

    public FinanceRepositorySP(SchoolDbContext context, ILogger<FinanceRepositorySP> logger)
    {
        _context = context;
        _logger = logger;
        // GetConnectionString returns null when the context was configured without one. Throwing
        // here stops the repository from being built at all, instead of failing later at the first
        // query.
        _connectionString = context.Database.GetConnectionString()
            ?? throw new InvalidOperationException("Database connection string is not configured.");
    }

    // =========================
    // FEE STRUCTURES
    // =========================
    public async Task<IEnumerable<FeeStructureDTO>> GetAllFeeStructuresAsync()
    {
        // Sends no parameters. Every row the procedure returns becomes one FeeStructureDTO,
        // matched by column name in MapReaderTo.
        return await ExecuteStoredProcedureQueryAsync<FeeStructureDTO>(
            "spfin_GetAllFeeStructures",
            Array.Empty<SqlParameter>()
        );
    }

    public async Task<PagedResultDTO<FeeStructureDTO>> GetAllFeeStructuresPagedAsync(int pageNo, int pageSize)
    {
        // Sends the page number and size to the same procedure the unpaged method calls, then
        // buffers the returned rows into a list.
        var items = (await ExecuteStoredProcedureQueryAsync<FeeStructureDTO>(
            "spfin_GetAllFeeStructures",
            new SqlParameter("@PageNo", pageNo),
            new SqlParameter("@PageSize", pageSize)
        )).ToList();

        // TotalCount runs the procedure a second time without paging and counts every row, so each
        // paged request also reads the full set. Example: with 35 structures, pageNo 2 and
        // pageSize 10, TotalCount is 35 whichever page is asked for.
        return new PagedResultDTO<FeeStructureDTO>
        {
            Items = items,
            PageNo = pageNo,
            PageSize = pageSize,
            TotalCount = (await GetAllFeeStructuresAsync()).Count()
        };
    }

    public async Task<FeeStructureDTO?> GetFeeStructureByIdAsync(int feeStructureId)
    {
        var result = await ExecuteStoredProcedureQueryAsync<FeeStructureDTO>(
            "spfin_GetFeeStructureById",
            new SqlParameter("@FeeStructureId", feeStructureId)
        );

        // FirstOrDefault gives null when no row matches. If several rows come back, only the first
        // is used.
        return result.FirstOrDefault();
    }

    public async Task<bool> DeleteFeeStructureAsync(int feeStructureId)
    {
        // This first lookup separates "not found" from "delete attempted". Without it, a missing
        // id would also read back as null afterwards and be reported as a successful delete.
        if (await GetFeeStructureByIdAsync(feeStructureId) is null)
            return false;

        await ExecuteStoredProcedureAsync(
            "spfin_DeleteFeeStructure",
            new SqlParameter("@FeeStructureId", feeStructureId)
        );

        // A structure that did not exist returns false above. Otherwise success is judged by
        // reading the row back after the delete: true means spfin_GetFeeStructureById no longer
        // returns it.
        var existing = await GetFeeStructureByIdAsync(feeStructureId);
        return existing is null;
    }

    public async Task<IEnumerable<FeeStructureDTO>> GetFeeStructuresByAcademicYearTermAsync(string academicYear, string term)
    {
        return await ExecuteStoredProcedureQueryAsync<FeeStructureDTO>(
            "spfin_GetFeeStructuresByAcademicYearTerm",
            new SqlParameter("@AcademicYear", academicYear),
            new SqlParameter("@Term", term)
        );
    }

    public async Task<IEnumerable<FeeStructureDTO>> GetFeeStructuresByClassAsync(string academicYear, string term, string className)
    {
        // All three filters go to the procedure exactly as given; nothing is trimmed or defaulted
        // here, unlike the create and update methods.
        return await ExecuteStoredProcedureQueryAsync<FeeStructureDTO>(
            "spfin_GetFeeStructuresByClass",
            new SqlParameter("@AcademicYear", academicYear),
            new SqlParameter("@Term", term),
            new SqlParameter("@Class", className)
        );
    }

    public async Task<StudentFeeDTO> CreateStudentFeeAsync(StudentFeeCreateDTO dto)
    {
        const string sql = "dbo.spfin_CreateStudentFee";

        // A null StudentTermId or DueDate and a blank Description go as DBNull, while a null
        // FeeName goes as an empty string. @Username is the operating-system account running this
        // process, not a user taken from the request.
        var result = await ExecuteStoredProcedureQueryAsync<StudentFeeDTO>(
            sql,
            new SqlParameter("@StudentTermId", dto.StudentTermId ?? (object)DBNull.Value),
            new SqlParameter("@FeeName", dto.FeeName ?? string.Empty),
            new SqlParameter("@Description", string.IsNullOrWhiteSpace(dto.Description) ? (object)DBNull.Value : dto.Description),
            new SqlParameter("@Amount", dto.Amount),
            new SqlParameter("@Discount", dto.Discount),
            new SqlParameter("@DueDate", dto.DueDate.HasValue ? (object)dto.DueDate.Value : DBNull.Value),
            new SqlParameter("@IsOptional", dto.IsOptional),
            new SqlParameter("@Username", System.Environment.UserName)
        );

        var created = result.FirstOrDefault();
        // The procedure must select the new row back. An empty result set raises an exception, so
        // callers never receive null from this method.
        if (created == null)
            throw new Exception("Student fee was not created.");

        return created;
    }

    public async Task<IEnumerable<StudentFeeDTO>> GetStudentFeesAsync(string studentNumber)
    {
        // Each row the procedure returns for the student number becomes one StudentFeeDTO by
        // column-name matching.
        return await ExecuteStoredProcedureQueryAsync<StudentFeeDTO>(
            "spfin_GetStudentFees",
            new SqlParameter("@StudentNumber", studentNumber)
        );
    }

    public async Task<StudentFeeDTO?> UpdateStudentFeeAsync(int studentFeeId, StudentFeeCreateDTO dto)
    {
        const string sql = "dbo.spfin_UpdateStudentFee";

        // Same parameter rules as CreateStudentFeeAsync plus the id. @ModifiedDate uses local time
        // from DateTime.Now, whereas the invoice and payment updates send UTC.
        await ExecuteStoredProcedureAsync(
            sql,
            new SqlParameter("@StudentFeeId", studentFeeId),
            new SqlParameter("@StudentTermId", dto.StudentTermId ?? (object)DBNull.Value),
            new SqlParameter("@FeeName", dto.FeeName ?? string.Empty),
            new SqlParameter("@Description", string.IsNullOrWhiteSpace(dto.Description) ? (object)DBNull.Value : dto.Description),
            new SqlParameter("@Amount", dto.Amount),
            new SqlParameter("@Discount", dto.Discount),
            new SqlParameter("@DueDate", dto.DueDate.HasValue ? (object)dto.DueDate.Value : DBNull.Value),
            new SqlParameter("@IsOptional", dto.IsOptional),
            new SqlParameter("@ModifiedDate", DateTime.Now)
        );
        return null;
    }

    public async Task<FeeStructureDTO?> CreateFeeStructureAsync(FeeStructureCreateDTO dto)
    {
        const string sql = "dbo.spfin_CreateFeeStructure";
        // A blank Section becomes ALL and a blank Status becomes Active. A blank Username falls
        // back to the process account. Example: Section "  " sends ALL, and Section "B" sends B.
        var parameters = new[]
        {
            new SqlParameter("@AcademicYear", dto.AcademicYear ?? string.Empty),
            new SqlParameter("@Term", dto.Term ?? string.Empty),
            new SqlParameter("@Class", dto.Class ?? string.Empty),
            new SqlParameter("@Section", string.IsNullOrWhiteSpace(dto.Section) ? "ALL" : dto.Section),
            new SqlParameter("@FeeTypeId", dto.FeeTypeId),
            new SqlParameter("@Description", string.IsNullOrWhiteSpace(dto.Description) ? (object)DBNull.Value : dto.Description),
            new SqlParameter("@Amount", dto.Amount),
            new SqlParameter("@DueDate", dto.DueDate.HasValue ? (object)dto.DueDate.Value : DBNull.Value),
            new SqlParameter("@IsOptional", dto.IsOptional),
            new SqlParameter("@Status", string.IsNullOrWhiteSpace(dto.Status) ? "Active" : dto.Status),
            new SqlParameter("@Username", string.IsNullOrWhiteSpace(dto.Username) ? System.Environment.UserName : dto.Username)
        };
        var result = await ExecuteStoredProcedureQueryAsync<FeeStructureDTO>(sql, parameters);
        var feeStructure = result.FirstOrDefault();

        // An empty result raises an exception, so despite the nullable return type callers always
        // get a row or an exception.
        if (feeStructure == null)
            throw new Exception("Fee structure was saved but no row was returned by spfin_CreateFeeStructure.");

        return feeStructure;
    }

    public async Task<FeeStructureDTO?> UpdateFeeStructureAsync(int feeStructureId, FeeStructureCreateDTO dto)
    {
        const string sql = "dbo.spfin_UpdateFeeStructure";
        // Uses the same defaults as CreateFeeStructureAsync plus the id. The result is whatever
        // row the procedure selects, or null when it selects none.
        var parameters = new[]
        {
            new SqlParameter("@FeeStructureId", feeStructureId),
            new SqlParameter("@AcademicYear", dto.AcademicYear ?? string.Empty),
            new SqlParameter("@Term", dto.Term ?? string.Empty),
            new SqlParameter("@Class", dto.Class ?? string.Empty),
            new SqlParameter("@Section", string.IsNullOrWhiteSpace(dto.Section) ? "ALL" : dto.Section),
            new SqlParameter("@FeeTypeId", dto.FeeTypeId),
            new SqlParameter("@Description", string.IsNullOrWhiteSpace(dto.Description) ? (object)DBNull.Value : dto.Description),
            new SqlParameter("@Amount", dto.Amount),
            new SqlParameter("@DueDate", dto.DueDate.HasValue ? (object)dto.DueDate.Value : DBNull.Value),
            new SqlParameter("@IsOptional", dto.IsOptional),
            new SqlParameter("@Status", string.IsNullOrWhiteSpace(dto.Status) ? "Active" : dto.Status),
            new SqlParameter("@Username", string.IsNullOrWhiteSpace(dto.Username) ? System.Environment.UserName : dto.Username)
        };
        var result = await ExecuteStoredProcedureQueryAsync<FeeStructureDTO>(sql, parameters);
        return result.FirstOrDefault();
    }

    public async Task<bool> GenerateStudentFeesAsync(GenerateStudentFeesDTO dto)
    {
        // Returns true whenever the procedure finishes without throwing. The number of fees
        // generated is not read, and SQL errors reach the caller as exceptions rather than as
        // false.
        await ExecuteStoredProcedureAsync(
            "spfin_GenerateStudentFees",
            new SqlParameter("@AcademicYear", dto.AcademicYear ?? string.Empty),
            new SqlParameter("@Term", dto.Term ?? string.Empty),
            new SqlParameter("@Class", dto.Class ?? string.Empty));

        return true;
    }

    public async Task<IEnumerable<StudentFeeGridDTO>> GetStudentFeesGridAsync(
        string academicYear,
        string term,
        string className,
        string paymentCode = null,
        string searchTerm = null,
        string status = "Active")
    {
        var result = new List<StudentFeeGridDTO>();

        // These using declarations dispose the reader, command and connection in reverse order
        // when the method returns, which is after every row has been copied into the list.
        using var conn = new SqlConnection(_connectionString);
        using var cmd = new SqlCommand("dbo.spfin_GetStudentFees", conn);
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
        cmd.Parameters.AddWithValue("@Term", term);
        cmd.Parameters.AddWithValue("@Class", className);
        // A blank payment code or search term goes as DBNull rather than an empty string. A blank
        // status is replaced by Active, the same value as the parameter default.
        cmd.Parameters.AddWithValue("@PaymentCode", string.IsNullOrWhiteSpace(paymentCode) ? DBNull.Value : paymentCode);
        cmd.Parameters.AddWithValue("@SearchTerm", string.IsNullOrWhiteSpace(searchTerm) ? DBNull.Value : searchTerm);
        cmd.Parameters.AddWithValue("@Status", string.IsNullOrWhiteSpace(status) ? "Active" : status);

        await conn.OpenAsync();

        using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // Columns are read by name, so a column the result set lacks throws
            // IndexOutOfRangeException on the first row. DBNull numbers become 0, and DBNull text
            // becomes an empty string because DBNull.ToString() returns "". That means FirstName
            // and LastName are "" rather than null.
            result.Add(new StudentFeeGridDTO
            {
                RowNum = reader["RowNum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RowNum"]),
                StudentFeeId = reader["StudentFeeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["StudentFeeId"]),
                StudentTermId = reader["StudentTermId"] == DBNull.Value ? null : Convert.ToInt32(reader["StudentTermId"]),
                StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                FirstName = reader["FirstName"]?.ToString(),
                LastName = reader["LastName"]?.ToString(),
                ClassName = reader["Class"]?.ToString(),
                ExpectedFee = reader["ExpectedFee"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["ExpectedFee"]),
                PaidAmount = reader["PaidAmount"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["PaidAmount"]),
                OutstandingBalance = reader["OutstandingBalance"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["OutstandingBalance"]),
                PaymentStatus = reader["PaymentStatus"]?.ToString() ?? "",
                LastPaymentDate = null
            });
        }

        return result;
    }

    public async Task<IEnumerable<StudentFeeLedgerDTO>> GetStudentFeeLedgerAsync(
        string academicYear,
        string term,
        string className,
        string section,
        string paymentCode = null,
        string searchTerm = null,
        string status = "Active")
    {
        var result = new List<StudentFeeLedgerDTO>();

        using var conn = new SqlConnection(_connectionString);
        using var cmd = new SqlCommand("dbo.spfin_GetStudentFeeLedger", conn);
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
        cmd.Parameters.AddWithValue("@Term", term);
        cmd.Parameters.AddWithValue("@Class", className);
        cmd.Parameters.AddWithValue("@Section", string.IsNullOrWhiteSpace(section) ? DBNull.Value : section);
        cmd.Parameters.AddWithValue("@PaymentCode", string.IsNullOrWhiteSpace(paymentCode) ? DBNull.Value : paymentCode);
        cmd.Parameters.AddWithValue("@SearchTerm", string.IsNullOrWhiteSpace(searchTerm) ? DBNull.Value : searchTerm);
        cmd.Parameters.AddWithValue("@Status", string.IsNullOrWhiteSpace(status) ? "Active" : status);

        await conn.OpenAsync();

        using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // Unlike the grid, a null StudentTermId maps to 0 here. The carried-forward, discount
            // and gross outstanding amounts are taken as the procedure returns them and are not
            // recomputed in code.
            result.Add(new StudentFeeLedgerDTO
            {
                RowNum = reader["RowNum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RowNum"]),
                StudentTermId = reader["StudentTermId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["StudentTermId"]),
                StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                StudentName = reader["StudentName"]?.ToString() ?? "",
                ClassName = reader["ClassName"]?.ToString() ?? "",
                Section = reader["Section"]?.ToString() ?? "",
                PaymentCode = reader["PaymentCode"]?.ToString(),
                TotalExpected = reader["TotalExpected"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["TotalExpected"]),
                TotalPaid = reader["TotalPaid"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["TotalPaid"]),
                OutstandingBalance = reader["OutstandingBalance"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["OutstandingBalance"]),
                CarriedForwardAmount = reader["CarriedForwardAmount"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["CarriedForwardAmount"]),
                DiscountAmount = reader["DiscountAmount"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["DiscountAmount"]),
                GrossOutstandingBalance = reader["GrossOutstandingBalance"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["GrossOutstandingBalance"]),
                PaymentStatus = reader["PaymentStatus"]?.ToString() ?? ""
            });
        }

        return result;
    }

    public async Task<IEnumerable<StudentFeeChargeDTO>> GetStudentFeeChargesAsync(
        string academicYear,
        string term,
        string className,
        string? section = null,
        int? studentTermId = null)
    {
        var result = new List<StudentFeeChargeDTO>();

        using var conn = new SqlConnection(_connectionString);
        using var cmd = new SqlCommand("dbo.spfin_GetStudentFeeCharges", conn);
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
        cmd.Parameters.AddWithValue("@Term", term);
        cmd.Parameters.AddWithValue("@Class", className);
        cmd.Parameters.AddWithValue("@Section", string.IsNullOrWhiteSpace(section) ? DBNull.Value : section);
        // The nullable id is boxed either as its int value or as DBNull, so omitting it sends no
        // student filter value. The section is handled the same way.
        cmd.Parameters.AddWithValue("@StudentTermId",
            studentTermId.HasValue ? studentTermId.Value : DBNull.Value);

        await conn.OpenAsync();

        using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // DueDate stays null for DBNull. IsOptional is false for DBNull because of the
            // short-circuit, and a bit column arrives as bool, which Convert.ToBoolean accepts.
            result.Add(new StudentFeeChargeDTO
            {
                FeeStructureId = reader["FeeStructureId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FeeStructureId"]),
                FeeName = reader["FeeName"]?.ToString() ?? "",
                Description = reader["Description"]?.ToString(),
                Section = reader["Section"]?.ToString(),
                Amount = reader["Amount"] == DBNull.Value ? 0m : Convert.ToDecimal(reader["Amount"]),
                DueDate = reader["DueDate"] == DBNull.Value ? null : Convert.ToDateTime(reader["DueDate"]),
                IsOptional = reader["IsOptional"] != DBNull.Value && Convert.ToBoolean(reader["IsOptional"]),
                ChargeSource = reader["ChargeSource"]?.ToString()
            });
        }

        return result;
    }

    public async Task<IEnumerable<StudentPaymentLineDTO>> GetStudentPaymentsAsync(string academicYear, string term, string studentNumber)
    {
        var result = new List<StudentPaymentLineDTO>();

        using var conn = new SqlConnection(_connectionString);
        using var cmd = new SqlCommand("dbo.spfin_GetStudentPayments", conn);
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
        cmd.Parameters.AddWithValue("@Term", term);
        cmd.Parameters.AddWithValue("@StudentNumber", studentNumber);

        await conn.OpenAsync();

        using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // A null PaymentDate becomes DateTime.MinValue, so callers have to read that value as
            // "no date". Null text columns become empty strings.
            result.Add(new StudentPaymentLineDTO
            {
                PaymentId = reader["PaymentId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["PaymentId"]),
                ReceiptNumber = reader["ReceiptNumber"]?.ToString() ?? "",
                PaymentDate = reader["PaymentDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(reader["PaymentDate"]),
                PaymentMethod = reader["PaymentMethod"]?.ToString() ?? "",
                ReferenceNumber = reader["ReferenceNumber"]?.ToString(),
                Amount = reader["Amount"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["Amount"]),
                PaymentType = reader["PaymentType"]?.ToString() ?? "",
                Remarks = reader["Remarks"]?.ToString()
            });
        }

        return result;
    }

    public async Task<PaymentResult> ProcessPaymentAsync(PaymentRequestDTO dto)
    {
        using var conn = new SqlConnection(_connectionString);
        using var cmd = new SqlCommand("dbo.spfin_CreatePayment", conn);
        cmd.CommandType = CommandType.StoredProcedure;

        // The receipt number is generated here, not by the database: RCPT- followed by 17 digits
        // of local time to the millisecond in yyyyMMddHHmmssfff form.
        var receiptNumber = $"RCPT-{DateTime.Now:yyyyMMddHHmmssfff}";

        cmd.Parameters.AddWithValue("@ReceiptNumber", receiptNumber);
        cmd.Parameters.AddWithValue("@StudentTermId", dto.StudentTermId);
        // A default PaymentDate (DateTime.MinValue) is replaced by today's local date. Any
        // supplied date has its time part dropped with .Date.
        cmd.Parameters.AddWithValue("@PaymentDate", dto.PaymentDate == default ? DateTime.Now.Date : dto.PaymentDate.Date);
        cmd.Parameters.AddWithValue("@PaymentMethod", string.IsNullOrWhiteSpace(dto.PaymentMethod) ? "Cash" : dto.PaymentMethod);
        cmd.Parameters.AddWithValue("@ReferenceNumber", string.IsNullOrWhiteSpace(dto.ReferenceNumber) ? DBNull.Value : dto.ReferenceNumber);
        cmd.Parameters.AddWithValue("@Amount", dto.Amount);
        // Payment type and status are fixed as GENERAL and POSTED on this path. A blank method
        // becomes Cash, and a blank ReceivedBy becomes system.
        cmd.Parameters.AddWithValue("@PaymentType", "GENERAL");
        cmd.Parameters.AddWithValue("@Remarks", string.IsNullOrWhiteSpace(dto.Notes) ? DBNull.Value : dto.Notes);
        cmd.Parameters.AddWithValue("@Status", "POSTED");
        cmd.Parameters.AddWithValue("@Username", string.IsNullOrWhiteSpace(dto.ReceivedBy) ? "system" : dto.ReceivedBy);

        await conn.OpenAsync();

        // The first column of the first row is taken as the new payment id. Convert.ToInt32 turns
        // a null scalar into 0, so a procedure that selects nothing yields Success false with the
        // error message; a DBNull or non-numeric value throws instead.
        var newPaymentId = Convert.ToInt32(await cmd.ExecuteScalarAsync());

        return new PaymentResult
        {
            Success = newPaymentId > 0,
            TransactionId = newPaymentId,
            ErrorMessage = newPaymentId > 0 ? "" : "Payment was not saved."
        };
    }

    public async Task<List<LatestPaymentDto>> GetLatestPaymentsAsync(int top = 10)
    {
        var list = new List<LatestPaymentDto>();

        using var conn = new SqlConnection(_connectionString);
        using var cmd = new SqlCommand("dbo.spfin_GetLatestPayments", conn);
        cmd.CommandType = CommandType.StoredProcedure;
        // @Top caps the number of rows. Its default of 10 is applied in C# when the caller omits
        // the argument.
        cmd.Parameters.AddWithValue("@Top", top);

        await conn.OpenAsync();

        using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            list.Add(new LatestPaymentDto
            {
                ReceiptNumber = reader["ReceiptNumber"]?.ToString() ?? "",
                PaymentDate = reader["PaymentDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(reader["PaymentDate"]),
                StudentTermId = reader["StudentTermId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["StudentTermId"]),
                StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                StudentName = reader["StudentName"]?.ToString() ?? "",
                ClassName = reader["ClassName"]?.ToString() ?? "",
                AmountPaid = reader["AmountPaid"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["AmountPaid"]),
                PaymentMethod = reader["PaymentMethod"]?.ToString() ?? "",
                ReceivedBy = reader["ReceivedBy"]?.ToString() ?? ""
            });
        }

        return list;
    }

    public async Task<ReceiptDTO?> GetReceiptByNumberAsync(string receiptNumber)
    {
        using var conn = new SqlConnection(_connectionString);
        using var cmd = new SqlCommand("dbo.spfin_GetReceiptByNumber", conn);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("@ReceiptNumber", receiptNumber);

        await conn.OpenAsync();

        using var reader = await cmd.ExecuteReaderAsync();
        // Only the first row is read. Further rows for the same receipt number are ignored, and no
        // row at all gives null.
        if (!await reader.ReadAsync())
            return null;

        return new ReceiptDTO
        {
            ReceiptNumber = reader["ReceiptNumber"]?.ToString() ?? "",
            IssueDate = reader["IssueDate"] == DBNull.Value ? DateTime.Now : Convert.ToDateTime(reader["IssueDate"]),
            AmountPaid = reader["AmountPaid"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["AmountPaid"]),
            PreviousBalance = reader["PreviousBalance"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["PreviousBalance"]),
            NewBalance = reader["NewBalance"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["NewBalance"]),
            PaymentMethod = reader["PaymentMethod"]?.ToString() ?? "",
            ReferenceNumber = reader["ReferenceNumber"]?.ToString() ?? "",
            ReceivedBy = reader["ReceivedBy"]?.ToString() ?? "",
            VerificationCode = reader["VerificationCode"]?.ToString() ?? "",
            Student = new StudentFeeDTO
            {
                StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                StudentName = reader["StudentFullName"]?.ToString() ?? "",
                ClassName = reader["ClassName"]?.ToString() ?? "",
                Stream = reader["Stream"]?.ToString() ?? "",
                PaymentCode = reader["PaymentCode"]?.ToString() ?? ""
            }
        };
    }

    // =========================
    // INVOICES
    // =========================
    public async Task<IEnumerable<InvoiceDTO>> GetAllInvoicesAsync()
    {
        return await ExecuteStoredProcedureQueryAsync<InvoiceDTO>(
            "spfin_GetAllInvoices",
            Array.Empty<SqlParameter>()
        );
    }

    public async Task<InvoiceDTO?> GetInvoiceByIdAsync(int invoiceId)
    {
        var result = await ExecuteStoredProcedureQueryAsync<InvoiceDTO>(
            "spfin_GetInvoiceById",
            new SqlParameter("@InvoiceId", invoiceId)
        );

        return result.FirstOrDefault();
    }

    public async Task<InvoiceDTO?> CreateInvoiceAsync(InvoiceCreateDTO dto)
    {
        // The invoice number is INV-, then the UTC date as yyyyMMdd, then the first 8 characters
        // of a new Guid in upper case. Those characters are hex digits, for example
        // INV-<date>-1A2B3C4D.
        var invoiceNumber = $"INV-{DateTime.UtcNow:yyyyMMdd}-{Guid.NewGuid().ToString()[..8].ToUpper()}";
        // The subtotal is the sum of Amount × Quantity over the detail lines. For example, 120 × 2
        // plus 50 × 1 gives 290. An empty list gives 0, and a null list throws
        // ArgumentNullException.
        var subTotal = dto.InvoiceDetails.Sum(x => x.Amount * x.Quantity);
        // The total is set equal to the subtotal; no discount is subtracted in code.
        var total = subTotal;

        const string sql = "spfin_CreateInvoice";
        var parameters = new[]
        {
            new SqlParameter("@InvoiceNumber", invoiceNumber),
            new SqlParameter("@AcademicYear", dto.AcademicYear ?? string.Empty),
            new SqlParameter("@Term", dto.Term ?? string.Empty),
            new SqlParameter("@StudentNumber", dto.StudentNumber ?? string.Empty),
            new SqlParameter("@InvoiceDate", dto.InvoiceDate ?? DateTime.UtcNow),
            new SqlParameter("@DueDate", dto.DueDate ?? DateTime.UtcNow.AddDays(30)),
            new SqlParameter("@SubTotal", subTotal),
            new SqlParameter("@Discount", System.Data.SqlDbType.BigInt),
            new SqlParameter("@Total", total),
            new SqlParameter("@Status", dto.Status ?? "Active"),
            new SqlParameter("@Remarks", dto.Remarks ?? string.Empty),
            new SqlParameter("@Username", dto.Username ?? string.Empty)
        };
        // The scalar helper returns the first column of each non-null row. First throws
        // InvalidOperationException when the procedure returns no id, and that happens before any
        // detail line is written.
        var invoiceId = (await ExecuteScalarStoredProcedureQueryAsync<int>(sql, parameters)).First();

        // Each line is inserted by its own procedure call on its own connection, with no
        // surrounding transaction, so an exception partway leaves the header and earlier lines
        // saved. The line total is recomputed as Amount × Quantity so that it agrees with the
        // subtotal above.
        foreach (var item in dto.InvoiceDetails)
        {
            await ExecuteStoredProcedureAsync(
                "spfin_CreateInvoiceDetail",
                new SqlParameter("@InvoiceId", invoiceId),
                new SqlParameter("@FeeName", item.FeeName ?? string.Empty),
                new SqlParameter("@Description", item.Description ?? string.Empty),
                new SqlParameter("@Amount", item.Amount),
                new SqlParameter("@Quantity", item.Quantity),
                new SqlParameter("@Total", item.Amount * item.Quantity)
            );
        }

        // The invoice is read back by id so the result carries fields set by the database. The
        // result is null if the read-back finds nothing.
        var created = await GetInvoiceByIdAsync(invoiceId);

        return created;
    }

    public async Task<InvoiceDTO?> UpdateInvoiceAsync(int invoiceId, InvoiceCreateDTO dto)
    {
        // Totals are recomputed from the supplied lines. This method sends only the header and
        // does not rewrite any detail rows.
        var subTotal = dto.InvoiceDetails.Sum(x => x.Amount * x.Quantity);
        var total = subTotal;

        const string sql = "spfin_UpdateInvoice";
        var parameters = new[]
        {
            new SqlParameter("@InvoiceId", invoiceId),
            new SqlParameter("@AcademicYear", dto.AcademicYear ?? string.Empty),
            new SqlParameter("@Term", dto.Term ?? string.Empty),
            new SqlParameter("@StudentNumber", dto.StudentNumber ?? string.Empty),
            new SqlParameter("@InvoiceDate", dto.InvoiceDate ?? DateTime.UtcNow),
            new SqlParameter("@DueDate", dto.DueDate ?? DateTime.UtcNow.AddDays(30)),
            new SqlParameter("@SubTotal", subTotal),
            new SqlParameter("@Total", total),
            new SqlParameter("@Status", dto.Status ?? "Active"),
            new SqlParameter("@Remarks", dto.Remarks ?? string.Empty),
            new SqlParameter("@ModifiedDate", DateTime.UtcNow)
        };
        await ExecuteStoredProcedureAsync(sql, parameters);

        // The read-back returns null when no invoice has this id, which callers can use as "not
        // found".
        var updated = await GetInvoiceByIdAsync(invoiceId);

        return updated;
    }

    public async Task<bool> DeleteInvoiceAsync(int invoiceId)
    {
        // Returns true whenever the call completes. The affected-row count from the helper is not
        // checked, unlike in DeleteFeeTypeAsync.
        await ExecuteStoredProcedureAsync(
            "spfin_DeleteInvoice",
            new SqlParameter("@InvoiceId", invoiceId)
        );

        return true;
    }

    public async Task<IEnumerable<InvoiceDTO>> GetInvoicesByStudentAsync(string studentNumber)
    {
        return await ExecuteStoredProcedureQueryAsync<InvoiceDTO>(
            "spfin_GetInvoicesByStudent",
            new SqlParameter("@StudentNumber", studentNumber)
        );
    }

    public async Task<IEnumerable<InvoiceDTO>> GetInvoicesByAcademicYearTermAsync(string academicYear, string term)
    {
        return await ExecuteStoredProcedureQueryAsync<InvoiceDTO>(
            "spfin_GetInvoicesByAcademicYearTerm",
            new SqlParameter("@AcademicYear", academicYear),
            new SqlParameter("@Term", term)
        );
    }

    // =========================
    // PAYMENTS
    // =========================
    public async Task<IEnumerable<PaymentDTO>> GetAllPaymentsAsync()
    {
        return await ExecuteStoredProcedureQueryAsync<PaymentDTO>(
            "spfin_GetAllPayments",
            Array.Empty<SqlParameter>()
        );
    }

    public async Task<PaymentDTO?> GetPaymentByIdAsync(int paymentId)
    {
        var result = await ExecuteStoredProcedureQueryAsync<PaymentDTO>(
            "spfin_GetPaymentById",
            new SqlParameter("@PaymentId", paymentId)
        );

        return result.FirstOrDefault();
    }

    public async Task<PaymentDTO?> CreatePaymentAsync(PaymentCreateDTO dto)
    {
        // Receipt numbers here use the RCP- prefix, the UTC date and 8 upper-case Guid characters.
        // That is a different format from the RCPT- numbers that ProcessPaymentAsync builds from
        // local time.
        var receiptNumber = $"RCP-{DateTime.UtcNow:yyyyMMdd}-{Guid.NewGuid().ToString()[..8].ToUpper()}";

        const string sql = "spfin_CreatePayment";
        // Blank fields go as empty strings rather than DBNull, a missing date becomes the current
        // UTC time, and Status defaults to Active.
        var parameters = new[]
        {
            new SqlParameter("@ReceiptNumber", receiptNumber),
            new SqlParameter("@AcademicYear", dto.AcademicYear ?? string.Empty),
            new SqlParameter("@Term", dto.Term ?? string.Empty),
            new SqlParameter("@StudentNumber", dto.StudentNumber ?? string.Empty),
            new SqlParameter("@PaymentDate", dto.PaymentDate ?? DateTime.UtcNow),
            new SqlParameter("@PaymentMethod", dto.PaymentMethod ?? string.Empty),
            new SqlParameter("@ReferenceNumber", dto.ReferenceNumber ?? string.Empty),
            new SqlParameter("@Amount", dto.Amount),
            new SqlParameter("@PaymentType", dto.PaymentType ?? string.Empty),
            new SqlParameter("@Remarks", dto.Remarks ?? string.Empty),
            new SqlParameter("@Status", dto.Status ?? "Active"),
            new SqlParameter("@Username", dto.Username ?? string.Empty)
        };
        // First throws InvalidOperationException if the procedure returns no non-null id. In that
        // case no read-back happens.
        var paymentId = (await ExecuteScalarStoredProcedureQueryAsync<int>(sql, parameters)).First();

        var created = await GetPaymentByIdAsync(paymentId);

        return created;
    }

    public async Task<PaymentDTO?> UpdatePaymentAsync(int paymentId, PaymentCreateDTO dto)
    {
        const string sql = "spfin_UpdatePayment";
        var parameters = new[]
        {
            new SqlParameter("@PaymentId", paymentId),
            new SqlParameter("@AcademicYear", dto.AcademicYear ?? string.Empty),
            new SqlParameter("@Term", dto.Term ?? string.Empty),
            new SqlParameter("@StudentNumber", dto.StudentNumber ?? string.Empty),
            new SqlParameter("@PaymentDate", dto.PaymentDate ?? DateTime.UtcNow),
            new SqlParameter("@PaymentMethod", dto.PaymentMethod ?? string.Empty),
            new SqlParameter("@ReferenceNumber", dto.ReferenceNumber ?? string.Empty),
            new SqlParameter("@Amount", dto.Amount),
            new SqlParameter("@PaymentType", dto.PaymentType ?? string.Empty),
            new SqlParameter("@Remarks", dto.Remarks ?? string.Empty),
            new SqlParameter("@Status", dto.Status ?? "Active"),
            new SqlParameter("@ModifiedDate", DateTime.UtcNow)
        };
        // The affected-row count is discarded. The read-back that follows decides the result: null
        // when no payment has this id.
        await ExecuteStoredProcedureAsync(sql, parameters);

        var updated = await GetPaymentByIdAsync(paymentId);

        return updated;
    }

    public async Task<bool> DeletePaymentAsync(int paymentId)
    {
        await ExecuteStoredProcedureAsync(
            "spfin_DeletePayment",
            new SqlParameter("@PaymentId", paymentId)
        );

        // Returns true whenever the procedure runs without throwing, whether or not a payment row
        // existed.
        return true;
    }

    public async Task<IEnumerable<PaymentDTO>> GetPaymentsByStudentAsync(string studentNumber)
    {
        return await ExecuteStoredProcedureQueryAsync<PaymentDTO>(
            "spfin_GetPaymentsByStudent",
            new SqlParameter("@StudentNumber", studentNumber)
        );
    }

    public async Task<IEnumerable<PaymentDTO>> GetPaymentsByAcademicYearTermAsync(string academicYear, string term)
    {
        return await ExecuteStoredProcedureQueryAsync<PaymentDTO>(
            "spfin_GetPaymentsByAcademicYearTerm",
            new SqlParameter("@AcademicYear", academicYear),
            new SqlParameter("@Term", term)
        );
    }

    // =========================
    // REPORTS / BALANCES
    // =========================
    public async Task<FinanceSummaryDTO> GetFinanceSummaryAsync(string academicYear, string term)
    {
        var result = await ExecuteStoredProcedureQueryAsync<FinanceSummaryDTO>(
            "spfin_GetFinanceSummary",
            new SqlParameter("@AcademicYear", academicYear),
            new SqlParameter("@Term", term)
        );

        // An empty result yields a DTO with default values, so callers always get an object.
        return result.FirstOrDefault() ?? new FinanceSummaryDTO();
    }

    public async Task<StudentBalanceDTO?> GetStudentBalanceAsync(string studentNumber)
    {
        var result = await ExecuteStoredProcedureQueryAsync<StudentBalanceDTO>(
            "spfin_GetStudentBalance",
            new SqlParameter("@StudentNumber", studentNumber)
        );

        // When no balance row exists, the method returns a DTO holding only the student number,
        // with other fields at their defaults. The nullable return is therefore never null here.
        return result.FirstOrDefault() ?? new StudentBalanceDTO { StudentNumber = studentNumber };
    }

    public async Task<IEnumerable<StudentBalanceDTO>> GetStudentBalancesByClassAsync(
        string academicYear,
        string term,
        string className)
    {
        return await ExecuteStoredProcedureQueryAsync<StudentBalanceDTO>(
            "spfin_GetStudentBalancesByClass",
            new SqlParameter("@AcademicYear", academicYear),
            new SqlParameter("@Term", term),
            new SqlParameter("@Class", className)
        );
    }

    public async Task<PaymentDTO?> VerifyPaymentAsync(string receiptNumber)
    {
        var result = await ExecuteStoredProcedureQueryAsync<PaymentDTO>(
            "spfin_VerifyPayment",
            new SqlParameter("@ReceiptNumber", receiptNumber)
        );

        return result.FirstOrDefault();
    }

    /// <summary>
    /// Returns the helper's task directly without awaiting it, so any exception surfaces where the
    /// caller awaits.
    /// </summary>
    public Task<IEnumerable<FeeTypeDTO>> GetAllFeeTypesAsync() =>
        ExecuteStoredProcedureQueryAsync<FeeTypeDTO>("spfin_GetFeeTypes",
            Array.Empty<SqlParameter>());

    public async Task<FeeTypeDTO> CreateFeeTypeAsync(FeeTypeDTO dto)
    {
        const string sql = "spfin_CreateFeeType";

        var result = await ExecuteStoredProcedureQueryAsync<FeeTypeDTO>(
            sql,
            new SqlParameter("@FeeTypeId", SqlDbType.BigInt),
            new SqlParameter("@FeeCode", dto.FeeCode ?? string.Empty),
            new SqlParameter("@FeeName", dto.FeeName ?? string.Empty),
            new SqlParameter("@Description", dto.Description ?? (object)DBNull.Value),
            new SqlParameter("@IsOptional", dto.IsOptional),
            new SqlParameter("@IsActive", dto.IsActive),
            new SqlParameter("@Username", dto.Username ?? string.Empty)
        );

        // First throws InvalidOperationException if the procedure returns no row.
        return result.First();
    }

    public async Task<FeeTypeDTO> UpdateFeeTypeAsync(FeeTypeDTO dto)
    {
        const string sql = "spfin_CreateFeeType";

        var result = await ExecuteStoredProcedureQueryAsync<FeeTypeDTO>(
            sql,
            new SqlParameter("@FeeTypeId", dto.FeeTypeId),
            new SqlParameter("@FeeCode", dto.FeeCode ?? string.Empty),
            new SqlParameter("@FeeName", dto.FeeName ?? string.Empty),
            new SqlParameter("@Description", dto.Description ?? (object)DBNull.Value),
            new SqlParameter("@IsOptional", dto.IsOptional),
            new SqlParameter("@IsActive", dto.IsActive),
            new SqlParameter("@Username", dto.Username ?? string.Empty)
        );
        return result.FirstOrDefault();
    }

    public async Task<bool> DeleteFeeTypeAsync(int feeTypeId)
    {
        // True only when spfin_DeleteFeeType deleted a row.
        return await ExecuteStoredProcedureAsync(
            "spfin_DeleteFeeType",
            new SqlParameter("@FeeTypeId", feeTypeId)
        ) > 0;
    }

    // ─────────────────────────────────────────────────────────────
    // SP EXECUTION HELPERS
    // ─────────────────────────────────────────────────────────────

    /// <summary>
    /// Executes a stored procedure that does not return a result set, and returns the number of
    /// rows it reports as affected.
    /// </summary>
    private async Task<int> ExecuteStoredProcedureAsync(string procedureName, params SqlParameter[] parameters)
    {
        // The await using declarations dispose the command and then the connection asynchronously
        // when the method returns.
        await using var conn = new SqlConnection(_connectionString);
        await using var cmd = new SqlCommand(procedureName, conn) { CommandType = System.Data.CommandType.StoredProcedure };
        // AddRange attaches the caller's SqlParameter objects themselves. A SqlParameter can
        // belong to only one command's collection at a time, so each call builds fresh parameters
        // and no array is shared between calls.
        cmd.Parameters.AddRange(parameters);
        await conn.OpenAsync();
        // ExecuteNonQueryAsync reports the rows affected by the procedure's statements, or -1 when
        // the procedure sets NOCOUNT ON. Callers that compare this count with 0 depend on which of
        // the two the procedure reports.
        return await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Executes a stored procedure and maps the result set to a list of T.
    /// </summary>
    private async Task<IEnumerable<T>> ExecuteStoredProcedureQueryAsync<T>(string procedureName, params SqlParameter[] parameters)
    {
        await using var conn = new SqlConnection(_connectionString);
        await using var cmd = new SqlCommand(procedureName, conn) { CommandType = System.Data.CommandType.StoredProcedure };
        cmd.Parameters.AddRange(parameters);
        await conn.OpenAsync();

        await using var reader = await cmd.ExecuteReaderAsync();
        var results = new List<T>();
        // Rows are copied into a list before returning because the reader and connection are
        // disposed when the method exits. A lazy sequence over the reader could not be enumerated
        // afterwards.
        while (await reader.ReadAsync())
            results.Add(MapReaderTo<T>(reader));
        return results;
    }

    /// <summary>
    /// Executes a stored procedure that returns a scalar value as the first column of the first row.
    /// </summary>
    private async Task<IEnumerable<T>> ExecuteScalarStoredProcedureQueryAsync<T>(string procedureName, SqlParameter[] parameters)
    {
        await using var conn = new SqlConnection(_connectionString);
        await using var cmd = new SqlCommand(procedureName, conn) { CommandType = System.Data.CommandType.StoredProcedure };
        cmd.Parameters.AddRange(parameters);
        await conn.OpenAsync();

        await using var reader = await cmd.ExecuteReaderAsync();
        var results = new List<T>();
        while (await reader.ReadAsync())
        {
            // Rows whose first column is DBNull are skipped rather than added as default values. A
            // caller using First then gets an exception instead of an id of 0.
            if (!reader.IsDBNull(0))
            {
                // For a nullable T such as int?, the value is converted to the underlying int,
                // because Convert.ChangeType cannot target Nullable types. The boxed int then
                // casts to int?.
                var targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                results.Add((T)Convert.ChangeType(reader.GetValue(0), targetType));
            }
        }
        return results;
    }

    /// <summary>
    /// Maps a SqlDataReader row onto a POCO by matching column names to property names (case-insensitive).
    /// </summary>
    private static T MapReaderTo<T>(SqlDataReader reader)
    {
        // T needs a public parameterless constructor, because the row is copied onto a fresh
        // instance property by property.
        var item = Activator.CreateInstance<T>()!;
        var props = typeof(T).GetProperties();

        // Column names of the current result set, compared ignoring case. Duplicate names collapse
        // into one entry.
        var columns = new HashSet<string>(
            Enumerable.Range(0, reader.FieldCount).Select(reader.GetName),
            StringComparer.OrdinalIgnoreCase);

        foreach (var prop in props)
        {
            // Finds the spelling the result set uses for this property's column, so GetOrdinal can
            // locate it. Example: property Amount matches a column named AMOUNT.
            var colName = columns.FirstOrDefault(c =>
                c.Equals(prop.Name, StringComparison.OrdinalIgnoreCase));
            if (colName == null) continue;

            var ordinal = reader.GetOrdinal(colName);
            // Properties with no matching column, or whose column is DBNull, keep the value the
            // constructor gave them.
            if (reader.IsDBNull(ordinal)) continue;

            var value = reader.GetValue(ordinal);
            // For a Nullable property, the underlying type is used. For example, a decimal column
            // going into a decimal? property converts to decimal, which SetValue then stores in
            // the nullable. Convert.ChangeType throws InvalidCastException when no conversion
            // exists, and SetValue throws ArgumentException for a property without a setter, so
            // every matched property must be writable.
            var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            // Guard: source column might be bit even when target is bool
            if (type == typeof(bool))
                prop.SetValue(item, Convert.ToBoolean(value));
            else
                prop.SetValue(item, Convert.ChangeType(value, type));
        }
        return item;
    }

    public async Task<List<PreviousTermBalanceDto>> GetPreviousTermBalancesAsync(
    string academicYear,
    string fromTerm,
    string toTerm,
    string className,
    string status,
    string searchTerm)
    {
        var list = new List<PreviousTermBalanceDto>();

        using var con = new SqlConnection(_connectionString);
        using var cmd = new SqlCommand("dbo.spfin_GetPreviousTermBalances", con);
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
        cmd.Parameters.AddWithValue("@FromTerm", fromTerm);
        cmd.Parameters.AddWithValue("@ToTerm", toTerm);
        cmd.Parameters.AddWithValue("@Class", className);
        // A blank status or search term goes as DBNull. Unlike the ledger methods, no Active
        // default is applied here.
        cmd.Parameters.AddWithValue("@Status", string.IsNullOrWhiteSpace(status) ? DBNull.Value : status);
        cmd.Parameters.AddWithValue("@SearchTerm", string.IsNullOrWhiteSpace(searchTerm) ? DBNull.Value : searchTerm);

        await con.OpenAsync();
        using var reader = await cmd.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            // RowNum, FromStudentTermId and the three amounts are converted without a DBNull
            // check, so the procedure must return non-null values in those columns; Convert on
            // DBNull throws InvalidCastException. Only ToStudentTermId may be null.
            list.Add(new PreviousTermBalanceDto
            {
                RowNum = Convert.ToInt32(reader["RowNum"]),
                FromStudentTermId = Convert.ToInt32(reader["FromStudentTermId"]),
                ToStudentTermId = reader["ToStudentTermId"] == DBNull.Value
                    ? (int?)null
                    : Convert.ToInt32(reader["ToStudentTermId"]),
                StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                StudentName = reader["StudentName"]?.ToString() ?? "",
                ClassName = reader["ClassName"]?.ToString() ?? "",
                Section = reader["Section"]?.ToString() ?? "",
                Stream = reader["Stream"]?.ToString() ?? "",
                CurrentStatus = reader["CurrentStatus"]?.ToString() ?? "",
                ExpectedAmount = Convert.ToDecimal(reader["ExpectedAmount"]),
                PaidAmount = Convert.ToDecimal(reader["PaidAmount"]),
                PreviousBalance = Convert.ToDecimal(reader["PreviousBalance"]),
                ActionStatus = reader["ActionStatus"]?.ToString() ?? "PENDING"
            });
        }

        return list;
    }

    public async Task SavePreviousTermBalanceActionAsync(PreviousTermBalanceActionRequestDto request)
    {
        using var con = new SqlConnection(_connectionString);

        // One connection is opened once and reused for every student, with a new command per
        // student, so connection setup happens once per request.
        await con.OpenAsync();

        // Each student is saved by its own call with no transaction. If one call fails, students
        // before it stay saved and the rest are not attempted. An empty Students list runs no
        // procedure.
        foreach (var student in request.Students)
        {
            using var cmd = new SqlCommand("dbo.spfin_SavePreviousTermBalanceAction", con);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@StudentNumber", student.StudentNumber);
            cmd.Parameters.AddWithValue("@FromStudentTermId", student.FromStudentTermId);
            cmd.Parameters.AddWithValue("@ToStudentTermId",
                student.ToStudentTermId.HasValue ? student.ToStudentTermId.Value : DBNull.Value);
            // Year, terms, action code, reason and approver come from the request and are the same
            // for every student. Class, section, stream, ids and balance come from each student
            // entry.
            cmd.Parameters.AddWithValue("@AcademicYear", request.AcademicYear);
            cmd.Parameters.AddWithValue("@FromTerm", request.FromTerm);
            cmd.Parameters.AddWithValue("@ToTerm", request.ToTerm);
            cmd.Parameters.AddWithValue("@Class", student.ClassName);
            cmd.Parameters.AddWithValue("@Section", student.Section);
            cmd.Parameters.AddWithValue("@Stream", string.IsNullOrWhiteSpace(student.Stream) ? DBNull.Value : student.Stream);
            cmd.Parameters.AddWithValue("@PreviousBalance", student.PreviousBalance);
            cmd.Parameters.AddWithValue("@ActionCode", request.ActionCode);
            cmd.Parameters.AddWithValue("@Reason", string.IsNullOrWhiteSpace(request.Reason) ? DBNull.Value : request.Reason);
            cmd.Parameters.AddWithValue("@ApprovedBy", string.IsNullOrWhiteSpace(request.ApprovedBy) ? DBNull.Value : request.ApprovedBy);

            await cmd.ExecuteNonQueryAsync();
        }
    }

    public async Task<bool> PostPreviousTermBalancesToNewTermAsync(PostPreviousTermBalancesRequestDTO dto)
    {
        using var conn = new SqlConnection(_connectionString);
        using var cmd = new SqlCommand("dbo.spfin_PostPreviousTermBalancesToNewTerm", conn)
        {
            CommandType = CommandType.StoredProcedure
        };

        cmd.Parameters.AddWithValue("@AcademicYear", dto.AcademicYear);
        cmd.Parameters.AddWithValue("@FromTerm", dto.FromTerm);
        cmd.Parameters.AddWithValue("@ToTerm", dto.ToTerm);
        cmd.Parameters.AddWithValue("@Class", dto.Class);
        cmd.Parameters.AddWithValue("@Section", string.IsNullOrWhiteSpace(dto.Section) ? DBNull.Value : dto.Section);
        cmd.Parameters.AddWithValue("@ApprovedBy", string.IsNullOrWhiteSpace(dto.ApprovedBy) ? DBNull.Value : dto.ApprovedBy);

        await conn.OpenAsync();
        // Returns true once the procedure completes. Failures reach the caller as SqlException
        // rather than as false.
        await cmd.ExecuteNonQueryAsync();

        return true;
    }

    public async Task<IEnumerable<StudentDiscountLedgerDTO>> GetStudentDiscountLedgerAsync(
    string academicYear,
    string term,
    string className,
    string section,
    string searchTerm,
    string status)
    {
        var list = new List<StudentDiscountLedgerDTO>();

        await using var conn = new SqlConnection(_connectionString);
        await using var cmd = new SqlCommand("dbo.spfin_GetStudentDiscountLedger", conn)
        {
            CommandType = CommandType.StoredProcedure
        };

        cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
        cmd.Parameters.AddWithValue("@Term", term);
        cmd.Parameters.AddWithValue("@Class", className);
        cmd.Parameters.AddWithValue("@Section", string.IsNullOrWhiteSpace(section) ? DBNull.Value : section);
        cmd.Parameters.AddWithValue("@SearchTerm", string.IsNullOrWhiteSpace(searchTerm) ? DBNull.Value : searchTerm);
        // A blank section or search term goes as DBNull, and a blank status becomes Active,
        // matching the fee ledger method.
        cmd.Parameters.AddWithValue("@Status", string.IsNullOrWhiteSpace(status) ? "Active" : status);

        await conn.OpenAsync();

        await using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // DBNull ids and amounts become 0 and DBNull text becomes an empty string, so no field
            // in the discount ledger holds null.
            list.Add(new StudentDiscountLedgerDTO
            {
                RowNum = reader["RowNum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RowNum"]),
                StudentTermId = reader["StudentTermId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["StudentTermId"]),
                StudentId = reader["StudentId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["StudentId"]),
                StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                StudentName = reader["StudentName"]?.ToString() ?? "",
                ClassName = reader["ClassName"]?.ToString() ?? "",
                Section = reader["Section"]?.ToString() ?? "",
                Reason = reader["Reason"]?.ToString() ?? "",
                AllocatedFee = reader["AllocatedFee"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["AllocatedFee"]),
                DiscountAmount = reader["DiscountAmount"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["DiscountAmount"]),
                ExpectedFee = reader["ExpectedFee"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["ExpectedFee"])
            });
        }

        return list;
    }

    public async Task<bool> SaveStudentFeeDiscountAsync(StudentFeeDiscountRequestDTO dto)
    {
        await using var conn = new SqlConnection(_connectionString);
        await using var cmd = new SqlCommand("dbo.spfin_SaveStudentFeeDiscount", conn)
        {
            CommandType = CommandType.StoredProcedure
        };

        cmd.Parameters.AddWithValue("@StudentTermId", dto.StudentTermId);
        cmd.Parameters.AddWithValue("@StudentNumber", dto.StudentNumber);
        cmd.Parameters.AddWithValue("@AcademicYear", dto.AcademicYear);
        cmd.Parameters.AddWithValue("@Term", dto.Term);
        cmd.Parameters.AddWithValue("@Class", dto.Class);
        cmd.Parameters.AddWithValue("@Section", string.IsNullOrWhiteSpace(dto.Section) ? DBNull.Value : dto.Section);
        cmd.Parameters.AddWithValue("@Amount", dto.Amount);
        cmd.Parameters.AddWithValue("@Reason", string.IsNullOrWhiteSpace(dto.Reason) ? DBNull.Value : dto.Reason);
        cmd.Parameters.AddWithValue("@Username", string.IsNullOrWhiteSpace(dto.Username) ? DBNull.Value : dto.Username);

        await conn.OpenAsync();

        // The first column of the first row is the result. No row gives null and therefore false.
        // A numeric value converts as non-zero for true, for example 1 to true and 0 to false, and
        // a string must read True or False.
        var result = await cmd.ExecuteScalarAsync();
        return result != null && Convert.ToBoolean(result);
    }
}

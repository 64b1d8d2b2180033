/*
 * Calls SQL Server stored procedures for staff master records, termly records, allocations and
 * portal identity checks, and turns their rows into DTOs. Every method builds its own
 * SqlConnection from the connection string taken from the EF context at construction. Arguments
 * pass through Db, which turns null and blank strings into SQL NULL. Rows go through the Map
 * methods, which find columns by name with TryGetOrdinal and put defaults in place of missing or
 * NULL columns. List loads collect every row, single loads return null on no row, saves throw when
 * the procedure returns no row, and the interface status setters judge success from the
 * affected-row count. Calls share nothing but the connection string, so they need no particular
 * order.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Staff;

namespace LanvoVik.Repositories.Staff
{
    /// <summary>
    /// Holds no per-call state: each method opens, uses and disposes its own connection, command
    /// and reader, so one instance can serve calls that do not overlap without any setup beyond the
    /// constructor.
    /// </summary>
    public class StaffRepository : IStaffRepository
    {
        private readonly SchoolDbContext _context;
        /// <summary>
        /// Read once in the constructor. Because every method opens a fresh SqlConnection with it,
        /// these calls do not use the context's own connection or any transaction begun through the
        /// context.
        /// </summary>
        private readonly string _connectionString;

        public StaffRepository(SchoolDbContext context)
        {
            _context = context;
            // GetConnectionString yields null when the context has no connection string. The
            // constructor then fails at once with InvalidOperationException rather than leaving
            // every later call to fail when its connection opens.
            _connectionString = context.Database.GetConnectionString()
                ?? throw new InvalidOperationException("Database connection string is not configured.");
        }

        /// <summary>
        /// Rows come back in whatever order the procedure selects them. The caller takes the
        /// StaffId of the last row as lastStaffId to ask for the next page.
        /// </summary>
        public async Task<IReadOnlyList<StaffMasterDto>> LoadStaffMasterAsync(
            int? lastStaffId,
            int pageSize,
            string? search,
            string? status,
            CancellationToken cancellationToken = default)
        {
            var result = new List<StaffMasterDto>();
            // The await using declarations are disposed in reverse order (reader, then command,
            // then connection), so the reader is always closed before the connection it reads
            // from.
            await using var connection = new SqlConnection(_connectionString);
            await using var command = new SqlCommand("dbo.sft_LoadStaffMasterFast", connection)
            {
                CommandType = CommandType.StoredProcedure
            };

            // A null int? boxes to a plain null, which Db turns into DBNull.Value. A value such as
            // 250 is sent as 250.
            command.Parameters.Add("@LastStaffId", SqlDbType.Int).Value = Db(lastStaffId);
            // pageSize is not passed through Db, so whatever number the caller gives, including 0
            // or a negative, reaches the procedure unchanged.
            command.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
            // The declared size of 150 is the most SqlClient sends for this input, so longer
            // search text is cut to its first 150 characters before it reaches the procedure.
            command.Parameters.Add("@Search", SqlDbType.NVarChar, 150).Value = Db(search);
            command.Parameters.Add("@Status", SqlDbType.NVarChar, 20).Value = Db(status);

            await connection.OpenAsync(cancellationToken);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // Each row is mapped while the reader sits on it, because the mappers read the current
            // row only. The loop stops when ReadAsync reports no further row.
            while (await reader.ReadAsync(cancellationToken))
                result.Add(MapStaffMaster(reader));

            return result;
        }

        /// <summary>
        /// Reads at most the first row of the result. Any further rows the procedure returns are
        /// ignored.
        /// </summary>
        public async Task<StaffMasterDto?> GetStaffMasterAsync(int staffId, CancellationToken cancellationToken = default)
        {
            await using var connection = new SqlConnection(_connectionString);
            await using var command = new SqlCommand("dbo.sft_GetStaffMaster", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.Add("@StaffId", SqlDbType.Int).Value = staffId;

            await connection.OpenAsync(cancellationToken);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // No row means the id matched nothing, and the method gives null rather than a default
            // DTO.
            if (!await reader.ReadAsync(cancellationToken))
                return null;

            return MapStaffMaster(reader);
        }

        /// <summary>
        /// Sends every field of the request to the upsert procedure and returns the row the
        /// procedure selects back. Values set on the server, such as StaffId for a new record or
        /// CreatedDate and ModifiedBy, therefore reach the caller.
        /// </summary>
        public async Task<StaffMasterDto> SaveStaffMasterAsync(StaffMasterSaveDto request, CancellationToken cancellationToken = default)
        {
            await using var connection = new SqlConnection(_connectionString);
            await using var command = new SqlCommand("dbo.sft_UpsertStaffMaster", connection)
            {
                CommandType = CommandType.StoredProcedure
            };

            // A null StaffId is sent as SQL NULL. How the procedure treats NULL against an
            // existing id is decided there, not here.
            command.Parameters.Add("@StaffId", SqlDbType.Int).Value = Db(request.StaffId);
            command.Parameters.Add("@StaffNumber", SqlDbType.NVarChar, 30).Value = Db(request.StaffNumber);
            command.Parameters.Add("@Title", SqlDbType.NVarChar, 20).Value = Db(request.Title);
            command.Parameters.Add("@FirstName", SqlDbType.NVarChar, 100).Value = Db(request.FirstName);
            command.Parameters.Add("@LastName", SqlDbType.NVarChar, 100).Value = Db(request.LastName);
            command.Parameters.Add("@OtherName", SqlDbType.NVarChar, 100).Value = Db(request.OtherName);
            command.Parameters.Add("@Gender", SqlDbType.NVarChar, 20).Value = Db(request.Gender);
            // SqlDbType.Date carries no time of day, so any time part of DateOfBirth is dropped. A
            // value of 14:30 on some day is stored as that day alone.
            command.Parameters.Add("@DateOfBirth", SqlDbType.Date).Value = Db(request.DateOfBirth);
            command.Parameters.Add("@Nationality", SqlDbType.NVarChar, 100).Value = Db(request.Nationality);
            command.Parameters.Add("@NIN", SqlDbType.NVarChar, 30).Value = Db(request.NIN);
            command.Parameters.Add("@NationalId", SqlDbType.NVarChar, 50).Value = Db(request.NationalId);
            command.Parameters.Add("@PhoneNumber", SqlDbType.NVarChar, 30).Value = Db(request.PhoneNumber);
            command.Parameters.Add("@AlternativePhone", SqlDbType.NVarChar, 30).Value = Db(request.AlternativePhone);
            command.Parameters.Add("@EmailAddress", SqlDbType.NVarChar, 150).Value = Db(request.EmailAddress);
            command.Parameters.Add("@PhysicalAddress", SqlDbType.NVarChar, 300).Value = Db(request.PhysicalAddress);
            command.Parameters.Add("@District", SqlDbType.NVarChar, 100).Value = Db(request.District);
            command.Parameters.Add("@MaritalStatus", SqlDbType.NVarChar, 30).Value = Db(request.MaritalStatus);
            command.Parameters.Add("@DateJoined", SqlDbType.Date).Value = Db(request.DateJoined);
            command.Parameters.Add("@PhotoPath", SqlDbType.NVarChar, 500).Value = Db(request.PhotoPath);
            command.Parameters.Add("@EmergencyContactName", SqlDbType.NVarChar, 150).Value = Db(request.EmergencyContactName);
            command.Parameters.Add("@EmergencyContactPhone", SqlDbType.NVarChar, 30).Value = Db(request.EmergencyContactPhone);
            command.Parameters.Add("@EmergencyContactRelationship", SqlDbType.NVarChar, 50).Value = Db(request.EmergencyContactRelationship);
            command.Parameters.Add("@BankName", SqlDbType.NVarChar, 150).Value = Db(request.BankName);
            command.Parameters.Add("@BankBranch", SqlDbType.NVarChar, 150).Value = Db(request.BankBranch);
            command.Parameters.Add("@BankAccountName", SqlDbType.NVarChar, 150).Value = Db(request.BankAccountName);
            command.Parameters.Add("@BankAccountNumber", SqlDbType.NVarChar, 100).Value = Db(request.BankAccountNumber);
            command.Parameters.Add("@TIN", SqlDbType.NVarChar, 50).Value = Db(request.TIN);
            command.Parameters.Add("@NSSFNumber", SqlDbType.NVarChar, 50).Value = Db(request.NSSFNumber);
            command.Parameters.Add("@HighestQualification", SqlDbType.NVarChar, 150).Value = Db(request.HighestQualification);
            command.Parameters.Add("@Profession", SqlDbType.NVarChar, 150).Value = Db(request.Profession);
            // A blank status is sent as NULL. When the returned row's Status column is NULL,
            // MapStaffMaster reads it back as "ACTIVE".
            command.Parameters.Add("@Status", SqlDbType.NVarChar, 20).Value = Db(request.Status);
            command.Parameters.Add("@ExitDate", SqlDbType.Date).Value = Db(request.ExitDate);
            command.Parameters.Add("@ExitReason", SqlDbType.NVarChar, 500).Value = Db(request.ExitReason);
            command.Parameters.Add("@Username", SqlDbType.NVarChar, 100).Value = Db(request.Username);

            await connection.OpenAsync(cancellationToken);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // The procedure must select the saved row. If it returns nothing, the method throws
            // rather than invent a DTO from the request.
            if (!await reader.ReadAsync(cancellationToken))
                throw new InvalidOperationException("Staff master save did not return a record.");

            return MapStaffMaster(reader);
        }

        /// <summary>
        /// Only the status, exit date, exit reason and username are sent, so the other master
        /// fields are left to the procedure.
        /// </summary>
        public async Task<bool> SetStaffMasterStatusAsync(int staffId, StaffStatusUpdateDto request, CancellationToken cancellationToken = default)
        {
            await using var connection = new SqlConnection(_connectionString);
            await using var command = new SqlCommand("dbo.sft_SetStaffMasterStatus", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.Add("@StaffId", SqlDbType.Int).Value = staffId;
            command.Parameters.Add("@Status", SqlDbType.NVarChar, 20).Value = Db(request.Status);
            command.Parameters.Add("@ExitDate", SqlDbType.Date).Value = Db(request.ExitDate);
            command.Parameters.Add("@ExitReason", SqlDbType.NVarChar, 500).Value = Db(request.ExitReason);
            command.Parameters.Add("@Username", SqlDbType.NVarChar, 100).Value = Db(request.Username);

            await connection.OpenAsync(cancellationToken);
            // ExecuteNonQueryAsync gives the number of rows the procedure's statements affected,
            // and any count above zero is read as success. When row counting is switched off in
            // the procedure, SqlClient reports -1, which this comparison reads as false.
            return await command.ExecuteNonQueryAsync(cancellationToken) > 0;
        }

        /// <summary>
        /// All five filters are optional. Each null or blank one is sent as NULL, and how NULL
        /// narrows the result is left to the procedure.
        /// </summary>
        public async Task<IReadOnlyList<StaffTermlyDto>> LoadStaffTermlyAsync(
            string? academicYear,
            string? term,
            int? staffId,
            string? status,
            string? search,
            CancellationToken cancellationToken = default)
        {
            var result = new List<StaffTermlyDto>();
            await using var connection = new SqlConnection(_connectionString);
            await using var command = new SqlCommand("dbo.sft_LoadStaffTermly", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.Add("@AcademicYear", SqlDbType.NVarChar, 20).Value = Db(academicYear);
            command.Parameters.Add("@Term", SqlDbType.NVarChar, 30).Value = Db(term);
            // Db turns a null staff id into SQL NULL, while a real id such as 0 is sent as 0.
            command.Parameters.Add("@StaffId", SqlDbType.Int).Value = Db(staffId);
            command.Parameters.Add("@Status", SqlDbType.NVarChar, 20).Value = Db(status);
            command.Parameters.Add("@Search", SqlDbType.NVarChar, 150).Value = Db(search);

            await connection.OpenAsync(cancellationToken);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // Each row is mapped while the reader sits on it, and the loop ends when ReadAsync
            // finds no further row.
            while (await reader.ReadAsync(cancellationToken))
                result.Add(MapStaffTermly(reader));

            return result;
        }

        /// <summary>
        /// Same single-row pattern as GetStaffMasterAsync. Only the first row is mapped, and no row
        /// gives null.
        /// </summary>
        public async Task<StaffTermlyDto?> GetStaffTermlyAsync(int staffTermlyId, CancellationToken cancellationToken = default)
        {
            await using var connection = new SqlConnection(_connectionString);
            await using var command = new SqlCommand("dbo.sft_GetStaffTermly", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.Add("@StaffTermlyId", SqlDbType.Int).Value = staffTermlyId;

            await connection.OpenAsync(cancellationToken);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            if (!await reader.ReadAsync(cancellationToken))
                return null;

            return MapStaffTermly(reader);
        }

        /// <summary>
        /// Upserts one termly record and returns the row the procedure selects back, mapped by
        /// MapStaffTermly so department and position names come along if the procedure returns
        /// them.
        /// </summary>
        public async Task<StaffTermlyDto> SaveStaffTermlyAsync(StaffTermlySaveDto request, CancellationToken cancellationToken = default)
        {
            await using var connection = new SqlConnection(_connectionString);
            await using var command = new SqlCommand("dbo.sft_UpsertStaffTermly", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.Add("@StaffTermlyId", SqlDbType.Int).Value = Db(request.StaffTermlyId);
            // StaffId is a plain int on the request and is sent without Db, so it always has a
            // value. Only StaffTermlyId may be NULL.
            command.Parameters.Add("@StaffId", SqlDbType.Int).Value = request.StaffId;
            command.Parameters.Add("@AcademicYear", SqlDbType.NVarChar, 20).Value = Db(request.AcademicYear);
            command.Parameters.Add("@Term", SqlDbType.NVarChar, 30).Value = Db(request.Term);
            command.Parameters.Add("@DepartmentId", SqlDbType.Int).Value = Db(request.DepartmentId);
            command.Parameters.Add("@PositionId", SqlDbType.Int).Value = Db(request.PositionId);
            command.Parameters.Add("@StaffCategory", SqlDbType.NVarChar, 50).Value = Db(request.StaffCategory);
            command.Parameters.Add("@EmploymentType", SqlDbType.NVarChar, 50).Value = Db(request.EmploymentType);
            // The bool flags skip Db, so false goes as bit 0 and true as bit 1. They are never
            // NULL.
            command.Parameters.Add("@IsTeachingStaff", SqlDbType.Bit).Value = request.IsTeachingStaff;
            command.Parameters.Add("@IsManagement", SqlDbType.Bit).Value = request.IsManagement;
            // Nullable period counts go through Db, so an absent count becomes NULL rather than 0.
            command.Parameters.Add("@ExpectedPeriodsPerWeek", SqlDbType.Int).Value = Db(request.ExpectedPeriodsPerWeek);
            command.Parameters.Add("@MaximumPeriodsPerDay", SqlDbType.Int).Value = Db(request.MaximumPeriodsPerDay);
            command.Parameters.Add("@AllowDoublePeriods", SqlDbType.Bit).Value = request.AllowDoublePeriods;
            command.Parameters.Add("@ContractStartDate", SqlDbType.Date).Value = Db(request.ContractStartDate);
            command.Parameters.Add("@ContractEndDate", SqlDbType.Date).Value = Db(request.ContractEndDate);
            command.Parameters.Add("@DateStartedTerm", SqlDbType.Date).Value = Db(request.DateStartedTerm);
            command.Parameters.Add("@DateEndedTerm", SqlDbType.Date).Value = Db(request.DateEndedTerm);
            command.Parameters.Add("@Status", SqlDbType.NVarChar, 20).Value = Db(request.Status);
            command.Parameters.Add("@Remarks", SqlDbType.NVarChar, 500).Value = Db(request.Remarks);
            command.Parameters.Add("@Username", SqlDbType.NVarChar, 100).Value = Db(request.Username);

            await connection.OpenAsync(cancellationToken);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // As with the master save, a procedure that returns no row makes the method throw
            // InvalidOperationException.
            if (!await reader.ReadAsync(cancellationToken))
                throw new InvalidOperationException("Staff termly save did not return a record.");

            return MapStaffTermly(reader);
        }

        /// <summary>
        /// Asks the procedure to copy termly records from one academic year and term to another,
        /// and returns the copied count read from the scalar result.
        /// </summary>
        public async Task<int> CopyStaffTermlyAsync(CopyStaffTermlyDto request, CancellationToken cancellationToken = default)
        {
            await using var connection = new SqlConnection(_connectionString);
            await using var command = new SqlCommand("dbo.sft_CopyStaffTermly", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.Add("@FromAcademicYear", SqlDbType.NVarChar, 20).Value = Db(request.FromAcademicYear);
            command.Parameters.Add("@FromTerm", SqlDbType.NVarChar, 30).Value = Db(request.FromTerm);
            command.Parameters.Add("@ToAcademicYear", SqlDbType.NVarChar, 20).Value = Db(request.ToAcademicYear);
            command.Parameters.Add("@ToTerm", SqlDbType.NVarChar, 30).Value = Db(request.ToTerm);
            // A null StaffId is sent as SQL NULL. What the procedure does with NULL here, compared
            // with a single id, is decided on the server.
            command.Parameters.Add("@StaffId", SqlDbType.Int).Value = Db(request.StaffId);
            // CopyAllocations is a plain bool, so it is always sent as bit 0 or 1.
            command.Parameters.Add("@CopyAllocations", SqlDbType.Bit).Value = request.CopyAllocations;
            command.Parameters.Add("@Username", SqlDbType.NVarChar, 100).Value = Db(request.Username);

            await connection.OpenAsync(cancellationToken);
            // ExecuteScalarAsync returns the first column of the first row of the first result
            // set, null when there is no row, and DBNull.Value when that cell is NULL.
            var result = await command.ExecuteScalarAsync(cancellationToken);
            // Convert.ToInt32 accepts other numeric column types: a bigint 12 becomes 12, while a
            // value outside the int range throws OverflowException.
            return result == null || result == DBNull.Value ? 0 : Convert.ToInt32(result);
        }

        /// <summary>
        /// All eleven filters are optional and each is passed through Db, so null and blank strings
        /// reach the procedure as NULL.
        /// </summary>
        public async Task<IReadOnlyList<StaffAllocationDto>> LoadStaffAllocationsAsync(
            string? academicYear,
            string? term,
            int? staffId,
            int? staffTermlyId,
            string? className,
            string? stream,
            string? category,
            string? section,
            string? subjectCode,
            bool? timetabledOnly,
            string? status,
            CancellationToken cancellationToken = default)
        {
            var result = new List<StaffAllocationDto>();
            await using var connection = new SqlConnection(_connectionString);
            await using var command = new SqlCommand("dbo.sft_LoadStaffAllocation", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.Add("@AcademicYear", SqlDbType.NVarChar, 20).Value = Db(academicYear);
            command.Parameters.Add("@Term", SqlDbType.NVarChar, 30).Value = Db(term);
            command.Parameters.Add("@StaffId", SqlDbType.Int).Value = Db(staffId);
            command.Parameters.Add("@StaffTermlyId", SqlDbType.Int).Value = Db(staffTermlyId);
            command.Parameters.Add("@ClassName", SqlDbType.NVarChar, 100).Value = Db(className);
            command.Parameters.Add("@Stream", SqlDbType.NVarChar, 100).Value = Db(stream);
            command.Parameters.Add("@Category", SqlDbType.NVarChar, 100).Value = Db(category);
            command.Parameters.Add("@Section", SqlDbType.NVarChar, 100).Value = Db(section);
            command.Parameters.Add("@SubjectCode", SqlDbType.NVarChar, 50).Value = Db(subjectCode);
            // Db only replaces null and blank strings, so null sends NULL, false sends bit 0 and
            // true sends bit 1. The procedure sees three different values.
            command.Parameters.Add("@TimetabledOnly", SqlDbType.Bit).Value = Db(timetabledOnly);
            command.Parameters.Add("@Status", SqlDbType.NVarChar, 20).Value = Db(status);

            await connection.OpenAsync(cancellationToken);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // Rows are mapped one at a time by MapStaffAllocation while the reader sits on each,
            // until ReadAsync reports the end.
            while (await reader.ReadAsync(cancellationToken))
                result.Add(MapStaffAllocation(reader));

            return result;
        }

        /// <summary>
        /// Upserts one allocation and returns the saved row as the procedure selects it, mapped by
        /// MapStaffAllocation.
        /// </summary>
        public async Task<StaffAllocationDto> SaveStaffAllocationAsync(StaffAllocationSaveDto request, CancellationToken cancellationToken = default)
        {
            await using var connection = new SqlConnection(_connectionString);
            await using var command = new SqlCommand("dbo.sft_UpsertStaffAllocation", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.Add("@StaffAllocationId", SqlDbType.Int).Value = Db(request.StaffAllocationId);
            // StaffTermlyId is a plain int and is sent as given, without Db. Only
            // StaffAllocationId may be NULL.
            command.Parameters.Add("@StaffTermlyId", SqlDbType.Int).Value = request.StaffTermlyId;
            command.Parameters.Add("@AllocationType", SqlDbType.NVarChar, 30).Value = Db(request.AllocationType);
            command.Parameters.Add("@IsOptional", SqlDbType.Bit).Value = request.IsOptional;
            command.Parameters.Add("@OptionGroup", SqlDbType.NVarChar, 100).Value = Db(request.OptionGroup);
            command.Parameters.Add("@SubjectCode", SqlDbType.NVarChar, 50).Value = Db(request.SubjectCode);
            command.Parameters.Add("@ClassName", SqlDbType.NVarChar, 100).Value = Db(request.ClassName);
            command.Parameters.Add("@Stream", SqlDbType.NVarChar, 100).Value = Db(request.Stream);
            command.Parameters.Add("@Category", SqlDbType.NVarChar, 100).Value = Db(request.Category);
            command.Parameters.Add("@Section", SqlDbType.NVarChar, 100).Value = Db(request.Section);
            command.Parameters.Add("@IsSubjectTeacher", SqlDbType.Bit).Value = request.IsSubjectTeacher;
            command.Parameters.Add("@IsClassTeacher", SqlDbType.Bit).Value = request.IsClassTeacher;
            command.Parameters.Add("@IsPrimaryAllocation", SqlDbType.Bit).Value = request.IsPrimaryAllocation;
            command.Parameters.Add("@IsTimetabled", SqlDbType.Bit).Value = request.IsTimetabled;
            command.Parameters.Add("@PeriodsPerWeek", SqlDbType.Int).Value = Db(request.PeriodsPerWeek);
            command.Parameters.Add("@MinimumPeriodsPerWeek", SqlDbType.Int).Value = Db(request.MinimumPeriodsPerWeek);
            command.Parameters.Add("@MaximumPeriodsPerWeek", SqlDbType.Int).Value = Db(request.MaximumPeriodsPerWeek);
            command.Parameters.Add("@MaximumPeriodsPerDay", SqlDbType.Int).Value = Db(request.MaximumPeriodsPerDay);
            command.Parameters.Add("@AllowDoublePeriods", SqlDbType.Bit).Value = request.AllowDoublePeriods;
            command.Parameters.Add("@PreferredDoublePeriods", SqlDbType.Int).Value = Db(request.PreferredDoublePeriods);
            // Priority is a plain int sent as given. When a returned row has NULL Priority,
            // MapStaffAllocation reads it as 100.
            command.Parameters.Add("@Priority", SqlDbType.Int).Value = request.Priority;
            command.Parameters.Add("@EffectiveFrom", SqlDbType.Date).Value = Db(request.EffectiveFrom);
            command.Parameters.Add("@EffectiveTo", SqlDbType.Date).Value = Db(request.EffectiveTo);
            command.Parameters.Add("@Status", SqlDbType.NVarChar, 20).Value = Db(request.Status);
            command.Parameters.Add("@Remarks", SqlDbType.NVarChar, 500).Value = Db(request.Remarks);
            command.Parameters.Add("@Username", SqlDbType.NVarChar, 100).Value = Db(request.Username);

            await connection.OpenAsync(cancellationToken);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // A procedure that returns no row makes the method throw InvalidOperationException
            // rather than return a partly filled DTO.
            if (!await reader.ReadAsync(cancellationToken))
                throw new InvalidOperationException("Staff allocation save did not return a record.");

            return MapStaffAllocation(reader);
        }

        /// <summary>
        /// Sends only the id, the new status and the username. A blank status or username string is
        /// sent as NULL.
        /// </summary>
        public async Task<bool> SetStaffAllocationStatusAsync(int staffAllocationId, string status, string? username, CancellationToken cancellationToken = default)
        {
            await using var connection = new SqlConnection(_connectionString);
            await using var command = new SqlCommand("dbo.sft_SetStaffAllocationStatus", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.Add("@StaffAllocationId", SqlDbType.Int).Value = staffAllocationId;
            command.Parameters.Add("@Status", SqlDbType.NVarChar, 20).Value = Db(status);
            command.Parameters.Add("@Username", SqlDbType.NVarChar, 100).Value = Db(username);

            await connection.OpenAsync(cancellationToken);
            // Success is read from the affected-row count, exactly as in
            // SetStaffMasterStatusAsync, so a count of 0 or -1 gives false.
            return await command.ExecuteNonQueryAsync(cancellationToken) > 0;
        }


        public async Task<bool> SetAllocationStatusAsync(int staffAllocationId, string status, string? username)
        {
            await using var connection = new SqlConnection(_connectionString);
            await using var command = new SqlCommand("dbo.sft_SetStaffAllocationStatus", connection)
            {
                CommandType = CommandType.StoredProcedure
            };

            command.Parameters.AddWithValue("@StaffAllocationId", staffAllocationId);
            command.Parameters.AddWithValue("@Status", status);
            command.Parameters.AddWithValue("@Username", username ?? (object)DBNull.Value);

            await connection.OpenAsync();

            var result = await command.ExecuteScalarAsync();
            return result != null && result != DBNull.Value && Convert.ToInt32(result) == 1;
        }
        /// <summary>
        /// Matches a staff number and telephone through a procedure and reads its first row
        /// straight from the reader, without the name-based helpers used elsewhere in the class.
        /// </summary>
        public async Task<StaffPortalVerifiedDto?> VerifyStaffPortalIdentityAsync(string staffNumber, string telephone, CancellationToken cancellationToken = default)
        {
            await using var connection = new SqlConnection(_connectionString);
            await using var command = new SqlCommand("dbo.sft_PortalSignupValidate", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            // These two values skip Db, so a blank string is sent as an empty string rather than
            // NULL.
            command.Parameters.Add("@StaffNumber", SqlDbType.NVarChar, 50).Value = staffNumber;
            command.Parameters.Add("@Telephone", SqlDbType.NVarChar, 50).Value = telephone;

            await connection.OpenAsync(cancellationToken);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            if (!await reader.ReadAsync(cancellationToken))
                return null;

            // GetOrdinal throws IndexOutOfRangeException when a column is absent, so this result
            // must have all six columns. StaffId, StaffNumber and StaffName are read with typed
            // getters, which throw on NULL and need exact column types, while the last three
            // columns become null when NULL.
            return new StaffPortalVerifiedDto
            {
                StaffId = reader.GetInt32(reader.GetOrdinal("StaffId")),
                StaffNumber = reader.GetString(reader.GetOrdinal("StaffNumber")),
                StaffName = reader.GetString(reader.GetOrdinal("StaffName")),
                PhoneNumber = reader.IsDBNull(reader.GetOrdinal("PhoneNumber")) ? null : reader.GetString(reader.GetOrdinal("PhoneNumber")),
                PhotoPath = reader.IsDBNull(reader.GetOrdinal("PhotoPath")) ? null : reader.GetString(reader.GetOrdinal("PhotoPath")),
                Status = reader.IsDBNull(reader.GetOrdinal("Status")) ? null : reader.GetString(reader.GetOrdinal("Status"))
            };
        }

        /// <summary>
        /// Turns a C# value into what SqlParameter.Value should hold. null becomes DBNull.Value, a
        /// whitespace-only string becomes DBNull.Value, and anything else is returned unchanged.
        /// </summary>
        private static object Db(object? value)
        {
            if (value == null) return DBNull.Value;
            // "" and "   " both become NULL, but " A " is sent with its spaces, because strings
            // are checked and never trimmed. Non-string values, false and 0 included, are never
            // replaced.
            if (value is string s && string.IsNullOrWhiteSpace(s)) return DBNull.Value;
            return value;
        }

        /// <summary>
        /// Maps the current row to a StaffMasterDto. Missing or NULL columns fall back to defaults:
        /// empty StaffNumber, FirstName and LastName, "ACTIVE" for Status, and DateTime.MinValue
        /// for CreatedDate. When the FullName column is missing or NULL, it is built from first,
        /// other and last names by BuildName, so FullName is never null.
        /// </summary>
        private static StaffMasterDto MapStaffMaster(SqlDataReader reader)
        {
            var item = new StaffMasterDto
            {
                StaffId = GetInt32(reader, "StaffId"),
                StaffNumber = GetString(reader, "StaffNumber") ?? string.Empty,
                Title = GetString(reader, "Title"),
                FirstName = GetString(reader, "FirstName") ?? string.Empty,
                LastName = GetString(reader, "LastName") ?? string.Empty,
                OtherName = GetString(reader, "OtherName"),
                FullName = GetString(reader, "FullName") ?? BuildName(GetString(reader, "FirstName"), GetString(reader, "OtherName"), GetString(reader, "LastName")),
                Gender = GetString(reader, "Gender"),
                DateOfBirth = GetDateTime(reader, "DateOfBirth"),
                Nationality = GetString(reader, "Nationality"),
                NIN = GetString(reader, "NIN"),
                NationalId = GetString(reader, "NationalId"),
                PhoneNumber = GetString(reader, "PhoneNumber"),
                AlternativePhone = GetString(reader, "AlternativePhone"),
                EmailAddress = GetString(reader, "EmailAddress"),
                PhysicalAddress = GetString(reader, "PhysicalAddress"),
                District = GetString(reader, "District"),
                MaritalStatus = GetString(reader, "MaritalStatus"),
                DateJoined = GetDateTime(reader, "DateJoined"),
                PhotoPath = GetString(reader, "PhotoPath"),
                EmergencyContactName = GetString(reader, "EmergencyContactName"),
                EmergencyContactPhone = GetString(reader, "EmergencyContactPhone"),
                EmergencyContactRelationship = GetString(reader, "EmergencyContactRelationship"),
                BankName = GetString(reader, "BankName"),
                BankBranch = GetString(reader, "BankBranch"),
                BankAccountName = GetString(reader, "BankAccountName"),
                BankAccountNumber = GetString(reader, "BankAccountNumber"),
                TIN = GetString(reader, "TIN"),
                NSSFNumber = GetString(reader, "NSSFNumber"),
                HighestQualification = GetString(reader, "HighestQualification"),
                Profession = GetString(reader, "Profession"),
                Status = GetString(reader, "Status") ?? "ACTIVE",
                ExitDate = GetDateTime(reader, "ExitDate"),
                ExitReason = GetString(reader, "ExitReason"),
                CreatedDate = GetDateTime(reader, "CreatedDate") ?? DateTime.MinValue,
                ModifiedDate = GetDateTime(reader, "ModifiedDate"),
                CreatedBy = GetString(reader, "CreatedBy"),
                ModifiedBy = GetString(reader, "ModifiedBy")
            };
            return item;
        }

        /// <summary>
        /// Maps the current row to a StaffTermlyDto. StaffName is taken from a StaffName column,
        /// then a FullName column, then an empty string, so it works whichever of the two names the
        /// procedure uses. Status defaults to "ACTIVE" and CreatedDate to DateTime.MinValue.
        /// </summary>
        private static StaffTermlyDto MapStaffTermly(SqlDataReader reader)
        {
            return new StaffTermlyDto
            {
                StaffTermlyId = GetInt32(reader, "StaffTermlyId"),
                StaffId = GetInt32(reader, "StaffId"),
                StaffNumber = GetString(reader, "StaffNumber") ?? string.Empty,
                StaffName = GetString(reader, "StaffName") ?? GetString(reader, "FullName") ?? string.Empty,
                AcademicYear = GetString(reader, "AcademicYear") ?? string.Empty,
                Term = GetString(reader, "Term") ?? string.Empty,
                DepartmentId = GetNullableInt32(reader, "DepartmentId"),
                DepartmentCode = GetString(reader, "DepartmentCode"),
                DepartmentName = GetString(reader, "DepartmentName"),
                PositionId = GetNullableInt32(reader, "PositionId"),
                PositionCode = GetString(reader, "PositionCode"),
                PositionName = GetString(reader, "PositionName"),
                StaffCategory = GetString(reader, "StaffCategory"),
                EmploymentType = GetString(reader, "EmploymentType"),
                IsTeachingStaff = GetBoolean(reader, "IsTeachingStaff"),
                IsManagement = GetBoolean(reader, "IsManagement"),
                ExpectedPeriodsPerWeek = GetNullableInt32(reader, "ExpectedPeriodsPerWeek"),
                MaximumPeriodsPerDay = GetNullableInt32(reader, "MaximumPeriodsPerDay"),
                AllowDoublePeriods = GetBoolean(reader, "AllowDoublePeriods"),
                ContractStartDate = GetDateTime(reader, "ContractStartDate"),
                ContractEndDate = GetDateTime(reader, "ContractEndDate"),
                DateStartedTerm = GetDateTime(reader, "DateStartedTerm"),
                DateEndedTerm = GetDateTime(reader, "DateEndedTerm"),
                Status = GetString(reader, "Status") ?? "ACTIVE",
                Remarks = GetString(reader, "Remarks"),
                CreatedDate = GetDateTime(reader, "CreatedDate") ?? DateTime.MinValue,
                ModifiedDate = GetDateTime(reader, "ModifiedDate"),
                CreatedBy = GetString(reader, "CreatedBy"),
                ModifiedBy = GetString(reader, "ModifiedBy")
            };
        }

        /// <summary>
        /// Maps the current row to a StaffAllocationDto. StaffName falls back from StaffName to
        /// TeacherName to an empty string, AllocationType defaults to "SUBJECT", Priority to 100,
        /// Status to "ACTIVE" and CreatedDate to DateTime.MinValue. Absent bit columns read as
        /// false.
        /// </summary>
        private static StaffAllocationDto MapStaffAllocation(SqlDataReader reader)
        {
            return new StaffAllocationDto
            {
                StaffAllocationId = GetInt32(reader, "StaffAllocationId"),
                StaffTermlyId = GetInt32(reader, "StaffTermlyId"),
                StaffId = GetInt32(reader, "StaffId"),
                StaffNumber = GetString(reader, "StaffNumber") ?? string.Empty,
                StaffName = GetString(reader, "StaffName") ?? GetString(reader, "TeacherName") ?? string.Empty,
                AcademicYear = GetString(reader, "AcademicYear") ?? string.Empty,
                Term = GetString(reader, "Term") ?? string.Empty,
                AllocationType = GetString(reader, "AllocationType") ?? "SUBJECT",
                IsOptional = GetBoolean(reader, "IsOptional"),
                OptionGroup = GetString(reader, "OptionGroup"),
                SubjectCode = GetString(reader, "SubjectCode"),
                ClassName = GetString(reader, "ClassName"),
                Stream = GetString(reader, "Stream"),
                Category = GetString(reader, "Category"),
                Section = GetString(reader, "Section"),
                IsSubjectTeacher = GetBoolean(reader, "IsSubjectTeacher"),
                IsClassTeacher = GetBoolean(reader, "IsClassTeacher"),
                IsPrimaryAllocation = GetBoolean(reader, "IsPrimaryAllocation"),
                IsTimetabled = GetBoolean(reader, "IsTimetabled"),
                PeriodsPerWeek = GetNullableInt32(reader, "PeriodsPerWeek"),
                MinimumPeriodsPerWeek = GetNullableInt32(reader, "MinimumPeriodsPerWeek"),
                MaximumPeriodsPerWeek = GetNullableInt32(reader, "MaximumPeriodsPerWeek"),
                MaximumPeriodsPerDay = GetNullableInt32(reader, "MaximumPeriodsPerDay"),
                AllowDoublePeriods = GetBoolean(reader, "AllowDoublePeriods"),
                PreferredDoublePeriods = GetNullableInt32(reader, "PreferredDoublePeriods"),
                Priority = GetNullableInt32(reader, "Priority") ?? 100,
                EffectiveFrom = GetDateTime(reader, "EffectiveFrom"),
                EffectiveTo = GetDateTime(reader, "EffectiveTo"),
                Status = GetString(reader, "Status") ?? "ACTIVE",
                Remarks = GetString(reader, "Remarks"),
                CreatedDate = GetDateTime(reader, "CreatedDate") ?? DateTime.MinValue,
                ModifiedDate = GetDateTime(reader, "ModifiedDate"),
                CreatedBy = GetString(reader, "CreatedBy"),
                ModifiedBy = GetString(reader, "ModifiedBy")
            };
        }

        /// <summary>
        /// Returns 0 both when the column is absent and when it is NULL, so callers cannot tell
        /// either case from a stored 0. GetNullableInt32 keeps that difference.
        /// </summary>
        private static int GetInt32(SqlDataReader reader, string name)
        {
            var ordinal = TryGetOrdinal(reader, name);
            if (ordinal < 0 || reader.IsDBNull(ordinal)) return 0;
            // Convert.ToInt32 also accepts smallint, bigint and decimal values. Decimals round to
            // the nearest even integer, so 2.5 gives 2 and 3.5 gives 4.
            return Convert.ToInt32(reader.GetValue(ordinal));
        }

        /// <summary>
        /// Same lookup as GetInt32, but an absent or NULL column gives null instead of 0.
        /// </summary>
        private static int? GetNullableInt32(SqlDataReader reader, string name)
        {
            var ordinal = TryGetOrdinal(reader, name);
            if (ordinal < 0 || reader.IsDBNull(ordinal)) return null;
            return Convert.ToInt32(reader.GetValue(ordinal));
        }

        /// <summary>
        /// Convert.ToString turns non-string values, such as a numeric column, into text using the
        /// current culture. An absent or NULL column gives null.
        /// </summary>
        private static string? GetString(SqlDataReader reader, string name)
        {
            var ordinal = TryGetOrdinal(reader, name);
            if (ordinal < 0 || reader.IsDBNull(ordinal)) return null;
            return Convert.ToString(reader.GetValue(ordinal));
        }

        /// <summary>
        /// A SQL date column comes back as a DateTime at midnight. An absent or NULL column gives
        /// null, which the mappers either keep or replace with DateTime.MinValue.
        /// </summary>
        private static DateTime? GetDateTime(SqlDataReader reader, string name)
        {
            var ordinal = TryGetOrdinal(reader, name);
            if (ordinal < 0 || reader.IsDBNull(ordinal)) return null;
            return Convert.ToDateTime(reader.GetValue(ordinal));
        }

        /// <summary>
        /// A bit column maps directly. A numeric column maps to true for any non-zero value, so
        /// tinyint 2 gives true. An absent or NULL column gives false.
        /// </summary>
        private static bool GetBoolean(SqlDataReader reader, string name)
        {
            var ordinal = TryGetOrdinal(reader, name);
            if (ordinal < 0 || reader.IsDBNull(ordinal)) return false;
            return Convert.ToBoolean(reader.GetValue(ordinal));
        }

        /// <summary>
        /// Scans the column names one by one with a case-insensitive match, so "staffid" finds
        /// "StaffId". The first matching column wins when names repeat, and -1 comes back when no
        /// column matches. Unlike reader.GetOrdinal, it never throws, which lets the mappers accept
        /// result sets that leave columns out. Each call walks the columns from the start, so a row
        /// costs about the number of mapped fields times the column count in comparisons.
        /// </summary>
        private static int TryGetOrdinal(SqlDataReader reader, string name)
        {
            for (var i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Joins the non-blank parts with single spaces. "Ann", "  " and "Lee" give "Ann Lee", and
        /// three blank parts give an empty string, never null.
        /// </summary>
        private static string BuildName(string? firstName, string? otherName, string? lastName)
        {
            return string.Join(" ", new[] { firstName, otherName, lastName }.Where(x => !string.IsNullOrWhiteSpace(x)));
        }
    }
}

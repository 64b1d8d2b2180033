/*
 * Wraps a set of SQL Server stored procedures behind async methods for a staff portal: it checks a
 * staff number against a telephone, looks up and creates signup accounts, reads login and session
 * data, changes account status and saves lesson attendance. Each method builds its own
 * SqlConnection from the connection string of the injected Entity Framework context, runs one
 * stored procedure, and maps result columns by name into a DTO, so no connection, command or
 * reader is shared between calls. Single-row lookups return null when the procedure yields no row.
 * Attendance saving is the one multi-call path: it runs one call per record inside a single
 * transaction, so either all rows commit or none do.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Staff;

namespace LanvoVik.Repositories.Staff
{
    public sealed class StaffPortalRepository : IStaffPortalRepository
    {
        private readonly string _connectionString;
        /// <summary>
        /// Used here only to read the database connection string; no entity queries or change
        /// tracking go through it.
        /// </summary>
        private readonly SchoolDbContext _context;

        public StaffPortalRepository(SchoolDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns an unopened connection that the caller owns: every caller disposes it with await
        /// using and must call OpenAsync itself. A null, empty or whitespace connection string
        /// fails here with InvalidOperationException before any SQL work starts.
        /// </summary>
        private SqlConnection CreateConnection()
        {
            var connectionString = _context.Database.GetConnectionString();
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new InvalidOperationException("Database connection string is not configured.");
            }

            return new SqlConnection(connectionString);
        }

        /// <summary>
        /// Sends both values as NVarChar(50) and maps only the first row returned. PhoneNumber and
        /// PhotoPath are checked with IsDBNull and become null. StaffId, StaffNumber, StaffName and
        /// Status are read directly, so a NULL in any of them makes the Get call throw
        /// SqlNullValueException instead of returning a DTO.
        /// </summary>
        public async Task<StaffPortalVerifiedDto?> VerifyStaffAsync(string staffNumber, string telephone, CancellationToken ct = default)
        {
            await using var connection = CreateConnection();
            await using var command = new SqlCommand("dbo.sft_PortalSignupValidate", connection)
            {
                CommandType = CommandType.StoredProcedure
            };

            command.Parameters.Add("@StaffNumber", SqlDbType.NVarChar, 50).Value = staffNumber;
            command.Parameters.Add("@Telephone", SqlDbType.NVarChar, 50).Value = telephone;

            await connection.OpenAsync(ct);
            await using var reader = await command.ExecuteReaderAsync(ct);
            // No row means the staff number and telephone matched nothing, reported as null rather
            // than as an exception.
            if (!await reader.ReadAsync(ct)) return null;

            return new StaffPortalVerifiedDto
            {
                StaffId = reader.GetInt32(reader.GetOrdinal("StaffId")),
                StaffNumber = reader.GetString(reader.GetOrdinal("StaffNumber")),
                StaffName = reader.GetString(reader.GetOrdinal("StaffName")),
                PhoneNumber = reader.IsDBNull(reader.GetOrdinal("PhoneNumber")) ? null : reader.GetString(reader.GetOrdinal("PhoneNumber")),
                PhotoPath = reader.IsDBNull(reader.GetOrdinal("PhotoPath")) ? null : reader.GetString(reader.GetOrdinal("PhotoPath")),
                Status = reader.GetString(reader.GetOrdinal("Status"))
            };
        }

        /// <summary>
        /// Passes both the staff id and the username to the procedure and maps the first row only.
        /// ExpiresAt is read with GetDateTime, so the procedure must return a non-NULL expiry for
        /// any row it yields.
        /// </summary>
        public async Task<StaffPortalAccountDto?> GetAccountByStaffOrUsernameAsync(int staffId, string username, CancellationToken ct = default)
        {
            await using var connection = CreateConnection();
            await using var command = new SqlCommand("dbo.sft_PortalGetAccountForSignup", connection)
            {
                CommandType = CommandType.StoredProcedure
            };

            command.Parameters.Add("@StaffId", SqlDbType.Int).Value = staffId;
            command.Parameters.Add("@Username", SqlDbType.NVarChar, 100).Value = username;

            await connection.OpenAsync(ct);
            await using var reader = await command.ExecuteReaderAsync(ct);
            if (!await reader.ReadAsync(ct)) return null;

            return new StaffPortalAccountDto
            {
                AccountId = reader.GetInt32(reader.GetOrdinal("AccountId")),
                StaffId = reader.GetInt32(reader.GetOrdinal("StaffId")),
                Username = reader.GetString(reader.GetOrdinal("Username")),
                Status = reader.GetString(reader.GetOrdinal("Status")),
                ExpiresAt = reader.GetDateTime(reader.GetOrdinal("ExpiresAt"))
            };
        }

        /// <summary>
        /// The hash and salt arrive already computed and are stored as given; no hashing happens in
        /// this method.
        /// </summary>
        public async Task<int> CreateSignupAsync(StaffPortalSignupCreateDto request, CancellationToken ct = default)
        {
            await using var connection = CreateConnection();
            await using var command = new SqlCommand("dbo.sft_PortalCreateSignup", connection)
            {
                CommandType = CommandType.StoredProcedure
            };

            command.Parameters.Add("@StaffId", SqlDbType.Int).Value = request.StaffId;
            command.Parameters.Add("@Username", SqlDbType.NVarChar, 100).Value = request.Username;
            command.Parameters.Add("@PasswordHash", SqlDbType.NVarChar, 500).Value = request.PasswordHash;
            command.Parameters.Add("@PasswordSalt", SqlDbType.NVarChar, 500).Value = request.PasswordSalt;
            command.Parameters.Add("@ExpiresAt", SqlDbType.DateTime2).Value = request.ExpiresAt;

            await connection.OpenAsync(ct);
            // ExecuteScalarAsync returns the first column of the first row. If the procedure
            // returns no row, result is null and Convert.ToInt32 gives 0; if it returns a NULL
            // value, Convert.ToInt32 throws InvalidCastException.
            var result = await command.ExecuteScalarAsync(ct);
            return Convert.ToInt32(result);
        }

        /// <summary>
        /// Returns the stored hash and salt so the caller can verify a password; every mapped
        /// column is read without a NULL check, so all must be non-NULL in the returned row.
        /// </summary>
        public async Task<StaffPortalLoginAccountDto?> GetLoginAccountAsync(string username, CancellationToken ct = default)
        {
            await using var connection = CreateConnection();
            await using var command = new SqlCommand("dbo.sft_PortalGetLoginAccount", connection)
            {
                CommandType = CommandType.StoredProcedure
            };

            command.Parameters.Add("@Username", SqlDbType.NVarChar, 100).Value = username;

            await connection.OpenAsync(ct);
            await using var reader = await command.ExecuteReaderAsync(ct);
            if (!await reader.ReadAsync(ct)) return null;

            return new StaffPortalLoginAccountDto
            {
                AccountId = reader.GetInt32(reader.GetOrdinal("AccountId")),
                StaffId = reader.GetInt32(reader.GetOrdinal("StaffId")),
                Username = reader.GetString(reader.GetOrdinal("Username")),
                PasswordHash = reader.GetString(reader.GetOrdinal("PasswordHash")),
                PasswordSalt = reader.GetString(reader.GetOrdinal("PasswordSalt")),
                Status = reader.GetString(reader.GetOrdinal("Status")),
                ExpiresAt = reader.GetDateTime(reader.GetOrdinal("ExpiresAt"))
            };
        }

        /// <summary>
        /// Maps one row into the session DTO. StaffTermlyId uses the same IsDBNull pattern as the
        /// string columns, giving a null int? instead of throwing when the column is NULL.
        /// </summary>
        public async Task<StaffPortalSessionDto?> GetSessionAsync(int staffId, CancellationToken ct = default)
        {
            await using var connection = CreateConnection();
            await using var command = new SqlCommand("dbo.sft_PortalGetSession", connection)
            {
                CommandType = CommandType.StoredProcedure
            };

            command.Parameters.Add("@StaffId", SqlDbType.Int).Value = staffId;

            await connection.OpenAsync(ct);
            await using var reader = await command.ExecuteReaderAsync(ct);
            if (!await reader.ReadAsync(ct)) return null;

            return new StaffPortalSessionDto
            {
                StaffId = reader.GetInt32(reader.GetOrdinal("StaffId")),
                StaffTermlyId = reader.IsDBNull(reader.GetOrdinal("StaffTermlyId")) ? null : reader.GetInt32(reader.GetOrdinal("StaffTermlyId")),
                StaffNumber = reader.GetString(reader.GetOrdinal("StaffNumber")),
                StaffName = reader.GetString(reader.GetOrdinal("StaffName")),
                PhoneNumber = reader.IsDBNull(reader.GetOrdinal("PhoneNumber")) ? null : reader.GetString(reader.GetOrdinal("PhoneNumber")),
                PhotoPath = reader.IsDBNull(reader.GetOrdinal("PhotoPath")) ? null : reader.GetString(reader.GetOrdinal("PhotoPath")),
                DepartmentName = reader.IsDBNull(reader.GetOrdinal("DepartmentName")) ? null : reader.GetString(reader.GetOrdinal("DepartmentName")),
                PositionName = reader.IsDBNull(reader.GetOrdinal("PositionName")) ? null : reader.GetString(reader.GetOrdinal("PositionName")),
                StaffCategory = reader.IsDBNull(reader.GetOrdinal("StaffCategory")) ? null : reader.GetString(reader.GetOrdinal("StaffCategory")),
                AcademicYear = reader.IsDBNull(reader.GetOrdinal("AcademicYear")) ? null : reader.GetString(reader.GetOrdinal("AcademicYear")),
                Term = reader.IsDBNull(reader.GetOrdinal("Term")) ? null : reader.GetString(reader.GetOrdinal("Term"))
            };
        }

        /// <summary>
        /// The command returns no rows; ExecuteNonQueryAsync's affected-row count is discarded, so
        /// the caller gets no sign of whether the account id matched anything.
        /// </summary>
        public async Task UpdateLoginStateAsync(int accountId, string? status, bool touchLogin, CancellationToken ct = default)
        {
            await using var connection = CreateConnection();
            await using var command = new SqlCommand("dbo.sft_PortalUpdateLoginState", connection)
            {
                CommandType = CommandType.StoredProcedure
            };

            command.Parameters.Add("@AccountId", SqlDbType.Int).Value = accountId;
            // The cast to object? is needed because DBNull and string have no common type in a
            // conditional. A null, empty or whitespace status is sent as NULL rather than as a
            // blank string.
            command.Parameters.Add("@Status", SqlDbType.NVarChar, 30).Value = (object?)(string.IsNullOrWhiteSpace(status) ? DBNull.Value : status);
            command.Parameters.Add("@TouchLogin", SqlDbType.Bit).Value = touchLogin;

            await connection.OpenAsync(ct);
            await command.ExecuteNonQueryAsync(ct);
        }

        /// <summary>
        /// Opens the connection before building the command; both orders work, since only execution
        /// needs an open connection.
        /// </summary>
        public async Task<List<StaffPortalPendingSignupDto>> GetPendingSignupsAsync(CancellationToken ct = default)
        {
            var items = new List<StaffPortalPendingSignupDto>();
            await using var connection = CreateConnection();
            await connection.OpenAsync(ct);
            
            await using var command = new SqlCommand("dbo.sft_PortalGetPendingSignups", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            
            await using var reader = await command.ExecuteReaderAsync(ct);
            // Every row is collected; when the procedure returns none, an empty list is returned,
            // never null.
            while (await reader.ReadAsync(ct))
            {
                items.Add(new StaffPortalPendingSignupDto
                {
                    AccountId = reader.GetInt32(reader.GetOrdinal("AccountId")),
                    StaffId = reader.GetInt32(reader.GetOrdinal("StaffId")),
                    StaffNumber = reader["StaffNumber"]?.ToString() ?? string.Empty,
                    StaffName = reader["StaffName"]?.ToString() ?? string.Empty,
                    PhoneNumber = reader["PhoneNumber"] as string,
                    PhotoPath = reader["PhotoPath"] as string,
                    Username = reader["Username"]?.ToString() ?? string.Empty,
                    Status = reader["Status"]?.ToString() ?? string.Empty,
                    ExpiresAt = reader.GetDateTime(reader.GetOrdinal("ExpiresAt")),
                    RequestedDate = reader.GetDateTime(reader.GetOrdinal("RequestedDate"))
                });
            }

            return items;
        }

        /// <summary>
        /// AddWithValue infers each parameter's SQL type and length from the .NET value, unlike the
        /// explicit types used elsewhere. A null username is sent as DBNull.
        /// </summary>
        public async Task SetSignupStatusAsync(int accountId, string status, string? username, CancellationToken ct = default)
        {
            await using var connection = CreateConnection();
            await connection.OpenAsync(ct);
            
            await using var command = new SqlCommand("dbo.sft_PortalSetSignupStatus", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            
            command.Parameters.AddWithValue("@AccountId", accountId);
            command.Parameters.AddWithValue("@Status", status);
            command.Parameters.AddWithValue("@Username", (object?)username ?? DBNull.Value);

            await command.ExecuteNonQueryAsync(ct);
        }

        /// <summary>
        /// Saves one attendance row per record, repeating the lesson-level values on every call. An
        /// empty records list commits an empty transaction and returns 0.
        /// </summary>
        public async Task<int> SaveLessonAttendanceAsync(
            int staffAllocationId,
            int staffTermlyId,
            string academicYear,
            string term,
            string subjectCode,
            string className,
            string? stream,
            string? category,
            string? section,
            DateTime lessonDate,
            int? periodId,
            string? username,
            IReadOnlyList<StaffLessonAttendanceRecordDto> records,
            CancellationToken ct = default)
        {
            var saved = 0;
            await using var connection = CreateConnection();
            await connection.OpenAsync(ct);
            // BeginTransactionAsync returns a DbTransaction; the cast to SqlTransaction is
            // required because the SqlCommand constructor takes that type.
            await using var transaction = (SqlTransaction)await connection.BeginTransactionAsync(ct);
            try
            {
                foreach (var row in records)
                {
                    // Each command must carry the transaction: SqlClient throws
                    // InvalidOperationException when a command runs on a connection with a pending
                    // transaction but has none set.
                    await using var command = new SqlCommand("dbo.sft_PortalSaveLessonAttendance", connection, transaction)
                    {
                        CommandType = CommandType.StoredProcedure
                    };

                    command.Parameters.Add("@StaffAllocationId", SqlDbType.Int).Value = staffAllocationId;
                    command.Parameters.Add("@StaffTermlyId", SqlDbType.Int).Value = staffTermlyId;
                    // A missing StudentTermId is sent as NULL so the row can still be identified
                    // by StudentNumber.
                    command.Parameters.Add("@StudentTermId", SqlDbType.Int).Value = row.StudentTermId.HasValue ? row.StudentTermId.Value : DBNull.Value;
                    // StudentNumber is trimmed, so " S123 " is sent as "S123"; a null
                    // StudentNumber throws NullReferenceException here, which the catch turns into
                    // a full rollback.
                    command.Parameters.Add("@StudentNumber", SqlDbType.NVarChar, 50).Value = row.StudentNumber.Trim();
                    command.Parameters.Add("@AcademicYear", SqlDbType.NVarChar, 20).Value = academicYear;
                    command.Parameters.Add("@Term", SqlDbType.NVarChar, 30).Value = term;
                    command.Parameters.Add("@SubjectCode", SqlDbType.NVarChar, 50).Value = subjectCode;
                    command.Parameters.Add("@ClassName", SqlDbType.NVarChar, 100).Value = className;
                    command.Parameters.Add("@Stream", SqlDbType.NVarChar, 100).Value = (object?)(string.IsNullOrWhiteSpace(stream) ? DBNull.Value : stream);
                    command.Parameters.Add("@Category", SqlDbType.NVarChar, 100).Value = (object?)(string.IsNullOrWhiteSpace(category) ? DBNull.Value : category);
                    command.Parameters.Add("@Section", SqlDbType.NVarChar, 100).Value = (object?)(string.IsNullOrWhiteSpace(section) ? DBNull.Value : section);
                    // Only the calendar date is sent: a lessonDate of 14:30 on a given day is
                    // stored as that day.
                    command.Parameters.Add("@LessonDate", SqlDbType.Date).Value = lessonDate.Date;
                    command.Parameters.Add("@PeriodId", SqlDbType.Int).Value = periodId.HasValue ? periodId.Value : DBNull.Value;
                    // A blank status defaults to "PRESENT"; otherwise it is trimmed and
                    // upper-cased, so " absent " becomes "ABSENT".
                    command.Parameters.Add("@Status", SqlDbType.NVarChar, 20).Value = string.IsNullOrWhiteSpace(row.Status) ? "PRESENT" : row.Status.Trim().ToUpperInvariant();
                    // Blank remarks become NULL; non-blank remarks are trimmed before sending.
                    command.Parameters.Add("@Remarks", SqlDbType.NVarChar, 500).Value = (object?)(string.IsNullOrWhiteSpace(row.Remarks) ? DBNull.Value : row.Remarks.Trim());
                    command.Parameters.Add("@Username", SqlDbType.NVarChar, 100).Value = (object?)(string.IsNullOrWhiteSpace(username) ? DBNull.Value : username);

                    await command.ExecuteNonQueryAsync(ct);
                    // Counts executed calls, not rows affected; the value from
                    // ExecuteNonQueryAsync is ignored.
                    saved++;
                }

                // Commit happens only after every record succeeds, so the count returned always
                // equals records.Count.
                await transaction.CommitAsync(ct);
                return saved;
            }
            catch
            {
                // Any failure, including cancellation, undoes all rows saved so far in this call
                // before the exception is rethrown unchanged.
                await transaction.RollbackAsync(ct);
                throw;
            }
        }
    }
}

/*
 * Wraps SQL Server stored procedures for student master records: paged listing, single lookup,
 * single and bulk insert, update and upsert, deletion, term enrolment changes, and a multi-result
 * enrolment dashboard. Each public method opens its own SqlConnection from the connection string
 * captured at construction, binds its parameters turning nulls into DBNull, runs one procedure and
 * maps the returned rows into DTOs. Connection, command and reader are disposed when the method
 * returns. The three bulk methods share one DataTable builder whose rows travel as a single
 * table-valued parameter, so that builder's column order is what all three procedures receive.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Master;

namespace LanvoVik.Repositories.Basic
{
    public class StudentMasterRepositorySP : IStudentMasterRepository
    {
        private readonly SchoolDbContext _context;
        private readonly ILogger<StudentMasterRepositorySP> _logger;
        /// <summary>
        /// Read once from the EF context so that each method can open a raw SqlConnection on its
        /// own; every call gets a fresh connection, so no transaction or session state carries over
        /// between calls.
        /// </summary>
        private readonly string _connectionString;

        public StudentMasterRepositorySP(SchoolDbContext context, ILogger<StudentMasterRepositorySP> logger)
        {
            _context = context;
            _logger = logger;
            // Throws here, at construction, when the context has no connection string, instead of
            // failing later on the first query.
            _connectionString = context.Database.GetConnectionString() 
                ?? throw new InvalidOperationException("Database connection string is not configured.");
        }

        /// <summary>
        /// A null lastStudentId, search or status is sent as DBNull, and pageSize is forwarded
        /// unchanged; the procedure alone decides which rows form the page and in what order.
        /// </summary>
        public async Task<IEnumerable<StudentMasterDTOs>> LoadStudentsFastAsync(
            int? lastStudentId,
            int pageSize,
            string search,
            string status)
        {
            using var conn = new SqlConnection(_connectionString);
            // Raises the command timeout to 60 seconds from the 30-second ADO.NET default for this
            // listing procedure.
            using var cmd = new SqlCommand("asst_LoadStudentMasterFast", conn)
            {
                CommandType = CommandType.StoredProcedure,
                CommandTimeout = 60
            };

            cmd.Parameters.AddWithValue("@LastStudentId", lastStudentId.HasValue ? (object)lastStudentId.Value : DBNull.Value);
            cmd.Parameters.AddWithValue("@PageSize", pageSize);
            cmd.Parameters.AddWithValue("@Search", search ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Status", status ?? (object)DBNull.Value);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            var students = new List<StudentMasterDTOs>();
            // RowNum counts rows within this call only, starting at 1, so it restarts on every
            // page: a second page of three rows is numbered 1, 2, 3 rather than continuing from
            // the previous page.
            int rowNum = 0;

            while (await reader.ReadAsync())
            {
                rowNum++;
                // When a column is NULL, StudentId falls back to 0 and the number and name fields
                // to an empty string. Every other text field and EntryDate stay null, so callers
                // can tell missing optional data from blank required data.
                students.Add(new StudentMasterDTOs
                {
                    RowNum = rowNum,
                    StudentId = reader["StudentId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["StudentId"]),
                    StudentNumber = reader["StudentNumber"] == DBNull.Value ? "" : reader["StudentNumber"].ToString(),
                    FirstName = reader["FirstName"] == DBNull.Value ? "" : reader["FirstName"].ToString(),
                    LastName = reader["LastName"] == DBNull.Value ? "" : reader["LastName"].ToString(),
                    OtherName = reader["OtherName"] == DBNull.Value ? null : reader["OtherName"].ToString(),
                    Gender = reader["Gender"] == DBNull.Value ? null : reader["Gender"].ToString(),
                    DefaultClass = reader["DefaultClass"] == DBNull.Value ? null : reader["DefaultClass"].ToString(),
                    DefaultStream = reader["DefaultStream"] == DBNull.Value ? null : reader["DefaultStream"].ToString(),
                    DefaultSection = reader["DefaultSection"] == DBNull.Value ? null : reader["DefaultSection"].ToString(),
                    DefaultHouse = reader["DefaultHouse"] == DBNull.Value ? null : reader["DefaultHouse"].ToString(),
                    Category = reader["Category"] == DBNull.Value ? null : reader["Category"].ToString(),
                    EntryDate = reader["EntryDate"] == DBNull.Value ? null : Convert.ToDateTime(reader["EntryDate"]),
                    LIN = reader["LIN"] == DBNull.Value ? null : reader["LIN"].ToString(),
                    PaymentCode = reader["PaymentCode"] == DBNull.Value ? null : reader["PaymentCode"].ToString(),
                    Status = reader["Status"] == DBNull.Value ? null : reader["Status"].ToString()
                });
            }

            // Logged at debug level only, and the search and status filters are left out of the
            // message.
            _logger.LogDebug(
                "Loaded {Count} students with LastStudentId={LastStudentId}, PageSize={PageSize}",
                students.Count,
                lastStudentId,
                pageSize);

            return students;
        }

        /// <summary>
        /// Sends the student's fields to the upsert procedure and maps the single row it returns.
        /// EntryDate is not sent, so the EntryDate in the result is whatever the database holds.
        /// </summary>
        public async Task<StudentMasterDTOs> UpsertStudentMasterAsync(StudentCreateDTO dto)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_UpsertStudentMaster", conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            // A blank or whitespace-only StudentNumber is sent as DBNull rather than as text, so "
            // " and null reach the procedure identically.
            cmd.Parameters.AddWithValue("@StudentNumber", string.IsNullOrWhiteSpace(dto.StudentNumber) ? DBNull.Value : dto.StudentNumber);
            cmd.Parameters.AddWithValue("@FirstName", dto.FirstName ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@LastName", dto.LastName ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@OtherName", dto.OtherName ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Gender", dto.Gender ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@DefaultClass", dto.DefaultClass ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@DefaultStream", dto.DefaultStream ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@DefaultSection", dto.DefaultSection ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@DefaultHouse", dto.DefaultHouse ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@LIN", dto.LIN ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@PaymentCode", dto.PaymentCode ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Category", dto.Category ?? (object)DBNull.Value);
            // A missing Status defaults to "Active" here, whereas every other missing optional
            // field is sent as DBNull.
            cmd.Parameters.AddWithValue("@Status", dto.Status ?? "Active");

            await conn.OpenAsync();

            using var reader = await cmd.ExecuteReaderAsync();
            // Only the first row of the first result set is read; an empty result is treated as an
            // error, not as a null return.
            if (!await reader.ReadAsync())
            {
                throw new InvalidOperationException("Upsert did not return the saved student.");
            }

            return new StudentMasterDTOs
            {
                StudentId = reader.IsDBNull(reader.GetOrdinal("StudentId")) ? 0 : reader.GetInt32(reader.GetOrdinal("StudentId")),
                StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                FirstName = reader["FirstName"]?.ToString() ?? "",
                LastName = reader["LastName"]?.ToString() ?? "",
                OtherName = reader["OtherName"] == DBNull.Value ? null : reader["OtherName"]?.ToString(),
                Gender = reader["Gender"] == DBNull.Value ? null : reader["Gender"]?.ToString(),
                DefaultClass = reader["DefaultClass"] == DBNull.Value ? null : reader["DefaultClass"]?.ToString(),
                DefaultStream = reader["DefaultStream"] == DBNull.Value ? null : reader["DefaultStream"]?.ToString(),
                DefaultSection = reader["DefaultSection"] == DBNull.Value ? null : reader["DefaultSection"]?.ToString(),
                DefaultHouse = reader["DefaultHouse"] == DBNull.Value ? null : reader["DefaultHouse"]?.ToString(),
                EntryDate = reader["EntryDate"] == DBNull.Value ? null : reader.GetDateTime(reader.GetOrdinal("EntryDate")),
                Category = reader["Category"] == DBNull.Value ? null : reader["Category"]?.ToString(),
                LIN = reader["LIN"] == DBNull.Value ? null : reader["LIN"]?.ToString(),
                PaymentCode = reader["PaymentCode"] == DBNull.Value ? null : reader["PaymentCode"]?.ToString(),
                Status = reader["Status"] == DBNull.Value ? null : reader["Status"]?.ToString()
            };
        }

        /// <summary>
        /// Returns true when the procedure reports at least one affected row. If the procedure
        /// suppresses row counts with SET NOCOUNT ON, ExecuteNonQuery returns -1, and this method
        /// then returns false.
        /// </summary>
        public async Task<bool> DeleteStudentAsync(string studentNumber)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_DeleteStudent", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@StudentNumber", studentNumber);

            await conn.OpenAsync();
            var rowsAffected = await cmd.ExecuteNonQueryAsync();
            
            // The row count is logged alongside the number, so a zero-row delete still leaves a
            // trace in the log.
            _logger.LogInformation("Deleted student with number {StudentNumber}, RowsAffected: {RowsAffected}", studentNumber, rowsAffected);
            
            return rowsAffected > 0;
        }

        /// <summary>
        /// Returns null when the procedure yields no row; if it returns several rows, only the
        /// first is mapped.
        /// </summary>
        public async Task<StudentMasterDTOs?> GetStudentByNumberAsync(string studentNumber)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            using var command = new SqlCommand("asst_GetStudentByNumber", connection);
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@StudentNumber", studentNumber);

            using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                // Same column mapping as LoadStudentsFastAsync, except that RowNum is not set and
                // keeps its default.
                return new StudentMasterDTOs
                {
                    StudentId = reader["StudentId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["StudentId"]),
                    StudentNumber = reader["StudentNumber"] == DBNull.Value ? "" : reader["StudentNumber"].ToString(),
                    FirstName = reader["FirstName"] == DBNull.Value ? "" : reader["FirstName"].ToString(),
                    LastName = reader["LastName"] == DBNull.Value ? "" : reader["LastName"].ToString(),
                    OtherName = reader["OtherName"] == DBNull.Value ? null : reader["OtherName"].ToString(),
                    Gender = reader["Gender"] == DBNull.Value ? null : reader["Gender"].ToString(),
                    DefaultClass = reader["DefaultClass"] == DBNull.Value ? null : reader["DefaultClass"].ToString(),
                    DefaultStream = reader["DefaultStream"] == DBNull.Value ? null : reader["DefaultStream"].ToString(),
                    DefaultSection = reader["DefaultSection"] == DBNull.Value ? null : reader["DefaultSection"].ToString(),
                    DefaultHouse = reader["DefaultHouse"] == DBNull.Value ? null : reader["DefaultHouse"].ToString(),
                    EntryDate = reader["EntryDate"] == DBNull.Value ? null : Convert.ToDateTime(reader["EntryDate"]),
                    Category = reader["Category"] == DBNull.Value ? null : reader["Category"].ToString(),
                    LIN = reader["LIN"] == DBNull.Value ? null : reader["LIN"].ToString(),
                    PaymentCode = reader["PaymentCode"] == DBNull.Value ? null : reader["PaymentCode"].ToString(),
                    Status = reader["Status"] == DBNull.Value ? null : reader["Status"].ToString()
                };
            }
            return null;
        }

        /// <summary>
        /// The procedure produces the next number and this method returns it as text; it does not
        /// reserve or insert anything itself.
        /// </summary>
        public async Task<string> GetNextStudentNumberAsync()
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            
            using var command = new SqlCommand("asst_GetNextStudentNumber", connection);
            command.CommandType = CommandType.StoredProcedure;
            
            using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                // A NULL NextStudentNumber becomes "" through DBNull.ToString() and so never
                // reaches the throw; only a result set with no rows reaches the exception below.
                return reader["NextStudentNumber"].ToString() 
                    ?? throw new InvalidOperationException("Failed to generate student number.");
            }
            
            throw new InvalidOperationException("Failed to generate student number.");
        }

        /// <summary>
        /// Only Stream and StudentNumber are null-tolerant and go as DBNull; AcademicYear, Term and
        /// Class are bound exactly as given. Returns true when at least one row is affected.
        /// </summary>
        public async Task<bool> AddStudentToTermAsync(StudentTermCreateDTO termInfo)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_AddStudentsToTerm", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@AcademicYear", termInfo.AcademicYear);
            cmd.Parameters.AddWithValue("@Term", termInfo.Term);
            cmd.Parameters.AddWithValue("@Class", termInfo.Class);
            // The interpolated string has no placeholders, so the parameter name is the plain
            // "@Stream".
            cmd.Parameters.AddWithValue($"@Stream", termInfo.Stream ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@StudentNumber", termInfo.StudentNumber ?? (object)DBNull.Value);

            await conn.OpenAsync();
            var rowsAffected = await cmd.ExecuteNonQueryAsync();
            return rowsAffected > 0;
        }

        /// <summary>
        /// All four values are bound as given, with no null-to-DBNull conversion; returns true when
        /// at least one row is affected.
        /// </summary>
        public async Task<bool> ExcludeStudentFromTermAsync(string studentNumber, string academicYear, string term, string className)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_ExcludeStudentFromTerm", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@StudentNumber", studentNumber);
            cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
            cmd.Parameters.AddWithValue("@Term", term);
            cmd.Parameters.AddWithValue("@Class", className);

            await conn.OpenAsync();
            var rowsAffected = await cmd.ExecuteNonQueryAsync();
            return rowsAffected > 0;
        }

        public async Task<bool> UpdateStudentTermInfoAsync(int studentTermId, string? stream, string? residence, string? house)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_UpdateStudentTermInfo", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@StudentTermId", studentTermId);
            cmd.Parameters.AddWithValue("@Stream", stream ?? (object)DBNull.Value);
            // The residence argument is bound to the @Section parameter; the procedure is given no
            // parameter named residence.
            cmd.Parameters.AddWithValue("@Section", residence ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@House", house ?? (object)DBNull.Value);

            await conn.OpenAsync();
            var rowsAffected = await cmd.ExecuteNonQueryAsync();
            return rowsAffected > 0;
        }

        /// <summary>
        /// Maps only the student number and the two names; a NULL value becomes "" through
        /// DBNull.ToString().
        /// </summary>
        public async Task<IEnumerable<StudentDTO>> GetStudentsNotInTermAsync(string academicYear, string term)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_GetStudentsNotInTerm", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
            cmd.Parameters.AddWithValue("@Term", term);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();
            var results = new List<StudentDTO>();
            while (await reader.ReadAsync())
            {
                results.Add(new StudentDTO
                {
                    StudentNumber = reader["StudentNumber"]?.ToString() ?? string.Empty,
                    FirstName = reader["FirstName"]?.ToString() ?? string.Empty,
                    LastName = reader["LastName"]?.ToString() ?? string.Empty
                });
            }
            return results;
        }

        /// <summary>
        /// Unlike UpsertStudentMasterAsync, this sends no StudentNumber and no Status but does send
        /// EntryDate. The id, number and status in the result all come from the row the procedure
        /// returns.
        /// </summary>
        public async Task<StudentMasterDTOs> InsertNewStudentAsync(StudentCreateDTO dto)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_InsertNewStudent", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@FirstName", dto.FirstName ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@LastName", dto.LastName ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@OtherName", dto.OtherName ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Gender", dto.Gender ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@DefaultClass", dto.DefaultClass ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@DefaultStream", dto.DefaultStream ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@DefaultSection", dto.DefaultSection ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@DefaultHouse", dto.DefaultHouse ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Category", dto.Category ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@EntryDate", dto.EntryDate ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@LIN", dto.LIN ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@PaymentCode", dto.PaymentCode ?? (object)DBNull.Value);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                var result = new StudentMasterDTOs();
                // GetInt32 throws on a NULL or non-int StudentId, so such a row fails here instead
                // of mapping to 0.
                result.StudentId = reader.GetInt32(reader.GetOrdinal("StudentId"));
                // The "as string" cast yields null for DBNull and for any non-string column type;
                // required fields then fall back to "", while optional fields stay null.
                result.StudentNumber = reader["StudentNumber"] as string ?? string.Empty;
                result.FirstName = reader["FirstName"] as string ?? string.Empty;
                result.LastName = reader["LastName"] as string ?? string.Empty;
                result.OtherName = reader["OtherName"] as string;
                result.Gender = reader["Gender"] as string;
                result.DefaultClass = reader["DefaultClass"] as string;
                result.DefaultStream = reader["DefaultStream"] as string;
                result.DefaultSection = reader["DefaultSection"] as string;
                result.DefaultHouse = reader["DefaultHouse"] as string;
                // The "as DateTime?" cast gives null both for DBNull and for a column of another
                // type, without throwing.
                result.EntryDate = reader["EntryDate"] as DateTime?;
                result.LIN = reader["LIN"] as string;
                result.PaymentCode = reader["PaymentCode"] as string;
                result.Status = reader["Status"] as string;
                result.Category = reader["Category"] as string;

                return result;
            }
            // Reached only when the procedure returns no row, so the caller never receives a
            // half-filled result.
            throw new InvalidOperationException("Failed to insert new student");
        }

        /// <summary>
        /// Reads the procedure's result sets by position, in a fixed order: one summary row, then
        /// five GroupName/TotalCount sets for gender, class, section, payment code and monthly
        /// admissions, then the latest-admission rows. A set added or reordered in the procedure
        /// shifts every later assignment.
        /// </summary>
        public async Task<EnrollmentDashboardDto> GetEnrollmentDashboardAsync()
        {
            var dashboard = new EnrollmentDashboardDto();

            // "await using" disposes the connection, command and reader asynchronously, in reverse
            // order of declaration.
            await using var conn = new SqlConnection(_connectionString);
            await using var cmd = new SqlCommand("dbo.asst_GetEnrollmentDashboard", conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            await conn.OpenAsync();
            await using var reader = await cmd.ExecuteReaderAsync();

            // This local function shares the outer reader and drains whichever result set is
            // current, so it must be called right after NextResultAsync. TotalCount goes through
            // Convert.ToInt32, which throws on a NULL count.
            async Task<List<EnrollmentDashboardGroupDto>> ReadGroupsAsync()
            {
                var items = new List<EnrollmentDashboardGroupDto>();
                while (await reader.ReadAsync())
                {
                    items.Add(new EnrollmentDashboardGroupDto
                    {
                        GroupName = reader["GroupName"]?.ToString() ?? "",
                        TotalCount = Convert.ToInt32(reader["TotalCount"])
                    });
                }

                return items;
            }

            // If the summary set has no row, Summary keeps whatever value EnrollmentDashboardDto
            // gives it by default.
            if (await reader.ReadAsync())
            {
                dashboard.Summary = new EnrollmentDashboardSummaryDto
                {
                    TotalStudents = (reader["TotalStudents"] as int? ?? Convert.ToInt32(reader["TotalStudents"])),
                    ActiveStudents = (reader["ActiveStudents"] as int? ?? Convert.ToInt32(reader["ActiveStudents"])),
                    InactiveStudents = (reader["InactiveStudents"] as int? ?? Convert.ToInt32(reader["InactiveStudents"])),
                    AdmissionsToday = (reader["AdmissionsToday"] as int? ?? Convert.ToInt32(reader["AdmissionsToday"])),
                    AdmissionsThisWeek = (reader["AdmissionsThisWeek"] as int? ?? Convert.ToInt32(reader["AdmissionsThisWeek"])),
                    AdmissionsThisMonth = (reader["AdmissionsThisMonth"] as int? ?? Convert.ToInt32(reader["AdmissionsThisMonth"])),
                    AdmissionsThisYear = (reader["AdmissionsThisYear"] as int? ?? Convert.ToInt32(reader["AdmissionsThisYear"]))
                };
            }

            // The boolean returned by NextResultAsync is ignored; each call moves on to the next
            // set whether or not a summary row was read.
            await reader.NextResultAsync();
            dashboard.GenderGroups = await ReadGroupsAsync();

            await reader.NextResultAsync();
            dashboard.ClassGroups = await ReadGroupsAsync();

            await reader.NextResultAsync();
            dashboard.SectionGroups = await ReadGroupsAsync();

            await reader.NextResultAsync();
            dashboard.PaymentCodeGroups = await ReadGroupsAsync();

            await reader.NextResultAsync();
            dashboard.MonthlyAdmissions = await ReadGroupsAsync();

            await reader.NextResultAsync();
            // Unlike the other student mappings in this class, NULL text becomes "" here,
            // including optional fields such as OtherName; only EntryDate stays null. RowNum and
            // StudentId come from the procedure, and Convert.ToInt32 throws if either is NULL.
            while (await reader.ReadAsync())
            {
                dashboard.LatestAdmissions.Add(new EnrollmentDashboardStudentDto
                {
                    RowNum = Convert.ToInt32(reader["RowNum"]),
                    StudentId = Convert.ToInt32(reader["StudentId"]),
                    StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                    FirstName = reader["FirstName"]?.ToString() ?? "",
                    LastName = reader["LastName"]?.ToString() ?? "",
                    OtherName = reader["OtherName"]?.ToString() ?? "",
                    Gender = reader["Gender"]?.ToString() ?? "",
                    DefaultClass = reader["DefaultClass"]?.ToString() ?? "",
                    DefaultStream = reader["DefaultStream"]?.ToString() ?? "",
                    DefaultSection = reader["DefaultSection"]?.ToString() ?? "",
                    Category = reader["Category"]?.ToString() ?? "",
                    EntryDate = reader["EntryDate"] == DBNull.Value ? null : Convert.ToDateTime(reader["EntryDate"]),
                    PaymentCode = reader["PaymentCode"]?.ToString() ?? "",
                    Status = reader["Status"]?.ToString() ?? ""
                });
            }

            return dashboard;
        }

        /// <summary>
        /// Returns 0 for a null or empty list without opening a connection. Otherwise it sends all
        /// rows in one table-valued parameter and returns the row count the procedure reports,
        /// which ADO.NET totals across all the procedure's statements.
        /// </summary>
        public async Task<int> BulkUpsertStudentsAsync(List<StudentUpsertDto> students)
        {
            if (students == null || students.Count == 0)
                return 0;

            using var conn = new SqlConnection(_connectionString);
            // The 300-second timeout allows for the whole batch being processed in a single call.
            using var cmd = new SqlCommand("dbo.asst_BulkUpsertStudentMaster", conn)
            {
                CommandType = CommandType.StoredProcedure,
                CommandTimeout = 300
            };

            var dataTable = CreateStudentMasterDataTable(students);

            // AddWithValue with a DataTable creates a structured, table-valued parameter. For a
            // stored procedure, SQL Server takes the table type from the procedure's declaration
            // and matches the columns by position.
            cmd.Parameters.AddWithValue("@Students", dataTable);

            var returnValue = new SqlParameter("@ReturnVal", SqlDbType.Int)
            {
                Direction = ParameterDirection.ReturnValue
            };
            cmd.Parameters.Add(returnValue);

            await conn.OpenAsync();
            var rowsAffected = await cmd.ExecuteNonQueryAsync();
            _logger.LogInformation("Bulk upsert completed. Rows affected: {RowsAffected}", rowsAffected);
            return rowsAffected;
        }

        /// <summary>
        /// Handles its input and batch exactly as BulkUpsertStudentsAsync does, but calls a
        /// different procedure and adds no return-value parameter.
        /// </summary>
        public async Task<int> BulkInsertNewStudentsAsync(List<StudentUpsertDto> students)
        {
            if (students == null || students.Count == 0)
                return 0;

            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("dbo.asst_BulkInsertStudentMaster", conn)
            {
                CommandType = CommandType.StoredProcedure,
                CommandTimeout = 300
            };

            var dataTable = CreateStudentMasterDataTable(students);

            cmd.Parameters.AddWithValue("@Students", dataTable);

            await conn.OpenAsync();
            var rowsAffected = await cmd.ExecuteNonQueryAsync();
            _logger.LogInformation("Bulk insert completed. Rows inserted: {RowsAffected}", rowsAffected);
            return rowsAffected;
        }

        /// <summary>
        /// Same flow as the insert variant: returns 0 on a null or empty list, otherwise one
        /// table-valued call whose affected-row count is logged and returned.
        /// </summary>
        public async Task<int> BulkUpdateStudentsAsync(List<StudentUpsertDto> students)
        {
            if (students == null || students.Count == 0)
                return 0;

            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("dbo.asst_BulkUpdateStudentMaster", conn)
            {
                CommandType = CommandType.StoredProcedure,
                CommandTimeout = 300
            };

            var dataTable = CreateStudentMasterDataTable(students);

            cmd.Parameters.AddWithValue("@Students", dataTable);

            await conn.OpenAsync();
            var rowsAffected = await cmd.ExecuteNonQueryAsync();
            _logger.LogInformation("Bulk update completed. Rows updated: {RowsAffected}", rowsAffected);
            return rowsAffected;
        }

        /// <summary>
        /// Builds the rows shared by all three bulk methods: 13 string columns in a fixed order,
        /// with no EntryDate column. For example, a student with StudentNumber "  ", a null
        /// OtherName and a null Status becomes a row with DBNull, DBNull and "Active" in those
        /// columns.
        /// </summary>
        private DataTable CreateStudentMasterDataTable(List<StudentUpsertDto> students)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("StudentNumber", typeof(string));
            dataTable.Columns.Add("FirstName", typeof(string));
            dataTable.Columns.Add("LastName", typeof(string));
            dataTable.Columns.Add("OtherName", typeof(string));
            dataTable.Columns.Add("Gender", typeof(string));
            dataTable.Columns.Add("DefaultClass", typeof(string));
            dataTable.Columns.Add("DefaultStream", typeof(string));
            dataTable.Columns.Add("DefaultSection", typeof(string));
            dataTable.Columns.Add("DefaultHouse", typeof(string));
            dataTable.Columns.Add("Category", typeof(string));
            dataTable.Columns.Add("LIN", typeof(string));
            dataTable.Columns.Add("PaymentCode", typeof(string));
            dataTable.Columns.Add("Status", typeof(string));

            foreach (var student in students)
            {
                var row = dataTable.NewRow();
                // Uses the same whitespace rule as UpsertStudentMasterAsync, so a blank number is
                // sent as DBNull rather than as text.
                row["StudentNumber"] = string.IsNullOrWhiteSpace(student.StudentNumber) ? DBNull.Value : student.StudentNumber;
                row["FirstName"] = student.FirstName ?? (object)DBNull.Value;
                row["LastName"] = student.LastName ?? (object)DBNull.Value;
                row["OtherName"] = student.OtherName ?? (object)DBNull.Value;
                row["Gender"] = student.Gender ?? (object)DBNull.Value;
                row["DefaultClass"] = student.DefaultClass ?? (object)DBNull.Value;
                row["DefaultStream"] = student.DefaultStream ?? (object)DBNull.Value;
                row["DefaultSection"] = student.DefaultSection ?? (object)DBNull.Value;
                row["DefaultHouse"] = student.DefaultHouse ?? (object)DBNull.Value;
                row["Category"] = student.Category ?? (object)DBNull.Value;
                row["LIN"] = student.LIN ?? (object)DBNull.Value;
                row["PaymentCode"] = student.PaymentCode ?? (object)DBNull.Value;
                // Uses the same "Active" default as the single upsert, so bulk and single saves
                // treat a missing status alike.
                row["Status"] = student.Status ?? "Active";
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }
    }
}

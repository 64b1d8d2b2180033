/*
 * Reads and writes student master and per-term enrolment records by calling SQL Server stored
 * procedures over ADO.NET. The Entity Framework context is used only to get the connection string
 * when the class is built. Each public method opens its own short-lived SqlConnection, either
 * directly or through one of two private helpers. ExecuteStoredProcedureAsync runs commands that
 * return nothing, and ExecuteStoredProcedureQueryAsync turns every row into an object through
 * reflection in MapReaderTo. Some methods read rows by hand instead, where a result has optional
 * columns, several result sets or a table-valued parameter.
 */
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs;
using Microsoft.Data.SqlClient;
using System.Data;
using LanvoVik.DTOs.Master;

namespace LanvoVik.Repositories.Assessment
{
    /// <summary>
    /// Implements the basic student repository contract against stored procedures. Between calls it
    /// holds only the injected context, the logger and the cached connection string.
    /// </summary>
    public class StudentBasicRepositorySP : Repositories.Basic.IStudentBasicRepository
    {
        /// <summary>
        /// Kept from the injected context. The methods below reach the database through new
        /// SqlConnection instances rather than through this context.
        /// </summary>
        private readonly SchoolDbContext _context;
        private readonly ILogger<StudentBasicRepositorySP> _logger;
        /// <summary>
        /// Read once in the constructor and used to open a new connection on each call, so no
        /// connection is held between calls.
        /// </summary>
        private readonly string _connectionString;

        public StudentBasicRepositorySP(SchoolDbContext context, ILogger<StudentBasicRepositorySP> logger)
        {
            _context = context;
            _logger = logger;
            // Throws at construction when the context has no connection string, so every later
            // method can rely on a non-null one.
            _connectionString = context.Database.GetConnectionString() ?? 
                throw new InvalidOperationException("Database connection string is not configured.");
        }

        /// <summary>
        /// Looks up one student through the master-load procedure, with the status filter sent as
        /// DBNull. Rows are mapped by name in MapReaderTo, so a StudentBasicDTOs property with no
        /// matching column keeps its default value.
        /// </summary>
        public async Task<StudentBasicDTOs> GetStudentByNumberAsync(string studentNumber)
        {
            var result = await ExecuteStoredProcedureQueryAsync<StudentBasicDTOs>(
                "asst_LoadStudentMaster",
                new SqlParameter("@Search", studentNumber),
                new SqlParameter("@Status", DBNull.Value));
            
            // The procedure searches by the number, so more than one row may come back; only the
            // row whose student number equals the requested one is returned, or null when none does.
            return result.FirstOrDefault(s => string.Equals(s.StudentNumber, studentNumber, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Writes the term record through the same upsert procedure that UpdateStudentAsync and
        /// UpsertStudentTermAsync call, always with status Active. The input object is returned
        /// unchanged, so it carries nothing the database produced.
        /// </summary>
        public async Task<StudentBasicCreateDTO> CreateStudentAsync(StudentBasicCreateDTO student)
        {
            string studentNumber = student.StudentNumber;
            // Null fields are sent as DBNull rather than null, because ADO.NET treats a parameter
            // whose value is null as not supplied at all.
            await ExecuteStoredProcedureAsync(
                "asst_UpsertStudentTerm",
                new SqlParameter("@StudentNumber", (object?)studentNumber ?? DBNull.Value),
                new SqlParameter("@Section", (object?)student.Section ?? DBNull.Value),
                new SqlParameter("@AcademicYear", (object?)student.AcademicYear ?? DBNull.Value),
                new SqlParameter("@Term", (object?)student.Term ?? DBNull.Value),
                new SqlParameter("@Class", (object?)student.Class ?? DBNull.Value),
                new SqlParameter("@Stream", (object?)student.Stream ?? DBNull.Value),
                new SqlParameter("@Status", "Active")
            );

            _logger.LogInformation("Created student with number {StudentNumber}", studentNumber);
            return student;
        }

        /// <summary>
        /// Upserts using the studentNumber argument, not the number inside the DTO. A null Status
        /// falls back to Active, while a Status of "Inactive" is passed as given. The row is then
        /// read back through GetStudentByNumberAsync, so the result is null when no row matches
        /// that number exactly.
        /// </summary>
        public async Task<StudentBasicDTOs> UpdateStudentAsync(string studentNumber, StudentBasicCreateDTO student)
        {
            // Parameters are bound by name, so listing them in a different order from
            // CreateStudentAsync makes no difference to the call.
            await ExecuteStoredProcedureAsync(
                "asst_UpsertStudentTerm",
                new SqlParameter("@StudentNumber", studentNumber),
                new SqlParameter("@Section", (object?)student.Section ?? DBNull.Value),
                new SqlParameter("@AcademicYear", (object?)student.AcademicYear ?? DBNull.Value),
                new SqlParameter("@Term", (object?)student.Term ?? DBNull.Value),
                new SqlParameter("@Stream", (object?)student.Stream ?? DBNull.Value),
                new SqlParameter("@Class", (object?)student.Class ?? DBNull.Value),
                new SqlParameter("@Status", student.Status ?? "Active")
            );

            _logger.LogInformation("Updated student with number {StudentNumber}", studentNumber);
            var updatedStudent = await GetStudentByNumberAsync(studentNumber);
            return updatedStudent;
        }

        /// <summary>
        /// Does not remove the row; it sets its status to DELETED through the status procedure. It
        /// returns true whenever the call does not throw, whatever the procedure changed.
        /// </summary>
        public async Task<bool> DeleteStudentAsync(string studentNumber)
        {
            await ExecuteStoredProcedureAsync(
                "asst_UpdateStudentStatus",
                new SqlParameter("@StudentNumber", studentNumber),
                new SqlParameter("@Status", "DELETED"));

            _logger.LogInformation("Deleted student with number {StudentNumber}", studentNumber);
            return true;
        }

        /// <summary>
        /// Loads the roster for one year and term. Columns are read by hand so each row gets a
        /// running RowNum and the optional columns can be missing from the result.
        /// </summary>
        public async Task<IEnumerable<StudentBasicDTOs>> GetStudentsByYearTermClassStreamAsync(string academicYear, string term, string className, string stream, string category, string status, string? search = null)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_LoadStudentsTerm", conn)
            {
                CommandType = CommandType.StoredProcedure
            };
            
            cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
            cmd.Parameters.AddWithValue("@Term", term);
            // A blank class name, including null or spaces, is sent as DBNull.
            cmd.Parameters.AddWithValue("@ClassName", string.IsNullOrWhiteSpace(className) ? DBNull.Value : className);
            // A blank value or the literal text "stream" in any case is sent as DBNull. For
            // example, "STREAM" and "  " both become DBNull, while "East" is passed through
            // unchanged.
            cmd.Parameters.AddWithValue("@Stream", string.IsNullOrWhiteSpace(stream) || stream.Equals("stream", StringComparison.OrdinalIgnoreCase) ? DBNull.Value : stream);
            // Uses the same rule as stream: blank or the literal "category" in any case is sent as
            // DBNull.
            cmd.Parameters.AddWithValue("@Category", string.IsNullOrWhiteSpace(category) || category.Equals("category", StringComparison.OrdinalIgnoreCase) ? DBNull.Value : category);
            // A null, empty or whitespace search is sent as DBNull, so only real text reaches the
            // procedure.
            cmd.Parameters.AddWithValue("@Search", string.IsNullOrWhiteSpace(search) ? DBNull.Value : search);
            // Status is never sent as DBNull. A blank value or the literal "status" is replaced by
            // Active, so to list any other status the caller must name it.
            cmd.Parameters.AddWithValue("@Status", string.IsNullOrWhiteSpace(status) || status.Equals("status", StringComparison.OrdinalIgnoreCase) ? "Active" : status);
           
            Console.WriteLine($"SearchTerm being passed: '{search}'");

            _logger.LogInformation("Executing asst_LoadStudentsTerm with parameters: AcademicYear={AcademicYear}, Term={Term}, Class={Class}, Stream={Stream}, Category={Category}, Status={Status}, SearchTerm={SearchTerm}", 
                academicYear, term, className, stream ?? "NULL", category ?? "NULL", status ?? "NULL", search ?? "NULL");

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();
            var students = new List<StudentBasicDTOs>();

            // Ordinals of the optional columns are looked up once, before the loop. A null ordinal
            // means the result set lacks that column, and the matching property stays null on
            // every row.
            int? paymentCodeOrdinal = TryGetOrdinal(reader, "PaymentCode");
            int? modifiedDateOrdinal = TryGetOrdinal(reader, "ModifiedDate");
            int? termEndedDateOrdinal = TryGetOrdinal(reader, "TermEndedDate");
            int? nextTermStartDateOrdinal = TryGetOrdinal(reader, "NextTermStartDate");

            while (await reader.ReadAsync())
            {
                // RowNum is the 1-based position in this list: Count is 0 before the first Add, so
                // the first row gets 1. It is not read from the database. String columns that hold
                // DBNull become empty strings through the as-cast. StudentTermId is read with
                // GetInt32, so that column must be present and non-null.
                students.Add(new StudentBasicDTOs
                {
                    RowNum = students.Count + 1,
                    StudentTermId = reader.GetInt32(reader.GetOrdinal("StudentTermId")),
                    StudentNumber = reader["StudentNumber"] as string ?? string.Empty,
                    FirstName = reader["FirstName"] as string ?? string.Empty,
                    LastName = reader["LastName"] as string ?? string.Empty,
                    OtherName = reader["OtherName"] as string ?? string.Empty,
                    Gender = reader["Gender"] as string ?? string.Empty,
                    LIN = reader["LIN"] as string ?? string.Empty,
                    DefaultHouse = reader["DefaultHouse"] as string ?? string.Empty,
                    AcademicYear = reader["AcademicYear"] as string ?? string.Empty,
                    Term = reader["Term"] as string ?? string.Empty,
                    Class = reader["ClassName"] as string ?? string.Empty,
                    Stream = reader["Stream"] as string ?? string.Empty,
                    Section = reader["Section"] as string ?? string.Empty,
                    Category = reader["Category"] as string ?? string.Empty,
                    PaymentCode = paymentCodeOrdinal.HasValue && !reader.IsDBNull(paymentCodeOrdinal.Value) ? reader.GetString(paymentCodeOrdinal.Value) : null,
                    ModifiedDate = modifiedDateOrdinal.HasValue && !reader.IsDBNull(modifiedDateOrdinal.Value) ? reader.GetDateTime(modifiedDateOrdinal.Value) : null,
                    TermEndedDate = termEndedDateOrdinal.HasValue && !reader.IsDBNull(termEndedDateOrdinal.Value) ? reader.GetDateTime(termEndedDateOrdinal.Value) : null,
                    NextTermStartDate = nextTermStartDateOrdinal.HasValue && !reader.IsDBNull(nextTermStartDateOrdinal.Value) ? reader.GetDateTime(nextTermStartDateOrdinal.Value) : null,
                    Status = reader["Status"] as string ?? string.Empty
                });
            }

            // The count starts as the number of rows read and is replaced only if a second result
            // set exists and has at least one row.
            int totalCount = students.Count;
            if (await reader.NextResultAsync())
            {
                if (await reader.ReadAsync())
                {
                    // Reads TotalCount from the first row of the second result set.
                    totalCount = reader.GetInt32(reader.GetOrdinal("TotalCount"));
                }
            }

            // Logs the number of rows in the list, which can differ from a TotalCount the
            // procedure reported.
            _logger.LogInformation("Retrieved {Count} students", students.Count);
            return students;
        }

        /// <summary>
        /// Returns NextStudentNumber from the first row as text, and throws
        /// InvalidOperationException when the procedure returns no row. A DBNull value becomes an
        /// empty string, because DBNull.ToString() returns empty text rather than null.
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
                return reader["NextStudentNumber"].ToString() ?? throw new InvalidOperationException("Failed to generate student number.");
            }
            
            throw new InvalidOperationException("Failed to generate student number.");
        }

        /// <summary>
        /// Sends all rows in one call as a table-valued parameter. The rows are added by position,
        /// so the column order and types here must match dbo.StudentTermEditTVP.
        /// </summary>
        public async Task BulkUpdateStudentTermAsync(BulkStudentTermDTO dto)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_BulkUpsertStudentTerm", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            
            var tvp = new DataTable();
            tvp.Columns.Add("StudentTermId", typeof(int));
            tvp.Columns.Add("StudentNumber", typeof(string));
            tvp.Columns.Add("AcademicYear", typeof(string));
            tvp.Columns.Add("Term", typeof(string));
            tvp.Columns.Add("Class", typeof(string));
            tvp.Columns.Add("Stream", typeof(string));
            tvp.Columns.Add("Section", typeof(string));
            tvp.Columns.Add("Category", typeof(string));
            tvp.Columns.Add("PaymentCode", typeof(string));
            tvp.Columns.Add("Status", typeof(string));
            
            // Each DTO row becomes one table row, with values in the same order as the columns
            // above. An empty dto.Rows sends an empty table.
            foreach (var row in dto.Rows)
            {
                tvp.Rows.Add(row.StudentTermId, row.StudentNumber, row.AcademicYear, row.Term, row.Class, row.Stream, row.Section, row.Category, row.PaymentCode, row.Status);
            }

            // SqlDbType.Structured makes the DataTable go to the server as a table-valued
            // parameter of the named type instead of a scalar value.
            var param = cmd.Parameters.AddWithValue("@Rows", tvp);
            param.SqlDbType = SqlDbType.Structured;
            param.TypeName = "dbo.StudentTermEditTVP";

            await conn.OpenAsync();
            // Nothing is returned or checked. Any failure reaches the caller only as an exception
            // from this call.
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Upserts one term record with every DTO field, including Category and PaymentCode, which
        /// CreateStudentAsync and UpdateStudentAsync leave out. Unlike those two methods, a null
        /// Status is sent as DBNull instead of Active.
        /// </summary>
        public async Task UpsertStudentTermAsync(StudentTermEditDTO dto)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_UpsertStudentTerm", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            
            // A null property is sent as DBNull, as in CreateStudentAsync.
            cmd.Parameters.AddWithValue("@StudentNumber", (object?)dto.StudentNumber ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@AcademicYear", (object?)dto.AcademicYear ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Term", (object?)dto.Term ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Class", (object?)dto.Class ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Stream", (object?)dto.Stream ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Section", (object?)dto.Section ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Category", (object?)dto.Category ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@PaymentCode", (object?)dto.PaymentCode ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Status", (object?)dto.Status ?? DBNull.Value);

            await conn.OpenAsync();
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Optional text fields that are null, empty or whitespace become DBNull. Year, term, class
        /// and student number are passed exactly as given. Returns true whenever the procedure does
        /// not throw.
        /// </summary>
        public async Task<bool> AddStudentToTermAsync(LanvoVik.DTOs.Assessment.StudentTermCreateDTO termInfo)
        {
            await ExecuteStoredProcedureAsync(
                "asst_AddStudentsToTerm",
                new SqlParameter("@AcademicYear", termInfo.AcademicYear),
                new SqlParameter("@Term", termInfo.Term),
                new SqlParameter("@Class", termInfo.Class),
                new SqlParameter("@Stream", string.IsNullOrWhiteSpace(termInfo.Stream) ? DBNull.Value : termInfo.Stream),
                new SqlParameter("@StudentNumber", termInfo.StudentNumber),
                new SqlParameter("@PaymentCode", string.IsNullOrWhiteSpace(termInfo.PaymentCode) ? DBNull.Value : termInfo.PaymentCode),
                new SqlParameter("@Category", string.IsNullOrWhiteSpace(termInfo.Category) ? DBNull.Value : termInfo.Category),
                new SqlParameter("@Section", string.IsNullOrWhiteSpace(termInfo.Section) ? DBNull.Value : termInfo.Section),
                new SqlParameter("@Status", string.IsNullOrWhiteSpace(termInfo.Status) ? DBNull.Value : termInfo.Status)
            );
            return true;
        }

        /// <summary>
        /// Takes the same inputs and applies the same blank-to-DBNull rules as
        /// AddStudentToTermAsync, but calls the exclude procedure. Returns true unless the call
        /// throws.
        /// </summary>
        public async Task<bool> ExcludeStudentFromTermAsync(LanvoVik.DTOs.Assessment.StudentTermCreateDTO termInfo)
        {
            await ExecuteStoredProcedureAsync(
                "asst_ExcludeStudentFromTerm",
                new SqlParameter("@AcademicYear", termInfo.AcademicYear),
                new SqlParameter("@Term", termInfo.Term),
                new SqlParameter("@Class", termInfo.Class),
                new SqlParameter("@Stream", string.IsNullOrWhiteSpace(termInfo.Stream) ? DBNull.Value : termInfo.Stream),
                new SqlParameter("@StudentNumber", termInfo.StudentNumber),
                new SqlParameter("@PaymentCode", string.IsNullOrWhiteSpace(termInfo.PaymentCode) ? DBNull.Value : termInfo.PaymentCode),
                new SqlParameter("@Category", string.IsNullOrWhiteSpace(termInfo.Category) ? DBNull.Value : termInfo.Category),
                new SqlParameter("@Section", string.IsNullOrWhiteSpace(termInfo.Section) ? DBNull.Value : termInfo.Section),
                new SqlParameter("@Status", string.IsNullOrWhiteSpace(termInfo.Status) ? DBNull.Value : termInfo.Status)
            );
            return true;
        }
        
        public async Task<bool> UpdateStudentTermInfoAsync(int studentTermId, string? stream, string? residence, string? house)
        {
            await ExecuteStoredProcedureAsync(
                "asst_UpdateStudentTermInfo",
                new SqlParameter("@StudentTermId", studentTermId),
                new SqlParameter("@Stream", (object?)stream ?? DBNull.Value),
                new SqlParameter("@Section", (object?)residence ?? DBNull.Value),
                new SqlParameter("@House", (object?)house ?? DBNull.Value)
            );
            return true;
        }

        /// <summary>
        /// Rows are mapped through MapReaderTo, so a field of StudentBasicDTOs with no column of
        /// the same name (ignoring case) keeps its default.
        /// </summary>
        public async Task<IEnumerable<StudentBasicDTOs>> GetStudentsNotInTermAsync(string academicYear, string term)
        {
            var result = await ExecuteStoredProcedureQueryAsync<StudentBasicDTOs>(
                "asst_GetAdmittedStudentsMissingInTerm", 
                new SqlParameter("@AcademicYear", academicYear),
                new SqlParameter("@Term", term));
            return result;
        }

        /// <summary>
        /// All three arguments are passed unchanged. The whole result is read into a list before
        /// the connection closes, so callers can enumerate it afterwards.
        /// </summary>
        public async Task<IEnumerable<StudentBasicDTOs>> GetStudentsMissingBetweenTermsAsync(string academicYear, string sourceTerm, string targetTerm)
        {
            var result = await ExecuteStoredProcedureQueryAsync<StudentBasicDTOs>(
                "asst_GetStudentsInSourceTermNotTargetTerm", 
                new SqlParameter("@AcademicYear", academicYear),
                new SqlParameter("@SourceTerm", sourceTerm),
                new SqlParameter("@TargetTerm", targetTerm));
            return result;
        }

        /// <summary>
        /// Returns 0 when the procedure yields no row. Convert.ToInt32 accepts any numeric column
        /// type but throws when the value is DBNull.
        /// </summary>
        public async Task<int> GetTotalStudentsCountAsync(string academicYear, string term)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand("asst_GetTotalStudents", connection);
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@AcademicYear", academicYear);
            command.Parameters.AddWithValue("@Term", term);
            using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync()) 
                return Convert.ToInt32(reader["TotalStudents"]);
            return 0;
        }

        /// <summary>
        /// Each row maps by column name onto ClassStatsDTO through MapReaderTo.
        /// </summary>
        public async Task<IEnumerable<LanvoVik.DTOs.Assessment.ClassStatsDTO>> GetStudentsByClassStatsAsync(string academicYear, string term)
        {
            var result = await ExecuteStoredProcedureQueryAsync<LanvoVik.DTOs.Assessment.ClassStatsDTO>(
                "asst_GetStudentsByClass", 
                new SqlParameter("@AcademicYear", academicYear),
                new SqlParameter("@Term", term));
            return result;
        }

        /// <summary>
        /// Each row maps by column name onto DashboardStreamStatsDTO through MapReaderTo.
        /// </summary>
        public async Task<IEnumerable<LanvoVik.DTOs.Assessment.DashboardStreamStatsDTO>> GetStudentsByStreamStatsAsync(string academicYear, string term)
        {
            var result = await ExecuteStoredProcedureQueryAsync<LanvoVik.DTOs.Assessment.DashboardStreamStatsDTO>(
                "asst_GetStudentsByStream", 
                new SqlParameter("@AcademicYear", academicYear),
                new SqlParameter("@Term", term));
            return result;
        }

        /// <summary>
        /// Reads three result sets in a fixed order: the total, then counts per class, then counts
        /// per class and stream. Columns are read by name, but each result set is taken by position
        /// after NextResultAsync, so the procedure must return them in this order.
        /// </summary>
        public async Task<LanvoVik.DTOs.Assessment.DashboardStatsDTO> GetDashboardStatsAsync(string academicYear, string term, string? className = null, string? stream = null)
        {
            var stats = new LanvoVik.DTOs.Assessment.DashboardStatsDTO();
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand("asst_GetStudentDashboardStats", connection);
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@AcademicYear", academicYear);
            command.Parameters.AddWithValue("@Term", term);
            // A null class or stream is sent as DBNull.
            command.Parameters.AddWithValue("@Class", (object?)className ?? DBNull.Value);
            command.Parameters.AddWithValue("@Stream", (object?)stream ?? DBNull.Value);
            
            using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                // If the first result set has no row, TotalStudents keeps the DTO's default value.
                stats.TotalStudents = Convert.ToInt32(reader["TotalStudents"]);
            }
            
            // Moves to the per-class counts. The list is created even when that result set is
            // empty, so callers get an empty list rather than null.
            await reader.NextResultAsync();
            stats.ByClass = new List<LanvoVik.DTOs.Assessment.ClassStatsDTO>();
            while (await reader.ReadAsync())
            {
                stats.ByClass.Add(new LanvoVik.DTOs.Assessment.ClassStatsDTO
                {
                    Class = reader["Class"].ToString() ?? string.Empty,
                    StudentCount = Convert.ToInt32(reader["StudentCount"])
                });
            }
            
            // Moves to the per-class-and-stream counts. Its list is created the same way before
            // any rows are read.
            await reader.NextResultAsync();
            stats.ByClassAndStream = new List<LanvoVik.DTOs.Assessment.DashboardStreamStatsDTO>();
            while (await reader.ReadAsync())
            {
                stats.ByClassAndStream.Add(new LanvoVik.DTOs.Assessment.DashboardStreamStatsDTO
                {
                    Class = reader["Class"].ToString() ?? string.Empty,
                    Stream = reader["Stream"].ToString() ?? string.Empty,
                    StudentCount = Convert.ToInt32(reader["StudentCount"])
                });
            }
            
            return stats;
        }

        /// <summary>
        /// Runs a procedure that returns nothing on a new connection, which is disposed when the
        /// method returns. The caller's SqlParameter objects are attached to this command, so each
        /// call site builds fresh ones.
        /// </summary>
        private async Task ExecuteStoredProcedureAsync(string procedureName, params SqlParameter[] parameters)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            
            using var command = new SqlCommand(procedureName, connection);
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddRange(parameters);
            
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Maps every row of the first result set through MapReaderTo and collects them into a list
        /// before returning, because the reader and connection are disposed on exit. Any further
        /// result sets are not read.
        /// </summary>
        private async Task<IEnumerable<T>> ExecuteStoredProcedureQueryAsync<T>(string procedureName, params SqlParameter[] parameters)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            
            using var command = new SqlCommand(procedureName, connection);
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddRange(parameters);
            
            using var reader = await command.ExecuteReaderAsync();
            var results = new List<T>();
            
            while (await reader.ReadAsync())
            {
                var item = MapReaderTo<T>(reader);
                results.Add(item);
            }
            
            return results;
        }

        /// <summary>
        /// Creates T through its parameterless constructor, then fills each public property from
        /// the column of the same name, ignoring case. Column names are collected again for every
        /// row. A property whose lookup or conversion throws is skipped and keeps its default; a
        /// read-only property is an example.
        /// </summary>
        private static T MapReaderTo<T>(SqlDataReader reader)
        {
            var item = Activator.CreateInstance<T>();
            var type = typeof(T);
            var properties = type.GetProperties();

            var columnNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                columnNames.Add(reader.GetName(i));
            }

            foreach (var prop in properties)
            {
                try 
                {
                    // Try to find a matching column
                    var dbColumnName = columnNames.FirstOrDefault(c => c.Equals(prop.Name, StringComparison.OrdinalIgnoreCase));
                    // A property with no matching column keeps whatever value T's constructor gave
                    // it.
                    if (dbColumnName == null) continue;

                    var ordinal = reader.GetOrdinal(dbColumnName);
                    // A DBNull column leaves the property at its default instead of setting it.
                    if (ordinal >= 0 && !reader.IsDBNull(ordinal))
                    {
                        var value = reader.GetValue(ordinal);
                        // For a nullable property such as int?, the conversion target is int,
                        // because Convert.ChangeType cannot convert to a Nullable type.
                        var targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;

                        if (value is DBNull)
                        {
                            prop.SetValue(item, null);
                        }
                        else if (targetType == typeof(bool) && value is int intVal)
                        {
                            // Only an int equal to 1 becomes true. For example, 0 and 2 both give
                            // false.
                            prop.SetValue(item, intVal == 1);
                        }
                        else if (targetType.IsEnum && value is int enumVal)
                        {
                            // An int becomes the enum member with that numeric value, even when no
                            // member is defined for it.
                            prop.SetValue(item, Enum.ToObject(targetType, enumVal));
                        }
                        else
                        {
                            // Every other value goes through Convert.ChangeType. For example, a
                            // string "12" in an int property becomes 12, while "abc" throws and
                            // the property is skipped.
                            prop.SetValue(item, Convert.ChangeType(value, targetType));
                        }
                    }
                }
                catch (Exception)
                {
                    // Continue if a column mapping fails
                }
            }

            return item;
        }

        /// <summary>
        /// GetOrdinal throws IndexOutOfRangeException for an unknown column name. This method turns
        /// that case into null, so optional columns can be checked for without failing the read.
        /// </summary>
        private static int? TryGetOrdinal(SqlDataReader reader, string columnName)
        {
            try
            {
                return reader.GetOrdinal(columnName);
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }
    }
}

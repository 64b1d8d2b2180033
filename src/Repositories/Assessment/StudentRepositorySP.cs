/*
 * Reads and writes student records and term enrolments by calling SQL Server stored procedures,
 * each over its own short-lived connection built from the EF context's connection string. Some
 * methods read their result sets by hand, including the paged list and the dashboard stats, which
 * expect several result sets in a fixed order. The others go through two private helpers: one
 * returns the affected-row count, and one maps each row onto a DTO by matching column names to
 * property names. Beyond that string and the logger, nothing is shared between calls.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Master;

namespace LanvoVik.Repositories.Assessment
{
    public class StudentRepositorySP : IStudentRepository
    {
        private readonly SchoolDbContext _context;
        private readonly ILogger<StudentRepositorySP> _logger;
        /// <summary>
        /// Read once at construction. Every method opens its own SqlConnection from it and disposes
        /// that connection when the method returns, so no connection is held between calls and the
        /// context itself is never queried.
        /// </summary>
        private readonly string _connectionString;

        public StudentRepositorySP(SchoolDbContext context, ILogger<StudentRepositorySP> logger)
        {
            _context = context;
            _logger = logger;
            // Construction fails at once when the context has no connection string, rather than at
            // the first query.
            _connectionString =
                context.Database.GetConnectionString()
                ?? throw new InvalidOperationException(
                    "Database connection string is not configured."
                );
        }

        /// <summary>
        /// A null search or status is sent as DBNull so the procedure receives SQL NULL. Page
        /// number and page size are passed through unchecked.
        /// </summary>
        public async Task<PagedResult<StudentMasterDTOs>> GetAllStudentsAsync(int pageNumber, int pageSize, string? search, string? status)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_LoadStudentMaster", conn) { CommandType = System.Data.CommandType.StoredProcedure };

            cmd.Parameters.AddWithValue("@Search", (object?)search ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Status", (object?)status ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@PageNumber", pageNumber);
            cmd.Parameters.AddWithValue("@PageSize", pageSize);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            var students = new List<StudentMasterDTOs>();
            while (await reader.ReadAsync())
            {
                // Required text columns fall back to an empty string when NULL, while optional
                // ones stay null. RowNum is read as a 64-bit integer, so the procedure must return
                // it as bigint, the type ROW_NUMBER produces. A NULL ParentCount becomes 0.
                students.Add(new StudentMasterDTOs
                {
                    RowNum = reader.GetInt64(reader.GetOrdinal("RowNum")),
                    StudentId = reader.GetInt32(reader.GetOrdinal("StudentId")),
                    StudentNumber = reader["StudentNumber"] as string ?? string.Empty,
                    FirstName = reader["FirstName"] as string ?? string.Empty,
                    LastName = reader["LastName"] as string ?? string.Empty,
                    OtherName = reader["OtherName"] as string,
                    Gender = reader["Gender"] as string,
                    DefaultClass = reader["DefaultClass"] as string,
                    DefaultStream = reader["DefaultStream"] as string,
                    DefaultSection = reader["DefaultSection"] as string,
                    DefaultHouse = reader["DefaultHouse"] as string,
                    LIN = reader["LIN"] as string,
                    PaymentCode = reader["PaymentCode"] as string,
                    EntryDate = reader["EntryDate"] as DateTime?,
                    Status = reader["Status"] as string,
                    ParentCount = reader["ParentCount"] != DBNull.Value ? Convert.ToInt32(reader["ParentCount"]) : 0,
                    PrimaryParentName = reader["PrimaryParentName"] as string
                });
            }

            // The total comes from a second result set: its first row's first column is read as a
            // 32-bit int. The procedure must return that set with a row, or GetInt32 throws. For
            // example, a page of 20 rows with TotalCount 45 lets the caller work out three pages.
            await reader.NextResultAsync();
            await reader.ReadAsync();
            var totalCount = reader.GetInt32(0);

            return new PagedResult<StudentMasterDTOs> { Data = students, TotalCount = totalCount };
        }


        public async Task<StudentDTO> GetStudentByNumberAsync(string studentNumber)
        {
            // Reuses the paged list procedure with the student number as the search text and no
            // paging parameters. Only a row whose student number equals the requested one is
            // returned, and no such row yields null.
            var result = await this.ExecuteStoredProcedureQueryAsync<StudentDTO>("asst_LoadStudentMaster", 
                new SqlParameter("@Search", studentNumber), 
                new SqlParameter("@Status", DBNull.Value)
            );
            // Filters the mapped rows to an exact match that ignores case, so "s001" matches a
            // stored "S001"; a search hit that only partly matches is dropped.
            return result.FirstOrDefault(s => string.Equals(s.StudentNumber, studentNumber, StringComparison.OrdinalIgnoreCase));
        }

        public async Task<bool> DeleteStudentAsync(string studentNumber)
        {
            // True only when the procedure reports a deleted row, as in StudentMasterRepositorySP.
            var rowsAffected = await ExecuteStoredProcedureAsync("asst_DeleteStudent", new SqlParameter("@StudentNumber", studentNumber));
            // Logged after every call that does not throw; the returned boolean reflects the
            // affected-row count.
            _logger.LogInformation("Deleted student with number {StudentNumber}", studentNumber);
            return rowsAffected > 0;
        }

        public async Task<IEnumerable<StudentDTO>> GetStudentsByTermAsync(string academicYear, string term)
        {
            // Rows are mapped by MapReaderTo, so columns without a same-named property on
            // StudentDTO are ignored.
            var students = await this.ExecuteStoredProcedureQueryAsync<StudentDTO>("asst_GetStudentsByTerm", 
                new SqlParameter("@AcademicYear", academicYear), 
                new SqlParameter("@Term", term)
            );
            return students;
        }

        public async Task<StudentDTO> GetStudentByYearTermClassStreamNumberAsync(string academicYear, string term, string className, string stream, string studentNumber)
        {
            // A null stream is sent as SQL NULL. The first mapped row is returned, or null when
            // the procedure returns none.
            var result = await this.ExecuteStoredProcedureQueryAsync<StudentDTO>("asst_GetStudentByYearTermClassStreamNumber", 
                new SqlParameter("@AcademicYear", academicYear), 
                new SqlParameter("@Term", term), 
                new SqlParameter("@Class", className), 
                new SqlParameter("@Stream", (object?)stream ?? DBNull.Value),
                new SqlParameter("@StudentNumber", studentNumber)
            );
            return result.FirstOrDefault();
        }

        public async Task<string> GetNextStudentNumberAsync()
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            using var command = new SqlCommand("asst_GetNextStudentNumber", connection);
            command.CommandType = System.Data.CommandType.StoredProcedure;

            using var reader = await command.ExecuteReaderAsync();
            // Only the first row is read, and no row at all throws. A NULL NextStudentNumber turns
            // into an empty string through ToString rather than reaching the throw.
            if (await reader.ReadAsync())
            {
                return reader["NextStudentNumber"].ToString() ?? throw new InvalidOperationException("Failed to generate student number.");
            }

            throw new InvalidOperationException("Failed to generate student number.");
        }

        public async Task<bool> AddStudentToTermAsync(StudentTermCreateDTO termInfo)
        {
            // The affected-row count is discarded, so the result is true whenever the procedure
            // completes; failures reach the caller as exceptions from the data provider. A null
            // stream or student number is sent as SQL NULL.
            await ExecuteStoredProcedureAsync("asst_AddStudentsToTerm",
                new SqlParameter("@AcademicYear", termInfo.AcademicYear),
                new SqlParameter("@Term", termInfo.Term),
                new SqlParameter("@Class", termInfo.Class),
                new SqlParameter("@Stream", (object?)termInfo.Stream ?? DBNull.Value),
                new SqlParameter("@StudentNumber", (object?)termInfo.StudentNumber ?? DBNull.Value));
            return true;
        }

        public async Task<bool> ExcludeStudentFromTermAsync(string studentNumber, string academicYear, string term, string className)
        {
            // Like AddStudentToTermAsync, returns true whenever the call finishes without an
            // exception.
            await ExecuteStoredProcedureAsync("asst_ExcludeStudentFromTerm",
                new SqlParameter("@StudentNumber", studentNumber),
                new SqlParameter("@AcademicYear", academicYear),
                new SqlParameter("@Term", term),
                new SqlParameter("@Class", className));
            return true;
        }

        public async Task<bool> UpdateStudentTermInfoAsync(int studentTermId, string? stream, string? residence, string? house)
        {
            // Each null argument is sent as SQL NULL; the result is true whenever the call
            // completes without an exception.
            await ExecuteStoredProcedureAsync("asst_UpdateStudentTermInfo",
                new SqlParameter("@StudentTermId", studentTermId),
                new SqlParameter("@Stream", (object?)stream ?? DBNull.Value),
                new SqlParameter("@Residence", (object?)residence ?? DBNull.Value),
                new SqlParameter("@House", (object?)house ?? DBNull.Value));
            return true;
        }

        public async Task<IEnumerable<StudentDTO>> GetStudentsNotInTermAsync(string academicYear, string term)
        {
            var students = await this.ExecuteStoredProcedureQueryAsync<StudentDTO>("asst_GetStudentsNotInTerm",
                new SqlParameter("@AcademicYear", academicYear),
                new SqlParameter("@Term", term));
            return students;
        }

        public async Task<int> GetTotalStudentsCountAsync(string academicYear, string term)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            using var command = new SqlCommand("asst_GetTotalStudents", connection);
            command.CommandType = System.Data.CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@AcademicYear", academicYear);
            command.Parameters.AddWithValue("@Term", term);

            using var reader = await command.ExecuteReaderAsync();
            // When the procedure returns no row the count is 0.
            if (await reader.ReadAsync())
            {
                return Convert.ToInt32(reader["TotalStudents"]);
            }

            return 0;
        }

        public async Task<IEnumerable<ClassStatsDTO>> GetStudentsByClassStatsAsync(string academicYear, string term)
        {
            // The Class and StudentCount columns reach ClassStatsDTO by name through MapReaderTo.
            var results = await this.ExecuteStoredProcedureQueryAsync<ClassStatsDTO>("asst_GetStudentsByClass",
                new SqlParameter("@AcademicYear", academicYear),
                new SqlParameter("@Term", term));
            return results;
        }

        public async Task<IEnumerable<DashboardStreamStatsDTO>> GetStudentsByStreamStatsAsync(string academicYear, string term)
        {
            var results = await this.ExecuteStoredProcedureQueryAsync<DashboardStreamStatsDTO>("asst_GetStudentsByStream",
                new SqlParameter("@AcademicYear", academicYear),
                new SqlParameter("@Term", term));
            return results;
        }

        /// <summary>
        /// The reader moves through three result sets strictly in order: total, per class, then per
        /// class and stream. The procedure must return them in that order, or values land in the
        /// wrong lists. Omitted class or stream filters are sent as SQL NULL.
        /// </summary>
        public async Task<DashboardStatsDTO> GetDashboardStatsAsync(string academicYear, string term, string className = null, string stream = null)
        {
            var stats = new DashboardStatsDTO();
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            using var command = new SqlCommand("asst_GetStudentDashboardStats", connection);
            command.CommandType = System.Data.CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@AcademicYear", academicYear);
            command.Parameters.AddWithValue("@Term", term);
            command.Parameters.AddWithValue("@Class", (object?)className ?? DBNull.Value);
            command.Parameters.AddWithValue("@Stream", (object?)stream ?? DBNull.Value);

            using var reader = await command.ExecuteReaderAsync();

            // Result Set 1: Total Students
            if (await reader.ReadAsync())
            {
                stats.TotalStudents = Convert.ToInt32(reader["TotalStudents"]);
            }

            // Result Set 2: By Class
            reader.NextResult();
            // A NULL Class reads as an empty string, because DBNull.ToString returns one.
            stats.ByClass = new List<ClassStatsDTO>();
            while (reader.Read())
            {
                stats.ByClass.Add(new ClassStatsDTO
                {
                    Class = reader["Class"].ToString() ?? string.Empty,
                    StudentCount = Convert.ToInt32(reader["StudentCount"])
                });
            }

            // Result Set 3: By Class and Stream
            reader.NextResult();
            // This list is filled from the third result set; NULL Class or Stream values again
            // become empty strings.
            stats.ByClassAndStream = new List<DashboardStreamStatsDTO>();
            while (reader.Read())
            {
                stats.ByClassAndStream.Add(new DashboardStreamStatsDTO
                {
                    Class = reader["Class"].ToString() ?? string.Empty,
                    Stream = reader["Stream"].ToString() ?? string.Empty,
                    StudentCount = Convert.ToInt32(reader["StudentCount"])
                });
            }

            return stats;
        }

        /// <summary>
        /// Returns the count reported by ExecuteNonQueryAsync. The connection is disposed when the
        /// method exits, whether it returns or throws.
        /// </summary>
        private async Task<int> ExecuteStoredProcedureAsync(string procedureName, params SqlParameter[] parameters)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            using var command = new SqlCommand(procedureName, connection);
            command.CommandType = System.Data.CommandType.StoredProcedure;
            // A SqlParameter can sit in only one command's collection at a time; callers build
            // fresh parameters for each call, so they are never shared.
            command.Parameters.AddRange(parameters);

            return await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Reads only the first result set and copies every row into a list before returning. A
        /// lazily produced sequence would be read after the reader and connection had already been
        /// disposed.
        /// </summary>
        private async Task<IEnumerable<T>> ExecuteStoredProcedureQueryAsync<T>(string procedureName, params SqlParameter[] parameters)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            using var command = new SqlCommand(procedureName, connection);
            command.CommandType = System.Data.CommandType.StoredProcedure;
            command.Parameters.AddRange(parameters);

            using var reader = await command.ExecuteReaderAsync();
            var results = new List<T>();

            while (await reader.ReadAsync())
            {
                var result = MapReaderTo<T>(reader);
                results.Add(result);
            }

            return results;
        }
        /// <summary>
        /// Builds one T from the current row. Public properties are matched to columns by name,
        /// ignoring case; columns without a property, and properties without a column, are skipped.
        /// </summary>
        private static T MapReaderTo<T>(SqlDataReader reader)
        {
            // T must have a public parameterless constructor; any property the row does not set
            // keeps the value that constructor gives it.
            var instance = Activator.CreateInstance<T>();
            var properties = typeof(T).GetProperties();
            // Rebuilt for every row, because the helper takes only the reader and keeps no state.
            var availableColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                availableColumns.Add(reader.GetName(i));
            }

            foreach (var prop in properties)
            {
                try
                {
                    var colName = availableColumns.FirstOrDefault(c => c.Equals(prop.Name, StringComparison.OrdinalIgnoreCase));
                    if (colName != null)
                    {
                        var ordinal = reader.GetOrdinal(colName);
                        // NULL columns are skipped, leaving the property at its default, for
                        // example null for a string or 0 for an int.
                        if (ordinal >= 0 && !reader.IsDBNull(ordinal))
                        {
                            var value = reader.GetValue(ordinal);
                            // Nullable property types are converted to their underlying type, so
                            // an int? property converts its value as an int.
                            var targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;

                            if (value is DBNull)
                            {
                                prop.SetValue(instance, null);
                            }
                            else if (targetType == typeof(bool) && value is int intVal)
                            {
                                // An int column maps to a bool property as true only when it
                                // equals 1, so both 0 and 2 give false.
                                prop.SetValue(instance, intVal == 1);
                            }
                            else if (targetType.IsEnum && value is int iVal)
                            {
                                // An int becomes the enum member with that underlying value; 3 is
                                // stored as (T)3 even when no member is defined for it.
                                prop.SetValue(instance, Enum.ToObject(targetType, iVal));
                            }
                            else
                            {
                                // All other values go through Convert.ChangeType. A decimal 12.0
                                // fills an int property as 12, and a string "7" is parsed into an
                                // int. Values that cannot convert throw and are caught below.
                                prop.SetValue(instance, Convert.ChangeType(value, targetType));
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Mapping failures for a single property are ignored so the remaining properties still load
                }
            }

            return instance;
        }
    }
}

/*
 * Reads, rebuilds and deletes rows of dbo.ReportCardCache over the context's own database
 * connection, using inline SQL for counts, statistics and deletes and stored procedures for
 * refreshes. Each method opens that connection only when it is closed, builds a raw command on it,
 * and adds typed parameters through the AddParameter overloads, which turn C# null into DBNull.
 * The year, term, class and stream filters are sized 20, 20, 50 and 50 in every call. Apart from
 * CacheExistsAsync, errors are rethrown as a plain Exception whose message is a prefix followed by
 * the original message.
 */
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Assessment.ReportCache;
using System.Data;

namespace LanvoVik.Repositories
{
    public class ReportCacheRepository : IReportCacheRepository
    {
        private readonly SchoolDbContext _context;
        public ReportCacheRepository(SchoolDbContext context)
        {
            _context = context;
        }
        /// <summary>
        /// Any exception, including a failed open or a missing table, is caught and reported as
        /// false, so false covers both an empty cache and an error.
        /// </summary>
        public async Task<bool> CacheExistsAsync()
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                // The connection belongs to the context, so it is opened only when closed and
                // reused as it is when already open.
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT COUNT(*) FROM dbo.ReportCardCache";
                var count = await command.ExecuteScalarAsync();
                // The COUNT comes back as an object; any value above zero means the cache holds at
                // least one row.
                return Convert.ToInt32(count) > 0;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Runs dbo.sp_Refresh_ReportCardCache for one year, term, class and stream, or with
        /// refreshAll, and maps the procedure's first result row to a CacheRefreshResultDto; when
        /// no row comes back, the FAILED result at the end is returned.
        /// </summary>
        public async Task<CacheRefreshResultDto> RefreshCacheAsync(string academicYear, string term, string class_, string stream, bool refreshAll = false)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();
                using var command = connection.CreateCommand();
                command.CommandText = "dbo.sp_Refresh_ReportCardCache";
                command.CommandType = CommandType.StoredProcedure;
                // 600 seconds raises the ADO.NET default of 30 seconds, so a long rebuild is not
                // cut off by the client.
                command.CommandTimeout = 600;
                AddParameter(command, "@AcademicYear", DbType.String, 20, academicYear);
                AddParameter(command, "@Term", DbType.String, 20, term);
                AddParameter(command, "@Class", DbType.String, 50, class_);
                AddParameter(command, "@Stream", DbType.String, 50, stream);
                // refreshAll is a bool, so this call binds to the bool overload rather than the
                // object one, and no size is set.
                AddParameter(command, "@RefreshAll", DbType.Boolean, refreshAll);
                using var reader = await command.ExecuteReaderAsync();
                // Only the first row is read: column 0 is rows affected, 1 the duration in
                // seconds, 2 the message and 3 the status; a NULL in any of them makes its Get
                // call throw, and the catch below wraps that error.
                if (await reader.ReadAsync())
                {
                    // RefreshDate comes from the application's local clock, not from the
                    // procedure.
                    return new CacheRefreshResultDto
                    {
                        RowsAffected = reader.GetInt32(0),
                        DurationSeconds = reader.GetInt32(1),
                        Message = reader.GetString(2),
                        Status = reader.GetString(3),
                        RefreshDate = DateTime.Now
                    };
                }
            }
            catch (Exception ex)
            {
                // The new exception keeps only the original message text, placed after a prefix.
                throw new Exception($"Error refreshing cache: {ex.Message}");
            }
            return new CacheRefreshResultDto { Status = "FAILED", Message = "No result returned from stored procedure", RefreshDate = DateTime.Now };
        }
        /// <summary>
        /// Returns one summary over all cache rows with a non-null CacheDate: distinct students,
        /// total rows, distinct year-term-class combinations, oldest and newest CacheDate, and the
        /// oldest row's age in minutes.
        /// </summary>
        public async Task<CacheStatisticsDto> GetCacheStatisticsAsync()
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();
                using var command = connection.CreateCommand();
                // With no GROUP BY, these aggregates yield one row even on an empty table: the
                // counts are 0, MIN, MAX and DATEDIFF are NULL, and IsCacheReady is 0.
                // ClassCombinations counts distinct concatenations, so year Y1, term T1 and class
                // C2 form the single key Y1T1C2.
                command.CommandText = @"
                        SELECT 
                            COUNT(DISTINCT StudentTermId) AS StudentCount,
                            COUNT(*) AS TotalRows,
                            COUNT(DISTINCT AcademicYear + Term + Class) AS ClassCombinations,
                            MIN(CacheDate) AS CacheCreated,
                            DATEDIFF(MINUTE, MIN(CacheDate), GETDATE()) AS CacheAgeMinutes,
                            MAX(CacheDate) AS LastRefreshed,
                            CASE WHEN COUNT(*) > 0 THEN 1 ELSE 0 END AS IsCacheReady
                        FROM dbo.ReportCardCache
                        WHERE CacheDate IS NOT NULL";
                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    // For an empty cache this gives counts of 0, CacheCreated null,
                    // CacheAgeMinutes 0, LastRefreshed set to the current local time and
                    // IsCacheReady false.
                    return new CacheStatisticsDto
                    {
                        StudentCount = reader.GetInt32(0),
                        TotalRows = reader.GetInt32(1),
                        ClassCombinations = reader.GetInt32(2),
                        CacheCreated = reader.IsDBNull(3) ? null : reader.GetDateTime(3),
                        CacheAgeMinutes = reader.IsDBNull(4) ? 0 : reader.GetInt32(4),
                        LastRefreshed = reader.IsDBNull(5) ? DateTime.Now : reader.GetDateTime(5),
                        IsCacheReady = reader.GetInt32(6) == 1
                    };
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting cache statistics: {ex.Message}");
            }
            return new CacheStatisticsDto { StudentCount = 0, TotalRows = 0, ClassCombinations = 0, IsCacheReady = false };
        }
        /// <summary>
        /// Lists one entry per year, term, class and stream found in the cache, ordered by those
        /// columns, with its distinct student count, row count, newest CacheDate and that date's
        /// age in minutes; unlike the statistics query, rows with a NULL CacheDate are not filtered
        /// out.
        /// </summary>
        public async Task<List<CacheSummaryDto>> GetCacheSummaryAsync()
        {
            var summaries = new List<CacheSummaryDto>();
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();
                using var command = connection.CreateCommand();
                command.CommandText = @"
                        SELECT 
                            AcademicYear,
                            Term,
                            Class,
                            Stream,
                            COUNT(DISTINCT StudentTermId) AS StudentCount,
                            COUNT(*) AS SubjectRecords,
                            MAX(CacheDate) AS CacheDate,
                            DATEDIFF(MINUTE, MAX(CacheDate), GETDATE()) AS CacheAgeMinutes
                        FROM dbo.ReportCardCache
                        GROUP BY AcademicYear, Term, Class, Stream
                        ORDER BY AcademicYear, Term, Class, Stream";
                // An empty table gives an empty list. Only Stream is checked for NULL; the other
                // columns are read directly, so a NULL in any of them makes its Get call throw and
                // the whole call fails through the catch below.
                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    summaries.Add(new CacheSummaryDto
                    {
                        AcademicYear = reader.GetString(0),
                        Term = reader.GetString(1),
                        Class = reader.GetString(2),
                        Stream = reader.IsDBNull(3) ? null : reader.GetString(3),
                        StudentCount = reader.GetInt32(4),
                        SubjectRecords = reader.GetInt32(5),
                        CacheDate = reader.GetDateTime(6),
                        CacheAgeMinutes = reader.GetInt32(7)
                    });
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting cache summary: {ex.Message}");
            }
            return summaries;
        }
        public async Task<int> GetCachedStudentCountAsync(string academicYear, string term, string class_, string stream = null)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();
                using var command = connection.CreateCommand();
                command.CommandText = @"
                        SELECT COUNT(DISTINCT StudentTermId)
                        FROM dbo.ReportCardCache
                        WHERE AcademicYear = @AcademicYear
                          AND Term = @Term
                          AND Class = @Class
                          AND (@Stream IS NULL OR Stream = @Stream)";
                AddParameter(command, "@AcademicYear", DbType.String, 20, academicYear);
                AddParameter(command, "@Term", DbType.String, 20, term);
                AddParameter(command, "@Class", DbType.String, 50, class_);
                AddParameter(command, "@Stream", DbType.String, 50, stream);
                var result = await command.ExecuteScalarAsync();
                // COUNT without GROUP BY always returns one row, so filters that match nothing
                // give 0 rather than a null scalar.
                return Convert.ToInt32(result);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting cached student count: {ex.Message}");
            }
        }
        /// <summary>
        /// A failure in the count is not turned into false; it reaches the caller as the wrapped
        /// Exception.
        /// </summary>
        public async Task<bool> IsCacheValidForFiltersAsync(string academicYear, string term, string class_, string stream = null)
        {
            var count = await GetCachedStudentCountAsync(academicYear, term, class_, stream);
            return count > 0;
        }
        /// <summary>
        /// Deletes rows that match each non-null filter; a null filter drops out of the WHERE
        /// clause, so a call with no arguments deletes every row. For example, term "T1" with the
        /// other filters null removes the T1 rows of every year, class and stream.
        /// </summary>
        public async Task<bool> ClearCacheAsync(string academicYear = null, string term = null, string class_ = null, string stream = null)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();
                using var command = connection.CreateCommand();
                command.CommandText = @"
                        DELETE FROM dbo.ReportCardCache
                        WHERE (@AcademicYear IS NULL OR AcademicYear = @AcademicYear)
                          AND (@Term IS NULL OR Term = @Term)
                          AND (@Class IS NULL OR Class = @Class)
                          AND (@Stream IS NULL OR Stream = @Stream)";
                AddParameter(command, "@AcademicYear", DbType.String, 20, academicYear);
                AddParameter(command, "@Term", DbType.String, 20, term);
                AddParameter(command, "@Class", DbType.String, 50, class_);
                AddParameter(command, "@Stream", DbType.String, 50, stream);
                var rowsAffected = await command.ExecuteNonQueryAsync();
                // False means nothing matched, which includes an already-empty cache; it does not
                // signal an error.
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error clearing cache: {ex.Message}");
            }
        }
        /// <summary>
        /// Runs dbo.sp_Refresh_TermCache for one year, term and class with an optional category,
        /// writes a description of the call to the console, and returns the procedure's first row
        /// together with that description.
        /// </summary>
        public async Task<CacheRefreshResultDto> RefreshCacheWithCategoryAsync(
        string academicYear,
        string term,
        string class_,
        string category
    )
        {
            try
            {
                // For display purposes
                string displayCategory = string.IsNullOrWhiteSpace(category) ? "ALL" : category;

                // Build the query string for logging
                string query = "Executing";
                // Argument values go into this text unchanged; it is used only for the console
                // line and the returned QueryParameters, never sent as SQL.
                string parameters = $"Year = '{academicYear}', Term = '{term}', Class = '{class_}', Category = '{displayCategory}'";

                // This line is written before the connection is opened, so it appears even when
                // the open or the procedure fails.
                Console.WriteLine($"=== EXECUTING: {query} {parameters} ===");

                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "dbo.sp_Refresh_TermCache";
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 600;

                AddParameter(command, "@AcademicYear", DbType.String, 20, academicYear);
                AddParameter(command, "@Term", DbType.String, 20, term);
                AddParameter(command, "@Class", DbType.String, 50, class_);

                // Pass NULL instead of "ALL" to the stored procedure
                if (string.IsNullOrWhiteSpace(category))
                {
                    // Whitespace-only input counts as blank too, so "  " is sent as NULL, matching
                    // the ALL shown in the logged text.
                    AddParameter(command, "@Category", DbType.String, 50, DBNull.Value);
                }
                else
                {
                    AddParameter(command, "@Category", DbType.String, 50, category);
                }

                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    // ExecutedQuery holds the word "Executing" here, while the fallback result
                    // below stores the procedure name.
                    return new CacheRefreshResultDto
                    {
                        RowsAffected = reader.GetInt32(0),
                        DurationSeconds = reader.GetInt32(1),
                        Message = reader.GetString(2),
                        Status = reader.GetString(3),
                        RefreshDate = DateTime.Now,
                        ExecutedQuery = query,
                        QueryParameters = parameters
                    };
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error refreshing cache with category: {ex.Message}");
            }
            // This text uses the raw category rather than the display value, so a null category
            // appears as '' instead of 'ALL'.
            return new CacheRefreshResultDto
            {
                Status = "FAILED",
                Message = "No result returned",
                RefreshDate = DateTime.Now,
                ExecutedQuery = "dbo.sp_Refresh_TermCache",
                QueryParameters = $"Year = '{academicYear}', Term = '{term}', Class = '{class_}', Category = '{category}'"
            };
        }

        public async Task<CacheRefreshResultDto> RefreshCacheWithStreamAsync(
            string academicYear,
            string term,
            string class_,
            string stream
        )
        {
            try
            {
                // For display purposes
                string displayStream = string.IsNullOrWhiteSpace(stream) ? "ALL" : stream;

                // Build the query string for logging
                string query = "Executing";
                string parameters = $"Year = '{academicYear}', Term = '{term}', Class = '{class_}', Stream = '{displayStream}'";

                Console.WriteLine($"=== EXECUTING: {query} {parameters} ===");

                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "dbo.sp_Refresh_TermCache";
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 600;

                AddParameter(command, "@AcademicYear", DbType.String, 20, academicYear);
                AddParameter(command, "@Term", DbType.String, 20, term);
                AddParameter(command, "@Class", DbType.String, 50, class_);

                // Pass NULL instead of an empty stream to the stored procedure
                if (string.IsNullOrWhiteSpace(stream))
                {
                    AddParameter(command, "@Stream", DbType.String, 50, DBNull.Value);
                }
                else
                {
                    AddParameter(command, "@Stream", DbType.String, 50, stream);
                }

                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    return new CacheRefreshResultDto
                    {
                        RowsAffected = reader.GetInt32(0),
                        DurationSeconds = reader.GetInt32(1),
                        Message = reader.GetString(2),
                        Status = reader.GetString(3),
                        RefreshDate = DateTime.Now,
                        ExecutedQuery = query,
                        QueryParameters = parameters
                    };
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error refreshing cache with Stream: {ex.Message}");
            }
            // As in the category variant, this text uses the raw stream argument, so a null stream
            // appears as ''.
            return new CacheRefreshResultDto
            {
                Status = "FAILED",
                Message = "No result returned",
                RefreshDate = DateTime.Now,
                ExecutedQuery = "dbo.sp_Refresh_TermCache",
                QueryParameters = $"Year = '{academicYear}', Term = '{term}', Class = '{class_}', Stream = '{stream}'"
            };
        }


        // Helper method to safely add parameters
        private void AddParameter(System.Data.Common.DbCommand command, string name, DbType type, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;

            if (value == null)
            {
                // ADO.NET providers such as SqlClient do not send a parameter whose Value is null,
                // so DBNull.Value is needed to pass SQL NULL.
                parameter.Value = DBNull.Value;
            }
            else
            {
                parameter.Value = value;
            }

            command.Parameters.Add(parameter);
        }

        private void AddParameter(System.Data.Common.DbCommand command, string name, DbType type, int size, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            // A size of 0 or less leaves Size unset, so the provider infers it from the value;
            // every call in this class passes 20 or 50.
            if (size > 0)
                parameter.Size = size;
            // DBNull.Value passed by the refresh methods is not a C# null, so it is assigned
            // unchanged by the else branch.
            if (value == null)
            {
                parameter.Value = DBNull.Value;
            }
            else
            {
                parameter.Value = value;
            }

            command.Parameters.Add(parameter);
        }

        private void AddParameter(System.Data.Common.DbCommand command, string name, DbType type, bool value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            // A bool cannot be null, so no DBNull check or size is needed.
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

    }
}

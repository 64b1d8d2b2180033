/*
 * Reads and writes report-card data in SQL Server through stored procedures: report comments keyed
 * by academic year, term and class, term start and end dates, and the students who get a
 * report-card header. Every method opens its own SqlConnection from one connection string and runs
 * a single stored procedure. It then either ignores the result or maps each row to a DTO by column
 * name. No state is shared between calls except that string, so the methods can be called in any
 * order.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Reports;
using System.Data;

namespace LanvoVik.Repositories.Assessment
{
    /// <summary>
    /// Repository for Assessment Reports operations using ADO.NET and stored procedures
    /// </summary>
    public class ReportsRepository : IReportsRepository
    {
        private readonly SchoolDbContext _context;
        /// <summary>
        /// Read once in the constructor and reused by every method to build a fresh connection per
        /// call, so no connection outlives a single method.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Only the connection string is taken from the EF Core context; all queries below go
        /// through plain ADO.NET, not through the context's change tracking.
        /// </summary>
        public ReportsRepository(SchoolDbContext context)
        {
            _context = context;
            // Throwing here makes a context with no connection string fail when the repository is
            // built, not later inside the first query.
            _connectionString = context.Database.GetConnectionString()
                ?? throw new InvalidOperationException("Database connection string is not configured.");
        }

        #region Report Comments Operations

        /// <summary>
        /// Save report comment using rpt_SaveReportComment stored procedure
        /// </summary>
        public async Task SaveReportCommentAsync(SaveReportCommentDto comment)
        {
            // Both `using var` declarations dispose at the end of the method, returning the
            // connection to the SqlClient pool even if the procedure throws.
            using var connection = new SqlConnection(_connectionString);
            using var command = new SqlCommand("rpt_SaveReportComment", connection)
            {
                CommandType = System.Data.CommandType.StoredProcedure
            };

            // AddWithValue infers each SQL type from the CLR value, so the DTO's property types
            // decide how the values are sent.
            command.Parameters.AddWithValue("@AcademicYear", comment.AcademicYear);
            command.Parameters.AddWithValue("@Term", comment.Term);
            command.Parameters.AddWithValue("@Class", comment.Class);
            // A bare null parameter value is not sent as SQL NULL by SqlClient, so optional
            // strings become DBNull.Value; the cast to object? lets both sides of ?? share a type.
            command.Parameters.AddWithValue("@Stream", (object?)comment.Stream ?? DBNull.Value);
            command.Parameters.AddWithValue("@CommentType", comment.CommentType);
            command.Parameters.AddWithValue("@MinMark", comment.MinMark);
            command.Parameters.AddWithValue("@MaxMark", comment.MaxMark);
            command.Parameters.AddWithValue("@ConditionType", (object?)comment.ConditionType ?? DBNull.Value);
            command.Parameters.AddWithValue("@ConditionValue", (object?)comment.ConditionValue ?? DBNull.Value);
            command.Parameters.AddWithValue("@CommentText", comment.CommentText);

            // The connection is opened only after all parameters are set, so it stays open just
            // for the execute.
            await connection.OpenAsync();
            // The affected-row count is discarded, so a save that changes nothing still completes
            // without error.
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Get report comments using rpt_GetReportComments stored procedure
        /// </summary>
        public async Task<IEnumerable<ReportCommentDTO>> GetReportCommentsAsync(GetReportCommentsDto filter)
        {
            // Returned as-is, so a filter that matches no rows yields an empty list, never null.
            var comments = new List<ReportCommentDTO>();

            using var connection = new SqlConnection(_connectionString);
            using var command = new SqlCommand("rpt_GetReportComments", connection)
            {
                CommandType = System.Data.CommandType.StoredProcedure
            };

            // Only year, term and class are sent; stream, comment type and mark ranges are not
            // part of this filter.
            command.Parameters.AddWithValue("@AcademicYear", filter.AcademicYear);
            command.Parameters.AddWithValue("@Term", filter.Term);
            command.Parameters.AddWithValue("@Class", filter.Class);

            await connection.OpenAsync();
            // Declared after the connection, so it is disposed first, before the connection
            // closes.
            using var reader = await command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                // Columns are found by name with GetOrdinal, so column order in the result set
                // does not matter but the names must match. Nullable columns are checked with
                // IsDBNull first because GetString and GetDecimal throw on SQL NULL; the other
                // columns are read directly and a NULL in them would throw.
                comments.Add(new ReportCommentDTO
                {
                    CommentId = reader.GetInt32(reader.GetOrdinal("CommentId")),
                    AcademicYear = reader.GetString(reader.GetOrdinal("AcademicYear")),
                    Term = reader.GetString(reader.GetOrdinal("Term")),
                    Class = reader.GetString(reader.GetOrdinal("Class")),
                    Stream = reader.IsDBNull(reader.GetOrdinal("Stream")) ? null : reader.GetString(reader.GetOrdinal("Stream")),
                    CommentType = reader.GetString(reader.GetOrdinal("CommentType")),
                    MinMark = !reader.IsDBNull(reader.GetOrdinal("MinMark"))
                        ? reader.GetDecimal(reader.GetOrdinal("MinMark")) : null,
                    MaxMark = !reader.IsDBNull(reader.GetOrdinal("MaxMark"))
                        ? reader.GetDecimal(reader.GetOrdinal("MaxMark")) : null,
                    ConditionType = reader.IsDBNull(reader.GetOrdinal("ConditionType")) ? null : reader.GetString(reader.GetOrdinal("ConditionType")),
                    ConditionValue = reader.IsDBNull(reader.GetOrdinal("ConditionValue")) ? null : reader.GetString(reader.GetOrdinal("ConditionValue")),
                    CommentText = reader.GetString(reader.GetOrdinal("CommentText")),
                    IsActive = reader.GetBoolean(reader.GetOrdinal("IsActive"))
                });
            }

            return comments;
        }

        /// <summary>
        /// Delete report comment using rpt_DeleteReportComments stored procedure
        /// </summary>
        public async Task DeleteReportCommentAsync(int commentId)
        {
            // Each delete runs in its own connection and implicit transaction; no row count is
            // returned, so deleting a missing id is silent here.
            using var connection = new SqlConnection(_connectionString);
            using var command = new SqlCommand("rpt_DeleteReportComments", connection)
            {
                CommandType = System.Data.CommandType.StoredProcedure
            };

            // The id is the only input, so exactly which rows go depends on the procedure's
            // handling of @CommentId.
            command.Parameters.AddWithValue("@CommentId", commentId);

            await connection.OpenAsync();
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Get single report comment by ID
        /// </summary>
        public async Task<ReportCommentDTO?> GetReportCommentByIdAsync(int commentId)
        {
            using var connection = new SqlConnection(_connectionString);
            using var command = new SqlCommand("rpt_GetReportComments", connection)
            {
                CommandType = System.Data.CommandType.StoredProcedure
            };

            // Same procedure as the list query, but only @CommentId is supplied; year, term and
            // class are not passed.
            command.Parameters.AddWithValue("@CommentId", commentId);

            await connection.OpenAsync();
            using var reader = await command.ExecuteReaderAsync();

            // Only the first row is read; any further rows the procedure returns are ignored.
            if (await reader.ReadAsync())
            {
                // Mirrors the row mapping in GetReportCommentsAsync; a change to the columns must
                // be made in both places.
                return new ReportCommentDTO
                {
                    CommentId = reader.GetInt32(reader.GetOrdinal("CommentId")),
                    AcademicYear = reader.GetString(reader.GetOrdinal("AcademicYear")),
                    Term = reader.GetString(reader.GetOrdinal("Term")),
                    Class = reader.GetString(reader.GetOrdinal("Class")),
                    Stream = reader.IsDBNull(reader.GetOrdinal("Stream")) ? null : reader.GetString(reader.GetOrdinal("Stream")),
                    CommentType = reader.GetString(reader.GetOrdinal("CommentType")),
                    MinMark = !reader.IsDBNull(reader.GetOrdinal("MinMark"))
                        ? reader.GetDecimal(reader.GetOrdinal("MinMark")) : null,
                    MaxMark = !reader.IsDBNull(reader.GetOrdinal("MaxMark"))
                        ? reader.GetDecimal(reader.GetOrdinal("MaxMark")) : null,
                    ConditionType = reader.IsDBNull(reader.GetOrdinal("ConditionType")) ? null : reader.GetString(reader.GetOrdinal("ConditionType")),
                    ConditionValue = reader.IsDBNull(reader.GetOrdinal("ConditionValue")) ? null : reader.GetString(reader.GetOrdinal("ConditionValue")),
                    CommentText = reader.GetString(reader.GetOrdinal("CommentText")),
                    IsActive = reader.GetBoolean(reader.GetOrdinal("IsActive"))
                };
            }

            // Null signals that the procedure returned no row for this id.
            return null;
        }

        /// <summary>
        /// Update report comment using rpt_UpdateReportComments stored procedure
        /// </summary>
        public async Task UpdateReportCommentAsync(int commentId, SaveReportCommentDto comment)
        {
            using var connection = new SqlConnection(_connectionString);
            using var command = new SqlCommand("rpt_UpdateReportComments", connection)
            {
                CommandType = System.Data.CommandType.StoredProcedure
            };

            // The id comes first to identify the row; the remaining parameters match
            // SaveReportCommentAsync one for one, including the DBNull handling.
            command.Parameters.AddWithValue("@CommentId", commentId);
            command.Parameters.AddWithValue("@AcademicYear", comment.AcademicYear);
            command.Parameters.AddWithValue("@Term", comment.Term);
            command.Parameters.AddWithValue("@Class", comment.Class);
            command.Parameters.AddWithValue("@Stream", (object?)comment.Stream ?? DBNull.Value);
            command.Parameters.AddWithValue("@CommentType", comment.CommentType);
            command.Parameters.AddWithValue("@MinMark", comment.MinMark);
            command.Parameters.AddWithValue("@MaxMark", comment.MaxMark);
            command.Parameters.AddWithValue("@ConditionType", (object?)comment.ConditionType ?? DBNull.Value);
            command.Parameters.AddWithValue("@ConditionValue", (object?)comment.ConditionValue ?? DBNull.Value);
            command.Parameters.AddWithValue("@CommentText", comment.CommentText);

            // As with save, the affected-row count is discarded, so updating a missing id does not
            // raise an error here.
            await connection.OpenAsync();
            await command.ExecuteNonQueryAsync();
        }

        #endregion

        #region Term Setup Operations

        /// <summary>
        /// Set term dates using sch_SetTermDates stored procedure
        /// </summary>
        public async Task SetTermDatesAsync(SetTermDatesDto termDates)
        {
            using var connection = new SqlConnection(_connectionString);
            using var command = new SqlCommand("sch_SetTermDates", connection)
            {
                CommandType = System.Data.CommandType.StoredProcedure
            };

            // Year and term identify which term's dates are written; the three dates are passed
            // exactly as the DTO holds them.
            command.Parameters.AddWithValue("@AcademicYear", termDates.AcademicYear);
            command.Parameters.AddWithValue("@Term", termDates.Term);
            command.Parameters.AddWithValue("@TermBegin", termDates.TermBegin);
            command.Parameters.AddWithValue("@TermEnd", termDates.TermEnd);
            command.Parameters.AddWithValue("@NextTermBegin", termDates.NextTermBegin);

            await connection.OpenAsync();
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Get term setup using sch_GetTermDates stored procedure
        /// </summary>
        public async Task<TermSetupDto?> GetTermSetupAsync(string academicYear, string term)
        {
            using var connection = new SqlConnection(_connectionString);
            // Returns at most one TermSetupDto for the given year and term, or null if nothing
            // matches.
            using var command = new SqlCommand("sch_GetTermDates", connection)
            {
                CommandType = System.Data.CommandType.StoredProcedure
            };

            command.Parameters.AddWithValue("@AcademicYear", academicYear);
            command.Parameters.AddWithValue("@Term", term);

            await connection.OpenAsync();
            using var reader = await command.ExecuteReaderAsync();

            // Only the first row is used, so duplicate rows for a year and term would leave the
            // later ones unread.
            if (await reader.ReadAsync())
            {
                // Each of the three date columns may be NULL in the table and maps to a null
                // DateTime? instead of throwing from GetDateTime.
                return new TermSetupDto
                {
                    AcademicYear = reader.GetString(reader.GetOrdinal("AcademicYear")),
                    Term = reader.GetString(reader.GetOrdinal("Term")),
                    TermBegin = !reader.IsDBNull(reader.GetOrdinal("TermBegin"))
                        ? reader.GetDateTime(reader.GetOrdinal("TermBegin")) : null,
                    TermEnd = !reader.IsDBNull(reader.GetOrdinal("TermEnd"))
                        ? reader.GetDateTime(reader.GetOrdinal("TermEnd")) : null,
                    NextTermBegin = !reader.IsDBNull(reader.GetOrdinal("NextTermBegin"))
                        ? reader.GetDateTime(reader.GetOrdinal("NextTermBegin")) : null
                };
            }

            // Null means no setup row exists yet for that year and term.
            return null;
        }

        /// <summary>
        /// Get all term setups using sp_TermSetup stored procedure
        /// </summary>
        public async Task<IEnumerable<TermSetupDto>> GetAllTermSetupsAsync(string? academicYear = null)
        {
            // Stays empty when no rows come back, so callers get an empty sequence rather than
            // null.
            var termSetups = new List<TermSetupDto>();

            using var connection = new SqlConnection(_connectionString);
            using var command = new SqlCommand("sp_TermSetup", connection)
            {
                CommandType = System.Data.CommandType.StoredProcedure
            };

            // Null and "" are treated alike: for academicYear "" the parameter is left off
            // entirely, and the procedure runs with no year filter supplied.
            if (!string.IsNullOrEmpty(academicYear))
            {
                command.Parameters.AddWithValue("@AcademicYear", academicYear);
            }

            await connection.OpenAsync();
            using var reader = await command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                // Same date handling as GetTermSetupAsync, applied to every row in turn.
                termSetups.Add(new TermSetupDto
                {
                    AcademicYear = reader.GetString(reader.GetOrdinal("AcademicYear")),
                    Term = reader.GetString(reader.GetOrdinal("Term")),
                    TermBegin = !reader.IsDBNull(reader.GetOrdinal("TermBegin"))
                        ? reader.GetDateTime(reader.GetOrdinal("TermBegin")) : null,
                    TermEnd = !reader.IsDBNull(reader.GetOrdinal("TermEnd"))
                        ? reader.GetDateTime(reader.GetOrdinal("TermEnd")) : null,
                    NextTermBegin = !reader.IsDBNull(reader.GetOrdinal("NextTermBegin"))
                        ? reader.GetDateTime(reader.GetOrdinal("NextTermBegin")) : null
                });
            }

            return termSetups;
        }

        #endregion

        #region Student Information Operations

        /// <summary>
        /// Get student information using rpt_ReportCard_Header stored procedure
        /// </summary>
        public async Task<List<StudentInfoDTO>> GetStudentInfoAsync(string academicYear, string term, string @class, string? stream, string? category)
        {
            // One entry per row returned; an empty list when no students match.
            var students = new List<StudentInfoDTO>();

            using var connection = new SqlConnection(_connectionString);
            using var command = new SqlCommand("rpt_ReportCard_Header", connection)
            {
                CommandType = System.Data.CommandType.StoredProcedure
            };

            // Year, term and class are required inputs; stream and category narrow the result only
            // when given.
            command.Parameters.AddWithValue("@AcademicYear", academicYear);
            command.Parameters.AddWithValue("@Term", term);
            command.Parameters.AddWithValue("@Class", @class);
            // Null stream or category is sent as SQL NULL through DBNull.Value, as with the
            // optional comment fields.
            command.Parameters.AddWithValue("@Stream", (object?)stream ?? DBNull.Value);
            command.Parameters.AddWithValue("@Category", (object?)category ?? DBNull.Value);

            await connection.OpenAsync();
            using var reader = await command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                // StudentTermId uses GetInt32, which throws on NULL. The text columns go through
                // the indexer and ToString, and DBNull.ToString() returns an empty string, so a
                // NULL becomes "" and these properties are never null.
                students.Add(new StudentInfoDTO
                {
                    StudentTermId = reader.GetInt32(reader.GetOrdinal("StudentTermId")),
                    StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                    FirstName = reader["FirstName"]?.ToString() ?? "",
                    LastName = reader["LastName"]?.ToString() ?? "",
                    OtherName = reader["OtherName"]?.ToString() ?? "",
                    DefaultHouse = reader["DefaultHouse"]?.ToString() ?? "",
                    PaymentCode = reader["PaymentCode"]?.ToString() ?? "",
                    Class = reader["Class"]?.ToString() ?? "",
                    Stream = reader["Stream"]?.ToString() ?? "",
                    AcademicYear = reader["AcademicYear"]?.ToString() ?? "",
                    Term = reader["Term"]?.ToString() ?? "",
                    Category = reader["Category"]?.ToString() ?? ""
                });
            }

            // The concrete List is returned so callers can index and count without copying.
            return students;
        }

        #endregion
    }
}

/*
 * Reads and writes school attendance data in SQL Server through two routes. Register loading, the
 * current-session lookup, bulk session saving and the daily, weekly and monthly reports each open
 * their own SqlConnection and call a stored procedure, mapping reader columns by hand. Summaries,
 * calendars, statistics, trends and the holiday and activity create, read, update and delete
 * operations go through the EF Core context's raw SQL methods, which map result columns to DTO
 * properties by name. The only state shared between calls is the context, logger and connection
 * string captured in the constructor. Where a procedure returns several result sets, they must be
 * read in the order it emits them, because NextResultAsync only moves forward.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LanvoVik.Data;
using LanvoVik.DTOs.Attendance;
using LanvoVik.DTOs.Master;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace LanvoVik.Repositories.Attendance
{
    /// <summary>
    /// Public methods hold no state between calls. Each ADO.NET method disposes its connection,
    /// command and reader before returning, so nothing opened here outlives the call that opened
    /// it.
    /// </summary>
    public class AttendanceRepositorySP : IAttendanceRepository
    {
        /// <summary>
        /// Serves two roles: it runs the raw SQL queries, and the constructor reads the connection
        /// string that the ADO.NET methods use from it.
        /// </summary>
        private readonly SchoolDbContext _context;
        private readonly ILogger<AttendanceRepositorySP> _logger;
        /// <summary>
        /// Set once in the constructor. Every stored-procedure method builds a new SqlConnection
        /// from this value rather than borrowing the context's own connection.
        /// </summary>
        private readonly string _connectionString;

        public AttendanceRepositorySP(SchoolDbContext context, ILogger<AttendanceRepositorySP> logger)
        {
            _context = context;
            _logger = logger;
            // Read here once so the ADO.NET methods do not have to reach into the context each
            // time they connect.
            _connectionString = _context.Database.GetConnectionString();
        }

        // Helper to get safe ordinal for column names
        private static int? TryGetOrdinal(SqlDataReader reader, string columnName)
        {
            // Scans columns one by one, so the cost grows with the column count of the current
            // result set.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // The comparison ignores case, so asking for "studentnumber" finds a column the
                // procedure returned as "StudentNumber".
                if (string.Equals(reader.GetName(i), columnName, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            // Returning null, instead of the IndexOutOfRangeException that GetOrdinal throws for
            // an unknown name, lets a caller test for an optional column and fall back.
            return null;
        }

        #region Attendance Register Operations
        /// <summary>
        /// Returns the register rows from the procedure's first result set and a count from its
        /// second, wrapped as a PagedResult. No page number or page size is sent, so the procedure
        /// alone decides how many rows come back.
        /// </summary>
        public async Task<PagedResult<AttendanceDTO>> LoadAttendanceRegister(
            string academicYear,
            string term,
            string className,
            string stream,
            string section,
            string category,
            DateTime? attendanceDate,
            string sessionNo,
            string studentNumber)
        {
            // The using declarations dispose in reverse order at the end of the method: reader
            // first, then command, then connection.
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("att_LoadAttendanceRegister", conn);
            cmd.CommandType = CommandType.StoredProcedure;

            // Unlike the filters below, these three values are not turned into DBNull when null.
            // An ADO.NET parameter whose Value is null is not sent at all, so the procedure's own
            // default or error would then apply.
            cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
            cmd.Parameters.AddWithValue("@Term", term);
            cmd.Parameters.AddWithValue("@Class", className);
            // Blank or "ALL" for stream, section or category sends NULL, which the procedure
            // treats as no filter. "ALL" is matched ignoring case, as the session check below is.
            cmd.Parameters.AddWithValue("@Stream", string.IsNullOrWhiteSpace(stream) || stream.Equals("ALL", StringComparison.OrdinalIgnoreCase) ? DBNull.Value : stream);
            // Example: section "all" or "   " becomes NULL. Section "A" is sent as given, and is
            // not trimmed.
            cmd.Parameters.AddWithValue("@Section", string.IsNullOrWhiteSpace(section) || section.Equals("ALL", StringComparison.OrdinalIgnoreCase) ? DBNull.Value : section);
            cmd.Parameters.AddWithValue("@Category", string.IsNullOrWhiteSpace(category) || category.Equals("ALL", StringComparison.OrdinalIgnoreCase) ? DBNull.Value : category);
            // The cast to object lets both sides of ?? share a type. A missing date goes to the
            // procedure as NULL.
            cmd.Parameters.AddWithValue("@AttendanceDate", (object)attendanceDate ?? DBNull.Value);

            // Handle SessionNo safely – convert empty strings / "ALL" to NULL
            int? sessionNoInt = null;
            // Worked cases: " 2 " is trimmed and parsed to 2; "ALL" or "all" stays null; "two"
            // fails TryParse and also becomes null instead of throwing.
            if (!string.IsNullOrWhiteSpace(sessionNo) && 
                !sessionNo.Equals("ALL", StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(sessionNo.Trim(), out int parsedSessionNo))
            {
                sessionNoInt = parsedSessionNo;
            }

            // Always add the parameter, with DBNull.Value when no session is given
            var sessionParam = cmd.Parameters.Add("@SessionNo", SqlDbType.Int);
            // Declaring the parameter as SqlDbType.Int fixes its SQL type even when the value is
            // DBNull. AddWithValue could not infer a type from DBNull alone.
            sessionParam.Value = sessionNoInt.HasValue ? (object)sessionNoInt.Value : DBNull.Value;

            // A null or whitespace student number becomes NULL. Any other value is sent untrimmed.
            cmd.Parameters.AddWithValue("@StudentNumber", 
                string.IsNullOrWhiteSpace(studentNumber) ? DBNull.Value : studentNumber);

            // The connection is opened only after every parameter is built, so it is held just for
            // execution and reading.
            await conn.OpenAsync();

            // The procedure must return at least two result sets, because the code below moves to
            // a second one after draining the first.
            using var reader = await cmd.ExecuteReaderAsync();

            var data = new List<AttendanceDTO>();

            // Every row of the first result set is consumed before moving on. NextResultAsync
            // discards any rows left unread.
            while (await reader.ReadAsync())
            {
                // RowNum is read with GetInt64 and SessionNo with GetInt32, so the procedure must
                // return bigint and int for them, and a NULL SessionNo throws. String columns use
                // the indexer: a NULL there comes back as DBNull, whose ToString is an empty
                // string, so those properties get "" rather than null.
                data.Add(new AttendanceDTO
                {
                    RowNum = reader.GetInt64(reader.GetOrdinal("RowNum")),
                    StudentNumber = reader["StudentNumber"]?.ToString(),
                    FirstName = reader["FirstName"]?.ToString(),
                    LastName = reader["LastName"]?.ToString(),
                    OtherName = reader["OtherName"]?.ToString(),
                    Gender = reader["Gender"]?.ToString(),
                    AcademicYear = reader["AcademicYear"]?.ToString(),
                    Term = reader["Term"]?.ToString(),
                    Class = reader["Class"]?.ToString(),
                    Stream = reader["Stream"]?.ToString(),
                    Section = reader["Section"]?.ToString(),
                    Category = reader["Category"]?.ToString(),
                    SessionNo = reader.GetInt32(reader.GetOrdinal("SessionNo")),
                    Status = reader["Status"]?.ToString(),
                    AttendanceDate = reader.IsDBNull(reader.GetOrdinal("AttendanceDate")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("AttendanceDate"))
                });
            }

            // Move to the second result set which contains TotalCount
            await reader.NextResultAsync();
            // Stays 0 when the second result set has no row.
            int totalCount = 0;
            if (await reader.ReadAsync())
            {
                // Only the first column of the first row is used, and it must be an int. A bigint
                // count would make GetInt32 throw.
                totalCount = reader.GetInt32(0);
            }

            // Data holds whatever rows the first set returned, possibly none, alongside the
            // separate total.
            return new PagedResult<AttendanceDTO>
            {
                Data = data,
                TotalCount = totalCount
            };
        }
        #endregion

        #region Session Operations
        /// <summary>
        /// Returns the first row from the procedure as the current session, or null when the
        /// procedure returns no rows.
        /// </summary>
        public async Task<AttendanceSessionDTO?> GetCurrentSessionAsync()
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("att_GetCurrentAttendanceSession", conn);
            cmd.CommandType = CommandType.StoredProcedure;

            await conn.OpenAsync();

            using var reader = await cmd.ExecuteReaderAsync();

            // Only one row is consumed; any further rows are discarded when the reader is
            // disposed.
            if (reader.Read())
            {
                // StartTime and EndTime are read with GetTimeSpan, so those columns must be SQL
                // time values. The direct cast on IsActive throws InvalidCastException if that
                // column is NULL.
                return new AttendanceSessionDTO
                {
                    SessionNo = reader.GetInt32(reader.GetOrdinal("SessionNo")),
                    SessionName = reader["SessionName"]?.ToString(),
                    StartTime = reader.GetTimeSpan(reader.GetOrdinal("StartTime")),
                    EndTime = reader.GetTimeSpan(reader.GetOrdinal("EndTime")),
                    IsActive = (bool)reader["IsActive"]
                };
            }

            // Null tells the caller that no session row was returned.
            return null;
        }

        /// <summary>
        /// Saves one session's status for many students in a single round trip by passing every
        /// record as one table-valued parameter.
        /// </summary>
        public async Task SaveBulkSessionAsync(BulkSessionSaveDTO dto)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("att_SaveBulkSessionAttendance", conn);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@AcademicYear", dto.AcademicYear);
            cmd.Parameters.AddWithValue("@Term", dto.Term);
            cmd.Parameters.AddWithValue("@Class", dto.ClassName);
            // Only null is mapped to NULL here. An "ALL" stream is sent literally, unlike in the
            // register load.
            cmd.Parameters.AddWithValue("@Stream", dto.Stream ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@AttendanceDate", dto.AttendanceDate);
            // Date and session number are sent as given, with no parsing or "ALL" handling.
            cmd.Parameters.AddWithValue("@SessionNo", dto.SessionNo);

            // TVP param
            var dt = new DataTable();
            // The column order and types must match the table type named below, because a
            // DataTable passed as a table-valued parameter is mapped by column position.
            dt.Columns.Add("StudentNumber", typeof(string));
            dt.Columns.Add("Status", typeof(string));

            // An empty Records collection still sends the parameter, as a table with no rows.
            foreach (var r in dto.Records)
            {
                // A null status is saved as "Absent". An empty string is kept as an empty string,
                // not defaulted.
                string normalizedStatus = r.Status ?? "Absent";
                dt.Rows.Add(r.StudentNumber, normalizedStatus);
            }

            // Setting Structured and TypeName is what makes SQL Server read the DataTable as rows
            // of the named table type. AddWithValue alone cannot infer that.
            var p = cmd.Parameters.AddWithValue("@Records", dt);
            p.SqlDbType = System.Data.SqlDbType.Structured;
            p.TypeName = "dbo.AttendanceSessionTVP";

            await conn.OpenAsync();
            // No result is read and the affected-row count is discarded. Any SQL error surfaces as
            // an exception to the caller.
            await cmd.ExecuteNonQueryAsync();
        }
        #endregion

        #region Summary Operations
        /// <summary>
        /// Counts one class's records for one calendar day by status and derives the present
        /// percentage. A null stream includes every stream.
        /// </summary>
        public async Task<DailySummaryDTO> GetDailySummaryAsync(string academicYear, string term, string className, string stream, DateTime attendanceDate)
        {
            _logger.LogInformation("Getting daily summary for: {AcademicYear}/{Term}/{Class}/{Stream}/{Date}", 
                academicYear, term, className, stream, attendanceDate);

            // The leading @ columns echo the inputs back so the DTO carries them. CAST(... AS
            // DATE) on both sides ignores time of day. Statuses are compared as exact strings, so
            // any other status counts only in TotalRecords. Example: 18 Present out of 24 records
            // gives 18.00 / 24 * 100 = 75. With zero records the CASE yields 0 instead of dividing
            // by zero.
            var sql = @"
            SELECT 
                @AcademicYear AS AcademicYear,
                @Term AS Term,
                @Class AS Class,
                @AttendanceDate AS AttendanceDate,
                COUNT(*) AS TotalRecords,
                SUM(CASE WHEN Status = 'Present' THEN 1 ELSE 0 END) AS PresentCount,
                SUM(CASE WHEN Status = 'Absent' THEN 1 ELSE 0 END) AS AbsentCount,
                SUM(CASE WHEN Status = 'Late' THEN 1 ELSE 0 END) AS LateCount,
                SUM(CASE WHEN Status = 'Excused' THEN 1 ELSE 0 END) AS ExcusedCount,
                SUM(CASE WHEN Status = 'Half Day' THEN 1 ELSE 0 END) AS HalfDayCount,
                CASE WHEN COUNT(*) > 0 
                     THEN CAST(SUM(CASE WHEN Status = 'Present' THEN 1 ELSE 0 END) AS DECIMAL(10,2)) / COUNT(*) * 100 
                     ELSE 0 
                END AS AttendancePercentage
            FROM AttStudentAttendance
            WHERE AcademicYear = @AcademicYear AND Term = @Term AND Class = @Class
                AND (@Stream IS NULL OR Stream = @Stream)
                AND CAST(AttendanceDate AS DATE) = CAST(@AttendanceDate AS DATE)";

            // Keys must match the @ names in the SQL. Only a null stream becomes DBNull and so
            // matches every stream; an empty string filters to rows whose Stream is empty.
            var parameters = new Dictionary<string, object>
            {
                { "@AcademicYear", academicYear },
                { "@Term", term },
                { "@Class", className },
                { "@Stream", stream ?? (object)DBNull.Value },
                { "@AttendanceDate", attendanceDate }
            };

            // SqlQueryRaw maps each result column to the DTO property of the same name.
            // ToListAsync is what actually runs the query.
            var results = await _context.Database.SqlQueryRaw<DailySummaryDTO>(sql, parameters.Select(kv => new SqlParameter(kv.Key, kv.Value)).ToArray()).ToListAsync();
            
            var result = results.FirstOrDefault();
            if (result == null)
            {
                // If no row comes back, a DTO is built that carries only the identifying inputs,
                // and its counts keep the DTO's defaults.
                result = new DailySummaryDTO
                {
                    AcademicYear = academicYear,
                    Term = term,
                    Class = className,
                    AttendanceDate = attendanceDate
                };
            }

            return result;
        }

        /// <summary>
        /// Returns one row per distinct AttendanceDate value in the given month and year for a
        /// class, in date order, with per-status counts. A null stream includes every stream.
        /// </summary>
        public async Task<IEnumerable<AttendanceCalendarDTO>> GetAttendanceCalendarAsync(string academicYear, string term, string className, string stream, int month, int year)
        {
            _logger.LogInformation("Getting attendance calendar for: {AcademicYear}/{Term}/{Class}/{Stream}/{Month}/{Year}", 
                academicYear, term, className, stream, month, year);

            // Rows are grouped on the stored AttendanceDate value itself, not on its date part as
            // the daily summary does. DATENAME(WEEKDAY) returns the day name in the session's
            // language setting. Unlike the daily summary, Half Day is not counted separately.
            var sql = @"
            SELECT 
                AttendanceDate,
                DATENAME(WEEKDAY, AttendanceDate) AS DayName,
                COUNT(*) AS TotalStudents,
                SUM(CASE WHEN Status = 'Present' THEN 1 ELSE 0 END) AS PresentCount,
                SUM(CASE WHEN Status = 'Absent' THEN 1 ELSE 0 END) AS AbsentCount,
                SUM(CASE WHEN Status = 'Late' THEN 1 ELSE 0 END) AS LateCount,
                SUM(CASE WHEN Status = 'Excused' THEN 1 ELSE 0 END) AS ExcusedCount
            FROM AttStudentAttendance
            WHERE AcademicYear = @AcademicYear AND Term = @Term AND Class = @Class
                AND (@Stream IS NULL OR Stream = @Stream)
                AND MONTH(AttendanceDate) = @Month AND YEAR(AttendanceDate) = @Year
            GROUP BY AttendanceDate
            ORDER BY AttendanceDate";

            // Month and year are plain integers matched against MONTH() and YEAR(). For example,
            // month 3 selects March rows of the given year only.
            var parameters = new Dictionary<string, object>
            {
                { "@AcademicYear", academicYear },
                { "@Term", term },
                { "@Class", className },
                { "@Stream", stream ?? (object)DBNull.Value },
                { "@Month", month },
                { "@Year", year }
            };

            // An empty list is returned when the month has no records.
            var results = await _context.Database.SqlQueryRaw<AttendanceCalendarDTO>(sql, parameters.Select(kv => new SqlParameter(kv.Key, kv.Value)).ToArray()).ToListAsync();
            return results;
        }

        /// <summary>
        /// Gives a term-wide dashboard figure plus today's counts for one academic year and term.
        /// </summary>
        public async Task<DashboardSummaryDTO> GetDashboardSummaryAsync(string academicYear, string term)
        {
            _logger.LogInformation("Getting dashboard summary for: {AcademicYear}/{Term}", 
                academicYear, term);

            // "Today" is the server's local date, under which attendance is saved.
            var today = DateTime.Now.Date;
            // TotalStudents counts distinct students with any record in the term, not just today.
            // The other columns look only at rows whose date part equals today, inside each SUM.
            // Example: 40 records today with 30 Present gives 30.00 / 40 * 100 = 75. With no rows
            // today the percentage is 0. With no rows at all in the term, the SUMs are NULL.
            var sql = @"
            SELECT 
                COUNT(DISTINCT StudentNumber) AS TotalStudents,
                SUM(CASE WHEN CAST(AttendanceDate AS DATE) = CAST(@Today AS DATE) AND Status = 'Present' THEN 1 ELSE 0 END) AS PresentToday,
                SUM(CASE WHEN CAST(AttendanceDate AS DATE) = CAST(@Today AS DATE) AND Status = 'Absent' THEN 1 ELSE 0 END) AS AbsentToday,
                SUM(CASE WHEN CAST(AttendanceDate AS DATE) = CAST(@Today AS DATE) AND Status = 'Late' THEN 1 ELSE 0 END) AS LateArrivals,
                CASE 
                    WHEN SUM(CASE WHEN CAST(AttendanceDate AS DATE) = CAST(@Today AS DATE) THEN 1 ELSE 0 END) > 0
                    THEN CAST(SUM(CASE WHEN CAST(AttendanceDate AS DATE) = CAST(@Today AS DATE) AND Status = 'Present' THEN 1 ELSE 0 END) AS DECIMAL(10,2)) / 
                         SUM(CASE WHEN CAST(AttendanceDate AS DATE) = CAST(@Today AS DATE) THEN 1 ELSE 0 END) * 100
                    ELSE 0
                END AS PresentPercentage
            FROM AttStudentAttendance
            WHERE AcademicYear = @AcademicYear AND Term = @Term";

            var parameters = new Dictionary<string, object>
            {
                { "@AcademicYear", academicYear },
                { "@Term", term },
                { "@Today", today }
            };

            var results = await _context.Database.SqlQueryRaw<DashboardSummaryDTO>(sql, parameters.Select(kv => new SqlParameter(kv.Key, kv.Value)).ToArray()).ToListAsync();
            // Falls back to a default DTO when no row is returned.
            return results.FirstOrDefault() ?? new DashboardSummaryDTO();
        }
        #endregion

        #region Holiday and Activity Operations
        /// <summary>
        /// Lists one academic year's holidays in date order.
        /// </summary>
        public async Task<IEnumerable<PublicHolidayDTO>> GetPublicHolidaysAsync(string academicYear)
        {
            _logger.LogInformation("Getting public holidays for: {AcademicYear}", academicYear);

            // EF Core turns {0} into a DbParameter rather than formatting the value into the SQL
            // text.
            var sql = "SELECT HolidayId, AcademicYear, HolidayName, HolidayDate, Description, CreatedDate FROM AttPublicHoliday WHERE AcademicYear = {0} ORDER BY HolidayDate";
            var results = await _context.Database.SqlQueryRaw<PublicHolidayDTO>(sql, academicYear).ToListAsync();
            return results;
        }

        /// <summary>
        /// Inserts a holiday, then re-reads the stored row so that columns not supplied here, such
        /// as CreatedDate, come back as the database set them.
        /// </summary>
        public async Task<PublicHolidayDTO> CreatePublicHolidayAsync(PublicHolidayCreateDTO dto)
        {
            _logger.LogInformation("Creating public holiday: {HolidayName}", dto.HolidayName);

            // Running SCOPE_IDENTITY in the same batch returns the identity produced by this
            // insert. The column is named Value because SqlQueryRaw for a scalar type expects a
            // column of that name.
            var sql = @"
            INSERT INTO AttPublicHoliday (AcademicYear, HolidayName, HolidayDate, Description)
            VALUES ({0}, {1}, {2}, {3});
            
            SELECT CAST(SCOPE_IDENTITY() AS int) AS Value;";

            // A null Description is stored as an empty string. The four arguments fill {0} to {3}
            // in order.
            var result = await _context.Database.SqlQueryRaw<int>(sql, dto.AcademicYear, dto.HolidayName, dto.HolidayDate, dto.Description ?? string.Empty).ToListAsync();
            // First throws if the batch returned no row, so a failed insert does not yield a
            // made-up id.
            var holidayId = result.First();

            var created = await _context.Database.SqlQueryRaw<PublicHolidayDTO>(
                "SELECT HolidayId, AcademicYear, HolidayName, HolidayDate, Description, CreatedDate FROM AttPublicHoliday WHERE HolidayId = {0}", 
                holidayId).ToListAsync();
            // First throws if the new row cannot be read back by its id.
            return created.First();
        }

        /// <summary>
        /// Updates a holiday and returns the row as now stored, or null when no holiday has that
        /// id.
        /// </summary>
        public async Task<PublicHolidayDTO?> UpdatePublicHolidayAsync(int holidayId, PublicHolidayCreateDTO dto)
        {
            _logger.LogInformation("Updating public holiday: {HolidayId}", holidayId);

            var sql = @"
            UPDATE AttPublicHoliday 
            SET AcademicYear = {0}, HolidayName = {1}, HolidayDate = {2}, Description = {3}
            WHERE HolidayId = {4}";

            // The affected-row count is ignored; a missing id is detected by the re-read below
            // instead. holidayId is last because it fills {4}.
            await _context.Database.ExecuteSqlRawAsync(sql, dto.AcademicYear, dto.HolidayName, dto.HolidayDate, dto.Description ?? string.Empty, holidayId);

            var updated = await _context.Database.SqlQueryRaw<PublicHolidayDTO>(
                "SELECT HolidayId, AcademicYear, HolidayName, HolidayDate, Description, CreatedDate FROM AttPublicHoliday WHERE HolidayId = {0}", 
                holidayId).ToListAsync();
            // Null here means no holiday has that id, since an update matching no rows does not
            // throw.
            return updated.FirstOrDefault();
        }

        public async Task<bool> DeletePublicHolidayAsync(int holidayId)
        {
            _logger.LogInformation("Deleting public holiday: {HolidayId}", holidayId);

            var sql = "DELETE FROM AttPublicHoliday WHERE HolidayId = {0}";
            // True only when a row was deleted.
            return await _context.Database.ExecuteSqlRawAsync(sql, holidayId) > 0;
        }

        /// <summary>
        /// Lists one academic year's activities in date order, using the same placeholder
        /// parameters as the holiday list.
        /// </summary>
        public async Task<IEnumerable<SchoolActivityDTO>> GetSchoolActivitiesAsync(string academicYear)
        {
            _logger.LogInformation("Getting school activities for: {AcademicYear}", academicYear);

            var sql = "SELECT ActivityId, AcademicYear, ActivityName, ActivityDate, Description, ActivityType, CreatedDate FROM AttSchoolActivity WHERE AcademicYear = {0} ORDER BY ActivityDate";
            var results = await _context.Database.SqlQueryRaw<SchoolActivityDTO>(sql, academicYear).ToListAsync();
            return results;
        }

        /// <summary>
        /// Follows the same insert-then-read-back pattern as the holiday create, with ActivityType
        /// as the extra fifth value.
        /// </summary>
        public async Task<SchoolActivityDTO> CreateSchoolActivityAsync(SchoolActivityCreateDTO dto)
        {
            _logger.LogInformation("Creating school activity: {ActivityName}", dto.ActivityName);

            var sql = @"
            INSERT INTO AttSchoolActivity (AcademicYear, ActivityName, ActivityDate, Description, ActivityType)
            VALUES ({0}, {1}, {2}, {3}, {4});
            
            SELECT CAST(SCOPE_IDENTITY() AS int) AS Value;";

            // A null Description becomes an empty string, and ActivityType fills {4}. First throws
            // if no id comes back.
            var result = await _context.Database.SqlQueryRaw<int>(sql, dto.AcademicYear, dto.ActivityName, dto.ActivityDate, dto.Description ?? string.Empty, dto.ActivityType).ToListAsync();
            var activityId = result.First();

            var created = await _context.Database.SqlQueryRaw<SchoolActivityDTO>(
                "SELECT ActivityId, AcademicYear, ActivityName, ActivityDate, Description, ActivityType, CreatedDate FROM AttSchoolActivity WHERE ActivityId = {0}", 
                activityId).ToListAsync();
            // Returns the row as stored, including the CreatedDate the insert did not supply.
            return created.First();
        }

        /// <summary>
        /// Returns the refreshed activity, or null when no activity has that id.
        /// </summary>
        public async Task<SchoolActivityDTO?> UpdateSchoolActivityAsync(int activityId, SchoolActivityCreateDTO dto)
        {
            _logger.LogInformation("Updating school activity: {ActivityId}", activityId);

            var sql = @"
            UPDATE AttSchoolActivity 
            SET AcademicYear = {0}, ActivityName = {1}, ActivityDate = {2}, Description = {3}, ActivityType = {4}
            WHERE ActivityId = {5}";

            // activityId is the sixth argument because the WHERE clause uses {5}.
            await _context.Database.ExecuteSqlRawAsync(sql, dto.AcademicYear, dto.ActivityName, dto.ActivityDate, dto.Description ?? string.Empty, dto.ActivityType, activityId);

            var updated = await _context.Database.SqlQueryRaw<SchoolActivityDTO>(
                "SELECT ActivityId, AcademicYear, ActivityName, ActivityDate, Description, ActivityType, CreatedDate FROM AttSchoolActivity WHERE ActivityId = {0}", 
                activityId).ToListAsync();
            // Null means no activity row matched the id.
            return updated.FirstOrDefault();
        }

        public async Task<bool> DeleteSchoolActivityAsync(int activityId)
        {
            _logger.LogInformation("Deleting school activity: {ActivityId}", activityId);

            var sql = "DELETE FROM AttSchoolActivity WHERE ActivityId = {0}";
            // Returns true only when a row was deleted; an unknown id gives false.
            return await _context.Database.ExecuteSqlRawAsync(sql, activityId) > 0;
        }
        #endregion

        #region Historical/Report Operations
        /// <summary>
        /// Lists one student's records for an academic year and term, newest first. No class or
        /// stream filter is applied.
        /// </summary>
        public async Task<IEnumerable<StudentAttendanceDTO>> GetStudentAttendanceByStudentAsync(string studentNumber, string academicYear, string term)
        {
            _logger.LogInformation("Getting student attendance for: {StudentNumber}/{AcademicYear}/{Term}", 
                studentNumber, academicYear, term);

            // This query selects a Session column, not the SessionNo used by the register
            // procedure, so StudentAttendanceDTO's properties must match these names.
            var sql = @"
            SELECT 
                AttendanceId, AcademicYear, Term, Class, Stream,
                AttendanceDate, Session, Status, TimeIn, TimeOut, Remarks
            FROM AttStudentAttendance
            WHERE StudentNumber = @StudentNumber AND AcademicYear = @AcademicYear AND Term = @Term
            ORDER BY AttendanceDate DESC";

            var parameters = new Dictionary<string, object>
            {
                { "@StudentNumber", studentNumber },
                { "@AcademicYear", academicYear },
                { "@Term", term }
            };

            var results = await _context.Database.SqlQueryRaw<StudentAttendanceDTO>(sql, parameters.Select(kv => new SqlParameter(kv.Key, kv.Value)).ToArray()).ToListAsync();
            return results;
        }

        /// <summary>
        /// Gives one row per status with its count and its share of all matching records. A null
        /// stream includes every stream.
        /// </summary>
        public async Task<IEnumerable<AttendanceStatsDTO>> GetAttendanceStatsAsync(string academicYear, string term, string className, string stream)
        {
            _logger.LogInformation("Getting attendance stats for: {AcademicYear}/{Term}/{Class}/{Stream}", 
                academicYear, term, className, stream);

            // The subquery repeats the outer WHERE exactly, so the percentages across all status
            // rows add up to 100 apart from rounding. Example: 30 Present out of 120 records gives
            // 30.00 / 120 * 100 = 25. If the filters change, the outer query and both subqueries
            // must change together.
            var sql = @"
            SELECT 
                Status,
                COUNT(*) AS Count,
                CASE WHEN (SELECT COUNT(*) FROM AttStudentAttendance WHERE AcademicYear = @AcademicYear AND Term = @Term AND Class = @Class AND (@Stream IS NULL OR Stream = @Stream)) > 0
                     THEN CAST(COUNT(*) AS DECIMAL(10,2)) / 
                          (SELECT COUNT(*) FROM AttStudentAttendance WHERE AcademicYear = @AcademicYear AND Term = @Term AND Class = @Class AND (@Stream IS NULL OR Stream = @Stream)) * 100
                     ELSE 0
                END AS Percentage
            FROM AttStudentAttendance
            WHERE AcademicYear = @AcademicYear AND Term = @Term AND Class = @Class AND (@Stream IS NULL OR Stream = @Stream)
            GROUP BY Status";

            var parameters = new Dictionary<string, object>
            {
                { "@AcademicYear", academicYear },
                { "@Term", term },
                { "@Class", className },
                { "@Stream", stream ?? (object)DBNull.Value }
            };

            var results = await _context.Database.SqlQueryRaw<AttendanceStatsDTO>(sql, parameters.Select(kv => new SqlParameter(kv.Key, kv.Value)).ToArray()).ToListAsync();
            return results;
        }

        /// <summary>
        /// Builds one student's per-month totals and present percentage for an academic year.
        /// </summary>
        public async Task<IEnumerable<MonthlyTrendDTO>> GetMonthlyTrendAsync(string academicYear, string studentNumber)
        {
            _logger.LogInformation("Getting monthly trend for: {StudentNumber}/{AcademicYear}", 
                studentNumber, academicYear);

            // Grouping uses the month number only, so rows from the same month in different
            // calendar years share one row. ORDER BY MONTH sorts from January to December, not in
            // academic-year order. With no rows in a month, that month is simply absent.
            var sql = @"
            SELECT 
                MONTH(AttendanceDate) AS MonthNumber,
                DATENAME(MONTH, AttendanceDate) AS MonthName,
                COUNT(*) AS TotalRecords,
                SUM(CASE WHEN Status = 'Present' THEN 1 ELSE 0 END) AS PresentCount,
                SUM(CASE WHEN Status = 'Absent' THEN 1 ELSE 0 END) AS AbsentCount,
                CASE WHEN COUNT(*) > 0 
                     THEN CAST(SUM(CASE WHEN Status = 'Present' THEN 1 ELSE 0 END) AS DECIMAL(10,2)) / COUNT(*) * 100 
                     ELSE 0 
                END AS AttendancePercentage
            FROM AttStudentAttendance
            WHERE AcademicYear = @AcademicYear AND StudentNumber = @StudentNumber
            GROUP BY MONTH(AttendanceDate), DATENAME(MONTH, AttendanceDate)
            ORDER BY MONTH(AttendanceDate)";

            var parameters = new Dictionary<string, object>
            {
                { "@AcademicYear", academicYear },
                { "@StudentNumber", studentNumber }
            };

            var results = await _context.Database.SqlQueryRaw<MonthlyTrendDTO>(sql, parameters.Select(kv => new SqlParameter(kv.Key, kv.Value)).ToArray()).ToListAsync();
            return results;
        }
        #endregion

        #region Report Operations
        /// <summary>
        /// Returns one row per result of the daily report procedure for a class, date and optional
        /// session.
        /// </summary>
        public async Task<List<DailyAttendanceReportDTO>> GetDailyAttendanceReportAsync(
            string academicYear, string term, string className, string stream, 
            DateTime attendanceDate, int? sessionId)
        {
            var result = new List<DailyAttendanceReportDTO>();

            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    using (var cmd = new SqlCommand("rpt_GetDailyAttendanceReport", conn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.CommandTimeout = 120; // 2 minutes timeout for long-running report

                        cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
                        cmd.Parameters.AddWithValue("@Term", term);
                        cmd.Parameters.AddWithValue("@ClassName", className);
                        cmd.Parameters.AddWithValue("@Stream", stream ?? (object)DBNull.Value);
                        cmd.Parameters.AddWithValue("@AttendanceDate", attendanceDate);
                        // A null sessionId is sent as NULL.
                        cmd.Parameters.AddWithValue("@SessionId", sessionId ?? (object)DBNull.Value);

                        await conn.OpenAsync();

                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                // Every string property falls back to "". AttendanceDate falls
                                // back to the requested date when the procedure returns NULL, so
                                // this list never holds an empty date.
                                result.Add(new DailyAttendanceReportDTO
                                {
                                    StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                                    FirstName = reader["FirstName"]?.ToString() ?? "",
                                    LastName = reader["LastName"]?.ToString() ?? "",
                                    OtherName = reader["OtherName"]?.ToString() ?? "",
                                    Stream = reader["Stream"]?.ToString() ?? "",
                                    AttendanceStatus = reader["AttendanceStatus"]?.ToString() ?? "",
                                    AttendanceDate = reader["AttendanceDate"] != DBNull.Value ? (DateTime)reader["AttendanceDate"] : attendanceDate
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Message and stack trace go to the console, then the bare throw rethrows the same
                // exception with its stack intact. The try covers opening, executing and reading.
                Console.WriteLine("Error in GetDailyAttendanceReportAsync: " + ex.Message);
                Console.WriteLine("Stack Trace: " + ex.StackTrace);
                throw;
            }

            // Only reached when every row was read without an exception.
            return result;
        }

        /// <summary>
        /// Returns only the detail rows, the first result set, of the weekly report procedure. Any
        /// summary sets it also returns are discarded when the reader is disposed. No
        /// CommandTimeout is set here, so SqlCommand's default of 30 seconds applies, unlike the
        /// summary variant below.
        /// </summary>
        public async Task<List<WeeklyAttendanceReportDTO>> GetWeeklyAttendanceReportAsync(
            string academicYear, string term, string className, string? stream, 
            DateTime dateInWeek)
        {
            var result = new List<WeeklyAttendanceReportDTO>();

            using (var conn = new SqlConnection(_connectionString))
            {
                using (var cmd = new SqlCommand("rpt_GetWeeklyAttendanceReport", conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
                    cmd.Parameters.AddWithValue("@Term", term);
                    cmd.Parameters.AddWithValue("@ClassName", className);
                    cmd.Parameters.AddWithValue("@Stream", stream ?? (object)DBNull.Value);
                    // dateInWeek is passed unchanged; which days the report covers is decided
                    // inside the procedure.
                    cmd.Parameters.AddWithValue("@DateInWeek", dateInWeek);

                    await conn.OpenAsync();

                    using (var reader = await cmd.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                        {
                            // A NULL AttendanceDate becomes DateTime.MinValue, not null, so
                            // callers must test for MinValue here. The monthly report keeps null
                            // instead.
                            result.Add(new WeeklyAttendanceReportDTO
                            {
                                StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                                FirstName = reader["FirstName"]?.ToString() ?? "",
                                LastName = reader["LastName"]?.ToString() ?? "",
                                OtherName = reader["OtherName"]?.ToString() ?? "",
                                Stream = reader["Stream"]?.ToString() ?? "",
                                AttendanceDate = reader["AttendanceDate"] != DBNull.Value ? (DateTime?)reader["AttendanceDate"] : DateTime.MinValue,
                                AttendanceStatus = reader["AttendanceStatus"]?.ToString() ?? ""
                            });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the same procedure as GetWeeklyAttendanceReportAsync but reads all four of its
        /// result sets, returning them together as one tuple.
        /// </summary>
        public async Task<(
            List<WeeklyAttendanceReportDTO> Data,
            List<WeeklyStudentSummaryDTO> StudentSummary,
            List<WeeklyDailySummaryDTO> DailySummary,
            WeeklyOverallSummaryDTO OverallSummary
        )> GetWeeklyAttendanceReportWithSummaryAsync(
            string academicYear, string term, string className, string? stream, 
            DateTime dateInWeek)
        {
            // These defaults are what the caller receives if a result set is empty: empty lists,
            // and an overall summary with DTO default values when the fourth set has no row.
            var data = new List<WeeklyAttendanceReportDTO>();
            var studentSummary = new List<WeeklyStudentSummaryDTO>();
            var dailySummary = new List<WeeklyDailySummaryDTO>();
            var overallSummary = new WeeklyOverallSummaryDTO();

            using (var conn = new SqlConnection(_connectionString))
            {
                using (var cmd = new SqlCommand("rpt_GetWeeklyAttendanceReport", conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandTimeout = 120; // 2 min timeout for historical data

                    cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
                    cmd.Parameters.AddWithValue("@Term", term);
                    cmd.Parameters.AddWithValue("@ClassName", className);
                    cmd.Parameters.AddWithValue("@Stream", stream ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@DateInWeek", dateInWeek);

                    await conn.OpenAsync();

                    using (var reader = await cmd.ExecuteReaderAsync())
                    {
                        // Result Set 1: Detailed data
                        while (await reader.ReadAsync())
                        {
                            // Maps detail rows exactly as the weekly report does, including the
                            // DateTime.MinValue fallback.
                            data.Add(new WeeklyAttendanceReportDTO
                            {
                                StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                                FirstName = reader["FirstName"]?.ToString() ?? "",
                                LastName = reader["LastName"]?.ToString() ?? "",
                                OtherName = reader["OtherName"]?.ToString() ?? "",
                                Stream = reader["Stream"]?.ToString() ?? "",
                                AttendanceDate = reader["AttendanceDate"] != DBNull.Value ? (DateTime?)reader["AttendanceDate"] : DateTime.MinValue,
                                AttendanceStatus = reader["AttendanceStatus"]?.ToString() ?? ""
                            });
                        }

                        // Result Set 2: Student Summary
                        await reader.NextResultAsync();
                        // Convert.ToInt32 accepts whichever integer or decimal type the procedure
                        // returns. NULL counts are read as 0.
                        while (await reader.ReadAsync())
                        {
                            studentSummary.Add(new WeeklyStudentSummaryDTO
                            {
                                StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                                FirstName = reader["FirstName"]?.ToString() ?? "",
                                LastName = reader["LastName"]?.ToString() ?? "",
                                OtherName = reader["OtherName"]?.ToString() ?? "",
                                Stream = reader["Stream"]?.ToString() ?? "",
                                PresentCount = reader["PresentCount"] != DBNull.Value ? Convert.ToInt32(reader["PresentCount"]) : 0,
                                AbsentCount = reader["AbsentCount"] != DBNull.Value ? Convert.ToInt32(reader["AbsentCount"]) : 0,
                                HolidayCount = reader["HolidayCount"] != DBNull.Value ? Convert.ToInt32(reader["HolidayCount"]) : 0,
                                WeekendCount = reader["WeekendCount"] != DBNull.Value ? Convert.ToInt32(reader["WeekendCount"]) : 0,
                                TotalDays = reader["TotalDays"] != DBNull.Value ? Convert.ToInt32(reader["TotalDays"]) : 0
                            });
                        }

                        // Result Set 3: Daily Summary
                        await reader.NextResultAsync();
                        // The third result set gives one row per day. A NULL date becomes
                        // DateTime.MinValue.
                        while (await reader.ReadAsync())
                        {
                            dailySummary.Add(new WeeklyDailySummaryDTO
                            {
                                AttendanceDate = reader["AttendanceDate"] != DBNull.Value ? (DateTime)reader["AttendanceDate"] : DateTime.MinValue,
                                DayName = reader["DayName"]?.ToString() ?? "",
                                PresentCount = reader["PresentCount"] != DBNull.Value ? Convert.ToInt32(reader["PresentCount"]) : 0,
                                AbsentCount = reader["AbsentCount"] != DBNull.Value ? Convert.ToInt32(reader["AbsentCount"]) : 0,
                                HolidayCount = reader["HolidayCount"] != DBNull.Value ? Convert.ToInt32(reader["HolidayCount"]) : 0,
                                WeekendCount = reader["WeekendCount"] != DBNull.Value ? Convert.ToInt32(reader["WeekendCount"]) : 0,
                                TotalStudents = reader["TotalStudents"] != DBNull.Value ? Convert.ToInt32(reader["TotalStudents"]) : 0
                            });
                        }

                        // Result Set 4: Overall Summary
                        await reader.NextResultAsync();
                        // Only the first row of the fourth result set is read; it holds the week's
                        // totals.
                        if (await reader.ReadAsync())
                        {
                            // Each total falls back to 0 when the column is NULL.
                            overallSummary = new WeeklyOverallSummaryDTO
                            {
                                TotalStudents = reader["TotalStudents"] != DBNull.Value ? Convert.ToInt32(reader["TotalStudents"]) : 0,
                                TotalPresent = reader["TotalPresent"] != DBNull.Value ? Convert.ToInt32(reader["TotalPresent"]) : 0,
                                TotalAbsent = reader["TotalAbsent"] != DBNull.Value ? Convert.ToInt32(reader["TotalAbsent"]) : 0,
                                TotalHoliday = reader["TotalHoliday"] != DBNull.Value ? Convert.ToInt32(reader["TotalHoliday"]) : 0,
                                TotalWeekend = reader["TotalWeekend"] != DBNull.Value ? Convert.ToInt32(reader["TotalWeekend"]) : 0,
                                TotalRecords = reader["TotalRecords"] != DBNull.Value ? Convert.ToInt32(reader["TotalRecords"]) : 0,
                                TotalDays = reader["TotalDays"] != DBNull.Value ? Convert.ToInt32(reader["TotalDays"]) : 0
                            };
                        }
                    }
                }
            }

            // The tuple's field names match the declared return type, so callers can read them by
            // name.
            return (data, studentSummary, dailySummary, overallSummary);
        }

        /// <summary>
        /// Returns the detail rows of the monthly report procedure for the month containing
        /// dateInMonth, as the procedure interprets it.
        /// </summary>
        public async Task<List<MonthlyAttendanceReportDTO>> GetMonthlyAttendanceReportAsync(
            string academicYear, string term, string className, string? stream, 
            DateTime dateInMonth)
        {
            var result = new List<MonthlyAttendanceReportDTO>();

            using (var conn = new SqlConnection(_connectionString))
            {
                using (var cmd = new SqlCommand("rpt_GetMonthlyAttendanceReport", conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
                    cmd.Parameters.AddWithValue("@Term", term);
                    cmd.Parameters.AddWithValue("@ClassName", className);
                    cmd.Parameters.AddWithValue("@Stream", stream ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@DateInMonth", dateInMonth);

                    await conn.OpenAsync();

                    using (var reader = await cmd.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                        {
                            // A NULL AttendanceDate stays null here, unlike the weekly reports.
                            result.Add(new MonthlyAttendanceReportDTO
                            {
                                StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                                FirstName = reader["FirstName"]?.ToString() ?? "",
                                LastName = reader["LastName"]?.ToString() ?? "",
                                OtherName = reader["OtherName"]?.ToString() ?? "",
                                Stream = reader["Stream"]?.ToString() ?? "",
                                AttendanceDate = reader["AttendanceDate"] != DBNull.Value ? (DateTime?)reader["AttendanceDate"] : null,
                                AttendanceStatus = reader["AttendanceStatus"]?.ToString() ?? ""
                            });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns per-student day counts and attendance percentage for a month from a separate
        /// summary procedure.
        /// </summary>
        public async Task<List<MonthlyAttendanceSummaryDTO>> GetMonthlyAttendanceSummaryAsync(
            string academicYear, string term, string className, string? stream, 
            DateTime dateInMonth)
        {
            var result = new List<MonthlyAttendanceSummaryDTO>();

            using (var conn = new SqlConnection(_connectionString))
            {
                using (var cmd = new SqlCommand("rpt_GetMonthlyAttendanceSummary", conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
                    cmd.Parameters.AddWithValue("@Term", term);
                    cmd.Parameters.AddWithValue("@ClassName", className);
                    cmd.Parameters.AddWithValue("@Stream", stream ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@DateInMonth", dateInMonth);

                    await conn.OpenAsync();

                    using (var reader = await cmd.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                        {
                            // Counts default to 0 and the percentage to 0m when NULL.
                            // Convert.ToDecimal accepts any numeric type the procedure returns for
                            // the percentage.
                            result.Add(new MonthlyAttendanceSummaryDTO
                            {
                                StudentNumber = reader["StudentNumber"]?.ToString() ?? "",
                                FirstName = reader["FirstName"]?.ToString() ?? "",
                                LastName = reader["LastName"]?.ToString() ?? "",
                                OtherName = reader["OtherName"]?.ToString() ?? "",
                                Stream = reader["Stream"]?.ToString() ?? "",
                                PresentDays = reader["PresentDays"] != DBNull.Value ? Convert.ToInt32(reader["PresentDays"]) : 0,
                                AbsentDays = reader["AbsentDays"] != DBNull.Value ? Convert.ToInt32(reader["AbsentDays"]) : 0,
                                HolidayDays = reader["HolidayDays"] != DBNull.Value ? Convert.ToInt32(reader["HolidayDays"]) : 0,
                                WeekendDays = reader["WeekendDays"] != DBNull.Value ? Convert.ToInt32(reader["WeekendDays"]) : 0,
                                TotalDays = reader["TotalDays"] != DBNull.Value ? Convert.ToInt32(reader["TotalDays"]) : 0,
                                AttendancePercentage = reader["AttendancePercentage"] != DBNull.Value ? Convert.ToDecimal(reader["AttendancePercentage"]) : 0m
                            });
                        }
                    }
                }
            }

            // An empty list means the procedure returned no rows.
            return result;
        }
        #endregion
    }
}

/*
 * Manages attendance sessions in the att_AttendanceSession table with raw ADO.NET commands, using
 * the EF Core context only to get the connection string at construction. Each method opens its own
 * SqlConnection, runs one SQL statement or stored procedure, and maps the result rows to
 * AttendanceSessionDTO. Inserts and updates return the affected row through OUTPUT INSERTED.*, so
 * the caller gets the stored values without a second query. Deactivation and finding the current
 * session are handled by stored procedures. The connection string is the only state that calls
 * share.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Attendance;
using System.Data;

namespace LanvoVik.Repositories.Attendance
{
    public class AttendanceSessionRepository : IAttendanceSessionRepository
    {
        /// <summary>
        /// The context is kept only as the source of the connection string; no query in this class
        /// runs through it.
        /// </summary>
        private readonly SchoolDbContext _context;
        private readonly string _connectionString;

        public AttendanceSessionRepository(SchoolDbContext context)
        {
            _context = context;
            // Construction fails at once when the context has no connection string, so every
            // method can assume _connectionString is non-null.
            _connectionString = _context.Database.GetConnectionString() ?? throw new InvalidOperationException("Database connection string is not configured.");
        }

        // ---------------------- GET ALL ----------------------
        public async Task<IEnumerable<AttendanceSessionDTO>> GetAllAsync()
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("SELECT * FROM att_AttendanceSession ORDER BY SessionNo", conn);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            // An empty table yields an empty list, not null.
            var list = new List<AttendanceSessionDTO>();
            while (await reader.ReadAsync())
            {
                // SessionNo is read by ordinal 0, so this mapping relies on SessionNo being the
                // table's first column under SELECT *. The nullable columns turn DBNull into null
                // through the as casts, while a NULL IsActive would make the bool cast throw.
                list.Add(new AttendanceSessionDTO
                {
                    SessionNo = reader.GetInt32(0),
                    SessionName = reader["SessionName"] as string,
                    StartTime = reader["StartTime"] as TimeSpan?,
                    EndTime = reader["EndTime"] as TimeSpan?,
                    IsActive = (bool)reader["IsActive"]
                });
            }
            return list;
        }

        // ---------------------- CREATE ----------------------
        public async Task<AttendanceSessionDTO?> CreateAsync(AttendanceSessionCreateDTO dto)
        {
            using var conn = new SqlConnection(_connectionString);
            // OUTPUT INSERTED.* sends the new row back, including the SessionNo the database
            // generated.
            string sql = @"INSERT INTO att_AttendanceSession
                    (SessionName,StartTime,EndTime,IsActive)
                    OUTPUT INSERTED.*
                    VALUES (@name,@start,@end,@active)";
            using var cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@name", dto.SessionName);
            // A missing start or end time is sent as DBNull, so the column stores NULL rather than
            // a zero time.
            cmd.Parameters.AddWithValue("@start", dto.StartTime ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@end", dto.EndTime ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@active", dto.IsActive);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();
            await reader.ReadAsync();

            return new AttendanceSessionDTO
            {
                SessionNo = reader.GetInt32(0),
                SessionName = reader["SessionName"] as string,
                StartTime = reader["StartTime"] as TimeSpan?,
                EndTime = reader["EndTime"] as TimeSpan?,
                IsActive = (bool)reader["IsActive"]
            };
        }

        // ---------------------- UPDATE ----------------------
        public async Task<AttendanceSessionDTO?> UpdateAsync(int sessionNo, AttendanceSessionCreateDTO dto)
        {
            using var conn = new SqlConnection(_connectionString);
            // On an UPDATE, OUTPUT INSERTED.* returns the row with its new values; when no row
            // matches @id, no row is output.
            string sql = @"UPDATE att_AttendanceSession
                    SET SessionName=@name,
                        StartTime=@start,
                        EndTime=@end,
                        IsActive=@active
                    OUTPUT INSERTED.*
                    WHERE SessionNo=@id";

            using var cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@id", sessionNo);
            cmd.Parameters.AddWithValue("@name", dto.SessionName);
            cmd.Parameters.AddWithValue("@start", dto.StartTime ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@end", dto.EndTime ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@active", dto.IsActive);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();
            // For example, UpdateAsync(5, dto) with no session numbered 5 reads no row and returns
            // null instead of throwing.
            if (!await reader.ReadAsync())
                return null;

            return new AttendanceSessionDTO
            {
                SessionNo = reader.GetInt32(0),
                SessionName = reader["SessionName"] as string,
                StartTime = reader["StartTime"] as TimeSpan?,
                EndTime = reader["EndTime"] as TimeSpan?,
                IsActive = (bool)reader["IsActive"]
            };
        }

        // ---------------------- DEACTIVATE (Soft Delete) ----------------------
        public async Task<bool> DeactivateAsync(int sessionNo)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("att_DeactivateAttendanceSession", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            // Which rows change, and how, is decided by the procedure; this method only passes the
            // number through.
            cmd.Parameters.AddWithValue("@SessionNo", sessionNo);

            await conn.OpenAsync();
            try
            {
                // True only when a row was changed: the procedure reports its UPDATE's row count.
                return await cmd.ExecuteNonQueryAsync() > 0;
            }
            catch (SqlException ex)
            {
                // Callers receive a plain Exception carrying only the SQL error text, so they
                // cannot catch a SqlException from this method.
                throw new Exception(ex.Message);
            }
        }

        // ---------------------- GET CURRENT ----------------------
        public async Task<AttendanceSessionDTO?> GetCurrentSessionAsync()
        {
            using var conn = new SqlConnection(_connectionString);
            // The procedure decides which session is current. Only the first row it returns is
            // read, and any further rows are ignored.
            using var cmd = new SqlCommand("att_GetCurrentAttendanceSession", conn);
            cmd.CommandType = CommandType.StoredProcedure;

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            // Returns null when the procedure yields no row, so callers must handle having no
            // current session.
            if (!reader.Read())
                return null;

            // Unlike the other reads, NULL SessionNo becomes 0 and NULL times become TimeSpan.Zero
            // rather than null.
            return new AttendanceSessionDTO
            {
                SessionNo = reader.IsDBNull(reader.GetOrdinal("SessionNo"))
                    ? 0
                    : reader.GetInt32(reader.GetOrdinal("SessionNo")),
                SessionName = reader["SessionName"] as string,
                StartTime = reader.IsDBNull(reader.GetOrdinal("StartTime"))
                    ? TimeSpan.Zero
                    : reader.GetTimeSpan(reader.GetOrdinal("StartTime")),
                EndTime = reader.IsDBNull(reader.GetOrdinal("EndTime"))
                    ? TimeSpan.Zero
                    : reader.GetTimeSpan(reader.GetOrdinal("EndTime")),
                IsActive = (bool)reader["IsActive"]
            };
        }
    }
}

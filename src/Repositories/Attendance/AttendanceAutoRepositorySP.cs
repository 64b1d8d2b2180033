/*
 * Reads and writes biometric attendance data through SQL Server stored procedures, using ADO.NET
 * commands, with the EF context supplying only the connection string. Each public method builds
 * its own connection and runs one procedure. The connection, command and reader are disposed
 * through await using. Device rows and raw scan logs are read row by row into DTOs, and student
 * mappings and raw scans are written. A batch save reuses one open connection for all its rows,
 * and a last call runs the processing procedure over a date range.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Attendance;
using System.Data;

namespace LanvoVik.Repositories.Attendance
{
    public class AttendanceAutoRepositorySP : IAttendanceAutoRepository
    {
        /// <summary>
        /// Used here only to obtain the connection string.
        /// </summary>
        private readonly SchoolDbContext _context;

        public AttendanceAutoRepositorySP(SchoolDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns a new, unopened connection on every call, so callers must open it and dispose of
        /// it. A missing connection string throws InvalidOperationException before any procedure is
        /// run.
        /// </summary>
        private SqlConnection CreateConnection()
        {
            string connectionString =
                _context.Database.GetConnectionString()
                ?? throw new InvalidOperationException(
                    "Database connection string is not configured.");

            return new SqlConnection(connectionString);
        }

        // 1. Get Devices
        public async Task<IEnumerable<BiometricDeviceDTO>> GetDevicesAsync()
        {
            var result = new List<BiometricDeviceDTO>();

            await using var conn = CreateConnection();
            await using var cmd = new SqlCommand("dbo.spasst_GetBiometricDevices", conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            // Disposal runs in reverse order of declaration, so the reader is closed before the
            // command and the connection.
            await conn.OpenAsync();
            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                // A database NULL is returned by the indexer as DBNull, whose ToString is empty,
                // so the text fields here become "" rather than null. Convert.ToInt32, ToBoolean
                // and ToDateTime throw on DBNull, so Port, MachineNo, CommKey, IsActive and
                // ModifiedDate must never be NULL.
                result.Add(new BiometricDeviceDTO
                {
                    DeviceId    = reader.GetInt32(reader.GetOrdinal("DeviceId")),
                    DeviceName  = reader["DeviceName"]?.ToString() ?? "",
                    DeviceModel = reader["DeviceModel"]?.ToString(),
                    IPAddress   = reader["IPAddress"]?.ToString() ?? "",
                    Port        = Convert.ToInt32(reader["Port"]),
                    MachineNo   = Convert.ToInt32(reader["MachineNo"]),
                    CommKey     = Convert.ToInt32(reader["CommKey"]),
                    Location    = reader["Location"]?.ToString(),
                    IsActive    = Convert.ToBoolean(reader["IsActive"]),
                    ModifiedDate= Convert.ToDateTime(reader["ModifiedDate"]),
                });
            }

            return result;
        }

        // 2. Upsert Student Biometric Map
        public async Task<bool> UpsertStudentBiometricMapAsync(StudentBiometricMapRequestDTO dto)
        {
            await using var conn = CreateConnection();
            await using var cmd  = new SqlCommand(
                "dbo.spasst_UpsertStudentBiometricMap", conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue("@StudentNumber", dto.StudentNumber);
            // AddWithValue with a C# null leaves the parameter without a value, so missing
            // identifiers are sent as DBNull.Value to pass SQL NULL.
            cmd.Parameters.AddWithValue("@DeviceUserId",
                (object?)dto.DeviceUserId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RFIDUID",
                (object?)dto.RFIDUID ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@IsActive", dto.IsActive);

            await conn.OpenAsync();
            await cmd.ExecuteNonQueryAsync();
            // Returns true once the procedure completes. A failure surfaces as a SqlException, not
            // as false.
            return true;
        }

        // 3. Save Single Raw Log
        public async Task<bool> SaveRawLogAsync(BiometricRawLogCreateDTO dto)
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            await SaveRawLogInternalAsync(conn, dto);
            return true;
        }

        // 3b. Save Multiple Raw Logs
        public async Task<int> SaveRawLogsAsync(IEnumerable<BiometricRawLogCreateDTO> rows)
        {
            // Counts only rows whose procedure call returned. An empty sequence still opens the
            // connection and returns 0.
            int count = 0;
            await using var conn = CreateConnection();
            await conn.OpenAsync();

            // Each row runs as a separate command with no transaction. If the fourth of five rows
            // fails, the first three stay saved and the exception propagates without a count.
            foreach (var dto in rows)
            {
                await SaveRawLogInternalAsync(conn, dto);
                count++;
            }

            return count;
        }

        /// <summary>
        /// Expects an already open connection and leaves its disposal to the caller, so one
        /// connection can serve many rows.
        /// </summary>
        private static async Task SaveRawLogInternalAsync(
            SqlConnection conn,
            BiometricRawLogCreateDTO dto)
        {
            await using var cmd = new SqlCommand(
                "dbo.spasst_SaveBiometricRawLog", conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue("@DeviceId",    dto.DeviceId);
            cmd.Parameters.AddWithValue("@MachineNo",   dto.MachineNo);
            cmd.Parameters.AddWithValue("@DeviceUserId",
                (object?)dto.DeviceUserId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RFIDUID",
                (object?)dto.RFIDUID ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@ScanDateTime", dto.ScanDateTime);
            // The cast to object gives both branches of the conditional a common type, so a set
            // value is boxed and a missing one becomes SQL NULL.
            cmd.Parameters.AddWithValue("@VerifyMode",
                dto.VerifyMode   != null ? dto.VerifyMode   : (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@InOutMode",
                dto.InOutMode    != null ? dto.InOutMode    : (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@WorkCode",
                dto.WorkCode     != null ? dto.WorkCode     : (object)DBNull.Value);

            await cmd.ExecuteNonQueryAsync();
        }

        // 4. Get Raw Logs
        public async Task<IEnumerable<BiometricRawLogDTO>> GetRawLogsAsync(
            DateTime fromDate, DateTime toDate)
        {
            var result = new List<BiometricRawLogDTO>();

            await using var conn = CreateConnection();
            await using var cmd  = new SqlCommand(
                "dbo.spasst_GetBiometricRawLogs", conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            // .Date drops the time part. For example, a toDate of 14:30 on a given day is sent as
            // midnight of that day, so the procedure alone decides how inclusive the range is.
            cmd.Parameters.AddWithValue("@FromDate", fromDate.Date);
            cmd.Parameters.AddWithValue("@ToDate",   toDate.Date);

            await conn.OpenAsync();
            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                // Nullable text columns use "as string", which turns DBNull into null, unlike the
                // ?.ToString() fields, which turn it into "". Nullable numbers and ProcessedDate
                // are checked against DBNull before conversion, because Convert would throw on it.
                result.Add(new BiometricRawLogDTO
                {
                    RawLogId        = Convert.ToInt64(reader["RawLogId"]),
                    DeviceId        = Convert.ToInt32(reader["DeviceId"]),
                    DeviceName      = reader["DeviceName"]?.ToString() ?? "",
                    MachineNo       = Convert.ToInt32(reader["MachineNo"]),
                    DeviceUserId    = reader["DeviceUserId"] as string,
                    RFIDUID         = reader["RFIDUID"] as string,
                    StudentNumber   = reader["StudentNumber"] as string,
                    ScanDateTime    = Convert.ToDateTime(reader["ScanDateTime"]),
                    VerifyMode      = reader["VerifyMode"]  != DBNull.Value ? Convert.ToInt32(reader["VerifyMode"])  : null,
                    InOutMode       = reader["InOutMode"]   != DBNull.Value ? Convert.ToInt32(reader["InOutMode"])   : null,
                    WorkCode        = reader["WorkCode"]    != DBNull.Value ? Convert.ToInt32(reader["WorkCode"])    : null,
                    AttendanceSource= reader["AttendanceSource"]?.ToString() ?? "",
                    IsProcessed     = Convert.ToBoolean(reader["IsProcessed"]),
                    ProcessedDate   = reader["ProcessedDate"] != DBNull.Value
                                        ? Convert.ToDateTime(reader["ProcessedDate"]) : null,
                    CreatedAt       = Convert.ToDateTime(reader["CreatedAt"]),
                });
            }

            return result;
        }

        // 5. Process Attendance
        public async Task<bool> ProcessAttendanceAsync(DateTime fromDate, DateTime toDate)
        {
            await using var conn = CreateConnection();
            await using var cmd  = new SqlCommand(
                "dbo.spasst_ProcessBiometricAttendance", conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            // The dates are truncated the same way as in GetRawLogsAsync, so both calls see the
            // same day boundaries. The method returns true once the procedure completes.
            cmd.Parameters.AddWithValue("@FromDate", fromDate.Date);
            cmd.Parameters.AddWithValue("@ToDate",   toDate.Date);

            await conn.OpenAsync();
            await cmd.ExecuteNonQueryAsync();
            return true;
        }
    }
}

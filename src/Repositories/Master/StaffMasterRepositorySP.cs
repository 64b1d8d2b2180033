/*
 * The public methods are thin wrappers. Reads and upserts pass a procedure name, a row mapper and
 * name/value pairs to ReadAsync, and deletes go to ExecuteAsync. Both helpers build their command
 * through CreateCommand. Upserts read the saved row back and throw if none is returned. The
 * mappers read through GetInt32 and GetString, which match columns case-insensitively and treat an
 * absent column as NULL, so a procedure may return fewer columns than the DTO defines.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Master;

namespace LanvoVik.Repositories.Master
{
    /// <summary>
    /// Staff records and subject allocations through stored procedures, one procedure per method.
    /// Every method opens its own SqlConnection from the context's connection string, so these
    /// calls take no part in a transaction the context may have open. Blank strings and nulls are
    /// sent as SQL NULL, and columns are read by name.
    /// </summary>
    public class StaffMasterRepositorySP : IStaffMasterRepository
    {
        private readonly string _connectionString;

        public StaffMasterRepositorySP(SchoolDbContext context)
        {
            // Read from the EF context at construction; a missing connection string fails here
            // rather than on the first call.
            _connectionString = context.Database.GetConnectionString()
                ?? throw new InvalidOperationException("Database connection string is not configured.");
        }

        public async Task<IEnumerable<StaffDTO>> GetStaffAsync(string? department, string? designation, string? status, string? search)
        {
            // All four filters are optional, and a blank one reaches the procedure as NULL.
            return await ReadAsync("dbo.sft_GetStaff", MapStaff,
                ("@Department", department), ("@Designation", designation), ("@Status", status), ("@Search", search));
        }

        public async Task<StaffDTO?> GetStaffByIdAsync(int staffId)
        {
            // Null when the procedure returns no row; any extra rows are read but ignored.
            return (await ReadAsync("dbo.sft_GetStaffById", MapStaff, ("@StaffId", staffId))).FirstOrDefault();
        }

        public async Task<IEnumerable<StaffLookupDTO>> GetStaffLookupAsync()
        {
            // Missing or NULL names become empty strings, and a missing id becomes 0.
            return await ReadAsync("dbo.sft_GetStaffLookup", reader => new StaffLookupDTO
            {
                StaffId = GetInt32(reader, "StaffId"),
                StaffNumber = GetString(reader, "StaffNumber") ?? "",
                FullName = GetString(reader, "FullName") ?? ""
            });
        }

        public async Task<StaffDTO> UpsertStaffAsync(StaffCreateDTO dto)
        {
            // Only null and blank strings become NULL. An int StaffId of 0 is therefore sent as 0,
            // not NULL.
            var rows = await ReadAsync("dbo.sft_UpsertStaff", MapStaff,
                ("@StaffId", dto.StaffId), ("@StaffNumber", dto.StaffNumber), ("@FirstName", dto.FirstName),
                ("@LastName", dto.LastName), ("@OtherName", dto.OtherName), ("@Gender", dto.Gender),
                ("@PhoneNumber", dto.PhoneNumber), ("@EmailAddress", dto.EmailAddress), ("@Department", dto.Department),
                ("@Designation", dto.Designation), ("@Status", dto.Status));
            // The upsert must select the saved row back; no row counts as a failed save.
            return rows.FirstOrDefault() ?? throw new InvalidOperationException("Staff upsert did not return the saved staff member.");
        }

        public Task<bool> DeleteStaffAsync(int staffId)
        {
            // The caller gets false both when no row was removed and in the no-count case noted on
            // ExecuteAsync.
            return ExecuteAsync("dbo.sft_DeleteStaff", ("@StaffId", staffId));
        }

        public async Task<IEnumerable<SubjectAllocationDTO>> GetSubjectAllocationsAsync(SubjectAllocationFilterDTO filter)
        {
            // Each filter field is passed as given, and blank ones become NULL.
            return await ReadAsync("dbo.sft_GetSubjectAllocations", MapAllocation,
                ("@AcademicYear", filter.AcademicYear), ("@Term", filter.Term), ("@Class", filter.Class),
                ("@Stream", filter.Stream), ("@Category", filter.Category), ("@SubjectCode", filter.SubjectCode),
                ("@TeacherName", filter.TeacherName));
        }

        public async Task<SubjectAllocationDTO?> GetSubjectAllocationByIdAsync(int allocationId)
        {
            return (await ReadAsync("dbo.sft_GetSubjectAllocationById", MapAllocation, ("@AllocationId", allocationId))).FirstOrDefault();
        }

        public async Task<SubjectAllocationDTO> UpsertSubjectAllocationAsync(SubjectAllocationCreateDTO dto)
        {
            // As with staff, integer ids such as AllocationId 0 and StaffId are sent as numbers,
            // never as NULL.
            var rows = await ReadAsync("dbo.sft_UpsertSubjectAllocation", MapAllocation,
                ("@AllocationId", dto.AllocationId), ("@StaffId", dto.StaffId), ("@AcademicYear", dto.AcademicYear),
                ("@Term", dto.Term), ("@Class", dto.Class), ("@Stream", dto.Stream), ("@Category", dto.Category),
                ("@SubjectCode", dto.SubjectCode));
            return rows.FirstOrDefault() ?? throw new InvalidOperationException("Subject allocation upsert did not return the saved allocation.");
        }

        public Task<bool> DeleteSubjectAllocationAsync(int allocationId)
        {
            return ExecuteAsync("dbo.sft_DeleteSubjectAllocation", ("@AllocationId", allocationId));
        }

        /// <summary>
        /// Maps every row while the reader is open, then disposes the reader and connection on
        /// return. A mapper must not keep the reader, and it runs once per row in the order the
        /// rows come back.
        /// </summary>
        private async Task<List<T>> ReadAsync<T>(string procedure, Func<SqlDataReader, T> map, params (string Name, object? Value)[] parameters)
        {
            var items = new List<T>();
            await using var connection = new SqlConnection(_connectionString);
            // The connection is opened only after the command and its parameters exist.
            await using var command = CreateCommand(procedure, connection, parameters);
            await connection.OpenAsync();
            await using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
                items.Add(map(reader));
            return items;
        }

        /// <summary>
        /// True when the procedure reports at least one affected row. With NOCOUNT on the count is
        /// -1, and this returns false even when rows were removed.
        /// </summary>
        private async Task<bool> ExecuteAsync(string procedure, params (string Name, object? Value)[] parameters)
        {
            await using var connection = new SqlConnection(_connectionString);
            await using var command = CreateCommand(procedure, connection, parameters);
            await connection.OpenAsync();
            // The number of rows the procedure reports is compared with zero, so one removed row
            // gives true.
            return await command.ExecuteNonQueryAsync() > 0;
        }

        private static SqlCommand CreateCommand(string procedure, SqlConnection connection, (string Name, object? Value)[] parameters)
        {
            // StoredProcedure makes the command text a procedure name rather than SQL, and the
            // parameters bind by their @ names.
            var command = new SqlCommand(procedure, connection) { CommandType = CommandType.StoredProcedure };
            foreach (var (name, value) in parameters)
            {
                // Null and blank strings both reach the procedure as NULL.
                var dbValue = value is null || value is string s && string.IsNullOrWhiteSpace(s) ? DBNull.Value : value;
                // AddWithValue infers the SQL type from the value. For example, "Science" becomes
                // nvarchar, 5 becomes int, and "  " has already become DBNull.
                command.Parameters.AddWithValue(name, dbValue);
            }
            return command;
        }

        /// <summary>
        /// Required text fields fall back to "", while optional ones stay null when the column is
        /// missing or NULL.
        /// </summary>
        private static StaffDTO MapStaff(SqlDataReader reader) => new()
        {
            StaffId = GetInt32(reader, "StaffId"),
            StaffNumber = GetString(reader, "StaffNumber") ?? "",
            FirstName = GetString(reader, "FirstName") ?? "",
            LastName = GetString(reader, "LastName") ?? "",
            OtherName = GetString(reader, "OtherName"),
            Gender = GetString(reader, "Gender"),
            PhoneNumber = GetString(reader, "PhoneNumber"),
            EmailAddress = GetString(reader, "EmailAddress"),
            Department = GetString(reader, "Department"),
            Designation = GetString(reader, "Designation"),
            Status = GetString(reader, "Status")
        };

        /// <summary>
        /// TeacherName, AcademicYear, Term, Class and SubjectCode fall back to ""; Stream and
        /// Category may be null.
        /// </summary>
        private static SubjectAllocationDTO MapAllocation(SqlDataReader reader) => new()
        {
            AllocationId = GetInt32(reader, "AllocationId"),
            StaffId = GetInt32(reader, "StaffId"),
            TeacherName = GetString(reader, "TeacherName") ?? "",
            AcademicYear = GetString(reader, "AcademicYear") ?? "",
            Term = GetString(reader, "Term") ?? "",
            Class = GetString(reader, "Class") ?? "",
            Stream = GetString(reader, "Stream"),
            Category = GetString(reader, "Category"),
            SubjectCode = GetString(reader, "SubjectCode") ?? ""
        };

        /// <summary>
        /// A missing or NULL column reads as 0.
        /// </summary>
        private static int GetInt32(SqlDataReader reader, string name)
        {
            // For example, an absent StaffId column gives -1, so the result is 0. A numeric column
            // holding 12, of any integer type, converts to 12.
            var ordinal = TryGetOrdinal(reader, name);
            return ordinal < 0 || reader.IsDBNull(ordinal) ? 0 : Convert.ToInt32(reader.GetValue(ordinal));
        }

        /// <summary>
        /// A missing or NULL column reads as null.
        /// </summary>
        private static string? GetString(SqlDataReader reader, string name)
        {
            // Non-string columns come back as text; for example, an int 7 reads as "7".
            var ordinal = TryGetOrdinal(reader, name);
            return ordinal < 0 || reader.IsDBNull(ordinal) ? null : Convert.ToString(reader.GetValue(ordinal));
        }

        private static int TryGetOrdinal(SqlDataReader reader, string name)
        {
            // A linear scan on every call, so mapping a row with n fields scans the columns n
            // times. The first name matching regardless of case wins.
            for (var i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            // -1 signals a missing column, and both getters check for it before reading.
            return -1;
        }
    }
}

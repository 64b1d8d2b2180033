/*
 * Loads the department and role lookup lists by calling the usp_GetDepartments and usp_GetRoles
 * stored procedures, each call on its own short-lived SqlConnection built from the context's
 * connection string.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.Models.Lookups;
using System.Data;

namespace LanvoVik.Repositories
{
    public class LookupRepository : ILookupRepository
    {
        private readonly SchoolDbContext _context;
        private readonly string _connectionString;

        public LookupRepository(SchoolDbContext context)
        {
            _context = context;
            // Construction fails at once if the context has no connection string, so the lookup
            // methods never need to check it.
            _connectionString = context.Database.GetConnectionString()
                ?? throw new InvalidOperationException("Database connection string is not configured.");
        }

        public async Task<List<DepartmentLookup>> GetDepartmentsAsync()
        {
            var departments = new List<DepartmentLookup>();

            // A new connection is made on every call and disposed when the method returns, so it
            // shares no state with the context's own connection.
            using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();
            using var cmd = new SqlCommand("usp_GetDepartments", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // Columns are read by position: column 0 must be a non-null int id and column 1 a
                // non-null string, or GetInt32 or GetString throws; a procedure that returns no
                // rows gives an empty list.
                departments.Add(new DepartmentLookup
                {
                    Id = reader.GetInt32(0),
                    Department = reader.GetString(1)
                });
            }

            return departments;
        }

        public async Task<List<RoleLookup>> GetRolesAsync()
        {
            var roles = new List<RoleLookup>();

            using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();
            using var cmd = new SqlCommand("usp_GetRoles", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                roles.Add(new RoleLookup
                {
                    Id = reader.GetInt32(0),
                    Role = reader.GetString(1)
                });
            }

            return roles;
        }
    }
}

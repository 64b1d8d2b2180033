/*
 * Runs assessment mark stored procedures over plain SqlClient connections, outside EF Core change
 * tracking. The grid and mark-entry loads pass request filters as parameters. A reflection mapper
 * turns each result row into a StudentMarkGridRowApi by matching column names to property names.
 * Bulk saves send every mark in one table-valued parameter, so a single procedure call handles the
 * whole batch. Each method opens and disposes its own connection and shares only the connection
 * string.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Assessment;
using System.Reflection;

namespace LanvoVik.Repositories.Assessment
{
    /// <summary>
    /// Raw ADO.NET implementation of IMarksRepository.
    /// </summary>
    public class MarksRepositorySP : IMarksRepository
    {
        private readonly string _connectionString;
        private readonly ILogger<MarksRepositorySP> _logger;

        public MarksRepositorySP(SchoolDbContext context, ILogger<MarksRepositorySP> logger)
        {
            _logger = logger;
            // Takes the connection string from the EF context, so both repositories reach the same
            // database; construction fails when none is configured.
            _connectionString = context.Database.GetConnectionString()
                ?? throw new InvalidOperationException(
                    "Database connection string is not configured.");
        }

        public async Task<List<StudentMarkGridRowApi>> LoadMarksGridAsync(
            LoadStudentMarksRequestApi request)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_LoadStudentMarksGrid", conn)
            {
                CommandType = System.Data.CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue("@AcademicYear", request.AcademicYear);
            cmd.Parameters.AddWithValue("@Term", request.Term);
            cmd.Parameters.AddWithValue("@Class", request.Class);
            // AddWithValue does not send a C# null, so a missing stream is passed as DBNull and
            // reaches the procedure as SQL NULL.
            cmd.Parameters.AddWithValue("@Stream", (object?)request.Stream ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@SubjectCode", request.SubjectCode);
            cmd.Parameters.AddWithValue("@Status", request.Status ?? "Active");

            await conn.OpenAsync();
            var list = new List<StudentMarkGridRowApi>();
            using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
                list.Add(MapReaderTo<StudentMarkGridRowApi>(reader));
            return list;
        }

        public async Task BulkUpsertMarksAsync(List<ComponentMarkDto> rows)
        {
            // Null or empty input returns before any connection is opened.
            if (rows == null || rows.Count == 0) return;

            // Column order and types must match dbo.asst_ComponentMarkTableType, because
            // table-valued rows are matched by position.
            var table = new System.Data.DataTable();
            table.Columns.Add("StudentTermId", typeof(int));
            table.Columns.Add("ComponentId", typeof(int));
            table.Columns.Add("Mark", typeof(decimal));

            // A null mark goes in as DBNull, so the row still reaches the procedure with an empty
            // Mark column.
            foreach (var r in rows)
                table.Rows.Add(r.StudentTermId, r.ComponentId,
                    r.Mark.HasValue ? (object)r.Mark.Value : DBNull.Value);

            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();
            // The 120-second timeout gives large batches more room than the 30-second default.
            await using var cmd = new SqlCommand("asst_BulkUpsertStudentMarks", conn)
            {
                CommandType = System.Data.CommandType.StoredProcedure,
                CommandTimeout = 120
            };

            var tvp = cmd.Parameters.AddWithValue("@Marks", table);
            // Setting Structured together with the type name makes SqlClient send the DataTable as
            // a table-valued parameter.
            tvp.SqlDbType = System.Data.SqlDbType.Structured;
            tvp.TypeName = "dbo.asst_ComponentMarkTableType";

            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Uses the same row mapping as LoadMarksGridAsync but calls a different procedure and
        /// sends no status filter.
        /// </summary>
        public async Task<List<StudentMarkGridRowApi>> LoadSubjectsForMarkEntryAsync(MarkEntryRequestApi request)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_LoadSubjectsForMarkEntry", conn)
            {
                CommandType = System.Data.CommandType.StoredProcedure
            };
            cmd.Parameters.AddWithValue("@AcademicYear", request.AcademicYear);
            cmd.Parameters.AddWithValue("@Term", request.Term);
            cmd.Parameters.AddWithValue("@Class", request.Class);
            cmd.Parameters.AddWithValue("@Stream", (object?)request.Stream ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@SubjectCode", request.SubjectCode);

            await conn.OpenAsync();
            var list = new List<StudentMarkGridRowApi>();
            using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
                list.Add(MapReaderTo<StudentMarkGridRowApi>(reader));
            return list;
        }

        /// <summary>
        /// Creates T through its parameterless constructor and fills each public property from the
        /// column with the same name. NULL columns leave the property at its default value.
        /// </summary>
        private static T MapReaderTo<T>(SqlDataReader reader)
        {
            var obj = Activator.CreateInstance<T>();
            var props = typeof(T).GetProperties();
            foreach (var prop in props)
            {
                try
                {
                    // GetOrdinal throws when no column has the property's name. The catch below
                    // turns that into a skipped property, so extra properties on T are harmless.
                    int ordinal = reader.GetOrdinal(prop.Name);
                    if (!reader.IsDBNull(ordinal))
                    {
                        object val = reader.GetValue(ordinal);
                        // Convert.ChangeType cannot target Nullable<T>, so nullable properties
                        // convert to their underlying type. For example, a decimal? property given
                        // the SQL value 72.5 converts to decimal 72.5 and is then boxed into the
                        // nullable.
                        Type type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                        prop.SetValue(obj, Convert.ChangeType(val, type));
                    }
                }
                catch { /* skip missing columns */ }
            }
            return obj;
        }
    }
}

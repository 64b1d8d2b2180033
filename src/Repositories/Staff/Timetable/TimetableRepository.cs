/*
 * Runs a named stored procedure on its own SqlConnection, opened from the connection string of the
 * injected SchoolDbContext, and returns every result set as a list of rows. Each row maps a
 * camelCased column name to its value, with SQL NULL as null. FormatValue turns binary, time and
 * date-only values into strings, while other values pass through unchanged.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using LanvoVik.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace LanvoVik.Repositories.Staff.Timetable
{
    public sealed class TimetableRepository : ITimetableRepository
    {
        private readonly SchoolDbContext _context;
        private readonly string _connectionString;

        public TimetableRepository(SchoolDbContext context)
        {
            _context = context;
            // Fails at construction rather than at the first query, so a context without a
            // connection string can never produce a repository.
            _connectionString = _context.Database.GetConnectionString()
                ?? throw new InvalidOperationException("Database connection string is not configured.");
        }

        public async Task<List<List<Dictionary<string, object?>>>> ExecuteAsync(
            string procedure,
            IEnumerable<SqlParameter> parameters,
            CancellationToken cancellationToken = default)
        {
            await using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            await using var command = new SqlCommand(procedure, connection)
            {
                CommandType = CommandType.StoredProcedure,
                CommandTimeout = 60
            };

            foreach (var p in parameters)
            {
                command.Parameters.Add(p);
            }

            var results = new List<List<Dictionary<string, object?>>>();
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            do
            {
                // A continue inside do-while still reaches the NextResultAsync condition, so a
                // result set with no columns is skipped without adding an empty list, and reading
                // moves on.
                if (reader.FieldCount == 0)
                    continue;

                var rows = new List<Dictionary<string, object?>>();
                while (await reader.ReadAsync(cancellationToken))
                {
                    var row = new Dictionary<string, object?>();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        // Example: "StartTime" becomes "startTime". Two columns whose converted
                        // names match share one key, and the later column's value replaces the
                        // earlier one.
                        var name = System.Text.Json.JsonNamingPolicy.CamelCase.ConvertName(reader.GetName(i));
                        if (await reader.IsDBNullAsync(i, cancellationToken))
                        {
                            row[name] = null;
                            continue;
                        }

                        var value = reader.GetValue(i);
                        var sqlType = reader.GetDataTypeName(i);
                        row[name] = FormatValue(value, sqlType);
                    }
                    rows.Add(row);
                }
                results.Add(rows);
            } while (await reader.NextResultAsync(cancellationToken));

            return results;
        }

        /// <summary>
        /// Example: a time of 8h30m gives "08:30:00", and a value from a "date" column gives
        /// "2024-01-05"-style text. A DateTime from any other SQL type is returned unchanged.
        /// </summary>
        private static object? FormatValue(object? value, string sqlType)
        {
            if (value is byte[] bytes)
                return Convert.ToBase64String(bytes);

            if (value is TimeSpan ts)
                return ts.ToString(@"hh\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture);

            if (value is DateTime dt && string.Equals(sqlType, "date", StringComparison.OrdinalIgnoreCase))
                return dt.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

            return value;
        }
    }
}

/*
 * Each method opens its own SqlConnection from the context's connection string and runs a single
 * parameterised statement. All reads go through QueryAsync, using the shared SelectHolidays text
 * plus a WHERE clause, and map each row to a PublicHolidayDto. Create returns the new id from the
 * same batch. Update and delete return nothing, and they raise no error when the id matches no
 * row.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Repositories.Assessment
{
    /// <summary>
    /// ADO.NET implementation of IPublicHolidayRepository over the AttPublicHoliday table that the
    /// attendance holiday endpoints also use. The table has no term column: a holiday's Term is the
    /// TermSettings term of the same academic year whose TermBegin..TermEnd dates hold the holiday
    /// date (null when none does), and the Term of an incoming holiday is not stored.
    /// </summary>
    public class PublicHolidayRepository : IPublicHolidayRepository
    {
        /// <summary>
        /// The LEFT JOIN keeps holidays that fall outside every term, with Term null. The casts
        /// drop the time of day: with Term 1 set from 1 Feb to 30 Apr, a holiday at 10:00 on 30 Apr
        /// still gets Term 1. A date inside two overlapping terms of the same year yields one row
        /// per matching term.
        /// </summary>
        private const string SelectHolidays = @"
SELECT h.HolidayId, h.AcademicYear, h.HolidayName, h.HolidayDate, h.Description, h.CreatedDate, ts.Term
FROM AttPublicHoliday h
LEFT JOIN TermSettings ts
    ON ts.AcademicYear = h.AcademicYear
   AND CAST(h.HolidayDate AS date) BETWEEN CAST(ts.TermBegin AS date) AND CAST(ts.TermEnd AS date)";

        private readonly string _connectionString;

        public PublicHolidayRepository(SchoolDbContext context)
        {
            // Taken once from the EF context; a context with no connection string fails here at
            // construction rather than on first use.
            _connectionString = context.Database.GetConnectionString()
                ?? throw new InvalidOperationException("Database connection string is not configured.");
        }

        public async Task<int> CreatePublicHolidayAsync(PublicHolidayDto holiday)
        {
            // CreatedDate is not written, so its value comes from the table. SCOPE_IDENTITY is
            // cast to int because it returns a numeric, and it counts only this batch's insert.
            const string sql = @"
INSERT INTO AttPublicHoliday (AcademicYear, HolidayName, HolidayDate, Description)
VALUES (@AcademicYear, @HolidayName, @HolidayDate, @Description);
SELECT CAST(SCOPE_IDENTITY() AS int);";

            await using var conn = new SqlConnection(_connectionString);
            await using var cmd = new SqlCommand(sql, conn);
            AddHolidayParameters(cmd, holiday);

            await conn.OpenAsync();
            // The INSERT produces no result set, so ExecuteScalarAsync reads the first column of
            // the SELECT that follows.
            return Convert.ToInt32(await cmd.ExecuteScalarAsync());
        }

        public async Task UpdatePublicHolidayAsync(int holidayId, PublicHolidayDto holiday)
        {
            // CreatedDate is left as stored, and the DTO's HolidayId and Term are not used.
            const string sql = @"
UPDATE AttPublicHoliday
SET AcademicYear = @AcademicYear, HolidayName = @HolidayName, HolidayDate = @HolidayDate, Description = @Description
WHERE HolidayId = @HolidayId;";

            await using var conn = new SqlConnection(_connectionString);
            await using var cmd = new SqlCommand(sql, conn);
            AddHolidayParameters(cmd, holiday);
            cmd.Parameters.Add("@HolidayId", SqlDbType.Int).Value = holidayId;

            await conn.OpenAsync();
            // The affected-row count is discarded, so an unknown id passes silently.
            await cmd.ExecuteNonQueryAsync();
        }

        public async Task DeletePublicHolidayAsync(int holidayId)
        {
            await using var conn = new SqlConnection(_connectionString);
            await using var cmd = new SqlCommand("DELETE FROM AttPublicHoliday WHERE HolidayId = @HolidayId;", conn);
            cmd.Parameters.Add("@HolidayId", SqlDbType.Int).Value = holidayId;

            await conn.OpenAsync();
            // As with update, deleting an id that does not exist is not reported.
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Returns null when no holiday has this id.
        /// </summary>
        public async Task<PublicHolidayDto?> GetPublicHolidayByIdAsync(int holidayId)
        {
            // The WHERE is appended after the join's ON clause, so it filters the joined rows.
            var list = await QueryAsync(
                SelectHolidays + " WHERE h.HolidayId = @HolidayId",
                cmd => cmd.Parameters.Add("@HolidayId", SqlDbType.Int).Value = holidayId);
            // Null when nothing matched. When overlapping terms produce several rows, the first
            // one read is taken.
            return list.FirstOrDefault();
        }

        public async Task<IEnumerable<PublicHolidayDto>> GetPublicHolidaysByAcademicYearAsync(string academicYear)
        {
            // A null academicYear is sent as NULL, and under SQL Server's default null comparison
            // "= NULL" matches nothing, so the list comes back empty.
            return await QueryAsync(
                SelectHolidays + " WHERE h.AcademicYear = @AcademicYear ORDER BY h.HolidayDate",
                cmd => cmd.Parameters.Add("@AcademicYear", SqlDbType.NVarChar).Value = (object?)academicYear ?? DBNull.Value);
        }

        public async Task<IEnumerable<PublicHolidayDto>> GetPublicHolidaysByTermAsync(string academicYear, string term)
        {
            // Filtering on ts.Term makes this behave like an inner join: holidays outside every
            // term can never be returned by term.
            return await QueryAsync(
                SelectHolidays + " WHERE h.AcademicYear = @AcademicYear AND ts.Term = @Term ORDER BY h.HolidayDate",
                cmd =>
                {
                    cmd.Parameters.Add("@AcademicYear", SqlDbType.NVarChar).Value = (object?)academicYear ?? DBNull.Value;
                    cmd.Parameters.Add("@Term", SqlDbType.NVarChar).Value = (object?)term ?? DBNull.Value;
                });
        }

        private static void AddHolidayParameters(SqlCommand cmd, PublicHolidayDto holiday)
        {
            // Null strings go to the database as NULL. HolidayDate is sent as DateTime2, so the
            // time part of the .NET value is kept as given.
            cmd.Parameters.Add("@AcademicYear", SqlDbType.NVarChar).Value = (object?)holiday.AcademicYear ?? DBNull.Value;
            cmd.Parameters.Add("@HolidayName", SqlDbType.NVarChar).Value = (object?)holiday.HolidayName ?? DBNull.Value;
            cmd.Parameters.Add("@HolidayDate", SqlDbType.DateTime2).Value = holiday.HolidayDate;
            cmd.Parameters.Add("@Description", SqlDbType.NVarChar).Value = (object?)holiday.Description ?? DBNull.Value;
        }

        private async Task<List<PublicHolidayDto>> QueryAsync(string sql, Action<SqlCommand> addParameters)
        {
            await using var conn = new SqlConnection(_connectionString);
            await using var cmd = new SqlCommand(sql, conn);
            addParameters(cmd);

            await conn.OpenAsync();
            var list = new List<PublicHolidayDto>();
            // Columns are found by name, so the column order in SelectHolidays can change without
            // breaking the mapping.
            await using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // HolidayId and HolidayDate must be non-NULL, because only CreatedDate is checked
                // for DBNull, where it becomes null. Term is null for a holiday outside every
                // term.
                list.Add(new PublicHolidayDto
                {
                    HolidayId = reader.GetInt32(reader.GetOrdinal("HolidayId")),
                    AcademicYear = GetString(reader, "AcademicYear"),
                    HolidayName = GetString(reader, "HolidayName"),
                    HolidayDate = Convert.ToDateTime(reader["HolidayDate"]),
                    Description = GetString(reader, "Description"),
                    CreatedDate = reader["CreatedDate"] is DBNull ? null : Convert.ToDateTime(reader["CreatedDate"]),
                    Term = GetString(reader, "Term")
                });
            }
            // The whole result is read before the connection is disposed, so callers get a
            // complete list.
            return list;
        }

        // A NULL column gives a null string, as the DTO's properties are left when unset.
        private static string GetString(SqlDataReader reader, string column) =>
            (reader[column] as string)!;
    }
}

using Microsoft.Data.SqlClient;

namespace LanvoVik.Repositories.Staff.Timetable
{
    /// <summary>
    /// Executes a stored procedure whose result sets are returned in shared-schema
    /// form (<c>List&lt;List&lt;Dictionary&lt;string, object&gt;&gt;&gt;</c>).
    /// </summary>
    public interface ITimetableRepository
    {
        /// <summary>
        /// Returns one list per result set, each row a column-name to value map; database nulls may
        /// come back as null values.
        /// </summary>
        Task<List<List<Dictionary<string, object?>>>> ExecuteAsync(
            string procedure,
            IEnumerable<SqlParameter> parameters,
            CancellationToken cancellationToken = default);
    }
}

/*
 * Runs stored procedures and raw SQL through a SchoolDbContext: result sets are loaded as entities
 * of type T with FromSqlRaw, non-query calls return a row count, and output parameters are read
 * over the context's own connection. The positional methods ignore the tuple names and bind values
 * in array order as @p0, @p1 and so on, while ExecuteQueryAsync binds them by name; in every case
 * a null value is sent as DBNull.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using LanvoVik.Data;
using System.Data;

namespace LanvoVik.Repositories
{
    public static class StoredProcedureHelper
    {
        // ============================================================
        // EXECUTE STORED PROCEDURE WITH RESULT SET
        // ============================================================
        public static async Task<List<T>> ExecuteStoredProcedureAsync<T>(
            SchoolDbContext context,
            string storedProcedureName,
            params (string name, object value)[] parameters) where T : class
        {
            // The tuple names are not used: ("StudentId", 7) followed by ("Term", "T2") produces
            // "EXEC proc @p0, @p1" with @p0 = 7 and @p1 = "T2", so the array must follow the order
            // in which the procedure declares its parameters.
            var procedureCall = BuildStoredProcedureCall(storedProcedureName, parameters);
            var sqlParameters = BuildPositionalSqlParameters(parameters);

            // Set<T> requires T to be a type the context maps, and the procedure's result columns
            // must match that mapping.
            var result = await context.Set<T>()
                .FromSqlRaw(procedureCall, sqlParameters)
                .ToListAsync();
            return result;
        }

        // ============================================================
        // EXECUTE STORED PROCEDURE SINGLE RESULT
        // ============================================================
        public static async Task<T?> ExecuteStoredProcedureSingleAsync<T>(
            SchoolDbContext context,
            string storedProcedureName,
            params (string name, object value)[] parameters) where T : class
        {
            // Every returned row is loaded, because EF Core cannot compose further operators onto
            // an EXEC statement; only the first is kept.
            var procedureCall = BuildStoredProcedureCall(storedProcedureName, parameters);
            var sqlParameters = BuildPositionalSqlParameters(parameters);

            // FirstOrDefault returns null when the procedure returns no rows.
            var result = await context.Set<T>()
                .FromSqlRaw(procedureCall, sqlParameters)
                .ToListAsync();

            return result.FirstOrDefault();
        }

        // ============================================================
        // EXECUTE STORED PROCEDURE NON-QUERY (INSERT/UPDATE/DELETE)
        // ============================================================
        public static async Task<int> ExecuteStoredProcedureNonQueryAsync(
            SchoolDbContext context,
            string storedProcedureName,
            params (string name, object value)[] parameters)
        {
            var procedureCall = BuildStoredProcedureCall(storedProcedureName, parameters);
            var sqlParameters = BuildPositionalSqlParameters(parameters);

            // The count is what SQL Server reports for the procedure, and it is -1 when the
            // procedure sets NOCOUNT ON.
            var result = await context.Database.ExecuteSqlRawAsync(procedureCall, sqlParameters);
            return result;
        }

        // ============================================================
        // EXECUTE STORED PROCEDURE WITH OUTPUT PARAMETER
        // ============================================================
        public static async Task<Dictionary<string, object>> ExecuteStoredProcedureWithOutputAsync(
            SchoolDbContext context,
            string storedProcedureName,
            params (string name, object value, ParameterDirection direction)[] parameters)
        {
            var connection = context.Database.GetDbConnection();
            // The connection is opened and closed here only if it was not already open, so a
            // connection the context is using stays open.
            var openedHere = connection.State != ConnectionState.Open;
            if (openedHere)
            {
                await connection.OpenAsync();
            }

            try
            {
                using var command = connection.CreateCommand();
                command.CommandText = storedProcedureName;
                command.CommandType = CommandType.StoredProcedure;
                // SqlClient rejects a command on a connection with a pending local transaction
                // unless the command's Transaction is set, so the command joins the context's
                // current transaction when one exists.
                command.Transaction = context.Database.CurrentTransaction?.GetDbTransaction();

                var paramList = new List<System.Data.Common.DbParameter>();
                foreach (var (name, value, direction) in parameters)
                {
                    var param = command.CreateParameter();
                    param.ParameterName = name;
                    // A null value is sent as DBNull. Output parameters are created without a type,
                    // so the provider infers it from the initial value; string or null outputs get
                    // the maximum size.
                    param.Value = value ?? DBNull.Value;
                    param.Direction = direction;
                    if (direction != ParameterDirection.Input && (value == null || value is string))
                    {
                        // This keeps returned text from being cut to the length of the initial
                        // value.
                        param.Size = -1;
                    }
                    command.Parameters.Add(param);
                    paramList.Add(param);
                }

                // Output values are filled in only after the command completes; any result set the
                // procedure returns is discarded.
                await command.ExecuteNonQueryAsync();

                var result = new Dictionary<string, object>();
                // Every parameter that is not Input is collected: Output, InputOutput and
                // ReturnValue.
                foreach (var param in paramList.Where(p => p.Direction != ParameterDirection.Input))
                {
                    // Keys are the names exactly as passed, including any @; a DBNull output stays
                    // DBNull, and only a C# null becomes an empty string.
                    result[param.ParameterName] = param.Value ?? string.Empty;
                }

                return result;
            }
            finally
            {
                if (openedHere)
                {
                    // Runs even when the procedure throws, but closes the connection only if this
                    // method opened it.
                    await connection.CloseAsync();
                }
            }
        }

        // ============================================================
        // EXECUTE QUERY WITH PARAMETERS
        // ============================================================
        public static async Task<List<T>> ExecuteQueryAsync<T>(
            SchoolDbContext context,
            string sqlQuery,
            params (string name, object value)[] parameters) where T : class
        {
            // Here the names matter: ("Term", "T2") becomes @Term, so sqlQuery must refer to each
            // value as @ followed by its name, and the array order does not matter.
            var queryParameters = BuildNamedSqlParameters(parameters);

            var result = await context.Set<T>()
                .FromSqlRaw(sqlQuery, queryParameters)
                .ToListAsync();

            return result;
        }

        // ============================================================
        // HELPER METHODS
        // ============================================================
        private static string BuildStoredProcedureCall(
            string storedProcedureName,
            params (string name, object value)[] parameters)
        {
            if (parameters.Length == 0)
            {
                // With no parameters the call is only EXEC and the procedure name, for example
                // "EXEC usp_GetRoles".
                return $"EXEC {storedProcedureName}";
            }

            // Each placeholder index is the array position, the same index
            // BuildPositionalSqlParameters uses, which keeps placeholders and values paired.
            var paramNames = parameters.Select((p, i) => $"@p{i}").ToArray();
            return $"EXEC {storedProcedureName} {string.Join(", ", paramNames)}";
        }

        private static object[] BuildPositionalSqlParameters(
            params (string name, object value)[] parameters)
        {
            return parameters
                .Select((p, i) => (object)new SqlParameter($"@p{i}", p.value ?? DBNull.Value))
                .ToArray();
        }

        private static object[] BuildNamedSqlParameters(
            params (string name, object value)[] parameters)
        {
            return parameters
                .Select(p => (object)new SqlParameter($"@{p.name}", p.value ?? DBNull.Value))
                .ToArray();
        }
    }
}

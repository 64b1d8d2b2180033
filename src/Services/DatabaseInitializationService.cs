/*
 * Brings a SQL Server database up to the shape the application expects. InitializeDatabaseAsync
 * drives one fixed order: create the database through master if it is absent, open one connection
 * to it, create the SystemInfo and ScriptHashes bookkeeping tables, run every .sql file under
 * Database/Tables and then Database/StoredProcedures, and finally apply numbered upgrade scripts.
 * Each script's SHA-256 hash is stored in ScriptHashes under its file name, so a file runs again
 * only when its text changes. Any failure is logged and then rethrown to the caller.
 */
using Microsoft.Data.SqlClient;
using System.Data.Common;
using System.Security.Cryptography;
using System.Text;
using System.Data;

namespace LanvoVik.Services
{
    public class DatabaseInitializationService
    {
        private readonly ILogger<DatabaseInitializationService> _logger;
        private readonly IWebHostEnvironment _environment;
        private readonly string _connectionString;

        public DatabaseInitializationService(
            ILogger<DatabaseInitializationService> logger,
            IWebHostEnvironment environment,
            IConfiguration configuration)
        {
            _logger = logger;
            _environment = environment;

            // Only the connection string named LocalConnection is read; without it construction
            // fails at once instead of at the first query.
            _connectionString = configuration.GetConnectionString("LocalConnection")
                ?? throw new InvalidOperationException("Connection string missing.");

            // The builder only parses the string so that the database and server names can be
            // logged; no other keys of the connection string are written to the log.
            var info = new SqlConnectionStringBuilder(_connectionString);
            _logger.LogInformation("Using database {Database} on {Server}", info.InitialCatalog, info.DataSource);
        }

        public async Task InitializeDatabaseAsync()
        {
            try
            {
                _logger.LogInformation("Starting database initialization...");

                // This runs on its own connection to master, because the connection opened next
                // names a database that may not exist yet.
                await EnsureDatabaseExists();

                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                // The system tables must exist before any script runs, since ExecuteSqlFileAsync
                // reads and writes ScriptHashes and UpgradeDatabaseAsync reads SystemInfo.
                await EnsureSystemTablesAsync(connection);

                // Folder order is fixed: every table script finishes before any stored procedure
                // script starts.
                await RunScriptsAsync(connection, "Database/Tables");
                await RunScriptsAsync(connection, "Database/StoredProcedures");

                await UpgradeDatabaseAsync(connection);

                _logger.LogInformation("Database initialization completed.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Database initialization failed.");
                // Rethrowing after logging lets the failure still reach the caller.
                throw;
            }
        }

        // ---------------- DATABASE CHECK ----------------
        private async Task EnsureDatabaseExists()
        {
            var builder = new SqlConnectionStringBuilder(_connectionString);
            var databaseName = builder.InitialCatalog;

            // The target database is created from master, and DB_ID returns NULL when no database
            // has that name.
            builder.InitialCatalog = "master";

            using var connection = new SqlConnection(builder.ConnectionString);
            await connection.OpenAsync();

            // The name is passed as a parameter and wrapped by QUOTENAME inside dynamic SQL,
            // because CREATE DATABASE accepts no parameter for its name.
            var sql = @"
IF DB_ID(@databaseName) IS NULL
BEGIN
    DECLARE @createSql NVARCHAR(MAX) = N'CREATE DATABASE ' + QUOTENAME(@databaseName);
    EXEC (@createSql);
END";

            using var cmd = new SqlCommand(sql, connection);
            cmd.Parameters.AddWithValue("@databaseName", databaseName);
            await cmd.ExecuteNonQueryAsync();

            _logger.LogInformation("Database verified or created.");
        }

        // ---------------- SYSTEM TABLES ----------------
        private async Task EnsureSystemTablesAsync(SqlConnection connection)
        {
            // Both blocks check OBJECT_ID first, so running this on every start leaves existing
            // tables and their rows untouched. A new SystemInfo gets a single row with Id 1 and
            // DbVersion 1, which UpgradeDatabaseAsync then reads.
            var sql = @"
                IF OBJECT_ID('dbo.SystemInfo') IS NULL
                BEGIN
                    CREATE TABLE dbo.SystemInfo
                    (
                        Id INT PRIMARY KEY,
                        DbVersion INT NOT NULL DEFAULT 1,
                        Initialized BIT NOT NULL DEFAULT 0
                    );

                    INSERT INTO dbo.SystemInfo (Id, DbVersion, Initialized)
                    VALUES (1, 1, 0);
                END;

                IF OBJECT_ID('dbo.ScriptHashes') IS NULL
                BEGIN
                    CREATE TABLE dbo.ScriptHashes
                    (
                        ScriptName NVARCHAR(255) PRIMARY KEY,
                        ScriptHash NVARCHAR(64) NOT NULL,
                        LastUpdated DATETIME2 NULL
                    );
                END;
                ";

            using var cmd = new SqlCommand(sql, connection);
            await cmd.ExecuteNonQueryAsync();
        }

        // ---------------- RUN SCRIPTS ----------------
        private async Task RunScriptsAsync(SqlConnection connection, string folder)
        {
            // Folders are resolved against the content root. A missing folder only logs a warning
            // and runs nothing.
            var path = Path.Combine(_environment.ContentRootPath, folder);

            if (!Directory.Exists(path))
            {
                _logger.LogWarning("Script folder not found: {Folder}", path);
                return;
            }

            var files = Directory.GetFiles(path, "*.sql");

            // Sorting by name sets the execution order, so a prefix such as 01_ before 02_ decides
            // which script runs first.
            Array.Sort(files);

            foreach (var file in files)
                await ExecuteSqlFileAsync(connection, file);
        }

        // ---------------- EXECUTE FILE ----------------
        private async Task ExecuteSqlFileAsync(
            SqlConnection connection,
            string filePath)
        {
            var sqlContent = await File.ReadAllTextAsync(filePath);
            var fileName = Path.GetFileName(filePath);

            // The hash covers the exact file text, so even a whitespace change counts as a new
            // version and reruns the whole file.
            var hash = ComputeHash(sqlContent);

            // Rows are keyed by file name without its folder, so the same name in two folders
            // shares one row. When no row exists the scalar is null, which never matches the hash,
            // and the script runs.
            var checkCmd = new SqlCommand(
                "SELECT ScriptHash FROM ScriptHashes WHERE ScriptName=@name",
                connection);

            checkCmd.Parameters.AddWithValue("@name", fileName);

            var existingObj = await checkCmd.ExecuteScalarAsync();

            if (existingObj != null && existingObj.ToString() == hash)
            {
                _logger.LogInformation("Skipping script {Script}", fileName);
                return;
            }

            _logger.LogInformation("Executing script {Script}", fileName);

            // Batches are split on lines holding GO alone, which SqlCommand does not understand
            // itself, as DatabaseInitializationService2 and StoredProcedureUpdater do; empty
            // batches are skipped.
            var batches = System.Text.RegularExpressions.Regex.Split(
                sqlContent,
                @"^\s*GO\s*$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase |
                System.Text.RegularExpressions.RegexOptions.Multiline);

            foreach (var batch in batches)
            {
                if (string.IsNullOrWhiteSpace(batch))
                    continue;

                // Each batch runs as a separate command on the shared connection. An exception
                // here ends the method before the hash is saved, so the script runs again on the
                // next start.
                using var cmd = new SqlCommand(batch.Trim(), connection);
                await cmd.ExecuteNonQueryAsync();
            }

            // The hash is recorded only after every batch has succeeded. A first run inserts the
            // row with LastUpdated left NULL, and later changes update it with the current time.
            var updateCmd = new SqlCommand(@"
IF EXISTS (SELECT 1 FROM ScriptHashes WHERE ScriptName=@name)
UPDATE ScriptHashes
SET ScriptHash=@hash, LastUpdated=GETDATE()
WHERE ScriptName=@name
ELSE
INSERT INTO ScriptHashes(ScriptName, ScriptHash)
VALUES(@name,@hash)", connection);

            updateCmd.Parameters.AddWithValue("@name", fileName);
            updateCmd.Parameters.AddWithValue("@hash", hash);

            await updateCmd.ExecuteNonQueryAsync();
        }

        // ---------------- UPGRADE ----------------
        private async Task UpgradeDatabaseAsync(SqlConnection connection)
        {
            // If the row is missing, ExecuteScalarAsync gives null and Convert.ToInt32 turns it
            // into 0.
            var cmd = new SqlCommand(
                "SELECT DbVersion FROM SystemInfo WHERE Id=1",
                connection);

            var currentVersion =
                Convert.ToInt32(await cmd.ExecuteScalarAsync());

            // With the target at 1 and new databases seeded at 1, the loop below runs only for a
            // stored version below 1. For example, version 0 runs V1.sql once and then stores 1.
            int targetVersion = 1;

            if (currentVersion >= targetVersion)
                return;

            var upgradesPath = Path.Combine(
                _environment.ContentRootPath,
                "DatabaseUpgrades");

            for (int v = currentVersion + 1; v <= targetVersion; v++)
            {
                var file = Path.Combine(upgradesPath, $"V{v}.sql");

                if (!File.Exists(file))
                    throw new Exception($"Upgrade script missing: V{v}");

                // Upgrade files also pass through the hash check, so their hashes are recorded
                // like those of any other script.
                await ExecuteSqlFileAsync(connection, file);

                // The version is written after each script, so a failure partway through leaves
                // DbVersion at the last completed step. The statement has no WHERE clause and sets
                // every row.
                var update = new SqlCommand(
                    $"UPDATE SystemInfo SET DbVersion={v}",
                    connection);

                await update.ExecuteNonQueryAsync();
            }
        }

        private string ComputeHash(string input)
        {
            using var sha = SHA256.Create();
            var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
            // This yields 64 uppercase hex characters, exactly the width of ScriptHash.
            return Convert.ToHexString(bytes);
        }
    }
}

/*
 * Creates the configured database if it is missing and adds a single-row SystemInfo table. On the
 * first run it executes the .sql files under Database/Tables and then Database/StoredProcedures,
 * then marks that row as initialized. InitializeDatabaseAsync drives the sequence. The existence
 * check goes through the master database, and after that a single connection to the target
 * database serves the table setup, the flag check, every script and the flag update. Scripts are
 * split into batches on lines that hold only GO. Failures are logged and rethrown to the caller.
 */
using Microsoft.Data.SqlClient;
using System;
using System.IO;
using System.Threading.Tasks;

namespace LanvoVik.Services
{
    public class DatabaseInitializationService2
    {
        private readonly ILogger<DatabaseInitializationService2> _logger;
        private readonly IWebHostEnvironment _environment;
        private readonly string _connectionString;

        public DatabaseInitializationService2(
        ILogger<DatabaseInitializationService2> logger,
        IWebHostEnvironment environment,
        IConfiguration configuration)
        {
            _logger = logger;
            _environment = environment;

            // The name is taken from Database:ConnectionStringName, then ConnectionStringName,
            // then LocalConnection. The chosen name must exist under ConnectionStrings, or
            // construction throws.
            string connectionStringName =
                configuration["Database:ConnectionStringName"]
                ?? configuration["ConnectionStringName"]
                ?? "LocalConnection";

            _connectionString = configuration.GetConnectionString(connectionStringName)
                ?? throw new InvalidOperationException($"Connection string '{connectionStringName}' not found.");

            _logger.LogInformation("Using connection string: {Connection}", connectionStringName);
        }
        public async Task InitializeDatabaseAsync()
        {
            try
            {
                _logger.LogInformation("Initializing database...");

                // ensure database exits
                await EnsureDatabaseExists();

                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                await EnsureSystemTablesAsync(connection);
                
                //check if initialized
                var check = new SqlCommand(
                    "SELECT Initialized FROM SystemInfo WHERE Id = 1",
                    connection);

                var result = await check.ExecuteScalarAsync();

                // Once the flag is set, no script in either folder runs again, even an edited or
                // newly added one.
                if (result != null && Convert.ToBoolean(result))
                {
                    _logger.LogInformation("Database already initialized.");
                    return;
                }

                // run sql scripts
                await RunScriptsAsync(connection, "Database/Tables");
                
                // Table scripts run first so that procedure scripts can refer to the tables they
                // create.
                await RunScriptsAsync(connection, "Database/StoredProcedures");

                // mark initialized
                var update = new SqlCommand(
                    "UPDATE SystemInfo SET Initialized = 1 WHERE Id = 1",
                    connection);

                await update.ExecuteNonQueryAsync();

                _logger.LogInformation("Database initialization completed.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Database initialization failed.");
                throw;
            }
        }
        //Creat Database on server, if not existing already
        private async Task EnsureDatabaseExists()
        {
            // The connection is pointed at master because the target database may not exist yet.
            // For an InitialCatalog of Shop this runs CREATE DATABASE [Shop]; the name goes
            // through QUOTENAME and dynamic SQL because CREATE DATABASE cannot take a parameter as
            // its name.
            var builder = new SqlConnectionStringBuilder(_connectionString);

            var databaseName = builder.InitialCatalog;
            builder.InitialCatalog = "master";

            using var connection = new SqlConnection(builder.ConnectionString);
            await connection.OpenAsync();

            var cmd = new SqlCommand(
                "IF DB_ID(@name) IS NULL BEGIN DECLARE @sql NVARCHAR(MAX) = N'CREATE DATABASE ' + QUOTENAME(@name); EXEC(@sql); END",
                connection);
            cmd.Parameters.AddWithValue("@name", databaseName);

            await cmd.ExecuteNonQueryAsync();

            _logger.LogInformation("Database check completed.");
        }
        //Create System Tables
        private async Task EnsureSystemTablesAsync(SqlConnection connection)
        {
            // OBJECT_ID guards the create, so nothing happens when the table exists. The seeded
            // row has Id 1, which every SystemInfo query here filters on.
            var cmd = new SqlCommand(@"
                IF OBJECT_ID('SystemInfo') IS NULL
                BEGIN
                    CREATE TABLE SystemInfo(
                        Id INT PRIMARY KEY,
                        Initialized BIT DEFAULT 0,
                        DbVersion INT DEFAULT 1
                    )

                    INSERT INTO SystemInfo (Id, Initialized, DbVersion)
                    VALUES (1, 0, 1)
                END
            ", connection);

            await cmd.ExecuteNonQueryAsync();
        }
        //Run sql for defined folder
        private async Task RunScriptsAsync(SqlConnection connection, string folder)
        {
            var path = Path.Combine(_environment.ContentRootPath, folder);

            // A missing folder only warns, so initialization still completes and sets the flag
            // without those scripts.
            if (!Directory.Exists(path))
            {
                _logger.LogWarning("Script folder not found: {Folder}", path);
                return;
            }

            // There is no per-file history. If a later file fails, the flag stays unset, and every
            // file, including those that already succeeded, runs again on the next start.
            var files = Directory.GetFiles(path, "*.sql");

            Array.Sort(files);

            foreach (var file in files)
            {
                _logger.LogInformation("Executing script {File}", Path.GetFileName(file));

                var script = await File.ReadAllTextAsync(file);

                await ExecuteSqlScriptAsync(connection, script);
            }
        }
        // Execute SQL script
        private async Task ExecuteSqlScriptAsync(SqlConnection connection, string script)
        {
            // Multiline makes ^ and $ match at each line, and the trailing \s* absorbs a carriage
            // return, so GO, go or Go alone on a line separates batches. For example, "CREATE
            // TABLE T(Id INT)\r\nGO\r\nSELECT 1" gives two batches.
            var batches = System.Text.RegularExpressions.Regex.Split(
                script,
                @"^\s*GO\s*$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase |
                System.Text.RegularExpressions.RegexOptions.Multiline);

            foreach (var batch in batches)
            {
                // Empty pieces come from GO lines at the start or end of a script, or from
                // consecutive GO lines.
                if (string.IsNullOrWhiteSpace(batch))
                    continue;

                using var cmd = new SqlCommand(batch.Trim(), connection);
                await cmd.ExecuteNonQueryAsync();
            }
        }
    }
}

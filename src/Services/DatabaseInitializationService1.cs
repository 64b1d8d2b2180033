/*
 * Brings the database named by the LocalConnection connection string to its expected state at
 * startup. InitializeDatabaseAsync reads the Initialized flag of SystemInfo row 1. While that flag
 * is unset, every .sql file in the StoredProcedures folder under the content root runs in sorted
 * order, and the flag is then set. In both cases UpgradeDatabaseAsync then applies numbered
 * upgrade scripts up to Constants.DatabaseVersion.Current. Each script goes through
 * ExecuteSqlFileAsync, which splits it on GO lines and keeps a hash per file name in ScriptHashes.
 * SystemInfo and ScriptHashes are read and written here but not created, so they must already
 * exist.
 */
using Microsoft.Data.SqlClient;

namespace LanvoVik.Services
{
    public class DatabaseInitializationService1
    {
        private readonly ILogger<DatabaseInitializationService1> _logger;
        private readonly IWebHostEnvironment _environment;
        private readonly string _connectionString;

        /// <summary>
        /// The service cannot be constructed without the LocalConnection string; a missing one
        /// throws here rather than at first use.
        /// </summary>
        public DatabaseInitializationService1(
            ILogger<DatabaseInitializationService1> logger,
            IWebHostEnvironment environment,
            IConfiguration configuration)
        {
            _logger = logger;
            _environment = environment;
            _connectionString = configuration.GetConnectionString("LocalConnection")
            ?? throw new InvalidOperationException("LocalConnection not found in configuration.");
        }

        /// <summary>
        /// Any exception, such as a missing SystemInfo table, a failing script or a missing upgrade
        /// file, is logged in the catch below and not rethrown, so the caller's await completes
        /// normally even when setup stopped part-way.
        /// </summary>
        public async Task InitializeDatabaseAsync()
        {
            try
            {
                _logger.LogInformation("Starting database initialization...");

                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                // Check if database is already initialized
                var checkInitCommand = new SqlCommand(
                    @"SELECT Initialized FROM SystemInfo WHERE Id = 1",
                    connection);

                // A missing row gives null, which leads to the path below that runs the scripts.
                var result = await checkInitCommand.ExecuteScalarAsync();

                // Once Initialized is set, the scripts are skipped but pending upgrades still run.
                if (result != null && Convert.ToBoolean(result))
                {
                    _logger.LogInformation("Database already initialized. Skipping scripts.");
                    await UpgradeDatabaseAsync(connection);
                    return;
                }

                // Run all stored procedure scripts
                await RunStoredProceduresScriptsAsync();

                // Set database as initialized
                var updateCommand = new SqlCommand(
                    @"UPDATE SystemInfo SET Initialized = 1, LastUpdated = GETDATE() WHERE Id = 1",
                    connection);

                // Runs only when every script succeeded, because RunStoredProceduresScriptsAsync and
                // ExecuteSqlFileAsync log and rethrow their errors.
                await updateCommand.ExecuteNonQueryAsync();

                _logger.LogInformation("Database initialization completed successfully.");

                // check if a database upgrade is needed
                await UpgradeDatabaseAsync(connection);

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during database initialization.");
            }
        }

        /// <summary>
        /// Runs the initial scripts on a connection of its own and stops at the first file that
        /// throws, logging and rethrowing so that InitializeDatabaseAsync does not set the
        /// Initialized flag.
        /// </summary>
        private async Task RunStoredProceduresScriptsAsync()
        {
            try
            {
                var storedProceduresPath = Path.Combine(_environment.ContentRootPath,
                    "StoredProcedures");

                // A missing or empty folder only logs a warning and returns without an exception.
                // The caller then still sets Initialized to 1, so these scripts are not tried on
                // later starts.
                if (!Directory.Exists(storedProceduresPath))
                {
                    _logger.LogWarning("StoredProcedures folder not found at {Path}", storedProceduresPath);
                    return;
                }

                var sqlFiles = Directory.GetFiles(storedProceduresPath, "*.sql");
                if (sqlFiles.Length == 0)
                {
                    _logger.LogWarning("No SQL files found in {Path}", storedProceduresPath);
                    return;
                }

                // Sort files to ensure proper order (01_, 02_, etc.)
                Array.Sort(sqlFiles);

                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                // Files run one at a time in sorted order, so a script can rely on objects created
                // by files whose names sort earlier.
                foreach (var sqlFile in sqlFiles)
                {
                    _logger.LogInformation("Running SQL script: {FileName}", Path.GetFileName(sqlFile));
                    await ExecuteSqlFileAsync(connection, sqlFile);
                }

                _logger.LogInformation("All stored procedure scripts executed successfully. Total files: {Count}", sqlFiles.Length);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error running stored procedures scripts.");
                throw;
            }
        }

        /// <summary>
        /// The hash of the current text is compared with the one stored under the bare file name,
        /// so an edited file runs again and an unchanged one is skipped. Files with the same name
        /// in StoredProcedures and DatabaseUpgrades would share one ScriptHashes row.
        /// </summary>
        private async Task ExecuteSqlFileAsync(SqlConnection connection, string filePath)
        {
            try
            {
                string sqlContent = await File.ReadAllTextAsync(filePath);
                string fileName = Path.GetFileName(filePath);

                // ---- hash for NewScripts ----
                string currentHash = SqlScriptHasher.ComputeHash(sqlContent);

                using (SqlCommand checkHash =
                    new SqlCommand("SELECT ScriptHash FROM ScriptHashes WHERE ScriptName = @name", connection))
                {
                    checkHash.Parameters.AddWithValue("@name", fileName);
                    var existing = await checkHash.ExecuteScalarAsync();

                    // File already executed, no change => skip
                    if (existing != null && existing.ToString() == currentHash)
                    {
                        _logger.LogInformation("Skipping {Script} (no changes)", fileName);
                        return;
                    }

                    _logger.LogInformation("Executing updated script {Script}", fileName);
                }

                // Split and execute batches separated by GO
                string[] batches = sqlContent.Split(new[] { "\nGO", "\r\nGO", "\ngo", "\r\ngo" },
                                                    StringSplitOptions.RemoveEmptyEntries);

                // No transaction wraps the batches. A failure part-way leaves the earlier batches
                // applied, and because the hash is written only afterwards, the whole file runs
                // again next time.
                foreach (var batch in batches)
                {
                    if (!string.IsNullOrWhiteSpace(batch))
                    {
                        using var cmd = new SqlCommand(batch.Trim(), connection);
                        await cmd.ExecuteNonQueryAsync();
                    }
                }

                // ---- record hash ----
                using (SqlCommand insertHash =
                    new SqlCommand(@"
                        IF EXISTS (SELECT 1 FROM ScriptHashes WHERE ScriptName=@name)
                            UPDATE ScriptHashes SET ScriptHash=@hash, LastUpdated=GETDATE() WHERE ScriptName=@name
                        ELSE
                            INSERT INTO ScriptHashes (ScriptName, ScriptHash) VALUES (@name,@hash)
                        ", connection))
                {
                    // Reached only after every batch succeeded. The IF EXISTS branch updates the
                    // row of an edited file, and the ELSE branch adds one on a first run.
                    insertHash.Parameters.AddWithValue("@name", fileName);
                    insertHash.Parameters.AddWithValue("@hash", currentHash);
                    await insertHash.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing SQL file {File}", filePath);
                throw;
            }
        }

        /// <summary>
        /// Matches the procedure name in any schema of the connected database. Any error is logged
        /// and returned as false, so false means either that the procedure is absent or that the
        /// check failed.
        /// </summary>
        public async Task<bool> StoredProcedureExistsAsync(string procedureName)
        {
            try
            {
                var sql = @"
                SELECT COUNT(1) 
                FROM sys.objects 
                WHERE type = 'P' 
                AND name = @ProcedureName";

                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@ProcedureName", procedureName);

                var result = await command.ExecuteScalarAsync();

                return Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking if stored procedure {ProcedureName} exists", procedureName);
                return false;
            }
        }

        /// <summary>
        /// Runs on the caller's open connection and catches nothing, so errors reach the catch in
        /// InitializeDatabaseAsync.
        /// </summary>
        private async Task UpgradeDatabaseAsync(SqlConnection connection)
        {
            int targetVersion = Constants.DatabaseVersion.Current;

            var versionCmd = new SqlCommand(
                "SELECT DbVersion FROM SystemInfo WHERE Id = 1",
                connection);

            // A missing row yields null, which Convert.ToInt32 turns into 0, so every upgrade from
            // V1 would be applied.
            int currentVersion = Convert.ToInt32(await versionCmd.ExecuteScalarAsync());

            if (currentVersion >= targetVersion)
            {
                _logger.LogInformation("Database already up to date.");
                return;
            }

            var upgradesPath = Path.Combine(_environment.ContentRootPath, "DatabaseUpgrades");

            // With DbVersion 3 and a target of 5, V4.sql runs and DbVersion becomes 4, then V5.sql
            // runs and it becomes 5. Because the version is written after each file, a failure in
            // V5.sql leaves 4, and the next start resumes at V5.
            for (int v = currentVersion + 1; v <= targetVersion; v++)
            {
                var file = Path.Combine(upgradesPath, $"V{v}.sql");

                if (!File.Exists(file))
                    throw new Exception($"Upgrade script missing: V{v}.sql");

                _logger.LogInformation("Applying database upgrade V{Version}", v);

                // When the stored hash for this file name matches, the file body is skipped but
                // DbVersion is still advanced below.
                await ExecuteSqlFileAsync(connection, file);

                var update = new SqlCommand(
                    $"UPDATE SystemInfo SET DbVersion = {v}, LastUpdated = GETDATE() WHERE Id = 1",
                    connection);

                await update.ExecuteNonQueryAsync();
            }
        }
    }
}

/*
 * Runs each .sql file in Database/Scripts under the content root against the RemoteConnection
 * database, once per file name and in name order. A file whose name is already in
 * __DbScriptHistory is skipped even if its contents changed. Each file is sent as one command with
 * no splitting on GO, and its history row is written only after it succeeds.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace LanvoVik.Services
{
    public class DatabaseScriptRunner
    {
        private readonly IConfiguration _config;
        private readonly IWebHostEnvironment _env;
        private readonly ILogger<DatabaseScriptRunner> _logger;

        public DatabaseScriptRunner(IConfiguration config, IWebHostEnvironment env, ILogger<DatabaseScriptRunner> logger)
        {
            _config = config;
            _env = env;
            _logger = logger;
        }

        public async Task RunScriptsAsync()
        {
            string conn = _config.GetConnectionString("RemoteConnection");
            var scriptDir = Path.Combine(_env.ContentRootPath, "Database", "Scripts");

            if (!Directory.Exists(scriptDir))
            {
                _logger.LogWarning("Scripts folder not found.");
                return;
            }

            var scripts = Directory.GetFiles(scriptDir, "*.sql")
                                   .OrderBy(x => x) // ensure order 01_, 02_
                                   .ToList();

            // One connection serves every check, script and history insert. __DbScriptHistory is
            // queried here but never created, so it must already exist.
            await using var sqlConn = new SqlConnection(conn);
            await sqlConn.OpenAsync();

            foreach (var script in scripts)
            {
                var scriptName = Path.GetFileName(script);

                using var checkCmd = new SqlCommand(
                    "SELECT COUNT(*) FROM __DbScriptHistory WHERE ScriptName=@name", sqlConn);
                checkCmd.Parameters.AddWithValue("@name", scriptName);

                // Nothing here catches exceptions. A failing script throws out of the loop, its
                // name is not recorded, and later files wait until a later call retries from that
                // file.
                var exists = (int)(await checkCmd.ExecuteScalarAsync());
                if (exists > 0)
                {
                    _logger.LogInformation("Skipping " + scriptName);
                    continue;
                }

                _logger.LogInformation("Executing " + scriptName);
                string sql = await File.ReadAllTextAsync(script);

                using var cmd = new SqlCommand(sql, sqlConn);
                cmd.CommandType = System.Data.CommandType.Text;
                await cmd.ExecuteNonQueryAsync();

                using var insertCmd = new SqlCommand(
                    "INSERT INTO __DbScriptHistory (ScriptName) VALUES (@name)", sqlConn);
                insertCmd.Parameters.AddWithValue("@name", scriptName);
                await insertCmd.ExecuteNonQueryAsync();
            }
        }
    }
}

/*
 * Runs every .sql file in the content root's Database/StoredProcedures folder against SQL Server
 * over one open connection, in file name order ignoring case. The connection string name comes
 * from configuration, and a missing connection string throws before any file is read. A missing
 * folder returns without doing anything. Each file is split into batches on GO lines, and each
 * batch runs as a separate command.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace LanvoVik.Services;

public class StoredProcedureUpdater
{
    private readonly IConfiguration _config;
    private readonly IWebHostEnvironment _env;

    public StoredProcedureUpdater(
        IConfiguration config,
        IWebHostEnvironment env)
    {
        _config = config;
        _env = env;
    }

    public async Task UpdateAsync()
    {
        // Lookup order: Database:ConnectionStringName, then ConnectionStringName, and
        // "LocalConnection" if neither is set.
        var connectionStringName =
            _config["Database:ConnectionStringName"]
            ?? _config["ConnectionStringName"]
            ?? "LocalConnection";

        var connectionString = _config.GetConnectionString(connectionStringName);

        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException(
                $"Connection string '{connectionStringName}' not found.");
        }

        var scriptsPath = Path.Combine(
            _env.ContentRootPath,
            "Database",
            "StoredProcedures");

        if (!Directory.Exists(scriptsPath))
        {
            return;
        }

        var files = Directory
            .GetFiles(scriptsPath, "*.sql")
            .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        await using var conn = new SqlConnection(connectionString);
        await conn.OpenAsync();

        foreach (var file in files)
        {
            var sql = await File.ReadAllTextAsync(file);

            // GO must stand alone on its line; case and surrounding whitespace are ignored.
            // Multiline lets ^ and $ match at each line, and the trailing \s* also takes a \r from
            // CRLF endings, so a word such as GOTO does not split a batch.
            var batches = Regex.Split(
                sql,
                @"^\s*GO\s*$",
                RegexOptions.Multiline | RegexOptions.IgnoreCase);

            foreach (var batch in batches)
            {
                if (string.IsNullOrWhiteSpace(batch))
                    continue;

                await using var cmd = new SqlCommand(batch.Trim(), conn);
                // Zero removes the time limit, so a long batch waits until it finishes.
                cmd.CommandTimeout = 0;
                // A failing batch throws and stops every later batch and file, while batches
                // already run stay applied.
                await cmd.ExecuteNonQueryAsync();
            }
        }
    }
}

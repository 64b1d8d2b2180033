// Stand-in for Microsoft SQL Server (development and tests only): the engine, one SQLite file per
// database in a data folder; `master` always exists.
namespace SqlServerStandIn;

public sealed class SqlEngine : IEngine
{
    readonly string _folder;
    readonly Dictionary<string, DbCatalog> _dbs = new(StringComparer.OrdinalIgnoreCase);
    int _nextId = 5;
    static readonly Dictionary<string, int> SystemIds = new(StringComparer.OrdinalIgnoreCase) { ["master"] = 1, ["tempdb"] = 2, ["model"] = 3, ["msdb"] = 4 };

    public SqlEngine(string dataFolder)
    {
        _folder = Path.GetFullPath(dataFolder);
        Directory.CreateDirectory(_folder);
        // Database IDs are handed out afresh on every start, from 5 upward in file-creation-time
        // then name order, so a database's ID can shift once files are added or removed; SQL
        // Server keeps each database's ID stable across restarts.
        foreach (var file in Directory.GetFiles(_folder, "*.sqlite").OrderBy(f => File.GetCreationTimeUtc(f)).ThenBy(f => f, StringComparer.Ordinal))
        {
            var name = Decode(Path.GetFileNameWithoutExtension(file));
            Add(name, file);
        }
        if (!_dbs.ContainsKey("master")) CreateFile("master");
    }

    public IEngineSession OpenSession(string? database) => new EngineSession(this, string.IsNullOrWhiteSpace(database) ? "master" : database);

    /// <summary>The stored spelling of a database name, or null when there is no such database.</summary>
    public string? CanonicalName(string name)
    {
        lock (_dbs) return _dbs.TryGetValue(name.Trim('[', ']'), out var c) ? c.Name : null;
    }

    public DbCatalog CatalogOf(string name) { lock (_dbs) return _dbs[name]; }

    public object? DatabaseId(string name)
    {
        name = name.Trim('[', ']');
        lock (_dbs)
        {
            if (_dbs.TryGetValue(name, out var c)) return (long)c.DatabaseId;
            return SystemIds.TryGetValue(name, out var id) ? (long)id : null;
        }
    }

    public void CreateDatabase(string name)
    {
        lock (_dbs)
        {
            if (_dbs.ContainsKey(name) || SystemIds.ContainsKey(name))
                throw new TsqlError(1801, $"Database '{name}' already exists. Choose a different database name.", 16, 3, true);
            CreateFile(name);
        }
    }

    void CreateFile(string name)
    {
        var path = Path.Combine(_folder, Encode(name) + ".sqlite");
        using (var c = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={path};Pooling=False"))
        {
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = "PRAGMA journal_mode=WAL; CREATE TABLE IF NOT EXISTS __tsql_objects (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL UNIQUE COLLATE NOCASE, kind TEXT NOT NULL, definition TEXT)";
            cmd.ExecuteNonQuery();
        }
        Add(name, path);
    }

    void Add(string name, string path)
    {
        var id = SystemIds.TryGetValue(name, out var sid) ? sid : _nextId++;
        _dbs[name] = new DbCatalog(name, path, id);
    }

    static string Encode(string name) => string.Concat(name.Select(ch => char.IsAsciiLetterOrDigit(ch) || ch is '_' or '-' or '.' ? ch.ToString() : $"%{(int)ch:X4}"));
    static string Decode(string file)
    {
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < file.Length; i++)
        {
            if (file[i] == '%' && i + 4 < file.Length) { sb.Append((char)Convert.ToInt32(file.Substring(i + 1, 4), 16)); i += 4; }
            else sb.Append(file[i]);
        }
        return sb.ToString();
    }
}

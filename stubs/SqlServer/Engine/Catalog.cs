// Stand-in for Microsoft SQL Server (development and tests only): the catalog of T-SQL objects
// (tables with their declared column types, table types, procedures, views) kept inside each SQLite file.
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class ColumnDef
{
    public string Name { get; set; } = "";
    public SqlType Type { get; set; }
    public bool Nullable { get; set; } = true;
    public bool Identity { get; set; }
    public long Seed { get; set; } = 1;
    public long Increment { get; set; } = 1;
    /// <summary>Default as SQLite expression text (already translated).</summary>
    public string? DefaultSql { get; set; }
}

public sealed class ConstraintDef
{
    public string Name { get; set; } = "";
    /// <summary>PK, UQ (unique constraint), UX (unique index), IX (index), FK, CK.</summary>
    public string Kind { get; set; } = "";
    public List<string> Columns { get; set; } = new();
    public string? SqliteName { get; set; }
}

public sealed class TableDef
{
    public string Name { get; set; } = "";
    public string Schema { get; set; } = "dbo";
    public List<ColumnDef> Columns { get; set; } = new();
    public List<ConstraintDef> Constraints { get; set; } = new();
    /// <summary>Table constraints/FKs as SQLite text, kept for rebuilding the table.</summary>
    public List<string> SqliteConstraints { get; set; } = new();
    public bool IsTemp { get; set; }
    /// <summary>The SQLite name, quoted and schema-qualified where needed.</summary>
    public string SqliteName { get; set; } = "";
    public ColumnDef? Column(string name) => Columns.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
    public ColumnDef? IdentityColumn => Columns.FirstOrDefault(c => c.Identity);
}

public sealed class CatalogObject
{
    public long Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>U table, P procedure, V view, TT table type.</summary>
    public string Kind { get; set; } = "";
    public TableDef? Table { get; set; }
    public string? Text { get; set; }
}

/// <summary>Objects of one database; the in-memory copy is shared by sessions and written through.</summary>
public sealed class DbCatalog
{
    public string Name { get; }
    public string FilePath { get; }
    public int DatabaseId { get; }
    readonly Dictionary<string, CatalogObject> _objects = new(StringComparer.OrdinalIgnoreCase);
    bool _loaded;
    public DbCatalog(string name, string path, int id) { Name = name; FilePath = path; DatabaseId = id; }

    public static string Q(string ident) => "\"" + ident.Replace("\"", "\"\"") + "\"";

    public void EnsureLoaded(SqliteConnection c)
    {
        lock (_objects) { if (_loaded) return; }
        Reload(c);
    }

    public void Reload(SqliteConnection c)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = "CREATE TABLE IF NOT EXISTS __tsql_objects (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL UNIQUE COLLATE NOCASE, kind TEXT NOT NULL, definition TEXT)";
        cmd.ExecuteNonQuery();
        cmd.CommandText = "SELECT id, name, kind, definition FROM __tsql_objects";
        var list = new List<CatalogObject>();
        using (var r = cmd.ExecuteReader())
            while (r.Read())
            {
                var o = new CatalogObject { Id = r.GetInt64(0), Name = r.GetString(1), Kind = r.GetString(2) };
                var def = r.IsDBNull(3) ? null : r.GetString(3);
                if (o.Kind is "U" or "TT") o.Table = JsonSerializer.Deserialize<TableDef>(def!); else o.Text = def;
                list.Add(o);
            }
        lock (_objects)
        {
            _objects.Clear();
            foreach (var o in list) _objects[o.Name] = o;
            _loaded = true;
        }
    }

    public CatalogObject? Find(string name, string? kind = null)
    {
        lock (_objects)
            return _objects.TryGetValue(name, out var o) && (kind is null || o.Kind == kind) ? o : null;
    }
    public CatalogObject? FindById(long id) { lock (_objects) return _objects.Values.FirstOrDefault(o => o.Id == id); }
    public List<CatalogObject> All() { lock (_objects) return _objects.Values.ToList(); }

    public CatalogObject Save(SqliteConnection c, string name, string kind, TableDef? table, string? text)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = "INSERT INTO __tsql_objects (name, kind, definition) VALUES ($n, $k, $d) ON CONFLICT(name) DO UPDATE SET kind = excluded.kind, definition = excluded.definition RETURNING id";
        cmd.Parameters.AddWithValue("$n", name);
        cmd.Parameters.AddWithValue("$k", kind);
        cmd.Parameters.AddWithValue("$d", (object?)(table is null ? text : JsonSerializer.Serialize(table)) ?? DBNull.Value);
        var id = (long)cmd.ExecuteScalar()!;
        var o = new CatalogObject { Id = id, Name = name, Kind = kind, Table = table, Text = text };
        lock (_objects) _objects[name] = o;
        return o;
    }

    public void Remove(SqliteConnection c, string name)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = "DELETE FROM __tsql_objects WHERE name = $n";
        cmd.Parameters.AddWithValue("$n", name);
        cmd.ExecuteNonQuery();
        lock (_objects) _objects.Remove(name);
    }
}

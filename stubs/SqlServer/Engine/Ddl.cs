// Stand-in for Microsoft SQL Server (development and tests only): CREATE/ALTER/DROP of tables,
// indexes, table types, procedures, views and databases, recorded in the catalog.
using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

public sealed partial class EngineSession
{
    static string FragmentText(TSqlFragment frag)
        => string.Concat(Enumerable.Range(frag.FirstTokenIndex, frag.LastTokenIndex - frag.FirstTokenIndex + 1).Select(i => frag.ScriptTokenStream[i].Text));

    static string AutoName(string prefix, string table) => $"{prefix}__{table}__{(uint)StringComparer.OrdinalIgnoreCase.GetHashCode(table + prefix):X8}";

    Flow ExecDdl(TSqlStatement st, Frame f)
    {
        switch (st)
        {
            case CreateTableStatement ct:
                {
                    var name = ct.SchemaObjectName.BaseIdentifier.Value;
                    if (FindTable(name) is not null || (!name.StartsWith('#') && Catalog.Find(name) is not null))
                        throw new TsqlError(2714, $"There is already an object named '{name}' in the database.", 16, 6, true);
                    var def = BuildTableDef(name, ct.Definition, name.StartsWith('#'), f);
                    CreateTable(def, ct.Definition);
                    return Flow.Normal;
                }
            case CreateTypeTableStatement tt:
                {
                    var name = tt.Name.BaseIdentifier.Value;
                    if (Catalog.Find(name) is not null) throw new TsqlError(219, $"The type '{name}' already exists, or you do not have permission to create it.", 16, 1, true);
                    var def = BuildTableDef(name, tt.Definition, false, f);
                    Catalog.Save(_conn, name, "TT", def, null);
                    return Flow.Normal;
                }
            case CreateIndexStatement ci:
                {
                    var t = ResolveTable(ci.OnName);
                    CreateIndex(t, ci.Name.Value, ci.Unique, ci.Columns.Select(c => (c.Column.MultiPartIdentifier.Identifiers[^1].Value, c.SortOrder == SortOrder.Descending)).ToList(), ci.FilterPredicate, f);
                    SaveTable(t);
                    return Flow.Normal;
                }
            case ProcedureStatementBody pb when pb is CreateProcedureStatement or CreateOrAlterProcedureStatement or AlterProcedureStatement:
                {
                    var name = pb.ProcedureReference.Name.BaseIdentifier.Value;
                    var existing = Catalog.Find(name);
                    if (pb is CreateProcedureStatement && existing is not null)
                        throw new TsqlError(2714, $"There is already an object named '{name}' in the database.", 16, 3, true);
                    if (pb is AlterProcedureStatement && existing?.Kind != "P")
                        throw new TsqlError(208, $"Invalid object name '{name}'.", 16, 1, true);
                    Catalog.Save(_conn, name, "P", null, FragmentText(pb));
                    return Flow.Normal;
                }
            case ViewStatementBody vb when vb is CreateViewStatement or CreateOrAlterViewStatement or AlterViewStatement:
                {
                    var name = vb.SchemaObjectName.BaseIdentifier.Value;
                    var existing = Catalog.Find(name);
                    if (existing is not null && (vb is CreateViewStatement || existing.Kind != "V"))
                        throw new TsqlError(2714, $"There is already an object named '{name}' in the database.", 16, 3, true);
                    Catalog.Save(_conn, name, "V", null, FragmentText(vb));
                    return Flow.Normal;
                }
            case CreateDatabaseStatement cd:
                Engine.CreateDatabase(cd.DatabaseName.Value);
                return Flow.Normal;
            case DropTableStatement dt:
                foreach (var o in dt.Objects)
                {
                    var t = FindTable(o.BaseIdentifier.Value);
                    if (t is null)
                    {
                        if (dt.IsIfExists) continue;
                        throw new TsqlError(3701, $"Cannot drop the table '{o.BaseIdentifier.Value}', because it does not exist or you do not have permission.", 11, 5, true);
                    }
                    Run(() => { Raw($"DROP TABLE {t.SqliteName}"); return 0; });
                    if (t.IsTemp) _temps.Remove(t.Name); else Catalog.Remove(_conn, t.Name);
                }
                return Flow.Normal;
            case DropProcedureStatement dp:
                foreach (var o in dp.Objects)
                {
                    if (Catalog.Find(o.BaseIdentifier.Value, "P") is null)
                    {
                        if (dp.IsIfExists) continue;
                        throw new TsqlError(3701, $"Cannot drop the procedure '{o.BaseIdentifier.Value}', because it does not exist or you do not have permission.", 11, 1, true);
                    }
                    Catalog.Remove(_conn, o.BaseIdentifier.Value);
                }
                return Flow.Normal;
            case DropTypeStatement dty:
                {
                    var n = dty.Name.BaseIdentifier.Value;
                    if (Catalog.Find(n, "TT") is null)
                    {
                        if (dty.IsIfExists) return Flow.Normal;
                        throw new TsqlError(218, $"Cannot find the type '{n}', because it does not exist or you do not have permission.", 16, 1, true);
                    }
                    Catalog.Remove(_conn, n);
                    return Flow.Normal;
                }
            case DropIndexStatement di:
                foreach (var clause in di.DropIndexClauses.OfType<DropIndexClause>())
                {
                    var t = FindTable(clause.Object.BaseIdentifier.Value);
                    var k = t?.Constraints.FirstOrDefault(c => c.Kind is "IX" or "UX" && c.Name.Equals(clause.Index.Value, StringComparison.OrdinalIgnoreCase));
                    if (k is null)
                    {
                        if (di.IsIfExists) continue;
                        throw new TsqlError(3701, $"Cannot drop the index '{clause.Object.BaseIdentifier.Value}.{clause.Index.Value}', because it does not exist or you do not have permission.", 11, 7, true);
                    }
                    Raw($"DROP INDEX IF EXISTS {(t!.IsTemp ? "temp." : "")}{DbCatalog.Q(k.SqliteName!)}");
                    t.Constraints.Remove(k);
                    SaveTable(t);
                }
                return Flow.Normal;
            case AlterTableAddTableElementStatement at: AlterAdd(at, f); return Flow.Normal;
            case AlterTableDropTableElementStatement ad:
                {
                    var t = ResolveTable(ad.SchemaObjectName);
                    foreach (var el in ad.AlterTableDropTableElements)
                    {
                        var n = el.Name.Value;
                        if (el.TableElementType == TableElementType.Column)
                        {
                            var col = t.Column(n);
                            if (col is null) { if (el.IsIfExists) continue; throw new TsqlError(4924, $"ALTER TABLE DROP COLUMN failed because column '{n}' does not exist in table '{t.Name}'.", 16, 1, true); }
                            foreach (var k in t.Constraints.Where(k => k.Columns.Contains(col.Name, StringComparer.OrdinalIgnoreCase) && k.SqliteName is not null).ToList())
                            { Raw($"DROP INDEX IF EXISTS {(t.IsTemp ? "temp." : "")}{DbCatalog.Q(k.SqliteName!)}"); t.Constraints.Remove(k); }
                            Run(() => { Raw($"ALTER TABLE {t.SqliteName} DROP COLUMN {DbCatalog.Q(col.Name)}"); return 0; });
                            t.Columns.Remove(col);
                        }
                        else
                        {
                            var k = t.Constraints.FirstOrDefault(c => c.Name.Equals(n, StringComparison.OrdinalIgnoreCase));
                            if (k is null) { if (el.IsIfExists) continue; throw new TsqlError(3728, $"'{n}' is not a constraint.", 16, 1, true); }
                            if (k.SqliteName is not null) Raw($"DROP INDEX IF EXISTS {(t.IsTemp ? "temp." : "")}{DbCatalog.Q(k.SqliteName)}");
                            if (k.Kind == "DF") foreach (var c in k.Columns) if (t.Column(c) is { } dc) dc.DefaultSql = null;
                            t.Constraints.Remove(k);
                        }
                    }
                    SaveTable(t);
                    return Flow.Normal;
                }
            case AlterTableAlterColumnStatement ac:
                {
                    var t = ResolveTable(ac.SchemaObjectName);
                    var col = t.Column(ac.ColumnIdentifier.Value) ?? throw new TsqlError(4924, $"ALTER TABLE ALTER COLUMN failed because column '{ac.ColumnIdentifier.Value}' does not exist in table '{t.Name}'.", 16, 1, true);
                    if (ac.DataType is not null) col.Type = SqlTypes.FromDataType(ac.DataType);
                    if (ac.AlterTableAlterColumnOption == AlterTableAlterColumnOption.NoOptionDefined)
                    {
                        var src = FragmentText(ac).ToUpperInvariant();
                        col.Nullable = !src.Contains("NOT NULL");
                    }
                    SaveTable(t);
                    return Flow.Normal;
                }
            case TruncateTableStatement tt:
                {
                    var t = ResolveTable(tt.TableName);
                    Run(() => { Raw($"DELETE FROM {t.SqliteName}"); return 0; });
                    if (t.IdentityColumn is { } ic)
                    {
                        using var c = Cmd($"UPDATE {(t.IsTemp ? "temp." : "")}sqlite_sequence SET seq = $s WHERE name = $n");
                        c.Parameters.AddWithValue("$s", ic.Seed - 1);
                        c.Parameters.AddWithValue("$n", t.SqliteName.Split('.').Last().Trim('"'));
                        c.ExecuteNonQuery();
                    }
                    return Flow.Normal;
                }
            case CreateSchemaStatement: return Flow.Normal;
            default:
                throw Translator.NotSupported("the statement " + st.GetType().Name.Replace("Statement", ""));
        }
    }

    static readonly ConcurrentDictionary<string, ViewStatementBody> ViewCache = new();

    /// <summary>The definition of a view of this database, or null when the name is not a view.</summary>
    public ViewStatementBody? FindView(SchemaObjectName n)
    {
        if (n.DatabaseIdentifier is not null || Catalog.Find(n.BaseIdentifier.Value, "V")?.Text is not { } text) return null;
        return ViewCache.GetOrAdd(text, t => ((TSqlScript)new TSql160Parser(true).Parse(new StringReader(t), out _))
            .Batches.SelectMany(b => b.Statements).OfType<ViewStatementBody>().First());
    }

    void SaveTable(TableDef t)
    {
        if (t.IsTemp) return;
        Catalog.Save(_conn, t.Name, "U", t, null);
    }

    TableDef BuildTableDef(string name, TableDefinition def, bool temp, Frame f)
    {
        var t = new TableDef { Name = name, IsTemp = temp, SqliteName = temp ? "temp." + DbCatalog.Q(name) : DbCatalog.Q(name) };
        var tr = new Translator(this, f);
        foreach (var cd in def.ColumnDefinitions)
        {
            if (cd.ComputedColumnExpression is not null) throw Translator.NotSupported("computed columns");
            var col = new ColumnDef { Name = cd.ColumnIdentifier.Value, Type = SqlTypes.FromDataType(cd.DataType) };
            if (cd.IdentityOptions is not null)
            {
                col.Identity = true; col.Nullable = false;
                if (cd.IdentityOptions.IdentitySeed is not null) col.Seed = Values.ToLong(Eval(cd.IdentityOptions.IdentitySeed, f).v!);
                if (cd.IdentityOptions.IdentityIncrement is not null) col.Increment = Values.ToLong(Eval(cd.IdentityOptions.IdentityIncrement, f).v!);
            }
            if (cd.DefaultConstraint is not null)
            {
                col.DefaultSql = DefaultSql(tr, cd.DefaultConstraint.Expression, col.Type);
                if (cd.DefaultConstraint.ConstraintIdentifier is not null)
                    t.Constraints.Add(new ConstraintDef { Name = cd.DefaultConstraint.ConstraintIdentifier.Value, Kind = "DF", Columns = { col.Name } });
            }
            t.Columns.Add(col);
            foreach (var k in cd.Constraints) AddConstraint(t, k, col.Name, tr);
        }
        foreach (var k in def.TableConstraints) AddConstraint(t, k, null, tr);
        foreach (var pk in t.Constraints.Where(k => k.Kind == "PK"))
            foreach (var c in pk.Columns) if (t.Column(c) is { } pc) pc.Nullable = false;
        return t;
    }

    string DefaultSql(Translator tr, ScalarExpression e, SqlType type)
    {
        var x = tr.Expr(e, new Scope(null));
        if (tr.Params.Count > 0) throw Translator.NotSupported("variables in a DEFAULT");
        return "(" + tr.Conv(x, type).Sql + ")";
    }

    void AddConstraint(TableDef t, ConstraintDefinition k, string? column, Translator tr)
    {
        switch (k)
        {
            case NullableConstraintDefinition n:
                if (column is not null) t.Column(column)!.Nullable = n.Nullable;
                break;
            case UniqueConstraintDefinition u:
                {
                    var cols = u.Columns.Count > 0 ? u.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers[^1].Value).ToList() : new List<string> { column! };
                    var kind = u.IsPrimaryKey ? "PK" : "UQ";
                    if (kind == "PK" && t.Constraints.Any(c => c.Kind == "PK"))
                        throw new TsqlError(8110, $"Cannot add multiple PRIMARY KEY constraints to table '{t.Name}'.", 16, 0, true);
                    t.Constraints.Add(new ConstraintDef { Name = u.ConstraintIdentifier?.Value ?? AutoName(kind, t.Name + string.Join("", cols)), Kind = kind, Columns = cols });
                    break;
                }
            case ForeignKeyConstraintDefinition fk:
                {
                    var name = fk.ConstraintIdentifier?.Value ?? AutoName("FK", t.Name + fk.ReferenceTableName.BaseIdentifier.Value);
                    t.Constraints.Add(new ConstraintDef { Name = name, Kind = "FK", Columns = fk.Columns.Select(c => c.Value).DefaultIfEmpty(column!).ToList() });
                    if (t.IsTemp) break;
                    var cols = fk.Columns.Count > 0 ? fk.Columns.Select(c => c.Value).ToList() : new List<string> { column! };
                    var refName = fk.ReferenceTableName.BaseIdentifier.Value;
                    var refCols = fk.ReferencedTableColumns.Select(c => c.Value).ToList();
                    if (refCols.Count == 0)
                    {
                        var rt = refName.Equals(t.Name, StringComparison.OrdinalIgnoreCase) ? t : FindTable(refName);
                        refCols = rt?.Constraints.FirstOrDefault(c => c.Kind == "PK")?.Columns ?? new List<string>();
                    }
                    string Act(DeleteUpdateAction a) => a switch
                    {
                        DeleteUpdateAction.Cascade => "CASCADE", DeleteUpdateAction.SetNull => "SET NULL", DeleteUpdateAction.SetDefault => "SET DEFAULT", _ => "NO ACTION"
                    };
                    t.SqliteConstraints.Add($"CONSTRAINT {DbCatalog.Q(name)} FOREIGN KEY ({string.Join(", ", cols.Select(DbCatalog.Q))}) REFERENCES {DbCatalog.Q(refName)}"
                        + (refCols.Count > 0 ? $" ({string.Join(", ", refCols.Select(DbCatalog.Q))})" : "")
                        + $" ON DELETE {Act(fk.DeleteAction)} ON UPDATE {Act(fk.UpdateAction)}");
                    break;
                }
            case CheckConstraintDefinition ck:
                {
                    var name = ck.ConstraintIdentifier?.Value ?? AutoName("CK", t.Name + t.Constraints.Count);
                    t.Constraints.Add(new ConstraintDef { Name = name, Kind = "CK" });
                    try
                    {
                        var sc = new Scope(null);
                        var src = new Source { Alias = t.Name, Unqualified = true, Table = t };
                        src.Cols.AddRange(t.Columns.Select(c => new SCol { Name = c.Name, Type = c.Type }));
                        sc.Sources.Add(src);
                        var p = tr.Pred(ck.CheckCondition, sc);
                        if (tr.Params.Count == 0 && !p.Contains("tsql_getdate") && !p.Contains("tsql_sys"))
                            t.SqliteConstraints.Add($"CONSTRAINT {DbCatalog.Q(name)} CHECK ({p})");
                    }
                    catch (TsqlError) { /* kept in the catalog only */ }
                    break;
                }
            case DefaultConstraintDefinition df:
                {
                    var cname = df.Column?.Value ?? column!;
                    var col = t.Column(cname) ?? throw new TsqlError(1752, $"Column '{cname}' in table '{t.Name}' is invalid for creating a default constraint.", 16, 0, true);
                    col.DefaultSql = DefaultSql(tr, df.Expression, col.Type);
                    t.Constraints.Add(new ConstraintDef { Name = df.ConstraintIdentifier?.Value ?? AutoName("DF", t.Name + cname), Kind = "DF", Columns = { col.Name } });
                    break;
                }
        }
    }

    /// <summary>Creates the SQLite table for a definition and records it (catalog or session temp list).</summary>
    void CreateTable(TableDef t, TableDefinition? ast)
    {
        var parts = new List<string>();
        var ident = t.IdentityColumn;
        var pk = t.Constraints.FirstOrDefault(c => c.Kind == "PK");
        foreach (var c in t.Columns)
        {
            var s = DbCatalog.Q(c.Name) + " " + (c.Identity ? "INTEGER PRIMARY KEY AUTOINCREMENT" : SqlTypes.SqliteDecl(c.Type));
            if (!c.Nullable && !c.Identity) s += " NOT NULL";
            parts.Add(s);
        }
        foreach (var k in t.Constraints)
        {
            if (k.Kind == "PK")
            {
                if (ident is not null && k.Columns.Count == 1 && k.Columns[0].Equals(ident.Name, StringComparison.OrdinalIgnoreCase)) continue;
                parts.Add($"CONSTRAINT {DbCatalog.Q(k.Name)} {(ident is null ? "PRIMARY KEY" : "UNIQUE")} ({string.Join(", ", k.Columns.Select(DbCatalog.Q))})");
            }
            else if (k.Kind == "UQ")
                parts.Add($"CONSTRAINT {DbCatalog.Q(k.Name)} UNIQUE ({string.Join(", ", k.Columns.Select(DbCatalog.Q))})");
        }
        parts.AddRange(t.SqliteConstraints);
        var sql = $"CREATE {(t.IsTemp ? "TEMP " : "")}TABLE {DbCatalog.Q(t.IsTemp ? t.SqliteName[5..].Trim('"') : t.Name)} ({string.Join(", ", parts)})";
        Run(() => { Raw(sql); return 0; });
        if (ident is not null && ident.Seed != 1)
        {
            using var c = Cmd($"INSERT INTO {(t.IsTemp ? "temp." : "")}sqlite_sequence (name, seq) VALUES ($n, $s)");
            c.Parameters.AddWithValue("$n", t.IsTemp ? t.SqliteName[5..].Trim('"') : t.Name);
            c.Parameters.AddWithValue("$s", ident.Seed - 1);
            c.ExecuteNonQuery();
        }
        if (t.IsTemp) { if (!t.Name.StartsWith('@')) _temps[t.Name] = t; }
        else Catalog.Save(_conn, t.Name, "U", t, null);
        if (ast is not null)
            foreach (var ix in ast.Indexes)
                CreateIndex(t, ix.Name.Value, ix.Unique, ix.Columns.Select(c => (c.Column.MultiPartIdentifier.Identifiers[^1].Value, c.SortOrder == SortOrder.Descending)).ToList(), ix.FilterPredicate, null);
        if (ast is not null && ast.Indexes.Count > 0) SaveTable(t);
    }

    void CreateIndex(TableDef t, string name, bool unique, List<(string col, bool desc)> cols, BooleanExpression? filter, Frame? f)
    {
        if (t.Constraints.Any(k => k.Kind is "IX" or "UX" && k.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            throw new TsqlError(1913, $"The operation failed because an index or statistics with name '{name}' already exists on table '{(t.IsTemp ? "" : "dbo.")}{t.Name}'.", 16, 1, true);
        foreach (var (c, _) in cols) if (t.Column(c) is null) throw new TsqlError(1911, $"Column name '{c}' does not exist in the target table or view.", 16, 1, true);
        var sqliteName = (t.IsTemp ? t.SqliteName[5..].Trim('"') : t.Name) + "__" + name;
        string where = "";
        if (filter is not null)
        {
            var tr = new Translator(this, f ?? new Frame());
            var sc = new Scope(null);
            var src = new Source { Alias = t.Name, Unqualified = true, Table = t };
            src.Cols.AddRange(t.Columns.Select(c => new SCol { Name = c.Name, Type = c.Type }));
            sc.Sources.Add(src);
            where = " WHERE " + tr.Pred(filter, sc);
        }
        var table = t.IsTemp ? DbCatalog.Q(t.SqliteName[5..].Trim('"')) : DbCatalog.Q(t.Name);
        Run(() => { Raw($"CREATE {(unique ? "UNIQUE " : "")}INDEX {(t.IsTemp ? "temp." : "")}{DbCatalog.Q(sqliteName)} ON {table} ({string.Join(", ", cols.Select(c => DbCatalog.Q(c.col) + (c.desc ? " DESC" : "")))}){where}"); return 0; });
        t.Constraints.Add(new ConstraintDef { Name = name, Kind = unique ? "UX" : "IX", Columns = cols.Select(c => t.Column(c.col)!.Name).ToList(), SqliteName = sqliteName });
    }

    void AlterAdd(AlterTableAddTableElementStatement at, Frame f)
    {
        var t = ResolveTable(at.SchemaObjectName);
        var tr = new Translator(this, f);
        foreach (var cd in at.Definition.ColumnDefinitions)
        {
            if (t.Column(cd.ColumnIdentifier.Value) is not null)
                throw new TsqlError(2705, $"Column names in each table must be unique. Column name '{cd.ColumnIdentifier.Value}' in table '{t.Name}' is specified more than once.", 16, 5, true);
            var col = new ColumnDef { Name = cd.ColumnIdentifier.Value, Type = SqlTypes.FromDataType(cd.DataType) };
            if (cd.IdentityOptions is not null) throw Translator.NotSupported("adding an IDENTITY column");
            foreach (var k in cd.Constraints.OfType<NullableConstraintDefinition>()) col.Nullable = k.Nullable;
            if (cd.DefaultConstraint is not null) col.DefaultSql = DefaultSql(tr, cd.DefaultConstraint.Expression, col.Type);
            if (!col.Nullable && col.DefaultSql is null)
            {
                using var cnt = Cmd($"SELECT count(*) FROM {t.SqliteName}");
                if ((long)cnt.ExecuteScalar()! > 0)
                    throw new TsqlError(4901, $"ALTER TABLE only allows columns to be added that can contain nulls, or have a DEFAULT definition specified, or the column being added is an identity or timestamp column, or alternatively if none of the previous conditions are satisfied the table must be empty to allow addition of this column. Column '{col.Name}' cannot be added to non-empty table '{t.Name}' because it does not satisfy these conditions.", 16, 1, true);
            }
            Run(() => { Raw($"ALTER TABLE {t.SqliteName} ADD COLUMN {DbCatalog.Q(col.Name)} {SqlTypes.SqliteDecl(col.Type)}"); return 0; });
            if (col.DefaultSql is not null && (!col.Nullable || cd.DefaultConstraint!.WithValues))
                Run(() => { Raw($"UPDATE {t.SqliteName} SET {DbCatalog.Q(col.Name)} = {col.DefaultSql}"); return 0; });
            t.Columns.Add(col);
            if (cd.DefaultConstraint?.ConstraintIdentifier is not null)
                t.Constraints.Add(new ConstraintDef { Name = cd.DefaultConstraint.ConstraintIdentifier.Value, Kind = "DF", Columns = { col.Name } });
            foreach (var k in cd.Constraints.Where(k => k is not NullableConstraintDefinition)) AddConstraintLater(t, k, col.Name, tr);
        }
        foreach (var k in at.Definition.TableConstraints) AddConstraintLater(t, k, null, tr);
        SaveTable(t);
    }

    /// <summary>A constraint added to an existing table: unique ones become unique indexes.</summary>
    void AddConstraintLater(TableDef t, ConstraintDefinition k, string? column, Translator tr)
    {
        int before = t.Constraints.Count;
        AddConstraint(t, k, column, tr);
        if (k is UniqueConstraintDefinition && t.Constraints.Count > before)
        {
            var added = t.Constraints[^1];
            t.Constraints.RemoveAt(t.Constraints.Count - 1);
            CreateIndex(t, added.Name, true, added.Columns.Select(c => (c, false)).ToList(), null, null);
            t.Constraints[^1].Kind = added.Kind;
        }
        // FOREIGN KEY and CHECK constraints added to an existing table are recorded, not enforced
    }
}

// Stand-in for Microsoft SQL Server (development and tests only): EXEC of stored procedures,
// sp_executesql, EXEC(@sql), table-valued parameters, and MERGE.
using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

public sealed partial class EngineSession
{
    static readonly ConcurrentDictionary<string, ProcedureStatementBody> ProcCache = new();

    static ProcedureStatementBody ParseProc(string text)
        => ProcCache.GetOrAdd(text, t =>
        {
            var frag = new TSql160Parser(true).Parse(new StringReader(t), out var errors);
            if (errors.Count > 0) throw new TsqlError(102, errors[0].Message, 15, 1, true);
            return ((TSqlScript)frag).Batches.SelectMany(b => b.Statements).OfType<ProcedureStatementBody>().First();
        });

    void ExecExecute(ExecuteSpecification spec, Frame f)
    {
        switch (spec.ExecutableEntity)
        {
            case ExecutableStringList sl:
                {
                    var sb = new System.Text.StringBuilder();
                    foreach (var s in sl.Strings)
                    {
                        var (v, t) = Eval(s, f);
                        if (v is not null) sb.Append(Values.ToText(v, t, null));
                    }
                    RunDynamic(sb.ToString(), new Frame { Parent = null, NestLevel = f.NestLevel }, f);
                    return;
                }
            case ExecutableProcedureReference pr:
                {
                    string name;
                    if (pr.ProcedureReference.ProcedureVariable is not null)
                        name = Values.ToStr(Var(f, pr.ProcedureReference.ProcedureVariable.Name).Value ?? "");
                    else name = pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
                    var args = new List<ProcArg>();
                    foreach (var p in pr.Parameters)
                    {
                        var a = new ProcArg { Name = p.Variable?.Name, IsOutput = p.IsOutput };
                        if (p.ParameterValue is DefaultLiteral) a.IsDefault = true;
                        else if (p.ParameterValue is VariableReference vr && f.Vars.TryGetValue(vr.Name, out var tv) && tv.Table is not null) a.Table = tv.Table;
                        else if (p.ParameterValue is ColumnReferenceExpression cre && cre.MultiPartIdentifier?.Identifiers.Count == 1)
                        {
                            // EXEC proc @p = SomeWord passes the word as a string
                            a.Value = cre.MultiPartIdentifier.Identifiers[0].Value; a.Type = SqlTypes.NVarChar(128);
                        }
                        else
                        {
                            var (v, t) = Eval(p.ParameterValue, f);
                            a.Value = v; a.Type = t;
                        }
                        if (p.IsOutput && p.ParameterValue is VariableReference ov)
                        {
                            var target = Var(f, ov.Name);
                            a.OnOutput = (v, t) => target.Value = Coerce(v, t, target.Type);
                        }
                        args.Add(a);
                    }
                    int rc;
                    var bare = BareName(name);
                    if (bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) { ExecuteSqlProc(args, f); rc = 0; }
                    else rc = CallProcedure(bare, args, f);
                    if (spec.Variable is not null) Var(f, spec.Variable.Name).Value = (long)rc;
                    return;
                }
            default: throw Translator.NotSupported("EXECUTE of " + spec.ExecutableEntity.GetType().Name);
        }
    }

    void RunDynamic(string sql, Frame frame, Frame caller)
    {
        var frag = new TSql160Parser(true).Parse(new StringReader(sql), out var errors);
        if (errors.Count > 0) throw new TsqlError(102, errors[0].Message, 15, 1, true);
        frame.Parent = caller;
        // dynamic SQL does not see the caller's variables, only its own; SET options revert after it
        var savedNoCount = _noCount;
        try
        {
            foreach (var b in ((TSqlScript)frag).Batches) { CompileCheck(b); ExecList(b.Statements, frame); }
        }
        finally { DropOwned(frame); _noCount = savedNoCount; }
    }

    /// <summary>sp_executesql @stmt, @params, @p1 = ..., ...</summary>
    void ExecuteSqlProc(List<ProcArg> args, Frame caller)
    {
        ProcArg? Named(string n) => args.FirstOrDefault(a => a.Name is not null && a.Name.Equals(n, StringComparison.OrdinalIgnoreCase));
        var positional = args.Where(a => a.Name is null).ToList();
        var stmtArg = Named("@stmt") ?? (positional.Count > 0 ? positional[0] : null);
        if (stmtArg?.Value is null) throw new TsqlError(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
        var declArg = Named("@params") ?? (positional.Count > 1 ? positional[1] : null);
        var rest = args.Where(a => a != stmtArg && a != declArg).ToList();
        var frame = new Frame { NestLevel = caller.NestLevel + 1 };
        IList<ProcedureParameter> decls = Array.Empty<ProcedureParameter>();
        if (declArg?.Value is not null && Values.ToStr(declArg.Value).Trim().Length > 0)
            decls = ParseProc("CREATE PROCEDURE __sp_executesql " + Values.ToStr(declArg.Value) + " AS RETURN;").Parameters;
        var outs = BindParameters("sp_executesql", decls, rest, frame);
        RunDynamic(Values.ToStr(stmtArg.Value), frame, caller);
        foreach (var (arg, v) in outs) arg.OnOutput!(v.Value, v.Type);
    }

    /// <summary>Binds call arguments to declared parameters; returns the OUTPUT pairs to copy back.</summary>
    List<(ProcArg, Variable)> BindParameters(string proc, IList<ProcedureParameter> decls, List<ProcArg> args, Frame frame)
    {
        var outs = new List<(ProcArg, Variable)>();
        var used = new HashSet<ProcArg>();
        int pos = 0;
        foreach (var d in decls)
        {
            var pname = d.VariableName.Value;
            ProcArg? a = args.FirstOrDefault(x => x.Name is not null && x.Name.Equals(pname, StringComparison.OrdinalIgnoreCase));
            if (a is null)
            {
                while (pos < args.Count && args[pos].Name is not null) pos++;
                if (pos < args.Count && args[pos].Name is null) a = args[pos++];
            }
            if (a is not null) used.Add(a);
            // table-valued parameter
            if (d.DataType is UserDataTypeReference ut && Catalog.Find(ut.Name.BaseIdentifier.Value, "TT") is { } tt)
            {
                TableDef def;
                if (a?.Table is not null) def = a.Table;
                else
                {
                    def = CloneTableType(tt.Table!, "@" + pname.TrimStart('@') + "_" + (++_tableSeq));
                    CreateTable(def, null);
                    frame.OwnedTables.Add(def);
                    if (a?.Tvp is not null)
                    {
                        var cols = def.Columns.Where(c => !c.Identity).Select(c => c.Name).ToList();
                        var types = def.Columns.Where(c => !c.Identity).Select(c => new OutCol(c.Name, c.Type)).ToList();
                        InsertRows(def, cols, types, a.Tvp.Rows.Select(r => r.Select((v, i) => i < types.Count ? Values.ToStorage(v, types[i].Type) : null).ToArray()).ToList());
                    }
                }
                frame.Vars[pname] = new Variable { Name = pname, Table = def, Type = new SqlType(SqlTypeKind.Table) };
                continue;
            }
            var type = SqlTypes.FromDataType(d.DataType);
            var v = new Variable { Name = pname, Type = type };
            if (a is null || a.IsDefault)
            {
                if (d.Value is null)
                    throw new TsqlError(201, $"Procedure or function '{proc}' expects parameter '{pname}', which was not supplied.", 16, 4, true) { Procedure = proc };
                var (dv, dt) = Eval(d.Value, frame);
                v.Value = Coerce(dv, dt, type);
            }
            else v.Value = Coerce(a.Value, a.Type.Kind == SqlTypeKind.Table ? type : a.Type, type);
            frame.Vars[pname] = v;
            bool isOut = d.Modifier == ParameterModifier.Output;
            // When the caller marks an argument OUTPUT but the parameter is not declared OUTPUT,
            // the mark is silently dropped and nothing is copied back. SQL Server raises error
            // 8162 for that call.
            if (a is not null && a.IsOutput && isOut && a.OnOutput is not null) outs.Add((a, v));
        }
        foreach (var a in args)
            if (!used.Contains(a) && a.Name is not null)
                throw new TsqlError(8145, $"{a.Name} is not a parameter for procedure {proc}.", 16, 2, true) { Procedure = proc };
        if (args.Count(a => !used.Contains(a)) > 0)
            throw new TsqlError(8144, $"Procedure or function {proc} has too many arguments specified.", 16, 2, true) { Procedure = proc };
        return outs;
    }

    int CallProcedure(string name, List<ProcArg> args, Frame caller)
    {
        var obj = Catalog.Find(name, "P") ?? throw new TsqlError(2812, $"Could not find stored procedure '{name}'.", 16, 62, true);
        var body = ParseProc(obj.Text!);
        if (caller.NestLevel >= 32) throw new TsqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).", 16, 1, true);
        var frame = new Frame { ProcName = obj.Name, NestLevel = caller.NestLevel + 1, Parent = caller };
        var savedNoCount = _noCount;
        try
        {
            CompileCheck(body.StatementList);
            var outs = BindParameters(obj.Name, body.Parameters, args, frame);
            ExecList(body.StatementList.Statements, frame);
            foreach (var (arg, v) in outs) arg.OnOutput!(v.Value, v.Type);
            return frame.ReturnValue ?? 0;
        }
        finally
        {
            _noCount = savedNoCount;
            DropOwned(frame);
        }
    }

    static TableDef CloneTableType(TableDef type, string name) => new()
    {
        Name = name, IsTemp = true, SqliteName = "temp." + DbCatalog.Q(name),
        Columns = type.Columns.Select(c => new ColumnDef { Name = c.Name, Type = c.Type, Nullable = c.Nullable, Identity = c.Identity, Seed = c.Seed, Increment = c.Increment, DefaultSql = c.DefaultSql }).ToList(),
        Constraints = type.Constraints.Select(k => new ConstraintDef { Name = k.Name, Kind = k.Kind, Columns = k.Columns.ToList() }).ToList(),
        SqliteConstraints = type.SqliteConstraints.ToList()
    };

    // ------------------------------------------------------------------ MERGE

    void ExecMerge(MergeStatement ms, Frame f)
    {
        var spec = ms.MergeSpecification;
        var tr = new Translator(this, f);
        var sc0 = new Scope(null);
        var with = tr.Ctes(ms.WithCtesAndXmlNamespaces, sc0);
        var target = tr.TargetTable(spec.Target);
        var talias = spec.TableAlias?.Value ?? (spec.Target is NamedTableReference nt ? nt.Alias?.Value ?? nt.SchemaObject.BaseIdentifier.Value : "target");

        // 1. materialise the source rows
        var srcScope = new Scope(sc0);
        var srcSql = tr.TableRef(spec.TableReference, srcScope);
        var src = srcScope.Sources.Last();
        var srcCols = srcScope.Sources.SelectMany(s => s.Cols.Select(c => (s, c))).ToList();
        var selSql = $"{with}SELECT {string.Join(", ", srcCols.Select(x => x.c.Expr ?? x.s.QAlias + "." + DbCatalog.Q(x.c.Name)))} FROM {srcSql}";
        if (srcScope.ExtraWhere.Count > 0) selSql += " WHERE " + string.Join(" AND ", srcScope.ExtraWhere);
        List<object?[]> srcRows;
        using (var c = Cmd(selSql, tr)) srcRows = ReadRows(c, srcCols.Select(x => new OutCol(x.c.Name, x.c.Type)).ToList(), out _, convert: false);

        // 2. a translator whose source columns are parameters, bound per source row
        var rtr = new Translator(this, f);
        var rowScope = new Scope(null);
        var paramNames = new List<string>();
        foreach (var s in srcScope.Sources)
        {
            var ps = new Source { Alias = s.Alias, TableName = s.TableName };
            foreach (var col in s.Cols)
            {
                var pn = "@__m" + paramNames.Count;
                paramNames.Add(pn);
                ps.Cols.Add(new SCol { Name = col.Name, Type = col.Type, Expr = pn });
            }
            rowScope.Sources.Add(ps);
        }
        var tscope = new Scope(null) { Sources = { new Source { Alias = talias, TableName = target.Name, Table = target, Cols = target.Columns.Select(c => new SCol { Name = c.Name, Type = c.Type }).ToList() } } };
        tscope.Sources.AddRange(rowScope.Sources);
        var on = rtr.Pred(spec.SearchCondition, tscope);
        var matchSql = $"SELECT {DbCatalog.Q(talias)}.rowid FROM {target.SqliteName} AS {DbCatalog.Q(talias)} WHERE {on}";

        // 3. the actions, translated once
        var matched = spec.ActionClauses.Where(a => a.Condition == MergeCondition.Matched).ToList();
        var notMatched = spec.ActionClauses.Where(a => a.Condition is MergeCondition.NotMatched or MergeCondition.NotMatchedByTarget).ToList();
        var bySource = spec.ActionClauses.Where(a => a.Condition == MergeCondition.NotMatchedBySource).ToList();
        var tq = DbCatalog.Q(talias);

        string? ActionCond(MergeActionClause a, Scope s) => a.SearchCondition is null ? null : rtr.Pred(a.SearchCondition, s);
        var matchedPlans = matched.Select(a => (cond: ActionCond(a, tscope), sql: a.Action switch
        {
            UpdateMergeAction u => $"UPDATE {target.SqliteName} AS {tq} SET {string.Join(", ", u.SetClauses.Cast<AssignmentSetClause>().Select(sc => SetSql(rtr, sc, target, tscope, talias)))} WHERE {tq}.rowid = @__rid",
            DeleteMergeAction => $"DELETE FROM {target.SqliteName} AS {tq} WHERE {tq}.rowid = @__rid",
            _ => throw Translator.NotSupported("MERGE action")
        }, kind: a.Action is DeleteMergeAction ? "DELETE" : "UPDATE")).ToList();
        var insertPlans = notMatched.Select(a =>
        {
            var ins = (InsertMergeAction)a.Action;
            var cols = ins.Columns.Count > 0 ? ins.Columns.Select(c => target.Column(c.MultiPartIdentifier.Identifiers[^1].Value) ?? throw new TsqlError(207, $"Invalid column name '{c.MultiPartIdentifier.Identifiers[^1].Value}'.", 16, 1, true)).ToList()
                : target.Columns.Where(c => !c.Identity).ToList();
            var defaults = target.Columns.Where(c => !c.Identity && c.DefaultSql is not null && !cols.Contains(c)).ToList();
            var vals = ins.Source is ValuesInsertSource { IsDefaultValues: false } vs
                ? vs.RowValues[0].ColumnValues.Select((v, i) => v is DefaultLiteral ? Translator.DefaultOf(cols[i]) : rtr.Conv(rtr.Expr(v, rowScope), cols[i].Type).Sql).ToList()
                : new List<string>();
            var all = cols.Concat(defaults).ToList();
            var sql = all.Count == 0 ? $"INSERT INTO {target.SqliteName} DEFAULT VALUES"
                : $"INSERT INTO {target.SqliteName} ({string.Join(", ", all.Select(c => DbCatalog.Q(c.Name)))}) VALUES ({string.Join(", ", vals.Concat(defaults.Select(Translator.DefaultOf)))})";
            return (cond: a.SearchCondition is null ? null : rtr.Pred(a.SearchCondition, rowScope), sql);
        }).ToList();

        // OUTPUT: inserted = target row after the action; deleted = its values before; source columns = parameters
        List<OutCol>? outCols = null; string? outSql = null; List<string> delParams = new();
        if (spec.OutputClause is not null || spec.OutputIntoClause is not null)
        {
            var oc = spec.OutputClause ?? spec.OutputIntoClause!.ToOutput();
            var oscope = new Scope(null);
            var ins = new Source { Alias = "inserted", Cols = target.Columns.Select(c => new SCol { Name = c.Name, Type = c.Type, Expr = "__ins." + DbCatalog.Q(c.Name) }).ToList() };
            var del = new Source { Alias = "deleted", Cols = target.Columns.Select((c, i) => new SCol { Name = c.Name, Type = c.Type, Expr = "@__d" + i }).ToList() };
            delParams = target.Columns.Select((_, i) => "@__d" + i).ToList();
            oscope.Sources.Add(ins); oscope.Sources.Add(del); oscope.Sources.AddRange(rowScope.Sources);
            var items = new List<string>(); outCols = new();
            foreach (var el in oc.SelectColumns)
            {
                if (el is SelectStarExpression star)
                {
                    var q = star.Qualifier?.Identifiers[^1].Value;
                    foreach (var s in oscope.Sources.Where(s => q is null ? s.Alias is "inserted" or "deleted" : s.Alias.Equals(q, StringComparison.OrdinalIgnoreCase)))
                        foreach (var c in s.Cols) { items.Add(c.Expr!); outCols.Add(new OutCol(c.Name, c.Type)); }
                }
                else if (el is SelectScalarExpression se)
                {
                    var e = rtr.Expr(se.Expression, oscope);
                    items.Add(e.Sql);
                    outCols.Add(new OutCol(se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier is not null ? cr.MultiPartIdentifier.Identifiers[^1].Value : ""), e.Type));
                }
            }
            outSql = $"SELECT {string.Join(", ", items)} FROM (SELECT 1) LEFT JOIN {target.SqliteName} AS __ins ON __ins.rowid = @__rid";
        }

        // 4. run: decide all matches first, then apply
        var rowMatches = new List<List<long>>();
        foreach (var row in srcRows)
        {
            using var mc = Bind(matchSql, rtr, paramNames, row);
            var ids = new List<long>();
            Run(() => { using var r = mc.ExecuteReader(); while (r.Read()) ids.Add(r.GetInt64(0)); return 0; });
            rowMatches.Add(ids);
        }
        if (rowMatches.SelectMany(x => x).GroupBy(x => x).Any(g => g.Count() > 1) && matched.Count > 0)
            throw new TsqlError(8672, "The MERGE statement attempted to UPDATE or DELETE the same row more than once. This happens when a target row matches more than one source row. A MERGE statement cannot UPDATE/DELETE the same row of the target table multiple times. Refine the ON clause to ensure a target row matches at most one source row, or use the GROUP BY clause to group the source rows.");

        long affected = 0;
        var outRows = new List<object?[]>();
        bool own = TransactionCount == 0;
        Raw("SAVEPOINT __merge");
        try
        {
            for (int i = 0; i < srcRows.Count; i++)
            {
                var row = srcRows[i];
                if (rowMatches[i].Count > 0)
                {
                    foreach (var rid in rowMatches[i])
                    {
                        foreach (var p in matchedPlans)
                        {
                            if (p.cond is not null && !Check(p.cond, rtr, paramNames, row, target, talias, rid)) continue;
                            object?[]? before = outSql is null ? null : Snapshot(target, rid);
                            _mergeAction = p.kind;
                            using var c = Bind(p.sql, rtr, paramNames, row, ("@__rid", rid));
                            affected += Run(() => c.ExecuteNonQuery(), target);
                            if (outSql is not null) outRows.Add(OutputRow(outSql, rtr, paramNames, row, rid, delParams, before, p.kind == "DELETE"));
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var p in insertPlans)
                    {
                        if (p.cond is not null && !Check(p.cond, rtr, paramNames, row, null, null, 0)) continue;
                        _mergeAction = "INSERT";
                        using var c = Bind(p.sql, rtr, paramNames, row);
                        affected += Run(() => c.ExecuteNonQuery());
                        long rid;
                        using (var lc = Cmd("SELECT last_insert_rowid()")) rid = (long)lc.ExecuteScalar()!;
                        if (target.IdentityColumn is not null) { f.ScopeIdentity = rid; _identity = rid; }
                        if (outSql is not null) outRows.Add(OutputRow(outSql, rtr, paramNames, row, rid, delParams, null, false));
                        break;
                    }
                }
            }
            if (bySource.Count > 0)
            {
                var matchedIds = rowMatches.SelectMany(x => x).Distinct().ToList();
                var allIds = new List<long>();
                // allIds is read after the insert pass, so rows inserted by this same MERGE are
                // not in matchedIds and fall under WHEN NOT MATCHED BY SOURCE. SQL Server applies
                // those clauses only to target rows that existed before the statement.
                using (var c = Cmd($"SELECT rowid FROM {target.SqliteName}"))
                    Run(() => { using var r = c.ExecuteReader(); while (r.Read()) allIds.Add(r.GetInt64(0)); return 0; });
                var bsScope = new Scope(null) { Sources = { tscope.Sources[0] } };
                foreach (var rid in allIds.Except(matchedIds))
                {
                    foreach (var a in bySource)
                    {
                        var cond = a.SearchCondition is null ? null : rtr.Pred(a.SearchCondition, bsScope);
                        if (cond is not null && !Check(cond, rtr, paramNames, new object?[paramNames.Count], target, talias, rid)) continue;
                        var sql = a.Action switch
                        {
                            UpdateMergeAction u => $"UPDATE {target.SqliteName} AS {tq} SET {string.Join(", ", u.SetClauses.Cast<AssignmentSetClause>().Select(sc => SetSql(rtr, sc, target, bsScope, talias)))} WHERE {tq}.rowid = @__rid",
                            _ => $"DELETE FROM {target.SqliteName} AS {tq} WHERE {tq}.rowid = @__rid"
                        };
                        object?[]? before = outSql is null ? null : Snapshot(target, rid);
                        _mergeAction = a.Action is DeleteMergeAction ? "DELETE" : "UPDATE";
                        using var c = Bind(sql, rtr, paramNames, new object?[paramNames.Count], ("@__rid", rid));
                        affected += Run(() => c.ExecuteNonQuery(), target);
                        if (outSql is not null) outRows.Add(OutputRow(outSql, rtr, paramNames, new object?[paramNames.Count], rid, delParams, before, a.Action is DeleteMergeAction));
                        break;
                    }
                }
            }
            Raw("RELEASE __merge");
        }
        catch
        {
            try { Raw("ROLLBACK TO __merge"); Raw("RELEASE __merge"); } catch (SqliteException) { }
            throw;
        }
        finally { _mergeAction = null; }
        if (outCols is not null)
        {
            // When both OUTPUT INTO and a plain OUTPUT are given, only the plain OUTPUT clause is
            // used (oc above) and nothing is written to the INTO table. SQL Server accepts both in
            // one MERGE and fills the table as well as returning the rows.
            if (spec.OutputIntoClause is not null && spec.OutputClause is null)
            {
                var into = tr.TargetTable(spec.OutputIntoClause.IntoTable);
                InsertRows(into, spec.OutputIntoClause.IntoTableColumns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList(), outCols, outRows);
            }
            else _out.Add(new ResultSet(Info(outCols), outRows.Select(r => r.Select((v, i) => Values.FromStorage(v, outCols[i].Type)).ToArray()).ToList()));
        }
        _rowCount = affected;
        Done(affected);
    }

    string SetSql(Translator rtr, AssignmentSetClause sc, TableDef target, Scope scope, string talias)
    {
        var cname = sc.Column.MultiPartIdentifier.Identifiers[^1].Value;
        var col = target.Column(cname) ?? throw new TsqlError(207, $"Invalid column name '{cname}'.", 16, 1, true);
        var v = sc.NewValue is DefaultLiteral ? new Ex(Translator.DefaultOf(col), col.Type) : rtr.Expr(sc.NewValue, scope);
        if (sc.AssignmentKind != AssignmentKind.Equals) v = rtr.Compound(sc.AssignmentKind, new Ex(DbCatalog.Q(talias) + "." + DbCatalog.Q(col.Name), col.Type), v);
        return $"{DbCatalog.Q(col.Name)} = {rtr.Conv(v, col.Type).Sql}";
    }

    SqliteCommand Bind(string sql, Translator tr, List<string> names, object?[] row, params (string, object?)[] extra)
    {
        var c = Cmd(sql, tr);
        for (int i = 0; i < names.Count; i++) if (sql.Contains(names[i])) c.Parameters.Add(new SqliteParameter(names[i], row[i] ?? DBNull.Value));
        foreach (var (n, v) in extra) if (sql.Contains(n)) c.Parameters.Add(new SqliteParameter(n, v ?? DBNull.Value));
        // drop parameters the text does not use (SQLite rejects none, but keep the list tidy)
        return c;
    }

    bool Check(string cond, Translator tr, List<string> names, object?[] row, TableDef? target, string? talias, long rid)
    {
        var sql = target is null ? $"SELECT CASE WHEN {cond} THEN 1 ELSE 0 END"
            : $"SELECT CASE WHEN {cond} THEN 1 ELSE 0 END FROM {target.SqliteName} AS {DbCatalog.Q(talias!)} WHERE {DbCatalog.Q(talias!)}.rowid = @__rid";
        using var c = Bind(sql, tr, names, row, ("@__rid", rid));
        return Run(() => c.ExecuteScalar()) is long l && l == 1;
    }

    object?[] Snapshot(TableDef t, long rid)
    {
        using var c = Cmd($"SELECT * FROM {t.SqliteName} WHERE rowid = $rid");
        c.Parameters.AddWithValue("$rid", rid);
        using var r = c.ExecuteReader();
        var row = new object?[t.Columns.Count];
        if (r.Read()) for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
        return row;
    }

    object?[] OutputRow(string outSql, Translator tr, List<string> names, object?[] row, long rid, List<string> delParams, object?[]? before, bool deleted)
    {
        var extra = new List<(string, object?)> { ("@__rid", deleted ? -1L : rid), ("@__action", _mergeAction) };
        for (int i = 0; i < delParams.Count; i++) extra.Add((delParams[i], before?[i]));
        using var c = Bind(outSql, tr, names, row, extra.ToArray());
        using var r = Run(() => c.ExecuteReader());
        r.Read();
        var o = new object?[r.FieldCount];
        for (int i = 0; i < o.Length; i++) o[i] = r.IsDBNull(i) ? null : r.GetValue(i);
        return o;
    }
}

// Stand-in for Microsoft SQL Server (development and tests only): one client session. Interprets
// T-SQL control flow in C# and runs each query/DML statement on SQLite through the Translator.
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

public sealed class Variable
{
    public string Name = "";
    public SqlType Type;
    /// <summary>Value in SQLite storage form.</summary>
    public object? Value;
    /// <summary>Set for table variables and table-valued parameters.</summary>
    public TableDef? Table;
    /// <summary>The DECLARE that made it (a DECLARE run again in a loop keeps the variable).</summary>
    public object? DeclaredBy;
}

/// <summary>A variable scope: a batch, a procedure call or dynamic SQL.</summary>
public sealed class Frame
{
    public Frame? Parent;
    public readonly Dictionary<string, Variable> Vars = new(StringComparer.OrdinalIgnoreCase);
    public string ProcName = "";
    public long? ScopeIdentity;
    public int? ReturnValue;
    public int NestLevel;
    public readonly List<TableDef> OwnedTables = new();
    public readonly Stack<TsqlError> Errors = new();
    public TsqlError? CurrentError()
    {
        for (var f = this; f != null; f = f.Parent) if (f.Errors.Count > 0) return f.Errors.Peek();
        return null;
    }
}

enum Flow { Normal, Break, Continue, Return }

/// <summary>An argument to a procedure or sp_executesql.</summary>
sealed class ProcArg
{
    public string? Name;
    public object? Value;
    public SqlType Type;
    public bool IsOutput;
    public bool IsDefault;
    public TableDef? Table;
    public TableValue? Tvp;
    public Action<object?, SqlType>? OnOutput;
}

public sealed partial class EngineSession : IEngineSession
{
    public SqlEngine Engine { get; }
    public string Database { get; private set; }
    public int TransactionCount { get; private set; }
    public DbCatalog Catalog { get; private set; }

    SqliteConnection _conn;
    readonly Dictionary<string, SqliteConnection> _conns = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, TableDef> _temps = new(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> _identityInsert = new(StringComparer.OrdinalIgnoreCase);
    List<ResultItem> _out = new();
    bool _noCount, _xactAbort;
    int _tryDepth;
    long _rowCount;
    long? _identity;
    int _lastError;
    int _tableSeq;
    string? _mergeAction;
    static readonly HashSet<int> StatementLevelErrors = new() { 2627, 2601, 515, 547, 8134, 8115, 8152, 2628, 544, 8102, 50000 };

    internal SqliteConnection Conn => _conn;

    public EngineSession(SqlEngine engine, string database)
    {
        Engine = engine;
        Database = engine.CanonicalName(database) ?? throw new TsqlError(4060, $"Cannot open database \"{database}\" requested by the login. The login failed.", 11);
        (_conn, Catalog) = Connect(Database);
    }

    (SqliteConnection, DbCatalog) Connect(string db)
    {
        var cat = Engine.CatalogOf(db);
        if (!_conns.TryGetValue(db, out var c))
        {
            c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = cat.FilePath, Pooling = false, DefaultTimeout = 30 }.ToString());
            c.Open();
            Functions.Register(c, this);
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA foreign_keys=ON; PRAGMA busy_timeout=30000; PRAGMA synchronous=NORMAL;";
                cmd.ExecuteNonQuery();
            }
            cat.EnsureLoaded(c);
            _conns[db] = c;
        }
        return (c, cat);
    }

    public void Dispose()
    {
        try { if (TransactionCount > 0) Raw("ROLLBACK"); } catch { }
        foreach (var c in _conns.Values) c.Dispose();
        _conns.Clear();
    }

    // ------------------------------------------------------------------ contract

    public IReadOnlyList<ResultItem> ExecuteBatch(string sql)
    {
        _out = new List<ResultItem>();
        var batches = Parse(sql);
        if (batches is null) return _out;
        foreach (var b in batches)
        {
            var f = new Frame();
            try { RunTopLevel(() => { CompileCheck(b); return ExecList(b.Statements, f); }); }
            finally { DropOwned(f); }
        }
        return _out;
    }

    public IReadOnlyList<ResultItem> ExecuteRpc(string procedureName, IReadOnlyList<RpcParameter> parameters)
    {
        _out = new List<ResultItem>();
        var f = new Frame();
        var outputs = new List<(RpcParameter p, object? v, SqlType t)>();
        var args = new List<ProcArg>();
        foreach (var p in parameters)
        {
            var a = new ProcArg { Name = string.IsNullOrEmpty(p.Name) ? null : (p.Name.StartsWith('@') ? p.Name : "@" + p.Name), Type = p.Type, IsOutput = p.IsOutput, IsDefault = p.IsDefault };
            if (p.Type.Kind == SqlTypeKind.Table) a.Tvp = p.Value as TableValue;
            else a.Value = p.IsDefault ? null : Values.ToStorage(p.Value, p.Type);
            if (p.IsOutput)
            {
                var rp = p;
                outputs.Add((rp, a.Value, p.Type));
                int idx = outputs.Count - 1;
                a.OnOutput = (v, t) => outputs[idx] = (rp, v, t);
            }
            args.Add(a);
        }
        var name = procedureName.Trim();
        int? status = null;
        RunTopLevel(() =>
        {
            var bare = BareName(name);
            if (bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                ExecuteSqlProc(args, f);
                status = 0;
            }
            else status = CallProcedure(bare, args, f);
            return Flow.Normal;
        });
        DropOwned(f);
        if (status is not null) _out.Add(new ReturnStatus(status.Value));
        foreach (var (p, v, t) in outputs)
            _out.Add(new OutputValue(p.Name, p.Type, Values.FromStorage(v is null ? null : Values.NeedsConversion(t, p.Type) ? Values.Convert_(v, t, p.Type, null) : v, p.Type)));
        return _out;
    }

    public void BeginTransaction() { if (TransactionCount == 0) Raw("BEGIN IMMEDIATE"); TransactionCount++; }
    public void CommitTransaction()
    {
        if (TransactionCount == 0) throw new TsqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--TransactionCount == 0) Raw("COMMIT");
    }
    public void RollbackTransaction()
    {
        if (TransactionCount == 0) throw new TsqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        TransactionCount = 0;
        Raw("ROLLBACK");
        Catalog.Reload(_conn);
    }

    public void Reset()
    {
        if (TransactionCount > 0) { TransactionCount = 0; try { Raw("ROLLBACK"); Catalog.Reload(_conn); } catch (SqliteException) { } }
        foreach (var t in _temps.Values.ToList()) try { Raw($"DROP TABLE IF EXISTS {t.SqliteName}"); } catch (SqliteException) { }
        _temps.Clear();
        _identityInsert.Clear();
        _noCount = false; _xactAbort = false;
        _rowCount = 0; _identity = null; _lastError = 0;
    }

    // ------------------------------------------------------------------ plumbing

    IList<TSqlBatch>? Parse(string sql)
    {
        var parser = new TSql160Parser(true);
        var frag = parser.Parse(new StringReader(sql), out var errors);
        if (errors.Count > 0)
        {
            var e = errors[0];
            // Every parse error is reported as number 102, class 15. SQL Server uses other numbers
            // for some syntax errors, such as 156 for a misplaced keyword.
            _out.Add(new Message(102, 1, 15, e.Message, "", e.Line));
            return null;
        }
        return ((TSqlScript)frag).Batches;
    }

    void RunTopLevel(Func<Flow> body)
    {
        try { body(); }
        catch (Exception ex) when (ex is not TsqlError)
        {
            AddError(new TsqlError(50000, $"SQL Server stand-in internal error ({ex.GetType().Name}): {ex.Message}", 16, 1, true));
        }
        catch (TsqlError e)
        {
            AddError(e);
            if (_xactAbort && TransactionCount > 0) { TransactionCount = 0; Raw("ROLLBACK"); Catalog.Reload(_conn); }
        }
    }

    void AddError(TsqlError e)
    {
        _lastError = e.Number;
        _out.Add(new Message(e.Number, e.State, e.Class, e.Message, e.Procedure, e.Line));
    }

    internal void Raw(string sql)
    {
        using var c = _conn.CreateCommand();
        c.CommandText = sql;
        c.ExecuteNonQuery();
    }

    SqliteCommand Cmd(string sql, Translator? tr = null)
    {
        var c = _conn.CreateCommand();
        c.CommandText = sql;
        if (tr is not null) foreach (var p in tr.Params) c.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value));
        return c;
    }

    void Done(long count) => _out.Add(new StatementDone(_noCount ? null : count));

    static string BareName(string name)
    {
        var parts = name.Split('.');
        return parts[^1].Trim('[', ']', '"');
    }

    void DropOwned(Frame f)
    {
        foreach (var t in f.OwnedTables)
            try { Raw($"DROP TABLE IF EXISTS {t.SqliteName}"); } catch (SqliteException) { }
        f.OwnedTables.Clear();
    }

    // ------------------------------------------------------------------ names

    public Variable Var(Frame f, string name)
    {
        if (f.Vars.TryGetValue(name, out var v)) return v;
        throw new TsqlError(137, $"Must declare the scalar variable \"{name}\".", 15, 2, true);
    }

    public (object? value, SqlType type) GlobalVar(Frame f, string name) => name.ToUpperInvariant() switch
    {
        "@@ROWCOUNT" => (_rowCount, SqlTypes.Int),
        "@@IDENTITY" => (_identity, SqlTypes.Decimal(38, 0)),
        "@@TRANCOUNT" => ((long)TransactionCount, SqlTypes.Int),
        "@@ERROR" => ((long)_lastError, SqlTypes.Int),
        "@@SPID" => (51L, new SqlType(SqlTypeKind.SmallInt)),
        "@@VERSION" => ("Microsoft SQL Server 2022 (stand-in on SQLite)", SqlTypes.NVarChar(300)),
        "@@SERVERNAME" => ("localhost", SqlTypes.NVarChar(128)),
        "@@SERVICENAME" => ("MSSQLSERVER", SqlTypes.NVarChar(128)),
        "@@FETCH_STATUS" => (-1L, SqlTypes.Int),
        "@@DATEFIRST" => (7L, new SqlType(SqlTypeKind.TinyInt)),
        "@@LANGUAGE" => ("us_english", SqlTypes.NVarChar(128)),
        "@@NESTLEVEL" => ((long)f.NestLevel, SqlTypes.Int),
        "@@PROCID" => (0L, SqlTypes.Int),
        "@@MAX_PRECISION" => (38L, new SqlType(SqlTypeKind.TinyInt)),
        "$ACTION" => (_mergeAction, SqlTypes.NVarChar(10)),
        _ => throw new TsqlError(137, $"Must declare the scalar variable \"{name}\".", 15, 1, true)
    };

    public bool IdentityInsertOn(TableDef t) => _identityInsert.Contains(t.Name);

    public TableDef ResolveTable(SchemaObjectName n)
    {
        // Naming any database other than the current one or tempdb is refused here. SQL Server
        // resolves three-part names across databases.
        if (n.DatabaseIdentifier is not null && !n.DatabaseIdentifier.Value.Equals(Database, StringComparison.OrdinalIgnoreCase)
            && !n.DatabaseIdentifier.Value.Equals("tempdb", StringComparison.OrdinalIgnoreCase))
            throw Translator.NotSupported("cross-database references");
        return ResolveTableByName(n.BaseIdentifier.Value);
    }

    public TableDef? FindTable(string name)
    {
        name = BareName(name);
        if (name.StartsWith('#')) return _temps.TryGetValue(name, out var t) ? t : null;
        return Catalog.Find(name, "U")?.Table;
    }

    public TableDef ResolveTableByName(string name)
        => FindTable(name) ?? throw new TsqlError(208, $"Invalid object name '{BareName(name)}'.", 16, 1, true);

    public long? ObjectId(string name, string? type)
    {
        var bare = BareName(name.Trim());
        if (bare.StartsWith('#')) return _temps.ContainsKey(bare) ? -1000 - (long)(uint)StringComparer.OrdinalIgnoreCase.GetHashCode(bare) % 100000 : null;
        type = type?.Trim().ToUpperInvariant();
        var o = Catalog.Find(bare);
        if (o is not null && o.Kind != "TT" && (type is null || type == o.Kind || (type == "U" && o.Kind == "U"))) return o.Id;
        if (type is null or "PK" or "UQ" or "F" or "D" or "C")
            foreach (var obj in Catalog.All().Where(x => x.Kind == "U"))
                foreach (var k in obj.Table!.Constraints)
                    if (k.Name.Equals(bare, StringComparison.OrdinalIgnoreCase) && (type is null || KindMatches(k.Kind, type)))
                        return 1_000_000 + obj.Id * 1000 + obj.Table.Constraints.IndexOf(k);
        return null;
    }
    static bool KindMatches(string kind, string type) => (kind, type) switch { ("PK", "PK") or ("UQ", "UQ") or ("FK", "F") or ("DF", "D") or ("CK", "C") => true, _ => false };

    public long? TypeId(string name)
    {
        var bare = BareName(name.Trim());
        if (Catalog.Find(bare, "TT") is { } o) return o.Id;
        // Only these ten system type names have an id here; any other system type, such as
        // smallint, gives null. SQL Server's TYPE_ID returns an id for every system type.
        return bare.ToLowerInvariant() switch { "int" => 56, "bigint" => 127, "nvarchar" => 231, "varchar" => 167, "bit" => 104, "datetime" => 61, "datetime2" => 42, "date" => 40, "decimal" => 106, "uniqueidentifier" => 36, _ => null };
    }

    public string? ObjectName(long id) => Catalog.FindById(id)?.Name;

    // ------------------------------------------------------------------ statements

    Flow ExecList(IList<TSqlStatement> list, Frame f)
    {
        foreach (var st in list)
        {
            try
            {
                var flow = Exec(st, f);
                if (flow != Flow.Normal) return flow;
            }
            catch (TsqlError e) when (_tryDepth == 0 && !_xactAbort && !e.AbortsBatch && StatementLevelErrors.Contains(e.Number))
            {
                if (e.Procedure.Length == 0) e.Procedure = f.ProcName;
                AddError(e);
            }
            catch (TsqlError e)
            {
                if (e.Procedure.Length == 0) e.Procedure = f.ProcName;
                if (e.Line == 1) e.Line = st.StartLine;
                throw;
            }
            catch (Exception e) when (e is not TsqlError)
            {
                // a defect or gap of the stand-in itself: report it as an error, never crash the session
                throw new TsqlError(50000, $"SQL Server stand-in internal error ({e.GetType().Name}): {e.Message}", 16, 1, true) { Procedure = f.ProcName, Line = st.StartLine };
            }
        }
        return Flow.Normal;
    }

    Flow Exec(TSqlStatement st, Frame f)
    {
        switch (st)
        {
            case BeginEndBlockStatement be: return ExecList(be.StatementList.Statements, f);
            case IfStatement ifs:
                if (Cond(ifs.Predicate, f)) return Exec(ifs.ThenStatement, f);
                return ifs.ElseStatement is null ? Flow.Normal : Exec(ifs.ElseStatement, f);
            case WhileStatement ws:
                while (Cond(ws.Predicate, f))
                {
                    var fl = Exec(ws.Statement, f);
                    if (fl == Flow.Break) break;
                    if (fl == Flow.Return) return fl;
                }
                return Flow.Normal;
            case BreakStatement: return Flow.Break;
            case ContinueStatement: return Flow.Continue;
            case ReturnStatement rs:
                if (rs.Expression is not null)
                {
                    var (v, t) = Eval(rs.Expression, f);
                    f.ReturnValue = v is null ? 0 : (int)Values.ToLong(Values.Convert_(v, t, SqlTypes.Int, null)!);
                }
                return Flow.Return;
            case DeclareVariableStatement dv:
                foreach (var d in dv.Declarations) Declare(d, f);
                return Flow.Normal;
            case DeclareTableVariableStatement dt:
                {
                    var name = dt.Body.VariableName.Value;
                    if (f.Vars.TryGetValue(name, out var existing) && ReferenceEquals(existing.DeclaredBy, dt)) return Flow.Normal;
                    var def = BuildTableDef("@" + name.TrimStart('@') + "_" + (++_tableSeq), dt.Body.Definition, true, f);
                    CreateTable(def, dt.Body.Definition);
                    f.OwnedTables.Add(def);
                    f.Vars[name] = new Variable { Name = name, Table = def, Type = new SqlType(SqlTypeKind.Table), DeclaredBy = dt };
                    return Flow.Normal;
                }
            case SetVariableStatement sv: SetVariable(sv, f); return Flow.Normal;
            case SelectStatement ss: ExecSelect(ss, f); return Flow.Normal;
            case InsertStatement ins: ExecDml(new Translator(this, f), t => t.Insert(ins), f); return Flow.Normal;
            case UpdateStatement up: ExecDml(new Translator(this, f), t => t.Update(up), f); return Flow.Normal;
            case DeleteStatement del: ExecDml(new Translator(this, f), t => t.Delete(del), f); return Flow.Normal;
            case MergeStatement ms: ExecMerge(ms, f); return Flow.Normal;
            case ExecuteStatement es: ExecExecute(es.ExecuteSpecification, f); return Flow.Normal;
            case TryCatchStatement tc:
                {
                    _tryDepth++;
                    try
                    {
                        var fl = ExecList(tc.TryStatements.Statements, f);
                        _tryDepth--;
                        return fl;
                    }
                    catch (TsqlError e)
                    {
                        _tryDepth--;
                        _lastError = e.Number;
                        f.Errors.Push(e);
                        try { return ExecList(tc.CatchStatements.Statements, f); }
                        finally { f.Errors.Pop(); }
                    }
                }
            case ThrowStatement th:
                {
                    if (th.ErrorNumber is null)
                    {
                        var cur = f.CurrentError() ?? throw new TsqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.", 16, 1, true);
                        throw new TsqlError(cur.Number, cur.Message, cur.Class, cur.State, true) { Procedure = cur.Procedure, Line = cur.Line };
                    }
                    var num = (int)Values.ToLong(Eval(th.ErrorNumber, f).v!);
                    var msg = Values.ToStr(Eval(th.Message, f).v ?? "");
                    var state = (byte)Values.ToLong(Eval(th.State, f).v ?? 1L);
                    if (num < 50000) throw new TsqlError(35100, $"Error number {num} in the THROW statement is outside the valid range. Specify an error number in the valid range of 50000 to 2147483647.", 16, 1, true);
                    throw new TsqlError(num, msg, 16, state, true) { Procedure = f.ProcName, Line = st.StartLine };
                }
            case RaiseErrorStatement re: RaiseError(re, f); return Flow.Normal;
            case PrintStatement ps:
                {
                    var (v, t) = Eval(ps.Expression, f);
                    _out.Add(new Message(0, 1, 0, v is null ? "" : Values.ToText(v, t, null), f.ProcName, st.StartLine));
                    return Flow.Normal;
                }
            case BeginTransactionStatement: BeginTransaction(); return Flow.Normal;
            case CommitTransactionStatement: CommitTransaction(); return Flow.Normal;
            case RollbackTransactionStatement rb:
                {
                    var sp = rb.Name?.Value;
                    if (sp is not null && _savepoints.Contains(sp)) { Raw($"ROLLBACK TO {DbCatalog.Q(sp)}"); return Flow.Normal; }
                    RollbackTransaction();
                    _savepoints.Clear();
                    return Flow.Normal;
                }
            case SaveTransactionStatement sv:
                {
                    if (TransactionCount == 0) throw new TsqlError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
                    var name = sv.Name.Value;
                    Raw($"SAVEPOINT {DbCatalog.Q(name)}");
                    _savepoints.Add(name);
                    return Flow.Normal;
                }
            case PredicateSetStatement pss:
                if (pss.Options.HasFlag(SetOptions.NoCount)) _noCount = pss.IsOn;
                if (pss.Options.HasFlag(SetOptions.XactAbort)) _xactAbort = pss.IsOn;
                return Flow.Normal;
            case SetIdentityInsertStatement sii:
                {
                    var t = ResolveTable(sii.Table);
                    if (sii.IsOn) _identityInsert.Add(t.Name); else _identityInsert.Remove(t.Name);
                    return Flow.Normal;
                }
            // These statements are accepted and do nothing. SQL Server changes the isolation
            // level, limits rows for SET ROWCOUNT, delays for WAITFOR and jumps to the label for
            // GOTO.
            case SetTransactionIsolationLevelStatement: case SetOnOffStatement: case SetCommandStatement: case SetErrorLevelStatement:
            case SetRowCountStatement: case SetTextSizeStatement: case WaitForStatement: case GoToStatement: case LabelStatement:
                return Flow.Normal;
            case UseStatement us: Use(us.DatabaseName.Value); return Flow.Normal;
            default:
                return ExecDdl(st, f);
        }
    }

    readonly HashSet<string> _savepoints = new(StringComparer.OrdinalIgnoreCase);

    void Use(string db)
    {
        var name = Engine.CanonicalName(db) ?? throw new TsqlError(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.", 16, 1, true);
        if (TransactionCount > 0) throw Translator.NotSupported("USE inside a transaction");
        Database = name;
        (_conn, Catalog) = Connect(name);
        _temps.Clear();
    }

    void Declare(DeclareVariableElement d, Frame f)
    {
        var name = d.VariableName.Value;
        if (f.Vars.TryGetValue(name, out var again) && ReferenceEquals(again.DeclaredBy, d))
        {
            if (d.Value is not null && again.Table is null) { var (av, at) = Eval(d.Value, f); again.Value = Coerce(av, at, again.Type); }
            return;
        }
        if (f.Vars.ContainsKey(name)) throw new TsqlError(134, $"The variable name '{name}' has already been declared. Variable names must be unique within a query batch or stored procedure.", 15, 1, true);
        if (d.DataType is UserDataTypeReference ut && Catalog.Find(ut.Name.BaseIdentifier.Value, "TT") is { } tt)
        {
            var def = CloneTableType(tt.Table!, "@" + name.TrimStart('@') + "_" + (++_tableSeq));
            CreateTable(def, null);
            f.OwnedTables.Add(def);
            f.Vars[name] = new Variable { Name = name, Table = def, Type = new SqlType(SqlTypeKind.Table), DeclaredBy = d };
            return;
        }
        var type = SqlTypes.FromDataType(d.DataType);
        var v = new Variable { Name = name, Type = type, DeclaredBy = d };
        f.Vars[name] = v;
        if (d.Value is not null)
        {
            var (val, t) = Eval(d.Value, f);
            v.Value = Coerce(val, t, type);
        }
    }

    static object? Coerce(object? v, SqlType from, SqlType to) => v is null ? null : Values.NeedsConversion(from, to) ? Values.Convert_(v, from, to, null) : v is double d && SqlTypes.IsInteger(to) ? (long)d : v is long l && (SqlTypes.IsExactDecimal(to) || SqlTypes.IsApprox(to)) ? (double)l : v;

    void SetVariable(SetVariableStatement sv, Frame f)
    {
        var v = Var(f, sv.Variable.Name);
        if (sv.Expression is null) throw Translator.NotSupported("this SET statement");
        var tr = new Translator(this, f);
        var e = tr.Expr(sv.Expression, new Scope(null));
        if (sv.AssignmentKind != AssignmentKind.Equals) e = tr.Compound(sv.AssignmentKind, tr.VarEx(v), e);
        var val = Scalar("SELECT " + e.Sql, tr);
        v.Value = Coerce(val, e.Type, v.Type);
        _rowCount = 1;
    }

    /// <summary>Evaluates a scalar expression outside any query.</summary>
    public (object? v, SqlType t) Eval(ScalarExpression e, Frame f)
    {
        switch (e)
        {
            case VariableReference vr: { var v = Var(f, vr.Name); return (v.Value, v.Type); }
            case NullLiteral: return (null, SqlTypes.Null);
            case StringLiteral sl: return (sl.Value, sl.IsNational ? SqlTypes.NVarChar(Math.Max(1, sl.Value.Length)) : SqlTypes.VarChar(Math.Max(1, sl.Value.Length)));
            case IntegerLiteral il when long.TryParse(il.Value, out var l) && l <= int.MaxValue: return (l, SqlTypes.Int);
        }
        var tr = new Translator(this, f);
        var x = tr.Expr(e, new Scope(null));
        return (Scalar("SELECT " + x.Sql, tr), x.Type);
    }

    bool Cond(BooleanExpression b, Frame f)
    {
        var tr = new Translator(this, f);
        var p = tr.Pred(b, new Scope(null));
        return Values.ToLong(Scalar($"SELECT CASE WHEN {p} THEN 1 ELSE 0 END", tr)!) == 1;
    }

    object? Scalar(string sql, Translator tr)
    {
        using var c = Cmd(sql, tr);
        return Run(() => { var r = c.ExecuteScalar(); return r is DBNull ? null : r; });
    }

    /// <summary>Runs SQLite work, turning SQLite errors into SQL Server's.</summary>
    internal T Run<T>(Func<T> work, TableDef? target = null)
    {
        try { return work(); }
        catch (SqliteException e) { throw MapError(e, target); }
    }

    TsqlError MapError(SqliteException e, TableDef? target)
    {
        var fromFn = Functions.FromSqlite(e);
        if (fromFn is not null) { fromFn.AbortsBatch = !StatementLevelErrors.Contains(fromFn.Number); return fromFn; }
        var msg = e.Message;
        var i = msg.IndexOf("UNIQUE constraint failed: ", StringComparison.Ordinal);
        if (i >= 0)
        {
            var what = msg[(i + 26)..].TrimEnd('.', '\'', ' ');
            return UniqueViolation(what);
        }
        i = msg.IndexOf("NOT NULL constraint failed: ", StringComparison.Ordinal);
        if (i >= 0)
        {
            var what = msg[(i + 28)..].TrimEnd('.', '\'', ' ').Split('.');
            var tbl = FindTable(what[0])?.Name ?? what[0].TrimStart('@');
            return new TsqlError(515, $"Cannot insert the value NULL into column '{what[^1]}', table '{Database}.dbo.{tbl}'; column does not allow nulls. {(target is null ? "INSERT" : "UPDATE")} fails.", 16, 2);
        }
        if (msg.Contains("FOREIGN KEY constraint failed"))
            return new TsqlError(547, $"The statement conflicted with a FOREIGN KEY constraint{(target is null ? "" : $" on table \"dbo.{target.Name}\"")}. The statement has been terminated.", 16, 0);
        if (msg.Contains("CHECK constraint failed"))
            return new TsqlError(547, "The statement conflicted with a CHECK constraint. The statement has been terminated.", 16, 0);
        if (msg.Contains("no such table"))
            return new TsqlError(208, $"Invalid object name '{msg[(msg.IndexOf("no such table") + 15)..].TrimEnd('\'', '.')}'.", 16, 1, true);
        if (msg.Contains("malformed JSON")) return new TsqlError(13609, "JSON text is not properly formatted. Unexpected character is found.", 16, 4, true);
        if (msg.Contains("database is locked") || msg.Contains("busy")) return new TsqlError(1222, "Lock request time out period exceeded.", 16, 56, true);
        return new TsqlError(50000, "SQL Server stand-in (SQLite): " + msg, 16, 1, true);
    }

    TsqlError UniqueViolation(string what)
    {
        // "T.a, T.b" or "index 'name'"
        string? table = null; List<string> cols = new(); string? index = null;
        if (what.StartsWith("index '")) index = what[7..].Trim('\'');
        else
            foreach (var part in what.Split(',', StringSplitOptions.TrimEntries))
            {
                var dot = part.LastIndexOf('.');
                table = part[..dot]; cols.Add(part[(dot + 1)..]);
            }
        TableDef? t = table is null ? null : FindTable(table) ?? Catalog.All().Select(o => o.Table).FirstOrDefault(x => x is not null && x.SqliteName.Trim('"').Equals(table, StringComparison.OrdinalIgnoreCase))
            ?? _temps.Values.FirstOrDefault(x => x.SqliteName.EndsWith("\"" + table + "\"", StringComparison.OrdinalIgnoreCase));
        ConstraintDef? k = null;
        if (index is not null)
            foreach (var tab in Catalog.All().Where(o => o.Table is not null).Select(o => o.Table!).Concat(_temps.Values))
            {
                k = tab.Constraints.FirstOrDefault(c => c.SqliteName == index);
                if (k is not null) { t = tab; break; }
            }
        else if (t is not null)
        {
            k = t.Constraints.FirstOrDefault(c => c.Kind is "PK" or "UQ" or "UX" && c.Columns.Count == cols.Count && c.Columns.All(x => cols.Contains(x, StringComparer.OrdinalIgnoreCase)));
            if (k is null && t.IdentityColumn is { } ic && cols.Count == 1 && cols[0].Equals(ic.Name, StringComparison.OrdinalIgnoreCase))
                k = t.Constraints.FirstOrDefault(c => c.Kind == "PK");
        }
        var tname = t is null ? table ?? "?" : t.IsTemp ? t.Name : "dbo." + t.Name;
        // The duplicate key value is always shown as "(...)". SQL Server lists the actual values
        // of the key that collided.
        if (k?.Kind == "UX")
            return new TsqlError(2601, $"Cannot insert duplicate key row in object '{tname}' with unique index '{k.Name}'. The duplicate key value is (...).", 14, 1);
        if (k?.Kind == "PK")
            return new TsqlError(2627, $"Violation of PRIMARY KEY constraint '{k.Name}'. Cannot insert duplicate key in object '{tname}'. The duplicate key value is (...).", 14, 1);
        return new TsqlError(2627, $"Violation of UNIQUE KEY constraint '{k?.Name ?? "UQ"}'. Cannot insert duplicate key in object '{tname}'. The duplicate key value is (...).", 14, 1);
    }

    List<object?[]> ReadRows(SqliteCommand c, List<OutCol> cols, out int affected, bool convert = true)
    {
        var rows = new List<object?[]>();
        int aff = 0;
        Run(() =>
        {
            using var r = c.ExecuteReader();
            while (r.Read())
            {
                var row = new object?[cols.Count];
                for (int i = 0; i < cols.Count; i++)
                {
                    var v = r.IsDBNull(i) ? null : r.GetValue(i);
                    row[i] = convert ? Values.FromStorage(v, cols[i].Type) : v;
                }
                rows.Add(row);
            }
            aff = r.RecordsAffected;
            return 0;
        });
        affected = aff;
        return rows;
    }

    static List<ColumnInfo> Info(List<OutCol> cols) => cols.Select(c => new ColumnInfo(c.Name, c.Type, c.Nullable)).ToList();

    // ------------------------------------------------------------------ SELECT

    void ExecSelect(SelectStatement ss, Frame f)
    {
        var tr = new Translator(this, f);
        var q = tr.Select(ss);
        if (ss.Into is not null)
        {
            var def = new TableDef { Name = ss.Into.BaseIdentifier.Value };
            var names = Translator.UniqueNames(q.Cols);
            for (int i = 0; i < q.Cols.Count; i++)
                def.Columns.Add(new ColumnDef { Name = string.IsNullOrEmpty(q.Cols[i].Name) ? throw new TsqlError(1038, "An object or column name is missing or empty.") : q.Cols[i].Name, Type = q.Cols[i].Type });
            def.IsTemp = def.Name.StartsWith('#');
            def.SqliteName = def.IsTemp ? "temp." + DbCatalog.Q(def.Name) : DbCatalog.Q(def.Name);
            if (FindTable(def.Name) is not null) throw new TsqlError(2714, $"There is already an object named '{def.Name}' in the database.", 16, 6, true);
            CreateTable(def, null);
            using var ic = Cmd($"INSERT INTO {def.SqliteName} ({string.Join(", ", def.Columns.Select(c => DbCatalog.Q(c.Name)))}) SELECT * FROM ({q.Sql})", tr);
            _rowCount = Run(() => ic.ExecuteNonQuery());
            Done(_rowCount);
            return;
        }
        using var c = Cmd(q.Sql, tr);
        if (q.Assign is not null)
        {
            var rows = ReadRows(c, q.Cols, out _, convert: false);
            if (rows.Count > 0)
            {
                var last = rows[^1];
                for (int i = 0; i < q.Assign.Count; i++)
                {
                    var v = Var(f, q.Assign[i].Var);
                    v.Value = Coerce(last[i], q.Cols[i].Type, v.Type);
                }
            }
            _rowCount = rows.Count;
            return;
        }
        var data = ReadRows(c, q.Cols, out _);
        _out.Add(new ResultSet(Info(q.Cols), data));
        _rowCount = data.Count;
        Done(data.Count);
    }

    // ------------------------------------------------------------------ INSERT / UPDATE / DELETE

    void ExecDml(Translator tr, Func<Translator, DmlPlan> build, Frame f)
    {
        var plan = build(tr);
        if (plan.ExecSource is not null) { InsertExec(plan, f); return; }
        long count;
        using var c = Cmd(plan.Sql, tr);
        if (plan.Output is not null)
        {
            var raw = ReadRows(c, plan.Output, out var aff, convert: false);
            count = aff < 0 ? raw.Count : aff;
            if (plan.IntoTable is not null) InsertRows(plan.IntoTable, plan.IntoColumns!, plan.Output, raw);
            else _out.Add(new ResultSet(Info(plan.Output), raw.Select(r => r.Select((v, i) => Values.FromStorage(v, plan.Output[i].Type)).ToArray()).ToList()));
        }
        else count = Run(() => c.ExecuteNonQuery(), plan.IsInsert ? null : plan.Target);
        if (plan.IsInsert && count > 0 && plan.Target.IdentityColumn is not null) TrackIdentity(f);
        _rowCount = count;
        Done(count);
    }

    void TrackIdentity(Frame f)
    {
        using var c = Cmd("SELECT last_insert_rowid()");
        var id = (long)c.ExecuteScalar()!;
        f.ScopeIdentity = id;
        _identity = id;
    }

    /// <summary>Inserts storage rows into a table (OUTPUT INTO, INSERT ... EXEC, TVPs).</summary>
    void InsertRows(TableDef t, List<string> colNames, List<OutCol> srcTypes, List<object?[]> rows)
    {
        var cols = colNames.Count > 0 ? colNames.Select(n => t.Column(n) ?? throw new TsqlError(207, $"Invalid column name '{n}'.")).ToList() : t.Columns.Where(c => !c.Identity).ToList();
        if (rows.Count == 0) return;
        var defaults = t.Columns.Where(c => !c.Identity && c.DefaultSql is not null && !cols.Contains(c)).ToList();
        var sql = $"INSERT INTO {t.SqliteName} ({string.Join(", ", cols.Concat(defaults).Select(c => DbCatalog.Q(c.Name)))}) VALUES ({string.Join(", ", cols.Select((_, i) => "$p" + i).Concat(defaults.Select(Translator.DefaultOf)))})";
        using var c = Cmd(sql);
        for (int i = 0; i < cols.Count; i++) c.Parameters.Add(new SqliteParameter("$p" + i, DBNull.Value));
        Run(() =>
        {
            foreach (var r in rows)
            {
                for (int i = 0; i < cols.Count; i++)
                    c.Parameters[i].Value = Coerce(i < r.Length ? r[i] : null, i < srcTypes.Count ? srcTypes[i].Type : cols[i].Type, cols[i].Type) ?? DBNull.Value;
                c.ExecuteNonQuery();
            }
            return 0;
        });
    }

    void InsertExec(DmlPlan plan, Frame f)
    {
        var saved = _out;
        _out = new List<ResultItem>();
        try { ExecExecute(plan.ExecSource!, f); }
        finally { (saved, _out) = (_out, saved); }
        long count = 0;
        foreach (var item in saved)
        {
            if (item is ResultSet rs)
            {
                var types = rs.Columns.Select(c => new OutCol(c.Name, c.Type)).ToList();
                var rows = rs.Rows.Select(r => r.Select((v, i) => Values.ToStorage(v, types[i].Type)).ToArray()).ToList();
                InsertRows(plan.Target, plan.InsertColumns!.Select(c => c.Name).ToList(), types, rows);
                count += rows.Count;
            }
            else if (item is Message) _out.Add(item);
        }
        _rowCount = count;
        Done(count);
    }

    // ------------------------------------------------------------------ RAISERROR

    void RaiseError(RaiseErrorStatement re, Frame f)
    {
        var (first, ft) = Eval(re.FirstParameter, f);
        var sev = (byte)Values.ToLong(Eval(re.SecondParameter, f).v ?? 16L);
        var state = (byte)Values.ToLong(Eval(re.ThirdParameter, f).v ?? 1L);
        var args = re.OptionalParameters.Select(p => Eval(p, f)).ToList();
        int number = 50000; string fmt;
        // A numeric first argument only gives the text "Error N". SQL Server takes the text of a
        // numbered message from sys.messages.
        if (SqlTypes.IsInteger(ft)) { number = (int)Values.ToLong(first!); fmt = $"Error {number}"; }
        else fmt = first is null ? "" : Values.ToStr(first);
        var msg = FormatRaiserror(fmt, args);
        if (sev <= 10) { _out.Add(new Message(0, state, sev, msg, f.ProcName, re.StartLine)); return; }
        throw new TsqlError(number, msg, sev, state) { Procedure = f.ProcName, Line = re.StartLine };
    }

    static string FormatRaiserror(string fmt, List<(object? v, SqlType t)> args)
    {
        var sb = new System.Text.StringBuilder();
        int ai = 0;
        for (int i = 0; i < fmt.Length; i++)
        {
            if (fmt[i] != '%' || i + 1 >= fmt.Length) { sb.Append(fmt[i]); continue; }
            if (fmt[i + 1] == '%') { sb.Append('%'); i++; continue; }
            int j = i + 1;
            while (j < fmt.Length && "-+ #0123456789.*lh".Contains(fmt[j])) j++;
            if (j >= fmt.Length) { sb.Append(fmt[i..]); break; }
            var a = ai < args.Count ? args[ai++] : (null, SqlTypes.Null);
            sb.Append(a.v is null ? "(null)" : Values.ToText(a.v, a.t, null));
            i = j;
        }
        return sb.ToString();
    }
}

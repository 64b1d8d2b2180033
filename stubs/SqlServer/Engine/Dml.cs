// Stand-in for Microsoft SQL Server (development and tests only): INSERT / UPDATE / DELETE
// translation (OUTPUT as RETURNING, UPDATE ... FROM and DELETE ... FROM joins, column defaults).
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

/// <summary>A translated data modification statement.</summary>
public sealed class DmlPlan
{
    public string Sql = "";
    public TableDef Target = null!;
    /// <summary>Columns of the OUTPUT clause, when it has one (read from RETURNING).</summary>
    public List<OutCol>? Output;
    /// <summary>OUTPUT ... INTO target and its column list.</summary>
    public TableDef? IntoTable;
    public List<string>? IntoColumns;
    /// <summary>INSERT ... EXEC: the EXECUTE to run, its rows then inserted into these columns.</summary>
    public ExecuteSpecification? ExecSource;
    public List<ColumnDef>? InsertColumns;
    public bool IsInsert;
}

public sealed partial class Translator
{
    public TableDef TargetTable(TableReference tr) => tr switch
    {
        NamedTableReference nt => _s.ResolveTable(nt.SchemaObject),
        VariableTableReference vt => _s.Var(_f, vt.Variable.Name).Table ?? throw new TsqlError(137, $"Must declare the table variable \"{vt.Variable.Name}\"."),
        _ => throw NotSupported("modification target " + tr.GetType().Name)
    };

    static string TargetName(TableReference tr) => tr switch
    {
        NamedTableReference nt => nt.Alias?.Value ?? nt.SchemaObject.BaseIdentifier.Value,
        VariableTableReference vt => vt.Alias?.Value ?? vt.Variable.Name,
        _ => ""
    };

    /// <summary>The default of a column as SQLite text (NULL when it has none).</summary>
    public static string DefaultOf(ColumnDef c) => c.DefaultSql ?? "NULL";

    public DmlPlan Insert(InsertStatement st)
    {
        var spec = st.InsertSpecification;
        var sc = new Scope(null);
        var with = Ctes(st.WithCtesAndXmlNamespaces, sc);
        var t = TargetTable(spec.Target);
        List<ColumnDef> cols = spec.Columns.Count > 0
            ? spec.Columns.Select(c => t.Column(c.MultiPartIdentifier.Identifiers[^1].Value) ?? throw new TsqlError(207, $"Invalid column name '{c.MultiPartIdentifier.Identifiers[^1].Value}'.", 16, 1, true)).ToList()
            : t.Columns.Where(c => !c.Identity).ToList();
        var ident = cols.FirstOrDefault(c => c.Identity);
        if (ident is not null && !_s.IdentityInsertOn(t))
            throw new TsqlError(544, $"Cannot insert explicit value for identity column in table '{t.Name}' when IDENTITY_INSERT is set to OFF.");
        // columns left out that have defaults are filled in explicitly
        var defaults = t.Columns.Where(c => !c.Identity && c.DefaultSql is not null && !cols.Contains(c)).ToList();
        var plan = new DmlPlan { Target = t, IsInsert = true, InsertColumns = cols };
        var colList = string.Join(", ", cols.Concat(defaults).Select(c => Q(c.Name)));
        string body;
        switch (spec.InsertSource)
        {
            case ValuesInsertSource vs when vs.IsDefaultValues:
                body = defaults.Count == 0 ? "DEFAULT VALUES" : "VALUES (" + string.Join(", ", defaults.Select(DefaultOf)) + ")";
                if (defaults.Count == 0) colList = "";
                break;
            case ValuesInsertSource vs:
                {
                    var rows = new List<string>();
                    foreach (var rv in vs.RowValues)
                    {
                        if (rv.ColumnValues.Count != cols.Count)
                            throw new TsqlError(rv.ColumnValues.Count > cols.Count ? 110 : 109,
                                rv.ColumnValues.Count > cols.Count ? "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement."
                                : "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.", 15, 1, true);
                        var vals = rv.ColumnValues.Select((v, i) => v is DefaultLiteral ? DefaultOf(cols[i]) : Conv(Expr(v, sc), cols[i].Type).Sql).Concat(defaults.Select(DefaultOf));
                        rows.Add("(" + string.Join(", ", vals) + ")");
                    }
                    body = "VALUES " + string.Join(", ", rows);
                    break;
                }
            case SelectInsertSource ss:
                {
                    var q = QueryExpr(ss.Select, sc, top: false);
                    if (q.Cols.Count != cols.Count) throw new TsqlError(120, "The select list for the INSERT statement contains fewer items than the insert list. The number of SELECT values must match the number of INSERT columns.", 15, 1, true);
                    var items = q.Cols.Select((c, i) => Conv(new Ex("__i." + Q(q.SqlNames[i]), c.Type), cols[i].Type).Sql).Concat(defaults.Select(DefaultOf));
                    body = $"SELECT {string.Join(", ", items)} FROM ({q.Sql}) AS __i WHERE 1";
                    break;
                }
            case ExecuteInsertSource es:
                plan.ExecSource = es.Execute;
                return plan;
            default: throw NotSupported("INSERT source " + spec.InsertSource.GetType().Name);
        }
        var ret = Returning(spec.OutputClause ?? spec.OutputIntoClause?.ToOutput(), t, inserted: true, deleted: false, plan);
        plan.Sql = $"{with}INSERT INTO {t.SqliteName}{(colList.Length > 0 ? " (" + colList + ")" : "")} {body}{ret}";
        return plan;
    }

    public DmlPlan Update(UpdateStatement st)
    {
        var spec = st.UpdateSpecification;
        var sc = new Scope(null);
        var with = Ctes(st.WithCtesAndXmlNamespaces, sc);
        // UPDATE TOP is rejected in this stub, unlike SQL Server, which supports it.
        if (spec.TopRowFilter is not null) throw NotSupported("UPDATE TOP");
        var tname = TargetName(spec.Target);
        TableDef t; string alias; string? from = null; var wheres = new List<string>();
        if (spec.FromClause is not null)
        {
            from = From(spec.FromClause.TableReferences, sc);
            var src = sc.Sources.FirstOrDefault(s => s.Table is not null && MatchAlias(s, tname));
            if (src is not null)
            {
                t = src.Table!; alias = "__u";
                wheres.Add($"{Q(alias)}.rowid = {src.QAlias}.rowid");
            }
            else { t = TargetTable(spec.Target); alias = tname; AddTableSource(sc, t, alias, false); }
        }
        else { t = TargetTable(spec.Target); alias = tname; AddTableSource(sc, t, alias, false); }
        var sets = new List<string>();
        foreach (var sclause in spec.SetClauses)
        {
            // SET @variable = ... and SET @variable = column = ... in an UPDATE are rejected in
            // this stub, while SQL Server supports both forms.
            if (sclause is not AssignmentSetClause a || a.Column is null) throw NotSupported("SET @variable in UPDATE");
            if (a.Variable is not null) throw NotSupported("SET @variable = column = ... in UPDATE");
            var cname = a.Column.MultiPartIdentifier.Identifiers[^1].Value;
            var col = t.Column(cname) ?? throw new TsqlError(207, $"Invalid column name '{cname}'.", 16, 1, true);
            if (col.Identity) throw new TsqlError(8102, $"Cannot update identity column '{col.Name}'.");
            var v = a.NewValue is DefaultLiteral ? new Ex(DefaultOf(col), col.Type) : Expr(a.NewValue, sc);
            if (a.AssignmentKind != AssignmentKind.Equals) v = Compound(a.AssignmentKind, new Ex(Q(alias) + "." + Q(col.Name), col.Type), v);
            sets.Add($"{Q(col.Name)} = {Conv(v, col.Type).Sql}");
        }
        sets.AddRange(RowVersionSets(t));
        if (spec.WhereClause?.SearchCondition is not null) wheres.Add(Pred(spec.WhereClause.SearchCondition, sc));
        wheres.AddRange(sc.ExtraWhere);
        var plan = new DmlPlan { Target = t };
        var ret = Returning(spec.OutputClause ?? spec.OutputIntoClause?.ToOutput(), t, inserted: true, deleted: false, plan, forUpdate: true);
        plan.Sql = $"{with}UPDATE {t.SqliteName} AS {Q(alias)} SET {string.Join(", ", sets)}"
            + (from is null ? "" : " FROM " + from)
            + (wheres.Count == 0 ? "" : " WHERE " + string.Join(" AND ", wheres.Select(w => "(" + w + ")"))) + ret;
        return plan;
    }

    /// <summary>An updated row's rowversion columns take a new value.</summary>
    public static IEnumerable<string> RowVersionSets(TableDef t) =>
        t.Columns.Where(c => c.RowVersion).Select(c => $"{Q(c.Name)} = tsql_rowversion()");

    public DmlPlan Delete(DeleteStatement st)
    {
        var spec = st.DeleteSpecification;
        var sc = new Scope(null);
        var with = Ctes(st.WithCtesAndXmlNamespaces, sc);
        // DELETE TOP is rejected in this stub, unlike SQL Server, which supports it.
        if (spec.TopRowFilter is not null) throw NotSupported("DELETE TOP");
        var tname = TargetName(spec.Target);
        TableDef t; string sql;
        var plan = new DmlPlan();
        if (spec.FromClause is not null)
        {
            var from = From(spec.FromClause.TableReferences, sc);
            var src = sc.Sources.FirstOrDefault(s => s.Table is not null && MatchAlias(s, tname));
            var wheres = new List<string>();
            string rowid;
            if (src is not null) { t = src.Table!; rowid = src.QAlias + ".rowid"; }
            else
            {
                t = TargetTable(spec.Target);
                AddTableSource(sc, t, tname, false);
                from = $"{t.SqliteName} AS {Q(tname)}, " + from;
                rowid = Q(tname) + ".rowid";
            }
            if (spec.WhereClause?.SearchCondition is not null) wheres.Add(Pred(spec.WhereClause.SearchCondition, sc));
            wheres.AddRange(sc.ExtraWhere);
            sql = $"{with}DELETE FROM {t.SqliteName} WHERE rowid IN (SELECT {rowid} FROM {from}{(wheres.Count == 0 ? "" : " WHERE " + string.Join(" AND ", wheres))})";
        }
        else
        {
            t = TargetTable(spec.Target);
            AddTableSource(sc, t, tname, false);
            var where = spec.WhereClause?.SearchCondition is null ? "" : " WHERE " + Pred(spec.WhereClause.SearchCondition, sc);
            if (sc.ExtraWhere.Count > 0) where += (where.Length == 0 ? " WHERE " : " AND ") + string.Join(" AND ", sc.ExtraWhere);
            sql = $"{with}DELETE FROM {t.SqliteName} AS {Q(tname)}{where}";
        }
        plan.Target = t;
        plan.Sql = sql + Returning(spec.OutputClause ?? spec.OutputIntoClause?.ToOutput(), t, inserted: false, deleted: true, plan);
        return plan;
    }

    /// <summary>OUTPUT as a RETURNING clause over the modified row (inserted or deleted values).</summary>
    string Returning(OutputClause? oc, TableDef t, bool inserted, bool deleted, DmlPlan plan, bool forUpdate = false)
    {
        if (oc is null) return "";
        var sc = new Scope(null);
        var ins = new Source { Alias = "inserted", Unqualified = true, Table = t };
        var del = new Source { Alias = "deleted", Unqualified = true, Table = t };
        foreach (var c in t.Columns)
        {
            ins.Cols.Add(new SCol { Name = c.Name, Type = c.Type, Nullable = c.Nullable });
            del.Cols.Add(new SCol { Name = c.Name, Type = c.Type, Nullable = c.Nullable });
        }
        if (inserted) sc.Sources.Add(ins);
        if (deleted) sc.Sources.Add(del);
        if (forUpdate)
        {
            // deleted.* of an UPDATE is the old row: not available from RETURNING
            del.Cols.ForEach(c => c.Expr = "__nodeleted__");
            sc.Sources.Add(del);
        }
        var items = new List<string>(); var cols = new List<OutCol>();
        foreach (var el in oc.SelectColumns)
        {
            switch (el)
            {
                case SelectStarExpression star:
                    foreach (var (sql, c) in Star(star.Qualifier, sc)) { items.Add(sql); cols.Add(c); }
                    break;
                case SelectScalarExpression se:
                    {
                        var e = Expr(se.Expression, sc);
                        var name = se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression cr && cr.ColumnType == ColumnType.Regular ? cr.MultiPartIdentifier.Identifiers[^1].Value : "");
                        items.Add(e.Sql); cols.Add(new OutCol(name, e.Type));
                        break;
                    }
                default: throw NotSupported("OUTPUT element " + el.GetType().Name);
            }
        }
        // SQL Server's OUTPUT in an UPDATE can read deleted.* (the old row values), but this stub
        // rejects any OUTPUT item that refers to them.
        if (items.Any(i => i.Contains("__nodeleted__"))) throw NotSupported("OUTPUT DELETED columns in UPDATE");
        plan.Output = cols;
        if (oc is IntoOutputClause into)
        {
            plan.IntoTable = TargetTable(into.Into.IntoTable);
            plan.IntoColumns = into.Into.IntoTableColumns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList();
        }
        return " RETURNING " + string.Join(", ", items);
    }
}

/// <summary>OUTPUT ... INTO carried as an OutputClause with its INTO part.</summary>
public sealed class IntoOutputClause : OutputClause
{
    public OutputIntoClause Into { get; }
    public IntoOutputClause(OutputIntoClause into)
    {
        Into = into;
        foreach (var c in into.SelectColumns) SelectColumns.Add(c);
    }
}

static class OutputIntoExtensions
{
    public static OutputClause ToOutput(this OutputIntoClause oic) => new IntoOutputClause(oic);
}

// Stand-in for Microsoft SQL Server (development and tests only): translates T-SQL queries and
// expressions (ScriptDom AST) into SQLite SQL, inferring the SQL Server type of every expression.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

/// <summary>A translated scalar expression with its SQL Server type.</summary>
public readonly record struct Ex(string Sql, SqlType Type, bool IsNull = false);

public sealed record OutCol(string Name, SqlType Type, bool Nullable = true);

/// <summary>A column visible in a scope; Expr overrides how it is referenced.</summary>
public sealed class SCol
{
    public string Name = "";
    public SqlType Type;
    public bool Nullable = true;
    public string? Expr;
}

/// <summary>A row source in FROM (table, derived table, CTE, apply, pseudo table).</summary>
public sealed class Source
{
    public string Alias = "";
    public string? TableName;
    public List<SCol> Cols = new();
    public TableDef? Table;
    /// <summary>Reference columns without a qualifier (RETURNING of inserted/deleted).</summary>
    public bool Unqualified;
    public string QAlias => DbCatalog.Q(Alias);
}

public sealed class Scope
{
    public Scope? Parent;
    public List<Source> Sources = new();
    public Dictionary<string, List<OutCol>> Ctes = new(StringComparer.OrdinalIgnoreCase);
    public List<string> ExtraWhere = new();
    /// <summary>Select-list aliases usable in ORDER BY (name → SQLite alias, type).</summary>
    public List<(string Name, string Sql, SqlType Type)>? OrderAliases;
    public Scope(Scope? parent) { Parent = parent; }
    public List<OutCol>? FindCte(string name)
    {
        for (var s = this; s != null; s = s.Parent) if (s.Ctes.TryGetValue(name, out var c)) return c;
        return null;
    }
}

/// <summary>A translated query: SQL text, output columns and the SQLite aliases they carry.</summary>
public sealed class Query
{
    public string Sql = "";
    public List<OutCol> Cols = new();
    public List<string> SqlNames = new();
    /// <summary>SELECT @v = ... assignments (variable per column), when the query assigns.</summary>
    public List<(string Var, AssignmentKind Kind)>? Assign;
}

/// <summary>Parts of one SELECT, kept apart so an APPLY can be rebuilt as per-column subqueries.</summary>
sealed class SpecParts
{
    public List<string> Items = new();
    public List<OutCol> Cols = new();
    public string? From, Where, GroupBy, Having, OrderBy, Limit;
    public bool Distinct;
    public bool IsAggregate;
    public string Render(IEnumerable<int>? only = null, List<string>? names = null)
    {
        var sb = new StringBuilder("SELECT ");
        if (Distinct) sb.Append("DISTINCT ");
        var idx = (only ?? Enumerable.Range(0, Items.Count)).ToList();
        sb.Append(idx.Count == 0 ? "1" : string.Join(", ", idx.Select(i => Items[i] + (names is null ? "" : " AS " + DbCatalog.Q(names[i])))));
        if (From is not null) sb.Append(" FROM ").Append(From);
        if (Where is not null) sb.Append(" WHERE ").Append(Where);
        if (GroupBy is not null) sb.Append(" GROUP BY ").Append(GroupBy);
        if (Having is not null) sb.Append(" HAVING ").Append(Having);
        if (OrderBy is not null) sb.Append(" ORDER BY ").Append(OrderBy);
        if (Limit is not null) sb.Append(' ').Append(Limit);
        return sb.ToString();
    }
}

public sealed partial class Translator
{
    readonly EngineSession _s;
    readonly Frame _f;
    public readonly List<SqliteParameter> Params = new();
    int _pn;
    public Translator(EngineSession s, Frame f) { _s = s; _f = f; }

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static string Q(string id) => DbCatalog.Q(id);
    static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

    public string Param(object? storageValue)
    {
        var name = "@__p" + (_pn++);
        Params.Add(new SqliteParameter(name, storageValue ?? DBNull.Value));
        return name;
    }

    public static TsqlError NotSupported(string what) => new(50000, $"The SQL Server stand-in does not support {what}.", 16, 1, true);

    // ------------------------------------------------------------------ conversions

    /// <summary>Converts an expression to a type, emitting tsql_cast only where storage changes.</summary>
    public Ex Conv(Ex e, SqlType to, int? style = null)
    {
        if (e.IsNull) return new Ex("NULL", to, true);
        if (style is null && !Values.NeedsConversion(e.Type, to)) return e with { Type = to };
        var styleArg = style is null ? "" : ", " + style.Value.ToString(Inv);
        return new Ex($"tsql_cast({e.Sql}, '{Functions.TypeKey(e.Type)}', '{Functions.TypeKey(to)}'{styleArg})", to);
    }

    /// <summary>Converts only where the kinds of value differ (text vs date, text vs number...).</summary>
    public Ex Align(Ex e, SqlType to)
    {
        if (e.IsNull) return e with { Type = to };
        bool differ = (SqlTypes.IsString(e.Type) && !SqlTypes.IsString(to)) || (SqlTypes.IsTemporal(to) && !SqlTypes.IsTemporal(e.Type))
            || (to.Kind == SqlTypeKind.UniqueIdentifier && e.Type.Kind != to.Kind) || (SqlTypes.IsString(to) && !SqlTypes.IsString(e.Type) && e.Type.Kind != SqlTypeKind.UniqueIdentifier)
            || (to.Kind == SqlTypeKind.Time && e.Type.Kind != SqlTypeKind.Time) || (e.Type.Kind == SqlTypeKind.Time && to.Kind != SqlTypeKind.Time && SqlTypes.IsTemporal(to));
        return differ ? Conv(e, SqlTypes.IsString(to) ? SqlTypes.NVarCharMax : to) with { Type = to } : e;
    }

    // ------------------------------------------------------------------ statements with queries

    /// <summary>Translates a full SELECT statement (CTEs, set operations, ORDER BY).</summary>
    public Query Select(SelectStatement st, Scope? outer = null)
    {
        var sc = new Scope(outer);
        var with = Ctes(st.WithCtesAndXmlNamespaces, sc);
        var q = QueryExpr(st.QueryExpression, sc, top: true);
        q.Sql = with + q.Sql;
        return q;
    }

    public string Ctes(WithCtesAndXmlNamespaces? w, Scope sc)
    {
        if (w is null || w.CommonTableExpressions.Count == 0) return "";
        var parts = new List<string>();
        foreach (var cte in w.CommonTableExpressions)
        {
            var name = cte.ExpressionName.Value;
            // anchor first, so a recursive member can see the CTE's columns
            var anchor = cte.QueryExpression is BinaryQueryExpression b ? Leftmost(b) : cte.QueryExpression;
            var probe = new Translator(_s, _f).QueryExpr(anchor, new Scope(sc), top: false);
            var cols = probe.Cols.Select((c, i) => new OutCol(cte.Columns.Count > i ? cte.Columns[i].Value : c.Name, c.Type)).ToList();
            sc.Ctes[name] = cols;
            var q = QueryExpr(cte.QueryExpression, sc, top: false);
            cols = q.Cols.Select((c, i) => new OutCol(cols[i].Name, SqlTypes.Dominant(cols[i].Type, c.Type))).ToList();
            sc.Ctes[name] = cols;
            parts.Add($"{Q(name)}({string.Join(", ", cols.Select(c => Q(c.Name)))}) AS ({q.Sql})");
        }
        return "WITH RECURSIVE " + string.Join(", ", parts) + " ";
    }

    static QueryExpression Leftmost(BinaryQueryExpression b) => b.FirstQueryExpression is BinaryQueryExpression bb ? Leftmost(bb) : b.FirstQueryExpression;

    public Query QueryExpr(QueryExpression qe, Scope outer, bool top)
    {
        switch (qe)
        {
            case QuerySpecification qs:
                {
                    var parts = Spec(qs, outer, out var assign);
                    var names = UniqueNames(parts.Cols);
                    var q = new Query { Sql = parts.Render(null, names), Cols = parts.Cols, SqlNames = names, Assign = assign };
                    return qs.ForClause is JsonForClause jf ? ForJson(q, jf) : q;
                }
            case QueryParenthesisExpression qp:
                {
                    var inner = QueryExpr(qp.QueryExpression, outer, top);
                    if (qp.OrderByClause is null && qp.OffsetClause is null) return inner;
                    return WrapOrder(inner, qp.OrderByClause, qp.OffsetClause, outer);
                }
            case BinaryQueryExpression bq:
                {
                    var l = QueryExpr(bq.FirstQueryExpression, outer, false);
                    var r = QueryExpr(bq.SecondQueryExpression, outer, false);
                    if (l.Cols.Count != r.Cols.Count)
                        throw new TsqlError(205, "All queries combined using a UNION, INTERSECT or EXCEPT operator must have an equal number of expressions in their target lists.");
                    var op = bq.BinaryQueryExpressionType switch
                    {
                        BinaryQueryExpressionType.Union => bq.All ? "UNION ALL" : "UNION",
                        BinaryQueryExpressionType.Except => "EXCEPT",
                        _ => "INTERSECT"
                    };
                    var cols = l.Cols.Select((c, i) => new OutCol(c.Name, SqlTypes.Dominant(c.Type, r.Cols[i].Type))).ToList();
                    var q = new Query { Sql = Member(l) + " " + op + " " + Member(r), Cols = cols, SqlNames = l.SqlNames };
                    if (bq.OrderByClause is null && bq.OffsetClause is null) return q;
                    return WrapOrder(q, bq.OrderByClause, bq.OffsetClause, outer);
                }
            default: throw NotSupported(qe.GetType().Name);
        }
    }

    /// <summary>
    /// FOR JSON PATH: one nvarchar(max) value, the rows as an array of objects named by the columns,
    /// NULL members left out (bit as true/false), and NULL when there is no row.
    /// </summary>
    Query ForJson(Query q, JsonForClause jf)
    {
        // Only plain FOR JSON PATH is accepted here: AUTO, ROOT, INCLUDE_NULL_VALUES and
        // WITHOUT_ARRAY_WRAPPER are rejected, though SQL Server supports each of them.
        if (jf.Options.Any(o => o.OptionKind != JsonForClauseOptions.Path)) throw NotSupported("FOR JSON other than PATH");
        // Date and time columns are rejected in this stub, while SQL Server writes them into the
        // JSON as ISO 8601 strings.
        if (q.Cols.Any(c => SqlTypes.IsTemporal(c.Type))) throw NotSupported("FOR JSON of date and time columns");
        // Each column name becomes one flat key, so an alias such as 'a.b' gives the key "a.b",
        // while SQL Server's FOR JSON PATH nests b inside an object named a.
        var pairs = q.Cols.Select((c, i) =>
        {
            var v = "__j." + Q(q.SqlNames[i]);
            return Lit(c.Name) + ", " + (c.Type.Kind == SqlTypeKind.Bit ? $"json(CASE WHEN {v} IS NULL THEN NULL WHEN {v} THEN 'true' ELSE 'false' END)" : v);
        });
        var array = $"json_group_array(json(json_patch('{{}}', json_object({string.Join(", ", pairs)}))))";
        return new Query
        {
            Sql = $"SELECT CASE WHEN COUNT(*) > 0 THEN {array} END AS \"JSON\" FROM ({q.Sql}) AS __j",
            Cols = new() { new OutCol("JSON_F52E2B61-18A1-11d1-B105-00805F49916B", SqlTypes.NVarCharMax) },
            SqlNames = new() { "JSON" }
        };
    }

    static string Member(Query q) => q.Sql.Contains(" ORDER BY ") || q.Sql.Contains(" LIMIT ") || q.Sql.StartsWith("WITH") ? $"SELECT * FROM ({q.Sql})" : q.Sql;

    Query WrapOrder(Query q, OrderByClause? ob, OffsetClause? off, Scope outer)
    {
        var sc = new Scope(outer);
        var src = new Source { Alias = "__u" };
        for (int i = 0; i < q.Cols.Count; i++) src.Cols.Add(new SCol { Name = q.Cols[i].Name, Type = q.Cols[i].Type, Expr = "__u." + Q(q.SqlNames[i]) });
        sc.Sources.Add(src);
        var sb = new StringBuilder($"SELECT * FROM ({q.Sql}) AS __u");
        if (ob is not null) sb.Append(" ORDER BY ").Append(string.Join(", ", ob.OrderByElements.Select(o =>
        {
            if (o.Expression is IntegerLiteral il) return "__u." + Q(q.SqlNames[int.Parse(il.Value) - 1]) + Dir(o);
            return Expr(o.Expression, sc).Sql + Dir(o);
        })));
        if (off is not null) sb.Append(' ').Append(OffsetSql(off, sc));
        return new Query { Sql = sb.ToString(), Cols = q.Cols, SqlNames = q.SqlNames };
    }

    static string Dir(ExpressionWithSortOrder o) => o.SortOrder == SortOrder.Descending ? " DESC" : "";

    string OffsetSql(OffsetClause off, Scope sc)
    {
        var o = Expr(off.OffsetExpression, sc).Sql;
        var f = off.FetchExpression is null ? "-1" : Expr(off.FetchExpression, sc).Sql;
        return $"LIMIT {f} OFFSET {o}";
    }

    public static List<string> UniqueNames(List<OutCol> cols)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var names = new List<string>();
        for (int i = 0; i < cols.Count; i++)
        {
            var n = cols[i].Name;
            if (string.IsNullOrEmpty(n) || !seen.Add(n)) n = "__c" + i;
            names.Add(n);
        }
        return names;
    }

    SpecParts Spec(QuerySpecification qs, Scope outer, out List<(string, AssignmentKind)>? assign)
    {
        assign = null;
        var sc = new Scope(outer);
        var p = new SpecParts { Distinct = qs.UniqueRowFilter == UniqueRowFilter.Distinct };
        if (qs.FromClause is not null) p.From = From(qs.FromClause.TableReferences, sc);
        var wheres = new List<string>();
        if (qs.WhereClause?.SearchCondition is not null) wheres.Add(Pred(qs.WhereClause.SearchCondition, sc));
        foreach (var el in qs.SelectElements)
        {
            switch (el)
            {
                case SelectStarExpression star:
                    foreach (var (sql, c) in Star(star.Qualifier, sc)) { p.Items.Add(sql); p.Cols.Add(c); }
                    break;
                case SelectScalarExpression se:
                    {
                        var e = Expr(se.Expression, sc);
                        var name = se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression cr && cr.ColumnType == ColumnType.Regular ? cr.MultiPartIdentifier.Identifiers[^1].Value : "");
                        p.Items.Add(e.Sql); p.Cols.Add(new OutCol(name, e.Type));
                        break;
                    }
                case SelectSetVariable sv:
                    {
                        var v = _s.Var(_f, sv.Variable.Name);
                        var e = Expr(sv.Expression, sc);
                        if (sv.AssignmentKind != AssignmentKind.Equals) e = Compound(sv.AssignmentKind, VarEx(v), e);
                        assign ??= new();
                        assign.Add((sv.Variable.Name, AssignmentKind.Equals));
                        p.Items.Add(e.Sql); p.Cols.Add(new OutCol(sv.Variable.Name, e.Type));
                        break;
                    }
                default: throw NotSupported(el.GetType().Name);
            }
        }
        wheres.AddRange(sc.ExtraWhere);
        if (wheres.Count > 0) p.Where = string.Join(" AND ", wheres.Select(w => "(" + w + ")"));
        if (qs.GroupByClause is not null)
            p.GroupBy = string.Join(", ", qs.GroupByClause.GroupingSpecifications.Select(g => g is ExpressionGroupingSpecification eg ? Expr(eg.Expression, sc).Sql : throw NotSupported("GROUP BY " + g.GetType().Name)));
        if (qs.HavingClause is not null) p.Having = Pred(qs.HavingClause.SearchCondition, sc);
        var names = UniqueNames(p.Cols);
        // ORDER BY is taken in any SELECT in this stub, while SQL Server rejects it in a derived
        // table, subquery, view or CTE unless TOP, OFFSET or FOR XML is also given.
        if (qs.OrderByClause is not null)
        {
            sc.OrderAliases = p.Cols.Select((c, i) => (c.Name, Q(names[i]), c.Type)).ToList();
            p.OrderBy = string.Join(", ", qs.OrderByClause.OrderByElements.Select(o =>
                o.Expression is IntegerLiteral il ? il.Value + Dir(o) : Expr(o.Expression, sc, orderBy: true).Sql + Dir(o)));
            sc.OrderAliases = null;
        }
        // WITH TIES is not read, so only the first rows up to the count come back, while SQL
        // Server also returns the rows that tie with the last one on the ORDER BY values.
        if (qs.TopRowFilter is not null)
        {
            // TOP ... PERCENT is allowed only with exactly 100, which returns every row, while SQL
            // Server accepts any percentage from 0 to 100.
            if (qs.TopRowFilter.Percent) { if (!(qs.TopRowFilter.Expression is IntegerLiteral { Value: "100" } || Unparen(qs.TopRowFilter.Expression) is IntegerLiteral { Value: "100" })) throw NotSupported("TOP PERCENT"); }
            else p.Limit = "LIMIT " + Expr(qs.TopRowFilter.Expression, sc).Sql;
        }
        if (qs.OffsetClause is not null) p.Limit = OffsetSql(qs.OffsetClause, sc);
        p.IsAggregate = p.GroupBy is null && qs.SelectElements.OfType<SelectScalarExpression>().Any(se => IsAggregateCall(se.Expression));
        return p;
    }

    static ScalarExpression Unparen(ScalarExpression e) => e is ParenthesisExpression pe ? Unparen(pe.Expression) : e;

    static readonly HashSet<string> AggregateNames = new(StringComparer.OrdinalIgnoreCase) { "COUNT", "COUNT_BIG", "SUM", "AVG", "MIN", "MAX", "STRING_AGG", "STDEV", "VAR" };
    static bool IsAggregateCall(ScalarExpression e) => Unparen(e) switch
    {
        FunctionCall fc => AggregateNames.Contains(fc.FunctionName.Value) && fc.OverClause is null,
        CastCall cc => IsAggregateCall(cc.Parameter),
        ConvertCall cv => IsAggregateCall(cv.Parameter),
        _ => false
    };

    IEnumerable<(string, OutCol)> Star(MultiPartIdentifier? qualifier, Scope sc)
    {
        var q = qualifier?.Identifiers[^1].Value;
        var sources = q is null ? sc.Sources : sc.Sources.Where(s => MatchAlias(s, q)).ToList();
        if (q is not null && sources.Count == 0) throw new TsqlError(4104, $"The multi-part identifier \"{string.Join(".", qualifier!.Identifiers.Select(i => i.Value))}\" could not be bound.");
        foreach (var s in sources)
            foreach (var c in s.Cols)
                yield return (ColSql(s, c), new OutCol(c.Name, c.Type, c.Nullable));
    }

    static bool MatchAlias(Source s, string q) => s.Alias.Equals(q, StringComparison.OrdinalIgnoreCase) || (s.TableName is not null && s.TableName.Equals(q, StringComparison.OrdinalIgnoreCase));

    static string ColSql(Source s, SCol c) => c.Expr ?? (s.Unqualified ? Q(c.Name) : s.QAlias + "." + Q(c.Name));

    // ------------------------------------------------------------------ FROM

    string From(IList<TableReference> refs, Scope sc)
    {
        var parts = refs.Select(r => TableRef(r, sc)).Where(x => x.Length > 0).ToList();
        return parts.Count == 0 ? "(SELECT 1)" : string.Join(", ", parts);
    }

    public string TableRef(TableReference tr, Scope sc, bool nullable = false)
    {
        switch (tr)
        {
            case NamedTableReference nt:
                {
                    var name = nt.SchemaObject.BaseIdentifier.Value;
                    var alias = nt.Alias?.Value ?? name;
                    var cte = nt.SchemaObject.SchemaIdentifier is null ? sc.FindCte(name) : null;
                    if (cte is not null)
                    {
                        var src = new Source { Alias = alias, TableName = name };
                        src.Cols.AddRange(cte.Select(c => new SCol { Name = c.Name, Type = c.Type }));
                        sc.Sources.Add(src);
                        return $"{Q(name)} AS {Q(alias)}";
                    }
                    if (_s.FindView(nt.SchemaObject) is { } view)
                    {
                        // a view is its query, as a derived table under the reference's alias
                        var q = QueryExpr(view.SelectStatement.QueryExpression, new Scope(null), top: false);
                        var src = new Source { Alias = alias, TableName = name };
                        for (int i = 0; i < q.Cols.Count; i++)
                            src.Cols.Add(new SCol { Name = view.Columns.Count > i ? view.Columns[i].Value : q.Cols[i].Name, Type = q.Cols[i].Type, Expr = Q(alias) + "." + Q(q.SqlNames[i]) });
                        sc.Sources.Add(src);
                        return $"({q.Sql}) AS {Q(alias)}";
                    }
                    var t = _s.ResolveTable(nt.SchemaObject);
                    AddTableSource(sc, t, alias, nullable);
                    return $"{t.SqliteName} AS {Q(alias)}";
                }
            case VariableTableReference vt:
                {
                    var v = _s.Var(_f, vt.Variable.Name);
                    if (v.Table is null) throw new TsqlError(137, $"Must declare the table variable \"{vt.Variable.Name}\".");
                    var alias = vt.Alias?.Value ?? vt.Variable.Name;
                    AddTableSource(sc, v.Table, alias, nullable);
                    return $"{v.Table.SqliteName} AS {Q(alias)}";
                }
            case QueryDerivedTable qd:
                {
                    var q = QueryExpr(qd.QueryExpression, new Scope(sc.Parent), top: false);
                    var alias = qd.Alias?.Value ?? "__d";
                    var src = new Source { Alias = alias };
                    for (int i = 0; i < q.Cols.Count; i++)
                    {
                        var n = qd.Columns.Count > i ? qd.Columns[i].Value : q.Cols[i].Name;
                        src.Cols.Add(new SCol { Name = n, Type = q.Cols[i].Type, Expr = Q(alias) + "." + Q(q.SqlNames[i]) });
                    }
                    sc.Sources.Add(src);
                    return $"({q.Sql}) AS {Q(alias)}";
                }
            case InlineDerivedTable idt:
                {
                    var alias = idt.Alias?.Value ?? "__v";
                    var rows = idt.RowValues.Select(r => r.ColumnValues.Select(v => Expr(v, sc)).ToList()).ToList();
                    int n = rows[0].Count;
                    var types = Enumerable.Range(0, n).Select(i => rows.Select(r => r[i]).Where(e => !e.IsNull).Select(e => e.Type).DefaultIfEmpty(SqlTypes.Null).Aggregate(SqlTypes.Dominant)).ToList();
                    var src = new Source { Alias = alias };
                    for (int i = 0; i < n; i++) src.Cols.Add(new SCol { Name = idt.Columns.Count > i ? idt.Columns[i].Value : "column" + (i + 1), Type = types[i], Expr = Q(alias) + "." + Q("column" + (i + 1)) });
                    sc.Sources.Add(src);
                    var vals = string.Join(", ", rows.Select(r => "(" + string.Join(", ", r.Select((e, i) => Align(e, types[i]).Sql)) + ")"));
                    return $"(SELECT * FROM (VALUES {vals})) AS {Q(alias)}";
                }
            case QualifiedJoin qj:
                {
                    bool ln = nullable || qj.QualifiedJoinType is QualifiedJoinType.RightOuter or QualifiedJoinType.FullOuter;
                    bool rn = nullable || qj.QualifiedJoinType is QualifiedJoinType.LeftOuter or QualifiedJoinType.FullOuter;
                    var l = TableRef(qj.FirstTableReference, sc, ln);
                    var r = TableRef(qj.SecondTableReference, sc, rn);
                    var on = Pred(qj.SearchCondition, sc);
                    var kind = qj.QualifiedJoinType switch
                    {
                        QualifiedJoinType.Inner => "INNER JOIN", QualifiedJoinType.LeftOuter => "LEFT JOIN",
                        QualifiedJoinType.RightOuter => "RIGHT JOIN", _ => "FULL JOIN"
                    };
                    if (r.Length == 0) { sc.ExtraWhere.Add(on); return l; }
                    return $"{l} {kind} {(qj.SecondTableReference is QualifiedJoin ? "(" + r + ")" : r)} ON {on}";
                }
            case UnqualifiedJoin uj:
                {
                    var l = TableRef(uj.FirstTableReference, sc, nullable);
                    if (uj.UnqualifiedJoinType == UnqualifiedJoinType.CrossJoin)
                    {
                        var r0 = TableRef(uj.SecondTableReference, sc, nullable);
                        return r0.Length == 0 ? l : $"{l} CROSS JOIN {r0}";
                    }
                    bool outerApply = uj.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply;
                    var r = Apply(uj.SecondTableReference, sc, outerApply);
                    if (r.Length == 0) return l;
                    return outerApply ? $"{l} LEFT JOIN {r} ON 1" : $"{l} CROSS JOIN {r}";
                }
            case JoinParenthesisTableReference jp:
                return "(" + TableRef(jp.Join, sc, nullable) + ")";
            case OpenJsonTableReference oj:
                return OpenJson(oj, sc);
            case GlobalFunctionTableReference gf when gf.Name.Value.Equals("STRING_SPLIT", StringComparison.OrdinalIgnoreCase):
                {
                    var s = Expr(gf.Parameters[0], sc).Sql; var sep = Expr(gf.Parameters[1], sc).Sql;
                    var alias = gf.Alias?.Value ?? "value";
                    var src = new Source { Alias = alias };
                    src.Cols.Add(new SCol { Name = "value", Type = SqlTypes.NVarChar(4000), Expr = Q(alias) + ".value" });
                    sc.Sources.Add(src);
                    // Any separator string splits the text here, while SQL Server requires a
                    // single-character separator and raises an error for a longer one.
                    return $"json_each('[\"' || replace(replace(replace({s}, '\\', '\\\\'), '\"', '\\\"'), {sep}, '\",\"') || '\"]') AS {Q(alias)}";
                }
            // PIVOT, UNPIVOT, user table-valued functions and other table sources are rejected
            // here, though SQL Server supports them.
            default: throw NotSupported("table source " + tr.GetType().Name);
        }
    }

    static void AddTableSource(Scope sc, TableDef t, string alias, bool nullable)
    {
        var src = new Source { Alias = alias, TableName = t.Name, Table = t };
        src.Cols.AddRange(t.Columns.Select(c => new SCol { Name = c.Name, Type = c.Type, Nullable = nullable || c.Nullable }));
        sc.Sources.Add(src);
    }

    /// <summary>CROSS/OUTER APPLY: table functions join directly; a single-row subquery becomes per-column subqueries.</summary>
    string Apply(TableReference tr, Scope sc, bool outer)
    {
        if (tr is OpenJsonTableReference or GlobalFunctionTableReference) return TableRef(tr, sc, outer);
        // APPLY takes only OPENJSON, a global table function or a derived table of one SELECT, so
        // user table-valued functions and UNION subqueries, which SQL Server applies, are
        // rejected.
        if (tr is not QueryDerivedTable qd || qd.QueryExpression is not QuerySpecification qs)
            throw NotSupported("APPLY of " + tr.GetType().Name);
        var parts = Spec(qs, sc, out _);
        bool single = parts.IsAggregate || (qs.TopRowFilter is not null && Unparen(qs.TopRowFilter.Expression) is IntegerLiteral { Value: "1" });
        // Only a subquery that returns at most one row (an aggregate without GROUP BY, or TOP (1))
        // is applied, while SQL Server joins each outer row to every row the subquery returns.
        if (!single) throw NotSupported("APPLY of a subquery that can return several rows (only TOP (1) or aggregates)");
        var alias = qd.Alias?.Value ?? "__a";
        var src = new Source { Alias = alias };
        for (int i = 0; i < parts.Cols.Count; i++)
        {
            var n = qd.Columns.Count > i ? qd.Columns[i].Value : parts.Cols[i].Name;
            src.Cols.Add(new SCol { Name = n, Type = parts.Cols[i].Type, Expr = "(" + parts.Render(new[] { i }) + (parts.Limit is null && !parts.IsAggregate ? " LIMIT 1" : "") + ")" });
        }
        sc.Sources.Add(src);
        if (!outer && !parts.IsAggregate) sc.ExtraWhere.Add("EXISTS (" + parts.Render(Array.Empty<int>()) + ")");
        return "";
    }

    string OpenJson(OpenJsonTableReference oj, Scope sc)
    {
        var alias = oj.Alias?.Value ?? "openjson";
        var j = Q(alias);
        var json = Expr(oj.Variable, sc).Sql;
        var path = oj.RowPattern is null ? "" : ", " + Expr(oj.RowPattern, sc).Sql;
        // with a WITH clause an object (rather than an array) is one row
        if (oj.SchemaDeclarationItems.Count > 0)
        {
            var doc = path.Length == 0 ? json : $"json_extract({json}{path})";
            json = $"(CASE json_type({doc}) WHEN 'object' THEN json_array(json({doc})) ELSE {doc} END)";
            path = "";
        }
        var src = new Source { Alias = alias };
        if (oj.SchemaDeclarationItems.Count == 0)
        {
            src.Cols.Add(new SCol { Name = "key", Type = SqlTypes.NVarChar(4000), Expr = $"CAST({j}.key AS TEXT)" });
            src.Cols.Add(new SCol { Name = "value", Type = SqlTypes.NVarCharMax, Expr = $"(CASE {j}.type WHEN 'true' THEN 'true' WHEN 'false' THEN 'false' ELSE CAST({j}.value AS TEXT) END)" });
            src.Cols.Add(new SCol { Name = "type", Type = SqlTypes.Int, Expr = $"(CASE {j}.type WHEN 'null' THEN 0 WHEN 'text' THEN 1 WHEN 'integer' THEN 2 WHEN 'real' THEN 2 WHEN 'true' THEN 3 WHEN 'false' THEN 3 WHEN 'array' THEN 4 ELSE 5 END)" });
        }
        else
        {
            foreach (var item in oj.SchemaDeclarationItems)
            {
                var cd = item.ColumnDefinition;
                var t = SqlTypes.FromDataType(cd.DataType);
                var p = item.Mapping is StringLiteral sl ? sl.Value : "$." + cd.ColumnIdentifier.Value;
                p = p.Trim();
                if (p.StartsWith("lax ", StringComparison.OrdinalIgnoreCase)) p = p[4..].Trim();
                // The strict prefix is dropped, so a missing property gives NULL as in lax mode,
                // while SQL Server raises an error in strict mode when the path is not found.
                if (p.StartsWith("strict ", StringComparison.OrdinalIgnoreCase)) p = p[7..].Trim();
                var ex = $"(CASE WHEN json_valid({j}.value) THEN json_extract({j}.value, {Lit(p)}) WHEN {Lit(p)} = '$' THEN {j}.value END)";
                if (item.AsJson) ex = $"(CASE WHEN json_type({j}.value, {Lit(p)}) IN ('object','array') THEN json_extract({j}.value, {Lit(p)}) END)";
                src.Cols.Add(new SCol { Name = cd.ColumnIdentifier.Value, Type = t, Expr = item.AsJson ? ex : Conv(new Ex(ex, SqlTypes.NVarCharMax), t).Sql });
            }
        }
        sc.Sources.Add(src);
        return $"json_each({json}{path}) AS {j}";
    }
}

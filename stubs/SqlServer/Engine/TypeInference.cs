// Stand-in for Microsoft SQL Server (development and tests only): scalar expressions and
// predicates, translated to SQLite with the type SQL Server would give each expression.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

public sealed partial class Translator
{
    public Ex Expr(ScalarExpression e, Scope sc, bool orderBy = false)
    {
        switch (e)
        {
            case IntegerLiteral il:
                {
                    if (long.TryParse(il.Value, NumberStyles.None, Inv, out var l))
                        return l <= int.MaxValue ? new Ex(il.Value, SqlTypes.Int) : new Ex(il.Value, SqlTypes.Decimal(il.Value.Length, 0));
                    return new Ex(il.Value + ".0", SqlTypes.Decimal(il.Value.Length, 0));
                }
            case NumericLiteral nl:
                {
                    var v = nl.Value;
                    var dot = v.IndexOf('.');
                    int scale = dot < 0 ? 0 : v.Length - dot - 1;
                    int prec = Math.Max(v.Replace(".", "").TrimStart('0').Length, scale);
                    return new Ex(v.StartsWith('.') ? "0" + v : v.EndsWith('.') ? v + "0" : v, SqlTypes.Decimal(Math.Max(1, prec), scale));
                }
            case RealLiteral rl: return new Ex(double.Parse(rl.Value, Inv).ToString("R", Inv), SqlTypes.Float);
            case MoneyLiteral ml: return new Ex(ml.Value.TrimStart('$', '£', '€'), SqlTypes.Money);
            case StringLiteral sl:
                return new Ex(Lit(sl.Value), sl.IsNational ? SqlTypes.NVarChar(Math.Max(1, sl.Value.Length)) : SqlTypes.VarChar(Math.Max(1, sl.Value.Length)));
            case NullLiteral: return new Ex("NULL", SqlTypes.Null, true);
            case BinaryLiteral bl:
                {
                    var hex = bl.Value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? bl.Value[2..] : bl.Value;
                    if (hex.Length % 2 == 1) hex = "0" + hex;
                    return new Ex($"X'{hex}'", new SqlType(SqlTypeKind.VarBinary, Math.Max(1, hex.Length / 2)));
                }
            case DefaultLiteral: throw new TsqlError(102, "Incorrect syntax near the keyword 'DEFAULT'.");
            case VariableReference vr:
                {
                    var v = _s.Var(_f, vr.Name);
                    if (v.Table is not null) throw new TsqlError(137, $"Must declare the scalar variable \"{vr.Name}\".");
                    return VarEx(v);
                }
            case GlobalVariableExpression gv:
                {
                    var (val, t) = _s.GlobalVar(_f, gv.Name);
                    return new Ex(Param(val), t);
                }
            case ColumnReferenceExpression cr: return Column(cr, sc, orderBy);
            case ParenthesisExpression pe: { var x = Expr(pe.Expression, sc, orderBy); return x with { Sql = "(" + x.Sql + ")" }; }
            case UnaryExpression ue:
                {
                    var x = Expr(ue.Expression, sc);
                    return ue.UnaryExpressionType switch
                    {
                        UnaryExpressionType.Negative => new Ex("(-" + x.Sql + ")", x.Type.Kind is SqlTypeKind.Bit or SqlTypeKind.TinyInt or SqlTypeKind.SmallInt ? SqlTypes.Int : x.Type),
                        UnaryExpressionType.BitwiseNot => new Ex("(~" + x.Sql + ")", x.Type),
                        _ => x
                    };
                }
            case BinaryExpression be: return Binary(be, sc);
            case ScalarSubquery sq:
                {
                    var q = QueryExpr(sq.QueryExpression, new Scope(sc), top: false);
                    if (q.Cols.Count != 1) throw new TsqlError(116, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.");
                    return new Ex("(" + q.Sql + ")", q.Cols[0].Type);
                }
            case CastCall cc: return Conv(Expr(cc.Parameter, sc), SqlTypes.FromDataType(cc.DataType, true));
            case ConvertCall cv:
                {
                    var x = Expr(cv.Parameter, sc);
                    int? style = cv.Style is null ? null : int.Parse(Expr(cv.Style, sc).Sql, Inv);
                    return Conv(x, SqlTypes.FromDataType(cv.DataType, true), style);
                }
            case TryCastCall tc:
                {
                    var x = Expr(tc.Parameter, sc); var t = SqlTypes.FromDataType(tc.DataType, true);
                    return new Ex($"tsql_try_cast({x.Sql}, '{Functions.TypeKey(x.Type)}', '{Functions.TypeKey(t)}')", t);
                }
            case TryConvertCall tcv:
                {
                    var x = Expr(tcv.Parameter, sc); var t = SqlTypes.FromDataType(tcv.DataType, true);
                    var st = tcv.Style is null ? "" : ", " + Expr(tcv.Style, sc).Sql;
                    return new Ex($"tsql_try_cast({x.Sql}, '{Functions.TypeKey(x.Type)}', '{Functions.TypeKey(t)}'{st})", t);
                }
            case ParseCall pc: return Conv(Expr(pc.StringValue, sc), SqlTypes.FromDataType(pc.DataType, true));
            case TryParseCall tpc:
                {
                    var x = Expr(tpc.StringValue, sc); var t = SqlTypes.FromDataType(tpc.DataType, true);
                    return new Ex($"tsql_try_cast({x.Sql}, '{Functions.TypeKey(x.Type)}', '{Functions.TypeKey(t)}')", t);
                }
            case SearchedCaseExpression sce:
                {
                    var whens = sce.WhenClauses.Select(w => (Pred(w.WhenExpression, sc), Expr(w.ThenExpression, sc))).ToList();
                    var el = sce.ElseExpression is null ? (Ex?)null : Expr(sce.ElseExpression, sc);
                    return Case(whens, el);
                }
            case SimpleCaseExpression sce:
                {
                    var input = Expr(sce.InputExpression, sc);
                    var whens = sce.WhenClauses.Select(w => (Compare(input, Expr(w.WhenExpression, sc), "="), Expr(w.ThenExpression, sc))).ToList();
                    var el = sce.ElseExpression is null ? (Ex?)null : Expr(sce.ElseExpression, sc);
                    return Case(whens, el);
                }
            case IIfCall iif:
                return Case(new() { (Pred(iif.Predicate, sc), Expr(iif.ThenExpression, sc)) }, Expr(iif.ElseExpression, sc));
            case CoalesceExpression ce:
                {
                    var xs = ce.Expressions.Select(x => Expr(x, sc)).ToList();
                    var t = Dom(xs);
                    return new Ex("coalesce(" + string.Join(", ", xs.Select(x => Align(x, t).Sql)) + ")", t);
                }
            case NullIfExpression ni:
                {
                    var a = Expr(ni.FirstExpression, sc); var b = Align(Expr(ni.SecondExpression, sc), a.Type);
                    return new Ex($"nullif({a.Sql}, {b.Sql}{(SqlTypes.IsString(a.Type) ? " COLLATE TSQL" : "")})", a.Type);
                }
            case LeftFunctionCall lf:
                {
                    var s = Expr(lf.Parameters[0], sc); var n = Expr(lf.Parameters[1], sc);
                    return new Ex($"tsql_left({Str(s).Sql}, {n.Sql})", StrType(s.Type));
                }
            case RightFunctionCall rf:
                {
                    var s = Expr(rf.Parameters[0], sc); var n = Expr(rf.Parameters[1], sc);
                    return new Ex($"tsql_right({Str(s).Sql}, {n.Sql})", StrType(s.Type));
                }
            case ParameterlessCall pl:
                return pl.ParameterlessCallType switch
                {
                    ParameterlessCallType.CurrentTimestamp => new Ex("tsql_getdate()", SqlTypes.DateTime),
                    _ => new Ex("'dbo'", SqlTypes.NVarChar(128))
                };
            case FunctionCall fc: return Function(fc, sc);
            default: throw NotSupported("expression " + e.GetType().Name);
        }
    }

    public Ex VarEx(Variable v) => new(Param(v.Value), v.Type);

    /// <summary>String form of a non-string operand (as CAST(x AS nvarchar) would give).</summary>
    Ex Str(Ex e) => SqlTypes.IsString(e.Type) || e.IsNull ? e : Conv(e, SqlTypes.VarChar(4000));
    static SqlType StrType(SqlType t) => SqlTypes.IsString(t) ? t : SqlTypes.NVarChar(4000);

    static SqlType Dom(IEnumerable<Ex> xs)
    {
        var nonNull = xs.Where(x => !x.IsNull).Select(x => x.Type).ToList();
        return nonNull.Count == 0 ? SqlTypes.Int : nonNull.Aggregate(SqlTypes.Dominant);
    }

    Ex Case(List<(string cond, Ex val)> whens, Ex? el)
    {
        var all = whens.Select(w => w.val).ToList();
        if (el is not null) all.Add(el.Value);
        var t = Dom(all);
        var sb = new System.Text.StringBuilder("(CASE");
        foreach (var (c, v) in whens) sb.Append(" WHEN ").Append(c).Append(" THEN ").Append(Align(v, t).Sql);
        if (el is not null) sb.Append(" ELSE ").Append(Align(el.Value, t).Sql);
        sb.Append(" END)");
        return new Ex(sb.ToString(), t);
    }

    Ex Column(ColumnReferenceExpression cr, Scope sc, bool orderBy)
    {
        if (cr.ColumnType == ColumnType.Wildcard) return new Ex("*", SqlTypes.Int);
        if (cr.ColumnType == ColumnType.PseudoColumnAction)
        {
            return new Ex("@__action", SqlTypes.NVarChar(10));
        }
        if (cr.MultiPartIdentifier is null) throw NotSupported("column " + cr.ColumnType);
        var ids = cr.MultiPartIdentifier.Identifiers;
        var name = ids[^1].Value;
        string? qual = ids.Count >= 2 ? ids[^2].Value : null;
        if (qual is null && orderBy && sc.OrderAliases is not null)
        {
            var a = sc.OrderAliases.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (a.Name is not null) return new Ex(a.Sql, a.Type);
        }
        bool qualFound = false;
        for (var s = sc; s != null; s = s.Parent)
        {
            Source? hitSrc = null; SCol? hit = null; int count = 0;
            foreach (var src in s.Sources)
            {
                if (qual is not null && !MatchAlias(src, qual)) continue;
                if (qual is not null) qualFound = true;
                var c = src.Cols.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (c is null) continue;
                if (hit is null) { hit = c; hitSrc = src; }
                count++;
            }
            if (count > 1 && qual is null) throw new TsqlError(209, $"Ambiguous column name '{name}'.", 16, 1, true);
            if (hit is not null) return new Ex(ColSql(hitSrc!, hit), hit.Type);
            if (qualFound) break;
        }
        if (qual is not null && !qualFound)
            throw new TsqlError(4104, $"The multi-part identifier \"{string.Join(".", ids.Select(i => i.Value))}\" could not be bound.", 16, 1, true);
        throw new TsqlError(207, $"Invalid column name '{name}'.", 16, 1, true);
    }

    Ex Binary(BinaryExpression be, Scope sc)
    {
        var a = Expr(be.FirstExpression, sc);
        var b = Expr(be.SecondExpression, sc);
        var op = be.BinaryExpressionType;
        if (a.IsNull || b.IsNull)
        {
            var other = a.IsNull ? b : a;
            return new Ex("NULL", SqlTypes.Arithmetic(op, other.Type, other.Type), true);
        }
        var t = SqlTypes.Arithmetic(op, a.Type, b.Type);
        switch (op)
        {
            case BinaryExpressionType.Add when SqlTypes.IsString(a.Type) && SqlTypes.IsString(b.Type):
                return new Ex($"({a.Sql} || {b.Sql})", t);
            case BinaryExpressionType.Add or BinaryExpressionType.Subtract when SqlTypes.IsTemporal(a.Type) != SqlTypes.IsTemporal(b.Type):
                {
                    var (d, n) = SqlTypes.IsTemporal(a.Type) ? (a, b) : (b, a);
                    var days = op == BinaryExpressionType.Subtract ? $"(-({n.Sql}))" : n.Sql;
                    if (SqlTypes.IsInteger(n.Type)) return new Ex($"tsql_dateadd('day', {days}, {d.Sql})", t);
                    return new Ex($"tsql_cast(julianday({d.Sql}) - julianday('1900-01-01') + {days}, '{Functions.TypeKey(SqlTypes.Float)}', '{Functions.TypeKey(t)}')", t);
                }
            case BinaryExpressionType.Subtract when SqlTypes.IsTemporal(a.Type) && SqlTypes.IsTemporal(b.Type):
                return new Ex($"tsql_cast(julianday({a.Sql}) - julianday({b.Sql}), '{Functions.TypeKey(SqlTypes.Float)}', '{Functions.TypeKey(SqlTypes.DateTime)}')", SqlTypes.DateTime);
        }
        // a string operand meets a number: convert it to the number's type
        if (SqlTypes.IsString(a.Type) && !SqlTypes.IsString(b.Type)) a = Conv(a, t);
        if (SqlTypes.IsString(b.Type) && !SqlTypes.IsString(a.Type)) b = Conv(b, t);
        return op switch
        {
            BinaryExpressionType.Add => new Ex($"({a.Sql} + {b.Sql})", t),
            BinaryExpressionType.Subtract => new Ex($"({a.Sql} - {b.Sql})", t),
            BinaryExpressionType.Multiply => new Ex($"({a.Sql} * {b.Sql})", t),
            BinaryExpressionType.Divide => SqlTypes.IsInteger(t) ? new Ex($"tsql_idiv({a.Sql}, {b.Sql})", t) : new Ex($"tsql_div(CAST({a.Sql} AS REAL), {b.Sql})", t),
            BinaryExpressionType.Modulo => new Ex($"tsql_mod({a.Sql}, {b.Sql})", t),
            BinaryExpressionType.BitwiseAnd => new Ex($"({a.Sql} & {b.Sql})", t),
            BinaryExpressionType.BitwiseOr => new Ex($"({a.Sql} | {b.Sql})", t),
            BinaryExpressionType.BitwiseXor => new Ex($"(({a.Sql} | {b.Sql}) - ({a.Sql} & {b.Sql}))", t),
            _ => throw NotSupported("operator " + op)
        };
    }

    public Ex Compound(AssignmentKind k, Ex current, Ex value)
    {
        var op = k switch
        {
            AssignmentKind.AddEquals => BinaryExpressionType.Add, AssignmentKind.SubtractEquals => BinaryExpressionType.Subtract,
            AssignmentKind.MultiplyEquals => BinaryExpressionType.Multiply, AssignmentKind.DivideEquals => BinaryExpressionType.Divide,
            AssignmentKind.ModEquals => BinaryExpressionType.Modulo, AssignmentKind.BitwiseAndEquals => BinaryExpressionType.BitwiseAnd,
            AssignmentKind.BitwiseOrEquals => BinaryExpressionType.BitwiseOr, _ => BinaryExpressionType.BitwiseXor
        };
        var t = SqlTypes.Arithmetic(op, current.Type, value.Type);
        if (op == BinaryExpressionType.Add && SqlTypes.IsString(current.Type) && SqlTypes.IsString(value.Type)) return new Ex($"({current.Sql} || {value.Sql})", t);
        return op switch
        {
            BinaryExpressionType.Add => new Ex($"({current.Sql} + {value.Sql})", t),
            BinaryExpressionType.Subtract => new Ex($"({current.Sql} - {value.Sql})", t),
            BinaryExpressionType.Multiply => new Ex($"({current.Sql} * {value.Sql})", t),
            BinaryExpressionType.Divide => SqlTypes.IsInteger(t) ? new Ex($"tsql_idiv({current.Sql}, {value.Sql})", t) : new Ex($"tsql_div(CAST({current.Sql} AS REAL), {value.Sql})", t),
            BinaryExpressionType.Modulo => new Ex($"tsql_mod({current.Sql}, {value.Sql})", t),
            BinaryExpressionType.BitwiseAnd => new Ex($"({current.Sql} & {value.Sql})", t),
            BinaryExpressionType.BitwiseOr => new Ex($"({current.Sql} | {value.Sql})", t),
            _ => new Ex($"(({current.Sql} | {value.Sql}) - ({current.Sql} & {value.Sql}))", t)
        };
    }

    // ------------------------------------------------------------------ predicates

    public string Pred(BooleanExpression b, Scope sc)
    {
        switch (b)
        {
            case BooleanComparisonExpression bc:
                {
                    var op = bc.ComparisonType switch
                    {
                        BooleanComparisonType.Equals => "=", BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<",
                        BooleanComparisonType.GreaterThanOrEqualTo => ">=", BooleanComparisonType.LessThanOrEqualTo => "<=",
                        BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => "<>",
                        BooleanComparisonType.NotLessThan => ">=", BooleanComparisonType.NotGreaterThan => "<=",
                        BooleanComparisonType.IsDistinctFrom => "IS NOT", BooleanComparisonType.IsNotDistinctFrom => "IS",
                        _ => throw NotSupported("comparison " + bc.ComparisonType)
                    };
                    return Compare(Expr(bc.FirstExpression, sc), Expr(bc.SecondExpression, sc), op);
                }
            case BooleanBinaryExpression bb:
                return $"({Pred(bb.FirstExpression, sc)} {(bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? "AND" : "OR")} {Pred(bb.SecondExpression, sc)})";
            case BooleanNotExpression bn: return $"(NOT {Pred(bn.Expression, sc)})";
            case BooleanParenthesisExpression bp: return "(" + Pred(bp.Expression, sc) + ")";
            case BooleanIsNullExpression bi: return $"({Expr(bi.Expression, sc).Sql} IS {(bi.IsNot ? "NOT " : "")}NULL)";
            case ExistsPredicate ep: return $"EXISTS ({QueryExpr(ep.Subquery.QueryExpression, new Scope(sc), false).Sql})";
            case InPredicate ip:
                {
                    var a = Expr(ip.Expression, sc);
                    var not = ip.NotDefined ? "NOT " : "";
                    var left = SqlTypes.IsString(a.Type) ? $"({a.Sql}) COLLATE TSQL" : a.Sql;
                    if (ip.Subquery is not null)
                    {
                        var q = QueryExpr(ip.Subquery.QueryExpression, new Scope(sc), false);
                        if (SqlTypes.IsTemporal(a.Type) != SqlTypes.IsTemporal(q.Cols[0].Type))
                            return $"({Align(a, q.Cols[0].Type).Sql} {not}IN ({q.Sql}))";
                        return $"({left} {not}IN ({q.Sql}))";
                    }
                    var vals = ip.Values.Select(v => Expr(v, sc)).ToList();
                    var t = SqlTypes.IsString(a.Type) ? vals.Select(v => v.Type).FirstOrDefault(x => !SqlTypes.IsString(x), a.Type) : a.Type;
                    if (!SqlTypes.IsString(t) && SqlTypes.IsString(a.Type)) { a = Align(a, t); left = a.Sql; }
                    return $"({left} {not}IN ({string.Join(", ", vals.Select(v => Align(v, t).Sql))}))";
                }
            case LikePredicate lp:
                {
                    var a = Str(Expr(lp.FirstExpression, sc)); var p = Str(Expr(lp.SecondExpression, sc));
                    var not = lp.NotDefined ? "NOT " : "";
                    Ex? esc = lp.EscapeExpression is null ? null : Expr(lp.EscapeExpression, sc);
                    if (lp.SecondExpression is StringLiteral sl && !sl.Value.Contains('['))
                        return $"({a.Sql} {not}LIKE {p.Sql}{(esc is null ? "" : " ESCAPE " + esc.Value.Sql)})";
                    return $"({not}tsql_like({a.Sql}, {p.Sql}{(esc is null ? "" : ", " + esc.Value.Sql)}))";
                }
            case BooleanTernaryExpression bt:
                {
                    var a = Expr(bt.FirstExpression, sc); var lo = Expr(bt.SecondExpression, sc); var hi = Expr(bt.ThirdExpression, sc);
                    var s = $"({Compare(a, lo, ">=")} AND {Compare(a, hi, "<=")})";
                    return bt.TernaryExpressionType == BooleanTernaryExpressionType.Between ? s : $"(NOT {s})";
                }
            case SubqueryComparisonPredicate scp:
                {
                    var a = Expr(scp.Expression, sc);
                    var q = QueryExpr(scp.Subquery.QueryExpression, new Scope(sc), false);
                    var op = scp.ComparisonType switch
                    {
                        BooleanComparisonType.Equals => "=", BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<",
                        BooleanComparisonType.GreaterThanOrEqualTo => ">=", BooleanComparisonType.LessThanOrEqualTo => "<=", _ => "<>"
                    };
                    var col = new Ex("__s." + Q(q.SqlNames[0]), q.Cols[0].Type);
                    var cmp = Compare(a, col, op);
                    return scp.SubqueryComparisonPredicateType == SubqueryComparisonPredicateType.All
                        ? $"(NOT EXISTS (SELECT 1 FROM ({q.Sql}) AS __s WHERE NOT {cmp}))"
                        : $"(EXISTS (SELECT 1 FROM ({q.Sql}) AS __s WHERE {cmp}))";
                }
            default: throw NotSupported("predicate " + b.GetType().Name);
        }
    }

    /// <summary>A comparison with SQL Server's implicit conversions and case-insensitive text.</summary>
    public string Compare(Ex a, Ex b, string op)
    {
        if (SqlTypes.IsString(a.Type) && SqlTypes.IsString(b.Type))
            return $"({a.Sql} {op} ({b.Sql}) COLLATE TSQL)";
        if (SqlTypes.Precedence(a.Type) >= SqlTypes.Precedence(b.Type)) b = Align(b, a.Type); else a = Align(a, b.Type);
        if (a.Type.Kind == SqlTypeKind.UniqueIdentifier || b.Type.Kind == SqlTypeKind.UniqueIdentifier)
            return $"({a.Sql} {op} ({b.Sql}) COLLATE TSQL)";
        return $"({a.Sql} {op} {b.Sql})";
    }

    // ------------------------------------------------------------------ functions

    static string PartName(ScalarExpression e) => e switch
    {
        ColumnReferenceExpression c => c.MultiPartIdentifier.Identifiers[^1].Value,
        StringLiteral s => s.Value,
        IdentifierLiteral il => il.Value,
        _ => throw NotSupported("date part " + e.GetType().Name)
    };

    Ex Function(FunctionCall fc, Scope sc)
    {
        var name = fc.FunctionName.Value.ToUpperInvariant();
        // A call target is accepted only when its last part is dbo, and names missing from the
        // switch below then end in error 195. SQL Server instead runs user-defined functions in
        // dbo and in other schemas.
        if (fc.CallTarget is not null && !(fc.CallTarget is MultiPartIdentifierCallTarget mp && mp.MultiPartIdentifier.Identifiers[^1].Value.Equals("dbo", StringComparison.OrdinalIgnoreCase)))
            throw NotSupported("function call target");
        var args = fc.Parameters;
        Ex A(int i) => Expr(args[i], sc);
        string Over(Ex call)
        {
            if (fc.OverClause is null) return call.Sql;
            var parts = new List<string>();
            if (fc.OverClause.Partitions.Count > 0) parts.Add("PARTITION BY " + string.Join(", ", fc.OverClause.Partitions.Select(p => Expr(p, sc).Sql)));
            if (fc.OverClause.OrderByClause is not null) parts.Add("ORDER BY " + string.Join(", ", fc.OverClause.OrderByClause.OrderByElements.Select(o => Expr(o.Expression, sc).Sql + Dir(o))));
            if (fc.OverClause.WindowFrameClause is WindowFrameClause wf) parts.Add(WindowFrame(wf, sc));
            return $"{call.Sql} OVER ({string.Join(" ", parts)})";
        }
        Ex W(string sql, SqlType t) => new(Over(new Ex(sql, t)), t);
        string Distinct() => fc.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "";

        switch (name)
        {
            // aggregates and window functions
            case "COUNT": case "COUNT_BIG":
                {
                    var t = name == "COUNT" ? SqlTypes.Int : SqlTypes.BigInt;
                    var arg = args[0] is ColumnReferenceExpression { ColumnType: ColumnType.Wildcard } ? "*" : Distinct() + A(0).Sql;
                    return W($"count({arg})", t);
                }
            case "SUM":
                {
                    var x = A(0);
                    var t = x.Type.Kind switch
                    {
                        SqlTypeKind.TinyInt or SqlTypeKind.SmallInt or SqlTypeKind.Int or SqlTypeKind.Bit => SqlTypes.Int,
                        SqlTypeKind.BigInt => SqlTypes.BigInt, SqlTypeKind.Decimal => SqlTypes.Decimal(38, x.Type.Scale),
                        SqlTypeKind.Money or SqlTypeKind.SmallMoney => SqlTypes.Money, _ => SqlTypes.Float
                    };
                    return W($"sum({Distinct()}{x.Sql})", t);
                }
            case "AVG":
                {
                    var x = A(0);
                    if (SqlTypes.IsInteger(x.Type))
                    {
                        var t0 = x.Type.Kind == SqlTypeKind.BigInt ? SqlTypes.BigInt : SqlTypes.Int;
                        return new Ex($"CAST({Over(new Ex($"avg({Distinct()}{x.Sql})", t0))} AS INTEGER)", t0);
                    }
                    var t = x.Type.Kind == SqlTypeKind.Decimal ? SqlTypes.Decimal(38, Math.Max(6, (int)x.Type.Scale)) : SqlTypes.IsExactDecimal(x.Type) ? SqlTypes.Money : SqlTypes.Float;
                    return W($"avg({Distinct()}{x.Sql})", t);
                }
            case "MIN": case "MAX":
                {
                    var x = A(0);
                    return W($"{name.ToLowerInvariant()}({x.Sql})", x.Type);
                }
            case "STRING_AGG":
                {
                    var x = Str(A(0)); var sep = A(1);
                    var order = fc.WithinGroupClause?.OrderByClause is { } ob ? " ORDER BY " + string.Join(", ", ob.OrderByElements.Select(o => Expr(o.Expression, sc).Sql + Dir(o))) : "";
                    var t = x.Type.Length == -1 ? x.Type : SqlTypes.IsUnicode(x.Type) ? SqlTypes.NVarChar(4000) : SqlTypes.VarChar(8000);
                    return W($"group_concat({x.Sql}, {sep.Sql}{order})", t);
                }
            case "ROW_NUMBER": return W("row_number()", SqlTypes.BigInt);
            case "RANK": return W("rank()", SqlTypes.BigInt);
            case "DENSE_RANK": return W("dense_rank()", SqlTypes.BigInt);
            case "NTILE": return W($"ntile({A(0).Sql})", SqlTypes.BigInt);
            case "LAG": case "LEAD":
                {
                    var x = A(0);
                    var rest = args.Skip(1).Select(a => Expr(a, sc)).ToList();
                    if (rest.Count == 2) rest[1] = Align(rest[1], x.Type);
                    return W($"{name.ToLowerInvariant()}({string.Join(", ", new[] { x.Sql }.Concat(rest.Select(r => r.Sql)))})", x.Type);
                }
            case "FIRST_VALUE": case "LAST_VALUE": { var x = A(0); return W($"{name.ToLowerInvariant()}({x.Sql})", x.Type); }

            // null handling
            case "ISNULL":
                {
                    var a = A(0); var b = A(1);
                    var t = a.IsNull ? b.Type : a.Type;
                    return new Ex($"ifnull({a.Sql}, {Align(b, t).Sql})", t);
                }

            // dates
            case "GETDATE": return new Ex("tsql_getdate()", SqlTypes.DateTime);
            case "GETUTCDATE": return new Ex("tsql_getutcdate()", SqlTypes.DateTime);
            case "SYSDATETIME": return new Ex("tsql_sysdatetime()", SqlTypes.DateTime2);
            case "SYSUTCDATETIME": return new Ex("tsql_sysutcdatetime()", SqlTypes.DateTime2);
            case "SYSDATETIMEOFFSET": return new Ex("tsql_sysdatetimeoffset()", new SqlType(SqlTypeKind.DateTimeOffset, 0, 0, 7));
            case "DATEADD":
                {
                    var part = Functions.NormPart(PartName(args[0])); var n = A(1); var d = A(2);
                    var t = SqlTypes.IsTemporal(d.Type) ? d.Type : SqlTypes.DateTime;
                    if (SqlTypes.IsString(d.Type)) d = Conv(d, SqlTypes.DateTime2);
                    return new Ex($"tsql_dateadd('{part}', {n.Sql}, {d.Sql})", t);
                }
            case "DATEDIFF": case "DATEDIFF_BIG":
                {
                    var part = Functions.NormPart(PartName(args[0])); var a = DateArg(A(1)); var b = DateArg(A(2));
                    return new Ex($"tsql_datediff('{part}', {a.Sql}, {b.Sql})", name == "DATEDIFF" ? SqlTypes.Int : SqlTypes.BigInt);
                }
            case "DATEPART": return new Ex($"tsql_datepart('{Functions.NormPart(PartName(args[0]))}', {DateArg(A(1)).Sql})", SqlTypes.Int);
            case "DATENAME": return new Ex($"tsql_datename('{Functions.NormPart(PartName(args[0]))}', {DateArg(A(1)).Sql})", SqlTypes.NVarChar(30));
            case "YEAR": case "MONTH": case "DAY": return new Ex($"tsql_datepart('{name.ToLowerInvariant()}', {DateArg(A(0)).Sql})", SqlTypes.Int);
            case "EOMONTH": return new Ex($"tsql_eomonth({DateArg(A(0)).Sql}{(args.Count > 1 ? ", " + A(1).Sql : "")})", SqlTypes.Date);
            case "DATEFROMPARTS": return new Ex($"tsql_datefromparts({A(0).Sql}, {A(1).Sql}, {A(2).Sql})", SqlTypes.Date);
            case "ISDATE": return new Ex($"tsql_isdate({A(0).Sql})", SqlTypes.Int);

            // strings
            case "LEN": { var x = Str(A(0)); return new Ex($"tsql_len({x.Sql})", x.Type.Length == -1 ? SqlTypes.BigInt : SqlTypes.Int); }
            case "DATALENGTH": { var x = A(0); return new Ex($"tsql_datalength({x.Sql}, {(SqlTypes.IsUnicode(x.Type) ? 1 : 0)})", x.Type.Length == -1 ? SqlTypes.BigInt : SqlTypes.Int); }
            case "LTRIM": case "RTRIM": case "TRIM":
                {
                    var x = Str(A(0));
                    var chars = args.Count > 1 ? ", " + A(1).Sql : "";
                    return new Ex($"tsql_{name.ToLowerInvariant()}({x.Sql}{chars})", x.Type);
                }
            case "UPPER": case "LOWER": { var x = Str(A(0)); return new Ex($"{name.ToLowerInvariant()}({x.Sql})", x.Type); }
            case "SUBSTRING": { var x = Str(A(0)); return new Ex($"tsql_substring({x.Sql}, {A(1).Sql}, {A(2).Sql})", x.Type); }
            case "CHARINDEX":
                {
                    var x = Str(A(1));
                    return new Ex($"tsql_charindex({Str(A(0)).Sql}, {x.Sql}{(args.Count > 2 ? ", " + A(2).Sql : "")})", x.Type.Length == -1 ? SqlTypes.BigInt : SqlTypes.Int);
                }
            case "PATINDEX": return new Ex($"tsql_patindex({Str(A(0)).Sql}, {Str(A(1)).Sql})", SqlTypes.Int);
            case "REPLACE":
                {
                    var xs = new[] { Str(A(0)), Str(A(1)), Str(A(2)) };
                    bool uni = xs.Any(x => SqlTypes.IsUnicode(x.Type)); bool max = xs.Any(x => x.Type.Length == -1);
                    return new Ex($"tsql_replace({xs[0].Sql}, {xs[1].Sql}, {xs[2].Sql})", new SqlType(uni ? SqlTypeKind.NVarChar : SqlTypeKind.VarChar, max ? -1 : uni ? 4000 : 8000));
                }
            case "REPLICATE": { var x = Str(A(0)); return new Ex($"tsql_replicate({x.Sql}, {A(1).Sql})", x.Type with { Length = x.Type.Length == -1 ? -1 : SqlTypes.IsUnicode(x.Type) ? 4000 : 8000 }); }
            case "SPACE": return new Ex($"tsql_space({A(0).Sql})", SqlTypes.VarChar(8000));
            case "REVERSE": { var x = Str(A(0)); return new Ex($"tsql_reverse({x.Sql})", x.Type); }
            case "STUFF": { var x = Str(A(0)); return new Ex($"tsql_stuff({x.Sql}, {A(1).Sql}, {A(2).Sql}, {Str(A(3)).Sql})", x.Type with { Length = x.Type.Length == -1 ? -1 : SqlTypes.IsUnicode(x.Type) ? 4000 : 8000 }); }
            case "CONCAT":
                {
                    var xs = args.Select(a => Str(Expr(a, sc))).ToList();
                    bool uni = xs.Any(x => SqlTypes.IsUnicode(x.Type)); bool max = xs.Any(x => x.Type.Length == -1);
                    int len = xs.Sum(x => Math.Max(1, x.Type.Length));
                    var t = new SqlType(uni ? SqlTypeKind.NVarChar : SqlTypeKind.VarChar, max || len > (uni ? 4000 : 8000) ? -1 : len);
                    return new Ex($"tsql_concat({string.Join(", ", xs.Select(x => x.Sql))})", t);
                }
            case "CONCAT_WS":
                {
                    var xs = args.Select(a => Str(Expr(a, sc))).ToList();
                    bool uni = xs.Any(x => SqlTypes.IsUnicode(x.Type));
                    return new Ex($"tsql_concat_ws({string.Join(", ", xs.Select(x => x.Sql))})", uni ? SqlTypes.NVarChar(4000) : SqlTypes.VarChar(8000));
                }
            case "FORMAT":
                {
                    var x = A(0);
                    return new Ex($"tsql_format({x.Sql}, {A(1).Sql}, '{Functions.TypeKey(x.Type)}'{(args.Count > 2 ? ", " + A(2).Sql : "")})", SqlTypes.NVarChar(4000));
                }
            case "STR": return new Ex($"tsql_str({string.Join(", ", args.Select(a => Expr(a, sc).Sql))})", SqlTypes.VarChar(10));
            case "QUOTENAME":
                {
                    var x = Str(A(0));
                    var q = args.Count > 1 ? ((args[1] as StringLiteral)?.Value ?? "[") : "[";
                    var (o, c) = q switch { "\"" => ("\"", "\""), "'" => ("'", "'"), "`" => ("`", "`"), _ => ("[", "]") };
                    return new Ex($"({Lit(o)} || replace({x.Sql}, {Lit(c)}, {Lit(c + c)}) || {Lit(c)})", SqlTypes.NVarChar(258));
                }
            case "UNICODE": case "ASCII": return new Ex($"unicode({A(0).Sql})", SqlTypes.Int);
            case "CHAR": return new Ex($"char({A(0).Sql})", SqlTypes.VarChar(1));
            case "NCHAR": return new Ex($"char({A(0).Sql})", SqlTypes.NVarChar(1));
            // NEWSEQUENTIALID gives the same result as NEWID here, with no ordering between
            // values. SQL Server's NEWSEQUENTIALID produces increasing GUIDs and is allowed only
            // in a DEFAULT constraint.
            case "NEWID": case "NEWSEQUENTIALID": return new Ex("tsql_newid()", SqlTypes.Guid);
            case "CHOOSE":
                {
                    var idx = A(0);
                    var opts = args.Skip(1).Select(a => Expr(a, sc)).ToList();
                    return Case(opts.Select((o, i) => ($"({idx.Sql} = {i + 1})", o)).ToList(), null);
                }
            case "GREATEST": case "LEAST":
                {
                    var xs = args.Select(a => Expr(a, sc)).ToList(); var t = Dom(xs);
                    return new Ex($"{(name == "GREATEST" ? "max" : "min")}({string.Join(", ", xs.Select(x => Align(x, t).Sql))})", t);
                }

            // numbers
            case "ABS": { var x = A(0); return new Ex($"abs({x.Sql})", x.Type); }
            case "SIGN": { var x = A(0); return new Ex($"sign({x.Sql})", x.Type); }
            case "ROUND":
                {
                    var x = A(0);
                    var t = x.Type.Kind == SqlTypeKind.Decimal ? SqlTypes.Decimal(Math.Min(38, x.Type.Precision + 1), x.Type.Scale) : x.Type;
                    if (SqlTypes.IsString(x.Type)) { x = Conv(x, SqlTypes.Float); t = SqlTypes.Float; }
                    return new Ex($"tsql_round({x.Sql}, {A(1).Sql}{(args.Count > 2 ? ", " + A(2).Sql : "")})", t);
                }
            case "CEILING": case "FLOOR":
                {
                    var x = A(0);
                    var t = x.Type.Kind == SqlTypeKind.Decimal ? SqlTypes.Decimal(x.Type.Precision, 0) : x.Type;
                    return new Ex($"tsql_{name.ToLowerInvariant()}({x.Sql})", t);
                }
            case "POWER": { var x = A(0); var t = SqlTypes.IsInteger(x.Type) ? (x.Type.Kind == SqlTypeKind.BigInt ? SqlTypes.BigInt : SqlTypes.Int) : x.Type.Kind == SqlTypeKind.Decimal ? SqlTypes.Decimal(38, x.Type.Scale) : SqlTypes.Float; return new Ex($"tsql_power({x.Sql}, {A(1).Sql})", t); }
            case "SQRT": return new Ex($"tsql_sqrt({A(0).Sql})", SqlTypes.Float);
            case "EXP": case "LOG": case "LOG10": case "SIN": case "COS": case "TAN":
                return new Ex($"{(name == "LOG" ? "ln" : name.ToLowerInvariant())}({A(0).Sql})", SqlTypes.Float);
            case "PI": return new Ex("pi()", SqlTypes.Float);
            // RAND ignores any seed argument and always draws from random(). In SQL Server,
            // RAND(seed) starts a repeatable sequence, so the same seed gives the same value.
            case "RAND": return new Ex("((random() / 18446744073709551616.0) + 0.5)", SqlTypes.Float);
            case "ISNUMERIC": return new Ex($"tsql_isnumeric({A(0).Sql})", SqlTypes.Int);

            // identity, session, metadata
            case "SCOPE_IDENTITY": return new Ex(Param(_f.ScopeIdentity), SqlTypes.Decimal(38, 0));
            case "IDENT_CURRENT":
                {
                    // IDENT_CURRENT accepts only a string literal as its table name and throws on
                    // any other expression. SQL Server accepts any expression that evaluates to a
                    // table name.
                    var t = _s.ResolveTableByName(((args[0] as StringLiteral)?.Value) ?? throw NotSupported("IDENT_CURRENT of an expression"));
                    return new Ex($"(SELECT seq FROM sqlite_sequence WHERE name = {Lit(t.Name)})", SqlTypes.Decimal(38, 0));
                }
            case "OBJECT_ID": return new Ex($"tsql_object_id({Str(A(0)).Sql}{(args.Count > 1 ? ", " + A(1).Sql : "")})", SqlTypes.Int);
            case "TYPE_ID": return new Ex($"tsql_type_id({Str(A(0)).Sql})", SqlTypes.Int);
            case "OBJECT_NAME": return new Ex($"tsql_object_name({A(0).Sql})", SqlTypes.NVarChar(128));
            case "DB_ID": return new Ex($"tsql_db_id({(args.Count > 0 ? A(0).Sql : "NULL")})", new SqlType(SqlTypeKind.SmallInt));
            // DB_NAME ignores its argument and always gives the current database name. SQL
            // Server's DB_NAME(id) returns the name of the database with that id.
            case "DB_NAME": return new Ex(Param(_s.Database), SqlTypes.NVarChar(128));
            // SCHEMA_NAME ignores its argument and always gives 'dbo'. SQL Server returns the name
            // of the schema whose id is passed, or the caller's default schema when no id is
            // given.
            case "SCHEMA_NAME": return new Ex("'dbo'", SqlTypes.NVarChar(128));
            // SCHEMA_ID ignores its argument and always gives 1. SQL Server returns the id of the
            // named schema, and 1 only for dbo.
            case "SCHEMA_ID": return new Ex("1", SqlTypes.Int);
            // These four functions give the fixed login 'sa' here. SQL Server reports the actual
            // login or user of the session.
            case "SUSER_SNAME": case "SUSER_NAME": case "USER_NAME": case "ORIGINAL_LOGIN": return new Ex("'sa'", SqlTypes.NVarChar(128));
            // HOST_NAME is fixed to 'localhost' here. SQL Server returns the workstation name that
            // the client supplied when it connected.
            case "HOST_NAME": return new Ex("'localhost'", SqlTypes.NVarChar(128));
            // APP_NAME always gives an empty string here. SQL Server returns the application name
            // set by the client connection.
            case "APP_NAME": return new Ex("''", SqlTypes.NVarChar(128));
            // XACT_STATE gives only 1 or 0, based on the open transaction count. SQL Server also
            // returns -1 when the transaction can no longer be committed.
            case "XACT_STATE": return new Ex(Param((long)(_s.TransactionCount > 0 ? 1 : 0)), new SqlType(SqlTypeKind.SmallInt));
            case "ERROR_NUMBER": case "ERROR_MESSAGE": case "ERROR_SEVERITY": case "ERROR_STATE": case "ERROR_LINE": case "ERROR_PROCEDURE":
                {
                    var err = _f.CurrentError();
                    return name switch
                    {
                        "ERROR_NUMBER" => new Ex(Param(err is null ? null : (long)err.Number), SqlTypes.Int),
                        "ERROR_MESSAGE" => new Ex(Param(err?.Message), SqlTypes.NVarChar(4000)),
                        "ERROR_SEVERITY" => new Ex(Param(err is null ? null : (long)err.Class), SqlTypes.Int),
                        "ERROR_STATE" => new Ex(Param(err is null ? null : (long)err.State), SqlTypes.Int),
                        "ERROR_LINE" => new Ex(Param(err is null ? null : (long)err.Line), SqlTypes.Int),
                        _ => new Ex(Param(err is null ? null : err.Procedure.Length == 0 ? null : err.Procedure), SqlTypes.NVarChar(128))
                    };
                }
            // COLUMNPROPERTY and OBJECTPROPERTY always give NULL here, whatever their arguments.
            // SQL Server returns the requested property value.
            case "COLUMNPROPERTY": case "OBJECTPROPERTY": return new Ex("NULL", SqlTypes.Int, true);
            default:
                throw new TsqlError(195, $"'{fc.FunctionName.Value}' is not a recognized built-in function name.", 15, 1, true);
        }
    }

    Ex DateArg(Ex x) => SqlTypes.IsString(x.Type) ? Conv(x, SqlTypes.DateTime2) : x;

    string WindowFrame(WindowFrameClause wf, Scope sc)
    {
        string Bound(WindowDelimiter d) => d.WindowDelimiterType switch
        {
            WindowDelimiterType.UnboundedPreceding => "UNBOUNDED PRECEDING",
            WindowDelimiterType.UnboundedFollowing => "UNBOUNDED FOLLOWING",
            WindowDelimiterType.CurrentRow => "CURRENT ROW",
            WindowDelimiterType.ValuePreceding => Expr(d.OffsetValue, sc).Sql + " PRECEDING",
            _ => Expr(d.OffsetValue, sc).Sql + " FOLLOWING"
        };
        var kind = wf.WindowFrameType == WindowFrameType.Rows ? "ROWS" : "RANGE";
        return wf.Bottom is null ? $"{kind} {Bound(wf.Top)}" : $"{kind} BETWEEN {Bound(wf.Top)} AND {Bound(wf.Bottom)}";
    }
}

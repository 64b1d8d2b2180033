// Stand-in for Microsoft SQL Server (development and tests only): SQL Server types, their
// precedence, and conversion of values between CLR objects, SQLite storage and T-SQL types.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

/// <summary>A T-SQL error with SQL Server's number, severity (class) and state.</summary>
public sealed class TsqlError : Exception
{
    public int Number { get; }
    public byte Class { get; }
    public byte State { get; }
    public string Procedure { get; set; } = "";
    public int Line { get; set; } = 1;
    /// <summary>Errors that end the whole batch (THROW, compile-type errors), not just the statement.</summary>
    public bool AbortsBatch { get; set; }
    public TsqlError(int number, string message, byte cls = 16, byte state = 1, bool abortsBatch = false) : base(message)
    { Number = number; Class = cls; State = state; AbortsBatch = abortsBatch; }
}

/// <summary>
/// SQLite storage of T-SQL values: integers and bit as long, decimal/money/float as double,
/// date and time types as sortable ISO text, uniqueidentifier as upper-case text, strings as text,
/// binary as byte[].
/// </summary>
public static class SqlTypes
{
    public static readonly SqlType Int = new(SqlTypeKind.Int);
    public static readonly SqlType BigInt = new(SqlTypeKind.BigInt);
    public static readonly SqlType Bit = new(SqlTypeKind.Bit);
    public static readonly SqlType Float = new(SqlTypeKind.Float);
    public static readonly SqlType DateTime = new(SqlTypeKind.DateTime);
    public static readonly SqlType DateTime2 = new(SqlTypeKind.DateTime2, 0, 0, 7);
    public static readonly SqlType Date = new(SqlTypeKind.Date);
    public static readonly SqlType NVarCharMax = new(SqlTypeKind.NVarChar, -1);
    public static readonly SqlType VarCharMax = new(SqlTypeKind.VarChar, -1);
    public static readonly SqlType Guid = new(SqlTypeKind.UniqueIdentifier);
    public static readonly SqlType Money = new(SqlTypeKind.Money, 0, 19, 4);
    public static SqlType NVarChar(int n) => new(SqlTypeKind.NVarChar, n);
    public static SqlType VarChar(int n) => new(SqlTypeKind.VarChar, n);
    /// <summary>
    /// A precision or scale above 38 is clamped to 38 here, and a scale greater than the precision
    /// is kept; SQL Server rejects both in a declaration with an error.
    /// </summary>
    public static SqlType Decimal(int p, int s) => new(SqlTypeKind.Decimal, 0, (byte)Math.Min(38, p), (byte)Math.Min(38, s));
    /// <summary>Type of an untyped NULL literal (SQL Server treats it as int).</summary>
    public static readonly SqlType Null = new(SqlTypeKind.Int);

    public static bool IsString(SqlType t) => t.Kind is SqlTypeKind.Char or SqlTypeKind.VarChar or SqlTypeKind.NChar or SqlTypeKind.NVarChar or SqlTypeKind.Text or SqlTypeKind.NText or SqlTypeKind.Xml;
    public static bool IsUnicode(SqlType t) => t.Kind is SqlTypeKind.NChar or SqlTypeKind.NVarChar or SqlTypeKind.NText or SqlTypeKind.Xml;
    public static bool IsInteger(SqlType t) => t.Kind is SqlTypeKind.Bit or SqlTypeKind.TinyInt or SqlTypeKind.SmallInt or SqlTypeKind.Int or SqlTypeKind.BigInt;
    public static bool IsExactDecimal(SqlType t) => t.Kind is SqlTypeKind.Decimal or SqlTypeKind.Money or SqlTypeKind.SmallMoney;
    public static bool IsApprox(SqlType t) => t.Kind is SqlTypeKind.Float or SqlTypeKind.Real;
    public static bool IsNumeric(SqlType t) => IsInteger(t) || IsExactDecimal(t) || IsApprox(t);
    public static bool IsDateLike(SqlType t) => t.Kind is SqlTypeKind.Date or SqlTypeKind.DateTime or SqlTypeKind.DateTime2 or SqlTypeKind.SmallDateTime or SqlTypeKind.DateTimeOffset;
    public static bool IsTemporal(SqlType t) => IsDateLike(t) || t.Kind == SqlTypeKind.Time;
    public static bool IsBinary(SqlType t) => t.Kind is SqlTypeKind.Binary or SqlTypeKind.VarBinary or SqlTypeKind.Image;

    /// <summary>Data type precedence (higher wins), per SQL Server's documentation.</summary>
    public static int Precedence(SqlType t) => t.Kind switch
    {
        SqlTypeKind.Xml => 27, SqlTypeKind.DateTimeOffset => 26, SqlTypeKind.DateTime2 => 25, SqlTypeKind.DateTime => 24,
        SqlTypeKind.SmallDateTime => 23, SqlTypeKind.Date => 22, SqlTypeKind.Time => 21, SqlTypeKind.Float => 20,
        SqlTypeKind.Real => 19, SqlTypeKind.Decimal => 18, SqlTypeKind.Money => 17, SqlTypeKind.SmallMoney => 16,
        SqlTypeKind.BigInt => 15, SqlTypeKind.Int => 14, SqlTypeKind.SmallInt => 13, SqlTypeKind.TinyInt => 12,
        SqlTypeKind.Bit => 11, SqlTypeKind.NText => 10, SqlTypeKind.Text => 9, SqlTypeKind.Image => 8,
        SqlTypeKind.UniqueIdentifier => 7, SqlTypeKind.NVarChar => 6, SqlTypeKind.NChar => 5, SqlTypeKind.VarChar => 4,
        SqlTypeKind.Char => 3, SqlTypeKind.VarBinary => 2, SqlTypeKind.Binary => 1, _ => 0
    };

    /// <summary>Precision and scale a type has when it takes part in decimal arithmetic.</summary>
    public static (int p, int s) DecimalShape(SqlType t) => t.Kind switch
    {
        SqlTypeKind.Decimal => (t.Precision == 0 ? 18 : t.Precision, t.Scale),
        SqlTypeKind.Money => (19, 4), SqlTypeKind.SmallMoney => (10, 4),
        SqlTypeKind.BigInt => (19, 0), SqlTypeKind.Int => (10, 0), SqlTypeKind.SmallInt => (5, 0),
        SqlTypeKind.TinyInt => (3, 0), SqlTypeKind.Bit => (1, 0), _ => (18, 0)
    };

    /// <summary>The result type where two types meet (CASE, COALESCE, UNION, comparisons).</summary>
    public static SqlType Dominant(SqlType a, SqlType b)
    {
        if (a.Kind == b.Kind)
        {
            if (a.Kind == SqlTypeKind.Decimal)
            {
                var s = Math.Max(a.Scale, b.Scale);
                var ip = Math.Max(a.Precision - a.Scale, b.Precision - b.Scale);
                return Decimal(Math.Min(38, ip + s), s);
            }
            if (IsString(a) || IsBinary(a))
                return a with { Length = a.Length == -1 || b.Length == -1 ? -1 : Math.Max(a.Length, b.Length) };
            if (a.Kind is SqlTypeKind.DateTime2 or SqlTypeKind.Time) return a with { Scale = Math.Max(a.Scale, b.Scale) };
            return a;
        }
        var (hi, lo) = Precedence(a) >= Precedence(b) ? (a, b) : (b, a);
        if (hi.Kind == SqlTypeKind.Decimal && (IsInteger(lo) || IsExactDecimal(lo)))
        {
            var (p2, s2) = DecimalShape(lo);
            var s = Math.Max(hi.Scale, s2);
            var ip = Math.Max(hi.Precision - hi.Scale, p2 - s2);
            return Decimal(Math.Min(38, ip + s), s);
        }
        if (IsString(hi) && IsString(lo))
        {
            int len = hi.Length == -1 || lo.Length == -1 ? -1 : Math.Max(hi.Length, lo.Length);
            return hi with { Length = len };
        }
        return hi;
    }

    /// <summary>Result type of + - * / % on two operands.</summary>
    public static SqlType Arithmetic(BinaryExpressionType op, SqlType a, SqlType b)
    {
        if (op == BinaryExpressionType.Add && IsString(a) && IsString(b))
        {
            int len = a.Length == -1 || b.Length == -1 || a.Length + b.Length > 8000 ? -1 : a.Length + b.Length;
            return (IsUnicode(a) || IsUnicode(b) ? SqlTypeKind.NVarChar : SqlTypeKind.VarChar) is var k ? new SqlType(k, len == -1 ? -1 : (k == SqlTypeKind.NVarChar ? Math.Min(len, 4000) : len)) : a;
        }
        if (IsTemporal(a) && !IsTemporal(b)) return a.Kind == SqlTypeKind.Date ? DateTime : a;
        if (IsTemporal(b) && !IsTemporal(a)) return b.Kind == SqlTypeKind.Date ? DateTime : b;
        var hi = Precedence(a) >= Precedence(b) ? a : b;
        if (IsString(hi)) hi = IsString(a) ? b : a; // a string operand converts to the other (numeric) side
        // Two string operands of an operator other than Add, such as varchar - varchar, give int
        // here, while SQL Server raises an error that the operand data type is invalid for that
        // operator.
        if (IsString(hi)) return Int;
        if (IsApprox(hi)) return Float;
        if (hi.Kind is SqlTypeKind.Money or SqlTypeKind.SmallMoney)
            return !IsExactDecimal(a) || !IsExactDecimal(b) || (a.Kind != SqlTypeKind.Decimal && b.Kind != SqlTypeKind.Decimal) ? Money : Decimal(19, 4);
        if (IsInteger(hi))
        {
            if (hi.Kind is SqlTypeKind.Bit or SqlTypeKind.TinyInt or SqlTypeKind.SmallInt) return Int; // promoted
            return hi;
        }
        // decimal arithmetic
        var (p1, s1) = DecimalShape(a); var (p2, s2) = DecimalShape(b);
        int p, s;
        switch (op)
        {
            case BinaryExpressionType.Add: case BinaryExpressionType.Subtract:
                s = Math.Max(s1, s2); p = Math.Max(p1 - s1, p2 - s2) + s + 1; break;
            case BinaryExpressionType.Multiply:
                p = p1 + p2 + 1; s = s1 + s2; break;
            case BinaryExpressionType.Divide:
                s = Math.Max(6, s1 + p2 + 1); p = p1 - s1 + s2 + s; break;
            default:
                s = Math.Max(s1, s2); p = Math.Min(p1 - s1, p2 - s2) + s; break;
        }
        if (p > 38)
        {
            int ip = p - s;
            s = Math.Max(Math.Min(s, 6), 38 - ip);
            if (s < 0) s = 0;
            p = 38;
            if (op == BinaryExpressionType.Divide || op == BinaryExpressionType.Multiply) s = Math.Min(s, Math.Max(6, 38 - ip));
        }
        return Decimal(p, s);
    }

    /// <summary>A T-SQL type from a ScriptDom type reference (table types excluded).</summary>
    public static SqlType FromDataType(DataTypeReference dt, bool forCast = false)
    {
        if (dt is not SqlDataTypeReference sdt)
        {
            // Of alias type names only sysname is known here, and any name made with CREATE TYPE
            // throws error 2715, whereas SQL Server resolves such types.
            var name = dt.Name.BaseIdentifier.Value.ToLowerInvariant();
            return name switch
            {
                "sysname" => NVarChar(128),
                _ => throw new TsqlError(2715, $"Column, parameter, or variable #1: Cannot find data type {dt.Name.BaseIdentifier.Value}.", 16)
            };
        }
        int Arg(int i, int def)
        {
            if (sdt.Parameters.Count <= i) return def;
            var p = sdt.Parameters[i];
            if (p is MaxLiteral) return -1;
            return int.Parse(p.Value, CultureInfo.InvariantCulture);
        }
        int defLen = forCast ? 30 : 1;
        return sdt.SqlDataTypeOption switch
        {
            SqlDataTypeOption.Bit => Bit,
            SqlDataTypeOption.TinyInt => new SqlType(SqlTypeKind.TinyInt),
            SqlDataTypeOption.SmallInt => new SqlType(SqlTypeKind.SmallInt),
            SqlDataTypeOption.Int => Int,
            SqlDataTypeOption.BigInt => BigInt,
            SqlDataTypeOption.Decimal or SqlDataTypeOption.Numeric => Decimal(Arg(0, 18), Arg(1, 0)),
            SqlDataTypeOption.Money => Money,
            SqlDataTypeOption.SmallMoney => new SqlType(SqlTypeKind.SmallMoney, 0, 10, 4),
            SqlDataTypeOption.Float => Arg(0, 53) <= 24 ? new SqlType(SqlTypeKind.Real) : Float,
            SqlDataTypeOption.Real => new SqlType(SqlTypeKind.Real),
            SqlDataTypeOption.Date => Date,
            SqlDataTypeOption.Time => new SqlType(SqlTypeKind.Time, 0, 0, (byte)Arg(0, 7)),
            SqlDataTypeOption.DateTime => DateTime,
            SqlDataTypeOption.DateTime2 => new SqlType(SqlTypeKind.DateTime2, 0, 0, (byte)Arg(0, 7)),
            SqlDataTypeOption.SmallDateTime => new SqlType(SqlTypeKind.SmallDateTime),
            SqlDataTypeOption.DateTimeOffset => new SqlType(SqlTypeKind.DateTimeOffset, 0, 0, (byte)Arg(0, 7)),
            SqlDataTypeOption.Char => new SqlType(SqlTypeKind.Char, Arg(0, defLen)),
            SqlDataTypeOption.VarChar => new SqlType(SqlTypeKind.VarChar, Arg(0, defLen)),
            SqlDataTypeOption.NChar => new SqlType(SqlTypeKind.NChar, Arg(0, defLen)),
            SqlDataTypeOption.NVarChar => new SqlType(SqlTypeKind.NVarChar, Arg(0, defLen)),
            SqlDataTypeOption.Text => new SqlType(SqlTypeKind.Text, -1),
            SqlDataTypeOption.NText => new SqlType(SqlTypeKind.NText, -1),
            SqlDataTypeOption.Binary => new SqlType(SqlTypeKind.Binary, Arg(0, defLen)),
            SqlDataTypeOption.VarBinary => new SqlType(SqlTypeKind.VarBinary, Arg(0, defLen)),
            SqlDataTypeOption.Image => new SqlType(SqlTypeKind.Image, -1),
            SqlDataTypeOption.UniqueIdentifier => Guid,
            SqlDataTypeOption.Sql_Variant => NVarCharMax,
            SqlDataTypeOption.Timestamp or SqlDataTypeOption.Rowversion => new SqlType(SqlTypeKind.Binary, 8),
            _ => throw new TsqlError(2715, $"Data type {sdt.SqlDataTypeOption} is not supported by the stand-in.")
        };
    }

    public static string Describe(SqlType t)
    {
        var n = t.Kind.ToString().ToLowerInvariant();
        if (IsString(t) || IsBinary(t)) return t.Kind is SqlTypeKind.Text or SqlTypeKind.NText or SqlTypeKind.Image or SqlTypeKind.Xml ? n : $"{n}({(t.Length == -1 ? "max" : t.Length.ToString())})";
        if (t.Kind == SqlTypeKind.Decimal) return $"decimal({t.Precision},{t.Scale})";
        return n;
    }

    /// <summary>SQLite column type (affinity) for a T-SQL type.</summary>
    public static string SqliteDecl(SqlType t)
    {
        if (IsInteger(t)) return "INT";
        if (IsExactDecimal(t) || IsApprox(t)) return "REAL";
        if (IsBinary(t)) return "BLOB";
        if (IsString(t) || t.Kind == SqlTypeKind.UniqueIdentifier) return "TEXT COLLATE TSQL";
        return "TEXT";
    }
}

/// <summary>Value conversions: CLR (wire) values, SQLite storage values, T-SQL CAST/CONVERT.</summary>
public static class Values
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

    public static string FormatDate(DateTime d) => d.ToString(DateFormat, Inv);
    public static string FormatTime(TimeSpan t) => new DateTime(1900, 1, 1).Add(t).ToString("HH:mm:ss.fffffff", Inv);

    /// <summary>A CLR value (from an RPC parameter or TVP) into SQLite storage, typed as the declared type.</summary>
    public static object? ToStorage(object? v, SqlType t)
    {
        if (v is null || v is DBNull) return null;
        // Decimal and money values are stored as double, so digits beyond what a double holds are
        // lost, unlike SQL Server's exact storage of up to 38 digits.
        object? raw = v switch
        {
            bool b => b ? 1L : 0L,
            byte x => (long)x, short x => (long)x, int x => (long)x, long x => x, sbyte x => (long)x, ushort x => (long)x, uint x => (long)x,
            decimal m => (double)m,
            double d => d, float f => (double)f,
            DateTime d => FormatDate(d),
            DateTimeOffset o => o.ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz", Inv),
            TimeSpan ts => FormatTime(ts),
            Guid g => g.ToString("D").ToUpperInvariant(),
            byte[] bytes => bytes,
            string s => s,
            char c => c.ToString(),
            _ => Convert.ToString(v, Inv)
        };
        var from = v switch
        {
            bool => SqlTypes.Bit, byte or short or int or sbyte or ushort => SqlTypes.Int, long or uint => SqlTypes.BigInt,
            decimal => SqlTypes.Decimal(38, 10), double or float => SqlTypes.Float,
            DateTime => SqlTypes.DateTime2, DateTimeOffset => new SqlType(SqlTypeKind.DateTimeOffset), TimeSpan => new SqlType(SqlTypeKind.Time, 0, 0, 7),
            Guid => SqlTypes.Guid, byte[] => new SqlType(SqlTypeKind.VarBinary, -1), _ => SqlTypes.NVarCharMax
        };
        return Convert_(raw, from, t, null);
    }

    /// <summary>SQLite storage value into the CLR type the contract lists for a T-SQL type.</summary>
    public static object? FromStorage(object? v, SqlType t)
    {
        if (v is null || v is DBNull) return null;
        switch (t.Kind)
        {
            case SqlTypeKind.Bit: return ToLong(v) != 0;
            case SqlTypeKind.TinyInt: return (byte)ToLong(v);
            case SqlTypeKind.SmallInt: return (short)ToLong(v);
            case SqlTypeKind.Int: return checked((int)ToLong(v));
            case SqlTypeKind.BigInt: return ToLong(v);
            case SqlTypeKind.Decimal: case SqlTypeKind.Money: case SqlTypeKind.SmallMoney:
                {
                    int scale = t.Kind == SqlTypeKind.Decimal ? t.Scale : 4;
                    var d = Math.Round(ToDecimal(v), scale, MidpointRounding.AwayFromZero);
                    while (d.Scale < scale) d *= 1.0m;
                    return d;
                }
            case SqlTypeKind.Float: return ToDouble(v);
            case SqlTypeKind.Real: return (float)ToDouble(v);
            case SqlTypeKind.Date: return ParseDate(v).Date;
            case SqlTypeKind.DateTime: case SqlTypeKind.DateTime2: case SqlTypeKind.SmallDateTime: return ParseDate(v);
            case SqlTypeKind.DateTimeOffset: return ParseOffset(v);
            case SqlTypeKind.Time: return ParseTime(v);
            case SqlTypeKind.UniqueIdentifier: return v is byte[] gb ? new Guid(gb) : System.Guid.Parse(ToStr(v));
            case SqlTypeKind.Binary: case SqlTypeKind.VarBinary: case SqlTypeKind.Image:
                return v is byte[] b ? b : System.Text.Encoding.UTF8.GetBytes(ToStr(v));
            default: return ToStr(v);
        }
    }

    public static long ToLong(object v) => v switch
    {
        long l => l, int i => i, double d => (long)Math.Truncate(d), bool b => b ? 1 : 0,
        string s => ParseLong(s),
        byte[] bytes => bytes.Aggregate(0L, (a, x) => (a << 8) | x),
        _ => Convert.ToInt64(v, Inv)
    };
    static long ParseLong(string s)
    {
        s = s.Trim();
        if (long.TryParse(s, NumberStyles.AllowLeadingSign, Inv, out var l)) return l;
        throw new TsqlError(245, $"Conversion failed when converting the varchar value '{s}' to data type int.", 16);
    }
    public static double ToDouble(object v) => v switch
    {
        double d => d, long l => l, int i => i, bool b => b ? 1 : 0,
        string s => double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) ? d
            : throw new TsqlError(8114, $"Error converting data type varchar to numeric.", 16),
        _ => Convert.ToDouble(v, Inv)
    };
    public static decimal ToDecimal(object v) => v switch
    {
        double d => double.IsFinite(d) ? (decimal)d : throw new TsqlError(8115, "Arithmetic overflow error converting float to data type numeric."),
        long l => l, int i => i,
        string s => decimal.TryParse(s.Trim(), NumberStyles.Float, Inv, out var m) ? m
            : throw new TsqlError(8114, "Error converting data type varchar to numeric.", 16),
        _ => Convert.ToDecimal(v, Inv)
    };
    public static string ToStr(object v) => v switch
    {
        string s => s, byte[] b => System.Text.Encoding.UTF8.GetString(b),
        double d => d.ToString("R", Inv), _ => Convert.ToString(v, Inv) ?? ""
    };

    static readonly string[] DateFormats =
    {
        "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm",
        "yyyyMMdd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "yyyy-MM-dd HH:mm:ss.FFFFFFF zzz", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss.FFFFFFF",
        "MM/dd/yyyy", "MM/dd/yyyy HH:mm:ss.FFFFFFF", "M/d/yyyy", "M/d/yyyy h:mm:ss tt", "dd MMM yyyy", "MMM dd yyyy", "MMM d yyyy h:mmtt",
        "yyyy-MM-dd hh:mm:ss tt"
    };
    public static bool TryParseDate(string s, out DateTime d)
    {
        s = s.Trim();
        if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.RoundtripKind, out d))
        {
            if (d.Kind == DateTimeKind.Local) d = d.ToUniversalTime();
            d = DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
            return true;
        }
        if (DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d)) { d = DateTime.SpecifyKind(d, DateTimeKind.Unspecified); return true; }
        return false;
    }
    public static DateTime ParseDate(object v)
    {
        if (v is string s)
        {
            if (TryParseDate(s, out var d)) return d;
            throw new TsqlError(241, "Conversion failed when converting date and/or time from character string.");
        }
        if (v is double or long) return new DateTime(1900, 1, 1).AddDays(ToDouble(v));
        throw new TsqlError(241, "Conversion failed when converting date and/or time from character string.");
    }
    static DateTimeOffset ParseOffset(object v)
    {
        var s = ToStr(v);
        if (DateTimeOffset.TryParse(s, Inv, DateTimeStyles.AssumeUniversal, out var o)) return o;
        throw new TsqlError(241, "Conversion failed when converting date and/or time from character string.");
    }
    public static TimeSpan ParseTime(object v)
    {
        var s = ToStr(v).Trim();
        if (TimeSpan.TryParse(s, Inv, out var ts) && ts < TimeSpan.FromDays(1)) return ts;
        if (TryParseDate(s, out var d)) return d.TimeOfDay;
        throw new TsqlError(241, "Conversion failed when converting date and/or time from character string.");
    }

    /// <summary>Whether a value of type `from` needs converting in storage to become type `to`.</summary>
    public static bool NeedsConversion(SqlType from, SqlType to)
    {
        if (from.Kind == to.Kind)
        {
            if (to.Kind == SqlTypeKind.Decimal) return from.Scale > to.Scale;
            if (to.Kind is SqlTypeKind.Char or SqlTypeKind.NChar or SqlTypeKind.VarChar or SqlTypeKind.NVarChar or SqlTypeKind.Binary or SqlTypeKind.VarBinary)
                return to.Length != -1 && (from.Length == -1 || from.Length > to.Length);
            return false;
        }
        if (SqlTypes.IsInteger(to))
            return !SqlTypes.IsInteger(from) || to.Kind == SqlTypeKind.Bit;
        if (SqlTypes.IsExactDecimal(to) || SqlTypes.IsApprox(to))
            return !(SqlTypes.IsInteger(from) || SqlTypes.IsApprox(from) && SqlTypes.IsApprox(to)) || (SqlTypes.IsExactDecimal(to) && SqlTypes.IsApprox(from));
        if (to.Kind is SqlTypeKind.DateTime or SqlTypeKind.DateTime2)
            return !(from.Kind is SqlTypeKind.DateTime or SqlTypeKind.DateTime2 or SqlTypeKind.Date or SqlTypeKind.SmallDateTime);
        if (SqlTypes.IsString(to) && SqlTypes.IsString(from))
            return to.Length != -1 && (from.Length == -1 || from.Length > to.Length);
        return true;
    }

    /// <summary>CAST/CONVERT of a storage value; style as in CONVERT.</summary>
    public static object? Convert_(object? v, SqlType from, SqlType to, int? style)
    {
        if (v is null) return null;
        switch (to.Kind)
        {
            case SqlTypeKind.Bit:
                if (v is string bs)
                {
                    bs = bs.Trim();
                    if (bs.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                    if (bs.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
                    if (double.TryParse(bs, NumberStyles.Float, Inv, out var bd)) return bd != 0 ? 1L : 0L;
                    throw new TsqlError(245, $"Conversion failed when converting the varchar value '{bs}' to data type bit.");
                }
                return ToDouble(v) != 0 ? 1L : 0L;
            case SqlTypeKind.TinyInt: case SqlTypeKind.SmallInt: case SqlTypeKind.Int: case SqlTypeKind.BigInt:
                {
                    long l;
                    if (v is string s)
                    {
                        s = s.Trim();
                        if (!long.TryParse(s, NumberStyles.AllowLeadingSign, Inv, out l))
                            throw new TsqlError(245, $"Conversion failed when converting the {(SqlTypes.IsUnicode(from) ? "nvarchar" : "varchar")} value '{s}' to data type {to.Kind.ToString().ToLowerInvariant()}.");
                    }
                    else if (v is double d) l = (long)(SqlTypes.IsExactDecimal(from) ? Math.Truncate(Math.Round(d, 9)) : Math.Truncate(d));
                    else if (v is string || v is byte[]) l = ToLong(v);
                    else l = ToLong(v);
                    if (to.Kind == SqlTypeKind.Int && (l > int.MaxValue || l < int.MinValue))
                        throw new TsqlError(8115, "Arithmetic overflow error converting expression to data type int.");
                    if (to.Kind == SqlTypeKind.SmallInt && (l > short.MaxValue || l < short.MinValue))
                        throw new TsqlError(8115, "Arithmetic overflow error converting expression to data type smallint.");
                    if (to.Kind == SqlTypeKind.TinyInt && (l > 255 || l < 0))
                        throw new TsqlError(8115, "Arithmetic overflow error converting expression to data type tinyint.");
                    return l;
                }
            case SqlTypeKind.Decimal: case SqlTypeKind.Money: case SqlTypeKind.SmallMoney:
                {
                    if (SqlTypes.IsDateLike(from)) throw new TsqlError(529, $"Explicit conversion from data type {SqlTypes.Describe(from)} to {SqlTypes.Describe(to)} is not allowed.");
                    var m = v is string ms ? ToDecimal(ms) : v is long ml ? ml : (decimal)ToDouble(v);
                    int scale = to.Kind == SqlTypeKind.Decimal ? to.Scale : 4;
                    m = Math.Round(m, scale, MidpointRounding.AwayFromZero);
                    // Money and smallmoney are both checked as 19 digits with scale 4, so any
                    // magnitude below 10^15 passes here, while SQL Server limits money to about
                    // 922 trillion and smallmoney to about 214,748.
                    int prec = to.Kind == SqlTypeKind.Decimal ? (to.Precision == 0 ? 18 : to.Precision) : 19;
                    if (Math.Abs(m) >= Pow10(prec - scale))
                        throw new TsqlError(8115, $"Arithmetic overflow error converting {(v is string ? "varchar" : "numeric")} to data type numeric.");
                    return (double)m;
                }
            case SqlTypeKind.Float: case SqlTypeKind.Real:
                // Every date-like type converts to float as days since 1900-01-01 here, while SQL
                // Server allows this only from datetime and smalldatetime and rejects date,
                // datetime2 and datetimeoffset.
                if (SqlTypes.IsDateLike(from)) return (ParseDate(v) - new DateTime(1900, 1, 1)).TotalDays;
                return ToDouble(v);
            case SqlTypeKind.Date: return FormatDate(DateOf(v, from, style).Date);
            case SqlTypeKind.DateTime:
                {
                    var d = DateOf(v, from, style);
                    // datetime keeps 1/300 s
                    var ticks = d.Ticks % TimeSpan.TicksPerSecond;
                    var rounded = Math.Round(ticks / (double)TimeSpan.TicksPerSecond * 300) / 300 * TimeSpan.TicksPerSecond;
                    return FormatDate(new DateTime(d.Ticks - ticks + (long)rounded));
                }
            case SqlTypeKind.SmallDateTime:
                {
                    var d = DateOf(v, from, style);
                    return FormatDate(new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0).AddMinutes(d.Second >= 30 ? 1 : 0));
                }
            case SqlTypeKind.DateTime2:
                {
                    var d = DateOf(v, from, style);
                    long unit = (long)Math.Pow(10, 7 - Math.Min((int)to.Scale, 7));
                    // Extra fraction digits are cut off here, so a value ending in .1239 cast to
                    // datetime2(3) gives .123, while SQL Server rounds it to .124.
                    return FormatDate(new DateTime(d.Ticks / unit * unit));
                }
            case SqlTypeKind.DateTimeOffset:
                if (from.Kind == SqlTypeKind.DateTimeOffset) return v;
                return ParseOffset(v is string os && !os.Contains('+') && os.LastIndexOf('-') < 8 ? os + " +00:00" : ToStr(v)).ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz", Inv);
            case SqlTypeKind.Time:
                return FormatTime(SqlTypes.IsDateLike(from) ? ParseDate(v).TimeOfDay : ParseTime(v));
            case SqlTypeKind.UniqueIdentifier:
                {
                    if (v is byte[] gb && gb.Length == 16) return new Guid(gb).ToString("D").ToUpperInvariant();
                    var s = ToStr(v).Trim();
                    if (System.Guid.TryParse(s, out var g)) return g.ToString("D").ToUpperInvariant();
                    throw new TsqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
                }
            case SqlTypeKind.Binary: case SqlTypeKind.VarBinary: case SqlTypeKind.Image:
                {
                    byte[] b = v switch
                    {
                        byte[] x => x, string s => SqlTypes.IsUnicode(from) ? System.Text.Encoding.Unicode.GetBytes(s) : System.Text.Encoding.Latin1.GetBytes(s),
                        long l => BitConverter.GetBytes(l).Reverse().ToArray()[(SqlTypes.IsInteger(from) && from.Kind == SqlTypeKind.Int ? 4 : 0)..],
                        _ => System.Text.Encoding.UTF8.GetBytes(ToStr(v))
                    };
                    if (to.Length > 0 && b.Length > to.Length) b = b[..to.Length];
                    // Padding and truncation both act on the right here, so CAST(1 AS binary(8))
                    // gives 0x0000000100000000, while SQL Server pads non-string sources on the
                    // left and gives 0x0000000000000001.
                    if (to.Kind == SqlTypeKind.Binary && to.Length > b.Length) { var nb = new byte[to.Length]; b.CopyTo(nb, 0); b = nb; }
                    return b;
                }
            default:
                {
                    string s = ToText(v, from, style);
                    if (to.Length > 0 && s.Length > to.Length)
                    {
                        // Any non-string, non-temporal source that does not fit raises error 8115
                        // here, while SQL Server returns * when an int, smallint or tinyint goes
                        // to a too-short char or varchar.
                        if (!SqlTypes.IsString(from) && !SqlTypes.IsTemporal(from) && from.Kind != SqlTypeKind.UniqueIdentifier)
                            throw new TsqlError(8115, $"Arithmetic overflow error converting expression to data type {SqlTypes.Describe(to)}.");
                        s = s[..to.Length];
                    }
                    if (to.Kind is SqlTypeKind.Char or SqlTypeKind.NChar && to.Length > s.Length) s = s.PadRight(to.Length);
                    return s;
                }
        }
    }

    static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }

    static DateTime DateOf(object v, SqlType from, int? style)
    {
        if (v is string s && SqlTypes.IsString(from) && style is int st)
        {
            string[] fmts = st switch
            {
                103 => new[] { "dd/MM/yyyy", "d/M/yyyy" }, 3 => new[] { "dd/MM/yy" }, 101 => new[] { "MM/dd/yyyy" }, 1 => new[] { "MM/dd/yy" },
                104 => new[] { "dd.MM.yyyy" }, 105 => new[] { "dd-MM-yyyy" }, 112 => new[] { "yyyyMMdd" }, 111 => new[] { "yyyy/MM/dd" },
                _ => Array.Empty<string>()
            };
            if (fmts.Length > 0 && DateTime.TryParseExact(s.Trim(), fmts, Inv, DateTimeStyles.None, out var ds)) return ds;
        }
        if (from.Kind == SqlTypeKind.Time && v is string ts) return new DateTime(1900, 1, 1).Add(ParseTime(ts));
        if (from.Kind == SqlTypeKind.DateTimeOffset) return ParseOffset(v).DateTime;
        return ParseDate(v);
    }

    /// <summary>Text form of a value as CAST(x AS varchar) / CONVERT(varchar, x, style) gives it.</summary>
    public static string ToText(object v, SqlType from, int? style)
    {
        switch (from.Kind)
        {
            case SqlTypeKind.Bit: return ToLong(v) != 0 ? "1" : "0";
            case SqlTypeKind.Decimal:
                return Math.Round(ToDecimal(v), from.Scale, MidpointRounding.AwayFromZero).ToString("F" + from.Scale, Inv);
            case SqlTypeKind.Money: case SqlTypeKind.SmallMoney:
                // Style 2 is treated like the default here and gives two decimals, while SQL
                // Server's money style 2 gives four decimals without thousands separators.
                return Math.Round(ToDecimal(v), 2, MidpointRounding.AwayFromZero).ToString(style == 1 ? "#,0.00" : "0.00", Inv);
            case SqlTypeKind.Float: case SqlTypeKind.Real:
                {
                    var d = ToDouble(v);
                    // Style 1 gives the shortest round-trip text here, while SQL Server's float
                    // style 1 always uses scientific notation with 8 digits.
                    if (style is 1 or 2 or 3) return d.ToString(style == 2 ? "0.000000000000000e+000" : "R", Inv);
                    // Exponents have two digits here, so 1234567 gives 1.23457e+06, while SQL
                    // Server's default float text gives 1.23457e+006.
                    return d.ToString("G6", Inv).Replace("E+", "e+").Replace("E-", "e-");
                }
            case SqlTypeKind.Date: return FormatDateStyle(ParseDate(v), style, true, false, 0);
            case SqlTypeKind.DateTime: case SqlTypeKind.SmallDateTime: return FormatDateStyle(ParseDate(v), style, false, false, 3);
            case SqlTypeKind.DateTime2: return FormatDateStyle(ParseDate(v), style, false, false, from.Scale == 0 && from.Precision == 0 ? 7 : from.Scale);
            case SqlTypeKind.Time:
                {
                    var t = ParseTime(v);
                    var s = t.ToString(@"hh\:mm\:ss", Inv);
                    // A scale of 0 is read as the default of 7 here, so time(0) still shows seven
                    // fraction digits, while SQL Server shows none; datetime2(0) in ToText gets
                    // the same treatment.
                    int scale = from.Scale == 0 ? 7 : from.Scale;
                    return s + "." + (t.Ticks % TimeSpan.TicksPerSecond).ToString("0000000", Inv)[..scale];
                }
            case SqlTypeKind.DateTimeOffset: return ToStr(v);
            case SqlTypeKind.Binary: case SqlTypeKind.VarBinary: case SqlTypeKind.Image:
                if (v is byte[] b) return style is 1 or 2 ? (style == 1 ? "0x" : "") + Convert.ToHexString(b) : System.Text.Encoding.Latin1.GetString(b);
                return ToStr(v);
            default:
                if (v is double dd) return dd.ToString("R", Inv);
                return ToStr(v);
        }
    }

    static string FormatDateStyle(DateTime d, int? style, bool dateOnly, bool _, int scale)
    {
        string frac = scale > 0 ? "." + d.ToString("fffffff", Inv)[..scale] : "";
        switch (style)
        {
            case null: case 0: case 100:
                // With no style, datetime and smalldatetime come out as ISO yyyy-MM-dd HH:mm:ss
                // text here, while SQL Server's CAST of those types to varchar uses the style 0
                // form, mon dd yyyy hh:miAM.
                if (style is null) return dateOnly ? d.ToString("yyyy-MM-dd", Inv) : d.ToString("yyyy-MM-dd HH:mm:ss", Inv) + frac;
                return dateOnly ? d.ToString("MMM d yyyy", Inv) : d.ToString("MMM d yyyy h:mmtt", Inv).Replace(" ", d.Day < 10 ? "  " : " ", StringComparison.Ordinal).ToUpperInvariant();
            case 1: return d.ToString("MM/dd/yy", Inv);
            case 101: return d.ToString("MM/dd/yyyy", Inv);
            case 3: return d.ToString("dd/MM/yy", Inv);
            case 103: return d.ToString("dd/MM/yyyy", Inv);
            case 104: return d.ToString("dd.MM.yyyy", Inv);
            case 105: return d.ToString("dd-MM-yyyy", Inv);
            case 106: return d.ToString("dd MMM yyyy", Inv);
            case 107: return d.ToString("MMM dd, yyyy", Inv);
            case 108: case 8: return d.ToString("HH:mm:ss", Inv);
            case 110: return d.ToString("MM-dd-yyyy", Inv);
            case 111: return d.ToString("yyyy/MM/dd", Inv);
            case 112: return d.ToString("yyyyMMdd", Inv);
            case 114: return d.ToString("HH:mm:ss:fff", Inv);
            case 120: case 20: return d.ToString("yyyy-MM-dd HH:mm:ss", Inv);
            case 121: case 21: return d.ToString("yyyy-MM-dd HH:mm:ss", Inv) + (scale > 0 ? frac : ".000");
            case 23: return d.ToString("yyyy-MM-dd", Inv);
            case 126: case 127:
                return dateOnly ? d.ToString("yyyy-MM-dd", Inv) : d.ToString("yyyy-MM-ddTHH:mm:ss", Inv) + (d.Ticks % TimeSpan.TicksPerSecond != 0 ? frac.TrimEnd('0') : "");
            // Style numbers not listed above fall back to ISO text here, while SQL Server raises
            // an error that the style is not valid.
            default: return d.ToString("yyyy-MM-dd HH:mm:ss", Inv) + frac;
        }
    }
}

// Stand-in for Microsoft SQL Server (development and tests only): T-SQL built-in functions and
// the case-insensitive collation, registered as SQLite functions on each connection.
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public static class Functions
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    const string ErrorMark = "TSQLERR|";

    /// <summary>Case-insensitive, trailing-space-insensitive comparison (SQL Server's default collation, roughly).</summary>
    public static int Compare(string? a, string? b)
    {
        a ??= ""; b ??= "";
        return string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Encodes a type for passing to tsql_cast as a text argument.</summary>
    public static string TypeKey(SqlType t) => $"{(int)t.Kind}:{t.Length}:{t.Precision}:{t.Scale}";
    static readonly ConcurrentDictionary<string, SqlType> KeyCache = new();
    public static SqlType ParseKey(string k) => KeyCache.GetOrAdd(k, s =>
    {
        var p = s.Split(':');
        return new SqlType((SqlTypeKind)int.Parse(p[0]), int.Parse(p[1]), byte.Parse(p[2]), byte.Parse(p[3]));
    });

    /// <summary>Turns an exception thrown inside a SQLite function back into the T-SQL error.</summary>
    public static TsqlError? FromSqlite(SqliteException e)
    {
        var i = e.Message.IndexOf(ErrorMark, StringComparison.Ordinal);
        if (i < 0) return null;
        var rest = e.Message[(i + ErrorMark.Length)..];
        var parts = rest.Split('|', 3);
        var msg = parts.Length > 2 ? parts[2] : rest;
        if (msg.EndsWith("'.")) msg = msg[..^2];
        return new TsqlError(int.Parse(parts[0]), msg.TrimEnd('\''), byte.Parse(parts[1]));
    }

    static object? N(object? v) => v is DBNull ? null : v;

    static void F(SqliteConnection c, string name, Func<object?[], object?> f, bool det = true)
        => c.CreateFunction<object?>(name, args =>
        {
            try
            {
                for (int i = 0; i < args.Length; i++) args[i] = N(args[i]);
                return f(args) ?? DBNull.Value;
            }
            catch (TsqlError e) { throw new InvalidOperationException($"{ErrorMark}{e.Number}|{e.Class}|{e.Message}"); }
        }, det);

    public static void Register(SqliteConnection c, EngineSession session)
    {
        c.CreateCollation("TSQL", Compare);

        F(c, "tsql_cast", a => Values.Convert_(a[0], ParseKey((string)a[1]!), ParseKey((string)a[2]!), a.Length > 3 && a[3] is long st ? (int)st : null));
        F(c, "tsql_try_cast", a =>
        {
            try { return Values.Convert_(a[0], ParseKey((string)a[1]!), ParseKey((string)a[2]!), a.Length > 3 && a[3] is long st ? (int)st : null); }
            catch (TsqlError) { return null; }
        });

        // dates
        F(c, "tsql_getdate", _ => Values.FormatDate(RoundDateTime(DateTime.Now)), false);
        F(c, "tsql_getutcdate", _ => Values.FormatDate(RoundDateTime(DateTime.UtcNow)), false);
        F(c, "tsql_sysdatetime", _ => Values.FormatDate(DateTime.Now), false);
        F(c, "tsql_sysutcdatetime", _ => Values.FormatDate(DateTime.UtcNow), false);
        F(c, "tsql_sysdatetimeoffset", _ => DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz", Inv), false);
        F(c, "tsql_dateadd", a => a[1] is null || a[2] is null ? null : DateAdd((string)a[0]!, Values.ToLong(a[1]!), a[2]!));
        F(c, "tsql_datediff", a => a[1] is null || a[2] is null ? null : DateDiff((string)a[0]!, a[1]!, a[2]!));
        F(c, "tsql_datepart", a => a[1] is null ? null : DatePart((string)a[0]!, a[1]!));
        F(c, "tsql_datename", a => a[1] is null ? null : DateName((string)a[0]!, a[1]!));
        F(c, "tsql_eomonth", a =>
        {
            if (a[0] is null) return null;
            var d = Values.ParseDate(a[0]!).Date.AddMonths(a.Length > 1 && a[1] is not null ? (int)Values.ToLong(a[1]!) : 0);
            return Values.FormatDate(new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month)));
        });
        // A month or day out of range makes the DateTime constructor throw a .NET exception rather
        // than a TsqlError, so F does not add the error mark and FromSqlite gives null for it; SQL
        // Server raises a T-SQL error for invalid parts.
        F(c, "tsql_datefromparts", a => a.Any(x => x is null) ? null : Values.FormatDate(new DateTime((int)Values.ToLong(a[0]!), (int)Values.ToLong(a[1]!), (int)Values.ToLong(a[2]!))));
        F(c, "tsql_isdate", a => a[0] is string s && Values.TryParseDate(s, out _) ? 1L : 0L);

        // strings
        F(c, "tsql_len", a => a[0] is null ? null : (long)Values.ToStr(a[0]!).TrimEnd(' ').Length);
        F(c, "tsql_datalength", a => a[0] switch { null => null, byte[] b => (long)b.Length, string s => (long)(s.Length * (a.Length > 1 && a[1] is long u && u == 1 ? 2 : 1)), var v => (long)Values.ToStr(v).Length });
        F(c, "tsql_charindex", a =>
        {
            if (a[0] is null || a[1] is null) return null;
            var find = Values.ToStr(a[0]!); var s = Values.ToStr(a[1]!);
            int start = a.Length > 2 && a[2] is not null ? Math.Max(1, (int)Values.ToLong(a[2]!)) : 1;
            if (find.Length == 0 || start > s.Length) return 0L;
            return (long)(s.IndexOf(find, start - 1, StringComparison.OrdinalIgnoreCase) + 1);
        });
        F(c, "tsql_patindex", a =>
        {
            if (a[0] is null || a[1] is null) return null;
            var rx = LikeToRegex(Values.ToStr(a[0]!), null, false);
            // The regex is unanchored, so the pattern may match anywhere: 'bc%' against 'abcd'
            // gives 2 here. SQL Server gives 0 for that call, because without a leading % the
            // pattern must match from the start of the string.
            var m = System.Text.RegularExpressions.Regex.Match(Values.ToStr(a[1]!), rx, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            return m.Success ? (long)(m.Index + 1) : 0L;
        });
        F(c, "tsql_like", a =>
        {
            if (a[0] is null || a[1] is null) return null;
            var rx = LikeCache.GetOrAdd(Values.ToStr(a[1]!) + "\u0001" + (a.Length > 2 ? a[2] as string : null), _ => LikeToRegex(Values.ToStr(a[1]!), a.Length > 2 ? a[2] as string : null, true));
            return System.Text.RegularExpressions.Regex.IsMatch(Values.ToStr(a[0]!), rx, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline) ? 1L : 0L;
        });
        F(c, "tsql_replace", a =>
        {
            if (a[0] is null || a[1] is null || a[2] is null) return null;
            var find = Values.ToStr(a[1]!);
            return find.Length == 0 ? Values.ToStr(a[0]!) : Values.ToStr(a[0]!).Replace(find, Values.ToStr(a[2]!), StringComparison.OrdinalIgnoreCase);
        });
        F(c, "tsql_left", a => a[0] is null || a[1] is null ? null : Left(Values.ToStr(a[0]!), (int)Values.ToLong(a[1]!)));
        F(c, "tsql_right", a =>
        {
            if (a[0] is null || a[1] is null) return null;
            var s = Values.ToStr(a[0]!); var n = (int)Values.ToLong(a[1]!);
            if (n < 0) throw new TsqlError(536, "Invalid length parameter passed to the right function.");
            return n >= s.Length ? s : s[^n..];
        });
        F(c, "tsql_substring", a =>
        {
            if (a[0] is null || a[1] is null || a[2] is null) return null;
            var s = Values.ToStr(a[0]!); long start = Values.ToLong(a[1]!), len = Values.ToLong(a[2]!);
            if (len < 0) throw new TsqlError(537, "Invalid length parameter passed to the LEFT or SUBSTRING function.");
            long from = Math.Max(start, 1), to = Math.Min(start + len, s.Length + 1);
            return to <= from ? "" : s.Substring((int)from - 1, (int)(to - from));
        });
        // A negative count gives an empty string here, since it is clamped to 0; SQL Server's
        // REPLICATE returns NULL for a negative count.
        F(c, "tsql_replicate", a => a[0] is null || a[1] is null ? null : string.Concat(Enumerable.Repeat(Values.ToStr(a[0]!), (int)Math.Max(0, Values.ToLong(a[1]!)))));
        // A negative count gives an empty string here; SQL Server's SPACE returns NULL for a
        // negative count.
        F(c, "tsql_space", a => a[0] is null ? null : new string(' ', (int)Math.Max(0, Values.ToLong(a[0]!))));
        F(c, "tsql_reverse", a => a[0] is null ? null : new string(Values.ToStr(a[0]!).Reverse().ToArray()));
        F(c, "tsql_stuff", a =>
        {
            if (a[0] is null || a[1] is null || a[2] is null) return null;
            var s = Values.ToStr(a[0]!); int start = (int)Values.ToLong(a[1]!), len = (int)Values.ToLong(a[2]!);
            if (start < 1 || start > s.Length || len < 0) return null;
            return s[..(start - 1)] + (a[3] is null ? "" : Values.ToStr(a[3]!)) + s[Math.Min(s.Length, start - 1 + len)..];
        });
        F(c, "tsql_ltrim", a => a[0] is null ? null : Values.ToStr(a[0]!).TrimStart(a.Length > 1 && a[1] is string cs ? cs.ToCharArray() : new[] { ' ' }));
        F(c, "tsql_rtrim", a => a[0] is null ? null : Values.ToStr(a[0]!).TrimEnd(a.Length > 1 && a[1] is string cs ? cs.ToCharArray() : new[] { ' ' }));
        F(c, "tsql_trim", a => a[0] is null ? null : Values.ToStr(a[0]!).Trim(a.Length > 1 && a[1] is string cs ? cs.ToCharArray() : new[] { ' ' }));
        F(c, "tsql_concat", a => string.Concat(a.Select(x => x is null ? "" : x is double d ? d.ToString("R", Inv) : Values.ToStr(x))));
        F(c, "tsql_concat_ws", a => a[0] is null ? null : string.Join(Values.ToStr(a[0]!), a.Skip(1).Where(x => x is not null).Select(x => Values.ToStr(x!))));
        F(c, "tsql_text", a => a[0] is null ? null : Values.ToText(a[0]!, ParseKey((string)a[1]!), null));
        F(c, "tsql_format", a =>
        {
            if (a[0] is null || a[1] is null) return null;
            var t = ParseKey((string)a[2]!);
            var culture = a.Length > 3 && a[3] is string cn ? CultureInfo.GetCultureInfo(cn) : CultureInfo.GetCultureInfo("en-US");
            var clr = Values.FromStorage(a[0], t);
            return clr is IFormattable f ? f.ToString((string)a[1]!, culture) : Values.ToStr(a[0]!);
        });
        F(c, "tsql_str", a =>
        {
            if (a[0] is null) return null;
            int len = a.Length > 1 && a[1] is not null ? (int)Values.ToLong(a[1]!) : 10, dec = a.Length > 2 && a[2] is not null ? (int)Values.ToLong(a[2]!) : 0;
            var s = Math.Round(Values.ToDouble(a[0]!), dec, MidpointRounding.AwayFromZero).ToString("F" + dec, Inv);
            return s.Length > len ? new string('*', len) : s.PadLeft(len);
        });
        F(c, "tsql_isnumeric", a => a[0] switch { null => 0L, long or double => 1L, var v => double.TryParse(Values.ToStr(v).Trim(), NumberStyles.Any, Inv, out _) ? 1L : 0L });
        F(c, "tsql_rowversion", _ => NextRowVersion(), false);
        F(c, "tsql_newid", _ => Guid.NewGuid().ToString("D").ToUpperInvariant(), false);
        F(c, "tsql_round", a =>
        {
            if (a[0] is null || a[1] is null) return null;
            int n = (int)Values.ToLong(a[1]!);
            bool trunc = a.Length > 2 && a[2] is not null && Values.ToLong(a[2]!) != 0;
            if (a[0] is long l)
            {
                if (n >= 0) return l;
                long p = (long)Math.Pow(10, -n);
                return trunc ? l / p * p : (long)Math.Round((decimal)l / p, MidpointRounding.AwayFromZero) * p;
            }
            var d = Values.ToDecimal(a[0]!);
            if (n >= 0) return (double)(trunc ? Math.Truncate(d * Pow10(n)) / Pow10(n) : Math.Round(d, Math.Min(n, 28), MidpointRounding.AwayFromZero));
            var q = Pow10(-n);
            return (double)((trunc ? Math.Truncate(d / q) : Math.Round(d / q, MidpointRounding.AwayFromZero)) * q);
        });
        F(c, "tsql_div", a =>
        {
            if (a[0] is null || a[1] is null) return null;
            if (a[0] is long x && a[1] is long y)
            {
                if (y == 0) throw new TsqlError(8134, "Divide by zero error encountered.");
                return x / y;
            }
            var dv = Values.ToDouble(a[1]!);
            if (dv == 0) throw new TsqlError(8134, "Divide by zero error encountered.");
            return Values.ToDouble(a[0]!) / dv;
        });
        F(c, "tsql_idiv", a =>
        {
            if (a[0] is null || a[1] is null) return null;
            long y = Values.ToLong(a[1]!);
            if (y == 0) throw new TsqlError(8134, "Divide by zero error encountered.");
            return Values.ToLong(a[0]!) / y;
        });
        F(c, "tsql_mod", a =>
        {
            if (a[0] is null || a[1] is null) return null;
            if (a[0] is long x && a[1] is long y) { if (y == 0) throw new TsqlError(8134, "Divide by zero error encountered."); return x % y; }
            var dv = Values.ToDecimal(a[1]!);
            if (dv == 0) throw new TsqlError(8134, "Divide by zero error encountered.");
            return (double)(Values.ToDecimal(a[0]!) % dv);
        });
        F(c, "tsql_power", a => a[0] is null || a[1] is null ? null : a[0] is long b && a[1] is long e && e >= 0 ? (long)Math.Pow(b, e) : Math.Pow(Values.ToDouble(a[0]!), Values.ToDouble(a[1]!)));
        F(c, "tsql_sqrt", a => a[0] is null ? null : Math.Sqrt(Values.ToDouble(a[0]!)));
        F(c, "tsql_ceiling", a => a[0] is null ? null : a[0] is long l ? l : Math.Ceiling(Values.ToDouble(a[0]!)));
        F(c, "tsql_floor", a => a[0] is null ? null : a[0] is long l ? l : Math.Floor(Values.ToDouble(a[0]!)));

        // session-bound functions
        F(c, "tsql_db_id", a => a[0] is null ? session.Engine.DatabaseId(session.Database) : session.Engine.DatabaseId(Values.ToStr(a[0]!)), false);
        F(c, "tsql_object_id", a => a[0] is null ? null : session.ObjectId(Values.ToStr(a[0]!), a.Length > 1 ? a[1] as string : null), false);
        F(c, "tsql_type_id", a => a[0] is null ? null : session.TypeId(Values.ToStr(a[0]!)), false);
        F(c, "tsql_object_name", a => a[0] is null ? null : session.ObjectName(Values.ToLong(a[0]!)), false);
    }

    static long _rowVersion;
    /// <summary>
    /// The next rowversion value: eight bytes, big-endian, increasing and unique across the server's
    /// databases (SQL Server counts per database) and across restarts, as it starts from the clock.
    /// </summary>
    static byte[] NextRowVersion()
    {
        long prev, next;
        do { prev = Interlocked.Read(ref _rowVersion); next = Math.Max(prev + 1, DateTime.UtcNow.Ticks); }
        while (Interlocked.CompareExchange(ref _rowVersion, next, prev) != prev);
        var bytes = BitConverter.GetBytes(next);
        if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
        return bytes;
    }

    static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }
    static string Left(string s, int n) => n < 0 ? throw new TsqlError(536, "Invalid length parameter passed to the left function.") : n >= s.Length ? s : s[..n];
    static DateTime RoundDateTime(DateTime d) => d.AddTicks(-(d.Ticks % TimeSpan.TicksPerMillisecond));

    static readonly ConcurrentDictionary<string, string> LikeCache = new();
    public static string LikeToRegex(string pattern, string? escape, bool anchored)
    {
        var sb = new System.Text.StringBuilder(anchored ? "^" : "");
        for (int i = 0; i < pattern.Length; i++)
        {
            char ch = pattern[i];
            if (escape is { Length: 1 } && ch == escape[0] && i + 1 < pattern.Length) { sb.Append(System.Text.RegularExpressions.Regex.Escape(pattern[++i].ToString())); continue; }
            switch (ch)
            {
                case '%': sb.Append(".*"); break;
                case '_': sb.Append('.'); break;
                case '[':
                    {
                        int close = pattern.IndexOf(']', i + 1);
                        if (close < 0) { sb.Append("\\["); break; }
                        var body = pattern[(i + 1)..close];
                        if (body.StartsWith('^')) body = "^" + body[1..].Replace("\\", "\\\\");
                        else body = body.Replace("\\", "\\\\");
                        sb.Append('[').Append(body).Append(']');
                        i = close; break;
                    }
                default: sb.Append(System.Text.RegularExpressions.Regex.Escape(ch.ToString())); break;
            }
        }
        if (anchored) sb.Append('$');
        return sb.ToString();
    }

    public static string NormPart(string part) => part.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => "year", "quarter" or "qq" or "q" => "quarter", "month" or "mm" or "m" => "month",
        "dayofyear" or "dy" or "y" => "dayofyear", "day" or "dd" or "d" => "day", "week" or "wk" or "ww" => "week",
        "weekday" or "dw" or "w" => "weekday", "hour" or "hh" => "hour", "minute" or "mi" or "n" => "minute",
        "second" or "ss" or "s" => "second", "millisecond" or "ms" => "millisecond", "microsecond" or "mcs" => "microsecond",
        "nanosecond" or "ns" => "nanosecond", "iso_week" or "isowk" or "isoww" => "iso_week",
        var p => throw new TsqlError(155, $"'{p}' is not a recognized datepart option.")
    };

    static DateTime D(object v) => v is string s && s.Length <= 16 && s.Contains(':') && !s.Contains('-') ? new DateTime(1900, 1, 1).Add(Values.ParseTime(s)) : Values.ParseDate(v);

    static object DateAdd(string part, long n, object date)
    {
        bool isTime = date is string ts && ts.Length <= 16 && ts.Contains(':') && !ts.Contains('-');
        var d = D(date);
        d = NormPart(part) switch
        {
            "year" => d.AddYears((int)n), "quarter" => d.AddMonths((int)n * 3), "month" => d.AddMonths((int)n),
            "dayofyear" or "day" or "weekday" => d.AddDays(n), "week" => d.AddDays(7 * n),
            "hour" => d.AddHours(n), "minute" => d.AddMinutes(n), "second" => d.AddSeconds(n),
            "millisecond" => d.AddMilliseconds(n), "microsecond" => d.AddTicks(n * 10), "nanosecond" => d.AddTicks(n / 100),
            var p => throw new TsqlError(9810, $"The datepart {p} is not supported by date function dateadd.")
        };
        return isTime ? Values.FormatTime(d.TimeOfDay) : Values.FormatDate(d);
    }

    static object DateDiff(string part, object a, object b)
    {
        var x = D(a); var y = D(b);
        long r = NormPart(part) switch
        {
            "year" => y.Year - x.Year,
            "quarter" => (y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3),
            "month" => (y.Year * 12 + y.Month) - (x.Year * 12 + x.Month),
            "dayofyear" or "day" => (long)(y.Date - x.Date).TotalDays,
            "week" => ((long)(y.Date - x.Date).TotalDays + (int)x.DayOfWeek - (int)y.DayOfWeek) / 7,
            "hour" => (long)(Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour,
            "minute" => (long)(Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute,
            "second" => (long)(Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond,
            "millisecond" => (long)(Trunc(y, TimeSpan.TicksPerMillisecond) - Trunc(x, TimeSpan.TicksPerMillisecond)) / TimeSpan.TicksPerMillisecond,
            "microsecond" => (y.Ticks - x.Ticks) / 10,
            "nanosecond" => (y.Ticks - x.Ticks) * 100,
            var p => throw new TsqlError(9810, $"The datepart {p} is not supported by date function datediff.")
        };
        return r;
    }
    static long Trunc(DateTime d, long unit) => d.Ticks / unit * unit;

    static object DatePart(string part, object date)
    {
        var d = D(date);
        // Week and weekday always take Sunday as the first day, so Sunday gives weekday 1 and
        // Saturday gives 7. SET DATEFIRST has no effect here, whereas SQL Server shifts both parts
        // by the session's DATEFIRST setting.
        return NormPart(part) switch
        {
            "year" => (long)d.Year, "quarter" => (long)((d.Month - 1) / 3 + 1), "month" => (long)d.Month,
            "dayofyear" => (long)d.DayOfYear, "day" => (long)d.Day,
            "week" => (long)((d.DayOfYear - 1 + (int)new DateTime(d.Year, 1, 1).DayOfWeek) / 7 + 1),
            "weekday" => (long)((int)d.DayOfWeek + 1), "hour" => (long)d.Hour, "minute" => (long)d.Minute, "second" => (long)d.Second,
            "millisecond" => (long)d.Millisecond, "microsecond" => d.Ticks % TimeSpan.TicksPerSecond / 10, "nanosecond" => d.Ticks % TimeSpan.TicksPerSecond * 100,
            "iso_week" => (long)ISOWeek.GetWeekOfYear(d),
            _ => 0L
        };
    }

    static object DateName(string part, object date)
    {
        var d = D(date);
        return NormPart(part) switch
        {
            "month" => d.ToString("MMMM", Inv),
            "weekday" => d.ToString("dddd", Inv),
            var p => Convert.ToString(DatePart(p, date), Inv) ?? ""
        };
    }
}

// Stands in for Microsoft SQL Server: T-SQL built-in functions registered as SQLite functions.
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStub;

public static class Funcs
{
    static readonly CultureInfo IC = CultureInfo.InvariantCulture;
    static readonly Random Rng = new();

    static object N(object v) => v is DBNull ? null : v;
    static bool IsNum(object v) => v is long or double or decimal;

    /// <summary>T-SQL '+': concatenation when both sides are strings, otherwise arithmetic (a date plus a number adds days).</summary>
    public static object Add(object a, object b)
    {
        a = N(a); b = N(b);
        if (a == null || b == null) return null;
        if (a is string sa && b is string sb) return sa + sb;
        if (a is string da && IsNum(b) && Conv.Date(da) is DateTime d1 && da.Length >= 8 && da.Contains('-')) return Conv.DtText(d1.AddDays(Conv.Dbl(b).Value));
        return Arith(a, b, '+');   // a string beside a number converts to the number, as in SQL Server
    }

    /// <summary>T-SQL '-': a date minus a number takes days off.</summary>
    public static object Sub(object a, object b) => N(a) is string da && IsNum(N(b)) && da.Length >= 8 && da.Contains('-') && Conv.Date(da) is DateTime d
        ? Conv.DtText(d.AddDays(-Conv.Dbl(b).Value)) : Arith(a, b, '-');

    public static object Arith(object a, object b, char op)
    {
        a = N(a); b = N(b);
        if (a == null || b == null) return null;
        if (a is string sa) a = Conv.Num(sa.Trim() == "" ? "0" : sa.Trim());
        if (b is string sb) b = Conv.Num(sb.Trim() == "" ? "0" : sb.Trim());
        if (a is long x && b is long y) return op switch { '+' => x + y, '-' => x - y, '*' => x * y, _ => y == 0 ? throw new SqlError("Divide by zero error encountered.", 8134) : x / y };
        double p = Conv.Dbl(a).Value, q = Conv.Dbl(b).Value;
        // A double divided by zero gives infinity or NaN here, and long results wrap on overflow;
        // SQL Server raises divide-by-zero and arithmetic overflow errors instead.
        return op switch { '+' => p + q, '-' => p - q, '*' => p * q, _ => p / q };
    }

    static string S(object v) => Conv.Str(N(v));
    static DateTime? D(object v) => Conv.Date(N(v));
    static long L(object v) => Conv.Long(N(v)) ?? 0;

    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "year", "qq" or "q" or "quarter" => "quarter", "mm" or "m" or "month" => "month",
        "dy" or "y" or "dayofyear" => "dayofyear", "dd" or "d" or "day" => "day", "wk" or "ww" or "week" => "week", "dw" or "w" or "weekday" => "weekday",
        "hh" or "hour" => "hour", "mi" or "n" or "minute" => "minute", "ss" or "s" or "second" => "second", "ms" or "millisecond" => "millisecond", var x => x,
    };

    static object DateAdd(string p, double n, DateTime d) => Conv.DtText(Part(p) switch
    {
        "year" => d.AddYears((int)n), "quarter" => d.AddMonths(3 * (int)n), "month" => d.AddMonths((int)n), "week" => d.AddDays(7 * (int)n),
        "hour" => d.AddHours((int)n), "minute" => d.AddMinutes((int)n), "second" => d.AddSeconds((int)n), "millisecond" => d.AddMilliseconds((int)n),
        _ => d.AddDays((int)n),
    });

    static long DateDiff(string p, DateTime a, DateTime b) => Part(p) switch
    {
        "year" => b.Year - a.Year,
        "quarter" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
        "month" => (b.Year - a.Year) * 12 + b.Month - a.Month,
        "week" => (long)Math.Floor((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7),
        "hour" => (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour,
        "minute" => (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute,
        "second" => (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond,
        "millisecond" => (long)(b - a).TotalMilliseconds,
        _ => (long)(b.Date - a.Date).TotalDays,
    };
    static long Trunc(DateTime d, long unit) => d.Ticks - d.Ticks % unit;

    static long DatePart(string p, DateTime d) => Part(p) switch
    {
        "year" => d.Year, "quarter" => (d.Month - 1) / 3 + 1, "month" => d.Month, "dayofyear" => d.DayOfYear, "day" => d.Day,
        "week" => CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday),
        "weekday" => (int)d.DayOfWeek + 1, "hour" => d.Hour, "minute" => d.Minute, "second" => d.Second, "millisecond" => d.Millisecond, _ => 0,
    };

    /// <summary>A LIKE pattern as a regex: % _ and the classes [abc] [a-c] [^a] (so [%] [_] [[] are literal), the escape character quoting the next one.</summary>
    static string LikeToRegex(string p, string esc = null) => "^" + Regex.Replace(p, (esc == null ? "" : Regex.Escape(esc) + "(.)|") + @"\[\^?\]?[^\]]*\]|[%_]|.", m => m.Groups[1].Success ? Regex.Escape(m.Groups[1].Value)
        : m.Value switch { "%" => ".*", "_" => ".", _ => m.Length > 2 ? "[" + m.Value[1..^1].Replace("\\", "\\\\").Replace("[", "\\[") + "]" : Regex.Escape(m.Value) }) + "$";

    public static void Register(Session s)
    {
        var c = s.Conn;
        void F(string name, Func<object[], object> f, bool det = true) =>
            c.CreateFunction<object>(name, args => { var a = args.Select(N).ToArray(); var r = f(a); return r == null ? DBNull.Value : Conv.Bind(r); }, det);

        F("getdate", a => Conv.DtText(DateTime.Now), false);
        F("newid", a => Guid.NewGuid().ToString().ToUpperInvariant(), false);
        // A seed argument is ignored here, unlike SQL Server, where RAND(seed) gives the same
        // value for the same seed.
        F("rand", a => Rng.NextDouble(), false);
        F("__add", a => Add(a[0], a[1]));
        F("__sub", a => Sub(a[0], a[1]));
        F("__convert", a => Conv.To(a[1], (string)a[0], a.Length > 2 && a[2] != null ? (int)L(a[2]) : -1));
        F("__dt", a => a[0] is string x && Conv.Date(x) is DateTime d ? Conv.DtText(d) : a[0]);
        F("len", a => S(a[0])?.TrimEnd(' ').Length);
        // Text counts UTF-8 bytes here, so N'abc' gives 3, while SQL Server counts two bytes per
        // nvarchar character and gives 6; numbers give their text length, not their storage size.
        F("datalength", a => a[0] is byte[] b ? b.Length : a[0] is string x ? System.Text.Encoding.UTF8.GetByteCount(x) : S(a[0])?.Length);
        F("charindex", a =>
        {
            var sub = S(a[0]); var str = S(a[1]); if (sub == null || str == null) return null;
            int st = a.Length > 2 ? Math.Max(0, (int)L(a[2]) - 1) : 0; if (st > str.Length) return 0L;
            return (long)(str.IndexOf(sub, st, StringComparison.OrdinalIgnoreCase) + 1);
        });
        // Leading and trailing % are stripped and the pattern is found anywhere, so 'ab' is found
        // in 'xab'; in SQL Server a pattern without % must match the whole string, which gives 0
        // there.
        F("patindex", a =>
        {
            var p = S(a[0]); var str = S(a[1]); if (p == null || str == null) return null;
            var rx = LikeToRegex(p.TrimStart('%').TrimEnd('%'));
            var m = Regex.Match(str, rx.Substring(1, rx.Length - 2), RegexOptions.IgnoreCase);
            return m.Success ? m.Index + 1L : 0L;
        });
        F("like", a => a[0] == null || a[1] == null ? null : Regex.IsMatch(S(a[1]), LikeToRegex(S(a[0]), a.Length > 2 ? S(a[2]) : null), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant) ? 1L : 0L);   // T-SQL LIKE (SQLite's has no [...] classes)
        // A negative length gives an empty string here, in LEFT and RIGHT alike; SQL Server raises
        // an invalid length error.
        F("__left", a => S(a[0]) is string x ? x.Substring(0, (int)Math.Clamp(L(a[1]), 0, x.Length)) : null);
        F("__right", a => S(a[0]) is string x ? x.Substring(x.Length - (int)Math.Clamp(L(a[1]), 0, x.Length)) : null);
        F("stuff", a =>
        {
            var x = S(a[0]); if (x == null) return null; int st = (int)L(a[1]) - 1, n = (int)L(a[2]);
            if (st < 0 || st > x.Length) return null;
            return x.Substring(0, st) + (S(a[3]) ?? "") + x.Substring(Math.Min(x.Length, st + n));
        });
        // A negative count gives an empty string here, where SQL Server gives NULL; SPACE below
        // does the same and also turns a NULL count into an empty string.
        F("replicate", a => S(a[0]) is string x ? string.Concat(Enumerable.Repeat(x, (int)Math.Max(0, L(a[1])))) : null);
        F("space", a => new string(' ', (int)Math.Max(0, L(a[0]))));
        F("reverse", a => S(a[0]) is string x ? new string(x.Reverse().ToArray()) : null);
        // A number too wide for the length grows past it here, where SQL Server fills the result
        // with asterisks.
        F("str", a => a[0] == null ? null : Math.Round(Conv.Dbl(a[0]).Value, a.Length > 2 ? (int)L(a[2]) : 0).ToString("F" + (a.Length > 2 ? L(a[2]) : 0), IC).PadLeft(a.Length > 1 ? (int)L(a[1]) : 10));
        F("quotename", a => S(a[0]) is string x ? "[" + x.Replace("]", "]]") + "]" : null);
        F("concat", a => string.Concat(a.Select(x => S(x) ?? "")));
        F("ascii", a => S(a[0]) is string x && x.Length > 0 ? (long)x[0] : null);
        F("nchar", a => a[0] == null ? null : ((char)L(a[0])).ToString());
        F("format", a => a[0] == null ? null : D(a[0]) is DateTime d && a[0] is string ? d.ToString(S(a[1]), IC) : Conv.Dec(a[0]).Value.ToString(S(a[1]), IC));
        // Only text that .NET parses as a float counts, so '$' or '-' give 0 here but 1 in SQL
        // Server.
        F("isnumeric", a => a[0] is long or double ? 1L : S(a[0]) is string x && double.TryParse(x, NumberStyles.Float, IC, out _) ? 1L : 0L);
        F("isdate", a => S(a[0]) is string x && Conv.Date(x) != null ? 1L : 0L);
        F("year", a => D(a[0])?.Year);
        F("month", a => D(a[0])?.Month);
        F("day", a => D(a[0])?.Day);
        F("eomonth", a => D(a[0]) is DateTime d ? Conv.DtText(new DateTime(d.Year, d.Month, 1).AddMonths(1 + (int)(a.Length > 1 ? L(a[1]) : 0)).AddDays(-1)) : null);
        F("dateadd", a => D(a[2]) is DateTime d ? DateAdd(S(a[0]), Conv.Dbl(a[1]) ?? 0, d) : null);
        F("datediff", a => D(a[1]) is DateTime x && D(a[2]) is DateTime y ? DateDiff(S(a[0]), x, y) : null);
        F("datepart", a => D(a[1]) is DateTime d ? DatePart(S(a[0]), d) : null);
        F("datename", a => D(a[1]) is DateTime d ? Part(S(a[0])) switch { "month" => d.ToString("MMMM", IC), "weekday" => d.DayOfWeek.ToString(), var p => DatePart(p, d).ToString(IC) } : null);
        F("ceiling", a => a[0] is long ? a[0] : a[0] == null ? null : Math.Ceiling(Conv.Dbl(a[0]).Value));
        F("floor", a => a[0] is long ? a[0] : a[0] == null ? null : Math.Floor(Conv.Dbl(a[0]).Value));
        F("round", a =>
        {
            if (a[0] == null) return null; int n = a.Length > 1 ? (int)L(a[1]) : 0; bool tr = a.Length > 2 && L(a[2]) != 0;
            if (a[0] is long lv && n >= 0) return lv;
            var m = Conv.Dec(a[0]).Value; var f = (decimal)Math.Pow(10, n);
            var r = tr ? decimal.Truncate(m * f) / f : Math.Round(m * f, MidpointRounding.AwayFromZero) / f;
            return (double)r;
        });
        F("power", a => a[0] == null || a[1] == null ? null : Math.Pow(Conv.Dbl(a[0]).Value, Conv.Dbl(a[1]).Value));
        F("sqrt", a => a[0] == null ? null : Math.Sqrt(Conv.Dbl(a[0]).Value));
        F("square", a => a[0] == null ? null : Math.Pow(Conv.Dbl(a[0]).Value, 2));
        F("sign", a => a[0] == null ? null : (long)Math.Sign(Conv.Dbl(a[0]).Value));
        F("log", a => a[0] == null ? null : a.Length > 1 ? Math.Log(Conv.Dbl(a[0]).Value, Conv.Dbl(a[1]).Value) : Math.Log(Conv.Dbl(a[0]).Value));
        F("log10", a => a[0] == null ? null : Math.Log10(Conv.Dbl(a[0]).Value));
        F("exp", a => a[0] == null ? null : Math.Exp(Conv.Dbl(a[0]).Value));
        F("pi", a => Math.PI);
        F("db_name", a => s.Db, false);
        foreach (var n in new[] { "suser_name", "suser_sname", "user_name", "host_name", "app_name", "system_user" }) F(n, a => "sa");
        // Ids are hashes of the lowercased name, and .NET randomizes string hashes per process, so
        // they change between runs, unlike SQL Server's stored ids.
        F("__objid", a =>
        {
            var (name, temp, _) = Session.Name(Lexer.Lex(S(a[0]) ?? ""), 0);
            using var cmd = c.CreateCommand();
            cmd.CommandText = temp ? "SELECT 1 FROM sqlite_temp_master WHERE name = $n COLLATE NOCASE"
                : "SELECT 1 FROM sqlite_master WHERE name = $n COLLATE NOCASE UNION ALL SELECT 1 FROM __procs WHERE name = $n";
            cmd.Parameters.AddWithValue("$n", name);
            return cmd.ExecuteScalar() == null ? null : (long)(uint)name.ToLowerInvariant().GetHashCode() & 0x3FFFFFFF;
        }, false);
        F("__hashid", a => a[0] == null ? null : (long)(uint)S(a[0]).ToLowerInvariant().GetHashCode() & 0x3FFFFFFF);   // the id of an object known to exist
        F("objectproperty", a =>   // IsUserTable / IsView / IsProcedure of an object_id
        {
            if (a[0] == null) return null;
            using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT name, CASE type WHEN 'table' THEN 'U' ELSE 'V' END FROM sqlite_master WHERE type IN ('table','view') UNION ALL SELECT name, kind FROM __procs";
            using var r = cmd.ExecuteReader();
            while (r.Read())
                if (((long)(uint)r.GetString(0).ToLowerInvariant().GetHashCode() & 0x3FFFFFFF) == Conv.Long(a[0]))
                    return (S(a[1]) ?? "").ToLowerInvariant() switch { "isusertable" => r.GetString(1) == "U" ? 1L : 0L, "isview" => r.GetString(1) == "V" ? 1L : 0L, "isprocedure" => r.GetString(1) == "P" ? 1L : 0L, _ => null };
            return null;
        }, false);
    }
}

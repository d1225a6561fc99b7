// Stands in for Microsoft SQL Server: T-SQL types, value conversion and result-column typing over SQLite values.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

public enum TK { Int, Bit, Flt, Dec, Dt, Str, Bin, Guid }

/// <summary>A TDS column/parameter type: Len is bytes for numbers, -1 for (max) strings/binaries.</summary>
public sealed record ColType(TK Kind, int Len = 0, byte Prec = 38, byte Scale = 0)
{
    public static readonly ColType Int4 = new(TK.Int, 4), Int8 = new(TK.Int, 8), NStr = new(TK.Str, 4000), Bin = new(TK.Bin, 8000),
        Flt8 = new(TK.Flt, 8), Dt = new(TK.Dt, 8), Bit = new(TK.Bit, 1), Guid = new(TK.Guid, 16);
}
public sealed class Col { public string Name, Decl; public ColType Type; public bool Identity; public Col(string n, ColType t) { Name = n; Type = t; } }
public sealed class ResultSet { public List<Col> Cols = new(); public List<object[]> Rows = new(); public List<object[]> Raw = new(); }

public static class Conv
{
    public const string DtFmt = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly CultureInfo IC = CultureInfo.InvariantCulture;
    static readonly string[] DtFormats = { DtFmt, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyyMMdd HH:mm:ss", "yyyy/M/d H:mm:ss", "yyyy/M/d" };

    public static DateTime? Date(object v)
    {
        switch (v)
        {
            case null or DBNull: return null;
            case DateTime d: return d;
            case long l: return new DateTime(1900, 1, 1).AddDays(l);
            case double f: return new DateTime(1900, 1, 1).AddDays(f);
            case string s:
                s = s.Trim();
                if (DateTime.TryParseExact(s, DtFormats, IC, DateTimeStyles.AllowWhiteSpaces, out var d1)) return d1;
                if (DateTime.TryParse(s, IC, DateTimeStyles.AllowWhiteSpaces, out var d2)) return d2;
                if (DateTime.TryParse(s, CultureInfo.GetCultureInfo("zh-CN"), DateTimeStyles.AllowWhiteSpaces, out var d3)) return d3;
                return null;
        }
        return null;
    }
    public static string DtText(DateTime d) => d.ToString(DtFmt, IC);

    public static object Num(string s) => long.TryParse(s, NumberStyles.Integer, IC, out var l) ? (object)l : double.TryParse(s, NumberStyles.Float, IC, out var d) ? d
        : throw new SqlError($"Conversion failed when converting the varchar value '{s}' to data type int.", 245);

    public static long? Long(object v) => v switch
    {
        null or DBNull => null,
        long l => l, int i => i, bool b => b ? 1 : 0,
        double d => (long)Math.Truncate(d), decimal m => (long)decimal.Truncate(m),
        string s when long.TryParse(s.Trim(), NumberStyles.Integer, IC, out var l2) => l2,
        string s when s.Trim() == "" => 0,
        string s when double.TryParse(s.Trim(), NumberStyles.Float, IC, out var d2) => (long)d2,
        string s => throw new SqlError($"Conversion failed when converting the varchar value '{s}' to data type int.", 245),
        _ => Convert.ToInt64(v, IC),
    };
    public static double? Dbl(object v) => v switch
    {
        null or DBNull => null, double d => d, long l => l, decimal m => (double)m,
        string s when double.TryParse(s.Trim(), NumberStyles.Float, IC, out var d2) => d2,
        string s => throw new SqlError($"Error converting data type varchar to numeric.", 8114),
        _ => Convert.ToDouble(v, IC),
    };
    public static decimal? Dec(object v) => v switch
    {
        null or DBNull => null, decimal m => m, long l => l, double d => (decimal)d,
        string s when decimal.TryParse(s.Trim(), NumberStyles.Float, IC, out var m2) => m2,
        string s => throw new SqlError($"Error converting data type varchar to numeric.", 8114),
        _ => Convert.ToDecimal(v, IC),
    };
    public static string Str(object v) => v switch
    {
        null or DBNull => null, string s => s,
        double d => d.ToString("R", IC), decimal m => m.ToString(IC), DateTime dt => DtText(dt),
        byte[] b => System.Text.Encoding.Unicode.GetString(b), _ => Convert.ToString(v, IC),
    };

    /// <summary>Converts a value to a T-SQL type; the result is a value SQLite can hold (long, double, decimal, string, byte[]).</summary>
    public static object To(object v, string type, int style = -1)
    {
        if (v is DBNull) v = null;
        if (type == null || v == null) return v;
        int bar = type.IndexOf('|'), dp = bar > 0 ? int.Parse(type[(bar + 1)..]) : -1; if (bar > 0) type = type[..bar];   // "varchar|2": text of a decimal of scale 2
        var bt = Typing.Base(type);
        var args = type.Contains('(') ? type.Substring(type.IndexOf('(') + 1).TrimEnd(')').Split(',') : Array.Empty<string>();
        switch (bt)
        {
            // Values outside the target's range pass through as any long here, unlike SQL Server,
            // which raises an arithmetic overflow for, say, 300 cast to tinyint.
            case "int": case "bigint": case "smallint": case "tinyint": return Long(v);
            case "bit": return v is string bs ? (bs.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : bs.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) ? 0L : (Long(bs) != 0 ? 1L : 0L)) : (Long(v) != 0 ? 1L : 0L);
            case "decimal": case "numeric": case "money": case "smallmoney":
                {
                    // Only the scale is applied: a value too large for the declared precision is
                    // kept here, where SQL Server raises an arithmetic overflow.
                    var m = Dec(v).Value; int sc = bt.EndsWith("money") ? 4 : args.Length > 1 ? int.Parse(args[1]) : args.Length == 1 ? 0 : (bt == "decimal" || bt == "numeric" ? 0 : 4);
                    return Math.Round(m, sc, MidpointRounding.AwayFromZero);
                }
            case "float": case "real": case "double": return Dbl(v);
            case "datetime": case "smalldatetime": case "datetime2": case "datetimeoffset":
                return Date(v) is DateTime d ? DtText(d) : throw new SqlError("Conversion failed when converting date and/or time from character string.", 241);
            case "date":
                return Date(v) is DateTime d2 ? DtText(d2.Date) : throw new SqlError("Conversion failed when converting date and/or time from character string.", 241);
            // Any text is accepted and upper-cased here, while SQL Server fails the conversion of
            // a string that is not a valid uniqueidentifier.
            case "uniqueidentifier": return Str(v)?.ToUpperInvariant();
            case "binary": case "varbinary": case "image": case "timestamp": case "rowversion":
                // Text becomes UTF-8 bytes and any number eight big-endian bytes, with no
                // truncation to binary(n). SQL Server uses the string's own encoding and the
                // number's own size, so an int gives four bytes.
                return v is byte[] ? v : v is string s2 ? System.Text.Encoding.UTF8.GetBytes(s2) : BitConverter.GetBytes(Long(v).Value).Reverse().ToArray();
            case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname": case "xml": case "sql_variant":
                {
                    string s;
                    if (style >= 0 && v is string ds && Date(ds) is DateTime dd && Regex.IsMatch(ds, @"^\d{4}-\d\d-\d\d")) s = DateStyle(dd, style);
                    else s = dp >= 0 && v is long or double or decimal ? Math.Round(Dec(v).Value, dp, MidpointRounding.AwayFromZero).ToString("F" + dp, IC) : Str(v);
                    int n = args.Length == 1 && int.TryParse(args[0], out var nn) && nn > 0 ? nn : (args.Length == 0 && bt is "char" or "varchar" or "nchar" or "nvarchar" ? 30 : int.MaxValue);
                    return s.Length > n ? s.Substring(0, n) : s;
                }
        }
        return v;
    }

    /// <summary>
    /// Styles without a case here, such as 4 or 104, fall back to the style-100 layout, which SQL
    /// Server formats differently. That fallback also pads the day with a zero, where SQL Server
    /// pads it with a space.
    /// </summary>
    static string DateStyle(DateTime d, int style) => (style % 100) switch
    {
        1 => d.ToString(style >= 100 ? "MM/dd/yyyy" : "MM/dd/yy", IC),
        2 => d.ToString(style >= 100 ? "yyyy.MM.dd" : "yy.MM.dd", IC),
        3 => d.ToString(style >= 100 ? "dd/MM/yyyy" : "dd/MM/yy", IC),
        8 or 24 => d.ToString("HH:mm:ss", IC),
        11 => d.ToString(style >= 100 ? "yyyy/MM/dd" : "yy/MM/dd", IC),
        12 => d.ToString(style >= 100 ? "yyyyMMdd" : "yyMMdd", IC),
        14 => d.ToString("HH:mm:ss:fff", IC),
        20 => d.ToString("yyyy-MM-dd HH:mm:ss", IC),
        21 or 25 => d.ToString(DtFmt, IC),
        23 => d.ToString("yyyy-MM-dd", IC),
        26 => d.ToString("yyyy-MM-ddTHH:mm:ss.fff", IC),
        _ => d.ToString("MMM dd yyyy h:mmtt", IC),
    };

    /// <summary>A value as SQLite binds it.</summary>
    public static object Bind(object v) => v switch
    {
        null => DBNull.Value, decimal m => (double)m, bool b => b ? 1L : 0L, int i => (long)i, short s => (long)s, byte y => (long)y,
        DateTime d => DtText(d), Guid g => g.ToString().ToUpperInvariant(), float f => (double)f, _ => v,
    };
}

public static class Typing
{
    public static string Base(string type) { type = type.ToLowerInvariant().Trim(); int p = type.IndexOf('('); return (p < 0 ? type : type.Substring(0, p)).Trim(); }

    public static ColType Map(string type)
    {
        var b = Base(type);
        var args = type.Contains('(') ? type.Substring(type.IndexOf('(') + 1).TrimEnd(')').Split(',') : Array.Empty<string>();
        int len = args.Length > 0 && int.TryParse(args[0], out var l) ? l : 0;
        return b switch
        {
            "int" or "integer" => ColType.Int4, "bigint" => ColType.Int8, "smallint" => new ColType(TK.Int, 2), "tinyint" => new ColType(TK.Int, 1),
            "bit" => ColType.Bit, "float" or "double" => ColType.Flt8, "real" or "single" => new ColType(TK.Flt, 4),
            "decimal" or "numeric" => new ColType(TK.Dec, 17, (byte)(len > 0 ? len : 18), (byte)(args.Length > 1 ? int.Parse(args[1]) : 0)),
            "money" or "smallmoney" => new ColType(TK.Dec, 17, 19, 4),
            "datetime" or "smalldatetime" or "date" or "datetime2" or "datetimeoffset" => ColType.Dt,
            "uniqueidentifier" => ColType.Guid,
            "binary" or "varbinary" => new ColType(TK.Bin, len < 0 || len > 8000 ? -1 : len == 0 ? 8000 : len),
            "image" or "timestamp" or "rowversion" => new ColType(TK.Bin, -1),
            "text" or "ntext" or "xml" => new ColType(TK.Str, -1),
            "char" or "varchar" or "nchar" or "nvarchar" or "sysname" => new ColType(TK.Str, len < 0 || len > 4000 ? -1 : len == 0 ? 4000 : len),
            _ => null,
        };
    }

    static readonly Dictionary<string, Dictionary<string, string>> idents = new(StringComparer.OrdinalIgnoreCase);
    public static void Forget(Session s) { lock (idents) idents.Remove(s.Db); }
    /// <summary>A column's T-SQL type from its SQLite declaration: an INTEGER (IDENTITY) column is int or bigint, as __ident says.</summary>
    public static string Declared(Session s, string table, string col, string type) => type == "INTEGER" ? IdentType(s, table, col) ?? "bigint" : type;

    public static string IdentType(Session s, string table, string col)
    {
        if (s.TempIdent.TryGetValue(table, out var tt)) return tt;
        Dictionary<string, string> d;
        lock (idents)
            if (!idents.TryGetValue(s.Db, out d))
            {
                d = new(StringComparer.OrdinalIgnoreCase);
                using var c = s.Conn.CreateCommand(); c.CommandText = "SELECT tbl, col, type FROM __ident";
                using var r = c.ExecuteReader();
                while (r.Read()) d[r.GetString(0) + "." + r.GetString(1)] = r.GetString(2);
                idents[s.Db] = d;
            }
        return d.TryGetValue(table + "." + col, out var t) ? t : null;
    }

    static readonly Regex IdRx = new(@"^[\p{L}_][\p{L}\p{N}_$#@]*$");
    static readonly Regex DtRx = new(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$");

    public static ResultSet Read(Session s, SqliteDataReader r, bool metaOnly, long limit, string[] types = null)
    {
        int n = r.FieldCount; var rs = new ResultSet(); var decl = new string[n];
        System.Data.DataTable schema = null;
        for (int i = 0; i < n; i++)
        {
            string d = null; try { d = r.GetDataTypeName(i); } catch { }
            if (d is "REAL" or "TEXT" or "BLOB") d = null;
            bool dec = d != null && Base(d) is "decimal" or "numeric";   // the reader drops a decimal column's (precision, scale): its declaration has them
            if (d == "INTEGER" || dec)
            {
                d = null;
                try
                {
                    schema ??= r.GetSchemaTable();
                    var row = schema.Rows[i];
                    if (row["BaseColumnName"] is string bc && row["BaseTableName"] is string bt) d = dec ? s.TableInfo(bt, false).First(c => c.name.Equals(bc, StringComparison.OrdinalIgnoreCase)).type : IdentType(s, bt, bc) ?? "bigint";
                }
                catch { }
            }
            decl[i] = d;
            var name = r.GetName(i);
            rs.Cols.Add(new Col(IdRx.IsMatch(name) ? name : "", null) { Decl = d });
        }
        if (!metaOnly)
            while (r.Read())
            {
                if (limit > 0 && rs.Raw.Count >= limit) break;
                var v = new object[n];
                for (int i = 0; i < n; i++) v[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                rs.Raw.Add(v);
            }
        for (int i = 0; i < n; i++)
        {
            var t = Map(decl[i] ?? (types != null && i < types.Length ? types[i] : null) ?? "");
            t ??= Infer(rs.Raw, i);
            if (t.Kind == TK.Str && t.Len != -1 && rs.Raw.Any(v => v[i] is string x && x.Length > 4000)) t = new ColType(TK.Str, -1);
            // Every string column with a length is reported as nvarchar(4000), so varchar(10) does
            // not keep its declared type and length as it does in SQL Server.
            if (t.Kind == TK.Str && t.Len > 0) t = ColType.NStr;
            if (t.Kind == TK.Bin && t.Len != -1 && rs.Raw.Any(v => v[i] is byte[] b && b.Length > 8000)) t = new ColType(TK.Bin, -1);
            if (t.Kind == TK.Dec && decl[i] == null)   // a column keeps its declared precision and scale (decimal(18,2): 1.00); an expression its type's scale or more, as its values need
            {
                int sc = 0;
                foreach (var v in rs.Raw) if (v[i] != null && Conv.Dec(SafeDec(v[i])) is decimal m) sc = Math.Max(sc, (decimal.GetBits(m)[3] >> 16) & 0xFF);
                // Decimal expressions always get precision 38 here, while SQL Server derives an
                // expression's precision from its operands.
                t = new ColType(TK.Dec, 17, 38, (byte)Math.Max(t.Scale, Math.Min(sc, 12)));
            }
            rs.Cols[i].Type = t;
        }
        foreach (var raw in rs.Raw)
        {
            var v = new object[n];
            for (int i = 0; i < n; i++) v[i] = Clr(raw[i], rs.Cols[i].Type);
            rs.Rows.Add(v);
        }
        return rs;
    }

    static object SafeDec(object v) { try { return Conv.Dec(v); } catch { return null; } }

    static ColType Infer(List<object[]> rows, int i)
    {
        bool lng = false, dbl = false, str = false, bin = false, big = false, dt = true;
        foreach (var r in rows)
            switch (r[i])
            {
                case null: break;
                case long l: lng = true; dt = false; if (l > int.MaxValue || l < int.MinValue) big = true; break;
                case double: dbl = true; dt = false; break;
                case string s: str = true; if (!DtRx.IsMatch(s)) dt = false; break;
                case byte[]: bin = true; dt = false; break;
            }
        if (str) return dt ? ColType.Dt : ColType.NStr;
        if (bin) return ColType.Bin;
        if (dbl) return ColType.Flt8;
        if (lng) return big ? ColType.Int8 : ColType.Int4;
        return rows.Count == 0 ? ColType.NStr : ColType.Int4;   // an empty result gives no evidence: text takes any value
    }

    /// <summary>A SQLite value as the CLR value of the column type (DBNull when it cannot convert).</summary>
    public static object Clr(object v, ColType t)
    {
        if (v == null || v is DBNull) return DBNull.Value;
        try
        {
            switch (t.Kind)
            {
                case TK.Int:
                    var l = Conv.Long(v).Value;
                    return t.Len switch { 1 => (object)(byte)l, 2 => (short)l, 4 => (int)l, _ => l };
                case TK.Bit: return Conv.Long(Conv.To(v, "bit")) != 0;
                case TK.Flt: return t.Len == 4 ? (object)(float)Conv.Dbl(v).Value : Conv.Dbl(v).Value;
                case TK.Dec: return Math.Round(Conv.Dec(v).Value, t.Scale, MidpointRounding.AwayFromZero);
                case TK.Dt: return Conv.Date(v) is DateTime d ? d : DBNull.Value;
                case TK.Guid: return v is byte[] g && g.Length == 16 ? new Guid(g) : Guid.TryParse(Conv.Str(v), out var gg) ? gg : DBNull.Value;
                case TK.Bin: return v is byte[] ? v : System.Text.Encoding.Unicode.GetBytes(Conv.Str(v));
                default: return Conv.Str(v);
            }
        }
        catch (Exception) { return DBNull.Value; }
    }
}

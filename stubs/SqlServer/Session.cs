// Stands in for Microsoft SQL Server: one client session, running T-SQL statements on SQLite.
using System.Data;
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

public sealed class Var { public string Type; public object Value; }
public sealed class Scope
{
    public Dictionary<string, Var> Vars = new();
    public Dictionary<string, string> Tables = new();   // table variable -> temp table
    public object Ret; public bool IsFunction;
}
public enum Flow { Next, Break, Continue, Return }

/// <summary>Receives what statements produce.</summary>
public abstract class Sink
{
    public abstract void Result(ResultSet rs);
    public abstract void Done(long? count, bool select = false);
    public virtual void Tran(string kind) { }
}
public sealed class CaptureSink : Sink
{
    public List<ResultSet> Sets = new();
    public override void Result(ResultSet rs) => Sets.Add(rs);
    public override void Done(long? count, bool select) { }
}

public sealed partial class Session : IDisposable
{
    public static string DataDir;
    public SqliteConnection Conn;
    public string Db, LoginDb;
    public int TranCount;
    public bool NoCount, FmtOnly;
    public long RowLimit, Identity, RowCount;
    public Sink Out = new CaptureSink();
    public string ErrMsg; public int ErrNum;
    int seq;
    readonly HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> savepoints = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, string> TempIdent = new(StringComparer.OrdinalIgnoreCase);

    public static string DbPath(string db) => Path.Combine(DataDir, db.ToLowerInvariant() + ".sqlite");

    public void Open(string db)
    {
        if (string.IsNullOrEmpty(db)) db = "master";
        Conn?.Dispose(); attached.Clear(); TempIdent.Clear();
        Ensure(db);
        Conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DbPath(db), Pooling = false, DefaultTimeout = 30 }.ToString());
        Conn.Open();
        Db = db; LoginDb ??= db;
        NonQuery("PRAGMA busy_timeout=30000");
        RegisterFunctions();
        InstallTriggers();
    }

    static readonly object ensureLock = new();
    static readonly HashSet<string> ensured = new(StringComparer.OrdinalIgnoreCase);
    static void Ensure(string db)
    {
        lock (ensureLock)
        {
            if (!ensured.Add(db)) return;
            using var c = new SqliteConnection("Data Source=" + DbPath(db) + ";Pooling=False");
            c.Open();
            using var cmd = c.CreateCommand();
            // These catalog views give every object one fixed crdate and a uid of 1, whereas SQL
            // Server records each object's creation time and owner.
            cmd.CommandText = @"PRAGMA journal_mode=WAL;
CREATE TABLE IF NOT EXISTS __procs(name TEXT PRIMARY KEY COLLATE NOCASE, kind TEXT, def TEXT);
CREATE TABLE IF NOT EXISTS __ident(tbl TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE, type TEXT, PRIMARY KEY(tbl, col));
CREATE VIEW IF NOT EXISTS sysobjects AS
  SELECT name COLLATE NOCASE AS name, __hashid(name) AS id, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS xtype, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type, 1 AS uid, '2000-01-01 00:00:00.000' AS crdate
  FROM sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '\_\_%' ESCAPE '\'
  UNION ALL SELECT name, __hashid(name), kind, kind, 1, '2000-01-01 00:00:00.000' FROM __procs;
CREATE VIEW IF NOT EXISTS sys_objects AS SELECT name, id AS object_id, type, 1 AS schema_id FROM sysobjects;
CREATE VIEW IF NOT EXISTS sys_tables AS SELECT name, id AS object_id, 1 AS schema_id FROM sysobjects WHERE xtype = 'U';
CREATE VIEW IF NOT EXISTS sys_views AS SELECT name, id AS object_id FROM sysobjects WHERE xtype = 'V';
CREATE VIEW IF NOT EXISTS sys_procedures AS SELECT name, id AS object_id FROM sysobjects WHERE xtype = 'P';
CREATE VIEW IF NOT EXISTS information_schema_tables AS SELECT 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE xtype WHEN 'U' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE FROM sysobjects WHERE xtype IN ('U','V');
CREATE VIEW IF NOT EXISTS information_schema_columns AS SELECT 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, lower(p.type) AS DATA_TYPE, CASE p.""notnull"" WHEN 1 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE
  FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name NOT LIKE '\_\_%' ESCAPE '\';
CREATE VIEW IF NOT EXISTS systypes AS SELECT column1 AS name, column2 AS xtype, column3 AS length FROM (VALUES ('bigint',127,8),('int',56,4),('smallint',52,2),('tinyint',48,1),('bit',104,1),('decimal',106,17),('numeric',108,17),('money',60,8),('float',62,8),('real',59,4),('datetime',61,8),('smalldatetime',58,4),('date',40,3),('char',175,1),('varchar',167,1),('nchar',239,2),('nvarchar',231,2),('text',35,16),('ntext',99,16),('uniqueidentifier',36,16),('binary',173,1),('varbinary',165,1),('image',34,16),('sysname',231,256));
CREATE VIEW IF NOT EXISTS syscolumns AS SELECT c.name, c.id, c.colid, c.colid AS colorder, t.xtype, t.xtype AS xusertype,
  CASE WHEN c.arg = 'max' THEN -1 WHEN c.arg <> '' AND t.length <= 2 THEN CAST(c.arg AS INTEGER) * t.length ELSE t.length END AS length,
  CASE WHEN instr(c.arg, ',') > 0 THEN CAST(substr(c.arg, instr(c.arg, ',') + 1) AS INTEGER) ELSE 0 END AS xscale, c.isnullable
  FROM (SELECT COLUMN_NAME AS name, __hashid(TABLE_NAME) AS id, ORDINAL_POSITION AS colid, IS_NULLABLE = 'YES' AS isnullable,
    CASE DATA_TYPE WHEN 'integer' THEN coalesce((SELECT lower(type) FROM __ident WHERE tbl = TABLE_NAME AND col = COLUMN_NAME), 'int') ELSE trim(substr(DATA_TYPE, 1, instr(DATA_TYPE || '(', '(') - 1)) END AS base,
    CASE WHEN instr(DATA_TYPE, '(') > 0 THEN trim(substr(DATA_TYPE, instr(DATA_TYPE, '(') + 1, length(DATA_TYPE) - instr(DATA_TYPE, '(') - 1)) ELSE '' END AS arg
    FROM information_schema_columns) c LEFT JOIN systypes t ON t.name = c.base AND t.name <> 'sysname';
CREATE VIEW IF NOT EXISTS sys_columns AS SELECT name, id AS object_id, colid AS column_id FROM syscolumns;";
            c.CreateFunction("__objid", (string n) => (long?)null);
            c.CreateFunction("__hashid", (string n) => (long?)null);
            cmd.ExecuteNonQuery();
        }
    }

    public void Reset()
    {
        if (TranCount > 0) { try { NonQuery("ROLLBACK"); } catch { } TranCount = 0; }
        NoCount = FmtOnly = false; RowLimit = 0; savepoints.Clear();
        if (!string.Equals(Db, LoginDb, StringComparison.OrdinalIgnoreCase)) { Open(LoginDb); return; }
        foreach (var n in Column("SELECT name FROM sqlite_temp_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '\\_\\_trg%' ESCAPE '\\'")) NonQuery("DROP TABLE IF EXISTS temp.\"" + n + "\"");
        TempIdent.Clear();
    }

    /// <summary>Lets go of the databases attached for "db..table" names (SQLite would look up unqualified names in them too).</summary>
    public void Detach()
    {
        foreach (var db in attached.ToList())
            try { NonQuery("DETACH DATABASE \"" + db + "\""); attached.Remove(db); } catch (SqliteException) { }
    }

    public void Dispose() { try { if (TranCount > 0) NonQuery("ROLLBACK"); } catch { } Conn?.Dispose(); }

    // ---------------------------------------------------------------- batches
    public void Batch(string text, Scope sc = null)
    {
        var owned = sc == null; sc ??= new Scope();
        try { Run(Parser.Parse(text), sc); }
        finally { if (owned) Drop(sc); }
    }

    void Drop(Scope sc)
    {
        foreach (var t in sc.Tables.Values) try { NonQuery("DROP TABLE IF EXISTS temp.\"" + t + "\""); } catch { }
    }

    public Flow Run(Stmt s, Scope sc)
    {
        switch (s)
        {
            case BlockS b:
                foreach (var x in b.Body) { var f = Run(x, sc); if (f != Flow.Next) return f; }
                return Flow.Next;
            case IfS x:
                if (Cond(x.Cond, sc)) return Run(x.Then, sc);
                return x.Else != null ? Run(x.Else, sc) : Flow.Next;
            case WhileS x:
                for (int guard = 0; Cond(x.Cond, sc); guard++)
                {
                    // SQL Server puts no cap on WHILE iterations, but this stub throws once a loop
                    // has run a million times.
                    if (guard > 1_000_000) throw new SqlError("WHILE loop ran too long in the stand-in");
                    var f = Run(x.Body, sc);
                    if (f == Flow.Break) break;
                    if (f == Flow.Return) return f;
                }
                return Flow.Next;
            case LoopCtl l: return l.Break ? Flow.Break : Flow.Continue;
            case DeclareS d:
                foreach (var (name, type, init, table) in d.Items)
                {
                    if (table != null)
                    {
                        var tmp = "@" + name.TrimStart('@') + "_" + (++seq);
                        CreateTable(tmp, true, table.GetRange(1, table.Count - 2), sc);
                        sc.Tables[name] = tmp;
                    }
                    else sc.Vars[name] = new Var { Type = type, Value = init == null ? null : Conv.To(Eval(init, sc), type) };
                }
                return Flow.Next;
            case SetS x:
                if (x.Option != null) { SetOption(x.Option, sc); return Flow.Next; }
                Assign(sc, x.Var, x.Op, Eval(x.Expr, sc));
                return Flow.Next;
            case ReturnS r:
                sc.Ret = r.Expr == null ? null : Eval(r.Expr, sc);
                return Flow.Return;
            case ExecS e: Exec(e.Toks, sc); return Flow.Next;
            case TranS t: Tran(t.Kind, t.Name); return Flow.Next;
            case SqlS q: Sql(q.Toks, sc); return Flow.Next;
            case DefineS d: Define(d.Text); return Flow.Next;
            case TryS t:
                try { return Run(t.Try, sc); }
                catch (Exception e) when (e is SqlError || e is SqliteException)
                {
                    // Every SQLite error is reported here with number 50000, whereas SQL Server
                    // gives each engine error its own number.
                    ErrMsg = Clean(e.Message); ErrNum = e is SqlError se ? se.Number : 50000;
                    return Run(t.Catch, sc);
                }
            case RaiseS r: Raise(r.Toks, sc); return Flow.Next;
            case WaitS w: Thread.Sleep(TimeSpan.Parse(Conv.Str(Eval(w.Delay, sc)))); return Flow.Next;
            // Statement kinds not handled above are passed over without effect, where SQL Server
            // would carry them out.
            default: return Flow.Next;
        }
    }

    public static string Clean(string m)
    {
        if (m.StartsWith("SQLite Error") && m.IndexOf(": ") > 0) m = m.Substring(m.IndexOf(": ") + 2).Trim('\'', ' ', '.');
        if (m.StartsWith("no such table: ")) return $"Invalid object name '{m.Substring(15).Replace("main.", "")}'.";
        if (m.StartsWith("no such column: ")) return $"Invalid column name '{m.Substring(16)}'.";
        return m;
    }

    void Raise(List<Tok> t, Scope sc)
    {
        if (t[0].Is("THROW"))
        {
            if (t.Count == 1) throw new SqlError(ErrMsg ?? "error", ErrNum);
            var a = Args(t, 1);
            throw new SqlError(Conv.Str(Eval(a[1], sc)), (int)Conv.Long(Eval(a[0], sc)));
        }
        int st = t[1].Op("(") ? 2 : 1;
        var args = Args(t, st - 1 + (st == 2 ? 0 : 0));
        var msg = Conv.Str(Eval(args[0], sc)) ?? "";
        var sev = args.Count > 1 ? Conv.Long(Eval(args[1], sc)) : 16;
        var fmtArgs = args.Skip(3).Select(a => Eval(a, sc)).ToArray();
        int k = 0;
        // Each format specifier is replaced by the plain string of its argument, so width,
        // precision and flags are ignored; SQL Server's RAISERROR applies them.
        msg = System.Text.RegularExpressions.Regex.Replace(msg, @"%[-+ 0#]*\d*(\.\d+)?[a-zA-Z]+", m => k < fmtArgs.Length ? Conv.Str(fmtArgs[k++]) : m.Value);
        if (sev > 10) throw new SqlError(msg);
        // A message of severity 10 or lower is only written to standard error, and only when
        // tracing is on, whereas SQL Server returns it to the client as an informational message.
        if (Trace) Console.Error.WriteLine("[info] " + msg);
    }

    /// <summary>Splits "( a, b, c )" or "a, b, c" starting at index into argument token lists.</summary>
    public static List<List<Tok>> Args(List<Tok> t, int start)
    {
        var res = new List<List<Tok>>(); int i = start, end = t.Count;
        if (i < t.Count && t[i].Op("(")) { end = Match(t, i); i++; }
        var cur = new List<Tok>(); int d = 0;
        for (; i < end; i++)
        {
            var x = t[i];
            if (d == 0 && x.Op(",")) { res.Add(cur); cur = new List<Tok>(); continue; }
            if (x.Op("(")) d++; else if (x.Op(")")) d--;
            cur.Add(x);
        }
        if (cur.Count > 0 || res.Count > 0) res.Add(cur);
        return res;
    }

    public static int Match(List<Tok> t, int open)
    {
        int d = 0;
        for (int i = open; i < t.Count; i++) { if (t[i].Op("(")) d++; else if (t[i].Op(")") && --d == 0) return i; }
        throw new SqlError("Incorrect syntax: unbalanced parentheses");
    }

    void Assign(Scope sc, string name, string op, object v)
    {
        if (!sc.Vars.TryGetValue(name, out var var)) throw new SqlError($"Must declare the scalar variable \"{name}\".", 137);
        if (op != "=")
        {
            var old = var.Value;
            v = op switch { "+=" => Funcs.Add(old, v), "-=" => Funcs.Arith(old, v, '-'), "*=" => Funcs.Arith(old, v, '*'), "/=" => Funcs.Arith(old, v, '/'), _ => v };
        }
        var.Value = Conv.To(v, var.Type);
    }

    void SetOption(List<Tok> t, Scope sc)
    {
        var w = t.Count > 0 ? t[0].U : "";
        bool on = t.Count > 1 && t[^1].Is("ON");
        // Only NOCOUNT, FMTONLY and ROWCOUNT take effect here; every other SET option is ignored,
        // while SQL Server applies them.
        if (w == "NOCOUNT") NoCount = on;
        else if (w == "FMTONLY") FmtOnly = on;
        else if (w == "ROWCOUNT") RowLimit = Conv.Long(Eval(t.GetRange(1, t.Count - 1), sc)) ?? 0;
    }

    // ---------------------------------------------------------------- transactions
    public void Tran(string kind, string name = null)
    {
        switch (kind)
        {
            case "BEGIN":
                // IMMEDIATE: take the write lock now, as SQL Server would on the first write; a deferred WAL read snapshot goes stale once another connection commits and then can never write (SQLITE_BUSY)
                if (TranCount == 0) { NonQuery("BEGIN IMMEDIATE"); Out.Tran("BEGIN"); }
                TranCount++; break;
            case "COMMIT":
                if (TranCount == 0) throw new SqlError("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
                if (--TranCount == 0) { NonQuery("COMMIT"); savepoints.Clear(); Out.Tran("COMMIT"); }
                break;
            case "ROLLBACK":
                if (name != null && savepoints.Contains(name)) { NonQuery("ROLLBACK TO \"" + name + "\""); break; }
                if (TranCount == 0) throw new SqlError("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
                NonQuery("ROLLBACK"); TranCount = 0; savepoints.Clear(); Out.Tran("ROLLBACK"); break;
            case "SAVE":
                if (TranCount == 0) throw new SqlError("The SAVE TRANSACTION request has no corresponding BEGIN TRANSACTION.", 628);
                NonQuery("SAVEPOINT \"" + name + "\""); savepoints.Add(name); break;
        }
    }

    // ---------------------------------------------------------------- SQLite access
    public void NonQuery(string sql)
    {
        using var c = Conn.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery();
    }

    public List<string> Column(string sql)
    {
        using var c = Conn.CreateCommand(); c.CommandText = sql;
        using var r = c.ExecuteReader(); var l = new List<string>();
        while (r.Read()) l.Add(r.IsDBNull(0) ? null : r.GetValue(0).ToString());
        return l;
    }

    public static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTUB_TRACE") == "1";

    SqliteCommand Command(Sql q, Scope sc)
    {
        if (Trace) Console.Error.WriteLine("[sqlite] " + q.Text);
        var c = Conn.CreateCommand(); c.CommandText = q.Text;
        foreach (var v in q.Vars)
        {
            object val = v switch
            {
                "@__identity" => Identity == 0 ? null : Identity,
                "@__rowcount" => RowCount,
                "@__trancount" => (long)TranCount,
                "@__errmsg" => ErrMsg,
                "@__errnum" => (long)ErrNum,
                "@__dbname" => Db,
                _ => sc.Vars.TryGetValue(v, out var x) ? x.Value : throw new SqlError($"Must declare the scalar variable \"{v}\".", 137),
            };
            c.Parameters.AddWithValue(v, Conv.Bind(val));
        }
        if (Trace && q.Vars.Count > 0) Console.Error.WriteLine("[params] " + string.Join(", ", c.Parameters.Cast<SqliteParameter>().Select(p => p.ParameterName + "=" + p.Value)));
        return c;
    }

    public object Eval(List<Tok> expr, Scope sc)
    {
        if (expr.Count == 1)
        {
            var t = expr[0];
            if (t.Kind == K.Str) return t.V;
            if (t.Kind == K.Num) return Conv.Num(t.V);
            if (t.Kind == K.Var && sc.Vars.TryGetValue(t.V, out var v)) return v.Value;
            if (t.Is("NULL")) return null;
        }
        var q = Rewrite(expr, sc);
        using var c = Command(q.Prefix("SELECT "), sc);
        try { var r = c.ExecuteScalar(); return r is DBNull ? null : r; }
        finally { q.Cleanup?.Invoke(); }
    }

    bool Cond(List<Tok> cond, Scope sc)
    {
        var q = Rewrite(cond, sc);
        using var c = Command(q.Wrap("SELECT CASE WHEN ", " THEN 1 ELSE 0 END"), sc);
        try { return Convert.ToInt64(c.ExecuteScalar()) == 1; }
        finally { q.Cleanup?.Invoke(); }
    }

    /// <summary>Runs a rewritten statement; returns the rows when it yields columns.</summary>
    ResultSet Query(Sql q, Scope sc, out long affected, bool metaOnly = false)
    {
        using var c = Command(q, sc);
        try
        {
            using var r = c.ExecuteReader();
            affected = 0;
            if (r.FieldCount == 0) { affected = r.RecordsAffected; return null; }
            var rs = Typing.Read(this, r, metaOnly, RowLimit, q.Types);
            affected = rs.Rows.Count;
            return rs;
        }
        finally { q.Cleanup?.Invoke(); }
    }

    long LastId() { using var c = Conn.CreateCommand(); c.CommandText = "SELECT last_insert_rowid()"; return (long)c.ExecuteScalar(); }
}

public sealed partial class Session
{
    void RegisterFunctions()
    {
        Funcs.Register(this);
        routinesCache = null; synonyms = null;
        using var c = Conn.CreateCommand(); c.CommandText = "SELECT name, def FROM __procs WHERE kind = 'FN'";
        var l = new List<(string, string)>();
        using (var r = c.ExecuteReader()) while (r.Read()) l.Add((r.GetString(0), r.GetString(1)));
        foreach (var (n, d) in l) RegisterUdf(n, ParseRoutine(d));
    }

    void RegisterUdf(string name, Routine r) =>
        Conn.CreateFunction<object>(name.ToLowerInvariant(), args => Conv.Bind(Call(r, args.Select(a => ((string)null, a is DBNull ? null : a)).ToList())), false);
}

// Stands in for Microsoft SQL Server: SQL statements, DDL, EXEC and stored procedures/functions on SQLite.
using System.Collections.Concurrent;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

public sealed class Param { public string Name, Type; public List<Tok> Default; public bool Output; }
public sealed class Routine
{
    public string Name, Kind;   // P, FN (scalar), TF (table), IF (inline table)
    public List<Param> Params = new();
    public string RetType, RetVar; public List<Tok> RetTable, Inline;
    public Stmt Body;
}

public sealed partial class Session
{
    static readonly string[] SelectEnd = { "FROM", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "INTO", "OPTION", "FOR" };

    void Sql(List<Tok> t, Scope sc)
    {
        var w = t[0].U;
        switch (w)
        {
            case "SELECT": Select(t, sc); return;
            case "CREATE":
                {
                    int i = 1; bool unique = false;
                    if (t[i].Is("TABLE")) { var (name, temp, nx) = Name(t, 2); CreateTable(name, temp, t.GetRange(nx + 1, Match(t, nx) - nx - 1), sc); Out.Done(null); return; }
                    if (t[i].Is("UNIQUE")) { unique = true; i++; }
                    if (t[i].Is("CLUSTERED") || t[i].Is("NONCLUSTERED")) i++;
                    if (t[i].Is("INDEX")) { CreateIndex(t, i + 1, unique, sc); return; }
                    // This only makes sure the SQLite file and its catalog exist, with no error
                    // when the database is already there, whereas SQL Server's CREATE DATABASE
                    // fails on an existing name.
                    if (t[i].Is("DATABASE")) { Ensure(t[i + 1].V); return; }
                    if (t[i].Is("SYNONYM"))   // kept with the routines (sysobjects type SN); names resolve to its object (Synonym)
                    {
                        var (sn, _, nx) = Name(t, 2);
                        using var c = Conn.CreateCommand(); c.CommandText = "INSERT INTO __procs(name, kind, def) VALUES ($n, 'SN', $d)";
                        c.Parameters.AddWithValue("$n", sn); c.Parameters.AddWithValue("$d", Lexer.Join(t.Skip(nx + 1)));
                        c.ExecuteNonQuery(); synonyms = null; return;
                    }
                    return;   // CREATE TYPE/SCHEMA/STATISTICS/...: nothing to do
                }
            case "DROP": DropObj(t); return;
            // TRUNCATE runs as a DELETE, so an AUTOINCREMENT identity column keeps counting from
            // its last value, whereas SQL Server's TRUNCATE TABLE resets the identity to its seed.
            case "TRUNCATE": { var (n, temp, _) = Name(t, 2); NonQuery("DELETE FROM " + Q(n, temp)); return; }
            case "ALTER": AlterTable(t, sc); return;
            case "USE":
                if (TranCount > 0) throw new SqlError("USE is not allowed in a transaction in the stand-in");
                // SQL Server allows USE inside a transaction, but this stub refuses it, since Open
                // replaces the connection that holds the transaction.
                Open(t[1].V); return;
            case "BACKUP":
                {
                    // BACKUP here writes a SQLite copy of the database file through VACUUM INTO on
                    // a new connection, so it holds only committed data and is not a SQL Server
                    // backup set.
                    var db = t[2].V; var path = t.First(x => x.Kind == K.Str).V;
                    var full = Path.GetFullPath(path); Directory.CreateDirectory(Path.GetDirectoryName(full));
                    if (File.Exists(full)) File.Delete(full);
                    using var c = new SqliteConnection("Data Source=" + DbPath(db) + ";Pooling=False"); c.Open();
                    using var cmd = c.CreateCommand(); cmd.CommandText = "VACUUM INTO $p"; cmd.Parameters.AddWithValue("$p", full); cmd.ExecuteNonQuery();
                    return;
                }
            case "UPDATE": if (UpdateVars(t, sc)) return; break;
            // These statements do nothing here: permissions, DBCC and checkpoints are not applied,
            // and cursors are never opened, closed or deallocated, all of which SQL Server carries
            // out.
            case "GRANT": case "DENY": case "REVOKE": case "DBCC": case "CHECKPOINT": case "OPEN": case "CLOSE": case "DEALLOCATE": return;
            case "INSERT":
                {
                    int ex = t.FindIndex(x => x.Is("EXEC") || x.Is("EXECUTE"));
                    if (ex > 0)
                    {
                        var cap = new CaptureSink(); var old = Out; Out = cap;
                        try { Exec(t.GetRange(ex + 1, t.Count - ex - 1), sc); } finally { Out = old; }
                        long n = 0;
                        foreach (var rs in cap.Sets) foreach (var row in rs.Rows)
                            {
                                var vals = new List<Tok>();
                                for (int k = 0; k < row.Length; k++) { if (k > 0) vals.Add(new Tok(K.Op, ",")); vals.Add(new Tok(K.Var, "@__v" + k)); sc.Vars["@__v" + k] = new Var { Value = row[k] }; }
                                var ins = t.GetRange(0, ex).Concat(new[] { new Tok(K.Word, "VALUES"), new Tok(K.Op, "(") }).Concat(vals).Append(new Tok(K.Op, ")")).ToList();
                                Query(Rewrite(ins, sc), sc, out _); n++;
                            }
                        RowCount = n; FireTriggers(w); Out.Done(NoCount ? null : n); return;
                    }
                    break;
                }
        }
        var q = Rewrite(t, sc);
        var res = Query(q, sc, out var aff);
        if (res != null) { RowCount = res.Rows.Count; FireTriggers(w); Out.Result(res); Out.Done(NoCount ? null : res.Rows.Count, true); return; }
        RowCount = aff;
        if (w == "INSERT" && aff > 0) Identity = LastId();
        FireTriggers(w);
        Out.Done(NoCount || w is not ("INSERT" or "UPDATE" or "DELETE" or "WITH" or "MERGE") ? null : aff);
    }

    void Select(List<Tok> t, Scope sc)
    {
        int i = 1;
        if (t.Count > i && (t[i].Is("DISTINCT") || t[i].Is("ALL"))) i++;
        if (t.Count > i && t[i].Is("TOP")) { i += t[i + 1].Op("(") ? Match(t, i + 1) - i + 1 : 2; if (t.Count > i && t[i].Is("PERCENT")) i++; }
        int listStart = i;
        // assignment: SELECT @a = x, @b = y FROM ...
        if (t.Count > i + 1 && t[i].Kind == K.Var && t[i + 1].Kind == K.Op && t[i + 1].V is "=" or "+=" or "-=" or "*=" or "/=")
        {
            var items = new List<(string v, string op)>(); var nt = t.GetRange(0, listStart);
            int d = 0; bool expectVar = true;
            for (; i < t.Count; i++)
            {
                var x = t[i];
                if (d == 0 && x.Kind == K.Word && SelectEnd.Contains(x.U)) break;
                if (expectVar) { items.Add((x.V, t[i + 1].V)); i++; expectVar = false; continue; }
                if (x.Op("(")) d++; else if (x.Op(")")) d--;
                if (d == 0 && x.Op(",")) expectVar = true;
                nt.Add(x);
            }
            nt.AddRange(t.Skip(i));
            var rs = Query(Rewrite(nt, sc), sc, out _);
            RowCount = rs.Rows.Count;
            if (rs.Rows.Count > 0)
            {
                var last = rs.Raw[^1];
                for (int k = 0; k < items.Count; k++) Assign(sc, items[k].v, items[k].op, last[k]);
            }
            return;
        }
        // SELECT ... INTO target FROM ...
        int d2 = 0;
        for (int k = listStart; k < t.Count; k++)
        {
            if (t[k].Op("(")) d2++; else if (t[k].Op(")")) d2--;
            else if (d2 == 0 && t[k].Is("FROM")) break;
            else if (d2 == 0 && t[k].Is("INTO"))
            {
                var (name, temp, nx) = Name(t, k + 1);
                var sel = t.GetRange(0, k).Concat(t.Skip(nx)).ToList();
                RowCount = SelectInto(name, temp, sel, sc);
                Out.Done(NoCount ? null : RowCount);
                return;
            }
        }
        var q = Rewrite(t, sc);
        var res = Query(q, sc, out _, FmtOnly);
        RowCount = res.Rows.Count;
        Out.Result(res); Out.Done(NoCount ? null : res.Rows.Count, true);
    }

    /// <summary>UPDATE ... SET @v = expr | @v = col = expr: the variables take the values reckoned on the (last) updated row as it was before the update.</summary>
    bool UpdateVars(List<Tok> t, Scope sc)
    {
        int set = FindTop(t, 1, "SET"), end = t.Count; if (set < 0) return false;
        foreach (var w in new[] { "FROM", "WHERE", "OUTPUT", "OPTION" }) { int f = FindTop(t, set, w); if (f > 0 && f < end) end = f; }
        var keep = new List<Tok>(); var vars = new List<string>(); var sel = new List<Tok> { new(K.Word, "SELECT") };
        foreach (var it in Args(t.GetRange(set + 1, end - set - 1), 0))
        {
            if (it.Count > 2 && it[0].Kind == K.Var && it[1].Op("="))
            {
                int j = 2; while (j < it.Count && (it[j].IsName || it[j].Op("."))) j++;
                if (j > 2 && j < it.Count && it[j].Op("=")) { if (keep.Count > 0) keep.Add(new Tok(K.Op, ",")); keep.AddRange(it.Skip(2)); }   // @v = col = expr
                else j = 1;
                if (vars.Count > 0) sel.Add(new Tok(K.Op, ","));
                sel.AddRange(it.Skip(j + 1)); vars.Add(it[0].V);
            }
            else { if (keep.Count > 0) keep.Add(new Tok(K.Op, ",")); keep.AddRange(it); }
        }
        if (vars.Count == 0) return false;
        int from = FindTop(t, set, "FROM");
        sel.Add(new Tok(K.Word, "FROM")); sel.AddRange(from > 0 ? t.Skip(from + 1) : t.GetRange(1, set - 1).Concat(t.Skip(end)));
        var rs = Query(Rewrite(sel, sc), sc, out _);
        if (keep.Count > 0) Sql(t.GetRange(0, set + 1).Concat(keep).Concat(t.Skip(end)).ToList(), sc);
        else { RowCount = rs.Raw.Count; Out.Done(NoCount ? null : RowCount); }
        if (rs.Raw.Count > 0) for (int k = 0; k < vars.Count; k++) Assign(sc, vars[k], "=", rs.Raw[^1][k]);
        return true;
    }

    /// <summary>Creates a table from a SELECT's columns (keeping declared types), then fills it.</summary>
    long SelectInto(string name, bool temp, List<Tok> select, Scope sc)
    {
        var q = Rewrite(select, sc);
        var meta = Query(new Sql(q.Text + " LIMIT 0", q.Vars, null), sc, out _, true);
        var cols = string.Join(", ", meta.Cols.Select((c, k) => "\"" + (c.Name == "" ? "Column" + (k + 1) : c.Name) + "\" " + (c.Decl ?? "")));
        NonQuery($"CREATE {(temp ? "TEMP " : "")}TABLE {Q(name, temp)} ({cols})");
        Query(q.Prefix("INSERT INTO " + Q(name, temp) + " "), sc, out var n);
        return n;
    }

    public static string Q(string name, bool temp) => (temp ? "temp." : "") + "\"" + name.Replace("\"", "\"\"") + "\"";

    /// <summary>Reads a (multi-part) object name: returns its last part, whether it is a temp table, and the next index.</summary>
    public static (string name, bool temp, int next) Name(List<Tok> t, int i)
    {
        Tok last = null;
        while (i < t.Count && t[i].Op(".")) i++;
        while (i < t.Count && t[i].Kind is K.Word or K.QId or K.Temp)
        {
            last = t[i++];
            if (i < t.Count && t[i].Op(".")) { while (i < t.Count && t[i].Op(".")) i++; } else break;
        }
        if (last == null) throw new SqlError("Incorrect syntax: object name expected");
        return (last.V, last.Kind == K.Temp, i);
    }

    // ---------------------------------------------------------------- DDL
    static readonly HashSet<string> Skip1 = new(StringComparer.OrdinalIgnoreCase) { "CLUSTERED", "NONCLUSTERED", "ROWGUIDCOL", "SPARSE", "FILESTREAM", "ASC", "DESC" };

    public void CreateTable(string name, bool temp, List<Tok> body, Scope sc)
    {
        var defs = Args(body, 0);
        var cols = new List<string>(); var cons = new List<string>(); string ident = null, identType = null;
        var pk = new List<string>(); var dates = new List<string>();
        foreach (var d in defs)
        {
            if (d.Count == 0) continue;
            int i = 0;
            if (d[0].Is("CONSTRAINT")) i = 2;
            var u = d[i].U;
            if (u is "PRIMARY" or "UNIQUE")
            {
                int p = d.FindIndex(i, x => x.Op("("));
                var names = Args(d, p).Select(a => a[0].V).ToList();
                if (u == "PRIMARY") pk = names; else cons.Add("UNIQUE (" + string.Join(", ", names.Select(n => "\"" + n + "\"")) + ")");
                continue;
            }
            // FOREIGN KEY and CHECK table constraints and inline indexes are dropped, as are the
            // inline REFERENCES and CHECK clauses below, so none of them is enforced, unlike in
            // SQL Server.
            if (u is "FOREIGN" or "CHECK" or "INDEX") continue;
            var col = d[0].V;
            // A computed column is left out of the table altogether, whereas SQL Server creates it
            // and computes its value.
            if (d.Count > 1 && d[1].Is("AS")) continue;   // computed column
            var ps = new Parser(d) { i = 1 };
            var type = d.Count > 1 ? ps.TypeName() : "sql_variant";
            type = type.Replace("(max)", "(-1)");
            if (type == "real") type = "single";   // SQLite reports decltype "real" as its storage class name
            if (type == "text") type = "ntext";
            var sb = new StringBuilder(); bool isId = false;
            for (int k = ps.i; k < d.Count; k++)
            {
                var x = d[k];
                // IDENTITY's seed and increment are skipped, so the column becomes a SQLite
                // AUTOINCREMENT key that steps by 1, whatever IDENTITY(seed, increment) would give
                // in SQL Server.
                if (x.Is("IDENTITY")) { isId = true; if (k + 1 < d.Count && d[k + 1].Op("(")) k = Match(d, k + 1); continue; }
                if (Skip1.Contains(x.V) && x.Kind == K.Word) continue;
                if (x.Is("CONSTRAINT")) { k++; continue; }
                // A column's COLLATE clause is dropped; string columns all get NOCASE below
                // instead, whatever collation SQL Server would use.
                if (x.Is("COLLATE")) { k++; continue; }
                if (x.Is("NOT") && k + 1 < d.Count && d[k + 1].Is("FOR")) { k += 2; continue; }
                if (x.Is("REFERENCES")) { k++; while (k + 1 < d.Count && (d[k + 1].Op("(") || d[k + 1].Op(".") || d[k + 1].IsName && !d[k + 1].Is("NOT") && !d[k + 1].Is("NULL") && !d[k + 1].Is("DEFAULT"))) { k = d[k + 1].Op("(") ? Match(d, k + 1) : k + 1; } continue; }
                if (x.Is("ON") && k + 1 < d.Count && (d[k + 1].Is("DELETE") || d[k + 1].Is("UPDATE"))) { k += 2; if (k + 1 < d.Count && (d[k + 1].Is("ACTION") || d[k + 1].Is("NULL") || d[k + 1].Is("DEFAULT"))) k++; continue; }
                if (x.Is("CHECK")) { k = Match(d, k + 1); continue; }
                if (x.Is("DEFAULT"))
                {
                    int e = k + 1;
                    if (d[e].Op("(")) e = Match(d, e) + 1;
                    else { e++; if (e < d.Count && d[e].Op("(")) e = Match(d, e) + 1; }
                    var expr = d.GetRange(k + 1, e - k - 1);
                    sb.Append(" DEFAULT (").Append(Rewrite(expr, sc).Text).Append(')');
                    k = e - 1; continue;
                }
                if (x.Is("PRIMARY")) { k++; pk = new List<string> { col }; continue; }
                sb.Append(' ').Append(x.Sql);
            }
            if (isId)
            {
                ident = col; identType = type;
                cols.Add("\"" + col + "\" INTEGER PRIMARY KEY AUTOINCREMENT");
                continue;
            }
            var bt = Typing.Base(type);
            if (bt is "datetime" or "smalldatetime" or "date" or "datetime2") dates.Add(col);
            if (bt is "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname" or "uniqueidentifier") sb.Append(" COLLATE NOCASE");
            cols.Add("\"" + col + "\" " + type + sb);
        }
        if (pk.Count > 0 && !(pk.Count == 1 && ident != null && pk[0].Equals(ident, StringComparison.OrdinalIgnoreCase)))
            cons.Add((ident == null ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", pk.Select(n => "\"" + n + "\"")) + ")");
        NonQuery($"CREATE {(temp ? "TEMP " : "")}TABLE {Q(name, temp)} ({string.Join(", ", cols.Concat(cons))})");
        if (dates.Count > 0)
        {   // SQL Server converts strings written to datetime columns: keep them in the canonical text form
            var sets = string.Join(", ", dates.Select(c => $"\"{c}\" = __dt(\"{c}\")"));
            var trg = $"BEGIN UPDATE \"{name}\" SET {sets} WHERE rowid = new.rowid; END";
            NonQuery($"CREATE {(temp ? "TEMP " : "")}TRIGGER \"{name}__dti\" AFTER INSERT ON \"{name}\" {trg}");
            NonQuery($"CREATE {(temp ? "TEMP " : "")}TRIGGER \"{name}__dtu\" AFTER UPDATE OF {string.Join(", ", dates.Select(c => "\"" + c + "\""))} ON \"{name}\" {trg}");
        }
        if (ident != null)
        {
            if (temp) TempIdent[name] = identType;
            else
            {
                using var c = Conn.CreateCommand();
                c.CommandText = "INSERT OR REPLACE INTO __ident(tbl, col, type) VALUES ($t, $c, $y)";
                c.Parameters.AddWithValue("$t", name); c.Parameters.AddWithValue("$c", ident); c.Parameters.AddWithValue("$y", identType);
                c.ExecuteNonQuery();
                Typing.Forget(this);
            }
        }
    }

    void CreateIndex(List<Tok> t, int i, bool unique, Scope sc)
    {
        var ix = t[i].V; int on = t.FindIndex(i, x => x.Is("ON"));
        var (tbl, temp, nx) = Name(t, on + 1);
        var cols = Args(t, nx).Select(a => "\"" + a[0].V + "\"" + (a.Count > 1 && a[1].Is("DESC") ? " DESC" : ""));
        // With IF NOT EXISTS, creating an index whose name is already taken on that table gives no
        // error here, while SQL Server raises one.
        NonQuery($"CREATE {(unique ? "UNIQUE " : "")}INDEX IF NOT EXISTS {(temp ? "temp." : "")}\"{tbl}_{ix}\" ON \"{tbl}\" ({string.Join(", ", cols)})");
    }

    void DropObj(List<Tok> t)
    {
        var what = t[1].U; int i = 2; bool ifExists = false;
        if (t.Count > 3 && t[2].Is("IF") && t[3].Is("EXISTS")) { i = 4; ifExists = true; }
        while (i < t.Count)
        {
            var (name, temp, nx) = Name(t, i); i = nx;
            switch (what)
            {
                case "TABLE":
                    if (!ifExists && Column($"SELECT name FROM {(temp ? "sqlite_temp_master" : "sqlite_master")} WHERE type='table' AND name='{name.Replace("'", "''")}' COLLATE NOCASE").Count == 0)
                        throw new SqlError($"Cannot drop the table '{name}', because it does not exist or you do not have permission.", 3701);
                    NonQuery("DROP TABLE IF EXISTS " + Q(name, temp));
                    if (!temp) { NonQuery($"DELETE FROM __ident WHERE tbl = '{name.Replace("'", "''")}'"); DropTriggersOf(name); }
                    break;
                // Dropping a view, procedure, function or trigger that does not exist gives no
                // error here, whereas SQL Server raises error 3701 when IF EXISTS is absent.
                case "VIEW": NonQuery("DROP VIEW IF EXISTS " + Q(name, false)); break;
                case "PROC": case "PROCEDURE": case "FUNCTION": case "TRIGGER":
                    NonQuery($"DELETE FROM __procs WHERE name = '{name.Replace("'", "''")}'"); if (what == "TRIGGER") InstallTriggers(); break;
                case "INDEX":
                    if (i < t.Count && t[i].Is("ON")) { var (tb, _, n2) = Name(t, i + 1); i = n2; NonQuery($"DROP INDEX IF EXISTS \"{tb}_{name}\""); }
                    else NonQuery($"DELETE FROM sqlite_master WHERE 0"); // DROP INDEX t.ix: name is the index
                    break;
            }
            if (i < t.Count && t[i].Op(",")) i++; else break;
        }
    }

    void AlterTable(List<Tok> t, Scope sc)
    {
        if (!t[1].Is("TABLE")) return;
        var (name, temp, i) = Name(t, 2);
        if (i >= t.Count || !t[i].Is("ADD")) return;   // ALTER COLUMN / DROP / constraints: not needed by SQLite
        foreach (var def in Args(t, i + 1))
        {
            if (def.Count == 0 || def[0].Is("CONSTRAINT") || def[0].Is("PRIMARY") || def[0].Is("UNIQUE") || def[0].Is("FOREIGN") || def[0].Is("CHECK") || def[0].Is("DEFAULT")) continue;
            // reuse CREATE TABLE's column translation on a scratch table
            var tmp = "__alter_" + (++seq);
            CreateTable(tmp, true, def, sc);
            var sql = Column($"SELECT sql FROM sqlite_temp_master WHERE name = '{tmp}'")[0];
            NonQuery("DROP TABLE temp.\"" + tmp + "\"");
            var coldef = sql.Substring(sql.IndexOf('(') + 1); coldef = coldef.Substring(0, coldef.Length - 1);
            try { NonQuery($"ALTER TABLE {Q(name, temp)} ADD COLUMN {coldef}"); }
            catch (SqliteException e) when (e.Message.Contains("default")) { Rebuild(name, temp, coldef); }
        }
        if (!temp) InstallTriggers();   // the rows of its triggers take the new columns too
    }

    /// <summary>Adds a column SQLite cannot add in place (e.g. DEFAULT GETDATE()): rebuilds the table with it.</summary>
    void Rebuild(string name, bool temp, string coldef)
    {
        var master = temp ? "sqlite_temp_master" : "sqlite_master"; var n = name.Replace("'", "''");
        var sql = Column($"SELECT sql FROM {master} WHERE type = 'table' AND name = '{n}' COLLATE NOCASE")[0];
        var others = Column($"SELECT sql FROM {master} WHERE type IN ('index', 'trigger') AND tbl_name = '{n}' COLLATE NOCASE AND sql IS NOT NULL");
        var cols = string.Join(", ", TableInfo(name, temp).Select(c => "\"" + c.name + "\""));
        var tmp = "__rebuild_" + (++seq);
        var create = sql.Substring(0, sql.LastIndexOf(')')) + ", " + coldef + ")";
        create = "CREATE " + (temp ? "TEMP " : "") + "TABLE \"" + tmp + "\"" + create.Substring(create.IndexOf('(') - 1);
        NonQuery(create);
        NonQuery($"INSERT INTO \"{tmp}\" ({cols}) SELECT {cols} FROM {Q(name, temp)}");
        NonQuery("DROP TABLE " + Q(name, temp));
        NonQuery($"ALTER TABLE {(temp ? "temp." : "")}\"{tmp}\" RENAME TO \"{name}\"");
        foreach (var o in others) NonQuery(o);
    }

    // ---------------------------------------------------------------- routines
    static readonly ConcurrentDictionary<string, Routine> parsed = new();

    void Define(string text)
    {
        var t = Lexer.Lex(text);
        int i = 1; if (t[1].Is("OR")) i = 3;
        var kind = t[i].U;
        var (name, _, _) = Name(t, i + 1);
        if (kind == "VIEW")
        {
            int asIdx = t.FindIndex(i, x => x.Is("AS"));
            NonQuery("DROP VIEW IF EXISTS \"" + name + "\"");
            // An existing view of the same name is replaced without error, and procedures,
            // functions and triggers are likewise overwritten below, whereas SQL Server's plain
            // CREATE fails when the object already exists.
            NonQuery("CREATE VIEW \"" + name + "\" AS " + Rewrite(t.GetRange(asIdx + 1, t.Count - asIdx - 1), new Scope()).Text);
            return;
        }
        var r = kind == "TRIGGER" ? null : ParseRoutine(text);
        if (r == null) ParseTrigger(text);
        using (var c = Conn.CreateCommand())
        {
            c.CommandText = "INSERT OR REPLACE INTO __procs(name, kind, def) VALUES ($n, $k, $d)";
            c.Parameters.AddWithValue("$n", name); c.Parameters.AddWithValue("$k", r?.Kind ?? "TR"); c.Parameters.AddWithValue("$d", text);
            c.ExecuteNonQuery();
        }
        routinesCache = null;
        if (r == null) InstallTriggers();
        else if (r.Kind == "FN") RegisterUdf(name, r);
    }

    public static Routine ParseRoutine(string text) => parsed.GetOrAdd(text, tx =>
    {
        var t = Lexer.Lex(tx);
        int i = 1; if (t[1].Is("OR")) i = 3;
        var r = new Routine { Kind = t[i].U is "FUNCTION" ? "FN" : "P" };
        var nm = Name(t, i + 1); r.Name = nm.name; i = nm.next;
        if (i < t.Count && t[i].Op(";")) i += 2;
        bool paren = i < t.Count && t[i].Op("(");
        if (paren) i++;
        while (i < t.Count && t[i].Kind == K.Var)
        {
            var p = new Param { Name = t[i].V }; i++;
            if (t[i].Is("AS")) i++;
            var ps = new Parser(t) { i = i }; p.Type = ps.TypeName(); i = ps.i;
            if (t[i].Is("VARYING")) i++;
            if (t[i].Op("="))
            {
                int st = ++i; if (t[i].Op("-") || t[i].Op("+")) i++;
                i++; p.Default = t.GetRange(st, i - st);
            }
            while (i < t.Count && (t[i].Is("OUT") || t[i].Is("OUTPUT") || t[i].Is("READONLY"))) { p.Output |= !t[i].Is("READONLY"); i++; }
            r.Params.Add(p);
            if (t[i].Op(",")) i++;
        }
        if (paren && t[i].Op(")")) i++;
        if (r.Kind == "FN" && t[i].Is("RETURNS"))
        {
            i++;
            if (t[i].Kind == K.Var) { r.RetVar = t[i].V; i += 2; int e = Match(t, i); r.RetTable = t.GetRange(i + 1, e - i - 1); i = e + 1; r.Kind = "TF"; }
            else if (t[i].Is("TABLE")) { r.Kind = "IF"; i++; }
            else { var ps = new Parser(t) { i = i }; r.RetType = ps.TypeName(); i = ps.i; }
        }
        while (i < t.Count && !t[i].Is("AS") && !t[i].Is("BEGIN") && !t[i].Is("RETURN")) i++;   // WITH options
        if (i < t.Count && t[i].Is("AS")) i++;
        if (r.Kind == "IF")
        {
            if (t[i].Is("RETURN")) i++;
            var sel = t.GetRange(i, t.Count - i);
            while (sel.Count > 0 && sel[^1].Op(";")) sel.RemoveAt(sel.Count - 1);
            if (sel[0].Op("(") && Match(sel, 0) == sel.Count - 1) sel = sel.GetRange(1, sel.Count - 2);
            r.Inline = sel;
        }
        else r.Body = Parser.Parse(i < t.Count ? tx.Substring(t[i].Pos) : "");
        return r;
    });

    Dictionary<string, Routine> routinesCache;
    public Routine FindRoutine(string name)
    {
        if (routinesCache == null)
        {
            var d = new Dictionary<string, Routine>(StringComparer.OrdinalIgnoreCase);
            using var c = Conn.CreateCommand(); c.CommandText = "SELECT name, def FROM __procs WHERE kind NOT IN ('TR', 'SN')";
            using var r = c.ExecuteReader();
            while (r.Read()) d[r.GetString(0)] = ParseRoutine(r.GetString(1));
            routinesCache = d;
        }
        return routinesCache.TryGetValue(name, out var x) ? x : null;
    }

    Dictionary<string, string> synonyms;
    /// <summary>The object a synonym stands for (db.schema.name), or null.</summary>
    string Synonym(string name)
    {
        if (synonyms == null)
        {
            synonyms = new(StringComparer.OrdinalIgnoreCase);
            using var c = Conn.CreateCommand(); c.CommandText = "SELECT name, def FROM __procs WHERE kind = 'SN'";
            using var r = c.ExecuteReader();
            while (r.Read()) synonyms[r.GetString(0)] = r.GetString(1);
        }
        return synonyms.TryGetValue(name, out var x) ? x : null;
    }

    /// <summary>Runs a routine; arguments are matched by name or position. Returns the RETURN value.</summary>
    public object Call(Routine r, List<(string name, object value)> args, Dictionary<string, object> outputs = null, Func<Scope, string> tvfTable = null)
    {
        var sc = new Scope { IsFunction = r.Kind != "P" };
        if (args.Count > r.Params.Count) throw new SqlError($"Procedure or function {r.Name} has too many arguments specified.", 8144);
        foreach (var a in args)
            if (a.name != null && !r.Params.Any(p => p.Name.Equals(a.name, StringComparison.OrdinalIgnoreCase)))
                throw new SqlError($"{a.name} is not a parameter for procedure {r.Name}.", 8145);
        for (int k = 0; k < r.Params.Count; k++)
        {
            var p = r.Params[k];
            int idx = args.FindIndex(a => a.name != null && a.name.Equals(p.Name, StringComparison.OrdinalIgnoreCase));
            if (idx < 0 && k < args.Count && args[k].name == null) idx = k;
            object v;
            if (idx >= 0) v = args[idx].value;
            else if (p.Default != null) v = Eval(p.Default, sc);
            else if (p.Output && r.Kind == "P") v = null;
            else throw new SqlError($"Procedure or function '{r.Name}' expects parameter '{p.Name}', which was not supplied.", 201);
            sc.Vars[p.Name] = new Var { Type = p.Type, Value = Conv.To(v, p.Type) };
        }
        try
        {
            if (r.Kind == "TF")
            {
                var tmp = "__tvf_" + (++seq);
                CreateTable(tmp, true, r.RetTable, sc);
                sc.Tables[r.RetVar] = tmp;
                Run(r.Body, sc);
                sc.Tables.Remove(r.RetVar);
                return tmp;
            }
            if (r.Kind == "IF")
            {
                var tmp = "__tvf_" + (++seq);
                SelectInto(tmp, true, r.Inline, sc);
                return tmp;
            }
            Run(r.Body, sc);
            if (outputs != null) foreach (var p in r.Params.Where(p => p.Output)) outputs[p.Name] = sc.Vars[p.Name].Value;
            return r.Kind == "FN" ? Conv.To(sc.Ret, r.RetType) : (object)(int)(Conv.Long(sc.Ret) ?? 0);
        }
        finally { Drop(sc); }
    }

    // ---------------------------------------------------------------- EXEC
    void Exec(List<Tok> t, Scope sc)
    {
        int i = 0; string retVar = null;
        if (t.Count > 2 && t[0].Kind == K.Var && t[1].Op("=")) { retVar = t[0].V; i = 2; }
        if (t[i].Op("(") || t[i].Kind is K.Str)
        {
            var sql = Conv.Str(Eval(t.GetRange(i, t.Count - i), sc));
            Batch(sql ?? "");
            return;
        }
        string name;
        if (t[i].Kind == K.Var) { name = Conv.Str(sc.Vars[t[i].V].Value); i++; }
        else { var n = Name(t, i); name = n.name; i = n.next; }
        var args = new List<(string name, List<Tok> expr, bool output)>();
        foreach (var a in Args(t, i))
        {
            if (a.Count == 0) continue;
            string an = null; int s = 0, e = a.Count;
            if (a.Count > 2 && a[0].Kind == K.Var && a[1].Op("=")) { an = a[0].V; s = 2; }
            bool output = a[e - 1].Is("OUTPUT") || a[e - 1].Is("OUT");
            if (output) e--;
            if (e - s == 1 && a[s].Is("DEFAULT")) continue;
            args.Add((an, a.GetRange(s, e - s), output));
        }
        var outs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        var vals = args.Select(a => (a.name, a.expr.Count == 1 && a.expr[0].Kind == K.Word && !a.expr[0].Is("NULL") ? a.expr[0].V : Eval(a.expr, sc))).ToList();
        var status = CallProc(name, vals, outs);
        Routine rt = null;
        for (int k = 0; k < args.Count; k++)
        {
            if (!args[k].output || args[k].expr.Count != 1 || args[k].expr[0].Kind != K.Var) continue;
            var key = args[k].name;
            if (key == null) { rt ??= FindRoutine(name); key = rt != null && k < rt.Params.Count ? rt.Params[k].Name : null; }
            if (key != null && outs.TryGetValue(key, out var v)) Assign(sc, args[k].expr[0].V, "=", v);
        }
        if (retVar != null) Assign(sc, retVar, "=", (long)status);
    }

    /// <summary>Runs a stored procedure (or a built-in one) by name; fills the output parameters.</summary>
    public int CallProc(string name, List<(string name, object value)> args, Dictionary<string, object> outs, Dictionary<string, string> declaredOut = null)
    {
        switch (name.ToLowerInvariant())
        {
            case "sp_executesql":
                {
                    var sql = Conv.Str(args.Count > 0 ? args[0].value : null) ?? "";
                    var decl = args.Count > 1 ? Conv.Str(args[1].value) : null;
                    ExecuteSql(sql, decl, args.Skip(2).ToList(), outs);
                    return 0;
                }
            case "sp_tablecollations_100": case "sp_tablecollations_90":
                {
                    var tn = Conv.Str(args[0].value); var (tbl, temp, _) = Name(Lexer.Lex(tn), 0);
                    var rs = new ResultSet();
                    rs.Cols.Add(new Col("colid", ColType.Int4)); rs.Cols.Add(new Col("name", ColType.NStr));
                    rs.Cols.Add(new Col("tds_collation", ColType.Bin)); rs.Cols.Add(new Col("collation_name", ColType.NStr));
                    foreach (var (cid, cname, ctype) in TableInfo(tbl, temp))
                    {
                        bool str = Typing.Map(ctype).Kind == TK.Str;
                        // Every string column is reported with one fixed collation name, whatever
                        // the column's own collation would be in SQL Server.
                        rs.Rows.Add(new object[] { cid + 1, cname, str ? Tds.Collation : (object)DBNull.Value, str ? "Chinese_PRC_CI_AS" : (object)DBNull.Value });
                    }
                    Out.Result(rs); Out.Done(rs.Rows.Count, true);
                    return 0;
                }
            case "sp_reset_connection": Reset(); return 0;
        }
        var r = FindRoutine(name) ?? throw new SqlError($"Could not find stored procedure '{name}'.", 2812);
        // A scalar function reached through EXEC is refused here, although SQL Server lets EXECUTE
        // run a scalar user-defined function.
        if (r.Kind != "P") throw new SqlError($"'{name}' is not a procedure.");
        return (int)Call(r, args, outs);
    }

    public void ExecuteSql(string sql, string decl, List<(string name, object value)> args, Dictionary<string, object> outs)
    {
        var sc = new Scope(); var outNames = new List<string>();
        if (!string.IsNullOrWhiteSpace(decl))
        {
            var t = Lexer.Lex(decl); int i = 0, k = 0;
            while (i < t.Count)
            {
                var n = t[i++].V; var ps = new Parser(t) { i = i }; var type = ps.TypeName(); i = ps.i;
                bool o = false;
                while (i < t.Count && (t[i].Is("OUTPUT") || t[i].Is("OUT") || t[i].Is("READONLY"))) { o |= !t[i].Is("READONLY"); i++; }
                if (i < t.Count && t[i].Op("=")) { i += 2; }
                int idx = args.FindIndex(a => n.Equals(a.name, StringComparison.OrdinalIgnoreCase));
                if (idx < 0 && k < args.Count && args[k].name == null) idx = k;
                // A declared parameter with no matching argument is set to null here, whereas SQL
                // Server's sp_executesql raises an error for a declared parameter that is not
                // supplied.
                sc.Vars[n] = new Var { Type = type, Value = idx >= 0 ? Conv.To(args[idx].value, type) : null };
                if (o) outNames.Add(n);
                if (i < t.Count && t[i].Op(",")) i++;
                k++;
            }
        }
        try { Run(Parser.Parse(sql), sc); }
        finally { Drop(sc); }
        foreach (var n in outNames) outs[n] = sc.Vars[n].Value;
    }

    public List<(int cid, string name, string type)> TableInfo(string tbl, bool temp)
    {
        var l = new List<(int, string, string)>();
        using var c = Conn.CreateCommand(); c.CommandText = $"PRAGMA {(temp ? "temp." : "")}table_info(\"{tbl}\")";
        using var r = c.ExecuteReader();
        while (r.Read())
        {
            l.Add((r.GetInt32(0), r.GetString(1), Typing.Declared(this, tbl, r.GetString(1), r.GetString(2))));
        }
        if (l.Count == 0) throw new SqlError($"Invalid object name '{tbl}'.", 208);
        return l;
    }
}

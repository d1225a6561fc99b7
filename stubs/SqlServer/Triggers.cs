// Stands in for Microsoft SQL Server: DML triggers (CREATE TRIGGER t ON tbl AFTER|FOR INSERT, UPDATE, DELETE AS ...),
// run once after each statement that changed rows of the table, with those rows in the tables inserted and deleted.
// Not here: INSTEAD OF triggers, firing for a statement that changed no row, and a trigger firing itself again.
namespace SqlServerStub;

public sealed class Trigger { public string Name, Table; public HashSet<string> Events = new(); public Stmt Body; }

public sealed partial class Session
{
    List<Trigger> triggers;   // of the open database (null: not read yet)
    readonly HashSet<string> firing = new(StringComparer.OrdinalIgnoreCase);

    static Trigger ParseTrigger(string text)
    {
        var t = Lexer.Lex(text);
        int i = 1; if (t[1].Is("OR")) i = 3;
        var (name, _, nx) = Name(t, i + 1);
        var tr = new Trigger { Name = name };
        (tr.Table, _, nx) = Name(t, nx + 1);   // ON tbl
        while (!(t[nx].Is("FOR") || t[nx].Is("AFTER") || t[nx].Is("INSTEAD"))) nx++;
        if (t[nx].Is("INSTEAD")) throw new SqlError("INSTEAD OF triggers are not supported by the stand-in");
        for (; !t[nx].Is("AS"); nx++) if (t[nx].U is "INSERT" or "UPDATE" or "DELETE") tr.Events.Add(t[nx].U);
        tr.Body = Parser.Parse(text.Substring(t[nx + 1].Pos));
        return tr;
    }

    List<Trigger> Triggers() => triggers ??= Column("SELECT def FROM __procs WHERE kind = 'TR'").Select(ParseTrigger).ToList();

    /// <summary>This connection's own SQLite triggers log each row a statement changes (with its rowid and the kind of change)
    /// into temp."__trgI_tbl" (new rows) and temp."__trgD_tbl" (old rows).</summary>
    void InstallTriggers()
    {
        triggers = null;
        foreach (var kind in new[] { "trigger", "table" })
            foreach (var n in Column($"SELECT name FROM sqlite_temp_master WHERE type = '{kind}' AND name LIKE '\\_\\_trg%' ESCAPE '\\'")) NonQuery($"DROP {kind} temp.\"{n}\"");
        foreach (var g in Triggers().GroupBy(x => x.Table, StringComparer.OrdinalIgnoreCase))
        {
            var cols = TableInfo(g.Key, false).Select(c => "\"" + c.name + "\"").ToList(); var list = string.Join(", ", cols);
            foreach (var log in new[] { "I", "D" })
            {
                var lt = $"__trg{log}_{g.Key}";
                NonQuery($"CREATE TEMP TABLE \"{lt}\" AS SELECT '' AS __op, 0 AS __rid, {list} FROM \"{g.Key}\" WHERE 0");
                foreach (var ev in new[] { "INSERT", "UPDATE", "DELETE" })
                {
                    var row = log == "I" ? "new" : "old";
                    if ((ev == "INSERT" && log == "D") || (ev == "DELETE" && log == "I") || !g.Any(x => x.Events.Contains(ev))) continue;
                    NonQuery($"CREATE TEMP TRIGGER \"{lt}_{ev}\" AFTER {ev} ON \"{g.Key}\" BEGIN INSERT INTO \"{lt}\" (__op, __rid, {list}) " +
                             $"VALUES ('{ev}', {row}.rowid, {string.Join(", ", cols.Select(c => row + "." + c))}); END");
                }
            }
        }
    }

    /// <summary>A dropped table's triggers go with it.</summary>
    void DropTriggersOf(string table)
    {
        var gone = Triggers().Where(x => x.Table.Equals(table, StringComparison.OrdinalIgnoreCase)).ToList();
        foreach (var tr in gone) NonQuery($"DELETE FROM __procs WHERE name = '{tr.Name.Replace("'", "''")}'");
        if (gone.Count > 0) InstallTriggers();
    }

    /// <summary>After an INSERT/UPDATE/DELETE/MERGE statement: runs the triggers of each table it changed rows of.</summary>
    void FireTriggers(string verb)
    {
        if (Triggers().Count == 0) return;
        var runs = new List<(Trigger tr, Scope sc)>();
        try
        {
            foreach (var g in triggers.GroupBy(x => x.Table, StringComparer.OrdinalIgnoreCase))
            {
                string li = $"\"__trgI_{g.Key}\"", ld = $"\"__trgD_{g.Key}\"";
                if (Column($"SELECT EXISTS (SELECT 1 FROM {li}) OR EXISTS (SELECT 1 FROM {ld})")[0] == "0") continue;
                var cols = string.Join(", ", TableInfo(g.Key, false).Select(c => "\"" + c.name + "\""));
                foreach (var ev in new[] { "INSERT", "UPDATE", "DELETE" })
                {
                    var fire = g.Where(x => x.Events.Contains(ev) && !firing.Contains(x.Name) && (verb == ev || verb == "MERGE")).ToList();
                    if (fire.Count == 0) continue;
                    var sc = new Scope();
                    // a row changed twice in one statement (by the stand-in's own date triggers) counts once: its first old and last new values
                    foreach (var (lt, name, pick) in new[] { (li, "inserted", "MAX"), (ld, "deleted", "MIN") })
                    {
                        var tmp = "__trig_" + (++seq); sc.Tables[name] = tmp;
                        NonQuery($"CREATE TEMP TABLE \"{tmp}\" AS SELECT {cols} FROM {lt} WHERE rowid IN (SELECT {pick}(rowid) FROM {lt} WHERE __op = '{ev}' GROUP BY __rid)");
                    }
                    if (Column($"SELECT EXISTS (SELECT 1 FROM \"{sc.Tables["inserted"]}\") OR EXISTS (SELECT 1 FROM \"{sc.Tables["deleted"]}\")")[0] == "0") { Drop(sc); continue; }
                    foreach (var tr in fire) runs.Add((tr, sc));
                }
                NonQuery($"DELETE FROM {li}"); NonQuery($"DELETE FROM {ld}");
            }
            var (nc, rc, id, o) = (NoCount, RowCount, Identity, Out);
            foreach (var (tr, sc) in runs)
            {
                var rsc = new Scope { Tables = new(sc.Tables) };
                firing.Add(tr.Name); Out = new CaptureSink();
                try { Run(tr.Body, rsc); }
                finally
                {
                    firing.Remove(tr.Name); (NoCount, RowCount, Identity, Out) = (nc, rc, id, o);
                    foreach (var k in rsc.Tables.Keys.Except(sc.Tables.Keys).ToList()) NonQuery($"DROP TABLE IF EXISTS temp.\"{rsc.Tables[k]}\"");
                }
            }
        }
        finally { foreach (var sc in runs.Select(r => r.sc).Distinct()) Drop(sc); }
    }
}

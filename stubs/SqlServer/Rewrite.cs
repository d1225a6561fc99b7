// Stands in for Microsoft SQL Server: rewrites T-SQL statements and expressions into SQLite's dialect.
namespace SqlServerStub;

public sealed class Sql
{
    public string Text; public List<string> Vars; public Action Cleanup; public string[] Types;
    public Sql(string text, List<string> vars, Action cleanup) { Text = text; Vars = vars; Cleanup = cleanup; }
    public Sql Prefix(string p) => new(p + Text, Vars, Cleanup);
    public Sql Wrap(string a, string b) => new(a + Text + b, Vars, Cleanup);
}

public sealed partial class Session
{
    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
    { "NOLOCK", "READUNCOMMITTED", "UPDLOCK", "ROWLOCK", "HOLDLOCK", "READPAST", "NOWAIT", "TABLOCK", "TABLOCKX", "PAGLOCK", "XLOCK", "SERIALIZABLE", "READCOMMITTED", "REPEATABLEREAD", "INDEX", "FORCESEEK", "NOEXPAND" };
    static readonly HashSet<string> DateFns = new(StringComparer.OrdinalIgnoreCase) { "datediff", "dateadd", "datepart", "datename", "datediff_big" };
    /// <summary>
    /// GETUTCDATE gives local time through getdate, and TRY_CONVERT and TRY_CAST run as CONVERT and
    /// CAST, so they fail or succeed as those do, where SQL Server gives NULL for a failed
    /// conversion.
    /// </summary>
    static readonly Dictionary<string, string> Renames = new(StringComparer.OrdinalIgnoreCase)
    { ["isnull"] = "ifnull", ["left"] = "__left", ["right"] = "__right", ["object_id"] = "__objid", ["count_big"] = "count", ["string_agg"] = "group_concat", ["getutcdate"] = "getdate", ["sysdatetime"] = "getdate", ["try_convert"] = "convert", ["try_cast"] = "cast" };

    public Sql Rewrite(List<Tok> src, Scope sc)
    {
        var cleanup = new List<string>();
        var t = Pass1(new List<Tok>(src), sc, cleanup);
        Top(t); OffsetFetch(t); Aliases(t); DmlFix(t); InsertIdent(t); ForXml(t); NoPredicateValue(t); Compare(t, sc); DecText(t, sc);
        var types = ItemTypes(t, sc);
        t = Plus(t);
        var vars = t.Where(x => x.Kind == K.Var).Select(x => x.V).Distinct().ToList();
        Action clean = cleanup.Count == 0 ? null : () => { foreach (var n in cleanup) try { NonQuery("DROP TABLE IF EXISTS temp.\"" + n + "\""); } catch { } };
        return new Sql(Lexer.Join(t), vars, clean) { Types = types };
    }

    List<Tok> Pass1(List<Tok> s, Scope sc, List<string> cleanup)
    {
        var o = new List<Tok>();
        for (int i = 0; i < s.Count; i++)
        {
            var x = s[i]; var nx = i + 1 < s.Count ? s[i + 1] : null; var nn = i + 2 < s.Count ? s[i + 2] : null;
            switch (x.Kind)
            {
                case K.Var:
                    if (x.V.StartsWith("@@")) { o.Add(SpecialVar(x.V)); continue; }
                    if (sc.Tables.TryGetValue(x.V, out var tv)) { o.Add(new Tok(K.Temp, tv)); continue; }
                    o.Add(x); continue;
                case K.Op:
                    // Table hints such as NOLOCK or UPDLOCK are removed here, and WITH (...) hints
                    // below, so none of their locking or isolation effects apply.
                    if (x.Op("(") && nx?.Kind == K.Word && Hints.Contains(nx.V) && nn?.Op(")") == true && o.Count > 0 && o[^1].Kind is K.Word or K.QId or K.Temp) { i += 2; continue; }
                    if (x.V == "!<") { o.Add(new Tok(K.Op, ">=")); continue; }
                    if (x.V == "!>") { o.Add(new Tok(K.Op, "<=")); continue; }
                    o.Add(x); continue;
                case K.Word: case K.QId:
                    if (x.Kind == K.Word && sc.Tables.TryGetValue(x.V.ToLowerInvariant(), out var tt) && !(o.Count > 0 && o[^1].Op("."))) { o.Add(new Tok(K.Temp, tt)); continue; }   // a trigger's inserted/deleted
                    if (!(o.Count > 0 && o[^1].Op(".")) && nx?.Op(".") != true && nx?.Op("(") != true && Synonym(x.V) is string sn) { s.RemoveAt(i); s.InsertRange(i, Lexer.Lex(sn)); i--; continue; }   // a synonym: the name of its object
                    break;
                default: o.Add(x); continue;
            }
            if (x.Kind == K.Word)
            {
                if (x.Is("WITH") && nx?.Op("(") == true && nn?.Kind == K.Word && Hints.Contains(nn.V)) { i = Match(s, i + 1); continue; }
                // OPTION (MAXRECURSION n) and other query hints are dropped and take no effect.
                if (x.Is("OPTION") && nx?.Op("(") == true) { i = Match(s, i + 1); continue; }
                // The COLLATE word and the collation name are both skipped, so a comparison does
                // not take that collation's case or accent sensitivity as it would in SQL Server.
                if (x.Is("COLLATE")) { i++; continue; }
                if (x.Is("CURRENT_TIMESTAMP")) { o.Add(new Tok(K.Word, "getdate")); o.Add(new Tok(K.Op, "(")); o.Add(new Tok(K.Op, ")")); continue; }
            }
            if (nx?.Op(".") == true)
            {
                if (x.Is("dbo") && nn != null && !nn.Op(".")) { i++; continue; }
                if (x.Is("sys") || x.Is("information_schema")) { o.Add(new Tok(K.Word, x.V.ToLowerInvariant() + "_" + nn.V.ToLowerInvariant())); i += 2; continue; }
                bool three = nn?.Op(".") == true || (nn != null && nn.Is("dbo") && i + 3 < s.Count && s[i + 3].Op("."));
                if (three)
                {
                    i += nn.Op(".") ? 2 : 3;
                    if (x.Is("tempdb") || x.V.Equals(Db, StringComparison.OrdinalIgnoreCase)) continue;
                    Attach(x.V); o.Add(new Tok(K.QId, x.V)); o.Add(new Tok(K.Op, ".")); continue;
                }
            }
            if (x.Kind == K.Word && nx?.Op("(") == true && (o.Count == 0 || !o[^1].Op(".")))
            {
                var lw = x.V.ToLowerInvariant();
                if (Renames.TryGetValue(lw, out var rn)) { lw = rn; x = new Tok(K.Word, rn); }
                if (lw == "round" && Args(s, i + 1).Count is < 2 or > 3) throw new SqlError("The round function requires 2 to 3 arguments.", 174);
                // SCOPE_IDENTITY and IDENT_CURRENT both read the session's last identity: the
                // table argument of IDENT_CURRENT is ignored, and neither tells scopes or sessions
                // apart as SQL Server does.
                if (lw is "scope_identity" or "ident_current") { o.Add(new Tok(K.Var, "@__identity")); i = Match(s, i + 1); continue; }
                if (lw is "error_message" or "error_number") { o.Add(new Tok(K.Var, lw == "error_message" ? "@__errmsg" : "@__errnum")); i = Match(s, i + 1); continue; }
                if (lw == "convert")
                {
                    int e = Match(s, i + 1), k = i + 2, d = 0;
                    for (; k < e; k++) { if (s[k].Op("(")) d++; else if (s[k].Op(")")) d--; else if (d == 0 && s[k].Op(",")) break; }
                    o.Add(new Tok(K.Word, "__convert")); o.Add(new Tok(K.Op, "(")); o.Add(new Tok(K.Str, string.Join("", s.GetRange(i + 2, k - i - 2).Select(y => y.V)).ToLowerInvariant()));
                    i = k - 1; continue;   // the comma and the rest follow
                }
                if (lw == "cast")
                {
                    int e = Match(s, i + 1), asI = -1, d = 0;
                    for (int k = i + 2; k < e; k++) { if (s[k].Op("(")) d++; else if (s[k].Op(")")) d--; else if (d == 0 && s[k].Is("AS")) asI = k; }
                    if (asI > 0)
                    {
                        var type = string.Join("", s.GetRange(asI + 1, e - asI - 1).Select(y => y.V)).ToLowerInvariant();
                        var repl = new List<Tok> { new(K.Word, "__convert"), new(K.Op, "("), new(K.Str, type), new(K.Op, ",") };
                        repl.AddRange(s.GetRange(i + 2, asI - i - 2)); repl.Add(new Tok(K.Op, ")"));
                        s.RemoveRange(i, e - i + 1); s.InsertRange(i, repl); i--; continue;
                    }
                }
                if (DateFns.Contains(lw) && nn?.Kind == K.Word)
                {
                    o.Add(new Tok(K.Word, lw.Replace("_big", ""))); o.Add(new Tok(K.Op, "(")); o.Add(new Tok(K.Str, nn.V.ToLowerInvariant())); i += 2; continue;
                }
                var rt = FindRoutine(lw);
                if (rt != null && rt.Kind is "TF" or "IF")
                {
                    int e = Match(s, i + 1);
                    var args = Args(s, i + 1).Select(a => ((string)null, Eval(a, sc))).ToList();
                    // The arguments are evaluated once before the statement runs and the result is
                    // a temp table, so arguments that name the query's columns cannot take a value
                    // per row as with CROSS APPLY in SQL Server.
                    var tmp = (string)Call(rt, args);
                    cleanup.Add(tmp); o.Add(new Tok(K.Temp, tmp)); i = e; continue;
                }
            }
            o.Add(x);
        }
        return o;
    }

    static Tok SpecialVar(string v) => v switch
    {
        "@@identity" => new Tok(K.Var, "@__identity"),
        "@@rowcount" => new Tok(K.Var, "@__rowcount"),
        "@@trancount" => new Tok(K.Var, "@__trancount"),
        "@@error" => new Tok(K.Num, "0"),
        "@@spid" => new Tok(K.Num, "51"),
        "@@fetch_status" => new Tok(K.Num, "-1"),
        "@@datefirst" => new Tok(K.Num, "7"),
        "@@servername" or "@@servicename" => new Tok(K.Str, "MSSQLSERVER"),
        "@@language" => new Tok(K.Str, "us_english"),
        "@@version" => new Tok(K.Str, "Microsoft SQL Server 2016 (stand-in on SQLite)"),
        _ => new Tok(K.Num, "0"),
    };

    void Attach(string db)
    {
        if (attached.Contains(db)) return;
        Ensure(db);
        using var c = Conn.CreateCommand(); c.CommandText = "ATTACH DATABASE $p AS \"" + db + "\""; c.Parameters.AddWithValue("$p", DbPath(db));
        c.ExecuteNonQuery(); attached.Add(db);
    }

    static int SelectListEnd(List<Tok> t, int j)
    {
        int d = 0;
        for (; j < t.Count; j++)
        {
            var x = t[j];
            if (x.Op("(")) d++;
            else if (x.Op(")")) { if (d == 0) return j; d--; }
            else if (d == 0 && (x.Op(";") || (x.Kind == K.Word && SelectEnd.Contains(x.U)))) return j;
        }
        return j;
    }

    static int ScopeEnd(List<Tok> t, int j)
    {
        int d = 0;
        for (; j < t.Count; j++)
        {
            if (t[j].Op("(")) d++;
            else if (t[j].Op(")")) { if (d == 0) return j; d--; }
            else if (d == 0 && t[j].Op(";")) return j;
        }
        return j;
    }

    static void Top(List<Tok> o)
    {
        for (int i = 0; i < o.Count; i++)
        {
            if (!(o[i].Is("SELECT") || o[i].Is("UPDATE") || o[i].Is("DELETE"))) continue;
            int j = i + 1;
            if (j < o.Count && (o[j].Is("DISTINCT") || o[j].Is("ALL"))) j++;
            if (j + 1 >= o.Count || !o[j].Is("TOP")) continue;
            List<Tok> lim; int e;
            if (o[j + 1].Op("(")) { e = Match(o, j + 1); lim = o.GetRange(j + 2, e - j - 2); e++; }
            else { lim = new List<Tok> { o[j + 1] }; e = j + 2; }
            bool percent = e < o.Count && o[e].Is("PERCENT"); if (percent) e++;
            if (e + 1 < o.Count && o[e].Is("WITH") && o[e + 1].Is("TIES")) e += 2;
            o.RemoveRange(j, e - j);
            // TOP ... PERCENT sets no limit, so every row comes back; TOP in UPDATE or DELETE
            // touches all matching rows; WITH TIES adds no tied rows; all three differ from SQL
            // Server.
            if (percent || !o[i].Is("SELECT")) continue;
            int k = ScopeEnd(o, j);
            o.Insert(k, new Tok(K.Word, "LIMIT")); o.InsertRange(k + 1, lim);
        }
    }

    static void OffsetFetch(List<Tok> o)
    {
        for (int a = 0; a < o.Count; a++)
        {
            if (!o[a].Is("OFFSET")) continue;
            int b = o.FindIndex(a, x => x.Is("ROWS") || x.Is("ROW")); if (b < 0) return;
            var off = o.GetRange(a + 1, b - a - 1); var lim = new List<Tok> { new(K.Num, "-1") }; int end = b;
            if (b + 2 < o.Count && o[b + 1].Is("FETCH"))
            {
                int c = o.FindIndex(b + 3, x => x.Is("ROWS") || x.Is("ROW"));
                lim = o.GetRange(b + 3, c - b - 3); end = c + 1;
            }
            o.RemoveRange(a, end - a + 1);
            o.InsertRange(a, new[] { new Tok(K.Word, "LIMIT") }.Concat(lim).Append(new Tok(K.Word, "OFFSET")).Concat(off));
        }
    }

    /// <summary>SELECT name = expr  →  SELECT expr AS name</summary>
    static void Aliases(List<Tok> o)
    {
        for (int i = 0; i < o.Count; i++)
        {
            if (!o[i].Is("SELECT")) continue;
            int k = i + 1;
            if (k < o.Count && (o[k].Is("DISTINCT") || o[k].Is("ALL"))) k++;
            while (k < o.Count)
            {
                int end = k, d = 0;
                for (; end < o.Count; end++)
                {
                    var x = o[end];
                    if (x.Op("(")) d++;
                    else if (x.Op(")")) { if (d == 0) break; d--; }
                    else if (d == 0 && (x.Op(",") || x.Op(";") || (x.Kind == K.Word && SelectEnd.Contains(x.U)))) break;
                }
                if (end - k > 2 && o[k].Kind is K.Word or K.QId or K.Str && o[k + 1].Op("="))
                {
                    var name = o[k].V; o.RemoveRange(k, 2); end -= 2;
                    o.Insert(end, new Tok(K.Word, "AS")); o.Insert(end + 1, new Tok(K.QId, name)); end += 2;
                }
                if (end < o.Count && o[end].Op(",")) k = end + 1; else break;
            }
        }
    }

    static void DmlFix(List<Tok> o)
    {
        if (o.Count < 2) return;
        if (o[0].Is("INSERT") && !o[1].Is("INTO")) o.Insert(1, new Tok(K.Word, "INTO"));
        if (o[0].Is("INSERT")) { int p = Enumerable.Range(3, Math.Max(0, o.Count - 4)).FirstOrDefault(k => o[k].Op("(") && o[k - 1].Op(")") && o[k + 1].Is("SELECT")); if (p > 0 && Match(o, p) == o.Count - 1) { o.RemoveAt(o.Count - 1); o.RemoveAt(p); } }   // INSERT t (c) (SELECT ...)
        if (o[0].Is("DELETE") && !o[1].Is("FROM"))
        {
            int from = FindTop(o, 2, "FROM");
            if (from < 0) { o.Insert(1, new Tok(K.Word, "FROM")); return; }
            // DELETE alias FROM table alias JOIN ... WHERE ...
            var target = o[1];
            var table = TableOfAlias(o, from + 1, target.V) ?? target;
            var rest = o.GetRange(from, o.Count - from);
            o.Clear();
            o.AddRange(new[] { new Tok(K.Word, "DELETE"), new Tok(K.Word, "FROM"), table, new Tok(K.Word, "WHERE"), new Tok(K.Word, "rowid"), new Tok(K.Word, "IN"), new Tok(K.Op, "("),
                new Tok(K.Word, "SELECT"), target, new Tok(K.Op, "."), new Tok(K.Word, "rowid") });
            o.AddRange(rest); o.Add(new Tok(K.Op, ")"));
        }
        if (o[0].Is("UPDATE"))
        {
            int set = FindTop(o, 1, "SET"); if (set < 0) return;
            int from = FindTop(o, set, "FROM");
            // strip "alias." before the assigned column names
            int k = set + 1;
            while (k < o.Count)
            {
                if (k + 3 < o.Count && o[k].IsName && o[k + 1].Op(".") && o[k + 2].IsName && o[k + 3].Op("=")) o.RemoveRange(k, 2);
                int d = 0;
                for (; k < o.Count; k++)
                {
                    if (o[k].Op("(")) d++; else if (o[k].Op(")")) d--;
                    else if (d == 0 && (o[k].Op(",") || o[k].Is("FROM") || o[k].Is("WHERE"))) break;
                    else if (o[k].Is("CASE")) d++; else if (o[k].Is("END")) d--;
                }
                if (k < o.Count && o[k].Op(",")) k++; else break;
            }
            from = FindTop(o, set, "FROM");
            if (from < 0) return;
            // UPDATE a SET ... FROM t a JOIN b ON c WHERE w  →  UPDATE t AS a SET ... FROM b WHERE c AND (w)
            var target = o[1]; int p = from + 1;
            var (tn, _, nx) = Name(o, p);
            var tableTok = o[nx - 1]; Tok alias = null; int after = nx;
            if (after < o.Count && o[after].Is("AS")) after++;
            if (after < o.Count && o[after].IsName && !IsClauseWord(o[after])) { alias = o[after]; after++; }
            if (!(tn.Equals(target.V, StringComparison.OrdinalIgnoreCase) || (alias != null && alias.V.Equals(target.V, StringComparison.OrdinalIgnoreCase)))) return;
            var sets = o.GetRange(set + 1, from - set - 1);
            var joins = o.GetRange(after, o.Count - after);
            int je = FindTop(joins, 0, "WHERE"); if (je < 0) je = joins.Count;
            if (FindTop(joins.GetRange(0, je), 0, "LEFT") >= 0)
            {
                // ... LEFT JOIN f ON f.x = a.y: SQLite's FROM cannot name the target, so a copy of its row (__a) stands in for it there, and a row without f is still updated
                var me = alias ?? tableTok; var sel = new List<Tok> { new(K.Op, "("), new(K.Word, "SELECT"), new(K.Word, "rowid"), new(K.Word, "AS"), new(K.Word, "__rid") };
                for (int j = 0; j + 2 < je; j++)
                    if ((joins[j].IsName || joins[j].Kind == K.Temp) && joins[j].V.Equals(me.V, StringComparison.OrdinalIgnoreCase) && joins[j + 1].Op(".") && (j == 0 || !joins[j - 1].Op(".")))
                    {
                        joins[j] = new Tok(K.Word, "__a");
                        if (!sel.Skip(5).Any(c => c.V.Equals(joins[j + 2].V, StringComparison.OrdinalIgnoreCase))) { sel.Add(new Tok(K.Op, ",")); sel.Add(joins[j + 2]); }
                    }
                sel.AddRange(new[] { new Tok(K.Word, "FROM"), tableTok, new Tok(K.Op, ")"), new Tok(K.Word, "AS"), new Tok(K.Word, "__a") });
                o.Clear(); o.Add(new Tok(K.Word, "UPDATE")); o.Add(tableTok);
                if (alias != null) { o.Add(new Tok(K.Word, "AS")); o.Add(alias); }
                o.Add(new Tok(K.Word, "SET")); o.AddRange(sets); o.Add(new Tok(K.Word, "FROM")); o.AddRange(sel); o.AddRange(joins.GetRange(0, je));
                o.AddRange(new[] { new Tok(K.Word, "WHERE"), new Tok(K.Word, "__a"), new Tok(K.Op, "."), new Tok(K.Word, "__rid"), new Tok(K.Op, "="), me, new Tok(K.Op, "."), new Tok(K.Word, "rowid") });
                if (je < joins.Count) { o.Add(new Tok(K.Word, "AND")); o.Add(new Tok(K.Op, "(")); o.AddRange(joins.Skip(je + 1)); o.Add(new Tok(K.Op, ")")); }
                return;
            }
            var conds = new List<List<Tok>>(); var froms = new List<Tok>(); int where = -1;
            for (int j = 0; j < joins.Count; j++)
            {
                var x = joins[j];
                if (x.Is("WHERE") && Depth(joins, j) == 0) { where = j; break; }
                if (x.Is("INNER") || x.Is("LEFT") || x.Is("OUTER") || x.Is("RIGHT") || x.Is("CROSS")) continue;
                if (x.Is("JOIN")) { froms.Add(new Tok(K.Op, ",")); continue; }
                if (x.Is("ON") && Depth(joins, j) == 0)
                {
                    int e = j + 1, d = 0;
                    for (; e < joins.Count; e++) { if (joins[e].Op("(")) d++; else if (joins[e].Op(")")) d--; else if (d == 0 && (joins[e].Is("JOIN") || joins[e].Is("INNER") || joins[e].Is("LEFT") || joins[e].Is("WHERE") || joins[e].Is("CROSS") || joins[e].Op(","))) break; }
                    conds.Add(joins.GetRange(j + 1, e - j - 1)); j = e - 1; continue;
                }
                froms.Add(x);
            }
            if (where >= 0) conds.Add(joins.GetRange(where + 1, joins.Count - where - 1));
            while (froms.Count > 0 && froms[0].Op(",")) froms.RemoveAt(0);
            o.Clear(); o.Add(new Tok(K.Word, "UPDATE")); o.Add(tableTok);
            if (alias != null) { o.Add(new Tok(K.Word, "AS")); o.Add(alias); }
            o.Add(new Tok(K.Word, "SET")); o.AddRange(sets);
            if (froms.Count > 0) { o.Add(new Tok(K.Word, "FROM")); o.AddRange(froms); }
            for (int c = 0; c < conds.Count; c++) { o.Add(new Tok(K.Word, c == 0 ? "WHERE" : "AND")); o.Add(new Tok(K.Op, "(")); o.AddRange(conds[c]); o.Add(new Tok(K.Op, ")")); }
        }
    }

    /// <summary>A comparison is no value in T-SQL: one in a select list outside CASE WHEN ... THEN, IIF's test or a subquery is a syntax error.</summary>
    static void NoPredicateValue(List<Tok> t)
    {
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].Is("SELECT")) continue;
            var outer = new Stack<bool>(); bool cond = false;
            for (int j = i + 1, e = SelectListEnd(t, i + 1); j < e; j++)
            {
                var x = t[j];
                if (x.Op("(") && j + 1 < t.Count && (t[j + 1].Is("SELECT") || t[j - 1].Is("iif") || t[j - 1].Is("OVER"))) j = Match(t, j);
                else if (x.Op("(")) outer.Push(cond);
                else if (x.Is("CASE")) { outer.Push(cond); cond = false; }
                else if ((x.Op(")") || x.Is("END")) && outer.Count > 0) cond = outer.Pop();
                else if (x.Is("WHEN")) cond = true;
                else if (x.Is("THEN") || x.Is("ELSE")) cond = false;
                else if (!cond && x.Kind == K.Op && CmpOps.Contains(x.V)) throw new SqlError($"Incorrect syntax near '{x.V}'.", 102);
            }
        }
    }

    /// <summary>A comparison of a number with a string converts the string to the number's type (data type precedence).</summary>
    static readonly HashSet<string> CmpOps = new() { "=", "<>", "!=", "<", ">", "<=", ">=" };
    static readonly System.Text.RegularExpressions.Regex NumRx = new(@"^\s*[-+]?(\d+\.?\d*|\.\d+)\s*$");
    void Compare(List<Tok> t, Scope sc)
    {
        string NumType(Tok x) => x.Kind == K.Num ? (x.V.Contains('.') ? "float" : "bigint")
            : x.Kind != K.Var ? null : x.V is "@__rowcount" or "@__identity" or "@__trancount" or "@__errnum" ? "bigint"
            : sc.Vars.TryGetValue(x.V, out var v) && v.Type != null && Typing.Map(v.Type)?.Kind is TK.Int or TK.Bit or TK.Dec or TK.Flt ? v.Type : null;
        bool IsStr(Tok x) => x.Kind == K.Var && sc.Vars.TryGetValue(x.V, out var v) && v.Type != null && Typing.Map(v.Type)?.Kind == TK.Str;
        for (int k = 1; k + 1 < t.Count; k++)
        {
            if (t[k].Is("IN") && t[k + 1].Op("(") && !t[k + 2].Is("SELECT"))   // a string (variable or CONVERT to text) IN (1, 2): the string converts to the numbers' type
            {
                int l = k > 1 && t[k - 1].Is("NOT") ? k - 2 : k - 1, o = l;
                if (t[l].Op(")")) for (int d = 0; o > 0; o--) { if (t[o].Op(")")) d++; else if (t[o].Op("(") && --d == 0) break; }
                var items = t.GetRange(k + 2, Match(t, k + 1) - k - 2);
                if (items.Any(x => x.Kind == K.Num) && (IsStr(t[l]) || o > 0 && o < l && t[o - 1].Is("__convert") && t[o + 1].Kind == K.Str && Typing.Map(t[o + 1].V)?.Kind == TK.Str))
                {
                    t.Insert(l + 1, new Tok(K.Op, ")"));
                    t.InsertRange(o < l ? o - 1 : l, new[] { new Tok(K.Word, "__convert"), new Tok(K.Op, "("), new Tok(K.Str, items.Any(x => x.Kind == K.Num && x.V.Contains('.')) ? "float" : "bigint"), new Tok(K.Op, ",") });
                    k += 5;
                }
            }
            bool inList = t[k].Is("IN") && t[k + 1].Op("(") && !t[k + 2].Is("SELECT") && NumType(k > 1 && t[k - 1].Is("NOT") ? t[k - 2] : t[k - 1]) != null;
            if (inList || t[k - 1].Is("CASE") && NumType(t[k]) != null && t[k + 1].Is("WHEN"))   // x IN ('0', '1'), CASE x WHEN '0'
                for (int j = k + 2, d = 0, e = inList ? Match(t, k + 1) : t.Count - 1; j < e; j++)
                {
                    if (t[j].Is("CASE") || t[j].Op("(")) d++; else if ((t[j].Is("END") || t[j].Op(")")) && --d < 0) break;
                    bool item = d == 0 && (inList ? (t[j - 1].Op("(") || t[j - 1].Op(",")) && (t[j + 1].Op(",") || t[j + 1].Op(")")) : t[j - 1].Is("WHEN") && t[j + 1].Is("THEN"));
                    if (item && t[j].Kind == K.Str && NumRx.IsMatch(t[j].V)) t[j] = new Tok(K.Num, t[j].V.Trim().TrimStart('+'));
                }
            if (t[k].Kind != K.Op || !CmpOps.Contains(t[k].V)) continue;
            for (int side = -1; side <= 1; side += 2)
            {
                var type = NumType(t[k - side]); var o = t[k + side]; if (type == null) continue;
                if (o.Kind == K.Str && NumRx.IsMatch(o.V)) t[k + side] = new Tok(K.Num, o.V.Trim().TrimStart('+'));
                else if (o.Kind == K.Str || IsStr(o))
                {
                    t.RemoveAt(k + side);
                    t.InsertRange(side < 0 ? k - 1 : k + 1, new[] { new Tok(K.Word, "__convert"), new Tok(K.Op, "("), new Tok(K.Str, type), new Tok(K.Op, ","), o, new Tok(K.Op, ")") });
                    if (side < 0) k += 5;
                }
            }
        }
    }

    /// <summary>INSERT t SELECT/VALUES without a column list leaves out the IDENTITY column (the one INTEGER PRIMARY KEY), as SQL Server does.</summary>
    void InsertIdent(List<Tok> t)
    {
        if (t.Count < 4 || !t[0].Is("INSERT") || !t[1].Is("INTO") || !(t[2].Kind is K.Word or K.QId or K.Temp)) return;
        var (name, temp, nx) = Name(t, 2);
        if (nx >= t.Count || !(t[nx].Is("SELECT") || t[nx].Is("VALUES"))) return;
        var cols = new List<Tok>(); bool id = false;
        using (var c = Conn.CreateCommand())
        {
            c.CommandText = $"PRAGMA {(temp ? "temp." : "")}table_info(\"{name.Replace("\"", "\"\"")}\")";
            using var r = c.ExecuteReader();
            while (r.Read()) if (r.GetString(2) == "INTEGER" && r.GetInt32(5) > 0) id = true; else { cols.Add(new Tok(K.Op, cols.Count == 0 ? "(" : ",")); cols.Add(new Tok(K.QId, r.GetString(1))); }
        }
        if (id && cols.Count > 0) t.InsertRange(nx, cols.Append(new Tok(K.Op, ")")));
    }

    /// <summary>CAST/CONVERT to text of a decimal column, variable or CAST keeps its declared scale (30.00): passed on as "type|scale".</summary>
    void DecText(List<Tok> t, Scope sc)
    {
        for (int i = 0; i + 5 < t.Count; i++)
        {
            if (!(t[i].Is("__convert") && t[i + 2].Kind == K.Str && Typing.Map(t[i + 2].V)?.Kind == TK.Str && t[i + 3].Op(","))) continue;
            int j = i + 4; Tok tbl = null; string type = null;
            if (t[j].IsName && t[j + 1].Op(".")) { tbl = t[j]; j += 2; }
            if (t[j].Is("__convert") && t[j + 2].Kind == K.Str && tbl == null) { type = t[j + 2].V; j = Match(t, j + 1); }
            else if (t[j].Kind == K.Var && tbl == null) type = sc.Vars.TryGetValue(t[j].V, out var v) ? v.Type : null;
            else if (t[j].IsName) type = ColumnType(t, tbl, t[j].V);
            if (type == null || j + 1 >= t.Count || !(t[j + 1].Op(")") || t[j + 1].Op(","))) continue;
            var ct = Typing.Map(type);
            if (ct?.Kind == TK.Dec) t[i + 2] = new Tok(K.Str, t[i + 2].V + "|" + (type.Contains("money") ? 2 : ct.Scale));
        }
    }

    /// <summary>The declared type of a column of one of the statement's tables (of the table or alias given).</summary>
    string ColumnType(List<Tok> t, Tok tbl, string col)
    {
        var tables = tbl != null ? new[] { TableOfAlias(t, 0, tbl.V) ?? tbl }
            : t.Where((x, k) => k > 0 && x.Kind is K.Word or K.QId or K.Temp && (t[k - 1].Is("FROM") || t[k - 1].Is("JOIN") || t[k - 1].Is("UPDATE"))).ToArray();
        foreach (var x in tables)
        {
            if (!(x.Kind is K.Word or K.QId or K.Temp)) continue;
            using var c = Conn.CreateCommand(); c.CommandText = "SELECT type FROM pragma_table_info($t) WHERE name = $c COLLATE NOCASE";
            c.Parameters.AddWithValue("$t", x.V); c.Parameters.AddWithValue("$c", col);
            if (c.ExecuteScalar() is string s) return Typing.Declared(this, x.V, col, s);
        }
        return null;
    }

    // ---------------------------------------------------------------- the T-SQL type of a select list's expressions (SQLite declares none: an empty result would give text)
    static readonly Dictionary<string, string> FnTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["count"] = "int", ["row_number"] = "bigint", ["len"] = "int", ["charindex"] = "int", ["datediff"] = "int", ["datepart"] = "int", ["year"] = "int", ["month"] = "int", ["day"] = "int",
        ["getdate"] = "datetime", ["dateadd"] = "datetime", ["__left"] = "nvarchar", ["__right"] = "nvarchar", ["substring"] = "nvarchar", ["replace"] = "nvarchar",
        ["ltrim"] = "nvarchar", ["rtrim"] = "nvarchar", ["upper"] = "nvarchar", ["lower"] = "nvarchar", ["stuff"] = "nvarchar", ["group_concat"] = "nvarchar",
    };
    static readonly HashSet<string> ArgTyped = new(StringComparer.OrdinalIgnoreCase) { "ifnull", "coalesce", "nullif", "max", "min", "sum", "avg", "abs", "round", "floor", "ceiling" };

    /// <summary>The types of a SELECT's items (null where the expression does not show it, or for a UNION or *).</summary>
    string[] ItemTypes(List<Tok> t, Scope sc)
    {
        if (t.Count < 2 || !t[0].Is("SELECT") || new[] { "UNION", "EXCEPT", "INTERSECT" }.Any(w => FindTop(t, 1, w) >= 0)) return null;
        int st = t[1].Is("DISTINCT") || t[1].Is("ALL") ? 2 : 1;
        var items = Args(t.GetRange(st, SelectListEnd(t, st) - st), 0);
        if (items.Any(it => it.Count == 0 || it[^1].Op("*"))) return null;
        return items.Select(it =>
        {
            int n = it.Count > 2 && it[^2].Is("AS") ? it.Count - 2 : it.Count > 1 && it[^1].IsName && !it[^1].Is("END") && !it[^2].Op(".") && (it[^2].Op(")") || it[^2].Kind != K.Op) ? it.Count - 1 : it.Count;
            try { return TypeOf(it.GetRange(0, n), t, sc); } catch (SqlError) { return null; }
        }).ToArray();
    }

    string TypeOf(List<Tok> e, List<Tok> all, Scope sc)
    {
        if (e.Count == 0) return null;
        if (e.Count == 1)
            return e[0].Kind == K.Num ? (e[0].V.Contains('.') ? "numeric" : "int") : e[0].Kind == K.Str ? "varchar"
                : e[0].Kind == K.Var ? (sc.Vars.TryGetValue(e[0].V, out var v) ? v.Type : null) : e[0].IsName && !e[0].Is("NULL") ? ColumnType(all, null, e[0].V) : null;
        if (e.Count == 3 && e[0].IsName && e[1].Op(".") && e[2].IsName) return ColumnType(all, e[0], e[2].V);
        int ov = FindTop(e, 0, "OVER"); if (ov > 0 && ov + 1 < e.Count && e[ov + 1].Op("(") && Match(e, ov + 1) == e.Count - 1) return TypeOf(e.GetRange(0, ov), all, sc);   // a window function: the function's type
        if (e[0].Op("(") && Match(e, 0) == e.Count - 1) return e[1].Is("SELECT") ? null : TypeOf(e.GetRange(1, e.Count - 2), all, sc);
        if (e.Count > 2 && e[0].Kind == K.Word && e[1].Op("(") && Match(e, 1) == e.Count - 1)
        {
            if (e[0].Is("__convert")) return e[2].V.Split('|')[0];
            if (FnTypes.TryGetValue(e[0].V, out var ft)) return ft;
            // COALESCE takes the first argument type found here, where SQL Server gives it the
            // argument type of highest precedence.
            return ArgTyped.Contains(e[0].V) ? Args(e, 1).Select(a => TypeOf(a, all, sc)).FirstOrDefault(x => x != null) : FindRoutine(e[0].V)?.RetType;
        }
        // CASE: the highest type of its results; arithmetic: of its operands
        bool cas = e[0].Is("CASE") && e[^1].Is("END"); var parts = new List<List<Tok>> { cas ? null : new() };
        for (int i = cas ? 1 : 0, d = 0; i < (cas ? e.Count - 1 : e.Count); i++)
        {
            var x = e[i];
            if (d == 0 && (cas ? x.Is("WHEN") || x.Is("THEN") || x.Is("ELSE") : x.Kind == K.Op && x.V is "+" or "-" or "*" or "/" or "%")) { parts.Add(new List<Tok>()); if (cas && x.Is("WHEN")) parts[^1] = null; continue; }
            if (x.Op("(") || x.Is("CASE")) d++; else if (x.Op(")") || x.Is("END")) d--;
            parts[^1]?.Add(x);
        }
        if (parts.Count == 1) return null;   // neither: unknown
        var types = parts.Where(p => p != null && p.Count > 0 && !(p.Count == 1 && p[0].Is("NULL"))).Select(p => TypeOf(p, all, sc)).ToList();
        if (types.Count == 0 || types.Contains(null)) return null;
        return types.OrderByDescending(x => Typing.Map(x) is ColType c ? c.Kind switch { TK.Dt => 70, TK.Flt => 60, TK.Dec => 50, TK.Int => 40 + c.Len, TK.Bit => 30, _ => 0 } : 0).First();
    }

    static bool IsClauseWord(Tok t) => t.Kind == K.Word && t.U is "INNER" or "LEFT" or "RIGHT" or "JOIN" or "WHERE" or "CROSS" or "FULL" or "ON" or "OUTER";
    static int Depth(List<Tok> t, int upto) { int d = 0; for (int i = 0; i < upto; i++) { if (t[i].Op("(")) d++; else if (t[i].Op(")")) d--; } return d; }
    static int FindTop(List<Tok> t, int st, string w)
    {
        int d = 0;
        for (int i = st; i < t.Count; i++) { if (t[i].Op("(")) d++; else if (t[i].Op(")")) d--; else if (d == 0 && t[i].Is(w)) return i; }
        return -1;
    }
    static Tok TableOfAlias(List<Tok> t, int st, string alias)
    {
        for (int i = st; i + 1 < t.Count; i++)
        {
            if (!(t[i].Kind is K.Word or K.QId or K.Temp)) continue;
            int a = i + 1; if (t[a].Is("AS")) a++;
            if (a < t.Count && t[a].IsName && t[a].V.Equals(alias, StringComparison.OrdinalIgnoreCase)) return t[i];
        }
        return null;
    }

    /// <summary>(SELECT ',' + x FROM t FOR XML PATH('')) → (SELECT group_concat(',' + x, '') FROM t)</summary>
    static void ForXml(List<Tok> o)
    {
        for (int i = 0; i + 3 < o.Count; i++)
        {
            if (!(o[i].Is("FOR") && o[i + 1].Is("XML") && o[i + 2].Is("PATH"))) continue;
            int e = Match(o, i + 3) + 1;
            if (e + 1 < o.Count && o[e].Op(",") && o[e + 1].Is("TYPE")) e += 2;
            // The PATH name goes with the clause, so PATH('row') does not wrap each value in row
            // elements, and the text is not XML-escaped, where SQL Server without TYPE turns & and
            // < into entities.
            o.RemoveRange(i, e - i);
            int d = 0, s = i - 1;
            for (; s >= 0; s--) { if (o[s].Op(")")) d++; else if (o[s].Op("(")) { if (d == 0) break; d--; } else if (d == 0 && o[s].Is("SELECT")) break; }
            if (s < 0 || !o[s].Is("SELECT")) continue;
            int st = s + 1; if (o[st].Is("DISTINCT")) st++;
            int le = SelectListEnd(o, st);
            var item = o.GetRange(st, le - st);
            int asI = item.FindLastIndex(x => x.Is("AS")); if (asI > 0) item = item.GetRange(0, asI);
            o.RemoveRange(st, le - st);
            var g = new List<Tok> { new(K.Word, "group_concat"), new(K.Op, "(") }; g.AddRange(item); g.Add(new Tok(K.Op, ",")); g.Add(new Tok(K.Str, "")); g.Add(new Tok(K.Op, ")"));
            o.InsertRange(st, g);
            // drop a trailing .value('.', 'nvarchar(max)')
            int close = ScopeEnd(o, st);
            if (close + 2 < o.Count && o[close + 1].Op(".") && o[close + 2].Is("value")) o.RemoveRange(close + 1, Match(o, close + 3) - close);
        }
    }

    // ---------------------------------------------------------------- '+': addition or concatenation, '-' subtraction (of days from a date), decided at run time
    static readonly HashSet<string> Kw = new(StringComparer.OrdinalIgnoreCase)
    { "SELECT","FROM","WHERE","AND","OR","NOT","AS","ON","JOIN","INNER","LEFT","RIGHT","OUTER","FULL","CROSS","IS","IN","LIKE","BETWEEN","THEN","ELSE","WHEN","END","CASE",
      "BY","ORDER","GROUP","HAVING","DESC","ASC","DISTINCT","SET","VALUES","INTO","EXISTS","UNION","ALL","LIMIT","OFFSET","ESCAPE","UPDATE","DELETE","INSERT","OVER","PARTITION",
      "WITH","TOP","COLLATE","GLOB","EXCEPT","INTERSECT","DEFAULT","RETURNING" };

    static bool PlusMinus(List<Tok> it) => it.Count == 1 && (it[0].Op("+") || it[0].Op("-"));

    static List<Tok> Plus(List<Tok> t)
    {
        var items = new List<List<Tok>>(); var atom = new List<bool>();
        for (int i = 0; i < t.Count;)
        {
            var x = t[i];
            if (x.Op("("))
            {
                int e = Match(t, i); var g = new List<Tok> { x }; g.AddRange(Plus(t.GetRange(i + 1, e - i - 1))); g.Add(t[e]);
                items.Add(g); atom.Add(true); i = e + 1;
            }
            else if (x.Is("CASE"))
            {
                int d = 0, e = i;
                for (; e < t.Count; e++) { if (t[e].Is("CASE")) d++; else if (t[e].Is("END") && --d == 0) break; }
                var g = new List<Tok> { x }; g.AddRange(Plus(t.GetRange(i + 1, e - i - 1))); g.Add(t[Math.Min(e, t.Count - 1)]);
                items.Add(g); atom.Add(true); i = e + 1;
            }
            else if ((x.Kind == K.Word && !Kw.Contains(x.V)) || x.Kind is K.QId or K.Temp)
            {
                var a = new List<Tok> { x }; i++;
                while (i + 1 < t.Count && t[i].Op(".") && (t[i + 1].IsName || t[i + 1].Op("*") || t[i + 1].Kind == K.Temp)) { a.Add(t[i]); a.Add(t[i + 1]); i += 2; }
                if (i < t.Count && t[i].Op("(") && x.Kind == K.Word)
                {
                    int e = Match(t, i); a.Add(t[i]); a.AddRange(Plus(t.GetRange(i + 1, e - i - 1))); a.Add(t[e]); i = e + 1;
                    if (i + 1 < t.Count && t[i].Is("OVER") && t[i + 1].Op("(")) { e = Match(t, i + 1); a.AddRange(t.GetRange(i, e - i + 1)); i = e + 1; }
                }
                items.Add(a); atom.Add(true);
            }
            else { items.Add(new List<Tok> { x }); atom.Add(x.Kind is K.Str or K.Num or K.Hex or K.Var || x.Is("NULL")); i++; }
        }
        var o = new List<Tok>();
        for (int k = 0; k < items.Count;)
        {
            bool start = atom[k] || (PlusMinus(items[k]) && (k == 0 || !atom[k - 1]));
            if (!start) { o.AddRange(items[k]); k++; continue; }
            int k2 = Term(items, atom, k, out var acc);
            if (k2 < 0) { o.AddRange(items[k]); k++; continue; }
            while (k2 + 1 < items.Count && PlusMinus(items[k2]))
            {
                int k3 = Term(items, atom, k2 + 1, out var term); if (k3 < 0) break;
                // Concatenation or addition is chosen per value at run time by __add, where SQL
                // Server fixes it from the declared types; a varchar holding a date plus a number
                // thus adds days here but fails conversion there.
                var n = new List<Tok> { new(K.Word, items[k2][0].V == "+" ? "__add" : "__sub"), new(K.Op, "(") }; n.AddRange(acc); n.Add(new Tok(K.Op, ",")); n.AddRange(term); n.Add(new Tok(K.Op, ")"));
                acc = n; k2 = k3;
            }
            o.AddRange(acc); k = k2;
        }
        return o;
    }

    static int Term(List<List<Tok>> items, List<bool> atom, int k, out List<Tok> term)
    {
        term = new List<Tok>();
        while (k < items.Count && PlusMinus(items[k]) && !atom[k]) { term.AddRange(items[k]); k++; }
        if (k >= items.Count || !atom[k]) return -1;
        term.AddRange(items[k]); k++;
        while (k + 1 < items.Count && items[k].Count == 1 && (items[k][0].Op("*") || items[k][0].Op("/") || items[k][0].Op("%")))
        {
            int j = k + 1; var u = new List<Tok>();
            while (j < items.Count && PlusMinus(items[j])) { u.AddRange(items[j]); j++; }
            if (j >= items.Count || !atom[j]) break;
            term.AddRange(items[k]); term.AddRange(u); term.AddRange(items[j]); k = j + 1;
        }
        return k;
    }
}

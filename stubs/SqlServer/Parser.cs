// Stands in for Microsoft SQL Server: splits T-SQL batches into statements (control flow, DECLARE, SET, EXEC, SQL).
namespace SqlServerStub;

public abstract class Stmt { }
public sealed class BlockS : Stmt { public List<Stmt> Body = new(); }
public sealed class IfS : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
public sealed class WhileS : Stmt { public List<Tok> Cond; public Stmt Body; }
public sealed class DeclareS : Stmt { public List<(string name, string type, List<Tok> init, List<Tok> table)> Items = new(); }
public sealed class SetS : Stmt { public string Var, Op; public List<Tok> Expr; public List<Tok> Option; }
public sealed class ReturnS : Stmt { public List<Tok> Expr; }
public sealed class ExecS : Stmt { public List<Tok> Toks; }
public sealed class TranS : Stmt { public string Kind, Name; }
public sealed class SqlS : Stmt { public List<Tok> Toks; }
public sealed class DefineS : Stmt { public string Text; public List<Tok> Toks; }   // CREATE/ALTER PROCEDURE|FUNCTION|VIEW|TRIGGER
public sealed class TryS : Stmt { public BlockS Try, Catch; }
public sealed class RaiseS : Stmt { public List<Tok> Toks; }
public sealed class LoopCtl : Stmt { public bool Break; }
public sealed class NoopS : Stmt { }
public sealed class WaitS : Stmt { public List<Tok> Delay; }

public sealed class Parser
{
    static readonly HashSet<string> Starts = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT","INSERT","UPDATE","DELETE","DECLARE","SET","IF","ELSE","WHILE","BEGIN","END","EXEC","EXECUTE","RETURN","PRINT",
        "CREATE","ALTER","DROP","TRUNCATE","USE","RAISERROR","THROW","COMMIT","ROLLBACK","SAVE","BACKUP","BREAK","CONTINUE","GOTO","WAITFOR",
    };
    readonly List<Tok> t; readonly string src; public int i;
    public Parser(List<Tok> toks, string text = "") { t = toks; src = text; }

    public static BlockS Parse(string text)
    {
        var p = new Parser(Lexer.Lex(text), text);
        for (int k = 0; k + 2 < p.t.Count; k++) if (p.t[k].Is("IN") && p.t[k + 1].Op("(") && p.t[k + 2].Op(")")) throw new SqlError("Incorrect syntax near ')'.", 102);   // IN (): an empty list
        var b = new BlockS();
        while (p.i < p.t.Count) { var s = p.Statement(); if (s != null) b.Body.Add(s); }
        return b;
    }

    Tok Peek(int k = 0) => i + k < t.Count ? t[i + k] : null;
    bool PeekIs(string w, int k = 0) => Peek(k)?.Is(w) == true;
    public static bool IsStart(Tok x) => x != null && x.Kind == K.Word && Starts.Contains(x.V);
    Exception Err(string m) => new SqlError(m);

    Stmt Statement()
    {
        while (Peek()?.Op(";") == true) i++;
        var x = Peek(); if (x == null) return null;
        if (x.Kind == K.Word && i + 1 < t.Count && t[i + 1].Op(":") ) { i += 2; return new NoopS(); } // label
        switch (x.U)
        {
            case "BEGIN":
                if (PeekIs("TRAN", 1) || PeekIs("TRANSACTION", 1) || PeekIs("DISTRIBUTED", 1))
                { i += PeekIs("DISTRIBUTED", 1) ? 3 : 2; return new TranS { Kind = "BEGIN", Name = TranName() }; }
                if (PeekIs("TRY", 1))
                {
                    i += 2; var tr = Block("TRY"); if (!(PeekIs("BEGIN") && PeekIs("CATCH", 1))) throw Err("Incorrect syntax: BEGIN CATCH expected");
                    i += 2; return new TryS { Try = tr, Catch = Block("CATCH") };
                }
                i++; return Block(null);
            case "IF":
                {
                    i++; var s = new IfS { Cond = Expr(false) }; s.Then = Statement();
                    while (Peek()?.Op(";") == true) i++;
                    if (PeekIs("ELSE")) { i++; s.Else = Statement(); }
                    return s;
                }
            case "WHILE": { i++; var s = new WhileS { Cond = Expr(false) }; s.Body = Statement(); return s; }
            case "DECLARE": return Declare();
            case "SET":
                if (Peek(1)?.Kind == K.Var)
                {
                    i++; var s = new SetS { Var = t[i++].V }; var op = Peek();
                    if (op == null || op.Kind != K.Op) throw Err("Incorrect syntax near SET");
                    s.Op = op.V; i++; s.Expr = Expr(false); return s;
                }
                i++; return new SetS { Option = Rest() };
            case "RETURN":
                {
                    i++; var nx = Peek();
                    if (nx == null || nx.Op(";") || IsStart(nx)) return new ReturnS();
                    return new ReturnS { Expr = Expr(false) };
                }
            case "EXEC": case "EXECUTE": i++; return new ExecS { Toks = Rest() };
            // The message is dropped, where SQL Server sends it to the client as an informational
            // message.
            case "PRINT": i++; Expr(false); return new NoopS();
            case "WAITFOR" when PeekIs("DELAY", 1): i += 2; return new WaitS { Delay = Expr(false) };
            // GOTO does not jump and WAITFOR TIME does not wait: both are read and skipped, where
            // SQL Server jumps to the label or waits until that time.
            case "GOTO": case "WAITFOR": i++; Rest(); return new NoopS();
            case "RAISERROR": case "THROW": { var s = new RaiseS { Toks = Rest(true) }; return s; }
            case "BREAK": i++; return new LoopCtl { Break = true };
            case "CONTINUE": i++; return new LoopCtl();
            case "COMMIT": case "ROLLBACK": case "SAVE":
                {
                    i++; if (PeekIs("TRAN") || PeekIs("TRANSACTION") || PeekIs("WORK")) i++;
                    return new TranS { Kind = x.U, Name = TranName() };
                }
            case "CREATE": case "ALTER":
                {
                    int k = 1; if (PeekIs("OR", 1) && PeekIs("ALTER", 2)) k = 3;
                    var what = Peek(k)?.U;
                    if (what is "PROC" or "PROCEDURE" or "FUNCTION" or "VIEW" or "TRIGGER")
                    {
                        // The definition takes the rest of the batch even after other statements,
                        // where SQL Server requires CREATE or ALTER of a procedure, function, view
                        // or trigger to open its batch.
                        int st = i; i = t.Count;
                        return new DefineS { Text = src.Substring(t[st].Pos), Toks = t.GetRange(st, t.Count - st) };
                    }
                    return new SqlS { Toks = Rest(true) };
                }
            case "END": case "ELSE": throw Err("Incorrect syntax near the keyword '" + x.V + "'.");
        }
        return new SqlS { Toks = Rest(true) };
    }

    string TranName()
    {
        var n = Peek();
        if (n != null && (n.Kind == K.Var || (n.IsName && !IsStart(n)))) { i++; return n.V; }
        return null;
    }

    BlockS Block(string tag)
    {
        var b = new BlockS();
        while (true)
        {
            while (Peek()?.Op(";") == true) i++;
            var x = Peek(); if (x == null) throw Err("Incorrect syntax: missing END");
            if (x.Is("END")) { i++; if (tag != null && PeekIs(tag)) i++; return b; }
            var s = Statement(); if (s != null) b.Body.Add(s);
        }
    }

    Stmt Declare()
    {
        i++; var d = new DeclareS();
        while (true)
        {
            var v = Peek(); if (v == null || v.Kind != K.Var) throw Err("Incorrect syntax near DECLARE");
            i++; if (PeekIs("AS")) i++;
            if (PeekIs("CURSOR")) throw Err("Cursors are not supported by the stand-in");
            if (PeekIs("TABLE"))
            {
                i++; int st = i; SkipParens();
                d.Items.Add((v.V, "table", null, t.GetRange(st, i - st)));
            }
            else
            {
                var type = TypeName();
                List<Tok> init = null;
                if (Peek()?.Op("=") == true) { i++; init = Expr(true); }
                d.Items.Add((v.V, type, init, null));
            }
            if (Peek()?.Op(",") == true) { i++; continue; }
            return d;
        }
    }

    public string TypeName()
    {
        var w = Peek(); if (w == null || !w.IsName) throw Err("Type name expected");
        i++; var s = w.V.ToLowerInvariant();
        if (PeekIs("VARYING")) { i++; s = s == "char" ? "varchar" : s; }
        if (Peek()?.Op("(") == true) { int st = i; SkipParens(); s += "(" + string.Join("", t.GetRange(st + 1, i - st - 2).Select(x => x.V)) + ")"; }
        return s;
    }

    void SkipParens()
    {
        if (Peek()?.Op("(") != true) throw Err("'(' expected");
        int d = 0;
        do { if (t[i].Op("(")) d++; else if (t[i].Op(")")) d--; i++; } while (d > 0 && i < t.Count);
    }

    /// <summary>An expression: stops at a statement keyword (or a comma) at depth 0.</summary>
    List<Tok> Expr(bool stopComma)
    {
        int st = i, depth = 0, cas = 0;
        while (i < t.Count)
        {
            var x = t[i];
            if (depth == 0 && cas == 0 && i > st && (x.Op(";") || (stopComma && x.Op(",")) || IsStart(x))) break;
            if (x.Op("(")) depth++; else if (x.Op(")")) { if (depth == 0) break; depth--; }
            else if (x.Is("CASE")) cas++; else if (x.Is("END") && cas > 0) cas--;
            i++;
        }
        return t.GetRange(st, i - st);
    }

    /// <summary>The tokens of a statement: ends at ';' or where T-SQL starts another statement.</summary>
    List<Tok> Rest(bool verbFirst = false)
    {
        int st = i, depth = 0, cas = 0;
        string verb = Peek()?.U; bool sawMain = verb != "WITH", sawSet = false, sawBody = false;
        while (i < t.Count)
        {
            var x = t[i];
            if (depth == 0 && cas == 0 && i > st)
            {
                if (x.Op(";")) { i++; break; }
                if (IsStart(x))
                {
                    var u = x.U; var p = t[i - 1];
                    bool cont = false;
                    if (!sawMain && u is "SELECT" or "INSERT" or "UPDATE" or "DELETE") { cont = true; sawMain = true; verb = u; }
                    else if (u == "SELECT" && (p.Is("UNION") || p.Is("ALL") || p.Is("EXCEPT") || p.Is("INTERSECT"))) cont = true;
                    else if (verb == "INSERT" && !sawBody && u is "SELECT" or "EXEC" or "EXECUTE") { cont = true; sawBody = true; }
                    else if (verb == "UPDATE" && u == "SET" && !sawSet) { cont = true; sawSet = true; }
                    else if (verb == "ALTER" && u is "DROP" or "SET") cont = true;
                    else if (verb == "DROP" && u == "IF" && i == st + 2) cont = true;
                    else if (p.Is("ON") && verb is "CREATE" or "ALTER" && u is "DELETE" or "UPDATE") cont = true;   // FOREIGN KEY ... ON DELETE, not SET NOCOUNT ON + DELETE
                    if (!cont) break;
                }
                if (verb == "INSERT" && (x.Is("VALUES") || x.Op("(") && i + 1 < t.Count && t[i + 1].Is("SELECT"))) sawBody = true;
            }
            if (x.Op("(")) depth++; else if (x.Op(")")) depth--;
            else if (x.Is("CASE")) cas++; else if (x.Is("END") && cas > 0) cas--;
            i++;
        }
        var r = t.GetRange(st, i - st);
        if (r.Count > 0 && r[^1].Op(";")) r.RemoveAt(r.Count - 1);
        return r;
    }
}

public sealed class SqlError : Exception
{
    /// <summary>
    /// Only a number is kept, where SQL Server errors also carry a severity, a state and a line
    /// number.
    /// </summary>
    public int Number;
    public SqlError(string m, int number = 50000) : base(m) { Number = number; }
}

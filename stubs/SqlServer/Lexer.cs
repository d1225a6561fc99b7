// Stands in for Microsoft SQL Server: the T-SQL tokenizer of the SQLite-backed stand-in.
using System.Text;

namespace SqlServerStub;

public enum K { Word, QId, Str, Num, Hex, Var, Temp, Op }

public sealed class Tok
{
    public K Kind; public string V; public int Pos, End;
    public Tok(K k, string v, int pos = 0, int end = 0) { Kind = k; V = v; Pos = pos; End = end; }
    public string U => Kind == K.Word ? V.ToUpperInvariant() : null;
    public bool Is(string w) => Kind == K.Word && string.Equals(V, w, StringComparison.OrdinalIgnoreCase);
    public bool Op(string o) => Kind == K.Op && V == o;
    public bool IsName => Kind == K.Word || Kind == K.QId;
    /// <summary>SQLite text of this token.</summary>
    public string Sql => Kind switch
    {
        K.Str => "'" + V.Replace("'", "''") + "'",
        K.QId => "\"" + V.Replace("\"", "\"\"") + "\"",
        K.Temp => "\"" + V.Replace("\"", "\"\"") + "\"",
        K.Hex => "X'" + V + "'",
        _ => V,
    };
    public override string ToString() => Sql;
}

public static class Lexer
{
    static bool IdStart(char c) => char.IsLetter(c) || c == '_';
    static bool IdPart(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#' || c == '@';

    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            int st = i;
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int depth = 0;
                // An unclosed block comment runs silently to the end of the text, where SQL Server
                // reports a missing end comment mark.
                while (i < n)
                {
                    if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { i += 2; if (--depth == 0) break; }
                    else i++;
                }
                continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                i++; var sb = new StringBuilder();
                // An unclosed quotation mark ends the string at the end of the text here, where
                // SQL Server raises an error.
                while (i < n)
                {
                    if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                r.Add(new Tok(K.Str, sb.ToString(), st, i)); continue;
            }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"'; i++; var sb = new StringBuilder();
                while (i < n)
                {
                    if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                var v = sb.ToString();
                r.Add(v.StartsWith("#") ? new Tok(K.Temp, v, st, i) : new Tok(K.QId, v, st, i)); continue;
            }
            if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
                var hex = s.Substring(st + 2, i - st - 2); if (hex.Length % 2 == 1) hex = "0" + hex;
                r.Add(new Tok(K.Hex, hex, st, i)); continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < n && char.IsDigit(s[i + 2]))))
                { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                r.Add(new Tok(K.Num, s.Substring(st, i - st), st, i)); continue;
            }
            if (c == '@' || c == '#')
            {
                i++; while (i < n && (s[i] == c)) i++;
                while (i < n && IdPart(s[i])) i++;
                var v = s.Substring(st, i - st);
                r.Add(new Tok(c == '@' ? K.Var : K.Temp, c == '@' ? v.ToLowerInvariant() : v, st, i)); continue;
            }
            if (IdStart(c))
            {
                while (i < n && IdPart(s[i])) i++;
                r.Add(new Tok(K.Word, s.Substring(st, i - st), st, i)); continue;
            }
            string two = i + 1 < n ? s.Substring(i, 2) : null;
            if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "+=" or "-=" or "*=" or "/=" or "||" or "::" or "%=")
            { r.Add(new Tok(K.Op, two, st, i + 2)); i += 2; continue; }
            r.Add(new Tok(K.Op, c.ToString(), st, i + 1)); i++;
        }
        return r;
    }

    /// <summary>Splits a script on lines that hold only GO.</summary>
    public static List<string> SplitGo(string script)
    {
        var res = new List<string>(); var sb = new StringBuilder();
        foreach (var line in script.Replace("\r\n", "\n").Split('\n'))
        {
            if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { res.Add(sb.ToString()); sb.Clear(); }
            else sb.Append(line).Append('\n');
        }
        if (sb.ToString().Trim().Length > 0) res.Add(sb.ToString());
        return res;
    }

    public static string Join(IEnumerable<Tok> toks) => string.Join(" ", toks.Select(t => t.Sql));
}

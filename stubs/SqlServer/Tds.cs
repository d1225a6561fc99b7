// Stands in for Microsoft SQL Server: the TDS 7.4 protocol side (PRELOGIN, LOGIN7, batches, RPC, transactions, bulk load).
using System.Numerics;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

public sealed class TypeInfo { public byte Id; public int MaxLen; public byte Prec, Scale; public byte[] Collation; public bool Plp; }

sealed class W
{
    public readonly MemoryStream M = new(); readonly BinaryWriter b;
    public W() { b = new BinaryWriter(M, Encoding.Unicode); }
    public void U8(int v) => b.Write((byte)v);
    public void U16(int v) => b.Write((ushort)v);
    public void I32(int v) => b.Write(v);
    public void U32(uint v) => b.Write(v);
    public void I64(long v) => b.Write(v);
    public void Bytes(byte[] v) => b.Write(v);
    public void BVarchar(string s) { s ??= ""; U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarchar(string s) { s ??= ""; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public long Pos => M.Position;
    public void PatchU16(long at, int v) { var p = M.Position; M.Position = at; U16(v); M.Position = p; }
}

public sealed class Tds
{
    public static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };   // Chinese_PRC_CI_AS
    readonly Stream ns; readonly Session s = new();
    W w = new(); long tranId;
    (string table, bool temp, List<string> cols)? bulk;

    public Tds(Stream stream) { ns = stream; }

    // ---------------------------------------------------------------- framing
    (byte type, byte status, byte[] data) Read()
    {
        var ms = new MemoryStream(); byte type = 0, status0 = 0; bool first = true;
        var h = new byte[8];
        while (true)
        {
            if (!Fill(h)) return (0, 0, null);
            int len = (h[2] << 8) | h[3];
            var p = new byte[len - 8]; if (!Fill(p)) return (0, 0, null);
            if (first) { type = h[0]; status0 = h[1]; first = false; }
            ms.Write(p);
            if ((h[1] & 0x01) != 0) return (type, status0, ms.ToArray());
        }
    }

    bool Fill(byte[] buf)
    {
        int o = 0;
        while (o < buf.Length) { int n = ns.Read(buf, o, buf.Length - o); if (n <= 0) return false; o += n; }
        return true;
    }

    void Flush(byte type = 0x04)
    {
        var data = w.M.ToArray(); w = new W();
        const int max = 4096 - 8; int off = 0; byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off); bool last = off + n >= data.Length;
            var pk = new byte[n + 8];
            pk[0] = type; pk[1] = (byte)(last ? 1 : 0); pk[2] = (byte)((n + 8) >> 8); pk[3] = (byte)(n + 8); pk[6] = id++;
            Array.Copy(data, off, pk, 8, n); ns.Write(pk); off += n;
        } while (off < data.Length);
        ns.Flush();
    }

    public void Serve()
    {
        try
        {
            while (true)
            {
                var (type, status, d) = Read();
                if (d == null) return;
                if ((status & 0x08) != 0 && s.Conn != null) s.Reset();
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(d); break;
                    case 0x01: Batch(Encoding.Unicode.GetString(d, Hdr(d), d.Length - Hdr(d))); break;
                    case 0x03: Rpc(d, Hdr(d)); break;
                    case 0x0E: Tm(d, Hdr(d)); break;
                    case 0x07: Bulk(d); break;
                    case 0x06: Done(0xFD, 0x20, 0); break;
                    // Packet types other than those listed, such as SSPI authentication messages,
                    // get an error here, while SQL Server processes them.
                    default: Error(new SqlError("Unsupported TDS packet type " + type)); Done(0xFD, 0x02, 0); break;
                }
                if (s.Conn != null && s.TranCount == 0) s.Detach();   // a name without "db.." resolves in the connection's own database only
                Flush();
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        finally { s.Dispose(); }
    }

    static int Hdr(byte[] d) => d.Length >= 4 ? BitConverter.ToInt32(d, 0) : 0;

    // ---------------------------------------------------------------- login
    void PreLogin()
    {
        // The reply is fixed and built without reading the client's PRELOGIN message, so nothing
        // is negotiated. SQL Server answers according to the options the client sent, such as its
        // encryption request.
        byte[][] opts = { new byte[] { 13, 0, 0x0F, 0xA1, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++) { w.U8(i); w.U8(off >> 8); w.U8(off); w.U8(opts[i].Length >> 8); w.U8(opts[i].Length); off += opts[i].Length; }
        w.U8(0xFF);
        foreach (var o in opts) w.Bytes(o);
    }

    /// <summary>
    /// Only the database name is read from LOGIN7. The user name and password are never checked, so
    /// any login succeeds once the database opens, whereas SQL Server rejects unknown logins or
    /// wrong passwords with error 18456.
    /// </summary>
    void Login(byte[] d)
    {
        string Str(int at) { int ib = BitConverter.ToUInt16(d, at), cch = BitConverter.ToUInt16(d, at + 2); return Encoding.Unicode.GetString(d, ib, cch * 2); }
        var db = Str(68);
        try { s.Open(string.IsNullOrEmpty(db) ? "master" : db); }
        catch (Exception e) { Error(new SqlError("Cannot open database \"" + db + "\": " + e.Message, 4060)); Done(0xFD, 0x02, 0); return; }
        // ENVCHANGE database, collation
        Env(1, () => { w.BVarchar(s.Db); w.BVarchar("master"); });
        Env(7, () => { w.U8(5); w.Bytes(Collation); w.U8(0); });
        // LOGINACK
        w.U8(0xAD); var at = w.Pos; w.U16(0);
        w.U8(1); w.Bytes(new byte[] { 0x74, 0, 0, 4 }); w.BVarchar("Microsoft SQL Server"); w.Bytes(new byte[] { 13, 0, 0x0F, 0xA1 });
        w.PatchU16(at, (int)(w.Pos - at - 2));
        // The packet size is always reported as 4096, ignoring the size the client asks for in
        // LOGIN7, whereas SQL Server grants the requested size within its limits. Flush also
        // always splits output at 4096.
        Env(4, () => { w.BVarchar("4096"); w.BVarchar("4096"); });
        Done(0xFD, 0, 0);
    }

    void Env(int type, Action body)
    {
        w.U8(0xE3); var at = w.Pos; w.U16(0); w.U8(type); body(); w.PatchU16(at, (int)(w.Pos - at - 2));
    }

    // ---------------------------------------------------------------- tokens
    void Done(int token, int status, long count, int cmd = 0xC1) { w.U8(token); w.U16(status); w.U16(cmd); w.I64(count); }

    void Error(Exception e)
    {
        var msg = Session.Clean(e.Message); int num = e is SqlError se ? se.Number : 50000;
        w.U8(0xAA); var at = w.Pos; w.U16(0);
        w.I32(num); w.U8(1); w.U8(16); w.UsVarchar(msg); w.BVarchar("SQLSTUB"); w.BVarchar(""); w.I32(1);
        w.PatchU16(at, (int)(w.Pos - at - 2));
    }

    internal void TranEnv(string kind)
    {
        if (kind == "BEGIN") { var id = ++tranId; Env(8, () => { w.U8(8); w.I64(id); w.U8(0); }); }
        else Env(kind == "COMMIT" ? 9 : 10, () => { w.U8(0); w.U8(8); w.I64(tranId); });
    }

    static void TypeInfoOf(W w, ColType t)
    {
        switch (t.Kind)
        {
            case TK.Int: w.U8(0x26); w.U8(t.Len); break;
            case TK.Bit: w.U8(0x68); w.U8(1); break;
            case TK.Flt: w.U8(0x6D); w.U8(t.Len); break;
            case TK.Dec: w.U8(0x6A); w.U8(17); w.U8(t.Prec); w.U8(t.Scale); break;
            case TK.Dt: w.U8(0x6F); w.U8(8); break;
            case TK.Guid: w.U8(0x24); w.U8(16); break;
            case TK.Bin: w.U8(0xA5); w.U16(t.Len == -1 ? 0xFFFF : t.Len); break;
            default: w.U8(0xE7); w.U16(t.Len == -1 ? 0xFFFF : t.Len * 2); w.Bytes(Collation); break;
        }
    }

    static void Value(W w, ColType t, object v)
    {
        bool plp = t.Len == -1 && t.Kind is TK.Str or TK.Bin;
        if (v == null || v is DBNull)
        {
            if (plp) w.I64(-1); else if (t.Kind is TK.Str or TK.Bin) w.U16(0xFFFF); else w.U8(0);
            return;
        }
        switch (t.Kind)
        {
            case TK.Int:
                {
                    long l = Convert.ToInt64(v); w.U8(t.Len);
                    if (t.Len == 1) w.U8((byte)l); else if (t.Len == 2) w.U16((ushort)(short)l); else if (t.Len == 4) w.I32((int)l); else w.I64(l);
                    break;
                }
            case TK.Bit: w.U8(1); w.U8(Convert.ToBoolean(v) ? 1 : 0); break;
            case TK.Flt: if (t.Len == 4) { w.U8(4); w.Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); } else { w.U8(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); } break;
            case TK.Dec:
                {
                    var m = Math.Round(Convert.ToDecimal(v), t.Scale, MidpointRounding.AwayFromZero);
                    var bits = decimal.GetBits(m); int e = (bits[3] >> 16) & 0xFF;
                    var mant = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
                    mant *= BigInteger.Pow(10, t.Scale - e);
                    var mb = mant.ToByteArray(isUnsigned: true, isBigEndian: false); var buf = new byte[16]; Array.Copy(mb, buf, Math.Min(16, mb.Length));
                    w.U8(17); w.U8(bits[3] < 0 ? 0 : 1); w.Bytes(buf); break;
                }
            case TK.Dt:
                {
                    var d = (DateTime)v; int days = (d.Date - new DateTime(1900, 1, 1)).Days;
                    long ticks = (long)Math.Round(d.TimeOfDay.Ticks / (TimeSpan.TicksPerMillisecond * 10 / 3.0));
                    if (ticks >= 25920000) { days++; ticks = 0; }
                    w.U8(8); w.I32(days); w.U32((uint)ticks); break;
                }
            case TK.Guid: w.U8(16); w.Bytes(((Guid)v).ToByteArray()); break;
            default:
                {
                    var bytes = t.Kind == TK.Bin ? (byte[])v : Encoding.Unicode.GetBytes(Convert.ToString(v));
                    if (!plp) { w.U16(bytes.Length); w.Bytes(bytes); break; }
                    w.I64(bytes.Length); if (bytes.Length > 0) { w.I32(bytes.Length); w.Bytes(bytes); } w.I32(0); break;
                }
        }
    }

    void Result(ResultSet rs)
    {
        w.U8(0x81); w.U16(rs.Cols.Count);
        foreach (var c in rs.Cols) { w.I32(0); w.U16(c.Identity ? 0x19 : 0x09); TypeInfoOf(w, c.Type); w.BVarchar(c.Name); }
        foreach (var row in rs.Rows) { w.U8(0xD1); for (int i = 0; i < row.Length; i++) Value(w, rs.Cols[i].Type, row[i]); }
    }

    sealed class TdsSink : Sink
    {
        readonly Tds t; public bool InProc;
        public TdsSink(Tds t) { this.t = t; }
        public override void Result(ResultSet rs) => t.Result(rs);
        public override void Done(long? count, bool select) => t.Done(InProc ? 0xFF : 0xFD, 0x01 | (count != null ? 0x10 : 0), count ?? 0, select ? 0xC1 : 0xC3);
        public override void Tran(string kind) => t.TranEnv(kind);
    }

    // ---------------------------------------------------------------- requests
    void Batch(string text)
    {
        s.Out = new TdsSink(this);
        try
        {
            var trimmed = text.TrimStart();
            if (trimmed.StartsWith("insert bulk", StringComparison.OrdinalIgnoreCase)) { InsertBulk(trimmed); Done(0xFD, 0, 0); return; }
            s.Batch(text);
            Done(0xFD, 0, 0);
        }
        catch (Exception e) when (e is SqlError or SqliteException or FormatException or InvalidCastException or OverflowException or KeyNotFoundException)
        {
            Error(e); Done(0xFD, 0x02, 0);
        }
    }

    void Rpc(byte[] d, int p)
    {
        var sink = new TdsSink(this) { InProc = true }; s.Out = sink;
        while (p < d.Length)
        {
            int nl = BitConverter.ToUInt16(d, p); p += 2; string name;
            // Only procedure id 10 is mapped to a name. Other well-known ids, such as those of
            // sp_prepare or sp_execute, become a made-up name like sp_procid_11 instead of the
            // procedure SQL Server resolves for that id.
            if (nl == 0xFFFF) { int id = BitConverter.ToUInt16(d, p); p += 2; name = id == 10 ? "sp_executesql" : "sp_procid_" + id; }
            else { name = Encoding.Unicode.GetString(d, p, nl * 2); p += nl * 2; }
            p += 2;
            var prms = new List<(string name, byte status, TypeInfo ti, object value)>();
            while (p < d.Length && d[p] is not (0x80 or 0xFF or 0xFE))
            {
                int l = d[p++]; var pn = Encoding.Unicode.GetString(d, p, l * 2); p += l * 2;
                byte st = d[p++]; var ti = ReadType(d, ref p); var v = ReadValue(d, ref p, ti);
                prms.Add((pn == "" ? null : pn, st, ti, v));
            }
            try
            {
                var outs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                var pname = Session.Name(Lexer.Lex(name), 0).name;
                int status = s.CallProc(pname, prms.Select(x => (x.name?.ToLowerInvariant(), x.value)).ToList(), outs);
                w.U8(0x79); w.I32(status);
                for (int k = 0; k < prms.Count; k++)
                {
                    if ((prms[k].status & 1) == 0) continue;
                    outs.TryGetValue(prms[k].name ?? "", out var v);
                    var ct = OutType(prms[k].ti, v);
                    w.U8(0xAC); w.U16(k); w.BVarchar(prms[k].name); w.U8(1); w.I32(0); w.U16(0x09);
                    TypeInfoOf(w, ct); Value(w, ct, Typing.Clr(v, ct));
                }
                Done(0xFE, 0, 0);
            }
            catch (Exception e) when (e is SqlError or SqliteException or FormatException or InvalidCastException or OverflowException or KeyNotFoundException)
            {
                Error(e); Done(0xFE, 0x02, 0);
            }
            if (p < d.Length) p++;
        }
    }

    static ColType OutType(TypeInfo ti, object v)
    {
        var t = ti.Id switch
        {
            0x26 or 0x30 or 0x34 or 0x38 or 0x7F => new ColType(TK.Int, ti.MaxLen),
            0x68 or 0x32 => ColType.Bit,
            0x6D or 0x3B or 0x3E => new ColType(TK.Flt, ti.MaxLen),
            0x6A or 0x6C or 0x37 or 0x3F => new ColType(TK.Dec, 17, ti.Prec, ti.Scale),
            0x6E or 0x3C or 0x7A => new ColType(TK.Dec, 17, 19, 4),
            0x6F or 0x3D or 0x3A or 0x28 or 0x2A or 0x2B => ColType.Dt,
            0x24 => ColType.Guid,
            0xA5 or 0xAD or 0x22 or 0x25 or 0x2D => ColType.Bin,
            _ => ColType.NStr,
        };
        if (t.Kind == TK.Str && v is string sv && sv.Length > 4000) t = new ColType(TK.Str, -1);
        if (t.Kind == TK.Bin && (ti.Plp || v is byte[] bv && bv.Length > 8000)) t = new ColType(TK.Bin, -1);
        return t;
    }

    void Tm(byte[] d, int p)
    {
        s.Out = new TdsSink(this);
        int type = BitConverter.ToUInt16(d, p); p += 2;
        try
        {
            string Name() { int l = d[p++]; var n = Encoding.Unicode.GetString(d, p, l); p += l; return n == "" ? null : n; }
            switch (type)
            {
                // The isolation level byte and the transaction name are skipped, so BEGIN ignores
                // both, while SQL Server starts the transaction at the requested isolation level.
                case 5: p++; Name(); s.Tran("BEGIN"); break;
                case 7: case 8:
                    {
                        var n = Name(); s.Tran(type == 7 ? "COMMIT" : "ROLLBACK", n);
                        if (p < d.Length && d[p++] == 1) { p++; Name(); s.Tran("BEGIN"); }
                        break;
                    }
                case 9: s.Tran("SAVE", Name()); break;
            }
            Done(0xFD, 0, 0);
        }
        catch (Exception e) when (e is SqlError or SqliteException) { Error(e); Done(0xFD, 0x02, 0); }
    }

    // ---------------------------------------------------------------- bulk copy
    void InsertBulk(string text)
    {
        var t = Lexer.Lex(text);
        var (table, temp, i) = Session.Name(t, 2);
        var cols = i < t.Count && t[i].Op("(") ? Session.Args(t, i).Select(a => a[0].V).ToList() : s.TableInfo(table, temp).Select(c => c.name).ToList();
        bulk = (table, temp, cols);
    }

    void Bulk(byte[] d)
    {
        int p = 0; long rows = 0;
        try
        {
            if (bulk == null) throw new SqlError("No insert bulk statement precedes the bulk data");
            var (table, temp, names) = bulk.Value; bulk = null;
            var types = new List<TypeInfo>(); var cols = new List<string>();
            bool own = s.TranCount == 0;
            SqliteCommand cmd = null;
            if (own) s.NonQuery("BEGIN");
            try
            {
                while (p < d.Length)
                {
                    byte tok = d[p++];
                    if (tok == 0x81)
                    {
                        int n = BitConverter.ToUInt16(d, p); p += 2;
                        for (int k = 0; k < n; k++)
                        {
                            p += 6; var ti = ReadType(d, ref p);
                            if (ti.Id is 0x22 or 0x23 or 0x63) { int parts = d[p++]; for (int q = 0; q < parts; q++) { int l = BitConverter.ToUInt16(d, p); p += 2 + l * 2; } }
                            int nl = d[p++]; cols.Add(Encoding.Unicode.GetString(d, p, nl * 2)); p += nl * 2; types.Add(ti);
                        }
                        cmd = s.Conn.CreateCommand();
                        cmd.CommandText = $"INSERT INTO {Session.Q(table, temp)} ({string.Join(", ", cols.Select(c => "\"" + c + "\""))}) VALUES ({string.Join(", ", cols.Select((c, k) => "$p" + k))})";
                        for (int k = 0; k < cols.Count; k++) cmd.Parameters.Add(new SqliteParameter("$p" + k, null));
                    }
                    else if (tok == 0xD1)
                    {
                        for (int k = 0; k < types.Count; k++) cmd.Parameters[k].Value = Conv.Bind(ReadValue(d, ref p, types[k], true));
                        cmd.ExecuteNonQuery(); rows++;
                    }
                    else break;   // DONE
                }
                if (own) s.NonQuery("COMMIT");
            }
            catch { if (own) s.NonQuery("ROLLBACK"); throw; }
            finally { cmd?.Dispose(); }
            Done(0xFD, 0x10, rows);
        }
        catch (Exception e) when (e is SqlError or SqliteException or FormatException or InvalidCastException)
        {
            Error(e); Done(0xFD, 0x02, 0);
        }
    }

    // ---------------------------------------------------------------- reading typed values
    static TypeInfo ReadType(byte[] d, ref int p)
    {
        var t = new TypeInfo { Id = d[p++] };
        switch (t.Id)
        {
            case 0x30 or 0x32: t.MaxLen = 1; break;
            case 0x34: t.MaxLen = 2; break;
            case 0x38 or 0x3B or 0x3A or 0x7A: t.MaxLen = 4; break;
            case 0x7F or 0x3E or 0x3D or 0x3C: t.MaxLen = 8; break;
            case 0x26 or 0x68 or 0x6D or 0x6E or 0x6F or 0x24: t.MaxLen = d[p++]; break;
            case 0x6A or 0x6C: t.MaxLen = d[p++]; t.Prec = d[p++]; t.Scale = d[p++]; break;
            case 0x28: break;
            case 0x29 or 0x2A or 0x2B: t.Scale = d[p++]; break;
            case 0xA7 or 0xAF or 0xE7 or 0xEF:
                t.MaxLen = BitConverter.ToUInt16(d, p); p += 2; t.Collation = d[p..(p + 5)]; p += 5; t.Plp = t.MaxLen == 0xFFFF; break;
            case 0xA5 or 0xAD: t.MaxLen = BitConverter.ToUInt16(d, p); p += 2; t.Plp = t.MaxLen == 0xFFFF; break;
            case 0x23 or 0x63: t.MaxLen = BitConverter.ToInt32(d, p); p += 4; t.Collation = d[p..(p + 5)]; p += 5; break;
            case 0x22: t.MaxLen = BitConverter.ToInt32(d, p); p += 4; break;
            case 0xF1: if (d[p++] != 0) { for (int k = 0; k < 2; k++) { int l = d[p++]; p += l * 2; } int l2 = BitConverter.ToUInt16(d, p); p += 2 + l2 * 2; } t.Plp = true; break;
            // Any type id not listed above raises an error in this stub, while SQL Server also
            // accepts further types such as sql_variant.
            default: throw new SqlError($"The stand-in does not support TDS type 0x{t.Id:X2}");
        }
        return t;
    }

    static byte[] ReadPlp(byte[] d, ref int p)
    {
        ulong total = BitConverter.ToUInt64(d, p); p += 8;
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true) { int l = BitConverter.ToInt32(d, p); p += 4; if (l == 0) break; ms.Write(d, p, l); p += l; }
        return ms.ToArray();
    }

    static Encoding Enc(byte[] coll)
    {
        if (coll == null) return Encoding.Unicode;
        int lcid = coll[0] | (coll[1] << 8) | ((coll[2] & 0x0F) << 16);
        // Only a few locale ids map to their own code pages, and every other collation, including
        // any with a sort id, is decoded as code page 1252. SQL Server uses the code page
        // belonging to each collation.
        int cp = coll[4] != 0 ? 1252 : lcid switch { 0x0804 or 0x1004 => 936, 0x0404 or 0x0C04 or 0x1404 => 950, 0x0411 => 932, 0x0412 => 949, 0x0419 => 1251, _ => 1252 };
        return Encoding.GetEncoding(cp);
    }

    static readonly DateTime Base1900 = new(1900, 1, 1);

    static object ReadValue(byte[] d, ref int p, TypeInfo t, bool bulkRow = false)
    {
        int len;
        if (t.Plp)
        {
            var b = ReadPlp(d, ref p); if (b == null) return null;
            return t.Id is 0xA5 or 0xAD ? b : t.Id is 0xE7 or 0xEF or 0xF1 ? Encoding.Unicode.GetString(b) : Enc(t.Collation).GetString(b);
        }
        switch (t.Id)
        {
            case 0x30 or 0x32 or 0x34 or 0x38 or 0x7F or 0x3B or 0x3E or 0x3D or 0x3A or 0x3C or 0x7A: len = t.MaxLen; break;
            case 0xA7 or 0xAF or 0xE7 or 0xEF or 0xA5 or 0xAD:
                len = BitConverter.ToUInt16(d, p); p += 2; if (len == 0xFFFF) return null; break;
            case 0x23 or 0x63 or 0x22:
                if (bulkRow) { int tp = d[p++]; if (tp == 0) return null; p += tp + 8; }
                len = BitConverter.ToInt32(d, p); p += 4; if (len == -1) return null; break;
            default: len = d[p++]; if (len == 0) return null; break;
        }
        var v = d.AsSpan(p, len); p += len;
        switch (t.Id)
        {
            case 0x26 or 0x30 or 0x34 or 0x38 or 0x7F:
                return len switch { 1 => (long)v[0], 2 => (long)BitConverter.ToInt16(v), 4 => (long)BitConverter.ToInt32(v), _ => BitConverter.ToInt64(v) };
            case 0x68 or 0x32: return v[0] != 0 ? 1L : 0L;
            case 0x6D or 0x3B or 0x3E: return len == 4 ? (double)BitConverter.ToSingle(v) : BitConverter.ToDouble(v);
            case 0x6E or 0x3C or 0x7A:
                return len == 4 ? BitConverter.ToInt32(v) / 10000m : (((long)BitConverter.ToInt32(v) << 32) | BitConverter.ToUInt32(v[4..])) / 10000m;
            case 0x6A or 0x6C:
                {
                    var mag = new BigInteger(v[1..], isUnsigned: true);
                    var m = (decimal)mag / (decimal)BigInteger.Pow(10, t.Scale);
                    return v[0] == 0 ? -m : m;
                }
            case 0x6F or 0x3D or 0x3A:
                {
                    DateTime dt = len == 4
                        ? Base1900.AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v[2..]))
                        : Base1900.AddDays(BitConverter.ToInt32(v)).AddTicks((long)Math.Round(BitConverter.ToUInt32(v[4..]) * (TimeSpan.TicksPerMillisecond * 10 / 3.0)));
                    return Conv.DtText(dt);
                }
            case 0x28: return Conv.DtText(new DateTime(1, 1, 1).AddDays(v[0] | (v[1] << 8) | (v[2] << 16)));
            case 0x29 or 0x2A or 0x2B:
                {
                    int tl = t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5; long units = 0;
                    for (int k = tl - 1; k >= 0; k--) units = (units << 8) | v[k];
                    var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - t.Scale));
                    if (t.Id == 0x29) return time.ToString(@"hh\:mm\:ss\.fffffff");
                    var days = v[tl] | (v[tl + 1] << 8) | (v[tl + 2] << 16);
                    return Conv.DtText(new DateTime(1, 1, 1).AddDays(days).Add(time));
                }
            case 0x24: return new Guid(v).ToString().ToUpperInvariant();
            case 0xA5 or 0xAD or 0x22: return v.ToArray();
            case 0xE7 or 0xEF or 0x63: return Encoding.Unicode.GetString(v);
            default: return Enc(t.Collation).GetString(v);
        }
    }
}

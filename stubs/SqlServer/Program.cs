// Stands in for Microsoft SQL Server: a TDS 7.4 server on 127.0.0.1 that runs T-SQL on SQLite, one file per database.
// Usage: SqlServer <port> <data folder> [--db NAME] [--keep] [file.sql ...]
using System.Net;
using System.Net.Sockets;
using System.Text;
using SqlServerStub;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
if (args.Length < 2) { Console.Error.WriteLine("usage: SqlServer <port> <data folder> [--db NAME] [--keep] [file.sql ...]"); return 2; }
int port = int.Parse(args[0]);
Session.DataDir = Path.GetFullPath(args[1]);
string db = "BelleRia"; bool keep = false; var files = new List<string>();
for (int i = 2; i < args.Length; i++)
{
    if (args[i] == "--db") db = args[++i];
    else if (args[i] == "--keep") keep = true;
    else files.Add(args[i]);
}
bool kept = keep && Directory.Exists(Session.DataDir) && Directory.EnumerateFiles(Session.DataDir, "*.sqlite").Any();
if (!keep && Directory.Exists(Session.DataDir)) Directory.Delete(Session.DataDir, true);
Directory.CreateDirectory(Session.DataDir);
if (kept) { Console.WriteLine("--keep: the data folder already holds databases; the .sql files are not loaded again"); files.Clear(); }

foreach (var f in files)
{
    using var s = new Session(); s.Open(db);
    int n = 0;
    foreach (var batch in Lexer.SplitGo(File.ReadAllText(f)))
    {
        n++;
        try { s.Batch(batch); }
        catch (Exception e) when (e is SqlError or Microsoft.Data.Sqlite.SqliteException)
        {
            Console.Error.WriteLine($"{f}: batch {n}: {Session.Clean(e.Message)}\n{batch.Trim()}");
            return 1;
        }
    }
    Console.WriteLine($"loaded {f} ({n} batches)");
}

// The listener binds only the loopback address, so unlike SQL Server no other machine can connect.
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
if (int.TryParse(Environment.GetEnvironmentVariable("STANDIN_PARENT_PID"), out int parent))   // started by a test run: stop with it
    new Thread(() => { try { System.Diagnostics.Process.GetProcessById(parent).WaitForExit(); } finally { Environment.Exit(0); } }) { IsBackground = true }.Start();
Console.WriteLine($"SQL Server stand-in ready on 127.0.0.1,{port} (data in {Session.DataDir})");
while (true)
{
    var client = listener.AcceptTcpClient();
    client.NoDelay = true;
    new Thread(() =>
    {
        using (client)
        {
            try { new Tds(client.GetStream()).Serve(); }
            catch (Exception e) { Console.Error.WriteLine("connection error: " + e); }
        }
    }) { IsBackground = true }.Start();
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using BelleRia.Base;
using BelleRia.BPMWorkFlow;

namespace BelleRia.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) once per test run, on a free port with a fresh data folder
    /// loaded from db/*.sql, and points the program at it with the settings that ship in site/.
    /// </summary>
    public static class TestDatabase
    {
        /// <summary>
        /// Taken from the assembly's "Root" metadata attribute; First throws if the attribute is
        /// absent.
        /// </summary>
        public static readonly string Root = FindRoot();
        public static string ConnectionString { get; private set; }
        public static int Port { get; private set; }
        private static Process server;
        private static readonly object gate = new object();

        public static void Ensure()
        {
            lock (gate)
            {
                // Once a server is running the whole setup is skipped, config rewrites included.
                if (server != null) return;
                string dll = Path.Combine(Root, "stubs", "SqlServer", "bin", "Release", "net10.0", "SqlServer.dll");
                // The build runs only when the DLL is missing, and its exit code is not checked.
                if (!File.Exists(dll)) Run("dotnet", "build -c Release \"" + Path.Combine(Root, "stubs", "SqlServer") + "\"");
                // Binding to port 0 lets the OS pick a free port; the listener is stopped at once
                // so the server process can bind it.
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                Port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                string data = Path.Combine(Path.GetTempPath(), "belleria-test-" + Port);
                // core.sql sorts as the empty string, ahead of every path, so it loads first and
                // the other files follow in path order.
                string sql = string.Join(" ", Directory.GetFiles(Path.Combine(Root, "db"), "*.sql").OrderBy(f => Path.GetFileName(f) == "core.sql" ? "" : f).Select(f => "\"" + f + "\""));
                ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + Port + " \"" + data + "\" " + sql)
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
                };
                psi.EnvironmentVariables["STANDIN_PARENT_PID"] = Process.GetCurrentProcess().Id.ToString();
                server = Process.Start(psi);
                string line;
                // Blocks on stdout until a line contains "ready"; a null line means the process
                // closed its output first.
                while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("ready")) { }
                if (line == null) throw new Exception("SQL Server stand-in did not start: " + server.StandardError.ReadToEnd());
                // Stderr is drained asynchronously with an empty handler so the process cannot
                // stall on a full error pipe.
                server.ErrorDataReceived += (s, e) => { };
                server.BeginErrorReadLine();
                // the settings that ship in site/, on the test port: the main and the BPM connection strings of Web.config, Server.config (GenNum, Matrix.BPMDB)
                string site = Path.Combine(Root, "site"), web = File.ReadAllText(Path.Combine(site, "Web.config"));
                // Takes the value attribute after the "ConnectionString" key from Web.config's raw
                // text; the BPM string is stored encrypted, so it is decrypted before its port is
                // swapped.
                ConnectionString = OnTestPort(Regex.Match(web, "\"ConnectionString\" value=\"([^\"]*)").Groups[1].Value);
                SysConfig.ConnectionString = ConnectionString;
                BPMUtility.BPMDBConnectionString = OnTestPort(PublicFuction.Decrypt(Regex.Match(web, "\"ConnectionString_BPM\" value=\"([^\"]*)").Groups[1].Value));
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server.config"), OnTestPort(File.ReadAllText(Path.Combine(site, "Server.config"))));
            }
        }

        private static string OnTestPort(string setting)
        {
            return setting.Replace("127.0.0.1,14330", "127.0.0.1," + Port);
        }

        private static void Run(string file, string args)
        {
            Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
            p.WaitForExit();
        }

        private static string FindRoot()
        {
            return Path.GetFullPath(typeof(TestDatabase).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false)
                .Cast<AssemblyMetadataAttribute>().First(a => a.Key == "Root").Value);
        }
    }
}

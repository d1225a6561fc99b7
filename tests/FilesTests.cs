/*
 * Runs the file jobs against real processes: uploads through a hand-built multipart request,
 * attachment records through SystemFile, SFTP, thumbnails, and table export and import. Post makes
 * a byte body the current HttpContext with user 1's session, and the Request worker keeps whatever
 * the response writes. The Servers fixture is shared by the whole class. It starts
 * fastcgi-mono-server4 behind nginx, or sshd, on free loopback ports only when a test first asks,
 * and kills them in Dispose. Every file the tests and servers write goes under the per-process
 * Temp folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using BelleRia.Ado;
using BelleRia.Base;
using BelleRia.Tools;
using Xunit;

namespace BelleRia.Tests
{
    /// <summary>
    /// xUnit builds one Servers for all tests of this class and passes it to each test's
    /// constructor, so processes started by one test stay up for the others.
    /// </summary>
    public class FilesTests : IClassFixture<FilesTests.Servers>
    {
        /// <summary>
        /// Created when the class is loaded; the process id in the name keeps parallel runs on one
        /// machine apart.
        /// </summary>
        static readonly string Temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "belleria-files-" + Process.GetCurrentProcess().Id)).FullName;
        readonly Servers servers;
        public FilesTests(Servers servers) { this.servers = servers; }

        [Fact]
        public void J41_J42_two_files_go_to_disk_and_file_service_are_listed_downloaded_and_one_deleted()
        {
            // FileService runs first because it makes its own request current; Post then replaces
            // that request with the multipart one the upload reads.
            string store = servers.FileService();
            Post(Multipart("a.txt", "hello", "报告.doc", "world"));
            long fileID = 7100; // the attachment group of the record being edited
            FileUoload up = new FileUoload();
            // On success Upload returns the attachment group id it was given.
            Assert.Equal(fileID, up.Upload(fileID));

            SystemFile sf = new SystemFile();
            // The URL in the record is relative, so it is joined both to the application's
            // physical path and to the service's store folder; the file is expected in both.
            string url = sf.QueryFile(fileID).Select("FileName = 'a.txt'")[0]["URL"].ToString();
            Assert.Equal("hello", File.ReadAllText(HttpContext.Current.Request.PhysicalApplicationPath + url));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(store, url)));
            long size;
            // Offset 0 and length 10000 cover the whole 5-byte file; size receives a value through
            // the out parameter.
            Assert.Equal("hello", Encoding.UTF8.GetString(up.FileDownload(url, 0, 10000, out size)));
            // The second file's non-ASCII name is expected to come back as sent in the multipart
            // header.
            Assert.Contains("报告.doc", sf.GetDowloadList(fileID));

            // Deleting the stored file leaves the record; the record goes only through Del, which
            // reports 100, and then only the second file's row remains.
            Assert.True(up.DeleteFile(url));
            Assert.False(up.IsExists(url, out size));
            Assert.Equal(100, sf.Del("a.txt", fileID).Code);
            Assert.Equal("报告.doc", sf.QueryFile(fileID).Rows.Cast<DataRow>().Single()["FileName"]);

            // two uploads at once: the logo keeps its own folder while another request uploads a plain file
            HttpContext logo = TestSite.Request(1, query: "Path=upload/logo/");
            new FileUoload();
            TestSite.Request(1);
            new FileUoload();
            HttpContext.Current = logo;
            // FilePath is read with the logo request current again. It must still begin with that
            // request's Path value, although a FileUoload was built under a plain request in
            // between.
            Assert.StartsWith("upload/logo/", FileUoload.FilePath);
        }

        [Fact]
        public void J41_a_file_type_not_allowed_is_refused_and_not_recorded()
        {
            servers.FileService();
            Post(Multipart("run.exe", "MZ"));
            FileUoload up = new FileUoload();
            // A refused type gives -10, and the reason is left in Error.
            Assert.Equal(-10, up.Upload(7101));
            Assert.Contains("文件类型不在指定范围内", up.Error);
            // A refused upload must leave no row for its group.
            Assert.Empty(new SystemFile().QueryFile(7101).Rows);
        }

        [Fact]
        public void J42_new_attachment_groups_get_ids_in_turn()
        {
            TestSite.Request(1);
            long first = FileUoload.GetMaxFileID;
            Assert.True(first > 0);
            // The next id handed out is expected to be exactly one above the current maximum.
            Assert.Equal(first + 1, new SystemFile().getFileId());
            TestSite.Request(1, query: "ProjectID=99");     // a project without a database of its own: the main one
            Assert.Equal(100, new SystemFile().Add(new System.Collections.Hashtable { { "FileID", first }, { "FileName", "p.txt" } }).Code);
            Assert.Equal("p.txt", new SystemFile().QueryFileNew(first, 99).Rows[0]["FileName"]);
            TestSite.Request(0, query: "UserID=5");         // no one logged in; the page names another user
            Assert.Equal(100, new SystemFile().Add(new System.Collections.Hashtable { { "FileID", first }, { "FileName", "q.txt" } }).Code);
            // CreateUserID is taken from the login (0 here), not from the page's UserID parameter
            // of 5.
            Assert.Equal("0", new SystemFile().QueryFileNew(first, 0).Select("FileName = 'q.txt'")[0]["CreateUserID"].ToString());
        }

        [SshdFact]
        public void J43_sftp_lists_downloads_and_uploads_on_a_local_server()
        {
            string dir = Path.Combine(Temp, "sftp"), got = Path.Combine(Temp, "got.txt");
            // Sshd generates its keys and waits until the port accepts connections; a second call
            // returns the same port.
            int port = servers.Sshd(dir);
            File.WriteAllText(dir + "/remote.txt", "from server");
            // The port travels inside Host as "host:port"; the client authenticates with the
            // private key whose public half was put in authorized_keys.
            SFTPHelper sftp = new SFTPHelper(new SshConnectionInfo { Host = "127.0.0.1:" + port, User = Environment.UserName, IdentityFile = dir + "/user_key" });
            sftp.Connect();
            // GetFileList returns a non-generic collection, hence Cast<string>.
            Assert.Contains("remote.txt", sftp.GetFileList(dir).Cast<string>());
            Assert.True(sftp.Download(dir + "/remote.txt", got));
            Assert.Equal("from server", File.ReadAllText(got));
            Assert.True(sftp.Upload(got, dir + "/sent.txt"));
            Assert.Equal("from server", File.ReadAllText(dir + "/sent.txt"));
            sftp.Close();
            Assert.False(sftp.Connected);
        }

        [Fact]
        public void J44_thumbnail_keeps_the_aspect_on_the_background()
        {
            TestSite.Request(1);
            // The thumbnail is expected to take its background from images/imgbg.gif under the
            // application root, so that file is copied there first.
            string app = HttpContext.Current.Server.MapPath("~"), source = Path.Combine(Temp, "photo.png"), target = Path.Combine(Temp, "thumb.png");
            Directory.CreateDirectory(app + "/images");
            File.Copy(Path.Combine(TestDatabase.Root, "site/images/imgbg.gif"), app + "/images/imgbg.gif", true);
            // A solid red 400×200 picture has an aspect of 2:1.
            using (Bitmap photo = new Bitmap(400, 200))
            {
                using (Graphics g = Graphics.FromImage(photo)) g.Clear(Color.Red);
                photo.Save(source);
            }
            // Fitting 400×200 into 100×100 keeps the 2:1 aspect, giving 100×50. The test expects
            // the picture centred vertically over rows 25 to 74. So (50,50) is red, and (50,10) in
            // the band above shows the background's colour.
            Assert.True(new Img().CompressPicture(source, target, 100, 100));
            using (Bitmap thumb = new Bitmap(target), bg = new Bitmap(app + "/images/imgbg.gif"))
            {
                Assert.Equal(new Size(100, 100), thumb.Size);
                Assert.Equal(Color.Red.ToArgb(), thumb.GetPixel(50, 50).ToArgb());
                Assert.Equal(bg.GetPixel(0, 0), thumb.GetPixel(50, 10));
            }
        }

        [Fact]
        public void J47_J46_export_a_table_to_excel_and_read_it_back()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("姓名");
            dt.Columns.Add("金额", typeof(decimal));
            dt.Rows.Add("张三", 12.5m);
            dt.Rows.Add("李四", 3m);
            // A null body makes a GET; the response of the export is captured in Sent.
            Request wr = Post(null);
            new Excel().ToExcelFast(dt, "报表");
            // Flushing pushes headers and body through SendResponseFromMemory, so Sent now holds
            // the complete .xls file.
            HttpContext.Current.Response.Flush();
            Assert.Contains(".xls", HttpContext.Current.Response.Headers["Content-Disposition"]);
            string file = Path.Combine(Temp, "报表.xls");
            // Excel2Data reads from a path, so the captured bytes are written to disk first.
            File.WriteAllBytes(file, wr.Sent.ToArray());

            DataTable back = PublicFunction.Excel2Data(file);
            Assert.Equal(new[] { "姓名", "金额" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("李四", back.Rows[1]["姓名"]);
            // The decimal column is expected back as a double.
            Assert.Equal(12.5, back.Rows[0]["金额"]);
        }

        [Fact]
        public void J46_bank_return_file_rows_take_the_date_from_the_header_line()
        {
            TestSite.Request(1);
            string file = Path.Combine(Temp, "bank.txt");
            // The row has 24 comma-separated fields: the card number at index 4, the amount at 10,
            // the status at 23, and "x" elsewhere.
            string row = string.Join(",", Enumerable.Range(0, 24).Select(i => i == 4 ? "6222000011112222" : i == 10 ? "150.00" : i == 23 ? "成功" : "x"));
            // The first line is a header whose third field carries the date; the file is written
            // in GB18030.
            File.WriteAllText(file, "H,0001,20240105\n" + row + "\n", Encoding.GetEncoding("GB18030"));
            DataTable dt = new Excel().LoadFromTxt(file);
            // Only the card, the header's date, the amount and the status are expected, in that
            // order, as four columns of the first data row.
            Assert.Equal(new object[] { "6222000011112222", "20240105", "150.00", "成功" }, dt.Rows[0].ItemArray);
        }

        /// <summary>A browser's multipart POST of files (or a GET); the response is kept in Sent.</summary>
        public class Request : SimpleWorkerRequest
        {
            /// <summary>
            /// Null means a GET with no form; otherwise it is the whole multipart body.
            /// </summary>
            readonly byte[] body;
            public readonly MemoryStream Sent = new MemoryStream();
            /// <summary>
            /// The base worker is given the page default.aspx, an empty query and a discarded text
            /// writer; output is caught by the override below instead.
            /// </summary>
            public Request(byte[] body) : base("default.aspx", "", TextWriter.Null) { this.body = body; }
            public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }
            /// <summary>
            /// The boundary b0 must match the one Multipart writes, and Content-Length must equal
            /// the body's length for the form to be parsed.
            /// </summary>
            public override string GetKnownRequestHeader(int i) { return body == null ? null : i == HeaderContentType ? "multipart/form-data; boundary=b0" : i == HeaderContentLength ? body.Length.ToString() : null; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            /// <summary>
            /// The whole body counts as preloaded, so the runtime reads the form from
            /// GetPreloadedEntityBody alone.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override void SendResponseFromMemory(byte[] data, int length) { Sent.Write(data, 0, length); }
        }

        /// <summary>Makes the request user 1's current request.</summary>
        static Request Post(byte[] body)
        {
            // A normal request for user 1 is made first only to get a session holding that login.
            HttpContext site = TestSite.Request(1);
            Request wr = new Request(body);
            HttpContext.Current = new HttpContext(wr);
            // The new context gets user 1's session, so code under test sees the same user as
            // after TestSite.Request(1).
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, SessionStateUtility.GetHttpSessionStateFromContext(site));
            return wr;
        }

        static byte[] Multipart(params string[] nameContent)
        {
            StringBuilder sb = new StringBuilder();
            // Arguments come in pairs of file name and content, so the count must be even. Field
            // names are f0, f2 and so on, because i steps by 2.
            for (int i = 0; i < nameContent.Length; i += 2)
                sb.Append("--b0\r\nContent-Disposition: form-data; name=\"f" + i + "\"; filename=\"" + nameContent[i] + "\"\r\n\r\n" + nameContent[i + 1] + "\r\n");
            // The closing boundary ends the body.
            return Encoding.UTF8.GetBytes(sb.Append("--b0--\r\n").ToString());
        }

        /// <summary>The servers the jobs call, started on loopback ports when first needed, stopped after the class.</summary>
        public class Servers : IDisposable
        {
            /// <summary>
            /// Only long-running processes are kept here, for Dispose to stop; one-shot commands
            /// are not added.
            /// </summary>
            readonly List<Process> started = new List<Process>();
            /// <summary>
            /// Null until FileService has started the servers; afterwards it is the returned store
            /// folder.
            /// </summary>
            string store;
            int sshPort;

            /// <summary>Serves site/WebService/Attach.asmx as the site does (fastcgi-mono-server4, nginx), points 90100511/4 at it; returns its files' folder.</summary>
            public string FileService()
            {
                // Done before the early return, so each call leaves user 1's request current even
                // when the servers already run.
                TestSite.Request(1);
                if (store != null) return store;
                string site = Path.Combine(Temp, "fileservice"), ng = Path.Combine(Temp, "nginx");
                foreach (string d in new[] { site + "/bin", site + "/WebService", ng }) Directory.CreateDirectory(d);
                File.Copy(Path.Combine(TestDatabase.Root, "site/WebService/Attach.asmx"), site + "/WebService/Attach.asmx", true);
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileService.dll"), site + "/bin/FileService.dll", true);
                // FileServiceRoot is set to Temp/store, the same folder this method returns, so
                // tests can read the service's files directly.
                File.WriteAllText(site + "/Web.config", "<configuration><appSettings><add key=\"FileServiceRoot\" value=\"" + Temp + "/store\" /></appSettings></configuration>");
                // Each port is free when picked and is handed to the server that will bind it.
                int port = FreePort(), fcgi = FreePort();
                // nginx runs in the foreground, keeps its pid, log and temp files in the nginx
                // folder, listens on the loopback port and forwards every request to the FastCGI
                // port.
                File.WriteAllText(ng + "/nginx.conf", "daemon off; pid " + ng + "/nginx.pid; error_log " + ng + "/error.log; events {}\n" +
                    "http { access_log off; client_body_temp_path " + ng + "; fastcgi_temp_path " + ng + "; server { listen 127.0.0.1:" + port + "; root " + site + ";\n" +
                    " location / { fastcgi_pass 127.0.0.1:" + fcgi + "; include /etc/nginx/fastcgi_params; fastcgi_param PATH_INFO \"\"; fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name; } } }");
                // Start returns only when the FastCGI port accepts connections, so nginx is
                // started after its upstream is listening.
                Start("fastcgi-mono-server4", "/applications=/:" + site + " /socket=tcp:127.0.0.1:" + fcgi, fcgi);
                Start("nginx", "-c " + ng + "/nginx.conf -p " + ng + " -e " + ng + "/error.log", port);
                string url = "http://127.0.0.1:" + port + "/WebService/Attach.asmx";
                // At most 120 tries of 250 ms, about 30 seconds; if none succeeds, the loop ends
                // without an error.
                for (int i = 0; i < 120; i++) // Mono starts the application on the first request; nginx answers 502 until then
                {
                    try { using (new WebClient().OpenRead(url + "?wsdl")) break; }
                    catch (WebException) { System.Threading.Thread.Sleep(250); }
                }
                DataSource.Execute("UPDATE System_ParamValue SET ParamValue = '" + url + "' WHERE ParamTypeID = 90100511 AND ParamValueID = 4", null);
                return store = Temp + "/store";
            }

            /// <summary>Debian's sshd serving SFTP for the current user, who logs in with dir/user_key.</summary>
            public int Sshd(string dir)
            {
                // Once started, the same port is returned and the dir argument of later calls is
                // ignored.
                if (sshPort > 0) return sshPort;
                Directory.CreateDirectory(dir);
                // Port 0 makes Start wait for ssh-keygen to finish; the keys have no passphrase.
                Start("ssh-keygen", "-q -t ed25519 -N \"\" -f " + dir + "/host_key", 0);
                // The user key is written in PEM format.
                Start("ssh-keygen", "-q -t rsa -b 2048 -m PEM -N \"\" -f " + dir + "/user_key", 0);
                // The authorized_keys file holds just the generated user key, so only that key can
                // log in.
                File.Copy(dir + "/user_key.pub", dir + "/authorized_keys", true);
                int port = FreePort();
                // sshd listens on loopback only and accepts key logins only. StrictModes is off so
                // the temp folder's permissions are not checked, and SFTP is served by the
                // built-in subsystem.
                File.WriteAllText(dir + "/sshd_config", "ListenAddress 127.0.0.1\nPort " + port + "\nHostKey " + dir + "/host_key\nPidFile " + dir + "/sshd.pid\n" +
                    "AuthorizedKeysFile " + dir + "/authorized_keys\nStrictModes no\nUsePAM no\nPasswordAuthentication no\nSubsystem sftp internal-sftp\n");
                if (Environment.UserName == "root") Directory.CreateDirectory("/run/sshd"); // its privilege separation folder
                // -D keeps sshd in the foreground and -e sends its log to standard error, which
                // Start collects for its failure message.
                Start("/usr/sbin/sshd", "-D -e -f " + dir + "/sshd_config", port);
                return sshPort = port;
            }

            /// <summary>Runs a program to its end (port 0), or until it listens on the port.</summary>
            void Start(string file, string args, int port)
            {
                Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true });
                StringBuilder err = new StringBuilder();
                // Standard error is read asynchronously; err ends up in the exception when the
                // program fails to start.
                p.ErrorDataReceived += (s, e) => err.AppendLine(e.Data);
                p.BeginErrorReadLine();
                if (port == 0) { p.WaitForExit(); return; }
                // The process is recorded before waiting, so Dispose stops it even if the startup
                // check throws.
                started.Add(p);
                for (int i = 0; ; i++)
                {
                    // A successful TCP connect means the server is listening. Otherwise it retries
                    // every 100 ms and gives up after about 100 tries or when the process has
                    // exited.
                    try { using (new TcpClient("127.0.0.1", port)) return; }
                    catch (SocketException) { if (p.HasExited || i > 100) throw new Exception(file + " did not start: " + err); }
                    System.Threading.Thread.Sleep(100);
                }
            }

            static int FreePort()
            {
                // Port 0 lets the system choose a free port; stopping the listener releases it for
                // the caller.
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                return port;
            }

            public void Dispose()
            {
                // Each kill command is waited for, not the killed process itself.
                foreach (Process p in started) Process.Start("kill", p.Id.ToString()).WaitForExit(); // TERM: nginx then stops its workers too
            }
        }
    }

    /// <summary>Runs only where Debian's openssh-server is installed.</summary>
    public class SshdFactAttribute : FactAttribute
    {
        public SshdFactAttribute()
        {
            // Setting Skip makes xUnit report the test as skipped instead of failing it.
            if (!File.Exists("/usr/sbin/sshd")) Skip = "SFTP test skipped: /usr/sbin/sshd not found (apt-get install -y openssh-server)";
        }
    }
}

/*
 * Runs the messaging and logging jobs against the test database: internal messages, SMS quotas and
 * word lists, mail to a small in-process SMTP responder, pushes of due customer tracks, the
 * operation log, and the audit of large queries. Each test first picks the acting user with
 * TestSite.Request, then drives the business classes and checks their effect through Sql, which
 * fails the test unless the query returns 100. The mail test binds its listener before pointing
 * the mail port parameter at it, and serves the conversation only after SendMail has returned.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BelleRia.Ado;
using BelleRia.Base;
using BelleRia.Tools;
using Xunit;

namespace BelleRia.Tests
{
    public class MessagingTests
    {
        static DataTable Sql(string sql)
        {
            DataTable dt = new DataTable();
            // The query is expected to report 100; any other code fails the test at once.
            Assert.Equal(100, DataSource.Query(sql, null, dt).Code);
            return dt;
        }

        [Fact]
        public void J35_message_to_two_users_is_counted_and_read()
        {
            TestSite.Request(1);
            SystemMessage m = new SystemMessage();
            // One call with a comma-separated list of two recipients.
            Assert.Equal(100, m.SendMessage(new Hashtable { { "@ToUserID", "8101,8102" }, { "@Content", "下午三点开会" } }).Code);
            long id;
            m.add("1", "明天再提醒", "8101", "2099-01-01 08:00:00", out id); // not due yet
            // The message with a due time far in the future is not counted, so each recipient has
            // one new message.
            Assert.Equal(1, m.getNewMessageCount("8101"));
            Assert.Equal(1, m.getNewMessageCount("8102"));

            // Reading is done as user 8101, and only that user's count drops to 0.
            TestSite.Request(8101);
            DataTable read = m.ReadMessage("1");
            Assert.Equal("下午三点开会", read.Rows[0]["Content"]);
            // The sender shows up by name: the message was sent while user 1, admin, was current.
            Assert.Equal("admin", read.Rows[0]["UserName"]);
            Assert.Equal(0, m.getNewMessageCount("8101"));
            Assert.Equal(1, m.getNewMessageCount("8102"));
        }

        [Fact]
        public void J36_sms_is_queued_within_quota_only()
        {
            TestSite.Request(8201);
            // The company row has a total of 3 units, split 1 for system and 2 for users. User
            // 8201 has 2. Each power code is stored encrypted next to its plain number, bad words
            // are a comma list, and keyword 旧词 is marked deleted.
            Sql("DELETE FROM MSG_CompanyInfo; INSERT INTO MSG_CompanyInfo (CheckFlag, PowerCode, PowerNum, SysPowerNum, UserPowerNum) VALUES (1, '"
                + PublicFuction.Encrypt("3") + "', 3, 1, 2); INSERT INTO MSG_UserInfo (UserID, PowerCode, PowerNum) VALUES (8201, '"
                + PublicFuction.Encrypt("2") + "', 2); INSERT INTO System_BadWords (BadWords) VALUES (N'赌博,发票');"
                + " INSERT INTO Msg_SensitiveKeyWords (KeyWord, ISDel) VALUES (N'传销', 0), (N'旧词', 1)");
            SystemSendMobile sms = new SystemSendMobile();
            // The test's figures fit 70 characters per unit: 71 characters take 2 units and 141
            // take 3.
            Assert.Equal(-35, sms.SysSend("13800008201", new string('长', 71))); // 2 units over the system quota of 1
            Assert.Equal(100, sms.SysSend("13800008201", "系统通知"));
            Assert.Equal(-30, sms.SysSend("13800008201", "系统通知"));          // quota used up
            // UserSend reports success as 1, where SysSend uses 100.
            Assert.Equal(1, sms.UserSend("13800008202", "您好"));
            Assert.Equal(-35, sms.UserSend("13800008202", new string('长', 141))); // 3 units over the user's 2
            // The accepted system message is stored with MessageStatus 9.
            Assert.Equal("9", Sql("SELECT MessageStatus FROM Crm_MessageInfo WHERE Destination='13800008201'").Rows[0][0].ToString());
            // Only the accepted user message is stored.
            Assert.Single(Sql("SELECT 1 FROM Crm_MessageInfo WHERE Destination='13800008202'").Rows);
            Assert.Equal(2, Sql("SELECT 1 FROM System_OperationLog WHERE UserID=8201 AND Summary LIKE '%Sql执行失败%'").Rows.Count);
            // Words from both tables, joined in order; the keyword with ISDel=1 is left out.
            Assert.Equal("赌博,发票,传销", sms.GetBadWords());
        }

        [Fact]
        public void J37_mail_arrives_at_the_smtp_server()
        {
            // Port 0 makes the system choose a free port, which is then written into the mail port
            // parameter.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Sql("UPDATE System_ParamValue SET ParamValue='" + ((IPEndPoint)l.LocalEndpoint).Port + "' WHERE ParamTypeID=9010058001 AND ParamValueID=4");
            TestSite.Request(1);
            // The connection made by the mail code waits in the listener's backlog until Smtp
            // accepts it.
            Assert.Equal(100, new Mail().SendMail("zhang@belleria.local", "密码重置", "新密码").Code);
            string got = Smtp(l);
            Assert.Contains("RCPT TO:<zhang@belleria.local>", got);
            // The message must end with the lone dot and a QUIT.
            Assert.EndsWith(".\r\nQUIT\r\n", got);
        }

        /// <summary>
        /// It answers 220 first, 354 to DATA, 250 when the lone dot ends the data, 221 to QUIT and
        /// 250 to anything else. Every line received is recorded with CRLF.
        /// </summary>
        static string Smtp(TcpListener l)
        {
            var t = l.AcceptTcpClientAsync();
            // It waits at most 10 seconds for the connection.
            Assert.True(t.Wait(10000));
            StringBuilder all = new StringBuilder();
            using (TcpClient c = t.Result)
            {
                StreamReader r = new StreamReader(c.GetStream());
                StreamWriter w = new StreamWriter(c.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                w.WriteLine("220 test");
                bool data = false;
                for (string line; (line = r.ReadLine()) != null; )
                {
                    all.Append(line + "\r\n");
                    if (data) { if (line == ".") { data = false; w.WriteLine("250 queued"); } }
                    else if (line == "DATA") { data = true; w.WriteLine("354 go on"); }
                    else if (line == "QUIT") { w.WriteLine("221 bye"); break; }
                    else w.WriteLine("250 ok");
                }
            }
            l.Stop();
            return all.ToString();
        }

        [Fact]
        public void J38_due_customer_tracks_are_pushed_once()
        {
            // User 8301 gets one track already due and one due far in the future.
            Sql("INSERT INTO Sales_CustomerTrack (UserID, CustomerName, TrackContent, NextTrackTime) VALUES"
                + " (8301, N'王先生', N'回访', '2000-01-01'), (8301, N'李女士', N'签约', '2099-01-01')");
            Assert.Equal(100, SystemMobileMessagePush.TimeingPush().Code);
            // The second push must add nothing for the track already pushed.
            SystemMobileMessagePush.TimeingPush();
            DataTable dt = Sql("SELECT Content FROM Sales_App_PushMessage WHERE UserID=8301");
            Assert.Single(dt.Rows);
            // The content joins the customer name and the track text with a full-width colon.
            Assert.Equal("王先生：回访", dt.Rows[0][0]);
        }

        [Fact]
        public void J39_operation_log_is_written_and_queried()
        {
            TestSite.Request(8401);
            SystemOperationLog log = new SystemOperationLog();
            log.add("修改员工资料");
            // Explicit user id, summary, IP and business id.
            log.add("8401", "扫描日期变更", "10.0.0.1", "1");
            long n;
            // Page 1 with size 1 returns one row, while n reports both entries.
            Assert.Single(log.Query(" AND A.UserID=8401", 1, 1, out n, null).Rows);
            Assert.Equal(2, n);
            // QueryCar finds only the entry with business id 1.
            Assert.Equal("扫描日期变更", log.QueryCar(" AND A.UserID=8401", 1, 10, out n, null).Rows[0]["Summary"]);
            Assert.Equal(1, n);
            log.add("8401", "1040051056", "10.0.0.1", "7");     // the scan date of an output query: its business id
            // Summary, IP and business id are stored exactly as given.
            Assert.Equal("1040051056|10.0.0.1|7", string.Join("|", Sql("SELECT Summary, IP, BusinessID FROM System_OperationLog WHERE UserID=8401 AND Summary='1040051056'").Rows[0].ItemArray));
            Sql("INSERT INTO System_Users (UserID, Account) VALUES (8401, 'u8401')");
            new SystemOnline().UserLogin(8401);
            new SystemOnline().UserLogin(8401);
            Assert.Equal("2", log.QueryUserLoginView("8401", "").Rows[0]["LoginCount"].ToString());   // the logins, not the log entries
        }

        [Fact]
        public void J40_large_query_is_audited_and_errors_logged()
        {
            TestSite.Request(1, "http://localhost/report.aspx", "id=7");
            // The CTE yields 10 rows; five cross joins give 100000, and TOP cuts that to 10001.
            Assert.Equal(10001, Sql("WITH d(i) AS (SELECT 0 UNION ALL SELECT i+1 FROM d WHERE i<9)"
                + " SELECT TOP 10001 a.i FROM d a, d b, d c, d e, d f").Rows.Count);
            DataTable audit = null;
            // The audit row may not be present at once, so it polls up to 50 times, 100 ms apart.
            for (int i = 0; i < 50 && (audit == null || audit.Rows.Count == 0); i++, Thread.Sleep(100))
                audit = Sql("SELECT URL FROM System_SqlLog WHERE dtCount=10001");
            // Path and query of the current request are stored as the URL.
            Assert.Equal("/report.aspx?id=7", audit.Rows[0][0]);

            // The failing query is not asserted here; its warning is expected in the log file
            // below.
            DataSource.Query("SELECT * FROM NoSuchTable", null, new DataTable());
            new BelleRia.Log.Logger().LogMessage("导出完成");
            string text;
            // FileShare.ReadWrite allows opening the log while the logger still holds it for
            // writing.
            using (var f = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "belleria.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                text = new StreamReader(f).ReadToEnd();
            Assert.Contains("WARN  DatabaseLogger - [Global_NU][SqlText=SELECT * FROM NoSuchTable", text);
            Assert.Contains("INFO  BaseLogger - [Global_NU]导出完成", text);
        }
    }
}

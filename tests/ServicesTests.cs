/*
 * Runs numbering rules and the calls to outside services, each outside service being a small
 * dotnet program from stubs/ that StandIn builds and starts once per run. Each test puts rows or
 * parameters in place with Sql, calls the service code, and reads results back from the database
 * or from the stub over HTTP with Get. Tests that move a parameter or config to a stub port do so
 * before the call under test. J69 also restores the parameter in a finally block, and
 * JavaServicePort rewrites the run's copy of Server.config.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using BelleRia.Base;
using BelleRia.Entities;
using BelleRia.Service;
using BelleRia.Tools;
using Xunit;
using Progress = BelleRia.Business.Workflow.Progress;

namespace BelleRia.Tests
{
    /// <summary>Numbering, outside services (with their stand-ins) and website data: J67-J73, J83.</summary>
    public class ServicesTests
    {
        /// <summary>
        /// Taken once when the class is loaded and compared with codes produced during the tests.
        /// </summary>
        static readonly string Month = DateTime.Now.ToString("yyyyMM"), Day = DateTime.Now.ToString("yyyyMMdd");

        [Fact]
        public void J67_code_rule_restarts_each_day_and_moves_on_when_confirmed()
        {
            TestSite.Request(1);
            // The prefix takes year, month and day placeholders and the number is 3 digits long.
            // With LastGetCodeDate long past, the test expects today's numbering to start at 001
            // although BeginNo is 7.
            Sql("INSERT INTO System_CodeRole (CodeTypeID, Prefix, Length, Postfix, BeginNo, CodeRole, LastGetCodeDate) VALUES ('HT', 'HT{YYYY}{MM}{DD}', 3, '', 7, '4', '2000-01-01')");
            // GetRoleCode wraps the number in & marks; ConfirmRoleCode returns the plain code.
            Assert.Equal("HT" + Day + "&001&", PublicFuction.GetRoleCode("HT"));
            Assert.Equal("HT" + Day + "001", PublicFuction.ConfirmRoleCode("HT", "", "", ""));
            // After a confirm the number moves on to 002, and asking again without confirming
            // gives 002 once more.
            Assert.Equal("HT" + Day + "&002&", PublicFuction.GetRoleCode("HT"));
            Assert.Equal("HT" + Day + "&002&", PublicFuction.GetRoleCode("HT"));
        }

        [Fact]
        public void J68_work_orders_numbered_within_the_month()
        {
            TestSite.Request(1);
            GenNum g = new GenNum(true);
            // The month followed by a 6-digit number.
            Assert.Equal(Month + "000001", g.GetWorkOrderID());
            Sql("INSERT INTO BPMDB..BPM_投诉处理单 (WorkOrderID, ServicesID, CustomerRoomID) VALUES ('" + g.GetWorkOrderID() + "', '" + GenNum.GetServicesID() + "', 5)");
            // A form from an older month does not count toward this month's numbers.
            Sql("INSERT INTO BPMDB..BPM_投诉处理单 (WorkOrderID, ServicesID, CreateDate) VALUES ('201001000041', '201001000041', '2010-01-05')");
            Assert.Equal(Month + "000002", g.GetWorkOrderID());
            Assert.Equal(Month + "000002", new GenNum().GetWorkOrderID());             // the main database sees BPMDB's forms (synonym)
            Assert.Equal(Month + "000002", GenNum.GetServicesID());
            Assert.Equal("1", GenNum.GetComplaintsCountByHouseID("5"));
            Sql("INSERT INTO BPMDB..BPM_投诉处理单 (WorkOrderID, ServicesID) VALUES ('" + g.GetWorkOrderID() + "', '" + GenNum.GetServicesID() + "')");
            Sql("DELETE FROM BPMDB..BPM_投诉处理单 WHERE ServicesID = '" + Month + "000001'");   // a form deleted this month
            // Two forms were made and one deleted, yet 000003 is expected, so the number is not a
            // count of the remaining rows.
            Assert.Equal(Month + "000003", GenNum.GetServicesID());
        }

        [Fact]
        public void J69_order_progress_reaches_O2O_then_ESB_until_cancelled()
        {
            // Started once per run; later tests asking for O2OServer get the same port.
            int port = StandIn("O2OServer");
            HttpContextSession(TestSite.Request(1));
            Sql("UPDATE System_ParamValue SET ParamValue = REPLACE(ParamValue, ':8094/', ':" + port + "/') WHERE ParamTypeID = 10000101");   // the shipped push, to this run's stand-in
            // The finally puts the shipped port back so other tests see the parameter unchanged.
            try
            {
                Sql("INSERT INTO SR_Services (ServicesID, NWCode, ServiceState, Content) VALUES ('S69', '2520', 2, N'漏水')");
                long id = long.Parse(Scalar("SELECT MAX(ID) FROM SR_Services"));
                // Sent once in state 2 and once in state 4; the stub keeps what it received under
                // the order's id.
                new Progress().SendOrderStatus(id);
                Sql("UPDATE SR_Services SET ServiceState = 4 WHERE ID = " + id);
                new Progress().SendOrderStatus(id);
                string got = Get(port, "/orders/" + id);
                // State 2 goes out through O2O as Status 1, with the phone number put in the
                // session by HttpContextSession.
                Assert.Contains("\"via\":\"O2O\",\"Status\":1", got);
                Assert.Contains("\"Phone\":\"13800000069\"", got);
                Assert.Contains("\"via\":\"ESB\",\"NWCode\":\"2520\",\"Status\":4", got);
                Sql("UPDATE SR_Services SET ServiceState = 7 WHERE ID = " + id);
                // State 7 is expected to make SendOrderStatus throw with the O2O sync error text.
                Assert.Contains("O2O接口同步错误", Assert.Throws<Exception>(() => new Progress().SendOrderStatus(id)).Message);
            }
            finally { Sql("UPDATE System_ParamValue SET ParamValue = REPLACE(ParamValue, ':" + port + "/', ':8094/') WHERE ParamTypeID = 10000101"); }
        }

        [Fact]
        public void J70_contract_kept_once_per_template_and_uuid_saved_on_the_work_order()
        {
            TestSite.Request(1);
            Assert.True(Eqb.SaveContract(70, new Hashtable { { "TaskID", "70" }, { "TemplateID", "T1" }, { "ContractNo", "HT-1" } }).Code >= 0);
            Assert.True(Eqb.SaveContract(70, new Hashtable { { "TaskID", "70" }, { "TemplateID", "T1" }, { "ContractNo", "HT-2" } }).Code >= 0);
            // Saving twice for the same task and template keeps one row, holding the later
            // contract number.
            Assert.Equal("HT-2", Assert.Single(new Eqb().GetContract(70, "T1").Rows.Cast<DataRow>())["ContractNo"]);
            Sql("INSERT INTO BPMDB..[BPM_2_共享中心工单] (TaskID, EntrantID) VALUES (70, 0)");
            // The UUID is saved on the work-order row that carries TaskID 70.
            Assert.True(Eqb.SaveUUID(70, "BPM_2_共享中心工单", new Hashtable { { "UUID", "u-70" } }).Code >= 0);
            Assert.Equal("u-70", new Eqb().GetJoinRecord(70).Rows[0]["UUID"]);
        }

        [Fact]
        public void J71_property_api_gives_a_token_and_follows_the_order()
        {
            // The four extra arguments go to the stub's command line after the port.
            int port = StandIn("PropertyApi", "belleria", "belleria", "belleria", "belleria");
            TestSite.Request(1);
            Sql("UPDATE System_ParamValue SET ParamValue = 'http://127.0.0.1:" + port + "/' WHERE ParamTypeID = 10000102 AND ParamValueID = 2");
            DoPostHttps api = new DoPostHttps();
            // Completing an order before it is accepted is answered with code 409.
            Assert.Contains("\"code\":409", DoPostHttps.DoHttpPost("", api.GetAccomplishMaintainOrderUrl("71", "false", "0")));
            Assert.Contains("\"code\":0", DoPostHttps.DoHttpPost("", api.GetAcceptMaintainOrderUrl("71")));
            Assert.Contains("\"code\":0", DoPostHttps.DoHttpPost("", api.GetAccomplishMaintainOrderUrl("71", "true", "12.5")));
            // The stub's record of order 71 shows the completion flag and amount as sent.
            Assert.Contains("\"status\":\"accomplished\",\"is_compensable\":\"true\",\"amount\":\"12.5\"", Get(port, "/orders/71"));
        }

        [Fact]
        public void J72_member_registers_and_logs_in_once_approved()
        {
            // No user is logged in for member registration.
            TestSite.Request();
            // Fields are passed as key=value pairs separated by |.
            new MemberService().Register("sLogName=li4|sLogPwd=secret|sCustomerSurName=李|sCustomerFirstName=四|sIDNumber=110101199001011234|sMobilePhone=139", "");
            // A new member cannot log in until approved; setting CustomerStatus to 1 approves
            // them.
            Assert.Contains("审核中", Assert.Throws<Exception>(() => MemberService.ValidatePasswordByLogName("li4", "secret")).Message);
            Sql("UPDATE CRM_CustomerInfo SET CustomerStatus = '1' WHERE LogName = 'li4'");
            Assert.True(MemberService.ValidatePasswordByLogName("li4", "secret"));
            Assert.Contains("密码错误", Assert.Throws<Exception>(() => MemberService.ValidatePasswordByLogName("li4", "wrong")).Message);
            new MemberService().ModifyClientInfo(Scalar("SELECT CustomerID FROM CRM_CustomerInfo WHERE LogName = 'li4'"), "1", "sLogName=li4|sIDNumber=110101199001011234|sCustomerSurName=李|sCustomerFirstName=五|sMobilePhone=137");
            Assert.Contains("MobilePhone=137", new MemberService().GetClientInfo("li4", "secret"));
            // CustomerName joins surname and first name, so the change of first name gives 李五.
            Assert.Contains("CustomerName=李五", new MemberService().GetClientInfo("li4", "secret"));
            // Registering an existing LogName is refused.
            Assert.Contains("已存在", Assert.Throws<Exception>(() => new MemberService().Register("sLogName=li4|sIDNumber=1", "")).Message);
        }

        [Fact]
        public void J73_task_events_reach_the_java_service_and_are_logged()
        {
            int port = StandIn("JavaEventService");
            TestSite.Request(1);
            // Must run before EventPublicService so the event is sent to this run's stub port.
            JavaServicePort(port);
            GenNum.EventPublicService("bpmEvent", "3001", "TaskApproved", "73", "5", "1");
            // The second event carries business id 0. Its log row is expected with HandleStatus 1
            // and a FailReason containing 1002, while the first row has 0.
            GenNum.EventPublicService("bpmEvent", "3001", "TaskApproved", "0", "5", "1");
            Assert.Contains("\"eventname\":\"TaskApproved\",\"stepid\":\"5\"", Get(port, "/events/73"));
            DataTable dt = Query("SELECT HandleStatus, FailReason FROM BPMDB..BPM_EventBusinessOpLog WHERE EventName = 'TaskApproved' ORDER BY ID");
            Assert.Equal("0", dt.Rows[0][0].ToString());
            Assert.Equal("1", dt.Rows[1][0].ToString());
            Assert.Contains("1002", dt.Rows[1][1].ToString());
        }

        [Fact]
        public void J83_website_column_lists_its_published_articles()
        {
            TestSite.Request();
            Sql("INSERT INTO WEB_ResourceKind (KindId, KindName, Parent) VALUES ('01', N'新闻', ''), ('0101', N'公司新闻', '01'), ('0102', N'行业新闻', '01')");
            Sql("INSERT INTO WEB_Resource (ResourceId, KindId, Title, State, CreateDate, StartDate, LimitDay) VALUES (1, '0101', 'a', '2', '2020-01-01', DATEADD(day, -1, GETDATE()), 30), "
                + "(2, '0101', 'b', '3', '2020-01-01', DATEADD(day, -1, GETDATE()), 30), (3, '0101', 'draft', '1', '2020-01-01', GETDATE(), 30), (4, '0101', 'old', '2', '2020-01-01', '2000-01-01', 1)");
            // The children of kind 01 are expected in KindId order.
            Assert.Equal(new[] { "0101", "0102" }, ResourceUtil.getMenu("01").Cast<EWebResourceKind>().Select(k => k.KindId));
            // One per page: page 1 lists b and page 2 lists a.
            Assert.Equal("b", ((EWebResource)Assert.Single(ResourceUtil.getNews("'0101'", 1, 1))).Title);
            Assert.Equal("a", ((EWebResource)Assert.Single(ResourceUtil.getNews("'0101'", 2, 1))).Title);
            // Three of the four rows for kind 0101 are counted.
            Assert.Equal(3, ResourceUtil.getCount("'0101'"));
            new BelleRia.Ado.WebRequest().add("王五", "某公司", "", "139", "w@x.cn", "", "OA", "127.0.0.1");
            // The request form is stored as one row.
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM WEB_Request WHERE Name = N'王五'"));
        }

        /// <summary>
        /// Sets the user name and phone that Progress is expected to send (the phone is checked in
        /// J69), and UTF-8 for the request.
        /// </summary>
        static void HttpContextSession(System.Web.HttpContext c) { c.Request.ContentEncoding = Encoding.UTF8; c.Session["UserName"] = "张三"; c.Session["Phone"] = "13800000069"; }

        /// <summary>
        /// Any negative code fails the test, with the return code's text as the message.
        /// </summary>
        static void Sql(string sql) { ReturnCode rc = DataSource.Execute(sql, null); Assert.True(rc.Code >= 0, rc.ToString()); }

        /// <summary>
        /// Unlike Sql, the return code is not checked.
        /// </summary>
        static DataTable Query(string sql) { DataTable dt = new DataTable(); DataSource.Query(sql, null, dt); return dt; }

        static string Scalar(string sql) { return Query(sql).Rows[0][0].ToString(); }

        static string Get(int port, string path) { using (WebClient w = new WebClient { Encoding = Encoding.UTF8 }) return w.DownloadString("http://127.0.0.1:" + port + path); }

        /// <summary>The site's Server.config (GenNum; the test run's copy) pointing at the Java service stand-in.</summary>
        static void JavaServicePort(int javaPort)
        {
            // The config copied to the test output folder is edited in place. Once ":8096/" is
            // replaced, a later call finds nothing to replace, which fits StandIn reusing one port
            // per name.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server.config");
            File.WriteAllText(file, File.ReadAllText(file).Replace(":8096/", ":" + javaPort + "/"));
        }

        /// <summary>
        /// Maps a stub name to its port for the whole run; shared by all tests and guarded by lock
        /// in StandIn.
        /// </summary>
        static readonly Hashtable started = new Hashtable();

        /// <summary>Starts a stand-in server of stubs/ once per run on a free loopback port (built first if needed).</summary>
        static int StandIn(string name, params string[] args)
        {
            lock (started)
            {
                if (started[name] != null) return (int)started[name];
                string dir = Path.Combine(TestDatabase.Root, "stubs", name), dll = Path.Combine(dir, "bin/Release/net10.0/" + name + ".dll");
                // Built only when the dll is missing, and waited for before starting it.
                if (!File.Exists(dll)) Process.Start(new ProcessStartInfo("dotnet", "build -c Release \"" + dir + "\"") { UseShellExecute = false }).WaitForExit();
                var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                l.Start();
                // The system picks a free port, and the listener is stopped so the stub can bind
                // it.
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port + " " + string.Join(" ", args)) { UseShellExecute = false, RedirectStandardOutput = true };
                // The stub is told the id of the test process that started it.
                psi.EnvironmentVariables["STANDIN_PARENT_PID"] = Process.GetCurrentProcess().Id.ToString();
                Process p = Process.Start(psi);
                // Blocks until the stub's first output line, which must contain "ready", so the
                // port is listening before it is returned.
                Assert.Contains("ready", p.StandardOutput.ReadLine());
                return (int)(started[name] = port);
            }
        }
    }
}

/*
 * Runs the user, department, post, password-reset, settings, login and online-session code against
 * a seeded database and checks the rows those calls write or return. TestSite.Request starts each
 * test's request with a session user (or none), and the static SystemUsers properties read the
 * current user from that session. Q runs raw SQL through the program's own DataSource on the same
 * request context, and most assertions inspect its result. The reset-by-mail test points the mail
 * sender at an in-process SMTP listener (Receive) and decodes what it got. Some tests add rows and
 * never remove them.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BelleRia.Ado;
using BelleRia.Base;
using BelleRia.Tools;
using Xunit;

namespace BelleRia.Tests
{
    /// <summary>Users, login and online on db/users.sql's seed: admin (1); 李四 (2), 王五 (3) of 销售部 (2).</summary>
    public class UsersTests
    {
        /// <summary>
        /// The return code of Query is not checked. A failed query just leaves an empty table.
        /// </summary>
        static DataTable Q(string sql) { DataTable dt = new DataTable(); DataSource.Query(sql, null, dt); return dt; }

        [Fact]
        public void J01_current_user_is_read_from_the_session()
        {
            TestSite.Request(2);
            // These static properties come from the session user set by Request(2).
            Assert.Equal("李四", SystemUsers.UserName);
            Assert.Equal("总部/销售部", SystemUsers.AncestorName);
            Assert.Equal("lisi", SystemUsers.Account);
            Assert.Equal("A002", SystemUsers.CertificateName);
            // A new request with user 1 replaces the context, so the same properties now describe
            // user 1.
            TestSite.Request(1);
            Assert.Equal("1", SystemUsers.ManageDepartmentsID);
            Assert.Equal("A001", SystemUsers.CertificateName);
        }

        [Fact]
        public void J02_find_employees_by_department_and_name()
        {
            TestSite.Request(1);
            SystemUsers u = new SystemUsers();
            // findByDepartment fills the instance's Datatable, which is then searched with
            // DataTable.Select.
            u.findByDepartment("2", null);
            Assert.Single(u.Datatable.Select("UserName='王五'"));
            Assert.Single(u.findCondition(" And A.UserName=N'王五'", "YES").Rows);
            Assert.Contains(u.QueryUserTreeByDepartment("2", "2", -1, "alls"), e => e.Account == "lisi");
            // @Accounts carries a quoted account list. The recorded choice is then read back by
            // QueryChoiceHistory.
            Assert.Equal(100, u.ChoiceHistory(new Hashtable { { "@Accounts", "'wangwu'" } }).Code);
            Assert.Equal("王五", u.QueryChoiceHistory().Rows[0]["UserName"]);
            Assert.Single(u.QueryForSelector(" And A.UserID=2").Rows);   // with education, contract, change and legal-unit joins
        }

        static long Add(string account, string name)
        {
            // Creates an employee with password Util.Encode("123456") and returns the new user ID.
            // J03 checks the new user against department 2 and user 2's underlings.
            return new SystemUsers().add(account, null, Util.Encode("123456"), name, "专员", "2", "1", null, "2", null, null, "1", "1",
                null, null, null, null, null, null, null, "0", null, null, null, null, null, null, null, null);
        }

        [Fact]
        public void J03_add_two_employees_and_change_ones_department()
        {
            TestSite.Request(1);
            SystemUsers u = new SystemUsers();
            // Called once before the adds, so the second call below has to pick up the new
            // employees.
            u.QueryUserTreeByDepartment("2", "2", -1, "alls");
            long a = Add("zhaoliu", "赵六"), b = Add("sunqi", "孙七");
            Assert.Contains(u.QueryUserTreeByDepartment("2", "2", -1, "alls"), e => e.UserID == b);
            // After both adds, user 2's Underlings holds the two new IDs in the order they were
            // added, for example "7,8".
            Assert.Equal(a + "," + b, Q("Select Underlings From System_Users Where UserID=2").Rows[0][0]);
            Assert.Equal(2, u.findByManager("2").Rows.Count);
            // Moves b to department "1", which the next line reads back.
            Assert.Equal(100, u.Update(b, "孙七", "sunqi", "", Util.Encode("123456"), "1", "1", "1", DateTime.MinValue, 0, "", "", "", "", "", "", "127.0.0.1", 1, new Hashtable()).Code);
            Assert.Equal("1", u.findUser(b.ToString()).Rows[0]["DepartmentID"].ToString());
            // the 58-field staff form: height, department and social insurance changed, the rest left as they are
            Assert.Equal(100, new SystemUsers().upInfo("175", null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, "2",
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null, null, "社保", null, b));
            Assert.Equal("175|2|社保", string.Join("|", Q("Select Height, DepartmentID, SocialBase From System_Users Where UserID=" + b).Rows[0].ItemArray));
            // Expects exactly two history rows with ChangeType 1 recorded by user 1 for the two
            // new employees.
            Assert.Equal(2, Q("Select 1 From System_Users_History Where ChangeType=1 And OpUserID=1 And UserID IN(" + a + "," + b + ")").Rows.Count);
            long c = new SystemUsers().addInfo(null, null, null, null, null, null, null, null, "周八", null, null, null, null, null, null, null, null, null, null, null, "2",
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, "物业公司", null, null, null, null, null);   // the HR form: its work company is written with the employee
            // The work company argument ends up in the WorkCompany column of the new row.
            Assert.Equal("物业公司", Q("Select WorkCompany From System_Users Where UserID=" + c).Rows[0][0]);
            Assert.Equal(100, u.delete(a).Code);
            Assert.Empty(u.findUser(a.ToString()).Rows);
        }

        [Fact]
        public void J04_post_and_department_headcount()
        {
            TestSite.Request(1);
            new SystemDepartmentPost().add("2", "2", "2", "", "");
            // The post's OnPeopleNumber counts the two seeded members of department 2.
            Assert.Equal("2", new SystemDepartmentPost().findAll("2").Select("PostID='2'")[0]["OnPeopleNumber"].ToString());
            SystemUsers u = new SystemUsers();
            Assert.True(u.PostControl("2", "2", "0"));
            Assert.False(u.PostControl("2", "2", "3"));
            // Caps department 2 at 2 fixed persons. The OverDeptFixed checks below test against
            // that cap.
            Assert.Equal(100, new SystemDepartment().SaveFixedPersons(new Hashtable { { "@DepartmentID", "2" }, { "@FixedPersons", 2 } }).Code);
            Assert.True(u.OverDeptFixed("2", ""));
            Assert.False(u.OverDeptFixed("2", "3"));
            // 参数 1040051125/1 开启：离职中的员工 (FlowStatus 61，此前有过异动 6 和 4) 不计入编制
            DataSource.Execute("Insert Into System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) Values (1040051125, 1, N'不计离职人员', '1');"
                + " Update System_Users Set FlowStatus='61' Where UserID=3; Insert Into HR_ChangeDetail (UserID, TypeID) Values (3, 4), (3, 6), (3, 1)", null);
            // With the setting on, the departing user 3 is no longer counted: 2 − 1 = 1.
            Assert.Equal("1", new SystemDepartmentPost().findAll("2").Select("PostID='2'")[0]["OnPeopleNumber"].ToString());
            // At 1 person against a cap of 2, the department is no longer reported as over.
            Assert.False(u.OverDeptFixed("2", ""));
        }

        [Fact]
        public void J05_reset_password_by_sms_code_and_by_mail()
        {
            // No user in the session, as on the reset page before login.
            TestSite.Request();
            SystemUsers u = new SystemUsers();
            // Sends an SMS code to the phone and stores it in System_UserPermission for user 3.
            Assert.Equal(100, u.SendResetPassWord("13800000003").Code);
            string code = Q("Select CheckCode From System_UserPermission Where UserID=3").Rows[0][0].ToString();
            Assert.Contains(code, Q("Select MessageContent From CRM_MessageSend Where Destination='13800000003'").Rows[0][0].ToString());
            Assert.EndsWith("校验码错误", u.SendResetPassWord("13800000003", "x", "abc123").Summary);
            Assert.Equal(100, u.SendResetPassWord("13800000003", code, "abc123").Code);
            // A code already used to reset is rejected the second time.
            Assert.EndsWith("校验码已经失效！", u.SendResetPassWord("13800000003", code, "abc456").Summary);
            Assert.Equal(100, u.SendResetPassWord("13800000003").Code);
            // The two-argument form with a fresh code succeeds, so it checks the code without a
            // new password.
            Assert.Equal(100, u.SendResetPassWord("13800000003", Q("Select CheckCode From System_UserPermission Where UserID=3").Rows[0][0].ToString()).Code);
            // The password set with the first code is the one that logs in.
            Assert.Single(new SystemUsers().login("wangwu", Util.Encode("abc123")).Rows);

            TcpListener smtp = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port. The next line writes that port into the
            // mail setting, so the program sends its mail to this listener.
            smtp.Start();
            DataSource.Execute("Update System_ParamValue Set ParamValue='" + ((IPEndPoint)smtp.LocalEndpoint).Port + "' Where ParamTypeID=9010058001 And ParamValueID=4", null);
            Assert.Equal(100, u.SendResetPassWord("lisi", "lisi@localhost", "", 0).Code);
            // Blocks until the program connects and finishes one message.
            string mail = Receive(smtp);
            // Receive joins lines with "\n", so the body starts after the first blank line. It is
            // base64, and the line breaks are removed before decoding.
            string body = Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(mail.IndexOf("\n\n") + 2).Replace("\n", "")));
            Assert.Contains("system/PassWordReset.aspx?email=lisi@localhost&ac=", body);
            string checkCode = Q("Select P.CheckCode From System_UserPermission P Inner Join System_Users A On A.UserID=P.UserID Where A.Account='lisi'").Rows[0][0].ToString();
            // The link's ac value is the lowercase MD5 hash of the encrypted check code.
            Assert.Contains("&ac=" + System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(PublicFuction.Encrypt(checkCode), "MD5").ToLower(), body);
        }

        /// <summary>A one-mail SMTP server: returns the message.</summary>
        static string Receive(TcpListener l)
        {
            using (TcpClient c = l.AcceptTcpClient())
            {
                StreamReader r = new StreamReader(c.GetStream());
                StreamWriter w = new StreamWriter(c.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                // Greets first, because the client waits for the 220 before sending anything.
                w.WriteLine("220 test");
                string line, data = null;
                while ((line = r.ReadLine()) != null && !line.StartsWith("QUIT"))
                {
                    // Once DATA has been seen, every line except the lone "." is taken as message
                    // text and gets no reply.
                    if (data != null && line != ".") data += line + "\n";
                    else w.WriteLine(line.StartsWith("DATA") ? "354 go" : "250 ok");
                    // Starts collecting after the reply, so the DATA line itself is not part of
                    // the message.
                    if (line.StartsWith("DATA")) data = "";
                }
                // The listener serves one connection and is then stopped.
                l.Stop();
                return data;
            }
        }

        [Fact]
        public void J06_settings_desk_favourites_and_grid_columns()
        {
            TestSite.Request(1);
            new SystemUserSetting().Set("Skin", "blue");
            // Setting the same key again replaces the value instead of adding a second one.
            new SystemUserSetting().Set("Skin", "green");
            Assert.Equal("green", new SystemUserSetting().Get("Skin"));
            Assert.Equal(100, new SystemUserDeskWork().Save("101", "1"));
            Assert.Equal("职员管理", new SystemUserDeskWork().query().Rows[0]["MenuName"]);
            new SystemUserFavoriteMenu().AddFavoriteMenu(1, "101");
            // Adding the same favourite twice leaves a single row.
            new SystemUserFavoriteMenu().AddFavoriteMenu(1, "101");
            Assert.Single(new SystemUserFavoriteMenu().GetFavoriteMenu(1).Rows);
            BelleRia.Tools.Grid g = new BelleRia.Tools.Grid();
            // Saves changes to the first listed column, using the '∝'/'§' pair format with the
            // column's own ID.
            Assert.Equal(100, g.Save("ColumnID∝" + g.Query(101).Rows[0]["ColumnID"] + "§IsShow∝0§OrderID∝3").Code);
            Assert.Equal("Account", g.Query(101).Rows[0]["ColumnEN"]);
        }

        [Fact]
        public void J33_login_with_right_and_wrong_password()
        {
            TestSite.Request();
            Assert.Empty(new SystemUsers().login("admin", Util.Encode("wrong")).Rows);
            // A failed login leaves no user in the session, so UserID reads 0.
            Assert.Equal(0, SystemUsers.UserID);
            Assert.Single(new SystemUsers().login("admin", Util.Encode("123456")).Rows);
            // A successful login puts the user into the session of the current request.
            Assert.Equal(1, SystemUsers.UserID);
            Assert.Equal("lisi", new SystemUsers().Login("13800000002").Rows[0]["Account"]);
            Assert.Equal("总部/销售部", new SystemOnline().LoginAccount("lisi").Rows[0]["AncestorName"]);
            // The token issued for admin resolves back to the admin account.
            string token = SystemOnline.GetUserToken("admin", SystemCompany.Company.CompanyID).Token;
            Assert.Equal("admin", SystemOnline.CheckUserToken(token).Account);
        }

        [Fact]
        public void J34_online_and_logout()
        {
            TestSite.Request(1);
            SystemOnline o = new SystemOnline();
            Assert.Equal(100, o.UserLogin(1).Code);
            // UserLogin stores the new login log's ID, which is read here before the later
            // requests replace the context.
            long logID = SystemUsers.LogID;
            Assert.Single(o.OnlineTime().Rows);
            // A new POST request with user 1 replaces HttpContext.Current before Online is called.
            TestSite.Post(1, "default.aspx", "");      // the heartbeat of a page (from the client's address)
            Assert.Equal(100, o.Online().Code);
            SystemOperationLog log = new SystemOperationLog();
            Assert.True(log.UserIslogin("1"));
            new MainUIUtil().DeleteOnLineInfo("1");
            Assert.False(log.UserIslogin("1"));
            // Removing the online info writes a logout time into the login log row.
            Assert.IsType<DateTime>(Q("Select LogoutTime From System_LoginLog Where ID=" + logID).Rows[0][0]);
        }
    }
}

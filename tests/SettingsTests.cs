/*
 * Tests the system settings classes against the test database: company registration and titles,
 * parameters and their cache, login safety checks, the city tree, meeting rooms, notices,
 * developers, directories, versions, reminders, feedback and page helpers. Each test first sets up
 * a request through TestSite.Request, then drives the class and checks its ReturnCode or stored
 * rows; 100 is the result expected from a successful call and -1 from a refused one. Tests that
 * switch the parameter cache go through RestartCache, which resets a private static field of
 * SystemParamValue, and they put their settings back in a finally block.
 */
using System;
using System.Collections;
using System.Data;
using System.Web.UI.WebControls;
using BelleRia.Ado;
using BelleRia.Base;
using BelleRia.Business;
using Xunit;

namespace BelleRia.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Today's date as yyyy-MM-dd, the form that the notice add call takes.
        /// </summary>
        static string Today { get { return DateTime.Today.ToString("yyyy-MM-dd"); } }
        /// <summary>
        /// Discards the ReturnCode; the asserts after each call are what show whether the statement
        /// took effect.
        /// </summary>
        static void Sql(string sql) { DataSource.Execute(sql, null); }
        static void RestartCache()   // 901009/1 is read once per application start
        {
            // Clears _IsRunCache to an empty string so that the cache setting is read again; if
            // the field is renamed, GetField returns null and SetValue throws.
            typeof(SystemParamValue).GetField("_IsRunCache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, "");
        }

        [Fact]
        public void J20_company_register_and_titles()
        {
            TestSite.Request(1);
            // SystemCompany.Company is the shared instance for the current company, which has ID 1
            // here.
            Assert.Equal(1, SystemCompany.Company.CompanyID);
            SystemCompany sc = new SystemCompany();
            Assert.Equal(100, sc.Register("REG-1", "1", new DateTime(2030, 1, 1)));
            // update sets the company title that SystemCompany.Company.Title reports.
            Assert.Equal(100, sc.update(null, "深圳", "张三", "物业新系统", 1));
            Assert.Equal(100, sc.SystemConfig(new Hashtable { { "@SysTitle", "BelleRia OA 9" } }).Code);
            // Init reloads the shared instance, so Title shows the update made through another
            // SystemCompany object.
            SystemCompany.Company.Init();
            Assert.Equal("物业新系统", SystemCompany.Company.Title);
            Assert.Equal("BelleRia OA 9", sc.SysTitle);
            // GetCompanyInfo returns the registration code stored by Register.
            Assert.Equal("REG-1", sc.GetCompanyInfo().Rows[0]["Register"]);
        }

        [Fact]
        public void J21_J22_parameters_with_the_cache_off_and_on()
        {
            TestSite.Request(1);
            SystemParamValue spv = new SystemParamValue();
            // After this add, type 23 has three values, as both getValues and the cached
            // queryParam show.
            Assert.Equal(100, spv.add("23", "制度", "3", "3", "0"));
            Assert.Equal(3, new SystemParamType().getValues("23").RowsCount);
            // Turning the cache on only takes effect after RestartCache.
            spv.SetParamValue(901009, 1, "1");
            RestartCache();
            try
            {
                Assert.Equal(3, spv.queryParam(23).Rows.Count);
                Assert.Equal(100, spv.SetParamValue(901001, 20, "1").Code);
                Assert.Equal("1", spv.getParamValue("901001", "20"));
                // An unknown type gives an empty table rather than an error.
                Assert.Equal(0, spv.queryParam(99999).Rows.Count);
            }
            finally { spv.SetParamValue(901009, 1, "0"); spv.SetParamValue(901001, 20, "0"); RestartCache(); }
            // With the cache off again, the value reset in the finally block is seen at once.
            Assert.Equal("0", spv.getParamValue("901001", "20"));
        }

        [Fact]
        public void J21_company_value_overrides_the_system_value()
        {
            TestSite.Request(1);
            // System-wide values 1 and 2 for type 555.
            Sql("INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue) VALUES (555, 1, 'a'), (555, 2, 'c')");
            // A company-7 value for ParamValueID 1 takes the place of the system value in company
            // 7's list, which keeps two items.
            Sql("INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue, CompanyID) VALUES (555, 1, 'b', '7')");
            DataTable dt = new SystemParamValue().GetParamItem("555", 2, "", "7", true);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("b", dt.Select("ParamValueID=1")[0]["ParamValue"]);
            // A value held only by company 8 does not join company 7's list.
            Sql("INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue, CompanyID) VALUES (555, 3, 'x', '8')");
            Assert.Equal(2, new SystemParamValue().GetParamItem("555", 2, "", "7", true).Rows.Count);   // not company 8's value
        }

        [Fact]
        public void J22_short_message_check_needs_leaving_allowed()
        {
            TestSite.Request(1);
            SystemParamValue spv = new SystemParamValue();
            // update2 is run against the row of type 30350017.
            long id = Convert.ToInt64(spv.selectParam(" And ParamTypeID=30350017").Rows[0]["ID"]);
            spv.SetParamValue(10000000, 76, "0");
            // With 10000000/76 at "0", update2 refuses with -1; at "1", the same change returns
            // 100.
            Assert.Equal(-1, spv.update2(null, "1", null, null, id));
            spv.SetParamValue(10000000, 76, "1");
            Assert.Equal(100, spv.update2(null, "1", null, null, id));
            // Puts the row's value back to "0".
            spv.update2(null, "0", null, null, id);
        }

        [Fact]
        public void J23_login_safety_MAC_whitelist_and_referer()
        {
            TestSite.Request(1);
            SystemParamValue spv = new SystemParamValue();
            Assert.Equal(100, spv.setSafety("1", "1", "10.0.0.1", "10.0.0.255"));
            // The IP range is stored as given and read back by key, here endIP.
            Assert.Equal("10.0.0.255", spv.getSafety("endIP"));
            SystemMAC mac = new SystemMAC();
            Assert.True(mac.Add("00-11-22-33-44-55").Code > 0);
            // An added MAC passes with an empty message.
            Assert.Equal("", mac.CheckMAC("00-11-22-33-44-55", "admin"));
            // The first check of an unknown MAC reports a first visit and the second reports that
            // it is not yet reviewed, so the first check keeps a record of the MAC.
            Assert.Contains("首次访问", mac.CheckMAC("66-77-88-99-AA-BB", "admin"));
            Assert.Contains("还未被审核", mac.CheckMAC("66-77-88-99-AA-BB", "admin"));
            // SetChkMac updates the static ChkMac flag, which is set back to 0 before the test
            // leaves.
            mac.SetChkMac(1);
            Assert.True(SystemMAC.ChkMac);
            mac.SetChkMac(0);
            Assert.False(SecurityHelper.CheckReferer());   // no Referer
        }

        [Fact]
        public void J24_city_under_a_province()
        {
            TestSite.Request(1);
            SystemNationalCity nc = new SystemNationalCity();
            Assert.Equal(100, nc.TreeAdd("0001", "广东省", 1, 1).Code);
            // The new node's area code is generated, so it is looked up by name under its parent.
            string gd = nc.GetTreeNode("0001").Select("AreaName='广东省'")[0]["AreaCode"].ToString();
            Assert.Equal(100, nc.TreeAdd(gd, "深圳市", 1, 1).Code);
            string sz = nc.GetTreeNode(gd).Rows[0]["AreaCode"].ToString();
            // Get on the city joins in its parent's name.
            Assert.Equal("广东省", nc.Get(sz).Rows[0]["ParentAreaName"]);
            Sql("UPDATE System_Users SET City='" + sz + "' WHERE UserID=1");
            // A city that a user's City field refers to cannot be deleted; once that field is
            // cleared, the delete goes through.
            Assert.Equal(-1, nc.TreeDelete(sz).Code);
            Sql("UPDATE System_Users SET City=NULL WHERE UserID=1");
            Assert.Equal(100, nc.TreeDelete(sz).Code);
            Assert.Equal(100, nc.TreeAdd(gd, "广州市", 2, 1).Code);
            Assert.Equal("2", nc.Get(gd).Rows[0]["ChildMaxOrderID"].ToString());   // the highest order of its cities
            Assert.Equal(-1, nc.TreeDelete(gd).Code);                              // a province with cities stays
        }

        [Fact]
        public void J25_J26_meeting_rooms_and_announcements()
        {
            TestSite.Request(1);
            SystemMeetingRoom mr = new SystemMeetingRoom();
            Assert.Equal(100, mr.add("一号会议室", "1", "投影仪", null));
            // findAll loads the rooms, and fieldByName then reads the current row, which is the
            // only room here.
            mr.findAll();
            Assert.Equal("空闲", mr.fieldByName("RoomStatusName"));
            // The ID passed to update comes from that same current row.
            Assert.Equal(100, mr.update(null, "2", null, "维修", Convert.ToInt64(mr.fieldByName("ID"))));
            SystemPublish sp = new SystemPublish();
            // add returns the new notice ID and gives the attached file ID through the out
            // parameter.
            long fileId, pid = sp.add("1", "放假通知", "国庆放假", Today, "7", out fileId);
            Assert.Equal("通知", sp.findByDay().Select("Title='放假通知'")[0]["TypeName"]);
            // The file-based add overload returns the next ID, pid + 1, because no other notice is
            // inserted in between.
            Assert.Equal(pid + 1, sp.add("2", "规章", Today, "30", "doc", "/rules.doc"));
        }

        [Fact]
        public void J27_J28_developers_files_and_directories()
        {
            TestSite.Request(1);
            int id = new SystemDeveloper().add("万科", "王_石", "深圳", "0755", null, null, "0", "2020-01-01");
            // EscapeLikeStr makes "_" literal, so only the developer whose name contains an
            // underscore matches, rather than every name.
            Assert.Single(new SystemDeveloper().find(null, PublicFuction.EscapeLikeStr("_"), null, null, null).Rows);
            Assert.True(new SystemDeveloper().deleteAll("") < 0);                    // IN (): a syntax error, as on SQL Server
            SystemDeveloperFile df = new SystemDeveloperFile();
            Assert.Equal(100, df.add(id.ToString(), "1", "9001"));
            // update finds the file row by the ID read back from find.
            Assert.Equal(100, df.update(id.ToString(), "1", "9002", Convert.ToInt64(df.find(id).Rows[0]["ID"])));
            // FileID comes back as a long, hence 9002L.
            Assert.Equal(9002L, df.find(id).Rows[0]["FileID"]);
            Assert.Equal(100, new SystemDirectory().add("制度文件", "2", "1", "1", null, null, null, 1));
            // The new directory is found one level below Root.Childs[0], whose FileSum is 1.
            DirItem root = new DirTree("View", null).Root.Childs[0];
            Assert.Equal("制度文件", root.Childs[0].DirName);
            Assert.Equal(1, root.FileSum);
            // The child row 2802 is inserted before its parent 2801.
            Sql("INSERT INTO Administration_Archives (ArchivesID, ArchivesName, FatherArchivesID, Layer) VALUES (2802, N'合同', 2801, 2), (2801, N'行政', 0, 1)");
            Assert.Equal("合同", new ACatologTree().Root.getById(2801).Childs[0].ArchivesName);   // 子目录先于父目录读出
        }

        [Fact]
        public void J29_client_versions_and_upgrade_log()
        {
            TestSite.Request(1);
            SystemVersion sv = new SystemVersion();
            Assert.Equal(100, sv.AddVersion("物业通", "1.0.1", "2", 501, "/app/1.0.1.apk", 1, "首发").Code);
            // The filter is key∝value pairs joined by §, with VersionName left empty.
            DataTable v = sv.GetVersion("SoftName∝物业通§VersionName∝");
            // An empty filter returns every version, so at least the one just added.
            Assert.True(sv.GetVersion("").Rows.Count > 0);
            long id = Convert.ToInt64(v.Rows[0]["ID"]);
            Assert.Equal(100, sv.UpdateVersion(id.ToString(), "物业通", "1.0.2", "2", 0, "", 0, "修复").Code);
            Assert.Equal("1.0.2", sv.GetVersion(id).Rows[0]["VersionName"]);
            long logId;
            SystemUpgradeLog ul = new SystemUpgradeLog();
            // Add hands back the new log ID through logId, which Update and Query then use.
            ul.Add(1, "1.0.2", 1, "升级", "1", 1, Guid.NewGuid().ToString(), 1, 0, 30, "即将升级", "", out logId);
            Assert.Equal(100, ul.Update(logId, 2, 1, "").Code);
            // IsUpgradeSuccess is read back as an int.
            Assert.Equal(1, ul.Query(logId).Rows[0]["IsUpgradeSuccess"]);
        }

        [Fact]
        public void J30_reminders_and_home_overview()
        {
            TestSite.Request(1);
            // Puts user 1 in role 9, the role the reminder is set for, so the overview counts the
            // reminder for user 1.
            Sql("INSERT INTO System_RoleUser (RoleID, UserID) VALUES (9, 1)");
            SystemWakeSetup ws = new SystemWakeSetup();
            Assert.Equal(100, ws.add("1", "9", "管理员", "0", "10"));
            int timeType, days;
            // GetWakeSetting reads back the day count given to add, 10.
            ws.GetWakeSetting(1, out timeType, out days);
            Assert.Equal(10, days);
            Assert.Equal(1, ws.DeskOverviewProc("1").Rows[0]["WakeCount"]);
            // A type "56" reminder with time type "2" and no day count.
            Assert.Equal(100, ws.add("56", "9", "管理员", "2", ""));
            // For this setting the end date is the last day of the current month: the 1st, plus
            // one month, minus one day, so a day in a 30-day month gives its 30th.
            Assert.Equal(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd"), ws.GetContractWakeEndDate("56", "1"));
        }

        [Fact]
        public void J31_J32_feedback_and_short_url()
        {
            TestSite.Request(1);
            Sql("INSERT INTO System_App_Feedback (Title, UserID, Status) VALUES ('闪退', 1, 1)");
            Sql("INSERT INTO Wygl_Charge_ShortUrl (Url) VALUES ('http://pay.local/bill?id=7')");
            SystemFeedback fb = new SystemFeedback();
            // Status 1 lists the unhandled feedback, shown with its status name.
            NSList<SystemFeedbackEntiy> list = fb.GetList(new SystemFeedbackQuery { Status = 1, PageSize = 10 });
            Assert.Equal("未处理", list[0].StatusName);
            Assert.Equal(100, fb.ChangeStatus(list[0].ID, 2).Code);
            // After the record moves to status 2, it no longer matches the status-1 query.
            Assert.Equal(0, fb.GetList(new SystemFeedbackQuery { Status = 1, PageSize = 10 }).RecodeCount);
            Assert.Equal("http://pay.local/bill?id=7", new Go().GetShortUrl(1).Rows[0]["Url"]);
        }

        [Fact]
        public void J80_J81_page_helpers_and_list_controls()
        {
            // Each login starts on a fresh request, so one user's session does not carry into the
            // next check.
            System.Web.HttpContext ctx = TestSite.Request();
            new SystemUsers().login("lisi", Util.Encode("123456"));
            Assert.False(new PublicFrame(ctx.Session).IsSuperOperator());
            ctx = TestSite.Request();
            new SystemUsers().login("admin", Util.Encode("123456"));
            Assert.True(new PublicFrame(ctx.Session).IsSuperOperator());
            // PopMsg writes an alert script into the response output captured by TestSite.Output.
            PublicFuction.PopMsg("保存成功");
            Assert.Contains("alert(\"保存成功\")", TestSite.Output.ToString());
            // A role row for BindData to list, shown by name with its RoleID as the value.
            Sql("INSERT INTO System_Roles (RoleID, RoleName, OrderID) VALUES (9, N'管理员', 1)");
            DropDownList roles = new DropDownList(), types = new DropDownList();
            new BindData(null, roles, 2);
            Assert.Equal("9", roles.Items.FindByText("管理员").Value);
            new BindData("12", types, 1, "2");
            Assert.Equal("停用", types.SelectedItem.Text);
            // Called with nulls, BindProvince must not write the system warning text to the
            // output.
            BindData.BindProvince(null, new DropDownList(), null);
            Assert.DoesNotContain("系统警告", TestSite.Output.ToString());
            Assert.Contains("综合预收款", new ControlsHelper().GetComboPreChargeItem());
            // A new request has no UserID in its session, so CheckSession returns false and sets
            // the redirect checked on the next line.
            Assert.False(PublicFuction.CheckSession(TestSite.Request().Session["UserID"]));
            Assert.True(System.IO.File.Exists(TestDatabase.Root + "/site" + System.Web.HttpContext.Current.Response.RedirectLocation));   // timeout.htm ships with the site
        }
    }
}

/*
 * Drives the organization code: department trees, roles with their menu, control, API and
 * charge-item rights, user data scopes, salary visibility, menus, desks and main UI settings.
 * Small static helpers seed rows and wrap the calls under test; Sql fails a test on any code but
 * 100, and Dep creates a department when given row ID 0. Each test switches the acting user with
 * TestSite.Request, so setup runs as user 1 before the checks run as another user, and that order
 * matters.
 */
using System.Collections;
using System.Data;
using System.Linq;
using BelleRia.Ado;
using BelleRia.Base;
using BelleRia.Business;
using Xunit;

namespace BelleRia.Tests
{
    public class OrgTests
    {
        /// <summary>
        /// Fails the test unless the statement returns Code 100; Rows and Id do not check codes.
        /// </summary>
        static void Sql(string sql) { Assert.Equal(100, DataSource.Execute(sql, null).Code); }
        static DataTable Rows(string sql) { DataTable dt = new DataTable(); DataSource.Query(sql, null, dt); return dt; }
        static long Id(string sql) { return System.Convert.ToInt64(Rows(sql).Rows[0][0]); }
        /// <summary>
        /// Adds an active user in department 1 with a type-1 permission row but no department
        /// rights, which the last check of the department test relies on.
        /// </summary>
        static void User(long id) { Sql("INSERT INTO System_Users (UserID, Account, UserName, DepartmentID, UserStatus) VALUES (" + id + ",'u" + id + "','User" + id + "',1,'1') INSERT INTO System_UserPermission (UserID, Type) VALUES (" + id + ",'1')"); }
        /// <summary>
        /// Row ID 0 creates a department; an existing row's ID updates that row, which can renumber
        /// it through a new DepartmentID.
        /// </summary>
        static int Dep(long id, string no, string father) { return new SystemDepartment().Save(new Hashtable { { "@ID", id }, { "@DepartmentID", no }, { "@DepartmentName", "D" + no }, { "@FatherDepartmentID", father } }).Code; }
        static int Status(string dep, string status) { return new SystemDepartment().SetStatus(new Hashtable { { "@DepartmentID", dep }, { "@Status", status }, { "@UserID", "1" } }).Code; }
        /// <summary>
        /// Reads the new RoleID back by name, so role names must be unique within a test.
        /// </summary>
        static long Role(string name) { new SystemRoles().add(name, "", "1", "1", "", "", "1"); return (long)new SystemRoles().query(" And A.RoleName='" + name + "'").Rows[0]["RoleID"]; }
        /// <summary>
        /// Every item gets ViewRight 1; MenuRight is a five-character flag string.
        /// </summary>
        static MenuItem Item(string id, string right, params MenuItem[] childs) { return new MenuItem { MenuId = id, MenuRight = right, ViewRight = 1, Childs = childs }; }

        [Fact]
        public void J07_J08_department_tree_move_disable_and_visibility()
        {
            TestSite.Request(1);
            // Three saves that each return 100: 71 and 72 under 1, and 73 under 71.
            Assert.Equal(300, Dep(0, "71", "1") + Dep(0, "72", "1") + Dep(0, "73", "71"));
            long id71 = Id("SELECT ID FROM System_Department WHERE DepartmentID='71'");
            Assert.Equal(-3, Dep(id71, "71", "73"));                                  // not under its own child
            Assert.Equal(100, Dep(id71, "71", "72"));                                 // moves 71 with 73 under 72
            DataRow d73 = new SystemDepartment().findDepName("73").Rows[0];
            // AncestorID lists the path from the root, Layer counts that path including 73 itself
            // (1, 72, 71, 73 gives 4), and AncestorName joins the names with >.
            Assert.Equal("|1|72|71|4总部>D72>D71>D73", d73["AncestorID"] + d73["Layer"].ToString() + d73["AncestorName"]);
            Assert.Contains("ID:\"73\"", new SystemDepartment().GetJson("All"));
            Assert.Single(new SystemDepartment().queryDepartmentLike("73").Rows);   // the creator's rights reach it
            // Gives 71 a manager row for user 7000 and a disabled staff member 7002, so the
            // renumbering below has rows to carry.
            Sql("INSERT INTO System_UserDepartmentManage (UserID, DepartmentID) VALUES (7000, '71') INSERT INTO System_Users (UserID, Account, DepartmentID, UserStatus) VALUES (7002, 'u7002', 71, '0') INSERT INTO System_UserDepartment (UserID, DepartmentID) VALUES (7002, 71)");
            Assert.Equal(100, Dep(id71, "74", "72"));                                 // renumbered: child, staff, rights and manage rows follow
            // 73's father and ancestor path now carry 74: father 74, then |1|72|74|.
            Assert.Equal("74|1|72|74|", Rows("SELECT FatherDepartmentID + AncestorID FROM System_Department WHERE DepartmentID='73'").Rows[0][0]);
            Assert.Equal(4, Rows("SELECT 1 FROM System_UserDepartmentRight WHERE UserID=1 AND DepartmentID='74' UNION ALL SELECT 1 FROM System_UserDepartmentManage WHERE DepartmentID='74'"
                + " UNION ALL SELECT 1 FROM System_Users WHERE UserID=7002 AND DepartmentID=74 UNION ALL SELECT 1 FROM System_UserDepartment WHERE UserID=7002 AND DepartmentID=74").Rows.Count);
            // Renumbered back to 71 for the rest of the test.
            Assert.Equal(100, Dep(id71, "71", "72"));
            Assert.Equal(100, Status("71", "0"));
            // Disabling 71 is expected to disable its child 73 as well.
            Assert.Equal(0, new SystemDepartment().findDepName("73").Rows[0]["Status"]);
            Assert.Equal(-2, new SystemDepartment().HistoryInsert("71", "Status", "0", (EDepartmentHistoryChangeType)1, "", "").Code);
            Assert.Equal(100, new SystemDepartment().Remove("71", "2026-12-31").Code);
            // After Remove, 72 shows no children in the tree.
            Assert.Empty(new SystemDepartment().GetTree(new Hashtable { { "@ParentID", "72" } }).Rows);
            Assert.Equal(100, new SystemDepartment().delete(id71));                   // deletes 71 with 73
            Assert.Empty(Rows("SELECT * FROM System_Department WHERE DepartmentID IN ('71','73')").Rows);
            User(7001);
            Assert.Equal(-1, Status("1", "0"));                                       // staff still in it
            TestSite.Request(7001);
            Assert.Empty(new SystemDepartment().queryDepartmentLike("72").Rows);     // no department rights
        }

        [Fact]
        public void J07_added_department_takes_its_tree_fields_from_its_father()
        {
            TestSite.Request(1);
            // 74 is created under 1 through Save, so it has no order value.
            Assert.Equal(100, Dep(0, "74", "1"));
            Assert.Equal(100, new SystemDepartment().add("75", "D75", "74", null, null, null, null, "2", null, null));
            DataRow d75 = new SystemDepartment().findDepName("75").Rows[0];
            // Layer 3 covers 1, 74 and 75; the last three digits of OrderStr are 002, the order
            // argument 2 padded the same way as 76's below.
            Assert.Equal("|1|74|3总部>D74>D75001000002", d75["AncestorID"] + d75["Layer"].ToString() + d75["AncestorName"] + d75["OrderStr"]);
            Assert.Equal("74", new DepartmentTree1().findParentById("75").DepartmentId);
            // Each add returns 100, so 200 means both top-level saves succeeded.
            Assert.Equal(200, new SystemDepartment().add("76", "D76", "", null, null, null, null, "2", null, null) + Dep(0, "77", ""));   // top level: no father
            DataRow d76 = new SystemDepartment().findDepName("76").Rows[0], d77 = new SystemDepartment().findDepName("77").Rows[0];
            // With no father, AncestorName is the department's own name only; 76, added with order
            // 2, gets OrderStr 002, and 77, saved through Save, gets 000.
            Assert.Equal("D76002D77000", d76["AncestorName"] + d76["OrderStr"].ToString() + d77["AncestorName"] + d77["OrderStr"]);
            Assert.Equal(100, Dep(0, "78", "1"));
            // Worked case: 74 is set to layer 4, so its child 75 becomes 5, while 78 under the
            // same father keeps 2.
            new SystemDepartment().UpdateLayer(Id("SELECT ID FROM System_Department WHERE DepartmentID='74'"), "1", 4);   // 74 and its subtree only
            Assert.Equal("74:4,75:5,78:2", string.Join(",", Rows("SELECT DepartmentID + ':' + CAST(Layer AS varchar(5)) FROM System_Department WHERE DepartmentID IN ('74','75','78') ORDER BY DepartmentID").Select().Select(r => r[0])));
        }

        [Fact]
        public void J09_deleted_role_takes_its_rights_members_posts_and_managers_along()
        {
            TestSite.Request(1);
            long role = Role("Gone");
            // One row in each table that refers to a role, so the delete has all four kinds to
            // remove.
            Sql("INSERT INTO System_RoleRight (RoleID, MenuID, MenuRight) VALUES (" + role + ", '9010', '11111') INSERT INTO System_RoleUser (RoleID, UserID) VALUES (" + role + ", 1) "
                + "INSERT INTO System_RolesPost (RoleID, PostID) VALUES (" + role + ", '2') INSERT INTO System_RoleManager (RoleID, UserID) VALUES (" + role + ", 1)");
            // delete takes the System_Roles row ID, not the RoleID.
            Assert.Equal(100, new SystemRoles().delete(Id("SELECT ID FROM System_Roles WHERE RoleID=" + role)));
            Assert.Equal(role, Role("Next"));                                         // the next role takes the same RoleID
            // Checked after Next exists: the reused RoleID must not pick up the deleted role's
            // rows.
            Assert.Empty(Rows("SELECT RoleID FROM System_RoleRight WHERE RoleID=" + role + " UNION ALL SELECT RoleID FROM System_RoleUser WHERE RoleID=" + role
                + " UNION ALL SELECT RoleID FROM System_RolesPost WHERE RoleID=" + role + " UNION ALL SELECT RoleID FROM System_RoleManager WHERE RoleID=" + role).Rows);
        }

        [Fact]
        public void J09_J10_J11_J12_role_with_menu_rights_and_members()
        {
            TestSite.Request(1);
            Sql("INSERT INTO System_Menu (MenuID, MenuName, FatherMenuID, Layer) VALUES ('9010','Org','',1),('901010','Deps','9010',2),('901020','Roles','9010',2)");
            long role = Role("Org admins");
            // Three items go in, with 901020 given 00000, yet only two rows are expected under
            // 9010.
            new SystemRoleRight().batchSet(role.ToString(), new MenuTree { Root = Item("9010", "10000", Item("901010", "11011"), Item("901020", "00000")) });
            Assert.Equal(2, Rows("SELECT * FROM System_RoleRight WHERE MenuID LIKE '9010%'").Rows.Count);
            User(7101); User(7102);
            // add reports 100 and Add reports a positive code; both put a user in the role.
            Assert.Equal(100, new SystemRoleUser().add(role.ToString(), "7101").Code);
            Assert.True(new SystemRoleUser().Add((int)role, "7102", 1).Code > 0);
            int count;
            Assert.Equal(2, new SystemRoleUser().GetByQuery(1, 10, " And A.RoleID=" + role, "", out count).Rows.Count);
            // The key is the role and the user joined by |.
            Assert.True(new SystemRoleUser().Delete(role + "|7102", 1).Code > 0);
            new SystemRoleUser().UpdateAreaInfo(role.ToString(), "7101", "2,9999,1");
            new SystemRoleUser().UpdateAreaInfo(role.ToString(), "7101", "clean");   // the login's repair: drops the departments that no longer exist
            // Worked case: 2,9999,1 was stored, and after clean only 1,2 is left, in ascending
            // order.
            Assert.Equal("1,2", Rows("SELECT DepartmentIDList FROM System_RoleUser WHERE UserID=7101").Rows[0][0]);
            // Links a page of menu 901010 to a Save control the role may use; each insert takes
            // the newest ID from the table before it.
            Sql("INSERT INTO UI_Page (MenuID, PageName) VALUES ('901010','Dep.aspx') INSERT INTO UI_Controls (PageID) SELECT MAX(PageID) FROM UI_Page "
                + "INSERT INTO UI_ControlProperty (ControlID, PropertyValue) SELECT MAX(ControlID), 'Save' FROM UI_Controls INSERT INTO ui_ControlRoleRights (ControlID, RoleID) SELECT MAX(ControlID), " + role + " FROM UI_Controls");

            TestSite.Request(7101);
            Authorization right = new Authorization("901010");
            // Rights come from the 11011 string saved for 901010, with Add as the one flag
            // expected off.
            Assert.True(right.Read && right.Modify && !right.Add && right.Delete);
            // ViewRight 1, set by Item, is expected back as Department.
            Assert.Equal(EViewRight.Department, new SystemRoleRight().GetViewRight(7101, "901010"));
            Assert.True(SystemRoleRight.VerifyFunctionIDRight("901010", "Dep.aspx", "Save", 7101));
            Assert.Equal(2, new SystemMenu().query(7101, "9010").Rows.Count);
            Assert.Contains("Deps", new MainUIUtil().GetMenuJson(new Hashtable()));

            System.Web.HttpContext refused = TestSite.Request(7102);                // removed from the role
            Assert.False(new Authorization("901010").Read);
            // The failed Authorization check is expected to redirect the response to the no-power
            // page.
            Assert.Equal("/noPower.aspx", refused.Response.RedirectLocation);
            Assert.True(System.IO.File.Exists(TestDatabase.Root + "/site" + refused.Response.RedirectLocation));   // the page ships with the site

            TestSite.Request(1);
            // Copy makes a role named with the copy suffix, with its own set of rights rows.
            Assert.Equal(100, new SystemRoles().Copy(Id("SELECT ID FROM System_Roles WHERE RoleID=" + role)).Code);
            Assert.Equal(2, Rows("SELECT * FROM System_RoleRight R, System_Roles S WHERE R.RoleID=S.RoleID AND S.RoleName='Org admins-复制'").Rows.Count);
            Assert.True(new SystemRoles().DataSyncRolesPostSetting(role.ToString(), "2") > 0);
            // After linking post 2, queryPost returns the post name and ID joined by &.
            Assert.Equal("专员&2", new SystemRoles().queryPost(role.ToString()));
            new SystemRoles().DataSyncRolesPostRight("1", "1", "1", "2", "7102");    // 7102 becomes 专员 and takes its roles
            Assert.Single(new SystemRoleUser().queryRole("7102").Rows);
        }

        [Fact]
        public void J13_J14_control_api_charge_and_company_rights()
        {
            TestSite.Request(1);
            long role = Role("Cashiers");
            Sql("INSERT INTO System_Menu (MenuID, FatherMenuID) VALUES ('9110',''),('911010','9110') INSERT INTO System_Page (MenuID, PageName) VALUES ('911010','Bill.aspx') "
                + "INSERT INTO System_PageControlItems (PageID, ControlName) SELECT MAX(PageID), 'btnRefund' FROM System_Page");
            long item = Id("SELECT MAX(ID) FROM System_PageControlItems");
            // The string is the control item's ID followed by two flags; the test expects
            // ModifyRight 0 back.
            Assert.True(new System_PageControlRoleRights().Save((int)role, item + ",1,0").Code > 0);
            DataRow ctl = new System_PageControlRoleRights().Get((int)role, "9110").Rows[0];
            Assert.Equal("btnRefund0", ctl["ControlName"].ToString() + ctl["ModifyRight"]);
            Sql("INSERT INTO System_APICode (Code, ModuleNo) VALUES ('C01','91'),('C02','91')");
            Assert.True(new SystemRoleAPI().SaveRoleAPIRight((int)role, "C02").Code > 0);
            // Queried with 9-1, exactly one row is expected to carry permission: the C02 just
            // granted.
            Assert.Single(new SystemRoleAPI().GetAPICodeByModule("9-1", (int)role).Select("HasPermission=1"));
            Assert.Equal("C01,C02", new SystemRoleAPI().GetCodesByModule("91"));
            // Role 9999 does not exist, so the save is refused with a message in Summary.
            Assert.Contains("角色不存在", new SystemRoleAPI().SaveRoleAPIRight(9999, "C01").Summary);
            Sql("INSERT INTO Wygl_Charge_ChargeItem (ChargeItemName) VALUES ('Fee'),('Water')");
            // From 1,2,x two rows are expected, so x adds none.
            Assert.True(new SystemRoleChargeItem().Insert(role, "1,2,x").Code > 0);
            Assert.Equal(2, new SystemRoleChargeItem().findByRId(role.ToString()).Rows.Count);
            new SystemRoleChargeItem().AddChargeCheck("1,2", role);
            Assert.Equal("1,2", new SystemRoleChargeItem().GetChargeCheckValue(role).Rows[0]["TypeValue"]);

            Sql("INSERT INTO Service_ServerUpgradeConfig (CompanyID, SystemID) VALUES ('9','9')");
            // Company permissions are read by this config row ID, while batchSet below is keyed by
            // company and system 9.
            string cfg = Rows("SELECT ID FROM Service_ServerUpgradeConfig WHERE CompanyID='9'").Rows[0][0].ToString();
            new system_CompanyPermission().batchSet("9", "9", new MenuTree { Root = Item("9110", "11111", Item("911010", "00000")) });
            Assert.Equal("9110", new system_CompanyPermission().QueryPermission(cfg).Rows[0]["MenuID"]);
            // The encoded string carries the two menus 9120 and 9130, and both are expected as
            // rows afterwards.
            Assert.Equal(100, new system_CompanyPermission().UpdateFromTargetMenu(cfg, "id&f=MenuID∝MenuName&value=9120∝Desk§9130∝Mail&end").Code);
            Assert.Equal(2, new system_CompanyPermission().QueryPermission(cfg).Select("MenuID IN ('9120','9130')").Length);
        }

        [Fact]
        public void J15_J16_user_data_scope_business_and_salary_visibility()
        {
            TestSite.Request(1);
            User(7201); User(7202);
            Assert.Single(new SystemUserPermission().findByUser("", "1").Select("UserID=7201"));   // by type alone
            Assert.Empty(new SystemUserPermission().findByUser("", "0").Select("UserID=7201"));
            // Grants department 1 to both users in the DocDepartmentsID column.
            new SystemUserPermission().SetUserPower(new Hashtable { { "@DepartmentID", "1" }, { "@UserIDs", "7201,7202" }, { "@ColumnName", "DocDepartmentsID" } });
            // The ID comes back wrapped in single quotes.
            Assert.Equal("'1'", new SystemUserPermission().getDocDepartmentsID("7201"));
            new SystemUserPermission().DelUserPower(new Hashtable { { "@DepartmentID", "1" }, { "@UserIDs", "7202" }, { "@ColumnName", "DocDepartmentsID" } });
            // With 7202 taken off again, 7201 is the only test user left holding the right.
            Assert.Single(new SystemUserPermission().queryDepartmentUserPower("1", "DocDepartmentsID").Select("UserID>=7201"));
            Assert.Equal(100, new SystemUserPermission().SetUserRight(7201).Code);
            // Moves 7202 out of department 1 before giving it manage rights there.
            Sql("UPDATE System_Users SET DepartmentID = 0 WHERE UserID = 7202");
            new SystemUserPermission().SetUserPower(new Hashtable { { "@DepartmentID", "1" }, { "@UserIDs", "7202" }, { "@ColumnName", "ManageDepartmentsID" } });
            Assert.Equal(100, new SystemUserPermission().SetUserRight(7202).Code);   // '1' kept quoted: the head office and all under it
            Assert.Single(Rows("SELECT 1 FROM System_UserDepartmentRight WHERE UserID=7202 AND DepartmentID='1'").Rows);
            TestSite.Request(7201);
            // Saves for the current user 7201.
            Assert.Equal(100, new SystemUserDepartmentManage().Save(new Hashtable { { "@DepartmentIDs", "1" } }).Code);
            Assert.Equal("总部", new SystemUserDepartmentManage().Query(7201).Rows[0]["DepartmentName"]);
            Assert.Equal("1", new SystemDepartment().TeeeQueryManage("0").Rows[0]["DepartmentID"]);

            // From 2,x only business 2 is expected to be stored.
            Assert.True(new SystemUserBusinessRight().Add(7202, "2,x").Code > 0);
            Assert.Equal("工程维修", new SystemUserBusinessRight().Query(7202).Rows[0]["BusinessName"]);
            Assert.True(new SystemPostBusiness().Save(new Hashtable { { "@PostID", "1" }, { "@GroupsTypeID", "1" }, { "@BusinessIDs", "1,2" } }).Code > 0);
            DataTable post = new SystemPostBusiness().Query(" And A.PostID='1'");
            Assert.Equal("经理", post.Rows[1]["PostName"]);
            // Deleting one of the post's two business links leaves one in its business tree.
            Assert.True(new SystemPostBusiness().Delete(post.Rows[0]["ID"].ToString()).Code > 0);
            Assert.Single(new SystemPostBusiness().QueryBusinessTree("1").Rows);
            new SystemUserPostType().Add(7201, "1");                                  // 7201 sees the salary levels of post type 1 only
            DataTable pay = new DataTable();
            pay.Columns.Add("PostType", typeof(int)); pay.Columns.Add("SalaryLevelName");
            pay.Rows.Add(1, "L1"); pay.Rows.Add(2, "L2");
            // Worked case: 7201 holds post type 1, so the L1 row stays as it is and the type-2
            // row's level becomes ***.
            new SystemUserPostType().FmtUserPostType(pay);
            Assert.Equal("L1***", pay.Rows[0][1] + "" + pay.Rows[1][1]);
            Sql("INSERT INTO HR_SalaryWell (WellName) VALUES ('Office')");
            Assert.True(HRUserSalaryWell.IsUserWellRight);
            new HRUserSalaryWell().Add(7201, "1");
            Assert.Equal("Office", new HRUserSalaryWell().Query(7201).Rows[0]["WellName"]);
        }

        [Fact]
        public void J17_J18_J19_user_menus_desk_and_main_ui_settings()
        {
            TestSite.Request(1);
            Sql("INSERT INTO System_Menu (MenuID, MenuName, FatherMenuID, Layer) VALUES ('7701','Mobile','',1),('770101','Scan','7701',2) INSERT INTO System_Module (MenuID, MenuName) VALUES ('NMPS','App') INSERT INTO System_ModuleMenu (ModuleID, MenuID) VALUES ('NMPS','7701')");
            long role = Role("Mobile users");
            // Here batchSet gets a bare root MenuItem instead of a MenuTree.
            new SystemRoleRight().batchSet(role.ToString(), Item("7701", "10000", new MenuItem { MenuId = "770101", MenuRight = "10000" }));   // an item without ViewRight
            // HomePage 2 is expected to send the role's members to WorkIndex, while 7302, in no
            // role, gets DeskIndex.
            new SystemRoles().update(new Hashtable { { "@HomePage", "2" } }, Id("SELECT ID FROM System_Roles WHERE RoleID=" + role));
            User(7301);
            new SystemRoleUser().add(role.ToString(), "7301");
            // The mobile menu comes through the NMPS module that holds 7701.
            Assert.Equal("App", new SystemMenu().QueryMobile(7301).Rows[0]["ModuleName"]);
            Assert.Equal("../OfficeManagement/WorkIndex.aspx", new MainUIUtil().GetHomePage("7301"));
            Assert.Equal("../OfficeManagement/DeskIndex.aspx", new MainUIUtil().GetHomePage("7302"));

            // Adds modules 1 and 2 to the role's desk; only the first add's code is checked.
            Assert.Equal(100, new SystemRoleDesk().add(role.ToString(), "1", "1", "1"));
            new SystemRoleDesk().add(role.ToString(), "2", "1", "2");
            TestSite.Request(7301);
            Assert.Equal(2, new SystemRoleDesk().QueryUserDesk(new Hashtable()).Rows.Count);   // the role's layout
            // DeskInit is expected to create the user's own tabs, which UserDeskTabs needs before
            // it has a row.
            new SystemRoleDesk().DeskInit();
            long tab = (long)new SystemRoleDesk().UserDeskTabs().Rows[0]["ID"];
            new SystemRoleDesk().UserModuleSet("", "2", tab);                        // keeps module 2 only
            DataTable desk = new SystemRoleDesk().QueryUserDesk("7301", tab);
            // The remaining module's name followed by the row count, 1.
            Assert.Equal("待办事项1", desk.Rows[0]["ModuleName"].ToString() + desk.Rows.Count);

            Assert.Equal("/MainUI/MainUIV9.html", LoginSetting.RealMainURL);
            // Checks the sum of two settings, not each one on its own.
            Assert.Equal(91, LoginSetting.LoginType + LoginSetting.ChargePWDCycle);
            Assert.True(LoginSetting.IsFineReportLogin && MainUIUtil.ShowMenuTree && !MainUIUtil.NeedLoginThirdSystem);
            Assert.Contains("门户V9", MainUIUtil.ShowLinkTextV9);

            TestSite.Request(7301);
            // AddModule returns the new module's ID as a string, used below as the UserModuleID.
            string mine = new SystemRoleDesk().AddModule(new Hashtable { { "ModuleName", "Mine" } });
            new SystemRoleDesk().UserModuleSet(mine, "2", tab);                       // the user's own module on the desk
            TestSite.Request(1);
            // Saving the role's layout as user 1 must leave the module that 7301 added to their
            // own desk.
            Assert.Equal(100, new SystemRoleDesk().Save("<R><Item RoleID='" + role + "' ModuleID='2' Area='0' Flag='1' Order='1'/></R>"));
            Assert.Single(Rows("SELECT 1 FROM System_UserDesk WHERE UserID=7301 AND UserModuleID=" + mine).Rows);   // the role's layout keeps it
        }
    }
}

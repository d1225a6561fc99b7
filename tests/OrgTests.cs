using System.Collections;
using System.Data;
using BelleRia.Ado;
using BelleRia.Base;
using BelleRia.Business;
using Xunit;

namespace BelleRia.Tests
{
    public class OrgTests
    {
        static void Sql(string sql) { Assert.Equal(100, DataSource.Execute(sql, null).Code); }
        static DataTable Rows(string sql) { DataTable dt = new DataTable(); DataSource.Query(sql, null, dt); return dt; }
        static void User(long id, string dep) { Sql("INSERT INTO System_Users (UserID, Account, UserName, DepartmentID, UserStatus) VALUES (" + id + ",'u" + id + "','User" + id + "'," + dep + ",'1') INSERT INTO System_UserPermission (UserID, Type) VALUES (" + id + ",'1')"); }
        static ReturnCode Dep(long id, string no, string father) { return new SystemDepartment().Save(new Hashtable { { "@ID", id }, { "@DepartmentID", no }, { "@DepartmentName", "D" + no }, { "@FatherDepartmentID", father } }); }
        static long Role(string name) { new SystemRoles().add(name, "", "1", "1", "", "", "1"); return (long)new SystemRoles().query(" And A.RoleName='" + name + "'").Rows[0]["RoleID"]; }
        static MenuItem Item(string id, string right, params MenuItem[] childs) { return new MenuItem { MenuId = id, MenuName = "M" + id, MenuRight = right, ViewRight = 1, Childs = childs }; }

        [Fact]
        public void J07_J08_department_tree_move_disable_and_visibility()
        {
            TestSite.Request(1);
            Assert.Equal(100, Dep(0, "71", "1").Code);
            Assert.Equal(100, Dep(0, "72", "1").Code);
            Assert.Equal(100, Dep(0, "73", "71").Code);
            long id71 = (long)Rows("SELECT ID FROM System_Department WHERE DepartmentID='71'").Rows[0][0];
            Assert.Equal(-3, Dep(id71, "71", "73").Code);                  // not under its own child
            Assert.Equal(100, Dep(id71, "71", "72").Code);                 // move 71 (with 73) under 72
            DataRow d73 = new SystemDepartment().findDepName("73").Rows[0];
            Assert.Equal("|1|72|71|", d73["AncestorID"]);
            Assert.Equal(4, d73["Layer"]);
            Assert.Equal("总部>D72>D71>D73", d73["AncestorName"]);
            Assert.Contains("ID:\"73\"", new SystemDepartment().GetJson("All"));
            Assert.Single(new SystemDepartment().queryDepartmentLike("73").Rows);   // admin sees the new department
            Assert.Equal(100, new SystemDepartment().SetStatus(new Hashtable { { "@DepartmentID", "71" }, { "@Status", "0" }, { "@UserID", "1" } }).Code);
            Assert.Equal(0, new SystemDepartment().findDepName("73").Rows[0]["Status"]);
            Assert.Equal(-2, new SystemDepartment().HistoryInsert("71", "Status", "0", (EDepartmentHistoryChangeType)1, "", "").Code);
            User(7001, "72");
            TestSite.Request(7001);
            Assert.Empty(new SystemDepartment().queryDepartmentLike("72").Rows);     // no department rights yet
            Assert.Equal(-1, new SystemDepartment().SetStatus(new Hashtable { { "@DepartmentID", "72" }, { "@Status", "0" }, { "@UserID", "1" } }).Code);
        }

        [Fact]
        public void J09_J10_J11_J12_role_with_menu_rights_and_members()
        {
            TestSite.Request(1);
            Sql("INSERT INTO System_Menu (MenuID, MenuName, FatherMenuID, URL, Layer) VALUES ('9010','Org','','',1),('901010','Deps','9010','d.aspx',2),('901020','Roles','9010','r.aspx',2)");
            long role = Role("Org admins");
            new SystemRoleRight().batchSet(role.ToString(), new MenuTree { Root = Item("9010", "10000", Item("901010", "11011"), Item("901020", "00000")) });
            Assert.Equal(2, new SystemRoleRight().findAll() > 0 ? Rows("SELECT * FROM System_RoleRight WHERE MenuID LIKE '9010%'").Rows.Count : -1);
            User(7101, "1"); User(7102, "1");
            Assert.Equal(100, new SystemRoleUser().add(role.ToString(), "7101").Code);
            Assert.True(new SystemRoleUser().Add((int)role, "7102", 1).Code > 0);
            int count;
            Assert.Equal(2, new SystemRoleUser().GetByQuery(1, 10, " And A.RoleID=" + role, "", out count).Rows.Count);
            Assert.True(new SystemRoleUser().Delete(role + "|7102", 1).Code > 0);

            TestSite.Request(7101);
            Authorization right = new Authorization("901010");
            Assert.True(right.Read && right.Modify && !right.Add && right.Delete);
            Assert.Equal(EViewRight.Department, new SystemRoleRight().GetViewRight(7101, "901010"));
            Assert.True(new SystemMenu().IsMenuRightByUserID(7101, "901010"));
            Assert.Equal(2, new SystemMenu().query(7101, "9010").Rows.Count);
            Assert.Contains("Deps", new MainUIUtil().GetMenuJson(new Hashtable()));

            TestSite.Request(7102);                                           // removed from the role: refused
            Assert.False(new AuthorizationNoMsg("901010").Read);
            Assert.False(new SystemMenu().IsMenuRightByUserID(7102, "901010"));
            Assert.Empty(new MainUIUtil().GetFirstSecondMenuByOpCode().Rows);

            TestSite.Request(1);
            Assert.Equal(100, new SystemRoles().Copy((long)Rows("SELECT ID FROM System_Roles WHERE RoleID=" + role).Rows[0][0]).Code);
            Assert.Equal(2, Rows("SELECT * FROM System_RoleRight R, System_Roles S WHERE R.RoleID=S.RoleID AND S.RoleName='Org admins-复制'").Rows.Count);
            Assert.True(new SystemRoles().DataSyncRolesPostSetting(role.ToString(), "2") > 0);
            new SystemRoles().DataSyncRolesPostRight("1", "1", "1", "2", "7102");  // 7102 becomes 专员: takes the role's post
            Assert.Single(new SystemRoleUser().queryRole("7102").Rows);
        }

        [Fact]
        public void J13_J14_control_api_charge_and_company_rights()
        {
            TestSite.Request(1);
            long role = Role("Cashiers");
            Sql("INSERT INTO System_Menu (MenuID, MenuName, FatherMenuID, Layer) VALUES ('9110','Charge','',1),('911010','Bills','9110',2) INSERT INTO System_Page (MenuID, PageName) VALUES ('911010','Bill.aspx')");
            Sql("INSERT INTO System_PageControlItems (PageID, ControlName) SELECT PageID, 'btnRefund' FROM System_Page WHERE MenuID='911010'");
            string item = Rows("SELECT I.ID FROM System_PageControlItems I, System_Page P WHERE I.PageID=P.PageID AND P.MenuID='911010'").Rows[0][0].ToString();
            Assert.True(new System_PageControlRoleRights().Save((int)role, item + ",1,0").Code > 0);
            DataRow ctl = new System_PageControlRoleRights().Get((int)role, "9110").Rows[0];
            Assert.Equal("btnRefund", ctl["ControlName"]);
            Assert.Equal(0, ctl["ModifyRight"]);
            Sql("INSERT INTO System_APICode (Code, CodeName, ModuleNo) VALUES ('C01','Bills','91'),('C02','Pay','91')");
            Assert.True(new SystemRoleAPI().SaveRoleAPIRight((int)role, "C02").Code > 0);
            Assert.Equal(1, new SystemRoleAPI().GetAPICodeByModule("9-1", (int)role).Select("HasPermission=1").Length);
            Assert.Equal("C01,C02", new SystemRoleAPI().GetCodesByModule("91"));
            Assert.Contains("角色不存在", new SystemRoleAPI().SaveRoleAPIRight(9999, "C01").Summary);
            Sql("INSERT INTO Wygl_Charge_ChargeItem (ChargeItemName) VALUES ('Fee'),('Water')");
            Assert.True(new SystemRoleChargeItem().Insert(role, "1,2,x").Code > 0);
            Assert.Equal(2, new SystemRoleChargeItem().findByRId(role.ToString()).Rows.Count);
            new SystemRoleChargeItem().AddChargeCheck("1", role);
            new SystemRoleChargeItem().AddChargeCheck("1,2", role);
            Assert.Equal("1,2", new SystemRoleChargeItem().GetChargeCheckValue(role).Rows[0]["TypeValue"]);

            Sql("INSERT INTO Service_ServerUpgradeConfig (CompanyID, SystemID) VALUES ('C9','S9')");
            string cfg = Rows("SELECT ID FROM Service_ServerUpgradeConfig WHERE CompanyID='C9'").Rows[0][0].ToString();
            new system_CompanyPermission().batchSet("C9", "S9", new MenuTree { Root = Item("9110", "11111", Item("911010", "00000")) });
            Assert.Equal("9110", new system_CompanyPermission().QueryPermission(cfg).Rows[0]["MenuID"]);
            Assert.Single(new system_CompanyPermission().QueryPermission(cfg).Rows);
        }

        [Fact]
        public void J15_J16_user_data_scope_business_and_salary_visibility()
        {
            TestSite.Request(1);
            User(7201, "1"); User(7202, "1");
            new SystemUserPermission().SetUserPower(new Hashtable { { "@DepartmentID", "1" }, { "@UserIDs", "7201,7202" }, { "@ColumnName", "DocDepartmentsID" } });
            Assert.Equal("'1'", new SystemUserPermission().getDocDepartmentsID("7201"));
            Assert.Equal(2, new SystemUserPermission().queryDepartmentUserPower("1", "DocDepartmentsID").Select("UserID>=7201").Length);
            new SystemUserPermission().DelUserPower(new Hashtable { { "@DepartmentID", "1" }, { "@UserIDs", "7202" }, { "@ColumnName", "DocDepartmentsID" } });
            Assert.Equal("", new SystemUserPermission().getDocDepartmentsID("7202"));
            Assert.Equal(100, new SystemUserPermission().SetUserRight(7201).Code);
            Assert.Contains("1", new SystemUserDepartmentRight().GetByUser(7201));
            TestSite.Request(7201);
            Assert.Equal(100, new SystemUserDepartmentManage().Save(new Hashtable { { "@DepartmentIDs", "1" } }).Code);
            Assert.Equal("总部", new SystemUserDepartmentManage().Query(7201).Rows[0]["DepartmentName"]);
            Assert.Equal("1", new SystemDepartment().TeeeQueryManage("0").Rows[0]["DepartmentID"]);

            Assert.True(new SystemUserBusinessRight().Add(7202, "2,x").Code > 0);
            Assert.Equal("工程维修", new SystemUserBusinessRight().Query(7202).Rows[0]["BusinessName"]);
            Assert.True(new SystemPostBusiness().Save(new Hashtable { { "@PostID", "1" }, { "@GroupsTypeID", "1" }, { "@BusinessIDs", "1,2" } }).Code > 0);
            DataTable post = new SystemPostBusiness().Query(" And A.PostID='1'");
            Assert.Equal(2, post.Rows.Count);
            Assert.Equal("经理", post.Rows[0]["PostName"]);
            Assert.True(new SystemPostBusiness().Delete(post.Rows[0]["ID"].ToString()).Code > 0);
            Assert.Single(new SystemPostBusiness().QueryBusinessTree("1").Rows);
            new SystemUserPostType().Add(7201, "1");                          // 7201 may see the salary levels of post type 1 only
            DataTable pay = new DataTable();
            pay.Columns.Add("PostType", typeof(int)); pay.Columns.Add("SalaryLevelName");
            pay.Rows.Add(1, "L1"); pay.Rows.Add(2, "L2");
            new SystemUserPostType().FmtUserPostType(pay);
            Assert.Equal("L1", pay.Rows[0][1]);
            Assert.Equal("***", pay.Rows[1][1]);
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
            new SystemRoleRight().batchSet(role.ToString(), Item("7701", "10000", Item("770101", "10000")));
            new SystemRoles().update(new Hashtable { { "@HomePage", "2" } }, (long)Rows("SELECT ID FROM System_Roles WHERE RoleID=" + role).Rows[0][0]);
            User(7301, "1");
            new SystemRoleUser().add(role.ToString(), "7301");
            Assert.Equal("NMPS", new SystemMenu().GetModuleID("770101"));
            Assert.Equal("App", new SystemMenu().QueryMobile(7301).Rows[0]["ModuleName"]);
            Assert.Empty(new SystemMenu().QueryMobile(7302).Rows);
            Assert.Equal("BelleRia OA", new SystemMenu().GetAppSetting());
            Assert.Equal("../OfficeManagement/WorkIndex.aspx", new MainUIUtil().GetHomePage("7301"));
            Assert.Equal("../OfficeManagement/DeskIndex.aspx", new MainUIUtil().GetHomePage("7302"));

            Assert.Equal(100, new SystemRoleDesk().add(role.ToString(), "1", "1", "1"));
            new SystemRoleDesk().add(role.ToString(), "2", "1", "2");
            TestSite.Request(7301);
            Assert.Equal(2, new SystemRoleDesk().QueryUserDesk(new Hashtable()).Rows.Count);   // the role's layout
            Assert.Equal("User7301", new SystemRoleDesk().SeeHello().Rows[0]["UserName"]);
            new SystemRoleDesk().DeskInit();
            long tab = (long)new SystemRoleDesk().UserDeskTabs().Rows[0]["ID"];
            new SystemRoleDesk().UserModuleSet("", "2", tab);                    // keeps module 2 only
            DataTable desk = new SystemRoleDesk().QueryUserDesk("7301", tab);
            Assert.Equal("待办事项", desk.Rows[0]["ModuleName"]);
            Assert.Single(desk.Rows);

            Assert.Equal("/MainUI/MainUIV9.html", LoginSetting.RealMainURL);
            Assert.Equal(1, LoginSetting.LoginType);
            Assert.Equal(90, LoginSetting.ChargePWDCycle);
            Assert.True(LoginSetting.IsFineReportLogin && MainUIUtil.ShowMenuTree && !MainUIUtil.NeedLoginThirdSystem);
            Assert.Contains("门户V9", MainUIUtil.ShowLinkTextV9);
        }
    }
}

/*
 * Stores and reads desk layouts: which modules each role and each signed-in user sees, grouped
 * into tabs, plus modules that users define themselves. Each method builds a T-SQL batch, takes
 * the current user id from the ASP.NET session, and runs it through DataSource's Query, Execute or
 * RunProc. Role rows in System_RoleDesk feed user rows in System_UserDesk. DeskInit copies a
 * role's layout onto a user's first tab, and role saves remove user rows for modules the role has
 * lost. The save methods upsert each listed item, then delete the rows left out, so the stored
 * desk ends up matching the list sent in.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using BelleRia.Base;

namespace BelleRia.Ado
{
    public class SystemRoleDesk : BusinessBase
    {
        /// <summary>
        /// Hands the base class the same name as the role desk table that the queries below read
        /// and write.
        /// </summary>
        public SystemRoleDesk() : base("System_RoleDesk") { }

        /// <summary>
        /// 加载用户标题
        /// </summary>
        public DataTable SeeHello()
        {
            // The user id comes from SystemUsers.UserID here, not from the session as in most
            // other methods, and is sent as a BigInt parameter to the stored procedure.
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataTable dt = new DataTable();
            DataSource.RunProc("System_LoadUserTitle", pl, dt);
            return dt;
        }
        /// <summary>
        /// 用户自建模块
        /// </summary>
        public DataTable UserModule(long TabID) {

            // Lists every custom module owned by the session user, newest first. The left join
            // fills UserModuleID only when the module is placed on the given tab, so a null there
            // means the module is not on that tab. IsNull(D.TabID,0) lets TabID 0 match desk rows
            // that have no tab.
            string sql = @"Select A.*,D.UserModuleID from System_UserModule A  WITH(NOLOCK) 
 Left Join System_UserDesk D  WITH(NOLOCK) On A.ID=D.UserModuleID And IsNull(D.TabID,0)="+ TabID +@" 
 Where A.UserID="+ HttpContext.Current.Session["UserID"].ToString()
 + @" Order By A.ID Desc";

            DataTable dt = new DataTable();
            DataSource.Query(sql.ToString(), null, dt);
            return dt;        
        }

        /// <summary>
        /// 用户ID用自主模块列表
        /// </summary>
        public ReturnCode UserModuleSet(String UID, String SID,long TabID)
        {
            // UID lists custom module ids and SID lists system module ids for one tab. The batch
            // deletes that tab's custom rows not in UID, then inserts missing UID modules. It then
            // does the same for system rows, inserting only SID modules granted by one of the
            // user's roles. An empty list becomes 0, which clears that kind of row from the tab. A
            // list that SqlNumberList rejects becomes NULL, and IN/NOT IN against NULL match
            // nothing, so that part neither deletes nor inserts. New rows get OrderID 0, Flag 1
            // and Area 0.
            string sql = @" Declare @UserID bigint,@TabID bigint 
Select @UserID=" + HttpContext.Current.Session["UserID"].ToString() + ",@TabID=" + TabID + @" 
Delete System_UserDesk Where UserID=@UserID 
	And IsNull(ModuleID,0) IN(0) 
	And TabID IN(@TabID)
	And UserModuleID Not IN(" + (UID.Equals(string.Empty) ? "0" : SqlNumberList(UID)) + @")
Insert Into System_UserDesk(UserID,OrderID,Flag,Area,TabID,ModuleID,UserModuleID)
Select Distinct @UserID,0,1,0,@TabID,0,ID from System_UserModule Where 
	ID IN(" + (UID.Equals(string.Empty) ? "0" : SqlNumberList(UID)) + @")
 And ID Not IN(Select UserModuleID From System_UserDesk Where UserID=@UserID And IsNull(TabID,0)=@TabID)
Delete System_UserDesk Where UserID=@UserID 
	And ModuleID Not IN(" + (SID.Equals(string.Empty) ? "0" : SqlNumberList(SID)) + @") 
And IsNull(UserModuleID,0) IN(0) 
	And TabID IN(@TabID)
Insert Into System_UserDesk(UserID,OrderID,Flag,Area,TabID,ModuleID,UserModuleID)
Select Distinct @UserID,0,1,0,@TabID,ModuleID,0 From System_RoleDesk D Where D.ModuleID IN(" + (SID.Equals(string.Empty) ? "0" : SqlNumberList(SID)) + @")
And RoleID IN(Select RoleID From System_RoleUser Where UserID=@UserID) 
And ModuleID Not IN(Select ModuleID From System_UserDesk Where UserID=@UserID And IsNull(TabID,0)=@TabID)
";
            
            return DataSource.Execute(sql, null);
        }
        /// <summary>
        /// 增加自定义模块
        /// </summary>
        /// <param name="ht"></param>
        public string AddModule(Hashtable ht)
        {

            ReturnCode rc = new ReturnCode();
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            // The session user id is added as a column value. Hashtable.Add throws
            // ArgumentException if the caller already supplied a "UserID" key.
            ht.Add("UserID", HttpContext.Current.Session["UserID"].ToString());
            sb.Append(@"Insert Into System_UserModule
(");
            // Keys become column names and values become quoted literals. Both builders are filled
            // in the same enumeration pass, so columns and values stay in the same order even
            // though Hashtable order is unspecified.
            IDictionaryEnumerator ide = ht.GetEnumerator();
            while (ide.MoveNext())
            {
                sb1.Append("[" + PublicFuction.CStrToSqlStr(ide.Key.ToString()) + "],");

                // Only an exactly empty string is stored as NULL here. EditModule also treats
                // whitespace-only values as empty.
                if (!ide.Value.ToString().Equals(""))
                {
                    sb2.Append("'" + PublicFuction.CStrToSqlStr(ide.Value.ToString()) + "',");
                }
                else
                {
                    sb2.Append("NULL,");
                }

            }
            if (!sb1.ToString().Equals(""))
            {
                // Trims the trailing comma from both lists. Because UserID is always added, the
                // column list is never empty here.
                sb.Append(sb1.ToString().Substring(0, sb1.ToString().Length - 1) + "\n)Values(\n" + sb2.ToString().Substring(0, sb2.ToString().Length - 1) + ")\n");
            }
            // SCOPE_IDENTITY in the same batch returns the identity created by the insert above.
            // It is returned as text, or "0" when no row comes back.
            sb.Append("\n Select  SCOPE_IDENTITY()\n");
            DataTable dt = new DataTable();
            DataSource.Query(sb.ToString(), null, dt);
            if (dt.Rows.Count > 0) return dt.Rows[0][0].ToString();
            else return "0";
        }
        /// <summary>
        /// 编辑自定义模块
        /// </summary>
        /// <param name="ht"></param>
        public ReturnCode EditModule(Hashtable ht, long ID)
        {

            ReturnCode rc = new ReturnCode();
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            // Each key becomes a bracketed column in the Set clause, with ']' doubled so the name
            // stays inside its brackets. Each value becomes a quoted literal with single quotes
            // doubled, or Null when it is blank after trimming.
            sb.Append(@"Update System_UserModule Set ");
            IDictionaryEnumerator ide = ht.GetEnumerator();
            while (ide.MoveNext())
            {
                sb2.Append("\n [" + ide.Key.ToString().Replace("]", "]]") + "]=");
                if (!ide.Value.ToString().Trim().Equals(""))
                {
                    sb2.Append("'" + ide.Value.ToString().Replace("'", "''") + "',");
                }
                else
                {
                    sb2.Append("Null,");
                }
            }
            if (!sb2.ToString().Equals(""))
            {
                // Drops the trailing comma and limits the update to the given row ID owned by the
                // session user. A row with a matching ID that belongs to another user is left
                // unchanged.
                sb.Append(sb2.ToString().Substring(0, sb2.ToString().Length - 1)
                    + @" 
 Where ID=" + ID + @" And UserID=" + HttpContext.Current.Session["UserID"].ToString()
+@" 
");
            }
            return DataSource.Execute(sb.ToString(), null);
        }
        /// <summary>
        /// 删除自定义模块
        /// </summary>
        /// <param name="ID"></param>
        public ReturnCode DelModule(String ID)
        {
            StringBuilder sb = new StringBuilder();
            // ID may be a comma-separated list such as "4,9", deleting several modules at once.
            // Only the session user's modules are removed.
            sb.Append(@"Delete System_UserModule Where ID IN("+SqlNumberList(ID)+") And UserID=" + HttpContext.Current.Session["UserID"].ToString()
                +@" ");
            return DataSource.Execute(sb.ToString(), null);
        }
        public ReturnCode DeskInit()
        {
            // Picks the lowest RoleID among the user's roles that have role desk rows, then reads
            // that role's ShowMode. Only when the user has no tab yet does it create a tab named
            // '我的桌面' (ShowMode 0 if none was found), clear the user's desk rows and copy the
            // role's layout onto the new tab. Later calls change nothing once a tab exists. If no
            // role qualifies, the tab is still created but the copy inserts no rows.
            string sql =
@"declare @UserID bigint,@RoleID bigint,@TabID bigint,@ShowMode int 
Select @UserID=" + HttpContext.Current.Session["UserID"].ToString() + @"
Select top 1 @RoleID=RoleID From System_RoleUser Where UserID=@UserID And RoleID IN(Select Distinct RoleID From System_RoleDesk) Order By RoleID 
 Select @ShowMode=ShowMode From System_Roles Where RoleID=@RoleID 
IF Not Exists(Select * From system_UserTabs Where UserID=@UserID)
Begin
	    Insert Into system_UserTabs(TabName,UserID,ShowMode)
	    Select '我的桌面',@UserID,IsNull(@ShowMode,0)
	    Select @TabID=SCOPE_IDENTITY()
     Delete  System_UserDesk Where UserID=@UserID   
		
		Insert Into System_UserDesk(UserID,TabID,ModuleID,OrderID,Flag,Area,UserModuleID)
		Select Distinct @UserID,@TabID,ModuleID,OrderID,Flag,Area,0 From System_RoleDesk Where RoleID IN(@RoleID)
End ";

            return DataSource.Execute(sql.ToString(), null);
        }

        /// <summary>
        /// 增加Tab
        /// </summary>
        /// <param name="ht"></param>
        public string AddTab(Hashtable ht)
        {
            // Same insert-building steps as AddModule, applied to System_UserTabs, returning the
            // new tab's identity as text or "0".
            ReturnCode rc = new ReturnCode();
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            ht.Add("UserID", HttpContext.Current.Session["UserID"].ToString());
            sb.Append(@"Insert Into System_UserTabs
(");
            IDictionaryEnumerator ide = ht.GetEnumerator();
            while (ide.MoveNext())
            {
                sb1.Append("[" + PublicFuction.CStrToSqlStr(ide.Key.ToString()) + "],");

                if (!ide.Value.ToString().Equals(""))
                {
                    sb2.Append("'" + PublicFuction.CStrToSqlStr(ide.Value.ToString()) + "',");
                }
                else
                {
                    sb2.Append("NULL,");
                }

            }
            if (!sb1.ToString().Equals(""))
            {
                sb.Append(sb1.ToString().Substring(0, sb1.ToString().Length - 1) + "\n)Values(\n" + sb2.ToString().Substring(0, sb2.ToString().Length - 1) + ")\n");
            }
            sb.Append("\n Select  SCOPE_IDENTITY()\n");
            DataTable dt = new DataTable();
            DataSource.Query(sb.ToString(), null, dt);
            if (dt.Rows.Count > 0) return dt.Rows[0][0].ToString();
            else return "0";
        }

        /// <summary>
        /// 编辑Tab
        /// </summary>
        /// <param name="ht"></param>
        public ReturnCode EditTab(Hashtable ht, long ID)
        {

            ReturnCode rc = new ReturnCode();
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            // Same update-building steps as EditModule, applied to System_UserTabs and limited to
            // the given tab ID of the session user.
            sb.Append(@"Update System_UserTabs Set ");
            IDictionaryEnumerator ide = ht.GetEnumerator();
            while (ide.MoveNext())
            {
                sb2.Append("\n [" + ide.Key.ToString().Replace("]", "]]") + "]=");
                if (!ide.Value.ToString().Trim().Equals(""))
                {
                    sb2.Append("'" + ide.Value.ToString().Replace("'", "''") + "',");
                }
                else
                {
                    sb2.Append("Null,");
                }
            }
            if (!sb2.ToString().Equals(""))
            {
                sb.Append(sb2.ToString().Substring(0, sb2.ToString().Length - 1)
                    + @" 
 Where ID=" + ID + @" And UserID=" + HttpContext.Current.Session["UserID"].ToString()
+ @" 
");
            }
            DataTable dt = new DataTable();
            return DataSource.Execute(sb.ToString(), null);
        }

        /// <summary>
        /// 删除Tab
        /// </summary>
        /// <param name="ID"></param>
        public ReturnCode DelTab(long ID)
        {
            ReturnCode rc = new ReturnCode();
            StringBuilder sb = new StringBuilder();
            // Desk rows on the tab are deleted before the tab itself, both limited to the session
            // user and sent as one batch.
            sb.Append(@"Delete System_UserDesk Where TabID=" + ID + @" And UserID=" + HttpContext.Current.Session["UserID"].ToString() + @" 
");
            sb.Append(@"Delete System_UserTabs Where ID=" + ID + @" And UserID=" + HttpContext.Current.Session["UserID"].ToString() + @" 
");
            return DataSource.Execute(sb.ToString(), null);
        }

        /// <summary>
        /// 查询Tab
        /// </summary>
        public DataTable UserDeskTabs() {
            // Returns the session user's tabs in their OrderID order.
            string sql = @"Select A.* from System_UserTabs A WITH(NOLOCK)   
 Where A.UserID=" + HttpContext.Current.Session["UserID"].ToString()
 + @" Order By A.OrderID,A.UserID ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        /// <summary>
        /// 角色导航权限查询
        /// </summary>
        public DataTable QueryRoleDeskAdmin(String RoleID)
        {
            // Lists every module with ParamTypeID 110. The left join keeps modules not assigned to
            // the role, with null RoleDesk columns, so an admin view can show both assigned and
            // unassigned modules.
            string sql =
@"Select A.ParamValueID As MID,A.ParamValueName As ModuleName, 
A.ParamValue As ModuleUrl,D.RoleID,D.ID,D.Flag,D.ModuleID,D.Area 
From System_ParamValue A  WITH(NOLOCK) 
Left Join System_RoleDesk D  WITH(NOLOCK) ON A.ParamValueID=D.ModuleID And D.RoleID=" + SqlNumberList(RoleID) + @" 
Where A.ParamTypeID=110 
Order By D.Area,D.OrderID,A.OrderID";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        ///    模块查询
        /// </summary>
        public DataTable QueryRoleDesk(String RoleID)
        {
            // Same columns as QueryRoleDeskAdmin, but the inner join returns only modules assigned
            // to the role.
            string sql =
@"Select A.ParamValueID As MID,A.ParamValueName As ModuleName, 
A.ParamValue As ModuleUrl,D.RoleID,D.ID,D.Flag,D.ModuleID,D.Area 
From System_ParamValue A  WITH(NOLOCK) 
Join System_RoleDesk D  WITH(NOLOCK) ON A.ParamValueID=D.ModuleID And D.RoleID=" + SqlNumberList(RoleID) + @" 
Where A.ParamTypeID=110 
Order By D.Area,D.OrderID,A.OrderID";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 基于角色的用户导航权限查询
        /// </summary>
        /// <param name="UserID"></param>
        public DataTable QueryUserDesk(String UserID)
        {
            // If the user has no desk rows at all, this falls back to the modules of all the
            // user's roles, and Distinct merges identical rows that come from several roles.
            // Otherwise it returns the user's own desk rows. Both branches return the same
            // columns, so callers get the same shape either way.
            string sql = @"Declare @UserID bigint 
 Set @UserID=" + SqlNumberList(UserID) + @" 
 IF Not exists(Select * From System_UserDesk Where UserID=@UserID) 
Begin
	Select Distinct A.ParamValueID As MID,A.ParamValueName As ModuleName, 
	A.ParamValue As ModuleUrl,@UserID As UserID,D.ID,D.Flag,D.ModuleID,D.Area, 
 D.OrderID,A.OrderID 
	From System_ParamValue A  WITH(NOLOCK) 
	Join System_RoleDesk D  WITH(NOLOCK) ON A.ParamValueID=D.ModuleID 
		And D.RoleID IN(Select RoleID From System_RoleUser Where UserID=@UserID)
	Where A.ParamTypeID=110 
	Order By D.Area,D.OrderID,A.OrderID
End
Else
Begin
	Select A.ParamValueID As MID,A.ParamValueName As ModuleName, 
	A.ParamValue As ModuleUrl,@UserID As UserID,D.ID,D.Flag,D.ModuleID,D.Area, 
 D.OrderID,A.OrderID 
		From System_ParamValue A  WITH(NOLOCK) 
		Join System_UserDesk D WITH(NOLOCK)  ON A.ParamValueID=D.ModuleID 
		And D.UserID=@UserID
	Where A.ParamTypeID=110 
	Order By D.Area,D.OrderID,A.OrderID
End
";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 基于角色的用户导航权限查询
        /// </summary>
        /// <param name="UserID"></param>
        public DataTable QueryUserDesk(String UserID,long TabID)
        {
            // Wraps the arguments as @UserID and @TabID entries so the Hashtable overload can turn
            // them into stored-procedure parameters.
            Hashtable ht = new Hashtable();
            ht.Add("@UserID", UserID);
            ht.Add("@TabID", TabID);
            return QueryUserDesk(ht);
        }

        public DataTable QueryUserDesk(Hashtable ht)
        {
            // When no @UserID entry is present, it defaults to SystemUsers.UserID.
            if( ht["@UserID"] == null ) ht.Add("@UserID", SystemUsers.UserID);
            // Each Hashtable entry becomes a parameter of System_LoadUserDesk, so the keys must
            // match its parameter names.
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            DataTable dt = new DataTable();
            DataSource.RunProc("System_LoadUserDesk", pl, dt);
            return dt;
        }

        /// <summary>
        /// 用户Tab权限查询
        /// </summary>
        /// <param name="TabID"></param>
        public DataTable UserTabDesk(long TabID)
        {
            // Returns every module the user's roles allow, left-joined to the user's rows on the
            // given tab. A non-null D.ID marks a module already placed on that tab.
            string sql = @"Declare @UserID bigint,@TabID int 
Select  @UserID=" + HttpContext.Current.Session["UserID"].ToString() + ",@TabID=" + TabID + @" 
Select A.ParamValueID As MID,A.ParamValueName As ModuleName, 
			A.ParamValue As ModuleUrl,D.ID 
			From System_ParamValue A  WITH(NOLOCK) 
	Left Join System_UserDesk D  WITH(NOLOCK) On A.ParamValueID=D.ModuleID And D.UserID=@UserID And D.TabID=@TabID 
			Where A.ParamTypeID=110 
			And A.ParamValueID IN(Select ModuleID From System_RoleDesk WITH(NOLOCK)  Where 
						RoleID IN(Select RoleID From System_RoleUser WITH(NOLOCK)  Where UserID=@UserID)
						)			
Order By D.Area,D.OrderID,A.OrderID
";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 用户导航权限查询
        /// </summary>
        public DataTable QueryUserDeskChoice(String UserID)
        {
            // Role-allowed modules with the user's desk rows left-joined across all tabs. The U
            // columns are null for modules the user has not placed.
            string sql = @"Declare @UserID bigint 
 Set @UserID=" + SqlNumberList(UserID) + @" 
	Select Distinct A.ParamValueID As MID,A.ParamValueName As ModuleName, 
	A.ParamValue As ModuleUrl,@UserID As UserID,U.ID,U.Flag,U.ModuleID,U.Area ,
 D.Area,D.OrderID,A.OrderID 
	From System_ParamValue A  WITH(NOLOCK) 
	Join System_RoleDesk D  WITH(NOLOCK) ON A.ParamValueID=D.ModuleID 
		And D.RoleID IN( Select RoleID From System_RoleUser  WITH(NOLOCK) Where UserID=@UserID)
	Left Join System_UserDesk U  WITH(NOLOCK) ON A.ParamValueID=U.ModuleID 
		And U.UserID=@UserID
	Where A.ParamTypeID=110 
	Order By D.Area,D.OrderID,A.OrderID
";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 设置角色显示模式
        /// </summary>
        public ReturnCode SetShowMode(int  ShowMode, long RoleID)
        {
            // Both arguments are numeric types, so the concatenated text is always a pair of plain
            // numbers.
            string sql = @"Update System_Roles Set ShowMode=" + ShowMode + " Where RoleID=" + RoleID + @" 
";
            return DataSource.Execute(sql, null);
        }

        /// <summary>
        /// 导航权限创建
        /// </summary>
        public int add(string RoleID, string ModuleID, string Flag,string OrderID)
        {
            // Every argument is reduced by SqlNumberList to an integer list or NULL before it goes
            // into the Set statements.
            string sql = @" Declare @RoleID bigint ,@ModuleID bigint ,@Flag int ,@OrderID int 
 Set @RoleID=" + SqlNumberList(RoleID) + @"
 Set @ModuleID=" + SqlNumberList(ModuleID) + @"
 Set @OrderID="+SqlNumberList(OrderID)+@"
";
            // Flag "1" inserts the role row only if it is missing, so an existing row keeps its
            // OrderID. Any other Flag removes the module from the role and from the desk of every
            // user in that role.
            if (Flag.Trim().Equals("1"))
            {
                sql += @" if not exists (Select * From System_RoleDesk Where RoleID=@RoleID And ModuleID=@ModuleID ) 
Begin
	Insert Into System_RoleDesk(RoleID,ModuleID,Flag,OrderID)
	values(@RoleID,@ModuleID,1,@OrderID)
End 
";
            }
            else
            {
                sql += @" Delete System_RoleDesk Where RoleID=@RoleID And ModuleID=@ModuleID  
";
                sql += @" Delete System_UserDesk Where ModuleID=@ModuleID And UserID IN(Select UserID From  System_RoleUser Where RoleID=@RoleID ) 
";

            }
            try
            {

                // Returns the ReturnCode's Code, or -100 if executing the batch throws any
                // exception.
                return DataSource.Execute(sql, null).Code;

            }
            catch
            {
                return -100;
            }
        }
        /// <summary>
        /// 导航权限创建
        /// </summary>
        public int UserDeskadd(string UserID, string ModuleID, string Flag, string OrderID)
        {
            // Per-user version of add: Flag "1" inserts the user's row if it is missing, and any
            // other value deletes it. The result is Code, or -100 on an exception.
            string sql = @" Declare @UserID bigint ,@ModuleID bigint ,@Flag int ,@OrderID int 
 Set @UserID=" + SqlNumberList(UserID) + @"
 Set @ModuleID=" + SqlNumberList(ModuleID) + @"
 Set @OrderID=" + SqlNumberList(OrderID) + @"
";
            if (Flag.Trim().Equals("1"))
            {
                sql += @" if not exists (Select * From System_UserDesk Where UserID=@UserID And ModuleID=@ModuleID ) 
Begin
	Insert Into System_UserDesk(UserID,ModuleID,Flag,OrderID)
	values(@UserID,@ModuleID,1,@OrderID)
End 
";
            }
            else
            {
                sql += @" Delete System_UserDesk Where UserID=@UserID And ModuleID=@ModuleID 
";
            }
            try
            {
                return DataSource.Execute(sql, null).Code;
            }
            catch
            {
                return -100;
            }
        }
        /// <summary>
        /// 导航权限创建
        /// </summary>
        public int Save(string RoleValueXml)
        {
            XmlDocument xd = new XmlDocument();
            // With no resolver, LoadXml does not fetch external resources named by the document.
            xd.XmlResolver = null;
            xd.LoadXml(RoleValueXml);
            // Each Item element carries RoleID, ModuleID, Area, Flag and Order attributes. If one
            // is missing, SelectSingleNode returns null and InnerText throws outside the try
            // block, so the exception reaches the caller.
            XmlNodeList xnl = xd.GetElementsByTagName("Item");
            string sql = "Begin \n";
            string InID = string.Empty;
            string RoleID = "-1";
            for (int i = 0; i < xnl.Count; i++)
            {
                 RoleID = SqlNumberList(xnl[i].SelectSingleNode("@RoleID").InnerText);
                 string ModuleID = SqlNumberList(xnl[i].SelectSingleNode("@ModuleID").InnerText);
                 string Area = SqlNumberList(xnl[i].SelectSingleNode("@Area").InnerText);
                 string Flag = SqlNumberList(xnl[i].SelectSingleNode("@Flag").InnerText);
                 string OrderID = SqlNumberList(xnl[i].SelectSingleNode("@Order").InnerText);
                 // Updates the role row when it exists and inserts it otherwise, one IF block per
                 // Item inside a single Begin…End batch.
                 sql += @"IF Exists (
Select * From System_RoleDesk Where RoleID=" + RoleID + @" And ModuleID=" + ModuleID + @"
) 
Begin 
	Update System_RoleDesk 
	Set OrderID=" + OrderID + @",Flag=" + Flag + @",Area=" + Area + @" 
	Where RoleID=" + RoleID + @" And ModuleID=" + ModuleID + @"
End
Else
Begin
	insert into System_RoleDesk
		(RoleID, ModuleID, OrderID, Flag, Area)
	values(" + RoleID + @"," + ModuleID + "," + OrderID + "," + Flag + "," + Area + @"	)
End 
";
                InID =InID + ModuleID+",";
            }
            // The final deletes use the RoleID of the last Item. With items for modules 5 and 7,
            // InID is "5,7": the role's other modules are removed, and so are the users'
            // system-module rows outside 5 and 7. Rows for custom modules are kept by the
            // UserModuleID test. With no Items, RoleID and InID stay "-1".
            InID = InID.Length > 0 ? InID.Substring(0, InID.Length - 1) : "-1";
            sql += @"Delete System_RoleDesk Where RoleID=" + RoleID + @" And ModuleID NOT IN("+InID+@")
Delete System_UserDesk Where ModuleID NOT IN(" + InID + @") And IsNull(UserModuleID,0) IN(0) 
And UserID IN(Select UserID From  System_RoleUser Where RoleID=" + RoleID + @" ) 
End 

";
            try
            {
                return DataSource.Execute(sql, null).Code;

            }
            catch
            {
                return -100;
            }
        }



        /// <summary>
        ///保存自定义界面
        /// </summary>
        /// <param name="UserDeskXML"></param>
        public int SaveUser(string UserDeskXML)
        {
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(UserDeskXML);
            XmlNodeList xnl = xd.GetElementsByTagName("Item");
            string sql = "Begin \n";
            string InID = string.Empty;
            // The owner is always the session user, and these rows are matched by ModuleID alone,
            // without a tab.
            string UserID = System.Web.HttpContext.Current.Session["UserID"].ToString();
            for (int i = 0; i < xnl.Count; i++)
            {
                string ModuleID = SqlNumberList(xnl[i].SelectSingleNode("@ModuleID").InnerText);
                string Area = SqlNumberList(xnl[i].SelectSingleNode("@Area").InnerText);
                string Flag = SqlNumberList(xnl[i].SelectSingleNode("@Flag").InnerText);
                string OrderID = SqlNumberList(xnl[i].SelectSingleNode("@Order").InnerText);
                sql += @"IF Exists (
Select * From System_UserDesk Where UserID=" + UserID + @" And ModuleID=" + ModuleID + @"
) 
Begin 
	Update System_UserDesk 
	Set OrderID=" + OrderID + @",Flag=" + Flag + @",Area=" + Area + @" 
	Where UserID=" + UserID + @" And ModuleID=" + ModuleID + @"
End
Else
Begin
	insert into System_UserDesk
		(UserID, ModuleID, OrderID, Flag, Area)
	values(" + UserID + @"," + ModuleID + "," + OrderID + "," + Flag + "," + Area + @"	)
End 
";
                InID = InID + ModuleID + ",";
            }
            InID = InID.Length > 0 ? InID.Substring(0, InID.Length - 1) : "-1";
            // Removes the session user's desk rows whose ModuleID is not among the saved Items.
            // With no Items the list is "-1".
            sql += @"Delete System_UserDesk Where UserID=" + UserID + @" And ModuleID NOT IN(" + InID + @")
End 

";
            try
            {
                return DataSource.Execute(sql, null).Code;

            }
            catch
            {
                return -100;
            }
        }

        /// <summary>
        ///保存自定义界面
        /// </summary>
        /// <param name="UserDeskXML"></param>
        public int SaveUserTabDesk(string UserDeskXML)
        {
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(UserDeskXML);
            XmlNodeList deskList = xd.GetElementsByTagName("Desk");
            long TabID = 0;
            int Mode = 0;
            // The file needs exactly one Desk element to supply TabID and Mode. Otherwise TabID
            // stays 0 and the method returns -100 before building any SQL.
            if (deskList.Count == 1)
            {
                TabID=PublicFuction.CNullToInt64(deskList[0].SelectSingleNode("@TabID").InnerText);
                Mode= PublicFuction.CNullToInt(deskList[0].SelectSingleNode("@Mode").InnerText);
            }
            if (TabID < 1) return -100;
            XmlNodeList xnl = xd.GetElementsByTagName("Item");
            StringBuilder sql = new StringBuilder();
            sql.Append("Begin \n");
            StringBuilder InID = new StringBuilder();
            StringBuilder InID2 = new StringBuilder();
            string UserID = System.Web.HttpContext.Current.Session["UserID"].ToString();
            // The tab's ShowMode is updated in the same batch as its desk rows.
            sql.Append("Update System_UserTabs Set ShowMode="+Mode+" Where ID="+TabID+" \n");

            for (int i = 0; i < xnl.Count; i++)
            {
                // Each Item is identified within the tab by the pair of ModuleID and UserModuleID,
                // with an empty attribute read as 0. A system module has UserModuleID 0, and a
                // custom module has ModuleID 0.
                string ModuleID = xnl[i].SelectSingleNode("@ModuleID").InnerText;
                ModuleID = ModuleID.Equals(string.Empty) ? "0" : PublicFuction.CNullToInt64(ModuleID).ToString();

                string z_UserModuleID = xnl[i].SelectSingleNode("@UserModuleID").InnerText;
                z_UserModuleID = z_UserModuleID.Equals(string.Empty) ? "0" : PublicFuction.CNullToInt64(z_UserModuleID).ToString();

                string Area = SqlNumberList(xnl[i].SelectSingleNode("@Area").InnerText);
                string Flag = SqlNumberList(xnl[i].SelectSingleNode("@Flag").InnerText);
                string OrderID = SqlNumberList(xnl[i].SelectSingleNode("@Order").InnerText);
                // Updates the row for this pair on this tab when it exists, otherwise inserts it
                // with both ids and the tab.
                sql.Append(@"IF Exists (
Select * From System_UserDesk Where 
 UserID=" + UserID + @" And IsNull(ModuleID,0)=" + ModuleID + @" And IsNull(UserModuleID,0)="+z_UserModuleID+@" And TabID=" + TabID + @"
) 
Begin 
	Update System_UserDesk 
	Set OrderID=" + OrderID + @",Flag=" + Flag + @",Area=" + Area + @" 
	Where UserID=" + UserID + @" And IsNull(ModuleID,0)=" + ModuleID + @" And IsNull(UserModuleID,0)=" + z_UserModuleID + @" And TabID=" + TabID + @" 
End
Else
Begin
	Insert into System_UserDesk
		(UserID,TabID,ModuleID,UserModuleID, OrderID, Flag, Area)
	values(" + UserID + @"," + TabID + "," + ModuleID + @"," + z_UserModuleID + @"," + OrderID+","+Flag +","+Area+ @"	)
End 
");
                // Both lists get an entry for every Item, with no leading comma on the first.
                // Items (5,0) and (0,12) give InID "5,0" and InID2 "0,12".
                InID.Append((i == 0 ?string.Empty: ",")+ ModuleID);
                InID2.Append((i == 0 ? string.Empty : ",") + z_UserModuleID);
            }
            // An empty list becomes "-1" so the NOT IN clauses below stay valid SQL.
            InID = InID.Length > 0 ? InID : InID.Append("-1");
            InID2 = InID2.Length > 0 ? InID2 : InID2.Append("-1");
            // The first delete removes system-module rows on the tab whose ModuleID is not listed.
            // The second removes custom-module rows whose UserModuleID is not listed. The 0
            // placeholders in each list keep the other kind's rows from matching.
            sql.Append(@"Delete System_UserDesk Where UserID=" + UserID + @" And IsNull(ModuleID,0) NOT IN(" + InID.ToString() + @") And IsNull(UserModuleID,0) IN(0) And TabID=" + TabID + @" 
");
            sql.Append(@"Delete System_UserDesk Where UserID=" + UserID + @" And IsNull(ModuleID,0) IN(0) And IsNull(UserModuleID,0) Not IN(" + InID2.ToString() + @") And TabID=" + TabID + @" 
End 

");
            try
            {
                return DataSource.Execute(sql.ToString(), null).Code;
            }
            catch
            {
                return -100;
            }
        }

        /// <summary>
        /// Returns the input unchanged, spaces included, when it is one integer or a
        /// comma-separated list of integers, each optionally negative. "3, -4" passes as is. Null,
        /// an empty string or "3;" all yield the text NULL.
        /// </summary>
        private static string SqlNumberList(string value)
        {
            if (value != null && Regex.IsMatch(value, @"^\s*-?\d+(\s*,\s*-?\d+)*\s*$")) return value;
            return "NULL";
        }
    }
}

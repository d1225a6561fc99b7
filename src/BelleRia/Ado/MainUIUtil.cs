/*
 * Supplies the main screen: the menus a user may open, display flags read from system parameters,
 * the home page and a table of live sessions. Menu trees come from the System_Menu_Get procedure
 * and are turned into nested JavaScript text by GetMenuJson, which calls GetMenuLayer recursively
 * and GetColumn for each row. The other menu methods return flat tables from SQL over System_Menu,
 * mostly filtered by role rights. Flag properties cache their values in static fields declared at
 * the end, mostly loaded once per application domain. Session_Start and Session_End add and remove
 * Session_Online entries under one lock.
 */
namespace BelleRia.Ado
{
    using BelleRia;
    using BelleRia.Base;
    using System;
    using System.Collections;
    using System.Data;
    using System.Text;
    using System.Web;

    public class MainUIUtil : BusinessBase
    {
        public MainUIUtil()
        {
        }

        #region get menu
        /// <summary>
        /// //获取 左侧菜单
        /// </summary>
        public DataTable GetMenu(Hashtable ht)
        {
            // Defaults @UserID to SystemUsers.UserID; the caller's Hashtable is changed in place,
            // and every entry becomes a parameter of System_Menu_Get.
            if (ht["@UserID"] == null)
            {
                ht.Add("@UserID", SystemUsers.UserID);
            }
            DataTable dt = new DataTable();
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            // The filled table carries whatever columns the procedure returns, and GetColumn later
            // emits each of them.
            DataSource.RunProc("System_Menu_Get", pl, dt);
            return dt;
        }
        public string GetColumn(DataRow dr)
        {
            StringBuilder restr = new StringBuilder();
            // Each column adds a leading comma and name:"value", so the result is meant to follow
            // an existing property. Names are unquoted, so the text is a JavaScript literal rather
            // than strict JSON.
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                restr.Append(",");
                // Each value goes through Str2Html and then Str2JS before it is wrapped in double
                // quotes.
                restr.Append(dr.Table.Columns[i].ColumnName + ":\"" + PublicFunction.Str2JS(PublicFunction.Str2Html(PublicFunction.DR2String(dr, i))) + "\"");
            }
            return restr.ToString();
        }
        /// <summary>
        /// 递归获取菜单
        /// </summary>
        public string GetMenuLayer(DataTable dt, string FatherID)
        {
            // Children are the rows whose FatherMenuID equals FatherID as text; FatherID is placed
            // in the filter between single quotes as given.
            DataRow[] drs = dt.Select("FatherMenuID='" + FatherID + "'");
            StringBuilder restr = new StringBuilder();
            restr.Append("[");
            for (int i = 0, n = drs.Length; i < n; i++)
            {
                DataRow dr = drs[i];
                // The separator goes only between siblings, so the array has no trailing comma.
                restr.Append(i == 0 ? string.Empty : ",\n");
                restr.Append("{");
                // NewSee_Json_Index is the row's position among its siblings, starting at 0.
                restr.Append("NewSee_Json_Index:" + i);
                restr.Append(GetColumn(dr));
                restr.Append(",");
                // Recursion depth equals the menu depth, and a leaf gets Child:[]. The data must
                // form a tree, since a menu that is its own ancestor would recurse without end.
                // For example, root A with child B yields
                // [{NewSee_Json_Index:0,...,Child:[{NewSee_Json_Index:0,...,Child:[]}]}].
                restr.Append("Child:" + GetMenuLayer(dt, dr["MenuID"].ToString()));
                restr.Append("}");
            }
            restr.Append("]");
            return restr.ToString();
        }
        /// <summary>
        /// 获取层级菜单JSON
        /// </summary>
        public string GetMenuJson(Hashtable ht)
        {
            DataTable dt = GetMenu(ht);
            StringBuilder restr = new StringBuilder();
            // The top level is the rows with FatherMenuID equal to the empty string; rows where it
            // is null do not match the filter and are left out.
            restr.Append(GetMenuLayer(dt, string.Empty));
            return restr.ToString();
        }
        #endregion 

        /// <summary>
        /// 获取登录用户所拥有的一级菜单和二级菜单。
        /// </summary>
        public DataTable GetFirstSecondMenuByOpCode()
        {
            // Returns menus granted through any of the user's roles whose MenuRight contains a '1'
            // anywhere, de-duplicated. Results are restricted to layers 1 and 2, a ModeType that
            // is null or at least 0, and MenuIDs not starting with "77".
            string strSql = @"
select b.MenuID, b.MenuName, b.FatherMenuID, b.URL, b.Layer, b.IsLeaf from(
Select distinct A.MenuID From (
Select RoleID From System_RoleUser Where UserID =@UserID 
) T
Left Join System_RoleRight a On T.RoleID=A.RoleID
where charindex('1',a.MenuRight) >0
) T
Left Join System_Menu b on T.MenuID=b.MenuID
where b.Layer in (1,2) 
And IsNull(b.ModeType,0)>=0 
AND b.[MenuID] not LIKE '77%'
Order by b.MenuID ";
    
            DataTable dt = new DataTable();
            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
         
            ReturnCode rc = DataSource.Query(strSql, parameterList, dt);

            // Codes of 0 or below throw, carrying the summary as the message.
            if (rc.Code <= 0)
            {
                throw new Exception(rc.Summary);
            }
            return dt;
        }

        /// <summary>
        /// 获取登录用户所拥有的三级菜单。含界面
        /// </summary>
        public DataTable GetThirdMenuByOpCode()
        {
            string strSql = @"
select b.MenuID, b.MenuName, b.FatherMenuID, b.URL, b.Layer, b.IsLeaf from(
Select distinct A.MenuID From (
Select RoleID From System_RoleUser Where UserID=@UserID 
) T
Left Join System_RoleRight a On T.RoleID=A.RoleID
where charindex('1',a.MenuRight)>0
) T
Left Join System_Menu b on T.MenuID=b.MenuID
where b.Layer in (3) 
Order by b.MenuID ";
            DataTable dt = new DataTable();
            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            ReturnCode rc = DataSource.Query(strSql, parameterList, dt);
            // Here only a negative code throws, so a code of 0 returns the table, unlike the layer
            // 1 and 2 query.
            if (rc.Code < 0)
            {
                throw new Exception(rc.Summary);
            }
            return dt;
        }

        /// <summary>
        /// 是否显示 左边菜单树  
        /// 0 表示不显示
        /// 1 表示显示
        /// </summary>
        public static bool ShowMenuTree
        {
            get
            {
                // -1 means not loaded; the converted parameter is kept for the life of the
                // application domain, and only 1 counts as shown.
                if (_ShowMenuTree < 0)
                {
                    _ShowMenuTree = BelleRia.Base.PublicFuction.CNullToInt(new SystemParamValue().getParamValue("100000005","1"));
                }
                return _ShowMenuTree == 1;
            }
        }

        /// <summary>
        /// 是否显示公告
        /// 0 表示不显
        /// 1 表示显示
        /// </summary>
        public static bool ShowNotice
        {
            get 
            {
                if (_ShowNotice < 0)
                {
                    _ShowNotice = BelleRia.Base.PublicFuction.CNullToInt(new SystemParamValue().getParamValue("901004", "1"));
                }
                return _ShowNotice == 1;
            }
       }

        /// <summary>
        /// 是否显示 上方链接
        /// 面向主页面 1 表示显示
        /// 0 表示不显示
        /// </summary>
        public static bool ShowLink
        {
            get 
            {
                if (_ShowLink < 0)
                {
                    _ShowLink = BelleRia.Base.PublicFuction.CNullToInt(new SystemParamValue().getParamValue("901011", "1"));
                }
                return _ShowLink == 1;
            }
        }

        /// <summary>
        /// 上方链接文字
        /// </summary>
        public static string ShowLinkText
        {
            get 
            {
                // Refetches while ShowLink has not been read yet or the cached text is empty, so
                // an empty stored text is queried on every call.
                if (!(_ShowLink < 0 || string.IsNullOrEmpty(_ShowLinkText)))
                {
                    return _ShowLinkText;
                }
                _ShowLinkText = new SystemParamValue().getParamText("901011", "2");
                return _ShowLinkText;
            }
        }

        /// <summary>
        /// 上方链接文字 V9
        /// </summary>
        public static string ShowLinkTextV9
        {
            get
            {
                // Same caching rule as ShowLinkText, with its own cache field.
                if (!(_ShowLink < 0 || string.IsNullOrEmpty(_ShowLinkTextV9)))
                {
                    return _ShowLinkTextV9;
                }
                _ShowLinkTextV9 = new SystemParamValue().getParamText("901011", "3",1);
                return _ShowLinkTextV9;
            }
        }

        /// <summary>
        /// 是否需要登录期望系统
        /// 1.需要
        /// 0 不需要..
        /// </summary>
        public static bool NeedLoginThirdSystem
        {
            get 
            {
                if (_NeedLoginThirdSystem < 0)
                {
                    _NeedLoginThirdSystem = BelleRia.Base.PublicFuction.CNullToInt(new SystemParamValue().getParamValue("10000000", "150"));
                }
                return _NeedLoginThirdSystem == 1;
            }
        }

        /// <summary>
        /// 第3方系统地址
        /// </summary>
        public static string ThirdSystemUrl
        {
            get 
            {
                // Cached only once non-empty; a missing or empty URL is queried again on each
                // read.
                if ( !string.IsNullOrEmpty(_ThirdSystemUrl))
                {
                    return _ThirdSystemUrl;
                }
                _ThirdSystemUrl = new SystemParamValue().getParamValue("10000000", "151");
                return _ThirdSystemUrl;
            }
        }

        /// <summary>
        /// 主界面类型 1 原始版本 2 新版本
        /// </summary>
        public static int MainUIType
        {
            get 
            {
                if (_MainUIType < 0)
                {
                    // Returned as the raw converted number, not mapped to a flag.
                    _MainUIType = BelleRia.Base.PublicFuction.CNullToInt(new SystemParamValue().getParamValue("901010", "1"));
                }
                return _MainUIType;
            }
        }
        /// <summary>
        /// 启用客服移动端
        /// </summary>
        public static bool IsOnlineService
        {
            get 
            {
                if (_IsOnlineService < 0)
                {
                    _IsOnlineService = BelleRia.Base.PublicFuction.CNullToInt(new Ado.SystemParamValue().getParamValue("95000005","2"));
                }
                return _IsOnlineService == 1;
            }
        }

        /// <summary>
        /// 此方法 根据菜单ID查询出菜单信息。
        /// </summary>
        public DataTable GetMenu(string MenuID)
        {
            string strSql = @"select  b.MenuID, b.MenuName, b.FatherMenuID, b.URL, b.Layer, b.IsLeaf from System_Menu b where b.MenuID = @MenuID";
            DataTable dt = new DataTable();
            ParameterList parameterList = new ParameterList();
            // A null MenuID is bound as an empty string.
            parameterList.addParameter("@MenuID", SqlDbType.VarChar, 0, MenuID ?? string.Empty);
            ReturnCode rc = DataSource.Query(strSql, parameterList, dt);
            if (rc.Code <= 0)
            {
                throw new Exception(rc.Summary);
            }
            return dt;
        }
        /// <summary>
        /// 此方法 根据菜单ID 查询出该菜单下的子菜单。 用于显示树。
        /// </summary>
        public DataTable getMenuByUser(string MenuID)
        {
            string strSql = @"select  b.MenuID, b.MenuName, b.FatherMenuID, b.URL, b.Layer, b.IsLeaf from System_Menu b 
 Where b.MenuID IN( 
          Select A.MenuID From System_RoleRight a              where charindex('1',a.MenuRight) <> 0 and A.RoleID IN( Select RoleID From System_RoleUser Where UserID = @UserID) 
      ) 
";
            ParameterList parameterList = new ParameterList();
            // Needs an HTTP context with UserID in the session; without it, the ToString call
            // throws.
            parameterList.addParameter("@UserID", SqlDbType.VarChar, 0, System.Web.HttpContext.Current.Session["UserID"].ToString());
            // A null or empty MenuID returns every menu the user may open; otherwise only the
            // direct children of MenuID are returned.
            if (MenuID != null && !MenuID.Equals(""))
            {
                strSql += " And b.FatherMenuID=@MenuID \n";
                parameterList.addParameter("@MenuID", SqlDbType.VarChar, 0, MenuID);
            }
            strSql += " order by b.MenuID ";
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(strSql, parameterList, dt);
            if (rc.Code <= 0)
            {
                throw new Exception(rc.Summary);
            }
            return dt;
        }
        public string GetHomePage(string UserID)
        {
            DataTable dt=new DataTable();
            // Takes one role of the user (Top 1 with no ORDER BY) and that role's HomePage, looked
            // up in System_ParamValue type 100. A role without a matching parameter row gets the
            // desk page.
            string sql = @"Select Top 1 C.HomePage As HomePageID,isnull(P.ParamValue,'../OfficeManagement/DeskIndex.aspx') As HomePage From System_Roles C  
	Left Join System_ParamValue P On P.ParamTypeID=100 And C.HomePage=P.ParamValueID 
 where C.RoleID IN(Select Top 1 RoleID From System_RoleUser Where UserID = @UserID ) 
   ";
            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@UserID", SqlDbType.VarChar, 0, UserID ?? string.Empty);
            ReturnCode rc=DataSource.Query(sql, parameterList,dt);
            if (rc.Code > 0)
            {
                 // No row, for example a user with no role, also falls back to the desk page; a
                 // failed query throws.
                 if (dt.Rows.Count == 1) //设定实际的主页
                {
                    return dt.Rows[0]["HomePage"].ToString();
                }
                else // 默认显示桌面。。.
                {
                    return "../OfficeManagement/DeskIndex.aspx";
                }
            }
            else
            {
                throw new Exception(rc.Summary);
            }
        }

        /// <summary>
        /// 点【退出】 令 登录状态设为： 未登录
        /// </summary>
        public void DeleteOnLineInfo(string UserID)
        {
            // Delegates the logout bookkeeping to SystemOperationLog.UserUnlogin.
            new SystemOperationLog().UserUnlogin(UserID);//---退出..修改对应的标记.
        }

        /// <summary>
        /// 人员id与sessionTimOut的缓存
        /// </summary>
        public static System.Collections.Hashtable Session_Online = new System.Collections.Hashtable();

        /// <summary>
        /// Session过期事件
        /// </summary>
        /// <param name="SessionID"></param>
        public static void Session_End(string SessionID)
        {
            // The table is shared and static, so every access locks on its SyncRoot; ending an
            // unknown session does nothing.
            lock (Session_Online.SyncRoot)
            {
                if (Session_Online[SessionID] != null)
                {
                    Session_Online.Remove(SessionID);
                }
            }
        }

        /// <summary>
        /// 动态注册Session事件
        /// </summary>
        /// <param name="SessionID"></param>
        public static void Session_Start(string SessionID)
        {
            lock (Session_Online.SyncRoot)
            {
                // Adds an entry only the first time a session is seen and only when the current
                // request's session already holds a UserID; the stored value is that ID as text.
                if (Session_Online[SessionID] == null && HttpContext.Current != null && HttpContext.Current.Session != null && HttpContext.Current.Session["UserID"] != null)
                {
                    Session_Online.Add(SessionID, HttpContext.Current.Session["UserID"].ToString());
                }
            }
        }        

        /// <summary>
        /// Caches behind the flag and text properties above: -1, or an empty or null string, means
        /// not yet loaded.
        /// </summary>
        private static int _ShowMenuTree = -1;
        private static int _ShowNotice = -1;
        private static int _ShowLink = -1;
        private static string _ShowLinkText = string.Empty;
        private static string _ShowLinkTextV9 = string.Empty;
        private static int _NeedLoginThirdSystem = -1;
        private static string _ThirdSystemUrl = null;
        private static int _MainUIType = -1;
        private static int _IsOnlineService = -1;
    }
}

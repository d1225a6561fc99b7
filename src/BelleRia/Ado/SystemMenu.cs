/*
 * Reads menu rows and checks whether a user has rights to a menu. A user's rights come from the
 * roles they hold, through System_RoleUser and then System_RoleRight. Most lookups run their own
 * SQL and return a DataTable. The overload query(userId, fatherMenuId) builds a condition string
 * and passes it to query(Condition). The application name is read from a stored procedure once and
 * then held in a static field that all instances share. FindOnlineServiceMenu returns a DataTable
 * already stored in Application state when one is there.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using BelleRia.Base;
using System.Web;

namespace BelleRia.Ado
{
    public class SystemMenu : BusinessBase
    {
        #region 私有变量

        //系统应用设置更新时，用此参数来保存
        private static string _GetAppSetting = string.Empty;  
        #endregion
        #region 属性

        /// <summary>
        /// 获取系统当前应用名称
        /// </summary>
        public static string __GetAppSetting
        {
            get { 
                // An empty value counts as not loaded, so if the procedure returns no rows or only
                // empty values, every read queries the database again.
                if(!string.IsNullOrEmpty(_GetAppSetting))
                {
                    return _GetAppSetting;
                }
                else
                {
                    StringBuilder sb=new StringBuilder();
                    ParameterList pl = new ParameterList();
                    pl.addParameter("@ParamTypeID",SqlDbType.BigInt,0,30551210);//应用名称参数类型ID
                    DataTable dt=new DataTable();
                    DataSource.RunProc("System_ParamValue_GetAppSetting", pl, dt);
                    // The ParamValue of every row is joined with no separator, in the row order
                    // the procedure returns.
                    foreach(DataRow dr in dt.Rows)
                    {
                        sb.Append(dr["ParamValue"].ToString());
                    }
                    _GetAppSetting = sb.ToString();
                    return _GetAppSetting;
                                        
                }
            }
        }
        #endregion
        #region 方法
        public SystemMenu()
            : base("System_Menu")
        { }
        /// <summary>
        /// 获取所有数据
        /// </summary>
        /// <returns>数据记录数</returns>
        public override int findAll()
        {
            // Submits a QUERY with whatever conditions are currently staged on Parameters.
            return this.submit(OperatorType.QUERY);
        }

        /// <summary>
        /// 查询菜单
        /// </summary>
        /// <param name="Condition">查询条件</param>
        /// <returns></returns>
        public DataTable query(string Condition)
        {
            // "where 1=1" lets Condition be empty or start with AND. Condition is inserted as raw
            // SQL text, so it must carry its own quoting. Rows are sorted by OrderID, and MenuID
            // breaks ties.
            string sql = string.Format(@"select b.MenuID, b.MenuName, b.FatherMenuID, b.URL, b.Layer, b.IsLeaf,b.OrderID,b.IconIndex 
            from System_Menu b WITH(NOLOCK) 
            where 1=1 {0} Order by b.OrderID, b.MenuID ", Condition);

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 根据菜单ID获取一条记录
        /// </summary>
        /// <param name="MenuID">菜单ID</param>
        /// <returns></returns>
        public DataTable GetMenu(string MenuID)
        {
            string sql = @"select A.MenuID, A.MenuName, A.FatherMenuID, A.URL,A.Layer, A.IsLeaf,A.OrderID,A.IconIndex From System_Menu A WITH(NOLOCK) Where A.MenuID=@MenuID  ";

            DataTable dt = new DataTable();
            ParameterList p = new ParameterList();
            p.addParameter("@MenuID", SqlDbType.VarChar, 50, MenuID);
            DataSource.Query(sql, p, dt);
            return dt;
        }

        /// <summary>
        /// 根据菜单ID获取模块ID
        /// </summary>
        /// <param name="MenuID"></param>
        /// <returns></returns>
        public string GetModuleID(string MenuID)
        {
            // The recursive CTE starts at the given menu and climbs through FatherMenuID to the
            // root, collecting the menu and each of its ancestors. The result is then joined to
            // System_ModuleMenu, so a module mapped to any level of the chain is found.
            string sql = @"With Tmp as (
select MenuID,FatherMenuID from System_Menu WITH(NOLOCK) Where MenuID=@MenuID
union all
Select A.MenuID,A.FatherMenuID  From System_Menu  A WITH(NOLOCK)
Join TMP T ON T.FatherMenuID=A.MenuID

)
select A.* From Tmp T
Join  System_ModuleMenu A With(nolock) ON T.MenuID=a.MenuID
";


            DataTable dt = new DataTable();
            ParameterList p = new ParameterList();
            p.addParameter("@MenuID", SqlDbType.VarChar, 50, MenuID);
            DataSource.Query(sql, p, dt);
            if (dt.Rows.Count > 0)
            {
                // An empty string is returned when neither the menu nor any of its ancestors has a
                // module mapping.
                return dt.Rows[0]["ModuleID"].ToString();
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// 查询菜单条件为为一二级以及登录用户是否已配置菜单权限
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="fatherMenuId"></param>
        /// <returns></returns>
        public DataTable query(long userId,string fatherMenuId)
        {
            DataTable dt = new DataTable();

            string condition = " and b.Layer in (1,2)";
            // A userId of zero or less skips the rights filter and returns layer 1 and 2 menus
            // whatever the user's roles. Otherwise, a menu counts as granted when MenuRight
            // contains a '1' anywhere, in any of the user's roles.
            if (userId >0)
            {
                condition += string.Format(@" and b.MenuID IN( 
                         Select A.MenuID From System_RoleRight a WITH(NOLOCK)
                            where charindex('1',a.MenuRight) <> 0 and A.RoleID IN( Select RoleID From System_RoleUser WITH(NOLOCK)  Where UserID ={0})
                     ) ", userId);
            }
            if (!string.IsNullOrEmpty(fatherMenuId))
            {
                // This is a prefix match on MenuID: single quotes are doubled so the value stays
                // inside the literal, and for example "01" becomes LIKE '01%'.
                condition = condition + " AND  b.[MenuID]  LIKE '"+fatherMenuId.Replace("'", "''")+"%'";
            }
            return this.query(condition);
        }

        /// <summary>
        /// 查询移动端菜单
        /// </summary>
        /// <param name="UserID">用户ID</param>
        /// <returns></returns>
        public DataTable QueryMobile(long UserID)
        {
            // The inner joins drop any menu that has no module mapping. Rows are ordered by
            // module, then by menu OrderID, then by MenuID. UserID is a long, so the quoted
            // literal holds only digits and an optional sign.
            string sql = string.Format(@"select b.MenuID, b.MenuName, b.FatherMenuID, b.URL, b.Layer, b.IsLeaf,
                b.OrderID,b.IconIndex,M.MenuID as ModuleID, M.MenuName as ModuleName,MM.IconUrl,MM.ImgUrl
                from System_Menu b WITH(NOLOCK) ,System_ModuleMenu MM WITH(NOLOCK) ,System_Module m WITH(NOLOCK) 
                where b.MenuID=MM.MenuID and MM.ModuleID=M.MenuID and b.Layer in (1,2)  AND  b.[MenuID]  LIKE '77%' 
                and b.MenuID IN( 
                    Select A.MenuID From System_RoleRight a WITH(NOLOCK)  
                    where charindex('1',a.MenuRight) <> 0 and A.RoleID IN( Select RoleID From System_RoleUser WITH(NOLOCK)  Where UserID = '{0}') 
                    )  
                Order by m.OrderID, b.OrderID, b.MenuID ", UserID);

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询移动端菜单
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public DataTable QueryMobileFromCollection(long UserID)
        {
            // Same query as QueryMobile, but limited to one fixed ModuleID and to the first 5 rows
            // in that order.
            string sql = string.Format(@"select top 5 b.MenuID, b.MenuName, b.FatherMenuID, b.URL, b.Layer, b.IsLeaf,
                b.OrderID,b.IconIndex,M.MenuID as ModuleID, M.MenuName as ModuleName,MM.IconUrl,MM.ImgUrl
                from System_Menu b WITH(NOLOCK),System_ModuleMenu MM WITH(NOLOCK),System_Module m WITH(NOLOCK)
                where b.MenuID=MM.MenuID and MM.ModuleID=M.MenuID and b.Layer in (1,2)  AND  b.[MenuID]  LIKE '77%' 
                and b.MenuID IN( 
                    Select A.MenuID From System_RoleRight a WITH(NOLOCK)
                    where charindex('1',a.MenuRight) <> 0 and A.RoleID IN( Select RoleID From System_RoleUser WITH(NOLOCK) Where UserID = '{0}') 
                    )  and ModuleID='NMPS'   
                Order by m.OrderID, b.OrderID, b.MenuID ", UserID);

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询父级菜单Id
        /// </summary>
        /// <param name="menuId"></param>
        /// <returns></returns>
        public string getParentId(string menuId)
        {
            DataTable dt = GetMenu(menuId);
            // Returns null when the menu does not exist, and an empty string when its FatherMenuID
            // is DBNull.
            return dt.Rows.Count > 0 ? dt.Rows[0]["FatherMenuID"].ToString() : null;
        }

        public DataTable findByUser(string userId)
        {
            // DISTINCT merges identical (MenuId, MenuRight) pairs from different roles, but
            // differing rights for the same menu still come back as separate rows.
            string sql = @"SELECT Distinct A.MenuId,A.MenuRight FROM System_RoleRight A WITH(NOLOCK) 
                Where A.RoleID IN(
                           Select RoleID From System_RoleUser WITH(NOLOCK) Where UserID=@UserID
                )";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 20, userId);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt;
        }

        /// <summary>
        /// 查询一级第二层的菜单。Application[OnlineServiceMenu]中已有数据时直接返回该数据
        /// </summary>
        /// <param name="OnlineServiceMenuID">客服的菜单ID，菜单ID参数</param>
        /// <returns>Application中无数据时从DATABASE读取，否则从Application读取</returns>
        public DataTable FindOnlineServiceMenu(string OnlineServiceMenuID)
        {
            DataTable dt = null;
            // This method only reads the Application entry and never stores into it, so the
            // database query runs on every call until other code fills that entry.
            if (HttpContext.Current.Application["OnlineServiceMenu"] == null)
            {
                string sql = @"SELECT * FROM System_Menu A WITH(NOLOCK) Where Layer=1 and MenuID like @MenuID + '%'
";
                ParameterList pl = new ParameterList();
                // A null id becomes an empty string, so the LIKE pattern is '%' and every layer 1
                // menu is returned.
                pl.addParameter("@MenuID", SqlDbType.VarChar, 50, OnlineServiceMenuID ?? string.Empty);
                dt = new DataTable();
                DataSource.Query(sql, pl, dt);
            }
            else
            {
                dt = HttpContext.Current.Application["OnlineServiceMenu"] as DataTable;
            }
            return dt;
        }

        /// <summary>
        /// 根据菜单级别获取菜单
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        public DataTable findByLayer(int layer)
        {

            String sql = "select * from " + TableName + " WITH(NOLOCK)  where Layer=@Layer";
            ParameterList pl = new ParameterList();
            pl.addParameter("@Layer", SqlDbType.Int, 0, layer);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt;
        }

        /// <summary>
        /// 判断当前用户是否有菜单权限
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="MenuID">菜单ID</param>
        /// <returns></returns>
        public bool IsMenuRightByUserID(long userID, string MenuID)
        {
            // A userID of zero or less falls back to SystemUsers.UserID.
            userID = PublicFuction.CNullToInt64(userID) > 0 ? userID : SystemUsers.UserID;
            bool menuRight = false;
            // CHARINDEX gives the 1-based position of the first '1' in MenuRight, or 0 when there
            // is none. The WHERE on RR.MenuID drops roles that have no right row for this menu.
            string sql = @"select  
CHARINDEX('1',rr.MenuRight,1) 
from System_RoleUser ru WITH(NOLOCK)
Left Join System_RoleRight rr WITH(NOLOCK) ON ru.RoleID = rr.RoleID
where ru.UserID=@UserID and RR.MenuID=@MenuID ";
            ParameterList p = new ParameterList();
            p.addParameter("@UserID", SqlDbType.BigInt, 0, userID);
            p.addParameter("@MenuID", SqlDbType.VarChar,1000, MenuID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, p, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Only a position of exactly 1 counts, meaning MenuRight must start with '1',
                    // and the results of all roles are combined with OR. For example, rights
                    // "0100" and "1000" give positions 2 and 1, so the result is true.
                    menuRight = ((menuRight || PublicFuction.CNullToInt(dt.Rows[i][0])==1)?1:0)==1;
                }
            }
            return menuRight;
        }

        /// <summary>
        /// 获取系统当前应用名称
        /// </summary>
        public string GetAppSetting()
        {
            // An instance wrapper around the shared static value, so it follows the same load-once
            // rule.
            return SystemMenu.__GetAppSetting;
        }


        #endregion
    }
}

/*
 * Reads and writes role-to-menu permissions in System_RoleRight, and checks a user's rights for
 * menus and page controls. Most reads use hand-written SQL through DataSource.Query with a
 * ParameterList. add, update and delete fill the inherited Parameters collection and conditions,
 * and the base submit builds the statement. Batch setting walks a menu tree recursively, turning
 * each item into a delete or an upsert and counting the items handled. The user checks join
 * System_RoleUser, so they look across every role the user is linked to.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using BelleRia.Base;
namespace BelleRia.Ado
{
    public class SystemRoleRight : BusinessBase
    {
        /// <summary>
        /// 菜单权限的根菜单id
        /// </summary>
        private string RootMenuID = string.Empty;

        public SystemRoleRight()
            : base("System_RoleRight")
        {
        }


        /// <summary>
        /// 重写接口 查询所有纪录（动态处理字段）
        /// </summary>
        /// <returns></returns>
        public override int findAll()
        {
            // Joins the menu and role tables so each permission row also carries menuName and
            // roleName. The base submit runs it as a SELECT and returns its int result.
            string sqlstr = "SELECT A.*,B.menuName,C.roleName FROM System_RoleRight A  WITH(NOLOCK) \n INNER JOIN System_Menu B  WITH(NOLOCK) ON A.menuId = B.menuId \n INNER JOIN System_Roles C  WITH(NOLOCK) ON A.roleId = C.roleId";
            return submit(sqlstr, OperatorType.SELECT);
        }

        public EViewRight GetViewRight(long  UserID,string MenuNO)
        {
            // Ordering by ViewRight puts the lowest code first, so when the user's roles grant
            // different scopes for the menu, the smallest code wins. For example, roles with
            // ViewRight 2 and 0 yield rows 0 and 2, and the result is All.
            string sqlstr = @"select rr.* from System_Users u WITH(NOLOCK) ,System_RoleUser ru WITH(NOLOCK) ,System_RoleRight rr  WITH(NOLOCK)  where u.UserID = ru.UserID and ru.RoleID = rr.RoleID  and u.UserID=@UserID and rr.MenuID=@MenuID order by rr.ViewRight ";
            ParameterList Params = new ParameterList();
            Params.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            Params.addParameter("@MenuID", SqlDbType.VarChar, MenuNO.Length + 1, MenuNO);

            DataTable dt = new DataTable();
            DataSource.Query(sqlstr, Params, dt);
            // Stays UnKnow when no row matches or when the first code is not 0, 1 or 2.
            EViewRight result = EViewRight.UnKnow;
            if (dt != null && dt.Rows.Count>0)
            {
                switch (PublicFuction.CNullToInt( dt.Rows[0]["ViewRight"]))
                {
                    case 1:
                        result = EViewRight.Department;
                        break;
                    case 0:
                        result = EViewRight.All;
                        break;
                    case 2:
                        result = EViewRight.SelfOnly;
                        break;
                }

            }
            return result;
        }


        //判断某个操作是不是控件，用于控件级的权限检验
        public static bool VerifyFunctionIDRight( string MenuID,string PageName,string PropertyValue,long UserID)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            bool Result = false;
            // Returns true when at least one property row matches the menu, page name and property
            // value on a control that some role of the user grants with IsRight=1. Null strings
            // are sent as empty strings.
            string sqlstr = "select a.* from UI_ControlProperty a  WITH(NOLOCK) \r\n inner join UI_Controls b  WITH(NOLOCK) on a.ControlID=b.ControlID \r\n inner join UI_Page c  WITH(NOLOCK) on c.PageID=b.PageID \r\n inner join ui_ControlRoleRights d  WITH(NOLOCK) on b.ControlID = d.ControlID \r\n inner join System_RoleUser e  WITH(NOLOCK) on d.RoleID = e.RoleID \r\n where c.MenuID=@MenuID \r\n And c.PageName=@PageName  \r\n And e.UserID=@UserID  And d.IsRight=1 \r\n and a.PropertyValue = @PropertyValue";
            ParameterList Params = new ParameterList();
            Params.addParameter("@MenuID", SqlDbType.NVarChar, -1, MenuID ?? string.Empty);
            Params.addParameter("@PageName", SqlDbType.NVarChar, -1, PageName ?? string.Empty);
            Params.addParameter("@UserID", SqlDbType.BigInt, 8, UserID);
            Params.addParameter("@PropertyValue", SqlDbType.NVarChar, -1, PropertyValue ?? string.Empty);
            DataSource.Query(sqlstr, Params ,dt);
            if (dt != null && dt.Rows.Count >0)
            {
                Result = true;
            }
            return Result;
        }

        /// <summary>
        /// 控制平台功能模块
        /// </summary>
        /// <param name="MenuID"></param>
        /// <returns></returns>
        public bool GetRight(string MenuID)
        {
           
            // COUNT yields one row, and the result is true when any role of the static
            // SystemUsers.UserID has a row for the menu.
            string sqlstr = "SELECT count(1) From System_RoleUser a left join System_RoleRight b on a.RoleID=b.RoleID where  a.UserID=@UserID and b.MenuID=@MenuID \n";
            ParameterList Params = new ParameterList();
            Params.addParameter("@UserID", SqlDbType.BigInt, 8, SystemUsers.UserID);
            Params.addParameter("@MenuID", SqlDbType.NVarChar, -1, MenuID ?? string.Empty);

            bool Result = false;
            System.Data.DataTable dt = new System.Data.DataTable();
            DataSource.Query(sqlstr, Params, dt);
            if (dt != null && dt.Rows.Count==1)
            {
                Result = PublicFuction.CNullToInt(dt.Rows[0][0]) > 0;
            }
            return Result;
        }

        /// <summary>
        /// 添加权限
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="menuId"></param>
        /// <param name="menuRight"></param>
        /// <returns></returns>
        public int add(string roleId, string menuId, string menuRight)
        {
            // The values go into the inherited Parameters collection, and the base submit builds
            // the INSERT against this class's table.
            Parameters.addParameter("@roleId", roleId);
            Parameters.addParameter("@menuId", menuId);
            Parameters.addParameter("@menuRight", menuRight);

            return submit(OperatorType.INSERT);
        }

        /// <summary>
        /// 批量设置角色权限
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="tree"></param>
        /// <returns></returns>
        public int batchSet(string roleId, BelleRia.Business.MenuTree tree)
        {
            int code = 0;
            BelleRia.Business.MenuItem root = tree.Root;
            
            // The recursion starts at the tree root. The returned 100 does not depend on how many
            // items were written; that count is only shown through PopMsg.
            code = addItem(roleId,root,code);
            PublicFuction.PopMsg("成功设置" + code + "条记录!");
            return 100;
        }        
        
        /// <summary>
        /// 批量设置角色权限
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="MenuItem"></param>
        /// <returns></returns>
        public int batchSet(string roleId, BelleRia.Business.MenuItem MenuItem)
        {
            int code = 0;
            // Remembers the item the walk starts from in RootMenuID before recursing.
            RootMenuID = MenuItem.MenuId;
            code = addItem(roleId, MenuItem, code);
            PublicFuction.PopMsg("成功设置" + code + "条记录!");
            return 100;
        }

        /// <summary>
        /// 菜单权限的根节点特殊处理
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool IsRoot(BelleRia.Business.MenuItem item, string RootMenuID)
        {
            // True only for the item whose id is the literal "1040", and only when the given root
            // id is something else.
            if (item.MenuId == "1040" && !RootMenuID.Equals("1040"))
                return true;
            return false;
        }



        /// <summary>
        /// 设置权限
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="item"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        private int addItem(string roleId, BelleRia.Business.MenuItem item,int code)
        {
            // Each call builds at most one statement for its own item, with its own ParameterList,
            // so every item runs as a separate batch.
            StringBuilder sb = new StringBuilder();
            ParameterList parms = new ParameterList();
            int itemCode = code;
            if (item != null)
            {
                // Items with no MenuId or no MenuRight write nothing and are not counted, but
                // their children are still visited.
                if (item.MenuId != null && !"".Equals(item.MenuId))
                {
                    if (item.MenuRight != null)
                    {
                        parms.addParameter("@RoleId", SqlDbType.NVarChar, -1, roleId ?? string.Empty);
                        parms.addParameter("@MenuId", SqlDbType.NVarChar, -1, item.MenuId);
                        parms.addParameter("@MenuRight", SqlDbType.NVarChar, -1, item.MenuRight);
                        parms.addParameter("@ViewRight", SqlDbType.NVarChar, -1, item.ViewRight.ToString());
                        // An all-zero right string of five or six characters removes the role's
                        // row for that menu instead of storing it.
                        if (item.MenuRight.Equals("00000") || item.MenuRight.Equals("000000"))
                        {
                            sb.Append(" IF @MenuId IN (SELECT MenuId FROM "+TableName+" WHERE roleId = @RoleId)  \n DELETE "+TableName+" WHERE roleId = @RoleId AND menuId = @MenuId \n");
                        }
                        else
                        {
                            // Otherwise the statement is an upsert: it updates menuRight and
                            // ViewRight when the role already has the menu, and inserts a row when
                            // it does not. TableName comes from the base, and only the values are
                            // parameters.
                            sb.Append(" IF Exists(SELECT MenuId FROM " + TableName + " WHERE roleId = @RoleId and MenuID=@MenuId ) \n  UPDATE " + TableName + " SET menuRight = @MenuRight,ViewRight=@ViewRight WHERE roleId = @RoleId AND menuId = @MenuId \n ELSE \n  INSERT INTO " + TableName + "(roleId,menuId,menuRight,ViewRight) VALUES (@RoleId,@MenuId,@MenuRight,@ViewRight) \n");
                        }
                        // Deletes and upserts both count. For example, a root with "11111" and two
                        // children, one of them "00000", gives 3 when starting from 0.
                        itemCode++;
                    }
                }

                // Depth-first: the running count is passed into each child and comes back up
                // through the return value.
                for (int i = 0; i < item.Childs.Length; i++)
                {
                    itemCode = addItem(roleId,item.Childs[i],itemCode);
                }
            }
            // Runs after the child loop, so a node's descendants are written before the node
            // itself.
            if (sb.Length > 0) DataSource.Execute(sb.ToString(), parms);
            return itemCode;
        }

        /// <summary>
        /// 删除权限
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="menuId"></param>
        /// <returns></returns>
        public int delete(string roleId, string menuId)
        {
            // Conditions are plain SQL text, so both values are quoted and escaped through
            // ToSqlLiteral before being joined with AND into the WHERE clause of the base DELETE.
            Parameters.addConditions("AND", "roleId=" + ToSqlLiteral(roleId));
            Parameters.addConditions("AND", "menuId=" + ToSqlLiteral(menuId));

            return submit(OperatorType.DELETE);
        }        
        
        /// <summary>
        /// 根据角色删除权限
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public int delete(string roleId)
        {
            // Removes every menu permission the role has.
            Parameters.addConditions("AND", "roleId=" + ToSqlLiteral(roleId));
            return submit(OperatorType.DELETE);
        }

        /// <summary>
        /// 将值转换为 SQL 字符串常量（单引号转义）
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ToSqlLiteral(string value)
        {
            // Wraps the value in single quotes and doubles any embedded quotes, so ab'c becomes
            // 'ab''c'. Null becomes ''.
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// 修改权限
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="menuId"></param>
        /// <param name="menuRight"></param>
        /// <returns></returns>
        public int update(string roleId, string menuId, string menuRight)
        {
            
            // Only menuRight is set. The role and the menu pick the row through literal
            // conditions.
            Parameters.addParameter("@menuRight", menuRight);

            Parameters.addConditions("AND", "roleId=" + ToSqlLiteral(roleId));
            Parameters.addConditions("AND", "menuId=" + ToSqlLiteral(menuId));

            return submit(OperatorType.UPDATE);
        }

        /// <summary>
        /// 根据权限查询菜单
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public System.Data.DataTable findByRoleID(string roleId)
        {
            // Selects the constant 1 for each matching row, so the table shows only whether, and
            // how often, the role has permissions, not which menus.
            string sqlstr = "SELECT 1 FROM System_RoleRight A Where roleId = @roleId";
            ParameterList Params = new ParameterList();
            Params.addParameter("@roleId", SqlDbType.NVarChar, -1, roleId ?? string.Empty);
            System.Data.DataTable dt = new System.Data.DataTable();
            DataSource.Query(sqlstr, Params, dt);
            return dt;
        }
    }
}

/*
 * Reads and rewrites the links between users and roles in System_RoleUser, the roles each user may
 * grant in System_UserRoleRight, and menu-level permission checks. Simple lookups go through the
 * inherited submit pipeline, which takes SQL text or values staged on Parameters. Other methods
 * build SQL text themselves and fill a new DataTable through DataSource. Paging, bulk add or
 * delete and department scoping are passed to stored procedures. Caller-supplied id strings go
 * through ToIdList before being spliced into SQL, so text that is not numeric becomes the literal
 * NULL and matches no rows.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Data.SqlClient;
using BelleRia.Base;

namespace BelleRia.Ado
{
    public class SystemRoleUser : BusinessBase
    {
        /// <summary>
        /// Shared projection for findAll, findByRole and findByUser: each link row plus the user's
        /// name, account and password and the role's name. The inner joins drop links whose user or
        /// role row is missing, and callers append their own WHERE.
        /// </summary>
        private const string selectText = " SELECT A.*,B.userName,B.account,B.password,C.roleName FROM System_RoleUser A  WITH(NOLOCK) \n"
            + " INNER JOIN System_Users B  WITH(NOLOCK) ON A.userId = B.userId \n"
            + " INNER JOIN System_Roles C  WITH(NOLOCK) ON A.roleId = C.roleId \n"
            + "";
        /// <summary>
        /// Binds the object to System_RoleUser for the inherited operations.
        /// </summary>
        public SystemRoleUser()
            : base("System_RoleUser")
        {
        }
        /// <summary>
        /// 将逗号分隔的编号转换为安全的数字列表，无法解析时返回 NULL
        /// </summary>
        private static string ToIdList(string ids)
        {
            // Null or empty input yields the SQL literal NULL, so a comparison such as
            // "userId=NULL" matches nothing instead of silently dropping the filter.
            if (string.IsNullOrEmpty(ids))
                return "NULL";
            string[] parts = ids.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                long id;
                // One bad part makes the whole list NULL. For example, " 3, 7" gives "3,7" but
                // "3,x" gives "NULL", and "3,,7" also fails because the empty part does not parse.
                if (!long.TryParse(parts[i].Trim(), out id))
                    return "NULL";
                // Each part is rewritten from the parsed long, so a form like "+05" reaches SQL as
                // "5".
                parts[i] = id.ToString();
            }
            return string.Join(",", parts);
        }
        public override int findAll()
        {
            // Runs the shared join with no filter, returning every link.
            return submit(selectText, OperatorType.Query);
        }
        public int findByRole(string roleId)
        {
            string sql = selectText;
            // An empty roleId leaves the query unfiltered.
            if (roleId != null && !roleId.Equals(""))
                sql += " WHERE A.roleId = " + ToIdList(roleId);
            return submit(sql, OperatorType.Query);
        }
        /// <summary>
        /// 根据角色编号查找
        /// </summary>
        public DataTable findByRId(string roleId,string UserID)
        {
            // Builds one T-SQL batch. It reads the caller's ManageDepartmentsID from
            // System_UserPermission, then assembles a query over System_Users joined to
            // departments in @ExecSql and runs it with EXEC. An empty department string is turned
            // into NULL, which skips the department filter entirely.
            string sql = " Declare @UserID int \n"
                + "Set @UserID=" + ToIdList(UserID) + " \n"
                + "Declare @ManageDepartmentsID varchar(8000) \n"
                + "Select @ManageDepartmentsID=ManageDepartmentsID FROM System_UserPermission  WITH(NOLOCK) Where UserID=@UserID \n"
                + " IF( Len(@ManageDepartmentsID)<1) \n"
                + " BEGIN \n"
                + "\tSet @ManageDepartmentsID=NULL \n"
                + " END \n"
                + "Declare @ExecSql varchar(8000) \n"
                + "Set @ExecSql='Select A.*,C.DepartmentName as DepartmentName from System_Users A  WITH(NOLOCK) \n"
                + " Left Join System_Department C  WITH(NOLOCK) On A.DepartmentID=C.DepartmentID Where 1=1 ' \n"
                + "";
            if (roleId != null && !roleId.Equals(""))
            {
                // With a role, only users linked to that role are kept. The normalised id is
                // embedded inside the quoted dynamic string, so it ends up in SQL twice removed.
                sql += "Set @ExecSql=@ExecSql+' And A.UserID IN( Select UserID From System_RoleUser  WITH(NOLOCK) Where RoleID =" + ToIdList(roleId) + " ) ' \n";
            }
            // ManageDepartmentsID is pasted verbatim into an IN list, so it must already be a
            // comma-separated id list such as "4,9".
            sql+= " IF (@ManageDepartmentsID Is Not Null )\n"
                + "\t\tBegin \n"
                + "\t\tSet @ExecSql=@ExecSql+'And A.DepartmentID in ('+@ManageDepartmentsID+')' \n"
                + "\t\tEnd \n"
                + "Set @ExecSql=@ExecSql+' ' \n"
                + "Exec (@ExecSql) ";

            DataTable dt = new DataTable();
            // No parameter list is passed because every value is already inlined into the batch.
            DataSource.Query(sql, null, dt);
            return dt;
        }
        public DataTable findByRId(string roleId)
        {
            // Overload without department scoping that returns raw link rows, optionally limited
            // to a set of roles. For example, "2,5" gives "WHERE roleId in( 2,5)".
            string sql = " SELECT * FROM " + TableName;
            if (roleId != null && !roleId.Equals(""))
            {
                sql += " WHERE roleId in( " + ToIdList(roleId) + ")";
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        public DataTable queryRole(string UserID)
        {
            // Roles held by one or more users, with role names. When UserID is empty, every link
            // is returned.
            string sql = " SELECT A.*,R.RoleName FROM System_RoleUser A  WITH(NOLOCK) \n"
                + " INNER JOIN System_Roles R  WITH(NOLOCK) ON A.roleId = R.roleId \n"
                + "";
            if (UserID != null && !UserID.Equals(""))
            {
                sql += " WHERE A.UserID in( " + ToIdList(UserID) + ")";
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        public DataTable queryRole2(string UserID)
        {
            // DepartmentRoleName is "Department-Role" when the role's department has a name,
            // otherwise just the role name. For example, department Sales and role Manager give
            // "Sales-Manager". The left join keeps roles that have no department.
            string sql = " SELECT A.*,R.RoleName ,case isnull(B.DepartmentName,'') when '' then R.RoleName else \n" 
                          +" (B.DepartmentName + '-' + R.RoleName ) end as DepartmentRoleName \n"                           
                          +" FROM System_RoleUser A  WITH(NOLOCK) \n"
                          +" INNER JOIN System_Roles R  WITH(NOLOCK) ON A.roleId = R.roleId \n"
                          +" left join System_Department B  WITH(NOLOCK) on R.DepartmentID = B.DepartmentID \n"
                          +"";
            if (UserID != null && !UserID.Equals(""))
            {
                sql += " WHERE A.UserID in( " + ToIdList(UserID) + ")";
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        public DataTable Query(long UserID)
        {
            // Reads the roles the user is allowed to grant, not the roles the user holds. The left
            // join keeps rights whose role row is missing, with a null RoleName.
            string strSQL = "Select A.*,B.RoleName From System_UserRoleRight A  WITH(NOLOCK) \n"
                       + "Left Join System_Roles B  WITH(NOLOCK) on a.RoleID = b.RoleID \n"
                       + " Where A.UserID=@UserID \n"
                       + "Order by B.OrderID,B.RoleID\n";
            ParameterList List = new ParameterList();
            List.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, UserID);
            DataTable dt = new DataTable();
            DataSource.Query(strSQL.ToString(), List, dt);
            return dt;
        }

        public ReturnCode Add(long UserID, string UserRoleRight)
        {
            // Replaces the user's whole set of grantable roles in one batch: delete everything,
            // then insert once per id. A null UserRoleRight throws here, before any SQL runs.
            string[] sRoleID = UserRoleRight.Split(new char[] { ',' });
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append("Delete From System_UserRoleRight Where UserID=@UserID \n");
            // The current logged-in operator is recorded as CreateUserID on every inserted row.
            Int64 iOpuserid = SystemUsers.UserID;
            for (int i = 0; i < sRoleID.Length; i++)
            {
                int iRoleID = PublicFuction.CNullToInt(sRoleID[i]);
                // Entries that convert to zero or less, such as blanks, are skipped. A list like
                // "3,,8" therefore inserts two rows.
                if (iRoleID > 0)
                {
                    // iRoleID is an int, so only a number is inlined, while both user ids travel
                    // as parameters.
                    strSQL.Append("Insert Into System_UserRoleRight(UserID,RoleID,CreateUserID)\n"
                                        + "Select @UserID," + iRoleID + ",@CreateUserID \n");
                }
            }
            ParameterList List = new ParameterList();
            List.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, UserID);
            List.addParameter("@CreateUserID", System.Data.SqlDbType.BigInt, 0, iOpuserid);
            return DataSource.Execute(strSQL.ToString(), List);
        }
        public int findByUser(string userId)
        {
            string sql = selectText;
            if (userId != null && !userId.Equals(""))
                sql += " WHERE A.userId = " + ToIdList(userId);
            return submit(sql, OperatorType.Query);
        }

        /// <summary>
        /// 查询指定用户是否具有删除或编辑等权限
        /// </summary>
        public int IsCheckButtonRight(string menuID, long userID)
        {
            // Returns 1 when any role the user holds has a System_RoleRight row for the menu,
            // otherwise 0. A null table counts as no right.
            int iResult = 0;
            StringBuilder strSQL = new StringBuilder();
            strSQL.AppendLine(" SELECT 1 FROM dbo.System_RoleRight  WITH(NOLOCK) WHERE MenuID = @MenuID AND RoleID IN( ");
            strSQL.AppendLine(" SELECT RoleID FROM dbo.System_RoleUser  WITH(NOLOCK) WHERE UserID=@UserID)");

            ParameterList List = new ParameterList();
            List.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, userID);
            List.addParameter("@MenuID", System.Data.SqlDbType.VarChar, 0, menuID);
            DataTable dt = new DataTable();
            DataSource.Query(strSQL.ToString(), List, dt);
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    iResult = 1;
                }
            }
            return iResult;

        }
        public ReturnCode add(string roleId, string userId)
        {
            // Replaces all roles of one user inside an explicit transaction: it deletes the user's
            // links, then inserts one row per non-empty role id. A role id that does not parse is
            // inserted as NULL.
            string sql = " begin transaction \n"
                + "Delete System_RoleUser Where UserID=" + ToIdList(userId) + " \n";
            // A null roleId throws here, before the batch is sent.
            string[] roleIds = roleId.Split(',');
            for (int i = 0; i < roleIds.Length; i++)
            {
                if (!roleIds[i].Equals(""))
                    sql += " Insert Into System_RoleUser(RoleID,UserID)Values(" + ToIdList(roleIds[i]) + "," + ToIdList(userId) + ") \n";
            }
            sql += "commit transaction\n ";
            return DataSource.Execute(sql, null);
        }
        public ReturnCode addPowerRole(long userId, string RoleIDs)
        {
            // Uses the same replace pattern, but only the operator with UserID 1 may touch any
            // role. Every other operator deletes and inserts only roles they can grant through
            // System_UserRoleRight, so the target's other links survive. An empty RoleIDs list
            // just deletes.
            string sql = " begin transaction \n"
                + "Delete System_RoleUser Where UserID=" + userId;
            if (SystemUsers.UserID != 1)
                sql += " And RoleID IN(Select UR.RoleID From System_UserRoleRight UR Where UR.UserID=" + SystemUsers.UserID + ") \n";
            if (!string.IsNullOrEmpty(RoleIDs))
            {
                sql += " Insert Into System_RoleUser(RoleID,UserID)\n"
                    + "Select A.F1," + userId + " UserID From dbo.f_splitstr('" + RoleIDs.Replace("'", "''") + "',',') A ";
                if (SystemUsers.UserID != 1)
                    sql += " Where A.F1 IN(Select UR.RoleID From System_UserRoleRight UR Where UR.UserID=" + SystemUsers.UserID + ") \n";
            }
            sql += "commit transaction\n ";
            return DataSource.Execute(sql, null);
        }
        public int delete(string roleId, string userId)
        {
            // Removes one specific link. If either id does not parse, the condition compares to
            // NULL and nothing is deleted.
            Parameters.addConditions("AND", "roleId=" + ToIdList(roleId));
            Parameters.addConditions("AND", "userId=" + ToIdList(userId));
            return submit(OperatorType.Delete);
        }
        public int update(string roleId, string userId)
        {
            // roleId is staged as the new value unchanged, and the condition matches every link of
            // the user, so each of the user's rows receives this roleId.
            Parameters.addParameter("@roleId", roleId);
            Parameters.addConditions("AND", "userId=" + ToIdList(userId));
            return submit(OperatorType.Update, LoggerType.GENERAL);
        }
        /// <summary>
        /// 角色权限用户(分页)
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="whereCondition">查询条件</param>
        /// <param name="orderByExpression">排序条件</param>
        /// <param name="count">总数</param>
        public DataTable GetByQuery(int pageIndex, int pageSize, string whereCondition, string orderByExpression, out int count)
        {
            ParameterList List = new ParameterList();
            // The filter and sort are passed as text of at most 500 and 250 characters for the
            // procedure to apply.
            List.addParameter("@WhereCondition", System.Data.SqlDbType.NVarChar, 500, whereCondition);
            List.addParameter("@OrderByExpression", System.Data.SqlDbType.NVarChar, 250, orderByExpression);
            List.addParameter("@PageIndex", System.Data.SqlDbType.Int, 4, pageIndex);
            List.addParameter("@PageSize", System.Data.SqlDbType.Int, 4, pageSize);
            DataSet ds = new DataSet();
            ReturnCode RC = DataSource.RunProc("System_RoleUser_GetByQuery", List, ds);
            // The procedure must return two result sets: the page first, and the total count in
            // the first cell of the second.
            count = PublicFuction.CNullToInt(ds.Tables[1].Rows[0][0]);
            return ds.Tables[0];
        }
        /// <summary>
        /// 删除角色权限用户
        /// </summary>
        public ReturnCode Delete(string roleIDUserIDStr, long userID)
        {
            ParameterList List = new ParameterList();
            // The whole pair string is handed to the procedure to parse, and userID is recorded as
            // the operator.
            List.addParameter("@RoleIDUserIDStr", System.Data.SqlDbType.NVarChar, -1, roleIDUserIDStr);
            List.addParameter("@OpUserID", SqlDbType.BigInt, 8, userID);
            return DataSource.RunProc("System_RoleUser_Delete", List);
        }
        /// <summary>
        /// 删除指定角色下的所有权限用户
        /// </summary>
        public ReturnCode DeleteAll(int RoleID)
        {
            ParameterList List = new ParameterList();
            // Reuses the delete procedure, with the marker "All" in place of a pair list plus a
            // RoleID. The current logged-in user is the operator.
            List.addParameter("@RoleIDUserIDStr", System.Data.SqlDbType.NVarChar, -1, "All");
            List.addParameter("@RoleID", System.Data.SqlDbType.Int, 4, RoleID);
            List.addParameter("@OpUserID", SqlDbType.BigInt, 8, SystemUsers.UserID);
            return DataSource.RunProc("System_RoleUser_Delete", List);
        }
        /// <summary>
        /// 添加
        /// </summary>
        public ReturnCode Add(int roleID, string userIDs, long userID)
        {
            ParameterList List = new ParameterList();
            List.addParameter("@RoleID", System.Data.SqlDbType.Int, 4, roleID);
            // Adds a list of users to one role in a single procedure call, with the list passed as
            // one string.
            List.addParameter("@UserIDs", System.Data.SqlDbType.NVarChar, -1, userIDs);
            List.addParameter("@OpUserID", SqlDbType.BigInt, 8, userID);
            return DataSource.RunProc("System_RoleUser_Add", List);
        }
        /// <summary>
        /// 添加
        /// </summary>
        public ReturnCode AddAll(int RoleID)
        {
            ParameterList List = new ParameterList();
            List.addParameter("@RoleID", System.Data.SqlDbType.Int, 4, RoleID);
            // Same procedure with the marker "All" in place of a user list and the current
            // logged-in user as operator.
            List.addParameter("@UserIDs", System.Data.SqlDbType.NVarChar, -1, "All");
            List.addParameter("@OpUserID", SqlDbType.BigInt, 8, SystemUsers.UserID);
            return DataSource.RunProc("System_RoleUser_Add", List);
        }
        /// <summary>
        /// 更新指定用户的指定角色的维度权限
        /// </summary>
        public ReturnCode UpdateAreaInfo(string RoleID, string UserID, string DepIdList)
        {
            ParameterList List = new ParameterList();

            List.addParameter("@OpUserID", SqlDbType.BigInt, 8, SystemUsers.UserID);

            List.addParameter("@RoleID", SqlDbType.BigInt, 8, RoleID);
            List.addParameter("@UserID", SqlDbType.BigInt, 8, UserID);
            // DepIdList carries the department ids for this user and role pair, passed as one
            // string to the procedure.
            List.addParameter("@DepartmentIDList", SqlDbType.NVarChar, -1, DepIdList);

            return DataSource.RunProc("System_RoleUserDep_Update", List);
        }
    }
}

/*
 * Reads and writes per-user permission data, mainly rows of System_UserPermission, through the
 * DataSource helper of BusinessBase, with some queries reaching System_Users, System_Department
 * and house-assignment tables. Special-function checks look for a comma-wrapped number in the
 * user's SpecialFunction text, taken from session when present and otherwise from System_Users.
 * Department scope columns hold comma lists of single-quoted department IDs, which the query
 * methods match with LIKE and the department-maintenance methods rewrite in place. The add, update
 * and delete overloads queue values on the inherited Parameters object and then call submit, so
 * every value must be queued before submit runs. Skin and menu-mode setters change one row and
 * write an operation log entry.
 */
using System;
using System.Web;
using BelleRia.Base;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace BelleRia.Ado
{
    /// <summary>
    /// 用户权限类
    /// </summary>
    public class SystemUserPermission : BusinessBase
    {
        /// <summary>
        /// 构造
        /// </summary>
        public SystemUserPermission()
            : base("System_UserPermission")
        {
        }

        /// <summary>
        /// 用户有指定的特殊功能
        /// </summary>
        /// <param name="Special"></param>
        /// <returns></returns>
        public static bool UserSpecialFunction(int Special)
        {
            // The session copy is used when it exists, so no query runs. Otherwise the list is
            // read from the database on every call and is not stored back into session.
            // HttpContext.Current must be non-null here.
            if (HttpContext.Current.Session["SpecialFunction"] != null)
            {
                // Wrapping the number in commas matches whole entries only. For example, with
                // ",12,3," and Special 3, ",3," is found at index 3 and the result is true. With
                // Special 1, ",1," is not found, so "12" does not count as a match. The stored
                // text must start and end with a comma for its first and last entries to match.
                return HttpContext.Current.Session["SpecialFunction"].ToString().IndexOf("," + Special + ",") >= 0;
            }
            else
            {
                // No session value exists, so the same comma-wrapped search runs against the text
                // read fresh from System_Users.
                return new SystemUserPermission().GetSpecialFunction().IndexOf("," + Special + ",") >= 0;
            }
        }
        /// <summary>
        /// 用户有指定的特殊功能，简单SQL处理
        /// </summary>
        /// <param name="Special"></param>
        /// <returns></returns>
        public static bool UserSpecialFunctionForSql(int Special)
        {
            // Ignores session entirely and always reads the current database value, so changes
            // made during the session are seen.
            return new SystemUserPermission().GetSpecialFunction().IndexOf("," + Special + ",") >= 0;
        }
        /// <summary>
        /// 获取用户的特殊功能拼写串
        /// </summary>
        /// <returns></returns>
        public string GetSpecialFunction()
        {
            // Reads the SpecialFunction column of the current user, whose ID comes from
            // SystemUsers.UserID. NOLOCK reads without waiting on row locks.
            string Sql = @"Select SpecialFunction From System_Users  WITH(NOLOCK) Where UserID=" + SystemUsers.UserID;
            DataTable DT = new DataTable();
            DataSource.Query(Sql, null, DT);
            // When no user row is found, an empty string is returned, so every comma search made
            // by the callers gives false.
            if (DT.Rows.Count > 0)
            {
                return DT.Rows[0]["SpecialFunction"].ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// 根据条件查找用户权限信息
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="type">类型(0内部用户，1外部用户)</param>
        /// <returns></returns>
        public DataTable findByUser(string userId, string type)
        {
            // The left join to System_Users only supplies DirectSupervisorUserName. Permission
            // rows with no supervisor, or with an unknown one, are still returned with a null
            // name.
            string sql = @" SELECT A.UserID,A.Type,A.DepartmentsID,A.ManageDepartmentsID,A.DocDepartmentsID,A.PrecinctName,A.PrecinctID,A.Especially,A.DirectSupervisor,A.UserUnitIds ,
U.UserName As DirectSupervisorUserName FROM System_UserPermission A  WITH(NOLOCK) 
 Left Join System_Users U  WITH(NOLOCK) On A.DirectSupervisor=U.UserID ";
            ParameterList Param = new ParameterList();
            // Each filter is added only for a non-empty argument. When both arguments are null or
            // empty, every permission row is returned.
            if (userId != null && !userId.Equals(""))
            {
                sql += " WHERE A.userId = @userId";
                Param.addParameter("@userId", SqlDbType.VarChar, 50, userId);
            }
            if (type != null && !type.Equals(""))
            {
                // Chooses AND or WHERE by repeating the userId test. For example, userId "" and
                // type "1" give " WHERE A.type = @type", while userId "5" and type "1" give "...
                // WHERE A.userId = @userId AND A.type = @type".
                sql += (userId != null && !userId.Equals("") ? " AND" : " WHERE") + " A.type = @type";
                Param.addParameter("@type", SqlDbType.VarChar, 50, type);
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, Param, dt);
            return dt;
        }

        /// <summary>
        /// 更换皮肤
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="Skin"></param>
        /// <returns></returns>
        public ReturnCode SetSkin(string Skin, long UserID)
        {
            // The skin is lower-cased so the guard below compares the same form that GetSkin
            // returns. A null Skin throws here before any SQL runs.
            Skin = Skin.ToString().ToLower();
            ParameterList Param = new ParameterList();
            Param.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            Param.addParameter("@Skin", SqlDbType.VarChar, 50, Skin);
            // The update runs only when the row's current Skin differs from the new one, and
            // LastSkin keeps the previous value. For example, with Skin 'blue', setting 'red'
            // gives LastSkin 'blue' and Skin 'red'. Setting 'red' again changes nothing.
            string Sql = @"if not exists (select 1 from System_UserPermission with(nolock) where  UserID=@UserID and Skin=@Skin)
                    begin
	                    Update System_UserPermission Set LastSkin=Case When Skin=@Skin Then LastSkin Else Skin End ,Skin=@Skin Where UserID=@UserID
                    end";
            ReturnCode RC = DataSource.Execute(Sql, Param);
            // The log entry is written after Execute even when the guard skipped the update.
            new SystemOperationLog().add("更换皮肤为" + Skin);
            return RC;
        }
        /// <summary>
        /// 获取皮肤
        /// </summary>
        /// <returns></returns>
        public string GetSkin()
        {
            // Reads the stored skin of the current user, taken from SystemUsers.UserID.
            string Sql = @"Select Skin From System_UserPermission  WITH(NOLOCK) Where UserID=" + SystemUsers.UserID;
            DataTable DT = new DataTable();
            DataSource.Query(Sql, null, DT);
            if (DT.Rows.Count > 0)
            {
                // CNullToStr turns a database null into text, and lower-casing matches the form
                // written by SetSkin.
                return PublicFuction.CNullToStr(DT.Rows[0]["Skin"]).ToString().ToLower();
            }
            return string.Empty;
        }

        /// <summary>
        /// 更换菜单模式
        /// </summary>
        /// <param name="NavShowType"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public ReturnCode SetNavShowType(string NavShowType, long UserID)
        {
            ParameterList Param = new ParameterList();
            Param.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            Param.addParameter("@NavShowType", SqlDbType.VarChar, 10, NavShowType);
            // Writes the value as given, up to 10 characters, with no check of allowed modes.
            ReturnCode RC = DataSource.Execute("Update System_UserPermission Set NavShowType=@NavShowType Where UserID=@UserID", Param);
            // Logs the new mode whatever Execute reported.
            new SystemOperationLog().add("更换菜单显示模式为" + NavShowType);
            return RC;
        }


        #region  设置部门或用户访问权限
        /// <summary>
        /// 设置部门或用户访问权限
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public DataTable SetUserPower(Hashtable ht)
        {
            DataTable dt = new DataTable();
            try
            {
                ParameterList Param = new ParameterList();
                // Each Hashtable entry becomes one parameter. The key is the parameter name and
                // must match a parameter of the stored procedure, including its prefix. The value
                // is sent as text. A null value throws on ToString.
                IDictionaryEnumerator enu = ht.GetEnumerator();
                while (enu.MoveNext())
                {
                    Param.addParameter(enu.Key.ToString(), SqlDbType.VarChar, 900000, enu.Value.ToString());
                }
                // The stored procedure fills dt with whatever result set it returns, and dt is
                // passed back to the caller.
                DataSource.RunProc("System_Department_PowerSet", Param, dt);
                // The list is cleared only after the procedure has run. If an exception occurs, it
                // is rethrown without reaching this line.
                Param.clareParameters();
                return dt;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 用户部门权限调整
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public ReturnCode SetUserRight(long UserID)
        {
            ParameterList Param = new ParameterList();
            Param.addParameter("@UserID", SqlDbType.VarChar, 20, UserID.ToString());
            // When session has no UserID, the value "1" is sent as CreateUserID.
            Param.addParameter("@CreateUserID", SqlDbType.VarChar, 20, HttpContext.Current.Session["UserID"] != null ? HttpContext.Current.Session["UserID"].ToString() : "1");
            return DataSource.RunProc("System_Department_UserRight", Param);
        }
        /// <summary>
        /// 删除部门或用户访问权限
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public DataTable DelUserPower(Hashtable ht)
        {
            DataTable dt = new DataTable();
            try
            {
                ParameterList Param = new ParameterList();
                IDictionaryEnumerator enu = ht.GetEnumerator();
                while (enu.MoveNext())
                {
                    // Builds parameters the same way as SetUserPower, key as name and value as
                    // text, but runs the removal procedure instead.
                    Param.addParameter(enu.Key.ToString(), SqlDbType.VarChar, 900000, enu.Value.ToString());
                }
                DataSource.RunProc("System_Department_PowerDel", Param, dt);
                Param.clareParameters();
                return dt;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 查询用户权限
        /// </summary>
        /// <param name="DepartmentID"></param>
        /// <param name="ColumnName"></param>
        /// <returns></returns>
        public DataTable queryDepartmentUserPower(string DepartmentID, string ColumnName)
        {
            // ColumnName selects the scope column. Doubling "]" keeps it a single bracketed
            // identifier. The pattern becomes %'ID'%, so the ID must appear quoted inside the
            // column. For example, DepartmentID 12 matches "'5','12'" but not "'123'". The inner
            // joins to department and parameter tables exist only for the ordering below.
            // "U.UserID Is Not Null" drops permission rows without a matching user.
            string sql = @"Select A.UserID,U.UserName From System_UserPermission A  WITH(NOLOCK) 
Left Join System_Users U  WITH(NOLOCK) On A.UserID=U.UserID 
 LEFT JOIN System_Department D  WITH(NOLOCK) ON U.DepartmentID = D.DepartmentID
 Left join System_ParamValue P  WITH(NOLOCK) on U.Post = P.ParamValue and P.ParamTypeId=30 
 left join system_paramvalue f  WITH(NOLOCK) on U.Business = f.paramvalue and f.paramtypeid = '10400501' 
 left join system_paramvalue g  WITH(NOLOCK) on U.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
Where A.[" + (ColumnName ?? string.Empty).Replace("]", "]]") + @"] Like '%'''+@DepartmentID+'''%'   And U.UserID Is Not Null 
 ";
            // Orders by department order string, then post, business, salary level, the user's own
            // order and work date.
            sql += " ORDER BY d.OrderStr,P.OrderId,f.OrderID,g.OrderID,U.OrderID,U.workDate ";
            ParameterList Param = new ParameterList();
            Param.addParameter("@DepartmentID", SqlDbType.VarChar, 100, DepartmentID ?? string.Empty);
            DataTable dt = new DataTable();
            DataSource.Query(sql, Param, dt);
            return dt;
        }
        /// <summary>
        /// 根据部门查询该部门下所有用户的操作权限
        /// </summary>
        /// <param name="Condition"></param>
        /// <param name="Show"></param>
        /// <param name="DepartmentID"></param>
        /// <returns></returns>
        public DataTable QueryUser(string Condition, string Show, string DepartmentID)
        {
            // PowerAll is 0 when ManageDepartmentsID has text. It is 1 when the column is empty or
            // null, because Len of null is not greater than 0.
            string sql = @"Select A.UserID,U.UserName,D.AncestorName,D.DepartmentName, Case When Len(A.ManageDepartmentsID)>0 Then 0 Else 1 End As PowerAll 
";
            // Any Show value other than "Doc" or "Show" starts from System_UserDepartmentRight as
            // a0. The default branch of the switch below filters on a0, so the two choices must
            // stay paired.
            if (Show != "Doc" && Show != "Show")
            {
                sql += @"From System_UserDepartmentRight a0 WITH(NOLOCK) 
left join System_UserPermission A WITH(NOLOCK)  on a.UserID = a0.UserID 
";
            }
            else
            {
                sql += @"From System_UserPermission A  WITH(NOLOCK) 
";
            }
            // Only users with UserStatus 1 and an IsDifficulty value in the listed set are kept.
            sql += @"Left Join System_Users U  WITH(NOLOCK) On A.UserID=U.UserID 
 Left Join System_Department D WITH(NOLOCK)  ON U.DepartmentID = D.DepartmentID
 Left join System_ParamValue P  WITH(NOLOCK) on U.Post = P.ParamValue and P.ParamTypeId=30 
 left join system_paramvalue f  WITH(NOLOCK) on U.Business = f.paramvalue and f.paramtypeid = '10400501' 
 left join system_paramvalue g  WITH(NOLOCK) on U.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
Where U.UserID Is Not Null And U.UserStatus=1 And U.IsDifficulty IN(0,-1,1,2) 
";
            // Condition is appended verbatim after the WHERE clause, so it must begin with a
            // conjunction such as " And" to form valid SQL.
            if (!string.IsNullOrEmpty(Condition)) sql += Condition;
            // Converting to a long means only a number is written into the SQL text below.
            long DepartmentID2 = PublicFuction.CNullToInt64(DepartmentID);
            switch (Show)
            {
                case "Doc":
                    // Quotes are stripped and commas added around the list so the match is exact.
                    // For example, "'3','15'" becomes ",3,15,", which matches "%,15,%" but would
                    // not match "%,1,%".
                    sql += " And ','+replace(A.DocDepartmentsID,'''','')+',' LIKE '%," + DepartmentID2 + ",%' ";
                    break;
                case "Show":
                    sql += " And ','+replace(A.DepartmentsID,'''','')+',' LIKE '%," + DepartmentID2 + ",%' ";
                    break;
                default:
                    // The default branch filters on the a0 join table, which only exists in the
                    // FROM clause chosen for this case.
                    sql += " And a0.DepartmentID=" + DepartmentID2 + "";
                    break;
            }
            sql += " ORDER BY d.OrderStr,P.OrderId,f.OrderID,g.OrderID,U.OrderID,U.workDate ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// Returns the DocDepartmentsID text of one user from the table named by the base class's
        /// TableName. With a null or empty UserID, no WHERE clause is added and the first row of
        /// the whole table is returned. An empty string is returned when no row exists.
        /// </summary>
        public string getDocDepartmentsID(string UserID)
        {
            string sql = @" SELECT DocDepartmentsID FROM " + TableName + @" A  WITH(NOLOCK) 
";
            ParameterList Param = new ParameterList();
            if (UserID != null && !UserID.Equals(""))
            {
                sql += " WHERE A.UserID = @UserID";
                Param.addParameter("@UserID", SqlDbType.VarChar, 50, UserID);
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, Param, dt);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 获得用户对应的权限部门
        /// </summary>
        /// <param name="ColumnName">部门类型</param>
        /// <param name="UserID">用户ID</param>
        /// <returns></returns>
        public string getUserDepartmentsID(string ColumnName, string UserID)
        {
            // ColumnName names the scope column to read, escaped the same way as in
            // queryDepartmentUserPower. A null UserID is sent as an empty string, which finds no
            // row, so an empty string comes back.
            string sql = @" SELECT [" + (ColumnName ?? string.Empty).Replace("]", "]]") + @"] FROM System_UserPermission A  WITH(NOLOCK) 
 WHERE A.UserID = @UserID";
            ParameterList Param = new ParameterList();
            Param.addParameter("@UserID", SqlDbType.VarChar, 50, UserID ?? string.Empty);
            DataTable dt = new DataTable();
            DataSource.Query(sql, Param, dt);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            else
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Appends a new department, quoted as 'ID', to ManageDepartmentsID for users with the
        /// admin account and for the session user. For example, "'1','2'" with ID 7 becomes
        /// "'1','2','7'". A row whose list is empty or null is left unchanged, and QueryUser
        /// reports such rows with PowerAll 1. The Code of the returned ReturnCode is the result.
        /// </summary>
        public int addPower(string DepartmentID, string DepartmentName)
        {
            string sql = @" Declare @DepartmentID varchar(20) ,@DepartmentName varchar(100) 
  Set @DepartmentID=''''+@NewDepartmentID+''''  
 Set @DepartmentName=@NewDepartmentName 
 Update System_UserPermission Set " +
    "  ManageDepartmentsID=(Case When IsNull(ManageDepartmentsID,'')='' Then ManageDepartmentsID Else ManageDepartmentsID+','+@DepartmentID End ) " +
@"
 Where UserID IN ( 
 Select UserID From System_Users  
 Where Account='admin' Or UserID =@SessionUserID 
 ) 
";
            ParameterList Param = new ParameterList();
            Param.addParameter("@NewDepartmentID", SqlDbType.VarChar, 20, DepartmentID ?? string.Empty);
            Param.addParameter("@NewDepartmentName", SqlDbType.VarChar, 100, DepartmentName ?? string.Empty);
            // Session must hold UserID. A missing value throws on ToString before any SQL runs.
            Param.addParameter("@SessionUserID", SqlDbType.VarChar, 20, HttpContext.Current.Session["UserID"].ToString());
            return DataSource.Execute(sql, Param).Code;
        }
        /// <summary>
        /// 修改编号时调整用户权限
        /// </summary>
        /// <param name="DepartmentID"></param>
        /// <param name="DepartmentName"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public int UpdatePower(string DepartmentID, string DepartmentName, string ID)
        {
            // Looks up the department's current code by its row ID and rewrites the lists only
            // when the code has changed. A trailing comma is added so the last entry also ends in
            // "',", then the old entry is replaced and the added comma is cut off. For example,
            // "'3','35'" with old 3 and new 9 becomes "'3','35',", then "'9','35',", then
            // "'9','35'". The quote delimiters keep '35' untouched. A null list stays null.
            string sql = @" Declare @DepartmentID varchar(20) ,@DepartmentName varchar(100) 
  Set @DepartmentID=''''+@NewDepartmentID+''''  
 Set @DepartmentName=@NewDepartmentName 
 Declare @OldDepartmentID varchar(20) ,@OldDepartmentName varchar(100) 
 Select @OldDepartmentID=DepartmentID , @OldDepartmentName=DepartmentName 
 From System_Department 
 Where ID=@ID 
 IF(@OldDepartmentID!=@NewDepartmentID) 
  Begin 
   " +
    "     Update System_UserPermission Set  ManageDepartmentsID=Left(Replace(ManageDepartmentsID+',',''''+@OldDepartmentID+''',',@DepartmentID+',') ,Len(Replace(ManageDepartmentsID+',',''''+@OldDepartmentID+''',',@DepartmentID+','))-1) " +
@"
     Where UserID IN ( 
         Select UserID From System_Users  
         Where Account='admin' Or UserID =@SessionUserID 
         ) 
 End
";
            ParameterList Param = new ParameterList();
            Param.addParameter("@NewDepartmentID", SqlDbType.VarChar, 20, DepartmentID ?? string.Empty);
            Param.addParameter("@NewDepartmentName", SqlDbType.VarChar, 100, DepartmentName ?? string.Empty);
            Param.addParameter("@ID", SqlDbType.VarChar, 20, ID ?? string.Empty);
            // As in addPower, session UserID must be present, and it limits the rewrite to that
            // user and the admin account.
            Param.addParameter("@SessionUserID", SqlDbType.VarChar, 20, HttpContext.Current.Session["UserID"].ToString());
            return DataSource.Execute(sql, Param).Code;
        }
        /// <summary>
        /// 删除部门的权限
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public int DelPower(string ID)
        {
            // Looks up the department code for the row ID and calls System_Department_StatusSet
            // with Status 0 and the session user. The permission lists are not edited here. Any
            // change to them is left to that procedure.
            string sql = @" Declare @OldDepartmentID varchar(20) ,@OldDepartmentName varchar(100) 
 Select @OldDepartmentID=DepartmentID , @OldDepartmentName=DepartmentName 
 From System_Department 
 Where ID=@ID 
 exec System_Department_StatusSet @DepartmentID=@OldDepartmentID,@Status=0,@UserID=@SessionUserID
";
            ParameterList Param = new ParameterList();
            Param.addParameter("@ID", SqlDbType.VarChar, 20, ID ?? string.Empty);
            Param.addParameter("@SessionUserID", SqlDbType.VarChar, 20, HttpContext.Current.Session["UserID"].ToString());
            return DataSource.Execute(sql, Param).Code;
        }
        #endregion


        /// <summary>
        /// 批客源授权用添加区域客服专员授权搜索
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="type"></param>
        /// <param name="DirectSupervisor"></param>
        /// <param name="departmentsName"></param>
        /// <param name="departmentsID"></param>
        /// <param name="manageDepartmentsName"></param>
        /// <param name="manageDepartmentsID"></param>
        /// <param name="DocDepartmentsID"></param>
        /// <param name="DocDepartmentsName"></param>
        /// <param name="empty">客户抢0公2落客源4属客3所客1</param>
        /// <param name="UserUnitIds"></param>
        /// <returns></returns>
        public int add(string userId, string type, string DirectSupervisor, string departmentsName, string departmentsID, string manageDepartmentsName, string manageDepartmentsID, string DocDepartmentsID, string DocDepartmentsName, string empty, string UserUnitIds)
        {
            // Queues the column values on the shared Parameters object for the Insert done by
            // submit. An empty DirectSupervisor is stored as null. Null scope arguments are not
            // queued, so only the supplied columns are passed to the insert.
            Parameters.addParameter("@userId", userId);
            Parameters.addParameter("@type", type);
            if (DirectSupervisor != null && !DirectSupervisor.Equals(""))
            {
                Parameters.addParameter("@DirectSupervisor", DirectSupervisor);
            }
            else
            {
                Parameters.addParameter("@DirectSupervisor", null);
            }
            if (departmentsID != null)
            {
                Parameters.addParameter("@departmentsID", departmentsID);
            }
            if (manageDepartmentsID != null)
            {
                Parameters.addParameter("@ManageDepartmentsID", manageDepartmentsID);
            }
            if (DocDepartmentsID != null)
            {
                Parameters.addParameter("@DocDepartmentsID", DocDepartmentsID);
            }
            if (UserUnitIds != null)
            {
                Parameters.addParameter("@UserUnitIds", UserUnitIds);
            }
            // Runs the queued insert with single-record logging and returns submit's integer
            // result.
            return this.submit(OperatorType.Insert, LoggerType.Single);
        }

        /// <summary>
        /// 批客源授权添加老搜索系统
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="type"></param>
        /// <param name="departmentsName"></param>
        /// <param name="departmentsID"></param>
        /// <param name="manageDepartmentsName"></param>
        /// <param name="manageDepartmentsID"></param>
        /// <param name="precinctName"></param>
        /// <param name="precinctID"></param>
        /// <param name="Especially"></param>
        /// <returns></returns>
        public int add(string userId, string type, string departmentsName, string departmentsID, string manageDepartmentsName, string manageDepartmentsID, string precinctName, string precinctID, string Especially)
        {
            // Queues values for the insert used by the older search setup. Precinct and Especially
            // values are included only when non-null.
            Parameters.addParameter("@userId", userId);
            Parameters.addParameter("@type", type);
            if (departmentsID != null)
            {
                Parameters.addParameter("@departmentsID", departmentsID);
            }
            if (manageDepartmentsID != null)
            {
                Parameters.addParameter("@ManageDepartmentsID", manageDepartmentsID);
            }
            if (precinctName != null)
            {
                Parameters.addParameter("@PrecinctName", precinctName);
            }
            if (precinctID != null)
            {
                Parameters.addParameter("@PrecinctID", precinctID);
            }
            if (Especially != null)
            {
                Parameters.addParameter("@Especially", Especially);
            }
            return this.submit(OperatorType.Insert, LoggerType.Single);
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int delete(string userId)
        {
            // The userId is converted to a long before it is placed in the delete condition, so
            // only a number reaches the condition text.
            this.Parameters.addConditions("AND", "userId=" + PublicFuction.CNullToInt64(userId) + "");
            return this.submit(OperatorType.Delete, LoggerType.Single);
        }

        /// <summary>
        /// 根据用户授权信息重新指定用户的权限
        /// </summary>
        /// <param name="UserID">用户ID</param>
        /// <param name="ManageDepartmentsID"></param>
        /// <returns></returns>
        public ReturnCode UpdatePowerHouse(long UserID, string ManageDepartmentsID)
        {
            // Collects this user's CRM_OperatorHouse rows whose house lies under a top-level house
            // (ParentID 0) of a department outside ManageDepartmentsID. Descendants are found by
            // path prefix. For example, a top house with AncestorID "1|" and ID 5 gives "1|5|%",
            // which matches itself and a child with AncestorID "1|5|" and ID 8. The matched rows
            // are copied to CRM_OperatorHouseBak with the date and session user before deletion,
            // so the backup holds them. An empty list becomes "0" to keep the IN clause valid, and
            // a null list throws on Equals.
            string SQL =  @"Declare @DepartmentID int,@UserID bigint  
 Select @UserID=" + UserID + @" 
 select A.ID Into #TempOPH from CRM_OperatorHouse A 
 Where A.HouseID IN( 
      Select B.ID from (      
      select Distinct ID ,AncestorID from crm_HouseInfo Where
   DepartmentID Not IN( Select ID From System_Department Where DepartmentID IN(  
"+ (ManageDepartmentsID.Equals(string.Empty) ? "0" : PublicFuction.FormatStrIN(ManageDepartmentsID)) + @") ) and ParentID=0 
) A Left Join crm_HouseInfo B On B.AncestorID+Convert(varchar(20),B.ID)+'|' like A.AncestorID+Convert(varchar(20),A.ID)+'|%' 
  ) And A.operatorcode=@UserID    
 Insert Into CRM_OperatorHouseBak(UserID,HouseID,ActionDate,ActionUserID) 
 Select operatorcode,HouseID,GetDate(),@SessionUserID From CRM_OperatorHouse Where ID IN(Select ID From #TempOPH) 
 Delete CRM_OperatorHouse Where ID  IN(Select ID From #TempOPH) 
 Drop Table #TempOPH 
";
            ParameterList Param = new ParameterList();
            // The session UserID is recorded as ActionUserID in the backup rows and must be
            // present.
            Param.addParameter("@SessionUserID", SqlDbType.VarChar, 20, HttpContext.Current.Session["UserID"].ToString());
            return DataSource.Execute(SQL, Param);
        }

        /// <summary>
        /// 批客源授权编辑区域客服专员授权搜索
        /// </summary>
        /// <param name="type"></param>
        /// <param name="DirectSupervisor"></param>
        /// <param name="departmentsName"></param>
        /// <param name="departmentsID"></param>
        /// <param name="manageDepartmentsName"></param>
        /// <param name="manageDepartmentsID"></param>
        /// <param name="DocDepartmentsID"></param>
        /// <param name="DocDepartmentsName"></param>
        /// <param name="Empty"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int update(string type, string DirectSupervisor, string departmentsName, string departmentsID, string manageDepartmentsName, string manageDepartmentsID, string DocDepartmentsID, string DocDepartmentsName, string Empty, string userId)
        {
            // An empty DirectSupervisor queues null, which clears the supervisor. Null scope
            // arguments are not queued, so only the supplied columns are passed to the update.
            Parameters.addParameter("@type", type);
            if (DirectSupervisor != null && !DirectSupervisor.Equals("")) 
                Parameters.addParameter("@DirectSupervisor", DirectSupervisor);
            else
                Parameters.addParameter("@DirectSupervisor", null);
            if (departmentsID != null)
            {
                Parameters.addParameter("@departmentsID", departmentsID);
            }
            if (manageDepartmentsID != null)
            {
                Parameters.addParameter("@ManageDepartmentsID", manageDepartmentsID);
            }
            if (DocDepartmentsID != null)
            {
                Parameters.addParameter("@DocDepartmentsID", DocDepartmentsID);
            }
            // Limits the update to one user, whose ID is converted to a long before being put in
            // the condition text.
            Parameters.addConditions("AND", "userId=" + PublicFuction.CNullToInt64(userId) + "");
            return this.submit(OperatorType.Update, LoggerType.Single);
        }
        /// <summary>
        /// 批客源授权编辑老搜索系统
        /// </summary>
        /// <param name="type"></param>
        /// <param name="departmentsName"></param>
        /// <param name="departmentsID"></param>
        /// <param name="manageDepartmentsName"></param>
        /// <param name="manageDepartmentsID"></param>
        /// <param name="precinctName"></param>
        /// <param name="precinctID"></param>
        /// <param name="Especially"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int update(string type, string departmentsName, string departmentsID, string manageDepartmentsName, string manageDepartmentsID, string precinctName, string precinctID, string Especially, string userId)
        {
            // Queues values for the update used by the older search setup, skipping any argument
            // that is null.
            Parameters.addParameter("@type", type);
            if (departmentsID != null)
            {
                Parameters.addParameter("@departmentsID", departmentsID);
            }
            if (manageDepartmentsID != null)
            {
                Parameters.addParameter("@ManageDepartmentsID", manageDepartmentsID);
            }
            if (precinctName != null)
            {
                Parameters.addParameter("@PrecinctName", precinctName);
            }
            if (precinctID != null)
            {
                Parameters.addParameter("@PrecinctID", precinctID);
            }
            if (Especially != null)
            {
                Parameters.addParameter("@Especially", Especially);
            }
            // Restricts the update to the given user, with the ID converted to a long first.
            Parameters.addConditions("AND", "userId=" + PublicFuction.CNullToInt64(userId) + "");
            return this.submit(OperatorType.Update, LoggerType.Single);
        }

        /// <summary>
        /// Combines the older search fields with DocDepartmentsID in one update, queuing only
        /// non-null arguments and restricting the change to one user, whose ID is converted to a
        /// long.
        /// </summary>
        public int update(string type, string departmentsName, string departmentsID, string manageDepartmentsName, string manageDepartmentsID, string precinctName, string precinctID, string Especially, string DocDepartmentsID, string DocDepartmentsName, string userId)
        {
            Parameters.addParameter("@type", type);
            if (departmentsID != null)
            {
                Parameters.addParameter("@departmentsID", departmentsID);
            }
            if (manageDepartmentsID != null)
            {
                Parameters.addParameter("@ManageDepartmentsID", manageDepartmentsID);
            }
            if (precinctName != null)
            {
                Parameters.addParameter("@PrecinctName", precinctName);
            }
            if (precinctID != null)
            {
                Parameters.addParameter("@PrecinctID", precinctID);
            }
            if (Especially != null)
            {
                Parameters.addParameter("@Especially", Especially);
            }
            if (DocDepartmentsID != null)
            {
                Parameters.addParameter("@DocDepartmentsID", DocDepartmentsID);
            }
            Parameters.addConditions("AND", "userId=" + PublicFuction.CNullToInt64(userId) + "");
            return this.submit(OperatorType.Update, LoggerType.Single);
        }
    }
}

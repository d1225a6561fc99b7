/*
 * Serves as the data-access and session helper layer for employee rows in System_Users. Static
 * properties read the signed-in user's identity and profile from the ASP.NET session; most load a
 * missing value from the database and then store it back in session. Instance methods build SQL
 * text or call stored procedures through DataSource and return DataTables, ReturnCodes or status
 * numbers. Queries mostly join System_Department and System_ParamValue lookups, and many narrow
 * results through System_UserDepartmentRight for the current UserID. Create, update and delete
 * paths stage values in the inherited Parameters list and call submit, then write change history
 * through HistoryInsert and hand department cache keys to CacheManage.DeleteLike. A password-reset
 * path stores a random check code in System_UserPermission, sends it by SMS or mail, and accepts a
 * new password only while that code is fresh and unused.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web;
using System.Text;
using System.Collections;
using BelleRia.Base;
using BelleRia.Tools;
using System.Collections.Generic;
using BelleRia.Tools.NSCache.CacheKey;
using System.Data.SqlClient;

namespace BelleRia.Ado
{
    #region 用户类,userid为-1是同级用户，0为所有用户，其它以本身及下级用户
    /// <summary>
    /// "System_Users"类。
    /// </summary>
    public class SystemUsers : BusinessBase
    {
        /// <summary>
        /// Raised only by the long update overload, after the row is written, when the user already
        /// had a non-empty account that differs from the new one. The args carry the old and new
        /// account, the old and new department, and the user ID. Handlers run inline on the
        /// updating call, after the account-change log row is inserted and before the department
        /// cache keys are dropped, so a handler that throws also stops that clean-up.
        /// </summary>
        public event EventHandler<UserChangeEventArgs> UserChangeEvent;

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public SystemUsers() : base("System_Users") { }
        #endregion

        #region 审计事件
        /// <summary>
        /// 用户ID
        /// </summary>
        public static long UserID
        {
            // Reads the signed-in user from Session["UserID"] and returns 0 when there is no HTTP
            // context, no session or no stored value. Almost every query and history call below
            // keys on this value, so code running outside a request acts as user 0. The lazy
            // profile properties that test UserID > 0 then skip their database lookups.
            get
            {
                if (HttpContext.Current != null && HttpContext.Current.Session != null)
                {
                    if (HttpContext.Current.Session["UserID"] != null)
                    {
                        return PublicFuction.CNullToInt64(HttpContext.Current.Session["UserID"]);
                    }
                }
                return 0;
            }
        }
        /// <summary>
        /// 登录用户的IP
        /// </summary>
        public static string UserHostAddress
        {
            // Picks the client address in this order: the X-Forwarded-For request header, the same
            // name looked up through the request's combined collections, then
            // Request.UserHostAddress. A header value is returned as sent, so it can hold several
            // comma-separated addresses when proxies chain. delete passes this value to the
            // removal procedure as @IP.
            get
            {
                try
                {
                    if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Headers != null
                        && HttpContext.Current.Request.Headers.Get("X-Forwarded-For") != null)
                    {
                        return PublicFuction.CNullToStr(HttpContext.Current.Request.Headers.Get("X-Forwarded-For"));
                    }
                    if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Headers != null
                        && HttpContext.Current.Request.Headers["X-Forwarded-For"] != null)
                    {
                        return PublicFuction.CNullToStr(HttpContext.Current.Request.Headers["X-Forwarded-For"]);
                    }
                    if (HttpContext.Current != null && HttpContext.Current.Request != null
                        && HttpContext.Current.Request["X-Forwarded-For"] != null)
                    {
                        return PublicFuction.CNullToStr(HttpContext.Current.Request["X-Forwarded-For"]);
                    }
                    if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.UserHostAddress != null)
                    {
                        return PublicFuction.CNullToStr(HttpContext.Current.Request.UserHostAddress);
                    }
                    else
                    {
                        // Reached when there is no context or request, or UserHostAddress is null.
                        // The same literal is also the catch fallback below, so callers get a
                        // placeholder address instead of an exception.
                        return "0.0.0.0";
                    }
                }
                catch (Exception)
                {
                    return "0.0.0.0";
                }
            }
         }

        /// <summary>
        /// Raw department ID string kept in Session["DepartmentID"], or "" when unset. Neither
        /// HttpContext.Current nor Session is checked for null, so this property works only inside
        /// a request with session state. login stores the user's DepartmentID here, and the
        /// DepartmentID property prefers this value over a database read.
        /// </summary>
        public static string SessionDepartmentID
        {
            get
            {
                return HttpContext.Current.Session["DepartmentID"] != null ? PublicFuction.CNullToStr(HttpContext.Current.Session["DepartmentID"]) : "";
            }
            set
            {
                HttpContext.Current.Session["DepartmentID"] = value;
            }
        }
        /// <summary>
        /// 人事管理的部门清单
        /// </summary>
        public static string ManageDepartmentsID
        {
            // Comma list of the departments the user manages. The first read fills
            // Session["ManageDepartmentsID"] from SystemUserPermission.getUserDepartmentsID for
            // the current UserID, and later reads in the same session reuse it. Permission changes
            // therefore show up only after the key is cleared or a new session starts.
            // Query(condition, DepartmentID) reads the same session key directly and does not
            // trigger this load.
            get
            {
                if (HttpContext.Current.Session["ManageDepartmentsID"] != null)
                    return PublicFuction.CNullToStr(HttpContext.Current.Session["ManageDepartmentsID"]);
                else
                {
                    SystemUserPermission sUserPermission = new SystemUserPermission();
                    HttpContext.Current.Session["ManageDepartmentsID"] = sUserPermission.getUserDepartmentsID("ManageDepartmentsID", UserID.ToString());
                    return PublicFuction.CNullToStr(HttpContext.Current.Session["ManageDepartmentsID"]);
                }
            }
        }
        /// <summary>
        /// 用户的姓名
        /// </summary>
        public static string UserName
        {
            // Loads the user's name lazily and keeps it in Session["UserName"]. The lookup runs
            // only when the key is missing and UserID is positive. A missing user row stores "",
            // so the query is not repeated on every read. With no HTTP context it returns ""
            // without touching the session.
            get
            {
                if (HttpContext.Current == null) return string.Empty;
                if (HttpContext.Current.Session["UserName"] == null && UserID > 0)
                {
                    // UserID is a positive long at this point, so the concatenated text is a plain
                    // number. The other lazy profile properties below build their SQL the same
                    // way.
                    string sql = "Select UserName From System_Users WITH(NOLOCK) Where UserID=" + UserID;
                    DataTable dtUser = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dtUser);
                    if (dtUser.Rows.Count > 0)
                        HttpContext.Current.Session["UserName"] = dtUser.Rows[0][0].ToString();
                    else
                        HttpContext.Current.Session["UserName"] = string.Empty;
                }
                return HttpContext.Current.Session["UserName"] != null ? HttpContext.Current.Session["UserName"].ToString() : string.Empty;
            }
        }

        /// <summary>
        /// 用户的手机号
        /// </summary>
        public static string Phone
        {
            // Follows the UserName pattern for the mobile number in Session["Phone"]. An absent
            // user row caches "", so later reads do not query again.
            get
            {
                if (HttpContext.Current == null) return string.Empty;
                if (HttpContext.Current.Session["Phone"] == null && UserID > 0)
                {
                    string sql = "Select MobilePhone From System_Users WITH(NOLOCK) Where UserID=" + UserID;
                    DataTable dtUser = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dtUser);
                    HttpContext.Current.Session["Phone"] = dtUser != null && dtUser.Rows.Count > 0 ? dtUser.Rows[0][0].ToString() : string.Empty;
                }
                return HttpContext.Current.Session["Phone"] != null ? HttpContext.Current.Session["Phone"].ToString() : string.Empty;
            }
        }

        /// <summary>
        /// 用户的工号
        /// </summary>
        public static string CertificateName
        {
            // Unlike its neighbours, this property has no HTTP-context or UserID guard and stores
            // nothing when the user row is missing. In that case every read queries again and
            // returns null rather than "". IsWorkNo and IsExistsWorkNo test the same
            // CertificateName column.
            get
            {
                if (HttpContext.Current.Session["CertificateName"] == null)
                {
                    string sql = "Select CertificateName From System_Users WITH(NOLOCK) Where UserID=" + UserID;
                    DataTable dtUser = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dtUser);
                    if (dtUser.Rows.Count > 0)
                    {
                        HttpContext.Current.Session["CertificateName"] = dtUser.Rows[0][0].ToString();
                    }
                }
                return HttpContext.Current.Session["CertificateName"] as string;
            }
        }

        /// <summary>
        /// 用户的性别
        /// </summary>
        public static int Gender
        {
            // Cached as an int in Session["Gender"]. It returns 0 when there is no context, no
            // user or no row, and a missing row also stores 0, so the value is not looked up
            // again.
            get
            {
                if (HttpContext.Current == null) return 0;
                if (HttpContext.Current.Session["Gender"] == null && UserID > 0)
                {
                    string sql = "Select Sex From System_Users WITH(NOLOCK) Where UserID=" + UserID;
                    DataTable dtUser = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dtUser);
                    HttpContext.Current.Session["Gender"] = dtUser != null && dtUser.Rows.Count > 0 ? PublicFuction.CNullToInt(dtUser.Rows[0][0]) : 0;
                }
                return HttpContext.Current.Session["Gender"] != null ? PublicFuction.CNullToInt(HttpContext.Current.Session["Gender"]) : 0;
            }
        }


        /// <summary>
        /// 用户的部门 含层级
        /// </summary>
        public static string DepartmentName
        {
            // The LEFT JOIN keeps the user row even when its department is missing. The NULL name
            // becomes "" through ToString on DBNull and is cached, just like the "" stored when
            // the user row itself is absent.
            get
            {
                if (HttpContext.Current == null) return string.Empty;
                if (HttpContext.Current.Session["DepartmentName"] == null && UserID > 0)
                {
                    string sql = @"SELECT D.DepartmentName
FROM System_Users U WITH (NOLOCK) 
LEFT JOIN System_Department D WITH (NOLOCK) ON U.DepartmentID=D.DepartmentID
WHERE U.UserID=" + UserID;
                    DataTable dtUser = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dtUser);
                    HttpContext.Current.Session["DepartmentName"] = dtUser != null && dtUser.Rows.Count > 0 ? dtUser.Rows[0][0].ToString() : string.Empty;
                }
                return HttpContext.Current.Session["DepartmentName"] != null ? HttpContext.Current.Session["DepartmentName"].ToString() : string.Empty;
            }
        }
        /// <summary>
        /// 用户的部门 不含层级
        /// </summary>
        public static string AncestorName
        {
            // Same query shape as DepartmentName, but returns the department's AncestorName
            // column. The result is cached in Session["AncestorName"] under the same "" rules.
            get
            {
                if (HttpContext.Current == null) return string.Empty;
                if (HttpContext.Current.Session["AncestorName"] == null && UserID > 0)
                {
                    string sql = @"SELECT D.AncestorName
FROM System_Users U WITH (NOLOCK) 
LEFT JOIN System_Department D WITH (NOLOCK) ON U.DepartmentID=D.DepartmentID
WHERE U.UserID=" + UserID;
                    DataTable dtUser = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dtUser);
                    HttpContext.Current.Session["AncestorName"] = dtUser != null && dtUser.Rows.Count > 0 ? dtUser.Rows[0][0].ToString() : string.Empty;
                }
                return HttpContext.Current.Session["AncestorName"] != null ? HttpContext.Current.Session["AncestorName"].ToString() : string.Empty;
            }
        }
        /// <summary>
        /// 登录日志ID
        /// </summary>
        public static long LogID
        {
            // Session["LogID"] as a long, or 0 when the key is absent.
            get { return HttpContext.Current.Session["LogID"] != null ? PublicFuction.CNullToInt64(HttpContext.Current.Session["LogID"]) : 0; }
        }
        /// <summary>
        /// 
        /// </summary>
        public static long DepartmentID
        {
            // Returns the session department ID when it parses to a positive number. Otherwise it
            // queries System_Users on every read and does not store the result, so callers in a
            // loop hit the database each time. Returns 0 when the user row is missing.
            get
            {
                if (PublicFuction.CNullToInt64(SessionDepartmentID) > 0) return PublicFuction.CNullToInt64(SessionDepartmentID);
                string sql = "Select DepartmentID From System_Users WITH(NOLOCK) Where UserID=" + UserID;
                DataTable dtUser = new DataTable();
                BelleRia.DataSource.Query(sql, null, dtUser);
                return dtUser.Rows.Count > 0 ? PublicFuction.CNullToInt64(dtUser.Rows[0][0]) : 0;
            }
        }
        /// <summary>
        /// 账号
        /// </summary>
        public static string Account
        {
            // Prefers Session["EmailUserID"] over the database. login does not set that key, so
            // after a plain login every access reads Account from System_Users with no caching.
            // Returns "" when the user row is missing.
            get
            {
                if (HttpContext.Current.Session["EmailUserID"] != null)
                    return HttpContext.Current.Session["EmailUserID"].ToString();
                else
                {
                    string sql = "Select Account From System_Users WITH(NOLOCK) Where UserID=" + UserID;
                    DataTable dtUser = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dtUser);
                    return dtUser.Rows.Count > 0 ? dtUser.Rows[0][0].ToString() : string.Empty;
                }
            }
        }
        /// <summary>
        /// 经纪人识别码
        /// </summary>
        public static string AgentID
        {
            // login copies AgentID from the user row into session, so after login the session
            // value is used. Without it, the column is queried on every read. A stored DBNull
            // reads back as "" through ToString.
            get
            {
                if (HttpContext.Current.Session["AgentID"] != null)
                    return HttpContext.Current.Session["AgentID"].ToString();
                else
                {
                    string sql = "Select AgentID From System_Users WITH(NOLOCK) Where UserID=" + UserID;
                    DataTable dtUser = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dtUser);
                    return dtUser.Rows.Count > 0 ? dtUser.Rows[0][0].ToString() : string.Empty;
                }
            }
        }

        /// <summary>
        /// 第三方账户
        /// </summary>
        public static string AccountForThirdSystem
        {
            // Same session-first pattern as AgentID. login also stores AccountForThirdSystem;
            // without that key the column is queried on every read.
            get
            {
                if (HttpContext.Current.Session["AccountForThirdSystem"] != null)
                    return HttpContext.Current.Session["AccountForThirdSystem"].ToString();
                else
                {
                    string sql = "Select AccountForThirdSystem From System_Users WITH(NOLOCK) Where UserID=" + UserID;
                    DataTable dtUser = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dtUser);
                    return dtUser.Rows.Count > 0 ? dtUser.Rows[0][0].ToString() : string.Empty;
                }
            }
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public static DataRow GetUserInfo(long UserID)
        {
            // Returns the first matching profile row, or null. The Birthday column is a 0/1 flag,
            // not the date. DateAdd moves the birth date forward by the number of year boundaries
            // up to now, landing on this year's month and day, and DateDiff in days is 0, giving
            // 1, only when that day is today. For a birth date on 29 February, SQL Server's
            // DateAdd yields 28 February in non-leap years, so the flag is 1 on that day.
            string sql = @"Select 
Case When DateDiff(Day,DateAdd(Year, DateDiff(Year,Birthday,GetDate()),Birthday),GetDate()) =0 Then 1 Else 0 End As Birthday,
A.Account,B.LastSkin,B.Skin,B.NavShowType,A.UserID,A.UserName,A.Business,A.PhotoID,ISNULL(p.ParamValueName,'') AS DBAccessName 
From System_Users A WITH(NOLOCK)
Left Join System_UserPermission B WITH(NOLOCK) ON A.UserID=B.UserID 
LEFT JOIN dbo.System_ParamValue p WITH(NOLOCK) ON B.DBAccessID=p.ParamValueID AND p.ParamTypeID='90100585' 
Where A.UserID=@UserID 
";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, UserID);
            // The LEFT JOINs keep users without a permission row; Skin, LastSkin and NavShowType
            // are then NULL. DBAccessName falls back to '' through ISNULL when no matching
            // parameter value exists.
            DataSource.Query(sql, pl, dt);
            if (dt.Rows.Count > 0)
                return dt.Rows[0];
            else
                return null;
        }

        /// <summary>
        /// 获取用户生日
        /// </summary>
        /// <returns></returns>
        public static bool UserBirthday
        {
            get
            {
                // Queries the birth date on every read, unlike the session-cached properties, and
                // compares only month and day against the web server's local clock. A birth date
                // on 29 February therefore matches only in leap years, whereas GetUserInfo's SQL
                // flag fires on 28 February in other years.
                string sql = string.Format("Select A.Birthday From System_Users A WITH(NOLOCK) Where A.UserID={0} ", UserID);
                DataTable dt = new DataTable();
                DataSource.Query(sql, null, dt);
                if (dt != null && dt.Rows.Count > 0)
                {
                    DateTime Birthday = PublicFuction.CNullToDate(dt.Rows[0]["Birthday"]);
                    return (Birthday.Month == DateTime.Now.Month && Birthday.Day == DateTime.Now.Day);
                }
                return false;
            }
        }

        /// <summary>
        /// -1 marks "not loaded yet". Because the field is static, the value is shared by every
        /// request in the process and read from the parameter table only once. A later change to
        /// that parameter is not seen until the process reloads.
        /// </summary>
        private static int _OrderByType = -1;
        /// <summary>
        /// 排序方式
        /// 0:公司内连续排序
        /// 1:按部门排序
        /// </summary>
        public static int OrderByType
        {
            get
            {
                if (_OrderByType >= 0) return _OrderByType;
                _OrderByType = PublicFuction.CNullToInt(new SystemParamValue().getParamValue("10400520", "1"));
                return _OrderByType;
            }
        }
        #endregion


        #region IBusiness 成员

        /// <summary>
        /// Delegates to the base class's submit with a select operation. The loaded rows stay in
        /// the base class, and the int is submit's status.
        /// </summary>
        public override int findAll()
        {
            return submit(OperatorType.select);
        }

        /// <summary>
        /// 获取当前用户的常用联系人选择记录 
        /// </summary>
        /// <returns></returns>
        public DataTable QueryChoiceHistory()
        {
            // Returns up to 20 of the current user's most recent picks from
            // System_UserChoiceHistory, newest first. The inner join on System_UserDepartmentRight
            // keeps only picked users in departments the current user has a right to. Picks
            // outside that scope drop out before TOP 20 is applied. BusinessName comes from the
            // parameter lookup and is NULL when no matching value exists.
            string sql = @"Select top 20 
u.Sex, U.UserID,U.Account,U.UserName,u.MobilePhone,u.Business,D.DepartmentID,D.DepartmentName,D.AncestorName 
 ,f.ParamValueName As BusinessName From System_UserChoiceHistory A With(NOLOCK) 
 Inner Join System_Users U  With(NOLOCK) On A.UserID=U.UserID 
 Inner Join System_UserDepartmentRight DR ON DR.UserID=@UserID And DR.DepartmentID=U.DepartmentID 
 Left Join System_Department D With(NOLOCK) On U.DepartmentID=D.DepartmentID 
 left join system_paramvalue f With(NOLOCK) on u.Business = f.paramvalue and f.paramtypeid = '10400501' Where  A.CreateUserID=@UserID 
 Order By A.CreateDate Desc 
";
            DataTable dt = new DataTable();

            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            DataSource.Query(sql, pl, dt);
            return dt;
        }

        /// <summary>
        /// 获取当前用户的常用联系人选择记录 
        /// </summary>
        /// <returns></returns>
        public DataTable QueryChoiceHistory(string condition)
        {
            // Same query as the parameterless overload, with condition inserted between the WHERE
            // clause and the ORDER BY. condition must start with AND or OR and may use the aliases
            // A, U, DR, D and f. Only @UserID is bound, so condition cannot carry its own
            // parameters.
            string sql = @"Select top 20 
u.Sex, U.UserID,U.Account,U.UserName,u.MobilePhone,u.Business,D.DepartmentID,D.DepartmentName,D.AncestorName 
 ,f.ParamValueName As BusinessName From System_UserChoiceHistory A With(NOLOCK) 
 Inner Join System_Users U  With(NOLOCK) On A.UserID=U.UserID 
 Inner Join System_UserDepartmentRight DR ON DR.UserID=@UserID And DR.DepartmentID=U.DepartmentID 
 Left Join System_Department D With(NOLOCK) On U.DepartmentID=D.DepartmentID 
 left join system_paramvalue f With(NOLOCK) on u.Business = f.paramvalue and f.paramtypeid = '10400501' Where  A.CreateUserID=@UserID 
" + condition + @" Order By A.CreateDate Desc 
";
            DataTable dt = new DataTable();

            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            DataSource.Query(sql, pl, dt);
            return dt;
        }

        /// <summary>
        /// 获取当前用户的常用联系人选择记录(考勤使用)
        /// </summary>
        /// <returns></returns>
        public DataTable QueryChoiceHistoryCheckUser()
        {
            // Identical to QueryChoiceHistory except for an added inner join to HR_WorkCheckUsers,
            // so only picked users listed in that table are returned.
            string sql = @"Select top 20 
u.Sex, U.UserID,U.Account,U.UserName,u.MobilePhone,u.Business,D.DepartmentID,D.DepartmentName,D.AncestorName 
 ,f.ParamValueName As BusinessName From System_UserChoiceHistory A With(NOLOCK) 
 Inner Join System_Users U  With(NOLOCK) On A.UserID=U.UserID 
 Inner Join System_UserDepartmentRight DR ON DR.UserID=@UserID And DR.DepartmentID=U.DepartmentID 
 Left Join System_Department D With(NOLOCK) On U.DepartmentID=D.DepartmentID 
 left join system_paramvalue f  WITH(NOLOCK) on u.Business = f.paramvalue and f.paramtypeid = '10400501'  inner join HR_WorkCheckUsers cu WITH(NOLOCK) on U.UserID = cu.UserID  Where  A.CreateUserID=@UserID 
 Order By A.CreateDate Desc 
";
            DataTable dt = new DataTable();

            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            DataSource.Query(sql, pl, dt);
            return dt;
        }

        /// <summary>
        /// 写入常用联系人选择记录
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode ChoiceHistory(Hashtable ht)
        {

            // Single quotes are removed from @Accounts before the hashtable becomes procedure
            // parameters, and the caller's hashtable is changed in place. Hashtable2Pl turns each
            // entry into a parameter, and @UserID is then appended for the session user.
            if (ht["@Accounts"] != null)
            {
                ht["@Accounts"] = ht["@Accounts"].ToString().Replace("'", "");
            }
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            return DataSource.RunProc("System_Users_ChoiceHistory", pl);
        }

        /// <summary>
        /// 会话中的等级
        /// </summary>
        public static long SessionGradeLevel
        {
            // -1 means no grade is cached in this session; GradeLevel treats any value of 0 or
            // more as loaded. Both getter and setter assume HttpContext.Current and Session exist.
            get { return HttpContext.Current.Session["GradeLevel"] != null ? PublicFuction.CNullToInt64(HttpContext.Current.Session["GradeLevel"]) : -1; }
            set { HttpContext.Current.Session["GradeLevel"] = value; }
        }

        /// <summary>
        /// 职工的等级
        /// </summary>
        public static long GradeLevel
        {
            get
            {
                // Uses the session value when it is 0 or more. Otherwise it reads GradeLevel from
                // System_Users, stores it (0 when the user row is missing) and returns it, so the
                // query normally runs once per session. Example: on the first read no key exists,
                // SessionGradeLevel is -1, the query returns 3, the session then holds 3, and
                // later reads return 3 directly.
                if (PublicFuction.CNullToInt64(SessionGradeLevel) >= 0)
                    return SessionGradeLevel;
                else
                {
                    string sql = string.Format("Select GradeLevel From System_Users WITH(NOLOCK) Where UserID={0}", UserID);
                    DataTable dtUser = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dtUser);
                    SessionGradeLevel = dtUser.Rows.Count > 0 ? PublicFuction.CNullToInt64(dtUser.Rows[0][0]) : 0;
                    return SessionGradeLevel;
                }
            }
        }

        /// <summary>
        /// 查实有账户的人员记录数(不包含部门)
        /// </summary>
        /// <param name="UserID">以”,”间隔</param>
        /// <returns>人员记录数</returns>
        public static long AccountCount(string UserID)
        {
            // Counts active users (UserStatus 1) that have a non-empty account. UserID here is a
            // comma-separated ID list placed verbatim inside NOT IN; for "5,7" the filter becomes
            // UserID Not IN(5,7). A null or empty list counts everyone. -1 is returned only when
            // the query yields no row.
            string condition = "Select count(*) As CountNum From System_Users WITH(NOLOCK) Where userStatus=1 And  IsNull(Account,'')<>'' ";
            if (UserID != null && !UserID.Equals(""))
            {
                condition = condition + " And UserID Not IN(" + UserID + ") ";
            }
            DataTable dt = new DataTable();
            DataSource.Query(condition, null, dt);
            if (dt.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt64(dt.Rows[0][0]);
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// 查询 所管辖的人员信息
        /// </summary>
        /// <param name="UserID">当前登录用户ID</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable findUserPowerAll(string UserID)
        {
            // Lists active users in departments where the session user holds a row in
            // System_UserDepartmentRight; IsNull(...,1) counts a NULL status as active. The
            // class-qualified SystemUsers.UserID is needed because the string parameter of the
            // same name hides the static property inside this method.
            string condition = string.Format(@" Select A.UserID,A.UserName from System_Users A WITH(NOLOCK)
                 Inner Join System_UserDepartmentRight DR ON DR.UserID={0} And DR.DepartmentID=A.DepartmentID
                Where IsNull(A.UserStatus,1) =1 ", SystemUsers.UserID);
            DataTable dt = new DataTable();
            DataSource.Query(condition, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询 全部人员信息
        /// </summary>
        /// <returns></returns>
        public DataTable findUserAll()
        {
            // Every user with UserStatus '1', regardless of department rights. Rows with a NULL
            // status are excluded here, unlike in findUserPowerAll.
            string condition = "" + " SELECT UserID,UserName FROM System_Users WITH(NOLOCK) WHERE UserStatus='1'";
            DataTable dt = new DataTable();
            DataSource.Query(condition, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询 全部有登录帐号人员信息
        /// </summary>
        /// <returns></returns>
        public DataTable findLoginUserAll()
        {
            // Like findUserAll, but also requires Account != ''. A NULL account fails that
            // comparison too, so only users with a non-empty account appear.
            string condition = "" + " SELECT UserID,UserName FROM System_Users WITH(NOLOCK) WHERE UserStatus='1' And Account!='' ";
            DataTable dt = new DataTable();
            DataSource.Query(condition, null, dt);
            return dt;
        }
        /// <summary>
        /// 获取有手机号的用户
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable queryUserMobile(string Condition)
        {
            // Active users in the current user's right-scoped departments who have a mobile
            // number; MobilePhone<>'' also drops NULLs. When Condition is not null it is appended
            // after the fixed WHERE, so it must begin with AND or OR and use the aliases A or DR.
            string sql = string.Format(@"
Select A.UserID,A.MobilePhone,A.UserName From System_users A  WITH(NOLOCK) 
Inner Join System_UserDepartmentRight DR  WITH(NOLOCK) ON DR.UserID={0} And DR.DepartmentID=A.DepartmentID 
Where A.MobilePhone<>'' And A.UserStatus=1 ", UserID);
            if (Condition != null)
            {
                sql = sql + Condition + "\n";
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 获取家庭成员/子女有手机号的用户
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable queryFamilyMobile(string Condition)
        {
            // Family members with a mobile number, for active employees in departments the current
            // user has rights to. The LEFT JOIN to System_Users behaves as an inner join because
            // the DR join and the WHERE clause both need B, so family rows without a matching
            // employee are left out.
            string sql = string.Format(@"
                Select A.UserID,A.Mobile,A.MemberName From HR_FamilyInfo A WITH(NOLOCK)  
                LEFT JOIN dbo.System_Users B WITH(NOLOCK)  ON A.UserID = B.UserID
                Inner Join System_UserDepartmentRight DR  WITH(NOLOCK) ON DR.UserID={0} And DR.DepartmentID=B.DepartmentID 
                Where A.Mobile<>'' And B.UserStatus=1 ", UserID);
            if (Condition != null)
            {
                sql = sql + Condition + "\n";
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 根据部门ID查找人员信息
        /// </summary>
        /// <param name="departmentId">部门主键</param>
        /// <param name="condition">where条件</param>
        /// <returns>查询结果的数据集</returns>
        public int findByDepartment(string departmentId, string condition)
        {
            // Loads users into the base class through submit, with StatusName plus text from three
            // parameter lookups: post, work type and the IsDifficulty label. StatusName maps
            // UserStatus 0, 1 and 2 to three fixed labels and is NULL for any other value.
            string sql = @" SELECT A.*,CASE WHEN UserStatus='0' THEN '新建' WHEN A.UserStatus='1' THEN '在用' WHEN A.UserStatus='2' THEN '禁用' END AS 'StatusName' , 
 b.paramvalueName as postname,b.orderId,c.paramvalueName as worktypename,d.paramvalueName as isDifficultyName 
 FROM " + TableName + @"  A   WITH(NOLOCK) 
  left join system_paramvalue b  WITH(NOLOCK) on a.post = b.paramvalue and b.paramtypeid = 30 
 left join system_paramvalue c  WITH(NOLOCK) on a.worktype = c.paramvalue and c.paramtypeid = 28 
 left join system_paramvalue d  WITH(NOLOCK) on a.isDifficulty = d.paramvalue and d.paramtypeid = 31 
 left join system_department e  WITH(NOLOCK) on a.departmentid = e.departmentid 
 where 1=1 
";
            // null, "0" and "-99" mean no department filter. Any other value matches the
            // department itself or its direct children through fatherDepartmentId, not deeper
            // descendants. Single quotes in the value are doubled before it is placed between
            // quotes.
            if (departmentId != null && departmentId != "0" && departmentId != "-99")
            {
                sql = sql + " And  (e.departmentId = '" + departmentId.Replace("'", "''") + "'";
                sql = sql + " or e.fatherDepartmentId  = '" + departmentId.Replace("'", "''") + "' ) \n";
            }
            if (condition != null)
            {
                sql = sql + condition + "\n";
            }
            // Sorts by post order, then work date. condition is appended before this line, so it
            // must not contain its own ORDER BY.
            sql += " ORDER BY b.orderId,a.workDate \n";
            // Returns submit's status; the rows themselves stay in the base class's state.
            return submit(sql, OperatorType.select);

        }
        /// <summary>
        ///查询 新建人员信息
        /// </summary>
        /// <param name="F">角色类型部门序号</param>
        /// <param name="ID">角色ID</param>
        /// <param name="Condition">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable QueryUserList(int F, long ID, string Condition)
        {
            // Recursive CTE that starts at department @ID and keeps adding rows whose
            // FatherDepartmentID is already in the set, yielding @ID and all its descendants. It
            // is prepended only in case 0, because a WITH clause must open the batch.
            string withSql = @"with depart as( 
    select DepartmentID,FatherDepartmentID
	from System_department d WITH(NOLOCK)
	where d.DepartmentID=@ID
	
	union all
	
	Select 
	d.DepartmentID,d.FatherDepartmentID
	From System_department d WITH(NOLOCK)
	inner join depart d1 on d1.DepartmentID=d.FatherDepartmentID
)";

            // {0} receives the WHERE clause chosen by F and {1} the caller's Condition, which is
            // appended after it and so must begin with AND or OR. StatusName maps UserStatus 0, 1
            // and 2 to fixed labels, and the ORDER BY follows department order, then post,
            // business and salary-level order.
            string sql = @"
SELECT 
A.UserID,A.UserName,A.Account,A.DepartmentID,A.Business,D.DepartmentName,D.AncestorName,
P.ParamValueName As PostName,f.ParamValueName As BusinessName,
g.ParamValueName as SalaryLevelName,
CASE WHEN A.UserStatus='0' THEN '新建' WHEN A.UserStatus='1' THEN '在用' WHEN A.UserStatus='2' THEN '禁用' END AS StatusName,
e.ParamValueName EduLevelName,D.ManageStyle,D.OutSourceStyle,
D.OrderStr,P.OrderId,f.OrderID,g.OrderID
FROM System_Users A WITH(NOLOCK) 
Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
Left join System_ParamValue P WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
left join system_paramvalue f WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501'
left join system_paramvalue g WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
left join system_paramvalue e WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5' 
 {0} {1}
ORDER BY d.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate 
";

            string condition = string.Empty;
            // F selects the membership test: 1 for users in role @ID, 2 for contacts in group @ID,
            // 0 for users whose primary or attached department lies anywhere under department @ID,
            // and 3 for users whose primary department is @ID or who are attached to exactly @ID.
            // For any other F no case runs and the {0} {1} placeholders stay in the SQL text, so
            // callers are expected to pass 0 to 3.
            switch (F)
            {
                case 1: //角色
                    sql = string.Format(sql, " WHERE Exists(\r\n                          Select 1 From System_RoleUser R1  WITH(NOLOCK) Where R1.RoleID =@ID And R1.UserID=A.UserID \r\n                        ) ", Condition);
                    break;
                case 2: //组
                    sql = string.Format(sql, " WHERE Exists(\r\n                         Select 1 From System_GroupList R1  WITH(NOLOCK) Where R1.GroupID =@ID And R1.ContactID=A.UserID \r\n                        ) ", Condition);
                    break;
                case 0: //主部门及挂接部门
                    // Case 0 uses the CTE twice. JT matches the user's own department, the derived
                    // table u matches attachments in System_UserDepartment, and the WHERE keeps a
                    // user when either side matched.
                    sql = withSql + string.Format(sql, @"   left join depart JT On JT.DepartmentID=A.DepartmentID 
left join (select UserID from System_UserDepartment ud with(nolock) inner join depart jt on ud.departmentID = jt.DepartmentID) u
 on a.UserID = u.UserID
                    WHERE ( JT.DepartmentID is not null or u.UserID is not null)  ", Condition);
                    break;
                case 3:    //挂接部门
                    sql = string.Format(sql, " WHERE (A.DepartmentID=@ID or A.UserID in (select UserID from System_UserDepartment with(nolock) where DepartmentID =@ID)) ", Condition);
                    break;
            }
            DataTable dt = new DataTable();

            ParameterList pl = new ParameterList();
            // @ID is the role, group or department ID depending on F. A single BigInt parameter
            // bound here serves every case.
            pl.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            DataSource.Query(sql, pl, dt);
            return dt;
        }
        /// <summary>
        ///查询 新建人员信息
        /// </summary>
        /// <param name="F">角色类型部门序号</param>
        /// <param name="ID">角色ID</param>
        /// <param name="Condition">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable QueryManageUserList(int F, long ID, string Condition)
        {
            // Same F cases as QueryUserList, but an extra inner join on System_UserDepartmentRight
            // keeps only users whose primary department the session user has a right to. The
            // session UserID is embedded in that join as quoted text.
            string withSql = @"with depart as( 
	select DepartmentID,FatherDepartmentID
	from System_department d WITH(NOLOCK)
	where d.DepartmentID=@ID
	
	union all
	
	Select 
	d.DepartmentID,d.FatherDepartmentID
	From System_department d WITH(NOLOCK)
	inner join depart d1 on d1.DepartmentID=d.FatherDepartmentID
)";

            string sql = @"
SELECT 
A.UserID,A.UserName,A.Account,A.DepartmentID,A.Business,D.DepartmentName,D.AncestorName,
P.ParamValueName As PostName,f.ParamValueName As BusinessName,
g.ParamValueName as SalaryLevelName,
CASE WHEN A.UserStatus='0' THEN '新建' WHEN A.UserStatus='1' THEN '在用' WHEN A.UserStatus='2' THEN '禁用' END AS StatusName,
e.ParamValueName EduLevelName,D.ManageStyle,D.OutSourceStyle,
D.OrderStr,P.OrderId,f.OrderID,g.OrderID
FROM System_Users A WITH(NOLOCK) 
inner join  System_UserDepartmentRight DR with(nolock) ON DR.DepartmentID=A.DepartmentID and DR.UserID='" + UserID + @"'
Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
Left join System_ParamValue P WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
left join system_paramvalue f WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501'
left join system_paramvalue g WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
left join system_paramvalue e WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5' 
 {0} {1}
ORDER BY d.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate 
";

            string condition = string.Empty;
            switch (F)
            {
                case 1: //角色
                    sql = string.Format(sql, " WHERE Exists(\r\n                          Select 1 From System_RoleUser R1  WITH(NOLOCK) Where R1.RoleID =@ID And R1.UserID=A.UserID \r\n                        ) ", Condition);
                    break;
                case 2: //组
                    sql = string.Format(sql, " WHERE Exists(\r\n                         Select 1 From System_GroupList R1  WITH(NOLOCK) Where R1.GroupID =@ID And R1.ContactID=A.UserID \r\n                        ) ", Condition);
                    break;
                case 0: //主部门及挂接部门
                    sql = withSql + string.Format(sql, @"   left join depart JT On JT.DepartmentID=A.DepartmentID 
left join (select UserID from System_UserDepartment ud WITH(NOLOCK) inner join depart jt on ud.departmentID = jt.DepartmentID) u
 on a.UserID = u.UserID
                    WHERE ( JT.DepartmentID is not null or u.UserID is not null)  ", Condition);
                    break;
                case 3:    //挂接部门
                    sql = string.Format(sql, " WHERE (A.DepartmentID=@ID or A.UserID in (select UserID from System_UserDepartment WITH(NOLOCK) where DepartmentID =@ID)) ", Condition);
                    break;
            }
            DataTable dt = new DataTable();

            ParameterList pl = new ParameterList();
            pl.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            DataSource.Query(sql, pl, dt);
            return dt;
        }

        /// <summary>
        ///签到设置 人员信息
        /// </summary>
        /// <param name="F">角色类型部门序号</param>
        /// <param name="ID">角色ID</param>
        /// <param name="Condition">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable QueryCheckUser(int F, long ID, string Condition)
        {
            // Combines QueryManageUserList's rights filter with an inner join on
            // HR_WorkCheckUsers, so only users registered there appear. The F cases and the @ID
            // binding are the same as in QueryUserList.
            string withSql = @"with depart as( 
	select DepartmentID,FatherDepartmentID
	from System_department d WITH(NOLOCK)
	where d.DepartmentID=@ID
	
	union all
	
	Select 
	d.DepartmentID,d.FatherDepartmentID
	From System_department d WITH(NOLOCK)
	inner join depart d1 on d1.DepartmentID=d.FatherDepartmentID
)";

            string sql = @"
SELECT 
A.UserID,A.UserName,A.Account,A.DepartmentID,A.Business,D.DepartmentName,D.AncestorName,
P.ParamValueName As PostName,f.ParamValueName As BusinessName,
g.ParamValueName as SalaryLevelName,
CASE WHEN A.UserStatus='0' THEN '新建' WHEN A.UserStatus='1' THEN '在用' WHEN A.UserStatus='2' THEN '禁用' END AS StatusName,
e.ParamValueName EduLevelName,D.ManageStyle,D.OutSourceStyle,
D.OrderStr,P.OrderId,f.OrderID,g.OrderID
FROM System_Users A WITH(NOLOCK) 
inner join  System_UserDepartmentRight DR with(nolock) ON DR.DepartmentID=A.DepartmentID and DR.UserID='" + UserID + @"'
Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
Left join System_ParamValue P WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
left join system_paramvalue f WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501'
left join system_paramvalue g WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
left join system_paramvalue e WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5'
inner join HR_WorkCheckUsers cu WITH(NOLOCK) on a.UserID = cu.UserID 
 {0} {1}
ORDER BY d.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate 
";

            string condition = string.Empty;
            switch (F)
            {
                case 1: //角色
                    sql = string.Format(sql, " WHERE Exists(\r\n                          Select 1 From System_RoleUser R1  WITH(NOLOCK) Where R1.RoleID =@ID And R1.UserID=A.UserID \r\n                        ) ", Condition);
                    break;
                case 2: //组
                    sql = string.Format(sql, " WHERE Exists(\r\n                         Select 1 From System_GroupList R1  WITH(NOLOCK) Where R1.GroupID =@ID And R1.ContactID=A.UserID \r\n                        ) ", Condition);
                    break;
                case 0: //主部门及挂接部门
                    sql = withSql + string.Format(sql, @"   left join depart JT On JT.DepartmentID=A.DepartmentID 
left join (select UserID from System_UserDepartment ud WITH(NOLOCK) inner join depart jt on ud.departmentID = jt.DepartmentID) u
 on a.UserID = u.UserID
                    WHERE ( JT.DepartmentID is not null or u.UserID is not null)  ", Condition);
                    break;
                case 3:    //挂接部门
                    sql = string.Format(sql, " WHERE (A.DepartmentID=@ID or A.UserID in (select UserID from System_UserDepartment WITH(NOLOCK) where DepartmentID =@ID)) ", Condition);
                    break;
            }
            DataTable dt = new DataTable();

            ParameterList pl = new ParameterList();
            pl.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            DataSource.Query(sql, pl, dt);
            return dt;
        }


        /// <summary>
        /// 根据部门ID查找人员信息(尤其处理离任人员)
        /// </summary>
        /// <param name="departmentId">部门主键</param>
        /// <param name="UserID"></param>
        /// <returns>查询结果的数据集</returns>
        public DataTable findByDId(string departmentId, string UserID)
        {
            // Returns users with IsDifficulty 1 or 2 in departments the rights holder may see. The
            // rights holder is the UserID argument when it parses to a positive number, otherwise
            // the session user. departmentId is a comma-separated list placed verbatim in IN(...);
            // a null or empty list leaves the department unrestricted. DISTINCT removes repeats
            // created by the joins.
            string sql = string.Format(@"
Select DISTINCT A.*,
e.DepartmentName as DepartmentName,e.OrderStr,b.orderId,f.OrderID,g.OrderID 
From System_Users A WITH(NOLOCK)
Inner Join System_UserDepartmentRight DR  WITH(NOLOCK) ON DR.UserID={0} And DR.DepartmentID=A.DepartmentID 
left join system_paramvalue b  WITH(NOLOCK) on a.post = b.paramvalue and b.paramtypeid = 30
left join system_paramvalue c  WITH(NOLOCK) on a.worktype = c.paramvalue and c.paramtypeid = 28
left join system_paramvalue d  WITH(NOLOCK) on a.isDifficulty = d.paramvalue and d.paramtypeid = 31
left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = 10400501
left join system_department e  WITH(NOLOCK) on a.departmentid = e.departmentid
left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = 27 
Where A.isDifficulty in (1,2) ", PublicFuction.CNullToInt64(UserID) > 0 ? UserID : SystemUsers.UserID.ToString());
            if (departmentId != null && !departmentId.Equals(""))
            {
                sql = sql + " And a.DepartmentId in( " + departmentId + ")  \n";
            }
            sql += " ORDER BY e.OrderStr,b.orderId,f.OrderID,g.OrderID,a.OrderID,a.workDate  \n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 根据一定条件筛选 User
        /// </summary>
        /// <param name="departmentId">部门主键</param>
        /// <param name="userName">姓名</param>
        /// <returns>查询到得数据集</returns>
        public int findbyConditon(string departmentId, string userName)
        {

            // Builds the filter into the base class's select. departmentId is appended as a bare
            // number, and null, "" or "0" skip it. userName becomes a contains match with single
            // quotes doubled. Returns submit's status; the rows stay in the base class.
            string sql = "SELECT * FROM " + TableName + "  WHERE 1=1 ";
            if (departmentId != null && !departmentId.Equals("") && !departmentId.Equals("0"))
            {
                sql = sql + " AND departmentId = " + departmentId;
            }
            if (userName != null && !userName.Equals(""))
            {
                sql = sql + " AND userName LIKE '%" + userName.Replace("'", "''") + "%' ";
            }

            return submit(sql, OperatorType.select);
        }

        /// <summary>
        /// 根据userId查找人员信息
        /// </summary>
        /// <param name="userId">用户主键</param>
        /// <returns>查询结果的数据集</returns>
        public int findByUser(string userId)
        {
            // Loads matching rows into the base class's Datatable; a null or empty userId loads
            // the whole table. delete and upInfo(Hashtable, string) call this first so they can
            // read the user's departmentID from Datatable for cache invalidation.
            string sql = " SELECT * FROM " + TableName;
            if (userId != null && !userId.Equals(""))
            {
                sql = sql + " WHERE userId = '" + userId.Replace("'", "''") + "'";
            }

            return submit(sql, OperatorType.select);

        }

        /// <summary>
        /// 根据userId查找人员信息
        /// </summary>
        /// <param name="userId">用户主键</param>
        /// <returns>查询结果的数据集</returns>
        public bool findUser(string userId, string UserName, string PostTitle)
        {
            // Returns true when at least one user matches every non-empty argument after trimming.
            // When all three are blank the WHERE is just 1=1, so any user in the table gives true.
            string sql = " SELECT * FROM " + TableName + " Where 1=1 \n";
            ParameterList pl = new ParameterList();
            if (userId != null && !userId.Equals(""))
            {
                sql = sql + " And userId = @UserID";
                pl.addParameter("@UserID", SqlDbType.VarChar, 50, userId.Trim());
            }
            if (UserName != null && !UserName.Equals(""))
            {
                sql = sql + " And UserName = @UserName";
                pl.addParameter("@UserName", SqlDbType.VarChar, 100, UserName.Trim());
            }
            if (PostTitle != null && !PostTitle.Equals(""))
            {
                sql = sql + " And PostTitle = @PostTitle";
                pl.addParameter("@PostTitle", SqlDbType.VarChar, 200, PostTitle.Trim());
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据userId查找人员信息
        /// </summary>
        /// <param name="userId">用户主键</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable findUser(string userId)
        {
            // Returns the rows directly instead of keeping them in the base class, with userId
            // bound as VarChar(50). A null or empty userId returns every user. DealPhoto and
            // UpdatePassWord read Rows[0] from this result.
            string sql = " SELECT * FROM " + TableName;
            ParameterList pl = new ParameterList();
            if (userId != null && !userId.Equals(""))
            {
                sql = sql + " WHERE userId = @UserID";
                pl.addParameter("@UserID", SqlDbType.VarChar, 50, userId);
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt;

        }

        /// <summary>
        /// 根据一定条件筛选User
        /// </summary>
        /// <param name="condition"></param>
        /// <returns>查询到得数据集</returns>
        public DataTable findCondition(string condition)
        
        {
            // Users in departments the session user has rights to, with department, post and
            // business names. The LEFT JOIN on System_RoleUser yields one row per role so that
            // condition can filter on R.RoleID. DISTINCT then folds those copies back into one row
            // per user, as long as the selected columns agree.
            string sql = string.Format(@"
SELECT 
DISTINCT 
A.*,D.DepartmentName,D.AncestorName,P.ParamValueName As PostName,f.ParamValueName AS BusinessName,
CASE WHEN UserStatus='0' THEN '新建' WHEN A.UserStatus='1' THEN '在用' WHEN A.UserStatus='2' THEN '禁用' END AS StatusName,
D.OrderStr,P.OrderId,f.OrderID,g.OrderID
FROM System_Users A WITH(NOLOCK)
Inner Join System_UserDepartmentRight DR WITH(NOLOCK) ON DR.UserID={0} And DR.DepartmentID=A.DepartmentID 
LEFT JOIN System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
LEFT JOIN System_RoleUser R  WITH(NOLOCK) ON A.UserID = R.UserID
Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501' 
left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
WHERE 1=1 ", UserID);
            if (condition != null)
            {
                sql = sql + condition + "\n";
            }
            sql += " ORDER BY d.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 根据一定条件筛选离职人员
        /// </summary>
        /// <param name="condition"></param>
        /// <returns>查询到得数据集</returns>
        public DataTable findDeparmentInStop(string condition)
        {
            // Users whose department has Status 0. Because D.Status is tested in the WHERE clause,
            // the LEFT JOIN acts as an inner join and users without a department row are excluded.
            // condition is appended before the ORDER BY.
            string sql = @"
            SELECT 
            A.*,D.DepartmentName,D.AncestorName 
            FROM System_Users A WITH(NOLOCK)
            LEFT JOIN System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
            WHERE 1=1 and D.Status = 0";
            if (condition != null)
            {
                sql = sql + condition + "\n";
            }
            sql += " ORDER BY d.OrderStr,A.OrderID,A.workDate,D.DepartmentName,D.AncestorName  ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        ///查询 新建人员信息
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable Query(string condition,string DepartmentID)
        {
            // IsOtherDepartment is 1 when the user is attached through System_UserDepartment to
            // some department in the subtree of @DepartmentID. The subtree test builds AncestorID
            // + own ID + '|' and looks for '|id|' inside it. For department 12 with AncestorID
            // '|1|5|', the string is '|1|5|12|', which matches @DepartmentID 1, 5 or 12.
            string sql = @"SELECT DISTINCT A.*,D.DepartmentName,D.AncestorName,P.ParamValueName As PostName, CASE WHEN UserStatus='0' THEN '新建' WHEN A.UserStatus='1' THEN '在用' WHEN A.UserStatus='2' THEN '禁用' END AS StatusName, D.OrderStr,P.OrderId,f.OrderID,g.OrderID,Case When UD.UserID Is Null Then 0 Else 1 End As IsOtherDepartment 
FROM System_Users A WITH(NOLOCK) 
 LEFT JOIN System_RoleUser R  WITH(NOLOCK) ON A.UserID = R.UserID
 LEFT JOIN System_Department D  WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
 Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId=30 
 left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501' 
 left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
 left join ( Select DISTINCT UserID From System_UserDepartment  WITH(NOLOCK) Where  DepartmentID IN(  Select DepartmentID From System_Department  WITH(NOLOCK) Where AncestorID+Convert(varchar(20),DepartmentID)+'|' Like '%|' + @DepartmentID + '|%' )) UD On A.UserID=UD.UserID 
 WHERE 1=1 ";
            if (condition != null)
            {
                sql = sql + condition + "\n";
            }
            // Reads the session key directly instead of going through ManageDepartmentsID, so this
            // restriction applies only after something else has filled the key. When it is filled,
            // the comma list is pasted into IN(...) unchanged.
            if (System.Web.HttpContext.Current.Session["ManageDepartmentsID"] != null
                && System.Web.HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0)
            {
                sql = sql + " And A.DepartmentID IN (" + System.Web.HttpContext.Current.Session["ManageDepartmentsID"].ToString() + ") \n";
            }
            sql += " ORDER BY d.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate ";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            // Bound as VarChar because it is concatenated into a LIKE pattern; a null DepartmentID
            // passes through CNullToStr first.
            pl.addParameter("@DepartmentID", SqlDbType.VarChar, 100, PublicFuction.CNullToStr(DepartmentID));
            DataSource.Query(sql, pl, dt);
            return dt;
        }


        /// <summary>
        ///查询 新建人员信息
        /// </summary>
        /// <param name="ht">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable QueryOperator(Hashtable ht)
        {
            // Supplies the session user as @UserID only when the caller did not, which adds that
            // key to the caller's hashtable. Every entry then becomes a parameter of
            // System_Users_OperatorQuery, whose result fills the returned table.
            if (ht["@UserID"] == null)
                ht.Add("@UserID", UserID);
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            DataTable dt = new DataTable();
            DataSource.RunProc("System_Users_OperatorQuery", pl, dt);
            return dt;
        }


        /// <summary>
        ///查询 人员信息(仅6项)
        /// </summary>
        /// <param name="UserID">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable QuerySmart(string UserID)
        {
            // Returns the listed users' core job fields. The UserID list passes through
            // PublicFuction.FormatIN before it is placed inside IN(...).
            string sql = @"SELECT A.UserID,A.DepartmentID,A.UserName,A.Workdate,A.BeginWorkDate, 
 A.Post,A.Business,A.SalaryLevel,A.IsDifficulty,A.GradeLevel,A.probationPost  
 FROM System_Users A WITH(NOLOCK) 
 WHERE A.UserID IN( " + PublicFuction.FormatIN(UserID) + ")\n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        ///查询 人员信息高级查询版(仅三项)
        /// </summary>
        /// <param name="Condition">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable QuerySmartAdv(string Condition)
        {
            // Condition is formatted directly after WHERE 1=1 and must begin with AND or OR. A
            // null Condition formats as empty and returns every user.
            string sql = string.Format(@"SELECT A.UserID,A.DepartmentID,A.Account,A.UserName
 FROM System_Users A WITH(NOLOCK) 
 WHERE 1=1 {0}
", Condition);
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询当前所有业务
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable QueryBusiness(string condition)
        {
            // Distinct business values held by users, with their parameter names, ordered by the
            // parameter's OrderID. The joins on D, P, g and e add no columns; they let condition
            // filter on those aliases.
            string sql = @"
                    SELECT 
                    Distinct 
                    A.Business As BusinessID,
                    f.ParamValueName As BusinessName,
                    f.OrderID 
                    FROM System_Users A WITH(NOLOCK) 
                    Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
                    Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
                    left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501'
                    left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
                    left join system_paramvalue e  WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5' 
                    WHERE 1=1 ";
            if (condition != null)
            {
                sql = sql + condition + "\n";
            }
            sql += " ORDER BY f.OrderID,a.Business";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询当前所有人员信息
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable Query(string condition)
        {
            // Full user rows with department and lookup names and no rights filter. condition is
            // appended after WHERE 1=1 and must start with AND or OR.
            string sql = @"
SELECT A.*,D.DepartmentName,D.AncestorName,P.ParamValueName As PostName,f.ParamValueName As BusinessName,
g.ParamValueName as SalaryLevelName,
CASE WHEN A.UserStatus='0' THEN '新建' WHEN A.UserStatus='1' THEN '在用' WHEN A.UserStatus='2' THEN '禁用' END AS StatusName,
e.ParamValueName EduLevelName,D.ManageStyle,D.OutSourceStyle,
D.OrderStr,P.OrderId,f.OrderID,g.OrderID
FROM System_Users A WITH(NOLOCK) 
Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501'
left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
left join system_paramvalue e  WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5' 
WHERE 1=1 ";
            if (condition != null)
            {
                sql = sql + condition + "\n";
            }
            sql += " ORDER BY d.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询签到设置的人员信息
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable QueryCheckUser(string condition, string IsCheckUser)
        {
            // The first branch returns users flagged IsCompanyCheckUser=1 in HR_WorkCheckUsers.
            // condition applies to this branch only.
            string sql = @"
                    SELECT A.*,D.DepartmentName,D.AncestorName,P.ParamValueName As PostName,f.ParamValueName As BusinessName,
                    g.ParamValueName as SalaryLevelName,
                    CASE WHEN A.UserStatus='0' THEN '新建' WHEN A.UserStatus='1' THEN '在用' WHEN A.UserStatus='2' THEN '禁用' END AS StatusName,
                    e.ParamValueName EduLevelName,D.ManageStyle,D.OutSourceStyle,
                    D.OrderStr,P.OrderId,f.OrderID,g.OrderID
                    FROM System_Users A WITH(NOLOCK) 
                    Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
                    Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
                    left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501'
                    left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
                    left join system_paramvalue e  WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5' 
                    inner join HR_WorkCheckUsers cu with(nolock) on a.UserID=cu.UserID and cu.IsCompanyCheckUser=1
                    WHERE 1=1   ";
            if (condition != null)
            {
                sql += condition;
            }

            // When IsCheckUser is "1", the UNION adds the session user if that user is registered
            // as a non-company check user (flag 0 or NULL), is active and has IsDifficulty 0–2.
            // UNION removes duplicate rows, and the ORDER BY appended afterwards sorts the
            // combined result. The second branch ignores condition.
            if (IsCheckUser == "1")
            {
                sql = sql + @" union SELECT A.*,D.DepartmentName,D.AncestorName,P.ParamValueName As PostName,f.ParamValueName As BusinessName,g.ParamValueName as SalaryLevelName, 
 CASE WHEN A.UserStatus='0' THEN '新建' WHEN A.UserStatus='1' THEN '在用' WHEN A.UserStatus='2' THEN '禁用' END AS StatusName, 
 e.ParamValueName EduLevelName,D.ManageStyle,D.OutSourceStyle,D.OrderStr,P.OrderId,f.OrderID,g.OrderID  FROM System_Users A WITH(NOLOCK)  
 Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID 
 Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
 left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501' 
 left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
 left join system_paramvalue e  WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5' 
 inner join HR_WorkCheckUsers cu with(nolock) on a.UserID=cu.UserID and isnull(cu.IsCompanyCheckUser,0)=0 
 WHERE A.IsDifficulty in (0,1,2) And A.UserStatus=1 and A.UserID=" + UserID;
            }

            sql += " ORDER BY d.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate ";
            DataTable dt = new DataTable();

            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询当前所有人员信息
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable QueryForSelector(string condition)
        {
            // The widest user projection here: lookup names, census region, first-degree
            // education, contract and change views, company and legal-unit details. There is no
            // DISTINCT, so a user with several rows in HR_Contract_View, hr_changedetail_view or
            // first-degree HR_Education appears once per combination. Callers that need one row
            // per user must narrow through condition.
            string sql = @"
                SELECT A.*,
                D.SalaryDepartmentID,
                D.DepartmentName,D.AncestorName,P.ParamValueName As PostName,f.ParamValueName As BusinessName,
                g.ParamValueName as SalaryLevelName,n.ParamValueName as BusinessLevelName,
                CASE WHEN A.UserStatus='0' THEN '新建' WHEN A.UserStatus='1' THEN '在用' 
                    WHEN A.UserStatus='2' THEN '禁用' END AS StatusName,
                e.ParamValueName EduLevelName,
                D.OrderStr,P.OrderId,f.OrderID,g.OrderID,
                (isnull(s.AreaName,'') + isnull(s1.AreaName,'')) AS CensusRegister,
                h.ParamValueName as GradeLevelName,h.OrderID As GradeLevelOrderID,
                D.LevelID,j.ParamValueName as LevelIDName,k.ParamValueName AS sexName,
                l.ParamValueName as EvaluationName,ED.GraduateSchool,ED.GraduateMajor,
                e1.ParamValueName as FirstchangeLevelName, m.ParamValueName as firstdegreeName,
                CONVERT(VARCHAR(20),hc.BeginDate,23) + '~' + CONVERT(VARCHAR(20),hc.EndDate,23) as ContractDate,
                p1.ParamValueName as FinanceCompanyName, p2.ParamValueName as SectionName, 
                p3.ParamValueName as RedGreenPointName,hc.ContractSubjectName,hc.ContractSubjectID,hcv.DimissionReason,
                CP.DepartmentName AS CompanyName,p4.ParamValueName AS postTypeName,CP.DepartmentID AS CompanyID,CP.Address,
                D.LegalUnitId,LU.Name as LegalUnitName,LU.City,LU.CityName,LU.RegAddress,A.ContractDepartID,LU1.Name as ContractDepartName,
                p5.ParamValueName as GroupsTypeName,D.ManageStyle,CONVERT(VARCHAR(20),hc.SignDate,23) as ContractSignDate,
                case when hc.Status=1 then CONVERT(VARCHAR(20),hc.BeginDate,23) else '' end as ContractBeginDate,
                case when hc.Status=1 then CONVERT(VARCHAR(20),hc.EndDate,23) else '' end as ContractEndDate
                FROM System_Users A WITH(NOLOCK) 
                Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
                Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
                left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501'
                left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
                left join system_paramvalue e  WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5' 
                left join system_paramvalue h  WITH(NOLOCK) on a.GradeLevel = h.paramvalue and h.paramtypeid = '1040051170' 
                left join system_paramvalue j  WITH(NOLOCK) on D.LevelID = j.paramvalue and j.paramtypeid = '90104002' 
                left join system_paramvalue l  WITH(NOLOCK) on A.Evaluation = l.paramvalue and l.paramtypeid = '1040051180' 
                left join system_paramvalue k  WITH(NOLOCK) on A.sex = k.paramvalue and k.paramtypeid = '6' 
                left join system_paramvalue n  WITH(NOLOCK) on A.BusinessLevel = n.paramvalue and n.paramtypeid = '1040051230'
                left join system_paramvalue p1  WITH(NOLOCK) on A.FinanceCompany = p1.paramvalue and p1.paramtypeid = '1040051244' 
                left join system_paramvalue p2  WITH(NOLOCK) on A.Section = p2.paramvalue and p2.paramtypeid = '1040051252'  
                left join system_paramvalue p3  WITH(NOLOCK) on A.RedGreenPoint = p3.paramvalue and p3.paramtypeid = '1040051254'
                LEFT JOIN system_paramvalue p4 WITH(NOLOCK) on A.postType = p4.paramvalue and p4.paramtypeid = '10400532'
                LEFT JOIN system_paramvalue p5 WITH(NOLOCK) on A.GroupsType = p5.paramvalue and p5.paramtypeid = '1040051160'
                left join System_Area s  WITH(NOLOCK) on A.State =s.AreaCode And s.ParentAreaCode='0001'
                left join System_Area s1  WITH(NOLOCK) on A.City =s1.AreaCode 
                left join HR_Education ED  WITH(NOLOCK) on A.UserID =ED.UserID and isnull(ED.IsFirstDegree,0) = 1
                left join system_paramvalue e1  WITH(NOLOCK) on ED.changeLevel = e1.paramvalue and e1.paramtypeid = '5' 
                left join system_paramvalue m  WITH(NOLOCK) on ED.degree = m.paramvalue and m.paramtypeid = '10400535' 
                left join HR_Contract_View hc  WITH(NOLOCK) on hc.UserID=A.UserID
                left join hr_changedetail_view hcv WITH(NOLOCK) on hcv.UserID=A.UserID
                left Join System_Department CP WITH(NOLOCK) on D.CompanyID=CP.DepartmentID
                left Join BCRM_Legal_Unit LU WITH(NOLOCK) on D.LegalUnitId=LU.ID
                left Join BCRM_Legal_Unit LU1 WITH(NOLOCK) on A.contractDepartID=LU1.ID
                WHERE 1=1 ";
            if (condition != null)
            {
                sql = sql + condition + "\n";
            }
            sql += " ORDER BY d.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询当前所有人员信息
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable QueryUserTree(string condition)
        {
            // UD unions each user's primary department and business with every attached department
            // from System_UserDepartment, so a user comes back once per department membership. f
            // takes that membership's business and D1 its department, and D1 drives the ordering.
            string sql = @"
                    SELECT A.*,D.DepartmentName,D.AncestorName,P.ParamValueName As PostName,f.ParamValueName As BusinessName,
                    g.ParamValueName as SalaryLevelName,
                    CASE WHEN A.UserStatus='0' THEN '新建' WHEN A.UserStatus='1' THEN '在用' WHEN A.UserStatus='2' THEN '禁用' END AS StatusName,
                    e.ParamValueName EduLevelName,
                    D.OrderStr,P.OrderId,f.OrderID,g.OrderID
                    FROM System_Users A WITH(NOLOCK) 
                    Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
                    Left join (SELECT A.UserID,A.DepartmentID,A.Business AS BusinessID 
		                     FROM dbo.System_Users A WITH(NOLOCK)
		                     UNION
		                     SELECT B.UserID,B.DepartmentID,B.BusinessID AS BusinessID 
		                     FROM System_UserDepartment B WITH(NOLOCK)) UD on UD.UserID = A.UserID 
                    Left join System_Department D1 WITH(NOLOCK) ON UD.DepartmentID = D1.DepartmentID
                    Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
                    Left join system_paramvalue f  WITH(NOLOCK) on UD.BusinessID = f.paramvalue and f.paramtypeid = '10400501'
                    Left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
                    Left join system_paramvalue e  WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5' 
                    WHERE 1=1 ";
            if (condition != null)
            {
                sql = sql + condition + "\n";
            }
            // Users with IsDifficulty 0 sort first, ordered among themselves by CreateTime.
            // Everyone else follows by department, post, business, salary level, user order and
            // work date.
            sql += @" ORDER BY  CASE WHEN A.IsDifficulty = 0 THEN 1 ELSE 2 END, 
 CASE WHEN A.IsDifficulty = 0 THEN A.CreateTime END, 
 D1.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }


        /// <summary>
        /// 查询当前所有人员信息
        /// </summary>
        /// <returns>查询结果的数据集</returns>
        public NSList<SystemUsersQueryByDepartmentE> QueryUserTreeByDepartment(string ParentID, string AllUStatus, int BusinessID, string Action)
        {
            // The cache key combines all four arguments, so each distinct argument set has its own
            // cached list.
            string key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { ParentID, AllUStatus, BusinessID.ToString(), Action });  //缓存Key规则 
            NSList<SystemUsersQueryByDepartmentE> nsList = CacheManage.GetList<SystemUsersQueryByDepartmentE>(key);   
            // A missing or empty cached list counts as a miss, so a department with no matching
            // users is queried again on every call.
            if (nsList == null || nsList.Count == 0)
            {
                string sql = @"
                    SELECT A.*,D.DepartmentName,D.AncestorName,P.ParamValueName As PostName,f.ParamValueName As BusinessName,
                    g.ParamValueName as SalaryLevelName,
                    CASE WHEN A.UserStatus='0' THEN '新建' WHEN A.UserStatus='1' THEN '在用' WHEN A.UserStatus='2' THEN '禁用' END AS StatusName,
                    e.ParamValueName EduLevelName,
                    D.OrderStr,P.OrderId,f.OrderID,g.OrderID
                    FROM System_Users A WITH(NOLOCK) 
                    Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
                    Left join (SELECT A.UserID,A.DepartmentID,A.Business AS BusinessID 
		                     FROM dbo.System_Users A WITH(NOLOCK)
		                     UNION
		                     SELECT B.UserID,B.DepartmentID,B.BusinessID AS BusinessID 
		                     FROM System_UserDepartment B WITH(NOLOCK)) UD on UD.UserID = A.UserID 
                    Left join System_Department D1 WITH(NOLOCK) ON UD.DepartmentID = D1.DepartmentID
                    Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
                    Left join system_paramvalue f  WITH(NOLOCK) on UD.BusinessID = f.paramvalue and f.paramtypeid = '10400501'
                    Left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' 
                    Left join system_paramvalue e  WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5' 
                    WHERE 1=1 ";
                // Base visibility rule: IsDifficulty 0 rows are kept only when ShowState is 0 or
                // NULL. ISNULL(A.IsDifficulty,'') keeps the int type, so '' becomes 0; a NULL
                // IsDifficulty therefore fails both sides of the OR and those users are dropped.
                string statuscon = @" AND ((A.IsDifficulty = 0 AND ISNULL(A.ShowState,0) = 0) OR ISNULL(A.IsDifficulty,'') <>0) " + "\n";
                if (!string.IsNullOrEmpty(AllUStatus))
                {
                    // AllUStatus "1" adds nothing. "2" drops IsDifficulty 3 and keeps active
                    // users, with a NULL status counted as active. "4" only drops IsDifficulty 3
                    // and keeps any status. "10" keeps active users with IsDifficulty 0–2 who
                    // appear in HR_WorkCheckUsers. Any other value, null or "" keeps active users.
                    if (AllUStatus.Equals("1"))
                    {
                    }
                    else if (AllUStatus.Equals("2"))
                    {
                        statuscon += " And A.IsDifficulty<>3 And IsNull(A.UserStatus,1)=1  \n";
                    }
                    else if (AllUStatus.Equals("4"))
                    {
                        statuscon += " And A.IsDifficulty<>3 \n";
                    }
                    else if (AllUStatus.Equals("10"))
                    {
                        statuscon += "  And A.IsDifficulty in (0,1,2) And A.UserStatus=1 and exists(select wu.UserID from HR_WorkCheckUsers wu with(nolock) where wu.UserID=a.UserID) \n";
                    }
                    else
                    {
                        statuscon += " And IsNull(A.UserStatus,1)=1 \n";
                    }
                }
                else
                {
                    statuscon += " And IsNull(A.UserStatus,1)=1 \n";
                }

                // A negative BusinessID turns this filter off. A NULL Business compares as 0, so
                // BusinessID 0 also returns users without a business.
                if (BusinessID >= 0)
                {
                    statuscon += string.Format(" And IsNull(A.Business,0)={0}", BusinessID);
                }
                // Action must not be null, because Equals is called on it. "alls" restricts the
                // list to users with a non-empty account; any other value adds nothing.
                string cc = "";
                //Action=alls 时只查询有帐户的员工
                if (Action.Equals("alls"))
                {
                    cc = @" And Len(A.Account)>0 " + "\n";
                }
                // A user qualifies when the ParentID departments contain either the user's primary
                // department or an attachment. The UD row must also lie in that list, so each
                // returned row is one membership inside ParentID. ParentID may be a comma list and
                // passes through FormatIN. Example: ParentID "8", for a user primary in 8 and
                // attached to 9, gives one row, the one for 8.
                string condition = string.Format(@"  And A.UserID IN(
              Select A.UserID From System_Users A WITH(NOLOCK) Where A.DepartmentID IN({0})
              Union 
              Select UserID From System_UserDepartment WITH(NOLOCK) Where DepartmentID IN({0}) 
            ) AND UD.DepartmentID IN({0}) {1} {2}", PublicFuction.FormatIN(ParentID), statuscon, cc);

                if (condition != null)
                {
                    sql = sql + condition + "\n";
                }
                // DESC on the first CASE puts users with a non-zero IsDifficulty ahead of
                // IsDifficulty 0, the reverse of QueryUserTree. IsDifficulty 0 users then sort by
                // CreateTime.
                sql += @" ORDER BY  CASE WHEN A.IsDifficulty = 0 THEN 1 ELSE 2 END desc, 
 CASE WHEN A.IsDifficulty = 0 THEN A.CreateTime END, 
 D1.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate ";
                DataTable dt = new DataTable();
                DataSource.Query(sql, null, dt);
                // The table is wrapped in an NSList and stored under key before it is returned, so
                // later calls with the same arguments get this list until the key is deleted.
                NSList<SystemUsersQueryByDepartmentE> result = new NSList<SystemUsersQueryByDepartmentE>(dt);
                CacheManage.AddList<SystemUsersQueryByDepartmentE>(key, result);  //加入缓存
                return result;
            }
            else
            {
                return nsList;
            }
        }

        /// <summary>
        /// 查询当前人员信息
        /// </summary>
        /// <param name="Top"></param>
        /// <param name="condition">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable QueryManageUsersTop(int Top, string condition)
        {
            // {2} becomes "Top n" only when Top > 0, so 0 or a negative Top returns every row. {0}
            // is the session user for the rights join, and {1} is the optional condition, which
            // must begin with AND or OR.
            string sql = string.Format(@"
SELECT 
{2}
A.UserID,
A.Sex,
A.Account,
A.UserName,
A.MobilePhone,
A.DepartmentID,
D.DepartmentName,
D.AncestorName,
P.ParamValueName As PostName,
f.ParamValueName As BusinessName,
g.ParamValueName as SalaryLevelName,
e.ParamValueName EduLevelName
FROM System_Users A WITH(NOLOCK)
Inner Join System_UserDepartmentRight DR WITH(NOLOCK) ON DR.UserID={0} And A.DepartmentID=DR.DepartmentID
Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501' 
left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27'
left join system_paramvalue e  WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5'
WHERE 1=1 {1}
ORDER BY d.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate ", UserID, string.IsNullOrEmpty(condition) ? string.Empty : condition, Top > 0 ? string.Format("Top {0}", Top) : string.Empty);
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询当前人员信息
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable QueryManageUsers(string condition)
        {
            // All columns of each user in the session user's right-scoped departments, with lookup
            // names. A null or empty condition formats as nothing.
            string sql = string.Format(@"
SELECT A.*,
D.DepartmentName,
D.AncestorName,
P.ParamValueName As PostName,
f.ParamValueName As BusinessName,
g.ParamValueName as SalaryLevelName,
e.ParamValueName EduLevelName
FROM System_Users A WITH(NOLOCK)
Inner Join System_UserDepartmentRight DR WITH(NOLOCK) ON DR.UserID={0} And A.DepartmentID=DR.DepartmentID
Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501' 
left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27'
left join system_paramvalue e  WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5'
WHERE 1=1 {1}
ORDER BY d.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate ", UserID, string.IsNullOrEmpty(condition) ? string.Empty : condition);
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 签到表
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable QueryCheckUser(string condition)
        {
            // Users who are in right-scoped departments, registered in HR_WorkCheckUsers, have
            // IsDifficulty 0–2 and are active (a NULL status counts as active). condition is added
            // last in the WHERE clause.
            string sql = string.Format(@"
                            SELECT A.*,
                            D.DepartmentName,
                            D.AncestorName,
                            P.ParamValueName As PostName,
                            f.ParamValueName As BusinessName,
                            g.ParamValueName as SalaryLevelName,
                            e.ParamValueName EduLevelName
                            FROM System_Users A WITH(NOLOCK)
                            Inner Join System_UserDepartmentRight DR WITH(NOLOCK) ON DR.UserID={0} And A.DepartmentID=DR.DepartmentID
                            Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
                            Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
                            left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501' 
                            left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27'
                            left join system_paramvalue e  WITH(NOLOCK) on a.EduLevel = e.paramvalue and e.paramtypeid = '5'
                            inner join HR_WorkCheckUsers cu WITH(NOLOCK) on a.UserID = cu.UserID 
                            WHERE A.IsDifficulty in (0,1,2) And IsNull(A.UserStatus,1)=1  {1}
                            ORDER BY d.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate ", UserID, string.IsNullOrEmpty(condition) ? string.Empty : condition);
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询所有人员，包含未开通用户 （主要用到外勤组副组长）
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable findDocCondition(string condition)
        {
            // Active users with a non-empty account and their lookup names. DISTINCT folds the
            // per-role rows produced by the System_RoleUser join.
            string sql = "SELECT DISTINCT A.*,D.DepartmentName,P.ParamValueName As PostName, D.OrderStr,P.OrderId,f.OrderID,g.OrderID FROM System_Users A  WITH(NOLOCK) \n LEFT JOIN System_RoleUser R  WITH(NOLOCK) ON A.UserID = R.UserID\n LEFT JOIN System_Department D  WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID\n Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId=30 \n left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501' \n left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27' \n WHERE Len(A.Account)>0 And A.UserStatus=1 ";
            if (condition != null)
            {
                sql = sql + condition + "\n";
            }
            // Limits results to the session user's document departments when getDocDepartmentsID,
            // after FormatIN, yields a non-empty list. An empty list applies no department limit
            // at all.
            string UserDoc = PublicFuction.FormatIN(new SystemUserPermission().getDocDepartmentsID(UserID.ToString()));
            if (!string.IsNullOrEmpty(UserDoc))
            {
                sql = sql + " And a.DepartmentID IN (" + UserDoc + ") \n";
            }
            sql += " ORDER BY D.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 获取当前用户权限范围内的所有员工(paramtypeid=10400326 公文管理，1040032601公文文号)
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable findCondition(string condition, string Power)
        {
            // Convenience overload that passes an empty parameter list, so condition must not
            // reference named parameters.
            return findCondition(condition, Power, new ParameterList());
        }

        /// <summary>
        /// 获取当前用户权限范围内的所有员工(paramtypeid=10400326 公文管理，1040032601公文文号)
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable findCondition(string condition, string Power, ParameterList pl)
        {

            // The rights join is inserted only when Power is exactly "YES"; null, empty or any
            // other text, "yes" included, lists users from all departments. pl lets condition use
            // named parameters, as GetUser and SendResetPassWord do with Power set to null.
            string sql = string.Format(@"
SELECT DISTINCT A.*,D.DepartmentName,P.ParamValueName As PostName,
D.OrderStr,P.OrderId,f.OrderID,g.OrderID 
FROM System_Users A WITH(NOLOCK) 
{1}
LEFT JOIN System_Department D  WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
LEFT JOIN System_RoleUser R  WITH(NOLOCK) ON A.UserID = R.UserID
Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId=30 
left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501' 
left join system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27'
WHERE 1=1 {0}
ORDER BY D.OrderStr,P.OrderId,f.OrderID,g.OrderID,A.OrderID,A.workDate "
           , string.IsNullOrEmpty(condition) ? string.Empty : condition
           , !(string.IsNullOrEmpty(Power) || !Power.Equals("YES")) ? string.Format(" Inner Join System_UserDepartmentRight DR WITH(NOLOCK) ON DR.UserID={0} And A.DepartmentID=DR.DepartmentID ", UserID) : string.Empty);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt;
        }

        /// <summary>
        /// 带权限人员搜索
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable SearchUser(string Condition)
        {
            // No rights join is built here; any scoping has to arrive through Condition. When
            // non-empty, Condition is appended before the fixed ordering.
            string sql = @"
                SELECT a.Sex, A.UserID,A.UserName,A.Account,a.MobilePhone,D.DepartmentName,D.AncestorName,A.DepartmentID,
                 P.ParamValueName As PostName,f.ParamValueName As BusinessName,A.Business
                   FROM System_Users A WITH(NOLOCK)
                 Left join System_Department D WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID
                 Left join System_ParamValue P  WITH(NOLOCK) on A.Post = P.ParamValue and P.ParamTypeId='30' 
                 left join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501' 
                 WHERE 1=1  ";
            if (!string.IsNullOrEmpty(Condition))
            {
                sql += Condition;
            }
            sql += " ORDER BY d.OrderStr,P.OrderId,f.OrderID,A.OrderID";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        public DataTable SearchUser1(string keyword)
        {
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserName", SqlDbType.VarChar, 50, keyword);
            DataTable dt = new DataTable();
            DataSource.RunProc("System_Users_GetByUserName_PDA", pl, dt);
            return dt;
        }
        #endregion

        /// <summary>
        /// 根据上级管理员ID查找人员信息
        /// </summary>
        /// <param name="userId">用户主键</param>
        /// <returns>查询结果的数据集</returns>
        public DataTable findByManager(string userId)
        {
            // Builds a T-SQL batch that reads the manager's Underlings text into @a as '(' + list
            // + ')'. With a null userId no assignment runs and @a stays NULL; an empty list yields
            // '()'. Both cases are replaced by '(0)' before use.
            string sql = " declare @a varchar(8000) \n";
            if (userId != null)
            {
                sql = sql + "  select @a ='('+IsNull(Underlings,'') +')' from System_Users  where  UserID = '" + userId.Replace("'", "''") + "' \n";
            }
            // The list text is spliced into an exec'd statement. That statement compares each
            // user's ID, cast to varchar(8), against the list with IN, skips IsDifficulty 3, and
            // orders by business then post order. Example: Underlings '12,34' gives @a '(12,34)'.
            sql += " if IsNull(@a,'') IN('','()') \nBegin \n Select @a='(0)' \nEnd \nexec ('select A.* from System_Users A WITH(NOLOCK)  \nleft join system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = 10400501 \nleft join system_paramvalue b  WITH(NOLOCK) on a.post = b.paramvalue and b.paramtypeid = 30  \nwhere  IsNull(A.isdifficulty,0) Not IN (3) And convert(varchar(8),A.userID) in '+ @a+ ' Order By F.OrderID,B.OrderID ') \n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 获取最大ID
        /// </summary>
        /// <returns></returns>
        public override long getMaxBusinessId()
        {
            // Highest UserID in the table, or 0 for an empty table through ISNULL. The base
            // implementation is used only if the query returns no row.
            string sql = " SELECT ISNULL(MAX(UserID),0) AS MaxID FROM " + TableName;
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                return Convert.ToInt64(dt.Rows[0].ItemArray[0]);
            }
            return base.getMaxBusinessId();
        }

        #region 人员管理

        /// <summary>
        /// 
        /// </summary>
        /// <param name="UserIDS"></param>
        /// <param name="DepartmentID"></param>
        /// <returns></returns>
        public ReturnCode AttendDepartment(string UserIDS, long DepartmentID)
        {
            // Attaches each listed user to DepartmentID in System_UserDepartment, skipping users
            // already attached there; IDs not present in System_Users are not inserted. A null or
            // empty list becomes IN(0). Returns Execute's ReturnCode.
            string sql = @"Insert Into System_UserDepartment(UserID,DepartmentID)
Select UserID," + DepartmentID + @" From System_Users Where UserID IN(" + (string.IsNullOrEmpty(UserIDS) ? "0" : PublicFuction.FormatIN(UserIDS)) + @") 
 And UserID Not IN(Select UserID From System_UserDepartment Where DepartmentID=" + DepartmentID + @") 
"; return DataSource.Execute(sql, null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="DepartmentID"></param>
        /// <returns></returns>
        public ReturnCode Move(long UserID, long DepartmentID)
        {
            // Removes the user's attachments to DepartmentID and every department below it, using
            // the same '|id|' pattern over AncestorID plus own ID as Query(condition,
            // DepartmentID). The primary DepartmentID in System_Users is not touched.
            string sql = @"Delete System_UserDepartment Where 
  UserID=" + UserID + @" 
 And  DepartmentID IN( 
  Select DepartmentID From System_Department Where   AncestorID+Convert(varchar(20),DepartmentID)+'|' Like '%|" + DepartmentID + @"|%' 
)
"; 
            return DataSource.Execute(sql, null);

        }
        /// <summary>
        /// 签名照添加添加FileID
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public long DealPhoto(long UserID)
        {
            // Returns the user's PhotoID. When PhotoID is 0 but EmployeePicPath is set, it first
            // creates a file record. Returns 0 when the user is missing or has neither value.
            long FileID = 0;
            DataTable dt = findUser(UserID.ToString());
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                FileID = PublicFuction.CNullToInt64(dr["PhotoID"]);
                string FileName = dr["EmployeePicPath"].ToString();
                if (FileID == 0 && !string.IsNullOrEmpty(FileName))
                {
                    // The new file ID comes from FileUoload.GetMaxFileID. The image is looked up
                    // under the site's upload/user folder, and the stored URL is relative to the
                    // site root.
                    FileID = FileUoload.GetMaxFileID;
                    string RootPath = System.Web.HttpContext.Current.Server.MapPath("~") + "/upload/user/";
                    string SavePath = new SystemParamValue().getParamValue("90100511", "7");
                    //是否以 "\" 结尾
                    long fileSize = 0;

                    if (!string.IsNullOrEmpty(SavePath))
                    {
                        if (SavePath.Length > 1 && SavePath.Substring(SavePath.Length - 1, 1).Equals("\\")) SavePath += "\\";
                    }

                    // fileSize stays 0 when the file is absent, and the file record is still
                    // created.
                    if (System.IO.File.Exists(RootPath + FileName))
                    {
                        System.IO.FileStream fs = System.IO.File.OpenRead(RootPath + FileName);
                        fileSize = fs.Length;
                        fs.Close();
                        fs.Dispose();
                    }

                    Hashtable htFile = new Hashtable();
                    htFile.Add("FileID", FileID.ToString());
                    htFile.Add("FileName", FileName);
                    htFile.Add("SavePath", SavePath);
                    htFile.Add("URL", "upload/user/" + FileName);
                    htFile.Add("DateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    htFile.Add("FileSize", fileSize.ToString());

                    // The file record is added first, then PhotoID is written through upInfo,
                    // which also records history and drops department cache keys. Nothing removes
                    // the file record if upInfo reports failure.
                    new SystemFile().Add(htFile);

                    Hashtable htUser = new Hashtable();
                    htUser.Add("PhotoID", FileID);
                    upInfo(htUser, UserID.ToString());
                }
            }
            return FileID;
        }
        /// <summary>
        /// 添加直接上级下属
        /// </summary>
        /// <param name="DirectSupervisor">上级ID</param>
        /// <param name="UserName">当前用户姓名</param>
        /// <param name="UserID">下属用户ID</param>
        /// <returns></returns>
        public ReturnCode AddUnderlings(string DirectSupervisor, string UserName, long UserID)
        {
            // Appends the subordinate's ID and name to the supervisor's comma lists, starting
            // fresh when a column is NULL or empty. Example: underlings '12' becomes '12,34' for
            // UserID 34. DirectSupervisor is inserted unquoted into the WHERE, so it must be
            // numeric text; quotes in the name are doubled.
            string sql = string.Format(@"Update System_Users 
Set 
underlings=Case When Isnull(underlings,'')='' Then '{0}' Else underlings+',{0}' End, 
UnderLingName=Case When Isnull(UnderLingName,'')='' Then '{1}' Else UnderLingName+',{1}' End 
 Where UserID={2}", UserID, PublicFuction.CNullToStr(UserName).Replace("'", "''"), DirectSupervisor);
            return DataSource.Execute(sql, null);
        }

        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <param name="userName"></param>
        /// <param name="postTitle"></param>
        /// <param name="departmentID"></param>
        /// <param name="userStatus"></param>
        /// <param name="ValidityDate"></param>
        /// <param name="directSupervisor"></param>
        /// <param name="underlings"></param>
        /// <param name="underlingName"></param>
        /// <param name="roleId"></param>
        /// <param name="type"></param>
        /// <param name="departmentsName"></param>
        /// <param name="departmentsID"></param>
        /// <param name="manageDepartmentsName"></param>
        /// <param name="manageDepartmentsID"></param>
        /// <param name="DocDepartmentsID"></param>
        /// <param name="DocDepartmentsName"></param>
        /// <param name="ShowState">不显示在末级部门-0不显示 1显示</param>
        /// <returns></returns>
        public int add(string account, string AgentID, string password, string userName, string postTitle, string departmentID, string userStatus, string ValidityDate,
            string directSupervisor, string underlings, string underlingName, string roleId, string type
            , string departmentsName, string departmentsID, string manageDepartmentsName, string manageDepartmentsID
            , string DocDepartmentsID, string DocDepartmentsName, string accountForThirdSystem, string ShowState, string OwnerCompanyID, string OwnerGroupID, string IDType
            , string DocSendUserNames, string DocSendUserID, string DisCountQuota, string UserUnitIds, string CertificateName)
        {
            // -999 stays only if nothing below assigns result; submit's status replaces it.
            int result = -999;
            // The new user ID comes from the code generator keyed by "10400502". '&' characters
            // are stripped from the code before parsing, and ConfirmRoleCode runs immediately
            // after, before the insert and whatever its outcome. Convert.ToInt64 throws if the
            // remaining text is not a number.
            string sUserID = BelleRia.Base.PublicFuction.GetRoleCode("10400502");
            string sNewUserID = sUserID.Replace("&", "");
            BelleRia.Base.PublicFuction.ConfirmRoleCode("10400502", "", "", "");


            long nUserID = Convert.ToInt64(sNewUserID);
            // Parameters is the base class's list that submit(OperatorType.add) turns into the
            // insert. underlings, underlingName and CertificateName are added only when not null,
            // and AgentID only when non-empty. ValidityDate is always added, as null when blank.
            // IsDifficulty is fixed to "0", and CompanyID comes from SystemCompany, not from
            // OwnerCompanyID.
            Parameters.addParameter("@userID", Convert.ToString(nUserID));
            Parameters.addParameter("@Account", account); //登录帐号
            if (!string.IsNullOrEmpty(AgentID))
            {
                Parameters.addParameter("@AgentID", AgentID);//经纪人识别码
            }
            Parameters.addParameter("@postTitle", postTitle); //职位名称
            Parameters.addParameter("@Password", password);
            Parameters.addParameter("@UserName", userName);//姓名
            Parameters.addParameter("@DepartmentID", departmentID);
            Parameters.addParameter("@UserStatus", userStatus);   //用户状态
            if (ValidityDate != null && !ValidityDate.Equals(""))
            {
                Parameters.addParameter("@ValidityDate", ValidityDate);
            }
            else
            {
                Parameters.addParameter("@ValidityDate", null);
            }
            if (underlings != null)
            {
                Parameters.addParameter("@underlings", underlings);
            }
            if (underlingName != null)
            {
                Parameters.addParameter("@underlingName", underlingName);
            }
            Parameters.addParameter("@isdifficulty", "0");

            SystemCompany sCompany = new SystemCompany();
            Parameters.addParameter("@CompanyID", sCompany.CompanyID.ToString());

            //第三方账户
            Parameters.addParameter("@AccountForThirdSystem", accountForThirdSystem);
            Parameters.addParameter("@ShowState", ShowState);

            //所属公司
            Parameters.addParameter("@OwnerCompanyID", OwnerCompanyID);
            Parameters.addParameter("@OwnerGroupID", OwnerGroupID);
            Parameters.addParameter("@IDType", IDType);
            Parameters.addParameter("@DocSendUserNames", DocSendUserNames);
            Parameters.addParameter("@DocSendUserID", DocSendUserID);
            Parameters.addParameter("@DisCountQuota", DisCountQuota);
            if (CertificateName != null)
            {
                Parameters.addParameter("@CertificateName", CertificateName);
            }
            // Inserts with the custom logger type; only a result greater than 0 leads on to the
            // supervisor, role and permission steps.
            result = submit(OperatorType.add, LoggerType.custom);
            if (result > 0)
            {
                /*添加直接上级下属*/
                if (PublicFuction.CNullToInt64(directSupervisor) > 0)
                {
                    // Runs only for a positive supervisor ID; the ReturnCode of the underling
                    // append is ignored.
                    AddUnderlings(directSupervisor, userName, nUserID);
                }
                // result is overwritten with the role assignment's code. When the permission
                // insert below fails, the caller receives this role code instead of the new ID.
                result = new SystemRoleUser().add(roleId, Convert.ToString(nUserID)).Code;
                // Creates the user's System_UserPermission data: type, supervisor, member, managed
                // and document departments, and unit IDs.
                int ss = new SystemUserPermission().add(Convert.ToString(nUserID), type
                    , directSupervisor, departmentsName, departmentsID, manageDepartmentsName, manageDepartmentsID
                    , DocDepartmentsID, DocDepartmentsName, null, UserUnitIds);
                List<string> cacheKeyList = new List<string>();
                string key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { departmentID });
                cacheKeyList.Add(key);
                // Drops cached department user lists keyed by the new department before history is
                // written, whether or not the permission insert succeeded.
                CacheManage.DeleteLike(cacheKeyList);
                if (ss > 0)
                {
                    ReturnCode rc;
                    rc = HistoryInsert(nUserID, "", "", EUserHistoryChangeType.Create, "", "");
                    if (rc.Code < 0)
                    {
                        return rc.Code;
                    }
                    // On success returns the new user ID as an int, so callers must tell an ID
                    // apart from a status code. A failing history insert returns its negative code
                    // even though the user row already exists.
                    return PublicFuction.CNullToInt(nUserID);
                }
            }
            return result;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public ReturnCode delete(long Id)
        {
            // findByUser loads the row into the base Datatable before deletion, so its
            // departmentID is still available for cache invalidation afterwards.
            findByUser(Id.ToString());
            DataTable dttarget = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@DelID", SqlDbType.BigInt, 0, Id);
            pl.addParameter("@IP", SqlDbType.VarChar, 200, UserHostAddress);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            // System_Users_DelUser receives the target ID, the caller's IP and the operator.
            // Data2Code then reads the procedure's result table into rc.
            ReturnCode rc = DataSource.RunProc("System_Users_DelUser", pl, dttarget);
            rc = PublicFunction.Data2Code(dttarget, ref rc);
            if (rc.Code > 0)
            {
                // History is written only when the delete reported a positive code, and the
                // history call's ReturnCode replaces the delete's in the return value.
                rc = HistoryInsert(Id, "", "", EUserHistoryChangeType.Delete, "", "");
            }
            // Cache keys are dropped whenever the user was found before the call, even if the
            // delete failed.
            if (Datatable != null && Datatable.Rows.Count > 0)
            {
                string depid = PublicFuction.CNullToStr(Datatable.Rows[0]["departmentID"]);
                List<string> cacheKeyList = new List<string>();
                string key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { depid });
                cacheKeyList.Add(key);
                CacheManage.DeleteLike(cacheKeyList);
            }
            return rc;
        }

        /// <summary>
        /// 添加职员加入本人所属部门
        /// </summary>
        public ReturnCode Join(long UserID)
        {
            // Attaches UserID through HR_User_Join, with the session user as @AUserID.
            // Session["UserID"] must be set, because ToString is called on it directly.
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            pl.addParameter("@AUserID", SqlDbType.BigInt, 0, System.Web.HttpContext.Current.Session["UserID"].ToString());
            return DataSource.RunProc("HR_User_Join", pl);
        }

        /// <summary>
        /// 重置系统登录密码
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="opUserID"></param>
        /// <returns></returns>
        public int emptyPWD(long userID, long opUserID)
        {
            // Resets to the fixed default string with opType 2 and the operator ID. The
            // self-service change paths below pass opType 1 instead.
            return UpdatePassword(userID, "123456", System.DateTime.Now, 2, opUserID).Code;
        }

        /// <summary>
        /// 系统登陆密码重置为指定密码。
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="opUserID"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public int emptyPWD(long userID, long opUserID, string pwd)
        {
            // Same as the other emptyPWD but with a caller-chosen plain password; CheckPass is not
            // called here.
            return UpdatePassword(userID, pwd, System.DateTime.Now, 2, opUserID).Code;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <param name="userName"></param>
        /// <param name="departmentID"></param>
        /// <param name="userStatus"></param>
        /// <param name="underlings"></param>
        /// <param name="underlingName"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public int update(string account, string password, string userName, string departmentID, string userStatus, string underlings, string underlingName, string id)
        {
            // findById loads the current row so the old department can be invalidated too.
            // oldDepid is null when the ID is not found.
            findById(id);
            string oldDepid = Datatable != null && Datatable.Rows.Count > 0 ? PublicFuction.CNullToStr(Datatable.Rows[0]["departmentID"]) : null;
            Parameters.addParameter("@Account", account);
            Parameters.addParameter("@Password", password);
            Parameters.addParameter("@UserName", userName);

            if (departmentID != null)
            {
                Parameters.addParameter("@DepartmentID", departmentID);
            }
            Parameters.addParameter("@UserStatus", userStatus);
            if (underlings != null)
            {
                Parameters.addParameter("@underlings", underlings);
            }
            if (underlingName != null)
            {
                Parameters.addParameter("@underlingName", underlingName);
            }
            // The update targets column ID, not UserID. The id string is appended unquoted, so it
            // must be a numeric key.
            Parameters.addConditions("AND", "ID=" + id);
            List<string> cacheKeyList = new List<string>();
            string key;
            if (departmentID != null)
            {
                key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { departmentID });
                cacheKeyList.Add(key);
            }
            key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { oldDepid });
            cacheKeyList.Add(key);
            // Cache keys for the new department (when given) and the old one are dropped before
            // submit runs, so a failed update still clears them.
            CacheManage.DeleteLike(cacheKeyList);
            return submit(OperatorType.update);
        }
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <param name="userName"></param>
        /// <param name="postTitle"></param>
        /// <param name="departmentID"></param>
        /// <param name="userStatus"></param>
        /// <param name="ValidityDate"></param>
        /// <param name="underlings"></param>
        /// <param name="underlingName"></param>
        /// <param name="accountForThirdSystem"></param>
        /// <param name="ShowState"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public int update(string account, string password, string userName, string postTitle, string departmentID, string userStatus, string ValidityDate
            , string underlings, string underlingName, string accountForThirdSystem, string ShowState, string id
            , string OwnerCompanyID, string OwnerGroupID, string IDType, string DocSendUserNames, string DocSendUserID, string DisCountQuota, string CertificateName)
        {
            // htHistory collects the same values as Parameters. After the update, each entry
            // becomes one history row through HistoryInsert, including fields whose value did not
            // change.
            Hashtable htHistory = new Hashtable();
            htHistory.Add("Account", account);
            htHistory.Add("Password", password);
            htHistory.Add("UserName", userName);
            htHistory.Add("postTitle", postTitle);
            Parameters.addParameter("@Account", account);
            Parameters.addParameter("@Password", password);
            Parameters.addParameter("@UserName", userName);
            Parameters.addParameter("@postTitle", postTitle);


            if (departmentID != null)
            {
                Parameters.addParameter("@DepartmentID", departmentID);
                htHistory.Add("DepartmentID", departmentID);
            }
            Parameters.addParameter("@UserStatus", userStatus);
            htHistory.Add("UserStatus", userStatus);
            if (ValidityDate != null && !ValidityDate.Equals(""))
            {
                Parameters.addParameter("@ValidityDate", ValidityDate);
                htHistory.Add("ValidityDate", ValidityDate);
            }
            else
            {
                Parameters.addParameter("@ValidityDate", null);
                htHistory.Add("ValidityDate", null);
            }
            if (underlings != null)
            {
                Parameters.addParameter("@underlings", underlings);
                htHistory.Add("underlings", underlings);
            }
            if (underlingName != null)
            {
                Parameters.addParameter("@underlingName", underlingName);
                htHistory.Add("underlingName", underlingName);
            }
            htHistory.Add("AccountForThirdSystem", accountForThirdSystem);
            htHistory.Add("ShowState", ShowState);
            Parameters.addParameter("@AccountForThirdSystem", accountForThirdSystem);
            Parameters.addParameter("@ShowState", ShowState);

            //所属公司
            Parameters.addParameter("@OwnerCompanyID", OwnerCompanyID);
            Parameters.addParameter("@OwnerGroupID", OwnerGroupID);
            Parameters.addParameter("@IDType", IDType);
            Parameters.addParameter("@DocSendUserNames", DocSendUserNames);
            Parameters.addParameter("@DocSendUserID", DocSendUserID);
            Parameters.addParameter("@DisCountQuota", DisCountQuota);

            Parameters.addParameter("@CertificateName", CertificateName);
            htHistory.Add("CertificateName", CertificateName);

            // The update matches on ID. FindUserIDById reads the old row before submit, so the
            // previous account and department are still available afterwards.
            Parameters.addConditions("AND", "ID=" + id);
            DataTable dt = FindUserIDById(PublicFuction.CNullToInt64(id));
            int ss = submit(OperatorType.update, LoggerType.custom);
            // History is written whether or not the update succeeded, and its ReturnCode is not
            // returned.
            ReturnCode rc = HistoryInsert(PublicFuction.CNullToInt64(id), htHistory, "", "");

            // When no row has that ID, the method returns submit's result without logging an
            // account change or clearing caches.
            if (dt == null || dt.Rows.Count <= 0)
                return ss;
            else
            {
                //帐号变化&&通知会话刷新
                long userID = PublicFuction.CNullToInt64(dt.Rows[0]["UserID"]);
                string oldAccount = dt.Rows[0]["Account"].ToString();
                string oldDepartmentID = dt.Rows[0]["DepartmentID"].ToString();
                if (!string.IsNullOrEmpty(oldAccount))
                {
                    // Account changes are recorded only when the old account was non-empty.
                    // account must then be non-null, because Equals is called on it. A first-time
                    // account assignment raises no event.
                    if (!account.Equals(oldAccount))
                    {
                        UpdateAccountLog(userID, oldAccount, account);
                        UserChangeEventArgs user = new UserChangeEventArgs();
                        user.NewAccount = account;
                        user.NewDepartmentID = departmentID;
                        user.OldAccount = oldAccount;
                        user.OldDepartmentID = oldDepartmentID;
                        user.UserID = userID;
                        EventHandler<UserChangeEventArgs> handler = UserChangeEvent;
                        if (handler != null)
                        {
                            handler(this, user);
                        }
                    }
                }
                // Clears the new and old department cache keys after any event handlers have run.
                List<string> cacheKeyList = new List<string>();
                string key;
                if (departmentID != null)
                {
                    key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { departmentID });
                    cacheKeyList.Add(key);
                }
                key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { oldDepartmentID });
                cacheKeyList.Add(key);
                CacheManage.DeleteLike(cacheKeyList);
                return ss;
            }
        }

        /// <summary>
        /// Despite its name, returns the whole row (SELECT *) for the given ID column value, bound
        /// as BigInt.
        /// </summary>
        public DataTable FindUserIDById(long id)
        {
            string sql = " SELECT * FROM " + TableName + " WHERE ID=@ID";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@ID", SqlDbType.BigInt, 0, id);
            DataSource.Query(sql, pl, dt);
            return dt;
        }


        #region 超编控制
        /// <summary>
        /// 部门序列的超编控制
        /// </summary>
        public bool OverDeptFixed(string DepartmentID, string UserID)
        {
            // Returns true when the nearest department with FixedPersons > 0, on the path from
            // DepartmentID upward, has already reached its staffing limit. With an empty
            // DepartmentID, the anchor takes every active department, so the first row of the
            // combined set decides.
            string sql = @" with Father_Department AS ( 
                   SELECT * from System_Department A with(nolock) where A.Status=1 ";
            if (!string.IsNullOrEmpty(DepartmentID))
            {
                sql += " and A.DepartmentID = " + DepartmentID;
            }
            // The recursive part adds each row's father department while the row is active,
            // walking toward the root. Rows come back in OrderStr descending order, and the loop
            // tests them in that order.
            sql += @" UNION ALL SELECT sd.* from System_Department sd with(nolock)  
                   INNER JOIN Father_Department fs on fs.FatherDepartmentID= sd.DepartmentID where fs.Status=1) 
                   SELECT DepartmentID,FatherDepartmentID,DepartmentName,UserID,Layer,FixedPersons,
                   TypeID,AncestorID,AncestorName,Status from Father_Department where Status=1 order by OrderStr desc ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    // Departments without a positive limit are skipped. The first one with a limit
                    // ends the method, because the COUNT query below always returns one row.
                    if (PublicFuction.CNullToDec(dr["FixedPersons"]) > 0)
                    {
                        string sqlA = "";

                        //超编控制允许试岗
                        if (new SystemParamValue().getParamValue("1040051125", "1").Equals("1"))
                        {
                            // When parameter 1040051125 reads "1", users matching this NOT EXISTS
                            // are left out of the count. These are users whose FlowStatus is '61'
                            // and who have both a TypeId 4 row in HR_ChangeDetail and an older,
                            // non-latest row with TypeId 6.
                            sqlA += @" And NOT EXISTS(
	                            SELECT 1 FROM System_Users SU 
                                where EXISTS(SELECT TOP 1 1 FROM HR_ChangeDetail CHB WITH(NOLOCK)
                                WHERE ID NOT IN(SELECT MAX(ID) FROM HR_ChangeDetail CHC WITH(NOLOCK) WHERE CHB.UserId = CHC.UserId) 
                                AND CHB.TypeId = 6 AND CHB.UserId = SU.UserID
                                ORDER BY ID DESC)
                                AND EXISTS (SELECT TOP 1 1 FROM HR_ChangeDetail CHD WITH(NOLOCK) WHERE CHD.UserId = SU.UserId 
                                AND CHD.TypeId = 4 ORDER BY ID DESC)
                                AND SU.FlowStatus = '61' AND SU.UserID = A.UserID) ";
                        }

                        sql = "SELECT COUNT(A.UserID) Cnt FROM System_Users A WITH(NOLOCK) inner join System_Department SD WITH(NOLOCK) on SD.DepartmentID=A.DepartmentID ";
                        // Counts IsDifficulty 1–2 users whose department is active and inside the
                        // subtree returned by FN_System_Department_Children for this department.
                        // UserID is excluded when one is given.
                        sql += " where A.IsDifficulty IN(1,2) and sd.status=1 and A.DepartmentID in (select DepartmentID from dbo.FN_System_Department_Children('" + dr["DepartmentID"] + "'))";
                        if (!string.IsNullOrEmpty(UserID))
                        {
                            sql = sql + " and A.UserID <> " + UserID;
                        }
                        sql += sqlA;

                        DataTable dtCnt = new DataTable();
                        DataSource.Query(sql, null, dtCnt);
                        if (dtCnt.Rows.Count > 0)
                        {
                            // The limit counts as reached at equality. Example: FixedPersons 10
                            // with 10 counted users gives true; with 9 counted it gives false.
                            if (PublicFuction.CNullToDec(dtCnt.Rows[0]["Cnt"]) >= PublicFuction.CNullToDec(dr["FixedPersons"]))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks a proposed FixedPersons for DepartmentID against the limits of its ancestors;
        /// true means the proposal exceeds a limit. The CTE starts at the father of DepartmentID
        /// and walks up through active departments.
        /// </summary>
        public bool OverDeptFatherFixed(string DepartmentID, string FixedPersons)
        {
            string sql = @" with Father_Department AS ( ";

            sql += @" SELECT * from System_Department A where Status=1 ";
            sql += @" and A.DepartmentID=(select FatherDepartmentID from System_Department where DepartmentID='" + DepartmentID + "')";
            sql += @" UNION ALL SELECT System_Department.* from Father_Department fs ";
            sql += @" JOIN System_Department on fs.FatherDepartmentID= System_Department.DepartmentID where fs.Status=1 )";
            sql += @" SELECT DepartmentID,FatherDepartmentID,DepartmentName,UserID,Layer,FixedPersons,";
            sql += @" TypeID,AncestorID,AncestorName,Status from Father_Department where Status=1 order by OrderStr desc ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    if (PublicFuction.CNullToDec(dr["FixedPersons"]) > 0)
                    {
                        //还有上级部门，查此部门总编制
                        sql = " SELECT sum(FixedPersons) Cnt FROM System_Department SD ";
                        // dtCnt sums the limits of active departments under the limiting ancestor,
                        // excluding the ancestor itself and DepartmentID.
                        sql = sql + " where sd.status=1 and SD.DepartmentID in (select DepartmentID from dbo.FN_System_Department_Children(" + dr["DepartmentID"].ToString() + ")) ";
                        sql += " and sd.DepartmentID<>'" + dr["DepartmentID"].ToString() + "' and DepartmentID<>'" + DepartmentID + "'";
                        DataTable dtCnt = new DataTable();
                        DataSource.Query(sql, null, dtCnt);

                        string sql1 = " SELECT sum(FixedPersons) Cnt FROM System_Department SD ";
                        // dtCntTap sums the limits of active departments under DepartmentID,
                        // excluding DepartmentID itself; this is what its own sub-departments
                        // already claim.
                        sql1 = sql1 + " where sd.status=1 and SD.DepartmentID in (select DepartmentID from dbo.FN_System_Department_Children(" + DepartmentID + ")) ";
                        sql1 = sql1 + " and DepartmentID<>'" + DepartmentID + "'";
                        DataTable dtCntTap = new DataTable();
                        DataSource.Query(sql1, null, dtCntTap);

                        // When sub-department limits exist, the proposal fails if the other limits
                        // under the ancestor plus the proposal exceed the ancestor's limit, or if
                        // the sub-departments alone exceed the proposal. Example: ancestor 20,
                        // others 12, proposal 10 gives 22 > 20, so true. Ancestor 30,
                        // sub-departments 12, proposal 10 gives true through the second test.
                        if (dtCnt.Rows.Count > 0 && dtCntTap.Rows.Count > 0 && PublicFuction.CNullToDec(dtCntTap.Rows[0]["Cnt"]) > 0)
                        {
                            if (PublicFuction.CNullToDec(dtCnt.Rows[0]["Cnt"]) + PublicFuction.CNullToDec(FixedPersons) > PublicFuction.CNullToDec(dr["FixedPersons"])
                                || PublicFuction.CNullToDec(dtCntTap.Rows[0]["Cnt"]) > PublicFuction.CNullToDec(FixedPersons)
                                )
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else if (dtCnt.Rows.Count > 0)
                        {
                            // Without sub-department limits, only the ancestor test applies.
                            // Example: others 12 plus proposal 5 against an ancestor limit of 20
                            // gives 17, so false.
                            if (PublicFuction.CNullToDec(dtCnt.Rows[0]["Cnt"]) + PublicFuction.CNullToDec(FixedPersons) > PublicFuction.CNullToDec(dr["FixedPersons"]))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            else    //最高层级
            {
                // With no active ancestor, the only test is whether DepartmentID's own
                // sub-departments already claim more than the proposed FixedPersons.
                sql = " SELECT sum(FixedPersons) Cnt FROM System_Department SD ";
                sql = sql + " where sd.status=1 and SD.DepartmentID in (select DepartmentID from dbo.FN_System_Department_Children(" + DepartmentID + ")) ";
                sql = sql + " and DepartmentID<>'" + DepartmentID + "'";
                DataTable dtCnt = new DataTable();
                DataSource.Query(sql, null, dtCnt);
                if (dtCnt.Rows.Count > 0)
                {
                    if (PublicFuction.CNullToDec(dtCnt.Rows[0]["Cnt"]) > PublicFuction.CNullToDec(FixedPersons))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 职位序列的超编控制- 用于人员管理界面
        /// </summary>
        /// <param name="Condition">差异SQL=[and A.UserID <> ' + UserID + ']   and B.UserID=' + UserID</param>
        /// <returns></returns>
        public bool PostControl(string Condition)
        {
            // Counts users matching Condition, IsDifficulty 1–2 and FlowStatus not '61', grouped
            // by their post limit from System_DepartmentPost, and inspects only the first group.
            // Condition must begin with AND and normally pins the department, post and user.
            string sql = string.Format(@" SELECT COUNT(A.UserID) Cnt,ISNULL(B.PeopleNumber,0) FixedPersons 
            FROM System_Users A WITH(NOLOCK) 
            LEFT JOIN System_DepartmentPost B  WITH(NOLOCK) ON A.DepartmentID=B.DepartmentID AND A.Post=B.PostID 
            WHERE A.IsDifficulty IN(1,2) AND ISNULL(FlowStatus,'') <> '61'
            {0}
            GROUP BY ISNULL(B.PeopleNumber,0) ", Condition);

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            if (dt.Rows.Count > 0)
            {
                // A user with no limit row gets FixedPersons 0 through ISNULL, so once anyone is
                // counted the check returns true. No matching users yields no row and false.
                if (PublicFuction.CNullToDec(dt.Rows[0]["FixedPersons"]) >= 0)  //在职位序列中存在
                {
                    if (PublicFuction.CNullToDec(dt.Rows[0]["Cnt"]) >= PublicFuction.CNullToDec(dt.Rows[0]["FixedPersons"]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 职位序列的超编控制- 用于人员管理界面
        /// </summary>
        /// <param name="DepartmentID"></param>
        /// <param name="PostID"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public bool PostControl(string DepartmentID, string PostID, string UserID)
        {
            // Counts other users (UserID excluded) with the given department and post,
            // IsDifficulty 1–2 and FlowStatus not '61'. Quotes in the IDs are doubled and UserID
            // is parsed to a number.
            string sql = string.Format(@"SELECT COUNT(A.UserID) Cnt FROM System_Users A WITH(NOLOCK) 
                        WHERE A.IsDifficulty IN(1,2) AND ISNULL(FlowStatus,'') <> '61' AND 
                         A.DepartmentID='{0}' AND A.Post='{1}' AND A.UserID <> {2}", PublicFuction.CNullToStr(DepartmentID).Replace("'", "''"), PublicFuction.CNullToStr(PostID).Replace("'", "''"), PublicFuction.CNullToInt64(UserID));

            DataTable dt = new DataTable();
            decimal Cnt = 0;
            DataSource.Query(sql, null, dt);
            if (dt.Rows.Count > 0)
            {
                Cnt = PublicFuction.CNullToDec(dt.Rows[0]["Cnt"]);
            }

            // Reads the post's limit; FixedPersons stays 0 when no row exists.
            sql = string.Format(@"SELECT ISNULL(B.PeopleNumber,0) AS FixedPersons FROM System_DepartmentPost B WITH(NOLOCK) 
                        WHERE  B.DepartmentID='{0}' AND B.PostID='{1}' ", PublicFuction.CNullToStr(DepartmentID).Replace("'", "''"), PublicFuction.CNullToStr(PostID).Replace("'", "''"));
            decimal FixedPersons = 0;

            DataTable dtP = new DataTable();
            DataSource.Query(sql, null, dtP);

            if (dtP.Rows.Count > 0)
            {
                FixedPersons = PublicFuction.CNullToDec(dtP.Rows[0]["FixedPersons"]);//编制数
            }

            // Both a reached limit and a missing limit return true. Example: 4 others against a
            // limit of 5 gives false, 5 gives true, and with no limit row even 0 others gives
            // true.
            if (Cnt >= FixedPersons)
            {
                return true;
            }
            return false;
        }

        #endregion


        /// <summary>
        /// 设置直属上级
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="DirectSubordinatesUserID"></param>
        /// <returns></returns>
        public ReturnCode SetDirectSupervisor(long UserID, string DirectSubordinatesUserID)
        {
            // Points each listed subordinate's System_UserPermission.DirectSupervisor at UserID.
            // An empty list after FormatIN returns code 100 without touching the database. Users
            // without a permission row are not created here, unlike in the three-argument
            // overload.
            DirectSubordinatesUserID = PublicFuction.FormatIN(DirectSubordinatesUserID);
            if (string.IsNullOrEmpty(DirectSubordinatesUserID))
            {
                return new ReturnCode() { Code = 100 };
            }
            string sSql = string.Format(@"Update System_UserPermission WITH(ROWLOCK) Set DirectSupervisor={0} Where UserID IN({1})", UserID, DirectSubordinatesUserID);
            return DataSource.Execute(sSql, null);
        }

        /// <summary>
        /// 设置直属上级
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="OldDirectSubordinatesUserID">与现在相同的人可以提交事例</param>
        /// <param name="DirectSubordinatesUserID"></param>
        /// <returns></returns>
        public ReturnCode SetDirectSupervisor(long UserID, string DirectSubordinatesUserID, string OldDirectSubordinatesUserID)
        {
            DirectSubordinatesUserID = PublicFuction.FormatIN(DirectSubordinatesUserID);
            if (string.IsNullOrEmpty(DirectSubordinatesUserID))
            {
                DirectSubordinatesUserID = "";
            }
            // Diffs the new list against OldDirectSubordinatesUserID with f_splitstr. @Add holds
            // new IDs absent from the old list, with UserID itself excluded; @Del holds old IDs
            // absent from the new list. Missing permission rows are created for @Add, then @Add
            // rows point at UserID and @Del rows are cleared to NULL. Example: UserID 9, new
            // '5,6', old '6,7' gives @Add {5} and @Del {7}, leaving 6 untouched.
            string sSql = string.Format(@"
                Declare @Add Table(ID bigint identity,UserID bigint)
                Declare @Del Table(UserID bigint)
                declare @Count int,@UserID bigint

                Insert Into @Add(UserID)
                Select A.F1 From dbo.f_splitstr('{1}',',') A
                Left Join dbo.f_splitstr('{2}',',') B On A.F1=B.F1
                Where B.F1 Is Null And A.F1!={0}

                Insert Into @Del(UserID)
                Select A.F1 From dbo.f_splitstr('{2}',',') A
                Left Join dbo.f_splitstr('{1}',',') B On A.F1=B.F1
                Where B.F1 Is Null

                select @Count=COUNT(*) from @Add
                while(@Count>0)
                begin
	                select @UserID=UserID from @Add where ID=@Count
	                if not exists(select 1 from System_UserPermission where UserID=@UserID)
	                begin
		                insert into [System_UserPermission](UserID,Type,[DirectSupervisor],[departmentsID],[ManageDepartmentsID],[DocDepartmentsID])
		                values(@UserID,'1','','','','')
	                end
	                set @Count=@Count-1
                end

                Update System_UserPermission WITH(ROWLOCK) Set DirectSupervisor={0} Where UserID IN(Select A.UserID From @Add A)
                Update System_UserPermission WITH(ROWLOCK) Set DirectSupervisor=Null Where UserID IN(Select A.UserID From @Del A)
                ", UserID, DirectSubordinatesUserID, PublicFuction.CNullToStr(OldDirectSubordinatesUserID).Replace("'", "''"));
            return DataSource.Execute(sSql, null);
        }

        /// <summary>
        /// 获取直属上级
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public DataTable GetDirectSupervisor(long UserID)
        {
            // Returns the users whose DirectSupervisor equals UserID, that is, the people
            // reporting to that user. The LEFT JOIN gives NULL names for permission rows whose
            // user no longer exists.
            string sSql = string.Format(@"Select U.UserID,U.UserName From System_UserPermission A  WITH(ROWLOCK)
Left Join System_Users U  WITH(ROWLOCK) ON A.UserID=U.UserID 
Where A.[DirectSupervisor] ={0}", UserID);
            DataTable dt = new DataTable();
            DataSource.Query(sSql, null, dt);
            return dt;
        }

        /// <summary>
        /// 获取主动与自己做一样事例的人员列表
        /// 3级中指自已担任某类事例的员工（由系统管理员在职员管理界面主动移交的人员）
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable GetMyLeaders(string userId)
        {
            // Wrapping UnderLings in commas makes the LIKE match whole IDs only. For UnderLings
            // '12,34', userId '34' finds ',34,' inside ',12,34,', while '3' does not. Users with
            // NULL UnderLings produce NULL and drop out.
            string sSql = " select UserID,UserName,UnderLings from System_Users  WITH(ROWLOCK) where ','+UnderLings+',' like '%,' + @UserID + ',%' ";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 50, PublicFuction.CNullToStr(userId));
            DataSource.Query(sSql, pl, dt);
            return dt;
        }

        /// <summary>
        /// 更新帐户修改日志
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="oldAccount"></param>
        /// <param name="newAccount"></param>
        /// <returns></returns>
        public ReturnCode UpdateAccountLog(long userId, string oldAccount, string newAccount)
        {
            // Writes one old/new account pair to System_Users_AccountChangeLog. The long update
            // overload calls this before raising UserChangeEvent.
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, userId);
            pl.addParameter("@OldAccount", SqlDbType.VarChar, 200, oldAccount);
            pl.addParameter("@NewAccount", SqlDbType.VarChar, 200, newAccount);          
            return DataSource.Execute("insert into System_Users_AccountChangeLog(UserID,OldAccount,NewAccount)values(@UserID,@OldAccount,@NewAccount)", pl);
        }
        #endregion

        #region 系统登录密码更改。
        /// <summary>
        /// 系统登录密码更改。
        /// </summary>
        /// <param name="passwordEnt"></param>
        /// <param name="userId"></param>
        /// <param name="chargePwdDate"></param>
        /// <returns></returns>
        public int update(string passwordEnt, string userId, string chargePwdDate)
        {
            // Self-service change: userId is both target and operator, passwordEnt goes through
            // Util.Decode first, and opType 1 is used.
            long opUserID = PublicFuction.CNullToInt64(userId);
            string passwordNoEnt = Util.Decode(passwordEnt);
            ReturnCode rc = UpdatePassword(opUserID, passwordNoEnt, PublicFuction.CNullToDate(chargePwdDate), 1, opUserID);
            return rc.Code;
        }

        /// <summary>
        /// 更改用户的登入密码
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="passwordNoEnt"></param>
        /// <param name="chargePwdDate"></param>
        /// <param name="opType"></param>
        /// <param name="opUserID"></param>
        /// <returns></returns>
        public ReturnCode UpdatePassword(long userID, string passwordNoEnt, DateTime chargePwdDate, short opType, long opUserID)
        {
            // Util.Encode produces the encoded form, and both it and the plain text are passed to
            // System_Users_UpdatePassword along with the date, opType and operator.
            string password = Util.Encode(passwordNoEnt);
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 8, userID);
            pl.addParameter("@Password", SqlDbType.VarChar, 100, password);
            pl.addParameter("@PasswordNoEnt", SqlDbType.VarChar, 100, passwordNoEnt);
            pl.addParameter("@chargePwdDate", SqlDbType.DateTime, 8, chargePwdDate);
            pl.addParameter("@Optype", SqlDbType.SmallInt, 8, opType);
            pl.addParameter("@opUserID", SqlDbType.BigInt, 8, opUserID);
            ReturnCode rc = DataSource.RunProc("System_Users_UpdatePassword", pl);
            return rc;
        }
        #endregion

        #region 扩展函数
        #region "增加"
        /// <summary>
        /// 扩展函数
        /// </summary>
        /// <returns></returns>
        public long addInfo(string height, string weight, string mobilePhone, string homePhone, string email, string homeAddress
            , string strongSuit, string remark, string userName, string sex, string married, string birthday, string homePlace, string polity, string blood
            , string health, string eduLevel, string isDifficulty, string beginWorkDate, string workDate, string departmentID
            , string post, string postTitle, string teachDutyClass, string certificateName, string certificateNum, string salaryLevel, string bankType, string workType
            , string bankCode, string veteran, string fixedPers, string business, string fixSalaryDate, string assuranceInfo
            , string urgencyContractPer, string urgencyContractPhone, string publicCatsh, string privadeCash
            , string userType, string workCompany, string joinPartyDate
            , string joinWorkDate, string isPolity, string isCrime, string CompanyID)
        {
            // Same ID generation as add: ConfirmRoleCode runs before the insert, whatever the
            // insert's outcome.
            string sUserID = BelleRia.Base.PublicFuction.GetRoleCode("10400502");
            string sNewUserID = sUserID.Replace("&", "");
            BelleRia.Base.PublicFuction.ConfirmRoleCode("10400502", "", "", "");

            long nUserID = Convert.ToInt64(sNewUserID);
            Parameters.addParameter("@userID", Convert.ToString(nUserID));

            // A null argument adds no parameter. For the dates, department, post and business, an
            // empty string is skipped as well, while the other text fields are sent even when
            // empty.
            if (height != null) Parameters.addParameter("@height", height);
            if (weight != null) Parameters.addParameter("@weight", weight);
            if (mobilePhone != null) Parameters.addParameter("@mobilePhone", mobilePhone);
            if (homePhone != null) Parameters.addParameter("@homePhone", homePhone);
            if (email != null) Parameters.addParameter("@email", email);
            if (homeAddress != null) Parameters.addParameter("@homeAddress", homeAddress);
            if (strongSuit != null) Parameters.addParameter("@strongSuit", strongSuit);
            if (remark != null) Parameters.addParameter("@remark", remark);
            Parameters.addParameter("@userName", userName);
            if (sex != null) Parameters.addParameter("@sex", sex);
            if (married != null) Parameters.addParameter("@married", married);
            if (birthday != null) Parameters.addParameter("@birthday", birthday);
            if (homePlace != null) Parameters.addParameter("@homePlace", homePlace);
            if (polity != null) Parameters.addParameter("@polity", polity);
            if (blood != null) Parameters.addParameter("@blood", blood);
            if (health != null) Parameters.addParameter("@health", health);
            if (eduLevel != null) Parameters.addParameter("@eduLevel", eduLevel);
            Parameters.addParameter("@isDifficulty", isDifficulty);
            if (beginWorkDate != null && !beginWorkDate.Equals(""))
            {
                Parameters.addParameter("@beginWorkDate", beginWorkDate);
            }
            if (workDate != null && !workDate.Equals(""))
            {
                Parameters.addParameter("@workDate", workDate);
            }
            if (departmentID != null && !departmentID.Equals("")) Parameters.addParameter("@departmentID", departmentID);
            if (post != null && !post.Equals("")) Parameters.addParameter("@post", post);
            if (postTitle != null) Parameters.addParameter("@postTitle", postTitle);
            if (teachDutyClass != null) Parameters.addParameter("@teachDutyClass", teachDutyClass);
            if (certificateName != null) Parameters.addParameter("@certificateName", certificateName);
            if (certificateNum != null) Parameters.addParameter("@certificateNum", certificateNum);
            if (salaryLevel != null) Parameters.addParameter("@salaryLevel", salaryLevel);
            if (bankType != null) Parameters.addParameter("@bankType", bankType);
            if (workType != null) Parameters.addParameter("@workType", workType);
            if (bankCode != null) Parameters.addParameter("@bankCode", bankCode);
            if (veteran != null) Parameters.addParameter("@IsVeteran", veteran);
            if (fixedPers != null)
            {
                // An empty fixedPers is sent as "1.0"; a null one is not sent at all.
                fixedPers = fixedPers.Equals("") ? "1.0" : fixedPers;
                Parameters.addParameter("@fixedPers", fixedPers);
            }
            if (CompanyID != null) Parameters.addParameter("@CompanyID", CompanyID);
            if (business != null && !business.Equals("")) Parameters.addParameter("@business", business);
            if (fixSalaryDate != null && !fixSalaryDate.Equals(""))
            {
                Parameters.addParameter("@fixSalaryDate", fixSalaryDate);
            }
            if (assuranceInfo != null) Parameters.addParameter("@assuranceInfo", assuranceInfo);
            if (urgencyContractPer != null) Parameters.addParameter("@urgencyContractPer", urgencyContractPer);
            if (urgencyContractPhone != null) Parameters.addParameter("@urgencyContractPhone", urgencyContractPhone);
            if (publicCatsh != null) Parameters.addParameter("@publicCatsh", publicCatsh);
            if (privadeCash != null) Parameters.addParameter("@privadeCash", privadeCash);
            // UserStatus depends on parameter 10400513: a value of 1 gives "1", and any other
            // value gives "2".
            Parameters.addParameter("@UserStatus", PublicFuction.CNullToInt(new SystemParamValue().getParamValue("10400513", "4")) == 1 ? "1" : "2");
            if (userType != null) Parameters.addParameter("@userType", userType);
            if (workCompany != null) Parameters.addParameter("@workCompany", workCompany);
            if (joinPartyDate != null && !joinPartyDate.Equals(""))
            {
                Parameters.addParameter("@joinPartyDate", joinPartyDate);
            }
            if (joinWorkDate != null && !joinWorkDate.Equals(""))
            {
                Parameters.addParameter("@joinWorkDate", joinWorkDate);
            }
            if (isPolity != null) Parameters.addParameter("@isPolity", isPolity);
            if (isCrime != null) Parameters.addParameter("@isCrime", isCrime);
            long returnCode = 0;
            // A non-negative submit result is replaced by the new user ID and triggers a Create
            // history row. A negative result is returned as it is.
            returnCode = submit(OperatorType.add);
            if (returnCode >= 0)
            {
                returnCode = nUserID;
                HistoryInsert(nUserID, "", "", EUserHistoryChangeType.Create, "", "");
            }
            // Department cache keys are dropped whenever a department was given, even if the
            // insert failed.
            if (!string.IsNullOrEmpty(departmentID))
            {
                List<string> cacheKeyList = new List<string>();
                string key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { departmentID });
                cacheKeyList.Add(key);
                CacheManage.DeleteLike(cacheKeyList);
            }
            return returnCode;
        }
        #endregion
        #region "扩展"
        /// <summary>
        /// Extends the previous addInfo with ChineseDate, GroupsType, BelongSystem, GradeLevel and
        /// IDType. After a successful insert, the user's System_UserBelongSystem rows are
        /// synchronised to BelongSystem when it is not "".
        /// </summary>
        public long addInfo(string height, string weight, string mobilePhone, string homePhone, string email, string homeAddress
                        , string strongSuit, string remark, string userName, string sex, string married, string birthday, string homePlace, string polity, string blood
                        , string health, string eduLevel, string isDifficulty, string beginWorkDate, string workDate, string departmentID
                        , string post, string postTitle, string teachDutyClass, string certificateName, string certificateNum, string salaryLevel, string bankType, string workType
                        , string bankCode, string veteran, string fixedPers, string business, string fixSalaryDate, string assuranceInfo
                        , string urgencyContractPer, string urgencyContractPhone, string publicCatsh, string privadeCash
                        , string userType, string workCompany, string joinPartyDate
                        , string joinWorkDate, string isPolity, string isCrime, string CompanyID, string ChineseDate, string GroupsType, string BelongSystem, string GradeLevel, string IDType)
        {
            string sUserID = BelleRia.Base.PublicFuction.GetRoleCode("10400502");
            string sNewUserID = sUserID.Replace("&", "");
            BelleRia.Base.PublicFuction.ConfirmRoleCode("10400502", "", "", "");

            long nUserID = Convert.ToInt64(sNewUserID);
            Parameters.addParameter("@userID", Convert.ToString(nUserID));
            if (height != null) Parameters.addParameter("@height", height);
            if (weight != null) Parameters.addParameter("@weight", weight);
            if (mobilePhone != null) Parameters.addParameter("@mobilePhone", mobilePhone);
            if (homePhone != null) Parameters.addParameter("@homePhone", homePhone);
            if (email != null) Parameters.addParameter("@email", email);
            if (homeAddress != null) Parameters.addParameter("@homeAddress", homeAddress);
            if (strongSuit != null) Parameters.addParameter("@strongSuit", strongSuit);
            if (remark != null) Parameters.addParameter("@remark", remark);
            Parameters.addParameter("@userName", userName);
            if (sex != null) Parameters.addParameter("@sex", sex);
            if (married != null) Parameters.addParameter("@married", married);
            if (birthday != null) Parameters.addParameter("@birthday", birthday);
            if (homePlace != null) Parameters.addParameter("@homePlace", homePlace);
            if (polity != null) Parameters.addParameter("@polity", polity);
            if (blood != null) Parameters.addParameter("@blood", blood);
            if (health != null) Parameters.addParameter("@health", health);
            if (eduLevel != null) Parameters.addParameter("@eduLevel", eduLevel);
            Parameters.addParameter("@isDifficulty", isDifficulty);
            if (beginWorkDate != null && !beginWorkDate.Equals(""))
            {
                Parameters.addParameter("@beginWorkDate", beginWorkDate);
            }
            if (workDate != null && !workDate.Equals(""))
            {
                Parameters.addParameter("@workDate", workDate);
            }
            if (departmentID != null && !departmentID.Equals("")) Parameters.addParameter("@departmentID", departmentID);
            if (post != null && !post.Equals("")) Parameters.addParameter("@post", post);
            if (postTitle != null) Parameters.addParameter("@postTitle", postTitle);
            if (teachDutyClass != null) Parameters.addParameter("@teachDutyClass", teachDutyClass);
            if (certificateName != null) Parameters.addParameter("@certificateName", certificateName);
            if (certificateNum != null) Parameters.addParameter("@certificateNum", certificateNum);
            if (salaryLevel != null) Parameters.addParameter("@salaryLevel", salaryLevel);
            if (bankType != null) Parameters.addParameter("@bankType", bankType);
            if (workType != null) Parameters.addParameter("@workType", workType);
            if (bankCode != null) Parameters.addParameter("@bankCode", bankCode);
            if (veteran != null) Parameters.addParameter("@IsVeteran", veteran);
            if (fixedPers != null)
            {
                fixedPers = fixedPers.Equals("") ? "1.0" : fixedPers;
                Parameters.addParameter("@fixedPers", fixedPers);
            }
            if (CompanyID != null) Parameters.addParameter("@CompanyID", CompanyID);
            if (ChineseDate != null) Parameters.addParameter("@ChineseDate", ChineseDate);
            if (business != null && !business.Equals("")) Parameters.addParameter("@business", business);
            if (fixSalaryDate != null && !fixSalaryDate.Equals(""))
            {
                Parameters.addParameter("@fixSalaryDate", fixSalaryDate);
            }
            if (assuranceInfo != null) Parameters.addParameter("@assuranceInfo", assuranceInfo);
            if (urgencyContractPer != null) Parameters.addParameter("@urgencyContractPer", urgencyContractPer);
            if (urgencyContractPhone != null) Parameters.addParameter("@urgencyContractPhone", urgencyContractPhone);
            if (publicCatsh != null) Parameters.addParameter("@publicCatsh", publicCatsh);
            if (privadeCash != null) Parameters.addParameter("@privadeCash", privadeCash);
            if (GroupsType != null && !GroupsType.Equals(""))
            {
                Parameters.addParameter("@GroupsType", GroupsType);
            }
            if (BelongSystem != null && !BelongSystem.Equals(""))
            {
                Parameters.addParameter("@BelongSystem", BelongSystem);
            }
            if (GradeLevel != null && !GradeLevel.Equals(""))
            {
                Parameters.addParameter("@GradeLevel", GradeLevel);
            }
            if (IDType != null && !IDType.Equals(""))
            {
                Parameters.addParameter("@IDType", IDType);
            }
            Parameters.addParameter("@UserStatus", PublicFuction.CNullToInt(new SystemParamValue().getParamValue("10400513", "4")) == 1 ? "1" : "2");
            if (userType != null) Parameters.addParameter("@userType", userType);
            if (workCompany != null) Parameters.addParameter("@workCompany", workCompany);
            if (joinPartyDate != null && !joinPartyDate.Equals(""))
            {
                Parameters.addParameter("@joinPartyDate", joinPartyDate);
            }
            if (joinWorkDate != null && !joinWorkDate.Equals(""))
            {
                Parameters.addParameter("@joinWorkDate", joinWorkDate);
            }
            if (isPolity != null) Parameters.addParameter("@isPolity", isPolity);
            if (isCrime != null) Parameters.addParameter("@isCrime", isCrime);
            long returnCode = 0;
            returnCode = submit(OperatorType.add);
            if (returnCode >= 0)
            {
                returnCode = nUserID;
                //插入员工信息同时插入工作所属系统
                if (BelongSystem != "")
                {
                    UserBelongSystemInsert(nUserID, BelongSystem);
                }
                HistoryInsert(nUserID, "", "", EUserHistoryChangeType.Create, "", "");
            }
            if (!string.IsNullOrEmpty(departmentID))
            {
                List<string> cacheKeyList = new List<string>();
                string key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { departmentID });
                cacheKeyList.Add(key);
                CacheManage.DeleteLike(cacheKeyList);
            }
            return returnCode;
        }

        /// <summary>
        /// 添加员工
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public long addUserInfo(Hashtable ht)
        {
            // Inserts straight from the hashtable. GetInsertSql turns its keys into column names,
            // so every key must match a System_Users column.
            string sUserID = BelleRia.Base.PublicFuction.GetRoleCode("10400502");
            string sNewUserID = sUserID.Replace("&", "");
            BelleRia.Base.PublicFuction.ConfirmRoleCode("10400502", "", "", "");

            long nUserID = Convert.ToInt64(sNewUserID);

            // Hashtable.Add throws if "userID" or "UserStatus" is already a key, and Hashtable
            // keys are case-sensitive by default, so callers must leave out these exact two names.
            // The caller's table is modified.
            ht.Add("userID", nUserID);

            ht.Add("UserStatus", PublicFuction.CNullToInt(new SystemParamValue().getParamValue("10400513", "4")) == 1 ? "1" : "2");

            StringBuilder sb = new StringBuilder();

            sb.Append(PublicFunction.GetInsertSql(ht, "System_Users"));

            ReturnCode rc = new ReturnCode();

            rc = DataSource.Execute(sb.ToString(), null);

            long returnCode = 0;

            // A non-negative code yields the new user ID, an optional BelongSystem sync and a
            // Create history entry; otherwise 0 is returned.
            if (rc.Code >= 0)
            {
                returnCode = nUserID;
                //插入员工信息同时插入工作所属系统
                if (ht["BelongSystem"] != null && ht["BelongSystem"].ToString() != "")
                {
                    UserBelongSystemInsert(nUserID, ht["BelongSystem"].ToString());
                }
                HistoryInsert(nUserID, "", "", EUserHistoryChangeType.Create, "", "");
            }

            // Cache clean-up looks for the exact key "departmentID", matching case.
            if (ht["departmentID"] != null && !ht["departmentID"].ToString().Equals(""))
            {
                List<string> cacheKeyList = new List<string>();
                string key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { ht["departmentID"].ToString() });
                cacheKeyList.Add(key);
                CacheManage.DeleteLike(cacheKeyList);
            }
            return returnCode;
        }

        /// <summary>
        /// 更新员工
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public int upInfo(Hashtable ht, string UserID)
        {
            // findByUser loads the current row so the previous department can be invalidated.
            // UserID is appended unquoted to the WHERE, so it must be numeric.
            findByUser(UserID);

            string oldDepid = Datatable != null && Datatable.Rows.Count > 0 ? PublicFuction.CNullToStr(Datatable.Rows[0]["departmentID"]) : null;

            string depid = "";
            StringBuilder sb = new StringBuilder();
            string sql = "Update System_Users Set ";
            IDictionaryEnumerator myEnumerator = ht.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                // The key test ignores case here, so any casing of departmentid marks the new
                // department for invalidation.
                if (myEnumerator.Key.ToString().ToLower().Equals("departmentid"))
                {
                    depid = myEnumerator.Value.ToString();
                }
                // Each key becomes a bracketed column name. Blank or whitespace values become
                // NULL, and other values are quoted with single quotes doubled. Example: {Sex:"1",
                // Email:""} yields [Sex]='1' and [Email]=Null, in enumeration order. A null value
                // throws on ToString.
                sb.Append("\n [" + myEnumerator.Key.ToString() + "]=");
                if (!myEnumerator.Value.ToString().Trim().Equals(""))
                {
                    sb.Append("'" + myEnumerator.Value.ToString().Replace("'", "''") + "',");
                }
                else
                {
                    sb.Append("Null,");
                }
            }
            if (!sb.ToString().Equals(""))
            {
                // Cuts the last character, the trailing comma, before appending the WHERE.
                sql = sql + sb.ToString().Substring(0, sb.ToString().Length - 1) + " \n Where UserID=" + UserID;
            }
            else
            {
                // An empty hashtable returns -100 without running a query.
                return -100;
            }
            ReturnCode rc = DataSource.Execute(sql, null);

            // Only a positive code writes per-field history and drops the old and new department
            // cache keys.
            if (rc.Code > 0)
            {
                HistoryInsert(PublicFuction.CNullToInt64(UserID), ht, "", "");
                List<string> cacheKeyList = new List<string>();
                string key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { oldDepid });
                cacheKeyList.Add(key);
                key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { depid });
                cacheKeyList.Add(key);
                CacheManage.DeleteLike(cacheKeyList);
            }
            return rc.Code;
        }

        /// <summary>
        /// 更新员工
        /// </summary>
        public int upInfo(string height, string weight, string mobilePhone, string homePhone, string email, string homeAddress
            , string strongSuit, string remark, string userName, string sex, string married, string birthday, string homePlace, string polity, string blood
            , string health, string eduLevel, string isDifficulty, string beginWorkDate, string workDate, string departmentID
            , string post, string postTitle, string teachDutyClass, string certificateName, string certificateNum, string salaryLevel, string bankType, string workType
            , string bankCode, string veteran, string fixedPers, string business, string fixSalaryDate, string assuranceInfo
            , string urgencyContractPer, string urgencyContractPhone, string publicCatsh, string privadeCash
            , string residenceType, string tempLiveNo, string homeAddressCode, string nation
            , string speciality, string helpLiveNo, string nowPlaceAddressCode
            , string nowPlaceAddress, string userType, string workCompany
            , string joinPartyDate, string joinWorkDate, string isPolity, string isCrime, string school, string policePhone
            , string DisHistory, string SocialBase, string Archives, long userId)
        {
            // findById reads the current row so the previous department's cache key can be
            // dropped; oldDepid is null when nothing is found.
            findById(userId.ToString());
            string oldDepid = Datatable != null && Datatable.Rows.Count > 0 ? PublicFuction.CNullToStr(Datatable.Rows[0]["departmentID"]) : null;
            //离职历史、参保情况
            if (DisHistory != null)
            {
                Parameters.addParameter("@DisHistory", DisHistory);
            }
            // SocialBase is always sent, as null when blank. DisHistory and Archives are sent only
            // when not null.
            if (SocialBase != null && !SocialBase.Equals(""))
            {
                Parameters.addParameter("@SocialBase", SocialBase);
            }
            else
            {
                Parameters.addParameter("@SocialBase", null);
            }
            if (Archives != null)
            {
                Parameters.addParameter("@Archives", Archives);
            }
            if (height != null)
            {
                Parameters.addParameter("@height", height);
            }
            if (weight != null)
            {
                Parameters.addParameter("@weight", weight);
            }
            if (mobilePhone != null)
            {
                Parameters.addParameter("@mobilePhone", mobilePhone);
            }
            if (homePhone != null)
            {
                Parameters.addParameter("@homePhone", homePhone);
            }
            if (email != null)
            {
                Parameters.addParameter("@email", email);
            }
            if (homeAddress != null)
            {
                Parameters.addParameter("@homeAddress", homeAddress);
            }
            if (strongSuit != null)
            {
                Parameters.addParameter("@strongSuit", strongSuit);
            }
            if (remark != null)
            {
                Parameters.addParameter("@remark", remark);
            }
            if (userName != null)
            {
                Parameters.addParameter("@userName", userName);
            }
            if (sex != null)
            {
                Parameters.addParameter("@sex", sex);
            }
            if (married != null)
            {
                Parameters.addParameter("@married", married);
            }
            if (birthday != null)
            {
                Parameters.addParameter("@birthday", birthday);
            }
            if (homePlace != null)
            {
                Parameters.addParameter("@homePlace", homePlace);
            }
            if (polity != null)
            {
                Parameters.addParameter("@polity", polity);
            }
            if (blood != null)
            {
                Parameters.addParameter("@blood", blood);
            }
            if (health != null)
            {
                Parameters.addParameter("@health", health);
            }
            if (eduLevel != null)
            {
                Parameters.addParameter("@eduLevel", eduLevel);
            }
            if (isDifficulty != null)
            {
                Parameters.addParameter("@isDifficulty", isDifficulty);
            }
            if (beginWorkDate != null)
            {
                // Empty beginWorkDate and fixSalaryDate are replaced by the fixed early date
                // literal instead of being left out, while an empty workDate is skipped.
                beginWorkDate = beginWorkDate.Equals("") ? "1900-01-01" : beginWorkDate;
                Parameters.addParameter("@beginWorkDate", beginWorkDate);
            }
            if (workDate != null && !workDate.Equals(""))
            {
                Parameters.addParameter("@workDate", workDate);
            }
            if (departmentID != null)
            {
                Parameters.addParameter("@departmentID", departmentID);
            }
            if (post != null)
            {
                Parameters.addParameter("@post", post);
            }
            if (postTitle != null)
            {
                Parameters.addParameter("@postTitle", postTitle);
            }
            if (teachDutyClass != null)
            {
                Parameters.addParameter("@teachDutyClass", teachDutyClass);
            }
            if (certificateName != null)
            {
                Parameters.addParameter("@certificateName", certificateName);
            }
            if (certificateNum != null)
            {
                Parameters.addParameter("@certificateNum", certificateNum);
            }
            if (salaryLevel != null)
            {
                Parameters.addParameter("@salaryLevel", salaryLevel);
            }
            if (bankType != null)
            {
                Parameters.addParameter("@bankType", bankType);
            }
            if (workType != null)
            {
                Parameters.addParameter("@workType", workType);
            }
            if (bankCode != null)
            {
                Parameters.addParameter("@bankCode", bankCode);
            }
            if (veteran != null)
            {
                Parameters.addParameter("@IsVeteran", veteran);
            }
            if (fixedPers != null)
            {
                fixedPers = fixedPers.Equals("") ? "1.0" : fixedPers;
                Parameters.addParameter("@fixedPers", fixedPers);
            }
            if (school != null)
            {
                Parameters.addParameter("@school", school);
            }
            if (business != null)
                Parameters.addParameter("@business", business);
            if (fixSalaryDate != null)
            {
                fixSalaryDate = fixSalaryDate.Equals("") ? "1900-01-01" : fixSalaryDate;
                Parameters.addParameter("@fixSalaryDate", fixSalaryDate);
            }
            if (assuranceInfo != null)
                Parameters.addParameter("@assuranceInfo", assuranceInfo);
            if (urgencyContractPer != null)
                Parameters.addParameter("@urgencyContractPer", urgencyContractPer);
            if (urgencyContractPhone != null)
                Parameters.addParameter("@urgencyContractPhone", urgencyContractPhone);
            if (publicCatsh != null)
                Parameters.addParameter("@publicCatsh", publicCatsh);
            if (privadeCash != null)
                Parameters.addParameter("@privadeCash", privadeCash);
            if (residenceType != null)
                Parameters.addParameter("@residenceType", residenceType);
            if (tempLiveNo != null)
                Parameters.addParameter("@tempLiveNo", tempLiveNo);
            if (homeAddressCode != null)
                Parameters.addParameter("@homeAddressCode", homeAddressCode);
            if (nation != null)
                Parameters.addParameter("@nation", nation);
            if (speciality != null)
                Parameters.addParameter("@speciality", speciality);
            if (helpLiveNo != null)
                Parameters.addParameter("@helpLiveNo", helpLiveNo);
            if (nowPlaceAddressCode != null)
                Parameters.addParameter("@nowPlaceAddressCode", nowPlaceAddressCode);
            if (nowPlaceAddress != null)
                Parameters.addParameter("@nowPlaceAddress", nowPlaceAddress);
            if (userType != null) Parameters.addParameter("@userType", userType);
            if (workCompany != null) Parameters.addParameter("@workCompany", workCompany);
            if (joinPartyDate != null && !joinPartyDate.Equals(""))
            {
                Parameters.addParameter("@joinPartyDate", joinPartyDate);
            }
            if (joinWorkDate != null && !joinWorkDate.Equals(""))
            {
                Parameters.addParameter("@joinWorkDate", joinWorkDate);
            }
            if (isPolity != null) Parameters.addParameter("@isPolity", isPolity);
            if (isCrime != null) Parameters.addParameter("@isCrime", isCrime);

            // The update is filtered on UserID, appended as a number.
            Parameters.addConditions("AND", "UserID=" + Convert.ToString(userId));
            if (policePhone != null)
            {
                Parameters.addParameter("@policePhone", policePhone);
            }
            // Cache keys for the new department (when non-empty) and the old one are dropped
            // before submit.
            List<string> cacheKeyList = new List<string>();
            string key;
            if (!string.IsNullOrEmpty(departmentID))
            {
                key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { departmentID });
                cacheKeyList.Add(key);
            }
            key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { oldDepid });
            cacheKeyList.Add(key);
            CacheManage.DeleteLike(cacheKeyList);
            return submit(OperatorType.update);
        }
        #endregion
        #endregion
        /// <summary>
        /// 记录系统登录日志
        /// </summary>
        /// <param name="ht"></param>
        public void LoginLog(Hashtable ht)
        {
            // Inserts one System_LoginLog row built from the hashtable's keys and values; the
            // Execute result is discarded.
            String Sql = PublicFunction.GetInsertSql(ht, "System_LoginLog");
            DataSource.Execute(Sql, null);
        }


        /// <summary>
        /// 登录查询
        /// </summary>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public DataTable login(string account, string password)
        {
            // Convert(binary) compares the passwords of account-matched rows byte for byte, so the
            // match does not depend on the column's collation. Both values are bound as typed
            // parameters.
            string sql = "select * from " + TableName + " WHERE [Account] = @Account AND Convert(binary,[Password]) = Convert(binary,@Password)";
            DataTable dt = new DataTable();
            Parameters.addConditions("AND", "Account=" + account);
            Parameters.addConditions("AND", "Password=" + password);
            ParameterList pl = new ParameterList();
            pl.addParameter("@Account", SqlDbType.VarChar, 200, PublicFuction.CNullToStr(account));
            pl.addParameter("@Password", SqlDbType.VarChar, 100, PublicFuction.CNullToStr(password));
            DataSource.Query(sql, pl, dt);
            if (dt.Rows.Count > 0 && HttpContext.Current != null && HttpContext.Current.Session != null)
                foreach (string key in new string[] { "UserID", "UserName", "DepartmentID", "AgentID", "SpecialFunction", "AccountForThirdSystem" }) HttpContext.Current.Session[key] = dt.Rows[0][key];
            return dt;
        }

        /// <summary>
        /// Static value shared across requests, read once from parameter 901001 and kept for the
        /// life of the process; -1 marks "not loaded".
        /// </summary>
        private static int _LoginErrorMax = -1;
        /// <summary>
        /// 系统登录以系统参数中的需要验证码次数为最大，未设置数量则何处允许登陆
        /// </summary>
        public static int LoginErrorMax
        {
            get
            {
                if (_LoginErrorMax >= 0) return _LoginErrorMax;
                _LoginErrorMax = PublicFuction.CNullToInt(new SystemParamValue().getParamValue("901001", "25"));
                return _LoginErrorMax;
            }
        }
        /// <summary>
        /// 登录失败次数
        /// </summary>
        public static int LoginErrorCount
        {
            // Per-session failure counter. It reads 0 and the setter stores nothing when there is
            // no HTTP context.
            get { return HttpContext.Current != null && HttpContext.Current.Session["LoginErrorCount"] != null ? PublicFuction.CNullToInt(HttpContext.Current.Session["LoginErrorCount"]) : 0; }
            set { if (HttpContext.Current != null) HttpContext.Current.Session["LoginErrorCount"] = value; }
        }
        /// <summary>
        /// 登录，先按帐户登录，再按手机登录
        /// </summary>
        /// <param name="Account">登录帐户</param>
        /// <returns></returns>
        public DataTable Login(string Account)
        {
            // Tries the value as an account first and, only when no active user matches, as a
            // mobile number. Both lookups bind it as VarChar(50). LoginGet throws when a query
            // fails.
            string Condition = " And A.Account=@Account ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@Account", SqlDbType.VarChar, 50, Account);
            DataTable dt = LoginGet(Condition, pl);
            if (dt.Rows.Count > 0) return dt;
            pl = new ParameterList();
            pl.addParameter("@Account", SqlDbType.VarChar, 50, Account);
            Condition = " And A.MobilePhone=@Account ";
            return LoginGet(Condition, pl);
        }
        /// <summary>
        /// 登录方式 经纪人ID
        /// </summary>
        /// <param name="AgentID"></param>
        /// <returns></returns>
        public DataTable LoginByAgent(string AgentID)
        {
            // AgentID is bound as @AgentID and matched through LoginGet, so only active users are
            // found.
            string Condition = " And AgentID=@AgentID ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@AgentID", SqlDbType.VarChar, 50, AgentID);
            return LoginGet(Condition, pl);
        }

        /// <summary>
        /// 通过手机号建立登录
        /// </summary>
        /// <param name="Phone"></param>
        /// <returns></returns>
        public ReturnCode GetUser(string Phone, ref DataRow User)
        {
            // Finds the single active user with the given mobile number through findCondition,
            // with no rights join. Phone must not be null, because Trim is called on it. Zero or
            // several matches give -100 with a message; exactly one sets User and returns 100.
            ReturnCode rc = new ReturnCode();
            if (string.IsNullOrEmpty(Phone.Trim()))
            {
                rc.Code = -100;
                rc.Summary = "您还没有填写手机号码!";
                return rc;
            }
            string Condition = " And A.UserStatus=1 And A.MobilePhone=@Phone ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@Phone", SqlDbType.NVarChar, 100, Phone);
            DataTable dt = findCondition(Condition, null, pl);
            if (dt.Rows.Count <= 0)
            {
                rc.Code = -100;
                rc.Summary = "没有找到对应的员工，请确认您填写的资料信息!";
                return rc;
            }
            else if (dt.Rows.Count > 1)
            {
                rc.Code = -100;
                rc.Summary = "找到多个符合条件的员工,不能确定您要重置哪个，请联系管理员处理!";
                return rc;
            }
            User = dt.Rows[0];
            rc.Code = 100;
            rc.Summary = "执行成功";
            return rc;
        }

        /// <summary>
        /// 重设用户登入密码，同时通过邮件发送确认通知
        /// </summary>
        /// <param name="Accout"></param>
        /// <param name="Mail"></param>
        /// <returns></returns>
        public ReturnCode SendResetPassWord(string Accout, string Mail, string Phone, int TabIndex)
        {
            // Active users only. TabIndex 1 matches by mobile number; any other value matches
            // account and e-mail together.
            ReturnCode rc = new ReturnCode();
            string Condition = " And A.UserStatus=1 ";
            ParameterList pl = new ParameterList();
            switch (TabIndex)
            {
                case 1:
                    Condition += " And A.MobilePhone=@Phone";
                    pl.addParameter("@Phone", SqlDbType.NVarChar, 100, Phone);
                    break;
                default:
                    Condition += " And A.Account=@Account And A.Email=@Email ";
                    pl.addParameter("@Account", SqlDbType.NVarChar, 100, Accout);
                    pl.addParameter("@Email", SqlDbType.NVarChar, 100, Mail);
                    break;
            }
            DataTable dt = findCondition(Condition, null, pl);
            if (dt.Rows.Count <= 0)
            {
                rc.Code = -100;
                rc.Summary = "没有找到对应的员工，请确认您填写的资料信息!";
                return rc;
            }
            else if (dt.Rows.Count > 1)
            {
                rc.Code = -100;
                rc.Summary = "找到多个符合条件的员工,不能确定您要重置哪个，请联系管理员处理!";
                return rc;
            }
            DataRow User = dt.Rows[0];
            // Only 1 (SMS) and 0 (mail) send anything. Other TabIndex values return the fresh
            // ReturnCode untouched after a successful lookup.
            switch (TabIndex)
            {
                case 1:
                    rc = SendPhone(User);
                    break;
                case 0:
                    rc = SendMail(User);
                    break;
            }
            return rc;
        }

        /// <summary>
        /// 验证密码是否合法
        /// </summary>
        /// <param name="NewPWD"></param>
        /// <returns></returns>
        public ReturnCode CheckPass(string NewPWD)
        {
            // Accepts only ASCII letters and digits, at least 6 characters, with at least one
            // letter and one digit. Examples: 'abc123' passes, 'abcdef' fails the mix rule, and
            // 'abc 12' fails on the space. Non-ASCII letters count as illegal characters.
            ReturnCode rc = new ReturnCode();
            if (NewPWD.Length < 6)
            {
                rc.Code = -100;
                rc.Summary = "密码长度不够";
                return rc;
            }
            bool IsHasAlpha = false;
            bool IsHasNum = false;
            for (int i = 0; i < NewPWD.Length; i++)
            {
                if ((NewPWD[i] >= 'A' && NewPWD[i] <= 'Z') || (NewPWD[i] >= 'a' && NewPWD[i] <= 'z'))
                {
                    IsHasAlpha = true;
                }
                else if ((NewPWD[i] >= '0' && NewPWD[i] <= '9'))
                {
                    IsHasNum = true;
                }
                else
                {
                    rc.Code = -100;
                    rc.Summary = "密码包含非法字符";
                    return rc;
                }
            }
            if (!IsHasAlpha || !IsHasNum)
            {
                rc.Code = -100;
                rc.Summary = "密码应是字母与数字的组合";
                return rc;
            }
            rc.Code = 100;
            rc.Summary = "验证通过";
            return rc;
        }

        /// <summary>
        /// 手机重置密码。
        /// </summary>
        /// <param name="Phone"></param>
        /// <param name="Code"></param>
        /// <param name="Pass"></param>
        /// <returns></returns>
        public ReturnCode SendResetPassWord(string Phone, string Code, string Pass)
        {
            // Step order: check phone and code, validate Pass, then update. CheckPass runs on Pass
            // as supplied, before any decoding.
            DataRow User = null;
            ReturnCode rc = SendResetPassWord(Phone, Code, ref User);
            if (rc.Code < 0) return rc;

            rc = CheckPass(Pass);
            if (rc.Code < 0) return rc;

            //更新密码
            string password = !string.IsNullOrEmpty(Util.Decode(Pass)) ? Util.Decode(Pass) : Pass;
            long UserID = PublicFuction.CNullToInt64(User["UserID"]);
            rc = UpdatePassword(UserID, password, System.DateTime.Now, 1, UserID);
            // After a successful update, CheckCodeRun is set to 1, and the check step rejects such
            // codes, so the same code cannot reset again. The operation log entry is written
            // regardless of the outcome.
            if (rc.Code > 0) DataSource.Execute("Update System_UserPermission Set CheckCodeRun=1 Where UserID=" + UserID, null);
            new SystemOperationLog().add(UserID.ToString(), string.Format("通过手机{0}重设密码", Phone), System.Web.HttpContext.Current.Request.UserHostAddress);
            return rc;
        }

        /// <summary>
        /// 手机重置密码第二步
        /// </summary>
        /// <param name="Phone"></param>
        /// <param name="Code"></param>
        /// <returns></returns>
        public ReturnCode SendResetPassWord(string Phone, string Code)
        {
            // Validates phone and code without changing anything; the found user row is discarded.
            DataRow User = null;
            return SendResetPassWord(Phone, Code, ref User);
        }

        /// <summary>
        /// 验证码验证
        /// </summary>
        /// <param name="Phone"></param>
        /// <param name="Code"></param>
        /// <returns></returns>
        private ReturnCode SendResetPassWord(string Phone, string Code, ref DataRow User)
        {
            // Requires exactly one active user for the phone, then a System_UserPermission row for
            // that user with the same CheckCode.
            ReturnCode rc = GetUser(Phone, ref User);
            if (rc.Code < 0) return rc;
            string sql = @"Select A.UserID,P.CheckCodeTime,P.CheckCodeRun From System_Users A  WITH(NOLOCK) 
Inner Join System_UserPermission P  WITH(NOLOCK) On A.UserID=P.UserID 
Where A.UserID=@UserID And P.CheckCode=@Code ";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, PublicFuction.CNullToInt64(User["UserID"]));
            pl.addParameter("@Code", SqlDbType.VarChar, 10, Code);
            rc = DataSource.Query(sql, pl, dt);
            if (rc.Code < 0)
            {
                return rc;
            }
            if (dt.Rows.Count > 0)
            {
                // A code older than one hour, or one already used, gives -999; no matching code
                // gives -100. CheckCodeTime comes from the database's GetDate(), while the
                // comparison uses the web server's clock. Example: a code stamped 70 minutes ago
                // gives -999. On success, the Query ReturnCode is returned unchanged.
                if (PublicFuction.CNullToDate(dt.Rows[0]["CheckCodeTime"]).AddHours(1) < DateTime.Now)
                {
                    rc.Code = -999;
                    rc.Summary = "校验码已经失效";
                }
                else if (PublicFuction.CNullToInt(dt.Rows[0]["CheckCodeRun"]) == 1)
                {
                    rc.Code = -999;
                    rc.Summary = "校验码已经失效！";
                }
            }
            else
            {
                rc.Code = -100;
                rc.Summary = "校验码错误";
            }
            return rc;
        }

        /// <summary>
        /// 手机忘记密码
        /// </summary>
        /// <param name="Phone"></param>
        /// <returns></returns>
        public ReturnCode SendResetPassWord(string Phone)
        {
            // First step: find the single active user for the phone and send a new check code by
            // SMS.
            DataRow User = null;
            ReturnCode rc = GetUser(Phone, ref User);
            if (rc.Code < 0) return rc;
            return SendPhone(User);
        }
        /// <summary>
        /// 默认公司名称替换{SysTitle}
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string Format(DataRow dr, string str)
        {
            // Replaces {SysTitle} and {CompanyName} with the company's values, then lets
            // PublicFunction.DR2Report fill the remaining placeholders from the user row.
            SystemCompany sCompany = new SystemCompany();
            return PublicFunction.DR2Report(dr,str.Replace("{SysTitle}", sCompany.SysTitle).Replace("{CompanyName}", sCompany.CompanyName));
        }

        /// <summary>
        /// 生成4位校验码
        /// </summary>
        /// <returns></returns>
        private static string NewCheckCode()
        {
            // Draws 4 random bytes from the cryptographic generator, read below as an unsigned
            // int.
            byte[] buffer = new byte[4];
            using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            // The modulo gives 0–9998 and the +1 shifts this to 1–9999, padded to 4 digits, so
            // '0000' cannot occur. Example: 10000 % 9999 = 1, plus 1 gives '0002'.
            return ((BitConverter.ToUInt32(buffer, 0) % 9999) + 1).ToString().PadLeft(4, '0');
        }

        /// <summary>
        /// 重设密码触发邮件发送
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private ReturnCode SendMail(DataRow dr)
        {
            // Requires a registered e-mail address; otherwise returns -1 with a message naming the
            // user.
            ReturnCode rc = new ReturnCode();
            string ToMail = dr["Email"].ToString();
            if (string.IsNullOrEmpty(ToMail.Trim()))
            {
                rc.Code = -1;
                rc.Summary = string.Format("{0}没有登记邮箱地址！", dr["UserName"].ToString());
                return rc;
            }
            SystemCompany sCompany = new SystemCompany();
            string subject = string.Format("重新设置【{0}】登录密码", sCompany.SysTitle);
            string code2 = NewCheckCode();
            // The plain code is stored before the mail is sent; the mailed link carries only a
            // value derived from it.
            rc = UserForget(dr, code2);
            if (rc.Code < 0)
            {
                return rc;
            }
            // The link token is the lower-case MD5 hex of PublicFuction.Encrypt applied to the
            // code, so matching it against the stored code means applying the same two steps.
            code2 = PublicFuction.Encrypt(code2);
            string code = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(code2, "MD5").ToLower();
            // The link base is the current request URL with 'CallData.aspx' removed, followed by
            // system/PassWordReset.aspx with the address and the token as query values.
            string URL = HttpContext.Current.Request.Url.ToString().Replace("CallData.aspx", "")
                + "system/PassWordReset.aspx?email=" + ToMail + "&ac=" + code;

            string Body = "复制以下地址到浏览器地址中重置密码," + URL;
            // When a template exists under parameter type 901001 with value ID 22, it replaces the
            // default subject and body.
            DataTable dt = new SystemParamValue().query(" And A.ParamTypeID='901001' And A.ParamValueID=22 ");
            if (dt.Rows.Count > 0)
            {
                DataRow dr1 = dt.Rows[0];
                subject = Format(dr,dr1["ParamValue"].ToString().Replace("{SysTitle}", sCompany.SysTitle).Replace("{CompanyName}", sCompany.CompanyName));
                Body = Format(dr,dr1["ParamText"].ToString().Replace("{SysTitle}", sCompany.SysTitle).Replace("{CompanyName}", sCompany.CompanyName));
            }
            Mail mail = new Mail();
            return mail.SendMail(ToMail, subject, Body);
        }

        /// <summary>
        /// Requires a registered mobile number; otherwise returns -1 with a message naming the
        /// user.
        /// </summary>
        private ReturnCode SendPhone(DataRow dr)
        {
            ReturnCode rc = new ReturnCode();
            string MobilePhone = dr["MobilePhone"].ToString();
            if (string.IsNullOrEmpty(MobilePhone.Trim()))
            {
                rc.Code = -1;
                rc.Summary = string.Format("{0}没有登记手机号码！", dr["UserName"].ToString());
                return rc;
            }
            //组织验证码
            SystemCompany sCompany = new SystemCompany();
            string code = NewCheckCode();
            string subject = string.Format("校验码：{1},重新设置【{0}】登录密码", sCompany.SysTitle, code);
            // When value ID 23 under 901001 exists, it replaces the text; {Code} and {MobilePhone}
            // are filled in before Format handles the rest.
            DataTable dt = new SystemParamValue().query(" And A.ParamTypeID='901001' And A.ParamValueID=23 ");
            if (dt.Rows.Count > 0)
            {
                DataRow dr1 = dt.Rows[0];
                subject = Format(dr,dr1["ParamValue"].ToString().Replace("{Code}", code).Replace("{MobilePhone}", MobilePhone));
            }
            // The code is stored before the SMS is sent, so a failed send still leaves a valid
            // code in the table.
            rc = UserForget(dr, code);
            if (rc.Code < 0)
            {
                return rc;
            }
            // The send result is written to the operation log with the phone, result code and
            // summary, then returned.
            rc = new SystemSendMobile().PrepareToSend(MobilePhone, subject);
            new SystemOperationLog().add(dr["UserID"].ToString(),
                string.Format("{0}使用忘记密码功能，产生校验码,结果：[{1}]{2}", MobilePhone, rc.Code, rc.Summary),
                HttpContext.Current.Request.UserHostAddress);
            return rc;
        }

        /// <summary>
        /// 写入验证码到用户明细表
        /// </summary>
        /// <param name="User"></param>
        /// <param name="CheckCode"></param>
        /// <returns></returns>
        public ReturnCode UserForget(DataRow User, string CheckCode)
        {
            // Stores the code, stamps CheckCodeTime with the database clock and resets
            // CheckCodeRun to 0, which opens a new one-hour window. Only an existing permission
            // row is updated; none is created.
            string sql = "Update System_UserPermission Set CheckCode=@CheckCode,CheckCodeTime=GetDate(),CheckCodeRun=0 Where UserID=@UserID";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, PublicFuction.CNullToInt64(User["UserID"]));
            pl.addParameter("@CheckCode", SqlDbType.VarChar, 20, CheckCode);
            return DataSource.Execute(sql, pl);
        }

        /// <summary>
        /// 用户登录累加出错次数。
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public int UserLoginError(long UserID)
        {
            // Increments LoginError in a single UPDATE and returns the value captured into
            // @LoginError. Without a permission row nothing is updated and @LoginError stays NULL
            // before going through CNullToInt.
            string sql = @"
Declare @LoginError int
Update System_UserPermission WITH(ROWLOCK) Set LoginError=IsNULL(LoginError,0)+1,@LoginError=LoginError Where UserID=@UserID 
Select @LoginError As LoginError
";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt(dt.Rows[0][0]);
            }
            return 0;
        }
        /// <summary>
        /// 用户解锁。
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public ReturnCode UserUNLOCK(long UserID)
        {
            // Resets LoginError to 0, logs the unlock and returns the update's ReturnCode.
            string sql = "Update System_UserPermission WITH(ROWLOCK) Set LoginError=0 Where UserID=@UserID ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            ReturnCode rc = DataSource.Execute(sql, pl);
            new SystemOperationLog().add(string.Format("解除锁定员工{0}", UserID));
            return rc;
        }

        /// <summary>
        /// 登录帐户
        /// </summary>
        /// <param name="Condition"></param>
        /// <param name="pl"></param>
        /// <returns></returns>
        public DataTable LoginGet(string Condition, ParameterList pl)
        {
            // Shared login lookup for active users only; the company ID is first read from
            // System_Company into a variable. Condition is appended to the WHERE and uses alias A,
            // and pl carries its parameters.
            string sql = @"declare @CompanyID varchar(100)
select @CompanyID =CompanyID from System_Company
Select @CompanyID CompanyID,
A.UserID,A.AgentID,A.Account,
A.UserName,A.Password,
A.ValidityDate, 
A.DepartmentID,
A.CertificateName,
A.UserStatus,B.ManageDepartmentsID ,A.ChargePwdDate,A.UnderLings,A.SpecialFunction,
B.Skin,B.LastSkin,B.DBAccessID,
B.LoginError,
A.AccountForThirdSystem,A.MobilePhone,A.Certificatename,
C.DepartmentName,C.AncestorName,A.isIDM 
From System_Users A WITH(NOLOCK)
Left Join System_UserPermission B WITH(NOLOCK) ON A.UserID=B.UserID 
left join System_Department C WITH(NOLOCK) on A.DepartmentID=C.DepartmentID 
Where A.UserStatus=1 
" + Condition;
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(sql, pl, dt);
            // A failed query throws with its summary instead of returning an empty table, so
            // callers can tell "no such user" apart from a database error.
            if (rc.Code < 0) throw new Exception(rc.Summary);
            return dt;
        }

        /// <summary>
        /// True when any user has this non-empty CertificateName. Empty or null input never
        /// matches, because of the != '' test.
        /// </summary>
        public bool IsWorkNo(string WorkNo)
        {
            string sql = " select top 1 1 from System_Users WITH(NOLOCK) where CertificateName != '' and CertificateName = @WorkNo";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@WorkNo", SqlDbType.VarChar, 100, PublicFuction.CNullToStr(WorkNo));
            DataSource.Query(sql, pl, dt);
            if (dt == null || dt.Rows.Count < 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Same check as IsWorkNo, but excludes the given user, bound as VarChar, so editing a user
        /// does not collide with that user's own number.
        /// </summary>
        public bool IsExistsWorkNo(string WorkNo, string UserID)
        {
            string sql = " select top 1 1 from System_Users WITH(NOLOCK) where CertificateName != '' and CertificateName = @WorkNo and UserID <> @UserID \n";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@WorkNo", SqlDbType.VarChar, 100, PublicFuction.CNullToStr(WorkNo));
            pl.addParameter("@UserID", SqlDbType.VarChar, 50, PublicFuction.CNullToStr(UserID));
            DataSource.Query(sql, pl, dt);
            if (dt == null || dt.Rows.Count < 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 接口调用员工修改
        /// </summary>
        /// <param name="dictUserData"></param>
        /// <returns></returns>
        public DataTable UpdateByWygl(Dictionary<string, string> dictUserData)
        {
            // Upsert keyed by account and company. dictUserData must contain "account" and
            // "companyid", or the indexer throws, and companyid must parse as an int. An existing
            // user is updated, otherwise a new one is added, and the row is read back for the
            // caller.
            string Account = dictUserData["account"].ToString();
            int CompanyID = Convert.ToInt32(dictUserData["companyid"]);


            DataTable dt = findUser(Account, CompanyID);
            long UserID = 0;
            if (dt.Rows.Count > 0)
            {
                UserID = PublicFuction.CNullToInt64(dt.Rows[0]["UserID"]);
            }

            if (UserID > 0)
            {
                update(dictUserData, UserID);
            }
            else
            {
                Add(dictUserData);
            }

            dt = findUser(Account, CompanyID);
            return dt;
        }


        /// <summary>
        /// Every key except userid and id, in any casing, becomes a parameter named after the key.
        /// The update is limited to this UserID and the given company, and true means submit
        /// returned exactly 100.
        /// </summary>
        public bool update(Dictionary<string, string> dictUserData, long UserID)
        {
            foreach (KeyValuePair<string, string> kv in dictUserData)
            {
                if (kv.Key.ToLower().Equals("userid") || kv.Key.ToLower().Equals("id"))
                {

                    continue;
                }
                Parameters.addParameter("@" + kv.Key, kv.Value);
            }
            Parameters.addConditions("AND", "UserID=" + UserID);
            Parameters.addConditions("AND", "CompanyID=" + dictUserData["companyid"]);
            int ss = submit(OperatorType.update, LoggerType.custom);
            return ss == 100;
        }




        #region 更改登录密码
        /// <summary>
        /// 更改登录密码
        /// </summary>
        /// <param name="OldPWD"></param>
        /// <param name="NewPWD"></param>
        /// <returns></returns>
        public ReturnCode UpdatePassWord(string OldPWD, string NewPWD)
        {
            //更新密码
            ReturnCode rc = new ReturnCode();
            // Same rules as CheckPass, applied before the user lookup.
            if (NewPWD.Length < 6)
            {
                rc.Code = -100;
                rc.Summary = "密码长度不够";
                return rc;
            }
            bool IsHasAlpha = false;
            bool IsHasNum = false;
            for (int i = 0; i < NewPWD.Length; i++)
            {
                if ((NewPWD[i] >= 'A' && NewPWD[i] <= 'Z') || (NewPWD[i] >= 'a' && NewPWD[i] <= 'z'))
                {
                    IsHasAlpha = true;
                }
                else if ((NewPWD[i] >= '0' && NewPWD[i] <= '9'))
                {
                    IsHasNum = true;
                }
                else
                {
                    rc.Code = -100;
                    rc.Summary = "密码包含非法字符";
                    return rc;
                }
            }
            if (!IsHasAlpha || !IsHasNum)
            {
                rc.Code = -100;
                rc.Summary = "密码应是字母与数字的组合";
                return rc;
            }
            DataTable dt = findUser(UserID.ToString());
            string PWD = string.Empty;
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                PWD = dr["PassWord"].ToString();
            }
            else
            {
                rc.Code = -100;
                rc.Summary = "当前员工不存在";
                return rc;
            }
            // OldPWD is accepted when it equals the stored value itself, or when Util.Encode of it
            // equals the stored value.
            if (!OldPWD.Equals(PWD))
            {
                if (!Util.Encode(OldPWD).Equals(PWD))
                {
                    rc.Code = -100;
                    rc.Summary = "原密码和系统密码不一致";
                    return rc;
                }
            }
            // Same decode-or-plain choice as the phone reset; the session user is both target and
            // operator.
            string password = !string.IsNullOrEmpty(Util.Decode(NewPWD)) ? Util.Decode(NewPWD) : NewPWD;
            rc = UpdatePassword(UserID, password, System.DateTime.Now, 1, UserID);
            return rc;
        }
        #endregion

        #region 其他Add,可更新密码及其他
        /// <summary>
        /// 更新工资单添加
        /// </summary>
        /// <param name="dictUserData"></param>
        /// <returns></returns>
        public long Add(Dictionary<string, string> dictUserData)
        {
            // Assigns a fresh ID to the exact key "userid", overwriting any value there; a key
            // with different casing stays as well. Every key except id becomes a parameter.
            string sUserID = BelleRia.Base.PublicFuction.GetRoleCode("10400502");
            string sNewUserID = sUserID.Replace("&", "");
            BelleRia.Base.PublicFuction.ConfirmRoleCode("10400502", "", "", "");

            long nUserID = Convert.ToInt64(sNewUserID);

            if (dictUserData.ContainsKey("userid"))
            {
                dictUserData["userid"] = nUserID.ToString();
            }
            else
            {
                dictUserData.Add("userid", nUserID.ToString());
            }

            foreach (KeyValuePair<string, string> kv in dictUserData)
            {
                if (kv.Key.ToLower().Equals("id"))
                {

                    continue;
                }
                Parameters.addParameter("@" + kv.Key, kv.Value);
            }
            int ss = submit(OperatorType.add);
            // The new ID is returned whether or not submit succeeded.
            return nUserID;
        }

        /// <summary>
        /// 根据工号和公司查询用户信息
        /// </summary>
        /// <param name="Account"></param>
        /// <param name="CompanyID"></param>
        /// <returns></returns>
        public DataTable findUser(string Account, int CompanyID)
        {
            // Looks up a user by account within one company; returns an empty table when nothing
            // matches.
            string sql = "select A.UserID,A.AgentID,A.CompanyID, A.Account,A.UserName, A.Password, A.ValidityDate, A.DepartmentID, A.CertificateName,  A.UserStatus,B.ManageDepartmentsID ,A.ChargePwdDate,A.UnderLings,A.SpecialFunction,B.Skin  From System_Users A  WITH(NOLOCK) \n Left Join System_UserPermission B  WITH(NOLOCK) ON A.UserID=B.UserID \n where A.Account = @Account and A.CompanyID = @CompanyID ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@Account", SqlDbType.VarChar, 100, Account);
            pl.addParameter("@CompanyID", SqlDbType.Int, 0, CompanyID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt;

        }
        #endregion

        /// <summary>
        /// 获取用户最近一次（除本次外）的登录时间
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public DateTime GetLastVisiteTime(long userID)
        {
            // Reads the two latest successful-login entries. With two, the older one is the
            // previous visit; with one, that entry is used; with none, the current time is
            // returned.
            DateTime dt = DateTime.Now;
            string sql = @"select top 2 * from System_OperationLog  WITH(NOLOCK) where UserID = @UserID and Summary='用户登录成功' Order by OperatorDate desc";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, userID);
            DataTable dt2 = new DataTable();
            DataSource.Query(sql, pl, dt2);
            if (dt2.Rows.Count == 2)
                dt = PublicFuction.CNullToDate(dt2.Rows[1]["OperatorDate"]);
            else if (dt2.Rows.Count == 1)
                dt = PublicFuction.CNullToDate(dt2.Rows[0]["OperatorDate"]);
            return dt;
        }

        #region 更新挂接分部
        /// <summary>
        /// 更新挂接分部
        /// </summary>
        public ReturnCode Update(long userID, string userName, string account, string agentID, string password, string departmentID, string roleIDs, string userStatus, DateTime validityDate, long directSupervisorUserID, string underlings, string departmentIDs, string manageDepartmentIDs, string docDepartmentIDs, string trainingClassIDs, string specialFunction, string opIP, long opUserID, Hashtable ht)
        {
            // One stored procedure updates the user and logs the change. All extra hashtable
            // entries are added as parameters first, and the password is passed both as given and
            // decoded.
            string passwordNoEnt = Util.Decode(password);
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            pl.addParameter("@UserID", SqlDbType.BigInt, 8, userID);
            pl.addParameter("@UserName", SqlDbType.VarChar, 100, userName);
            pl.addParameter("@Account", SqlDbType.VarChar, 200, account);
            pl.addParameter("@AgentID", SqlDbType.VarChar, 2000, agentID);
            pl.addParameter("@Password", SqlDbType.VarChar, 100, password);
            pl.addParameter("@PasswordNoEnt", SqlDbType.VarChar, 100, passwordNoEnt);
            pl.addParameter("@DepartmentID", SqlDbType.VarChar, 16, departmentID);
            pl.addParameter("@RoleIDs", SqlDbType.NVarChar, 4000, roleIDs);
            pl.addParameter("@UserStatus", SqlDbType.VarChar, 2, userStatus);
            // DateTime.MinValue means no validity date, and the parameter is then left out.
            if (validityDate != DateTime.MinValue)
            {
                pl.addParameter("@ValidityDate", SqlDbType.DateTime, 8, validityDate);
            }
            pl.addParameter("@DirectSupervisorUserID", SqlDbType.BigInt, 8, directSupervisorUserID);
            pl.addParameter("@Underlings", SqlDbType.NVarChar, 4000, underlings);
            pl.addParameter("@DepartmentIDs", SqlDbType.NVarChar, -1, departmentIDs);
            pl.addParameter("@ManageDepartmentIDs", SqlDbType.NVarChar, -1, manageDepartmentIDs);
            pl.addParameter("@DocDepartmentIDs", SqlDbType.NVarChar, -1, docDepartmentIDs);
            pl.addParameter("@TrainingClassIDs", SqlDbType.NVarChar, 4000, trainingClassIDs);
            pl.addParameter("@SpecialFunction", SqlDbType.VarChar, 2000, specialFunction);
            pl.addParameter("@opIP", SqlDbType.VarChar, 50, opIP);
            pl.addParameter("@OpUserID", SqlDbType.BigInt, 8, opUserID);
            ReturnCode rc = DataSource.RunProc("System_Users_UpdateAndLog", pl);
            // The department-right rebuild starts after the procedure regardless of its
            // ReturnCode, and then the new department's cache key is dropped.
            InsertUserDepartmentRight(userID, opUserID);
            List<string> cacheKeyList = new List<string>();
            string key = KeyRule.GenKey(SystemCacheKey.DepartmentUser, new string[] { departmentID });
            cacheKeyList.Add(key);
            CacheManage.DeleteLike(cacheKeyList);
            return rc;
        }
        #endregion

        /// <summary>
        /// 新建员工时，需在用户部门权限表添加权限数据
        /// </summary>
        /// <param name="UserID"></param>
        private void InsertUserDepartmentRight(long UserID,long OpUserID)
        {
            // Runs System_Department_UserRight through RunProcAsync with the user and the
            // operator; no result is read here.
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            pl.addParameter("@CreateUserID", SqlDbType.BigInt, 0, OpUserID);
            DataSource.RunProcAsync("System_Department_UserRight", pl);
        }

        /// <summary>
        /// 查询薪资停发记录
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable QuerySalaryInofLog(string Condition)
        {
            // Salary info log rows with the names of the user and of the creator. Condition must
            // begin with AND when given.
            string sql = @"SELECT A.*,B.UserName,C.UserName AS CreateUserName 
 FROM HR_SalaryInfoLog A  WITH(NOLOCK) 
 LEFT JOIN System_Users B  WITH(NOLOCK) ON A.UserID = B.UserID 
 LEFT JOIN System_Users C  WITH(NOLOCK) ON A.CreateUserID = C.UserID 
 WHERE 1=1 ";
            if (!string.IsNullOrEmpty(Condition))
            {
                sql += Condition;
            }
            sql += " ORDER BY A.UserID,A.CreateTime ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        /// <summary>
        /// 记录Users变更历史
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="FieldName"></param>
        /// <param name="FieldValue"></param>
        /// <param name="changeType"></param>
        /// <param name="ChangeTag"></param>
        /// <param name="ChangeRemark"></param>
        /// <returns></returns>
        public ReturnCode HistoryInsert(long UserID, string FieldName, string FieldValue, EUserHistoryChangeType changeType, string ChangeTag, string ChangeRemark)
        {
            // The operator is the session user. A FieldValue of "null", in any casing, is stored
            // as DBNull.
            ParameterList pl = new ParameterList();
            pl.addParameter("@OpUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            pl.addParameter("@FieldName", SqlDbType.VarChar, 100, FieldName);
            if (FieldValue != null && FieldValue.ToLower().Equals("null"))
            {
                pl.addParameter("@FieldValue", SqlDbType.VarChar, 2000, System.DBNull.Value);
            }
            else
            {
                pl.addParameter("@FieldValue", SqlDbType.VarChar, 2000, FieldValue);
            }
            pl.addParameter("@ChangeType", SqlDbType.Int, 0, (int)changeType);
            pl.addParameter("@ChangeTag", SqlDbType.VarChar, 100, ChangeTag);
            pl.addParameter("@ChangeRemark", SqlDbType.VarChar, 2000, ChangeRemark);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            ReturnCode rc = DataSource.RunProc("System_Users_HistoryInsert", pl);
            // Summary is replaced for every code: -1, -2 and -5 get specific texts, and any other
            // code, success included, gets the generic error text. Callers should therefore decide
            // on Code alone.
            switch (rc.Code)
            {
                case -1:
                    rc.Summary = "历史表数据有误";
                    break;
                case -2:
                    rc.Summary = "属性值未更改，无需记录变更历史";
                    break;
                case -5:
                    rc.Summary = "记录变更历史时，数据库出错";
                    break;
                default:
                    rc.Summary = "记录变更历史出错";
                    break;
            }
            return rc;
        }
        /// <summary>
        /// 记录Users变更历史
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="ht"></param>
        /// <param name="ChangeTag"></param>
        /// <param name="ChangeRemark"></param>
        /// <returns></returns>
        public ReturnCode HistoryInsert(long UserID, Hashtable ht, string ChangeTag, string ChangeRemark)
        {
            // Makes one history call per entry, each as a Modify, and returns the last ReturnCode;
            // returns null when ht is null or empty.
            ReturnCode rc = null;
            if (ht != null)
            {
                IDictionaryEnumerator myEnumerator = ht.GetEnumerator();
                while (myEnumerator.MoveNext())
                {
                    rc = HistoryInsert(UserID, myEnumerator.Key.ToString(), PublicFuction.CNullToStr(myEnumerator.Value), EUserHistoryChangeType.Modify, "", "");
                }
            }
            return rc;
        }
        /// <summary>
        /// 查询薪资部门
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public DataTable QuerySalaryDepartmentID(string UserID)
        {
            // Returns the salary department when the user holds a right on it, otherwise the
            // user's own department. @UserID is both the looked-up user and the rights holder.
            string sql = @"SELECT CASE WHEN D.ID IS NOT NULL THEN C.DepartmentID ELSE B.DepartmentID END DepartmentID,  
    CASE WHEN D.ID IS NOT NULL THEN C.DepartmentName ELSE B.DepartmentName END DepartmentName  
 FROM dbo.System_Users A   WITH(NOLOCK) 
 LEFT JOIN dbo.System_Department B  WITH(NOLOCK) ON A.DepartmentID=B.DepartmentID  
 LEFT JOIN dbo.System_Department C  WITH(NOLOCK) ON B.SalaryDepartmentID=C.DepartmentID  
 LEFT JOIN dbo.System_UserDepartmentRight D WITH(NOLOCK)  ON C.DepartmentID=D.DepartmentID AND D.UserID=@UserID 
 WHERE A.UserID=@UserID 
";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 20, UserID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt;
        }

        /// <summary>
        ///插入员工工作所属系统
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="BelongSystem"></param>
        /// <returns></returns>
        public ReturnCode UserBelongSystemInsert(long UserID, string BelongSystem)
        {
            // Synchronises the user's System_UserBelongSystem rows with the comma list. Missing
            // IDs are inserted with the session user as creator, and rows not in the list are
            // deleted. Example: list 'A,B' with stored B and C inserts A and deletes C.
            string sql = @"DECLARE @TableBelongSystem TABLE(  
        BelongSystemID VARCHAR(50) 
     ) 
 INSERT INTO @TableBelongSystem(BelongSystemID) 
 SELECT F1 FROM dbo.f_splitstr(@BelongSystem,',') 
 INSERT INTO System_UserBelongSystem(UserID,BelongSystemID,CreateUserID) 
 SELECT @UUserID,A.BelongSystemID,@UserID FROM @TableBelongSystem A 
 LEFT JOIN System_UserBelongSystem B ON A.BelongSystemID=B.BelongSystemID AND B.UserID=@UUserID 
 WHERE B.ID IS NULL 
 DELETE FROM System_UserBelongSystem 
 WHERE UserID=@UUserID AND BelongSystemID NOT IN(SELECT BelongSystemID FROM @TableBelongSystem) 
";
            ParameterList pl = new ParameterList();
            pl.addParameter("@BelongSystem", SqlDbType.VarChar, 0, BelongSystem);
            pl.addParameter("@UUserID", SqlDbType.VarChar, 20, UserID);
            pl.addParameter("@UserID", SqlDbType.VarChar, 20, SystemUsers.UserID.ToString());
            return DataSource.Execute(sql, pl);
        }

        /// <summary>
        /// 根据BelongSystem查询相关名称
        /// </summary>
        /// <param name="BelongSystem"></param>
        /// <returns></returns>
        public string QueryUserBelongSystem(string BelongSystem)
        {
            // Joins the parameter names of the listed values into one comma-separated string. FOR
            // XML PATH builds ',x,y' and STUFF removes the leading comma. Returns "" when nothing
            // matches.
            string sql = @"SELECT STUFF((SELECT ','+ltrim(A.ParamValueName)  
        FROM  dbo.System_ParamValue A 
        WHERE A.ParamTypeID='1040051175' AND A.ParamValue IN ( 
              SELECT F1 FROM dbo.f_splitstr(@BelongSystem,',')) FOR XML PATH('')), 1, 1, '') AS BelongSystemName 
";
            ParameterList pl = new ParameterList();
            pl.addParameter("@BelongSystem", SqlDbType.VarChar, 20, BelongSystem);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            string BelongSystemName = "";
            if (dt.Rows.Count > 0)
            {
                BelongSystemName = dt.Rows[0]["BelongSystemName"].ToString();
            }
            return BelongSystemName;
        }

        /// <summary>
        /// 职位序列的编制数- 用于人员管理界面
        /// </summary>
        /// <param name="Post"></param>
        /// <param name="DepartmentID"></param>
        /// <returns></returns>
        public string QueryPostControlNumber(string Post, string DepartmentID)
        {
            // Remaining places for a post in a department. The LEFT JOIN from
            // System_DepartmentPost counts only users with that post and department, IsDifficulty
            // 1–2 and FlowStatus not '61'. Returns the limit minus the count, or "0" when the
            // count exceeds the limit or no post row exists. Example: limit 5 with 3 counted gives
            // "2".
            string sql = @" SELECT COUNT(A.UserID) Cnt,ISNULL(B.PeopleNumber,0) FixedPersons 
            FROM System_DepartmentPost B
            LEFT JOIN  System_Users A WITH(NOLOCK) ON A.DepartmentID=B.DepartmentID AND A.Post=B.PostID 
                        And A.IsDifficulty IN(1,2) AND ISNULL(FlowStatus,'') <> '61'
            WHERE B.PostID=@Post And B.DepartmentID = @DepartmentID
            GROUP BY ISNULL(B.PeopleNumber,0) ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@Post", SqlDbType.VarChar, 50, Post);
            pl.addParameter("@DepartmentID", SqlDbType.VarChar, 100, DepartmentID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            string result = "0";
            if (dt.Rows.Count > 0)
            {
                if (PublicFuction.CNullToDec(dt.Rows[0]["FixedPersons"]) >= 0)  //在职位序列中存在
                {
                    if (PublicFuction.CNullToDec(dt.Rows[0]["Cnt"]) <= PublicFuction.CNullToDec(dt.Rows[0]["FixedPersons"]))
                    {
                        result = (PublicFuction.CNullToDec(dt.Rows[0]["FixedPersons"]) - PublicFuction.CNullToDec(dt.Rows[0]["Cnt"])).ToString();
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 根据
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public long GetDepartmentIDByUserID(long UserID)
        {
            // Returns 0 unless exactly one row matches.
            string sql = " SELECT DepartmentID FROM  system_users where UserID=@UserID";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 8, UserID);
            DataSource.Query(sql, pl, dt);
            if (dt != null && dt.Rows.Count == 1)
            {
                return PublicFuction.CNullToInt64(dt.Rows[0][0]);
            }
            else
            {
                return 0;
            }

        }


        /// <summary>
        /// 根据账号获取UserID
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public long GetUserIDByAccount(string account)
        {
            // Returns the first match's UserID, or 0 when none matches.
            string sql = " SELECT UserID FROM  system_users where Account=@Account";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@Account", SqlDbType.VarChar, 100, account);
            DataSource.Query(sql, pl, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt64(dt.Rows[0][0]);
            }
            else
            {
                return 0;
            }

        }

        /// <summary>
        /// 是否已做考勤
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public bool WorkCheck(string UserID)
        {
            // True when the user has any HR_WorkCheck row. UserID is pasted into the SQL unquoted,
            // so it must be numeric.
            string sql = string.Format("Select top 1 1 From HR_WorkCheck WITH(NOLOCK) Where UserId={0}", UserID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt.Rows.Count > 0;
        }
        /// <summary>
        /// 员工总览
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable QueryOverView(string Condition)
        {
            // One overview row per user, with many lookup names plus the supervisor and
            // career-guide names. System_PostBusiness can match several rows per post, which
            // repeats a user. Condition is appended when not "".
            string sql = @"SELECT A.*,D.DepartmentName,D.AncestorName,D.SalaryDepartmentName,e.ParamValueName AS PostName, 
 f.ParamValueName AS BusinessName,g.ParamValueName AS SalaryLevelName,SD.DepartmentName AS CompanyName, 
 h.ParamValueName AS GradeLevelName,I.ParamValueName AS ConstellationName, 
 J.ParamValueName AS GroupsTypeName,K.ParamValueName AS PostTypeName,L.ParamValueName AS IsDifficultyName, 
 UP.DirectSupervisor,U1.UserName AS DirectSupervisorName,U1.CertificateName AS DirCertificateName, 
 U2.UserName AS CareerGuideName,CASE WHEN ISNULL(A.IsContract,0)=1 THEN '是' ELSE '否' END AS IsContractName, 
 M.ParamValueName AS RuitingChannelName,N.ParamValueName AS SexName,N1.ParamValueName AS KindName 
 FROM System_Users A WITH(NOLOCK) 
 LEFT JOIN System_Department D  WITH(NOLOCK) ON A.DepartmentID = D.DepartmentID 
 LEFT JOIN System_ParamValue e  WITH(NOLOCK) on A.Post = e.ParamValue and e.ParamTypeId='30' 
 LEFT JOIN system_paramvalue f  WITH(NOLOCK) on a.Business = f.paramvalue and f.paramtypeid = '10400501' 
 LEFT JOIN system_paramvalue g  WITH(NOLOCK) on a.SalaryLevel = g.paramvalue and g.paramtypeid = '27'  
 LEFT JOIN system_paramvalue h  WITH(NOLOCK) on a.GradeLevel = h.paramvalue and h.paramtypeid = '1040051170' 
 LEFT JOIN system_paramvalue I  WITH(NOLOCK) on a.Constellation = I.paramvalue and I.paramtypeid = '10400512' 
 LEFT JOIN system_paramValue J WITH(NOLOCK) on A.GroupsType = J.paramValue and J.paramTypeId='1040051160' 
 LEFT JOIN system_paramvalue K WITH(NOLOCK) on a.postType = k.paramvalue and k.paramtypeid = '10400532' 
 LEFT JOIN System_paramValue L WITH(NOLOCK) On A.isDifficulty = L.ParamValue and L.paramTypeId = '31' 
 LEFT JOIN System_paramValue M WITH(NOLOCK) On A.RuitingChannel = M.ParamValue and M.paramTypeId = '1040051204' 
 LEFT JOIN System_paramValue N WITH(NOLOCK) On A.sex = N.ParamValue and N.paramTypeId = '6' 
 LEFT JOIN System_UserPermission UP WITH(NOLOCK) on a.UserID = UP.UserID 
 LEFT JOIN System_Users U1 WITH(NOLOCK) ON UP.DirectSupervisor=U1.UserID 
 LEFT JOIN System_Users U2 WITH(NOLOCK) ON A.CareerGuide=U2.UserID 
 LEFT JOIN System_Department SD WITH(NOLOCK) ON SD.DepartmentID = D.CompanyID 
 LEFT JOIN System_PostBusiness SP WITH(NOLOCK) ON A.Post=SP.PostID 
 LEFT JOIN system_paramvalue N1 WITH(NOLOCK) ON SP.TypeID = N1.paramvalue and N1.paramtypeid = '1040051165' 
 WHERE 1=1 
";
            if (Condition != "")
            {
                sql += Condition;
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 将人员某个依赖字段置为空
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="BusinessCode"></param>
        /// <returns></returns>
        public ReturnCode ClearDepUserUnitIds(string UserID, string BusinessCode)
        {
            // Delegates to HR_DepUserUnitIds_Clear with the session user as operator.
            ReturnCode rc = new ReturnCode();
            ParameterList pl = new ParameterList();
            pl.addParameter("@BusinessCode", SqlDbType.VarChar, 20, BusinessCode);
            pl.addParameter("@UserID", SqlDbType.VarChar, 20, UserID);
            pl.addParameter("@OpUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            rc = DataSource.RunProc("HR_DepUserUnitIds_Clear", pl);
            return rc;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="Accounts"></param>
        /// <returns></returns>
        public string GetUserIdsByAccount(string Accounts)
        {
            // Turns 'a,b' into IN ('a','b') after doubling quotes, and returns the found IDs as
            // '5,7' with no trailing comma, or "" when none are found.
            string sql = "", UserIds = "";
            DataTable dt = new DataTable();
            sql = "select UserID from system_Users with (nolock) where Account in ('" + PublicFuction.CNullToStr(Accounts).Replace("'", "''").Replace(",", "','") + "')";
            DataSource.Query(sql, null, dt);
            foreach (DataRow dr in dt.Rows)
            {
                UserIds = UserIds + PublicFuction.CNullToInt64(dr[0]) + ",";
            }
            return UserIds.TrimEnd(new char[] { ',' });
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="UserIds"></param>
        /// <returns></returns>
        public string GetAccountByUserIds(string UserIds)
        {
            // Returns the accounts for an ID list pasted into IN(...), comma-joined. Empty input
            // returns "" without querying.
            string sql = "", Accounts = "";
            DataTable dt = new DataTable();
            if (string.IsNullOrEmpty(UserIds)) return "";

            sql = "select Account from system_Users with (nolock) where UserId in (" + UserIds + ")";
            DataSource.Query(sql, null, dt);
            foreach (DataRow dr in dt.Rows)
            {
                Accounts = Accounts + PublicFuction.CNullToStr(dr[0]) + ",";
            }
            return Accounts.TrimEnd(new char[] { ',' });
        }
        /// <summary>
        /// 通过部门【查询部门】
        /// </summary>
        /// <param name="DepartmentID"></param>
        /// <returns></returns>
        public string GetCompany(string DepartmentID)
        {
            // Returns the name of the department referenced by this department's CompanyID, or ""
            // when the department itself is not found.
            string sql = " select s1.DepartmentID as CompanyID,s1.DepartmentName as CompanyName from system_Department sd with(nolock)" +
                           " left join system_Department s1 with(nolock) on sd.companyID=s1.DepartmentID " +
                           " where sd.DepartmentID=@DepartmentID";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@DepartmentID", SqlDbType.VarChar, 100, DepartmentID);
            DataSource.Query(sql, pl, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                return PublicFuction.CNullToStr(dt.Rows[0]["CompanyName"]);
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable QueryLegalUnit(string Condition)
        {
            // Valid legal units only (IsValid 1). Condition is appended when not "".
            string sql = " select A.ID as LegalUnitID,A.Name as LegalUnitName from BCRM_Legal_Unit A with(nolock) " +
                            " where IsValid =1 ";
            if (Condition != "")
            {
                sql += Condition;
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
    }
    #endregion
}

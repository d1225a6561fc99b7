/*
 * Reads and writes the System_Department table for a web application. Most methods build T-SQL
 * text or a ParameterList and run it through the DataSource inherited from BusinessBase, returning
 * a DataTable, an int code or a ReturnCode. Reads are usually narrowed to what the current user
 * may see: the user id comes from SystemUsers and department lists from the session or
 * SystemUserPermission. The permitted departments are then widened with all their ancestors,
 * through recursive CTEs or temp-table loops, so the resulting tree stays connected up to the
 * root. A static Hashtable shared by every instance caches each user's department tree as
 * JSON-like text per normalised action: GetJson fills it lazily, SetJson rebuilds one entry and
 * ClearCache drops all of one user's entries.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using BelleRia.Base;
using System.Web;

namespace BelleRia.Ado
{
    public class SystemDepartment : BusinessBase
    {
        /// <summary>
        /// Passing the table name to the base constructor binds the inherited TableName, Parameters
        /// and submit machinery to System_Department.
        /// </summary>
        public SystemDepartment()
            : base("System_Department")
        {
        }

        #region 缓存用于控制树形加载

        /// <summary>
        /// 获取缓存中最后一次是什么时候新建
        /// </summary>
        private static DateTime GetCreateTimeTime = DateTime.MinValue;
        /// <summary>
        /// Holds the last value read by GetCreateTime. GetCreateTimeTime records when that read
        /// happened, and the two together form a one-hour cache shared across the process.
        /// </summary>
        private static DateTime _LastCreateTime = DateTime.MinValue;
        /// <summary>
        /// Lets callers compare a cached tree against the newest department row without querying
        /// the database on every read.
        /// </summary>
        public static DateTime LastCreateTime
        {
            get
            {
                // Refreshes only when the last read is more than an hour old. Both fields start at
                // DateTime.MinValue, so the first access always queries. If the last read was at
                // 10:00, a call at 10:30 returns the cached value and a call at 11:01 queries
                // again.
                if (GetCreateTimeTime < DateTime.Now.AddHours(-1))
                {
                    _LastCreateTime = GetCreateTime;
                    GetCreateTimeTime = DateTime.Now;
                }

                return _LastCreateTime;
            }
        }
        /// <summary>
        /// Each access runs a query, so callers should go through LastCreateTime to get the hourly
        /// cache.
        /// </summary>
        private static DateTime GetCreateTime
        {
            get
            {
                // The row with the highest ID stands for the most recently created department.
                // NOLOCK lets the read proceed without waiting on locks held by writers.
                String Sql = "Select top 1 CreateTime From System_Department WITH(NOLOCK) Order By ID Desc ";
                DataTable dt = new DataTable();
                DataSource.Query(Sql, null, dt);
                // On an empty table this returns DateTime.MaxValue rather than MinValue, so any
                // comparison treats the data as newer than anything cached.
                if (dt.Rows.Count > 0)
                {
                    return PublicFuction.CNullToDate(dt.Rows[0][0]);
                }
                else
                    return DateTime.MaxValue;
            }
        }
        /// <summary>
        /// Maps keys of the form "D_{action}_{userId}", for example "D_Doc_15", to the tree text
        /// produced by FmortJson. It is static, so all requests in the process share it.
        /// </summary>
        public static Hashtable htDep = new Hashtable();
        public static Hashtable htDepTime = new Hashtable();
        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles every single quote so the value stays inside a quoted T-SQL literal. A null
            // input returns null, which string concatenation later turns into empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        #region 迁移自NewWygl项目的方法

        #region 系统机构的基本数据操作

        /// <summary>
        /// 基于指向区域根节点的公司id值，得到下部门的name值
        /// </summary>
        /// <param name="AncestorName">条件</param>
        /// <returns></returns>
        public static string GetUnitNameFromAncestorName(string AncestorName)
        {
            // Null or empty input returns "" without looking for separators.
            string unitName = "";
            if (!string.IsNullOrEmpty(AncestorName))
            {
                string Split = "";
                // ">" takes precedence over "--": when both occur, only ">" is used as the
                // separator.
                if (AncestorName.IndexOf(">") > -1)
                {
                    Split = ">";
                }
                else if (AncestorName.IndexOf("--") > -1)
                {
                    Split = "--";
                }
                if (!string.IsNullOrEmpty(Split))
                {
                    // Keeps only the text before the first separator, then drops one trailing "-".
                    // For example, "A->B>C" cuts at index 2 to give "A-" and then "A", while
                    // "A--B" cuts at index 1 to give "A". Text with neither separator is returned
                    // whole.
                    unitName = AncestorName.Substring(0, AncestorName.IndexOf(Split));
                    if (unitName.EndsWith("-"))
                    {
                        unitName = unitName.Remove(unitName.Length - 1);
                    }
                }
                else
                {
                    unitName = AncestorName;
                }
            }
            return unitName;
        }
        #endregion

        #region 用户部门权限操作

        /// <summary>
        /// 查询所有所有的记录(科室权限表)
        /// </summary>
        /// <returns>数据表</returns>
        public override int findAll()
        {
            // Returns the int from the base submit call run in Query mode. The rows are not
            // returned by this method.
            string Sql = " SELECT * FROM " + TableName + " ORDER BY OrderStr";
            return submit(Sql, OperatorType.Query);
        }

        /// <summary>
        /// 查询科室权限表
        /// </summary>
        /// <returns>数据表</returns>
        public DataTable findAllPower()
        {
            // The session value is a comma-separated list of department IDs. When it is empty, no
            // ID filter is applied and every active department seeds the search.
            string ManageDepartmentsID = PublicFuction.CNullToStr(HttpContext.Current.Session["ManageDepartmentsID"]);
            string WhereDepartmentsIn = string.Empty;
            if (!string.IsNullOrEmpty(ManageDepartmentsID))
            {
                // f_splitstr turns the comma list into rows, and its F1 column is matched against
                // DepartmentID.
                WhereDepartmentsIn = "And DepartmentID IN(SELECT F1 FROM dbo.f_splitstr('" + EscapeSql(ManageDepartmentsID) + "',',')) \n";
            }

            // Seeds a temp table with active departments, then walks Layer from the highest value
            // down to 1, each pass adding the fathers of rows at that layer. Because a father is
            // inserted before its own layer is processed, chains close up: for a department at
            // layer 3, the pass for 3 adds its father, the pass for 2 adds the grandfather, and
            // the pass for 1 adds any non-empty father above that. Duplicates are removed with
            // GROUP BY, and the full rows are returned by OrderStr. Ancestors are not checked for
            // Status.
            string Sql = "Create Table #PowerDepartmentTemp( \n DepartmentID varchar(100) \n ) \n Insert into #PowerDepartmentTemp select DepartmentID from System_Department Where 1=1 and Status = 1 \n" +
                         WhereDepartmentsIn + " \n Declare @MaxLayer int \n Select @MaxLayer=Max(Layer) From #PowerDepartmentTemp A Left Join System_Department B  WITH(NOLOCK)  On A.DepartmentID=B.DepartmentID \n While (@MaxLayer>0) \n" +
                         "\tBegin \n\tInsert Into #PowerDepartmentTemp Select FatherDepartmentID From #PowerDepartmentTemp A  \n\t\tLeft Join System_Department B  WITH(NOLOCK) On A.DepartmentID=B.DepartmentID \n\t\t" +
                         "Where Layer=@MaxLayer And FatherDepartmentID is Not Null And LTRIM(FatherDepartmentID)<>'' \n\tset @MaxLayer=@MaxLayer-1 \n End \n create table #PowerDepartment( \n DepartmentID varchar(100) \n " +
                         ") \n Insert Into #PowerDepartment Select DepartmentID from #PowerDepartmentTemp Group By DepartmentID \n Select B.* from #PowerDepartment A Left Join " +
                         " System_Department B On A.DepartmentID=B.DepartmentID Where 1=1  Order By B.OrderStr \n " +
                         "Drop Table #PowerDepartmentTemp \n Drop Table #PowerDepartment \n";

            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 根据值模糊查询
        /// </summary>
        /// <param name="Value">传入值</param>
        /// <returns></returns>
        public DataTable queryDepartmentLike(string Value)
        {
            // The inner join keeps only departments for which the user bound to @UserID has a
            // rights row.
            string Sql = @"Select A.* from System_Department A WITH(NOLOCK) 
            Inner Join System_UserDepartmentRight DR  WITH(NOLOCK) ON DR.UserID=@UserID And DR.DepartmentID=A.DepartmentID 
            Where 1=1 ";

            if (Value != null && Value != "")
            {
                // An ID must start with the value, while a name only has to contain it. A null or
                // empty value adds no filter and returns every permitted department.
                Sql += "\n And (A.DepartmentID Like '" + EscapeSql(Value) + "%' OR A.DepartmentName Like '%" + EscapeSql(Value) + "%') \n";
            }

            Sql += " Order By A.OrderStr ";

            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataSource.Query(Sql, pl, dt);
            return dt;
        }

        /// <summary>
        /// 模糊撞查询
        /// </summary>
        /// <param name="Value">修饰符</param>
        /// <param name="Condition">附加条件</param>
        /// <returns></returns>
        public DataTable queryDepartmentLike(string Value, string Condition)
        {
            string Sql = @"select * from System_Department A WITH(NOLOCK) 
                 Inner Join System_UserDepartmentRight DR WITH(NOLOCK)  ON DR.UserID=@UserID And DR.DepartmentID=A.DepartmentID 
    Where 1=1 ";
            if (Value != null && Value != "")
            {
                // This overload also matches the value anywhere in AncestorName and as a prefix of
                // DeptAbbreviation.
                Sql += "\n And (A.DepartmentID Like '" + EscapeSql(Value) + "%' Or A.DepartmentName Like '%" + EscapeSql(Value) + "%' Or A.AncestorName Like '%" + EscapeSql(Value) + "%' OR DeptAbbreviation Like '" + EscapeSql(Value) + "%' ) \n";
            }

            // Condition is appended as raw SQL after the WHERE clause, so it must begin with a
            // connector such as "And".
            if (Condition != null)
            {
                Sql = Sql + Condition;
            }
            Sql += " Order By A.OrderStr ";
            DataTable dt = new DataTable();

            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataSource.Query(Sql, pl, dt);
            return dt;
        }

        /// <summary>
        /// 部门查询
        /// </summary>
        /// <param name="Value">查询值</param>
        /// <param name="Condition">查询条件</param>
        /// <param name="Power">操作权限枚举</param>
        /// <returns></returns>
        public DataTable queryDepartmentLike(string Value, string Condition, string Power)
        {
            // This path returns at most 20 active departments.
            string Sql = "select top 20 * from System_Department A  WITH(NOLOCK) \n";
            //增加状态查询
            Sql += " where  1=1 And A.Status=1 \n";
            // The rights filter applies only when Power is not "Alls" and the session holds a
            // non-empty manage list. A user with no such list sees all active departments. The
            // user id is written into the text as a number.
            if (Power != "Alls")
            {
                Sql += (HttpContext.Current.Session["ManageDepartmentsID"] != null && !HttpContext.Current.Session["ManageDepartmentsID"].ToString().Equals(string.Empty)) ? " And Exists(Select 1 From System_UserDepartmentRight DR  WITH(NOLOCK) Where DR.UserID=" + SystemUsers.UserID + " And DR.DepartmentID=A.DepartmentID ) " : string.Empty;

            }

            if (Value != null && Value != "")
            {
                Sql += "\n And (A.DepartmentID Like '" + EscapeSql(Value) + "%' Or A.DepartmentName Like '%" + EscapeSql(Value) + "%' Or A.AncestorName Like '%" + EscapeSql(Value) + "%' OR DeptAbbreviation Like '" + EscapeSql(Value) + "%' ) \n";
            }

            if (Condition != null)
            {
                Sql = Sql + Condition;
            }
            Sql += " Order By A.OrderStr ";
            // A case-insensitive "manage" replaces everything built above, including Condition,
            // the Status filter and the 20-row limit. It returns TypeID 2 or 3 departments matched
            // only by Value.
            if (Power.ToLower().Equals("manage"))
            {
                Sql = " select * from System_Department  WITH(NOLOCK) \n";
                Sql += " where TypeID in(2,3) \n";
                if (Value != null && Value != "")
                {
                    Sql += " And (DepartmentID Like '" + EscapeSql(Value) + "%' Or DepartmentName Like '%" + EscapeSql(Value) + "%' Or AncestorName Like '%" + EscapeSql(Value) + "%' OR DeptAbbreviation Like '" + EscapeSql(Value) + "%' ) \n";
                }
                Sql += " Order By OrderStr ";
            }
            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }

        #region 科室权限操作


        /// <summary>
        /// 科室权限查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable Query(string Condition)
        {
            // Delegates with an empty CTE prefix, so only Condition narrows the result.
            return Query(Condition, string.Empty);
        }

        /// <summary>
        /// 科室权限查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <param name="WITH">CTE语句,供返回权限使用</param>
        /// <returns></returns>
        public DataTable Query(string Condition, string WITH)
        {
            // WITH is placed ahead of the SELECT so that Condition can refer to a CTE it declares.
            // @UserID is always bound, so either piece may use it. The left joins add the area
            // name and the name of the department referenced by BelongToDepId, and leave nulls
            // when there is no match.
            string Sql = string.Format(@"{0}
                    Select A.*,B.AreaName,D.DepartmentName as BelongToDepName
                    From System_Department A WITH(NOLOCK) 
                    LEFT JOIN dbo.System_Area B  WITH(NOLOCK) ON A.BelongsCityID = B.AreaCode
                    LEFT JOIN dbo.System_Department D WITH(NOLOCK) ON A.BelongToDepId = D.DepartmentID
                    Where 1=1 {1} 
                    Order By A.OrderStr ", WITH, Condition);
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataSource.Query(Sql, pl, dt);
            return dt;
        }

        /// <summary>
        ///  科室权限查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable QueryManage(string Condition)
        {
            // Returns active departments for which the current user has a rights row. The user id
            // is written into the text, and Condition is appended as raw SQL.
            string Sql = @"select A.* from System_Department A  WITH(NOLOCK) 
 Where A.Status=1 And Exists(Select 1 From System_UserDepartmentRight DR  WITH(NOLOCK) Where DR.UserID=" + SystemUsers.UserID + " And DR.DepartmentID=A.DepartmentID ) ";

            if (Condition != null)
            {
                Sql = Sql + Condition;
            }
            Sql += " Order By A.OrderStr ";
            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }


        /// <summary>
        /// 查询部门用户是否拥有所有权限
        /// </summary>
        /// <param name="DepartmentID"></param>
        /// <returns></returns>
        public DataTable QueryUserPower(long DepartmentID)
        {
            // PowerAll is 0 when the user's ManageDepartmentsID has any length, and 1 otherwise.
            // Len of a null value does not satisfy "> 0", so a null list also yields 1. Only users
            // with rows in all three joined tables appear.
            string Sql = @"Select 
U.UserID,
U.UserName,
D.AncestorName,
D.DepartmentID, 
 Case When Len(P.ManageDepartmentsID)>0 Then 0 Else 1 End As PowerAll From System_Users U  WITH(NOLOCK) 
Inner Join System_Department D WITH(NOLOCK)  ON U.DepartmentID=D.DepartmentID 
Inner Join System_UserDepartmentRight DR WITH(NOLOCK)  On U.UserID=DR.UserID
Inner Join System_UserPermission P WITH(NOLOCK)  On U.UserID=P.UserID  
Where DR.DepartmentID=@DepartmentID 
Order By D.OrderStr,U.OrderID
";
            DataTable dt = new DataTable();
            // An id of zero or less returns an empty table without columns and does not query the
            // database.
            if (DepartmentID > 0)
            {
                var pl = new ParameterList();
                pl.addParameter("@DepartmentID", System.Data.SqlDbType.BigInt, 0, DepartmentID);
                DataSource.Query(Sql, pl, dt);
            }
            return dt;
        }

        public DataTable QueryByUserAccount(string account)
        {
            // Returns the department row of the user whose Account matches. An unknown account
            // returns an empty table.
            string sql = @"Select A.* from System_Users U WITH(NOLOCK) 
            Inner Join System_Department A  WITH(NOLOCK) On U.DepartmentID=A.DepartmentID
            where Account=@Account";

            DataTable dt = new DataTable();

            ParameterList pl = new ParameterList();
            pl.addParameter("@Account", System.Data.SqlDbType.VarChar, 100, account);
            DataSource.Query(sql, pl, dt);
            return dt;
        }
        #endregion 科室权限操作

        #endregion 用户部门权限操作

        #region 联动联系人

        /// <summary>
        /// 用户树识别业务实体
        /// </summary>
        /// <param name="WITH"></param>
        /// <returns></returns>
        private DataTable QuerySmart(string WITH)
        {
            // With a CTE, the FROM becomes "DEP T Left Join System_Department A", so only
            // departments listed in the CTE come back. Distinct is needed because shared ancestors
            // appear once per descendant that reached them. Without a CTE, all departments come
            // back except those flagged deleted, and a null IsDelete counts as not deleted.
            string Sql = string.Format(@"{0}
Select Distinct
A.DepartmentID,A.DepartmentName,A.Layer,A.FatherDepartmentID,A.Status
From {1} System_Department A WITH(NOLOCK) {2}
Where IsNull(A.IsDelete,0)=0 ", WITH, !string.IsNullOrEmpty(WITH) ? " DEP T Left Join " : string.Empty, !string.IsNullOrEmpty(WITH) ? " ON T.DepartmentID=A.DepartmentID " : string.Empty);
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataTable dt = new DataTable();
            DataSource.Query(Sql, pl, dt);

            return dt;
        }

        /// <summary>
        /// 科室树--生成json;
        /// 共展示所有科室
        /// </summary>
        /// <param name="Action"></param>
        /// <returns></returns>
        private DataTable GetAllDep(string Action)
        {
            // An empty WITH means no restriction, so QuerySmart returns every non-deleted
            // department.
            string WITH = string.Empty;

            DataTable dt = new DataTable();
            switch (Action)
            {
                case "Doc":
                    // Quotes are stripped because the list is inserted directly into an IN(...)
                    // clause below and must be plain comma-separated values.
                    string DocDepartments = new SystemUserPermission().getDocDepartmentsID(SystemUsers.UserID.ToString()).Trim().Replace("'", "");
                    // Collapses runs of commas, turning "1,,,2" into "1,2". A list that reduces to
                    // a single "," is treated as empty, and the "Doc" action then shows the whole
                    // tree.
                    Regex reg = new Regex(",+"); //去掉单据类型中多余的逗号
                    DocDepartments = reg.Replace(DocDepartments, ",");
                    if (DocDepartments == ",")
                    {
                        DocDepartments = "";
                    }
                    if (DocDepartments.Trim().Length > 0)
                    {
                        // The anchor takes the listed departments, and the recursive part
                        // repeatedly joins each row's father. DEP therefore holds those
                        // departments plus every ancestor up to a row whose father does not exist.
                        WITH = string.Format(@";With DEP As (
                                Select T.DepartmentID,T.FatherDepartmentID
                                From System_Department T WITH(NOLOCK)                               
                                where IsNull(T.IsDelete,0)=0 And T.DepartmentID IN({0})
                                Union All
                                Select T.DepartmentID,T.FatherDepartmentID From Dep A 
                                inner Join System_Department T WITH(NOLOCK) On A.FatherDepartmentID=T.DepartmentID
                            )", DocDepartments);
                    }
                    break;
                case "Company":
                    // This works like the "Doc" CTE, but the anchor is the user's rights rows
                    // limited to OrganizationKind 1 or 2.
                    WITH = string.Format(@";With DEP As (
                                Select T.DepartmentID,T.FatherDepartmentID
                                From System_UserDepartmentRight TT WITH(NOLOCK) 
                                Left Join System_Department T WITH(NOLOCK) ON TT.DepartmentID=T.DepartmentID                          
                                where TT.UserID=@UserID  And IsNull(T.IsDelete,0)=0 And T.OrganizationKind IN(1,2)
                                Union All
                                Select T.DepartmentID,T.FatherDepartmentID From Dep A 
                                inner Join System_Department T WITH(NOLOCK) On A.FatherDepartmentID=T.DepartmentID
                            )");
                    break;
                case "Alls":
                case "All":
                    break;
                default:
                    // Any other action restricts the tree to the user's rights plus ancestors, but
                    // only when SystemUsers.ManageDepartmentsID is non-empty. Otherwise the full
                    // tree is shown.
                    if (!string.IsNullOrEmpty(SystemUsers.ManageDepartmentsID))
                        WITH = string.Format(@";With DEP As (
                                Select T.DepartmentID,T.FatherDepartmentID
                                From System_UserDepartmentRight TT WITH(NOLOCK) 
                                Left Join System_Department T WITH(NOLOCK) ON TT.DepartmentID=T.DepartmentID                          
                                where TT.UserID=@UserID And IsNull(T.IsDelete,0)=0
                                Union All
                                Select T.DepartmentID,T.FatherDepartmentID From Dep A 
                                inner Join System_Department T WITH(NOLOCK) On A.FatherDepartmentID=T.DepartmentID
                            )");
                    break;
            }

            return QuerySmart(WITH);
        }

        /// <summary>
        /// 获取  科室权限代码
        /// </summary>
        /// <param name="Action"></param>
        /// <returns></returns>
        private string FmtAction(string Action)
        {
            // Normalises any unrecognised action, including null, to "". Cache keys therefore take
            // only the five forms that ClearCache removes.
            switch (Action)
            {
                case "Doc":
                case "All":
                case "Alls":
                case "Company":
                    break;
                default:
                    Action = string.Empty;
                    break;
            }
            return Action;
        }

        public void ClearCache(long UserID)
        {
            // The empty string covers the default action that FmtAction produces for every other
            // input.
            String[] Actions = new String[] { "Doc", "All", "Alls", "Company", "" };
            for (int i = 0, l = Actions.Length; i < l; i++)
            {
                // The key format must stay identical to the one in GetJson and SetJson, or entries
                // would not be found and removed.
                String Key = string.Format("D_{0}_{1}", Actions[i], UserID);
                if (htDep.ContainsKey(Key))
                {
                    htDep.Remove(Key);
                }
            }
        }
        public string GetJson(string Action)
        {
            // A cached entry is returned as is until ClearCache or SetJson replaces it, even if
            // departments change in the database.
            Action = FmtAction(Action);
            string Key = string.Format("D_{0}_{1}", Action, SystemUsers.UserID);
            if (htDep.ContainsKey(Key))
            {
                return htDep[Key].ToString();
            }
            // The root level is built by passing "", which selects rows whose FatherDepartmentID
            // is the empty string.
            string Json = FmortJson(GetAllDep(Action), string.Empty);
            htDep.Add(Key, Json);
            return Json;
        }
        /// <summary>
        /// 获取科室权限树--生成json形式;
        /// </summary>
        public void SetJson(string Action)
        {
            Action = FmtAction(Action);
            string Key = string.Format("D_{0}_{1}", Action, SystemUsers.UserID);
            // Always rebuilds from the database and overwrites any cached entry for the same user
            // and action.
            string Json = FmortJson(GetAllDep(Action), string.Empty);
            if (htDep.ContainsKey(Key))
            {
                htDep[Key] = Json;
            }
            else
            {
                htDep.Add(Key, Json);
            }
        }

        /// <summary>
        /// 格式化Json
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="FatherDepartmentID"></param>
        /// <returns></returns>
        public string FmortJson(DataTable dt, string FatherDepartmentID)
        {
            // Recurses once per level. Each call selects the rows whose father equals the given
            // id, and every row's Child is the array built from its own id. For rows {ID 1, father
            // ""} and {ID 2, father "1"}, a call with "" yields
            // [{ID:"1",...,FatherID:"",...,Child:[{ID:"2",...,FatherID:"1",...,Child:[]}]}]. Keys
            // are unquoted and Status is written as a bare number.
            DataRow[] dr = dt.Select("FatherDepartmentID='" + FatherDepartmentID + "'");
            StringBuilder Json = new StringBuilder();
            Json.Append("[");
            for (int i = 0, l = dr.Length; i < l; i++)
            {
                Json.Append("{");
                Json.Append("ID:\"" + dr[i]["DepartmentID"].ToString() + "\",");
                Json.Append("Name:\"" + dr[i]["DepartmentName"].ToString() + "\",");
                Json.Append("FatherID:\"" + FatherDepartmentID + "\",");
                Json.Append("Layer:\"" + dr[i]["Layer"].ToString() + "\",");
                // Every node starts unchecked, whatever the user's rights.
                Json.Append("Checked:0,");
                Json.Append("Status:" + dr[i]["Status"].ToString() + ",");
                Json.Append("Child:" + FmortJson(dt, dr[i]["DepartmentID"].ToString()));
                Json.Append("}");
                // Commas are placed only between objects, so a level with no rows is written as
                // "[]".
                if (i < l - 1)
                {
                    Json.Append(",");
                }

            }
            Json.Append("]");
            return Json.ToString();
        }

        #endregion

        #region 应smartUI调整


        /// <summary>
        /// 科室权限查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable TeeeQuery(string Condition)
        {
            // Delegates with no CTE, so the only filters are Condition and the deleted flag.
            return TeeeQuery(Condition, string.Empty);
        }

        /// <summary>
        /// 科室权限查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <param name="WITH">CTE语句,供返回权限使用</param>
        /// <returns></returns>
        public DataTable TeeeQuery(string Condition, string WITH)
        {
            // @SearchUserID is declared first and set from the current user id, so a CTE or
            // condition can use it as well as the bound @UserID. HasChild is 1 when any department
            // names this row as its father. The test IsDelete <> 1 does not pass rows whose
            // IsDelete is null, unlike the IsNull form used in TeeeQueryNew.
            string Sql = string.Format(@"Declare @SearchUserID bigint;
Set @SearchUserID={2};
{0}
Select 
A.DepartmentID,A.DepartmentName,A.Layer,A.FatherDepartmentID,A.AncestorName,A.Status,
Case When Exists(Select Top 1 1 From System_Department B WITH(NOLOCK) Where B.FatherDepartmentID=A.DepartmentID) Then 1 Else 0 End As HasChild 
From System_Department  A WITH(NOLOCK)
Where 1=1 and A.IsDelete <> 1
{1}
Order By A.OrderStr,A.DepartmentID
"
                , WITH, Condition, SystemUsers.UserID);
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataTable dt = new DataTable();
            DataSource.Query(Sql, pl, dt);
            return dt;
        }

        /// <summary>
        ///    科室权限查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <param name="WITH">CTE语句,供返回权限使用</param>
        /// <returns></returns>
        public DataTable TeeeQueryNew(string Condition, string WITH)
        {
            // Switches the FROM to a join on a CTE named Dep when WITH is longer than 10
            // characters and, once upper-cased, contains " DEP " or "WITH DEP" at any index above
            // 0. For example, ";With Dep As (" becomes ";WITH DEP AS (", finds "WITH DEP" at index
            // 1, and so joins the CTE. Otherwise the whole table is the source.
            string From = (WITH.Length > 10 && (WITH.ToUpper().IndexOf(" DEP ") > 0 || WITH.ToUpper().IndexOf("WITH DEP") > 0)) ? "From Dep T Left Join System_Department A WITH(NOLOCK) On T.DepartmentID=A.DepartmentID " : "From System_Department  A WITH(NOLOCK) ";
            // Distinct removes the duplicates that the CTE join can produce. Compared with
            // TeeeQuery, this also returns AncestorID and OrderStr.
            string Sql = string.Format(@"Declare @SearchUserID bigint;
Set @SearchUserID={2};
{0}
Select Distinct
A.DepartmentID,A.DepartmentName,A.Layer,A.FatherDepartmentID,A.AncestorName,A.AncestorID,A.Status,A.OrderStr,
Case When Exists(Select Top 1 1 From System_Department B WITH(NOLOCK) Where B.FatherDepartmentID=A.DepartmentID) Then 1 Else 0 End As HasChild 
{3}
Where IsNull(A.IsDelete,0)=0
{1}
Order By A.OrderStr,A.DepartmentID
"
                , WITH, Condition, SystemUsers.UserID, From);
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataTable dt = new DataTable();
            DataSource.Query(Sql, pl, dt);
            return dt;
        }

        public DataTable TeeeQueryManage(string ParentID)
        {
            ParameterList pl = new ParameterList();
            // ParentID is converted to Int64 before binding, because the procedure expects a
            // numeric parent id.
            pl.addParameter("@UserID", SqlDbType.BigInt, 8, SystemUsers.UserID);
            pl.addParameter("@ParentID", SqlDbType.BigInt, 8, PublicFuction.CNullToInt64(ParentID));
            DataTable dt = new DataTable();
            // The ReturnCode of the procedure is discarded, and only the filled table is returned.
            ReturnCode rc = DataSource.RunProc("System_ManageDepartment_Get", pl, dt);
            return dt;
        }


        /// <summary>
        /// (old)通过父节点ParentId查询科室树,action:标识; NCCode:标识用NCCode的结构不;
        /// </summary>
        public DataTable QueryByParentId(string parentId, string action, string NCCode)
        {
            string condition = "";
            string WITH = string.Empty;

            // Without a parent id, the query returns root departments: those whose father is null,
            // empty or "0".
            if (string.IsNullOrEmpty(parentId))
            {
                condition += " And IsNull(A.FatherDepartmentID,'') in ('','0') ";
            }
            else
            {
                condition = condition + " And A.FatherDepartmentID='" + EscapeSql(parentId) + "'";
            }

            String actstr = "";
            if (action == null)
                action = "";
            //若是菜单的查询部门，则获取部门权限控制方案
            if (action.Equals("Con"))
            {
                // The "Con" action is resolved through a stored system parameter, with "1" passed
                // as the second argument. "1" maps to "Doc", "2" to the default rights branch, and
                // any other value to "All".
                actstr = new SystemParamValue().getParamValue("10109015", "1");
                switch (actstr)
                {
                    case "1":
                        action = "Doc";
                        break;
                    case "2":
                        action = "";
                        break;
                    default:
                        action = "All";
                        break;
                }
            }
            DataTable deptId = new DataTable();
            switch (action)
            {
                // "Doc" shows only active departments. When the user has document departments, the
                // result is limited to those and their ancestors through the Dep CTE. With none,
                // every active child of the parent is returned.
                case "Doc":
                    condition += " And A.Status =1\n";
                    string DocDepartments = new SystemUserPermission().getDocDepartmentsID(SystemUsers.UserID.ToString()).Trim().Replace("'", "");
                    if (!string.IsNullOrEmpty(DocDepartments))
                    {
                        WITH = string.Format(@";With Dep
As
(
Select T.DepartmentID,T.FatherDepartmentID From System_Department T  WITH(NOLOCK) 
Where Exists(Select 1 From dbo.f_splitstr('{0}',',') TT Where TT.F1=T.DepartmentID )
 Union All
 Select T.DepartmentID,T.FatherDepartmentID From Dep A 
  inner Join System_Department T  WITH(NOLOCK)  On A.FatherDepartmentID=T.DepartmentID
)
", DocDepartments);
                        condition += " And Exists(Select 1 From Dep T Where T.DepartmentID=A.DepartmentID) ";
                    }
                    deptId = new SystemDepartment().TeeeQuery(condition, WITH);

                    break;
                // "All" has no Status filter and no CTE, so inactive departments are included.
                case "All":
                    deptId = new SystemDepartment().TeeeQuery(condition);
                    break;
                default:
                    condition += " And A.Status =1\n";
                    // In the default branch, NCCode "0" limits the result to the user's rights
                    // plus ancestors. Any other value instead keeps only departments with a
                    // non-empty NCCode and no rights check.
                    if (NCCode.Equals("0"))
                    {
                        WITH = @";With Dep
As
(
 Select T.DepartmentID,T.FatherDepartmentID
 From System_Department T  WITH(NOLOCK) 
Inner Join  System_UserDepartmentRight TT  WITH(NOLOCK) 
 ON TT.UserID=@UserID And TT.DepartmentID=T.DepartmentID
 Union All
 Select T.DepartmentID,T.FatherDepartmentID From Dep A 
  inner Join System_Department T  WITH(NOLOCK)  On A.FatherDepartmentID=T.DepartmentID
)
";
                        condition += " And Exists(Select 1 From Dep T Where T.DepartmentID=A.DepartmentID) ";
                    }
                    else
                    {
                        condition += " And A.NCCode is not null and A.NCCode != '' ";
                    }
                    deptId = new SystemDepartment().TeeeQuery(condition, WITH);
                    break;
            }
            return deptId;
        }

        /// <summary>
        /// 根据父节点ID，查询所有子节点记录
        /// </summary>
        /// <param name="parentID"></param>
        /// <returns></returns>
        public DataTable QueryAllChildDepartmentByParentID(string parentID)
        {
            // Returns only direct children, not the whole subtree. Kind and level names are looked
            // up in System_ParamValue under fixed ParamTypeID codes. The kind is joined on
            // ParamValueID, and the level is joined on ParamValue.
            string sql = @"select d.ID,d.DepartmentID,d.FatherDepartmentID,d.DepartmentName,d.UserID,d.Layer,d.FixedPersons,d.TypeID,d.AncestorID,d.AncestorName,d.Status,d.KindID,d.LevelID,
                 d.IsManage, pvKindID.ParamValueName as KindName,pvLevelID.ParamValueName as LevelName 
                 from System_Department d  WITH(NOLOCK) 
                 left join System_ParamValue pvKindID  WITH(NOLOCK) on d.KindID = pvKindID.ParamValueID and pvKindID.ParamTypeID='90104001'
                 left join System_ParamValue pvLevelID  WITH(NOLOCK) on d.LevelID = pvLevelID.ParamValue and pvLevelID.ParamTypeID='90104002'
                 where FatherDepartmentID=@parentID";

            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@parentID", System.Data.SqlDbType.VarChar, 50, parentID);
            DataSource.Query(sql, pl, dt);

            // TypeName is computed in memory rather than in SQL. A null TypeID leaves it DBNull,
            // and an unmapped value gets "".
            dt.Columns.Add(new DataColumn("TypeName", typeof(string)));
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["TypeID"] != DBNull.Value)
                {
                    dt.Rows[i]["TypeName"] = GetTypeName(PublicFuction.CNullToInt(dt.Rows[i]["TypeID"]));
                }
            }
            return dt;
        }

        /// <summary>
        /// 获得科室名称(用,隔开)
        /// </summary>
        public static string GetDepartmentName(DataTable dt)
        {
            // Joins names with commas in row order, without spaces. An empty table gives "".
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                sb.Append((i == 0 ? string.Empty : ",") + dt.Rows[i]["DepartmentName"].ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// 根组织机构的类型ID查询出组织机构的类型，类型编号从0到6
        /// </summary>
        public static string GetTypeName(int typeID)
        {
            // Covers TypeID 0 to 6. Any other value, including negatives, returns an empty string.
            string typeName = "";
            switch (typeID)
            {
                case 0:
                    typeName = "正常部门";
                    break;
                case 1:
                    typeName = "分公司";
                    break;
                case 2:
                    typeName = "管理处";
                    break;
                case 3:
                    typeName = "客户服务中心";
                    break;
                case 4:
                    typeName = "项目公司";
                    break;
                case 5:
                    typeName = "外包单位";
                    break;
                case 6:
                    typeName = "子公司";
                    break;
                default:
                    break;
            }
            return typeName;
        }

        /// <summary>
        /// 科室权限
        /// </summary>
        public DataTable findDocPower()
        {
            // Without a session UserID, "0" is used to look up the document departments.
            string UserID = HttpContext.Current.Session["UserID"] != null ? HttpContext.Current.Session["UserID"].ToString() : "0";
            string DepartmentsId = new SystemUserPermission().getDocDepartmentsID(UserID).Trim();
            // Follows the same ancestor expansion as findAllPower, but is seeded from the user's
            // document departments formatted by FormatIN. An empty list seeds from every active
            // department.
            string Sql = "Create Table #PowerDepartmentTemp( \n DepartmentID varchar(100) \n ) \n Insert into #PowerDepartmentTemp select DepartmentID from System_Department WITH(NOLOCK)  Where 1=1 and Status = 1  \n"
                + (DepartmentsId.Equals(string.Empty) ? string.Empty : " And  DepartmentID IN(" + PublicFuction.FormatIN(DepartmentsId) + ")") + " \n Declare @MaxLayer int \n Select @MaxLayer=Max(Layer) From #PowerDepartmentTemp A Left Join System_Department B  WITH(NOLOCK) On A.DepartmentID=B.DepartmentID \n While (@MaxLayer>0) \n" +
                "\tBegin \n\tInsert Into #PowerDepartmentTemp Select FatherDepartmentID From #PowerDepartmentTemp A  \n\t\tLeft Join System_Department B  WITH(NOLOCK) On A.DepartmentID=B.DepartmentID \n\t\t" +
                "Where Layer=@MaxLayer And FatherDepartmentID is Not Null And LTRIM(FatherDepartmentID)<>'' \n\tset @MaxLayer=@MaxLayer-1 \n End \n create table #PowerDepartment( \n DepartmentID varchar(100) \n " +
                ") \n Insert Into #PowerDepartment Select DepartmentID from #PowerDepartmentTemp Group By DepartmentID \n Select B.* from #PowerDepartment A Left Join " +
                " System_Department B  WITH(NOLOCK) On A.DepartmentID=B.DepartmentID Where 1=1 Order By B.OrderStr \n " +
                "Drop Table #PowerDepartmentTemp \n Drop Table #PowerDepartment \n";
            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }

        public DataTable queryOrganization()
        {
            // Only TypeID 2 and 3 rows are returned, with just ID and DepartmentName.
            string sql = "select ID,DepartmentName from System_Department  WITH(NOLOCK) where TypeID IN(2,3) ";
            // 超级管理者不受权限管理
            if (HttpContext.Current.Session["UserID"] != null && !HttpContext.Current.Session["UserID"].ToString().Equals("1"))
            {
                if (HttpContext.Current.Session["ManageDepartmentsID"] != null && HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0)
                {
                    // The session list is inserted directly into IN(...), so it must already be a
                    // valid comma-separated list.
                    sql += @" And DepartmentID in (" + HttpContext.Current.Session["ManageDepartmentsID"] + ")";
                }
            }

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 效能的权限代码，该代码无权限逻辑
        /// </summary>
        /// <returns>数据表</returns>
        public DataTable findAllNoPower()
        {
            // Returns every department regardless of Status, ordered by OrderStr.
            string Sql = " Select * from System_Department  WITH(NOLOCK)  ORDER BY OrderStr ";

            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }


        public DataTable findAllNoPowerNoStatus()
        {
            // Keeps rows whose Status is 1 or null, and excludes every other status.
            string Sql = " Select * from System_Department  WITH(NOLOCK) Where IsNull(Status,1) IN(1) Order By OrderStr ";

            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;

        }


        public DataTable findDepName(string DepartmentId)
        {
            string UserID = "0";
            if (HttpContext.Current.Session["UserID"] != null) { UserID = HttpContext.Current.Session["UserID"].ToString(); }
            // A department id of "0" is replaced inside the batch by the session user's own
            // department. Without a session user, UserID "0" is used and normally matches no user,
            // so nothing is returned.
            string Sql = " Declare @DepartmentID varchar(50),@UserID varchar(50) \n" +
                "Set @DepartmentID='" + EscapeSql(DepartmentId) + "' \n" +
                "Set @UserID='" + EscapeSql(UserID) + "' \n" +
                "IF(@DepartmentID='0') \n Begin \n Select @DepartmentID=DepartmentID from System_Users  WITH(NOLOCK) Where UserID=@UserID \n End \n "
                + " Select * From System_Department  WITH(NOLOCK) Where DepartmentId = @DepartmentID";
            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }

        public string GetDepName(long departmentId)
        {
            // Passing 0 yields the current user's own department name. When no row is found, it
            // returns "".
            DataTable dt = findDepName(departmentId.ToString());
            string depName = "";
            if (dt.Rows.Count > 0)
            {
                depName = dt.Rows[0]["DepartmentName"].ToString();
            }
            return depName;
        }




        /// <summary>
        /// 科室权限  新架构
        /// </summary>
        public DataTable findAll(string UserID)
        {
            string DepartmentsId = new SystemUserPermission().getUserDepartmentsID("ManageDepartmentsID", UserID);
            // Seeded from the session manage list without a Status filter. An empty or missing
            // list seeds from every department. The ancestor expansion then matches findAllPower.
            string Sql = "Create Table #PowerDepartmentTemp( \n DepartmentID varchar(100) \n ) \n Insert into #PowerDepartmentTemp select DepartmentID from System_Department  WITH(NOLOCK) Where 1=1  \n"
                + (((HttpContext.Current.Session["ManageDepartmentsID"] != null) && (HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0)) ? " And  DepartmentID IN(" + HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim() + ")" : string.Empty) +
                " \n Declare @MaxLayer int \n Select @MaxLayer=Max(Layer) From #PowerDepartmentTemp A Left Join System_Department B On A.DepartmentID=B.DepartmentID \n While (@MaxLayer>0) \n" +
                "\tBegin \n\tInsert Into #PowerDepartmentTemp Select FatherDepartmentID From #PowerDepartmentTemp A  \n\t\tLeft Join System_Department B  WITH(NOLOCK) On A.DepartmentID=B.DepartmentID \n\t\t" +
                "Where Layer=@MaxLayer And FatherDepartmentID is Not Null And LTRIM(FatherDepartmentID)<>'' \n\tset @MaxLayer=@MaxLayer-1 \n End \n create table #PowerDepartment( \n DepartmentID varchar(100) \n " +
                ") \n Insert Into #PowerDepartment Select DepartmentID from #PowerDepartmentTemp Group By DepartmentID \n Select B.* from #PowerDepartment A Left Join " +
                " System_Department B  WITH(NOLOCK) On A.DepartmentID=B.DepartmentID Where 1=1  Order By B.OrderStr \n " +
                "Drop Table #PowerDepartmentTemp \n Drop Table #PowerDepartment \n";
            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }
        #endregion

        #region UpdateDep

        /// <summary>
        /// 设置部门状态
        /// </summary>
        public ReturnCode SetStatus(System.Collections.Hashtable ht)
        {
            ReturnCode rc = new ReturnCode();
            try
            {
                // Each Hashtable entry becomes a procedure parameter. Data2Code then folds the
                // procedure's result table into the ReturnCode.
                ParameterList Pl = PublicFunction.Hashtable2Pl(ht);
                DataTable dt = new DataTable();
                rc = DataSource.RunProc("System_Department_StatusSet", Pl, dt);
                rc = PublicFunction.Data2Code(dt, ref rc);
                Pl.clareParameters();
            }
            catch (Exception ex)
            {
                // Any exception is turned into Code -100 with the exception message, so callers
                // get a ReturnCode instead of a thrown exception.
                rc.Code = -100;
                rc.Summary = ex.Message;
            }
            return rc;
        }

        public bool CheckDel(long ID)
        {
            // Resolves the DepartmentID from the row ID, then counts users in that department or
            // any descendant. The path test assumes AncestorID is a '|'-delimited chain ending in
            // '|'. For AncestorID "|1|5|" and DepartmentID 9, the text "|1|5|9|" contains "|5|",
            // so department 9 counts as inside 5's subtree.
            string Sql = @"Declare @DepartmentID varchar(20) 
Select @DepartmentID=Convert(varchar(20),DepartmentID) From System_Department  WITH(NOLOCK) Where ID=" + ID + @" 
 Select Count(*) As UserCount From System_Users A  WITH(NOLOCK) Where A.DepartmentID IN( 
  Select DepartmentID From System_Department  WITH(NOLOCK) Where AncestorID+Convert(varchar(20),DepartmentID)+'|' Like '%|'+@DepartmentID+'|%' 
  ) ";

            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            // Returns true when at least one user is found, and also when no result row comes
            // back. False means the subtree has no users.
            if (dt != null && dt.Rows.Count > 0)
            {
                return (PublicFuction.CNullToInt(dt.Rows[0]["UserCount"]) > 0 ? true : false);
            }
            else
            {
                return true;
            }
        }

        public int getLayer(string departmentId)
        {
            // A null layer reads as 0, and a department that does not exist also gives 0.
            string Sql = " SELECT ISNULL(layer,0) AS Layer FROM " + TableName + " WHERE departmentId = '" + EscapeSql(departmentId) + "'";
            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt(dt.Rows[0].ItemArray[0]);
            }
            return 0;
        }

        /// <summary>
        /// 查询科室表
        /// </summary>
        /// <returns></returns>
        public int findDep(string DepartmentId)
        {
            // Returns the base submit result in Query mode rather than a DataTable.
            string Sql = " SELECT * From System_Department  WITH(NOLOCK) Where DepartmentId = '" + EscapeSql(DepartmentId) + "'";
            return submit(Sql, OperatorType.Query);
        }

        /// <summary>
        /// 查询用户的公司信息
        /// </summary>
        /// <param name="UserID">用户id</param>
        /// <param name="TypeID">部门类型id</param>
        /// <returns></returns>
        public DataTable findDeptByType(string UserID, string TypeID)
        {
            // Starts at the user's department and climbs through fathers until its TypeID equals
            // the requested one, or until the father is empty or "0". A user already in a
            // department of that type matches without looping. If no match is found, "1<>1"
            // returns an empty result with the table's columns. An unknown user leaves @TypeID
            // null, skips the loop, and selects nothing.
            string Sql = "DECLARE @DeptID VARCHAR(50) \n DECLARE @TypeID VARCHAR(5) \n DECLARE @FatherDeptID VARCHAR(50) \n DECLARE @TempFatherDeptID VARCHAR(50) \n SELECT @DeptID=A.DepartmentID,@TypeID=A.TypeID,@FatherDeptID=A.FatherDepartmentID \n"
                + " FROM System_Department A  WITH(NOLOCK) inner join System_Users B  WITH(NOLOCK) ON A.DepartmentID = B.DepartmentID  \n"
                + " AND B.UserID='" + EscapeSql(UserID) + "' \n while(@TypeID<>'" + EscapeSql(TypeID) + "')  \n BEGIN \n     "
                + " SELECT @DeptID=A.DepartmentID,@TypeID=A.TypeID,@TempFatherDeptID=A.FatherDepartmentID \n     "
                + " FROM System_Department A  WITH(NOLOCK)   \n     WHERE A.DepartmentID=@FatherDeptID \n     SET @FatherDeptID=@TempFatherDeptID \n     "
                + " IF (ISNULL(@FatherDeptID,'')='' OR ISNULL(@FatherDeptID,'')='0') \n         BREAK \n End \n IF(@TypeID<>'" + EscapeSql(TypeID) + "') \n BEGIN \n     SELECT * FROM System_Department  WITH(NOLOCK) WHERE 1<>1 \n END \n ELSE \n BEGIN \n     SELECT * FROM System_Department  WITH(NOLOCK) WHERE DepartmentID = @DeptID \n END";
            DataTable users = new DataTable();
            DataSource.Query(Sql, null, users);
            return users;
        }

        /// <summary>
        /// 是否管理部门[userId:当前用户ID；departmentId:部门ID]
        /// </summary>
        public bool IsManageDepartment(long userID, string departmentID)
        {
            // True when a rights row exists for this user and department, with no check of
            // ancestors.
            string strSql = "select 1 from System_UserDepartmentRight WITH(NOLOCK)  where UserID=" + userID + " and DepartmentID='" + EscapeSql(departmentID) + "'";
            DataTable dt = new DataTable();
            DataSource.Query(strSql, null, dt);
            return dt != null && dt.Rows.Count > 0;
        }


        public ReturnCode Remove(string depeartmentId, string WorkEndDate)
        {
            ReturnCode rc = new ReturnCode();
            try
            {
                // Passes the user id and host address so the procedure can record who ran the
                // removal.
                ParameterList pl = new ParameterList();
                pl.addParameter("@DepartmentID", SqlDbType.VarChar, 20, depeartmentId);
                pl.addParameter("@WorkEndDate", SqlDbType.VarChar, 20, WorkEndDate);
                pl.addParameter("@UserID", SqlDbType.VarChar, 20, SystemUsers.UserID);
                pl.addParameter("@IP", SqlDbType.VarChar, 15, SystemUsers.UserHostAddress);
                DataTable dt = new DataTable();
                rc = DataSource.RunProc("System_Department_Remove", pl, dt);
                rc = PublicFunction.Data2Code(dt, ref rc);
                pl.clareParameters();
            }
            catch (Exception ex)
            {
                // Exceptions are reported as Code -100 with the message, matching SetStatus.
                rc.Code = -100;
                rc.Summary = ex.Message;
            }
            return rc;
        }

        /// <summary>
        /// 根据部门IDs获取部门及责任人信息
        /// </summary>
        /// <param name="AllDeparmentID"></param>
        /// <returns></returns>
        public DataTable GetAllDepName(string AllDeparmentID)
        {
            // The comma list is split on the server by f_splitstr and bound as a parameter of up
            // to 2000 characters. The left join keeps departments with no responsible user, whose
            // UserName is then null.
            string Sql = @"SELECT A.*,B.UserName FROM dbo.System_Department A WITH(NOLOCK) 
            LEFT JOIN dbo.System_Users B WITH(NOLOCK)  ON A.UserID = B.UserID
            WHERE A.DepartmentID IN (SELECT F1 FROM dbo.f_splitstr(@AllDeparmentID,',')) Order By A.DepartmentID";
            ParameterList pl = new ParameterList();
            pl.addParameter("@AllDeparmentID", System.Data.SqlDbType.VarChar, 2000, AllDeparmentID);
            DataTable dt = new DataTable();

            DataSource.Query(Sql, pl, dt);

            return dt;
        }

        /// <summary>
        /// 增加科室部门
        /// </summary>
        /// <param name="departmentID">部门ID</param>
        /// <param name="departmentName">部门名称</param>
        /// <param name="fatherDepartmentID">部门父节点</param>
        /// <param name="userId">部门管理人</param>
        /// <param name="remark">备注</param>
        /// <returns>int</returns>
        public int add(string departmentID, string departmentName, string fatherDepartmentID, string userId, string remark, string fixedPersons, string TypeID, string OrderID, string NCCode, string deptAbbreviation)
        {
            // The new layer is one deeper than the parent's. A missing or unknown parent gives
            // layer 1.
            int layer = getLayer(fatherDepartmentID) + 1;
            Parameters.addParameter("@departmentID", departmentID);
            Parameters.addParameter("@departmentName", departmentName);
            Parameters.addParameter("@deptAbbreviation", deptAbbreviation);
            Parameters.addParameter("@fatherDepartmentID", fatherDepartmentID);
            // Optional values are added only when supplied, so the generated insert omits those
            // columns and leaves them to database defaults.
            if (userId != null) Parameters.addParameter("@userId", userId);
            Parameters.addParameter("@layer", PublicFuction.CNullToStr(layer));
            if (remark != null) Parameters.addParameter("@remark", remark);
            if (fixedPersons != null)
            {
                // An empty headcount is stored as "0".
                fixedPersons = fixedPersons.Equals("") ? "0" : fixedPersons;
                Parameters.addParameter("@fixedPersons", fixedPersons);
            }
            if (TypeID != null)
            {
                Parameters.addParameter("@TypeID", TypeID);
            }
            // OrderID and NCCode are skipped when they are empty as well as when they are null.
            if ((OrderID != null) && (OrderID != ""))
            {
                Parameters.addParameter("@OrderID", OrderID);
            }
            if (!string.IsNullOrEmpty(NCCode))
            {
                Parameters.addParameter("@NCCode", NCCode);
            }
            // submit builds the insert from the parameters accumulated on this instance.
            return submit(OperatorType.Insert);
        }


        /// <summary>
        ///删除科室部门
        /// </summary>
        /// <param name="Id">部门ID</param>
        /// <returns>int</returns>
        public int delete(long Id)
        {
            // Collects the subtree of the department with this row ID. The temp table is seeded
            // with that department, then runs one pass per layer from its own layer to the deepest
            // layer, each pass inserting the children of everything collected so far. Earlier rows
            // are inserted again on later passes, which is why the final delete uses DISTINCT. For
            // a department at layer 2 with a maximum layer of 4, there are three passes.
            string Sql = " declare @curlayer int \n" +
                " declare @maxlayer int \n" +
                " select @curlayer=ISNULL(layer,0) from system_department where  id=" + Convert.ToString(Id) + "\n" +
                " select @maxlayer=ISNULL(max(layer),0) from system_department \n" +
                " select departmentID into #temp1  " +
                " from system_department where  id=" + Convert.ToString(Id) + "\n" +
                " while @curlayer<=@maxlayer \n" +
                " begin \n" +
                " insert into #temp1 (departmentID) (select departmentID from system_department where fatherdepartmentID in" +
                "(select departmentID from #temp1)) \n" +
                " select @curlayer=@curlayer+1 \n" +
                " end \n" +
                " Delete System_Department_Manage Where DepartmentID IN(select departmentID from #temp1)\n" +
                " Delete System_Department_Manage Where ChildDepartmentID IN(select departmentID from #temp1)\n" +
                " delete system_department where departmentID in (select DISTINCT  departmentID from #temp1)\n" +
                " DROP Table #temp1 ";
            ReturnCode rc = DataSource.Execute(Sql, null);
            // A positive code counts as success and shows a message. The code is returned either
            // way.
            if (rc.Code > 0)
            {
                PublicFuction.PopMsg("处理成功!");
            }
            else
            {
                PublicFuction.PopMsg("处理失败!" + rc.Message);
            }
            return rc.Code;
        }

        public ReturnCode Del(long Id)
        {
            // Collects the subtree in the same way as delete, then also removes user rights rows.
            // The distinct IDs are copied into a table variable with an identity column, so the
            // history procedure can be called once per deleted department by walking Index from 1
            // to the row count. The history records use ChangeType '2' and the bound @UserID.
            string Sql = " declare @curlayer int \n" +
                " declare @maxlayer int \n" +
                " select @curlayer=ISNULL(layer,0) from system_department where  id=" + Convert.ToString(Id) + "\n" +
                " select @maxlayer=ISNULL(max(layer),0) from system_department \n" +
                " select departmentID into #temp1  " +
                " from system_department where  id=" + Convert.ToString(Id) + "\n" +
                " while @curlayer<=@maxlayer \n" +
                " begin \n" +
                " insert into #temp1 (departmentID) (select departmentID from system_department where fatherdepartmentID in" +
                "(select departmentID from #temp1)) \n" +
                " select @curlayer=@curlayer+1 \n" +
                " end \n" +
                @"
    declare @tb table(
		ID int identity,
		DepartmentID varchar(16)
	)
	declare @RowCount int,
	@Index	int=1,
	@CurrDepartmentID	varchar(16)=''
	insert into @tb
	select DISTINCT DepartmentID from #temp1
	 Delete System_UserDepartmentRight Where DepartmentID IN(select departmentID from @tb)
 Delete System_Department_Manage Where DepartmentID IN(select departmentID from @tb)
 Delete System_Department_Manage Where ChildDepartmentID IN(select departmentID from @tb)
 delete system_department where departmentID in (select  departmentID from @tb)
 
    select @RowCount = COUNT(*) from @tb
	while @Index<=@RowCount
	begin
		select @CurrDepartmentID=DepartmentID from @tb where ID=@Index
		exec System_Department_HistoryInsert
			@DepartmentID = @CurrDepartmentID,
			@FieldName='',
			@FieldValue='',
			@ChangeType='2',
			@OpUserID = @UserID
		select @Index = @Index+1
	end
 DROP Table #temp1 ";

            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            ReturnCode rc = DataSource.Execute(Sql, pl);
            return rc;
        }

        /// <summary>
        /// 修改科室部门/部门管理人/备注
        /// </summary>
        /// <param name="departmentName">修改的部门名称</param>
        /// <param name="userId">修改的部门管理人</param>
        /// <param name="remark">修改的备注</param>
        /// <param name="id">根据ID修改</param>
        /// <returns>int</returns>
        public int update(string departmentName, string userId, string remark, string fixedPersons, string FatherDepartmentID, string DepartmentID, string TypeID, string NCCode, long id, string deptAbbreviation)
        {
            // Values are collected on the instance's Parameters and applied to the single row
            // matched by ID.
            Parameters.addParameter("@departmentName", departmentName);
            if (userId != null) Parameters.addParameter("@userId", userId);
            if (remark != null) Parameters.addParameter("@remark", remark);
            Parameters.addParameter("@deptAbbreviation", deptAbbreviation);

            if (FatherDepartmentID != null)
            {
                // A father id of "0" is stored as an empty string, the form that the root queries
                // treat as top level.
                if (FatherDepartmentID.Equals("0"))
                {
                    FatherDepartmentID = "";
                }
                Parameters.addParameter("@FatherDepartmentID", FatherDepartmentID);
            }

            if (fixedPersons != null)
            {
                fixedPersons = fixedPersons.Equals("") ? "0" : fixedPersons;
                Parameters.addParameter("@fixedPersons", fixedPersons);
            }
            if (TypeID != null)
            {
                Parameters.addParameter("@TypeID", TypeID);
            }
            if (NCCode != null)
            {
                Parameters.addParameter("@NCCode", NCCode);
            }
            // The row ID is appended to the update condition as a number.
            Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
            return submit(OperatorType.Update);
        }

        /// <summary>
        /// 根据上级部门ID查询当前部门的所有下级部门
        /// </summary>
        /// <param name="DepartmentID"></param>
        /// <returns></returns>
        public DataTable FindChildDep(string DepartmentID)
        {
            // Returns only direct children of the given department, including inactive and deleted
            // ones.
            string Sql = "Select * from System_Department Where FatherDepartmentID='" + EscapeSql(DepartmentID) + "'";
            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }

        public void UpdateLayer(long id, string FatherDepartmentID, int layer)
        {
            // Shifts the Layer of this row and every descendant by the same amount (new layer
            // minus old). Descendants are found because their AncestorID starts with this row's
            // AncestorID plus its DepartmentID and '|'. Moving a layer-3 department to layer 2
            // gives a delta of -1, so its layer-4 child becomes 3.
            string Sql = "Declare @layer int ,@FatherDepartmentID varchar(20),@id bigint,@OldLayer int,@AncestorID varchar(300) \n"
                + "Select @layer=" + layer + ",@id=" + id + ",@FatherDepartmentID='" + EscapeSql(FatherDepartmentID) + "',@OldLayer=Layer,@AncestorID=AncestorID+DepartmentID+'|' From System_Department Where ID=" + id + " \n"
                + "Update System_Department Set Layer=Layer+(@Layer-@OldLayer) Where ID=@id or AncestorID like  @AncestorID+'%' \n \n ";
            DataSource.Execute(Sql, null);
        }
        public DataTable GetTree(System.Collections.Hashtable ht)
        {
            // The caller's Hashtable is modified. Hashtable.Add throws if it already holds
            // "@UserID".
            ht.Add("@UserID", SystemUsers.UserID);
            ParameterList Pl = PublicFunction.Hashtable2Pl(ht);
            DataTable dt = new DataTable();
            DataSource.RunProc("System_Department_GetTree", Pl, dt);
            return dt;
        }

        public int Update(System.Collections.Hashtable ht, string ID)
        {
            // Each key becomes a bracketed column name. Non-blank values become quoted literals
            // with quotes doubled, and blank or whitespace-only values become NULL. For example,
            // {DepartmentName:"A'B", Remark:" "} gives [DepartmentName]='A''B', [Remark]=Null.
            StringBuilder strSB = new StringBuilder();
            string Sql = "Update System_Department Set ";
            System.Collections.IDictionaryEnumerator enumerator = ht.GetEnumerator();
            while (enumerator.MoveNext())
            {
                strSB.Append("\n [" + enumerator.Key.ToString() + "]=");
                if (!enumerator.Value.ToString().Trim().Equals(""))
                {
                    strSB.Append("'" + enumerator.Value.ToString().Replace("'", "''") + "',");
                }
                else
                {
                    strSB.Append("Null,");
                }

            }
            if (!strSB.ToString().Equals(""))
            {
                // Substring removes the trailing comma left by the last assignment.
                Sql += strSB.ToString().Substring(0, strSB.ToString().Length - 1) + " \n Where ID='" + EscapeSql(ID) + "'";

            }
            else
            {
                // An empty Hashtable returns -100 without running any statement.
                return -100;
            }
            return DataSource.Execute(Sql, null).Code;
        }

        public ReturnCode Save(System.Collections.Hashtable ht)
        {
            // As in GetTree, the caller's Hashtable gains "@UserID", and Add throws if that key is
            // already present.
            ht.Add("@UserID", SystemUsers.UserID);
            ParameterList Pl = PublicFunction.Hashtable2Pl(ht);
            ReturnCode rc = new ReturnCode();
            DataTable dt = new DataTable();
            rc = DataSource.RunProc("System_Department_Save", Pl, dt);
            // The ReturnCode is updated from the procedure's result table through the ref
            // argument.
            PublicFunction.Data2Code(dt, ref rc);
            return rc;
        }

        /// <summary>
        /// Builds the same SET clause as Update, but the row is matched by DepartmentID instead of
        /// ID.
        /// </summary>
        public int UpdateDID(System.Collections.Hashtable ht, string DepartmentID)
        {
            StringBuilder strSB = new StringBuilder();
            string Sql = "Update System_Department Set ";
            System.Collections.IDictionaryEnumerator enumerator = ht.GetEnumerator();
            while (enumerator.MoveNext())
            {
                strSB.Append("\n [" + enumerator.Key.ToString() + "]=");
                if (!enumerator.Value.ToString().Trim().Equals(""))
                {
                    strSB.Append("'" + enumerator.Value.ToString().Replace("'", "''") + "',");
                }
                else
                {
                    strSB.Append("Null,");
                }

            }
            if (!strSB.ToString().Equals(""))
            {
                Sql += strSB.ToString().Substring(0, strSB.ToString().Length - 1) + " \n Where DepartmentID='" + EscapeSql(DepartmentID) + "'";
            }
            else
            {
                return -100;
            }
            return DataSource.Execute(Sql, null).Code;
        }

        /// <summary>
        /// 获取科室权限税务信息
        /// </summary>
        /// <param name="departmentID"></param>
        /// <returns></returns>
        public DataTable GetDepartmentTaxInfo(string departmentID)
        {
            // The left join returns the department row with null tax columns when no tax setting
            // exists. An unknown department returns no rows.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT a.DepartmentID,a.AncestorName,b.ID,b.CompanyName,b.TaxNo,b.Address,b.LinkPhone,b.BankName,b.BankNo,b.AppIPAddress,b.AppID,b.AppKey");
            strSql.AppendLine("FROM System_Department a WITH(NOLOCK) ");
            strSql.AppendLine("LEFT JOIN Wygl_System_TaxSetting b ON a.DepartmentID=b.DepartmentID");
            strSql.AppendLine("WHERE a.DepartmentID=@DepartmentID");
            ParameterList pl = new ParameterList();
            pl.addParameter("@DepartmentID", System.Data.SqlDbType.VarChar, 2000, departmentID);
            DataTable dt = new DataTable();

            DataSource.Query(strSql.ToString(), pl, dt);

            return dt;
        }


        public ReturnCode SaveDepartmentTaxInfo(string taxID, string departmentID, string companyName, string taxNo, string address, string linkPhone, string bankName, string bankNo,
            string appIPAddress, string appID, string appKey)
        {
            ParameterList pl = new ParameterList();
            // The tax id string is converted to Int64 before binding, and the procedure decides
            // whether to insert or update.
            pl.addParameter("@TaxID", System.Data.SqlDbType.BigInt, 0, PublicFuction.CNullToInt64(taxID));
            pl.addParameter("@DepartmentID", System.Data.SqlDbType.VarChar, 0, departmentID);
            pl.addParameter("@CompanyName", System.Data.SqlDbType.VarChar, 0, companyName);
            pl.addParameter("@TaxNo", System.Data.SqlDbType.VarChar, 0, taxNo);
            pl.addParameter("@Address", System.Data.SqlDbType.VarChar, 0, address);
            pl.addParameter("@LinkPhone", System.Data.SqlDbType.VarChar, 0, linkPhone);
            pl.addParameter("@BankName", System.Data.SqlDbType.VarChar, 0, bankName);
            pl.addParameter("@BankNo", System.Data.SqlDbType.VarChar, 0, bankNo);
            pl.addParameter("@AppIPAddress", System.Data.SqlDbType.VarChar, 0, appIPAddress);
            pl.addParameter("@AppID", System.Data.SqlDbType.VarChar, 0, appID);
            pl.addParameter("@AppKey", System.Data.SqlDbType.VarChar, 0, appKey);
            pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, SystemUsers.UserID);

            ReturnCode retCode = DataSource.RunProc("System_TaxSetting_Save", pl);

            return retCode;
        }

        public ReturnCode DeleteDepartmentTaxInfo(string taxID)
        {
            string strSql = "DELETE FROM Wygl_System_TaxSetting WHERE ID=@TaxID";
            ParameterList pl = new ParameterList();
            // The tax id is passed as a string value for a BigInt parameter, so the provider must
            // convert it.
            pl.addParameter("@TaxID", System.Data.SqlDbType.BigInt, 0, taxID);
            ReturnCode retCode = DataSource.Execute(strSql, pl);

            return retCode;
        }

        public ReturnCode HistoryInsert(string DepartmentID, string FieldName, string FieldValue,
          EDepartmentHistoryChangeType changeType, string ChangeTag, string ChangeRemark)
        {
            ParameterList pl = new ParameterList();
            pl.addParameter("@OpUserID", System.Data.SqlDbType.BigInt, 0, SystemUsers.UserID);
            pl.addParameter("@FieldName", System.Data.SqlDbType.VarChar, 100, FieldName);
            pl.addParameter("@FieldValue", System.Data.SqlDbType.VarChar, 2000, FieldValue);
            // The enum is passed as its integer value.
            pl.addParameter("@ChangeType", System.Data.SqlDbType.Int, 0, (int)changeType);
            pl.addParameter("@ChangeTag", System.Data.SqlDbType.VarChar, 100, ChangeTag);
            pl.addParameter("@ChangeRemark", System.Data.SqlDbType.VarChar, 2000, ChangeRemark);
            pl.addParameter("@DepartmentID", System.Data.SqlDbType.VarChar, 100, DepartmentID);

            ReturnCode rc = DataSource.RunProc("System_Department_HistoryInsert", pl);
            // Codes -1, -2 and -5 get specific summaries, and every other code gets the general
            // summary.
            switch (rc.Code)
            {
                case -1: rc.Summary = "历史表数据有误"; break;
                case -2: rc.Summary = "属性值未更改，无需记录变更历史"; break;
                case -5: rc.Summary = "记录变更历史时，数据库出错"; break;
                default: rc.Summary = "记录变更历史出错"; break;
            }
            return rc;
        }

        public DataTable TeeeQuerySimple(string ParentID)
        {
            StringBuilder strSql = new StringBuilder();
            // The anchor selects departments with ManageStyle '2' and OutSourceStyle '1'. The
            // recursive part adds each one's father, so the dep CTE holds those departments and
            // all their ancestors.
            strSql.AppendLine(";WITH dep AS (");
            strSql.AppendLine("SELECT a.DepartmentID,a.FatherDepartmentID");
            strSql.AppendLine("FROM System_Department a WITH(NOLOCK) ");
            strSql.AppendLine("WHERE a.ManageStyle='2' AND a.OutSourceStyle='1' ");

            strSql.AppendLine("UNION ALL");
            strSql.AppendLine("SELECT A.DepartmentID,A.FatherDepartmentID");
            strSql.AppendLine("FROM System_Department A WITH(NOLOCK)");
            strSql.AppendLine("INNER JOIN dep B ON A.DepartmentID=B.FatherDepartmentID)");

            strSql.AppendLine("SELECT DISTINCT  A.ID,A.DepartmentID,A.DepartmentName,A.Layer,A.FatherDepartmentID,A.AncestorName,A.TypeID,a.AncestorID,");
            strSql.AppendLine("case When Exists(select Top 1 1 From System_Department B WITH(NOLOCK) Where B.FatherDepartmentID=A.DepartmentID) Then 1 Else 0 END HasChild");
            strSql.AppendLine("FROM dbo.System_Department A WITH(NOLOCK)");
            // A row must appear both among the departments returned by
            // Get_UserDepartmentRightFather for this user and in the dep CTE.
            strSql.AppendLine("INNER JOIN Get_UserDepartmentRightFather(@UserID) B ON A.DepartmentID=B.DepartmentID ");
            strSql.AppendLine("INNER JOIN dep C ON A.DepartmentID=C.DepartmentID");
            // An empty ParentID selects roots. A null ParentID takes the other branch, where
            // comparing with a null parameter matches no row.
            if (ParentID == "")
            {
                strSql.AppendLine("WHERE ISNULL(A.FatherDepartmentID,'') IN ('','0')");
            }
            else
            {
                strSql.AppendLine("WHERE ISNULL(A.FatherDepartmentID,'')=@ParentID");
            }
            ParameterList pl = new ParameterList();
            pl.addParameter("@ParentID", System.Data.SqlDbType.VarChar, 200, ParentID);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataTable dt = new DataTable();
            DataSource.Query(strSql.ToString(), pl, dt);

            return dt;
        }

        public ReturnCode SaveFixedPersons(System.Collections.Hashtable ht)
        {
            ParameterList Pl = PublicFunction.Hashtable2Pl(ht);
            ReturnCode rc = new ReturnCode();
            DataTable dt = new DataTable();
            // The Hashtable entries become the procedure's parameters, and Data2Code folds the
            // result table into the ReturnCode.
            rc = DataSource.RunProc("System_Department_SaveFixedPersons", Pl, dt);
            PublicFunction.Data2Code(dt, ref rc);
            return rc;
        }

        /// <summary>
        /// 获取最大的DepartmentId
        /// </summary>
        public long GetMaxDepartMentID()
        {
            long maxDepartMentId = 0;
            DataSet ds = new DataSet();
            // CONVERT to BIGINT requires every DepartmentID to be numeric, and MAX returns one row
            // even on an empty table.
            string strSql = "SELECT MAX(CONVERT(BIGINT ,DepartmentID)) FROM [System_Department]";
            DataSource.Query(strSql, ds);
            if (ds.Tables[0].Rows.Count > 0)
            {
                maxDepartMentId = PublicFuction.CNullToInt64(ds.Tables[0].Rows[0][0]);
            }

            return maxDepartMentId;
        }

        /// <summary>
        /// 根据科室名称获取科室ID
        /// </summary>
        /// <param name="departmentName"></param>
        /// <returns></returns>
        public string GetDepartmentIDByName(string departmentName)
        {
            string departmentID = string.Empty;
            DataTable dt = new DataTable();
            // An exact name match is required. When several departments share the name, the first
            // returned row wins, and no match returns "".
            string strSql = "SELECT * FROM dbo.System_Department WITH(NOLOCK) WHERE DepartmentName='" + EscapeSql(departmentName) + "'";
            DataSource.Query(strSql, null, dt);
            if (dt.Rows.Count > 0)
            {
                departmentID = PublicFuction.CNullToStr(dt.Rows[0]["DepartmentID"]);
            }
            return departmentID;
        }
        #endregion //UpdateDep

        #endregion
    }
}

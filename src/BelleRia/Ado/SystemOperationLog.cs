/*
 * Reads and writes operation, login and HR change logs. The class is bound to the
 * System_OperationLog table through its base constructor. Two styles sit side by side. Some
 * methods (the int-returning add overloads, find, backupDatebase, delete) first load the inherited
 * Parameters collection or build SQL text, then call the inherited submit. The others build their
 * own ParameterList and call DataSource.Execute, Query or RunProc directly. Many methods read the
 * ambient SystemUsers.UserID and SystemUsers.UserHostAddress as the current operator and IP. The
 * ReturnCode-returning inserts turn any exception into a ReturnCode with Code -999 and the
 * exception message instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using BelleRia.Base;

namespace BelleRia.Ado
{
    /// <summary>
    /// 令牌结构
    /// </summary>
    public class UserToken
    {
        private String token;

        public String Token
        {
            get { return token; }
            set { token = value; }
        }

    }
    
    /// <summary>
    /// 系统操作日志
    /// </summary>
    public class SystemOperationLog : BusinessBase
    {
        /// <summary>
        /// Hands the table name to BusinessBase. The inherited submit calls work against it, and
        /// find reads it back through TableName; the other hand-written queries name their tables
        /// literally.
        /// </summary>
        public SystemOperationLog() : base("System_OperationLog") { }

        /// <summary>
        /// 用户登陆查询
        /// </summary>
        public DataTable QueryUserLoginView(string CID, string TypeID)
        {
            // Runs the stored procedure System_UserLoginLog for the current user, CID (up to 4000
            // characters) and TypeID, and fills dt with its result. The ReturnCode from RunProc is
            // not inspected, so callers only see the table. If the procedure returns no rows, they
            // get an empty table.
            DataTable dt = new DataTable(); 
            var pl = new ParameterList();
            pl.addParameter("@CID", SqlDbType.VarChar, 4000, CID);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            pl.addParameter("@TypeID", SqlDbType.VarChar, 20, TypeID);
            DataSource.RunProc("System_UserLoginLog",pl, dt);
            pl.clareParameters();
            return dt;
        }

        /// <summary>
        /// 添加操作日志
        /// </summary>
        ///<param name="userId">操作人</param>
        /// <param name="summary">操作摘要</param>
        /// <param name="ip">IP信息</param>
        /// <param name="type">查询类型</param>
        public ReturnCode AddUserInfo_Log(string userId, string summary, string ip,string type,long CreateID)
        {
            // Inserts one HR_UserInfo_Log row. CreateTime comes from the server's getdate(), not
            // the client clock. Parameter building sits inside the try, so a failure while
            // building or executing comes back as Code -999 with the exception message rather than
            // as a thrown error.
            var rc = new ReturnCode();
            string insertString = @"Insert Into HR_UserInfo_Log (UserID,Summary,CreateTime,IP,Type,CreateID) values (@UserID,@Summary,getdate(),@IP,@Type,@CreateID)";
            try
            {
                var paraList = new ParameterList();
                paraList.addParameter("@UserID", SqlDbType.BigInt, 0, userId);
                paraList.addParameter("@summary", SqlDbType.VarChar, 0, summary);
                paraList.addParameter("@ip", SqlDbType.VarChar, 0, ip);
                paraList.addParameter("@Type", SqlDbType.VarChar, 0, type);
                // CreateID is a long but is passed as its string form, as the BigInt parameters
                // elsewhere in this class are.
                paraList.addParameter("@CreateID", SqlDbType.BigInt, 0, CreateID.ToString());
                return DataSource.Execute(insertString, paraList);
            }
            catch (Exception ex)
            {
                rc.Summary = ex.Message;
                rc.Code = -999;
                return rc;
            }
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public int find(string userID, string beginDate, string endDate,string TypeID)
        {
            // WHERE 1=1 lets every optional filter below be appended uniformly as " AND ...",
            // whether or not an earlier filter was added.
            string ss = "SELECT A.* ,B.UserName FROM " + TableName + " A  WITH(NOLOCK)  LEFT JOIN System_Users B  WITH(NOLOCK) ON A.UserId = B.UserId  WHERE 1=1";

            // A null userID or the value "0" means no user filter, so rows for all users are
            // returned.
            if (userID != null && userID != "0")
            {
                // Single quotes are doubled before the value is embedded in the literal; for
                // example O'Neil becomes 'O''Neil'.
                ss += " AND B.userID = '" + userID.Replace("'", "''") + "' ";
            }

            // TypeID "0" keeps only rows whose TypeID is '0', and "1" keeps only rows whose TypeID
            // is NULL. Any other value, including null (switch on a null string falls to default),
            // adds no type filter.
            switch (TypeID)
            {
                case "0":
                    {
                        ss += " AND A.TypeID = '0' ";
                        break;
                    }
                case "1":
                    {
                        ss += " AND A.TypeID Is Null ";
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            if (beginDate != null)
            {
                // A day string D becomes ">= 'D 00:00:00'" and, below, "<= 'D 23:59:59'". Passing
                // the same day to both bounds therefore covers that whole calendar day at
                // one-second resolution.
                ss += " AND A.operatorDate >='" + beginDate.Replace("'", "''") + " 00:00:00' ";
            }

            if (endDate != null)
            {
                ss += " AND A.operatorDate <='" + endDate.Replace("'", "''") + " 23:59:59' ";
            }

            ss += " order by A.operatorDate desc";
            // The built text goes through the inherited submit as a Query; the int it returns is
            // passed straight back to the caller.
            return submit(ss, OperatorType.Query);
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable Query(string Condition)
        {
            // Condition is appended verbatim after "WHERE 1=1" and a newline, so it must begin
            // with AND or OR to be valid. A null Condition returns every log row with the
            // operator's UserName, newest first.
            string ss = "SELECT A.* ,B.UserName FROM System_OperationLog A  WITH(NOLOCK)  LEFT JOIN System_Users B  WITH(NOLOCK) ON A.UserId = B.UserId  WHERE 1=1 \n";

            if (Condition != null)
            {
                ss += Condition;
            }

            ss += " order by A.operatorDate desc";

            DataTable dt = new DataTable();
            DataSource.Query(ss, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable Query(string Condition,SqlConnection conn)
        {
            // Same query as the single-argument overload, but it runs on the caller's connection,
            // so it can share that connection with the caller's other work.
            string ss = "SELECT A.* ,B.UserName FROM System_OperationLog A  WITH(NOLOCK)  LEFT JOIN System_Users B  WITH(NOLOCK) ON A.UserId = B.UserId  WHERE 1=1 \n";

            if (Condition != null)
            {
                ss += Condition;
            }

            ss += " order by A.operatorDate desc";

            DataTable dt = new DataTable();
            DataSource.Query(conn, ss, null, dt);
            return dt;
        }


        /// <summary>
        /// 操作日志查询分页 2014-12-16
        /// </summary>
        public DataTable Query(string Condition, int CurrentPage, int PageSize, out long Count,SqlConnection conn)
        {
            // The procedure receives "1=1 " followed by Condition, capped at 800 characters by the
            // parameter size. A null Condition concatenates to just "1=1 ", which matches
            // everything.
            var pl = new ParameterList();
            pl.addParameter("@whereString", SqlDbType.VarChar, 800, "1=1 " + Condition);
            pl.addParameter("@pageSize", SqlDbType.BigInt, 0, PageSize);
            pl.addParameter("@pageNo", SqlDbType.BigInt, 0, CurrentPage);

            DataSet ds = new DataSet();
            ReturnCode rd;
            // A null conn runs on DataSource's default connection; otherwise the caller's
            // connection is used.
            if (conn == null)
            {
                rd = DataSource.RunProc("Proc_System_OperationLog_Query", pl, ds);
            }
            else {
                rd = DataSource.RunProc(conn,"Proc_System_OperationLog_Query", pl, ds);
            }

            // The procedure is expected to return two result sets: first a single value holding
            // the total row count, then the rows of the requested page. The count is read from row
            // 0, column 0 of the first set, and the second set is returned.
            Count = PublicFuction.CNullToInt64(ds.Tables[0].Rows[0][0]);

            return ds.Tables[1];
        }


        /// <summary>
        /// CAR操作日志查询分页
        /// </summary>
        public DataTable QueryCar(string Condition, int CurrentPage, int PageSize, out long Count, SqlConnection conn)
        {
            // Same paging contract as the paged Query, but against
            // Proc_System_OperationCarLog_Query. The first result set holds the total count and
            // the second holds the page rows.
            var pl = new ParameterList();
            pl.addParameter("@whereString", SqlDbType.VarChar, 800, "1=1 " + Condition);
            pl.addParameter("@pageSize", SqlDbType.BigInt, 0, PageSize);
            pl.addParameter("@pageNo", SqlDbType.BigInt, 0, CurrentPage);

            DataSet ds = new DataSet();
            ReturnCode rd;
            if (conn == null)
            {
                rd = DataSource.RunProc("Proc_System_OperationCarLog_Query", pl, ds);
            }
            else
            {
                rd = DataSource.RunProc(conn, "Proc_System_OperationCarLog_Query", pl, ds);
            }

            Count = PublicFuction.CNullToInt64(ds.Tables[0].Rows[0][0]);

            return ds.Tables[1];
        }

        /// <summary>
        /// HR查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable HRQuery(string Condition)
        {
            // System_Users is joined twice. B resolves the operator in UserId to UserName, and C
            // resolves BusinessID as a user id to BusinessUserName. Condition follows the same
            // must-start-with-AND rule as Query.
            string ss = "SELECT A.* ,B.UserName,C.UserName BusinessUserName FROM System_OperationLog A  WITH(NOLOCK)  LEFT JOIN System_Users B  WITH(NOLOCK) ON A.UserId = B.UserId  LEFT JOIN System_Users C  WITH(NOLOCK) ON A.BusinessID = C.UserId  WHERE 1=1 \n";

            if (Condition != null)
            {
                ss += Condition;
            }

            ss += " order by A.operatorDate desc";

            DataTable dt = new DataTable();
            DataSource.Query(ss, null, dt);
            return dt;
        }

        /// <summary>
        /// HR操作日志查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable HR_UserInfo_Log_Query(string Condition) {
            // In HR_UserInfo_Log the roles are swapped compared with HRQuery. UserName comes from
            // CreateId, the person who wrote the entry, and BusinessUserName from UserId, the
            // person the entry is about. Rows are ordered by CreateTime rather than operatorDate.
            string ss = "SELECT A.* ,B.UserName,C.UserName BusinessUserName FROM HR_UserInfo_Log A with(nolock) LEFT JOIN System_Users B with(nolock) ON A.CreateId = B.UserId  LEFT JOIN System_Users C with(nolock) ON A.UserId = C.UserId  WHERE 1=1 \n";

            if (Condition != null)
            {
                ss += Condition;
            }

            ss += " order by A.CreateTime desc";

            DataTable dt = new DataTable();
            DataSource.Query(ss, null, dt);
            return dt;
        }

        /// <summary>
        /// 备份数据库
        /// </summary>
        /// <param name="DatabaseName">备份的数据库名称</param>
        /// <param name="strBackupPath">备份的数据库文件的路经</param>
        /// <returns></returns>
        public int backupDatebase(string DatabaseName, string strBackupPath) {
            // A "]" in the database name is doubled inside the bracketed identifier, and a "'" in
            // the path is doubled inside the literal. A null name yields "[]". WITH INIT makes SQL
            // Server overwrite existing backup sets in the target file instead of appending.
            string backString = " BACKUP DATABASE [" + (DatabaseName == null ? null : DatabaseName.Replace("]", "]]")) + "] TO DISK='" + (strBackupPath == null ? null : strBackupPath.Replace("'", "''")) + "' WITH INIT ";
            // The statement goes through the same inherited submit path as find, and its int
            // result is returned unchanged.
            return submit(backString,OperatorType.Query);
        }
        
        /// <summary>
        /// 用户离线
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="Action"></param>        
        public ReturnCode UserUnlogin(string UserID, string Action, long LogID)
        {
            // Calls System_UserUnLogin with the user id, the login log id, the IP of the current
            // request and a free-text action. The two shorter overloads below fill in LogID 0 and
            // an empty action.
            var list = new ParameterList();
            list.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            list.addParameter("@LogID", SqlDbType.BigInt, 0, LogID);
            list.addParameter("@IP", SqlDbType.VarChar, 50, SystemUsers.UserHostAddress);
            list.addParameter("@Action", SqlDbType.VarChar, 200, Action);
            return DataSource.RunProc("System_UserUnLogin", list);
        }

        /// <summary>
        /// 用户登陆离线
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="Action"></param>
        public ReturnCode UserUnlogin(string UserID, string Action)
        {
            return UserUnlogin(UserID, Action, 0);
        }
        /// <summary>
        /// 用户登陆离线
        /// </summary>
        /// <param name="UserID"></param>
        public ReturnCode UserUnlogin(string UserID)
        {
            return UserUnlogin(UserID, "", 0);
        }
        /// <summary>
        /// 用户是否已经登陆
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public bool UserIslogin(string UserID)
        {
            // A row counts only when Status=1 and it matches both the user and the current request
            // IP. The same user online from a different IP therefore makes this return false.
            string cmdText = @"Select 1 From System_Online  WITH(NOLOCK) Where Status=1 And UserID=@UserID And IP=@IP " + "\n";
            var paraList = new ParameterList();
            paraList.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            paraList.addParameter("@IP", SqlDbType.VarChar, 50, SystemUsers.UserHostAddress);
            DataTable dt = new DataTable();
            DataSource.Query(cmdText, paraList, dt);
            // Returns true as soon as any matching row exists; duplicate online rows give the same
            // answer as one.
            return dt.Rows.Count > 0 ? true : false;
        }

        /// <summary>
        /// 添加日志
        /// </summary>
        /// <param name="summary"></param>
        /// <returns></returns>
        public int add(string summary)
        {
            // These overloads collect values in the inherited Parameters collection, which lives
            // on this instance. All values must be added before submit is called.
            Parameters.addParameter("@userId", SystemUsers.UserID.ToString());
            // A null summary adds no @summary entry, so that column is simply absent from the
            // insert rather than set from this call.
            if (summary != null)
            {
                Parameters.addParameter("@summary", summary);
            }

            //操作时间
            Parameters.addParameter("@operatorDate", System.DateTime.Now.ToString());
            Parameters.addParameter("@IP", SystemUsers.UserHostAddress);

            return submit(OperatorType.Add, LoggerType.Log);
        }

        /// <summary>
        /// 添加日志
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="summary"></param>
        /// <param name="ip">IP</param>
        /// <returns></returns>
        public int add(string userId, string summary, string ip)
        {
            Parameters.addParameter("@userId", userId);

            if (summary != null)
            {
                Parameters.addParameter("@summary", summary);
            }

            //操作时间
            Parameters.addParameter("@operatorDate", PublicFuction.CNullToStr(System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString()));
            Parameters.addParameter("@ip", ip);

            return submit(OperatorType.Add, LoggerType.Log);
        }

        /// <summary>
        /// 添加日志 
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="summary"></param>
        /// <param name="ip">IP</param>
        /// <param name="typeid">注：1、扫描日期；3、库存事件</param>
        /// <returns></returns>
        public int add(string userId, string summary, string ip, string typeid)
        {
            // When summary equals this exact string, the call goes to the five-argument overload.
            // TypeIDName is null there, typeid is converted to a long and stored as BusinessID,
            // and that overload's ReturnCode is reduced to its Code.
            if (summary == "1040051056")//在产量数据查询变更了时间参数
            {
                //由于收费时关联CAR，扫描日期相当于收费日期
                return this.add(userId, summary, ip, null, PublicFuction.CNullToInt64(typeid)).Code;
            }
            else
            {
                Parameters.addParameter("@userId", userId);
                if (summary != null)
                {
                    Parameters.addParameter("@summary", summary);
                }
                // As with summary, a null typeid adds no parameter, so no TypeID value is supplied
                // for the row.
                if (typeid != null)
                {
                    Parameters.addParameter("@typeid", typeid);
                }

                //操作时间
                Parameters.addParameter("@operatorDate", PublicFuction.CNullToStr(System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString()));
                Parameters.addParameter("@ip", ip);

                return submit(OperatorType.Add, LoggerType.Log);
            }
        }

        /// <summary>
        /// 添加日志
        /// </summary>
        /// <param name="summary"></param>
        /// <returns></returns>
        public ReturnCode add(string summary, string TypeID)
        {
            var rc = new ReturnCode();
            // Operator and IP come from SystemUsers, and OperatorDate is set by the server's
            // getdate(). Unlike the Parameters-based overloads, this one does not depend on the
            // client clock or culture.
            string insertString = @"Insert Into System_OPerationLog (UserID,Summary,IP,TypeID,OperatorDate) values (@UserID,@Summary,@IP,@TypeID,getdate())";
            try
            {
                var paraList = new ParameterList();
                paraList.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                paraList.addParameter("@ip", SqlDbType.VarChar, 0, SystemUsers.UserHostAddress);
                paraList.addParameter("@summary", SqlDbType.VarChar, 0, summary);
                paraList.addParameter("@TypeID", SqlDbType.VarChar, 0, TypeID);

                return DataSource.Execute(insertString, paraList);
            }
            catch (Exception ex)
            {
                rc.Summary = ex.Message;
                rc.Code = -999;
                return rc;
            }
        }

        /// <summary>
        /// 添加用户登陆日志，在登陆之前插入登陆日志，SystemUsers还没有值 2014-12-15
        /// </summary>
        /// <param name="summary"></param>
        /// <returns></returns>
        public ReturnCode addMainLog(string summary)
        {
            var rc = new ReturnCode();
            string insertString = @"Insert Into System_OPerationLog (UserID,Summary,IP,OperatorDate) values (@UserID,@Summary,@IP,getdate())";
            try
            {
                var paraList = new ParameterList();
                paraList.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                paraList.addParameter("@ip", SqlDbType.VarChar, 0, SystemUsers.UserHostAddress);
                paraList.addParameter("@summary", SqlDbType.VarChar, 0, summary);

                // Unlike the other inserts, this opens a fresh SqlConnection from
                // SysConfig.ConnectionString instead of using DataSource's default connection. No
                // TypeID is written for these rows.
                return DataSource.Execute(new SqlConnection(SysConfig.ConnectionString), insertString, paraList);
            }
            catch (Exception ex)
            {
                rc.Summary = ex.Message;
                rc.Code = -999;
                return rc;
            }
        }

        /// <summary>
        /// HR操作日志
        /// </summary>
        /// <param name="summary"></param>
        /// <returns></returns>
        public ReturnCode add(string summary, string TypeID, string TypeIDName, long BusinessID)
        {
            var rc = new ReturnCode();
            // Writes the current user's row tagged with TypeID, TypeIDName and BusinessID, so that
            // Query(TypeIDName, BusinessID) can later list every log entry for one business
            // record.
            string insertString = @"Insert Into System_OPerationLog (UserID,Summary,IP,TypeID,TypeIDName,BusinessID,OperatorDate) values (@UserID,@Summary,@IP,@TypeID,@TypeIDName,@BusinessID,getdate())";
            try
            {
                var paraList = new ParameterList();
                paraList.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                paraList.addParameter("@ip", SqlDbType.VarChar, 0, SystemUsers.UserHostAddress);
                // summary is sent as NVarChar here, so non-ASCII text keeps its Unicode
                // characters. The other inserts send VarChar.
                paraList.addParameter("@summary", SqlDbType.NVarChar, 0, summary);
                paraList.addParameter("@TypeID", SqlDbType.VarChar, 0, TypeID);
                paraList.addParameter("@TypeIDName", SqlDbType.VarChar, 0, TypeIDName);
                paraList.addParameter("@BusinessID", SqlDbType.BigInt, 0, BusinessID.ToString());

                return DataSource.Execute(insertString, paraList);
            }
            catch (Exception ex)
            {
                rc.Summary = ex.Message;
                rc.Code = -999;
                return rc;
            }
        }
        /// <summary>
        /// 添加日志
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="summary"></param>
        /// <param name="ip">IP</param>
        /// <param name="typeid">TypeID类型</param>
        /// <param name="TypeIDName"></param>
        /// <param name="BusinessID"></param>
        /// <returns></returns>
        public ReturnCode add(string userId, string summary, string ip, string typeid, string TypeIDName, long BusinessID)
        {
            var rc = new ReturnCode();
            // Same columns as the HR overload, but operator and IP are supplied by the caller
            // instead of being read from SystemUsers.
            string insertString = @"Insert Into System_OPerationLog (UserID,Summary,IP,TypeID,TypeIDName,BusinessID,OperatorDate) values (@UserID,@Summary,@IP,@TypeID,@TypeIDName,@BusinessID,getdate())";
            try
            {
                var paraList = new ParameterList();
                paraList.addParameter("@UserID", SqlDbType.BigInt, 0, userId);
                paraList.addParameter("@summary", SqlDbType.VarChar, 0, summary);
                paraList.addParameter("@ip", SqlDbType.VarChar, 0, ip);
                paraList.addParameter("@typeid", SqlDbType.VarChar, 0, typeid);
                paraList.addParameter("@TypeIDName", SqlDbType.VarChar, 0, TypeIDName);
                paraList.addParameter("@BusinessID", SqlDbType.BigInt, 0, BusinessID.ToString());

                return DataSource.Execute(insertString, paraList);
            }
            catch (Exception ex)
            {
                rc.Summary = ex.Message;
                rc.Code = -999;
                return rc;
            }
        }

        /// <summary>
        /// 增加无typeid项
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="summary"></param>
        /// <param name="ip"></param>
        /// <param name="TypeIDName"></param>
        /// <param name="BusinessID"></param>
        /// <returns></returns>
        public ReturnCode add(string userId, string summary, string ip, string TypeIDName, long BusinessID)
        {
            var rc = new ReturnCode();
            // The TypeID column is left out of the insert entirely, so the row gets whatever the
            // table provides for that column.
            string insertString = @"Insert Into System_OPerationLog (UserID,Summary,IP,TypeIDName,BusinessID,OperatorDate) values (@UserID,@Summary,@IP,@TypeIDName,@BusinessID,getdate())";
            try
            {
                var paraList = new ParameterList();
                paraList.addParameter("@UserID", SqlDbType.BigInt, 0, userId);
                paraList.addParameter("@summary", SqlDbType.VarChar, 0, summary);
                paraList.addParameter("@ip", SqlDbType.VarChar, 0, ip);
                paraList.addParameter("@TypeIDName", SqlDbType.VarChar, 0, TypeIDName);
                paraList.addParameter("@BusinessID", SqlDbType.BigInt, 0, BusinessID.ToString());

                return DataSource.Execute(insertString, paraList);
            }
            catch (Exception ex)
            {
                rc.Summary = ex.Message;
                rc.Code = -999;
                return rc;
            }
        }


        /// <summary>
        /// Returns all log rows tagged with this TypeIDName and BusinessID, newest id first, with
        /// the operator's UserName. On an exception the message is shown through
        /// PublicFuction.PopMsg and whatever dt holds, possibly nothing, is returned rather than
        /// the error.
        /// </summary>
        public DataTable Query(string TypeIDName, long BusinessID)
        {
            ReturnCode rc = new ReturnCode();
            DataTable dt = new DataTable();
            string insertString = "Select a.*,b.UserName from System_OperationLog a left join System_users b on a.UserID = b.UserID where TypeIDName = @TypeIDName and BusinessID = @BusinessID  order by  a.id desc ";
            try
            {
                var paraList = new ParameterList();
                paraList.addParameter("@TypeIDName", SqlDbType.VarChar, 0, TypeIDName);
                paraList.addParameter("@BusinessID", SqlDbType.BigInt, 0, BusinessID);

                DataSource.Query(insertString, paraList, dt);
            }
            catch (Exception ex)
            {
                rc.Summary = ex.Message;
                rc.Code = -999;
                PublicFuction.PopMsg(rc);
            }
            return dt;
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int delete(long Id)
        {
            // Id is a long, so the concatenated condition contains only digits and an optional
            // minus sign. The condition is queued on the inherited Parameters before submit runs
            // the delete.
            Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            return submit(OperatorType.Delete);
        }
    }
}

/*
 * Moves data in both directions between a main SQL Server database and its partition databases.
 * Downward syncs read rows from the main database, bulk-copy them into freshly rebuilt
 * <table>_Temp tables inside a partition, and then run a merge stored procedure on that partition.
 * Upward syncs copy partition rows into staging tables on the main database, named
 * <table>_Temp_<dbID> for per-precinct and operator-house copies, and run merge procedures there.
 * The main sync paths use the DataSyncState column in System_Configs as a run lock, setting it to
 * 'Running' before work and back to 'Stoped' afterwards. Last-sync timestamps kept in
 * System_Configs and system_settings decide whether a table is read incrementally or in full.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using BelleRia.Ado;

using System.Net.Sockets;
using System.Drawing;
using Aspose.Cells;

namespace BelleRia.Base
{
    /// <summary>
    /// Holds no state apart from the constant below. Methods either build their own SqlConnection
    /// objects from connection strings or call DataSource without a connection, so one instance can
    /// be reused across calls. Public entry points come in three groups: loops over all partitions
    /// that sum per-partition codes, single-partition syncs that return a ReturnCode, and helpers
    /// that stage data into temp tables. In the staging helpers Code 1 means success and 0 means
    /// failure. DataSyncOneServer uses the reverse convention: it returns 0 on success and 1 on
    /// failure.
    /// </summary>
    public class DBDataSync
    {
        /// <summary>
        /// Suffix that turns a table name into a setting name in system_settings; for example,
        /// System_Roles gives System_Roles_LastSyncTime. getLastSyncDate and setLastSyncDate build
        /// the same suffix inline.
        /// </summary>
        private const string syncSettingNameStr = "_LastSyncTime";

        /// <summary>
        /// 同步所有数据库
        /// </summary>
        /// <returns></returns>
        public int DataSyncAllServer(long userID)
        {
            // The partition list here comes from GetDBAccessUnionAll, while the other loops in
            // this class use GetDBAccessAll. Each stored connection string is encrypted and is
            // decrypted before it is used.
            DBAccess[] dbAccesses = new DBAccessPageUrl().GetDBAccessUnionAll();
            string strMainDBConn = string.Empty;

            int iCodeTotal = 0;
            foreach (DBAccess dbAccess in dbAccesses)
            {
                strMainDBConn = PublicFuction.Decrypt(dbAccess.ConnStr);
                // Skips the entry whose decrypted string is textually identical to the main
                // connection string. A string that points at the same database but is written
                // differently passes this check and is caught later by the DataSource and Database
                // comparison inside DataSyncOneServer.
                if (strMainDBConn != SysConfig.ConnectionString)
                {
                    // The table ID "0" selects every table in GetTableListByTableIDs except the
                    // tax and administrative-area ones. DataSyncOneServer returns Code 1 when a
                    // partition fails or is busy and 0 on success, so with three partitions of
                    // which one cannot be reached the total is 1.
                    ReturnCode returnCode = DataSyncOneServer(strMainDBConn,"0", userID);
                    if (returnCode.Code > 0)
                    {
                        iCodeTotal = iCodeTotal + returnCode.Code;

                    }
                }
            }

            // Runs once per call, after every partition has been processed, against the main
            // connection, even when some partitions reported errors.
            DeleteOperatorHouse();//删除非主服务器房产权限数据

            return iCodeTotal;
        }

        /// <summary>
        /// Pulls operator-house permission rows up from every partition into the main database. It
        /// returns 0 at once unless the current database is flagged as main (IsMainDB 1). Otherwise
        /// it adds 1 to the total for each partition whose OperatorHouseDataSyncFromSubServer call
        /// succeeds. An exception thrown inside the loop ends the loop, and the count reached so
        /// far is returned.
        /// </summary>
        public int OperatorHouseSyncFromAllSubServer(long userID)
        {
            string strSubConn = string.Empty;

            int iCodeTotal = 0;

            BelleRia.Ado.SystemConfigs SCConfigs = new BelleRia.Ado.SystemConfigs();
            SystemConfigsEntity SCC = SCConfigs.GetSystemConfigsByDB();
            // A missing configuration row counts as not main, so the method exits with 0.
            if (SCC == null || SCC.IsMainDB != 1)
            {
                return iCodeTotal;
            }

            try
            {
                ReturnCode returnCode = new ReturnCode();
                returnCode.Code = 100;
                DBAccess[] dbAccesses = new DBAccessPageUrl().GetDBAccessAll();
                DBAccessPageUrl.WriteLog("", "", "开始同步数据库,分区共" + dbAccesses.Length + "个");

                string strPartitionConn = string.Empty;
                StringBuilder strErr = new StringBuilder();
                foreach (DBAccess dbAccess in dbAccesses)
                {
                    // The decrypted string is used to connect. The encrypted original is kept in
                    // strSubConn and appears only in log messages.
                    strPartitionConn = PublicFuction.Decrypt(dbAccess.ConnStr);

                   
                        strSubConn = dbAccess.ConnStr;
                        DBAccessPageUrl.WriteLog("", "", "开始同步分数据库:" + strSubConn);

                        // SCC is reassigned to the partition's own configuration. A partition that
                        // also reports IsMainDB 1, or whose configuration cannot be read, is
                        // logged to DataSyncOK.txt and skipped.
                        SCC = SCConfigs.GetSystemConfigsByDB(strPartitionConn);
                        if (SCC != null && SCC.IsMainDB != 1)
                        {
                            int dbId = SCC.DBPartitionID;

                            // Only positive partition numbers are synced. The number also becomes
                            // part of the staging table name on the main database; for example, 3
                            // gives CRM_OperatorHouse_Temp_3. Zero or negative values are logged
                            // as an error.
                            if (dbId > 0)
                            {
                                returnCode = OperatorHouseDataSyncFromSubServer(strPartitionConn, dbId, userID);
                                if (returnCode.Code > 0)
                                {
                                    iCodeTotal = iCodeTotal + returnCode.Code;
                                }
                                else
                                {
                                    // Each failure is collected with the local time and the
                                    // ReturnCode summary from the staging or merge step.
                                    strErr.Append(DateTime.Now.ToLongTimeString() + ":同步分数据库的房产权限时发生错误,数据库编号:" + dbId);
                                    strErr.AppendLine(",错误信息:" + returnCode.Summary);
                                }
                            }
                            else
                            {
                                DBAccessPageUrl.WriteLog("", "", "", new Exception("分数据库[" + strSubConn + "]的数据库编号有误,编号=" + dbId));
                            }

                           

                        }
                        else
                        {
                            DBAccessPageUrl.WriteLog("DataSyncOK.txt", "", "被同步的服务器为主服务器或获取分数据库配置信息失败,跳过." + strSubConn);

                        }
                        DBAccessPageUrl.WriteLog("", "", "同步分数据库完成:" + strSubConn);
                    
                }

                DBAccessPageUrl.WriteLog("", "", "同步数据库完成");
            }
            catch (Exception fsEx)
            {
            }
            return iCodeTotal;
        }


        /// <summary>
        /// 删除非主服务器房产权限数据
        /// </summary>
        /// <returns></returns>
        public int DeleteOperatorHouse()
        {
          
            // Runs Proc_Delete_MainDBOperatorHouse on the main connection with no parameters and
            // returns the Code that DataSource.RunProc reports. The result table filled by the
            // call is not read.
            SqlConnection conn = new SqlConnection(SysConfig.ConnectionString);
            DataTable dt = new DataTable();
            ReturnCode returnCode = new ReturnCode(); 
            returnCode = DataSource.RunProc(conn, "Proc_Delete_MainDBOperatorHouse", null, dt);
           
           
            return returnCode.Code; 
        }

        /// <summary>
        /// 同步所有子数据库
        /// </summary>
        /// <returns></returns>
        public int DateSyncFromAllSubServerByDBID(long userID)
        {
            // Runs only on a partition database. When the current configuration is missing or
            // marks the database as main, nothing happens and 0 is returned. Otherwise it pushes
            // this partition's Wygl_System_SubPrecinctConfig rows to the main database and returns
            // 1 on success.
            string strSubConn = string.Empty;

            int iCodeTotal = 0;

            BelleRia.Ado.SystemConfigs SCConfigs = new BelleRia.Ado.SystemConfigs();
            SystemConfigsEntity SCC = SCConfigs.GetSystemConfigsByDB();
            if (SCC == null || SCC.IsMainDB == 1)
            {
                return iCodeTotal;
            }

            #region 同步房产权限数据
            try
            {
                StringBuilder strErr = new StringBuilder();
                 
                // The partition's own DBPartitionID identifies it to the merge procedure. The main
                // connection string is read from a system parameter inside
                // PrecinctDataSyncFromSubServerByDBID.
                ReturnCode returnCode = PrecinctDataSyncFromSubServerByDBID(SCC.DBPartitionID, userID);
                if (returnCode.Code > 0)
                {
                    iCodeTotal = iCodeTotal + returnCode.Code;
                }
                else
                {
                    strErr.Append(DateTime.Now.ToLongTimeString() + ":同步分数据库的支付配置信息时发生错误,数据库编号:" + SCC.DBPartitionID);
                    strErr.AppendLine(",错误信息:" + returnCode.Summary);
                }
                // Collected errors are written once, as a single exception, to DataSyncOK.txt.
                if (strErr.Length > 0)
                {
                    DBAccessPageUrl.WriteLog("DataSyncOK.txt", "", "", new Exception(strErr.ToString()));
                }
                DBAccessPageUrl.WriteLog("", "", "同步数据库完成");
            }
            catch (Exception fsEx)
            {
                // Exceptions are logged with their message and stack trace, and the method still
                // returns the count, which is 0 in that case.
                DBAccessPageUrl.WriteLog("DataSyncOK.txt", "", "", new Exception("从分数据库[" + SCC.DBPartitionID + "]同步分数据库的支付配置信息时发生错误,异常信息:" + fsEx.Message + fsEx.StackTrace));

            }
            #endregion

          
           
            return iCodeTotal;
        }

        /// <summary>
        /// 同步所有子数据库
        /// </summary>
        /// <returns></returns>
        public int DateSyncFromAllSubServer(long userID)
        {
            // Main-database job that pulls house, customer, operator-house and call-center data up
            // from every partition. It requires IsMainDB 1 and takes the run lock with
            // StartPrecinctDataSyncFromAllSub. Each successful sub-step adds 1 to the result. For
            // example, a partition with two precincts where every step succeeds contributes 2 × 2
            // + 1 + 1 = 6.
            string strSubConn = string.Empty;

            int iCodeTotal = 0;

            BelleRia.Ado.SystemConfigs SCConfigs = new BelleRia.Ado.SystemConfigs();
            SystemConfigsEntity SCC = SCConfigs.GetSystemConfigsByDB();
            if (SCC == null || SCC.IsMainDB != 1)
            {
                return iCodeTotal;
            }

            // If the lock is held, the method returns 0 before touching any partition. The finally
            // block below is not reached on this path, so the lock held by the other run stays in
            // place.
            if (!StartPrecinctDataSyncFromAllSub()) return iCodeTotal;

            try
            {

                ReturnCode returnCode = new ReturnCode();
                returnCode.Code = 100;
                BelleRia.Ado.SystemParamValue sp = new BelleRia.Ado.SystemParamValue();

                #region 同步房产客户信息
                try
                {
                    // The sync interval in days comes from a system parameter. IsAllowSyncFromSub
                    // raises values below 1 to 1.
                    int syncInterDay = PublicFuction.CNullToInt(sp.GetParamValue(90100585005, 1));//获取同步间隔时间

                    // Uses GetDBAccessAll, the same partition list as the operator-house job.
                    DBAccess[] dbAccesses = new DBAccessPageUrl().GetDBAccessAll();
                    DBAccessPageUrl.WriteLog("", "", "开始同步数据库,分区共" + dbAccesses.Length + "个");

                    string strPartitionConn = string.Empty;
                    StringBuilder strErr = new StringBuilder();
                    foreach (DBAccess dbAccess in dbAccesses)
                    {
                        strPartitionConn = PublicFuction.Decrypt(dbAccess.ConnStr);


                        strSubConn = dbAccess.ConnStr;
                        DBAccessPageUrl.WriteLog("", "", "开始同步分数据库:" + strSubConn);
                        SCC = SCConfigs.GetSystemConfigsByDB(strPartitionConn);
                        if ( SCC != null && SCC.IsMainDB != 1)
                        {
                            int dbId = SCC.DBPartitionID;

                            // Checked per partition against that partition's own last-sync times.
                            // With an interval of 2, a partition synced yesterday is skipped,
                            // while one synced two days ago is processed.
                            bool isAllowSync = IsAllowSyncFromSub(strPartitionConn, syncInterDay);

                            if (!isAllowSync)
                            {
                                DBAccessPageUrl.WriteLog("DataSyncOK.txt", "", "被同步的服务器不需要同步,跳过." + syncInterDay + "," + strSubConn);
                                // continue skips every remaining step for this partition,
                                // including the completion log line below.
                                continue;
                            }

                            if (dbId > 0)
                            {
                                // 同步房产信息与客户信息
                                DataTable dt = GetPrecinctID(strPartitionConn);
                                // GetPrecinctID lists the partition's active top-level houses.
                                // Each ID drives one house sync followed by one customer sync.
                                if (dt != null)
                                {
                                    for (int j = 0; j < dt.Rows.Count; j++)
                                    {
                                        // The ID is read as a 64-bit value and passed on as the
                                        // precinct whose house subtree and customers are copied.
                                        long id = PublicFuction.CNullToInt64(dt.Rows[j]["ID"]);

                                        // House data is staged and merged first, then customer
                                        // data for the same precinct. A failure in one is
                                        // recorded, and the other still runs. Both use the
                                        // partition number in their staging table names, so
                                        // different partitions write to different staging tables.
                                        returnCode = PrecinctDataSyncFromSubServer(strPartitionConn, dbId, userID, id);
                                        if (returnCode.Code > 0)
                                        {
                                            iCodeTotal = iCodeTotal + returnCode.Code;
                                        }
                                        else
                                        {
                                            strErr.Append(DateTime.Now.ToLongTimeString() + ":同步分数据库的房产信息时发生错误,数据库编号:" + dbId);
                                            strErr.AppendLine(",错误信息:" + returnCode.Summary);
                                        }

                                        returnCode = CustomerDataSyncFromSubServer(strPartitionConn, dbId, userID, id);
                                        if (returnCode.Code > 0)
                                        {
                                            iCodeTotal = iCodeTotal + returnCode.Code;
                                        }
                                        else
                                        {
                                            strErr.Append(DateTime.Now.ToLongTimeString() + ":同步分数据库的客户信息时发生错误,数据库编号:" + dbId);
                                            strErr.AppendLine(",错误信息:" + returnCode.Summary);
                                        }

                                        // Pauses one second after each precinct, so a partition
                                        // with 60 active precincts spends at least one minute
                                        // sleeping.
                                        Thread.Sleep(1000);
                                    }

                                    // Stamps the partition's own PrecinctLastSyncDateTime and
                                    // CustomerLastSyncDateTime with its current time once the
                                    // precinct loop ends, even when some precincts failed.
                                    // IsAllowSyncFromSub measures the interval from these values
                                    // on the next run.
                                    UpdatePrecinctAndCustomerSyncDateTimeBySub(strPartitionConn);
                                   
                                }
                                // 同步房产权限
                                returnCode = OperatorHouseDataSyncFromSubServer(strPartitionConn, dbId, userID);
                                // On success the partition's CRM_OperatorHouse_LastSyncTime is set
                                // again; OperatorHouseDataSync already set it once during staging.
                                if (returnCode.Code > 0)
                                {
                                    iCodeTotal = iCodeTotal + returnCode.Code;
                                    setLastSyncDate(strPartitionConn, "CRM_OperatorHouse");
                                }
                                else
                                {
                                    strErr.Append(DateTime.Now.ToLongTimeString() + ":同步分数据库的房产权限时发生错误,数据库编号:" + dbId);
                                    strErr.AppendLine(",错误信息:" + returnCode.Summary);
                                }

                                // 同步呼叫中心人员房产权限
                                returnCode = CallCenterDataSyncFromSubServer(strPartitionConn, dbId, userID);
                                // Call-center permissions follow operator-house permissions. A
                                // failure here is only recorded and does not stop later
                                // partitions.
                                if (returnCode.Code > 0)
                                {
                                    iCodeTotal = iCodeTotal + returnCode.Code;
                                }
                                else
                                {
                                    strErr.Append(DateTime.Now.ToLongTimeString () + ":给呼叫中心的人添加分数据库的房产权限时发生错误,数据库编号:" + dbId);
                                    strErr.AppendLine(",错误信息:" + returnCode.Summary);
                                }
                            }
                            else
                            {
                                // A partition number of 0 or below skips every data step for that
                                // partition and is logged as an error.
                                DBAccessPageUrl.WriteLog("", "", "", new Exception("分数据库[" + strSubConn + "]的数据库编号有误,编号=" + dbId));
                            }

                        }
                        else
                        {
                            DBAccessPageUrl.WriteLog("DataSyncOK.txt", "", "被同步的服务器为主服务器或获取分数据库配置信息失败,跳过." + strSubConn);

                        }
                        DBAccessPageUrl.WriteLog("", "", "同步分数据库完成:" + strSubConn);
                    }

                    // The main database's own sync timestamps advance only when no step on any
                    // partition failed; a single error leaves them unchanged.
                    // StartPrecinctDataSyncFromAllSub later forces the lock free once these
                    // timestamps fall more than one day behind.
                    if (strErr.Length > 0)
                    {
                        DBAccessPageUrl.WriteLog("DataSyncOK.txt", "", "", new Exception(strErr.ToString()));
                    }
                    else
                    {
                        // 修改同步日期
                        UpdatePrecinctAndCustomerSyncDateTime();
                    }
                    DBAccessPageUrl.WriteLog("", "", "同步数据库完成");
                }
                catch (Exception fsEx)
                {
                    // An exception from any partition ends the whole loop, so the remaining
                    // partitions are not processed in this run. The finally block below still
                    // releases the lock.
                    DBAccessPageUrl.WriteLog("DataSyncOK.txt", "", "", new Exception("从分数据库[" + strSubConn + "]同步项目客户信息时发生未知错误,异常信息:" + fsEx.Message + fsEx.StackTrace));
                }
                #endregion
            }
            finally
            {
                 // Releases the lock on every path after it was taken, including exceptions.
                 StopPrecinctDataSyncFromAllSub(); 
            }
            return iCodeTotal;
        }

        /// <summary>
        /// 获取分数据库编号
        /// </summary>
        /// <param name="constr"></param>
        /// <returns></returns>
        public int GetSubServerID(string constr)
        {
            // Reads System_Configs through the given connection and returns DBPartitionID from the
            // first row, or 0 when the table is empty.
            SqlConnection conn = new SqlConnection(constr);
            string sql = "select * from System_Configs";
            DataTable dt = new DataTable();
            DataSource.Query(conn, sql, null, dt);
            if (dt.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt(dt.Rows[0]["DBPartitionID"]);
            }
            return 0;
        }

        // 开始同步
        private bool StartDataSyncFromAllSub()
        {
            // Claims the run lock in one batch. Only when the state is exactly 'Stoped' is it
            // switched to 'Running' and 1 selected. A NULL state returns 0 here, unlike the other
            // lock checks in this class. The query runs through DataSource.Query without an
            // explicit connection.
            bool result = false;

            string sql = @"if exists (select 1 from  System_Configs where DataSyncState='Stoped') 
            begin 
                update System_Configs set DataSyncState='Running'
                select 1
            end
            else 
            begin 
                select 0
            end ";

            DataTable dt = new DataTable();
            ReturnCode returnCode = DataSource.Query(sql, null, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Only a first-column value of 1 counts as acquired. An empty result or any other
                // value leaves result false.
                if (PublicFuction.CNullToInt(dt.Rows[0][0]) == 1)
                {
                    result = true;
                    DBAccessPageUrl.WriteLog("", "", "修改同步状态");
                }

            }
            
            return result;
        }

        // 停止同步
        private bool StopDataSyncFromAllSub()
        {
            // Sets every System_Configs row to 'Stoped' and reports success when the Code is
            // positive.
            string sql = @"update System_Configs set DataSyncState='Stoped'";
            ReturnCode returnCode = DataSource.Execute(sql, null);
            return returnCode.Code > 0;
        }


        // 开始项目数据同步
        private bool StartPrecinctDataSyncFromAllSub()
        {
            // Same claim as StartDataSyncFromAllSub, with two additions: a NULL state counts as
            // 'Stoped', and a stale lock is forcibly released first. For example, if
            // PrecinctLastSyncDateTime lies two calendar days back, DATEDIFF gives 2, which is
            // greater than 1, so a leftover 'Running' is reset and reclaimed. One day back gives
            // 1, and the lock is respected.
            bool result = false;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("DECLARE @PrecinctLastSyncDateTime DATETIME,@CustomerLastSyncDateTime DATETIME,@DiffPrecinctDay INT,@DiffCustomerDay INT ");
            sb.AppendLine("SELECT @PrecinctLastSyncDateTime=PrecinctLastSyncDateTime,@CustomerLastSyncDateTime=CustomerLastSyncDateTime FROM dbo.System_Configs");
            // NULL timestamps are treated as now, which gives a difference of 0, so a database
            // that has never synced does not trigger the forced release.
            sb.AppendLine("SELECT @PrecinctLastSyncDateTime=ISNULL(@PrecinctLastSyncDateTime,GETDATE()),@CustomerLastSyncDateTime=ISNULL(@CustomerLastSyncDateTime,GETDATE())");
            sb.AppendLine("SELECT @DiffPrecinctDay=DATEDIFF(DAY,@PrecinctLastSyncDateTime,GETDATE()),@DiffCustomerDay=DATEDIFF(DAY,@CustomerLastSyncDateTime,GETDATE())");
            sb.AppendLine("IF(@DiffPrecinctDay > 1 OR @DiffCustomerDay > 1)");
            sb.AppendLine("BEGIN");
            sb.AppendLine("     UPDATE System_Configs set DataSyncState='Stoped'");
            sb.AppendLine("END");
            sb.AppendLine("if exists (select 1 from System_Configs where isnull(DataSyncState,'Stoped')='Stoped') ");
            sb.AppendLine("BEGIN");
            sb.AppendLine("     update System_Configs set DataSyncState='Running' ");
            sb.AppendLine("     select 1");
            sb.AppendLine("END");
            sb.AppendLine("else");
            sb.AppendLine("BEGIN");
            sb.AppendLine("     select 0");
            sb.AppendLine("END");

            DataTable dt = new DataTable();
            ReturnCode returnCode = DataSource.Query(sb.ToString(), null, dt);

            if (dt != null && dt.Rows.Count > 0)
            {
                if (PublicFuction.CNullToInt(dt.Rows[0][0]) == 1)
                {
                    result = true;
                    DBAccessPageUrl.WriteLog("", "", "修改同步状态");
                }

            }

            return result;
        }

        /// <summary>
        /// Identical to StopDataSyncFromAllSub. It is called in the finally block of
        /// DateSyncFromAllSubServer.
        /// </summary>
        private bool StopPrecinctDataSyncFromAllSub()
        {
            string sql = @"update System_Configs set DataSyncState='Stoped'";
            ReturnCode returnCode = DataSource.Execute(sql, null);
            return returnCode.Code > 0;
        }

        /// <summary>
        /// 判定从服务器是否需要从主服务器同步数据
        /// </summary>
        /// <param name="strSubConn"></param>
        /// <param name="diffDay"></param>
        /// <returns></returns>
        private bool IsAllowSyncFromSub(string strSubConn,int diffDay)
        {
            // Runs on the partition and returns true when its precinct or customer last-sync time
            // lies at least diffDay calendar days back. DATEDIFF(DAY) counts midnight crossings,
            // so with diffDay 1 a sync at 23:00 is due again at 00:05 the next day. A NULL
            // timestamp becomes the current time, which gives 0 days and therefore false.
            bool result = false;

            // Values below 1 are raised to 1. With a threshold of 0, the test 0 >= 0 would make
            // every partition due on every run.
            if (diffDay < 1)
            {
                diffDay = 1;
            }

            string sql = @"DECLARE @PrecinctLastSyncDateTime DATETIME,@CustomerLastSyncDateTime DATETIME,@DiffPrecinctDay INT,@DiffCustomerDay INT
                            SELECT @PrecinctLastSyncDateTime=PrecinctLastSyncDateTime,@CustomerLastSyncDateTime=CustomerLastSyncDateTime FROM dbo.System_Configs WITH(NOLOCK)
                            SELECT @PrecinctLastSyncDateTime=ISNULL(@PrecinctLastSyncDateTime,GETDATE()),@CustomerLastSyncDateTime=ISNULL(@CustomerLastSyncDateTime,GETDATE())
                            SELECT @DiffPrecinctDay=DATEDIFF(DAY,@PrecinctLastSyncDateTime,GETDATE()),@DiffCustomerDay=DATEDIFF(DAY,@CustomerLastSyncDateTime,GETDATE())
                            SELECT @DiffDay=ISNULL(@DiffDay,1)
                            IF(@DiffPrecinctDay >= @DiffDay OR @DiffCustomerDay >= @DiffDay)
                            BEGIN
	                            SELECT 1
                            END
                            ELSE
                            BEGIN
	                            SELECT 0
                            END
                            ";

            // @DiffDay is passed as a parameter, and the batch also replaces a NULL value with 1.
            ParameterList pl = new ParameterList();
            pl.addParameter("@DiffDay", SqlDbType.Int, 0, diffDay);

            SqlConnection conn = new SqlConnection(strSubConn);
            DataTable dt = new DataTable();
            ReturnCode returnCode = DataSource.Query(conn, sql, pl, dt);

            // Any result other than a first-column 1 reads as not due.
            if (dt != null && dt.Rows.Count > 0)
            {
                if (PublicFuction.CNullToInt(dt.Rows[0][0]) == 1)
                {
                    result = true;
                }

            }

            return result;
        }

        /// <summary>
        /// Stamps both the precinct and the customer last-sync time with the partition server's
        /// current time. DateSyncFromAllSubServer calls it after each partition's precinct loop.
        /// </summary>
        public ReturnCode UpdatePrecinctAndCustomerSyncDateTimeBySub(string strSubConn)
        {
            SqlConnection conn = new SqlConnection(strSubConn);
            string sql = @"Update System_Configs set PrecinctLastSyncDateTime = getdate(),CustomerLastSyncDateTime = getdate()";
            return DataSource.Execute(conn, sql, null);
        }

        // 开始数据同步
        private ReturnCode StartDataSyncFromSub(string strSubConn)
        {
            // Per-partition lock claim used by the tax and administrative-area syncs. A NULL or
            // 'Stoped' state becomes 'Running'. When another run holds the lock, Code is set to
            // -1, and when the batch throws, Code is -100; callers test for these negative values.
            // After a successful claim, the ReturnCode from DataSource.Query is returned
            // unchanged.
            SqlConnection conn = new SqlConnection(strSubConn);
            ReturnCode returnCode = new ReturnCode();
            string sql = @"if exists (select 1 from System_Configs where isnull(DataSyncState,'Stoped')='Stoped')
            begin 
                update System_Configs set DataSyncState='Running' 
                select 1
            end
            else 
            begin 
                select 0
            end ";
            try
            {
                DataTable dt = new DataTable();
                returnCode = DataSource.Query(conn, sql, null, dt);
                if (dt != null && dt.Rows.Count > 0)
                {
                    if (PublicFuction.CNullToInt(dt.Rows[0][0]) == 1)
                    {
                        DBAccessPageUrl.WriteLog("", "", "修改同步状态");
                    }
                    else
                    {
                        DBAccessPageUrl.WriteLog("DataSyncOK.txt", HideConnPassword(strSubConn), "分区数据库服务器正在同步中，不能重复执行！");
                        returnCode.Code = -1;
                        returnCode.Summary = "分区数据库服务器正在同步中，不能重复执行";
                    }

                }
            }
            catch (Exception e)
            {
                returnCode.Code = -100;
                returnCode.Summary = "数据库脚本运行失败,原因请查看具体日志";
                DBAccessPageUrl.WriteLog("", "", "修改同步状态失败:" + e.Message);
            }
            return returnCode;
        }

        // 停止数据同步
        private bool StopDataSyncFromSub(string strSubConn)
        {
            // Releases the partition lock by setting every System_Configs row there to 'Stoped'.
            // Callers run it on both error and success paths.
            SqlConnection conn = new SqlConnection(strSubConn);
            string sql = @"update System_Configs set DataSyncState='Stoped' ";
            ReturnCode returnCode = DataSource.Execute(conn, sql, null);
            return returnCode.Code > 0;
        }

        /// <summary>
        /// 数据表结构同步
        /// </summary>
        /// <param name="connectStr">需要同步的数据库连接</param>
        /// <param name="tableIDs">需要同步的数据：逗号分割，如需要同步组织机构和人员信息，则设置为1010,1020.0表示全部同步</param>
        /// <returns></returns>
        public ReturnCode DataSyncOneServer(string connectStr, string tableIDs, long userID)
        {
            // Pushes selected main-database tables down to one partition. The steps run in order:
            // reject the main database itself, open the partition to prove it is reachable, take
            // its lock with StartDataSyncWithJudge, stage each table into <table>_Temp on the
            // partition, run the merge procedure there, and record per-table sync times. Code 0
            // means success or nothing to do. Code 1 means failure, with the reason in Summary and
            // in System_OperationLog.
            ReturnCode returnCode = new ReturnCode();
            SqlConnection connection = null;
            SqlConnection mainConn = null;
            try
            {
                connection = new SqlConnection(connectStr);
                mainConn = new SqlConnection(SysConfig.ConnectionString);
                // The comparison uses the server and database that SqlConnection parses, so
                // differently written strings for the same database are still recognized. This
                // return happens before any lock is taken.
                if (connection.DataSource == mainConn.DataSource && connection.Database == mainConn.Database)
                {
                    returnCode.Code = 0;
                    returnCode.Summary = "被同步数据库为主服务器，则不需要同步";
                    return returnCode;
                }

                // Opening here only proves the partition is reachable. A failure is logged to
                // DataSyncError.txt and the operation log and returns Code 1 without touching the
                // lock.
                connection.Open();
            }
            catch (Exception e)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "连接分区数据库服务器失败！", e);
                ErrorLog(userID, "数据同步：连接分区数据库服务器失败" + GetDbName(connectStr));
                returnCode.Code = 1;
                returnCode.Summary = e.Message;
                return returnCode;
            }

            // The lock also counts as free when it has been 'Running' since an earlier calendar
            // day. A run that ended without releasing it therefore blocks further syncs only until
            // midnight.
            if (!StartDataSyncWithJudge(connectStr))
            {
                DBAccessPageUrl.WriteLog("DataSyncOK.txt", HideConnPassword(connectStr), "分区数据库服务器正在同步中，不能重复执行！");
                ErrorLog(userID, "数据同步：分区数据库服务器正在同步中" + GetDbName(connectStr));
                returnCode.Code = 1;
                returnCode.Summary = "分区数据库服务器正在同步中，不能重复执行！";
                return returnCode;
            }

            // The table list depends on the IDs and, for the material and house tables, on whether
            // the partition connection string is registered in System_DBModule.
            List<string> lstTableName = GetTableListByTableIDs(tableIDs, connectStr);

            // One timestamp is taken, so the per-table incremental choice and the procedure choice
            // below both see the same hour.
            DateTime serverNow = System.DateTime.Now;//当前服务器时间

            foreach (string tableItem in lstTableName)
            {
                string tableName = tableItem;

                // This flag is passed to InsertDataToTemp as its identity argument. The three
                // tables set to false below are therefore bulk-copied without IDENTITY_INSERT.
                // Whether a table is read in full or incrementally depends only on lastSyncDate
                // and dateType.
                bool isQueryUpdate = true;//#1# select语句是否需要include lastSyncDate条件：true/false
                string lastSyncDate = string.Empty;
                int dateType = 0;//#2# 0=最后更新时间，1=创建时间及操作时间，2=创建时间及修改时间，3=更新权限时间，4=只包括创建时间，5=只包括修改时间
                {
                    if (tableName == "System_UserPermission" || tableName == "System_RoleUser" || tableName == "System_RoleRight")//#1#选择性的更新数据
                        isQueryUpdate = false;

                    // Incremental reads apply only during hours 8 through 20, that is 08:00 to
                    // 20:59. For example, at 14:00 System_Roles uses dateType 2 with its own
                    // System_Roles_LastSyncTime, while at 22:00 lastSyncDate stays empty and the
                    // whole table is read.
                    if (serverNow.Hour < 21 && serverNow.Hour > 7)//#2#如果时间是白天时间 则更新被操作的数据
                    {
                        //System_Department System_UserDepartment 是操作时间 User是更新时间 
                        if (tableName == "System_Department" || tableName == "System_UserDepartment")
                        {
                            dateType = 1;
                            lastSyncDate = getLastSyncDate(connectStr, tableName);
                        }
                        else if (tableName == "System_Roles")
                        {
                            dateType = 2;
                            lastSyncDate = getLastSyncDate(connectStr, tableName);
                        }
                        else if (tableName == "System_UserPermission")
                        {
                            dateType = 3;
                            lastSyncDate = getLastSyncDate(connectStr, tableName);
                        }
                        else if (tableName == "CRM_OperatorHouse")
                        {
                            dateType = 4;
                            lastSyncDate = getLastSyncDate(connectStr, tableName);
                        }
                    }
                    // System_Users is incremental at any hour. Its date comes from
                    // System_Configs.SystemDataLastSyncDateTime on the partition, and dateType
                    // stays 0, so rows are filtered on LastUpdateDateTime.
                    if (tableName == "System_Users")//专门同步
                    {
                        lastSyncDate = getLastSyncDate(connectStr);
                    }
                }

                // Reads from the main database and writes into the partition; precinctID 0 keeps
                // the staging name as <table>_Temp. Any result other than 1 releases the lock and
                // stops the sync. Tables staged earlier in this loop are left in place.
                returnCode = InsertDataToTemp(SysConfig.ConnectionString, connectStr, tableName, isQueryUpdate, lastSyncDate, 0, 0, dateType);
                if (returnCode.Code != 1)
                {
                    StopDataSyncFromSub(connectStr);
                    returnCode.Code = 1;
                    DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), returnCode.Summary, new Exception("从源数据库获取数据并备份到目标数据库的临时表出错"));
                    ErrorLog(userID, "数据同步：从源数据库获取数据并备份到目标数据库的临时表出错，" + returnCode.Summary + GetDbName(connectStr));
                    return returnCode;
                }
                // Reset after every table, so the Code returned later reflects only the merge
                // step.
                returnCode.Code = 0;
                returnCode.Summary = "";
            }

            #region  同步数据】ms
            String paraServerName = "MainServer_" + mainConn.Database;
            String procName = "System_DataSyncFromMainServerByWebNoDelete";
            // From 21:00 to 07:59 the full procedure runs. During the day the NoDelete variant is
            // used, alongside the incremental reads chosen above.
            if (serverNow.Hour >= 21 || serverNow.Hour <= 7)
                procName = "System_DataSyncFromMainServerByWeb";

            SqlCommand cmd = new SqlCommand(procName, connection);
            cmd.CommandType = CommandType.StoredProcedure;
            // The raw ID list goes to the procedure as NVARCHAR(MAX) (size -1), so it receives the
            // same selection that chose the staging tables.
            cmd.Parameters.Add("@TableIDs", SqlDbType.NVarChar, -1).Value = tableIDs;
            cmd.Parameters.Add("@UserID", SqlDbType.BigInt, 8).Value = userID;
            // 12000 seconds, that is 200 minutes.
            cmd.CommandTimeout = 12000;
            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                int iCode = cmd.ExecuteNonQuery();
                // The success log uses the masked connection string and parameter list. ErrorLog
                // then writes a System_OperationLog entry even on success.
                DBAccessPageUrl.WriteLog("DataSyncOK.txt", HideConnPassword(connectStr), "exec " + procName + " " + GetParametersExecStr(cmd.Parameters));

                ErrorLog(userID, "数据同步：同步成功" + GetDbName(connectStr));
                returnCode.Code = 0;
                returnCode.Summary = "";

                // Per-table sync times are written to the partition only after the merge has
                // succeeded. A failed merge therefore makes the next daytime run read the same
                // time window again.
                foreach (string tableItem in lstTableName)
                {
                    string tableName = tableItem;

                    setLastSyncDate(connectStr, tableName);               
                }
                return returnCode;
            }
            catch (Exception e)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "exec " + procName + " " + GetParametersExecStr(cmd.Parameters), e);
                ErrorLog(userID, "数据同步：执行存储过程失败，" + e.Message + GetDbName(connectStr));
                returnCode.Code = 1;
                returnCode.Summary = e.Message;
                return returnCode;
            }
            finally
            {
                // Releases the lock on success and failure alike. Without this release, the next
                // run would be blocked until the lock ages past midnight.
                StopDataSyncFromSub(connectStr);

                if (connection != null && connection.State == ConnectionState.Open)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
            #endregion
        }

        /// <summary>
        /// 执行数据库存储过程
        /// </summary>
        /// <param name="connectStr">数据库连接字符串</param>
        /// <param name="procName">获取数据库源的存储过程名</param>
        /// <param name="lstParam">存储过程所需的参数列表</param>
        /// <param name="userID">当前操作的核心系统拥护ID</param>
        /// <returns></returns>
        public ReturnCode DataSyncServer(string connectStr, string procName, List<SqlParameter> lstParam, long userID)
        {
            // Runs a named stored procedure on a partition and passes it the server, database name
            // and login of SysConfig.ConnectionString. Returns Code 1 on success or when the
            // partition is the main database itself, and Code 0 with a Summary on failure. Unlike
            // DataSyncOneServer, it takes no lock.
            ReturnCode returnCode = new ReturnCode();

            SqlConnection connection = null;
            SqlConnection mainConn = null;
            try
            {
                connection = new SqlConnection(connectStr);
                mainConn = new SqlConnection(SysConfig.ConnectionString);
            }
            catch (Exception e)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "连接分区数据库服务器失败！", e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }

            // Unlike DataSyncOneServer, the same-database case reports Code 1, so looping callers
            // count it as a success.
            if (connection.DataSource == mainConn.DataSource && connection.Database == mainConn.Database)
            {
                returnCode.Code = 1;
                return returnCode;
            }

            // The login is extracted by GetUIDPWD. When the main connection string uses other key
            // names, both entries are empty strings.
            string[] strUP = GetUIDPWD(mainConn.ConnectionString);

            #region  同步数据】ms
            // @ServerName is built as MainServer_ followed by the main database name; for a
            // database named Core it is MainServer_Core.
            String paraServerName = "MainServer_" + mainConn.Database;
            SqlCommand cmd = new SqlCommand(procName, connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ServerName", SqlDbType.VarChar, 2000).Value = paraServerName;
            cmd.Parameters.Add("@DataSource", SqlDbType.NVarChar, 4000).Value = mainConn.DataSource;
            cmd.Parameters.Add("@DataBase", SqlDbType.NVarChar, 200).Value = mainConn.Database;
            cmd.Parameters.Add("@UserName", SqlDbType.VarChar, 200).Value = strUP[0];
            cmd.Parameters.Add("@Password", SqlDbType.VarChar, 200).Value = strUP[1];
            cmd.Parameters.Add("@UserID", SqlDbType.BigInt, 8).Value = userID;
            // Extra parameters are appended after the six fixed ones and are attached to this
            // command.
            if (lstParam != null)
            {
                foreach (SqlParameter p in lstParam)
                {
                    cmd.Parameters.Add(p);
                }
            }

            // 6000 seconds, that is 100 minutes.
            cmd.CommandTimeout = 6000;
            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                int iCode = cmd.ExecuteNonQuery();
                // The logged exec line masks @Password through GetParametersExecStr.
                DBAccessPageUrl.WriteLog("DataSyncOK.txt", HideConnPassword(connectStr), "exec " + procName + GetParametersExecStr(cmd.Parameters));
                returnCode.Code = 1;
                return returnCode;
            }
            catch (Exception e)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "exec " + procName + GetParametersExecStr(cmd.Parameters), e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }
            finally
            {
                if (connection != null && connection.State == ConnectionState.Open)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
            #endregion
        }

        /// <summary>
        /// Runs System_DataSync_InspectDoWarn on every partition other than the main one and
        /// returns how many runs succeeded, since DataSyncServer reports 1 per success. For
        /// example, with four partitions of which one fails, the result is 3.
        /// </summary>
        public int DataSync_InspectDoWarn(long userID)
        {
            int iCodeTotal = 0;
            DBAccess[] dbAccesses = new DBAccessPageUrl().GetDBAccessAll();
            string strMainDBConn = string.Empty;

            foreach (DBAccess dbAccess in dbAccesses)
            {
                strMainDBConn = PublicFuction.Decrypt(dbAccess.ConnStr);
                // Skips entries textually equal to the main connection string. The same database
                // written differently reaches DataSyncServer, which returns 1, so it is counted.
                if (strMainDBConn != SysConfig.ConnectionString)
                {
                    ReturnCode returnCode = DataSyncServer(strMainDBConn, "System_DataSync_InspectDoWarn", null, userID);
                    if (returnCode.Code > 0)
                    {
                        iCodeTotal = iCodeTotal + returnCode.Code; ;
                    }
                }
            }
            return iCodeTotal;
        }

        /// <summary>
        /// Extracts the user ID and password from a connection string. Each pattern needs a
        /// semicolon before the key and another after the value, so a key at the very start, or a
        /// final value without a trailing semicolon, yields an empty string. For example,
        /// "Server=s;UId=abc;Pwd=xyz;" gives { "abc", "xyz" }. Single quotes around a value are
        /// left out of the match.
        /// </summary>
        private String[] GetUIDPWD(String ConnectionString)
        {
            String uid = Regex.Match(ConnectionString, @"(?<=;\s*(UId|User Id)\s*\=\s*'?)[^'\s].+?(?='?\s*;\s*)", RegexOptions.IgnoreCase).Value;//数据库登录名
            String pwd = Regex.Match(ConnectionString, @"(?<=;\s*(Pwd|Password)\s*\=\s*'?)[^'\s].+?(?='?\s*;\s*)", RegexOptions.IgnoreCase).Value;//登录密码

            return new String[] { uid, pwd };
        }

        private String GetParametersExecStr(SqlParameterCollection ps)
        {
            String exec = "";
            for (int i = 0; i < ps.Count; i++)
            {
                if (ps[i].ParameterName.ToLower() == "@password")
                    exec += ps[i].ParameterName + "='***',";
                else
                    exec += ps[i].ParameterName + "='" + ps[i].Value + "',";
            }
            return exec.TrimEnd(',');
        }

        // 隐藏连接字符串中的密码,用于写日志
        private string HideConnPassword(string connStr)
        {
            // Masks the value after Pwd= or Password=, in any letter case, up to the next
            // semicolon; "Server=s;Pwd=xyz;" becomes "Server=s;Pwd=***;". Null or empty input is
            // returned as it is.
            if (string.IsNullOrEmpty(connStr))
            {
                return connStr;
            }
            return Regex.Replace(connStr, @"((Pwd|Password)\s*=\s*)[^;]*", "$1***", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 分数据库同步到主数据库，每同步一个项目的数据与客户数据调用一次
        /// </summary>
        /// <param name="connectStr"></param>
        /// <param name="dbID"></param>
        /// <param name="userID"></param>
        /// <param name="precinctID"></param>
        /// <returns></returns>
        public ReturnCode PrecinctDataSyncFromSubServer(string connectStr, int dbID, long userID, long precinctID)
        {
            // Copies one precinct's house data from a partition into the main database.
            // PrecinctDataSync stages the partition rows into <table>_Temp_<dbID> tables on the
            // main database, and System_PrecinctDataSyncFromSubServerByWeb then merges them there.
            // Code 1 means both steps succeeded. A staging failure is returned exactly as
            // PrecinctDataSync reported it.
            ReturnCode returnCode = new ReturnCode();

            SqlConnection conn = null;

            try
            {
                // Creating the SqlConnection does not open it. The connection opens only just
                // before the merge procedure, after staging has finished on its own connections.
                conn = new SqlConnection(SysConfig.ConnectionString);
            }
            catch (Exception e)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "连接分区数据库服务器失败！", e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }
            try
            {
                setOperateLog(conn, userID, dbID, "PrecinctID:" + precinctID + "->Start exec System_PrecinctDataSyncFromSubServerByWeb");
                // IsWappay 0 stages the room, house and precinct rows as well as the sub-precinct
                // configuration.
                returnCode = PrecinctDataSync(connectStr, SysConfig.ConnectionString, 0, precinctID, dbID);
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
                #region  同步数据
                SqlCommand cmd = new SqlCommand("System_PrecinctDataSyncFromSubServerByWeb", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@DBID", SqlDbType.NVarChar, -1).Value = dbID;
                cmd.Parameters.Add("@PrecinctID", SqlDbType.BigInt, 0).Value = precinctID;
                cmd.Parameters.Add("@UserID", SqlDbType.BigInt, 8).Value = userID;
                // 1800 seconds, that is 30 minutes, for each precinct's merge.
                cmd.CommandTimeout = 1800;
                if (conn.State == ConnectionState.Closed) conn.Open();
                int result = cmd.ExecuteNonQuery();
                returnCode.Code = 1;
                setOperateLog(conn, userID, dbID, "PrecinctID:" + precinctID + "->End exec System_PrecinctDataSyncFromSubServerByWeb");
                DBAccessPageUrl.WriteLog("DataSyncOK.txt", HideConnPassword(connectStr), "PrecinctID:" + precinctID + "->exec System_PrecinctDataSyncFromSubServerByWeb");
                return returnCode;
                #endregion
            }
            catch (Exception e)
            {
                // The operation log receives the message after GetReplacedMessage, while the file
                // log receives the full exception.
                setOperateLog(conn, userID, dbID, "PrecinctID:" + precinctID + "->exec System_PrecinctDataSyncFromSubServerByWeb:" + new PublicFrame().GetReplacedMessage(e.Message));
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "PrecinctID:" + precinctID + "->exec System_PrecinctDataSyncFromSubServerByWeb", e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }
            finally
            {
                // The finally entry is written on every path, including success, and always goes
                // to DataSyncError.txt.
                setOperateLog(conn, userID, dbID, "PrecinctID:" + precinctID + "->Finally exec System_PrecinctDataSyncFromSubServerByWeb");
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "PrecinctID:" + precinctID + "->Finally exec System_PrecinctDataSyncFromSubServerByWeb");
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

        }
        /// <summary>
        /// 同步操作员房产权限，系统调用
        /// </summary>
        /// <param name="connectStr"></param>
        /// <param name="dbID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public ReturnCode OperatorHouseDataSyncFromSubServer(string connectStr, int dbID, long userID)
        {
            // Pulls a partition's CRM_OperatorHouse rows into CRM_OperatorHouse_Temp_<dbID> on the
            // main database through OperatorHouseDataSync. It then runs
            // System_DataSyncFromSubServerByWeb on the main database with the user and the
            // partition number. Returns Code 1 only when both steps succeed; otherwise it returns
            // Code 0 or the staging ReturnCode.
            ReturnCode returnCode = new ReturnCode();

            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(SysConfig.ConnectionString);
            }
            catch (Exception e)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "连接分区数据库服务器失败！", e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }

            try
            {
                setOperateLog(conn, userID, dbID, "->Start exec System_DataSyncFromSubServerByWeb");
                // Staging also stamps the partition's CRM_OperatorHouse_LastSyncTime, before the
                // merge has run.
                returnCode = OperatorHouseDataSync(connectStr, SysConfig.ConnectionString,dbID);
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }

                #region  同步数据】ms

                SqlCommand cmd = new SqlCommand("System_DataSyncFromSubServerByWeb", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.BigInt, 8).Value = userID;
                cmd.Parameters.Add("@DBID", SqlDbType.BigInt, 8).Value = dbID;
                cmd.CommandTimeout = 1800;

                if (conn.State == ConnectionState.Closed) conn.Open();
                int result = cmd.ExecuteNonQuery();
                returnCode.Code = 1;
                setOperateLog(conn, userID, dbID, "->End exec System_DataSyncFromSubServerByWeb");
                DBAccessPageUrl.WriteLog("DataSyncOK.txt", HideConnPassword(connectStr), "->exec System_DataSyncFromSubServerByWeb");
                return returnCode;
                #endregion
            }
            catch (Exception e)
            {
                setOperateLog(conn, userID, dbID, "->exec System_DataSyncFromSubServerByWeb:" + new PublicFrame().GetReplacedMessage(e.Message));
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "->exec System_DataSyncFromSubServerByWeb", e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }
            finally
            {
                // As in the house variant, the finally entry goes to DataSyncError.txt on every
                // path.
                setOperateLog(conn, userID, dbID, "->Finally exec System_DataSyncFromSubServerByWeb");
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "->Finally exec System_DataSyncFromSubServerByWeb");
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

        }
        /// <summary>
        /// 分数据库同步到主数据库的支付配置字段
        /// </summary>
        /// <param name="dbID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public ReturnCode PrecinctDataSyncFromSubServerByDBID(int dbID, long userID)
        {
            // Runs on a partition and pushes its Wygl_System_SubPrecinctConfig rows to the main
            // database, then runs the house merge procedure there with @IsWappay 1. Staging passes
            // IsWappay 1 and precinct 0, so only the configuration table is copied, in full, into
            // Wygl_System_SubPrecinctConfig_Temp.
            ReturnCode returnCode = new ReturnCode();

            SqlConnection conn = null;

            BelleRia.Ado.SystemParamValue spv = new BelleRia.Ado.SystemParamValue();
            // The stored value is encrypted like the DBAccess strings and is decrypted before use.
            string mainDBConn = spv.getParamValue("90100585", "1");
            mainDBConn = PublicFuction.Decrypt(mainDBConn);

            try
            {
                conn = new SqlConnection(mainDBConn);
            }
            catch (Exception e)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(mainDBConn), "连接主数据库服务器失败！", e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }
           
            

            // The source is the current database and the target is the main one, the reverse of
            // the direction DataSyncOneServer uses.
            returnCode = PrecinctDataSync(SysConfig.ConnectionString, mainDBConn, 1, 0,dbID);
            if (returnCode.Code != 1)
            {
                return returnCode;
            }
            #region  同步数据
            SqlCommand cmd = new SqlCommand("System_PrecinctDataSyncFromSubServerByWeb", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@DBID", SqlDbType.NVarChar, -1).Value = dbID;          
            cmd.Parameters.Add("@UserID", SqlDbType.BigInt, 8).Value = userID;
            // @IsWappay 1 is what distinguishes this call from the per-precinct call, which sends
            // @PrecinctID instead.
            cmd.Parameters.Add("@IsWappay", SqlDbType.BigInt, 8).Value = 1;
            cmd.CommandTimeout = 1800;
            try
            {
                if (conn.State == ConnectionState.Closed) conn.Open();
                int result = cmd.ExecuteNonQuery();
                returnCode.Code = 1;
                return returnCode;
            }
            catch (Exception e)
            {
                // Failures here are logged with the partition number instead of a connection
                // string.
                DBAccessPageUrl.WriteLog("DataSyncError.txt", "DBID:" + dbID, "exec System_PrecinctDataSyncFromSubServerByWeb" + GetParametersExecStr(cmd.Parameters), e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }
            finally
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", "DBID:" + dbID, "Finally exec System_PrecinctDataSyncFromSubServerByWeb");
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            #endregion
        }
        public ReturnCode CustomerDataSyncFromSubServer(string connectStr, int dbID, long userID, long precinctID)
        {
            // Customer counterpart of PrecinctDataSyncFromSubServer. CustomerDataSync stages six
            // customer, sale and rental tables for one precinct into staging tables on the main
            // database, and System_CustomerDataSyncFromSubServerByWeb then merges them. Returns
            // Code 1 only when both steps succeed.
            ReturnCode returnCode = new ReturnCode();

            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(SysConfig.ConnectionString);
            }
            catch (Exception e)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "连接分区数据库服务器失败！", e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }

            try
            {
                setOperateLog(conn, userID, dbID, "PrecinctID:" + precinctID + "->Start exec System_CustomerDataSyncFromSubServerByWeb cmd.ExecuteNonQuery()");
                // The argument order differs from PrecinctDataSync: dbID comes before precinctID
                // here.
                returnCode = CustomerDataSync(connectStr, SysConfig.ConnectionString, dbID, precinctID);
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
                #region  同步数据
                SqlCommand cmd = new SqlCommand("System_CustomerDataSyncFromSubServerByWeb", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@DBID", SqlDbType.NVarChar, -1).Value = dbID;
                cmd.Parameters.Add("@UserID", SqlDbType.BigInt, 8).Value = userID;
                cmd.Parameters.Add("@PrecinctID", SqlDbType.BigInt, 8).Value = precinctID;
                cmd.CommandTimeout = 1800;
                if (conn.State == ConnectionState.Closed) conn.Open();
                int result = cmd.ExecuteNonQuery();
                setOperateLog(conn, userID, dbID, "PrecinctID:" + precinctID + "->End exec System_CustomerDataSyncFromSubServerByWeb");
                DBAccessPageUrl.WriteLog("DataSyncOK.txt", HideConnPassword(connectStr), "PrecinctID:" + precinctID + "->exec System_CustomerDataSyncFromSubServerByWeb");
                returnCode.Code = 1;
                return returnCode;
                #endregion
            }
            catch (Exception e)
            {
                setOperateLog(conn, userID, dbID, "PrecinctID:" + precinctID + "->exec System_CustomerDataSyncFromSubServerByWeb:" + new PublicFrame().GetReplacedMessage(e.Message));
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "PrecinctID:" + precinctID + "->exec System_CustomerDataSyncFromSubServerByWeb", e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }
            finally
            {
                setOperateLog(conn, userID, dbID, "PrecinctID:" + precinctID + "->Finally exec System_CustomerDataSyncFromSubServerByWeb");
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "PrecinctID:" + precinctID + "->Finally exec System_CustomerDataSyncFromSubServerByWeb");
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }
        public ReturnCode CallCenterDataSyncFromSubServer(string connectStr, int dbID, long userID)
        {
            // Runs System_CallCenterDataSyncFromSubServerByWeb twice: first on the partition with
            // @DBID 0, whose result is not read, then on the main database with the real partition
            // number. Only the second run decides the result: Code 1 on success, or Code 0 with a
            // Summary on failure.
            ReturnCode returnCode = new ReturnCode();
            SqlConnection conn = null;
            SqlConnection connFrom = null;

            try
            {
                conn = new SqlConnection(SysConfig.ConnectionString);
                connFrom = new SqlConnection(connectStr);
            }
            catch (Exception e)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "连接分区数据库服务器失败！", e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }

            SqlCommand cmd = new SqlCommand("System_CallCenterDataSyncFromSubServerByWeb", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@DBID", SqlDbType.NVarChar, -1).Value = dbID;
            cmd.Parameters.Add("@UserID", SqlDbType.BigInt, 8).Value = userID;
            // 6000 seconds, that is 100 minutes, for the main-database call.
            cmd.CommandTimeout = 6000;

            ParameterList pl = new ParameterList();
            // The partition call sends @DBID 0 and the caller's user ID through
            // DataSource.RunProc, before the main-database call below.
            pl.addParameter("@DBID", SqlDbType.NVarChar, 0, 0);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, userID);
            DataTable dtRes = new DataTable();
            DataSource.RunProc(connFrom, "System_CallCenterDataSyncFromSubServerByWeb", pl, dtRes);

            try
            {
                // Opens the main connection only for this call. The partition call above went
                // through connFrom.
                if (conn.State == ConnectionState.Closed) conn.Open();
                int result = cmd.ExecuteNonQuery();
                DBAccessPageUrl.WriteLog("DataSyncOK.txt", HideConnPassword(connectStr), "exec System_CallCenterDataSyncFromSubServerByWeb " + GetParametersExecStr(cmd.Parameters));
                returnCode.Code = 1;
                return returnCode;
            }
            catch (Exception e)
            {
                setOperateLog(conn, userID, dbID, "exec System_CallCenterDataSyncFromSubServerByWeb " + new PublicFrame().GetReplacedMessage(e.Message));
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "exec System_CallCenterDataSyncFromSubServerByWeb " + GetParametersExecStr(cmd.Parameters), e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }
            finally
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "Finally exec System_CallCenterDataSyncFromSubServerByWeb");
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

        }

        /// <summary>
        /// 修改房产与客户信息的最后同步时间
        /// </summary>
        /// <returns></returns>
        public ReturnCode UpdatePrecinctAndCustomerSyncDateTime()
        {
            // Stamps the precinct and customer last-sync times through DataSource.Execute without
            // an explicit connection. DateSyncFromAllSubServer calls it only after a run over all
            // partitions with no recorded error.
            string sql = "Update System_Configs set PrecinctLastSyncDateTime = getdate(),CustomerLastSyncDateTime = getdate()";
            return DataSource.Execute(sql, null);
        }

        #region 通过分数据库表结果向主数据库表中批量推送数据

        /// <summary>
        /// 同步数据库-主数据库
        /// </summary>
        /// <param name="connFrom"></param>
        /// <param name="connTo"></param>
        /// <returns></returns>
        private ReturnCode PrecinctDataSync(string connFrom, string connTo,int IsWappay,long precinctID,int dbID)
        {
            // Stages house-related tables from connFrom into staging tables on connTo. These are
            // named <table>_Temp_<dbID> when precinctID is positive and <table>_Temp otherwise.
            // All four _Temp_<dbID> tables are dropped first, so when IsWappay is nonzero and only
            // the configuration table is copied, no earlier copies of the other three remain.
            // Copying stops at the first failure, whose ReturnCode is returned; tables copied
            // before it stay staged.
            ReturnCode returnCode = new ReturnCode();

            DropTempTable(connTo, "CRM_RoomInfo", dbID);
            DropTempTable(connTo, "CRM_HouseInfo", dbID);
            DropTempTable(connTo, "Wygl_Res_Precinct", dbID);
            DropTempTable(connTo, "Wygl_System_SubPrecinctConfig", dbID);
            if (IsWappay == 0)
            {
                // The copy order is rooms, houses, precinct rows, then configuration. GetSyncSql
                // chooses the rows for precinctID.
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "CRM_RoomInfo", precinctID, dbID);
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }

                returnCode = InsertDataToTempIdentity(connFrom, connTo, "CRM_HouseInfo", precinctID, dbID);
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }

                returnCode = InsertDataToTempIdentity(connFrom, connTo, "Wygl_Res_Precinct", precinctID, dbID);
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }

            // This table is staged whatever the value of IsWappay.
            returnCode = InsertDataToTempIdentity(connFrom, connTo, "Wygl_System_SubPrecinctConfig", precinctID, dbID);
            if (returnCode.Code != 1)
            {
                return returnCode;
            }

            return returnCode;
        }


        /// <summary>
        /// Stages CRM_OperatorHouse from connFrom into CRM_OperatorHouse_Temp_&lt;dbID&gt; on
        /// connTo inside one transaction, then stamps the CRM_OperatorHouse_LastSyncTime of
        /// connFrom. In the daytime, only rows created after the last sync time minus two hours are
        /// read. At other hours, or when no sync time is stored, the whole table is read.
        /// </summary>
        private ReturnCode OperatorHouseDataSync(string connFrom, string connTo,int dbID)
        {
            ReturnCode returnCode = new ReturnCode();
            SqlConnection conn = new SqlConnection(connTo);
            SqlTransaction trans = null;
            string strTableName = "CRM_OperatorHouse";
            string tempTableName = "CRM_OperatorHouse_Temp_" + dbID;

            try
            {
                DBAccessPageUrl.WriteLog("", "", "开始创建临时表:" + tempTableName);
                //定义一个临时表结构
                string getLastSyncDateSql = "";
                // Hours 8 through 20 count as daytime, the same window DataSyncOneServer uses for
                // incremental reads.
                if (System.DateTime.Now.Hour > 7 & System.DateTime.Now.Hour < 21)
                    getLastSyncDateSql = getLastSyncDate(connFrom, "CRM_OperatorHouse");
                DataTable dt = GetDataFromSourceDB(connFrom, strTableName, getLastSyncDateSql, 0, 4);
                // Column names come from the source table and are mapped to the same names in the
                // staging table, which is built from the table on connTo. A source column that is
                // missing on connTo makes the bulk copy fail.
                Hashtable htColumns = getColumnName(connFrom, strTableName);

                if (conn.State == ConnectionState.Closed) conn.Open();
                // The drop, the re-create and the bulk insert share one transaction. A failure
                // rolls back all three and leaves any earlier staging table as it was.
                using (trans = conn.BeginTransaction())
                {
                    string sql = "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[" + tempTableName + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)";
                    sql += "drop table [dbo].[" + tempTableName + "] \n";
                    // SELECT ... INTO with WHERE 1=0 copies the column layout, including any
                    // identity property, without copying rows.
                    sql += "select * into " + tempTableName + " from " + strTableName + " WITH(NOLOCK) where 1=0 \n";
                    SqlCommand cmd = new SqlCommand(sql, conn, trans);
                    cmd.ExecuteNonQuery();

                    // KeepIdentity makes the bulk copy keep the source identity values.
                    using (SqlBulkCopy sqlBC = new SqlBulkCopy(conn, SqlBulkCopyOptions.KeepIdentity, trans))
                    {
                        if (htColumns != null)
                        {
                            foreach (string strKey in htColumns.Keys)
                            {
                                sqlBC.ColumnMappings.Add(strKey, htColumns[strKey].ToString());
                            }
                        }
                        // Rows are sent in batches of 3000 with a 6000-second (100-minute)
                        // timeout. Because the copy runs inside the external transaction, the
                        // batches become permanent only when it commits.
                        sqlBC.BatchSize = 3000;
                        sqlBC.BulkCopyTimeout = 6000;
                        sqlBC.DestinationTableName = tempTableName;
                        sqlBC.WriteToServer(dt);
                    }

                    trans.Commit();
                }

                returnCode.Code = 1;
                DBAccessPageUrl.WriteLog("", "", "完成创建临时表:" + strTableName);
                // Stamped on the source after staging commits, whether or not the merge that the
                // caller runs afterwards succeeds.
                setLastSyncDate(connFrom, "CRM_OperatorHouse");
                return returnCode;
            }
            catch (Exception ex)
            {
                // After a commit the transaction's Connection is null, so this guard skips
                // Rollback for failures that occur after committing, such as in setLastSyncDate.
                if (null != trans && trans.Connection != null)
                {
                    trans.Rollback();
                }
                returnCode.Code = 0;
                returnCode.Summary = "数据表[" + strTableName + "]:" + ex.Message;
                DBAccessPageUrl.WriteLog("", "", "创建临时表失败:" + returnCode.Summary);
                return returnCode;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Stages six customer-related tables for one precinct from connFrom into staging tables on
        /// connTo, after dropping all six _Temp_&lt;dbID&gt; tables. The order is individual,
        /// group, business, customer, sale and rental records. The first failure is returned, and
        /// the tables after it stay dropped.
        /// </summary>
        private ReturnCode CustomerDataSync(string connFrom, string connTo,int dbID,long precinctID)
        {
            ReturnCode returnCode = new ReturnCode();

            DropTempTable(connTo, "Wygl_Tenement_IndividualInfo", dbID);
            DropTempTable(connTo, "Wygl_Tenement_GroupInfo", dbID);
            DropTempTable(connTo, "CRM_CustomerBusiness", dbID);
            DropTempTable(connTo, "Wygl_Tenement_CustomerInfo", dbID);
            DropTempTable(connTo, "Wygl_Tenement_Sales", dbID);
            DropTempTable(connTo, "Wygl_Tenement_RentMaster", dbID);

            returnCode = InsertDataToTempIdentity(connFrom, connTo, "Wygl_Tenement_IndividualInfo", precinctID, dbID);
            if (returnCode.Code != 1)
            {
                return returnCode;
            }

            returnCode = InsertDataToTempIdentity(connFrom, connTo, "Wygl_Tenement_GroupInfo", precinctID, dbID);
            if (returnCode.Code != 1)
            {
                return returnCode;
            }

            returnCode = InsertDataToTempIdentity(connFrom, connTo, "CRM_CustomerBusiness", precinctID, dbID);
            if (returnCode.Code != 1)
            {
                return returnCode;
            }

            returnCode = InsertDataToTempIdentity(connFrom, connTo, "Wygl_Tenement_CustomerInfo", precinctID, dbID);
            if (returnCode.Code != 1)
            {
                return returnCode;
            }

            returnCode = InsertDataToTempIdentity(connFrom, connTo, "Wygl_Tenement_Sales", precinctID, dbID);
            if (returnCode.Code != 1)
            {
                return returnCode;
            }

            returnCode = InsertDataToTempIdentity(connFrom, connTo, "Wygl_Tenement_RentMaster", precinctID, dbID);
            if (returnCode.Code != 1)
            {
                return returnCode;
            }

            return returnCode;
        }



        /// <summary>
        /// Drops &lt;tableName&gt;_Temp_&lt;dbID&gt; on connTo when it exists as a user table; for
        /// example, CRM_HouseInfo with dbID 3 drops CRM_HouseInfo_Temp_3. Exceptions are swallowed,
        /// so a failed drop is not reported to callers.
        /// </summary>
        public void DropTempTable(string connTo, string tableName, int dbID)
        {
            string tempTableName = tableName + "_Temp_" + dbID;
            try
            {
                SqlConnection conn = new SqlConnection(connTo);
                string sql = string.Format(@"if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[{0}]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)
                                begin
                                    drop table [dbo].[{0}]
                                end
                            ", tempTableName);
                DataSource.Execute(conn, sql, null);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Stages main-database tables selected by ID into &lt;table&gt;_Temp tables on connTo,
        /// using the same ID-to-table mapping as GetTableListByTableIDs. No dateType is passed, so
        /// any table with a stored sync time reads only rows whose LastUpdateDateTime is later than
        /// that time minus two hours. Returns the first failing ReturnCode, or Code 1 when every
        /// selected table was staged, even when none was selected.
        /// </summary>
        private ReturnCode MainDataBak(string connFrom, string connTo, string tableIDs)
        {
            ReturnCode returnCode = new ReturnCode();

            string lastSyncDate = string.Empty;

            // Wrapping the list in commas makes each search a whole-token match. For example,
            // "1010,1020" becomes ",1010,1020,", which contains ",1010," and ",1020," but not
            // ",10,".
            tableIDs = "," + tableIDs + ",";
            // "0" on its own selects every ID-gated table here except the tax (-9999) and
            // administrative-area (-10000) tables, which must be listed explicitly. The
            // System_DBModule-gated tables also still need their registration check.
            if (tableIDs == (",0,") || tableIDs.IndexOf(",1010,", 0) >= 0)
            {
                lastSyncDate = getLastSyncDate(connTo, "System_Department");
                // Here System_Department is filtered on LastUpdateDateTime, not on CreateTime and
                // UpdateTime as in the daytime path of DataSyncOneServer.
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "System_Department", lastSyncDate);
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",1020,") >= 0)
            {
                // System_Users uses the System_Configs timestamp instead of a per-table setting.
                lastSyncDate = getLastSyncDate(connTo);
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "System_Users", lastSyncDate);
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",1030,") >= 0)
            {
                lastSyncDate = getLastSyncDate(connTo, "System_UserDepartment");
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "System_UserDepartment", lastSyncDate);
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",1040,") >= 0)
            {
                lastSyncDate = getLastSyncDate(connTo, "System_UserPermission");
                // System_UserPermission, System_RoleUser and System_RoleRight are copied without
                // IDENTITY_INSERT.
                returnCode = InsertDataToTempNoIdentity(connFrom, connTo, "System_UserPermission", lastSyncDate);
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",1050,") >= 0)
            {
                // Tables that take no sync time, such as System_Menu, are always read in full.
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "System_Menu");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }

            if (tableIDs == (",0,") || tableIDs.IndexOf(",2010,") >= 0)
            {
                lastSyncDate = getLastSyncDate(connTo, "System_Roles");
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "System_Roles", lastSyncDate);
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2020,") >= 0)
            {
                lastSyncDate = getLastSyncDate(connTo, "System_RoleUser");
                returnCode = InsertDataToTempNoIdentity(connFrom, connTo, "System_RoleUser", lastSyncDate);
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2030,") >= 0)
            {
                lastSyncDate = getLastSyncDate(connTo, "System_RoleRight");
                returnCode = InsertDataToTempNoIdentity(connFrom, connTo, "System_RoleRight", lastSyncDate);
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2040,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "System_RoleDesk");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2050,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "System_RoleSpecialTypeName");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2060,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "System_RoleSpecialValue");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2070,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "System_RoleChargeItem");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2080,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "System_UserRoleRight");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }

            if (tableIDs == (",0,") || tableIDs.IndexOf(",3010,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "UI_Page");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",3020,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "UI_Controls");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",3030,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "UI_ControlProperty");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",3040,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "UI_ControlRoleRights");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
 
           
            if (tableIDs == (",0,") || tableIDs.IndexOf(",9010,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "Wygl_Charge_ChargeItem");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "Wygl_Charge_ChargeItem_Class");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",9011,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "Wygl_Charge_PrePaymentSetting");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",9012,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "Wygl_Charge_BankQuota");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",9030,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "SR_ServiceType");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",9040,") >= 0)
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "SH_MaterialClass");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            // Reached only when -9999 is listed explicitly; DataSyncOneServerTax passes exactly
            // that ID.
            if (tableIDs.IndexOf(",-9999,") >= 0)//同步税率
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "Wygl_System_TaxSetting");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            if (tableIDs.IndexOf(",-10000,") >= 0)//国家行政区
            {
                returnCode = InsertDataToTempIdentity(connFrom, connTo, "System_Area");
                if (returnCode.Code != 1)
                {
                    return returnCode;
                }
            }
            // DBExistsInDBModel compares decrypted strings for exact equality, so the four tables
            // below need connTo to be registered in System_DBModule in exactly the same form.
            if (DBExistsInDBModel(connTo))//同步服务器中含有人防系统和停车场系统才进行物料的同步
            {
                if (tableIDs == (",0,") || tableIDs.IndexOf(",305015,") >= 0)
                {
                    returnCode = InsertDataToTempIdentity(connFrom, connTo, "SH_Material");
                    if (returnCode.Code != 1)
                    {
                        return returnCode;
                    }
                }

                if (tableIDs == (",0,") || tableIDs.IndexOf(",305017,") >= 0)
                {
                    returnCode = InsertDataToTempIdentity(connFrom, connTo, "SH_PartyAMaterial");
                    if (returnCode.Code != 1)
                    {
                        return returnCode;
                    }
                }
                if (tableIDs == (",0,") || tableIDs.IndexOf(",301505,") >= 0)
                {
                    returnCode = InsertDataToTempIdentity(connFrom, connTo, "CRM_HouseInfo");
                    if (returnCode.Code != 1)
                    {
                        return returnCode;
                    }
                }
                // CRM_OperatorHouse uses its per-table sync time, filtered on LastUpdateDateTime
                // in this path.
                if (tableIDs == (",0,") || tableIDs.IndexOf(",301510,") >= 0)
                {
                    lastSyncDate = getLastSyncDate(connTo, "CRM_OperatorHouse");
                    returnCode = InsertDataToTempIdentity(connFrom, connTo, "CRM_OperatorHouse", lastSyncDate);
                    if (returnCode.Code != 1)
                    {
                        return returnCode;
                    }
                }
            }
            // Code 1 is set explicitly, so a call in which no branch ran still reports success.
            returnCode.Code = 1;
            return returnCode;

        }

        /// <summary>
        /// Turns a comma-separated list of table IDs into table names in a fixed order, using the
        /// same comma-wrapped whole-token matching as MainDataBak. For example, "2010,9010" yields
        /// System_Roles, Wygl_Charge_ChargeItem and Wygl_Charge_ChargeItem_Class. The last four
        /// names are added only when connTo is registered in System_DBModule. Each name appears at
        /// most once.
        /// </summary>
        private List<string> GetTableListByTableIDs(string tableIDs, string connTo)
        {
            List<string> lstTable = new List<string>();

            tableIDs = "," + tableIDs + ",";
            if (tableIDs == (",0,") || tableIDs.IndexOf(",1010,", 0) >= 0)
                lstTable.Add("System_Department");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",1020,") >= 0)
                lstTable.Add("System_Users");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",1030,") >= 0)
                lstTable.Add("System_UserDepartment");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",1040,") >= 0)
                lstTable.Add("System_UserPermission");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",1050,") >= 0)
                lstTable.Add("System_Menu");

            if (tableIDs == (",0,") || tableIDs.IndexOf(",2010,") >= 0)
                lstTable.Add("System_Roles");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2020,") >= 0)
                lstTable.Add("System_RoleUser");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2030,") >= 0)
                lstTable.Add("System_RoleRight");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2040,") >= 0)
                lstTable.Add("System_RoleDesk");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2050,") >= 0)
                lstTable.Add("System_RoleSpecialTypeName");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2060,") >= 0)
                lstTable.Add("System_RoleSpecialValue");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2070,") >= 0)
                lstTable.Add("System_RoleChargeItem");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",2080,") >= 0)
                lstTable.Add("System_UserRoleRight");

            if (tableIDs == (",0,") || tableIDs.IndexOf(",3010,") >= 0)
                lstTable.Add("UI_Page");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",3020,") >= 0)
                lstTable.Add("UI_Controls");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",3030,") >= 0)
                lstTable.Add("UI_ControlProperty");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",3040,") >= 0)
                lstTable.Add("UI_ControlRoleRights");

            // ID 9010 adds two tables: the charge items and their classes.
            if (tableIDs == (",0,") || tableIDs.IndexOf(",9010,") >= 0)
            {
                lstTable.Add("Wygl_Charge_ChargeItem");
                lstTable.Add("Wygl_Charge_ChargeItem_Class");
            }
            if (tableIDs == (",0,") || tableIDs.IndexOf(",9011,") >= 0)
                lstTable.Add("Wygl_Charge_PrePaymentSetting");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",9012,") >= 0)
                lstTable.Add("Wygl_Charge_BankQuota");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",9030,") >= 0)
                lstTable.Add("SR_ServiceType");
            if (tableIDs == (",0,") || tableIDs.IndexOf(",9040,") >= 0)
                lstTable.Add("SH_MaterialClass");
            if (tableIDs.IndexOf(",-9999,") >= 0)//同步税率
                lstTable.Add("Wygl_System_TaxSetting");
            if (tableIDs.IndexOf(",-10000,") >= 0)//国家行政区
                lstTable.Add("System_Area");
            // connTo here is the partition connection that DataSyncOneServer passes in.
            if (DBExistsInDBModel(connTo))//同步服务器中含有人防系统和停车场系统才进行物料的同步
            {
                if (tableIDs == (",0,") || tableIDs.IndexOf(",305015,") >= 0)
                    lstTable.Add("SH_Material");
                if (tableIDs == (",0,") || tableIDs.IndexOf(",305017,") >= 0)
                    lstTable.Add("SH_PartyAMaterial");
                if (tableIDs == (",0,") || tableIDs.IndexOf(",301505,") >= 0)
                    lstTable.Add("CRM_HouseInfo");
                if (tableIDs == (",0,") || tableIDs.IndexOf(",301510,") >= 0)
                    lstTable.Add("CRM_OperatorHouse");
            }

            return lstTable;
        }

        /// <summary>
        /// 从分区库提取数据
        /// </summary>
        /// <param name="connFrom"></param>
        /// <param name="tableName"></param>
        /// <param name="lastSyncDate"></param>
        /// <returns></returns>
        private DataTable GetDataFromSourceDB(string connFrom, string tableName, string lastSyncDate, long precinctID, int DateType = 0)
        {
            // Builds and runs the SELECT that supplies rows for a staging table. An empty
            // lastSyncDate delegates to GetSyncSql for a full or precinct-scoped read. Otherwise
            // dateType picks the date columns that are compared with lastSyncDate minus a two-hour
            // overlap; for example, a sync time of 10:00:00 with dateType 1 returns rows whose
            // CreateTime or UpdateTime is after 08:00. A non-empty date with a dateType outside 0
            // to 5 leaves sql empty.
            DataTable dt = new DataTable();
            SqlConnection connFromDB = new SqlConnection(connFrom);

            string sql = "";
            // lastSyncDate must not be null, because calling Equals on a null reference throws.
            if (lastSyncDate.Equals(""))
            {
                //两种同步方式 按项目同步数据/同步整个表的数据
                sql = GetSyncSql(tableName, precinctID);
            }
            else
            {
                if (DateType == 0)
                {
                    // Subtracting two hours means that rows changed in the two hours before the
                    // recorded sync time are read again.
                    sql = " select * from " + tableName + " WITH(NOLOCK) where LastUpdateDateTime > DATEADD(HOUR,-2,convert(datetime,'" + lastSyncDate + "')) ";
                }
                else if (DateType == 1)
                {
                    sql = " select * from " + tableName + " WITH(NOLOCK) where CreateTime > DATEADD(HOUR,-2,convert(datetime,'" + lastSyncDate + "')) or UpdateTime > DATEADD(HOUR,-2,convert(datetime,'" + lastSyncDate + "')) ";
                }
                else if (DateType == 2)
                {
                    sql = " select * from " + tableName + " WITH(NOLOCK) where CreateDate > DATEADD(HOUR,-2,convert(datetime,'" + lastSyncDate + "')) or ModifiedDate > DATEADD(HOUR,-2,convert(datetime,'" + lastSyncDate + "')) ";
                }
                else if (DateType == 3)
                {
                    // The permission filter goes through the user's LastUpdateDateTime. Because
                    // the WHERE clause tests a column of u, permission rows without a matching
                    // System_Users row are not returned.
                    if (tableName == "System_UserPermission")
                    {
                        sql = @"select up.* from System_UserPermission up WITH(NOLOCK)
left join system_users u WITH(NOLOCK) on up.userID = u.userID where u.LastUpdateDateTime > DATEADD(HOUR,-2,convert(datetime,'" + lastSyncDate + "'))";
                    }
                    else
                        sql = " select * from " + tableName + " WITH(NOLOCK) where UpdatePowerTime > DATEADD(HOUR,-2,convert(datetime,'" + lastSyncDate + "'))";
                }
                else if (DateType == 4)
                {
                    // DateType 4, used for CRM_OperatorHouse, looks only at CreateTime, so daytime
                    // reads do not pick up edits to existing rows.
                    sql = " select * from " + tableName + " WITH(NOLOCK) where CreateTime > DATEADD(HOUR,-2,convert(datetime,'" + lastSyncDate + "'))";
                }
                else if (DateType == 5)
                {
                    sql = " select * from " + tableName + " WITH(NOLOCK) where CreateDate > DATEADD(HOUR,-2,convert(datetime,'" + lastSyncDate + "'))";
                }
            }

            // The filled table is returned even when it has no rows. An empty table produces an
            // empty staging table.
            DataSource.Query(connFromDB, sql, null, dt);
            return dt;
        }

        private string GetSyncSql(string tableName, long precinctID)
        {
            string result = "";

            StringBuilder sb = new StringBuilder();       
            sb.AppendLine("DECLARE @TempHouseID TABLE(HouseID BIGINT)");
            // The recursive CTE starts at the precinct's own CRM_HouseInfo row and follows
            // ParentID downward. For precinct 12 with child 45 and grandchild 46, the table holds
            // 12, 45 and 46.
            sb.AppendLine(";WITH cte AS (");
            sb.AppendLine("     SELECT ID FROM dbo.CRM_HouseInfo WITH(NOLOCK) WHERE ID=" + precinctID);
            sb.AppendLine("     UNION ALL");
            sb.AppendLine("     SELECT a.ID FROM dbo.CRM_HouseInfo a WITH(NOLOCK) ");
            sb.AppendLine("     INNER JOIN cte b ON a.ParentID=b.ID");
            sb.AppendLine(")");
            sb.AppendLine("INSERT INTO @TempHouseID(HouseID)");
            sb.AppendLine("SELECT ID FROM cte");
            // Customers come from current sales (TenementStatus 1), rentals, checked charge
            // details, uncancelled prepayments, deposits and charge-standard assignments. The same
            // customer can be inserted more than once, which the IN filters below tolerate.
            sb.AppendLine("DECLARE @tempCustomerID TABLE(CustomerID BIGINT)");
            sb.AppendLine("INSERT INTO @tempCustomerID(CustomerID)");
            sb.AppendLine("SELECT CustomerID FROM Wygl_Tenement_Sales WITH(NOLOCK) WHERE HouseID in(select HouseID from @TempHouseID) AND CustomerID <> 0 AND TenementStatus=1");
            sb.AppendLine("UNION");
            sb.AppendLine("SELECT RentCustomerID FROM Wygl_Tenement_RentMaster WITH(NOLOCK) WHERE HouseID in(select HouseID from @TempHouseID) AND RentCustomerID <> 0");
            sb.AppendLine("INSERT INTO @tempCustomerID(CustomerID)");
            sb.AppendLine("SELECT DISTINCT CustomerID FROM Wygl_Charge_CustomerChargeDetail WITH(NOLOCK) WHERE IsCheck=1 AND PrecinctID=" + precinctID);
            sb.AppendLine("INSERT INTO @tempCustomerID(CustomerID)");
            sb.AppendLine("SELECT DISTINCT CustomerID FROM Wygl_Charge_PrePaymentDetail WITH(NOLOCK) WHERE ISNULL(IsCanceled,0)=0 AND PrecinctID=" + precinctID);
            sb.AppendLine("INSERT INTO @tempCustomerID(CustomerID)");
            sb.AppendLine("SELECT DISTINCT CustomerID FROM Wygl_Charge_ChargeDepositDetail WITH(NOLOCK) WHERE PrecinctID=" + precinctID);
            sb.AppendLine("INSERT INTO @tempCustomerID(CustomerID)");
            sb.AppendLine("SELECT DISTINCT a.CustomerID FROM Wygl_Charge_HouseChargeStandardCustomer a WITH(NOLOCK)");
            sb.AppendLine("INNER JOIN dbo.Wygl_Charge_HouseChargeStandard b WITH(NOLOCK) ON a.HouseChargeID=b.ID");
            sb.AppendLine("WHERE b.HouseID IN(SELECT HouseID FROM @TempHouseID)");


            // The CRM_RoomInfo, CRM_HouseInfo and Wygl_Res_Precinct branches do not use the batch
            // built above; they query those tables directly.
            if (tableName == "CRM_RoomInfo")
            {
                result = " select * from CRM_RoomInfo WITH(NOLOCK) WHERE PrecinctID= " + precinctID;
            }
            else if (tableName == "CRM_HouseInfo")
            {
                // precinctID 0 reads every top-level house (ResKind 1) instead of a single
                // subtree.
                if (precinctID == 0)
                {
                    result = " select * from CRM_HouseInfo WITH(NOLOCK) where ResKind=1";
                }
                else
                {
                    // The AncestorID pattern is closed by a bar on both sides, so for precinct 12
                    // the path "|0|12|45|" matches while "|0|120|" does not.
                    result = " select * from CRM_HouseInfo WITH(NOLOCK) WHERE AncestorID LIKE '%|0|" + precinctID + "|%' OR ID= " + precinctID; 
                }
            }
            else if (tableName == "Wygl_Res_Precinct")
            {
                result = " select * from Wygl_Res_Precinct WITH(NOLOCK) WHERE HouseID= " + precinctID;
            }
            else if (tableName == "Wygl_Tenement_CustomerInfo")
            {
                // Each customer branch appends its own final SELECT to the shared batch.
                sb.AppendLine("SELECT * FROM dbo.Wygl_Tenement_CustomerInfo WITH(NOLOCK) WHERE ID IN(SELECT CustomerID FROM @tempCustomerID)");
                result = sb.ToString();
            }
            else if (tableName == "Wygl_Tenement_IndividualInfo")
            {
                sb.AppendLine("SELECT * FROM dbo.Wygl_Tenement_IndividualInfo WITH(NOLOCK) WHERE CustomerID IN(SELECT CustomerID FROM @tempCustomerID)");
                result = sb.ToString();
            }
            else if (tableName == "Wygl_Tenement_GroupInfo")
            {
                sb.AppendLine("SELECT * FROM dbo.Wygl_Tenement_GroupInfo WITH(NOLOCK) WHERE CustomerID IN(SELECT CustomerID FROM @tempCustomerID)");
                result = sb.ToString();
            }
            else if (tableName == "CRM_CustomerBusiness")
            {
                // DISTINCT removes the duplicates produced when several CustomerInfo rows with the
                // same CustomerID match in the join.
                sb.AppendLine("SELECT DISTINCT a.* FROM dbo.CRM_CustomerBusiness a WITH(NOLOCK) ");
                sb.AppendLine("INNER JOIN Wygl_Tenement_CustomerInfo b WITH(NOLOCK) ON a.CustomerID=b.CustomerID ");
                sb.AppendLine("WHERE b.ID IN(SELECT CustomerID FROM @tempCustomerID)");
                result = sb.ToString();                
            }
            else if (tableName == "Wygl_Tenement_Sales")
            {
                sb.AppendLine("SELECT * FROM Wygl_Tenement_Sales WITH(NOLOCK) WHERE HouseID in(select HouseID from @TempHouseID)");
                result = sb.ToString();
            }
            else if (tableName == "Wygl_Tenement_RentMaster")
            {
                sb.AppendLine("SELECT * FROM Wygl_Tenement_RentMaster WITH(NOLOCK) WHERE HouseID in(select HouseID from @TempHouseID)");
                result = sb.ToString();
            }
            else if (tableName == "Wygl_System_SubPrecinctConfig")
            {
                // With precinctID 0 the whole configuration table is read, which is how
                // PrecinctDataSyncFromSubServerByDBID copies the configuration of every precinct.
                result = " select * from Wygl_System_SubPrecinctConfig WITH(NOLOCK)" + (precinctID == 0 ? "" : " where PrecinctID=" + precinctID);
            }
            else if (tableName.ToLower() == "sh_partyamaterial")
            {
                // The table name is matched case-insensitively, and only rows with ISDel 0 are
                // read.
                result = "select * from SH_PartyAMaterial with (nolock) where ISDel=0";
            }
            else
            {
                // The default full read, used for main-database tables in DataSyncOneServer and
                // for CRM_OperatorHouse at night.
                result = " select * from " + tableName + " WITH(NOLOCK)";
            }

            return result;
        }

        /// <summary>
        /// 需要同步关联的表从源数据库Temp表中获取数据
        /// </summary>
        /// <param name="connFrom"></param>
        /// <param name="connTo"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private ReturnCode InsertDataToTempIdentity(string connFrom, string connTo, string tableName, string lastSyncDate)
        {
            // Identity copy filtered by lastSyncDate. precinctID 0 keeps the staging name as
            // <table>_Temp.
            return InsertDataToTemp(connFrom, connTo, tableName, true, lastSyncDate);
        }

        /// <summary>
        /// 不需要同步关联的表直接从分区库对应的表中提取数据
        /// </summary>
        /// <param name="connFrom"></param>
        /// <param name="connTo"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private ReturnCode InsertDataToTempIdentity(string connFrom, string connTo, string tableName)
        {
            // Identity copy with an empty date, so GetSyncSql decides the rows, usually the whole
            // table.
            return InsertDataToTemp(connFrom, connTo, tableName, true, "");
        }
        private ReturnCode InsertDataToTempIdentity(string connFrom, string connTo, string tableName,long precinctID,int dbID)
        {
            // Precinct-scoped identity copy. A positive precinctID makes the staging name
            // <table>_Temp_<dbID>, so each partition has its own staging tables on the main
            // database.
            return InsertDataToTemp(connFrom, connTo, tableName, true, "", precinctID, dbID);
        }

        private ReturnCode InsertDataToTempNoIdentity(string connFrom, string connTo, string tableName, string lastSyncDate = "")
        {
            // Copy without IDENTITY_INSERT, for tables staged with identity set to false.
            return InsertDataToTemp(connFrom, connTo, tableName, false, lastSyncDate);
        }

        private ReturnCode InsertDataToTemp(string connFrom, string connTo, string tableName, bool identity, string lastSyncDate)
        {
            // Forwards with precinctID, dbID and dateType all 0, so any lastSyncDate is compared
            // with LastUpdateDateTime.
            return InsertDataToTemp(connFrom, connTo, tableName, identity, lastSyncDate, 0, 0);
        }
        
        /// <summary>
        /// Core staging step. It reads rows from connFrom, then in one transaction on connTo drops
        /// the staging table, re-creates it empty from the table on connTo, bulk-copies the rows
        /// in, and commits. Returns Code 1 on success. On failure it rolls back and returns Code 0
        /// with a Summary naming the table and the error.
        /// </summary>
        private ReturnCode InsertDataToTemp(string connFrom, string connTo, string tableName, bool identity, string lastSyncDate, long precinctID, int dbID ,int dateType = 0)
        {
            //定义一个临时表结构
            ReturnCode returnCode = new ReturnCode();
            SqlConnection conn = new SqlConnection(connTo);
            SqlTransaction trans = null;
            // For example, System_Roles gives System_Roles_Temp, and CRM_HouseInfo with precinctID
            // 7 and dbID 3 gives CRM_HouseInfo_Temp_3. The precinct ID is not part of the name, so
            // successive precincts of one partition reuse the same staging table.
            string tempTableName = tableName + "_Temp";
            if (precinctID > 0)
            {
                tempTableName = tableName + "_Temp_" + dbID;
            }
            try
            {
                DBAccessPageUrl.WriteLog("", "", "开始创建临时表:" + tableName);
                // All source rows are read into memory before connTo is opened or any staging
                // table is touched.
                DataTable dt = GetDataFromSourceDB(connFrom, tableName, lastSyncDate, precinctID, dateType);
                Hashtable htColumns = getColumnName(connFrom, tableName);

                if (conn.State == ConnectionState.Closed) conn.Open();
                using (trans = conn.BeginTransaction())
                {
                    string sql = "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[" + tempTableName + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)";
                    sql += "drop table [dbo].[" + tempTableName + "] \n";
                    sql += "select * into " + tempTableName + " from " + tableName + " WITH(NOLOCK) where 1=0 \n";
                    // When identity is true, IDENTITY_INSERT is switched on in the same batch and
                    // switched off after the copy, both inside the transaction.
                    if (identity)
                    {
                        sql += " set IDENTITY_INSERT " + tempTableName + " on \n";
                    }
                    SqlCommand cmd = new SqlCommand(sql, conn, trans);
                    cmd.ExecuteNonQuery();

                    using (SqlBulkCopy sqlBC = new SqlBulkCopy(conn, SqlBulkCopyOptions.KeepIdentity, trans))
                    {
                        if (htColumns != null)
                        {
                            foreach (string strKey in htColumns.Keys)
                            {
                                sqlBC.ColumnMappings.Add(strKey, htColumns[strKey].ToString());
                            }
                        }
                        // Batches of 3000 rows with a 6000-second (100-minute) timeout. Because
                        // the transaction is external, the rows become permanent only when it
                        // commits.
                        sqlBC.BatchSize = 3000;
                        sqlBC.BulkCopyTimeout = 6000;
                        sqlBC.DestinationTableName = tempTableName;
                        // WriteToServer sends every row of dt. An empty dt leaves the new staging
                        // table empty rather than absent.
                        sqlBC.WriteToServer(dt);
                    }

                    if (identity)
                    {
                        sql = "set IDENTITY_INSERT " + tempTableName + " off ";
                        cmd = new SqlCommand(sql, conn, trans);
                        cmd.ExecuteNonQuery();
                    }

                    trans.Commit();
                }

                returnCode.Code = 1;
                DBAccessPageUrl.WriteLog("", "", "完成创建临时表:" + tableName);
                return returnCode;
            }
            catch (Exception ex)
            {
                // Rolling back also undoes the drop of the previous staging table. After a commit,
                // Connection is null and the rollback is skipped.
                if (null != trans && trans.Connection != null)
                {
                    trans.Rollback();
                }
                returnCode.Code = 0;
                returnCode.Summary = "数据表[" + tableName + "]:" + ex.Message;
                DBAccessPageUrl.WriteLog("", "", "创建临时表失败:" + returnCode.Summary);
                return returnCode;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }


        }

        /// <summary>
        /// 获取对应表的列名
        /// </summary>
        /// <param name="connFrom"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private Hashtable getColumnName(string connFrom, string tableName)
        {
            // Maps every column name of tableName on connFrom to itself, reading the names from
            // syscolumns. An unknown table gives an empty map, so no column mappings are added and
            // the bulk copy falls back to matching columns by position. Any exception returns
            // null, which has the same effect.
            try
            {
                Hashtable ht = new Hashtable();
                DataTable dtCol = new DataTable();
                SqlConnection connFromDB = new SqlConnection(connFrom);
                string sql = "select name from syscolumns where id=object_id(N'" + tableName + "')";
                DataSource.Query(connFromDB, sql, null, dtCol);
                if (dtCol != null)
                {
                    for (int i = 0; i < dtCol.Rows.Count; i++)
                    {
                        string strTemp = dtCol.Rows[i]["name"].ToString();
                        ht.Add(strTemp, strTemp);
                    }
                }

                return ht;
            }
            catch (Exception e) { return null; }
        }

        /// <summary>
        /// 判断总的数据库和人防系统的数据库是否是同一数据库，以来判断是否要将物料信息同步到子数据库中
        /// </summary>
        /// <param name="connStr"></param>
        /// <returns></returns>
        private bool DBExistsInDBModel(string connStr)
        {
            // Returns true when any System_DBModule.DBConn value, once decrypted, is exactly equal
            // to connStr; the query runs without an explicit connection. The comparison is an
            // ordinal string comparison, so the same database written with different spacing or
            // key order does not match.
            bool eq = false;
            DataTable dt = new DataTable();
            string sql = "select DBConn from System_DBModule WITH(NOLOCK)";
            DataSource.Query(sql, null, dt);
            foreach (DataRow dr in dt.Rows)
            {
                if (PublicFuction.Decrypt(PublicFuction.CNullToStr(dr["DBConn"])) == connStr)
                    eq = true;
            }
            return eq;
        }

        /// <summary>
        /// Adds an operation-log entry of the form 数据库编号&lt;dbID&gt;:&lt;message&gt; through
        /// SystemOperationLog. Every exception is swallowed, so logging cannot interrupt a sync.
        /// </summary>
        private void setOperateLog(SqlConnection conn, long userID, int dbID, string message)
        {
            try
            {
                SystemOperationLog soLog = new SystemOperationLog();
                soLog.add(string.Format("数据库编号{0}:{1}", dbID, message));
            }
            catch (Exception e)
            {

            }



        }

        /// <summary>
        /// Reads SystemDataLastSyncDateTime from System_Configs on connStr as style-120 text
        /// (yyyy-mm-dd hh:mi:ss). The result stays an empty string when the table has no rows, and
        /// GetDataFromSourceDB then reads the full table.
        /// </summary>
        private string getLastSyncDate(string connStr)
        {
            SqlConnection conn = new SqlConnection(connStr);
            string tempDate = string.Empty;

            string strSql = " select convert(varchar(20),SystemDataLastSyncDateTime,120) from dbo.System_Configs ";

            DataTable dt = new DataTable();
            DataSource.Query(conn, strSql, null, dt);
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    tempDate = PublicFuction.CNullToStr(dt.Rows[0][0]);
                }
            }

            return tempDate;
        }

        /// <summary>
        /// Reads the &lt;tableName&gt;_LastSyncTime setting from system_settings on connStr,
        /// converted with style 120. With no matching row the result is empty, and the table is
        /// then read in full.
        /// </summary>
        private string getLastSyncDate(string connStr, string tableName)
        {
            SqlConnection conn = new SqlConnection(connStr);
            string tempDate = string.Empty;

            // The table name is inserted into the SQL text exactly as given.
            string strSql = " select convert(varchar(20),SettingValue,120) from system_settings where SettingName='" + tableName + "_LastSyncTime'";

            DataTable dt = new DataTable();
            DataSource.Query(conn, strSql, null, dt);
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    tempDate = PublicFuction.CNullToStr(dt.Rows[0][0]);
                }
            }

            return tempDate;
        }

        /// <summary>
        /// Upserts &lt;tableName&gt;_LastSyncTime in system_settings on connStr with that server's
        /// current time: the row is updated when it exists and inserted otherwise. The ReturnCode
        /// of DataSource.Query is returned, and the DataTable it fills is not read.
        /// </summary>
        private ReturnCode setLastSyncDate(string connStr, string tableName)
        {
            SqlConnection conn = new SqlConnection(connStr);
            string strSql = @"if exists (select 1 from system_settings where SettingName='" + tableName + @"_LastSyncTime')

update system_settings set SettingValue=getdate() where SettingName='" + tableName + @"_LastSyncTime'
else 
insert into system_settings(SettingName,SettingValue)
values ('" + tableName + "_LastSyncTime',getdate())";

            DataTable dt = new DataTable();
            return DataSource.Query(conn, strSql, null, dt);
        }

        #endregion

        ///税率设置
        public int DataSyncTaxSetting(long userID)
        {
            // Pushes the tax-rate table from the main database to every partition other than the
            // main one, passing each partition's DBAccessID. The result counts successful
            // partitions, since DataSyncOneServerTax returns 1 on success.
            DBAccess[] dbAccesses = new DBAccessPageUrl().GetDBAccessAll();
            string strMainDBConn = string.Empty;

            int iCodeTotal = 0;
            foreach (DBAccess dbAccess in dbAccesses)
            {
                strMainDBConn = PublicFuction.Decrypt(dbAccess.ConnStr);
                if (strMainDBConn != SysConfig.ConnectionString)
                {
                    ReturnCode returnCode = DataSyncOneServerTax(strMainDBConn, userID, dbAccess.DBAccessID);
                    if (returnCode.Code > 0)
                    {
                        iCodeTotal = iCodeTotal + returnCode.Code;

                    }
                }
            }
            return iCodeTotal;
        }

        /// <summary>
        /// Single-partition tax sync. It takes the partition lock with StartDataSyncFromSub, stages
        /// Wygl_System_TaxSetting from the main database into Wygl_System_TaxSetting_Temp on the
        /// partition through MainDataBak with ID -9999, then runs
        /// System_TaxSetting_DataSyncFromMainServerByWeb there. A negative lock result is returned
        /// as it is; otherwise Code 1 means success and 0 failure. The lock is released after a
        /// staging failure and in the finally block.
        /// </summary>
        public ReturnCode DataSyncOneServerTax(string connectStr, long userID, long dbID)
        {
            ReturnCode returnCode = new ReturnCode();
            returnCode = StartDataSyncFromSub(connectStr);
            // Only negative codes (-1 when busy, -100 on error) stop here. Any other code from the
            // lock query lets the sync continue.
            if (returnCode.Code < 0)
            {
                return returnCode;
            }
            SqlConnection connection = null;
            SqlConnection mainConn = null;
            try
            {
                connection = new SqlConnection(connectStr);
                mainConn = new SqlConnection(SysConfig.ConnectionString);
            }
            catch (Exception e)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "连接分区数据库服务器失败！", e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }

            // When the partition is the main database itself, the method returns Code 1 at this
            // point.
            if (connection.DataSource == mainConn.DataSource && connection.Database == mainConn.Database)
            {
                returnCode.Code = 1;
                return returnCode;
            }
            returnCode = MainDataBak(SysConfig.ConnectionString, connectStr, "-9999");
            if (returnCode.Code != 1)
            {
                StopDataSyncFromSub(connectStr);
                return returnCode;
            }


            #region  同步数据】ms
            String procName = "System_TaxSetting_DataSyncFromMainServerByWeb";
            SqlCommand cmd = new SqlCommand(procName, connection);
            cmd.CommandType = CommandType.StoredProcedure;
            // The partition's DBAccessID is sent as @DBID.
            cmd.Parameters.Add("@DBID", SqlDbType.BigInt, -1).Value = dbID;
            cmd.Parameters.Add("@UserID", SqlDbType.BigInt, 8).Value = userID;
            cmd.CommandTimeout = 12000;
            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                int iCode = cmd.ExecuteNonQuery();
                DBAccessPageUrl.WriteLog("DataSyncOK.txt", HideConnPassword(connectStr), "exec " + procName + GetParametersExecStr(cmd.Parameters));

                returnCode.Code = 1;
                return returnCode;
            }
            catch (Exception e)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "exec " + procName + GetParametersExecStr(cmd.Parameters), e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }
            finally
            {
                // Releases the partition lock taken at the start, on success and on failure.
                StopDataSyncFromSub(connectStr);

                if (connection != null && connection.State == ConnectionState.Open)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
            #endregion
        }

        //全国行政区域
        public int DataSyncNationalCity(long userID)
        {
            // Same loop as DataSyncTaxSetting for the administrative-area table System_Area, with
            // one DataSyncOneServerNationalCity call per partition other than the main one.
            DBAccess[] dbAccesses = new DBAccessPageUrl().GetDBAccessAll();
            string strMainDBConn = string.Empty;

            int iCodeTotal = 0;
            foreach (DBAccess dbAccess in dbAccesses)
            {
                strMainDBConn = PublicFuction.Decrypt(dbAccess.ConnStr);
                if (strMainDBConn != SysConfig.ConnectionString)
                {
                    ReturnCode returnCode = DataSyncOneServerNationalCity(strMainDBConn, userID, dbAccess.DBAccessID);
                    if (returnCode.Code > 0)
                    {
                        iCodeTotal = iCodeTotal + returnCode.Code;
                    }
                }
            }
            return iCodeTotal;
        }

        /// <summary>
        /// Same steps as DataSyncOneServerTax, but with ID -10000, which stages System_Area into
        /// System_Area_Temp on the partition, and with
        /// System_NationalCity_DataSyncFromMainServerByWeb as the merge procedure.
        /// </summary>
        public ReturnCode DataSyncOneServerNationalCity(string connectStr, long userID, long dbID)
        {
            ReturnCode returnCode = new ReturnCode();
            returnCode = StartDataSyncFromSub(connectStr);
            if (returnCode.Code < 0)
            {
                return returnCode;
            }
            SqlConnection connection = null;
            SqlConnection mainConn = null;
            try
            {
                connection = new SqlConnection(connectStr);
                mainConn = new SqlConnection(SysConfig.ConnectionString);
            }
            catch (Exception e)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "连接分区数据库服务器失败！", e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }

            if (connection.DataSource == mainConn.DataSource && connection.Database == mainConn.Database)
            {
                returnCode.Code = 1;
                return returnCode;
            }
            returnCode = MainDataBak(SysConfig.ConnectionString, connectStr, "-10000");
            if (returnCode.Code != 1)
            {
                StopDataSyncFromSub(connectStr);
                return returnCode;
            }


            #region  同步数据】ms
            String procName = "System_NationalCity_DataSyncFromMainServerByWeb";
            SqlCommand cmd = new SqlCommand(procName, connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@DBID", SqlDbType.BigInt, -1).Value = dbID;
            cmd.Parameters.Add("@UserID", SqlDbType.BigInt, 8).Value = userID;
            cmd.CommandTimeout = 12000;
            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                int iCode = cmd.ExecuteNonQuery();
                DBAccessPageUrl.WriteLog("DataSyncOK.txt", HideConnPassword(connectStr), "exec " + procName + GetParametersExecStr(cmd.Parameters));

                returnCode.Code = 1;
                return returnCode;
            }
            catch (Exception e)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(connectStr), "exec " + procName + GetParametersExecStr(cmd.Parameters), e);
                returnCode.Code = 0;
                returnCode.Summary = e.Message;
                return returnCode;
            }
            finally
            {
                StopDataSyncFromSub(connectStr);

                if (connection != null && connection.State == ConnectionState.Open)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
            #endregion
        }

        #region 群同步辅助方法

        /// <summary>
        /// 获取项目编号数据表
        /// </summary>
        /// <param name="connStr"></param>
        /// <returns></returns>
        private DataTable GetPrecinctID(string connStr)
        {
            // Lists the IDs of CRM_HouseInfo rows with ResKind 1 that are neither deleted nor
            // stopped, treating NULL flags as 0. Each ID becomes one precinct pass in
            // DateSyncFromAllSubServer.
            SqlConnection conn = new SqlConnection(connStr);

            string sql = "SELECT ID FROM dbo.CRM_HouseInfo WITH(NOLOCK) WHERE ResKind=1 AND ISNULL(IsDelete,0) = 0 AND ISNULL(IsStop,0)=0";

            DataTable dt = new DataTable();
            DataSource.Query(conn, sql, null, dt);
            return dt;
        }

        private bool StartDataSyncWithJudge(string conStr)
        {
            // Claims the partition lock for DataSyncOneServer and records DataSyncBeginTime. The
            // lock is free when the state is NULL or 'Stoped', or when it has been 'Running' since
            // an earlier calendar day; for example, a run started at 23:50 can be taken over at
            // 00:10. Any exception is logged and returns false, which the caller treats as busy.
            bool result = false;
            try
            {
                SqlConnection conn = new SqlConnection(conStr);
                string sql = @"IF EXISTS (SELECT 1 FROM System_Configs 
					                    WHERE ISNULL(DataSyncState,'Stoped')='Stoped' 
					                    OR (ISNULL(DataSyncState,'Stoped')='Running' AND DATEDIFF(DAY,DataSyncBeginTime,GETDATE())>0)
                            )
                            BEGIN 
                                UPDATE System_Configs SET DataSyncState='Running',DataSyncBeginTime=GETDATE()
                                SELECT 1
                            END
                            ELSE 
                            BEGIN 
                                SELECT 0
                            END";

                DataTable dt = new DataTable();
                ReturnCode returnCode = DataSource.Query(conn, sql, null, dt);
                if (dt != null && dt.Rows.Count > 0)
                {
                    if (PublicFuction.CNullToInt(dt.Rows[0][0]) == 1)
                    {
                        result = true;
                        DBAccessPageUrl.WriteLog("", "", "修改同步状态");
                    }

                }
            }
            catch (Exception ex)
            {
                DBAccessPageUrl.WriteLog("DataSyncError.txt", HideConnPassword(conStr), "修改同步状态失败！",ex);
            }
            return result;
        }

        //写错误日志
        private void ErrorLog(long UserID, string ErrMsg)
        {
            try
            {
                // Writes one row to System_OperationLog on the main database with the current time
                // and an empty IP, passing the user and message as parameters. Every exception is
                // swallowed, so a logging failure never changes a sync result.
                string strSql = "INSERT INTO dbo.System_OperationLog(UserID,Summary,OperatorDate,IP) VALUES (@SyncUserID,@SyncErrMsg,GETDATE(),'')";
                using (SqlConnection sqlConn = new SqlConnection(SysConfig.ConnectionString))
                {
                    sqlConn.Open();
                    using (SqlCommand sqlCom = sqlConn.CreateCommand())
                    {
                        sqlCom.CommandText = strSql;
                        sqlCom.CommandType = CommandType.Text;
                        sqlCom.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@SyncUserID",
                            SqlDbType = SqlDbType.BigInt,
                            Size = 0,
                            Value = UserID.ToString()
                        });
                        sqlCom.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@SyncErrMsg",
                            SqlDbType = SqlDbType.NVarChar,
                            Size = 4000,
                            Value = ErrMsg
                        });
                        sqlCom.ExecuteNonQuery();
                    }
                    sqlConn.Close();

                }
                
            }
            catch
            {
            }
        }

        //用于数据同步中保存日志用的
        private string GetDbName(string connectionString)
        {
            // Builds a short server-and-database label for log messages. It lower-cases the
            // string, splits it on semicolons and keeps each part containing "server=" or
            // "database=". For example, "Server=S1;Database=D1;Pwd=x" becomes
            // "server=s1;database=d1;". A string that uses the Data Source and Initial Catalog
            // keys yields an empty label.
            string[] arr = connectionString.ToLower().Split(';');//先分割分号
            string Tmp = string.Empty;
            foreach (string item in arr)
            {
                if (item.IndexOf("server=") >= 0) Tmp = Tmp + item + ";";
                if (item.IndexOf("database=") >= 0) Tmp = Tmp + item + ";";
            }
            return Tmp;
        }

        #endregion
    }
}

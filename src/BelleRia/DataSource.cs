/*
 * Runs SQL text and stored procedures against one database, or fans them out across several
 * database partitions, and returns results through a ReturnCode and a DataSet or DataTable that
 * the caller supplies. Nearly every public method brackets its work with a CurrentLimitRule: Begin
 * is called first, a negative Code returns before any database call, and End runs in a finally
 * block once Begin has passed. Single-database calls create a Database inside a using block.
 * Partition calls resolve one connection string per partition id and start one Task per target
 * through QueryWork or the RunProcWork helpers. They then wait on all tasks, usually tag the rows
 * with an ObteLix_DbId column, and merge them into the caller's container. Exceptions are written
 * to the shared static dbLog and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using BelleRia.Base;
using BelleRia.Log;
using BelleRia.BPMWorkFlow;

using System.Collections;


namespace BelleRia
{
    /// <summary>
    /// 数据源类，用于连接数据库，执行数据库处理
    /// </summary>
    public class DataSource
    {
        /// <summary>
        /// Shared by every method and every thread that uses this class; each catch block writes
        /// the exception here before rethrowing it to the caller.
        /// </summary>
        private static ILogger dbLog = new DBLogger();

        // 保存表结构信息
        private static Hashtable tables = new Hashtable();
        /// <summary>
        /// Each construction overwrites the static lastLoadTime with the current local time, so the
        /// value reflects the most recently created instance rather than anything held per
        /// instance.
        /// </summary>
        public DataSource()
        {
            lastLoadTime = System.DateTime.Now;
        }

        /// <summary>
        /// 得到表结构缓冲
        /// </summary>
        /// <returns></returns>
        public static Hashtable getStructures()
        {
            // Returns the buffer held by BelleRia.Business.Runtime.Buffer; the static tables field
            // of this class is not read here.
            return BelleRia.Business.Runtime.Buffer.getStructures();
        }


        /// <summary>
        /// Static, so it is shared across all instances; in this class only the constructor writes
        /// it.
        /// </summary>
        private static DateTime lastLoadTime;

        /// <summary>
        /// 绑定数据
        /// </summary>
        /// <param name="commandText">CommandText</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="ds">DataSet</param>
        /// <returns>BelleRia.Base.ReturnCode</returns>
        public static ReturnCode Bind(string commandText, ParameterList sqlParameters, DataSet ds)
        {
            // Every path below replaces this value: Begin's result when Begin returns a negative
            // Code, otherwise ExecuteDataset's result.
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            // Begin receives the command text; a negative Code is returned straight to the caller,
            // and End is not called because the try block is never entered.
            r = clr.Begin(commandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                // The using block disposes the Database even when ExecuteDataset throws, before
                // the catch logs the exception.
                using (Database db = new Database())
                {
                    // The text returned by CheckForSql replaces commandText, so whatever it
                    // produces is what reaches the database.
                    commandText = DBFinancialPageUrl.CheckForSql(commandText);
                    // Results land in ds under the table name SystemConst.DefaultTableName, the
                    // same as the Query overload that takes a ParameterList and a DataSet.
                    r = db.ExecuteDataset(commandText, sqlParameters, SystemConst.DefaultTableName, ds);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                // The exception is rethrown after logging, so callers see a database failure as an
                // exception rather than as a negative ReturnCode.
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;            
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static ReturnCode Query(string commandText, DataSet ds)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(commandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    commandText = DBFinancialPageUrl.CheckForSql(commandText);
                    // No parameters and no table name are passed, so the name of the table added
                    // to ds is left to ExecuteDataset.
                    r = db.ExecuteDataset(commandText, null, ds);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// Same body as Bind: the statement runs once on the default connection and the rows go
        /// into ds under SystemConst.DefaultTableName.
        /// </summary>
        public static ReturnCode Query(string commandText, ParameterList sqlParameters, DataSet ds)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(commandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    commandText = DBFinancialPageUrl.CheckForSql(commandText);
                    r = db.ExecuteDataset(commandText, sqlParameters, SystemConst.DefaultTableName, ds);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// sql查询
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="sqlParameters"></param>
        /// <param name="tableName"></param>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static ReturnCode Query(string commandText, ParameterList sqlParameters, string tableName, DataSet ds)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(commandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    commandText = DBFinancialPageUrl.CheckForSql(commandText);
                    // The caller chooses the table name, which lets several calls fill separate
                    // tables of one DataSet.
                    r = db.ExecuteDataset(commandText, sqlParameters, tableName, ds);
                }

            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 查询（分区）
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="sqlParameters"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static ReturnCode Query(string commandText, ParameterList sqlParameters, DataTable dt, bool isSegmentSearch = false, int DBType = 0)
        {
            // A call with only three arguments binds to the three-parameter Query overload, so
            // this body runs only when isSegmentSearch or DBType is passed explicitly.
            List<long> dbIdList = new List<long>();
            if (isSegmentSearch)
            {
                // With isSegmentSearch true, the id list is every DBAccessID returned by
                // GetSegmentDbAccess; with false it is only partition 1.
                dbIdList = BelleRia.Base.DBAccessPageUrl.GetSegmentDbAccess().Select(t => t.DBAccessID).ToList();
            }
            else
            {
                dbIdList.Add(1);
            }
            // Binds to the List<long> overload. That overload drops ids that share a connection
            // string, runs one task for each remaining id and merges the rows into dt.
            return Query(commandText, sqlParameters, dt, dbIdList, DBType);
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="sqlParameters"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static ReturnCode Query(string commandText, ParameterList sqlParameters, DataTable dt)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(commandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    commandText = DBFinancialPageUrl.CheckForSql(commandText);
                    // Fills dt directly with one statement on the default connection; no
                    // ObteLix_DbId column is added here, unlike the partition overloads.
                    r = db.ExecuteDataset(commandText, sqlParameters, dt);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// sql语句段分区查询（带 page_onoff)
        /// </summary>
        /// <param name="segmentCommandList"></param>
        /// <returns></returns>
        public static ReturnCode Query(IList<SegmentCommand> segmentCommandList, DataTable SqlDT)
        {
            ReturnCode r = new ReturnCode();
            // This check runs before Begin, so an empty list never reaches the limit rule and
            // returns a ReturnCode with only its Message set.
            if (segmentCommandList.Count == 0)
            {
                r.Message = "执行失败，原因:segmentCommandList参数为空";
                return r;
            }

            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            // Begin and End are called once for the whole fan-out, with the first command's text,
            // however many segments run.
            r = clr.Begin(segmentCommandList[0].CommandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                r = new ReturnCode();
                List<TaskQueryResult> dtList = new List<TaskQueryResult>();

                DBAccess[] dbAccessList = DBAccessPageUrl.GetNewDBAccessAll();
                List<Task> taskList = new List<Task>();
                foreach (SegmentCommand item in segmentCommandList)
                {
                    // The local copy keeps the lambda below bound to this iteration's command.
                    SegmentCommand param = item;

                    //读写分离
                    var dpu = DBAccessPageUrl.GetPageURLEntity(param.DbId);
                    // The connection string depends on the partition's DBType and isRead values
                    // from GetPageURLEntity, so each segment is routed according to its own
                    // partition entry.
                    var dbConnStr = DBAccessPageUrl.GetServerConnString(param.DbId.ToString(), dpu.DBType.ToString(), dpu.isRead);
                    // Each task receives the list returned by Copy() instead of the caller's
                    // ParameterList, so concurrent tasks do not hand the same list object to their
                    // Database instances.
                    var pl = param.ParameterList.Copy();
                    // QueryWork decrypts the connection string, runs the text on a pool thread and
                    // returns the filled table together with the segment's DbId and the
                    // ReturnCode.
                    var task = Task<TaskQueryResult>.Factory.StartNew(() => DataSource.QueryWork(param.CommandText, pl, dbConnStr, param.DbId));
                    taskList.Add(task);
                }
                //等待所有任务完成
                Task.WaitAll(taskList.ToArray());

                // If any task threw, the WaitAll above raises an AggregateException into the catch
                // and no rows are copied. Otherwise r starts from Code 100 and is replaced below
                // by any task whose ReturnCode is negative.
                r = new ReturnCode();
                r.Code = 100;
                r.Message = "处理成功!";
                foreach (Task<TaskQueryResult> task in taskList)
                {

                    TaskQueryResult tqr = new TaskQueryResult();
                    tqr.DbId = task.Result.DbId;
                    tqr.Dt = task.Result.Dt;
                    // Each negative result replaces r, so with several failures the result of the
                    // last failing task in list order is returned; rows from failed tasks are
                    // still merged.
                    if (task.Result.ReturnCode.Code < 0)
                    {
                        r = task.Result.ReturnCode;
                    }

                    //增加数据库分区Id列
                    DataColumn dc = new DataColumn("ObteLix_DbId", typeof(Int32));
                    // Adding a column that has a DefaultValue fills every row already in the table
                    // with the partition id. For example, all rows from DbId 3 get ObteLix_DbId =
                    // 3, so merged rows can be traced to their source.
                    dc.DefaultValue = tqr.DbId;
                    tqr.Dt.Columns.Add(dc);
                    dtList.Add(tqr);
                }


                //列定义
                foreach (DataColumn dc in dtList[0].Dt.Columns)
                {
                    // SqlDT's columns are built from the first result only, by name and type;
                    // SqlDT must not already hold columns with those names, since Columns.Add
                    // rejects duplicates.
                    DataColumn dcNew = new DataColumn(dc.ColumnName, dc.DataType);
                    SqlDT.Columns.Add(dcNew);
                }

                //数据合并
                foreach (TaskQueryResult tqr in dtList)
                {
                    foreach (DataRow dr in tqr.Dt.Rows)
                    {
                        // Rows are copied by position through ItemArray, so every segment must
                        // return its columns in the same order as the first; a row with more
                        // values than SqlDT has columns is rejected.
                        SqlDT.Rows.Add(dr.ItemArray);
                    }
                }


            }

            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="conn">SqlConnection</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="commandText">sql语句</param>
        /// <param name="dt">查询结果</param>
        /// <returns>BelleRia.Base.ReturnCode</returns>
        public static ReturnCode Query(SqlConnection conn, string commandText, ParameterList sqlParameters, DataTable dt)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(commandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    commandText = DBFinancialPageUrl.CheckForSql(commandText);
                    // The caller's connection is handed to ExecuteDataset together with the text
                    // returned by CheckForSql.
                    r = db.ExecuteDataset(conn, commandText, sqlParameters, dt);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="conn">SqlConnection</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="commandText">sql语句</param>
        /// <param name="ds">查询结果</param>
        /// <returns>BelleRia.Base.ReturnCode</returns>
        public static ReturnCode Query(SqlConnection conn, string commandText, ParameterList sqlParameters, DataSet ds)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(commandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    // Unlike the DataTable variant above, the text is not passed through
                    // CheckForSql first.
                    r = db.ExecuteDataset(conn, commandText, sqlParameters, ds);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 查询（分区）
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="sqlParameters"></param>
        /// <param name="dt"></param>
        /// <param name="strDbIds">"1,10,2" 多个参数逗号分隔</param>
        /// <returns></returns>
        public static ReturnCode Query(string commandText, ParameterList sqlParameters, DataTable dt, string strDbIds)
        {
            // GetDBIDList parses the ids and drops duplicates, so "1,10,2,10" gives [1, 10, 2]. A
            // non-numeric or empty entry throws before the limit rule is entered, and a null
            // string throws as well.
            List<long> dbIdList = GetDBIDList(strDbIds);
            // With no DBType argument, the List<long> overload uses 0, so each partition's own
            // DBType selects its connection string.
            return Query(commandText, sqlParameters, dt, dbIdList);
        }

        /// <summary>
        /// 查询（分区）
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="sqlParameters"></param>
        /// <param name="dt"></param>
        /// <param name="DBType">0:不根据数据库类型执行， sql=2 ，oracle =3</param>
        /// <returns></returns>
        public static ReturnCode Query(string commandText, ParameterList sqlParameters, DataTable dt, List<long> dbIdList, int DBType = 0)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(commandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                // The empty-list check sits inside the try, after Begin, so the finally still
                // calls End; r here is Begin's result with its Message replaced.
                if (dbIdList.Count == 0)
                {
                    r.Message = "执行失败，原因:数据库分区Id数组为空";
                    return r;
                }
                r = new ReturnCode();

                // A null list is replaced so that Copy() can be called once per partition below.
                if (sqlParameters == null)
                {
                    sqlParameters = new ParameterList();
                }
                List<TaskQueryResult> dtList = new List<TaskQueryResult>();
                DBAccess[] dbAccessList = DBAccessPageUrl.GetNewDBAccessAll();
                List<Task> taskList = new List<Task>();
                // Maps partition id to connection string and drops repeats, so the statement runs
                // once per distinct connection string.
                Dictionary<long, string> dic = new Dictionary<long, string>();
                foreach (var key in dbIdList)
                {
                    var dpu = DBAccessPageUrl.GetPageURLEntity(key);
                    // A positive DBType overrides the configured type for every id; for example,
                    // DBType 3 asks GetServerConnString for type 3 whatever dpu.DBType holds,
                    // while 0 keeps dpu.DBType.
                    var dbConnStr = DBAccessPageUrl.GetServerConnString(key.ToString(), DBType > 0 ? DBType.ToString() : dpu.DBType.ToString(), dpu.isRead);
                    // An id is skipped when its connection string is already mapped or the id is
                    // already a key. For example, ids [1, 2] that resolve to the same string are
                    // queried once, and the rows are tagged with id 1 only.
                    if (!dic.Values.Contains(dbConnStr) && !dic.Keys.Contains(key))
                        dic.Add(key, dbConnStr);
                }
                
                foreach (var key in dic.Keys)
                {    
                    var pl = sqlParameters.Copy();
                    
                    // The lambda reads dic[key] on a pool thread; dic is fully built at this point
                    // and is not changed while the tasks run.
                    var task = Task<TaskQueryResult>.Factory.StartNew(() => DataSource.QueryWork(commandText, pl, dic[key], key));
                    taskList.Add(task);
                }
                //等待所有任务完成
                Task.WaitAll(taskList.ToArray());

                r = new ReturnCode();
                r.Code = 100;
                r.Message = "处理成功!";
                // Same collection step as in the segment Query: Code 100 unless a task reports a
                // negative Code, with the last failing task's ReturnCode winning.
                foreach (Task<TaskQueryResult> task in taskList)
                {

                    TaskQueryResult tqr = new TaskQueryResult();
                    tqr.DbId = task.Result.DbId;
                    tqr.Dt = task.Result.Dt;
                    if (task.Result.ReturnCode.Code < 0)
                    {
                        r = task.Result.ReturnCode;
                    }

                    //增加数据库分区Id列
                    DataColumn dc = new DataColumn("ObteLix_DbId", typeof(Int32));
                    dc.DefaultValue = tqr.DbId;
                    tqr.Dt.Columns.Add(dc);
                    dtList.Add(tqr);
                }

                //数据合并
                foreach (TaskQueryResult tqr in dtList)
                {
                    // DataTable.Merge adds any column dt lacks, including ObteLix_DbId, so dt's
                    // schema grows to the union of all results. Rows are appended unless a primary
                    // key on dt lets Merge match them.
                    dt.Merge(tqr.Dt);
                }

            }

            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// Runs the same statement on every partition returned by GetAllDBAccessIDByDBType, once
        /// per distinct connection string. All rows are merged into dt with an ObteLix_DbId column
        /// recording the source partition.
        /// </summary>
        public static ReturnCode QueryAllDB(string commandText, ParameterList sqlParameters, DataTable dt)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(commandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                r = new ReturnCode();

                if (sqlParameters == null)
                {
                    sqlParameters = new ParameterList();
                }
                List<TaskQueryResult> dtList = new List<TaskQueryResult>();
                List<DBAccessPageUrlEntity> dbAccessList = DBAccessPageUrl.GetAllDBAccessIDByDBType();

                List<Task> taskList = new List<Task>();
                // Connection strings already launched; a partition whose string is already in this
                // list is not queried again, so its id never appears in ObteLix_DbId.
                List<string> connectServerList = new List<string>();
                foreach (var dpu in dbAccessList)
                {
                    string dbConnStr = string.Empty;
                    // Each partition's own DBType and isRead values decide the connection string;
                    // there is no caller override as in the List<long> Query overload.
                    dbConnStr = DBAccessPageUrl.GetServerConnString(dpu.DBID.ToString(), dpu.DBType.ToString(), dpu.isRead);
                    if (!connectServerList.Contains(dbConnStr))
                    {
                        var pl = sqlParameters.Copy();
                        // dpu and dbConnStr are declared inside the loop, so each lambda captures
                        // its own partition and connection string.
                        var task = Task<TaskQueryResult>.Factory.StartNew(() => DataSource.QueryWork(commandText, pl, dbConnStr, dpu.DBID));
                        taskList.Add(task);
                        connectServerList.Add(dbConnStr);
                    }
                }
                //等待所有任务完成
                Task.WaitAll(taskList.ToArray());

                r = new ReturnCode();
                r.Code = 100;
                r.Message = "处理成功!";
                foreach (Task<TaskQueryResult> task in taskList)
                {

                    TaskQueryResult tqr = new TaskQueryResult();
                    tqr.DbId = task.Result.DbId;
                    tqr.Dt = task.Result.Dt;
                    if (task.Result.ReturnCode.Code < 0)
                    {
                        r = task.Result.ReturnCode;
                    }

                    //增加数据库分区Id列
                    DataColumn dc = new DataColumn("ObteLix_DbId", typeof(Int32));
                    dc.DefaultValue = tqr.DbId;
                    tqr.Dt.Columns.Add(dc);
                    dtList.Add(tqr);
                }

                //数据合并
                foreach (TaskQueryResult tqr in dtList)
                {
                    dt.Merge(tqr.Dt);
                }

            }

            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 分页查询--Proc
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="CurrentPage"></param>
        /// <param name="PageSize"></param>
        /// <param name="dt"></param>
        /// <param name="TotalCount"></param>
        /// <returns></returns>
        public static ReturnCode Query(string commandText, int CurrentPage, int PageSize, out DataTable dt, out int TotalCount)
        {
            // Every call, whatever the SQL, is passed to Begin under the procedure name
            // QueryByPage rather than the SQL text.
            string strProcedureName = "QueryByPage";
            ReturnCode getReturnCode = new ReturnCode();
            // The out parameters start as an empty table and 0, so a negative Begin result still
            // leaves them assigned.
            dt = new DataTable();
            TotalCount = 0;

            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            getReturnCode = clr.Begin(strProcedureName);
            if (getReturnCode.Code < 0)
            {
                return getReturnCode;
            }
            try
            {
                ParameterList sqlParameters = new ParameterList();
                // The caller's SQL is sent as the @sql value and the procedure does the paging;
                // CurrentPage and PageSize are forwarded unchanged.
                sqlParameters.addParameter("@currentpage", SqlDbType.Int, 0, CurrentPage);
                sqlParameters.addParameter("@pagesize", SqlDbType.Int, 0, PageSize);
                sqlParameters.addParameter("@sql", SqlDbType.VarChar, 0, commandText);
                DataSet DS = new DataSet();
                getReturnCode = new Database().RunProc(strProcedureName, sqlParameters, DS);
                // DS is created just above and is never null here, so the else branch runs only
                // when RunProc returns a negative Code; dt is then null, not an empty table.
                if (DS != null && getReturnCode.Code >= 0)
                {
                    // The procedure's second result set holds the total row count in its first
                    // cell, and the third holds the page rows. If fewer sets come back, the
                    // indexing throws and the exception is logged and rethrown.
                    TotalCount = Int32.Parse(DS.Tables[1].Rows[0][0].ToString());
                    dt = DS.Tables[2];
                }
                else
                {
                    TotalCount = 0;
                    dt = null;
                }
            }
            catch (Exception e)
            {       
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return getReturnCode;
        }

        /// <summary>
        /// 分页查询--Proc
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="primaryKey"></param>
        /// <param name="CurrentPage"></param>
        /// <param name="PageSize"></param>
        /// <param name="dt"></param>
        /// <param name="TotalCount"></param>
        /// <returns></returns>
        public static ReturnCode Query(string commandText, string primaryKey, int CurrentPage, int PageSize, out DataTable dt, out int TotalCount)
        {
            string strProcedureName = "System_QueryByPage_SelectTopNotIn";
            ReturnCode getReturnCode = new ReturnCode();
            dt = new DataTable();
            TotalCount = 0;

            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            getReturnCode = clr.Begin(strProcedureName);
            if (getReturnCode.Code < 0)
            {
                return getReturnCode;
            }
            try
            {
                // SqlTextPart supplies the SelecColumn, MainTableJoin, WhereCondition and OrderBy
                // parts, which are passed to the procedure as separate parameters.
                SqlTextPart s = new SqlTextPart(commandText);

                ParameterList sqlParameters = new ParameterList();
                sqlParameters.addParameter("@SelecColumn", SqlDbType.VarChar, 0, s.SelecColumn);
                sqlParameters.addParameter("@MainTableJoin", SqlDbType.VarChar, 0, s.MainTableJoin);
                sqlParameters.addParameter("@WhereCondition", SqlDbType.VarChar, 0, s.WhereCondition);
                sqlParameters.addParameter("@OrderBy", SqlDbType.VarChar, 0, s.OrderBy);
                // Size 0 leaves the free-length text parameters unsized, while the key is sized
                // 100 and the integers 4; the sizes go to addParameter unchanged.
                sqlParameters.addParameter("@PrimaryKey", SqlDbType.VarChar, 100, primaryKey);
                sqlParameters.addParameter("@CurrentPage", SqlDbType.Int, 4, CurrentPage);
                sqlParameters.addParameter("@Pagesize", SqlDbType.Int, 4, PageSize);

                DataSet DS = new DataSet();
                getReturnCode = new Database().RunProc(strProcedureName, sqlParameters, DS);
                if (DS != null && getReturnCode.Code >= 0)
                {
                    // Here the count is in the first result set and the page rows in the second,
                    // one position earlier than with QueryByPage.
                    TotalCount = Int32.Parse(DS.Tables[0].Rows[0][0].ToString());
                    dt = DS.Tables[1];
                }
                else
                {
                    TotalCount = 0;
                    dt = null;
                }
            }
            catch (Exception e)
            {            
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return getReturnCode;
        }

        /// <summary>
        /// 分页查询--Proc
        /// <param name="IsUnique">1:表示主键是聚集索引或者是全表中单一列的唯一索引，0:表示没有</param>
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="CurrentPage"></param>
        /// <param name="PageSize"></param>
        /// <param name="dt"></param>
        /// <param name="TotalCount"></param>
        /// <returns></returns>
        public static ReturnCode Query(string commandText, int IsUnique, string primaryKey, int CurrentPage, int PageSize, out DataTable dt, out int TotalCount)
        {

            // Calls the same procedure as the overload without IsUnique and adds only the
            // @IsUnique parameter; the result layout read below is the same.
            string strProcedureName = "System_QueryByPage_SelectTopNotIn";
            ReturnCode getReturnCode = new ReturnCode();
            dt = new DataTable();
            TotalCount = 0;

            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            getReturnCode = clr.Begin(strProcedureName);
            if (getReturnCode.Code < 0)
            {
                return getReturnCode;
            }
            try
            {
                SqlTextPart s = new SqlTextPart(commandText);

                ParameterList sqlParameters = new ParameterList();
                sqlParameters.addParameter("@SelecColumn", SqlDbType.VarChar, 0, s.SelecColumn);
                sqlParameters.addParameter("@MainTableJoin", SqlDbType.VarChar, 0, s.MainTableJoin);
                sqlParameters.addParameter("@WhereCondition", SqlDbType.VarChar, 0, s.WhereCondition);
                sqlParameters.addParameter("@OrderBy", SqlDbType.VarChar, 0, s.OrderBy);
                sqlParameters.addParameter("@PrimaryKey", SqlDbType.VarChar, 100, primaryKey);
                sqlParameters.addParameter("@CurrentPage", SqlDbType.Int, 4, CurrentPage);
                sqlParameters.addParameter("@Pagesize", SqlDbType.Int, 4, PageSize);
                // IsUnique is forwarded as an integer without checking, so any value, not only 0
                // or 1, reaches the procedure.
                sqlParameters.addParameter("@IsUnique", SqlDbType.Int, 4, IsUnique);

                DataSet DS = new DataSet();
                getReturnCode = new Database().RunProc(strProcedureName, sqlParameters, DS);
                if (DS != null && getReturnCode.Code >= 0)
                {
                    TotalCount = Int32.Parse(DS.Tables[0].Rows[0][0].ToString());
                    dt = DS.Tables[1];
                }
                else
                {
                    TotalCount = 0;
                    dt = null;
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return getReturnCode;
        }

        /// <summary>
        /// 分页查询--Proc（SetRowcount）
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="primaryKey"></param>
        /// <param name="orderbyPrimaryKey"></param>
        /// <param name="CurrentPage"></param>
        /// <param name="PageSize"></param>
        /// <param name="dt"></param>
        /// <param name="TotalCount"></param>
        /// <returns></returns>
        public static ReturnCode Query(string commandText, string primaryKey, string orderbyPrimaryKey, int CurrentPage, int PageSize, out DataTable dt, out int TotalCount)
        {
            // Begin is called with this procedure name, so the limit rule sees
            // System_QueryByPage_SetRowcount rather than the SQL text.
            string strProcedureName = "System_QueryByPage_SetRowcount";
            ReturnCode getReturnCode = new ReturnCode();
            dt = new DataTable();
            TotalCount = 0;

            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            getReturnCode = clr.Begin(strProcedureName);
            if (getReturnCode.Code < 0)
            {
                return getReturnCode;
            }
            try
            {
                SqlTextPart s = new SqlTextPart(commandText);

                ParameterList sqlParameters = new ParameterList();
                // @SelecColumn is declared here with size 500 and @OrderbyPrimaryKey with size 4,
                // where the other paging overloads use 0 for their text parts.
                sqlParameters.addParameter("@SelecColumn", SqlDbType.VarChar, 500, s.SelecColumn);
                sqlParameters.addParameter("@MainTableJoin", SqlDbType.VarChar, 0, s.MainTableJoin);
                sqlParameters.addParameter("@WhereCondition", SqlDbType.VarChar, 0, s.WhereCondition);
                sqlParameters.addParameter("@PrimaryKey", SqlDbType.VarChar, 100, primaryKey);
                sqlParameters.addParameter("@OrderbyPrimaryKey", SqlDbType.VarChar, 4, orderbyPrimaryKey);
                sqlParameters.addParameter("@CurrentPage", SqlDbType.Int, 4, CurrentPage);
                sqlParameters.addParameter("@Pagesize", SqlDbType.Int, 4, PageSize);

                DataSet DS = new DataSet();
                getReturnCode = new Database().RunProc(strProcedureName, sqlParameters, DS);
                if (DS != null && getReturnCode.Code >= 0)
                {
                    // Count first, page rows second, as with System_QueryByPage_SelectTopNotIn.
                    TotalCount = Int32.Parse(DS.Tables[0].Rows[0][0].ToString());
                    dt = DS.Tables[1];
                }
                else
                {
                    TotalCount = 0;
                    dt = null;
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return getReturnCode;
        }

        /// <summary>
        /// 查询（分页语句参数：每页显示的字段、表结构、排序字段、条件，页大小，页码，是否倒序）
        /// </summary>
        /// <param name="tbName"></param>
        /// <param name="tbFields"></param>
        /// <param name="tbOrder"></param>
        /// <param name="Condition"></param>
        /// <param name="PageSize"></param>
        /// <param name="PageIndex"></param>
        /// <param name="OrderType"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static ReturnCode Query_Page(string tbName, string tbFields, string tbOrder, string Condition, int PageSize, int PageIndex, int OrderType, out DataTable dt)
        {
            // Every argument is forwarded as given; tbName, tbFields, tbOrder and Condition are
            // sent as text for the procedure to use.
            string strProcedureName = "System_Common_Page";
            dt = new DataTable();
            ReturnCode getReturnCode = new ReturnCode();

            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            getReturnCode = clr.Begin(strProcedureName);
            if (getReturnCode.Code < 0)
            {
                return getReturnCode;
            }
            try
            {
                ParameterList sqlParameters = new ParameterList();
                sqlParameters.addParameter("@tbName", SqlDbType.VarChar, 0, tbName);
                sqlParameters.addParameter("@tbGetFields", SqlDbType.VarChar, 0, tbFields);
                sqlParameters.addParameter("@OrderfldName", SqlDbType.VarChar, 0, tbOrder);
                sqlParameters.addParameter("@PageSize", SqlDbType.Int, 0, PageSize);
                sqlParameters.addParameter("@PageIndex", SqlDbType.Int, 0, PageIndex);
                sqlParameters.addParameter("@OrderType", SqlDbType.Int, 0, OrderType);
                sqlParameters.addParameter("@strWhere", SqlDbType.VarChar, 0, Condition);

                // The procedure's rows are read into a DataTable, not a DataSet, so no total count
                // is returned; a negative Code sets dt to null.
                DataTable ds = new DataTable();
                getReturnCode = new Database().RunProc(strProcedureName, sqlParameters, ds);
                if (ds != null && getReturnCode.Code >= 0)
                {
                    dt = ds;
                }
                else
                {
                    dt = null;
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return getReturnCode;
        }

        /// <summary>
        /// sql语句返回dataset
        /// <param name="commandText">sql语句</param>
        /// <param name="ds">DataSet</param>
        /// <returns>BelleRia.Base.ReturnCode</returns>
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static ReturnCode QueryDataSet(string commandText, ParameterList sqlParameters, DataSet ds)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(commandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    // The text is sent as given, without CheckForSql, and no table name is passed.
                    r = db.ExecuteDataset(commandText, sqlParameters, ds);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="commandText">CommandText</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <returns>bool(是否执行成功)</returns>
        public static ReturnCode Execute(string commandText, ParameterList sqlParameters)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(commandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                // ds receives whatever the statement returns under SystemConst.ExecuteTableName
                // and is then dropped; the caller only gets the ReturnCode.
                DataSet ds = new DataSet();
                using (Database db = new Database())
                {
                    r = db.ExecuteDataset(commandText, sqlParameters, SystemConst.ExecuteTableName, ds);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;           
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="conn">SqlConnection</param>
        /// <param name="commandText">CommandText</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <returns>bool(是否执行成功)</returns>
        public static ReturnCode Execute(SqlConnection conn, string commandText, ParameterList sqlParameters)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(commandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                DataSet ds = new DataSet();
                using (Database db = new Database())
                {
                    // Same as the overload above but on the caller's connection; the text is not
                    // passed through CheckForSql on either Execute path.
                    r = db.ExecuteDataset(conn, commandText, sqlParameters, SystemConst.ExecuteTableName, ds);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;         
        }

        /// <summary>
        /// 异步执行
        /// </summary>
        /// <param name="conn">SqlConnection</param>
        /// <param name="commandText">CommandText</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <returns>bool(是否执行成功)</returns>
        public static ReturnCode ExecuteAsync(SqlConnection conn, string commandText, ParameterList sqlParameters)
        {
            // This ReturnCode is returned as created, before the task runs, so it reflects nothing
            // about the statement's outcome.
            ReturnCode r = new ReturnCode();
            // There is no CurrentLimitRule and no try/catch here. The task's result and any
            // exception stay inside a Task that the method does not return.
            Task task = Task.Factory.StartNew(() =>
            {
                DataSet ds = new DataSet();
                Database db = new Database();
                db.ExecuteDataset(conn, commandText, sqlParameters, SystemConst.ExecuteTableName, ds);
            });
            return r;
        }

        /// <summary>
        /// 异步执行
        /// </summary>
        /// <param name="ProcedureName"></param>
        /// <param name="sqlParameters"></param>
        /// <returns></returns>
        public static ReturnCode RunProcAsync(SqlConnection conn, string ProcedureName, ParameterList sqlParameters)
        {
            ReturnCode r = new ReturnCode();
            // Code 100 is set before the procedure starts, so callers get this code whether or not
            // the procedure later succeeds.
            r.Code = 100;

            Task task = Task.Factory.StartNew(() =>
            {
                DataSet ds = new DataSet();
                Database db = new Database();
                db.RunProc(conn, ProcedureName, sqlParameters, ds);

            });

            return r;
        }

        /// <summary>
        /// 异步执行
        /// </summary>
        /// <param name="ProcedureName"></param>
        /// <param name="sqlParameters"></param>
        /// <returns></returns>
        public static ReturnCode RunProcAsync(string ProcedureName, ParameterList sqlParameters)
        {
            ReturnCode r = new ReturnCode();
            // The task's ReturnCode is available only as task.Result, but the method returns the
            // separate r created above without waiting on the task.
            Task<ReturnCode> task = Task.Factory.StartNew<ReturnCode>(() =>
            {
                Database db = new Database();
                return db.RunProc(ProcedureName, sqlParameters);
            });
            return r;
        }

        /// <summary>
        /// 执行成
        /// </summary>
        /// <param name="procName">CommandText</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <returns>bool(是否执行成功)</returns>
        public static ReturnCode RunProc(string procName, ParameterList sqlParameters)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(procName);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    // CheckForProc's return value replaces the procedure name before the procedure
                    // is run.
                    procName = DBFinancialPageUrl.CheckForProc(procName);
                    // With no result container, only the procedure's ReturnCode comes back.
                    r = db.RunProc(procName, sqlParameters);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="ProcedureName">CommandText</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="SqlDT">SqlDT</param>
        /// <returns>bool(是否执行成功)</returns>
        public static ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataTable SqlDT)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(ProcedureName);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    // As in the other single-connection RunProc overloads that take no
                    // SqlConnection, the name is passed through CheckForProc before the rows fill
                    // the caller's SqlDT.
                    ProcedureName = DBFinancialPageUrl.CheckForProc(ProcedureName);
                    r = db.RunProc(ProcedureName, sqlParameters, SqlDT);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="ProcedureName">CommandText</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="ds">DataSet</param>
        /// <returns>bool(是否执行成功)</returns>
        public static ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataSet ds)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(ProcedureName);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    // The DataSet receives every result set the procedure returns, after the name
                    // has been passed through CheckForProc.
                    ProcedureName = DBFinancialPageUrl.CheckForProc(ProcedureName);
                    r = db.RunProc(ProcedureName, sqlParameters, ds);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 执行成
        /// </summary>
        /// <param name="conn">SqlConnection</param>
        /// <param name="ProcedureName">CommandText</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="SqlDT">SqlDT</param>
        /// <returns>bool(是否执行成功)</returns>
        public static ReturnCode RunProc(SqlConnection conn, string ProcedureName, ParameterList sqlParameters, DataTable SqlDT)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(ProcedureName);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    // The caller's connection is used, and the procedure name is run as given,
                    // without CheckForProc.
                    r = db.RunProc(conn, ProcedureName, sqlParameters, SqlDT);
                }
            }
            catch (Exception e)
            {
                 dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 执行成
        /// </summary>
        /// <param name="conn">SqlConnection</param>
        /// <param name="ProcedureName">CommandText</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="ds">DataSet</param>
        /// <returns>bool(是否执行成功)</returns>
        public static ReturnCode RunProc(SqlConnection conn, string ProcedureName, ParameterList sqlParameters, DataSet ds)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(ProcedureName);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    // As in the DataTable variant, the name is not passed through CheckForProc
                    // when a connection is supplied.
                    r = db.RunProc(conn, ProcedureName, sqlParameters, ds);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="ProcedureName">CommandText</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="SqlDT">SqlDT</param>
        /// <param name="cmdTimeout">执行时间</param>
        /// <returns>bool(是否执行成功)</returns>
        public static ReturnCode RunProc(SqlConnection conn, string ProcedureName, ParameterList sqlParameters, DataTable SqlDT, int cmdTimeout)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(ProcedureName);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    // cmdTimeout is forwarded to Database.RunProc, which decides how it is
                    // applied, including a value of 0.
                    r = db.RunProc(conn, ProcedureName, sqlParameters, SqlDT, cmdTimeout);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 执行（分区）
        /// </summary>
        /// <param name="ProcedureName">CommandText</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="SqlDT">SqlDT</param>
        /// <returns>bool(是否执行成功)</returns>
        public static ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataTable SqlDT, bool isSegmentSearch = false)         
        {
            // Three-argument calls bind to the three-parameter RunProc overload, so this body runs
            // only when isSegmentSearch is passed explicitly.
            if (isSegmentSearch)
            {
                // Segment search hands the GetSegmentDbAccess ids to the List<long> overload,
                // which begins and ends its own limit rule, so none is begun here.
                var dbIdList = BelleRia.Base.DBAccessPageUrl.GetSegmentDbAccess().Select(t => t.DBAccessID).ToList();
                return RunProc(ProcedureName, sqlParameters, SqlDT, dbIdList);
            }

            var r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(ProcedureName);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                using (Database db = new Database())
                {
                    // This path calls Database.RunProc with the name as given, unlike the
                    // three-parameter overload, which applies CheckForProc.
                    r = db.RunProc(ProcedureName, sqlParameters, SqlDT);
                }
            }
            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 执行（所有分区都要执行）
        /// </summary>
        /// <param name="ProcedureName"></param>
        /// <param name="sqlParameters"></param>
        /// <param name="SqlDT"></param>
        /// <returns></returns>
        public static ReturnCode RunProcAllDB(string ProcedureName, ParameterList sqlParameters, DataTable SqlDT, int cmdTimeout = 0)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(ProcedureName);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                r = new ReturnCode();

                // Every partition listed by GetAllDBAccessIDByDBType is a candidate; a partition
                // whose connection string matches an earlier one is skipped.
                List<DBAccessPageUrlEntity> dbAccessList = DBAccessPageUrl.GetAllDBAccessIDByDBType();

                List<TaskQueryResult> dtList = new List<TaskQueryResult>();
                List<Task> taskList = new List<Task>();
                List<string> connectServerList = new List<string>();
                foreach (var dpu in dbAccessList)
                {
                    string dbConnStr = string.Empty;
                    dbConnStr = DBAccessPageUrl.GetServerConnString(dpu.DBID.ToString(), dpu.DBType.ToString(), dpu.isRead);
                    if (!connectServerList.Contains(dbConnStr))
                    {
                        var pl = sqlParameters.Copy();
                        // RunProcWork returns the table with its DbId and ReturnCode; cmdTimeout
                        // is passed through, with 0 as the default.
                        var task = Task<TaskQueryResult>.Factory.StartNew(() => DataSource.RunProcWork(ProcedureName, pl, dbConnStr, dpu.DBID, cmdTimeout));
                        taskList.Add(task);
                        connectServerList.Add(dbConnStr);
                    }
                }
                //等待所有任务完成
                Task.WaitAll(taskList.ToArray());

                r = new ReturnCode();
                r.Code = 100;
                r.Message = "处理成功!";
                foreach (Task<TaskQueryResult> task in taskList)
                {

                    TaskQueryResult tqr = new TaskQueryResult();
                    tqr.DbId = task.Result.DbId;
                    tqr.Dt = task.Result.Dt;
                    if (task.Result.ReturnCode.Code < 0)
                    {
                        r = task.Result.ReturnCode;
                    }

                    //增加数据库分区Id列
                    DataColumn dc = new DataColumn("ObteLix_DbId", typeof(Int32));
                    dc.DefaultValue = tqr.DbId;
                    tqr.Dt.Columns.Add(dc);
                    dtList.Add(tqr);
                }

                //表结构比较
                Int32 currcolumncount = 0;
                // Column counts are taken after ObteLix_DbId is added and must match the first
                // result. For example, 5 columns from one partition and 6 from another throws; the
                // catch logs it, the finally still calls End, and nothing is merged.
                currcolumncount = dtList[0].Dt.Columns.Count;
                foreach (var tqr in dtList)
                {
                    var item = tqr;
                    if (currcolumncount != (item.Dt.Columns.Count))
                    {
                        throw new Exception("执行失败，原因:分区" + item.DbId + "的返回数据列不统一");
                    }
                }
                foreach (var tqr in dtList)
                {
                    // Merge matches columns by name, so equal counts with different names still
                    // widen SqlDT's schema to the union.
                    var item = tqr;
                    //数据合并
                    SqlDT.Merge(item.Dt);
                }
            }

            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;

        }

        /// <summary>
        /// sql语句段分区查询（带 page_onoff)
        /// </summary>
        /// <param name="segmentCommandList"></param>
        /// <returns></returns>
        public static ReturnCode RunProc(IList<SegmentCommand> segmentCommandList, DataTable SqlDT)
        {
            ReturnCode r = new ReturnCode();
            if (segmentCommandList.Count == 0)
            {
                r.Message = "执行失败，原因:segmentCommandList参数为空";
                return r;
            }

            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            // As in the segment Query, the limit rule sees one call with the first command's text,
            // and each SegmentCommand names a procedure run on its own partition.
            r = clr.Begin(segmentCommandList[0].CommandText);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                r = new ReturnCode();
                List<TaskQueryResult> dtList = new List<TaskQueryResult>();

                    DBAccess[] dbAccessList = DBAccessPageUrl.GetNewDBAccessAll();
                    List<Task> taskList = new List<Task>();
                    foreach (SegmentCommand item in segmentCommandList)
                    {
                        SegmentCommand param = item;

                        //读写分离
                        var dpu = DBAccessPageUrl.GetPageURLEntity(param.DbId);
                        var dbConnStr = DBAccessPageUrl.GetServerConnString(param.DbId.ToString(), dpu.DBType.ToString(), dpu.isRead);
                        var pl = param.ParameterList.Copy();
                        // RunProcWork is called without a timeout, so its default cmdTimeout of 0
                        // applies.
                        var task = Task<TaskQueryResult>.Factory.StartNew(() => DataSource.RunProcWork(param.CommandText, pl, dbConnStr, param.DbId));
                        taskList.Add(task);
                    }
                    //等待所有任务完成
                    Task.WaitAll(taskList.ToArray());

                    r = new ReturnCode();
                    r.Code = 100;
                    r.Message = "处理成功!";
                    foreach (Task<TaskQueryResult> task in taskList)
                    {

                        TaskQueryResult tqr = new TaskQueryResult();
                        tqr.DbId = task.Result.DbId;
                        tqr.Dt = task.Result.Dt;
                        if (task.Result.ReturnCode.Code < 0)
                        {
                            r = task.Result.ReturnCode;
                        }

                        //增加数据库分区Id列
                        DataColumn dc = new DataColumn("ObteLix_DbId", typeof(Int32));
                        dc.DefaultValue = tqr.DbId;
                        tqr.Dt.Columns.Add(dc);
                        dtList.Add(tqr);
                    }

                //列定义
                foreach (DataColumn dc in dtList[0].Dt.Columns)
                {
                    // Columns come from the first result only, and rows are then added by
                    // position, so every segment must return the same column order.
                    DataColumn dcNew = new DataColumn(dc.ColumnName, dc.DataType);
                    SqlDT.Columns.Add(dcNew);
                }

                //数据合并
                foreach (TaskQueryResult tqr in dtList)
                {
                    foreach (DataRow dr in tqr.Dt.Rows)
                    {
                        SqlDT.Rows.Add(dr.ItemArray);
                    }
                }


            }

            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// sql语句段分区查询（不接page_onoff分库，调用各个分区的相同 ds查询， 包括缓存)
        /// </summary>
        /// <param name="segmentCommandList"></param>
        /// <returns></returns>
        public static ReturnCode RunProc(IList<SegmentCommand> segmentCommandList, DataSet SqlDS)
        {
            // Unlike its siblings, this method has no CurrentLimitRule and no try/catch, so
            // exceptions reach the caller without being logged.
            ReturnCode r = new ReturnCode();
            if (segmentCommandList.Count == 0)
            {
                r.Message = "执行失败，原因:segmentCommandList参数为空";
                return r;
            }
            SegmentCommand item1 = segmentCommandList[0];
            List<TaskQueryResult> dtList = new List<TaskQueryResult>();

            // When IsUsingDBAccess is false, only the first command runs, on the default
            // connection, through the three-parameter DataSet RunProc. dtList stays empty and the
            // merge loop below does nothing.
            if (!DBAccessPageUrl.IsUsingDBAccess)
            {
                r = RunProc(item1.CommandText, item1.ParameterList, SqlDS);
            }
            else
            {

                DBAccess[] dbAccessList = DBAccessPageUrl.GetNewDBAccessAll();
                List<Task> taskList = new List<Task>();
                foreach (SegmentCommand item in segmentCommandList)
                {
                    SegmentCommand param = item;
                    // A SegmentCommand whose DbId is not in GetNewDBAccessAll is skipped without
                    // error. If every command is skipped, WaitAll returns at once and the method
                    // reports Code 100 with SqlDS unchanged.
                    var currentDbAccess = dbAccessList.Where(t => t.DBAccessID == param.DbId).FirstOrDefault();
                    if (currentDbAccess == null)
                    {
                        continue;
                    }
                    var dbConnStr = string.Empty;                        

                    // Passes an empty type string and false, where the Query paths pass the
                    // partition's DBType and isRead.
                    dbConnStr = DBAccessPageUrl.GetServerConnString(currentDbAccess.DBAccessID.ToString(), "", false);
                    var pl = param.ParameterList.Copy();

                    //做了读写分离，从这个里面取
                    var task = Task<TaskQueryResult>.Factory.StartNew(() => DataSource.RunProcWorkDs(param.CommandText, pl, dbConnStr, param.DbId));
                    taskList.Add(task);

                }
                //等待所有任务完成
                Task.WaitAll(taskList.ToArray());

                r = new ReturnCode();
                r.Code = 100;
                r.Message = "处理成功!";
                foreach (Task<TaskQueryResult> task in taskList)
                {

                    TaskQueryResult tqr = new TaskQueryResult();
                    tqr.DbId = task.Result.DbId;
                    tqr.Ds = task.Result.Ds;
                    if (task.Result.ReturnCode.Code < 0)
                    {
                        r = task.Result.ReturnCode;
                    }

                    //增加数据库分区Id列
                    DataColumn dc = new DataColumn("ObteLix_DbId", typeof(Int32));
                    dc.DefaultValue = tqr.DbId;
                    // Only the first table of each DataSet gets the ObteLix_DbId column; later
                    // tables carry no partition id.
                    tqr.Ds.Tables[0].Columns.Add(dc);
                    dtList.Add(tqr);
                }
            }

            //列定义
            for (int i = 0; i < dtList.Count; i++)
            {
                // The first result's tables are copied into SqlDS and fix its table list; SqlDS
                // must not already hold tables with those names, since Tables.Add rejects
                // duplicates.
                if (i == 0)
                {
                    foreach (DataTable dt in dtList[i].Ds.Tables)
                    {
                        SqlDS.Tables.Add(dt.Copy());
                    }
                }
                else
                {
                    for (int j = 0; j < dtList[i].Ds.Tables.Count; j++)
                    {
                        DataTable dt = dtList[i].Ds.Tables[j];
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Later results are imported table by table at the same index, so no
                            // partition may return more tables than the first, or the index lookup
                            // throws.
                            SqlDS.Tables[j].ImportRow(dr);
                        }
                    }
                }

            }                

            return r;
        }

        /// <summary>
        /// 执行（所有分区都要执行）
        /// </summary>
        /// <param name="ProcedureName"></param>
        /// <param name="sqlParameters"></param>
        /// <param name="SqlDT"></param>
        /// <returns></returns>
        public static ReturnCode RunProcAllDB(string ProcedureName, ParameterList sqlParameters, DataSet SqlDT, int cmdTimeout = 0)
        {
            ReturnCode r = new ReturnCode();
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(ProcedureName);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                r = new ReturnCode();

                List<DBAccessPageUrlEntity> dbAccessList = DBAccessPageUrl.GetAllDBAccessIDByDBType();

                List<TaskQueryResult> dtList = new List<TaskQueryResult>();
                List<Task> taskList = new List<Task>();
                List<string> connectServerList = new List<string>();
                foreach (var dpu in dbAccessList)
                {
                    string dbConnStr = string.Empty;
                    dbConnStr = DBAccessPageUrl.GetServerConnString(dpu.DBID.ToString(), dpu.DBType.ToString(), dpu.isRead);
                    if (!connectServerList.Contains(dbConnStr))
                    {
                        var pl = sqlParameters.Copy();
                        // RunProcWorkDS fills a full DataSet per distinct connection string, so
                        // procedures that return several result sets keep all of them.
                        var task = Task<TaskQueryResult>.Factory.StartNew(() => DataSource.RunProcWorkDS(ProcedureName, pl, dbConnStr, dpu.DBID, cmdTimeout));
                        taskList.Add(task);
                        connectServerList.Add(dbConnStr);
                    }
                }
                //等待所有任务完成
                Task.WaitAll(taskList.ToArray());

                r = new ReturnCode();
                r.Code = 100;
                r.Message = "处理成功!";
                foreach (Task<TaskQueryResult> task in taskList)
                {
                    if (task.Result.ReturnCode.Code < 0)
                    {
                        r = task.Result.ReturnCode;
                    }
                    // Results are kept as returned, without an ObteLix_DbId column, so merged rows
                    // do not record their partition.
                    dtList.Add(task.Result);
                }
                foreach (var task in dtList)
                {
                    // DataSet.Merge matches tables by name and adds any table or column missing
                    // from SqlDT; no table-count or column-count check is made on this path.
                    var item = task;
                    //数据合并
                    SqlDT.Merge(item.Ds);
                }
            }

            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;

        }

        /// <summary>
        /// 执行（接受strDbIds 表示读哪些库）
        /// </summary>
        /// <param name="ProcedureName"></param>
        /// <param name="sqlParameters"></param>
        /// <param name="SqlDT"></param>
        /// <param name="strDbIds">读取的数据库，用“,”分割 123,234,456 和begin 方法结合用，可控制只读某些数据库</param>
        /// <returns></returns>
        public static ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataTable SqlDT, string strDbIds, int cmdTimeout = 0)
        {
            // IsNullOrWhiteSpace already covers null and empty strings. A blank string falls back
            // to a single run on the default connection through the three-parameter overload,
            // which applies CheckForProc.
            if (string.IsNullOrEmpty(strDbIds) || string.IsNullOrWhiteSpace(strDbIds))
            {
                return RunProc(ProcedureName, sqlParameters, SqlDT);
            }
            else
            {
                // A non-blank string is parsed by GetDBIDList, where an entry such as "a", or the
                // empty piece in "1,,2", throws FormatException.
                List<long> dbIdList = GetDBIDList(strDbIds);
                return RunProc(ProcedureName, sqlParameters, SqlDT, dbIdList, cmdTimeout);
            }
        }

        /// <summary>
        /// 执行（接受dbIdList 表示读哪些库）
        /// </summary>
        /// <param name="ProcedureName"></param>
        /// <param name="sqlParameters"></param>
        /// <param name="SqlDT"></param>
        /// <param name="dbIdList">读取的数据库 123,234,456</param>
        /// <returns></returns>
        public static ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataTable SqlDT, List<long> dbIdList, int cmdTimeout = 0)
        {
            ReturnCode r = new ReturnCode();
            // Checked before Begin, so an empty list returns without reaching the limit rule, and
            // r carries only the message.
            if (dbIdList.Count == 0)
            {
                r.Message = "执行失败，原因:数据库分区Id数组为空";
                return r;
            }
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(ProcedureName);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                r = new ReturnCode();


                List<TaskQueryResult> dtList = new List<TaskQueryResult>();
                DBAccess[] dbAccessList = DBAccessPageUrl.GetNewDBAccessAll();
                List<Task> taskList = new List<Task>();
                foreach (var item in dbIdList)
                {
                    var param = item;
                    // Ids are looked up in GetNewDBAccessAll. An unknown id throws into the catch,
                    // by which time tasks for earlier ids in the list have already started and are
                    // not waited on.
                    var currentDbAccess = dbAccessList.Where(t => t.DBAccessID == param).FirstOrDefault();
                    if (currentDbAccess == null)
                    {
                        throw new Exception("执行失败，原因：没有" + param + "这个分区");
                    }
                    string dbConnStr = string.Empty;
                    // Passes an empty type string and false, where the Query paths pass the
                    // partition's DBType and isRead.
                    dbConnStr = DBAccessPageUrl.GetServerConnString(currentDbAccess.DBAccessID.ToString(), "", false);
                    var pl = sqlParameters.Copy();

                    // Each task runs the procedure with its own parameter copy and the caller's
                    // cmdTimeout, and records the id from dbIdList.
                    var task = Task<TaskQueryResult>.Factory.StartNew(() => DataSource.RunProcWork(ProcedureName, pl, dbConnStr, param, cmdTimeout));
                    taskList.Add(task);
                }
                //等待所有任务完成
                Task.WaitAll(taskList.ToArray());

                r = new ReturnCode();
                r.Code = 100;
                r.Message = "处理成功!";
                foreach (Task<TaskQueryResult> task in taskList)
                {

                    TaskQueryResult tqr = new TaskQueryResult();
                    tqr.DbId = task.Result.DbId;
                    tqr.Dt = task.Result.Dt;
                    if (task.Result.ReturnCode.Code < 0)
                    {
                        r = task.Result.ReturnCode;
                    }

                    //增加数据库分区Id列
                    DataColumn dc = new DataColumn("ObteLix_DbId", typeof(Int32));
                    dc.DefaultValue = tqr.DbId;
                    tqr.Dt.Columns.Add(dc);
                    dtList.Add(tqr);
                }

                //表结构比较
                Int32 currcolumncount = 0;
                // Counts are compared after ObteLix_DbId has been added to every table, so that
                // column adds one to each count equally.
                currcolumncount = dtList[0].Dt.Columns.Count;
                foreach (var tqr in dtList)
                {
                    var item = tqr;
                    if (currcolumncount != (item.Dt.Columns.Count))
                    {
                        throw new Exception("执行失败，原因:分区" + item.DbId + "的返回数据列不统一");
                    }
                }
                foreach (var tqr in dtList)
                {
                    // Same merge as RunProcAllDB: Merge adds missing columns by name and appends
                    // the rows.
                    var item = tqr;
                    //数据合并
                    SqlDT.Merge(item.Dt);
                }
            }

            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 执行（接受strDbIds 表示读哪些库）
        /// </summary>
        /// <param name="ProcedureName"></param>
        /// <param name="sqlParameters"></param>
        /// <param name="SqlDS"></param>
        /// <param name="strDbIds">读取的数据库，用“,”分割 123,234,456 和begin 方法结合用，可控制只读某些数据库</param>
        /// <returns></returns>
        public static ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataSet SqlDS, string strDbIds, int cmdTimeout = 0)
        {
            if (string.IsNullOrEmpty(strDbIds) || string.IsNullOrWhiteSpace(strDbIds))
            {
                return RunProc(ProcedureName, sqlParameters, SqlDS);
            }
            else
            {
                // The parsed ids go to the List<long> DataSet overload, which checks table and
                // column counts across partitions before copying.
                List<long> dbIdList = GetDBIDList(strDbIds);
                ReturnCode r = RunProc(ProcedureName, sqlParameters, SqlDS, dbIdList, cmdTimeout);
                return r;
            }
        }

        /// <summary>
        /// 执行（接受 返回DataSet 表个数必须相同，每个表列数必须相同 表示读哪些库）
        /// </summary>
        /// <param name="ProcedureName"></param>
        /// <param name="sqlParameters"></param>
        /// <param name="SqlDS"></param>
        /// <param name="dbIdList">读取的数据库 123,234,456</param>
        /// <returns></returns>
        public static ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataSet SqlDS, List<long> dbIdList, int cmdTimeout = 0)
        {
            ReturnCode r = new ReturnCode();
            if (dbIdList.Count == 0)
            {
                r.Message = "执行失败，原因:数据库分区Id数组为空";
                return r;
            }
            //连接数控制
            CurrentLimitRule clr = new CurrentLimitRule();
            r = clr.Begin(ProcedureName);
            if (r.Code < 0)
            {
                return r;
            }
            try
            {
                r = new ReturnCode();


                List<TaskQueryResult> dtList = new List<TaskQueryResult>();
                DBAccess[] dbAccessList = DBAccessPageUrl.GetNewDBAccessAll();
                List<Task> taskList = new List<Task>();
                foreach (var item in dbIdList)
                {
                    var param = item;
                    var currentDbAccess = dbAccessList.Where(t => t.DBAccessID == param).FirstOrDefault();
                    if (currentDbAccess == null)
                    {
                        throw new Exception("执行失败，原因：没有" + param + "这个分区");
                    }
                    var dbConnStr = string.Empty;
                    // IsUsingReadReportDB runs its own lookup query for every id in the list, so n
                    // ids issue n extra lookups. When it returns true, the connection string is
                    // requested with "1" and true.
                    if (IsUsingReadReportDB())
                    {
                        dbConnStr = DBAccessPageUrl.GetServerConnString(currentDbAccess.DBAccessID.ToString(), "1", true);
                    }
                    else
                    {
                        dbConnStr = DBAccessPageUrl.GetServerConnString(currentDbAccess.DBAccessID.ToString(), "", false);
                    }
                    
                    var pl = sqlParameters.Copy();

                    //做了读写分离，从这个里面取
                    var task = Task<TaskQueryResult>.Factory.StartNew(() => DataSource.RunProcWorkDS(ProcedureName, pl, dbConnStr, param, cmdTimeout));
                    taskList.Add(task);
                    
                }
                //等待所有任务完成
                Task.WaitAll(taskList.ToArray());

                r = new ReturnCode();
                r.Code = 100;
                r.Message = "处理成功!";
                foreach (Task<TaskQueryResult> task in taskList)
                {

                    TaskQueryResult tqr = new TaskQueryResult();
                    tqr.DbId = task.Result.DbId;
                    tqr.Ds = task.Result.Ds;
                    if (task.Result.ReturnCode.Code < 0)
                    {
                        r = task.Result.ReturnCode;
                    }

                    //增加数据库分区Id列
                    DataColumn dc = new DataColumn("ObteLix_DbId", typeof(Int32));
                    dc.DefaultValue = tqr.DbId;
                    // Only Tables[0] gets ObteLix_DbId; a procedure that returns no result sets
                    // makes this index throw, which is logged and rethrown.
                    tqr.Ds.Tables[0].Columns.Add(dc);
                    dtList.Add(tqr);

                }

                //表个数比较
                Int32 currtablecount = 0;
                // Every partition must return the same number of tables as the first; for example,
                // 2 against 3 throws, and the exception is logged and rethrown.
                currtablecount = dtList[0].Ds.Tables.Count;
                foreach (var tqr in dtList)
                {
                    var item = tqr;
                    if (currtablecount != (item.Ds.Tables.Count))
                    {
                        throw new Exception("执行失败，原因:分区" + item.DbId + "的返回数据表数量不统一");
                    }
                }
                //表结构比较
                Dictionary<string, Int32> colcount = new Dictionary<string, Int32>();

                // Keys are "ColumnCount0", "ColumnCount1" and so on, each holding the first
                // result's column count at that table index.
                for (var i = 0; i < dtList[0].Ds.Tables.Count; i++)
                {
                    colcount.Add("ColumnCount" + i, dtList[0].Ds.Tables[i].Columns.Count);
                }
                foreach (var tqr in dtList)
                {
                    var item = tqr;
                    for (var i = 0; i < item.Ds.Tables.Count; i++)
                    {
                        // Each table's column count must equal the first result's count at the
                        // same index; for example, table index 1 with 4 columns against 5 throws,
                        // and the message numbers tables from 1.
                        if (!(PublicFuction.CNullToInt(colcount["ColumnCount" + i]) == item.Ds.Tables[i].Columns.Count))
                        {
                            throw new Exception("执行失败，原因:分区" + item.DbId + "的表" + (i + 1) + "返回数据列不统一");
                        }
                    }
                }

                //列定义
                for (int i = 0; i < dtList.Count; i++)
                {
                    // The first result's tables are copied into SqlDS and later results are
                    // imported by index; the checks above guarantee the same table count for every
                    // partition.
                    if(i == 0)
                    {
                        foreach (DataTable dt in dtList[i].Ds.Tables)
                        {
                            SqlDS.Tables.Add(dt.Copy());
                        }
                    }
                    else
                    {
                        for (int j = 0; j < dtList[i].Ds.Tables.Count; j++)
                        {
                            DataTable dt = dtList[i].Ds.Tables[j];
                            foreach (DataRow dr in dt.Rows)
                            {
                                SqlDS.Tables[j].ImportRow(dr);
                            }
                        }
                    }

                }

            }

            catch (Exception e)
            {
                dbLog.LogException("DataSource异常！", e);
                throw e;
            }
            finally
            {
                //连接数控制
                clr.End();
            }
            return r;
        }

        /// <summary>
        /// 多库查询
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="sqlParameters"></param>
        /// <param name="pConStr"></param>
        /// <param name="pDbId"></param>
        /// <returns></returns>
        private static TaskQueryResult QueryWork(string commandText, ParameterList sqlParameters, string pConStr, long pDbId)
        {
            // Runs on a pool thread; each call creates its own Database with the decrypted
            // connection string, so tasks share no Database object.
            TaskQueryResult tqr = new TaskQueryResult();
            Database db = new Database();
            // Decrypt converts the string from GetServerConnString into the form assigned to
            // ConnStr.
            db.ConnStr = Base.PublicFuction.Decrypt(pConStr);
            DataTable dt = new DataTable();
            // The ReturnCode is stored with the table and DbId for the caller to check after
            // WaitAll; an exception thrown here faults the task instead.
            ReturnCode r = db.ExecuteDataset(commandText, sqlParameters, dt);
            tqr.DbId = pDbId;
            tqr.Dt = dt;
            tqr.ReturnCode = r;
            return tqr;            
        }

        /// <summary>
        /// 多库执行
        /// </summary>
        /// <param name="procedureName"></param>
        /// <param name="sqlParameters"></param>
        /// <param name="pConStr"></param>
        /// <param name="pDbId"></param>
        /// <returns></returns>
        private static TaskQueryResult RunProcWork(string procedureName, ParameterList sqlParameters, string pConStr, long pDbId, int cmdTimeout = 0)
        {
            TaskQueryResult tqr = new TaskQueryResult();
            Database db = new Database();
            db.ConnStr = PublicFuction.Decrypt(pConStr);
            DataTable dt = new DataTable();
            // cmdTimeout is passed through; the default of 0 matches what RunProcWorkDs always
            // sends.
            ReturnCode r = db.RunProc(procedureName, sqlParameters, dt, cmdTimeout);
            tqr.DbId = pDbId;
            tqr.Dt = dt;
            tqr.ReturnCode = r;
            return tqr;
        }

        /// <summary>
        /// Like RunProcWork, but fills a DataSet so that procedures with several result sets keep
        /// every table; cmdTimeout is passed through.
        /// </summary>
        private static TaskQueryResult RunProcWorkDS(string procedureName, ParameterList sqlParameters, string pConStr, long pDbId, int cmdTimeout = 0)
        {
            TaskQueryResult tqr = new TaskQueryResult();
            Database db = new Database();
            db.ConnStr = PublicFuction.Decrypt(pConStr);
            DataSet ds = new DataSet();
            ReturnCode r = db.RunProc(procedureName, sqlParameters, ds, cmdTimeout);
            tqr.DbId = pDbId;
            tqr.Ds = ds;
            tqr.ReturnCode = r;
            return tqr;
        }

        /// <summary>
        /// Same as RunProcWorkDS with cmdTimeout fixed at 0; the segment DataSet RunProc calls this
        /// one.
        /// </summary>
        private static TaskQueryResult RunProcWorkDs(string procedureName, ParameterList sqlParameters, string pConStr, long pDbId)
        {
            TaskQueryResult tqr = new TaskQueryResult();
            Database db = new Database();
            db.ConnStr = PublicFuction.Decrypt(pConStr);
            DataSet ds = new DataSet();
            ReturnCode r = db.RunProc(procedureName, sqlParameters, ds, 0);
            tqr.DbId = pDbId;
            tqr.Ds = ds;
            tqr.ReturnCode = r;
            return tqr;
        }

        /// <summary>
        /// 获取数据库分区Id列表
        /// </summary>
        /// <param name="dbIDs"></param>
        /// <returns></returns>
        private static List<long> GetDBIDList(string dbIDs)
        {
            List<long> dbIdList = new List<long>();
            // Split keeps empty pieces, so "1,,2" yields an empty entry that Convert.ToInt64
            // rejects with FormatException; a null dbIDs throws here.
            string[] dbIDArray = dbIDs.Split(',');
            for (int i = 0; i < dbIDArray.Length; i++)
            {
                // Convert.ToInt64 accepts surrounding spaces, so "1, 2" parses as 1 and 2.
                long dbId = Convert.ToInt64(dbIDArray[i]);
                // Duplicates are dropped while first-seen order is kept; for example, "5,3,5"
                // gives [5, 3].
                if (!dbIdList.Contains(dbId))
                {
                    dbIdList.Add(dbId);
                }
            }
            return dbIdList;
        }

 
     

        #region 参数生成函数


        /// <summary>
        /// 生成输入参数
        /// </summary>
        /// <param name="ParamName">参数名</param>
        /// <param name="DbType">类型</param>
        /// <param name="Size">大小</param>
        /// <param name="Value">值</param>
        /// <returns></returns>
        public SqlParameter MakeInParam(String ParamName, SqlDbType DbType, Int32 Size, Object Value)
        {
            // An instance method, unlike the static query helpers, so a DataSource object is
            // needed to call it.
            return MakeParam(ParamName, DbType, Size, ParameterDirection.Input, Value);
        }
        /// <summary>
        /// 生成输出参数
        /// </summary>
        /// <param name="ParamName">参数名</param>
        /// <param name="DbType">类型</param>
        /// <param name="Size">大小</param>
        /// <returns></returns>
        public SqlParameter MakeOutParam(String ParamName, SqlDbType DbType, Int32 Size)
        {
            // Passes a null value, which MakeParam leaves unassigned for Output parameters.
            return MakeParam(ParamName, DbType, Size, ParameterDirection.Output, null);
        }
        /// <summary>
        /// 生成SQL参数
        /// </summary>
        /// <param name="ParamName">参数名</param>
        /// <param name="DbType">类型</param>
        /// <param name="Size">大小</param>
        /// <param name="Direction">方向</param>
        /// <param name="Value">值</param>
        /// <returns></returns>
        public SqlParameter MakeParam(String ParamName, SqlDbType DbType, Int32 Size, ParameterDirection Direction, Object Value)
        {
            SqlParameter param;

            // A positive Size selects the SqlParameter constructor that takes a size; 0 or a
            // negative value uses the constructor without one.
            if (Size > 0)
                param = new SqlParameter(ParamName, DbType, Size);
            else
                param = new SqlParameter(ParamName, DbType);

            param.Direction = Direction;
            // Value is assigned unless this is an Output parameter with a null value. An Input
            // parameter with null gets Value = null, and InputOutput always gets the given value.
            if (Direction != ParameterDirection.Output || Value != null)
                param.Value = Value;

            return param;
        }
        #endregion

        /// <summary>
        /// 判断读取kpi数据 是否读取从数据库
        /// </summary>
        /// <returns></returns>
        public static bool IsUsingReadReportDB()
        {
            // Starts as false, so a missing row or any value other than "1" gives false.
            bool r = false;

            //直接表示从报表数据库读取数据
            string commandText = string.Format("select ParamValue from System_ParamValue WITH(NOLOCK) where ParamTypeID = '90100589' and ParamValueID=1"); 

            // The connection uses SysConfig.ConnectionString, and Query(SqlConnection, ...)
            // applies the limit rule and CheckForSql to this lookup like any other query.
            SqlConnection conn = new SqlConnection(SysConfig.ConnectionString);
            DataTable dt = new DataTable();
            // The ReturnCode is not examined; only the rows placed in dt decide the result.
            ReturnCode rt = Query(conn, commandText, null, dt);
            if (dt.Rows.Count > 0)
            {
                object ParamValue = dt.Rows[0]["ParamValue"];
                // A DBNull cell converts to an empty string and so gives false; only the exact
                // text "1" returns true.
                if (ParamValue != null && ParamValue.ToString() == "1")
                {
                    r = true;
                }
            }

            return r;
        }
    }

}

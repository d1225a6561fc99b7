/*
 * Two Logger subclasses that write messages through named log4net loggers, each message prefixed
 * by getUser() and with newlines flattened to spaces. DBLogger also records SQL statements that
 * return many rows or run slowly. LogSQLTime keeps a statement only if it passes the row or time
 * threshold. It then either inserts a row into System_SqlLog asynchronously, using the Connstr
 * connection, or writes a formatted warning to the log. Connstr, IsLogToFile and RunServer cache
 * their static values once they are non-empty. ServiceLogger wraps messages as [Message=...] and
 * does no SQL timing.
 */
using System;
using System.Data;
using System.IO;
using BelleRia.Ado;
using BelleRia.Base;
using System.Data.SqlClient;
using log4net;
using log4net.Repository.Hierarchy;
using log4net.Core;
using System.Web;
using System.Web.UI;

namespace BelleRia.Log
{
    /// <summary>
    /// 服务层日志
    /// </summary>
    public class DBLogger : Logger
    {
        /// <summary>
        /// LogSQLTime keeps a statement only when dtCount is strictly greater than this, so exactly
        /// 10000 rows alone does not trigger it.
        /// </summary>
        int SAVE_COUNT = 10000;//保存数据量默认值
        /// <summary>
        /// Compared against TotalMilliseconds, so 5000 means five seconds.
        /// </summary>
        int RUN_SECONDS = 5000;//运行时间默认值

        /// <summary>
        /// Captured when the instance is constructed; URL reads the request from this field, not
        /// from HttpContext.Current at call time.
        /// </summary>
        HttpContext cuur = HttpContext.Current;

        public DBLogger()
        {
        }
        /// <summary>
        /// LogManager.Exists returns null when no logger of this name is configured; the log calls
        /// inside try blocks then throw and are silenced by their empty catches.
        /// </summary>
        private static readonly ILog log = LogManager.Exists("DatabaseLogger");

        /// <summary>
        /// Request path plus the query string, with "?" added only when there are query keys; e.g.
        /// path /a.aspx with id=5 gives "/a.aspx?id=5". Fixed text is returned when there is no
        /// context or reading the request throws.
        /// </summary>
        private string URL
        {
            get
            {
                try
                {
                    if (cuur != null)
                    {
                        return cuur.Request.Path
                            + (cuur.Request.QueryString.Count > 0 ? "?" + cuur.Request.QueryString.ToString() : string.Empty);
                    }
                    else
                    {
                        return "没有URL";
                    }
                }
                catch
                {
                    return "URL异常";
                }
            }
        }
        public override void LogMessage(string msg)
        {
           // A null msg throws here, before the try block; the flattening keeps each entry on one
           // log line.
           msg = getUser() +  "[SqlText=" + msg.Replace("\n", " ") + "]";
            try
            {
                log.Info(msg);
            }
            catch
            {
            }

        }
        public override void LogException(string msg, Exception exp)
        {
            msg = getUser() + "[SqlText=" + msg.Replace("\n", " ") + "]";

            try
            {
                // URL is appended only when a current request with a path exists; with no
                // HttpContext the access throws and the catch leaves msg without a URL.
                if (HttpContext.Current.Request != null)
                    if (HttpContext.Current.Request.Path != null)
                        msg = msg + "\nURL=" + URL + " \n";
            }
            catch
            {
            }
            try
            {

                log.Warn(msg, exp);
            }
            catch
            {
            }
        }

        public override void LogDebugTime(string msg)
        {
            msg = getUser() + "[SqlText=" + msg.Replace("\n", " ") + "]";
            try
            {
                if (HttpContext.Current.Request != null)
                    if (HttpContext.Current.Request.Path != null)
                        msg = msg + "\nURL=" + URL + " \n";
            }
            catch
            {
            }

            try
            {
                log.Debug(msg);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Static cache shared by all instances; once non-empty it is returned without consulting
        /// the parameters again.
        /// </summary>
        private static string _Connstr = string.Empty;
        /// <summary>
        /// 数据库连接符
        /// </summary>
        public static string Connstr
        {
            get
            {
                if (!string.IsNullOrEmpty(_Connstr))
                    return _Connstr;

                _Connstr = SysConfig.ConnectionString;

                // The decrypted system parameter takes priority; only when it comes back empty is
                // SysConfig.ConnectionString used.
                _Connstr = PublicFuction.Decrypt(new SystemParamValue().getParamValue("900109", "1"));
                if (!string.IsNullOrEmpty(_Connstr))
                    return _Connstr;

                _Connstr = SysConfig.ConnectionString;

                return _Connstr;
            }
        }

        /// <summary>
        /// Raw parameter text, cached only when non-empty, so an empty parameter is fetched again
        /// on every read of IsLogToFile.
        /// </summary>
        public static string _LogToFileConfig = string.Empty;

        public static bool IsLogToFile
        {
            get
            {
                if (string.IsNullOrEmpty(_LogToFileConfig))
                {
                    _LogToFileConfig = new SystemParamValue().getParamValue("900109", "4");
                }

                // Only the exact text "1" turns file logging on.
                if (_LogToFileConfig == "1")
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Sums rows over every non-null table; e.g. tables of 3 and 4 rows give 7, and a null
        /// DataSet gives 0.
        /// </summary>
        public static int GetdtCount(DataSet ds)
        {
            int Count = 0;

            if (ds == null)
                return Count;

            for (int i = 0, j = ds.Tables.Count; i < j; i++)
            {
                if (ds.Tables[i] != null)
                    Count = Count + ds.Tables[i].Rows.Count;
            }

            return Count;
        }

        /// <summary>
        /// A null table counts as 0 rows.
        /// </summary>
        public static int GetdtCount(DataTable dt)
        {
            int Count = 0;

            if (dt == null)
                return Count;

            if (dt.Rows != null)
                Count = dt.Rows.Count;

            return Count;
        }
        private static string _RunServer =string.Empty ;
        /// <summary>
        /// Server-side local address of the current request from the Local_Addr variable; if there
        /// is no request or the lookup throws, it stays empty and is retried on the next read.
        /// </summary>
        public static string RunServer
        {
            get
            {
                if (!string.IsNullOrEmpty(_RunServer))
                    return _RunServer;

                try
                {
                    _RunServer = System.Web.HttpContext.Current.Request.ServerVariables.Get("Local_Addr").ToString ();
                }
                catch
                {
                }

                return _RunServer;
            }
        }

        public void LogSQLTime(string SQL, string connstr, DateTime BeginTime, DateTime EndTime, int dtCount)
        {
            try
            {
                bool isChick = false;

                // Row count is checked first; elapsed time is computed only if it did not trigger.
                // E.g. 200 rows over 6200 ms is kept (6200 > 5000), while 200 rows over 800 ms
                // returns here.
                isChick = dtCount > SAVE_COUNT;
                double seconds = 0;
                if (!isChick)
                {
                    seconds = (EndTime - BeginTime).TotalMilliseconds;
                    isChick = seconds > RUN_SECONDS;
                }

                if (!isChick)
                    return;

                SqlConnection conn = new SqlConnection(Connstr);
                bool isInsert = false;

                string logHead = "insert into " + "System_SqlLog";
                string sqlInsert = logHead
                            + "(UserID,URL,CONN,[SQL],BeginTime,EndTime,RunTime,dtCount,RunServer)values"
                            + "(@UserID,@URL,@CONN,@SQL,@Begin,@End,@RunTime,@Count,@RunServer)";

                // Detects a statement that is itself an insert into System_SqlLog. Only such
                // statements can go to the log when IsLogToFile is on; all other kept statements
                // are inserted into the table.
                if (GetSubString(SQL, logHead.Length) == logHead)
                {
                    if (IsLogToFile)
                    {
                        isInsert = false;
                    }
                    else
                    {
                        isInsert = true;
                    }
                }
                else
                {
                    isInsert = true;
                }

                if (isInsert)
                {
                    ParameterList parmList = new ParameterList();
                    parmList.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                    parmList.addParameter("@CONN", SqlDbType.NVarChar, 0, connstr);
                    parmList.addParameter("@URL", SqlDbType.NVarChar, 0, URL);
                    parmList.addParameter("@SQL", SqlDbType.NVarChar, 0, SQL);
                    // Timestamps are passed as millisecond-precision text for a DateTime
                    // parameter.
                    parmList.addParameter("@Begin", SqlDbType.DateTime, 0, BeginTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    parmList.addParameter("@End", SqlDbType.DateTime, 0, EndTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    // Recomputed here because seconds stays 0 when the row count alone triggered
                    // logging.
                    parmList.addParameter("@RunTime", SqlDbType.Float, 0, (EndTime - BeginTime).TotalMilliseconds);
                    parmList.addParameter("@Count", SqlDbType.Int, 0, dtCount);
                    parmList.addParameter("@RunServer", SqlDbType.NVarChar, 0, RunServer);

                    //原生记录
                    DataSource.ExecuteAsync(conn, sqlInsert, parmList);
                }
                else
                {
                    //记录到配置的数据源
                    string msg = "SqlDBLog->[userid:{0}][conn:{1}][url:{2}][sqltext:{3}][begin:{4}][end:{5}][runtime:{6}][count:{7}][runserver:{8}]";
                    // Same fields as the table insert, in the placeholder order of the template.
                    msg = string.Format(msg
                        , SystemUsers.UserID, connstr, URL, SQL
                        , BeginTime.ToString("yyyy-MM-dd HH:mm:ss.fff")
                        , EndTime.ToString("yyyy-MM-dd HH:mm:ss.fff")
                        , (EndTime - BeginTime).TotalMilliseconds, dtCount, RunServer);

                    log.Warn(msg);
                }
            }
            catch (Exception exp)
            {
                // Failures anywhere above, including a null SQL in GetSubString, are logged as
                // warnings instead of reaching the caller.
                log.Warn(exp.Message, exp);
            }
        }

        /// <summary>
        /// Counts the table's rows, then applies the shared thresholds.
        /// </summary>
        public override void LogSQLTime(string SQL, string conn, DateTime BeginTime, DateTime EndTime, DataTable dt)
        {
            LogSQLTime(SQL, conn, BeginTime, EndTime, GetdtCount(dt));
        }

        public override void LogSQLTime(string SQL, string conn, DateTime BeginTime, DateTime EndTime, DataSet ds)
        {
            LogSQLTime(SQL, conn, BeginTime, EndTime, GetdtCount(ds));
        }

        /// <summary>
        /// Prefix of at most len characters; shorter strings come back whole, e.g. "abc" with len 5
        /// gives "abc".
        /// </summary>
        private string GetSubString(string str, int len)
        {
            string instr = string.Empty;
            if (str.Length >= len)
            {
                instr = str.Substring(0, len);
            }
            else
            {
                instr = str;
            }

            return instr;
        }
    }

    public class ServiceLogger : Logger
    {
        public ServiceLogger()
        {
        }
        /// <summary>
        /// Separate named logger, so service messages can be routed apart from SQL logging.
        /// </summary>
        private static readonly ILog log = LogManager.Exists("ServiceLogger");

        public override void LogMessage(string msg)
        {
            msg = getUser() + "[Message=" + msg.Replace("\n", " ") + "]";
            try
            {
                log.Info(msg);
            }
            catch
            {
            }

        }
        public override void LogException(string msg, Exception exp)
        {
            msg = getUser() + "[Message=" + msg.Replace("\n", " ") + "]";
            try
            {
                log.Warn(msg, exp);
            }
            catch
            {
            }
        }

        public override void LogDebugTime(string msg)
        {
            msg = getUser() + "[Message=" + msg.Replace("\n", " ") + "]";
            try
            {
                log.Debug(msg);
            }
            catch
            {
            }
        }
    }
}

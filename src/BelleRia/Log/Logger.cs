/*
 * Writes application log entries to a log4net logger, prefixing each message with the current
 * session's user and appending the request URL when one is available. The session and HttpContext
 * are captured when the Logger is constructed, so an instance reflects the request it was created
 * in. SQL timing calls are forwarded to DBLogger together with a row count.
 */
using System.Web.SessionState;

using System;
using System.Data;
namespace BelleRia.Log
{
	public class Logger: ILogger
	{
        private HttpSessionState session = null;
        private System.Web.HttpContext cuur = System.Web.HttpContext.Current;
        /// <summary>
        /// A logger
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.Exists("BaseLogger");

        public Logger()
        {
            try
            {
                // Without a current HttpContext this line throws, and the exception is swallowed.
                // session stays null, so messages are tagged [Global].
                session = System.Web.HttpContext.Current.Session;
            }
            catch { }
        }

        /// <summary>
        /// Builds the user prefix: [admin] when UserName is set, [WebUserID:42] when only WebUserID
        /// is set, and [Global_NU] when a session has neither.
        /// </summary>
        protected string getUser()
        {
            string msg = string.Empty;
            if (session == null) //如果没有Session，则记为Global
            {
                msg += "[Global]";
            }
            else
            {
                msg += "[";
                if (session["UserName"] != null && !session["UserName"].ToString().Equals(""))
                {
                    msg += session["UserName"].ToString();
                }
                else if (session["WebUserID"] != null && !session["WebUserID"].ToString().Equals(""))
                {
                    msg += "WebUserID:" + session["WebUserID"];
                }
                else
                {
                    msg += "Global_NU";
                }
                msg += "]";
            }
            return   msg;
        }

        public string URL
        {
            get
            {
                // Combines the request path with the raw query string, adding '?' only when there
                // are parameters.
                string urlInfo = cuur.Request.Path
                + (cuur.Request.QueryString.Count > 0 ? "?" + cuur.Request.QueryString.ToString() : string.Empty);
                return urlInfo;
            }
        }

        public virtual void LogMessage(string msg)
        {
            msg = getUser() + msg;
            try
            {
                if (cuur != null && cuur.Request != null && cuur.Request.Path != null) msg = msg + "\nURL=" + URL + " \n";
            }
            catch { }
			// The write sits in its own try block, so a logging failure is dropped instead of
			// reaching the caller.
			try{
                log.Info(msg);
			}
            catch { }
		}

        public virtual void LogException(string msg, Exception exp)
		{
			// Newlines in msg are flattened to spaces so the text stays on one log line, and the
			// text is labelled SqlText. The entry is written at Warn level with the exception
			// attached.
			msg = getUser() + "[SqlText=" + msg.Replace("\n", " ") + "]";
            try
            {
                if (cuur != null && cuur.Request != null && cuur.Request.Path != null) msg = msg + "\nURL=" + URL + " \n";
            }
            catch { }
			try{
                log.Warn(msg, exp);
			}catch
			{
			}
		}

        public virtual void LogDebugTime(string msg)
        {
			try{
                log.Debug(msg);
			}catch
			{
			}
        }

        public virtual void LogSQLTime(string SQL, string conn, DateTime BeginTime, DateTime EndTime, DataTable dt)
        {
            // Passes the table's owning DataSet to GetdtCount.
            new DBLogger().LogSQLTime(SQL, conn, BeginTime, EndTime, DBLogger.GetdtCount(dt.DataSet));
        }

        public virtual void LogSQLTime(string SQL, string conn, DateTime BeginTime, DateTime EndTime, DataSet ds)
        {
            new DBLogger().LogSQLTime(SQL, conn, BeginTime, EndTime, DBLogger.GetdtCount(ds));
        }

    }
}

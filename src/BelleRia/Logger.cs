/*
 * Writes log4net entries tagged with the session user name, flattening newlines and wrapping the
 * text in a SqlText marker.
 */
namespace BelleRia
{
    using log4net;
    using System;
    using System.Web;
    using System.Web.SessionState;

    public class Logger
    {
        /// <summary>
        /// Exists returns the logger only if it is already configured, otherwise null.
        /// </summary>
        private static ILog log = LogManager.Exists("WyglLogger");
        /// <summary>
        /// Captured once per instance, so HttpContext.Current must exist at construction; a missing
        /// session or empty UserName is tagged as Global.
        /// </summary>
        private HttpSessionState session = HttpContext.Current.Session;

        private string getUser()
        {
            string str = string.Empty;
            if (this.session == null)
            {
                return (str + "[Global]");
            }
            str = str + "[";
            if ((this.session["UserName"] != null) && !this.session["UserName"].ToString().Equals(""))
            {
                str = str + "'UserName=" + this.session["UserName"].ToString() + "'";
            }
            else
            {
                str = str + "Global";
            }
            return (str + "]");
        }

        public void LogMessage(string msg)
        {
            msg = this.getUser() + "[SqlText=" + msg.Replace("\n", " ") + "]";
            log.Info(msg);
        }

        public void LogException(string msg, Exception exp)
        {
            msg = this.getUser() + "[SqlText=" + msg.Replace("\n", " ") + "]";
            log.Warn(msg, exp);
        }

        public void LogDebugTime(string msg, Exception exp)
        {
            msg = this.getUser() + "[SqlText=" + msg.Replace("\n", " ") + "]";
            log.Debug(msg, exp);
        }
    }
}

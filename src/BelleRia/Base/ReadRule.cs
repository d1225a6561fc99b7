/*
 * Decides whether reads may go to a separate read database. A lazily created single instance
 * combines a database parameter, queried once on first access, with the UsingReadDB app setting.
 * Callers then read the cached answer through isUsingReadDB. The query uses
 * SysConfig.ConnectionString, so configuration must be loaded before Instance is first touched.
 */
namespace BelleRia.Base
{
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.Web;
    using BelleRia.Log;

    public class ReadRule
    {
        private bool _isUsingReadDB = false;
        public int _maxFrameCount = 20;
        private static ReadRule _instance;

        private static ServiceLogger logsr = new ServiceLogger();
        /// <summary>
        /// True only when the UsingReadDB app setting converts to a number above zero; read once,
        /// when the class is first used.
        /// </summary>
        public static bool WebUsingReadDB = PublicFuction.CNullToInt(ConfigurationManager.AppSettings["UsingReadDB"]) > 0;

        public static ReadRule Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ReadRule();
                    // Both the stored parameter and the app setting must be on; if either is off,
                    // the instance reports false for the life of the process.
                    bool IsUsingReadDB = _instance.IsUsingReadDB();
                    _instance._isUsingReadDB = IsUsingReadDB && WebUsingReadDB;
                }
                return _instance;
            }
        }

        public ReadRule()
        {
        }

        /// <summary>
        /// Returns the cached answer without touching the database, unlike IsUsingReadDB below.
        /// </summary>
        public bool isUsingReadDB()
        {
            return _isUsingReadDB;
        }

        public bool MethodIsRead()
        {
           //没有调用底层读取命令的不算读取数据，直接不用查看是否要使用读操作
           return false; 
        }
        
        /// <summary>
        /// Queries on every call; returns true only when the first matching row's ParamValue text
        /// is exactly "1", and false when no row exists.
        /// </summary>
        public bool IsUsingReadDB()
        {
            bool rs = false;
            string sql =  string.Format( "select * from System_ParamValue WITH(NOLOCK) where ParamTypeID = '90100588' and ParamValueID=1");

            SqlConnection con = new SqlConnection(SysConfig.ConnectionString);
            DataTable dt = new DataTable();
            DataSource.Query(con, sql, null, dt);
            if (dt.Rows.Count > 0)
            {
                object val = dt.Rows[0]["ParamValue"];
                if (val != null)
                {
                    if (val.ToString() == "1")
                    {
                        rs = true;
                    }
                }
            }
            return rs;
        }
    }
}

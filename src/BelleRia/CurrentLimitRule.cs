/*
 * Gates database calls through a rate-limit record kept by stored procedures: Begin asks
 * System_CurrentLimit_Begin to open a record for the current user, the request URL and a shortened
 * form of the SQL, and End later closes that record on a pool thread through EndWork. The global
 * on/off switch is read from System_ParamValue and cached in a static field shared by every
 * instance. Begin must run before End on the same instance, since End acts only on the ID that
 * Begin stored.
 */
using System;
using System.Linq;
using BelleRia.Ado;
using BelleRia.Base;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Threading.Tasks;

/// <summary>
/// 请求接口限额判断规则
/// </summary>
namespace BelleRia
{
    public class CurrentLimitRule
    {
        /// <summary>
        /// 获得操作员ID
        /// </summary>
        private long USERID
        {
            get
            {
                return SystemUsers.UserID;
            }
        }

        /// <summary>
        /// 获得URL
        /// </summary>
        private string URL
        {
            get
            {
                // Having no current HTTP request, or any failure while reading it, gives an empty
                // URL instead of an exception; the query string, when there is one, is kept after
                // a question mark.
                try
                {
                    HttpContext nowHttpContext = HttpContext.Current;
                    if (nowHttpContext != null)
                        return nowHttpContext.Request.Path + (nowHttpContext.Request.QueryString.Count > 0 ? "?" + nowHttpContext.Request.QueryString.ToString() : string.Empty);
                    return string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// 数据库操作
        /// </summary>
        private Database _dataBase;


        public CurrentLimitRule()
        {
            _dataBase = new Database();
        }

        /// <summary>
        /// 限流开关设置
        /// </summary>
        private static string LimitIsOpenStr;

        /// <summary>
        /// 限流ID
        /// </summary>
        private long _limitID;
        /// <summary>
        /// Holds the record ID from the last Begin on this instance; it stays 0 when the switch is
        /// off or no ID came back, and then End does nothing.
        /// </summary>
        private long LimitID
        {
            get { return _limitID; }
            set { _limitID = value; }
        }

        /// <summary>
        /// 限流判断开始
        /// </summary>
        /// <param name="sql">要执行的SQL语句</param>
        /// <returns></returns>
        public ReturnCode Begin(string sql)
        {
            ReturnCode response = new ReturnCode();

            //----------limit 开关验证开始----------
            bool open = LimitIsOpen();
            // With limiting switched off, the call is allowed at once with code 100 and no record
            // is opened, so LimitID keeps its previous value.
            if (!open)
            {//关闭限流判断 100
                response.Code = 100;
                return response;
            }
            //----------limit 开关验证结束----------

            //第一个数据库
            SqlConnection connection = new SqlConnection(SysConfig.ConnectionString);
            string procName = "System_CurrentLimit_Begin";
            long limitID = 0;//返回的ID 
            string message = string.Empty;//返回的信息

            // Only the lowercased text before the last WHERE is sent, so queries that differ only
            // in their filter report the same statement.
            sql = SqlCut(sql);//截取

            //设定
            SqlParameter limitIDParam = new SqlParameter("@ID", SqlDbType.BigInt);
            limitIDParam.Value = limitID;
            limitIDParam.Direction = ParameterDirection.Output;

            SqlParameter messageParam = new SqlParameter("@MSG", SqlDbType.VarChar, 300);
            messageParam.Value = message;
            messageParam.Direction = ParameterDirection.Output;

            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@UserID", SqlDbType.BigInt, 0, USERID.ToString());
            parameterList.addParameter("@URL", SqlDbType.VarChar, 0, URL);
            parameterList.addParameter("@SQL", SqlDbType.VarChar, 280, sql);
            parameterList.addParameter(limitIDParam);
            parameterList.addParameter(messageParam);

            DataTable dataTable = new DataTable();

            ReturnCode result = new Database().RunProc(connection, procName, parameterList, dataTable);

            if (result.Code > 0)
            {
                // A returned ID of 0 means the procedure refused the call, which gives -9876; any
                // other ID allows it with 100 and is stored for End.
                if (limitIDParam.SqlValue != null)
                {
                    //获得关系数ID
                    long resultID = long.Parse(limitIDParam.SqlValue.ToString());

                    //判定返回0则终止查询
                    if (resultID == 0)
                    {
                        response.Code = -9876;
                    }
                    else
                    {
                        response.Code = 100;//查询成功

                    }
                    LimitID = resultID;
                }
            }
            else
            {
                // A failed procedure call also blocks the request with -9876.
                response.Code = -9876;
            }

            if (messageParam.Value != null)
            {
                response.Message = messageParam.Value.ToString();//获得返回信息
            }

            return response;
        }


        /// <summary>
        /// 限流结束
        /// </summary>
        /// <returns></returns>
        public ReturnCode End()
        {
            ReturnCode response = new ReturnCode();
            //由异步调用你想执行的任务，任务将在线程池中运行
            if (LimitID > 0)
            {
                // The lambda reads LimitID and USERID when it runs on the thread pool, and the
                // caller gets 100 straight away without waiting for the closing procedure.
                Task.Factory.StartNew(() => EndWork(LimitID, USERID));
            }
            response.Code = 100;
            return response;
        }


        /// <summary>
        /// 限流结束(在异步线程引用此方法)
        /// </summary>
        /// <returns></returns>
        public ReturnCode EndWork(long limitID, long userID)
        {
            ReturnCode response = new ReturnCode();

            SqlConnection connection = new SqlConnection(SysConfig.ConnectionString);

            string procName = "System_CurrentLimit_End";

            //准备设定
            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@LimitID", SqlDbType.BigInt, 0, limitID);
            parameterList.addParameter("@UserID", SqlDbType.BigInt, 0, userID);

            DataTable dataTable = new DataTable();

            // The procedure's result is not copied, so the returned object carries no outcome of
            // the close.
            ReturnCode result = new Database().RunProc(connection, procName, parameterList, dataTable);

            return response;
        }

        /// <summary>
        /// 限流开关判断
        /// </summary>
        /// <returns></returns>
        private bool LimitIsOpen()
        {
            bool ret = false;
            
            // The switch is queried only while the static cache is empty; a stored non-empty value
            // is reused for the life of the process, but a missing row leaves the cache empty, so
            // the query repeats on every call.
            if (string.IsNullOrEmpty(LimitIsOpenStr))
            {
                //第一个数据库
                SqlConnection connection = new SqlConnection(SysConfig.ConnectionString);

                string sql = string.Format(@"select ParamTypeID,ParamValue from System_ParamValue WITH(NOLOCK) where ParamTypeID = '90100591' and ParamValueID = 1");

                ParameterList parameterList = new ParameterList();

                DataTable dataTable = new DataTable();

                ReturnCode result = new Database().ExecuteDataset(connection, sql, parameterList, dataTable);

                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    LimitIsOpenStr = dataTable.Rows[0]["ParamValue"].ToString();
                }
            }

            // Only the value 1, ignoring surrounding spaces, turns limiting on; anything else, or
            // no row, leaves it off.
            if (!string.IsNullOrEmpty(LimitIsOpenStr) && LimitIsOpenStr.Trim() == "1")
            {
                ret = true;
            }

            return ret;

        }


        /// <summary>
        /// 限流判断SQL语句截取规则
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        private string SqlCut(string sql)
        {
            string newSql = string.Empty;
            newSql = sql;
            //首先转化为小写
            newSql = newSql.ToLower();
            // Example: "SELECT * FROM T WHERE a=1" becomes "select * from t ". Any occurrence of
            // the letters where counts as a match, and a where at position 0 is not cut.
            int lastIndex = newSql.LastIndexOf("where");
            if (lastIndex > 0)
            {
                newSql = newSql.Substring(0, lastIndex);
            }

            return newSql;
        }
    }
}

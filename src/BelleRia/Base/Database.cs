/*
 * Wraps one SqlConnection per instance to run SQL text and stored procedures into DataTables or
 * DataSets, returning a ReturnCode. Its Code is 100 on text success, the procedure's return value
 * for procedures, -101 when no connection could be opened and -110 on a SqlException. Each
 * execution path opens the con field lazily via open() and builds a command or adapter through the
 * CreateCommand/CreateDataAdapter chain. It then executes, closes the connection in a finally
 * block and writes a timing entry through dbLog. The connection object is kept between calls and
 * only reopened, so its connection string is resolved once until Dispose nulls it or a
 * SqlConnection-taking overload replaces it.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using BelleRia.Log;

using System.Configuration;
namespace BelleRia.Base
{
	/// <summary>
	/// SQLConnection连接类
	/// 连接池SqlConnection
	/// </summary>
	public class Database : IDisposable  
	{
		/// <summary>
		/// Read once from the ConnectionTimeOut app setting; it is applied as a command timeout,
		/// only in the four-argument CreateDataAdapter and only when above 10.
		/// </summary>
		private static readonly int	ConnectionTimeOut = PublicFuction.CNullToInt(ConfigurationManager.AppSettings["ConnectionTimeOut"]);  //sql连接超时时间

		private static ServiceLogger logsr = new ServiceLogger();

		private string dl;
		/// <summary>
		/// Created by open() when null and kept between calls; each call closes it, but only
		/// Dispose disposes and clears it.
		/// </summary>
		private SqlConnection con = null;

		/// <summary>
		/// Per-instance logger used for exception records, debug timing and per-statement SQL
		/// timing.
		/// </summary>
		private ILogger dbLog = new DBLogger();

		public Database()
		{
		}

		/// <summary>
		/// Copies only the connection string, so the caller's connection object is not opened or
		/// closed by this instance.
		/// </summary>
		public Database(SqlConnection conn)
		{
			if (conn!=null) con = new SqlConnection(conn.ConnectionString);
		}
		
		/// <summary>
		/// 链接字符串
		/// </summary>
		public string ConnStr
		{
			// Read only by open() while con is null; once a connection object exists, changing
			// this has no effect until Dispose clears it.
			get{return dl;}
			set{dl = value;}
		}

		/// <summary>
		/// 开放数据库,连接数据库
		/// </summary>
		private void open()
		{		  
            try
		    {
                // Resolution order is explicit ConnStr, then
                // DBAccessPageUrl.GetConnectionString(), then SysConfig.ConnectionString as the
                // last fallback; using the fallback is logged as an exception so the empty primary
                // source shows in the DB log.
                if (con == null)
		        {
                    string tempConnStr = string.Empty;
                    if (!string.IsNullOrEmpty(ConnStr))
		            {
                        tempConnStr = ConnStr;
		            }
		            else
		            {
                        tempConnStr = DBAccessPageUrl.GetConnectionString();
                        if (string.IsNullOrEmpty(tempConnStr))
                        {
                            tempConnStr = SysConfig.ConnectionString;
                            dbLog.LogException("连接字符串为空",new Exception("获取DBAccessPageUrl.GetConnectionString()异常！"));
                        }
		            }

                    con = new SqlConnection(tempConnStr);
		        }

		              
				// Only a Closed connection is opened; an already open connection is reused as is.
				if(con != null && con.State == ConnectionState.Closed)
				{
					con.Open();
				}
			}
			catch(Exception e)
			{
				// Failures are swallowed: the error is logged, a -101 message is shown only inside
				// a web request, and con is nulled so the caller's con==null check returns -101.
				dbLog.LogException("打开数据库连接异常！",e);
				ReturnCode r = new ReturnCode();
				r.Code = -101;
                if (System.Web.HttpContext.Current != null)
                {
                    PublicFuction.PopMsg(r);
                }
				con = null;					
			}
		}
		
		/// <summary>
		/// 关闭数据库
		/// </summary>
		private void close()
		{
			try 
			{
				// Called only from finally blocks after checking con is non-null and Open; a
				// SqlException here becomes a -102 message, shown via PopMsg without the
				// HttpContext check that open() makes.
				con.Close();
			}
			catch(SqlException e)
			{
				ReturnCode r = new ReturnCode();
				r.Code = -102;
				r.Summary = e.Message;
				PublicFuction.PopMsg(r);
			}
		}

		#region IDisposable

		public void Dispose() 
		{
			// Nulling con makes the next call rebuild the connection through open(), so the
			// instance stays usable after Dispose.
			if(con != null) 
			{
				con.Dispose();
				con = null;
			}
		}

		#endregion

		#region ExecuteDataset
		/// <summary>
		/// ExecuteDataset一个Sql语句(Update, Delete, Insert)把结果放入Dataset
		/// </summary>
		/// <param name="commandText">Sql语句</param>
		/// <param name="sqlParameters">ParameterList</param>
		/// <param name="ds">Sql语句的结果，多数用来放入rowsAffected</param>
		/// <returns>ReturnCode</returns>
		public ReturnCode ExecuteDataset(string commandText, ParameterList sqlParameters,
			DataSet ds)
		{
			ReturnCode r = new ReturnCode();

			DateTime dtS = DateTime.Now;
			DateTime dtE = dtS;
            // Captured before execution so LogSQLTime in finally has the text and parameters even
            // when the call fails.
            string commandParams = commandText + GetParamValues(sqlParameters);
            string constr = string.Empty;
			try
			{
				// con may exist but be closed by an earlier call, so it is reopened here; if open
				// fails, -101 is returned and the finally block still logs with an empty
				// connection string and equal start and end times.
				if(con == null || con.State == ConnectionState.Closed) open();
				if (con==null) 
				{
					r.Code = -101;
					return r;
				}
				// Start time is reset after opening so the logged duration covers the query, not
				// the connection setup.
				dtS = DateTime.Now;
				// The three-argument adapter path gives a 1800-second command timeout unless the
				// ConnectionTimeOut setting exceeds 10; a setting of 30 gives 30, a setting of 5
				// keeps 1800.
				using(SqlDataAdapter da = CreateDataAdapter(commandText, CommandType.Text, sqlParameters))
				{
					// Fill adds the result sets to ds; with no table mappings new tables are named
					// Table, Table1 and so on.
					da.Fill(ds);
				}
                constr = con.ConnectionString;
				dtE = DateTime.Now;
				r.Code = 100;
                // Debug timing is logged only on success; LogSQLTime in finally runs on every
                // path.
                dbLog.LogDebugTime(commandText + GetParamValues(sqlParameters));
			}
			catch(SqlException sex)
			{
				// DataSet.Clear empties the rows of every table in ds, including tables the caller
				// added before this call; only SqlException is caught, other exceptions propagate
				// after finally closes and logs.
				ds.Clear();
				r.Code = -110;
				r.Summary = sex.Message;
				
                dbLog.LogException(commandText + GetParamValues(sqlParameters), sex);
			}
			finally
			{
				//此方法为主线程,在处理结果前，先放开数据连接
				if (con != null && con.State == ConnectionState.Open) 
				{ 
					// Closing returns the connection to the pool while keeping con for the next
					// call on this instance.
					close();
				} 
                dbLog.LogSQLTime(commandParams, constr, dtS, dtE, ds);
			}
			return r;
        }
        /// <summary>
        /// Same flow as the DataSet overload above, filling a single DataTable; on a SqlException
        /// only dt is cleared.
        /// </summary>
        public ReturnCode ExecuteDataset(string commandText,ParameterList sqlParameters,DataTable dt)
        {
            ReturnCode r = new ReturnCode();

            DateTime dtS = DateTime.Now;
            DateTime dtE = dtS;
            string commandParams = commandText+GetParamValues(sqlParameters);
            string constr = string.Empty;
            try 
            {
                if(con == null || con.State == ConnectionState.Closed) open();
                if (con==null) 
                {
                    r.Code = -101;
                    return r;
                }
                dtS = DateTime.Now;
                using(SqlDataAdapter da = CreateDataAdapter(commandText, CommandType.Text, sqlParameters))
                {
                    da.Fill(dt);
                }
                constr = con!=null?con.ConnectionString:"空";
                dtE = DateTime.Now;
                r.Code = 100;
                dbLog.LogDebugTime(commandText+GetParamValues(sqlParameters));
            }
            catch(SqlException sex)
            {
                dt.Clear();
                r.Code = -110;
                r.Summary = sex.Message;
                dbLog.LogException(commandText+GetParamValues(sqlParameters),sex);
            }
            finally
            {
                //此方法为主线程,在处理结果前，先放开数据连接
                if (con!=null && con.State == ConnectionState.Open) 
                { 
                    close();
                } 
                dbLog.LogSQLTime(commandParams,constr,dtS,dtE,dt);
            }
            return r;			
		}

        /// <summary>
        /// 执行SQL语句,把结果放入DataSet
        /// </summary>
        /// <param name="conn">SqlConnection</param>
        /// <param name="commandText">SQL语句</param>
        /// <param name="sqlParameters">ParameterList</param>
        /// <param name="dt">被修改的表</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode ExecuteDataset(SqlConnection conn, string commandText, ParameterList sqlParameters,
            DataTable dt)
        {
            // Replaces this instance's connection with a fresh one from conn's connection string,
            // which later calls on the same instance keep using; a null conn leaves the current
            // connection in place.
            if (conn != null) con = new SqlConnection(conn.ConnectionString);
            return ExecuteDataset(commandText, sqlParameters, dt);
        }

        /// <summary>
        /// DataSet counterpart of the overload above, with the same connection replacement.
        /// </summary>
        public ReturnCode ExecuteDataset(SqlConnection conn, string commandText, ParameterList sqlParameters,
            DataSet ds)
        {				
            if (conn!=null) con = new SqlConnection(conn.ConnectionString);
            return ExecuteDataset(commandText, sqlParameters, ds);
        }

		/// <summary>
		/// ExecuteDataset一个Sql语句(Select)把结果放入Dataset
		/// </summary>
		/// <param name="commandText">Sql语句</param>
		/// <param name="sqlParameters">ParameterList</param>
		/// <param name="sTableName">被修改的表名</param>
		/// <param name="ds">Sql语句的结果</param>
		/// <returns>ReturnCode</returns>
		public ReturnCode ExecuteDataset(string commandText, ParameterList sqlParameters, 
			string sTableName, DataSet ds)
		{
			ReturnCode r = new ReturnCode();

			// sTableName becomes the TableName, so the result is reachable as
			// ds.Tables[sTableName].
			DataTable dt = new DataTable(sTableName);

			r = ExecuteDataset(commandText, sqlParameters, dt);

			// The table is added whatever the ReturnCode, empty on failure; adding a name already
			// present in ds makes the DataSet throw DuplicateNameException.
			ds.Tables.Add(dt);

			return r;
        }

        /// <summary>
        /// 查询表
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="sqlParameters"></param>
        /// <param name="tableName">表名中文描述</param>
        /// <returns></returns>
        public ReturnCode Query(string commandText, ParameterList sqlParameters, string tableName,DataSet ds)
		{
            // The filled table lands in ds under tableName, so repeated calls into one DataSet
            // need distinct names.
            return ExecuteDataset(commandText, sqlParameters, tableName, ds);
		}
		/// <summary>
		/// Execute SQL
		/// </summary>
		/// <param name="commandText">SQL Command Text.</param>
		/// <param name="sqlParameters">ParameterList.</param>
		/// <returns>ReturnCode</returns>
		public ReturnCode Execute(string commandText, ParameterList sqlParameters)
		{
            // A throwaway DataSet is used, so only the ReturnCode reaches the caller and any
            // returned rows are discarded.
            DataSet ds = new DataSet();
            return ExecuteDataset(commandText, sqlParameters,SystemConst.ExecuteTableName, ds);
		}
		#endregion

		#region RunProc
		/// <summary>
		/// 运行存储过程，不返回结果列
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="sqlParameters"></param>
		/// <returns>ReturnCode</returns>
		public ReturnCode RunProc(string procName,ParameterList sqlParameters)
		{
			ReturnCode r = new ReturnCode();
            DateTime dtS = DateTime.Now;
			DateTime dtE = dtS;
            string commandParams = procName + GetParamValues(sqlParameters);
            string constr = string.Empty;
			try
			{
				if(con == null || con.State == ConnectionState.Closed) open();
				if (con==null) 
				{
					r.Code = -101;
					return r;
				}
				dtS = DateTime.Now;
				
                constr = con.ConnectionString;

				// This path passes the ParameterList to CreateCommand itself: null entries are
				// skipped, InputOutput parameters without a value go out as DBNull, the
				// ReturnValue parameter is appended and the timeout is 1800 seconds with no
				// ConnectionTimeOut override.
				SqlCommand cmd = CreateCommand(procName,CommandType.StoredProcedure,sqlParameters,null);
				cmd.ExecuteNonQuery();

				//current time
				dtE = DateTime.Now;

				// The procedure's RETURN value becomes the Code, so its meaning is set by the
				// procedure; a procedure that returns no explicit value yields 0.
				r.Code = (int)cmd.Parameters["ReturnValue"].Value;
				// Detaching lets the caller reuse the same SqlParameter objects in another
				// command, since a SqlParameter can belong to only one collection at a time.
				cmd.Parameters.Clear();
                dbLog.LogDebugTime(procName+GetParamValues(sqlParameters));
			}
			catch(SqlException sex)
			{
                dbLog.LogException(procName + GetParamValues(sqlParameters), sex);
				r.Code = -110;
				r.Summary = sex.Message;
			}
			finally
			{		
				//此方法为主线程,在处理结果前，先放开数据连接
				if (con != null && con.State == ConnectionState.Open) 
				{ 
					close();
				} 

                // Non-query calls log an empty DataTable as their result.
                dbLog.LogSQLTime(commandParams, constr, dtS, dtE, new DataTable());
			}
			return r;
		}

        /// <summary>
        /// 运行存储过程,把结果放入DataSet
        /// </summary>
        /// <param name="conn">SqlConnection</param>
        /// <param name="ProcedureName">存储过程名</param>
        /// <param name="sqlParameters">ParameterList</param>
        /// <param name="SqlDT">被修改的表</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode RunProc(SqlConnection conn,string ProcedureName, ParameterList sqlParameters,
            DataTable SqlDT, int cmdTimeout)
        {
            if (conn != null) con = new SqlConnection(conn.ConnectionString);
            // Timeout-taking variant of the connection-replacing overloads; a non-zero cmdTimeout
            // is used directly as the command timeout.
            return RunProc(ProcedureName, sqlParameters, SqlDT, cmdTimeout);
        }

        /// <summary>
        /// 运行存储过程,把结果放入DataSet
        /// </summary>
        /// <param name="conn">SqlConnection</param>
        /// <param name="ProcedureName">存储过程名</param>
        /// <param name="sqlParameters">ParameterList</param>
        /// <param name="SqlDT">被修改的表</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode RunProc(SqlConnection conn, string ProcedureName, ParameterList sqlParameters,
            DataTable SqlDT)
        {
            if (conn != null) con = new SqlConnection(conn.ConnectionString);
            // Passing 0 selects the default timeout path of the four-argument DataTable overload.
            return RunProc(ProcedureName, sqlParameters, SqlDT, 0);
        }

        public ReturnCode RunProc(SqlConnection conn, string ProcedureName, ParameterList sqlParameters,
            DataSet ds)
        {
            if (conn != null) con = new SqlConnection(conn.ConnectionString);
            // Passing 0 gives the DataSet overload's 1800-second default.
            return RunProc(ProcedureName, sqlParameters, ds,0);
        }
		/// <summary>
		/// 运行存储过程,把结果放入DataSet
		/// </summary>
		/// <param name="ProcedureName">存储过程名</param>
		/// <param name="sqlParameters">ParameterList</param>
		/// <param name="SqlDT">被修改的表</param>
		/// <returns>ReturnCode</returns>
		public ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataTable SqlDT)
		{
            // Passing 0 selects the default timeout path described in the four-argument overload.
            return RunProc(ProcedureName, sqlParameters, SqlDT, 0);
		}

        public ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataTable SqlDT, int cmdTimeout)
        {
            ReturnCode r = new ReturnCode();
            DateTime dtS = DateTime.Now;
            DateTime dtE = dtS;
            string commandParams = ProcedureName + GetParamValues(sqlParameters);
            string constr = string.Empty;
            try
            {
                if(con == null || con.State == ConnectionState.Closed) open();
                if (con==null) 
                {
                    r.Code = -101;
                    return r;
                }

                SqlDataAdapter da = null;
                dtS = DateTime.Now;
                constr = con.ConnectionString;

                // Zero goes through the three-argument adapter (1800 seconds, or the
                // ConnectionTimeOut setting when above 10); any other value is used directly, e.g.
                // 60 gives 60 seconds whatever the setting.
                if(cmdTimeout == 0)
                {
                    da = CreateDataAdapter(ProcedureName,CommandType.StoredProcedure,sqlParameters);
                }
                else
                {
                    da = CreateDataAdapter(ProcedureName,CommandType.StoredProcedure,sqlParameters, cmdTimeout);
                }

                da.Fill(SqlDT);
                //current time
                dtE = DateTime.Now;
                // The procedure's RETURN value becomes the Code, as in the non-query overload.
                r.Code = (int)da.SelectCommand.Parameters["ReturnValue"].Value;
                // Detaches the caller's SqlParameter objects so they can be added to another
                // command later.
                da.SelectCommand.Parameters.Clear();
                dbLog.LogDebugTime(ProcedureName+GetParamValues(sqlParameters));
            }
            catch(SqlException sex)
            {
                dbLog.LogException(ProcedureName + GetParamValues(sqlParameters), sex);
                try
                {
                    // The null check and inner try keep a failure while clearing from replacing
                    // the SqlException result; such a failure is only logged.
                    if (SqlDT!=null)SqlDT.Clear();
                }
                catch(Exception ex)
                {
                    dbLog.LogException("DataTable.Clear()异常" + ProcedureName + GetParamValues(sqlParameters), ex);	
                }
                r.Code = -110;
                r.Summary = sex.Message;
            }
            finally
            {		
                //此方法为主线程,在处理结果前，先放开数据连接
                if (con != null && con.State == ConnectionState.Open) 
                { 
                    close();
                } 
                dbLog.LogSQLTime(commandParams, constr, dtS, dtE, SqlDT);
            }
            return r;			
        }

        /// <summary>
        /// cmdTimeout defaults to 0, which here gives 1800 seconds because this four-argument
        /// adapter path never applies the ConnectionTimeOut setting.
        /// </summary>
        public ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataSet ds, int cmdTimeout = 0)
        {
            ReturnCode r = new ReturnCode();
            DateTime dtS = DateTime.Now;
            DateTime dtE = dtS;
            string commandParams = ProcedureName+GetParamValues(sqlParameters);
            string constr = string.Empty;
            try
            {
                if(con == null || con.State == ConnectionState.Closed) open();
                if (con==null) 
                {
                    r.Code = -101;
                    return r;
                }
                dtS = DateTime.Now;
                constr = con.ConnectionString;
                using(SqlDataAdapter da = CreateDataAdapter(ProcedureName,CommandType.StoredProcedure,sqlParameters,cmdTimeout))
                {
                    da.Fill(ds);
                    // Read inside the using block, before the adapter and its command are
                    // disposed.
                    r.Code = (int)da.SelectCommand.Parameters["ReturnValue"].Value;
                    da.SelectCommand.Parameters.Clear();
                }
                //current time
                dtE = DateTime.Now;

                dbLog.LogDebugTime(ProcedureName+GetParamValues(sqlParameters));
            }
            catch(SqlException sex)
            {
                dbLog.LogException(ProcedureName + GetParamValues(sqlParameters), sex);
                try
                {
                    // Clears the rows of every table in ds, including ones present before the
                    // call.
                    if (ds!=null)ds.Clear();
                }
                catch(Exception ex)
                {
                    dbLog.LogException("DataSet.Clear()异常，" + ProcedureName + GetParamValues(sqlParameters), ex);	
                }
                r.Code = -110;
                r.Summary = sex.Message;
            }
            finally
            {		
                //此方法为主线程,在处理结果前，先放开数据连接
                if (con != null && con.State == ConnectionState.Open) 
                { 
                    close();
                } 
                dbLog.LogSQLTime(commandParams, constr, dtS, dtE, ds);
            }
            return r;	
        }

		#endregion


		#region private functions(Parameters and DataAdapter)

        /// <summary>
        /// 创建Sql命令
        /// </summary>
        /// <param name="commandText">Sql 字符串或 Procedure 名字</param>
        /// <param name="commandType">CommandType.</param>
        /// <param name="sqlParameters">SqlParameter 数组</param>
        /// <param name="transaction">事务</param>
        /// <returns></returns>
		private SqlCommand CreateCommand(string commandText, CommandType commandType,
			ParameterList sqlParameters, SqlTransaction transaction)
		{
			// Timeout 0 selects the 1800-second default in the five-argument overload.
			return CreateCommand(commandText, commandType, sqlParameters, transaction,0);
        }

        /// <summary>
        /// 创建sql命令
        /// </summary>
        /// <param name="commandText">执行的语句或sql函数</param>
        /// <param name="commandType">执行类型</param>
        /// <param name="sqlParameters">参数列表</param>
        /// <param name="transaction">事务</param>
        /// <param name="cmdTimeout"></param>
        /// <returns>SqlCommand类型</returns>
        private SqlCommand CreateCommand(string commandText, CommandType commandType,
            ParameterList sqlParameters, SqlTransaction transaction, int cmdTimeout)
        {
            //Create a SqlCommand
            const int defCommandTimeout = 1800;
            // The command is bound to the instance's current con, so con must be set, and open
            // before execution, when this is called.
            SqlCommand cmd = new SqlCommand(commandText, con);
            cmd.CommandType = commandType;

            // 0 means use the default; any other value, e.g. 120, is used as given in seconds.
            if (cmdTimeout == 0)
            {
                cmd.CommandTimeout = defCommandTimeout;
            }
            else
            {
                cmd.CommandTimeout = cmdTimeout;
            }
            
            if (transaction != null)
            {
                cmd.Transaction = transaction;
            }

            // Among this class's callers, only the non-query RunProc passes a list here; the
            // adapter paths pass null and attach parameters in CreateDataAdapter(SqlCommand,
            // ParameterList).
            if (sqlParameters != null && sqlParameters.ParametersCount > 0)
            {
                //AttachParameters 
                if (sqlParameters != null)
                {
                    for (int i = 0; i < sqlParameters.ParametersCount; i++)
                    {
                        SqlParameter cmdParm = sqlParameters.getParameter(i);
                        // Null entries in the list are skipped rather than added.
                        if (cmdParm == null) continue;

                        //Check for derived output value with no value assigned
                        if ((cmdParm.Direction == ParameterDirection.InputOutput) &&
                            (cmdParm.Value == null))
                        {
                            // A null Value on an InputOutput parameter is replaced with
                            // DBNull.Value so the parameter is still sent.
                            cmdParm.Value = DBNull.Value;
                        }
                        cmd.Parameters.Add(cmdParm);
                    }

                    if (sqlParameters.ConditionsCount > 0)
                    {
                        // Condition text is appended directly to the command text, and order-by
                        // text after it, so the base text must end where those fragments can
                        // follow.
                        cmd.CommandText += sqlParameters.ConditionText;
                    }

                    if (sqlParameters.OrderBysCount > 0)
                    {
                        cmd.CommandText += sqlParameters.OrderBysText;
                    }
                }
            }

            if (cmd.CommandType.Equals(CommandType.StoredProcedure))
            {
                // Every stored-procedure command gets an int ReturnValue parameter, which RunProc
                // reads for its Code.
                cmd.Parameters.Add(new SqlParameter("ReturnValue",
                    SqlDbType.Int, 4, ParameterDirection.ReturnValue,
                    false, 0, 0, string.Empty, DataRowVersion.Default, null));
            }

            return cmd;			
		}

        
		/// <summary>
		/// Explicit-timeout path with no transaction; the timeout goes to CreateCommand without the
		/// ConnectionTimeOut override.
		/// </summary>
		private SqlDataAdapter CreateDataAdapter(string commandText, CommandType commandType,
			ParameterList sqlParameters, int cmdTimeout)
		{
            return CreateDataAdapter(commandText, commandType, sqlParameters, null, cmdTimeout);
		}

		private SqlDataAdapter CreateDataAdapter(string commandText, CommandType commandType,
			ParameterList sqlParameters, SqlTransaction transaction, int cmdTimeout)
		{
			// Parameters are passed as null so CreateCommand builds only the bare command; they
			// are attached by the SqlCommand-taking overload.
			SqlCommand cmd = CreateCommand(commandText, commandType, null, transaction,cmdTimeout);
			return CreateDataAdapter(cmd,sqlParameters);
		}

		private SqlDataAdapter CreateDataAdapter(string commandText, CommandType commandType,
			ParameterList sqlParameters)
		{
			return CreateDataAdapter(commandText, commandType, sqlParameters, null);
		}
		
		//此是开启事务的处理语句
		private SqlDataAdapter CreateDataAdapter(string commandText, CommandType commandType, 
			ParameterList sqlParameters, SqlTransaction transaction)
		{
			// The command starts at the 1800-second default because the four-argument
			// CreateCommand passes timeout 0.
			SqlCommand cmd = CreateCommand(commandText, commandType, null, transaction);
            // The configured value replaces the default only when above 10; a value of 10 or less,
            // including 0, keeps 1800.
            if (ConnectionTimeOut>10)cmd.CommandTimeout = ConnectionTimeOut;
			return CreateDataAdapter(cmd,sqlParameters);
		}

		/// <summary>
		/// 创建一个DataAdapter来处理修改
		/// </summary>
		/// <param name="sqlCommand">SqlCommand.</param>
		/// <returns>an SqlDataAdapter.</returns>
		private SqlDataAdapter CreateDataAdapter(SqlCommand sqlCommand,ParameterList sqlParameters)
		{
			// The command becomes the adapter's SelectCommand, which Fill executes.
			SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
		
			if (sqlParameters!=null)
			{
				for(int i=0 ; i < sqlParameters.ParametersCount; i++)
				{
					// Entries are added as they are: null entries and InputOutput parameters
					// without a value get none of CreateCommand's handling.
					da.SelectCommand.Parameters.Add(sqlParameters.getParameter(i));		
				}
				// A ReturnValue parameter is added whenever a list is given, whatever the command
				// type.
				da.SelectCommand.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int,4,ParameterDirection.ReturnValue,false,0,0,string.Empty,DataRowVersion.Default,null));
				if (sqlParameters.ConditionsCount > 0)
				{
					// Same order as CreateCommand: condition text first, then order-by text.
					da.SelectCommand.CommandText += sqlParameters.ConditionText;
				}

				if (sqlParameters.OrderBysCount > 0)
				{
					da.SelectCommand.CommandText += sqlParameters.OrderBysText;
				}	
			}
			return da;
        }
        #endregion
        private string GetParamValues(ParameterList sqlParameters)
        {
            StringBuilder paramList = new StringBuilder();
            paramList.Append("  ");
            try
            {
                // A null list throws here, and the empty catch swallows it, so the result is just
                // the two spaces and logging does not fail.
                for (int i = 0; i < sqlParameters.ParametersCount; i++)
                {
                    if (i > 0)
                    {
                        paramList.Append(",");
                    }

                    paramList.Append(sqlParameters.getParameter(i).ParameterName + "='" + sqlParameters.getParameter(i).Value + "'");

                }
            }
            catch
            {
            }

            return paramList.ToString();
        }


        /// <summary>
		/// 执行SQL语句,把结果放入DataSet
		/// </summary>
		/// <param name="conn">SqlConnection</param>
		/// <param name="commandText">SQL语句</param>
		/// <param name="sqlParameters">ParameterList</param>
		/// <param name="sTableName">被修改的表名</param>
		/// <param name="ds">DataSet</param>
		/// <returns>ReturnCode</returns>
		internal ReturnCode ExecuteDataset(SqlConnection conn, string commandText, ParameterList sqlParameters,
			string sTableName, DataSet ds)
		{
			// Internal counterpart of the public four-argument ExecuteDataset that first swaps in
			// a connection built from conn's connection string; the named table is added to ds
			// whatever the ReturnCode.
			ReturnCode r = new ReturnCode();

			DataTable dt=new DataTable(sTableName);
			if (conn!=null) con = new SqlConnection(conn.ConnectionString);
			r = ExecuteDataset(commandText, sqlParameters, dt);
			
			ds.Tables.Add(dt);
			
			return r;
		}
	}
	
}

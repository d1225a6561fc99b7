/*
 * Static facade that runs SQL text and stored procedures. Most calls create a fresh BPMDataBase
 * and pass the caller's parameters and result container straight through. The paging overloads
 * either send the whole SQL to a paging procedure, or split a SELECT into clauses with SqlTextPart
 * and send those clauses. They then read the total count and the page rows from fixed result-set
 * positions. Two of the paging calls go through Database instead of BPMDataBase. The instance
 * helpers at the end build raw SqlParameter objects.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using BelleRia.Ado;
using BelleRia.Base;

using System.Data.SqlClient;
namespace BelleRia.BPMWorkFlow
{
    public class BPMDataSource
    {
        static DateTime lastLoadTime;
        public BPMDataSource() {  lastLoadTime = System.DateTime.Now; }
        private static Hashtable tables = new Hashtable();
        //metaClass缓存列表
        public static Hashtable getStructures()
        {
            // Delegates to the runtime buffer's shared metadata cache rather than to the tables
            // field above.
            return BelleRia.Business.Runtime.Buffer.getStructures();
        }

        /// <summary>
        /// Behaves like the three-argument Query with parameters: results are stored in ds under
        /// SystemConst.DefaultTableName.
        /// </summary>
        public static ReturnCode Bind(string commandText, ParameterList sqlParameters, DataSet ds)
        {
            BPMDataBase db = new BPMDataBase();
            return db.ExecuteDataset(commandText, sqlParameters, SystemConst.DefaultTableName, ds);
        }
        public static ReturnCode Query(string commandText, DataSet ds)
        {
            BPMDataBase db = new BPMDataBase();
            // Uses the ExecuteDataset overload without a table name, so BPMDataBase decides how
            // the result table is named.
            return db.ExecuteDataset(commandText, null, ds);
        }
        public static ReturnCode Query(string commandText, ParameterList sqlParameters, DataSet ds)
        {
            BPMDataBase db = new BPMDataBase();
            return db.ExecuteDataset(commandText, sqlParameters, SystemConst.DefaultTableName, ds);
        }
        //需要返回ExecuteDataset的时候用
        public static ReturnCode Query(string commandText, ParameterList sqlParameters, string tableName, DataSet ds)
        {
            BPMDataBase db = new BPMDataBase();
            return db.ExecuteDataset(commandText, sqlParameters, tableName, ds);
        }
        //返回执行结果
        public static ReturnCode Query(string commandText, ParameterList sqlParameters, DataTable dt)
        {
            BPMDataBase db = new BPMDataBase();
            // Fills the caller's DataTable directly instead of adding a table to a DataSet.
            return db.ExecuteDataset(commandText, sqlParameters, dt);

        }
        //以支持分页形式返回结果集dt，并返回总批数
        public static ReturnCode Query(string commandText, int CurrentPage, int PageSize, out DataTable dt, out int TotalCount)
        {            
            // CurrentPage and PageSize are sent unchanged, and the paging itself happens inside
            // the procedure, which receives the full SQL text. On success the count is read from
            // table 1 and the rows from table 2; table 0 is not read here.
            string ProcedureName = "QueryByPage";
            ParameterList parameterList = new ParameterList();            
            parameterList.addParameter("@currentpage", SqlDbType.Int, 0, CurrentPage);
            parameterList.addParameter("@pagesize", SqlDbType.Int, 0, PageSize);
            parameterList.addParameter("@sql", SqlDbType.VarChar, 0, commandText);
            DataSet ds = new DataSet();
            ReturnCode returnCode = new ReturnCode();

            // The trailing 0 is passed through to Database.RunProc as it stands.
            returnCode = new Database().RunProc(ProcedureName, parameterList, ds, 0);
            // ds is always a new instance at this point, so the branch is chosen by
            // returnCode.Code alone. If the procedure returns fewer tables than expected, or no
            // count row, the indexing throws instead of reaching the else branch.
            if (ds != null && returnCode.Code >= 0)
            {
                // The count goes through ToString and int.Parse, so a DBNull count becomes an
                // empty string and raises FormatException.
                TotalCount = int.Parse(ds.Tables[1].Rows[0][0].ToString());
                dt = ds.Tables[2];
            }
            else
            {
                TotalCount = 0;
                dt = null;
            }
            return returnCode;
        }
        #region 按主键分页（优化的）select top not in
        public static ReturnCode Query(string commandText, string primaryKey, int CurrentPage, int PageSize, out DataTable dt, out int TotalCount)
        {

            // The SELECT is split into its clauses here; any clause that is absent reaches the
            // procedure as an empty string.
            SqlTextPart sqlPart = new SqlTextPart(commandText);

            string ProcedureName = "System_QueryByPage_SelectTopNotIn"; //存储过程名称
            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@SelecColumn", SqlDbType.VarChar, 500, sqlPart.SelecColumn);
            parameterList.addParameter("@MainTableJoin", SqlDbType.VarChar, 2000, sqlPart.MainTableJoin);
            parameterList.addParameter("@WhereCondition", SqlDbType.VarChar, 1000, sqlPart.WhereCondition);
            parameterList.addParameter("@OrderBy", SqlDbType.VarChar, 100, sqlPart.OrderBy);
            parameterList.addParameter("@PrimaryKey", SqlDbType.VarChar, 100, primaryKey);
            parameterList.addParameter("@CurrentPage", SqlDbType.Int, 4, CurrentPage);
            parameterList.addParameter("@Pagesize", SqlDbType.Int, 4, PageSize);

            DataSet SqlDsOut = new DataSet();
            ReturnCode returnCode = new ReturnCode();
            BPMDataBase bpmDatabase = new BPMDataBase();
            // This procedure returns a different result layout from QueryByPage: the total count
            // is in table 0 and the page rows are in table 1.
            returnCode = bpmDatabase.RunProc(ProcedureName, parameterList, SqlDsOut);
            if (SqlDsOut != null && returnCode.Code >= 0)
            {
                TotalCount = int.Parse(SqlDsOut.Tables[0].Rows[0][0].ToString());
                dt = SqlDsOut.Tables[1];
            }
            else
            {
                TotalCount = 0;
                dt = null;
            }
            return returnCode;
        }
        #endregion
        #region 按主键分页（最优的算法）

        /// <summary>
        /// Unlike the previous overload, no ORDER BY part is sent. The ordering comes from
        /// primaryKey together with orderbyPrimaryKey, which is declared as VarChar of size 4.
        /// </summary>
        public static ReturnCode Query(string commandText, string primaryKey, string orderbyPrimaryKey, int CurrentPage, int PageSize, out DataTable dt, out int TotalCount)
        {

            SqlTextPart sqlPart = new SqlTextPart(commandText);


            //构建
            string ProcedureName = "System_QueryByPage_SetRowcount"; //存储过程名称
            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@SelecColumn", SqlDbType.VarChar, 500, sqlPart.SelecColumn);
            parameterList.addParameter("@MainTableJoin", SqlDbType.VarChar, 2000, sqlPart.MainTableJoin);
            parameterList.addParameter("@WhereCondition", SqlDbType.VarChar, 1000, sqlPart.WhereCondition);
            parameterList.addParameter("@PrimaryKey", SqlDbType.VarChar, 100, primaryKey);
            parameterList.addParameter("@OrderbyPrimaryKey", SqlDbType.VarChar, 4, orderbyPrimaryKey);
            parameterList.addParameter("@CurrentPage", SqlDbType.Int, 4, CurrentPage);
            parameterList.addParameter("@Pagesize", SqlDbType.Int, 4, PageSize);

            DataSet SqlDsOut = new DataSet();
            ReturnCode returnCode = new ReturnCode();
            // Runs through Database with the same trailing 0 as QueryByPage, but reads the result
            // tables in the 0/1 layout.
            returnCode = new Database().RunProc(ProcedureName, parameterList, SqlDsOut, 0);
            if (SqlDsOut != null && returnCode.Code >= 0)
            {
                TotalCount = int.Parse(SqlDsOut.Tables[0].Rows[0][0].ToString());
                dt = SqlDsOut.Tables[1];
            }
            else
            {
                TotalCount = 0;
                dt = null;
            }
            return returnCode;
        }
        #endregion
        /// <summary>
        /// Non-query work also goes through ExecuteDataset. Any rows land in a throwaway DataSet
        /// under SystemConst.ExecuteTableName, and only the ReturnCode reaches the caller. toBPMDB
        /// chooses the target connection through ConnectToBPMDB.
        /// </summary>
        public static ReturnCode Execute(string commandText, ParameterList sqlParameters, bool toBPMDB)
        {
            DataSet ds = new DataSet();
            BPMDataBase db = new BPMDataBase();
            db.ConnectToBPMDB = toBPMDB;
            return db.ExecuteDataset(commandText, sqlParameters, SystemConst.ExecuteTableName, ds);
        }
        public static ReturnCode Execute(string commandText, ParameterList sqlParameters)
        {
            // Targets the BPM database by default.
            return Execute(commandText, sqlParameters, true);
        }
        public static ReturnCode RunProc(string procName, ParameterList sqlParameters)
        {


            BPMDataBase db = new BPMDataBase();

            // Uses the overload with no result container, so the caller gets only the ReturnCode.
            return db.RunProc(procName, sqlParameters);


        }

        public static ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataTable SqlDT)
        {

            BPMDataBase db = new BPMDataBase();
            return db.RunProc(ProcedureName, sqlParameters, SqlDT);

        }
        public static ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataSet ds)
        {

            BPMDataBase db = new BPMDataBase();

            return db.RunProc(ProcedureName, sqlParameters, ds);

        }


        /// <summary>
        /// 创建一个输入参数
        /// </summary>
        public SqlParameter MakeInParam(string ParamName, SqlDbType DbType, int Size, object Value)
        {
            return MakeParam(ParamName, DbType, Size, ParameterDirection.Input, Value);
        }
        /// <summary>
        /// 创建一个输出参数
        /// </summary>
        public SqlParameter MakeOutParam(string ParamName, SqlDbType DbType, int Size)
        {

            return MakeParam(ParamName, DbType, Size, ParameterDirection.Output, null);
        }
        /// <summary>
        /// 创建一个参数
        /// </summary>
        public SqlParameter MakeParam(string ParamName, SqlDbType DbType, int Size, ParameterDirection Direction, object Value)
        {
            SqlParameter param;
            // A positive Size is applied to the parameter; zero or a negative value leaves the
            // size to SqlParameter. For example, an Int passed with Size 0 takes the constructor
            // without a size.
            if (Size > 0)
            {
                param = new SqlParameter(ParamName, DbType, Size);
            }
            else
            {
                param = new SqlParameter(ParamName, DbType);
            }
            param.Direction = Direction;
            // The value is assigned in every case except an output parameter with a null value.
            // MakeOutParam therefore leaves Value unset, while an input parameter given null has
            // its Value set to null.
            if (Direction != ParameterDirection.Output || Value != null)
            {
                param.Value = Value;
            }
            return param;
        }
    }

    /// <summary>
    /// Splits one SELECT statement into its column list, FROM clause, WHERE condition and ORDER BY
    /// text, using four independent regular expressions. Each part is the regex match text, so a
    /// clause that is missing yields an empty string. The properties can be set, which lets a
    /// caller change a part after parsing.
    /// </summary>
    public class SqlTextPart
    {
        private string _selecColumn;    //查询列
        private string _mainTableJoin;  //查询表
        private string _whereCondition; //条件
        private string _orderBy;        //排序

        public SqlTextPart(string selectSql)
        {
            System.Text.RegularExpressions.Regex regex;
            //获得select到from之间的文本
            regex = new System.Text.RegularExpressions.Regex(@"(?<=^\s*SELECT\s*)(\s|\S)*?(?=\s+FROM\s+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            _selecColumn = regex.Match(selectSql).Value;

            //获得from到where之间的文本
            regex = new System.Text.RegularExpressions.Regex(@"(?<=\s+FROM\s+)(\s|\S)*?(?=\s+WHERE\s+|\s+ORDER\s+BY\s+|\s*$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            _mainTableJoin = regex.Match(selectSql).Value;

            //获得where到order by之间的文本
            regex = new System.Text.RegularExpressions.Regex(@"(?<=\s+WHERE\s+)(\s|\S)*?(?=\s+ORDER\s+BY\s+(?!(\s|\S)*\s+ORDER\s+BY\s+)|\s*$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            _whereCondition = regex.Match(selectSql).Value;

            //获得order by to last之间的文本
            regex = new System.Text.RegularExpressions.Regex(@"(?<=\s+ORDER\s+BY\s+)(\s|\S)*?(?=$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.RightToLeft);
            _orderBy = regex.Match(selectSql).Value;
        }
        public string SelecColumn
        {
            get { return _selecColumn; }
            set { _selecColumn = value; }
        }
        public string MainTableJoin
        {
            get { return _mainTableJoin; }
            set { _mainTableJoin = value; }
        }
        public string WhereCondition
        {
            get { return _whereCondition; }
            set { _whereCondition = value; }
        }
        public string OrderBy
        {
            get { return _orderBy; }
            set { _orderBy = value; }
        }
    }

}

/*
 * Base for table-bound data classes: it holds a ParameterList built from the table name, a DataSet
 * whose default table receives query results, and a row cursor over that table. The find methods
 * add a condition, query into the DataSet, reset the cursor to 0 and clear the list. submit runs
 * the list's select, insert, update or delete text and may show a message through logger.
 * fieldByName reads from the current row, which moveTo, next, prev and first move; getId and
 * getMaxBusinessId query TableName directly.
 */
namespace BelleRia
{
    using BelleRia.Base;
    using System;
    using System.Data;

    public class BusinessBase
    {
        /// <summary>
        /// Null when the parameterless constructor is used, so submit and the find methods need the
        /// name constructor.
        /// </summary>
        private ParameterList parameterList;
        protected DataSet dataSet = new DataSet();
        /// <summary>
        /// Row index into the default table; reset to 0 after each query.
        /// </summary>
        private int currPoint = 0;
        private string name = "";

        public BusinessBase()
        {
        }

        public BusinessBase(string name)
        {
            // Naming the instance also builds its ParameterList from the table name.
            this.name = name;
            this.parameterList = new ParameterList(name);
        }

        public string TableName { get { return name; } }

        public DataSet Data { get { return this.dataSet; } }

        /// <summary>
        /// Returns null for a missing table and also for a table with no rows, since IsEmpty covers
        /// both cases.
        /// </summary>
        public DataTable Datatable
        {
            get
            {
                if (this.IsEmpty)
                {
                    return null;
                }
                return this.dataSet.Tables[SystemConst.DefaultTableName];
            }
        }

        public int CurrPoint { get { return this.currPoint; } }

        public ParameterList Parameters { get { return this.parameterList; } }

        public int ColumnsCount
        {
            get
            {
                if (this.IsEmpty)
                {
                    return 0;
                }
                return this.dataSet.Tables[SystemConst.DefaultTableName].Columns.Count;
            }
        }

        public int RowsCount
        {
            get
            {
                if (this.IsEmpty)
                {
                    return 0;
                }
                return this.dataSet.Tables[SystemConst.DefaultTableName].Rows.Count;
            }
        }

        public bool IsLast
        {
            get
            {
                if (this.IsEmpty)
                {
                    return false;
                }
                // True only on the last row; false for an empty result.
                return (this.currPoint == (this.dataSet.Tables[SystemConst.DefaultTableName].Rows.Count - 1));
            }
        }

        public bool IsFirst
        {
            get
            {
                if (this.IsEmpty)
                {
                    return false;
                }
                return (this.currPoint == 0);
            }
        }

        public bool IsEmpty
        {
            get
            {
                // True when the DataSet is null, has no default table, or that table has no rows;
                // most members below test this first.
                return ((this.dataSet == null) || ((this.dataSet.Tables[SystemConst.DefaultTableName] == null) || (this.dataSet.Tables[SystemConst.DefaultTableName].Rows.Count <= 0)));
            }
        }

        protected int submit(OperatorType opType, LoggerType loggerType)
        {
            ReturnCode returnCode = new ReturnCode();
            switch (opType)
            {
                case OperatorType.Select:
                    // For Select, the list is cleared before SelectText is read, and the query
                    // runs with no parameters. The other branches execute with the list and clear
                    // it afterwards.
                    this.parameterList.clare();
                    returnCode = DataSource.Query(this.parameterList.SelectText, null, SystemConst.DefaultTableName, this.dataSet);
                    this.currPoint = 0;
                    break;

                case OperatorType.Insert:
                    returnCode = DataSource.Execute(this.parameterList.InsertText, this.parameterList);
                    this.parameterList.clare();
                    break;

                case OperatorType.Update:
                    returnCode = DataSource.Execute(this.parameterList.UpdateText, this.parameterList);
                    this.parameterList.clare();
                    break;

                case OperatorType.Delete:
                    returnCode = DataSource.Execute(this.parameterList.DeleteText, this.parameterList);
                    this.parameterList.clare();
                    break;
            }
            // None returns without logging, All always calls logger, and OlnyError calls it only
            // on a negative code; a value outside these three also just returns the code.
            switch (loggerType)
            {
                case LoggerType.None:
                    return returnCode.Code;

                case LoggerType.All:
                    this.logger(opType, returnCode);
                    return returnCode.Code;

                case LoggerType.OlnyError:
                    if (returnCode.Code < 0)
                    {
                        this.logger(opType, returnCode);
                    }
                    break;
            }
            return returnCode.Code;
        }

        protected int submit(OperatorType opType)
        {
            // The default logging is All, so failures and any non-select result reach logger.
            return this.submit(opType, LoggerType.All);
        }

        protected int submit(string sqlText, OperatorType opType)
        {
            ReturnCode returnCode = new ReturnCode();
            // Free-SQL variant: the same Select/execute split as above, but the text runs without
            // parameters and logger is always called.
            if (OperatorType.Select.Equals(opType))
            {
                this.parameterList.clare();
                returnCode = DataSource.Query(sqlText, null, SystemConst.DefaultTableName, this.dataSet);
                this.currPoint = 0;
            }
            else
            {
                returnCode = DataSource.Execute(sqlText, null);
                this.parameterList.clare();
            }
            this.logger(opType, returnCode);
            return returnCode.Code;
        }

        public virtual int findAll()
        {
            return this.submit(OperatorType.Select);
        }

        public virtual ReturnCode findById(string ID)
        {
            try
            {
                // Only integer text reaches the condition: "12" stays 12, and if conversion
                // throws, the ID becomes 0.
                ID = BelleRia.Base.PublicFuction.CStrToInt(ID).ToString();
            }
            catch
            {
                ID = "0";
            }
            this.parameterList.addConditions("AND", "ID=" + ID);
            ReturnCode code = DataSource.Query(this.parameterList.SelectText, this.parameterList, this.dataSet);
            this.currPoint = 0;
            this.parameterList.clare();
            return code;
        }

        public virtual ReturnCode findByfldName(string fldName, string fldValue)
        {
            // Single quotes in the value are doubled, and a null value gives fldName='' because
            // concatenating null adds nothing. The field name is used as given.
            this.parameterList.addConditions("AND", fldName + "='" + (fldValue == null ? null : fldValue.Replace("'", "''")) + "'");
            ReturnCode code = DataSource.Query(this.parameterList.SelectText, this.parameterList, this.dataSet);
            this.currPoint = 0;
            this.parameterList.clare();
            return code;
        }

        public virtual ReturnCode find(string condition)
        {
            // The condition text is appended after AND exactly as passed.
            this.parameterList.addConditions("AND", condition);
            ReturnCode code = DataSource.Query(this.parameterList.SelectText, this.parameterList, this.dataSet);
            this.currPoint = 0;
            this.parameterList.clare();
            return code;
        }

        public virtual object fieldByName(string fieldName)
        {
            if (this.IsEmpty || !this.dataSet.Tables[SystemConst.DefaultTableName].Columns.Contains(fieldName))
            {
                return null;
            }
            int index = this.dataSet.Tables[SystemConst.DefaultTableName].Columns.IndexOf(fieldName);
            // Value at the cursor row; null when the result is empty or the column is absent.
            return this.dataSet.Tables[SystemConst.DefaultTableName].Rows[this.currPoint].ItemArray[index];
        }

        public void moveTo(int point)
        {
            if (this.IsEmpty)
            {
                this.currPoint = 0;
                return;
            }
            int num = this.dataSet.Tables[SystemConst.DefaultTableName].Rows.Count - 1;
            // A relative move, clamped at the last row: with 5 rows and the cursor at 2, moveTo(4)
            // gives 4, not 6.
            this.currPoint = (this.currPoint + point) < num ? (this.currPoint + point) : num;
        }

        public void next()
        {
            if (this.IsEmpty)
            {
                this.currPoint = 0;
                return;
            }
            int num = this.dataSet.Tables[SystemConst.DefaultTableName].Rows.Count - 1;
            // Stays on the last row once there.
            this.currPoint = (this.currPoint < num) ? (++this.currPoint) : num;
        }

        public void prev()
        {
            if (this.IsEmpty)
            {
                this.currPoint = 0;
            }
            // Stops at row 0; on an empty table the cursor also ends at 0.
            this.currPoint = (this.currPoint > 0) ? this.currPoint-1 : 0;
        }

        public void first()
        {
            this.currPoint = 0;
        }

        // 根据条件查找ID 返回一个值。。 id是这个表的主键
        public string getId(string condition)
        {
            // Returns the first column of the first row as text, or null when nothing matches; the
            // condition is appended after AND as given.
            string sSQL = " SELECT id FROM " + this.TableName + " WHERE 1=1 ";
            if (condition != null && !condition.Equals(""))
            {
                sSQL += " AND " + condition;
            }
            DataTable dt = new DataTable();
            DataSource.Query(sSQL, null,dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0].ItemArray[0].ToString();
            } 
            else
                return null; 

        }
       
        //获得此表 ID字段最大值。
        public virtual long getMaxBusinessId()
        {
            // IsNull makes an empty table return 0; -1 comes back only when the query yields no
            // row at all.
            string sSQL = " SELECT IsNull(max(id),0) FROM " + this.TableName;
            DataTable dt = new DataTable();
            DataSource.Query(sSQL, null, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                return BelleRia.Base.PublicFuction.CNullToInt64(dt.Rows[0][0]);
            }
            else // -1表示此语句无返回结果
                return -1;

        }

        public void logger(OperatorType opType, ReturnCode returnCode)
        {
            // Shows the ReturnCode text through PopMsg for every call except a Select whose code
            // is above 0, so even a successful insert pops a message.
            if (!(OperatorType.Select.Equals(opType) && (returnCode.Code > 0)))
            {
                BelleRia.Base.PublicFuction.PopMsg(returnCode.ToString());
            }
        }

        /// <summary>
        /// Only three distinct values exist and every other name is an alias: Detail and Log behave
        /// exactly like All, and INVISIBLE behaves like None.
        /// </summary>
        public enum LoggerType : short
        {
            None=0,
            OlnyError=1,
            All=2,
            no_log = None,
            INVISIBLE = None,
            custom = None,
            VISIBLE = All,
            GENERAL = All,
            More = All,
            Detail = All,
            Single = All,
            Log = All,
            Add = All,
            Required = All,
            SystemRole = All,
            ChangeMainType = All,
            TraceLogType = All,
            RELATION_UPDATE = All
        }

        /// <summary>
        /// Four distinct values with aliases; None and Query both mean Select, so submit runs a
        /// select for them.
        /// </summary>
        public enum OperatorType : short
        {
            Select=0,
            Insert=1,
            Update=2,
            Delete=3,
            SELECT = Select,
            select = Select,
            Query = Select,
            QUERY = Select,
            None = Select,
            none = Select,
            INSERT = Insert,
            Inserted = Insert,
            Add = Insert,
            add = Insert,
            UPDATE = Update,
            update = Update,
            mod = Update,
            DELETE = Delete,
            delete = Delete,
            del = Delete
        }
    }
}

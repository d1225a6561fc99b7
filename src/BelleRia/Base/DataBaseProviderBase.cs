/*
 * Builds the SQL text and SqlParameter list for single-table SELECT, INSERT, UPDATE and DELETE
 * statements against one table. Callers add parameters, WHERE fragments and ORDER BY expressions,
 * then read the text properties and join the pieces themselves. Column types and sizes come from a
 * shared structure lookup keyed by "table.field", with VarChar of 1024 used when a field is
 * unknown. SELECT column names come from a per-table field-name buffer.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using BelleRia.Base;
using log4net;

namespace BelleRia.Base
{
    /// <summary>
    /// 数据库访问参数列表
    /// </summary>
    public class ParameterList
    {
        private string tableName;										// 表名
        /// <summary>
        /// Each entry is a two-element string array holding the joining word and then the
        /// expression, as stored by addConditions.
        /// </summary>
        private ArrayList conditions = new ArrayList();					// 查询条件
        private ArrayList parameters = new ArrayList();					// 参数列表
        private ArrayList orderBys = new ArrayList();					// 排序字段
        private static SqlDbType DEFAULT_SQLDBTYPE = SqlDbType.VarChar;	// 默认字段类型
        private static int DEFAULT_SIZE = 1024;						// 默认长度

        // 构造函数
        public ParameterList() { }

        // 构造函数
        public ParameterList(String name)
        {
            tableName = name;
        }

        // 获取参数
        public ArrayList Parameters
        {
            get { return parameters; }
        }

        // 获取参数的数量
        public int ParametersCount
        {
            get { return parameters.Count; }
        }

        // 获取Condition的数量
        public int ConditionsCount
        {
            get { return conditions.Count; }
        }

        // 获取OrderBy的数量
        public int OrderBysCount
        {
            get { return orderBys.Count; }
        }

        // 获取Condition的语句
        public string ConditionText
        {
            // Entries are joined in insertion order behind a fixed "1=1", so every added condition
            // must carry its own joining word. For example, ("AND", "Name=@Name") gives " WHERE
            // 1=1  AND Name=@Name". Returns null when no condition exists.
            get
            {
                string sql = null;
                if (conditions != null && conditions.Count > 0)
                {
                    string[] condition = null;
                    for (int i = 0; i < conditions.Count; i++)
                    {
                        condition = (string[])conditions[i];
                        sql += " " + condition[0] + " " + condition[1];
                    }
                }
                return sql == null ? null : " WHERE 1=1 " + sql;
            }
        }

        public string OrderBysText
        {
            // Expressions are joined with commas in insertion order, so ("Age DESC", "Name") gives
            // " ORDER BY Age DESC,Name". Returns null when the list is empty.
            get
            {
                string sql = null;
                if (orderBys != null && orderBys.Count > 0)
                {
                    for (int i = 0; i < orderBys.Count; i++)
                    {
                        sql += "" + orderBys[i];
                        if (i < orderBys.Count - 1)
                        {
                            sql += ",";
                        }
                    }
                }
                return sql == null ? null : " ORDER BY " + sql;
            }
        }

        /// <summary>
        /// 取得查询Select语句
        /// </summary>
        /// <returns>查询语句文字</returns>
        public string SelectText
        {
            // Columns come from the buffer's field names for this table, each bracketed and
            // comma-joined. Returns null when the buffer yields null or no names, so callers must
            // check before concatenating.
            get
            {
                string sql = null;
                object[] fieldNames = BelleRia.Business.Runtime.Buffer.getFieldNames(tableName);
                if (fieldNames != null)
                {
                    for (int i = 0; i < fieldNames.Length; i++)
                    {
                        sql += "[" + fieldNames[i].ToString() + "]";
                        if (i < fieldNames.Length - 1)
                        {
                            sql += ",";
                        }
                    }
                }
                return sql == null ? null : " SELECT " + sql + " FROM [" + tableName + "]\n";
            }
        }

        public string InsertText
        {
            // Column names are parameter names minus their first character, so "@Name" maps to
            // [Name]. Any parameter whose stripped name is "id" in any case is skipped. For
            // example, @id, @Name and @Age give "INSERT INTO [T] ([Name],[Age]) VALUES
            // (@Name,@Age)". Returns null if nothing remains after skipping.
            get
            {
                string names = null;
                string values = null;
                for (int i = 0; i < parameters.Count; i++)
                {
                    SqlParameter parameter = (SqlParameter)parameters[i];
                    if (!parameter.ParameterName.Substring(1).ToLower().Equals("id"))
                    {
                        names += "[" + parameter.ParameterName.Substring(1) + "],";
                        values += parameter.ParameterName + ",";
                    }
                }
                if (names != null)
                {
                    // Drops the trailing comma left by the loop.
                    names = names.Substring(0, names.Length - 1);
                    values = values.Substring(0, values.Length - 1);
                }
                return names == null ? null : " INSERT INTO [" + tableName + "] (" + names + ") VALUES (" + values + ")\n";
            }
        }

        public string UpdateText
        {
            // Builds "[col]=@col" pairs with the same first-character stripping and "id" exclusion
            // as InsertText. It has no WHERE part, so ConditionText must be appended for a row
            // filter. Returns null when no non-id parameter exists.
            get
            {
                string text = null;
                for (int i = 0; i < parameters.Count; i++)
                {
                    SqlParameter parameter = (SqlParameter)parameters[i];
                    if (!parameter.ParameterName.Substring(1).ToLower().Equals("id"))
                    {
                        text += "[" + parameter.ParameterName.Substring(1) + "]=" + parameter.ParameterName + ",";
                    }
                }
                if (text != null)
                    text = text.Substring(0, text.Length - 1);
                return text == null ? null : "UPDATE [" + tableName + "] SET " + text + "\n";
            }
        }

        public string DeleteText
        {
            get
            {
                // Only the table name is emitted, so the filter must come from ConditionText.
                string sql = " DELETE " + tableName + "\n";
                return sql;
            }
        }

        /// <summary>
        /// 构造方法，添加SqlParameter的方法
        /// </summary>
        /// <param name="param"></param>
        public void addParameter(SqlParameter param)
        {
            parameters.Add(param);
        }

        /// <summary>
        /// 构造方法，添加SqlParameter的方法
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        public void addParameter(string fieldName, string fieldValue)
        {
            // The lookup strips the first character of the name, so "@Age" is looked up as field
            // "age" of this table.
            FieldInfo field = getFieldInfo(fieldName.Substring(1));
            if (field != null)
            {
                if (fieldValue != null)
                {
                    parameters.Add(MakeParam(fieldName,field.Type, field.Size, ParameterDirection.Input, fieldValue));
                }
                else
                {
                    parameters.Add(MakeParam(fieldName,field.Type, field.Size, ParameterDirection.Input, null));
                }
            }
            else
            {
                // For a field with no structure entry, the parameter falls back to VarChar with
                // size 1024.
                parameters.Add(MakeParam(fieldName, SqlDbType.VarChar, 1024, ParameterDirection.Input, fieldValue));
            }
        }


        public void addParameter(string fieldName, SqlDbType dbType, int size, object fieldValue)
        {
            parameters.Add(MakeParam(fieldName, dbType, size, ParameterDirection.Input, fieldValue));
        }

        public void addParameter(string fieldName, SqlDbType dbType, int size)
        {
            // Output parameter with no value, so MakeParam stores DBNull.Value in it.
            parameters.Add(MakeParam(fieldName, dbType, size, ParameterDirection.Output, null));
        }

        public void addConditions(String relative, String expression)
        {
            conditions.Add(new string[] { relative, expression });
        }
        public void addOrderBys(String expression)
        {
            orderBys.Add(expression);
        }
        /// <summary>
        /// Empties all three lists but keeps the table name, so the instance can be reused for the
        /// same table.
        /// </summary>
        public void clare()
        {
            clareParameters();
            clareConditions();
            clareOrderBys();
        }

        public void clareParameters()
        {
            if (parameters != null)
                parameters.Clear();
        }

        public void clareConditions()
        {
            if (conditions != null)
                conditions.Clear();
        }

        public void clareOrderBys()
        {
            if (orderBys != null)
                orderBys.Clear();
        }

        /// <summary>
        /// 用索引获取参数
        /// </summary>
        /// <param name="order">索引</param>
        /// <returns></returns>
        public SqlParameter getParameter(int order)
        {
            // Returns null for an index at or past the end of the list.
            if (parameters == null || order >= parameters.Count)
                return null;
            else
                return (SqlParameter)parameters[order];
        }


        /// <summary>
        /// Returns the live list, so changes made through it also change this instance.
        /// </summary>
        public ArrayList GetParameters()
        {
            return parameters;
        }

        public ParameterList Copy()
        {
            ParameterList paramList = new ParameterList(tableName);
            // ArrayList.Clone is shallow, so the copy shares the condition arrays and order
            // strings, though the lists themselves are separate.
            paramList.conditions = (ArrayList)conditions.Clone();
            paramList.orderBys = (ArrayList)orderBys.Clone();
            for (int i = 0; i < Parameters.Count; i++)
            {
                SqlParameter para = Parameters[i] as SqlParameter;

                // Each parameter is rebuilt as a new SqlParameter with the same name, type, size,
                // direction and value, so the copy can be added to another command.
                paramList.addParameter(MakeParam(para.ParameterName, para.SqlDbType, para.Size, para.Direction, para.Value));

            }
            return paramList;
        }

        // 设置参数
        private static SqlParameter MakeParam(String ParamName, SqlDbType DbType, Int32 Size, ParameterDirection Direction, object Value)
        {
            SqlParameter param;

            // NText and non-positive sizes use the constructor without a size.
            if (Size > 0 && !DbType.Equals(SqlDbType.NText))
                param = new SqlParameter(ParamName, DbType, Size);
            else
                param = new SqlParameter(ParamName, DbType);

            param.Direction = Direction;
            // Because of the null check that follows, any null value ends up as DBNull.Value,
            // whatever the direction.
            if (!(Direction == ParameterDirection.Output && Value == null))
                param.Value = Value;
            if (Value == null)
            {
                param.Value = DBNull.Value;
            }
            return param;
        }

        private FieldInfo getFieldInfo(string fieldName)
        {
            return getFieldInfo(tableName, fieldName);
        }

        private bool existParameter(string fieldName)
        {
            if (parameters == null)
                return false;
            else
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    if (getParameter(i).ParameterName.ToLower().Equals(fieldName))
                        return true;
                }
            }
            return false;
        }

        #region 静态方法
        public static FieldInfo getFieldInfo(string tName, string fName)
        {
            // The key is the lower-cased "table.field", so lookups ignore case. A null or empty
            // part becomes an empty string, giving keys such as ".name".
            String key = (!String.IsNullOrEmpty(tName) ? tName.ToLower() : String.Empty) + "." + (!String.IsNullOrEmpty(fName) ? fName.ToLower() : String.Empty);

            return (FieldInfo)DataSource.getStructures()[key];
        }

        public static SqlDbType getFieldType(string tName, string fName)
        {
            FieldInfo field = getFieldInfo(tName, fName);
            // Unknown fields get the default type VarChar.
            return field == null ? DEFAULT_SQLDBTYPE : field.Type;
        }

        public static int getFieldSize(string tName, string fName)
        {
            FieldInfo field = getFieldInfo(tName, fName);
            // Unknown fields get the default size 1024.
            return field == null ? DEFAULT_SIZE : field.Size;
        }
        #endregion
    }

}

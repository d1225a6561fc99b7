/*
 * Stores per-user named settings in System_UserSetting, keyed by user ID and setting name, and
 * reads them back. Methods without a UserID argument act on the signed-in user from
 * SystemUsers.UserID; the overloads that take one act on any user. The single-value writes upsert
 * one row. The array write replaces every row for the name, so one name can hold several rows, and
 * Get returns only one of them. Each call builds its own ParameterList and runs through
 * DataSource.
 */
using BelleRia.Base;
using System;
using System.Data;
using System.Text;

namespace BelleRia.Ado
{
    /// <summary>
    /// 用户个人配置
    /// </summary>
    public class SystemUserSetting : BusinessBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public SystemUserSetting()
            : base("System_UserSetting")
        {
        }




        /// <summary>
        /// 对一个配置赋值
        /// </summary>
        public ReturnCode Set(string name, string value)
        {
            // Upsert in one batch: an existing row for this user and name gets the new value and a
            // fresh LastDate from GetDate(); otherwise a new row is inserted.
            string sql = ""
                + "IF Exists(Select 1 From System_UserSetting Where UserID=@UserID And SettingName=@Name) \n"
                + "Begin \n"
                + " Update System_UserSetting Set SettingValue=@Value,LastDate=GetDate() Where  UserID=@UserID And SettingName=@Name \n"
                + "End \n"
                + "Else \n"
                + "Begin \n"
                + " Insert Into System_UserSetting (UserID,SettingName,SettingValue)\n"
                + "     Select @UserID,@Name,@Value \n"
                + "End \n";
            ParameterList param = new ParameterList();
            // The row belongs to the signed-in user; use the overload with a UserID argument to
            // write for someone else.
            param.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            param.addParameter("@Name", SqlDbType.VarChar, 200, name);
            param.addParameter("@Value", SqlDbType.VarChar, 500, value);
            return DataSource.Execute(sql, param);
        }



        /// <summary>
        /// 对一个配置赋值
        /// </summary>
        public ReturnCode Set(string name, string value,long UserID)
        {
            // The same upsert as the single-value overload, but for the user passed in rather than
            // the signed-in one.
            string sql = ""
                + "IF Exists(Select 1 From System_UserSetting Where UserID=@UserID And SettingName=@Name) \n"
                + "Begin \n"
                + " Update System_UserSetting Set SettingValue=@Value,LastDate=GetDate() Where  UserID=@UserID And SettingName=@Name \n"
                + "End \n"
                + "Else \n"
                + "Begin \n"
                + " Insert Into System_UserSetting (UserID,SettingName,SettingValue)\n"
                + "     Select @UserID,@Name,@Value \n"
                + "End \n";
            ParameterList param = new ParameterList();
            param.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            param.addParameter("@Name", SqlDbType.VarChar, 200, name);
            param.addParameter("@Value", SqlDbType.VarChar, 500, value);
            return DataSource.Execute(sql, param);
        }




        /// <summary>
        /// 对一个配置批量赋值
        /// </summary>
        /// <param name="name">参数</param>
        /// <param name="value">值</param>
        public ReturnCode Set(string name, string[] value)
        {
            StringBuilder Sql = new StringBuilder();

            // A table variable stages the values first, so the delete and the insert below run in
            // the same batch after every value is collected.
            Sql.Append("Declare @Table Table(Val nvarchar(500))\n");
            for (int i = 0, j = value.Length; i < j; i++)
            {
                // Null and empty entries are skipped; for example {"a", "", "b"} stages two values
                // and leaves two rows for the name.
                if (!string.IsNullOrEmpty(value[i]))
                {
                    // Values are embedded as N'' literals after passing through
                    // PublicFuction.CStrToSqlStr, while the name and user are bound as parameters.
                    Sql.Append("Insert Into @Table(Val)\n"
                        + "Select N'" + PublicFuction.CStrToSqlStr(value[i]) + "' \n");
                }
            }
            // Every existing row for this user and name is removed before the staged values are
            // inserted, so the call replaces the whole list; an array with no non-empty entries
            // leaves no rows.
            Sql.Append("Delete System_UserSetting Where UserID=@UserID And SettingName=@Name\n");
            Sql.Append("Insert Into System_UserSetting (UserID,SettingName,SettingValue)\n"
                  + "     Select @UserID,@Name,A.Val From @Table A\n");




            ParameterList param = new ParameterList();
            param.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            param.addParameter("@Name", SqlDbType.VarChar, 200, name);

            // The operation log entry is written before the batch runs, so it is recorded whatever
            // the batch returns.
            SystemOperationLog logAdo = new SystemOperationLog();
            logAdo.add("批量修改参数：" + name);

            return DataSource.Execute(Sql.ToString(), param);
        }




        /// <summary>
        /// Returns the signed-in user's value for the name: the first row's SettingValue, trimmed,
        /// or an empty string when no row exists, so a stored blank and a missing setting look the
        /// same.
        /// </summary>
        public string Get(string name)
        {
            string sql = ""
                + "Select * From System_UserSetting Where UserID=@UserID And SettingName=@Name \n";
            ParameterList param = new ParameterList();
            param.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            param.addParameter("@Name", SqlDbType.VarChar, 500, name);
            DataTable dt = new DataTable();
            DataSource.Query(sql, param, dt);
            if (dt.Rows.Count > 0)
            {
                // Only the first row is read; the query has no Order By, so for a name written by
                // the array overload which value comes back is not fixed.
                return dt.Rows[0]["SettingValue"].ToString().Trim();
            }
            else
            {
                return string.Empty;
            }
        }


        public string Get(string name, long UserID)
        {
            string sql = ""
                + "Select * From System_UserSetting Where UserID=@UserID And SettingName=@Name \n";
            ParameterList param = new ParameterList();
            param.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            param.addParameter("@Name", SqlDbType.VarChar, 500, name);
            DataTable dt = new DataTable();
            DataSource.Query(sql, param, dt);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0]["SettingValue"].ToString().Trim();
            }
            else
            {
                return string.Empty;
            }
        }





        /// <summary>
        /// Removes every row for this user and name, including all rows of a list written by the
        /// array overload, after logging the user ID and name.
        /// </summary>
        public ReturnCode Del(string name, long UserID)
        {
            StringBuilder Sql = new StringBuilder();
            Sql.Append("Delete System_UserSetting Where UserID=@UserID And SettingName=@Name\n");
            ParameterList param = new ParameterList();
            param.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            param.addParameter("@Name", SqlDbType.VarChar, 200, name);

            SystemOperationLog logAdo = new SystemOperationLog();
            logAdo.add("员工["+UserID+"]自定义参数["+name+"]");

            return DataSource.Execute(Sql.ToString(), param);
        }


        /// <summary>
        /// Returns all of the signed-in user's settings. Condition is appended verbatim after the
        /// UserID filter, so it must be empty or SQL that continues the Where clause, such as text
        /// starting with And.
        /// </summary>
        public DataTable Query(string Condition)
        {
            string sql = "Select A.* From System_UserSetting A Where UserID=@UserID  \n"
                + Condition;
            ParameterList param = new ParameterList();
            param.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, param, dt);
            return dt;
        }


    }
}

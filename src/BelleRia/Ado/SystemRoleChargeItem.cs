/*
 * Reads and writes, in a SQL Server database, which charge items each role may use, plus two
 * related per-role settings. Id lists from callers go through toIdList, which keeps only the
 * numeric entries, before being pasted into SQL text. Insert, AddChargeDeposit and add replace a
 * role's whole item set by deleting its rows and then inserting in one batch. The settings under
 * TypeID 35 and 50 are upserted with parameters. GetByQuery purges rows whose charge item is gone
 * before paging.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using BelleRia.Base;

namespace BelleRia.Ado
{
    public class SystemRoleChargeItem : BusinessBase
    {
        public SystemRoleChargeItem()
            : base("System_RoleChargeItem")
        {
        }

        #region mySQL
        /// <summary>
        /// Base query shared by findAll and findByRole; findByRole appends its WHERE clause to this
        /// text.
        /// </summary>
        private const String selectText =
             " SELECT A.* FROM System_RoleChargeItem A \n"
            ;
        #endregion
        public override int findAll()
        {
            return submit(SystemRoleChargeItem.selectText, OperatorType.Select);
        }

        /// <summary>
        /// 只保留数字Id，逗号分隔
        /// </summary>
        private static string toIdList(string ids)
        {
            // A null input yields an empty list, so callers can concatenate the result without a
            // null check.
            if (ids == null)
                return "";
            List<string> result = new List<string>();
            foreach (string id in ids.Split(','))
            {
                long value;
                // Entries that do not parse as long are dropped, and kept ones are re-rendered
                // from the parsed value, so " 12, x ,007" becomes "12,7".
                if (long.TryParse(id.Trim(), out value))
                    result.Add(value.ToString());
            }
            // If nothing parses, the result is an empty string.
            return string.Join(",", result.ToArray());
        }


        /// <summary>
        /// 根据角色Id查询角色的项目Id
        /// </summary>
        public int findByRole(String roleId)
        {
            string tmpS = SystemRoleChargeItem.selectText;
            // An empty or null roleId adds no filter, so the query returns every row.
            if (roleId != null && !roleId.Equals(""))
                tmpS += " WHERE A.roleId = " + toIdList(roleId);
            return submit(tmpS, OperatorType.Select);
        }
        /// <summary>
        /// 根据角色Id查询角色的项目Id
        /// </summary>
        public DataTable findByRId(String roleId)
        {
            string sql = " SELECT * FROM " + this.TableName;
            if (roleId != null && !roleId.Equals(""))
            {
                // For example, roleId "1, 2" produces "WHERE roleId in( 1,2)".
                sql += " WHERE roleId in( " + toIdList(roleId) + ")";
            }
            DataTable data = new DataTable();
            DataSource.Query(sql, null, data);
            return data;
        }

        public DataTable GetByQuery(int pageSize, int currentPage, string condition, string orderby)
        {
            // Without an explicit ordering, rows are numbered newest ID first.
            orderby = string.IsNullOrEmpty(orderby) ? "A.ID desc" : orderby;
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            // This read also deletes any role rows whose ChargeItemID no longer exists in
            // Wygl_Charge_ChargeItem, so the pages never show orphaned items.
            strSql.AppendLine(" DELETE FROM System_RoleChargeItem WHERE ChargeItemID NOT IN(SELECT ID FROM dbo.Wygl_Charge_ChargeItem WITH(NOLOCK)) ");
            strSql.AppendLine("select * from ");
            strSql.AppendLine("(");
            strSql.AppendLine("	    select row_number()over (order by " + orderby + ") rowIndex,");
            strSql.AppendLine("         a.*");
            strSql.AppendLine("     from System_RoleChargeItem a");
            // The condition is appended raw after "where 1=1", so callers pass it starting with
            // AND.
            strSql.AppendLine("     where 1=1 " + condition);
            strSql.AppendLine(") mail");
            // currentPage is zero-based: with pageSize 20 and currentPage 2 the range is rowIndex
            // 41 to 60.
            strSql.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)) + "");
            strSql.AppendLine("");
            System.Data.DataSet dataset = new System.Data.DataSet();
            DataSource.Query(strSql.ToString(), dataset);
            // The leading DELETE returns no result set, so the paged SELECT lands in the first
            // table.
            return dataset.Tables[0];
        }


        /// <summary>
        ///添加角色项目
        /// </summary>
        public ReturnCode Insert(long roleId, string chargeItemIds)
        {
            StringBuilder strSql = new StringBuilder();
            // All of the role's rows are removed first, so the call replaces the set; an empty
            // chargeItemIds just clears it.
            strSql.AppendLine("delete from System_RoleChargeItem where roleId=" + roleId);
            // chargeItemIds must not be null, because its Length is read before toIdList is
            // called.
            if (chargeItemIds.Length > 0)
            {
                strSql.AppendLine("insert into System_RoleChargeItem(RoleID,ChargeItemId)");
                // Only ids that exist in Wygl_Charge_ChargeItem are inserted, and a repeated id
                // yields one row because the selection goes through IN.
                strSql.AppendLine("select " + roleId + ", id from Wygl_Charge_ChargeItem a where a.id in(" + toIdList(chargeItemIds) + ")");
            }
            return DataSource.Execute(strSql.ToString(), null);
        }

        /// <summary>
        ///费用减免  否决权限
        /// </summary>
        public ReturnCode AddChargeCheck(string values, long roleId)
        {
            StringBuilder strSql = new StringBuilder();
            // Upsert keyed on RoleID and TypeID 35: it inserts the row if it is missing and
            // otherwise overwrites TypeValue, so each role keeps one value for this type.
            strSql.Append(@"if not exists(select 1 from System_RoleSpecialValue where RoleID = @RoleID and TypeID = 35)
begin
insert into System_RoleSpecialValue(RoleID,TypeID,TypeValue)
 values(@RoleID,35,@Values)
end
else
begin
update System_RoleSpecialValue set TypeValue = @Values
where RoleID = @RoleID and TypeID = 35
end");


            ParameterList pList = new ParameterList();
            pList.addParameter("@RoleID", System.Data.SqlDbType.BigInt, 1, roleId);
            // The value list is sent as a VarChar of up to 4000 characters.
            pList.addParameter("@Values", System.Data.SqlDbType.VarChar, 4000, values);
            ReturnCode result = DataSource.Execute(strSql.ToString(), pList);
            return result;
        }

        public DataTable GetChargeCheckValue(long roleId)
        {
            // roleId is a long, so the formatted filter can only contain a number.
            string sql = string.Format("select * from System_RoleSpecialValue where TypeID = 35 and RoleID = {0}", roleId);
            DataTable data = new DataTable();
            DataSource.Query(sql, null, data);
            return data;
        }


        /// <summary>
        ///费用减免,可收费项目(即不需否决的项目)
        /// </summary>
        public ReturnCode AddChargeUnCheck(string values, long roleId)
        {
            StringBuilder strSql = new StringBuilder();
            // Same upsert as AddChargeCheck, but it keeps a separate TypeID 50 value per role.
            strSql.Append(@"if not exists(select 1 from System_RoleSpecialValue where RoleID = @RoleID and TypeID = 50)
begin
insert into System_RoleSpecialValue(RoleID,TypeID,TypeValue)
 values(@RoleID,50,@Values)
end
else
begin
update System_RoleSpecialValue set TypeValue = @Values
where RoleID = @RoleID and TypeID = 50
end");


            ParameterList pList = new ParameterList();
            pList.addParameter("@RoleID", System.Data.SqlDbType.BigInt, 1, roleId);
            pList.addParameter("@Values", System.Data.SqlDbType.VarChar, 4000, values);
            ReturnCode result = DataSource.Execute(strSql.ToString(), pList);
            return result;
        }

        public DataTable GetChargeUnCheckValue(long roleId)
        {
            string sql = string.Format("select * from System_RoleSpecialValue where TypeID = 50 and RoleID = {0}", roleId);
            DataTable data = new DataTable();
            DataSource.Query(sql, null, data);
            return data;
        }



        /// <summary>
        /// 缴费起始预存金额
        /// </summary>
        public ReturnCode AddChargeDeposit(string chargeItemIds, long roleId)
        {
            StringBuilder strSql = new StringBuilder();
            // This replaces the whole deposit-item set the same way Insert does, in a separate
            // table.
            strSql.AppendLine("delete from System_RoleChargeDepositItem where roleId=" + roleId);
            if (chargeItemIds.Length > 0)
            {
                strSql.AppendLine("insert into System_RoleChargeDepositItem(RoleID,ChargeItemId)");
                // Only ids that appear as ParamValue under that ParamTypeID are inserted.
                strSql.AppendLine("select " + roleId + ", ParamValue from System_ParamValue a where a.ParamTypeID='30350004' and a.ParamValue in(" + toIdList(chargeItemIds) + ")");
            }
            return DataSource.Execute(strSql.ToString(), null);
        }

        public DataTable GetChargeDepositValue(long roleId)
        {
            string sql = string.Format("select * from System_RoleChargeDepositItem where RoleID = {0}", roleId);
            DataTable data = new DataTable();
            DataSource.Query(sql, null, data);
            return data;
        }


        /// <summary>
        /// 用户角色收费项目添加 事务
        /// </summary>
        public ReturnCode add(String roleId, String ChargeItemId)
        {
            // roleId is reduced to its numeric entries before it is concatenated into the batch.
            roleId = toIdList(roleId);
            String strSql = " begin transaction \n" +
                "Delete System_RoleChargeItem Where roleId=" + roleId + " \n";

            // An empty list splits into a single empty entry, which the check below skips, leaving
            // only the delete.
            string[] strChargeItemId = toIdList(ChargeItemId).Split(',');
            for (int i = 0; i < strChargeItemId.Length; i++)
            {
                if (!strChargeItemId[i].Equals(""))
                {
                    // Each id gets its own INSERT statement, so an id listed twice is inserted
                    // twice.
                    strSql += " Insert Into System_RoleChargeItem(RoleID,ChargeItemID)Values(" + roleId + "," + strChargeItemId[i] + ") \n";

                }
            }
            // The delete and all inserts run inside one explicit transaction opened at the start
            // of the batch.
            strSql += "commit transaction\n ";




            return DataSource.Execute(strSql, null); ;

        }
        /// <summary>
        /// 删除指定角色的收费项目权限，返回执行结果
        /// </summary>
        public int delete(String roleId)
        {
            // The condition is added to the shared Parameters collection, and
            // submit(OperatorType.Delete) then runs against it.
            Parameters.addConditions("AND", "roleId=" + toIdList(roleId));
            return submit(OperatorType.Delete);
        }
    }
}

/*
 * Reads and edits the System_Area tree of area codes, where each row points to its parent through
 * ParentAreaCode and siblings are ordered by OrderID. The read methods return three things: a
 * node's children with a has-children flag, a single node with its parent's name and its
 * children's highest OrderID, or that highest OrderID alone. TreeAdd and TreeUpdate first call
 * isExistsTree to turn away a name already used under the same parent. TreeUpdate then copies the
 * new Status down to every descendant. TreeDelete refuses to remove a code that user, customer or
 * project rows still use, or that still has children. These refusals come back as a ReturnCode
 * with Code -1 and a message.
 */
using System;
using BelleRia.Base;
using System.Data;
using System.Data.SqlClient;
namespace BelleRia.Ado
{
    public class SystemNationalCity : BusinessBase
    {
        /// <summary>
        /// Binds the base business object to System_Area, the same table the SQL below names
        /// directly.
        /// </summary>
        public SystemNationalCity() : base("System_Area") { }
        #region 获取子节点
        /// <summary>
        /// 获取子节点
        /// </summary>
        /// <param name="ParentAreaCode"></param>
        /// <returns></returns>
        public DataTable GetTreeNode(string ParentAreaCode)
        {
            string conAgent = " and A.ParentAreaCode=@ParentAreaCode";
            // The self left join gives one row per child, so DISTINCT folds them back into one row
            // per node. HasChildren is 1 when at least one child row joined (its ID above 0) and 0
            // when none did. A ParentAreaCode that no row has as parent returns an empty table.
            string sql = "SELECT distinct a.*,case when isnull(child.ID,0)>0 then 1 else 0 end HasChildren   \r\n     FROM System_Area a \r\n     left join System_Area child on a.AreaCode=child.ParentAreaCode where 1=1 " + conAgent + " Order By A.OrderID ";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@ParentAreaCode", System.Data.SqlDbType.VarChar, 20, ParentAreaCode);
            // Query fills dt in place, and its ReturnCode is ignored here, so the caller sees only
            // the table.
            DataSource.Query(sql, pl, dt);
            return dt;
        }
        /// <summary>
        /// Returns the node row for AreaCode plus two extra columns. ChildMaxOrderID is the highest
        /// OrderID among its direct children, or 0 when it has none; children at 1, 2 and 5 give 5.
        /// ParentAreaName is null when the parent code matches no row.
        /// </summary>
        public DataTable Get(string AreaCode)
        {
            DataTable dt = new DataTable();
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.AppendLine("declare @ChildMaxOrderID int");
            // The aggregate runs first into a variable so its single value can be repeated on the
            // node row. ISNULL turns the NULL MAX of a childless node into 0.
            sql.AppendLine("select  @ChildMaxOrderID=isnull(MAX(OrderID),0) from System_Area a where a.ParentAreaCode=@AreaCode");
            sql.AppendLine("select a.*,@ChildMaxOrderID ChildMaxOrderID ,b.AreaName as ParentAreaName  ");
            sql.AppendLine("from System_Area a ");
            sql.AppendLine("     left join System_Area b on a.ParentAreaCode=b.AreaCode ");
            sql.AppendLine("where a.AreaCode=@AreaCode");
            ParameterList pl = new ParameterList();
            pl.addParameter("@AreaCode", System.Data.SqlDbType.VarChar, 20, AreaCode);
            DataSource.Query(sql.ToString(), pl, dt);
            return dt;
        }
        /// <summary>
        /// Gives the same number as the ChildMaxOrderID column of Get, without the node row.
        /// </summary>
        public int GetChildMaxOrderID(string ParentAreaCode)
        {
            DataTable dt = new DataTable();
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.AppendLine("select  isnull(MAX(OrderID),0) from System_Area a where a.ParentAreaCode=@ParentAreaCode");
            ParameterList pl = new ParameterList();
            pl.addParameter("@ParentAreaCode", System.Data.SqlDbType.VarChar, 20, ParentAreaCode);
            DataSource.Query(sql.ToString(), pl, dt);
            // An aggregate without GROUP BY always yields exactly one row, so Rows[0] is there
            // whenever the query succeeded. A parent with no children gives 0.
            return PublicFuction.CNullToInt(dt.Rows[0][0]);
        }
        #endregion

        #region 树操作
        /// <summary>
        /// 判断是否存在该节点
        /// </summary>
        /// <param name="AreaCode">可以为null</param>
        /// <param name="ParentAreaCode"></param>
        /// <param name="AreaName"></param>
        /// <returns></returns>
        public bool isExistsTree(string AreaCode, string ParentAreaCode, string AreaName)
        {
            // Returns true when no sibling under ParentAreaCode already has AreaName, and false
            // when one does. TreeAdd and TreeUpdate treat false as a duplicate and stop.
            string Sql = "select top 1 * from System_Area where ParentAreaCode = @ParentAreaCode and AreaName = @AreaName";
            ParameterList pl = new ParameterList();
            pl.addParameter("@ParentAreaCode", System.Data.SqlDbType.VarChar, 20, ParentAreaCode);
            pl.addParameter("@AreaName", System.Data.SqlDbType.NVarChar, 0, AreaName);
            // When editing, AreaCode is passed so the node's own current row does not count as a
            // duplicate of itself. Passing null or empty, as TreeAdd does, checks all siblings.
            if (!string.IsNullOrEmpty(AreaCode))
            {
                Sql += " and AreaCode <> @AreaCode";
                pl.addParameter("@AreaCode", System.Data.SqlDbType.VarChar, 20, AreaCode);
            }
            DataTable dt = new DataTable();
            DataSource.Query(Sql, pl, dt);
            if (dt.Rows.Count > 0)
            {
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// After the duplicate check, inserts a row whose AreaCode is one more than the largest
        /// numeric code in the whole table, not only the largest under this parent.
        /// </summary>
        public ReturnCode TreeAdd(string ParentAreaCode, string AreaName, int orderID, long userID)
        {
            ReturnCode result = new ReturnCode();
            if (!isExistsTree("", ParentAreaCode, AreaName))
            {
                result.Code = -1;
                result.Summary = "该父级分类下已经存在【" + AreaName + "】,不能重复新增！";
                return result;
            }
            DataTable dt = new DataTable();
            string code = "";
            // Codes are compared as numbers, so leading zeros are lost: a largest code of 0110
            // yields 111. The value passes through int, so it must stay within int range. On an
            // empty table MAX is NULL and the column comes back empty.
            string strSql = "select Convert(varchar(20),Convert(int,Convert(int,Convert(varchar(20),MAX(Convert(bigint,AreaCode)))) + 1)) as maxAreacode from System_Area ";
            DataSource.Query(strSql, null, dt);
            if (dt.Rows.Count > 0)
            {
                code = dt.Rows[0]["maxAreacode"].ToString();
                // An empty result, as from a table with no rows yet, falls back to the fixed
                // starting code.
                if (string.IsNullOrEmpty(code))
                {
                    code = "0002";
                }
            }
            else
            {
                code = "0002";
            }
            // orderID is an int, so it goes into the SQL text as digits; the other values go in as
            // parameters.
            string Sql = "insert into System_Area(AreaCode , AreaName , ParentAreaCode ,OrderID) \r\n values(@AreaCode,@AreaName,@ParentAreaCode," + orderID + ")";
            ParameterList pl = new ParameterList();
            pl.addParameter("@AreaCode", System.Data.SqlDbType.VarChar, 20, code);
            pl.addParameter("@AreaName", System.Data.SqlDbType.NVarChar, 0, AreaName);
            pl.addParameter("@ParentAreaCode", System.Data.SqlDbType.VarChar, 20, ParentAreaCode);
            result = DataSource.Execute(Sql, pl);
            return result;
        }
        /// <summary>
        /// ParentAreaCode is used only for the duplicate-name check. The update changes AreaName,
        /// OrderID and Status but not the parent.
        /// </summary>
        public ReturnCode TreeUpdate(string AreaCode, string ParentAreaCode, string AreaName, int orderID, string Status, long userID)
        {
            ReturnCode result = new ReturnCode();
            if (!isExistsTree(AreaCode, ParentAreaCode, AreaName))
            {
                result.Code = -1;
                result.Summary = "该父级分类下已经存在【" + AreaName + "】,不能修改！";
                return result;
            }
            string Sql = "update System_Area set AreaName = @AreaName,OrderID = '" + orderID + "',Status=@Status where AreaCode = @AreaCode";
            ParameterList pl = new ParameterList();
            pl.addParameter("@AreaName", System.Data.SqlDbType.NVarChar, 0, AreaName);
            pl.addParameter("@Status", System.Data.SqlDbType.VarChar, 0, Status);
            pl.addParameter("@AreaCode", System.Data.SqlDbType.VarChar, 20, AreaCode);
            // When the node has descendants, this result is overwritten below, and the returned
            // code then reflects the last descendant update.
            result = DataSource.Execute(Sql, pl);
            DataTable dt = new DataTable();
            // A recursive CTE starts at AreaCode and follows ParentAreaCode links downward. It
            // returns the node itself plus every descendant at any depth.
            string Sql1 = ";WITH cte AS(SELECT ID ,AreaCode FROM System_Area WITH(NOLOCK) WHERE AreaCode=@AreaCode UNION ALL SELECT b.ID,b.AreaCode FROM System_Area b WITH(NOLOCK) INNER JOIN cte c ON b.ParentAreaCode = c.AreaCode)select * from System_Area where ID in(select ID from cte)";
            ParameterList pl1 = new ParameterList();
            pl1.addParameter("@AreaCode", System.Data.SqlDbType.VarChar, 20, AreaCode);
            DataSource.Query(Sql1, pl1, dt);
            // More than one row means the node has at least one descendant. Each row, including
            // the node already updated above, gets the same Status through its own statement, one
            // round trip per row.
            if (dt.Rows.Count > 1)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string code = dt.Rows[i]["AreaCode"].ToString();
                    string Sql2 = "update System_Area set Status = @Status where AreaCode = @AreaCode";
                    ParameterList pl2 = new ParameterList();
                    pl2.addParameter("@Status", System.Data.SqlDbType.VarChar, 0, Status);
                    pl2.addParameter("@AreaCode", System.Data.SqlDbType.VarChar, 20, code);
                    result = DataSource.Execute(Sql2, pl2);
                }
            }
            return result;
        }
        /// <summary>
        /// Deletes only after four guards pass, in order, each returning Code -1 with its own
        /// message: user address and bank fields, customer info, project info, then child areas.
        /// Each IN (...) holds a single value, so it acts as an equality test.
        /// </summary>
        public ReturnCode TreeDelete(string AreaCode)
        {
            DataTable dt = new DataTable();
            ReturnCode result = new ReturnCode();
            string Sql3 = "select top 1 *  from system_users where State in(@AreaCode) OR City in(@AreaCode) OR County in(@AreaCode) OR bankCity in(@AreaCode) OR bankState in(@AreaCode) ";
            ParameterList pl3 = new ParameterList();
            pl3.addParameter("@AreaCode", System.Data.SqlDbType.VarChar, 20, AreaCode);
            DataSource.Query(Sql3, pl3, dt);
            if (dt.Rows.Count > 0)
            {
                result.Code = -1;
                result.Summary = "员工信息中有引用该城市，请先修改!";
                return result;
            }
            DataTable dt1 = new DataTable();
            string Sql4 = "select top 1 * from ProjectExpand_CustomerInfo WHERE ProvinceID in (@AreaCode) OR CityID in(@AreaCode) OR DistrictID in(@AreaCode)";
            ParameterList pl4 = new ParameterList();
            pl4.addParameter("@AreaCode", System.Data.SqlDbType.VarChar, 20, AreaCode);
            DataSource.Query(Sql4, pl4, dt1);
            if (dt1.Rows.Count > 0)
            {
                result.Code = -1;
                result.Summary = "拓展管理开发商管理有引用该城市，请先修改!";
                return result;
            }
            DataTable dt2 = new DataTable();
            string Sql5 = "select top 1 * from ProjectExpand_ProjectInfo WHERE ProvinceID in(@AreaCode) OR CityID in(@AreaCode) OR DistrictID in(@AreaCode)";
            ParameterList pl5 = new ParameterList();
            pl5.addParameter("@AreaCode", System.Data.SqlDbType.VarChar, 20, AreaCode);
            DataSource.Query(Sql5, pl5, dt2);
            if (dt2.Rows.Count > 0)
            {
                result.Code = -1;
                result.Summary = "拓展管理项目拓展有引用该城市，请先修改!";
                return result;
            }
            DataTable dt3 = new DataTable();
            // A node with children is refused, so a subtree can only be removed bottom-up, one
            // leaf at a time.
            string Sql6 = "select top 1 * from System_Area WHERE ParentAreaCode = @AreaCode";
            ParameterList pl6 = new ParameterList();
            pl6.addParameter("@AreaCode", System.Data.SqlDbType.VarChar, 20, AreaCode);
            DataSource.Query(Sql6, pl6, dt3);
            if (dt3.Rows.Count > 0)
            {
                result.Code = -1;
                result.Summary = "该城市下存在子节点，请先删除子节点!";
                return result;
            }
            string Sql = "delete from System_Area where AreaCode = @AreaCode ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@AreaCode", System.Data.SqlDbType.VarChar, 20, AreaCode);
            result = DataSource.Execute(Sql, pl);
            return result;
        }
        #endregion
    }
}

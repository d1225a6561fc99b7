/*
 * SystemDirectory maintains a tree in System_Directory, where rows are linked through DirID and
 * FatherDirID and carry Layer, IsLeaf and a FileSum count. add takes the next dirId and the
 * parent's layer plus one before inserting, then adds one to the parent's FileSum. getChild walks
 * the tree layer by layer in T-SQL, and ifLeaf checks whether any row names a node as its father.
 * The update overload with FatherID moves a node, reading the new parent through Query to set the
 * node's layer.
 */
using System.Data;
using BelleRia.Base;
using System;

namespace BelleRia.Ado
{
    public class SystemDirectory : BusinessBase
    {
        public SystemDirectory()
            : base("System_Directory")
        {
        }

        /// <summary>
        /// 查询所有组织架构
        /// </summary>
        /// <returns></returns>
        public override int findAll()
        {
            return this.submit(OperatorType.QUERY);
        }

        /// <summary>
        /// 获取排序号
        /// </summary>
        /// <returns></returns>
        public DataTable getDirSeq()
        {
            DataTable dt=new DataTable();
            // Only rows of type 1 or 2 are returned. Each name is indented by two spaces for every
            // layer above 2, so layer 2 has no indent and layer 4 has four spaces.
            string sql = @" select ID,DirID,space((isNull(layer,0)-2)*2)+dirName as DirName,FatherDirID,Layer,IsLeaf,FileSum,Type,LinkID,KeyWords,Summary FROM " + this.TableName + @"
 where type in(1,2) 
";
            DataSource.Query(sql,null,dt);
            return dt;
        }
        public DataTable Query(string Condition)
        {
            // The self join adds the parent's DirName and AncestorName. Condition must refer to
            // alias A or B and start with a connective. Rows are always ordered by A.OrderStr.
            string sql = @"SELECT A.*,B.DirName FatherDirName,B.AncestorName FatherAncestorName FROM System_Directory A 
Left Join System_Directory B On A.FatherDirID=B.DirID  
 WHERE 1=1 
";

            if (!string.IsNullOrEmpty(Condition))
                sql += Condition;
            sql += " Order By A.OrderStr \n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt;
        }

        /// <summary>
        /// 根据ID查询组织架构
        /// </summary>
        /// <returns></returns>
        public int find(string dirId)
        {
            // A null dirId leaves only "1=1", so every row is queried. The result is loaded
            // through submit.
            string strSql = "SELECT * FROM " + this.TableName + " WHERE 1=1";
            if (dirId != null)
            {
                strSql = strSql + " AND dirId = '" + dirId.Replace("'", "''") + "' ";
            }
            return this.submit(strSql, OperatorType.QUERY);
        }

        /// <summary>
        /// 查询组织信息
        /// </summary>
        /// <returns></returns>
        public DataTable findDepartmentInfo()
        {
            DataTable dt=new DataTable();
            // Returns the direct children of every row whose KeyWords is '★'.
            string sql = @" select * From System_Directory 
 Where FatherDirID In ( Select DirID From System_Directory Where KeyWords='★') 
";
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 判断是否存在下级目录
        /// </summary>
        /// <param name="DirID"></param>
        /// <returns></returns>
        public bool ifLeaf(long DirID)
        {

            DataTable dt = new DataTable();
            // Returns true when no row has DirID as its FatherDirID. The id is a long, so the IN
            // list holds one number.
            string sql = " select * From System_Directory \n Where FatherDirID In (" + DirID + ") \n";
            DataSource.Query(sql, null, dt);
            if (dt.Rows.Count > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 查询下级机构
        /// </summary>
        /// <param name="dirId"></param>
        /// <returns></returns>
        public DataTable getChild(string dirId)
        {
            DataTable dt = new DataTable();
            // #temp starts with the node itself. Each pass adds rows at the current layer whose
            // father is already in #temp, from the node's layer up to the highest layer. This
            // collects every descendant as long as a child's layer is above its parent's. An
            // unknown dirId leaves @layer NULL, so the loop never runs and #temp holds no rows.
            // @dirId is varchar(10), so a longer value is cut to 10 characters.
            string sql = @" declare @dirId varchar(10),@layer int,@max_layer int 
 set @dirId='" + (dirId ?? "").Replace("'", "''") + @"'  
 select @layer = layer from system_directory where dirId=@dirId 
 select @max_layer = max(layer) from system_directory 
 select dirId ,fatherdirId into  #temp 
 from system_directory where dirId=@dirId 
 while (@layer<= @max_layer) begin 
 insert into #temp select dirId ,fatherdirId from system_directory  
 where fatherdirId in ( select dirId from #temp  )and layer=@layer 
 select @layer=@layer+1 end 
 select * from #temp 
 drop table #temp 
";
            DataSource.Query(sql, null, dt);
            return dt;
        }


        /// <summary>
        /// 增加组织架构信息 返回保存后的本条记录ID
        /// </summary>
        /// <returns></returns>
        public int add(string dirName, string fatherDirID, string isLeaf, string type, string linkID, string keyWords, string summary, long OrderID)
        {
            // One batch returns the new dirId as MAX(dirId)+1, which is 1 on an empty table, and
            // the layer as the parent's layer plus one; a parent at layer 3 gives 4. If no parent
            // row matches, layer comes back NULL.
            string sql = " DECLARE @dirId  bigint \n DECLARE @layer  int \n SELECT @dirId = ISNULL(MAX(dirId),0)+1 FROM " + TableName + @"
 SELECT @layer = layer + 1 FROM " + TableName + " WHERE dirId = '" + (fatherDirID ?? "").Replace("'", "''") + @"'
 SELECT dirId = @dirId ,layer = @layer";
            DataTable dt = new DataTable();
            ReturnCode code = DataSource.Query(sql, null, dt);
            int a = code.Code;
            // The insert runs only when the lookup's ReturnCode is positive; otherwise that code
            // is returned.
            if (a > 0)
            {
                string dirId = dt.Rows[0]["dirId"].ToString();
                string layer = dt.Rows[0]["layer"].ToString();

                this.Parameters.addParameter("@dirId", dirId);
                this.Parameters.addParameter("@dirName", dirName);
                this.Parameters.addParameter("@fatherDirID", fatherDirID);
                this.Parameters.addParameter("@layer", layer);
                this.Parameters.addParameter("@isLeaf", isLeaf);
                this.Parameters.addParameter("@type", type);
                this.Parameters.addParameter("@OrderID", OrderID.ToString());
                if (linkID != null)
                {
                    this.Parameters.addParameter("@linkID", linkID);
                }
                if (keyWords != null)
                {
                    this.Parameters.addParameter("@keyWords", keyWords);
                }
                if (summary != null)
                {
                    this.Parameters.addParameter("@summary", summary);
                }

                // After a positive insert, the parent's FileSum goes up by one, with ISNULL
                // treating a null as 0. The value returned is then the code of that update, not of
                // the insert.
                a = this.submit(OperatorType.INSERT, LoggerType.INVISIBLE);
                if (a > 0)
                {
                    sql = " UPDATE " + this.TableName + " SET FileSum= ISNULL(FileSum,0)+1 WHERE DirId = '" + (fatherDirID ?? "").Replace("'", "''") + "'";
                    code = DataSource.Execute(sql, null);
                    a = code.Code;
                }
            }
            return a;
        }

        /// <summary>
        /// 根据ID删除组织架构
        /// </summary>
        /// <param name="dirId"></param>
        /// <returns></returns>
        public int delete(string dirId)
        {
            // Deletes only the row with this dirId. Child rows and the parent's FileSum are not
            // changed here.
            this.Parameters.addConditions("AND", "dirId='" + Convert.ToString(dirId).Replace("'", "''") + "'");
            return this.submit(OperatorType.DELETE);
        }

        /// <summary>
        /// 修改组织架构名称(警告：只能修改顺序)
        /// </summary>
        /// <param name="dirName"></param>
        /// <param name="dirId"></param>
        /// <returns></returns>
        public int update(string dirName, string dirId, long OrderID)
        {
            // Changes only DirName and OrderID; FatherDirID and Layer keep their values.
            this.Parameters.addParameter("@dirName", dirName);
            this.Parameters.addParameter("@OrderID", OrderID.ToString());
            this.Parameters.addConditions("AND", "dirId='" + Convert.ToString(dirId).Replace("'", "''") + "'");
            return this.submit(OperatorType.UPDATE);
        }

        public int update(string dirName, string dirId,long FatherID, long OrderID)
        {
            // A FatherID of 2 or less is raised to 2. If no row with that DirID exists, the method
            // returns -999 without staging anything.
            FatherID = FatherID <= 2 ? 2 : FatherID;
            DataTable dt= this.Query(" And A.DirID=" + FatherID);
            if (dt.Rows.Count <= 0)
                return -999;

            // The node's Layer becomes the parent's plus one; a parent at Layer 3 gives "4". Only
            // this row changes, so its descendants keep their old layers.
            int layer = PublicFuction.CNullToInt(dt.Rows[0]["Layer"]);

            this.Parameters.addParameter("@dirName", dirName);
            this.Parameters.addParameter("@OrderID", OrderID.ToString());
            this.Parameters.addParameter("@Layer", (layer+1).ToString());
            this.Parameters.addParameter("@FatherDirID", FatherID.ToString());
            this.Parameters.addConditions("AND", "dirId='" + Convert.ToString(dirId).Replace("'", "''") + "'");
            return this.submit(OperatorType.UPDATE);
        }

        
    }
}

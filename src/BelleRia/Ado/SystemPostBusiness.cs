/*
 * Reads and changes post-business data held in System_PostBusiness, System_PostBusinessDetail and
 * System_BusinessGradeLevel, turning stored IDs into display names by joining System_ParamValue
 * once per ParamTypeID. Read methods build SQL text, pass it to DataSource.Query and return the
 * filled DataTable. Writes go through stored procedures, with the current SystemUsers.UserID
 * appended. The four tree queries drill down from group types to the posts of one group type, then
 * to the businesses of one post, then to the grade levels of one business. Their HasChild column
 * marks whether child records exist for that node.
 */
using System;
using System.Collections;
using System.Linq;
using System.Data;


using System.Data.SqlClient;
using BelleRia.Base;

namespace BelleRia.Ado
{
    /// <summary>
    /// 职位业务管理表(System_PostBusiness)
    /// </summary>
    public class SystemPostBusiness : BusinessBase
    {
        /// <summary>
        /// 职位业务管理表实体类
        /// </summary>
        public SystemPostBusiness()
            : base("System_PostBusiness")
        {
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="Condition">when null get all, else where Condition</param>
        /// <returns></returns>
        public DataTable Query(string Condition)
        {
            // LEFT JOINs keep a post that has no business as one row with null BusinessID and
            // grade columns, while a business with several grade levels yields one row per level;
            // each name column comes from System_ParamValue under a different ParamTypeID.
            string sql = @"SELECT A.PostID,A.GroupsTypeID,B.ID,B.CreateUserID,B.CreateDateTime,B.BusinessID,C.GradeLevelID,
                            P1.ParamValueName AS PostName,P2.ParamValueName AS BusinessName,
                            P3.ParamValueName AS GroupsTypeName,P4.ParamValueName AS BelongSystemName,
                            P5.ParamValueName AS GradeLevelName,U.UserName
                            FROM System_PostBusiness A WITH(NOLOCK) 
                            LEFT JOIN System_PostBusinessDetail B  WITH(NOLOCK) ON A.PostID = B.PostID
                            LEFT JOIN System_BusinessGradeLevel C  WITH(NOLOCK) ON B.BusinessID = C.BusinessID
                            LEFT JOIN dbo.System_ParamValue P1  WITH(NOLOCK) ON A.PostID = P1.ParamValue AND P1.ParamTypeID='30'
                            LEFT JOIN dbo.System_ParamValue P2  WITH(NOLOCK) ON B.BusinessID = P2.ParamValue AND P2.ParamTypeID='10400501'
                            LEFT JOIN dbo.System_ParamValue P3  WITH(NOLOCK) ON A.GroupsTypeID = P3.ParamValue AND P3.ParamTypeID='1040051160'
                            LEFT JOIN dbo.System_ParamValue P4  WITH(NOLOCK) ON A.BelongSystemID = P4.ParamValue AND P4.ParamTypeID='1040051175'
                            LEFT JOIN dbo.System_ParamValue P5  WITH(NOLOCK) ON C.GradeLevelID = P5.ParamValue AND P5.ParamTypeID='1040051170'
                            LEFT JOIN dbo.System_Users U  WITH(NOLOCK) ON B.CreateUserID = U.UserID
                            Where 1=1 ";

            // Condition is inserted verbatim after 'Where 1=1', so it must be a whole SQL fragment
            // starting with AND, for example " AND A.PostID='5'"; null adds no filter, and the
            // trailing newline keeps the fragment apart from the ORDER BY appended next.
            if (Condition != null)
            {
                sql = sql + Condition + " \n";
            }

            // Sorts by each lookup's OrderId before falling back to PostID, so display order
            // follows the ordering kept in the parameter table.
            sql = sql + " Order By P1.OrderId,P2.OrderId,P3.OrderId,P4.OrderId,P5.OrderId,A.PostID";
            DataTable dt = new DataTable();
            
                    DataSource.Query(sql, null, dt);
                

            return dt;
        }

        public DataTable QueryPost(string Condition)
        {
            // Same post-level joins as Query but without the detail and grade-level tables, so no
            // business or grade columns are returned.
            string sql = @"	SELECT A.PostID,A.GroupsTypeID,P1.ParamValueName AS PostName,
                            P3.ParamValueName AS GroupsTypeName,P4.ParamValueName AS BelongSystemName
                            FROM System_PostBusiness A   WITH(NOLOCK) 
                            LEFT JOIN dbo.System_ParamValue P1  WITH(NOLOCK)  ON A.PostID = P1.ParamValue AND P1.ParamTypeID='30'
                            LEFT JOIN dbo.System_ParamValue P3  WITH(NOLOCK)  ON A.GroupsTypeID = P3.ParamValue AND P3.ParamTypeID='1040051160'
                            LEFT JOIN dbo.System_ParamValue P4  WITH(NOLOCK)  ON A.BelongSystemID = P4.ParamValue AND P4.ParamTypeID='1040051175'               
                            Where 1=1 ";

            // Same rule as in Query: null adds nothing, otherwise the fragment goes in exactly as
            // written.
            if (Condition != null)
            {
                sql = sql + Condition + " \n";
            }

            sql = sql + " Order By P1.OrderId,P3.OrderId,P4.OrderId,A.PostID";
            DataTable dt = new DataTable();

            DataSource.Query(sql, null, dt);


            return dt;
        }

        /// <summary>
        /// 保存业务模块
        /// </summary>
        /// <param name="Ht">hashtable</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode Save(Hashtable ht)
        {
            // Each Hashtable entry becomes a procedure parameter through Hashtable2Pl, so its keys
            // must match what System_PostBusinessSave expects; @UserID is then added and the
            // procedure's ReturnCode is returned unchanged.
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            return DataSource.RunProc("System_PostBusinessSave", pl);
        }

        /// <summary>
        /// 调用存储过程
        /// </summary>
        /// <param name="IDs">要删除的ID集合</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode Delete(String IDs)
        {
            // The whole IDs string goes to System_PostBusinessDetailDelete as one VarChar
            // parameter, so any splitting of a list happens inside the procedure; the acting user
            // is passed as in Save.
            ParameterList pl = new ParameterList();
            pl.addParameter("@IDs", SqlDbType.VarChar, 0, IDs);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            return DataSource.RunProc("System_PostBusinessDetailDelete", pl);
        }


        /// <summary>
        /// 获取所有岗位类型所有岗位业务信息
        /// </summary>
        public DataTable QueryGroupsTypeTree()
        {
            // Lists every ParamTypeID '1040051160' entry as a tree root; HasChild is 1 when at
            // least one System_PostBusiness row uses that value as its GroupsTypeID, the same
            // filter QueryPostTree applies.
            string sql = @"SELECT A.*,CASE WHEN EXISTS(SELECT 1 FROM System_PostBusiness B WITH(NOLOCK) 
                            WHERE A.ParamValue = B.GroupsTypeID ) THEN 1 ELSE 0 END AS HasChild 
                            FROM System_ParamValue A  WITH(NOLOCK) 
                            WHERE A.ParamTypeID='1040051160' ";


            sql = sql + " Order By A.OrderId,A.ParamValue";
            DataTable dt = new DataTable();

            DataSource.Query(sql, null, dt);


            return dt;
        }

        /// <summary>
        /// 获取岗位
        /// </summary>
        /// <returns></returns>
        public DataTable QueryNoPostTree()
        {
            // The LEFT JOIN plus 'B.ID IS NULL' keeps only active ParamTypeID '30' entries that no
            // System_PostBusiness row has as its PostID; HasChild is fixed at 0 for these nodes.
            string sql = @"SELECT A.*,0 AS HasChild 
                            FROM System_ParamValue A WITH(NOLOCK) 
                            LEFT JOIN System_PostBusiness B WITH(NOLOCK)  ON A.ParamValue = B.PostID
                            WHERE A.ParamTypeID='30' AND B.ID IS NULL And A.Status = 1";

            sql = sql + " Order By A.OrderId,A.ParamValue";
            DataTable dt = new DataTable();

            DataSource.Query(sql, null, dt);


            return dt;
        }

        /// <summary>
        /// 获取岗位业务
        /// </summary>
        /// <returns></returns>
        public DataTable QueryNoBusinessTree()
        {
            // Same anti-join against System_PostBusinessDetail.BusinessID: only active ParamTypeID
            // '10400501' entries that no detail row uses are returned.
            string sql = @"SELECT A.*,0 AS HasChild 
                            FROM System_ParamValue A WITH(NOLOCK) 
                            LEFT JOIN System_PostBusinessDetail B  WITH(NOLOCK) ON A.ParamValue = B.BusinessID
                            WHERE A.ParamTypeID='10400501' AND B.ID IS NULL And A.Status = 1";

            sql = sql + " Order By A.OrderId,A.ParamValue";
            DataTable dt = new DataTable();

            DataSource.Query(sql, null, dt);


            return dt;
        }


        /// <summary>
        /// 获取岗位信息
        /// </summary>
        /// <param name="GroupsTypeID">岗位ID</param>
        /// <returns></returns>
        public DataTable QueryPostTree(string GroupsTypeID)
        {
            // DISTINCT collapses repeated PostIDs under one group type, and because SQL Server
            // requires ORDER BY columns to appear in a SELECT DISTINCT list, P1.OrderId and
            // P2.OrderId are selected too; HasChild is 1 when the post has any
            // System_PostBusinessDetail row.
            string sql = @"SELECT DISTINCT A.GroupsTypeID,A.PostID ,P1.ParamValueName AS PostName,
                            P2.ParamValueName AS GroupsTypeName,CASE WHEN EXISTS(SELECT 1 FROM dbo.System_PostBusinessDetail C
                            WHERE A.PostID = C.PostID) THEN 1 ELSE 0 END AS HasChild,
                            P1.OrderId,P2.OrderId
                            FROM dbo.System_PostBusiness A WITH(NOLOCK) 
                            LEFT JOIN dbo.System_ParamValue P1  WITH(NOLOCK) ON A.PostID = P1.ParamValue AND P1.ParamTypeID='30'
                            LEFT JOIN dbo.System_ParamValue P2  WITH(NOLOCK) ON A.GroupsTypeID = P2.ParamValue AND P2.ParamTypeID='1040051160'
                            WHERE A.GroupsTypeID=@GroupsTypeID ";


            sql = sql + " Order By P1.OrderId,P2.OrderId,A.PostID,A.GroupsTypeID";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            // GroupsTypeID is bound as a parameter rather than spliced into the text, so its value
            // needs no quoting.
            pl.addParameter("@GroupsTypeID", SqlDbType.VarChar, 0, GroupsTypeID);
            DataSource.Query(sql, pl, dt);


            return dt;
        }

        /// <summary>
        /// 获取业务信息
        /// </summary>
        /// <param name="PostID">岗位ID</param>
        /// <returns></returns>
        public DataTable QueryBusinessTree(string PostID)
        {
            // A post with no detail rows still yields one row, with null BusinessID and
            // BusinessName, because of the LEFT JOIN; for that row the EXISTS test compares
            // against null and HasChild is 0.
            string sql = @"SELECT B.BusinessID,A.PostID ,P1.ParamValueName AS PostName,
                            P2.ParamValueName AS BusinessName,CASE WHEN EXISTS(SELECT 1 FROM dbo.System_BusinessGradeLevel C
                            WHERE B.BusinessID = C.BusinessID) THEN 1 ELSE 0 END AS HasChild,
                            P1.orderID,P2.OrderId
                            FROM dbo.System_PostBusiness A WITH(NOLOCK) 
                            Left Join System_PostBusinessDetail B  WITH(NOLOCK) ON A.PostID = B.PostID
                            LEFT JOIN dbo.System_ParamValue P1  WITH(NOLOCK) ON A.PostID = P1.ParamValue AND P1.ParamTypeID='30'
                            LEFT JOIN dbo.System_ParamValue P2  WITH(NOLOCK) ON B.BusinessID = P2.ParamValue AND P2.ParamTypeID='10400501'
                            WHERE A.PostID=@PostID ";


            sql = sql + " Order By P1.OrderId,P2.OrderId,A.PostID,B.BusinessID";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@PostID", SqlDbType.VarChar, 0, PostID);
            DataSource.Query(sql, pl, dt);


            return dt;
        }

        /// <summary>
        /// 获取业务信息
        /// </summary>
        /// <param name="BusinessID">业务ID</param>
        /// <returns></returns>
        public DataTable QueryGradeLevelTree(string BusinessID)
        {
            // Leaf level of the tree: one row per System_BusinessGradeLevel record of the
            // business, with HasChild fixed at 0.
            string sql = @"SELECT A.* ,P1.ParamValueName AS BusinessName,
                            P2.ParamValueName AS GradeLevelName,
                            0 AS HasChild
                            FROM dbo.System_BusinessGradeLevel A WITH(NOLOCK) 
                            LEFT JOIN dbo.System_ParamValue P1  WITH(NOLOCK) ON A.BusinessID = P1.ParamValue AND P1.ParamTypeID='10400501'
                            LEFT JOIN dbo.System_ParamValue P2  WITH(NOLOCK) ON A.GradeLevelID = P2.ParamValue AND P2.ParamTypeID='1040051170'
                            WHERE A.BusinessID=@BusinessID ";


            sql = sql + " Order By P1.OrderId,P2.OrderId,A.GradeLevelID,A.BusinessID";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@BusinessID", SqlDbType.VarChar, 0, BusinessID);
            DataSource.Query(sql, pl, dt);


            return dt;
        }

        public DataTable QueryBypost(string PostID)
        {
            // Returns at most one System_PostBusiness row for the post, or an empty table when the
            // post has none.
            string sql = @"SELECT top 1 A.*
                            FROM System_PostBusiness A WITH(NOLOCK) 
                            Where A.PostID=@PostID ";

            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@PostID", SqlDbType.VarChar, 0, PostID);
            DataSource.Query(sql, pl, dt);


            return dt;

        }

        public DataTable QueryByPostName(string Condition)
        {
            string sql = @"SELECT  A.ParamValue,A.ParamValueName FROM System_ParamValue A
                            Where A.ParamTypeID=30 And A.Status=1 ";
            // Condition is only compared with the empty string, but a null Condition also adds
            // nothing, because concatenating null onto a string leaves it unchanged; no ORDER BY
            // is added, so row order is left to the database.
            if (Condition != "")
            {
                sql = sql + Condition; 
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        public DataTable QueryBusiness(string Condition)
        {
            // BusinessID and BusinessName are aliased to ParamValue and ParamValueName, giving the
            // same column names as QueryByPostName; only detail rows with State 0 are read.
            string sql = @"	Select A.BusinessID as ParamValue,A.BusinessName as ParamValueName From System_PostBusinessDetail A with(nolock) Where A.State=0 ";

            if (Condition != null)
            {
                sql = sql + Condition;
            }

            sql = sql + " Order By A.OrderId";

            DataTable dt = new DataTable();

            DataSource.Query(sql, null, dt);
            return dt;
        }
        public DataTable QueryPostName(string Condition)
        {
            // First reads posts with State 0, narrowed by Condition when it is neither null nor
            // empty.
            string sql = "Select A.PostID,A.PostName From System_PostBusiness A with(nolock) Where A.State=0 \n";
            if (!string.IsNullOrEmpty(Condition))
            {
                sql = sql + Condition;
            }
            sql = sql + " Order By A.OrderID";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            // Fallback when the first query finds nothing: lists posts whose GroupsTypeID is NULL
            // or empty (isnull folds both into ''), named from ParamTypeID '30' entries; Condition
            // is not applied here, and both queries return PostID and PostName.
            if (dt.Rows.Count == 0)
            {
                sql = "Select A.PostID,sp.ParamValueName as PostName From System_PostBusiness A with(nolock)  left join System_ParamValue sp with(nolock) on sp.ParamTypeID='30' and sp.ParamValue=A.PostID  where isnull(A.GroupsTypeID,'')='' Order By sp.OrderID \n";
                DataSource.Query(sql, null, dt);
            }
            return dt;
        }
        public DataTable QueryGradeLevel(string Condition)
        {
            // The join query is used only when a Condition is supplied: it lists distinct grade
            // levels reached through active (State 0) detail rows, and 'P1.ParamValue is not null'
            // drops businesses without a grade level; P1.OrderID is selected because the DISTINCT
            // result is ordered by it.
            string sql = @"select distinct P1.ParamValue,P1.ParamValueName,P1.OrderID from System_PostBusinessDetail A With(nolock) 
                           LEFT JOIN System_BusinessGradeLevel B With(nolock) on A.BusinessID=B.BusinessID 
                           LEFT JOIN dbo.System_ParamValue P1 ON B.GradeLevelID = P1.ParamValue AND P1.ParamTypeID='1040051170'                        
                           where P1.ParamValue is not null and A.State=0 ";
            // With no Condition the join query is discarded and every active grade-level parameter
            // is listed instead; the trailing newline separates it from the ORDER BY appended
            // below.
            if (string.IsNullOrEmpty(Condition))
            {
                sql = "Select P1.ParamValue,P1.ParamValueName From System_ParamValue P1  where P1.ParamTypeID='1040051170' and P1.Status=1 \n";
            }
            else
            {
                sql += Condition;
            }
            sql = sql + " Order By P1.OrderID";
            DataTable dt = new DataTable();

            DataSource.Query(sql, null, dt);
            return dt;
        }
    }
}

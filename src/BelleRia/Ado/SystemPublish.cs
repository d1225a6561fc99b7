/*
 * Manages notice records in System_Publish on top of BusinessBase. Inserts, updates and deletes
 * are built up in the inherited Parameters collection and run by submit. Reads either pass SQL
 * text to submit or fill a DataTable or the inherited dataSet through DataSource.Query. Type names
 * come from a join to System_ParamValue with ParamTypeID '23', and a new PublishId is the current
 * maximum plus one.
 */
using System;
using System.Data.SqlClient;
using BelleRia.Base;
using System.Data;

namespace BelleRia.Ado
{
    /// <summary>
    /// 系统发布表(System_Publish)Ado类
    /// </summary>
    public class SystemPublish : BusinessBase
    {
        /// <summary>
        /// 系统发布表(System_Publish)构造函数
        /// </summary>
        public SystemPublish()
            : base("System_Publish")
        {
        }

        /// <summary>获取最大的ID</summary>
        public Int64 getMaxBusinessId()
        {
            // ISNULL turns the MAX over an empty table into 0, so the first notice added gets
            // PublishId 1; the base implementation is used only if the query returns no row.
            string sql = " SELECT ISNULL(MAX(PublishId),0) AS MaxID FROM " + this.TableName;
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            if (dt != null && dt.Rows.Count > 0)
                return Convert.ToInt64(dt.Rows[0].ItemArray[0]);
            else
                return base.getMaxBusinessId();
        }

        /// <summary>
        /// ⑥根据公告类型和公告标题查找公告
        /// </summary>
        /// <param name="type">公告类型（0系统公告、1业主公告、2通知公告、3重要通知）</param>
        /// <param name="title">公告标题</param>
        /// <returns>Int32</returns>
        public Int32 find(string type, string title)
        {
            // Each non-null argument adds one filter; single quotes are doubled, so it's becomes
            // 'it''s' in the literal, and the title is wrapped in % for a substring match; with
            // both arguments null every row matches.
            string sql = "SELECT * FROM " + this.TableName + " WHERE 1=1";
            if (type != null)
            {
                sql += " AND type = '" + type.Replace("'", "''") + "' ";
            }
            if (title != null)
            {
                sql += " AND title LIKE '%" + title.Replace("'", "''") + "%' ";
            }
            return this.submit(sql, OperatorType.Select);
        }
        /// <summary>
        /// 按时间筛选
        /// </summary>
        /// <returns></returns>
        public DataTable findByDay()
        {
            // Takes the eight latest notices by StartData that are still valid: StartData plus
            // ValidData days, compared as yyyy-mm-dd text (style 120) so the time of day is
            // ignored, must not fall before today, so a notice with ValidData 7 stays listed
            // through the seventh day after its start. Start keeps characters 3 to 10 of the
            // yyyy-mm-dd text, giving yy-mm-dd.
            string sql = " SELECT TOP 8 A.*,substring(Convert(VARCHAR(10),A.StartData,120),3,8) as Start,B.ParamValueName AS TypeName From System_Publish A \n" +
                         "Left Join System_ParamValue B ON A.Type = B.ParamValue AND B.ParamTypeID='23' \n" +
                         " Where Convert(VARCHAR(10),DATEADD(day,A.ValidData,A.StartData),120)>=Convert(VARCHAR(10),getDate(),120) \n" +
                         " Order By StartData  Desc \n";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        ///  ⑥根据公告类型和公告标题查找公告
        /// </summary>
        /// <param name="pType"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public DataTable juge(string pType, string path)
        {
              // Filters by pType and path with bound parameters, adding each clause only when its
              // argument is non-null; with both null the whole table is returned.
              string sql = "SELECT * FROM " + this.TableName + " WHERE 1=1";
                ParameterList pl = new ParameterList();

                if (pType != null)
                {
                    sql += " AND pType = @pType ";
                    pl.addParameter("@pType", SqlDbType.NVarChar, 0, pType);
                }

                if (path != null)
                {
                    sql += " AND path = @path ";
                    pl.addParameter("@path", SqlDbType.NVarChar, 0, path);
                }

                DataTable dt2 = new DataTable();
                DataSource.Query(sql, pl, dt2);
                return dt2;
        }
        /// <summary>
        /// ①添加一条发布公告（Type:0系统公告、1业主公告、2通知公告、3重要通知）
        /// </summary>
        /// <param name="type"></param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="startData"></param>
        /// <param name="validData"></param>
        /// <param name="outFileId"></param>
        /// <returns>Int64</returns>
        public Int64 add(string type, string title, string content,
                               string startData, string validData, out Int64 outFileId)
        {
            // The new ID is read before the insert as the current maximum plus one, so a maximum
            // of 41 gives 42; a file ID is also taken from SystemFile and stored in @fileId.
            Int64 publishId = this.getMaxBusinessId() + 1;
            Int64 fileId = new SystemFile().getFileId();
            // Stays -1 unless the insert succeeds.
            outFileId = -1;

            // Values accumulate in the inherited Parameters collection and are only used when
            // submit runs below, so every value must be added before that call.
            Parameters.addParameter("@publishId", PublicFuction.CNullToStr(publishId));
            Parameters.addParameter("@type", type);
            Parameters.addParameter("@title", title);
            Parameters.addParameter("@content", content);
            Parameters.addParameter("@publishDateTime", PublicFuction.CDateToStr(System.DateTime.Now));
            Parameters.addParameter("@startData", startData);
            Parameters.addParameter("@validData", validData);
            Parameters.addParameter("@fileId", PublicFuction.CNullToStr(fileId));

            Int64 i = 0;
            i = this.submit(OperatorType.Insert);
            // A non-negative submit result is replaced by the new PublishId; a negative one is
            // returned as is, leaving outFileId at -1.
            if (i >= 0)
            {
                outFileId = fileId;
                i = publishId;
            }
            return i;
        }
        /// <summary>
        /// ①添加一条发布公告（Type:0系统公告、1业主公告、2通知公告、3重要通知）
        /// </summary>
        /// <param name="type"></param>
        /// <param name="title"></param>
        /// <param name="startData"></param>
        /// <param name="validData"></param>
        /// <param name="pType"></param>
        /// <param name="path"></param>
        /// <returns>Int64</returns>
        public Int64 add(string type, string title,
                               string startData, string validData, string pType, string path)
        {
            // Same ID scheme as the other overload, but no content or file ID is stored.
            Int64 publishId = this.getMaxBusinessId() + 1;

            Parameters.addParameter("@publishId", PublicFuction.CNullToStr(publishId));
            Parameters.addParameter("@type", type);
            Parameters.addParameter("@title", title);
            Parameters.addParameter("@publishDateTime", PublicFuction.CDateToStr(System.DateTime.Now));
            Parameters.addParameter("@startData", startData);
            Parameters.addParameter("@validData", validData);
            // pType and path are added only when non-null, so a null leaves that column out of the
            // parameter set for the insert.
            if (pType != null)
            {
                Parameters.addParameter("@pType", pType);
            }
            if (path != null)
            {
                Parameters.addParameter("@path", path);
            }

            Int64 i = 0;
            i = this.submit(OperatorType.Insert);
            // As in the other overload, success returns the new PublishId and a negative submit
            // result passes through unchanged.
            if (i >= 0)
            {

                i = publishId;
            }
            return i;
        }
        /// <summary>
        /// ②根据id删除发布公告
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Int32</returns>
        public Int32 delete(string id)
        {
            // The id is quoted, with embedded quotes doubled, and added as an AND condition; id
            // must not be null, because Replace is called on it.
            Parameters.addConditions("AND", "id='" + id.Replace("'", "''") + "'");
            return this.submit(BusinessBase.OperatorType.DELETE);
        }
        /// <summary>
        /// ③根据id修改发布公告
        /// </summary>
        /// <param name="type"></param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="startData"></param>
        /// <param name="validData"></param>
        /// <param name="id"></param>
        /// <returns>Int32</returns>
        public Int32 update(string type, string title,
                               string content, string startData, string validData, string id)
        {
            // Only non-null fields are added, so passing null keeps a column's stored value, while
            // PublishDateTime is always reset to the current time.
            if (type != null)
                Parameters.addParameter("@type", type);
            if (title != null)
                Parameters.addParameter("@title", title);
            if (content != null)
                Parameters.addParameter("@content", content);
            Parameters.addParameter("@publishDateTime", PublicFuction.CDateToStr(System.DateTime.Now));
            if (startData != null)
                Parameters.addParameter("@startData", startData);
            if (validData != null)
                Parameters.addParameter("@validData", validData);
            // The row is chosen by id with quotes doubled as in delete, and RELATION_UPDATE is
            // passed as the logger type for this update.
            Parameters.addConditions("AND", "id='" + id.Replace("'", "''") + "'");

            return this.submit(BusinessBase.OperatorType.UPDATE, BusinessBase.LoggerType.RELATION_UPDATE);
        }
        /// <summary>
        /// ④查找所有发布公告
        /// </summary>
        /// <returns>Int32</returns>
        public override Int32 findAll()
        {
            // The INNER JOIN drops notices whose Type has no ParamTypeID '23' entry; both dates
            // are also returned as yyyy-mm-dd text in FPublishDateTime and FStartData.
            string sql = " SELECT A.*,CONVERT(VARCHAR(10),A.PublishDateTime,120) AS FPublishDateTime,CONVERT(VARCHAR(10),A.StartData,120) AS FStartData, B.ParamValueName AS TypeName FROM " + this.TableName + " A  " +
                         " INNER JOIN System_ParamValue B ON A.Type = B.ParamValue AND B.ParamTypeID='23' " +
                         " Order By StartData  Desc ";
            return this.submit(sql, OperatorType.Select);
        }

        /// <summary>
        /// 根据条件查找发布公告
        /// </summary>
        /// <param name="condition"></param>
        /// <returns>ReturnCode</returns>
        public override ReturnCode find(string condition)
        {
            string sql = " SELECT A.*,CONVERT(VARCHAR(10),A.PublishDateTime,120) AS FPublishDateTime,CONVERT(VARCHAR(10),A.StartData,120) AS FStartData, B.ParamValueName AS TypeName FROM " + this.TableName + " A  " +
                         " INNER JOIN System_ParamValue B ON A.Type = B.ParamValue AND B.ParamTypeID='23'";
            // condition is raw SQL placed after WHERE, without a leading AND; when it is null or
            // empty, neither the WHERE nor the ORDER BY is added, so all notices come back
            // unsorted.
            if (condition != null && !condition.Equals(""))
            {
                sql = sql + " WHERE " + condition
                                  + " Order By A.StartData Desc ";
            }
            // Rows go into the inherited dataSet rather than a returned table, and the query's
            // ReturnCode is the result.
            return DataSource.Query(sql, null, base.dataSet);
        }

        /// <summary>
        /// 根据id查找发布公告
        /// </summary>
        /// <param name="ID"></param>
        /// <returns>ReturnCode</returns>
        public override ReturnCode findById(string ID)
        {
            string sql = " SELECT A.*,CONVERT(VARCHAR(10),A.PublishDateTime,120) AS FPublishDateTime,CONVERT(VARCHAR(10),A.StartData,120) AS FStartData, B.ParamValueName AS TypeName FROM " + this.TableName + " A  " +
                         " INNER JOIN System_ParamValue B ON A.Type = B.ParamValue AND B.ParamTypeID='23'";
            ParameterList pl = new ParameterList();
            // ID is bound as a parameter; a null or empty ID skips the filter and returns every
            // joined notice.
            if (ID != null && !ID.Equals(""))
            {
                sql = sql + " WHERE A.Id=@ID";
                pl.addParameter("@ID", SqlDbType.VarChar, 0, ID);
            }
            return DataSource.Query(sql, pl, base.dataSet);
        }
    }
}

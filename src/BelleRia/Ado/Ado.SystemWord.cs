/*
 * Stores binary content in System_Word under numeric content IDs and reads it back by ID. New IDs
 * are the highest existing contentId plus one. The add and update methods stage values on the
 * inherited Parameters collection before submit writes them.
 */
using BelleRia.Base;
using System;
using System.Data;

namespace BelleRia.Ado
{
    /// <summary>
    /// 系统文档内容模块
    /// </summary>
    public class SystemWord : BusinessBase
    {
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public SystemWord()
            : base("System_Word")
        {

        }

        #endregion
        /// <summary>
        /// 获取最大内容编码
        /// </summary>
        /// <returns>最大编码</returns>
        public long getMaxBusinessId()
        {
            // ISNULL turns the MAX of an empty table into 0, so the first add produces ID 1.
            string sql = " SELECT ISNULL(MAX(contentId),0) AS MaxID FROM " + TableName;
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                // The base implementation is used only when the query returns no rows.
                return Convert.ToInt64(dt.Rows[0].ItemArray[0]);
            }
            else
                return base.getMaxBusinessId();
        }

        #region 查询
        /// <summary>
        /// 根据内容编码查询
        /// </summary>
        /// <param name="contentId">内容编码</param>
        /// <returns>0：成功-1：连接失败；-99：其他错误</returns>
        public int findByContentId(string contentId)
        {
            // The ID is converted to a number before being embedded, so only a numeric value
            // reaches the SQL text.
            string sql = " SELECT * From System_Word Where contentID = " + PublicFuction.CNullToInt64(contentId);
            return submit(sql, OperatorType.Query);
        }

        #endregion

        #region 增删改操作

        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public long add(byte[] content)
        {
            // Example: with a highest contentId of 41, the new row gets 42.
            long _contentId = getMaxBusinessId()+1;
            Parameters.addParameter("@contentId", SqlDbType.BigInt, 8, _contentId);
            Parameters.addParameter("@content", SqlDbType.Image, 0, content);

            long flag = 0;
            flag = submit(OperatorType.Add, LoggerType.More);
            // A positive submit result is replaced by the new content ID; zero or negative results
            // are returned as they are.
            if (flag > 0)
            {
                flag = _contentId;
            }
            return flag;
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="contentId">内容编码</param>
        /// <returns>0：成功-1：连接失败；-99：其他错误</returns>
        public int update(byte[] content,String contentId)
        {
            Parameters.addParameter("@content", SqlDbType.Image, 0, content);
            // The condition limits the update to the one contentID, and the content parameter
            // replaces its stored blob.
            Parameters.addConditions("AND", "contentID=" + PublicFuction.CNullToInt64(contentId));
            return submit(OperatorType.Update, LoggerType.More);
        }
        #endregion
    }
}

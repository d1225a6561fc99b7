using System;
using System.Linq;
using System.Data;
using System.Collections;
using BelleRia.Base;
using System.Web;

namespace BelleRia.Ado
{
    /// <summary>
    /// 新消息数据表全局缓存，客户端定时从服务器检查消息时刷新
    /// KEY:登录人UserID值
    /// </summary>
    public class SystemMessage : BusinessBase
    {
        #region 属性
        /// <summary>
        /// 消息缓存全局表
        /// </summary>
        public static Hashtable Message = new Hashtable(); //全局缓存,里面存放消息表数据

        public static int GetMessageUserCount
        {
            get
            {
                // Without a session UserID the key "0" is used. Each cached row is one sender, so
                // this is the number of distinct senders with unread messages, not a message
                // count.
                string _sessionId = (HttpContext.Current.Session["UserID"]!=null? HttpContext.Current.Session["UserID"].ToString():"0");
                DataTable dtTmp = new DataTable();
                if (Message[_sessionId] != null)
                    dtTmp = (DataTable)Message[_sessionId];
                return dtTmp != null ? dtTmp.Rows.Count : 0;
            }
        }
 
        #endregion

        public SystemMessage()
            : base("System_Message")
        { }

        /// <summary>
        /// 设置消息缓存
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public void SetMessage(string UserID)
        {
            // Replaces the cached table if the user already has one; otherwise adds a new entry.
            if (Message[UserID] != null)
                Message[UserID] = this.getMessageGroundSendUser(UserID);
            else
                Message.Add(UserID, this.getMessageGroundSendUser(UserID));
        }

        /// <summary>
        /// 根据发送消息人，判断当前页面是否有发送人的未读消息
        /// </summary>
        /// <param name="SendUserID">发送消息的用户ID</param>
        /// <returns></returns>
        public bool IsUserSend(string SendUserID)
        {
            string _sessionId = (HttpContext.Current.Session["UserID"] != null ? HttpContext.Current.Session["UserID"].ToString() : "0");
            DataTable dtTmp = new DataTable();
            if (Message[_sessionId] != null)
            {
                dtTmp = (DataTable)Message[_sessionId];
                // SendUserID is inserted unquoted into a DataTable.Select filter, so it must be a
                // numeric value or the expression will not parse.
                if (dtTmp.Select("SendUserID=" + SendUserID).Length > 0) return true; else return false;
            }
            else
                return false;
        }

        /// <summary>
        /// 根据接收者Id获取新消息数量
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int getNewMessageCount(string userId)
        {
            string sql = " SELECT COUNT(*) AS NewMessageCount FROM " + this.TableName + @"  WITH(NOLOCK) 
 WHERE ToUserId = @UserID  AND IsRead = '0' AND((ISNULL(WakeTime,0)<getDate())) ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 20, userId);

            DataTable dtMes = new DataTable();
            DataSource.Query(sql, pl, dtMes);
            if (dtMes != null && dtMes.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt(dtMes.Rows[0].ItemArray[0]);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 根据接收者Id获取消息记录
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable getMessageByUser(string userId)
        {
            // Style 120 formats the date as "yyyy-mm-dd hh:mi:ss" inside brackets. That text sorts
            // in the same order as the datetime it came from.
            string sql = " SELECT A.*,B.UserName,'['+CONVERT(VARCHAR(20),A.[Datetime],120)+']' AS [DateTime] FROM " + this.TableName + @" A  WITH(NOLOCK) 
 LEFT JOIN System_Users  B WITH(NOLOCK)  ON A.SendUserId = B.UserID 
 WHERE ToUserId = @UserID AND isRead='0' AND((ISNULL(WakeTime,0)<getDate())) " + "\n ORDER BY [DateTime]";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 20, userId);
            DataTable dtMes = new DataTable();
            DataSource.Query(sql, pl, dtMes);
            return dtMes;
        }

        /// <summary>
        /// 根据消息Id获取消息记录详细信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataTable getMessageById(string id)
        {
            string sql = " SELECT A.*,B.UserName,B.Account FROM " + this.TableName + @" A  WITH(NOLOCK) 
 LEFT JOIN System_Users  B  WITH(NOLOCK) ON A.SendUserId = B.UserID 
 WHERE MessageId = @MessageId
";
            ParameterList pl = new ParameterList();
            pl.addParameter("@MessageId", SqlDbType.VarChar, 20, id);
            DataTable dtMes = new DataTable();
            DataSource.Query(sql, pl, dtMes);
            return dtMes;
        }

        /// <summary>
        /// 修改消息记录为已读
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int setMessageRead(string id)
        {
            string sql = " UPDATE " + this.TableName + @" SET isRead = '1' 
 WHERE MessageId = @MessageId
";
            ParameterList pl = new ParameterList();
            pl.addParameter("@MessageId", SqlDbType.VarChar, 20, id);
            ReturnCode rc = DataSource.Execute(sql, pl);
            return rc.Code;
        }

        /// <summary>
        /// 取最大ID
        /// </summary>
        /// <returns></returns>
        public override long getMaxBusinessId()
        {
            string sql = " SELECT ISNULL(MAX(messageId),0) AS MaxID FROM " + this.TableName;
            DataTable tb = new DataTable();
            DataSource.Query(sql, null, tb);
            if (tb != null && tb.Rows.Count > 0)
            {
                return Convert.ToInt64(tb.Rows[0].ItemArray[0]);
            }
            else
            {
                return base.getMaxBusinessId();
            }
        }

        /// <summary>
        /// 阅读消息，将指定用户发给自己的消息置为已读
        /// </summary>
        /// <param name="SendUserID">指定的用户ID</param>
        /// <returns></returns>
        public DataTable ReadMessage(string SendUserID)
        {
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 20, SystemUsers.UserID);
            pl.addParameter("@SendUserID", SqlDbType.VarChar, 20, SendUserID);
            DataTable dt = new DataTable();
            DataSource.RunProc("System_ReadMessage", pl, dt);
            return dt;
        }

        /// <summary>
        /// 基于目标用户ID分组的消息
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public DataTable getMessageGroundSendUser(string userID)
        {
            // Gives one row per sender with that sender's unread count. Unlike getNewMessageCount,
            // WakeTime is not checked, so messages due later are included.
            string sql = " SELECT SendUserID,Count(*) as MessageCount  FROM " + this.TableName + @" WITH(NOLOCK) 
 WHERE ToUserId = @UserID AND isRead='0'  Group BY SendUserID  ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 20, userID);
            DataTable dtMes = new DataTable();
            DataSource.Query(sql, pl, dtMes);
            return dtMes;
        }

        /// <summary>
        /// 查询用户消息记录
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="catalog">记录类别</param>
        /// <remarks>0：收件箱，1：发件箱</remarks>
        /// <returns></returns>
        public DataTable getMessage(string userId, string catalog)
        {
            DataTable dtMes = new DataTable();
            int iCatalog = 0;
            iCatalog = PublicFuction.CNullToInt(catalog);

            string sql = @" SELECT A.*,B.UserName AS SendUserName,C.UserName AS ToUserName, CASE WHEN isRead = '0' THEN '未阅读' ELSE '已阅读' END AS IsReadText  FROM System_Message A  WITH(NOLOCK) 
 LEFT JOIN System_Users B  WITH(NOLOCK) ON A.SendUserId = B.UserId 
 LEFT JOIN System_Users C  WITH(NOLOCK) ON A.ToUserId = C.UserId 
";
            // Any catalog other than 1, including non-numeric or empty input, falls through to the
            // inbox.
            switch (iCatalog)
            {
                case 0: //收件箱
                default:
                    sql = sql + " WHERE ToUserId = @UserID";
                    break;
                case 1: //发件箱
                    sql = sql + " WHERE SendUserId = @UserID";
                    break;
            }
            // Unread ('0') sorts before read, then oldest first.
            sql = sql + " ORDER BY IsRead,[DateTime] ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 20, userId);
            DataSource.Query(sql, pl, dtMes);
            return dtMes;
        }

        /// <summary>
        /// 查询两者的历史对话
        /// </summary>
        /// <param name="ToUserID"></param>
        /// <param name="SendUserID"></param>
        /// <returns></returns>
        public DataTable getHistoryMessage(string ToUserID, string SendUserID)
        {
            DataTable dtMes = new DataTable();
            // B is joined on the sender, so UserName is the sender's name. It falls back to the
            // receiver's name only when the sender has no System_Users row.
            string sql = @" SELECT A.*,( CASE A.SendUserID  WHEN  B.UserID then B.UserName  ELSE C.UserName END ) AS UserName  FROM System_Message A  WITH(NOLOCK) 
 LEFT JOIN System_Users B  WITH(NOLOCK) ON A.SendUserId = B.UserId 
 LEFT JOIN System_Users C  WITH(NOLOCK) ON A.ToUserId = C.UserId 
";
            // Messages in both directions between the two users, newest ID first.
            sql += " WHERE (ToUserId = @ToUserID And SendUserId = @SendUserID) OR (ToUserID=@SendUserID And SendUserID=@ToUserID) ";
            sql += " ORDER BY A.ID Desc  ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@ToUserID", SqlDbType.VarChar, 20, ToUserID);
            pl.addParameter("@SendUserID", SqlDbType.VarChar, 20, SendUserID);
            DataSource.Query(sql, pl, dtMes);
            return dtMes;
        }

        /// <summary>
        /// 发送信息，存储过程
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode SendMessage(Hashtable ht)
        {
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            // The sender is always set to the current user and added after the hashtable values.
            pl.addParameter("@SendUserID", SqlDbType.VarChar, 20, SystemUsers.UserID);
            return DataSource.RunProc("System_SendMessage", pl);
        }

        /// <summary>
        /// 新增发送信息
        /// </summary>
        /// <param name="sendUserID">发送人Id</param>
        /// <param name="content">消息内容</param>
        /// <param name="toUserId">消息接收者Id</param>
        /// <param name="waketime">消息接收时间</param>
        /// <returns>0：成功，-1：失败</returns>
        public int add(string sendUserID, string content, string toUserId, string waketime, out long messageId1)
        {
            // The new MessageID is MAX+1 inside the same batch, or 1 for an empty table. For
            // example, if the maximum is 57, the new row gets 58. The final SELECT returns the ID
            // so it can be passed back through messageId1.
            string sql = @" Declare @MessageID bigint 
Select @MessageID= MAX(MessageID)+1 FROM System_Message 
Insert Into System_Message(MessageID,SendUserID,[Content],ToUserID,[DateTime],WakeTime,IsRead) 
Select  IsNull(@MessageID,1),@SendUserID,'" + PublicFuction.CStrToSqlStr(content) + @"',@ToUserID,getdate(),@WakeTime,0 
Select IsNull(@MessageID,1) As MessageID 
";
            ParameterList pl = new ParameterList();
            pl.addParameter("@SendUserID", SqlDbType.VarChar, 20, sendUserID);
            pl.addParameter("@ToUserID", SqlDbType.VarChar, 20, toUserId);
            // A null waketime is sent as an empty string; SQL Server converts '' to the 1900 base
            // date, so the message is due immediately.
            pl.addParameter("@WakeTime", SqlDbType.VarChar, 0, waketime ?? string.Empty);
            DataTable dtMessageID = new DataTable();
            ReturnCode rc = DataSource.Query(sql, pl, dtMessageID);
            // messageId1 is 0 when the batch returned no row.
            messageId1 = dtMessageID.Rows.Count > 0 ? PublicFuction.CNullToInt64(dtMessageID.Rows[0][0]) : 0;
            return rc.Code;
        }

        /// <summary>
        /// 删除信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int delete(string id)
        {
            // Whatever conditions and parameters this instance already holds are reset, so that
            // only the ID filter below applies to the DELETE.
            this.Parameters.clareConditions();
            this.Parameters.clareParameters();
            this.Parameters.addConditions("AND", "ID=" + PublicFuction.CNullToInt64(id));
            return this.submit(OperatorType.DELETE);
        }

    }
}

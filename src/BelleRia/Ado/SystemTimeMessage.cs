/*
 * Writes one reminder row to System_TimeMessage with a parameterized INSERT run by
 * DataSource.Execute, and passes back that call's ReturnCode unchecked.
 */
using System;
using System.Data;
using BelleRia.Base;

namespace BelleRia.Ado
{
    /// <summary>
    /// 系统内部提醒（System_TimeMessage）
    /// </summary>
    public class SystemTimeMessage
    {
        /// <summary>
        /// 添加一条提醒
        /// </summary>
        /// <param name="toUser">接收人</param>
        /// <param name="fromUser">发送人</param>
        /// <param name="title">标题</param>
        /// <param name="link">链接</param>
        /// <param name="typeId">类别（WF：工作流程）</param>
        /// <param name="workId">关联的业务ID</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="wakeTime">提醒时间</param>
        /// <param name="remark">备注</param>
        public ReturnCode add(string toUser, string fromUser, string title, string link, string typeId, string workId, string beginTime, string wakeTime, string remark)
        {
            // The wake, read and finish flags always start at 0, and CreateTime comes from the
            // database server's clock through GETDATE(), not from the web server.
            string sql = "INSERT INTO System_TimeMessage (UserID,FromUserID,Title,Link,TypeID,WorkID,BeginTime,WakeTime,Remark,IsWake,IsRead,IsFinish,CreateTime) " +
                "VALUES (@UserID,@FromUserID,@Title,@Link,@TypeID,@WorkID,@BeginTime,@WakeTime,@Remark,0,0,0,GETDATE())";
            ParameterList list = new ParameterList();
            // IDs and times arrive as strings but are declared as BigInt and DateTime, and these
            // fixed-width types get size 0. The text parameters carry their lengths of 200, 500
            // and 20.
            list.addParameter("@UserID", SqlDbType.BigInt, 0, toUser);
            list.addParameter("@FromUserID", SqlDbType.BigInt, 0, fromUser);
            list.addParameter("@Title", SqlDbType.NVarChar, 200, title);
            list.addParameter("@Link", SqlDbType.NVarChar, 500, link);
            list.addParameter("@TypeID", SqlDbType.VarChar, 20, typeId);
            list.addParameter("@WorkID", SqlDbType.BigInt, 0, workId);
            list.addParameter("@BeginTime", SqlDbType.DateTime, 0, beginTime);
            list.addParameter("@WakeTime", SqlDbType.DateTime, 0, wakeTime);
            list.addParameter("@Remark", SqlDbType.NVarChar, 500, remark);
            return DataSource.Execute(sql, list);
        }
    }
}

/*
 * Runs the Sales_App_CustomerTrack_TimeingPushMessage stored procedure with no parameters and
 * returns its ReturnCode unchanged to the caller.
 */
using BelleRia.Base;
namespace BelleRia.Ado
{
    /// <summary>
    /// 移动端消息推送
    /// </summary>
    public class SystemMobileMessagePush
    {
        /// <summary>
        /// 读取基于存储过程检验消息
        /// </summary>
        public static ReturnCode TimeingPush()
        {
            ReturnCode rc = DataSource.RunProc("Sales_App_CustomerTrack_TimeingPushMessage", null);
            return rc;
        }
    }
}

/*
 * Numbers the partition database types stored in System_DBModule.DBType: 1 and 2.
 */
namespace BelleRia.Base
{
    /// <summary>
    /// 分区数据库类型（System_DBModule.DBType）
    /// </summary>
    public enum DBTypeEnum
    {
        资源资产管理系统 = 1,
        固定资产信息系统 = 2
    }
}



namespace BelleRia.Base
{
    /// <summary>
    /// 说明：
    /// 1、用于记录单个租户的DB配置。
    /// </summary>
    public class DBModule
    {
        /// <summary>
        /// A plain int; cast it to DBTypeEnum to compare it with the named values.
        /// </summary>
        public int DBType;
        public int DBAccessID;
        /// <summary>
        /// 数据库链接字符串
        /// </summary>
        public string DBConn;
    }
}

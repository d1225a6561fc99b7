/*
 * Names cache keys and builds them by joining a base name and its arguments with underscores.
 */
namespace BelleRia.Tools.NSCache.CacheKey
{
    /// <summary>
    /// 缓存键名
    /// </summary>
    public class SystemCacheKey
    {
        /// <summary>部门人员树</summary>
        public const string DepartmentUser = "DepartmentUser";
    }

    /// <summary>
    /// 缓存键规则：键名_参数1_参数2…，按前缀可批量清除
    /// </summary>
    public class KeyRule
    {
        public static string GenKey(string cacheKey, string[] args)
        {
            // "DepartmentUser" with {"5","1"} gives "DepartmentUser_5_1"; no arguments give
            // "DepartmentUser_".
            return cacheKey + "_" + string.Join("_", args);
        }
    }
}

namespace BelleRia.Tools.NSCache.CacheKey
{
    /// <summary>
    /// 缓存键名
    /// </summary>
    public class SystemCacheKey
    {
    }
}

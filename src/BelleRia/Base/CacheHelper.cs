/*
 * Thin static wrappers over the application-wide HttpRuntime.Cache that read, store and remove
 * entries by key. Entries stored through the three-argument overload expire at a fixed time; those
 * stored with two arguments stay until removed or evicted.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Collections.Generic;
using System.Collections;

namespace BelleRia.Base
{
    public class CacheHelper
    {

        /// <summary>
        /// 读取引用缓存
        /// </summary>
        /// <param name="cacheKey">缓存键</param>
        /// <returns></returns>
        public static object GetCache(string cacheKey)
        {
            // Returns null when the key is absent or the entry has expired.
            object objCache = HttpRuntime.Cache.Get(cacheKey);
            return objCache;
        }

        /// <summary>
        /// 设置引用缓存
        /// </summary>
        /// <param name="cacheKey">缓存键</param>
        /// <param name="content">缓存对象</param>
        public static void SetCache(string cacheKey, object content)
        {
            // A call with two arguments binds here rather than to the overload with a default
            // timeOut, so the entry never expires on its own; an existing entry under the key is
            // replaced.
            Cache cache = HttpRuntime.Cache;
            cache.Insert(cacheKey, content);
        }

        /// <summary>
        /// 设置引用缓存
        /// </summary>
        /// <param name="cacheKey">缓存键</param>
        /// <param name="content">缓存对象</param>
        /// <param name="timeOut">过期秒数</param>
        public static void SetCache(string cacheKey, object content, int timeOut=36000)
        {
            try
            {
                // A null content is ignored rather than inserted.
                if (content == null)
                {
                    return ;
                }
                Cache cache = HttpRuntime.Cache;
                // The absolute expiry falls timeOut seconds from now, 36000 seconds (ten hours) by
                // default, and TimeSpan.Zero means reads do not extend it.
                cache.Insert(cacheKey, content, null,
                DateTime.Now.AddSeconds(timeOut),
                TimeSpan.Zero,
                CacheItemPriority.High,
                null
                );
            }
            catch (Exception)
            {
                throw ;
            }
        }

        /// <summary>
        /// 移除指定数据缓存
        /// </summary>
        public static void RemoveAllCache(string cacheKey)
        {
            // Despite the method name, only the entry under cacheKey is removed; a missing key has
            // no effect.
            Cache cache = HttpRuntime.Cache;
            cache.Remove(cacheKey);
        }

        /// <summary>
        /// 移除全部缓存
        /// </summary>
        public static void RemoveAllCache()
        {
            // Removes every entry in the application cache, including those stored by other parts
            // of the application.
            Cache cache = HttpRuntime.Cache;
            IDictionaryEnumerator CacheEnum = cache.GetEnumerator();
            while (CacheEnum.MoveNext())
            {
                cache.Remove(CacheEnum.Key.ToString());
            }
        }
    }
}

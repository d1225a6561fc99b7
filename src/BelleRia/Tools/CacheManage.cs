/*
 * Stores and reads entity lists in the application cache through CacheHelper, and removes entries
 * by key prefix.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web;
using BelleRia.Base;

namespace BelleRia.Tools
{
    /// <summary>
    /// 实体列表缓存（HttpRuntime.Cache）
    /// </summary>
    public class CacheManage
    {
        public static NSList<T> GetList<T>(string key) where T : NSEntityBase, new()
        {
            // Returns null when the key is absent or holds something other than NSList<T>.
            return CacheHelper.GetCache(key) as NSList<T>;
        }

        public static void AddList<T>(string key, NSList<T> list) where T : NSEntityBase, new()
        {
            CacheHelper.SetCache(key, list);
        }

        /// <summary>
        /// 清除以给定键开头的所有缓存
        /// </summary>
        public static void DeleteLike(List<string> keys)
        {
            // Matching keys are collected first and removed after the walk ends, so the cache
            // isn't changed while it is being enumerated.
            List<string> remove = new List<string>();
            IDictionaryEnumerator e = HttpRuntime.Cache.GetEnumerator();
            while (e.MoveNext())
            {
                foreach (string key in keys)
                {
                    // "DepartmentUser" matches "DepartmentUser_5_1". An empty prefix matches every
                    // key, and a key matched by two prefixes is removed twice.
                    if (e.Key.ToString().StartsWith(key))
                        remove.Add(e.Key.ToString());
                }
            }
            foreach (string key in remove)
                CacheHelper.RemoveAllCache(key);
        }
    }
}

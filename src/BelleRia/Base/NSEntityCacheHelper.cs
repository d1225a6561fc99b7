/*
 * Builds and caches a setter table for each entity type, so filling entities does not repeat
 * reflection. For each type it maps every public, writable, non-indexed instance property name to
 * the property's type and a typed setter delegate. The cache is a static dictionary keyed by the
 * generic argument, and one lock covers both the lookup and the build, so each type is scanned
 * only once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BelleRia.Base
{
    public delegate void DelegateOfSetMethod<T, V>(T entity, V value);

    /// <summary>
    /// 实体属性信息：类型与 set 委托
    /// </summary>
    public class NSEntityPropertyInfo
    {
        public Type PropertyType { get; set; }
        public Delegate TheSetMethodDelegate { get; set; }
    }

    /// <summary>
    /// 实体类信息：可写属性列表
    /// </summary>
    public class NSEntityClassInfo
    {
        public Dictionary<string, NSEntityPropertyInfo> PropertyList = new Dictionary<string, NSEntityPropertyInfo>();
    }

    /// <summary>
    /// 实体类信息缓存
    /// </summary>
    public static class NSEntityCacheHelper
    {
        private static readonly Dictionary<Type, NSEntityClassInfo> cache = new Dictionary<Type, NSEntityClassInfo>();

        /// <summary>
        /// The key is typeof(T), not t.GetType(), and t itself is never read. A derived instance
        /// passed as its base type therefore gets only the base type's properties.
        /// </summary>
        public static NSEntityClassInfo Get<T>(T t)
        {
            lock (cache)
            {
                NSEntityClassInfo info;
                if (cache.TryGetValue(typeof(T), out info)) return info;
                info = new NSEntityClassInfo();
                foreach (PropertyInfo p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    MethodInfo set = p.GetSetMethod();
                    if (set == null || p.GetIndexParameters().Length > 0) continue;
                    // Enum properties store a null delegate, so callers must set them another way.
                    // Every other property gets an open-instance DelegateOfSetMethod<T,
                    // PropertyType> bound to its setter, which is invoked as (entity, value).
                    Type type = p.PropertyType.IsEnum ? typeof(DelegateOfSetMethod<,>).MakeGenericType(typeof(T), typeof(object)) : typeof(DelegateOfSetMethod<,>).MakeGenericType(typeof(T), p.PropertyType);
                    info.PropertyList[p.Name] = new NSEntityPropertyInfo
                    {
                        PropertyType = p.PropertyType,
                        TheSetMethodDelegate = p.PropertyType.IsEnum ? null : Delegate.CreateDelegate(type, set)
                    };
                }
                cache[typeof(T)] = info;
                return info;
            }
        }
    }
}

/*
 * Maps entity classes to SQL Server tables and reads, inserts, updates and deletes their rows.
 * Runtime hands out one shared ObjectFactory. The table name comes from the class's [Table]
 * attribute, and rows become entities through PublicFunction.GetEntityFromDataTable, called by
 * reflection. Writes bind every readable and writable property except ID as a parameter named
 * after that property. Every DataSource call passes through check, which turns a negative
 * ReturnCode into an exception.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using BelleRia;
using BelleRia.Base;

namespace ES.Framework.Data
{
    /// <summary>
    /// 实体对应的数据表
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>
    /// 实体存取的运行时入口
    /// </summary>
    public static class Runtime
    {
        /// <summary>
        /// One factory is shared by all callers. ObjectFactory has no instance fields, so every
        /// caller gets the same behaviour.
        /// </summary>
        private static readonly ObjectFactory factory = new ObjectFactory();

        public static ObjectFactory GetFactory()
        {
            return factory;
        }
    }

    /// <summary>
    /// 实体存取：实体类以 [Table] 指明数据表，ID 为自增主键，其余可读写属性为同名字段
    /// </summary>
    public class ObjectFactory
    {
        /// <summary>
        /// The method is looked up once by name. GetObjectSet closes it over each entity type with
        /// MakeGenericMethod, so it must stay public, static, generic in one type argument, and
        /// take the DataTable.
        /// </summary>
        private static readonly MethodInfo toEntities = typeof(PublicFunction).GetMethod("GetEntityFromDataTable");

        /// <summary>按条件取第一个实体，没有则返回null</summary>
        public object GetObject(Type type, string filter)
        {
            ArrayList list = GetObjectSet(type, filter);
            // Returns the match with the lowest ID, because GetObjectSet orders its rows by ID.
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>按条件取实体集合</summary>
        public ArrayList GetObjectSet(Type type, string filter)
        {
            DataTable dt = new DataTable();
            // The filter is pasted into the SQL as given, so the caller supplies the whole
            // condition, for example "FlowID=5". WITH(NOLOCK) reads without shared locks, so
            // uncommitted rows can appear.
            check(DataSource.Query("SELECT * FROM " + TableName(type) + " WITH(NOLOCK) WHERE " + filter + " ORDER BY ID", null, dt));
            // The closed generic call's result is cast to ICollection and copied into an
            // ArrayList, giving one entity per row in ID order.
            return new ArrayList((ICollection)toEntities.MakeGenericMethod(type).Invoke(null, new object[] { dt }));
        }

        /// <summary>新增，并取回自增的ID</summary>
        public void Insert(object entity)
        {
            ParameterList list = fields(entity);
            DataTable dt = new DataTable();
            // The insert and the identity read run as one batch, so SCOPE_IDENTITY returns the ID
            // this insert generated. That value, cast to BIGINT, is written back into the entity's
            // ID.
            check(DataSource.Query(list.InsertText + " SELECT CAST(SCOPE_IDENTITY() AS BIGINT) AS ID", list, dt));
            entity.GetType().GetProperty("ID").SetValue(entity, Convert.ToInt64(dt.Rows[0][0]), null);
        }

        /// <summary>按ID更新</summary>
        public void Update(object entity)
        {
            ParameterList list = fields(entity);
            // Matches on the entity's current ID, so an entity never inserted (ID 0) updates only
            // a row whose ID is 0.
            check(DataSource.Execute(list.UpdateText + " WHERE ID=" + idOf(entity), list));
        }

        /// <summary>按ID删除</summary>
        public void Remove(object entity)
        {
            check(DataSource.Execute("DELETE FROM " + TableName(entity.GetType()) + " WHERE ID=" + idOf(entity), null));
        }

        public static string TableName(Type type)
        {
            // Attribute.GetCustomAttribute searches base classes, so a subclass of a mapped entity
            // uses its parent's table.
            TableAttribute table = (TableAttribute)Attribute.GetCustomAttribute(type, typeof(TableAttribute));
            if (table == null) throw new ArgumentException(type.FullName + " 没有对应的数据表");
            return table.Name;
        }

        private static long idOf(object entity)
        {
            // Convert.ToInt64 accepts any numeric ID type. A type with no public ID property
            // yields a null PropertyInfo and hence a NullReferenceException.
            return Convert.ToInt64(entity.GetType().GetProperty("ID").GetValue(entity, null));
        }

        // 除ID外的字段作为参数，表名取自实体
        private static ParameterList fields(object entity)
        {
            ParameterList list = new ParameterList(TableName(entity.GetType()));
            foreach (PropertyInfo p in entity.GetType().GetProperties())
            {
                // Skips properties that cannot be both read and written, and skips ID, which the
                // database assigns.
                if (!p.CanRead || !p.CanWrite || p.Name == "ID") continue;
                object value = p.GetValue(entity, null);
                SqlDbType type;
                // Mapping is by TypeCode: a long goes as BigInt and a short as SmallInt. An enum
                // reports its underlying type's code, so an int-based enum goes as Int. Double,
                // nullable and all other types go as NVarChar.
                switch (Type.GetTypeCode(p.PropertyType))
                {
                    case TypeCode.Int64: type = SqlDbType.BigInt; break;
                    case TypeCode.Int32: type = SqlDbType.Int; break;
                    case TypeCode.Int16: type = SqlDbType.SmallInt; break;
                    case TypeCode.Decimal: type = SqlDbType.Decimal; break;
                    case TypeCode.Boolean: type = SqlDbType.Bit; break;
                    case TypeCode.DateTime: type = SqlDbType.DateTime; break;
                    // A char is sent as a one-character string, so a Relationship of '1' binds
                    // "1".
                    case TypeCode.Char: type = SqlDbType.Char; value = value.ToString(); break;
                    default: type = SqlDbType.NVarChar; break;
                }
                // Each property becomes the parameter "@"+name with size 0; FlowName, for example,
                // binds as @FlowName of type NVarChar.
                list.addParameter("@" + p.Name, type, 0, value);
            }
            return list;
        }

        private static void check(ReturnCode r)
        {
            // Only a negative Code counts as failure, and the exception thrown carries only
            // r.Summary.
            if (r.Code < 0) throw new Exception(r.Summary);
        }
    }
}

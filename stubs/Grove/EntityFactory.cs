// Stands in for Grove ORM (not served): the DataTable/KeyField/DataField mapping attributes and the
// EntityFactory members that BelleRia.Entities.ResourceUtil calls, reading through System.Data.SqlClient.
// The connection string is the project's own SysConfig.ConnectionString as it stands (read from the config section
// "SysConfiguration" by the project's BelleRia.Base.SysConfig handler, or set by the program).
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace Grove.ORM
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DataTableAttribute : Attribute
    {
        public readonly string TableName;
        public DataTableAttribute(string tableName) { TableName = tableName; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DataFieldAttribute : Attribute
    {
        public readonly string FieldName;
        public DataFieldAttribute(string fieldName) { FieldName = fieldName; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class KeyFieldAttribute : DataFieldAttribute
    {
        public KeyFieldAttribute(string fieldName) : base(fieldName) { }
    }

    public class EntityFactory
    {
        static string ConnectionString
        {
            get
            {
                Type t = Type.GetType("BelleRia.Base.SysConfig, BelleRia");
                return t == null ? null : (string)t.GetProperty("ConnectionString").GetValue(null, null);
            }
        }

        /// <summary>The entities of a type whose rows meet the condition (a WHERE clause without WHERE).</summary>
        public ArrayList GetObjectSet(Type type, string condition)
        {
            return GetObjectSet(type, condition, null);
        }

        /// <summary>The entities of a type whose rows meet the condition, in the given order (an ORDER BY list).</summary>
        public ArrayList GetObjectSet(Type type, string condition, string order)
        {
            DataTableAttribute table = (DataTableAttribute)Attribute.GetCustomAttribute(type, typeof(DataTableAttribute));
            string sql = "SELECT * FROM [" + table.TableName + "]"
                + (string.IsNullOrEmpty(condition) ? "" : " WHERE " + condition)
                + (string.IsNullOrEmpty(order) ? "" : " ORDER BY " + order);
            DataTable dt = new DataTable();
            using (SqlConnection con = new SqlConnection(ConnectionString))
            using (SqlDataAdapter da = new SqlDataAdapter(sql, con))
                da.Fill(dt);
            ArrayList list = new ArrayList();
            foreach (DataRow dr in dt.Rows)
            {
                object entity = Activator.CreateInstance(type);
                foreach (PropertyInfo p in type.GetProperties())
                {
                    DataFieldAttribute field = (DataFieldAttribute)Attribute.GetCustomAttribute(p, typeof(DataFieldAttribute));
                    if (field == null || !dt.Columns.Contains(field.FieldName) || dr[field.FieldName] == DBNull.Value) continue;
                    p.SetValue(entity, Convert.ChangeType(dr[field.FieldName], p.PropertyType), null);
                }
                list.Add(entity);
            }
            return list;
        }

        /// <summary>The first entity whose row meets the condition, or null.</summary>
        public object GetObject(Type type, string condition)
        {
            ArrayList list = GetObjectSet(type, condition, null);
            return list.Count > 0 ? list[0] : null;
        }
    }
}

/*
 * Turns one cached column-description row into a SqlDbType and a size.
 */
using System;
using System.Data;

namespace BelleRia.Base
{
    /// <summary>
    /// 表字段信息（SysBuffer 结构缓存的一行：typeName、columnSize）
    /// </summary>
    public class FieldInfo
    {
        public SqlDbType Type { get; private set; }
        public int Size { get; private set; }

        public FieldInfo(DataRow row)
        {
            SqlDbType type;
            // Matches typeName ignoring case, so "varchar" gives VarChar; a name that SqlDbType
            // lacks, such as "numeric", falls back to NVarChar.
            Type = Enum.TryParse(PublicFuction.CNullToStr(row["typeName"]), true, out type) ? type : SqlDbType.NVarChar;
            Size = PublicFuction.CNullToInt(row["columnSize"]);
        }
    }
}

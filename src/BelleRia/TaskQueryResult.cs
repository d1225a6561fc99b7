/*
 * Carries one database's outcome from a multi-database query: its DbId, the table or set it read,
 * and its ReturnCode.
 */
using System.Data;
using BelleRia.Base;

namespace BelleRia
{
    /// <summary>
    /// 多库并行查询的单库结果
    /// </summary>
    public class TaskQueryResult
    {
        public long DbId { get; set; }
        public DataTable Dt { get; set; }
        public DataSet Ds { get; set; }
        public ReturnCode ReturnCode { get; set; }
    }
}

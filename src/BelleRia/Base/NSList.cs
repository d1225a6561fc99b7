/*
 * Entity list built from a DataTable: one new T per row, each filling itself from its row through
 * FillPropertyValueAuto. RecodeCount then equals the row count; a null table leaves the list empty
 * with RecodeCount 0.
 */
using System.Collections.Generic;
using System.Data;

namespace BelleRia.Base
{
    /// <summary>
    /// 实体列表：由 DataTable 逐行填充实体
    /// </summary>
    public class NSList<T> : List<T> where T : NSEntityBase, new()
    {
        /// <summary>总记录数（分页）</summary>
        public int RecodeCount { get; set; }

        public NSList()
        {
        }

        public NSList(DataTable dt)
        {
            if (dt == null) return;
            foreach (DataRow dr in dt.Rows)
            {
                T t = new T();
                t.FillPropertyValueAuto(dr, t);
                this.Add(t);
            }
            RecodeCount = this.Count;
        }
    }
}

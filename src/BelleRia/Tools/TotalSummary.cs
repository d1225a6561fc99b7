/*
 * Data holders for column totals: TotalSummary holds the list of field names that
 * Grid.TotalSummary sums, one TotalSummaryFieldNames per column. FieldNames starts null, and the
 * Grid builders always assign a list.
 */
using System.Collections.Generic;

namespace BelleRia.Tools
{
    /// <summary>
    /// 合计
    /// </summary>
   public class TotalSummary
    {
        private List<TotalSummaryFieldNames> _FieldNames;
        /// <summary>
        /// 字段集合
        /// </summary>
        public List<TotalSummaryFieldNames> FieldNames
        {
            get { return _FieldNames; }
            set { _FieldNames = value; }
        }
         
    }
   /// <summary>
   /// 实体类
   /// </summary>
   public class TotalSummaryFieldNames
   {
       private string _Name;
       /// <summary>
       /// 名字
       /// </summary>
       public string Name
       {
           get { return _Name; }
           set { _Name = value; }
       }
       
   }
}

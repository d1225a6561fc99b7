/*
 * Carries a parsed grid request: the filter condition text and the columns to total.
 * Grid.Str2Request builds it and always sets both properties.
 */
namespace BelleRia.Tools
{
   public class GridRequest
    {
        private string _Condition;
        /// <summary>
        /// 条件
        /// </summary>
        public string Condition
        {
            get { return _Condition; }
            set { _Condition = value; }
        }

        private TotalSummary _TotalSummary;
        /// <summary>
        /// 合计
        /// </summary>
        public TotalSummary TotalSummary
        {
            get { return _TotalSummary; }
            set { _TotalSummary = value; }
        }
         
    }
}

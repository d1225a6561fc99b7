namespace BelleRia.Matrix
{
    /// <summary>
    /// 公共列表条件模型
    /// </summary>
    public class MatrixConditionModule
    {
        /// <summary>
        /// 条件ID
        /// </summary>
        public string CID { get; set; }
        /// <summary>
        /// 条件名称
        /// </summary>
        public string ConditionName { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int OrderBy { get; set; }
    }
}

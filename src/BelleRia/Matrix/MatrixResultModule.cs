namespace BelleRia.Matrix
{
    /// <summary>
    /// 公共列表结果集模型
    /// </summary>
    public class MatrixResultModule
    {
        /// <summary>
        /// 行号ID
        /// </summary>
        public string RID { get; set; }
        /// <summary>
        /// 行号名称
        /// </summary>
        public string ResultName { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int OrderBy { get; set; }
    }
}

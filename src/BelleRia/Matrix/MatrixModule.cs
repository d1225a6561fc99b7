using System.Data;

namespace BelleRia.Matrix
{
    /// <summary>
    /// 公共列表模型
    /// </summary>
    public class MatrixModule
    {
        /// <summary>
        /// 矩阵ID
        /// </summary>
        public string MID { get; set; }
        /// <summary>
        /// 矩阵名称
        /// </summary>
        public string MName { get; set; }
        /// <summary>
        /// 标题栏数据集
        /// </summary>
        public DataTable TitleInfo { get; set; }
    }
}

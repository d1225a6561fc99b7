/*
 * Holds one matrix for display: its ID, name and sort order, with lists of condition, row and
 * final cell models.
 */
using System.Collections.Generic;

namespace BelleRia.Matrix
{
    public class MatrixShowModule
    {
        /// <summary>
        /// 矩阵ID
        /// </summary>
        public string MID { get; set; }
        /// <summary>
        /// 矩阵名称
        /// </summary>
        public string MatrixName { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int OrderBy { get; set; }
        /// <summary>
        /// 矩阵条件元素
        /// </summary>
        public List<MatrixConditionModule> C { get; set; }
        /// <summary>
        /// 矩阵行号元素
        /// </summary>
        public List<MatrixResultModule> R { get; set; }
        /// <summary>
        /// 矩阵最终数据结果集
        /// </summary>
        public List<MatrixFinalModule> F { get; set; }

        /// <summary>
        /// All three lists start empty, so callers can add items without null checks.
        /// </summary>
        public MatrixShowModule()
        {
            this.C = new List<MatrixConditionModule>();
            this.R = new List<MatrixResultModule>();
            this.F = new List<MatrixFinalModule>();
        }
    }
}

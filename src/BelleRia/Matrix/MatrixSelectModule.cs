/*
 * Plain holder of a selection: matrix M, column values C, row R.
 */
using System.Collections.Generic;

namespace BelleRia.Matrix
{
    public class MatrixSelectModule
    {
        //矩阵
        public string M { get; set; }
        //列
        public List<object> C { get; set; }
        //行
        public string R { get; set; }
    }
}

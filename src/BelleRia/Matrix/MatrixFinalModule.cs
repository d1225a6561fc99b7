using System;
using System.Data.SqlClient;

namespace BelleRia.Matrix
{
    /// <summary>
    /// 公共列表结果集模型
    /// </summary>
    public class MatrixFinalModule
    {
        /// <summary>
        /// 代码组ID
        /// </summary>
        public string DID { get; set; }
        /// <summary>
        /// 行号
        /// </summary>
        public int RowNum { get; set; }
        /// <summary>
        /// 列号
        /// </summary>
        public int ColumnNum { get; set; }
        /// <summary>
        /// 格值内容
        /// </summary>
        public string LatticeValue { get; set; }
        /// <summary>
        /// 键ID
        /// </summary>
        public string KeyID { get; set; }
        /// <summary>
        /// 代码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 重写Equals函数,只根据行列判断
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            bool bl = base.Equals(obj);
            // Reference-equal instances are equal. Otherwise the exact runtime type must match, so
            // a subclass never equals this class, and only RowNum and ColumnNum are compared.
            if (!base.Equals(obj))
            {
                if (obj == null)
                    return false;
                if (!obj.GetType().Equals(this.GetType()))
                    return false;
                MatrixFinalModule model = (MatrixFinalModule)obj;
                bl = this.RowNum.Equals(model.RowNum) && this.ColumnNum.Equals(model.ColumnNum);
            }
            return bl;
        }

        /// <summary>
        /// 重写GetHashCode函数
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Agrees with Equals because it uses only row and column. Cells (1,2) and (2,1) share
            // a hash but are not equal.
            return this.RowNum.GetHashCode() + this.ColumnNum.GetHashCode();
        }
    }
}

/*
 * Manages the System_ParamType table: it lists parameter types whose ModifyFlag is 0 or 1, adds a
 * readable yes/no column, and hands out the value set for one type through SystemParamValue.
 */
using System.Data;
using BelleRia.Base;

namespace BelleRia.Ado
{
    /// <summary>
    /// 系统参数类型管理
    /// </summary>
    public class SystemParamType : BusinessBase
    {
        public SystemParamType()
            : base("System_ParamType")
        {

        }
        /// <summary>
        /// 根据主键查找对应的值集
        /// </summary>
        /// <returns></returns>
        public override int findAll()
        {
            // Only rows with ModifyFlag '0' or '1' are listed. The extra Is column shows 是 for 1
            // and 否 for 0, and rows are ordered by ParamInModel, then ModifyFlag.
            string ss = "SELECT *,CASE WHEN ModifyFlag='1' THEN '是' WHEN ModifyFlag='0' THEN '否'  END AS  'Is'   \n FROM " + TableName + " WHERE ModifyFlag IN ('0','1') Order by ParamInModel,ModifyFlag \n";

            return submit(ss, OperatorType.Query);
        }

        /// <summary>
        /// 根据主键查找对应的值集
        /// </summary>
        /// <param name="strWhere">查询条件</param>
        /// <returns></returns>
        public DataTable findAll(string strWhere)
        {
            string ss = "SELECT *,CASE WHEN ModifyFlag='1' THEN '是' WHEN ModifyFlag='0' THEN '否'  END AS  'Is'   \n FROM " + TableName + " a WHERE ModifyFlag IN ('0','1') \n";

            // strWhere is appended after the fixed filter, so it must start with AND and use the
            // alias a.
            if (strWhere != null)
            {
                ss += strWhere;
            }

            ss += " Order by ParamInModel,ModifyFlag ";

            DataTable dt = new DataTable();
            try
            {
                // Any query error is swallowed, so a failure returns the table as filled so far.
                DataSource.Query(ss, null, dt);
            }
            catch { }

            return dt;
        }

        /// <summary>
        /// 返回参数对应的值集
        /// </summary>
        /// <param name="paramTypeID"></param>
        /// <returns></returns>
        public SystemParamValue getValues(string paramTypeID)
        {
            SystemParamValue spv = new SystemParamValue();
            // The lookup runs inside SystemParamValue.find; the caller reads the values from the
            // returned object.
            spv.find(paramTypeID);

            return spv;
        }

        
    }
}

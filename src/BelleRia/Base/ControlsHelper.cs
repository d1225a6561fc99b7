/*
 * Produces XML option lists for combo boxes from the charge-item table. The two public methods
 * choose a data source by type, and GetComboItem wraps the rows in a complete element led by a
 * select-all option with value -1.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Text;

namespace BelleRia.Base
{
    public sealed class ControlsHelper
    {
        /// <summary>
        /// 获取收费项目下拉菜单
        /// </summary>
        /// <returns></returns>
        public string GetComboChargeItem()
        {
            return GetComboItem(0);
        }

        /// <summary>
        /// 获取预收款项目下拉菜单
        /// </summary>
        /// <returns></returns>
        public string GetComboPreChargeItem()
        {
            return GetComboItem(1);
        }

        /// <summary>
        /// Type 0 reads charge items, and any other value reads the prepaid list. With no rows the
        /// result is just &lt;complete&gt;&lt;/complete&gt;, without the select-all option.
        /// </summary>
        private string GetComboItem(int type)
        {
            DataTable dt = null;
            if (type == 0)
            {
                dt = GetChargeItem();
            }
            else
            {
                dt = GetPreChargeItem();
            }
            
            StringBuilder result=new StringBuilder("<?xml version=\"1.0\" ?>",128);
            result.Append("<complete>");
            if (dt != null && dt.Rows.Count > 0)
            {
                result.AppendFormat("<option value=\"-1\">全选</option>");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Only ChargeItemName is XML-escaped; the ID is written as stored.
                    result.AppendFormat("<option value=\"{0}\">{1}</option>", dt.Rows[i]["ID"].ToString(), System.Security.SecurityElement.Escape(dt.Rows[i]["ChargeItemName"].ToString()));
                }
            }
            result.Append("</complete>");
            return result.ToString();
        }

        ///<summary>
        ///获取收费项目
        ///</summary>
        private DataTable GetChargeItem()
        {
            string sql = "select ID,ChargeItemName from Wygl_Charge_ChargeItem";
            DataTable ret = new DataTable();
            DataSource.Query(sql, null, ret);
            return ret;
        }

        /// <summary>
        /// 获取预存款下拉菜单
        /// </summary>
        /// <returns></returns>
        private DataTable GetPreChargeItem()
        {
            // Adds a synthetic item with ID 0 to the real charge items. UNION drops duplicate
            // rows, and with no ORDER BY the row order is left to the database.
            string sql = @"SELECT 0 AS ID,'综合预收款' AS ChargeItemName
                            UNION
                            select ID,ChargeItemName from Wygl_Charge_ChargeItem";
            DataTable ret = new DataTable();
            DataSource.Query(sql, null, ret);
            return ret;
        }
    }
}

/*
 * Fills ASP.NET list controls (DropDownList, CheckBoxList, RadioButtonList) and HtmlSelect
 * elements with lookup rows, and also builds raw radio or checkbox markup, year and month lists,
 * and area lists. Rows come from one of three sources: a SQL SELECT assembled from table,
 * text-column and value-column names; SystemParamValue for System_ParamValue lookups; or a
 * caller-supplied DataTable. Many constructors do all of their work when the object is created: a
 * DataType code picks the table and columns, a GeneralCode or GeneralTopCode helper binds the
 * control, and then an optional value is selected by matching an item's value. DropDownList and
 * most HtmlSelect paths append a trailing prompt item and select it, so any later preselection
 * overrides it. The instance field EmptyString carries the prompt value from the public
 * BindDataForHtml and BindDataForHtmlEmpty wrappers into the bool-flag bind, so it is state shared
 * across calls on the same instance.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BelleRia.Ado;
using BelleRia.Base;

namespace BelleRia
{
    /// <summary>
    /// 绑定下拉列表类
    /// </summary>
    public class BindData
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public BindData()
        {
        }
        /// <summary>
        /// Supplies the value of the prompt item that the bool overload of BindDataForHtml appends.
        /// The BindDataForHtml wrappers set it to "0" and the BindDataForHtmlEmpty wrappers set it
        /// to "". Paths that do not reset it, such as the HtmlSelect GeneralCode helpers and the
        /// General-select BindDataForHtml, reuse whatever an earlier call on the same instance left
        /// behind.
        /// </summary>
        string EmptyString = "0";
        /// <summary>
        /// 查询通用代码并绑定数据源
        /// </summary>
        /// <param name="DataCode">条件代码1</param>
        /// <param name="ddlTmp">绑定控件</param>
        /// <param name="DataTable">数据表</param>
        /// <param name="DataText">数据文本</param>
        /// <param name="DataValue">数据值</param>
        /// <param name="DataTerm">查询SQL(如无请用null)</param>
        public BindData(string DataCode, ListControl ddlTmp, String DataTable, String DataText, String DataValue, String DataTerm)
        {
            // Binds through GeneralTopCode with onlyTop false and selects nothing afterwards, so a
            // DropDownList is left on its appended prompt item.
            this.GeneralCode(DataCode, ddlTmp, DataTable, DataText, DataValue, DataTerm);
        }

        /// <summary>
        /// 查询通用代码通栏并绑定数据源
        /// </summary>
        /// <param name="DataCode">条件代码</param>
        /// <param name="ddlTmp">绑定控件</param>
        /// <param name="DataTable">数据表</param>
        /// <param name="DataText">数据文本</param>
        /// <param name="DataValue">数据值</param>
        /// <param name="DataTerm">查询SQL(如无请用null)</param>
        /// <param name="General">选中项条件</param>
        public BindData(string DataCode, ListControl ddlTmp, String DataTable, String DataText, String DataValue, String DataTerm, String General)
        {
            this.GeneralCode(DataCode, ddlTmp, DataTable, DataText, DataValue, DataTerm);
            // Preselection runs only after binding, because FindByValue searches the freshly bound
            // items. ClearSelection comes first because the prompt item is already selected, and a
            // DropDownList with two selected items cannot render. When no item matches, the prompt
            // stays selected.
            if (General != null && General != "")
            {
                ListItem myListItem = ddlTmp.Items.FindByValue(General);
                if (myListItem != null)
                {
                    ddlTmp.ClearSelection();
                    myListItem.Selected = true;
                }
            }
        }

        

        /// <summary>
        /// 绑定值到控制DropDownList、CheckBoxList、RadioButtonList
        /// </summary>
        /// <param name="DataCode">绑定通用代码对象</param>
        /// <param name="ddlTmp">绑定控件</param>
        /// <param name="DataType">数据源类型</param>
        public BindData(string DataCode, ListControl ddlTmp, int DataType)
            : this(DataCode, ddlTmp, DataType, (string)null)
        {
        }

        /// <summary>
        /// 绑定值到控制DropDownList、CheckBoxList、RadioButtonList
        /// </summary>
        /// <param name="ddlTmp">绑定控件</param>
        /// <param name="dt">数据源</param>
        /// <param name="dataText">数据文本</param>
        /// <param name="dataValue">数据值</param>
        /// <param name="SelectValue">默认值</param>
        public BindData(ListControl ddlTmp, DataTable dt, string dataText, string dataValue, string SelectValue)
        {
            // Binds the caller's table as given, with no query and no trimming of values. Any
            // exception during binding is swallowed and reported through PopMsg, and the
            // preselection below still runs.
            try
            {
                ddlTmp.DataSource = dt;
                ddlTmp.DataTextField = dataText;
                ddlTmp.DataValueField = dataValue;
                ddlTmp.DataBind();
                // For checkbox and radio lists, all bound values are joined with commas into a
                // "value" attribute on the list control, and the trailing comma is cut off. For
                // example, rows with values 3, 5 and 9 give "3,5,9", and an empty table gives "".
                if (ddlTmp is CheckBoxList || ddlTmp is RadioButtonList)
                {
                    string Values = "";
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        Values = Values + dt.Rows[i][dataValue].ToString() + ",";

                    }
                    ddlTmp.Attributes["value"] = Values.Length > 0 ? Values.Substring(0, Values.Length - 1) : Values;
                }
                if (ddlTmp is DropDownList)
                {
                    // The prompt item with value "0" is appended after the data rows and selected
                    // by its index. With 4 data rows, Count becomes 5 and SelectedIndex becomes 4.
                    ddlTmp.Items.Add(new ListItem("---请选择---", "0"));
                    ddlTmp.SelectedIndex = ddlTmp.Items.Count - 1;
                }
            }
            catch
            {
                PublicFuction.PopMsg("系统警告查询通用代码绑定数据出错！");
            }

            // This sits outside the try block, so a value is still selected from whatever items
            // exist even when the bind above failed.
            if (SelectValue != null && SelectValue != "")
            {
                ListItem myListItem = ddlTmp.Items.FindByValue(SelectValue);
                if (myListItem != null)
                {
                    ddlTmp.ClearSelection();
                    myListItem.Selected = true;
                }
            }


        }

        /// <summary>
        /// Same as the five-argument form below with onlyTop set to false, so System_ParamValue
        /// lookups can use the SystemParamValue path.
        /// </summary>
        public BindData(string DataCode, ListControl ddlTmp, int DataType, string General)
            : this(DataCode, ddlTmp, DataType, General, false)
        {
        }

        public BindData(string DataCode, ListControl ddlTmp, int DataType, string General, bool onlyTop)
        {
            // DataType 1 and 7 both read System_ParamValue filtered by ParamTypeID and differ only
            // in the value column (ParamValue vs ParamValueID). 2 reads every role with no filter,
            // so DataCode is ignored. 3 reads WF_Flow filtered by FlowCatalog. Any other code
            // binds nothing, yet the General selection below is still tried against the control's
            // existing items.
            switch (DataType)
            {
                case 1:
                    this.GeneralTopCode(DataCode, ddlTmp, "System_ParamValue", "ParamValueName", "ParamValue", "Convert(VARCHAR(20),ParamTypeID)", onlyTop);
                    break;
                case 2:
                    this.GeneralCode(DataCode, ddlTmp, "System_Roles", "RoleName", "RoleID", null);
                    break;
                case 3:
                    this.GeneralCode(DataCode, ddlTmp, "WF_Flow", "FlowName", "FlowCatalog", "Convert(VARCHAR(20),FlowCatalog)");
                    break;
                case 7:
                    this.GeneralTopCode(DataCode, ddlTmp, "System_ParamValue", "ParamValueName", "ParamValueID", "Convert(VARCHAR(20),ParamTypeID)", onlyTop);
                    break;
            }
            if (General != null && General != "")
            {
                ListItem myListItem = ddlTmp.Items.FindByValue(General);
                if (myListItem != null)
                {
                    ddlTmp.ClearSelection();
                    myListItem.Selected = true;
                }
            }
        }

        /// <summary>
        /// Instead of querying, this filters the supplied DataTable by ParamTypeID. Only DataType 1
        /// and 7 are handled; the table must contain ParamTypeID, OrderID, ParamValueID and the
        /// chosen text and value columns.
        /// </summary>
        public BindData(string DataCode, DataTable dt, ListControl ddlTmp, int DataType, string General)
        {
            switch (DataType)
            {
                case 1:
                    this.GeneralCode(DataCode, dt, ddlTmp, "System_ParamValue", "ParamValueName", "ParamValue");
                    break;
                case 7:
                    this.GeneralCode(DataCode, dt, ddlTmp, "System_ParamValue", "ParamValueName", "ParamValueID");
                    break;
            }
            if (General != null && General != "")
            {
                ListItem myListItem = ddlTmp.Items.FindByValue(General);
                if (myListItem != null)
                {
                    ddlTmp.ClearSelection();
                    myListItem.Selected = true;
                }
            }
        }

        /// <summary>
        /// 绑定值到控制HtmlSelect
        /// </summary>
        /// <param name="DataCode">绑定通用代码对象</param>
        /// <param name="ddlTmp">绑定控件</param>
        /// <param name="DataType">绑定类型</param>
        /// <param name="General">默认值</param>
        public BindData(string DataCode, HtmlSelect ddlTmp, int DataType, string General)
        {
            // HtmlSelect variant. Codes 1, 2, 3 and 7 run a SQL query through the six-argument
            // helper, which appends a prompt valued by EmptyString. Code 8 reads System_ParamValue
            // through SystemParamValue with no prompt. Code 9 reads through SystemParamValue with
            // a prompt whose value is "-1".
            switch (DataType)
            {
                case 1:
                    this.GeneralCode(DataCode, ddlTmp, "System_ParamValue", "ParamValueName", "ParamValue", "Convert(VARCHAR(20),ParamTypeID)");
                    break;
                case 2:
                    this.GeneralCode(DataCode, ddlTmp, "System_Roles", "RoleName", "RoleID", null);
                    break;
                case 3:
                    this.GeneralCode(DataCode, ddlTmp, "WF_Flow", "FlowName", "FlowCatalog", "Convert(VARCHAR(20),FlowCatalog)");
                    break;
                case 7:
                    this.GeneralCode(DataCode, ddlTmp, "System_ParamValue", "ParamValueName", "ParamValueID", "Convert(VARCHAR(20),ParamTypeID)");
                    break;
                case 8:
                    this.GeneralCode(DataCode, ddlTmp, "System_ParamValue", "ParamValueName", "ParamValueID", "Convert(VARCHAR(20),ParamTypeID)", false);
                    break;
                case 9:
                    this.GeneralCode(DataCode, ddlTmp, "System_ParamValue", "ParamValueName", "ParamValueID", "Convert(VARCHAR(20),ParamTypeID)", -1);
                    break;
            }
            if (General != null && General != "")
            {
                ListItem myListItem = ddlTmp.Items.FindByValue(General);
                if (myListItem != null)
                {
                    // HtmlSelect has no ClearSelection, so setting SelectedIndex to -1 clears the
                    // prompt selection before the matched item is marked.
                    ddlTmp.SelectedIndex = -1;
                    myListItem.Selected = true;
                }
            }
        }

        private static string SqlQuote(string value)
        {
            // Doubles each single quote so the value can sit inside a single-quoted SQL literal;
            // for example O'Neil becomes O''Neil. A null value becomes "", so the filter compares
            // against an empty literal.
            return value == null ? "" : value.Replace("'", "''");
        }

        private void GeneralCode(String dataCode, ListControl ddlTmp, String tableName, String dataText, String dataValue, String dataTerm)
        {
            // Fixes onlyTop at false, so System_ParamValue lookups with a ParamTypeID term take
            // the SystemParamValue path rather than SQL.
            this.GeneralTopCode(dataCode, ddlTmp, tableName, dataText, dataValue, dataTerm, false);
        }

        //处理dataTable中DataValue字段一定要变成字符串
        private DataTable FmtDataTable(DataTable dt, string dataValue)
        {
            // Trims the value column in place and returns the same instance. This matches the
            // RTRIM(LTRIM()) applied on the SQL paths, so preselect values compare the same way
            // whichever source filled the table.
            for (int i = 0, j = dt.Rows.Count; i < j; i++)
            {
                dt.Rows[i][dataValue] = dt.Rows[i][dataValue].ToString().Trim();
            }
            return dt;
        }

        private void GeneralTopCode(String dataCode, ListControl ddlTmp, String tableName, String dataText, String dataValue, String dataTerm, bool onlyTop)
        {
            DataTable dt = new DataTable();
            bool paramFlag = false;//是否是system_paramValue表标识
            // The && chain evaluates dataTerm only for System_ParamValue, so a null dataTerm is
            // fine for other tables but must not be passed with System_ParamValue. IndexOf must
            // return above 0; with "Convert(VARCHAR(20),ParamTypeID)" it returns 20. When onlyTop
            // is set, the SQL path is used so that the parent filter can be applied.
            if (tableName.ToLower().Equals("system_paramvalue") && dataTerm.IndexOf("ParamTypeID") > 0 && !onlyTop) //如果取父级类 自动取当前表
            {//对参数值类型是修改缓存读取
                // The rows come from SystemParamValue keyed by dataCode converted to Int64. The
                // SQL string below is still built but is never executed on this path.
                dt = new SystemParamValue().queryParam(PublicFuction.CNullToInt64(dataCode));
                FmtDataTable(dt, dataValue);
                paramFlag = true;
            }
            //继续查询单据数据
            String sqlstr = "SELECT " + dataText + ",RTRIM(LTRIM(" + dataValue + ")) AS " + dataValue + " FROM " + tableName + " WHERE 1=1 ";
            // The filter compares the term with dataCode as a quoted string. For DataType 1,
            // dataCode "5" and onlyTop true, the query reads "SELECT
            // ParamValueName,RTRIM(LTRIM(ParamValue)) AS ParamValue FROM System_ParamValue WHERE
            // 1=1  And Convert(VARCHAR(20),ParamTypeID)='5' AND (fatherParamTypeID ...) And
            // Status=1 Order By OrderID".
            if (dataTerm != null)
                sqlstr = sqlstr + " And " + dataTerm + "='" + SqlQuote(dataCode) + "'";
            if (onlyTop)
            {
                // Appended before the table switch so that the Order By clause added there stays
                // at the end of the statement.
                sqlstr += " AND (fatherParamTypeID IS NULL OR fatherParamValueID = 0)";
            }
            // Per-table suffixes, matched case-insensitively. "WHERE 1=1" lets every added clause
            // begin with And. Tables not listed get no ordering, and system_style gets a fixed
            // StyleCatalog filter.
            switch (tableName.ToLower())
            {
                case "system_paramvalue":
                    sqlstr = sqlstr + " And Status=1 Order By OrderID ";
                    break;
                case "system_department":
                    sqlstr = sqlstr + " Order By OrderStr ";
                    break;
                case "system_roles":
                    sqlstr = sqlstr + " Order By OrderID ";
                    break;
                case "system_style":
                    sqlstr = sqlstr + " And StyleCatalog IN('8','J','K','W') ";
                    break;
            }
            try
            {


                // Only the SQL path executes the query into dt; on the SystemParamValue path dt
                // already holds rows from the lookup.
                if (paramFlag == false)
                    new Database().ExecuteDataset(sqlstr, null, dt);
                ddlTmp.DataMember = tableName;
                ddlTmp.DataSource = dt;
                ddlTmp.DataTextField = dataText;
                ddlTmp.DataValueField = dataValue;
                ddlTmp.DataBind();
                // Same comma-joined "value" attribute as in the DataTable constructor, built here
                // from the rows actually bound.
                if (ddlTmp is CheckBoxList || ddlTmp is RadioButtonList)
                {
                    string Values = "";
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        Values = Values + dt.Rows[i][dataValue].ToString() + ",";

                    }
                    ddlTmp.Attributes["value"] = Values.Length > 0 ? Values.Substring(0, Values.Length - 1) : Values;
                }
                if (ddlTmp is DropDownList)
                {
                    ddlTmp.Items.Add(new ListItem("---请选择---", "0"));
                    ddlTmp.SelectedIndex = ddlTmp.Items.Count - 1;
                }
            }
            catch
            {
                // Any query or bind failure ends here after a message, leaving the control with
                // whatever items it already had and no prompt appended.
                PublicFuction.PopMsg("系统警告查询通用代码绑定数据出错！");
            }
        }

        private void GeneralCode(String dataCode, DataTable dt, ListControl ddlTmp, String tableName, String dataText, String dataValue)
        {
            try
            {
                // The filter is an unquoted DataTable expression, so "12" gives "ParamTypeID=12".
                // An empty dataCode produces "ParamTypeID=", which DataTable.Select rejects, and
                // that case ends in the catch.
                DataTable myData = this.GetNewDataTable(dt, "ParamTypeID=" + dataCode);
                ddlTmp.DataMember = tableName;
                ddlTmp.DataSource = myData;
                ddlTmp.DataTextField = dataText;
                ddlTmp.DataValueField = dataValue;
                ddlTmp.DataBind();
                if (ddlTmp is CheckBoxList || ddlTmp is RadioButtonList)
                {
                    string Values = "";
                    for (int i = 0; i < myData.Rows.Count; i++)
                    {

                        Values = Values + myData.Rows[i][dataValue].ToString() + ",";

                    }
                    ddlTmp.Attributes["value"] = Values.Length > 0 ? Values.Substring(0, Values.Length - 1) : Values;
                }
                if (ddlTmp is DropDownList)
                {
                    ddlTmp.Items.Add(new ListItem("---请选择---", "0"));
                    ddlTmp.SelectedIndex = ddlTmp.Items.Count - 1;
                }
            }
            catch
            {
                PublicFuction.PopMsg("系统警告查询通用代码绑定数据出错！");
            }
        }

        private DataTable GetNewDataTable(DataTable dt, String condition)
        {
            // Clone copies only the schema. Select filters the rows and orders them by OrderID
            // then ParamValueID, and ImportRow copies each match, so the source table is left
            // unchanged.
            DataTable newdt = new DataTable();
            newdt = dt.Clone();
            DataRow[] dr = dt.Select(condition, " OrderID,ParamValueID ");
            for (int i = 0; i < dr.Length; i++)
            {
                newdt.ImportRow(dr[i]);
            }
            return newdt;
        }

        /// <summary>
        /// 年月绑定
        /// </summary>
        /// <param name="ddlTmp1">年列表</param>
        /// <param name="ddlTmp2">月列表</param>
        public BindData(ListControl ddlTmp1, ListControl ddlTmp2)
        {
            // Adds thirty consecutive years from the base year, labelled with the 年 suffix. The
            // current year is selected only when it falls inside that range. Items are appended
            // without clearing first, so calling this twice on one control duplicates them.
            if (ddlTmp1 != null)
            {
                for (int i = 0; i < 30; i++)
                {
                    ListItem myItem = new ListItem();
                    myItem.Text = (2000 + i).ToString() + "年";
                    myItem.Value = PublicFuction.CNullToStr(2000 + i);
                    if (DateTime.Now.Year.ToString() == myItem.Value)
                    {
                        myItem.Selected = true;
                    }
                    ddlTmp1.Items.Add(myItem);
                }
            }
            if (ddlTmp2 != null)
            {
                // Months are valued 1 to 12 without leading zeros, matching
                // DateTime.Now.Month.ToString(); for example, March is "3", not "03".
                for (int i = 0; i < 12; i++)
                {
                    ListItem myItem = new ListItem();
                    myItem.Text = (1 + i).ToString() + "月";
                    myItem.Value = PublicFuction.CNullToStr(1 + i);
                    if (DateTime.Now.Month.ToString() == myItem.Value)
                    {
                        myItem.Selected = true;
                    }
                    ddlTmp2.Items.Add(myItem);
                }
            }
        }

        /// <summary>
        /// Queries through the six-argument HtmlSelect helper, so the prompt value is whatever
        /// EmptyString currently holds. General then overrides the prompt selection only on an
        /// exact value match.
        /// </summary>
        public void BindDataForHtml(String DataCode, HtmlSelect ddlTmp, String DataTable, String DataText, String DataValue, String DataTerm, String General)
        {
            this.GeneralCode(DataCode, ddlTmp, DataTable, DataText, DataValue, DataTerm);
            if (General != null && General != "")
            {
                ListItem myListItem = ddlTmp.Items.FindByValue(General);
                if (myListItem != null)
                {
                    ddlTmp.SelectedIndex = -1;
                    myListItem.Selected = true;
                }
            }
        }

        

        /// <summary>
        /// Emits one input of TypeName per row, named ControlName$i and with id ControlName_i,
        /// followed by its label. A hidden input named ControlName then carries every value
        /// comma-joined. For example, ControlName "cb", values 1 and 2, and SelectValue ["2"] check
        /// only the second box, and the hidden value is "1,2".
        /// </summary>
        public BindData(DataTable dt, string DataText, string DataValue, string[] SelectValue, string TypeName, string ControlName, out string HtmlCode)
        {
            StringBuilder returnstring = new StringBuilder();

            try
            {
                StringBuilder sbData = new StringBuilder();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string ctl = string.Empty;
                    for (int j = 0; SelectValue != null && j < SelectValue.Length; j++)
                    {
                        // The loop keeps going after a match; any match marks the row checked. A
                        // null SelectValue skips the check, so no input is checked.
                        if (dt.Rows[i][DataValue].ToString().Equals(SelectValue[j])) ctl = "checked=\"checked\"";
                    }

                    sbData.Append(dt.Rows[i][DataValue].ToString() + ",");

                    returnstring.Append("<input type=\"" + TypeName + "\" name=\"" + ControlName + "$" + i + "\" id=\"" + ControlName + "_" + i + "\" " + ctl + " value=\"" + dt.Rows[i][DataValue].ToString() + "\" />" +
                        "<label for=\"" + ControlName + "_" + i + "\">" + dt.Rows[i][DataText].ToString() + "</label>");

                }
                // The hidden input appears only when at least one row exists, because an empty
                // builder has no trailing comma to cut off.
                if (sbData.Length > 0)
                {
                    returnstring.Append("<input type=\"hidden\" name=\"" + ControlName + "\" id=\"" + ControlName + "\" value=\"" + sbData.ToString().Substring(0, sbData.Length - 1) + "\" />");
                }

            }
            catch (Exception ex)
            {
                // Failures are not raised; the error text is appended to the markup itself, and
                // HtmlCode is always assigned.
                returnstring.Append("加载控件出错了，原因：" + ex.Message);
            }

            HtmlCode = returnstring.ToString();
        }

        /// <summary>
        /// Radio variant: every input shares the name ControlName so they act as one group, while
        /// their ids stay indexed as ControlName_i.
        /// </summary>
        public BindData(DataTable dt, string DataText, string DataValue, string[] SelectValue, string ControlName, out string HtmlCode)
        {
            StringBuilder returnstring = new StringBuilder();

            try
            {
                StringBuilder sbData = new StringBuilder();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string ctl = string.Empty;
                    for (int j = 0; SelectValue != null && j < SelectValue.Length; j++)
                    {
                        if (dt.Rows[i][DataValue].ToString().Equals(SelectValue[j])) ctl = "checked=\"checked\"";
                    }

                    sbData.Append(dt.Rows[i][DataValue].ToString() + ",");

                    returnstring.Append("<input type=\"radio\" name=\"" + ControlName + "\" id=\"" + ControlName + "_" + i + "\" " + ctl + " value=\"" + dt.Rows[i][DataValue].ToString() + "\" />" +
                        "<label for=\"" + ControlName + "_" + i + "\">" + dt.Rows[i][DataText].ToString() + "</label>");

                }
                if (sbData.Length > 0)
                {
                    returnstring.Append("<input type=\"hidden\" name=\"" + ControlName + "\" id=\"" + ControlName + "\" value=\"" + sbData.ToString().Substring(0, sbData.Length - 1) + "\" />");
                }

            }
            catch (Exception ex)
            {
                returnstring.Append("加载控件出错了，原因：" + ex.Message);
            }

            HtmlCode = returnstring.ToString();
        }

        private void GeneralCode(String dataCode, HtmlSelect ddlTmp, String tableName, String dataText, String dataValue, String dataTerm)
        {
            // Always the SQL path, even for System_ParamValue. It binds with a prompt valued by
            // EmptyString and no preselection.
            String sqlstr = "SELECT " + dataText + ",RTRIM(LTRIM(" + dataValue + ")) AS " + dataValue + " FROM " + tableName + " Where 1=1 ";
            if (dataTerm != null)
                sqlstr = sqlstr + " And " + dataTerm + "='" + SqlQuote(dataCode) + "'";
            switch (tableName.ToLower())
            {
                case "system_paramvalue":
                    sqlstr = sqlstr + " And Status=1 Order By OrderID ";
                    break;
            }
            this.BindDataForHtml(ddlTmp, dataText, dataValue, sqlstr, null, true);
        }

        private void GeneralCode(String dataCode, HtmlSelect ddlTmp, String tableName, String dataText, String dataValue, String dataTerm, bool IsAddEmpty)
        {
            String sqlstr = "SELECT " + dataText + ",RTRIM(LTRIM(" + dataValue + ")) AS " + dataValue + " FROM " + tableName + " Where 1=1 ";
            if (dataTerm != null)
                sqlstr = sqlstr + " And " + dataTerm + "='" + SqlQuote(dataCode) + "'";
            bool paramFlag = false;
            DataTable dt;
            // For System_ParamValue, the rows come from SystemParamValue whatever dataTerm says,
            // and the built SQL applies only to other tables. IsAddEmpty decides whether any
            // prompt item is added.
            if (tableName.ToLower().Equals("system_paramvalue"))
            {
                SystemParamValue appSPV = new SystemParamValue();
                dt = appSPV.queryParam(PublicFuction.CNullToInt64(dataCode));
                dt = FmtDataTable(dt, dataValue);
                this.BindDataForHtml(ddlTmp, dataText, dataValue, dt, null, IsAddEmpty);
                paramFlag = true;
            }
            if (!paramFlag)//没有找到字段参照表
            {
                this.BindDataForHtml(ddlTmp, dataText, dataValue, sqlstr, null, IsAddEmpty);
            }
        }

        //服务端选定值
        private void GeneralCode(String dataCode, HtmlSelect ddlTmp, String tableName, String dataText, String dataValue, String dataTerm, int IsAddEmpty)
        {
            String sqlstr = "SELECT " + dataText + ",RTRIM(LTRIM(" + dataValue + ")) AS " + dataValue + " FROM " + tableName + " Where 1=1 ";
                
            if (dataTerm != null)
                sqlstr = sqlstr + " And " + dataTerm + "='" + SqlQuote(dataCode) + "'";
            // Only System_ParamValue is bound here, with IsAddEmpty as the prompt value; for any
            // other table the control is left untouched.
            if (tableName.ToLower().Equals("system_paramvalue"))
            {
                SystemParamValue appSPV = new SystemParamValue();
                DataTable dt = appSPV.queryParam(PublicFuction.CNullToInt64(dataCode));
                dt = FmtDataTable(dt, dataValue);
                this.BindDataForHtml(ddlTmp, dataText, dataValue, dt, null, IsAddEmpty);
            }

        }

        public void BindDataForHtml(HtmlSelect ddlTmp, string dataText, string dataValue, DataTable dt, string SelectedValue, bool IsAddEmpty)
        {
            try
            {
                ddlTmp.DataSource = dt;
                ddlTmp.DataTextField = dataText;
                ddlTmp.DataValueField = dataValue;
                ddlTmp.DataBind();
                // When IsAddEmpty is set, the prompt's value comes from the EmptyString field, so
                // which wrapper ran last on this instance decides whether it is "0" or "".
                if (IsAddEmpty)
                {
                    ddlTmp.Items.Add(new ListItem("---请选择---", EmptyString));
                    ddlTmp.SelectedIndex = ddlTmp.Items.Count - 1;
                }
                // A matched SelectedValue replaces the prompt selection, and an unmatched one
                // leaves the prompt selected.
                if (SelectedValue != null && SelectedValue != "")
                {
                    ListItem myListItem = ddlTmp.Items.FindByValue(SelectedValue);
                    if (myListItem != null)
                    {
                        ddlTmp.SelectedIndex = -1;
                        myListItem.Selected = true;
                    }
                }
            }
            catch
            {
                PublicFuction.PopMsg("系统警告查询通用代码绑定数据出错！");
            }
        }

        public void BindDataForHtml(HtmlSelect ddlTmp, string dataText, string dataValue, DataTable dt, string SelectedValue, int IsAddEmpty)
        {
            try
            {
                ddlTmp.DataSource = dt;
                ddlTmp.DataTextField = dataText;
                ddlTmp.DataValueField = dataValue;
                ddlTmp.DataBind();
                // The prompt is always added here, valued by the integer as text; for example, -1
                // gives "-1".
                ddlTmp.Items.Add(new ListItem("---请选择---", IsAddEmpty.ToString()));//添加空的
                ddlTmp.SelectedIndex = ddlTmp.Items.Count - 1;
                if (SelectedValue != null && SelectedValue != "")
                {
                    ListItem myListItem = ddlTmp.Items.FindByValue(SelectedValue);
                    if (myListItem != null)
                    {
                        ddlTmp.SelectedIndex = -1;
                        myListItem.Selected = true;
                    }
                }
            }
            catch
            {
                PublicFuction.PopMsg("系统警告查询通用代码绑定数据出错！");
            }
        }

        public void BindDataForHtml(HtmlSelect ddlTmp, string dataText, string dataValue, String SqlText, string SelectedValue, bool IsAddEmpty)
        {
            DataTable myData = new DataTable();
            Database myDB = new Database();
            // The query runs outside any try block, so database errors reach the caller, while
            // bind errors are caught in the overload it delegates to.
            myDB.ExecuteDataset(SqlText, null, myData);
            this.BindDataForHtml(ddlTmp, dataText, dataValue, myData, SelectedValue, IsAddEmpty);
        }

        public void BindDataForHtml(HtmlSelect ddlTmp, string dataText, string dataValue, String SqlText, string SelectedValue)
        {
            // Resets the prompt value, which an earlier BindDataForHtmlEmpty call on the same
            // instance may have left as "".
            EmptyString = "0";
            this.BindDataForHtml(ddlTmp, dataText, dataValue, SqlText, SelectedValue, true);
        }

        public void BindDataForHtml(HtmlSelect ddlTmp, string dataText, string dataValue, String SqlText)
        {
            EmptyString = "0";
            this.BindDataForHtml(ddlTmp, dataText, dataValue, SqlText, null, true);
        }

        public void BindDataForHtmlEmpty(HtmlSelect ddlTmp, string dataText, string dataValue, String SqlText)
        {
            // With the prompt valued "", a select left on the prompt submits an empty value
            // instead of "0".
            EmptyString = "";
            this.BindDataForHtml(ddlTmp, dataText, dataValue, SqlText, null, true);
        }


        public void BindDataForHtmlEmpty(HtmlSelect ddlTmp, string dataText, string dataValue, String SqlText, string SelectedValue)
        {
            EmptyString = "";
            this.BindDataForHtml(ddlTmp, dataText, dataValue, SqlText, SelectedValue, true);
        }

        public void BindDataHtml(PlaceHolder holder, string ParamTypeID, string ParamValueID, string InputType, string InputName)
        {
            SystemParamValue appSPV = new SystemParamValue();
            // The lookup runs outside the try block. Each row becomes a literal input with id "s"
            // + InputName + "_" + ParamValueID, and all of them share the name InputName. A null
            // or empty table adds one empty literal.
            DataTable dt = appSPV.queryParam(PublicFuction.CNullToInt64(ParamTypeID));
            try
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        string strhtml = @"<input type='" + InputType + "' id='s" + InputName + "_" + dt.Rows[i]["ParamValueID"].ToString() + "' value='" + dt.Rows[i]["ParamValueID"].ToString() + "' name='" + InputName + "'><label for='s" + InputName + "_" + dt.Rows[i]["ParamValueID"].ToString() + "'>" + dt.Rows[i]["ParamValueName"].ToString() + "</label>\r\n";
                        holder.Controls.Add(new LiteralControl(strhtml));

                    }


                }
                else
                    holder.Controls.Add(new LiteralControl(""));
            }
            catch (Exception ex)
            {
                PublicFuction.PopMsg("系统警告查询通用代码绑定数据出错！" + ex.Message);
            }
        }

        /// <summary>
        /// 根据字段ID返回对应的名称(返回多值，分隔符为英文逗号",")
        /// </summary>
        /// <param name="Primary"></param>
        /// <returns></returns>
        public string GetPrimaryIDName(string Primary, string PrimaryTable, string SelectColumn, string WhereColumn)
        {
            string PrimaryName = "";

            // Null or empty input returns "" without querying.
            if (Primary == null || Primary.Length == 0) return PrimaryName;

            // One trailing comma is removed so that Split does not produce a final empty id. For
            // example, "3,7," becomes "3,7", which gives two lookups.
            if (Primary.EndsWith(","))
                Primary = Primary.Substring(0, Primary.Length - 1);

            string[] strPrimary = Primary.Split(',');

            string strSql = "";

            strSql += "select " + SelectColumn + " \n from " + PrimaryTable + "\n where " + WhereColumn + " = ";

            try
            {
                int i = 0;
                DataTable dtTemp = new DataTable();

                for (i = 0; i < strPrimary.Length; i++)
                {
                    // Clear drops the previous id's rows so that Rows[0] belongs to the current
                    // id. The loop stops at the first id that returns no row.
                    dtTemp.Clear();
                    DataSource.Query(strSql + "'" + SqlQuote(strPrimary[i].ToString()) + "'", null, dtTemp);
                    if (dtTemp.Rows.Count > 0)
                        PrimaryName += dtTemp.Rows[0][SelectColumn].ToString() + ",";
                    else
                    {
                        PrimaryName = "查询出错！";
                        break;
                    }
                }

                // Removes the trailing comma left by the last append. For example, names Red and
                // Blue give "Red,Blue".
                PrimaryName = PrimaryName.Substring(0, PrimaryName.Length - 1);
            }
            catch (Exception ex)
            {
                // Any exception from the queries gives the fixed error text instead of partial
                // names.
                PrimaryName = "查询出错！";
            }

            return PrimaryName;
        }


        /// <summary>
        /// 绑定获取地区列表
        /// </summary>
        /// <param name="condition">查询条件，如Or areacode='4400'</param>
        /// <param name="dropDownControl">绑定控件对象</param>
        /// <param name="selectValue">选中项</param>
        public static void BindProvince(string condition, DropDownList dropDownControl, string selectValue)
        {
            String sqlstr = "Select * From System_Area A Where 1=1 \n";
            // The condition is appended verbatim after "1=1", so it must start with its own
            // connector. Without a condition, only areas under a fixed parent code are listed.
            if (!String.IsNullOrEmpty(condition))
            {
                sqlstr += condition;
            }
            else
            {
                sqlstr += " And A.ParentAreaCode='0001'";
            }
            sqlstr += " Order By A.[ParentAreaCode],A.OrderID,A.AreaCode";


            DataTable AreaTable = new DataTable();
            DataSource.Query(sqlstr, null, AreaTable);

            dropDownControl.DataSource = AreaTable;
            dropDownControl.DataTextField = "AreaName";
            dropDownControl.DataValueField = "AreaCode";
            dropDownControl.DataBind();

            // The resulting order is the data rows, then an item valued "-1", then the prompt
            // valued "0", and the prompt is selected by default.
            dropDownControl.Items.Add(new ListItem("其他", "-1"));
            if (dropDownControl != null)
            {
                dropDownControl.Items.Add(new ListItem("---请选择---", "0"));
                dropDownControl.SelectedIndex = dropDownControl.Items.Count - 1;
            }

            // An empty or unmatched selectValue leaves the prompt selected; a match clears the
            // selection first and then marks the matched item.
            if (String.IsNullOrEmpty(selectValue)) return; ;
            ListItem myListItem = (ListItem)dropDownControl.Items.FindByValue(selectValue);
            if (myListItem == null) return; ;
            dropDownControl.SelectedIndex = -1;
            myListItem.Selected = true;
        }


        /// <summary>
        /// 查询通用代码并绑定数据源
        /// </summary>
        /// <param name="DataCode">条件代码1</param>
        /// <param name="ddlTmp">绑定控件</param>
        /// <param name="DataType">数据类型 1 参数值 7字典表</param>
        /// <param name="General">选中项条件</param>
        /// <param name="Precincts">权限内分区</param>
        public void BindPrecincData(string DataCode, ListControl ddlTmp, int DataType, string General, String Precincts, bool onlyTop)
        {
            // Mirrors the five-argument constructor, but codes 1 and 7 are restricted to the given
            // precincts. Codes 2 and 3 ignore Precincts entirely.
            switch (DataType)
            {
                case 1:
                    this.GeneralTopCode(DataCode, ddlTmp, "System_ParamValue", "ParamValueName", "ParamValue", "Convert(VARCHAR(20),ParamTypeID)", Precincts, onlyTop);
                    break;
                case 2:
                    this.GeneralCode(DataCode, ddlTmp, "System_Roles", "RoleName", "RoleID", null);
                    break;
                case 3:
                    this.GeneralCode(DataCode, ddlTmp, "WF_Flow", "FlowName", "FlowCatalog", "Convert(VARCHAR(20),FlowCatalog)");
                    break;
                case 7:
                    this.GeneralTopCode(DataCode, ddlTmp, "System_ParamValue", "ParamValueName", "ParamValueID", "Convert(VARCHAR(20),ParamTypeID)", Precincts, onlyTop);
                    break;
            }
            if (General != null && General != "")
            {
                ListItem myListItem = ddlTmp.Items.FindByValue(General);
                if (myListItem != null)
                {
                    ddlTmp.ClearSelection();
                    myListItem.Selected = true;
                }
            }
        }

        private void GeneralTopCode(String dataCode, ListControl ddlTmp, String tableName, String dataText, String dataValue, String dataTerm, String Precincts, bool onlyTop)
        {
            DataTable dt = new DataTable();
            bool paramFlag = false;//是否是system_paramValue表标识
            if (tableName.ToLower().Equals("system_paramvalue") && dataTerm.IndexOf("ParamTypeID") > 0 && !onlyTop) //如果取父级类 自动取当前表
            {//对参数值类型是修改缓存读取
                // Mirrors the other GeneralTopCode, but the SystemParamValue path passes Precincts
                // through QueParamPrecinct.
                dt = new SystemParamValue().QueParamPrecinct(PublicFuction.CNullToInt64(dataCode), Precincts);
                FmtDataTable(dt, dataValue);
                paramFlag = true;
            }
            //继续查询单据数据
            String sqlstr = "SELECT " + dataText + ",RTRIM(LTRIM(" + dataValue + ")) AS " + dataValue + " FROM " + tableName + " WHERE 1=1 And PrecinctID in(" + Precincts + ") ";
            if (dataTerm != null)
                sqlstr = sqlstr + " And " + dataTerm + "='" + SqlQuote(dataCode) + "'";
            // Precincts is inserted as the raw IN list; for example, "1,4" gives "PrecinctID
            // in(1,4)". An empty string leaves "in()", the query fails, and the failure is caught
            // below.
            if (onlyTop)
            {
                sqlstr += " AND (fatherParamTypeID IS NULL OR fatherParamValueID = 0)";
            }
            // Unlike the other GeneralTopCode, this has no system_style case, so that table gets
            // no extra filter here.
            switch (tableName.ToLower())
            {
                case "system_paramvalue":
                    sqlstr = sqlstr + " And Status=1 Order By OrderID ";
                    break;
                case "system_department":
                    sqlstr = sqlstr + " Order By OrderStr ";
                    break;
                case "system_roles":
                    sqlstr = sqlstr + " Order By OrderID ";
                    break;
            }
            try
            {


                if (paramFlag == false)
                    new Database().ExecuteDataset(sqlstr, null, dt);
                ddlTmp.DataMember = tableName;
                ddlTmp.DataSource = dt;
                ddlTmp.DataTextField = dataText;
                ddlTmp.DataValueField = dataValue;
                ddlTmp.DataBind();
                if (ddlTmp is CheckBoxList || ddlTmp is RadioButtonList)
                {
                    string Values = "";
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        Values = Values + dt.Rows[i][dataValue].ToString() + ",";

                    }
                    ddlTmp.Attributes["value"] = Values.Length > 0 ? Values.Substring(0, Values.Length - 1) : Values;
                }
                if (ddlTmp is DropDownList)
                {
                    ddlTmp.Items.Add(new ListItem("---请选择---", "0"));
                    ddlTmp.SelectedIndex = ddlTmp.Items.Count - 1;
                }
            }
            catch
            {
                // Failures are handled as in the other GeneralTopCode: a message is shown, and no
                // prompt is appended.
                PublicFuction.PopMsg("系统警告查询通用代码绑定数据出错！");
            }
        }
    }
}

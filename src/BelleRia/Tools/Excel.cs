/*
 * Moves tabular data between Excel or text files and DataTables, and streams DataTables back to
 * the browser as .xls workbooks. Reading uses either Aspose.Cells (first worksheet, first row as
 * headers) or an OLE DB query on one sheet; a GB18030 text loader builds a fixed four-column
 * table. Exports build an Aspose workbook, often reshaped first by FormatData: FormatColumns reads
 * the jzr_Grid_Format request field into parallel name, value and format arrays, and GetTable
 * turns them into string columns. Every export writes to HttpContext.Current.Response, so these
 * methods need a live HTTP request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using System.Data.OleDb;
using Aspose.Cells;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.Web;
using BelleRia.Base;
namespace BelleRia.Tools
{
    /// <summary>
    /// Excel操作工具
    /// </summary>
    public class Excel
    {
        /// <summary>
        /// Maps 1-based column numbers to letters; ExportExcelByRows passes numbers to Enum.GetName
        /// to build header addresses such as A1 or AB1. There is no member for 0, so GetName
        /// returns null for it.
        /// </summary>
        public enum NumberToLetter
        {
            A = 1,
            B = 2,
            C = 3,
            D = 4,
            E = 5,
            F = 6,
            G = 7,
            H = 8,
            I = 9,
            J = 10,
            K = 11,
            L = 12,
            M = 13,
            N = 14,
            O = 15,
            P = 16,
            Q = 17,
            R = 18,
            S = 19,
            T = 20,
            U = 21,
            V = 22,
            W = 23,
            X = 24,
            Y = 25,
            Z = 26
        }

        public Excel()
        {
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="FilePath">路径</param>
        /// <param name="SheetName">表名</param>
        /// <returns></returns>
        public DataTable Load(string FilePath, string SheetName)
        {
            // Reads the first worksheet through Aspose.Cells; the result does not depend on
            // SheetName.
            return LoadFromExcel(FilePath);
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="FilePath">路径</param>
        /// <param name="SheetName">表名</param>
        /// <returns></returns>
        public DataTable LoadNew(string FilePath, string SheetName)
        {
            DataTable dt = new DataTable();
            // The ACE provider with IMEX=1 has the driver read mixed-type columns as text;
            // FilePath becomes the data source as given.
            string connStr = "Provider=Microsoft.ACE.OLEDB.12.0;Extended Properties='Excel 8.0;IMEX=1';Data Source=" + FilePath;
            OleDbConnection Conn = new OleDbConnection(connStr);
            // With no sheet given, the connection is opened early to read the schema, and the name
            // of the last TABLE row is used.
            if (SheetName.Length == 0)
            {
                Conn.Open();
                DataTable dtExcelSchema = Conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                if (dtExcelSchema.Rows.Count > 0)
                {
                    SheetName = dtExcelSchema.Rows[dtExcelSchema.Rows.Count - 1]["TABLE_NAME"].ToString();
                    if (SheetName != null && SheetName.IndexOf('$') > 0)
                    {
                        // Cuts a name such as 'Sheet1$Print_Area' to 'Sheet1$', keeping the dollar
                        // sign that marks a worksheet in OLE DB Excel queries; a '$' in first
                        // position is left alone.
                        SheetName = SheetName.Substring(0, SheetName.IndexOf('$') + 1);
                    }
                }
            }
            // Fallback when the schema listed no tables.
            if (SheetName.Length == 0)
            {
                SheetName = "Sheet1$";
            }
            OleDbCommand cmd = new OleDbCommand("SELECT * FROM [" + SheetName + "]", Conn);
            OleDbDataAdapter ada = new OleDbDataAdapter(cmd);
            // Fill opens the connection itself if it is still closed and returns it to the state
            // it found it in; Close covers the schema path, where it was opened above.
            ada.Fill(dt);
            Conn.Close();
            return dt;
        }


        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="FilePath">路径</param>
        /// <param name="connStr">连接字符串</param>
        /// <param name="SheetName">表名</param>
        /// <returns></returns>
        public DataTable Load(string FilePath, string connStr, string SheetName)
        {
            // Same steps as LoadNew, but the connection comes entirely from the caller's connStr.
            DataTable dt = new DataTable();
            OleDbConnection Conn = new OleDbConnection(connStr);
            if (SheetName.Length == 0)
            {
                Conn.Open();
                DataTable dtExcelSchema = Conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                if (dtExcelSchema.Rows.Count > 0)
                {
                    SheetName = dtExcelSchema.Rows[dtExcelSchema.Rows.Count - 1]["TABLE_NAME"].ToString();
                    if (SheetName != null && SheetName.IndexOf('$') > 0)
                    {
                        SheetName = SheetName.Substring(0, SheetName.IndexOf('$') + 1);
                    }
                }
            }
            if (SheetName.Length == 0)
            {
                SheetName = "Sheet1$";
            }
            OleDbCommand cmd = new OleDbCommand("SELECT * FROM [" + SheetName + "]", Conn);
            OleDbDataAdapter ada = new OleDbDataAdapter(cmd);
            ada.Fill(dt);
            Conn.Close();
            return dt;
        }

        /// <summary>
        /// 从Excel文件读取数据
        /// </summary>
        /// <param name="FileName">Excel文件名</param>
        /// <returns></returns>
        public DataTable LoadFromExcel(string FileName)
        {
            Workbook wk = new Workbook();
            wk.Open(FileName);
            Worksheet sheet = wk.Worksheets[0];
            DataTable dt = new DataTable();
            // Exports from cell (0,0) across MaxRow+1 rows and MaxColumn+1 columns, which is the
            // whole used range because MaxRow and MaxColumn are zero-based indexes; true takes row
            // 0 as the column names.
            dt = sheet.Cells.ExportDataTable(0, 0, sheet.Cells.MaxRow + 1, sheet.Cells.MaxColumn + 1, true);
            return dt;
        }

        /// <summary>
        /// Parses a comma-separated text file. Lines with fewer than eight fields are treated as
        /// headers whose field 2 sets the date for the detail lines after them; other lines supply
        /// card number (field 4), amount (field 10) and result (field 23).
        /// </summary>
        public DataTable LoadFromTxt(string FileName)
        {
            DataTable dt = new DataTable();
            // The filter 1<>1 returns no rows; the query runs only so dt gets the four named
            // columns.
            DataSource.Query("select '' As 银行卡号,'' As 报盘日期, '' As 回盘金额,'' As 回盘结果  \nWhere 1<>1 ", null, dt);

            // GB18030 is used so Chinese text in the file decodes into the right characters.
            StreamReader sr = new StreamReader(FileName, System.Text.Encoding.GetEncoding("GB18030"));
            String line;
            String 报盘日期 = String.Empty;
            while ((line = sr.ReadLine()) != null)
            {
                string[] data = line.Split(',');
                if (data.Length < 8)
                {
                    // The date is kept until the next short line, so a header line must come
                    // before the detail lines it applies to.
                    报盘日期 = data[2];
                    continue;
                }
                DataRow dr = dt.NewRow();
                dr["银行卡号"] = data[4];
                dr["报盘日期"] = 报盘日期;
                dr["回盘金额"] = data[10];
                dr["回盘结果"] = data[23];
                dt.Rows.Add(dr);
            }
            sr.Close();
            return dt;
        }


        /// <summary>
        /// 导出Excel文档
        /// </summary>
        /// <param name="dt">数据表</param>
        /// <param name="FileName">保存的文件名[不需要带扩展名]</param>
        public void ToExcelFast(DataTable dt, string FileName)
        {
            // The sheet name is taken before the extension is added.
            string WoekSheetName = FileName;
            // Appends .xls unless '.xls' occurs after the first character, in any case: 'report'
            // becomes 'report.xls', 'report.XLS' stays.
            if (FileName.ToLower().IndexOf(".xls") <= 0)
                FileName += ".xls";
            Workbook wk = new Workbook();
            Worksheet worksheet = wk.Worksheets[0];
            Cells cells = worksheet.Cells;
            // The header style starts from A1's current style and is set on one row-0 cell per
            // DataTable column; ImportDataTable then writes the column names into that row because
            // of its true argument.
            Style style0 = cells["A1"].GetStyle();
            style0.Pattern = BackgroundType.Solid;
            style0.ForegroundColor = Color.Gray;
            style0.BackgroundColor = Color.Gray;
            style0.Font.Color = Color.White;

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                cells[0, i].SetStyle(style0);
            }

            worksheet.Cells.ImportDataTable(dt, true, "A1");
            // Fitting runs after the import so widths reflect the data.
            worksheet.AutoFitColumns();

            // Encoding happens after the sheet name was taken, so only the download name is
            // percent-encoded.
            FileName = ToHexString(FileName);
            // Hyphens are removed from the sheet name, e.g. 'sales-2' becomes 'sales2'.
            worksheet.Name = WoekSheetName.Replace("-", "");
            // Streams an Excel 2003 file into the current response.
            wk.Save(FileName, SaveType.OpenInExcel, FileFormatType.Excel2003, System.Web.HttpContext.Current.Response);
        }
        /// <summary>
        /// 导出Excel文档
        /// </summary>
        /// <param name="dt">数据表</param>
        /// <param name="FileName">保存的文件名[不需要带扩展名]</param>
        public void ToExcelFast(System.Web.UI.HtmlControls.HtmlForm Cons, DataTable dt, string FileName)
        {
            ToExcelFast(dt, FileName);
        }
        /// <summary>
        /// 导出Excel文档
        /// </summary>
        /// <param name="dt">数据表</param>
        /// <param name="FileName">保存的文件名[不需要带扩展名]</param>
        public void ToExcelNew(System.Web.UI.HtmlControls.HtmlForm Cons, DataTable dt, string FileName)
        {
            // Reshapes columns from the jzr_Grid_Format request field, then exports with rows
            // split across sheets.
            ToExcelFastNew(Cons, FormatData(dt), FileName);
        }
        /// <summary>
        /// 导出Excel文档
        /// </summary>
        /// <param name="dt">数据表</param>
        /// <param name="FileName">保存的文件名[不需要带扩展名]</param>
        public void ToExcelFastNew(System.Web.UI.HtmlControls.HtmlForm Cons, DataTable dt, string FileName)
        {
            string WoekSheetName = FileName;
            if (FileName.ToLower().IndexOf(".xls") <= 0)
            {
                FileName += ".xls";
            }
            Workbook wk = new Workbook();
            int RowCount = dt.Rows.Count;
            // Sheet count is RowCount/65535 rounded up: 70000 rows give 1, plus 1 for the 4465
            // left over, so 2 sheets. With zero rows the loop does not run and the workbook keeps
            // its one empty default sheet. 65535 data rows plus a header fill the 65536 rows of an
            // Excel 2003 sheet.
            int WorksheetCount = RowCount / 65535;
            if (RowCount % 65535 > 0)
            {
                WorksheetCount++;
            }
            for (int i = 0; i < WorksheetCount; i++)
            {
                int SheetIndex = i + 1;
                // Sheets are named after the file name with a 1-based suffix, e.g. 'orders_1',
                // 'orders_2'.
                string WorkSheetExec = WoekSheetName + "_" + SheetIndex;
                int num = 0;
                // A new workbook starts with one sheet at index 0; later pages add a sheet and use
                // the index Add returns.
                if (i > 0)
                {
                    num = wk.Worksheets.Add();
                }
                Worksheet worksheet = wk.Worksheets[num];
                Cells cells = worksheet.Cells;
                Style style0 = cells["A1"].GetStyle();
                style0.Pattern = BackgroundType.Solid;
                style0.ForegroundColor = Color.Gray;
                style0.BackgroundColor = Color.Gray;
                // Page i of the rows; for a table of at most 65535 rows this is dt itself.
                DataTable FillDt = GetDtByIndex(i, 65535, dt);
                worksheet.Cells.ImportDataTable(FillDt, true, "A1");
                worksheet.Name = WorkSheetExec.Replace("-", "");
            }

            FileName = ToHexString(FileName);
            wk.Save(FileName, SaveType.OpenInExcel, FileFormatType.Excel2003, System.Web.HttpContext.Current.Response);
        }

        /// <summary>
        /// 分批获取数据
        /// </summary>
        /// <param name="StartIndex">页索引</param>
        /// <param name="PageSize">每页行数</param>
        /// <param name="dtResult">数据表</param>
        private DataTable GetDtByIndex(int StartIndex, int PageSize, DataTable dtResult)
        {
            int RowCount = dtResult.Rows.Count;
            // Page StartIndex covers rows from PageSize*StartIndex up to but not including
            // PageSize*(StartIndex+1). Example: PageSize 65535, StartIndex 1, 70000 rows gives
            // rows 65535 to 69999, 4465 rows.
            int StartRow = PageSize * StartIndex;
            int CLEndRow = PageSize * (StartIndex + 1);
            // A table that fits in one page is returned as is, not copied, whatever StartIndex is.
            if (RowCount <= PageSize)
            {
                return dtResult;
            }
            else
            {
                // Clone copies the columns but no rows; ImportRow then copies each row's values
                // and state.
                DataTable dt = dtResult.Clone();
                // An always-true filter returns every row as an array indexed by position; the
                // loop stops at the last row.
                DataRow[] dr = dtResult.Select("1=1");
                int EndRow = CLEndRow;
                for (int i = StartRow; i < EndRow; i++)
                {
                    if (i < RowCount)
                    {
                        dt.ImportRow(dr[i]);
                    }
                    else
                    {
                        break;
                    }
                }
                return dt;
            }
        }
        /// <summary>
        /// 导出Excel文档
        /// </summary>
        /// <param name="dt">数据表</param>
        /// <param name="FileName">保存的文件名[不需要带扩展名]</param>
        public void ToExcel(System.Web.UI.HtmlControls.HtmlForm Cons, DataTable dt, string FileName)
        {
            // Reshapes via the request format, then writes one sheet with a styled header.
            ToExcelFast(Cons, FormatData(dt), FileName);
        }
        /// <summary>
        /// 导出Excel文档
        /// </summary>
        /// <param name="dt">数据表</param>
        /// <param name="FileName">保存的文件名[不需要带扩展名]</param>
        /// <param name="DelColName">过滤的列名</param>
        public void ToExcel(System.Web.UI.HtmlControls.HtmlForm Cons, DataTable dt, string FileName, string[] DelColName)
        {
            // Columns named in DelColName are blanked out of the format list so they do not appear
            // in the export.
            ToExcelFast(Cons, FormatData(dt, DelColName), FileName);
        }
        /// <summary>
        /// 根据接收的Request格式化类型
        /// </summary>
        /// <param name="Condition"></param>
        /// <param name="FileName"></param>
        public void FormatRequest(ref string Condition, ref string FileName)
        {
            // Overrides the caller's defaults from request fields: Condition whenever
            // jzr_Grid_Condition is present, even if empty, and FileName only when
            // jzr_Grid_FileName is non-empty.
            HttpRequest request = HttpContext.Current.Request;
            Condition = request["jzr_Grid_Condition"] != null ? request["jzr_Grid_Condition"].ToString() : Condition;
            FileName = request["jzr_Grid_FileName"] != null && !string.IsNullOrEmpty(request["jzr_Grid_FileName"].ToString()) ? request["jzr_Grid_FileName"].ToString() : FileName;
        }

        /// <summary>
        /// 根据接收的Request格式化类型
        /// </summary>
        /// <param name="Columns"></param>
        /// <param name="Values"></param>
        /// <param name="Formats"></param>
        public void FormatColumns(out string[] Columns, out string[] Values, out string[] Formats)
        {
            HttpRequest request = HttpContext.Current.Request;
            // The field holds entries split on PublicFunction.ars; Str2HashTable parses each
            // entry, whose N, V and F keys give the column name, source value and format.
            string temp = request["jzr_Grid_Format"] != null ? request["jzr_Grid_Format"].ToString() : string.Empty;
            string[] f_arr = temp.Split(PublicFunction.ars);
            StringBuilder sbheader = new StringBuilder();
            StringBuilder sbvalue = new StringBuilder();
            StringBuilder sbformat = new StringBuilder();
            for (int i = 0; i < f_arr.Length; i++)
            {
                string fi = f_arr[i].Trim();
                if (string.IsNullOrEmpty(fi))
                    continue;
                Hashtable hs = PublicFunction.Str2HashTable(fi);
                // Entries without a non-blank N are dropped along with their V and F, so the three
                // arrays stay aligned.
                if (hs["N"] == null || string.IsNullOrEmpty(hs["N"].ToString().Trim()))
                    continue;
                string n = hs["N"].ToString().Trim();
                string v = hs["V"] != null && !string.IsNullOrEmpty(hs["V"].ToString()) ? hs["V"].ToString().Trim() : string.Empty;
                string f = hs["F"] != null && !string.IsNullOrEmpty(hs["F"].ToString()) ? hs["F"].ToString().Trim() : string.Empty;
                sbheader.Append(n + PublicFunction.ars.ToString());
                sbvalue.Append(v + PublicFunction.ars.ToString());
                sbformat.Append(f + PublicFunction.ars.ToString());
            }
            // Each part was followed by the separator, so each array ends with one extra empty
            // element; with no entries each array is a single empty string, which FormatData
            // checks for.
            Columns = sbheader.ToString().Split(PublicFunction.ars);
            Values = sbvalue.ToString().Split(PublicFunction.ars);
            Formats = sbformat.ToString().Split(PublicFunction.ars);
        }
        /// <summary>
        /// 格式化数据
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public DataTable FormatData(DataTable dt)
        {
            string[] Columns;
            string[] Values;
            string[] Formats;
            FormatColumns(out Columns, out Values, out Formats);
            // No format entries: the table is returned unchanged.
            if (Columns.Length == 1 && string.IsNullOrEmpty(Columns[0]))
                return dt;
            return GetTable(dt, Columns, Values, Formats);
        }
        /// <summary>
        /// 格式化数据
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public DataTable FormatData(DataTable dt, string[] DelColName)
        {
            string[] Columns;
            string[] Values;
            string[] Formats;
            FormatColumns(out Columns, out Values, out Formats);
            if (Columns.Length == 1 && string.IsNullOrEmpty(Columns[0]))
                return dt;
            // Deleted columns become empty names, which GetTable skips, while Values and Formats
            // keep their positions.
            return GetTable(dt, GetRewriteColName(Columns, DelColName), Values, Formats);
        }
        /// <summary>
        /// 过滤列名
        /// </summary>
        /// <param name="AllColName">全部列名</param>
        /// <param name="DelColName">过滤的列名</param>
        /// <returns></returns>
        private string[] GetRewriteColName(string[] AllColName, string[] DelColName)
        {
            List<string> list = new List<string>();
            foreach (string col in AllColName)
            {
                // Keeps the array length by replacing a matched name with an empty string instead
                // of removing it, so index j still matches Values[j] and Formats[j]. Matching is
                // exact and case-sensitive.
                list.Add(((IList)DelColName).Contains(col) ? string.Empty : col);
            }
            return list.ToArray();
        }
        /// <summary>
        /// 显示结果
        /// </summary>
        /// <param name="Columns"></param>
        /// <param name="Values"></param>
        /// <param name="Formats"></param>
        public DataTable GetTable(DataTable dt, string[] Columns, string[] Values, string[] Formats)
        {
            // Builds a new all-string table with one column per non-empty name, in Columns order;
            // a repeated name makes Columns.Add throw.
            DataTable dtn = new DataTable();
            for (int j = 0; j < Columns.Length; j++)
            {
                string fj = Columns[j];
                if (!string.IsNullOrEmpty(fj))
                    dtn.Columns.Add(new DataColumn(fj, Type.GetType("System.String")));
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dtn.NewRow();
                for (int j = 0; j < Columns.Length; j++)
                {
                    string fj = Columns[j];
                    string vj = Values[j];
                    string f = Formats[j];
                    if (string.IsNullOrEmpty(fj))
                        continue;
                    switch (fj)
                    {
                        // Columns named 序, # or 序号 get a 1-based row number instead of data.
                        case "序":
                        case "#":
                        case "序号":
                            dr[fj] = (i + 1);
                            break;
                        default:
                            // A non-empty format goes through GetFormat with the comma-separated V
                            // list as arguments; otherwise V names one source column read through
                            // GetDataRow, and an empty V gives an empty cell. Example: V
                            // 'First,Last' with F '{0} {1}' gives 'Ann Lee'.
                            dr[fj] = !string.IsNullOrEmpty(f) ? GetFormat(f, vj.Split(','), dt.Rows[i]) : (string.IsNullOrEmpty(vj) ? string.Empty : GetDataRow(dt.Rows[i], vj));
                            break;
                    }

                }
                dtn.Rows.Add(dr);
            }
            return dtn;
        }
        /// <summary>
        /// 演示页面
        /// </summary>
        /// <param name="dt">数据集</param>
        /// <param name="en">数据库字段集</param>
        /// <param name="cn">数据预览中文字段集</param>
        /// <returns></returns>
        public DataTable GetTable(DataTable dt, List<string> en, List<string> cn)
        {
            // Renames in place, walking from the last column down so a removal never shifts a
            // column still to be visited. A column whose name is in en takes the cn name at the
            // same index; any other column is removed.
            for (int i = dt.Columns.Count - 1; i >= 0; i--)
            {
                int Index = en.IndexOf(dt.Columns[i].ColumnName);
                if (Index >= 0)
                {
                    dt.Columns[i].ColumnName = cn[Index];
                }
                else
                {
                    dt.Columns.Remove(dt.Columns[i]);
                }
            }
            // Then orders columns as in cn; every cn name must exist in dt by now, since the name
            // indexer returns null for a missing column.
            for (int i = 0; i < cn.Count; i++)
            {
                dt.Columns[cn[i]].SetOrdinal(i);
            }
            return dt;
        }
        /// <summary>
        /// 格式化
        /// </summary>
        /// <param name="Format"></param>
        /// <param name="Values"></param>
        /// <param name="dr"></param>
        /// <returns></returns>
        protected string GetFormat(string Format, string[] Values, DataRow dr)
        {
            // A single empty value returns the format as literal text with no placeholders filled.
            if (Values.Length == 1 && string.IsNullOrEmpty(Values[0]))
                return Format;
            // A trailing comma gives an empty last element that is not counted: 'A,B,' splits into
            // three elements and selects case 2. More than five values falls to default and
            // returns Format unchanged.
            switch (string.IsNullOrEmpty(Values[Values.Length - 1]) ? Values.Length - 1 : Values.Length)
            {
                case 1:
                    return string.Format(Format, GetDataRow(dr, Values[0]));
                case 2:
                    return string.Format(Format, GetDataRow(dr, Values[0]), GetDataRow(dr, Values[1]));
                case 3:
                    return string.Format(Format, GetDataRow(dr, Values[0]), GetDataRow(dr, Values[1]), GetDataRow(dr, Values[2]));
                case 4:
                    return string.Format(Format, GetDataRow(dr, Values[0]), GetDataRow(dr, Values[1]), GetDataRow(dr, Values[2]), GetDataRow(dr, Values[3]));
                case 5:
                    return string.Format(Format, GetDataRow(dr, Values[0]), GetDataRow(dr, Values[1]), GetDataRow(dr, Values[2]), GetDataRow(dr, Values[3]), GetDataRow(dr, Values[4]));
                default:
                    return Format;
            }
        }
        /// <summary>
        /// 获取获取的值
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="Column"></param>
        /// <returns></returns>
        public object GetDataRow(DataRow dr, string Column)
        {
            // DateTime values become text at the shortest precision that loses nothing: midnight
            // shows only yyyy-MM-dd, whole minutes drop seconds (14:30:00 gives yyyy-MM-dd HH:mm),
            // and 14:30:15 keeps them. An empty date text is returned as is. A missing column
            // gives an empty string, and other values are returned unformatted.
            if (dr.Table.Columns.Contains(Column) && dr.Table.Columns[Column].DataType.Name.Equals("DateTime"))
            {
                if (PublicFuction.CNullToDate(dr[Column], "HH:mm:ss").Equals("00:00:00") || PublicFuction.CNullToDate(dr[Column], "yyyy-MM-dd").Equals(string.Empty))
                    return PublicFuction.CNullToDate(dr[Column], "yyyy-MM-dd");
                else if (PublicFuction.CNullToDate(dr[Column], "ss").Equals("00")) return PublicFuction.CNullToDate(dr[Column], "yyyy-MM-dd HH:mm");
                else
                    return PublicFuction.CNullToDate(dr[Column], "yyyy-MM-dd HH:mm:ss");
            }
            else
                return dr.Table.Columns.Contains(Column) ? dr[Column] : string.Empty;
        }
        #region 、工具类
        /// <summary>
        /// 转换成16进制
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string ToHexString(string s)
        {
            // Percent-encodes a file name for the download: characters NeedToEncode rejects become
            // their UTF-8 bytes in hex, e.g. a space gives %20 and é gives %c3%a9, while all
            // others are kept.
            char[] chars = s.ToCharArray();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < chars.Length; i++)
            {
                bool needToEncode = NeedToEncode(chars[i]);
                if (needToEncode)
                {
                    string encodedString = ToHexString(chars[i]);
                    sb.Append(encodedString);
                }
                else
                {
                    sb.Append(chars[i]);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 是否需要转换
        /// </summary>
        /// <param name="chr"></param>
        /// <returns></returns>
        private static bool NeedToEncode(char chr)
        {
            // ASCII letters, digits and these marks pass through; everything above 127 and any
            // other ASCII, such as space, '/', '%' or '#', is encoded.
            string reservedChars = "$-_.+!*'(),@=&";
            if (chr > 127)
                return true;
            if (char.IsLetterOrDigit(chr) || reservedChars.IndexOf(chr) >= 0)
                return false;

            return true;

        }
        /// <summary>
        /// 转换成16进制
        /// </summary>
        /// <param name="chr"></param>
        /// <returns></returns>
        private static string ToHexString(char chr)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] encodedBytes = utf8.GetBytes(chr.ToString());
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < encodedBytes.Length; i++)
            {
                // Convert.ToString with base 16 gives lowercase hex digits.
                sb.AppendFormat("%{0}", Convert.ToString(encodedBytes[i], 16));
            }
            return sb.ToString();
        }
        #endregion
        #region 导出【本地及服务器端】
        /// <summary>
        /// 导出【本地及服务器端】
        /// </summary>
        /// <param name="dt">数据源</param>
        /// <param name="sheetNum">每页几条数据</param>
        /// <param name="dic">Excel列名=数据字段（中文，英文）</param>
        /// <param name="sheetName">Excel标题</param>
        /// <param name="TotalArr">需要纵向计算列</param>
        public void ExportExcelByRows(DataTable dt, int sheetNum, Dictionary<string, string> dic, string sheetName, string[] TotalArr)
        {
            Workbook excel = new Workbook();
            // Sheet count is rows divided by sheetNum rounded up, at least 1: 250 rows with
            // sheetNum 100 give 3 sheets, and 0 rows give one sheet with headers only.
            int Decided = Math.Max(1, Convert.ToInt32(Math.Ceiling(Convert.ToDouble(dt.Rows.Count) / sheetNum)));
            for (int k = 1; k <= Decided; k++)
            {
                Cells cells;
                Worksheet sheet;
                // The first page renames the default sheet; later pages add sheets named sheetName
                // plus the page number, e.g. 'Report2', 'Report3'.
                if (k == 1)
                {
                    sheet = excel.Worksheets[0];
                    sheet.Name = sheetName;
                }
                else
                {
                    sheet = excel.Worksheets.Add(sheetName + k);
                }
                cells = sheet.Cells;
                int cellsBeginNum = 1;
                int cellsPreixNum = 1;
                int _cellsBeginNum = 0;
                string cellsStart = string.Empty;
                // Writes dic keys as row-1 headers, columns 1 to 26 as A to Z, then with a prefix
                // letter. Trace: at 27 cellsPreixNum is 27, so it resets to 1 and the prefix
                // becomes 1, giving AA1; 28 gives AB1; at 53 it resets again with prefix 2, giving
                // BA1. FillCellData walks dic.Values, which come in the same order as Keys, so
                // each header sits above its field.
                foreach (string title in dic.Keys)
                {
                    if (cellsBeginNum <= 26)
                    {
                        cellsStart = System.Enum.GetName(typeof(NumberToLetter), cellsBeginNum) + "1";
                        cells[cellsStart].PutValue(title);
                    }
                    if (cellsBeginNum > 26)
                    {
                        if (cellsPreixNum > 26)
                        {
                            cellsPreixNum = 1;
                            _cellsBeginNum++;
                        }
                        cellsStart = System.Enum.GetName(typeof(NumberToLetter), _cellsBeginNum) + System.Enum.GetName(typeof(NumberToLetter), cellsPreixNum) + "1";
                        cells[cellsStart].PutValue(title);
                    }
                    cellsBeginNum++;
                    cellsPreixNum++;
                }
                Style style0 = cells["A1"].GetStyle();
                style0.Pattern = BackgroundType.Solid;
                style0.ForegroundColor = Color.Gray;
                style0.BackgroundColor = Color.Gray;
                style0.Font.Color = Color.White;
                // The header style goes on the first dic.Count cells of row 0.
                for (int i = 0; i < dic.Count; i++)
                {
                    cells[0, i].SetStyle(style0);
                }

                // A page is copied out only when the data needs more than one sheet: page k holds
                // rows (k-1)*sheetNum up to k*sheetNum, cut at the row count; otherwise the one
                // sheet takes dt whole.
                if (dt.Rows.Count > sheetNum)
                {
                    DataTable _dt = new DataTable();
                    _dt = dt.Clone();
                    int beginNum = (k - 1) * sheetNum;
                    int endNum = k * sheetNum;
                    for (int i = beginNum; i < (endNum > dt.Rows.Count ? dt.Rows.Count : endNum); i++)
                    {
                        DataRow _dr = dt.Rows[i];
                        _dt.ImportRow(_dr);
                    }
                    cells = FillCellData(_dt, cells, dic, TotalArr);
                    sheet.AutoFitColumns();
                    _dt.Dispose();
                }
                else
                {
                    cells = FillCellData(dt, cells, dic, TotalArr);
                    sheet.AutoFitColumns();
                }
            }
            // The file name is URL-encoded as UTF-8 with .xls added, and the file is sent with
            // SaveType.OpenInBrowser.
            excel.Save(HttpUtility.UrlEncode(sheetName, System.Text.Encoding.UTF8) + ".xls", FileFormatType.Excel2003, SaveType.OpenInBrowser, HttpContext.Current.Response);
        }
        #endregion
        #region 数据转换【导出】
        /// <summary>
        /// 导出操作数据列表
        /// </summary>
        /// <param name="dt">数据源</param>
        /// <param name="cells">excel单元格</param>
        /// <param name="dic">Excel列名=数据字段</param>
        /// <param name="TotalArr">需要纵向计算列</param>
        /// <returns></returns>
        public Cells FillCellData(DataTable dt, Cells cells, Dictionary<string, string> dic, string[] TotalArr)
        {
            // Data starts at row 1 below the headers; each dic value names a source column and is
            // written at position nums in dic order.
            for (int row = 0; row < dt.Rows.Count; row++)
            {
                int nums = 0;
                foreach (string _title in dic.Values)
                {
                    object oval = dt.Columns.Contains(_title) ? dt.Rows[row][_title] : null;
                    // A field missing from dt leaves its cell empty, but nums still advances so
                    // later fields stay under their headers.
                    if (dt.Columns.Contains(_title))
                    {
                        Type type = dt.Columns[_title].DataType;
                        // decimal, double and float columns are stored as numeric cells through
                        // CNullToDec and double; other types are written as text from CNullToStr.
                        if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
                        {
                            cells[row + 1, nums].PutValue(Convert.ToDouble(PublicFuction.CNullToDec(oval)));
                        }
                        else
                        {
                            cells[row + 1, nums].PutValue(PublicFuction.CNullToStr(oval));
                        }
                    }
                    nums++;
                }

                #region 导出列求和
                // After the last data row, the TotalArr columns' values from that same row go one
                // column past the data, leaving a blank column: with three fields nums is 3, so
                // the first goes to column index 4. An empty table writes nothing.
                if (TotalArr.Length != 0 && row + 1 == dt.Rows.Count)
                {
                    for (int i = 0; i < TotalArr.Length; i++)
                    {
                        cells[row + 1, nums + i + 1].PutValue(PublicFuction.CNullToStr(dt.Rows[row][TotalArr[i]]), true);
                    }
                }
                #endregion
            }
            return cells;
        }
        #endregion
    }
}

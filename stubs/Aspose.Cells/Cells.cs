// Stands in for Aspose.Cells (a paid library that can't be had here): only the members that
// BelleRia.Tools.Excel and PublicFunction.Excel2DataS call, doing the work with NPOI.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Web;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells
{
    public enum SaveType { OpenInExcel, OpenInBrowser }
    public enum FileFormatType { Excel2003 }
    public enum BackgroundType { None, Solid }

    public class Workbook
    {
        internal IWorkbook Book;
        readonly Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();

        public Workbook()
        {
            Book = new HSSFWorkbook();
            Book.CreateSheet("Sheet1");
        }

        /// <summary>Reads an .xls or .xlsx file.</summary>
        public void Open(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                Book = WorkbookFactory.Create(fs);
            styles.Clear();
        }

        public WorksheetCollection Worksheets { get { return new WorksheetCollection(this); } }

        public void Save(string fileName, SaveType saveType, FileFormatType format, HttpResponse response)
        {
            // The format argument is ignored: the stub writes the book in its own format (.xls
            // when new, or whatever Open read). Aspose.Cells instead saves in the FileFormatType
            // requested.
            MemoryStream ms = new MemoryStream();
            Book.Write(ms);
            response.Clear();
            response.ContentType = "application/vnd.ms-excel";
            response.AddHeader("Content-Disposition", (saveType == SaveType.OpenInExcel ? "attachment" : "inline") + "; filename=" + fileName);
            response.BinaryWrite(ms.ToArray());
        }

        public void Save(string fileName, FileFormatType format, SaveType saveType, HttpResponse response)
        {
            Save(fileName, saveType, format, response);
        }

        internal ICellStyle GetCellStyle(Style s)
        {
            string key = s.Pattern + "|" + s.ForegroundColor.ToArgb() + "|" + s.BackgroundColor.ToArgb() + "|" + s.Font.Color.ToArgb() + "|" + s.Format;
            ICellStyle st;
            if (styles.TryGetValue(key, out st)) return st;
            st = Book.CreateCellStyle();
            if (s.Format != null) st.DataFormat = Book.CreateDataFormat().GetFormat(s.Format);
            IFont font = Book.CreateFont();
            if (s.Pattern == BackgroundType.Solid) st.FillPattern = FillPattern.SolidForeground;
            HSSFWorkbook hb = Book as HSSFWorkbook;
            if (hb != null)
            {
                HSSFPalette pal = hb.GetCustomPalette();
                st.FillForegroundColor = pal.FindSimilarColor(s.ForegroundColor.R, s.ForegroundColor.G, s.ForegroundColor.B).Indexed;
                st.FillBackgroundColor = pal.FindSimilarColor(s.BackgroundColor.R, s.BackgroundColor.G, s.BackgroundColor.B).Indexed;
                font.Color = pal.FindSimilarColor(s.Font.Color.R, s.Font.Color.G, s.Font.Color.B).Indexed;
            }
            else
            {
                ((XSSFCellStyle)st).SetFillForegroundColor(new XSSFColor(new byte[] { s.ForegroundColor.R, s.ForegroundColor.G, s.ForegroundColor.B }));
                ((XSSFCellStyle)st).SetFillBackgroundColor(new XSSFColor(new byte[] { s.BackgroundColor.R, s.BackgroundColor.G, s.BackgroundColor.B }));
                ((XSSFFont)font).SetColor(new XSSFColor(new byte[] { s.Font.Color.R, s.Font.Color.G, s.Font.Color.B }));
            }
            st.SetFont(font);
            styles[key] = st;
            return st;
        }
    }

    public class WorksheetCollection
    {
        readonly Workbook wb;
        internal WorksheetCollection(Workbook wb) { this.wb = wb; }

        public Worksheet this[int index] { get { return new Worksheet(wb, wb.Book.GetSheetAt(index)); } }

        /// <summary>Adds a sheet and returns its index.</summary>
        public int Add()
        {
            wb.Book.CreateSheet("Sheet" + (wb.Book.NumberOfSheets + 1));
            return wb.Book.NumberOfSheets - 1;
        }

        public Worksheet Add(string sheetName)
        {
            return new Worksheet(wb, wb.Book.CreateSheet(sheetName));
        }
    }

    public class Worksheet
    {
        readonly Workbook wb;
        internal readonly ISheet Sheet;
        internal Worksheet(Workbook wb, ISheet sheet) { this.wb = wb; Sheet = sheet; }

        public Cells Cells { get { return new Cells(wb, Sheet); } }

        public string Name
        {
            get { return Sheet.SheetName; }
            set { wb.Book.SetSheetName(wb.Book.GetSheetIndex(Sheet), value); }
        }

        /// <summary>Sets each column's width to its longest text (CJK characters count double).</summary>
        public void AutoFitColumns()
        {
            Dictionary<int, int> widths = new Dictionary<int, int>();
            DataFormatter fmt = new DataFormatter(CultureInfo.InvariantCulture);
            for (int r = Sheet.FirstRowNum; r <= Sheet.LastRowNum; r++)
            {
                IRow row = Sheet.GetRow(r);
                if (row == null) continue;
                foreach (ICell c in row.Cells)
                {
                    int w = 0;
                    foreach (char ch in fmt.FormatCellValue(c)) w += ch > 0x2E7F ? 2 : 1;
                    int old;
                    if (!widths.TryGetValue(c.ColumnIndex, out old) || w > old) widths[c.ColumnIndex] = w;
                }
            }
            // Widths are character counts plus two, capped at 255, in NPOI's 1/256-character
            // units. Aspose.Cells measures rendered text in the cell's font instead, so fitted
            // widths can differ.
            foreach (KeyValuePair<int, int> kv in widths)
                Sheet.SetColumnWidth(kv.Key, Math.Min(255, kv.Value + 2) * 256);
        }
    }

    public class Cells
    {
        readonly Workbook wb;
        readonly ISheet sheet;
        internal Cells(Workbook wb, ISheet sheet) { this.wb = wb; this.sheet = sheet; }

        public Cell this[int row, int column]
        {
            get
            {
                IRow r = sheet.GetRow(row) ?? sheet.CreateRow(row);
                return new Cell(wb, r.GetCell(column) ?? r.CreateCell(column));
            }
        }

        /// <summary>A cell by its name, e.g. "A1".</summary>
        public Cell this[string cellName]
        {
            get { CellReference cr = new CellReference(cellName); return this[cr.Row, cr.Col]; }
        }

        /// <summary>Index of the last row holding cells, -1 for an empty sheet.</summary>
        public int MaxRow
        {
            get
            {
                for (int r = sheet.LastRowNum; r >= 0; r--)
                {
                    IRow row = sheet.GetRow(r);
                    if (row != null && row.LastCellNum > 0) return r;
                }
                return -1;
            }
        }

        /// <summary>Index of the last column holding cells, -1 for an empty sheet.</summary>
        public int MaxColumn
        {
            get
            {
                int max = -1;
                for (int r = 0; r <= sheet.LastRowNum; r++)
                {
                    IRow row = sheet.GetRow(r);
                    if (row != null && row.LastCellNum - 1 > max) max = row.LastCellNum - 1;
                }
                return max;
            }
        }

        /// <summary>
        /// Reads a block of cells into a DataTable. A column whose cells all hold numbers, dates or
        /// booleans gets that type (double, DateTime, bool); any other column holds strings.
        /// </summary>
        public DataTable ExportDataTable(int firstRow, int firstColumn, int totalRows, int totalColumns, bool exportColumnName)
        {
            DataTable dt = new DataTable();
            DataFormatter fmt = new DataFormatter(CultureInfo.InvariantCulture);
            int dataRow = exportColumnName ? firstRow + 1 : firstRow;
            int lastRow = firstRow + totalRows - 1;
            for (int j = 0; j < totalColumns; j++)
            {
                string name = exportColumnName ? this[firstRow, firstColumn + j].StringValue.Trim() : string.Empty;
                if (name.Length == 0 || dt.Columns.Contains(name)) name = "Column" + (j + 1);
                Type type = null;
                for (int r = dataRow; r <= lastRow; r++)
                {
                    object v = Value(sheet.GetRow(r), firstColumn + j);
                    if (v == null) continue;
                    if (type == null) type = v.GetType();
                    else if (type != v.GetType()) { type = typeof(string); break; }
                }
                dt.Columns.Add(name, type ?? typeof(string));
            }
            for (int r = dataRow; r <= lastRow; r++)
            {
                IRow row = sheet.GetRow(r);
                DataRow dr = dt.NewRow();
                for (int j = 0; j < totalColumns; j++)
                {
                    object v = Value(row, firstColumn + j);
                    if (v == null) continue;
                    dr[j] = dt.Columns[j].DataType == typeof(string) && !(v is string) ? fmt.FormatCellValue(row.GetCell(firstColumn + j)) : v;
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>Writes a DataTable from the named cell on, with its column names first if asked.</summary>
        public void ImportDataTable(DataTable dataTable, bool isFieldNameShown, string firstCell)
        {
            CellReference start = new CellReference(firstCell);
            int r = start.Row;
            if (isFieldNameShown)
            {
                for (int j = 0; j < dataTable.Columns.Count; j++)
                    this[r, start.Col + j].PutValue(dataTable.Columns[j].ColumnName);
                r++;
            }
            foreach (DataRow dr in dataTable.Rows)
            {
                for (int j = 0; j < dataTable.Columns.Count; j++)
                    this[r, start.Col + j].PutValue(dr[j]);
                r++;
            }
        }

        static object Value(IRow row, int column)
        {
            ICell c = row == null ? null : row.GetCell(column);
            if (c == null) return null;
            CellType t = c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType;
            switch (t)
            {
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(c)) return c.DateCellValue;
                    return c.NumericCellValue;
                case CellType.Boolean: return c.BooleanCellValue;
                case CellType.String:
                    return c.StringCellValue.Length == 0 ? null : c.StringCellValue;
                default: return null;
            }
        }
    }

    public class Cell
    {
        readonly Workbook wb;
        readonly ICell cell;
        internal Cell(Workbook wb, ICell cell) { this.wb = wb; this.cell = cell; }

        public string StringValue { get { return new DataFormatter(CultureInfo.InvariantCulture).FormatCellValue(cell); } }

        /// <summary>
        /// Returns a fresh default style rather than the cell's current one, unlike Aspose.Cells,
        /// whose GetStyle reflects the cell's existing formatting.
        /// </summary>
        public Style GetStyle() { return new Style(); }

        public void SetStyle(Style style) { cell.CellStyle = wb.GetCellStyle(style); }

        public void PutValue(string value) { cell.SetCellValue(value); }

        public void PutValue(double value) { cell.SetCellValue(value); }

        /// <summary>With isConverted, text that reads as a number, date or boolean is stored as one.</summary>
        public void PutValue(string value, bool isConverted)
        {
            double d; DateTime dt; bool b;
            if (isConverted && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) PutValue(d);
            else if (isConverted && DateTime.TryParse(value, out dt)) PutValue((object)dt);
            else if (isConverted && bool.TryParse(value, out b)) cell.SetCellValue(b);
            else PutValue(value);
        }

        public void PutValue(object value)
        {
            if (value == null || value == DBNull.Value) return;
            if (value is string) PutValue((string)value);
            else if (value is bool) cell.SetCellValue((bool)value);
            else if (value is DateTime)
            {
                cell.SetCellValue((DateTime)value);
                cell.CellStyle = wb.GetCellStyle(new Style { Format = "yyyy-mm-dd hh:mm:ss" });
            }
            else if (value is IConvertible && !(value is char)) PutValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            else PutValue(value.ToString());
        }
    }

    public class Style
    {
        public BackgroundType Pattern;
        public Color ForegroundColor = Color.White;
        public Color BackgroundColor = Color.White;
        public Font Font = new Font();
        internal string Format;
    }

    public class Font
    {
        public Color Color = Color.Black;
    }
}

// Stand-in for Syncfusion's EJ2 Spreadsheet server part (Syncfusion.EJ2.Spreadsheet), which no registry
// serves here. Written from the module's calls: the workbook model the module reads and changes, opening a
// workbook into that model's JSON, and saving the JSON as xlsx, xls or csv (through NPOI) or as pdf (the
// plain PDF writer of Syncfusion.Pdf). Properties the module does not name are kept as they come.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// Converts between NPOI workbooks and a JSON model of sheets, rows and cell value strings.
    /// SheetOpen serializes an opened workbook into that model, and Workbook.Save deserializes the
    /// model and writes it out: xlsx or xls through NPOI, comma-joined rows of the first sheet for
    /// csv, or text lines of each sheet for pdf.
    /// </summary>
    public static class WorkbookModel { }

    public class Spreadsheet
    {
        public List<Sheet> Sheets { get; set; } = new List<Sheet>();
        [JsonExtensionData] public IDictionary<string, JToken> Properties { get; set; }
    }

    public class Sheet
    {
        public string Name { get; set; } = string.Empty;
        public List<Row> Rows { get; set; } = new List<Row>();
        public List<Column> Columns { get; set; } = new List<Column>();
        public List<ConditionalFormat> ConditionalFormats { get; set; }
        [DefaultValue(true)] public bool ShowHeaders { get; set; } = true;
        [DefaultValue(true)] public bool ShowGridLines { get; set; } = true;
        public int FrozenRows { get; set; }
        public int FrozenColumns { get; set; }
        [JsonExtensionData] public IDictionary<string, JToken> Properties { get; set; }
    }

    public class Row
    {
        public List<Cell> Cells { get; set; } = new List<Cell>();
        public double Height { get; set; }
        public bool CustomHeight { get; set; }
        [JsonExtensionData] public IDictionary<string, JToken> Properties { get; set; }
    }

    public class Cell
    {
        public string Value { get; set; }
        [JsonExtensionData] public IDictionary<string, JToken> Properties { get; set; }
    }

    public class Column
    {
        public double Width { get; set; }
        [JsonExtensionData] public IDictionary<string, JToken> Properties { get; set; }
    }

    public class ConditionalFormat
    {
        [JsonExtensionData] public IDictionary<string, JToken> Properties { get; set; }
    }

    public class OpenRequest { }

    public enum SaveType { Xlsx, Xls, Csv, Pdf }

    public class SaveSettings
    {
        public string JSONData { get; set; }
        public SaveType SaveType { get; set; }
        public string FileName { get; set; }
        public string SaveUrl { get; set; }
    }

    public class SheetOpen
    {
        public string ProcessWorkBook(Syncfusion.XlsIO.IWorkbook workbook, OpenRequest request)
            => JsonConvert.SerializeObject(new { Workbook = SpreadsheetModel.FromNpoi(((Syncfusion.XlsIO.NpoiWorkbook)workbook).Workbook) });
    }

    public static class Workbook
    {
        public static T Save<T>(SaveSettings settings) where T : class => (T)(object)SaveStream(settings);

        public static FileStreamResult Save(SaveSettings settings)
        {
            string type = settings.SaveType switch { SaveType.Xls => "application/vnd.ms-excel", SaveType.Csv => "text/csv", SaveType.Pdf => "application/pdf", _ => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" };
            return new FileStreamResult(SaveStream(settings), type) { FileDownloadName = settings.FileName + "." + settings.SaveType.ToString().ToLower() };
        }

        private static Stream SaveStream(SaveSettings settings)
        {
            var model = JsonConvert.DeserializeObject<Spreadsheet>(settings.JSONData);
            var stream = new MemoryStream();
            if (settings.SaveType == SaveType.Csv)
            {
                byte[] csv = Encoding.UTF8.GetBytes(string.Join("\n", SpreadsheetModel.Lines(model.Sheets.FirstOrDefault(), ",")));
                stream.Write(csv, 0, csv.Length);
            }
            else if (settings.SaveType == SaveType.Pdf)
            {
                var pdf = new Syncfusion.Pdf.PdfDocument();
                // Each sheet becomes its name plus two-space-joined text lines on a single page,
                // whereas Syncfusion renders the sheets as laid-out pages.
                foreach (var sheet in model.Sheets) pdf.Lines.AddRange(new[] { sheet.Name }.Concat(SpreadsheetModel.Lines(sheet, "  ")));
                pdf.Save(stream);
            }
            else
            {
                SpreadsheetModel.ToNpoi(model, settings.SaveType == SaveType.Xls).Write(stream, true);
            }
            stream.Position = 0;
            return stream;
        }
    }

    /// <summary>Between the model and NPOI's workbooks.</summary>
    internal static class SpreadsheetModel
    {
        /// <summary>
        /// Only values are read, formulas as their cached result; styles, merges, row heights and
        /// the formulas themselves are dropped, which Syncfusion's open keeps.
        /// </summary>
        internal static Spreadsheet FromNpoi(NPOI.SS.UserModel.IWorkbook workbook)
        {
            var model = new Spreadsheet();
            for (int s = 0; s < workbook.NumberOfSheets; s++)
            {
                ISheet source = workbook.GetSheetAt(s);
                var sheet = new Sheet { Name = source.SheetName };
                int columns = 0;
                for (int r = 0; source.PhysicalNumberOfRows > 0 && r <= source.LastRowNum; r++)
                {
                    IRow row = source.GetRow(r);
                    var target = new Row();
                    for (int c = 0; row != null && c < row.LastCellNum; c++) target.Cells.Add(new Cell { Value = Text(row.GetCell(c)) });
                    columns = Math.Max(columns, target.Cells.Count);
                    sheet.Rows.Add(target);
                }
                for (int c = 0; c < columns; c++) sheet.Columns.Add(new Column { Width = Math.Round(source.GetColumnWidth(c) / 256.0 * 7) });
                model.Sheets.Add(sheet);
            }
            return model;
        }

        /// <summary>
        /// Only values and column widths are written; row heights, frozen panes, grid settings and
        /// conditional formats in the model are ignored, unlike Syncfusion's save.
        /// </summary>
        internal static NPOI.SS.UserModel.IWorkbook ToNpoi(Spreadsheet model, bool xls)
        {
            NPOI.SS.UserModel.IWorkbook workbook = xls ? new HSSFWorkbook() : new XSSFWorkbook();
            foreach (var sheet in model.Sheets.DefaultIfEmpty(new Sheet()))
            {
                ISheet target = workbook.CreateSheet(string.IsNullOrEmpty(sheet.Name) ? "Sheet" + (workbook.NumberOfSheets + 1) : sheet.Name);
                for (int r = 0; r < sheet.Rows.Count; r++)
                {
                    var cells = sheet.Rows[r]?.Cells ?? new List<Cell>();
                    IRow row = target.CreateRow(r);
                    for (int c = 0; c < cells.Count; c++)
                    {
                        string value = cells[c]?.Value;
                        if (value == null) continue;
                        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) row.CreateCell(c).SetCellValue(number);
                        else row.CreateCell(c).SetCellValue(value);
                    }
                }
                for (int c = 0; c < sheet.Columns.Count; c++)
                    if (sheet.Columns[c]?.Width > 0) target.SetColumnWidth(c, (int)(sheet.Columns[c].Width / 7 * 256));
            }
            return workbook;
        }

        internal static IEnumerable<string> Lines(Sheet sheet, string separator)
            => (sheet?.Rows ?? new List<Row>()).Select(row => string.Join(separator, (row?.Cells ?? new List<Cell>()).Select(c => Quote(c?.Value, separator))));

        private static string Quote(string value, string separator)
            => value != null && separator == "," && (value.Contains(',') || value.Contains('"') || value.Contains('\n'))
                ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;

        private static string Text(ICell cell)
        {
            if (cell == null) return null;
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            return type switch
            {
                CellType.Numeric => cell.NumericCellValue.ToString(CultureInfo.InvariantCulture),
                CellType.String => cell.StringCellValue,
                CellType.Boolean => cell.BooleanCellValue ? "TRUE" : "FALSE",
                _ => null
            };
        }
    }
}

// Stand-in for Syncfusion XlsIO and its renderer (Syncfusion.XlsIO, Syncfusion.XlsIORenderer), which no
// registry serves here. Written from the module's calls; workbooks are read and written by NPOI (xlsx and
// xls). The renderer is a plain stand-in: ConvertToImage draws a blank white image sized from the range.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Syncfusion.EJ2.Spreadsheet;

namespace Syncfusion.XlsIORenderer
{
    /// <summary>
    /// Opens an xlsx or xls stream as an NPOI workbook behind the XlsIO interfaces and saves it as
    /// xlsx or xls. When the requested format differs, it converts through the spreadsheet model.
    /// </summary>
    public class XlsIORenderer { }
}

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion { Excel2013 }

    public enum ExcelOpenType { Automatic }

    public enum ExcelSaveType { SaveAsXLS }

    public interface IApplication
    {
        IWorkbooks Workbooks { get; }
        ExcelVersion DefaultVersion { get; set; }
        Syncfusion.XlsIORenderer.XlsIORenderer XlsIORenderer { get; set; }
    }

    public interface IWorkbooks
    {
        IWorkbook Open(Stream stream);
        IWorkbook Open(Stream stream, ExcelOpenType openType);
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        void SaveAs(Stream stream);
        void SaveAs(Stream stream, ExcelSaveType saveType);
        void Close();
    }

    public interface IWorksheets
    {
        IWorksheet this[int index] { get; }
    }

    public interface IWorksheet
    {
        void ConvertToImage(int firstRow, int firstColumn, int lastRow, int lastColumn, Stream stream);
    }

    public class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new Application();
        public void Dispose() { }

        private class Application : IApplication, IWorkbooks
        {
            public IWorkbooks Workbooks => this;
            public ExcelVersion DefaultVersion { get; set; } = ExcelVersion.Excel2013;
            public Syncfusion.XlsIORenderer.XlsIORenderer XlsIORenderer { get; set; }
            public IWorkbook Open(Stream stream) => new NpoiWorkbook(WorkbookFactory.Create(stream));
            public IWorkbook Open(Stream stream, ExcelOpenType openType) => Open(stream);
        }
    }

    internal class NpoiWorkbook : IWorkbook, IWorksheets
    {
        internal NpoiWorkbook(NPOI.SS.UserModel.IWorkbook workbook) { Workbook = workbook; }
        internal NPOI.SS.UserModel.IWorkbook Workbook { get; }
        public IWorksheets Worksheets => this;
        public IWorksheet this[int index] => new NpoiWorksheet(Workbook.GetSheetAt(index));
        public void SaveAs(Stream stream) => Write(stream, xls: false);
        public void SaveAs(Stream stream, ExcelSaveType saveType) => Write(stream, saveType == ExcelSaveType.SaveAsXLS);
        public void Close() => Workbook.Close();

        private void Write(Stream stream, bool xls)
        {
            var target = (Workbook is HSSFWorkbook) == xls ? Workbook : SpreadsheetModel.ToNpoi(SpreadsheetModel.FromNpoi(Workbook), xls);
            target.Write(stream, true);
        }
    }

    internal class NpoiWorksheet : IWorksheet
    {
        private readonly ISheet sheet;
        internal NpoiWorksheet(ISheet sheet) { this.sheet = sheet; }

        /// <summary>
        /// Draws only a blank white PNG of the range's size, whereas XlsIO's renderer paints the
        /// cells' content.
        /// </summary>
        public void ConvertToImage(int firstRow, int firstColumn, int lastRow, int lastColumn, Stream stream)
        {
            int width = 0, height = 0;
            for (int c = firstColumn - 1; c < lastColumn; c++) width += (int)(sheet.GetColumnWidth(c) / 256.0 * 7);
            for (int r = firstRow - 1; r < lastRow; r++) height += (int)((sheet.GetRow(r)?.HeightInPoints ?? sheet.DefaultRowHeightInPoints) * 96 / 72);
            using var image = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
            using (var graphics = Graphics.FromImage(image)) graphics.Clear(Color.White);
            image.Save(stream, ImageFormat.Png);
        }
    }
}

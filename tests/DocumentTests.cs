/*
 * Exercises the module's spreadsheet and Word handling end to end. Test workbooks and documents
 * are built by Module helpers, then written to disk or uploaded. They are pushed through
 * SheetHelper, DocHelper and the file manager, and the results are read back with NPOI to check
 * cell text, sheet names and paragraphs. An upload answers two ids, SourceFileId and
 * DocumentFileId, and each manager call here takes the one it is shown with.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Collaboration.BelteVio.Helpers;
using Collaboration.BelteVio.Managers;
using Collaboration.BelteVio.Requests;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.OpenXml4Net.OPC;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using Syncfusion.EJ2.Spreadsheet;
using Xunit;

namespace BelteVio.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Uses an invariant-culture DataFormatter, so numeric cells compare as text such as "12"
        /// or "3.5" whatever the machine's culture.
        /// </summary>
        private static string Cell(IWorkbook workbook, int sheet, int row, int cell)
            => new DataFormatter(System.Globalization.CultureInfo.InvariantCulture).FormatCellValue(workbook.GetSheetAt(sheet).GetRow(row).GetCell(cell));

        [Fact]
        public void WorkbookWithTwoSheetsGoesToJsonAndBack()
        {
            string path = Module.Unique("two") + ".xlsx";
            // Module.Xlsx takes one array of rows per sheet, so this workbook has two sheets,
            // whose default names Sheet1 and Sheet2 are checked below.
            File.WriteAllBytes(path, Convert.FromBase64String(Module.Xlsx(new[] { new[] { "Name", "Qty" }, new[] { "Nuts", "12" } }, new[] { new[] { "Total", "3.5" } })));
            string json = SheetHelper.ToJson(path);
            // Only the Workbook property of the produced JSON is handed back to FromJson.
            string workbook = JObject.Parse(json)["Workbook"].ToString();

            SheetHelper.FromJson(new SaveSettings { JSONData = workbook, SaveType = SaveType.Xlsx }, "copy", "copy-" + path);
            using var stream = File.OpenRead("copy-" + path);
            var copy = new XSSFWorkbook(stream);
            Assert.Equal(new[] { "Sheet1", "Sheet2" }, Enumerable.Range(0, copy.NumberOfSheets).Select(i => copy.GetSheetName(i)));
            Assert.Equal("12", Cell(copy, 0, 1, 1));
            Assert.Equal("3.5", Cell(copy, 1, 0, 1));
        }

        [Fact]
        public void SpreadsheetDownloadsInEachFormat()
        {
            var document = Module.Upload(Module.Unique("report"), "xlsx", Module.Xlsx(new[] { new[] { "Region", "Sales" }, new[] { "North", "250" } }));
            string Download(int type) => Module.Files.DownloadSpreadSheet(Module.Action(), new SpreadSheet { FileID = document.SourceFileId, SaveTypeID = type }).Result;

            // Save type 1 is expected to give an .xls, 2 a CSV, 3 a PDF and 4 an .ods, each
            // answered as a file path.
            string xls = Download(1), csv = Download(2), pdf = Download(3), ods = Download(4);
            Assert.EndsWith(".xls", xls);
            using (var stream = File.OpenRead(xls)) Assert.Equal("250", Cell(new HSSFWorkbook(stream), 0, 1, 1));
            // Rows are expected to be joined by a bare line feed, with no trailing newline.
            Assert.Equal("Region,Sales\nNorth,250", File.ReadAllText(csv));
            Assert.StartsWith("%PDF-", File.ReadAllText(pdf));
            // The data row is expected as one literal PDF string drawn by Tj, with its two cells
            // joined by two spaces.
            Assert.Contains("(North  250) Tj", File.ReadAllText(pdf));
            Assert.EndsWith(".ods", ods);
            using (var stream = File.OpenRead(ods)) Assert.Equal("North", Cell(WorkbookFactory.Create(stream), 0, 1, 0));
        }

        [Fact]
        public void OdsFromExcelAnswersTheOdsFile()
        {
            var document = Module.Upload(Module.Unique("ods"), "xlsx", Module.Xlsx(new[] { new[] { "kept" } }));
            // Takes the DocumentFileId, not the SourceFileId that the other download calls use.
            string ods = Module.Files.DownloadODSfromExcel(Module.Action(), document.DocumentFileId).Result;
            Assert.EndsWith(".ods", ods);
            using var stream = File.OpenRead(ods);
            Assert.Equal("kept", Cell(WorkbookFactory.Create(stream), 0, 0, 0));
        }

        [Fact]
        public void WordIsEditedThroughItsJson()
        {
            // 200 generated paragraphs come before the last one, so reading index 200 checks that
            // the JSON keeps every paragraph, in order.
            var document = Module.Upload(Module.Unique("letter"), "docx", Module.Docx(Enumerable.Range(0, 200).Select(i => "Dear team, item " + i + " of the minutes: " + Guid.NewGuid()).Append("See you soon").ToArray()));
            long id = document.SourceFileId;
            var json = JObject.Parse(Module.Files.ToJsonData(Module.Select(), id).Result);
            Assert.Equal("See you soon", (string)json["Paragraphs"][200]);

            // Replacing the Paragraphs array with two entries must leave exactly those two
            // paragraphs in the saved file.
            json["Paragraphs"] = new JArray("Dear team,", "Bye");
            Module.Files.SaveWord(Module.Action(), new DocumentExport { FileID = id, Content = json.ToString() });
            var package = OPCPackage.Open(Module.Files.GetFile(Module.Select(), id).Result.FilePath, PackageAccess.READ);
            Assert.Equal(new[] { "Dear team,", "Bye" }, new XWPFDocument(package).Paragraphs.Select(p => p.Text));
        }

        [Fact]
        public void WordDownloadsAsPdfWithItsText()
        {
            var document = Module.Upload(Module.Unique("notice"), "docx", Module.Docx("Office closed (Friday)"));
            string pdf = Module.Files.DownloadPDFfromword(Module.Action(), document.SourceFileId).Result;
            // Latin1 maps each byte to one character, so the PDF's raw operators can be searched
            // as text.
            string text = Encoding.Latin1.GetString(File.ReadAllBytes(pdf));
            Assert.StartsWith("%PDF-", text);
            // PDF literal strings escape parentheses with a backslash, so the text is expected as
            // (Office closed \(Friday\)).
            Assert.Contains("(Office closed \\(Friday\\)) Tj", text);
        }

        [Theory]
        [InlineData("DOCX", Syncfusion.EJ2.DocumentEditor.FormatType.Docx)]
        [InlineData("doc", Syncfusion.EJ2.DocumentEditor.FormatType.Doc)]
        [InlineData("txt", Syncfusion.EJ2.DocumentEditor.FormatType.Txt)]
        [InlineData("xml", Syncfusion.EJ2.DocumentEditor.FormatType.WordML)]
        public void FormatTypeFollowsTheExtension(string extension, Syncfusion.EJ2.DocumentEditor.FormatType expected)
            => Assert.Equal(expected, DocHelper.GetFormatType(extension));

        [Fact]
        public void UnknownDocumentFormatIsRefused()
        {
            Assert.Throws<NotSupportedException>(() => DocHelper.GetFormatType("odt"));
            Assert.Throws<NotSupportedException>(() => DocHelper.FileDataFromStream(new MemoryStream(new byte[] { 1 }), ""));
        }

        [Fact]
        public void ChunksWriteMetadataAndRowChunks()
        {
            string path = Module.Unique("chunked") + ".xlsx";
            // Twelve one-cell rows, row0 to row11.
            File.WriteAllBytes(path, Convert.FromBase64String(Module.Xlsx(Enumerable.Range(0, 12).Select(i => new[] { "row" + i }).ToArray())));
            string folder = Module.Unique("chunks");
            FileManager.Chunks(SheetHelper.ToJson(path), folder);

            // Paths are joined with backslashes exactly as written, so the folder layout is
            // checked literally.
            Assert.True(File.Exists(folder + "\\metadata.txt"));
            Assert.Contains("\"Name\":\"Sheet1\"", File.ReadAllText(folder + "\\sheet[0]\\sheetmetadata.txt"));
            // Chunk files are stored compressed. Chunk 0 holds row9 and chunk 1 holds row11, which
            // means the rows are split ten to a chunk.
            Assert.Contains("row9", Module.Platform.Decompress(File.ReadAllText(folder + "\\sheet[0]\\chunk[0].txt")));
            Assert.Contains("row11", Module.Platform.Decompress(File.ReadAllText(folder + "\\sheet[0]\\chunk[1].txt")));
            // The second chunk is described as 2 rows starting at row index 10, which is the 12
            // rows minus the 10 in the first chunk; the keys are spelled as the file writes them.
            Assert.Contains("totalrow: 2,stratrowIndex:10", File.ReadAllText(folder + "\\chukedfiledata.txt"));
        }
    }
}

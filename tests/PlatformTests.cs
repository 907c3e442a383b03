/*
 * Exercises the BelteVio file manager end to end through the Module harness. Files are uploaded as
 * generated xlsx or docx data, then read back through the manager, the platform file manager, the
 * registered file provider and the file system. Spreadsheet edits go through SaveSpreadSheet
 * auto-save requests. Each test checks the effect by parsing the JSON that GetJsonData returns and
 * walking its Workbook.Sheets.Rows.Cells structure. Names from Module.Unique keep tests that share
 * one working folder and data store apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Collaboration.BelteVio.Helpers;
using Collaboration.BelteVio.Requests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BelteVio.Tests
{
    public class PlatformTests
    {
        /// <summary>
        /// Reads the stored workbook JSON for a file id as default user 1 and parses it, so tests
        /// can index into it.
        /// </summary>
        private static JObject Json(long id) => JObject.Parse(Module.Files.GetJsonData(Module.Select(), id).Result);

        /// <summary>
        /// Submits one change as user 1 and ignores the return value. Callers check the effect
        /// through Json.
        /// </summary>
        private static void AutoSave(SpreadSheetAutoSave change)
            => Module.Files.SaveSpreadSheet(Module.Action(), change);

        [Fact]
        public void UploadStoresFileRecordAndJson()
        {
            string name = Module.Unique("sales");
            var sheet = Module.Upload(name, "xlsx", Module.Xlsx(new[] { new[] { "Item", "Total" } }));
            var word = Module.Upload(Module.Unique("memo"), "docx", Module.Docx("Hello team"));
            var file = Module.Files.GetFile(Module.Select(), sheet.SourceFileId).Result;

            // tenants_1 and the trailing 1 match Module.Identity's tenant and user defaults, and
            // the extension is stored capitalised as "Xlsx". The path is relative, so File.Exists
            // resolves it against the temporary working folder.
            Assert.Equal("tenants/tenants_1/BelteVio/1/" + name + ".Xlsx", file.FilePath);
            Assert.True(File.Exists(file.FilePath));
            Assert.True(file.FileSize > 0);
            Assert.Equal("KB", file.SizeUnit);
            Assert.Equal(40, file.FileUrl.Length);
            Assert.Equal("Excel", file.DocumentGroup);
            Assert.StartsWith("data:image/*;base64,", file.Thumbnail);
            // The text file beside the upload holds compressed workbook JSON. Decompress turns it
            // back into JSON, where Cells[1] of row 0 is the "Total" header that was uploaded.
            Assert.Equal("Total", (string)JObject.Parse(Module.Platform.Decompress(File.ReadAllText(sheet.TxtFilePath)))["Workbook"]["Sheets"][0]["Rows"][0]["Cells"][1]["Value"]);
            Assert.Equal("Word", word.DocumentGroup);
            // Resolved by the key that Module configured as FileProvider, so this checks the
            // provider the platform was told to use.
            var provider = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Files.Providers.IFileProvider>("BelteVioFileProvider");
            Assert.Contains("\"Total\"", provider.GetFile(null, Unibase.Platform.Files.Enums.FileType.Spreadsheet, file.FilePath));
            Assert.Contains("Hello team", provider.GetFile(null, Unibase.Platform.Files.Enums.FileType.Document, word.DocumentFilePath));
            Assert.Contains("Hello team", Module.Platform.Decompress(File.ReadAllText(word.TxtFilePath)));
        }

        [Fact]
        public void UploadOutsideTheUsersFolderIsRefused()
        {
            string name = Module.Unique("outside"), data = Module.Xlsx(new[] { new[] { "1" } });
            void Upload(Unibase.Platform.Files.Requests.File file)
                => Assert.Throws<InvalidOperationException>(() => Module.Platform.SaveFileControlData(Module.Action(), new List<Unibase.Platform.Files.Requests.File> { file }, false, name, 0));

            // An upload that names a folder outside the user folder must throw. Joined to
            // tenants/tenants_1/BelteVio/1, the folder "../../" + name would resolve to
            // tenants/tenants_1/name, which the first check below requires not to exist.
            Upload(new Unibase.Platform.Files.Requests.File { FileName = "a", FileType = "xlsx", FileData = data, FolderName = "../../" + name });
            // A FilePath given directly would sit relative to the working folder root, which the
            // second check below covers.
            Upload(new Unibase.Platform.Files.Requests.File { FileName = "b", FileType = "xlsx", FileData = data, FilePath = name + "/" });
            // Traversal in the file name itself would land at tenants/tenants_1/name.Xlsx, which
            // the last check covers.
            Upload(new Unibase.Platform.Files.Requests.File { FileName = "../../" + name, FileType = "xlsx", FileData = data });
            Assert.False(Directory.Exists("tenants/tenants_1/" + name));
            Assert.False(Directory.Exists(name));
            Assert.False(File.Exists("tenants/tenants_1/" + name + ".Xlsx"));
        }

        [Fact]
        public void UploadIntoANamedFolderMakesTheFolder()
        {
            string folder = Module.Unique("Invoices");
            var document = Module.Upload(Module.Unique("march"), "xlsx", Module.Xlsx(new[] { new[] { "1" } }), folder);
            var file = Module.Files.GetFile(Module.Select(), document.SourceFileId).Result;
            var record = Module.Files.GetFolder(Module.Select(), file.FolderId).Result;

            Assert.Equal(folder, record.FolderName);
            // The folder path is the user folder plus the folder name, and the file path joins
            // that with the file name and ".Xlsx".
            Assert.Equal("tenants/tenants_1/BelteVio/1/" + folder, record.FolderPath);
            Assert.Equal(Path.Combine(record.FolderPath, file.FileName + ".Xlsx"), file.FilePath);
            Assert.True(File.Exists(file.FilePath));
        }

        [Fact]
        public void FileLookupsFindTheUploadedFile()
        {
            var document = Module.Upload(Module.Unique("plan"), "xlsx", Module.Xlsx(new[] { new[] { "x" } }));
            long id = document.SourceFileId;
            var file = Module.Files.GetFile(Module.Select(), id).Result;

            // A lookup by url reports FileType "Excel", the same label the upload gave as
            // DocumentGroup.
            Assert.Equal("Excel", Module.Files.GetFileByUrl(Module.Select(), file.FileUrl).Result.FileType);
            Assert.Equal("#/open/Excel/" + file.FileUrl, Module.Files.GetLink(Module.Select(), id, "file").Result);
            var opened = Module.Files.GetDocumentFile(Module.Select(), file.FileUrl).Result;
            Assert.Equal(id, opened.FileId);
            // Unlike GetFile, GetDocumentFile answers an absolute path: the current directory
            // joined with the stored relative path.
            Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), file.FilePath), opened.FilePath);
            // The file is expected to count as a new upload here. After an auto-save, the version
            // details in AutoSaveCreatesASpreadsheetAndKeepsEachChange are expected to report
            // false.
            Assert.True(opened.NewUpload);
        }

        [Fact]
        public void JsonDataIsReadFromTheFileAndFromItsText()
        {
            var document = Module.Upload(Module.Unique("stock"), "xlsx", Module.Xlsx(new[] { new[] { "Bolts", "7" } }));
            string json = Module.Files.ToJsonData(Module.Select(), document.SourceFileId).Result;
            Assert.Equal("7", (string)JObject.Parse(json)["Workbook"]["Sheets"][0]["Rows"][0]["Cells"][1]["Value"]);
            // Both JSON strings are reparsed and reserialised before comparing, so only content
            // matters, not whitespace or formatting.
            Assert.Equal(JObject.Parse(json).ToString(), Json(document.SourceFileId).ToString());
        }

        [Fact]
        public void AutoSaveCreatesASpreadsheetAndKeepsEachChange()
        {
            // A request with no FileID creates a new spreadsheet, and its title is expected to be
            // "Untitled Spreadsheet".
            var created = Module.Files.SaveSpreadSheet(Module.Action(), new SpreadSheetAutoSave()).Result;
            long id = created.SourceFileId;
            Assert.Equal("Untitled Spreadsheet", Module.Files.GetFile(Module.Select(), id).Result.FileTitle);

            // Row 2, Cell 1 is read back at Rows[2].Cells[1], so the test expects the Rows and
            // Cells positions in the JSON to match the row and cell indexes sent.
            AutoSave(new SpreadSheetAutoSave { FileID = id, AutoSaveType = "cell", ChangedValues = new List<SpreadSheetChangedValue> { new SpreadSheetChangedValue { Row = 2, Cell = 1, CellInfo = "{\"Value\":\"42\"}" } } });
            Assert.Equal("42", (string)Json(id)["Workbook"]["Sheets"][0]["Rows"][2]["Cells"][1]["Value"]);


            var version = Module.Files.GetVersionDetails(Module.Select(), id).Result;
            Assert.False(version.NewUpload);
            // "Ann" is Module.Identity's default name for user 1, the user that made the
            // auto-save.
            Assert.Equal("Ann", version.LastUpdatedByName);
        }

        /// <summary>
        /// Each case gives a single-quoted JSON request, which Json.NET accepts, then a JSONPath
        /// under Workbook and the expected string. The base workbook has Sheet1 holding a,b / c,d
        /// and Sheet2 holding e. Removing index 0 therefore leaves Sheet2 first, replaceAll [[1,1]]
        /// overwrites the "d" cell, and "Sheets[-1:]" picks the last sheet, so newwbsheets is
        /// expected to append. Booleans read back as "False" because casting a boolean JToken to
        /// string gives that text.
        /// </summary>
        [Theory]
        [InlineData("{'AutoSaveType':'row','Indexes':[0],'RowInfo':{'Cells':[{'Value':'r'}]}}", "Sheets[0].Rows[0].Cells[0].Value", "r")]
        [InlineData("{'AutoSaveType':'rows','ModelType':'row','ChangedValues':[{'Rows':[{'Cells':[{'Value':'x'}]}]}]}", "Sheets[0].Rows[0].Cells[0].Value", "x")]
        [InlineData("{'AutoSaveType':'conditionalFormat','ChangedValues':[{'ConditionalFormat':[{'range':'A1:A2'}]}]}", "Sheets[0].ConditionalFormats[0].range", "A1:A2")]
        [InlineData("{'AutoSaveType':'replaceAll','replacedIndexes':[[1,1]],'replacedValue':'z'}", "Sheets[0].Rows[1].Cells[1].Value", "z")]
        [InlineData("{'AutoSaveType':'sheets','Sheets':[{'Name':'Only'}]}", "Sheets[0].Name", "Only")]
        [InlineData("{'AutoSaveType':'workbook','workbook':{'Sheets':[{'Name':'W'}]}}", "Sheets[0].Name", "W")]
        [InlineData("{'AutoSaveType':'insertsheet','SheetIndex':1,'Sheet':{'Name':'Extra'}}", "Sheets[1].Name", "Extra")]
        [InlineData("{'AutoSaveType':'renamesheet','SheetIndex':1,'SheetName':'Budget'}", "Sheets[1].Name", "Budget")]
        [InlineData("{'AutoSaveType':'removesheet','SheetIndex':0}", "Sheets[0].Name", "Sheet2")]
        [InlineData("{'AutoSaveType':'headers','ShowHeader':false}", "Sheets[0].ShowHeaders", "False")]
        [InlineData("{'AutoSaveType':'gridlines','ShowGridlines':false}", "Sheets[0].ShowGridLines", "False")]
        [InlineData("{'AutoSaveType':'freezepanes','FreezeRow':2,'FreezeColumn':1}", "Sheets[0].FrozenRows", "2")]
        [InlineData("{'AutoSaveType':'colResize','resizeIndex':3,'Column':{'Width':120}}", "Sheets[0].Columns[3].Width", "120")]
        [InlineData("{'AutoSaveType':'rowResize','resizeIndex':5,'Height':40,'CustomHeight':true}", "Sheets[0].Rows[5].Height", "40")]
        [InlineData("{'AutoSaveType':'newwbsheets','Sheet':{'Name':'New'}}", "Sheets[-1:].Name", "New")]
        public void AutoSaveKeepsEachChangeKind(string change, string path, string expected)
        {
            long id = Module.Upload(Module.Unique("kinds"), "xlsx", Module.Xlsx(new[] { new[] { "a", "b" }, new[] { "c", "d" } }, new[] { new[] { "e" } })).SourceFileId;
            var request = Newtonsoft.Json.JsonConvert.DeserializeObject<SpreadSheetAutoSave>(change);
            // The inline JSON carries no file id, so the freshly uploaded file's id is set after
            // deserialising.
            request.FileID = id;
            AutoSave(request);
            Assert.Equal(expected, (string)Json(id)["Workbook"].SelectToken(path));
        }

        [Fact]
        public void AutoSavesAtOnceEachKeepTheirChangeInTheirOwnFile()
        {
            long[] ids = { Module.Upload(Module.Unique("left"), "xlsx", Module.Xlsx(new[] { new[] { "a" } })).SourceFileId, Module.Upload(Module.Unique("right"), "xlsx", Module.Xlsx(new[] { new[] { "a" } })).SourceFileId };
            // Even i write to ids[0] and odd i to ids[1]. Row 1 + i / 2 runs 1..20 for each file:
            // i = 0 and 1 both write row 1, and i = 38 and 39 row 20. Every value written is the
            // target file's own id.
            System.Threading.Tasks.Parallel.For(0, 40, i => AutoSave(new SpreadSheetAutoSave { FileID = ids[i % 2], AutoSaveType = "cell", ChangedValues = new List<SpreadSheetChangedValue> { new SpreadSheetChangedValue { Row = 1 + i / 2, Cell = 0, CellInfo = "{\"Value\":\"" + ids[i % 2] + "\"}" } } }));
            foreach (long id in ids)
                Assert.Equal(Enumerable.Repeat(id.ToString(), 20), Json(id)["Workbook"]["Sheets"][0]["Rows"].Skip(1).Select(r => (string)r["Cells"][0]["Value"]));
        }

        [Fact]
        public void FailedAutoSaveLeavesNothingQueued()
        {
            // 987654321 is expected to match no file, so the rename must throw. The next auto-save
            // then targets a real file, and its first sheet must still be Sheet1 rather than the
            // failed rename's "Lost".
            Assert.ThrowsAny<Exception>(() => AutoSave(new SpreadSheetAutoSave { FileID = 987654321, AutoSaveType = "renamesheet", SheetName = "Lost" }));
            long id = Module.Upload(Module.Unique("after"), "xlsx", Module.Xlsx(new[] { new[] { "a" } })).SourceFileId;
            AutoSave(new SpreadSheetAutoSave { FileID = id, AutoSaveType = "headers", ShowHeader = false });
            Assert.Equal("Sheet1", (string)Json(id)["Workbook"]["Sheets"][0]["Name"]);
        }

        [Fact]
        public void InsertedSheetIsNamedAsACopy()
        {
            var document = Module.Upload(Module.Unique("copies"), "xlsx", Module.Xlsx(new[] { new[] { "a" } }));
            // The same sheet, also named Sheet1, is inserted twice. The first copy is expected as
            // "Copy of Sheet1", and the second gets a "(1)" suffix because that name is already
            // taken.
            var sheet = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>("{\"Name\":\"Sheet1\",\"Rows\":[]}");
            Module.Files.InsertSheetToExistingSheet(Module.Action(), document.SourceFileId, sheet);
            Module.Files.InsertSheetToExistingSheet(Module.Action(), document.SourceFileId, sheet);
            Assert.Equal(new[] { "Sheet1", "Copy of Sheet1", "Copy of Sheet1(1)" }, Json(document.SourceFileId)["Workbook"]["Sheets"].Select(s => (string)s["Name"]));
        }

        [Fact]
        public void SpreadsheetsAreCreatedReplacedInsertedAndCopied()
        {
            var files = Module.Files;
            // 300 rows: row 0 holds "old" and each later row holds "row i". The restore check at
            // the end uses that length.
            var original = Module.Upload(Module.Unique("base"), "xlsx", Module.Xlsx(Enumerable.Range(0, 300).Select(i => new[] { i == 0 ? "old" : "row " + i, "item " + i }).ToArray()));
            long id = original.SourceFileId;

            // CreateNewSpreadSheet answers a url, so the new file's id is found through
            // GetFileByUrl before its JSON is read.
            string url = files.CreateNewSpreadSheet(Module.Action(), new SpreadSheet { FileID = id, FileName = Module.Unique("fresh"), FileType = "xlsx", FileData = Module.Xlsx(new[] { new[] { "new" } }) }).Result;
            Assert.Equal("new", (string)Json(files.GetFileByUrl(Module.Select(), url).Result.FileId)["Workbook"]["Sheets"][0]["Rows"][0]["Cells"][0]["Value"]);

            // The replaced id keeps its identity while its JSON now holds only the single
            // "replaced" cell.
            Assert.Contains("\"replaced\"", files.ReplaceSpreadSheet(Module.Action(), new SpreadSheet { FileID = id, FileData = Module.Xlsx(new[] { new[] { "replaced" } }) }).Result);
            Assert.Equal("replaced", (string)Json(id)["Workbook"]["Sheets"][0]["Rows"][0]["Cells"][0]["Value"]);

            Assert.Contains("\"inserted\"", files.InsertNewSpreadSheet(Module.Action(), new SpreadSheet { FileName = "extra", FileType = "xlsx", FileData = Module.Xlsx(new[] { new[] { "inserted" } }) }).Result);

            long copy = files.CopySpreadsheet(Module.Action(), new SpreadSheet { FileID = id, FileName = Module.Unique("copy") }).Result;
            // The copy is expected to hold "old" while CopyFile below gives "replaced".
            // CopySpreadsheet takes the uploaded file data and CopyFile takes the current JSON.
            Assert.Equal("old", (string)Json(copy)["Workbook"]["Sheets"][0]["Rows"][0]["Cells"][0]["Value"]);

            string copyUrl = files.CopyFile(Module.Action(), new SpreadSheet { FileID = id, FileTitle = Module.Unique("duplicate") }).Result;
            Assert.Equal("replaced", (string)Json(files.GetFileByUrl(Module.Select(), copyUrl).Result.FileId)["Workbook"]["Sheets"][0]["Rows"][0]["Cells"][0]["Value"]);

            // Writes the JSON back into the xlsx at the original upload's path, which is then
            // opened read-only.
            files.RestoreJsonDataToFileData(Module.Action(), id);
            var package = NPOI.OpenXml4Net.OPC.OPCPackage.Open(original.DocumentFilePath, NPOI.OpenXml4Net.OPC.PackageAccess.READ);
            var restored = new NPOI.XSSF.UserModel.XSSFWorkbook(package).GetSheetAt(0);
            // LastRowNum 0 means the restored sheet has only the replaced row, so the 299 uploaded
            // rows after it are gone.
            Assert.Equal(0, restored.LastRowNum);
            Assert.Equal("replaced", restored.GetRow(0).GetCell(0).StringCellValue);
        }

        [Fact]
        public void DownloadFolderZipsItsFiles()
        {
            string folder = Module.Unique("Zip");
            // The plain name "inside" can be reused because the folder name is unique.
            var document = Module.Upload("inside", "docx", Module.Docx("zipped"), folder);
            var record = Module.Files.GetFolder(Module.Select(), Module.Files.GetFile(Module.Select(), document.SourceFileId).Result.FolderId).Result;
            // The result is cast to the file info type, whose FileData carries the zip as base64
            // and whose FileName is the folder name.
            var zip = (Unibase.Helpers.FileHelper.Infos.File)Module.Files.DownloadFolder(Module.Action(), record.FolderId).Result;
            Assert.Equal(folder, zip.FileName);
            using var archive = new ZipArchive(new MemoryStream(Convert.FromBase64String(zip.FileData)));
            // Entries use the file name plus the capitalised stored extension, so "inside" becomes
            // "inside.Docx".
            Assert.Contains(archive.Entries, e => e.FullName == "inside.Docx");
        }
    }
}

/*
 * Gives every test one shared setup and a set of builders. On first use, the static constructor
 * creates a fresh temporary folder, makes it the process's current directory, installs an
 * in-memory configuration and passes the FileManager assembly to ModuleLoader.Load. Tests then
 * resolve managers through DependencyConfig and build requests for a chosen user. Upload goes
 * through the platform file manager and reads back the single document file saved under the
 * returned document id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Collaboration.BelteVio.Managers;
using Microsoft.Extensions.Configuration;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using Unibase.Configurations;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelteVio.Tests
{
    /// <summary>The module as the host loads it, working in a folder of its own.</summary>
    public static class Module
    {
        /// <summary>
        /// Runs once, before the first member of Module is used. The GUID in "N" format (32 hex
        /// digits, no dashes) gives each run its own folder, so the relative tenants/... paths that
        /// uploads write land under it.
        /// </summary>
        static Module()
        {
            string folder = Path.Combine(Path.GetTempPath(), "beltevio-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            // These two keys are the only configuration the tests supply. PlatformTests resolves
            // the file provider by the same "BelteVioFileProvider" string.
            ConfigurationRegistry.Configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["currenturl"] = "http://127.0.0.1/",
                ["FileProvider"] = "BelteVioFileProvider"
            }).Build();
            ModuleLoader.Load(typeof(FileManager).Assembly);
        }

        /// <summary>
        /// The cast throws InvalidCastException if IFileManager resolves to any type other than
        /// FileManager.
        /// </summary>
        internal static FileManager Files => (FileManager)DependencyConfig.Resolve<IFileManager>();
        internal static Unibase.Platform.Files.Managers.IFileManager Platform => DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();

        /// <summary>
        /// Every identity uses tenant 1, and the default user is 1, named Ann. The tests expect
        /// upload paths under tenants/tenants_1/BelteVio/1 and the last-updated name "Ann" to
        /// follow these defaults.
        /// </summary>
        internal static UserIdentity Identity(long user = 1, string name = "Ann") => new UserIdentity { TenantId = 1, UserId = user, Name = name };
        internal static ActionRequest Action(long user = 1) => new ActionRequest { Identity = Identity(user) };
        internal static SelectRequest Select(long user = 1) => new SelectRequest { Identity = Identity(user) };
        /// <summary>
        /// Appends a dash and the first 8 hex digits of a new GUID, so "sales" becomes something
        /// like "sales-1a2b3c4d". Tests that share one folder and data store then don't collide on
        /// names.
        /// </summary>
        internal static string Unique(string name) => name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Single throws when the match finds no row or more than one row.
        /// </summary>
        internal static Dictionary<string, object> Row(string table, string column, object id)
            => DataStore.Rows(table, Exp.Eq(column, id)).Single();

        /// <summary>
        /// The index order is sheets[s][r][c], meaning sheet, row, cell. Sheets are named Sheet1,
        /// Sheet2, …, and every cell holds a string. For example, Xlsx(new[] { new[] { "a", "b" }
        /// }) gives one sheet with A1 "a" and B1 "b", returned as base64 for FileData.
        /// </summary>
        internal static string Xlsx(params string[][][] sheets)
        {
            var workbook = new XSSFWorkbook();
            for (int s = 0; s < sheets.Length; s++)
            {
                var sheet = workbook.CreateSheet("Sheet" + (s + 1));
                for (int r = 0; r < sheets[s].Length; r++)
                {
                    var row = sheet.CreateRow(r);
                    for (int c = 0; c < sheets[s][r].Length; c++) row.CreateCell(c).SetCellValue(sheets[s][r][c]);
                }
            }
            var stream = new MemoryStream();
            workbook.Write(stream, true);
            return Convert.ToBase64String(stream.ToArray());
        }

        /// <summary>
        /// Each string becomes its own paragraph holding a single run. The result is base64, like
        /// Xlsx.
        /// </summary>
        internal static string Docx(params string[] paragraphs)
        {
            var document = new XWPFDocument();
            foreach (string text in paragraphs) document.CreateParagraph().CreateRun().SetText(text);
            var stream = new MemoryStream();
            document.Write(stream);
            return Convert.ToBase64String(stream.ToArray());
        }

        /// <summary>Uploads one file through the platform, as its upload does; answers its document file.</summary>
        internal static Unibase.Platform.Files.Infos.DocumentFile Upload(string name, string type, string data, string folder = null, long user = 1)
        {
            // Wraps one file in the list the platform expects. SaveFileControlData returns the
            // document id, and the Single call then requires exactly one document file for that
            // id.
            var files = new List<Unibase.Platform.Files.Requests.File> { new Unibase.Platform.Files.Requests.File { FileName = name, FileType = type, FileData = data, FolderName = folder } };
            long documentId = Platform.SaveFileControlData(Action(user), files, false, name, 0);
            return Platform.GetDocumentFiles(Select(user), documentId).Result.Single();
        }
    }
}

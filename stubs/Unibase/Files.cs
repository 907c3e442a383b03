// Stand-in for the Unibase platform's file services (Unibase.Platform.Files.*): the platform is not to be
// had here. Its document store does the real work on the shared in-memory store: uploads through the
// tenant's file provider, document files, document types, and the gzip + base64 text of each file's JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Unibase.Configurations;
using Unibase.Data.Custom;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Files.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;

namespace Unibase.Platform.Files.Enums
{
    public enum FileType { Document, Spreadsheet }

    public enum DocumentType { DOC = 1, docx, rtf, txt, xlsx, xls, csv, ods, pdf, png, jpg, jpeg, gif }
}

namespace Unibase.Platform.Files.Resources
{
    public static class FilesProviders
    {
        public static UniqueKey BelteVio = new UniqueKey("Unibase", ModuleType.Platform, "Files", "Files", UniqueType.Provider, "BelteVio");
        public static UniqueKey DropBoxCloud = new UniqueKey("Unibase", ModuleType.Platform, "Files", "Files", UniqueType.Provider, "DropBoxCloud");
        public static UniqueKey GoogleCloud = new UniqueKey("Unibase", ModuleType.Platform, "Files", "Files", UniqueType.Provider, "GoogleCloud");
    }
}

namespace Unibase.Platform.Files.Infos
{
    public delegate string FileCreatedHandler(string filePath, string documentGroup, string chunkFilePath);

    public class File
    {
        public long FileId { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string FileType { get; set; }
        public long FolderId { get; set; }
        public string FileTitle { get; set; }

        /// <summary>Raised for each new document file: answers the file's JSON.</summary>
        public static event FileCreatedHandler OnFileCreated;

        internal static string RaiseFileCreated(string filePath, string documentGroup, string chunkFilePath)
            => OnFileCreated?.Invoke(filePath, documentGroup, chunkFilePath) ?? string.Empty;
    }

    public class DocumentFile : BaseInfo
    {
        public long DocumentFileId { get; set; }
        public long SourceFileId { get; set; }
        public long DocumentId { get; set; }
        public long FileProviderId { get; set; }
        public long DocumentTypeId { get; set; }
        public string DocumentFileName { get; set; }
        public string DocumentFilePath { get; set; }
        public string TxtFilePath { get; set; }
        public string FileTitle { get; set; }
        public string FileType { get; set; }
        public string DocumentTypeName { get; set; }
        public string DocumentGroup { get; set; }
        public string FileData { get; set; }

        public override Select GetQuery() => new Select(DocumentFileEntity.Table);
    }

    public class DocumentType
    {
        public long DocumentTypeId { get; set; }
        public string DocumentTypeName { get; set; }
        public string DocumentGroup { get; set; }
    }

    public class FileProvider
    {
        public long FileProviderId { get; set; }
        public string ProviderName { get; set; }
    }

    internal class DocumentFileEntity : BaseEntity, IEntity<long>
    {
        public const string Table = "unibase_documentfiles";
        public long __Id { get; set; }
        public long SourceFileId { get; set; }
        public long DocumentId { get; set; }
        public long FileProviderId { get; set; }
        public long DocumentTypeId { get; set; }
        public string DocumentFileName { get; set; }
        public string DocumentFilePath { get; set; }
        public string TxtFilePath { get; set; }
        public string FileTitle { get; set; }
        public string FileType { get; set; }
        public string DocumentTypeName { get; set; }
        public string DocumentGroup { get; set; }
        public string __PkColumn => "DocumentFileId";
        public string __TableName => Table;
    }
}

namespace Unibase.Platform.Files.Requests
{
    public class File
    {
        public long FileId { get; set; }
        public string FileName { get; set; }
        public string FileTitle { get; set; }
        public string FileType { get; set; }
        public string FileData { get; set; }
        public string FilePath { get; set; }
        public string FolderName { get; set; }
        public long RefId { get; set; }
        public long RefInstalledAppId { get; set; }
    }

    public class DocumentFile
    {
        public long DocumentFileId { get; set; }
        public long SourceFileId { get; set; }
        public long DocumentId { get; set; }
        public long FileProviderId { get; set; }
        public long DocumentTypeId { get; set; }
        public string DocumentFileName { get; set; }
        public string DocumentFilePath { get; set; }
        public string TxtFilePath { get; set; }
        public string FileTitle { get; set; }
        public string FileType { get; set; }
        public byte[] FileData { get; set; }
    }
}

namespace Unibase.Platform.Files.Providers
{
    public interface IFileProvider
    {
        string AssemblyName { get; }
        string ProviderName { get; }
        string Description { get; }
        UniqueKey UniqueId { get; }
        Stream DownloadFile(string data);
        string GetFile(Stream stream, Enums.FileType filetype, string filepath);
        Stream GetStream(string data);
        ActionResponse<Infos.File> SaveFile(ActionRequest request, Requests.File obj);
    }
}

namespace Unibase.Platform.Files.Managers
{
    using Unibase.Platform.Files.Infos;

    public interface IFileManager : IManager
    {
        long SaveFileControlData(ActionRequest request, List<Requests.File> files, bool isTemporary, string name, long documentId);
        ActionResponse<DocumentFile> SaveDocumentFile(ActionRequest request, Requests.DocumentFile documentFile);
        SelectResponse<DocumentFile> GetDocumentFile(SelectRequest request, long documentFileId);
        SelectResponse<DocumentFile> GetDocumentFileByIdOrSourceId(SelectRequest request, long id);
        SelectResponse<DocumentFile> GetDocumentFileBySourceFileId(SelectRequest request, long sourceFileId);
        SelectResponse<DocumentFile> GetBase64DocumentFile(SelectRequest request, long documentFileId);
        SelectResponse<List<DocumentFile>> GetDocumentFiles(SelectRequest request, long documentId);
        SelectResponse<DocumentType> GetDocumentType(SelectRequest request, long documentTypeId);
        SelectResponse<DocumentType> GetDocumentType(SelectRequest request, string extension);
        SelectResponse<FileProvider> GetFileProviderByTenantId(SelectRequest request, long tenantId);
        string Compress(string text);
        string Decompress(string text);
    }

    internal class FileManager : BaseManager, IFileManager
    {
        private static SelectRequest Query(UserIdentity identity) => new SelectRequest { Identity = identity };

        public long SaveFileControlData(ActionRequest request, List<Requests.File> files, bool isTemporary, string name, long documentId)
        {
            if (documentId == 0) documentId = DataStore.NextId("unibase_documents");
            FileProvider provider = GetFileProviderByTenantId(Query(request.Identity), request.Identity.TenantId).Result;
            var service = DependencyConfig.Resolve<IFileProvider>(provider.ProviderName);
            foreach (var file in files.Where(f => !string.IsNullOrEmpty(f.FileName)))
            {
                file.FileType = GetDocumentType(Query(request.Identity), file.FileType).Result?.DocumentTypeName ?? file.FileType;
                var response = service.SaveFile(request, file);
                if (response.Status == ResponseStatus.Failure) throw new InvalidOperationException(response.Errors);
                Infos.File saved = response.Result;
                SaveDocumentFile(request, new Requests.DocumentFile
                {
                    DocumentFileName = file.FileName, FileTitle = saved.FileTitle, FileType = file.FileType,
                    DocumentFilePath = saved.FilePath, SourceFileId = saved.FileId, DocumentId = documentId,
                    FileProviderId = provider.FileProviderId
                });
            }
            return documentId;
        }

        public ActionResponse<DocumentFile> SaveDocumentFile(ActionRequest request, Requests.DocumentFile req)
        {
            var query = Query(request.Identity);
            DocumentFileEntity entity = req.DocumentFileId != 0 ? _repository.Get<DocumentFileEntity>(query, req.DocumentFileId) : null;
            bool isNew = entity == null;
            if (isNew)
                entity = new DocumentFileEntity { __IsNewEntity = true, __Id = req.DocumentFileId != 0 ? req.DocumentFileId : req.SourceFileId };
            entity.SourceFileId = req.SourceFileId != 0 ? req.SourceFileId : entity.SourceFileId;
            entity.DocumentId = req.DocumentId != 0 ? req.DocumentId : entity.DocumentId;
            entity.FileProviderId = req.FileProviderId != 0 ? req.FileProviderId : entity.FileProviderId;
            entity.DocumentFileName = req.DocumentFileName ?? entity.DocumentFileName;
            entity.DocumentFilePath = req.DocumentFilePath ?? entity.DocumentFilePath;
            entity.TxtFilePath = req.TxtFilePath ?? entity.TxtFilePath;
            entity.FileTitle = req.FileTitle ?? entity.FileTitle;
            entity.FileType = req.FileType ?? entity.FileType;
            DocumentType type = req.DocumentTypeId != 0 ? GetDocumentType(query, req.DocumentTypeId).Result
                : GetDocumentType(query, req.FileType ?? Path.GetExtension(req.DocumentFilePath)).Result;
            if (type != null)
            {
                entity.DocumentTypeId = type.DocumentTypeId;
                entity.DocumentTypeName = type.DocumentTypeName;
                entity.DocumentGroup = type.DocumentGroup;
            }
            if (isNew && string.IsNullOrEmpty(entity.TxtFilePath))
            {
                entity.TxtFilePath = entity.DocumentFilePath + ".txt";
                string chunkDirectory = entity.DocumentFilePath + ".chunks";
                Directory.CreateDirectory(chunkDirectory);
                string json = Infos.File.RaiseFileCreated(entity.DocumentFilePath, entity.DocumentGroup, chunkDirectory);
                System.IO.File.WriteAllText(entity.TxtFilePath, Compress(json));
            }
            _repository.Save(request, entity);
            return ActionResponse<DocumentFile>.CreateSuccessResponse("Document file saved", GetDocumentFile(query, entity.__Id).Result);
        }

        public SelectResponse<DocumentFile> GetDocumentFile(SelectRequest request, long documentFileId)
            => Find(request, Exp.Eq("DocumentFileId", documentFileId));

        public SelectResponse<DocumentFile> GetDocumentFileBySourceFileId(SelectRequest request, long sourceFileId)
            => Find(request, Exp.Eq("SourceFileId", sourceFileId));

        public SelectResponse<DocumentFile> GetDocumentFileByIdOrSourceId(SelectRequest request, long id)
        {
            var found = GetDocumentFile(request, id);
            return found.Result != null ? found : GetDocumentFileBySourceFileId(request, id);
        }

        public SelectResponse<DocumentFile> GetBase64DocumentFile(SelectRequest request, long documentFileId)
            => GetDocumentFile(request, documentFileId);

        public SelectResponse<List<DocumentFile>> GetDocumentFiles(SelectRequest request, long documentId)
        {
            var query = Query(request.Identity);
            query.Filter(Exp.Eq("DocumentId", documentId));
            var files = GetList<DocumentFile>(query);
            files.Result.ForEach(ReadFileData);
            return files;
        }

        private SelectResponse<DocumentFile> Find(SelectRequest request, Exp filter)
        {
            var query = Query(request.Identity);
            query.Filter(filter);
            var found = GetSingle<DocumentFile>(query);
            if (found.Result != null) ReadFileData(found.Result);
            return found;
        }

        private static void ReadFileData(DocumentFile file)
        {
            if (System.IO.File.Exists(file.DocumentFilePath))
                file.FileData = Convert.ToBase64String(System.IO.File.ReadAllBytes(file.DocumentFilePath));
        }

        public SelectResponse<DocumentType> GetDocumentType(SelectRequest request, long documentTypeId)
        {
            var type = (Enums.DocumentType)documentTypeId;
            if (!Enum.IsDefined(type)) return new SelectResponse<DocumentType>();
            string extension = type.ToString().ToLower();
            string group = new[] { "doc", "docx", "rtf", "txt" }.Contains(extension) ? "Word"
                : new[] { "xlsx", "xls", "csv", "ods" }.Contains(extension) ? "Excel"
                : extension == "pdf" ? "Pdf" : "Image";
            return new SelectResponse<DocumentType>
            {
                Result = new DocumentType { DocumentTypeId = documentTypeId, DocumentTypeName = char.ToUpper(extension[0]) + extension.Substring(1), DocumentGroup = group }
            };
        }

        public SelectResponse<DocumentType> GetDocumentType(SelectRequest request, string extension)
        {
            string name = extension?.TrimStart('.');
            return !string.IsNullOrEmpty(name) && !char.IsDigit(name[0]) && Enum.TryParse(name, true, out Enums.DocumentType type)
                ? GetDocumentType(request, (long)type) : new SelectResponse<DocumentType>();
        }

        public SelectResponse<FileProvider> GetFileProviderByTenantId(SelectRequest request, long tenantId)
            => new SelectResponse<FileProvider>
            {
                Result = new FileProvider { FileProviderId = 1, ProviderName = ConfigurationRegistry.Configuration?["FileProvider"] ?? "BelteVioFileProvider" }
            };

        public string Compress(string text)
        {
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }

        public string Decompress(string text)
        {
            using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(text)), CompressionMode.Decompress);
            using var reader = new StreamReader(gzip, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}

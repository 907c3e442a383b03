using Collaboration.BelteVio.Files.Requests;
using Collaboration.BelteVio.Helpers;
using Collaboration.BelteVio.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using Unibase.Configurations;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Files.Enums;
using Unibase.Platform.Files.Infos;
using Unibase.Platform.Files.Providers;
using Unibase.Platform.Files.Resources;
using Unibase.Platform.Keys;
using File = Unibase.Platform.Files.Requests.File;
using FileManager = Collaboration.BelteVio.Managers.FileManager;

namespace Collaboration.BelteVio.Providers
{
    internal class BelteVioFileProvider : IFileProvider
    {
        public string AssemblyName
        {
            get
            {
                return GetType().AssemblyQualifiedName;
            }
        }

        public Stream DownloadFile(string data)
        {
            throw new System.NotSupportedException();
        }

        public string ProviderName => "BelteVioFileProvider";

        public string Description => "File Provider for BelteVio";

        public UniqueKey UniqueId
        {
            get
            {
                return FilesProviders.BelteVio;
            }
        }

        public string GetFile(Stream stream, FileType filetype, string filepath)
        {
            string fileData = "";
            if (filetype == FileType.Document)
            {
                fileData = DocHelper.FileDataFromPath(filepath);
            }
            else if (filetype == FileType.Spreadsheet)
            {
                fileData = SheetHelper.ToJson(filepath);
            }
            return fileData;
        }

        public Stream GetStream(string data)
        {
            throw new System.NotSupportedException();
        }

        public ActionResponse<Unibase.Platform.Files.Infos.File> SaveFile(ActionRequest request,File filereq)
        {
            var SelectReq = new SelectRequest(request.Transaction) { Identity = request.Identity };

            IFileManager FileManager = DependencyConfig.Resolve<IFileManager>();
            ActionResponse<Unibase.Platform.Files.Infos.File> actionresponse = new ActionResponse<Unibase.Platform.Files.Infos.File>();
            string userFolder = Path.GetFullPath("tenants/tenants_" + request.Identity.TenantId + "/BelteVio/" + SelectReq.Identity.UserId + "/");
            if (filereq != null)
            {
                long folderId = 0;                
                string filepath;
                string FileName = "";
                string CompareFilePath = "";
                
                        if (!string.IsNullOrEmpty(filereq.FolderName))
                        {
                            long RefFolderId = 0;
                             filepath = $"tenants/tenants_" + request.Identity.TenantId
                                    + "/BelteVio/" + SelectReq.Identity.UserId + "/" ;
                                    
                        if (filereq.RefId != 0)
                        {
                            RefFolderId = filereq.RefId;
                            CompareFilePath = FileManager.GetFolderHierarchy(SelectReq, Convert.ToInt64(filereq.RefId));
                            if (CompareFilePath != null)
                                filepath = filepath + CompareFilePath + "/" + filereq.FolderName;
                        }
                        else
                            filepath = filepath + filereq.FolderName;

                        if (!Path.GetFullPath(filepath).StartsWith(userFolder, StringComparison.Ordinal))
                            return ActionResponse<Unibase.Platform.Files.Infos.File>.CreateErrorResponse("417", "Folder is outside the user's folder");
                        if (!Directory.Exists(filepath))
                        {
                            DirectoryInfo di = Directory.CreateDirectory(filepath);
                            Collaboration.BelteVio.Files.Requests.Folder folder = new Collaboration.BelteVio.Files.Requests.Folder { ParentId = RefFolderId, FolderName = filereq.FolderName, FolderPath = filepath, InstalledAppId = Convert.ToInt64(filereq.RefInstalledAppId) };
                            var actionresponseforfolder = FileManager.SaveFolder(request, folder);
                            folderId = actionresponseforfolder.Result.FolderId;
                        }
                        else
                        {
                            folderId = FileManager.GetFolder(SelectReq, filepath).Result.FolderId;
                            Console.WriteLine("Already Folder Exits With Same Name");
                        }
                        filepath = filepath + "/";
                    }
                        else
                        {
                        if (string.IsNullOrEmpty(filereq.FilePath))
                        {

                            filepath = $"tenants/tenants_" + request.Identity.TenantId
                                + "/BelteVio/" + SelectReq.Identity.UserId + "/" ;
                        }
                        else {
                            
                            filepath = filereq.FilePath;
                        }

                        if (filereq.RefId != 0)
                        {
                            folderId = filereq.RefId;
                            CompareFilePath = FileManager.GetFolderHierarchy(SelectReq, Convert.ToInt64(filereq.RefId));
                            if (CompareFilePath != null)
                              filepath = filepath + CompareFilePath + "/" ;
                        }


                    }
                FileName= filepath + filereq.FileName;

                string docPath = Path.GetFullPath(filepath);
                if (!docPath.StartsWith(userFolder, StringComparison.Ordinal) || !Path.GetFullPath(FileName + "." + filereq.FileType).StartsWith(userFolder, StringComparison.Ordinal))
                    return ActionResponse<Unibase.Platform.Files.Infos.File>.CreateErrorResponse("417", "File is outside the user's folder");
                if (!Directory.Exists(docPath)) Directory.CreateDirectory(docPath);
                var Path1 = filepath + filereq.FileName + "." + filereq.FileType;
                bool FilePath = System.IO.File.Exists(Path1);
                    if (!FilePath)
                    {
                        FileStream fs = System.IO.File.Create(Path1);
                        fs.Close();
                    }
                if (!string.IsNullOrEmpty(filereq.FileData))
                {
                    byte[] bytes = Convert.FromBase64String(filereq.FileData);
                    System.IO.File.WriteAllBytes(Path1, bytes);
                }
                filereq.FilePath = Path1;
                long size = new FileInfo(Path1).Length;
                List<string> FileSizeResullt = FileManager.GetFileSize(size);
                double fileSize = 0; string SizeUnit = "";
                    if (FileSizeResullt != null)
                    {
                        fileSize = Math.Round(Convert.ToDouble(FileSizeResullt[0]), 2);
                        SizeUnit = FileSizeResullt[1];
                    }
                 string sitedirectory = ConfigurationRegistry.Configuration["currenturl"];
                string fileurl = FileManager.getFileUrl();
                Unibase.Platform.Files.Enums.DocumentType documentType = Unibase.Platform.Files.Enums.DocumentType.DOC;
                bool IsFileType = Enum.IsDefined(typeof(Unibase.Platform.Files.Enums.DocumentType), filereq.FileType.ToLower());
                if (IsFileType)
                {
                    documentType = (Unibase.Platform.Files.Enums.DocumentType)Enum.Parse(typeof(Unibase.Platform.Files.Enums.DocumentType), filereq.FileType.ToLower());                    
                }
                var FileManager1 = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();
                var doctype = FileManager1.GetDocumentType(SelectReq, Convert.ToInt64(documentType)).Result;
                string thumbnail = "";
                    if (doctype != null)
                    {
                        if (doctype.DocumentGroup == "Excel")
                        {
                            thumbnail = SheetHelper.Thumbnail(Path1);
                        }
                        if (doctype.DocumentGroup == "Image")
                        {
                            thumbnail = "data:image/*;base64," + filereq.FileData;
                        }
                }
                string temptitle = filereq.FileName;
                if (filereq.FileTitle != null)
                    temptitle = filereq.FileTitle;
                Collaboration.BelteVio.Files.Requests.File fli = new Collaboration.BelteVio.Files.Requests.File { FileId = filereq.FileId, FileName = filereq.FileName, FileTitle = temptitle, FilePath = filereq.FilePath, FileType = filereq.FileType, InstalledAppId = filereq.RefInstalledAppId, FileTypeId = (int)documentType, FileExists = FilePath, FolderId = folderId, FileSize = fileSize, FileUrl = fileurl, SizeUnit = SizeUnit, Thumbnail = thumbnail, DocumentGroup = doctype?.DocumentGroup };

                var actionResponse = FileManager.Save(request, fli);

                actionresponse.Result = new Unibase.Platform.Files.Infos.File {
                    FileId = actionResponse.Result.FileId,
                    FileName = actionResponse.Result.FileName, FilePath = actionResponse.Result.FilePath,
                    FileType = actionResponse.Result.FileType, FolderId = actionResponse.Result.FolderId,FileTitle=actionResponse.Result.FileTitle
                };
            }
            return actionresponse;
        }
        }
}

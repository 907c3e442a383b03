/*
 * Stores and reads files for the BelteVio provider on the local disk under a per-tenant, per-user
 * folder. SaveFile works out the target folder, rejects any resolved path that falls outside the
 * user's folder, and writes the decoded bytes. It then records the folder and the file through the
 * resolved IFileManager. GetFile turns a stored document or spreadsheet into a string through the
 * document and sheet helpers. The stream and download operations are not supported.
 */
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

        /// <summary>
        /// Only Document and Spreadsheet types are read; any other type returns an empty string.
        /// </summary>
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

        /// <summary>
        /// Returns an empty response with no Result when filereq is null; otherwise every path is
        /// checked against the user's folder before anything is written.
        /// </summary>
        public ActionResponse<Unibase.Platform.Files.Infos.File> SaveFile(ActionRequest request,File filereq)
        {
            var SelectReq = new SelectRequest(request.Transaction) { Identity = request.Identity };

            IFileManager fileManager = DependencyConfig.Resolve<IFileManager>();
            ActionResponse<Unibase.Platform.Files.Infos.File> actionresponse = new ActionResponse<Unibase.Platform.Files.Infos.File>();
            // The trailing "/" keeps the prefix checks exact: for tenant 1, user 12 resolves to
            // ".../tenants_1/BelteVio/12/", so a path under ".../123/" does not pass as user 12's.
            string userFolder = Path.GetFullPath("tenants/tenants_" + request.Identity.TenantId + "/BelteVio/" + SelectReq.Identity.UserId + "/");
            if (filereq != null)
            {
                long folderId = 0;                
                string filepath;
                string FileName = "";
                string folderHierarchy = "";
                
                        // A named folder is created, or found, under the user's root, or under the
                        // hierarchy of the RefId folder, and the file is then placed inside it.
                        if (!string.IsNullOrEmpty(filereq.FolderName))
                        {
                            long RefFolderId = 0;
                             filepath = $"tenants/tenants_" + request.Identity.TenantId
                                    + "/BelteVio/" + SelectReq.Identity.UserId + "/" ;
                                    
                        if (filereq.RefId != 0)
                        {
                            RefFolderId = filereq.RefId;
                            folderHierarchy = fileManager.GetFolderHierarchy(SelectReq, Convert.ToInt64(filereq.RefId));
                            if (folderHierarchy != null)
                                filepath = filepath + folderHierarchy + "/" + filereq.FolderName;
                        }
                        else
                            filepath = filepath + filereq.FolderName;

                        // The path is resolved first, so a FolderName such as "../other" that
                        // leaves the user's folder is rejected with code "417" before any
                        // directory is created.
                        if (!Path.GetFullPath(filepath).StartsWith(userFolder, StringComparison.Ordinal))
                            return ActionResponse<Unibase.Platform.Files.Infos.File>.CreateErrorResponse("417", "Folder is outside the user's folder");
                        // A new directory also gets a folder record, whose id becomes the file's
                        // folder.
                        if (!Directory.Exists(filepath))
                        {
                            Directory.CreateDirectory(filepath);
                            Collaboration.BelteVio.Files.Requests.Folder folder = new Collaboration.BelteVio.Files.Requests.Folder { ParentId = RefFolderId, FolderName = filereq.FolderName, FolderPath = filepath, InstalledAppId = Convert.ToInt64(filereq.RefInstalledAppId) };
                            var actionresponseforfolder = fileManager.SaveFolder(request, folder);
                            folderId = actionresponseforfolder.Result.FolderId;
                        }
                        else
                        {
                            // An existing directory is looked up by its path to reuse its folder
                            // id, so saving again with the same FolderName does not create a
                            // duplicate record.
                            folderId = fileManager.GetFolder(SelectReq, filepath).Result.FolderId;
                            Console.WriteLine("Already Folder Exits With Same Name");
                        }
                        // The separator makes the file name below land inside the folder instead
                        // of being joined onto the folder name.
                        filepath = filepath + "/";
                    }
                        else
                        {
                        // Without a folder name, a client-supplied FilePath is used as the base.
                        // The containment check below is what rejects it when it points outside
                        // the user's folder.
                        if (string.IsNullOrEmpty(filereq.FilePath))
                        {

                            filepath = $"tenants/tenants_" + request.Identity.TenantId
                                + "/BelteVio/" + SelectReq.Identity.UserId + "/" ;
                        }
                        else {
                            
                            filepath = filereq.FilePath;
                        }

                        // RefId names the existing folder that receives the file, and its
                        // hierarchy is appended to the base path.
                        if (filereq.RefId != 0)
                        {
                            folderId = filereq.RefId;
                            folderHierarchy = fileManager.GetFolderHierarchy(SelectReq, Convert.ToInt64(filereq.RefId));
                            if (folderHierarchy != null)
                              filepath = filepath + folderHierarchy + "/" ;
                        }


                    }
                FileName= filepath + filereq.FileName;

                string docPath = Path.GetFullPath(filepath);
                // Both the directory and the full file name with its extension are resolved and
                // checked, because a FileName or FileType containing ".." can escape the user's
                // folder even when the directory is inside it.
                if (!docPath.StartsWith(userFolder, StringComparison.Ordinal) || !Path.GetFullPath(FileName + "." + filereq.FileType).StartsWith(userFolder, StringComparison.Ordinal))
                    return ActionResponse<Unibase.Platform.Files.Infos.File>.CreateErrorResponse("417", "File is outside the user's folder");
                if (!Directory.Exists(docPath)) Directory.CreateDirectory(docPath);
                var storedFilePath = filepath + filereq.FileName + "." + filereq.FileType;
                // fileExists is taken before the file is created, so it records whether this save
                // replaces a file that was already on disk.
                bool fileExists = System.IO.File.Exists(storedFilePath);
                    if (!fileExists)
                    {
                        // The stream is closed at once, so WriteAllBytes below can open the same
                        // file.
                        FileStream fs = System.IO.File.Create(storedFilePath);
                        fs.Close();
                    }
                if (!string.IsNullOrEmpty(filereq.FileData))
                {
                    // FileData must be base64; Convert.FromBase64String throws FormatException on
                    // anything else. When FileData is empty, the existing or newly created empty
                    // file is kept as it is.
                    byte[] bytes = Convert.FromBase64String(filereq.FileData);
                    System.IO.File.WriteAllBytes(storedFilePath, bytes);
                }
                // The request's FilePath is overwritten with the stored relative path, which is
                // the value saved in the file record.
                filereq.FilePath = storedFilePath;
                long size = new FileInfo(storedFilePath).Length;
                // GetFileSize returns the number at index 0 and the unit at index 1, for example
                // "1.23456" and "KB" give 1.23 KB. A null result leaves the size at 0 with an
                // empty unit.
                List<string> fileSizeResult = fileManager.GetFileSize(size);
                double fileSize = 0; string SizeUnit = "";
                    if (fileSizeResult != null)
                    {
                        fileSize = Math.Round(Convert.ToDouble(fileSizeResult[0]), 2);
                        SizeUnit = fileSizeResult[1];
                    }
                string fileurl = fileManager.getFileUrl();
                Unibase.Platform.Files.Enums.DocumentType documentType = Unibase.Platform.Files.Enums.DocumentType.DOC;
                // Enum.IsDefined is case-sensitive, so only a member named exactly like the
                // lowercased FileType matches; any other type keeps the DOC default.
                bool IsFileType = Enum.IsDefined(typeof(Unibase.Platform.Files.Enums.DocumentType), filereq.FileType.ToLower());
                if (IsFileType)
                {
                    documentType = (Unibase.Platform.Files.Enums.DocumentType)Enum.Parse(typeof(Unibase.Platform.Files.Enums.DocumentType), filereq.FileType.ToLower());                    
                }
                var platformFileManager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();
                // The numeric enum value selects the document type record, and its DocumentGroup
                // decides whether a thumbnail is built.
                var doctype = platformFileManager.GetDocumentType(SelectReq, Convert.ToInt64(documentType)).Result;
                string thumbnail = "";
                    if (doctype != null)
                    {
                        // Spreadsheet thumbnails are made from the stored file. Image thumbnails
                        // are a data URI built from the uploaded base64, and other groups get an
                        // empty thumbnail.
                        if (doctype.DocumentGroup == "Excel")
                        {
                            thumbnail = SheetHelper.Thumbnail(storedFilePath);
                        }
                        if (doctype.DocumentGroup == "Image")
                        {
                            thumbnail = "data:image/*;base64," + filereq.FileData;
                        }
                }
                // The title falls back to the file name when no FileTitle is given.
                string temptitle = filereq.FileName;
                if (filereq.FileTitle != null)
                    temptitle = filereq.FileTitle;
                Collaboration.BelteVio.Files.Requests.File file = new Collaboration.BelteVio.Files.Requests.File { FileId = filereq.FileId, FileName = filereq.FileName, FileTitle = temptitle, FilePath = filereq.FilePath, FileType = filereq.FileType, InstalledAppId = filereq.RefInstalledAppId, FileTypeId = (int)documentType, FileExists = fileExists, FolderId = folderId, FileSize = fileSize, FileUrl = fileurl, SizeUnit = SizeUnit, Thumbnail = thumbnail, DocumentGroup = doctype?.DocumentGroup };

                // The file record carries the folder id, size, URL, thumbnail and whether the file
                // already existed.
                var actionResponse = fileManager.Save(request, file);

                // Only the id, name, path, type, folder and title from the saved record are copied
                // into the returned platform file.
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

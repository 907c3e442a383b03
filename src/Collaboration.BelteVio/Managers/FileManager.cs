/*
 * Manages file and folder records and the spreadsheet and word documents behind them, using the
 * platform repository, the platform file manager and the tenant's file provider. Lookups set one
 * equality filter on a SelectRequest and call GetSingle or GetList. Saves merge request fields
 * into an entity inside a transaction that is committed or rolled back only by the call that
 * started it, so nested saves join their caller's transaction. Deletes are soft: the save path
 * writes status 2. Spreadsheet content is kept as compressed workbook JSON in a text file.
 * SaveSpreadSheet queues autosave requests in the static ReqArray and replays them through
 * saveWorkbook under a lock, while the download, restore and copy methods move data between that
 * text file, the original document file and temporary export files under tenant folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Unibase.Data.Expressions;
using Unibase.Platform;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using Unibase.Configurations;
using Unibase.Helpers.EmailHelper;
using Collaboration.BelteVio.Files.Entities;
using Collaboration.BelteVio.Files.Infos;
using Collaboration.BelteVio.Entities;
using Collaboration.BelteVio.Infos;
using Syncfusion.EJ2.DocumentEditor;
using Syncfusion.EJ2.Spreadsheet;
using Collaboration.BelteVio.Files.Requests;
using Newtonsoft.Json;
using Collaboration.BelteVio.Helpers;
using Collaboration.BelteVio.Requests;
using Unibase.Helpers.FileHelper;
using Microsoft.AspNetCore.Mvc;
using System.IO.Compression;
using Syncfusion.EJ2;
using File = System.IO.File;
using Folder = Collaboration.BelteVio.Files.Infos.Folder;
using FileShare = Collaboration.BelteVio.Files.Infos.FileShare;
using ShareUsers = Collaboration.BelteVio.Files.Infos.ShareUsers;

namespace Collaboration.BelteVio.Managers
{
    /// <summary>
    /// Apart from the two static members below, instance state comes only from BaseManager. Those
    /// statics are shared by every instance and every request in the process.
    /// </summary>
    public class FileManager : BaseManager, IFileManager
    {
        /// <summary>
        /// In this class it is set and cleared only inside SaveSpreadSheet, which holds lock
        /// (ReqArray) for its whole body. It marks that the queue is being replayed, and the
        /// finally block there resets it to false even when an error occurs.
        /// </summary>
        public static bool IsServerExecuting { get; set; }
        /// <summary>
        /// Process-wide queue of pending spreadsheet autosaves. SaveSpreadSheet appends to it,
        /// saveWorkbook consumes it from index 0, and the list object itself is the lock that
        /// serialises autosaves.
        /// </summary>
        public static List<SpreadSheetAutoSave> ReqArray = new List<SpreadSheetAutoSave>();

        /// <summary>
        /// Filters on FileId and returns one record. When the record has a non-zero FolderId, the
        /// folder is fetched through the same SelectRequest and its name is copied into FolderName,
        /// so callers get the folder name without a query of their own.
        /// </summary>
        [SelectMethod(ApiName = "getfile", AppName = "beltevio", Description = "getfile",
         ModuleName = "file", UniqueName = "collaboration_beltevio_getfile", MethodName = "getfile", PackageName = "collaboration", ParamName1 = "Id")]
        public SelectResponse<Files.Infos.File> GetFile(SelectRequest selectRequest,long Id)
        {
            Exp filter = Exp.Eq(Files.Infos.File.Property.FileId.ToString(), Id);
            selectRequest.Filter(filter);
            SelectResponse<Files.Infos.File> response = base.GetSingle<Files.Infos.File>(selectRequest);
            // A FolderId of 0 skips the folder lookup, so FolderName stays at whatever the record
            // query returned.
            if (response.Result.FolderId != 0)
            {
               
                var folder= GetFolder(selectRequest, response.Result.FolderId).Result;
                if(folder!=null)
                {
                    response.Result.FolderName = folder.FolderName;
                }
               
            }
            return response;
        }
        /// <summary>
        /// Exact match on FileName. Save calls this when the request flags FileExists.
        /// </summary>
        public SelectResponse<Files.Infos.File> GetFile(SelectRequest selectRequest,string Filename)
        {
            Exp filter = Exp.Eq(Files.Infos.File.Property.FileName.ToString(), Filename);
            selectRequest.Filter(filter);
            SelectResponse<Files.Infos.File> response = base.GetSingle<Files.Infos.File>(selectRequest);

            return response;
        }
        /// <summary>
        /// Exact match on SourceId, the id the record carries from the platform's file side.
        /// </summary>
        public SelectResponse<Files.Infos.File> GetFileBySourceId(SelectRequest selectRequest,long SourceId)
        {
            Exp filter = Exp.Eq(Files.Infos.File.Property.SourceId.ToString(), SourceId);
            selectRequest.Filter(filter);
            SelectResponse<Files.Infos.File> response = base.GetSingle<Files.Infos.File>(selectRequest);

            return response;
        }
        /// <summary>
        /// Lists files whose FolderId equals the given id. GetAll and GetFolderItems pass the same
        /// id here that they use as the ParentId when listing subfolders.
        /// </summary>
        public SelectResponse<List<Files.Infos.File>> GetFiles(SelectRequest selectRequest,long folderid)
		{
            var filter = Exp.Eq(Files.Infos.File.Property.FolderId.ToString(), folderid);
            selectRequest.Filter(filter);
            SelectResponse<System.Collections.Generic.List<Files.Infos.File>> response = base.GetList<Files.Infos.File>(selectRequest);

            return response;
        }

        /// <summary>
        /// Finds a file by its FileUrl. When the record has a FileTypeId, FileType on the result is
        /// replaced by the DocumentGroup of the platform document type. Callers therefore see a
        /// group name rather than the stored type.
        /// </summary>
        [SelectMethod(ApiName = "getFileByUrl", AppName = "beltevio", Description = "getFileByUrl",
        ModuleName = "files", UniqueName = "collaboration_files_getfilebyurl", MethodName = "getfilebyurl", PackageName = "collaboration", ParamName1 = "Url")]
        public SelectResponse<Files.Infos.File> GetFileByUrl(SelectRequest selectRequest, string Url)
        {
            Exp filter = Exp.Eq(Files.Infos.File.Property.FileUrl.ToString(), Url);
            selectRequest.Filter(filter);
            SelectResponse<Files.Infos.File> response = base.GetSingle<Files.Infos.File>(selectRequest);
            if (response.Result.FileTypeId != 0)
            {
                // The platform file manager is resolved on each call rather than held in a field.
                var platformfilemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();
                var documenttype = platformfilemanager.GetDocumentType(selectRequest, response.Result.FileTypeId).Result;
                if (documenttype != null)
                {
                    response.Result.FileType = documenttype.DocumentGroup;
                }
            }
            return response;
        }

        /// <summary>
        /// Turns a byte count into a value and a unit name, as a two-item list. For example, 1536
        /// gives a unit index of 1 because log base 1024 of 1536 is about 1.06, the value is 1536 /
        /// 1024 = 1.5, and the result is ["1.5", "KB"].
        /// </summary>
        public List<string> GetFileSize(double filesize)
        {
            List<string> sizeinfo = new List<string>();
            string[] units = new string[] { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            int decimalPlaces = 1;
            // Negative sizes return ["-", ""] instead of a number.
            if (filesize < 0)
            {
                sizeinfo = new List<string>() { "-", "" };
                return sizeinfo;
            }
            // Values below 1 are forced to index 0 (bytes), which also keeps zero away from
            // Math.Log.
            int unitindex = filesize < 1 ? 0 : (int)Math.Log(filesize, 1024);
            // Dividing by 1 shifted left by index*10 divides by 1024 to the power of the index,
            // for example 1 << 20 = 1048576 for MB.
            decimal adjustedsize = (decimal)filesize / (decimal)(1L << (unitindex * 10));
            // Values that would display as 1000 or more move up one unit. For 1048000 bytes the
            // index is 1 and the value is 1023.4375. That rounds to 1023.4, which is at least
            // 1000, so the value becomes about 0.9995 MB.
            if (Math.Round(adjustedsize, decimalPlaces) >= 1000)
            {
                unitindex++;
                adjustedsize /= 1024;
            }
            // The rounding above is used only for the unit decision; the value is returned
            // unrounded through decimal.ToString.
            sizeinfo = new List<string>() { adjustedsize.ToString(), units[unitindex] };
            return sizeinfo;
        }

        /// <summary>
        /// Creates or updates a file record. Each request field replaces the stored one only when
        /// it is non-empty or non-zero, so callers such as Move, Priority and RenameFileTitle can
        /// send just the fields they change. The result is the record re-read after saving.
        /// </summary>
        public ActionResponse<Files.Infos.File> Save(ActionRequest request, Files.Requests.File filereq)
        {
            var result = new SelectResponse<Files.Infos.File>();
            var appmanager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            if (filereq != null)
            {
                // BeginTransaction either starts a transaction or joins the one already on the
                // request. StartedLocal below ensures only the starting call commits or rolls
                // back.
                using (var tran = request.BeginTransaction())
                {
                    try
                    {
                        var selectreq = new SelectRequest(request.Transaction)
                        {
                            Identity = request.Identity
                        };
                        FileEntity fileEntity = new FileEntity();
                        var selectRes = new SelectResponse<Files.Infos.File>();
                        if (filereq.FileExists)
                        {
                            selectRes = GetFile(selectreq, filereq.FileName);
                        }
                        if (filereq.FileId != 0)
                        {
                            // A non-zero FileId loads the existing entity. A FileId of 0 gets a
                            // fresh entity marked new, so the save inserts a row.
                            fileEntity = _repository.Get<FileEntity>(selectreq, filereq.FileId);
                        }
                        if (filereq.FileId == 0)
                        {
                            fileEntity = new FileEntity { __IsNewEntity = true };
                        }
                        var modulename = "Unibase_Platform_Forms_BelteVio_App_BelteVio";
                        long installedappid = filereq.InstalledAppId;
                        // When the request carries no InstalledAppId, the id comes from the
                        // installed app registered under the fixed module name.
                        if (installedappid == 0)
                        {
                            var installedapp = appmanager.GetInstalledApp(srequest, modulename).Result;
                            installedappid = installedapp.InstalledAppId;
                        }
                        // Merge rule for every assignment that follows: empty strings and zero
                        // numbers mean "keep the stored value".
                        fileEntity.FileName = !string.IsNullOrEmpty(filereq.FileName) ? filereq.FileName : fileEntity.FileName;
                        fileEntity.FilePath = !string.IsNullOrEmpty(filereq.FilePath) ? filereq.FilePath : fileEntity.FilePath;
                        fileEntity.FileSize = filereq.FileSize != 0 ? filereq.FileSize : fileEntity.FileSize;
                        fileEntity.FileType = !string.IsNullOrEmpty(filereq.FileType) ? filereq.FileType : fileEntity.FileType;
                        fileEntity.FolderId = filereq.FolderId != 0 ? filereq.FolderId : fileEntity.FolderId;
                        fileEntity.InstalledAppId = filereq.InstalledAppId != 0 ? filereq.InstalledAppId : installedappid;
                        fileEntity.FileTypeId = filereq.FileTypeId != 0 ? filereq.FileTypeId : fileEntity.FileTypeId;
                        fileEntity.FileUrl = !string.IsNullOrEmpty(filereq.FileUrl) ? filereq.FileUrl : fileEntity.FileUrl;
                        fileEntity.SizeUnit = !string.IsNullOrEmpty(filereq.SizeUnit) ? filereq.SizeUnit : fileEntity.SizeUnit;
                        // Priority is nullable. A null Priority formats as an empty string, so the
                        // stored priority is kept; true or false from the caller overwrites it.
                        fileEntity.Priority = !string.IsNullOrEmpty(filereq.Priority.ToString()) ? filereq.Priority.Value : fileEntity.Priority;
                        fileEntity.versionfileid = filereq.versionfileid != 0 ? filereq.versionfileid : fileEntity.versionfileid;
                        fileEntity.statusid = filereq.statusId != 0 ? filereq.statusId : fileEntity.statusid;
                        // Title falls back from the request title, to the stored title, to the
                        // file name. A new file saved without a title therefore shows its file
                        // name.
                        fileEntity.FileTitle = !string.IsNullOrEmpty(filereq.FileTitle) ? filereq.FileTitle : fileEntity.FileTitle ?? fileEntity.FileName;
                        fileEntity.Thumbnail = !string.IsNullOrEmpty(filereq.Thumbnail) ? filereq.Thumbnail : fileEntity.Thumbnail;
                        fileEntity.DocumentGroup = !string.IsNullOrEmpty(filereq.DocumentGroup) ? filereq.DocumentGroup : fileEntity.DocumentGroup;
                        ActionResponse<FileEntity> entityRes = _repository.Save<FileEntity>(request, fileEntity);
                        // The saved entity's __Id is used to re-read the record through GetFile,
                        // so the response carries the stored values and the FolderName lookup.
                        result = GetFile(selectreq, entityRes.Result.__Id);
                    }
                    catch (Exception exception)
                    {
                        // Any failure rolls back only a locally started transaction and turns into
                        // a 417 error response with the exception message.
                        if (tran.StartedLocal)
                            request.RollbackTransaction();
                        return ActionResponse<Files.Infos.File>.CreateErrorResponse("417", exception.Message);
                    }
                    if (tran.StartedLocal)
                        request.CommitTransaction();
                }
            }
            // With a null request no transaction is opened, and a success response with a null
            // result is returned.
            return ActionResponse<Files.Infos.File>.CreateSuccessResponse
                ("File Saved Successfully", result.Result);
        }

        /// <summary>
        /// Soft-deletes a file or folder by saving it with statusId 2. FileType chooses the branch
        /// and is compared case-insensitively.
        /// </summary>
        [ActionMethod(ApiName = "DeleteFile", AppName = "beltevio", Description = "deletefile",
        ModuleName = "files", UniqueName = "collaboration_beltevio_deletefile", MethodName = "deletefile", PackageName = "collaboration")]
        public ActionResponse DeleteFile(ActionRequest request, Files.Requests.File file)
        {
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            if (file.FileType.ToLower() == "file")
            {
                var entity = GetFile(srequest, file.FileId).Result;
                if (entity != null)
                {
                    // The stored values are copied into the request so the merge in Save keeps
                    // them. Only statusId actually changes.
                    Files.Requests.File filereq = new Files.Requests.File()
                    {
                        FileId = entity.FileId,
                        FolderId = entity.FolderId,
                        FileName = entity.FileName,
                        FileSize = entity.FileSize,
                        FileType = entity.FileType,
                        FilePath = entity.FilePath,
                        statusId = 2
                    };
                    var  Response  = Save(request, filereq);
                    if (Response.Status == ResponseStatus.Success)
                    {
                        return ActionResponse.CreateSuccessResponse("File Delete Succesfully");
                    }
                    else
                    {
                        return ActionResponse.CreateErrorResponse("417", "File Delete Succesfully");
                    }
                }

                else
                {
                    return ActionResponse.CreateErrorResponse("417", "File Delete Succesfully");
                }
            }
            else if (file.FileType.ToLower() == "folder")
            {
                // Folders are soft-deleted through SaveFolder with only FolderId and statusId set,
                // so every other folder field is kept.
                var folder = GetFolder(srequest, file.FileId).Result;
                if (folder != null)
                {
                    Files.Requests.Folder filereq = new Files.Requests.Folder()
                    {
                        FolderId = file.FileId,
                        statusId=2
                    };
                    var Response = SaveFolder(request, filereq);
                    if (Response.Status == ResponseStatus.Success)
                    {
                        return ActionResponse.CreateSuccessResponse("Folder Delete Succesfully");

                    }
                }
            }
            
            // Reached when the folder is missing, its save fails, or FileType is neither "file"
            // nor "folder". It still reports success and echoes the FileType.
            return ActionResponse.CreateSuccessResponse("Delete succesfully",file.FileType);
        }
        /// <summary>
        /// Returns the subfolders and files under one parent id in a single FolderItems. Both
        /// queries reuse the same SelectRequest, and Parentid is always reported as 0 here.
        /// </summary>
        [SelectMethod(ApiName = "getAll", AppName = "beltevio", Description = "getall",
        ModuleName = "folder", UniqueName = "collaboration_folder_getall", MethodName = "getAll", PackageName = "collaboration", ParamName1 = "parentid")]
        public SelectResponse<FolderItems> GetAll(SelectRequest selectRequest, long parentid)
		{
            SelectResponse<List<Folder>> folders = GetFolders(selectRequest, parentid);
            SelectResponse<List<Files.Infos.File>> files = GetFiles(selectRequest, parentid);

            FolderItems folderItems = new FolderItems();
            var response = new SelectResponse<FolderItems>()
            {
                Result = folderItems
            };
            folderItems.Folders = folders.Result;
            folderItems.Files = files.Result;
            folderItems.Parentid = 0;
            return response;
        }
        /// <summary>
        /// Folder by primary key.
        /// </summary>
        [SelectMethod(ApiName = "getfolder", AppName = "beltevio", Description = "getfolder",
        ModuleName = "folder", UniqueName = "collaboration_folder_getfolder", MethodName = "getfolder", PackageName = "collaboration", ParamName1 = "Id")]
        public SelectResponse<Folder> GetFolder(SelectRequest selectRequest, long Id)
        {
            Exp filter = Exp.Eq(Files.Infos.Folder.Property.FolderId.ToString(), Id);
            selectRequest.Filter(filter);
            SelectResponse<Folder> response = base.GetSingle<Folder>(selectRequest);

            return response;

        }
        /// <summary>
        /// Folder by exact FolderPath.
        /// </summary>
        public SelectResponse<Folder> GetFolder(SelectRequest selectRequest, string folderpath)
        {

            Exp filter = Exp.Eq(Files.Infos.Folder.Property.FolderPath.ToString(), folderpath);
            selectRequest.Filter(filter);
            SelectResponse<Folder> response = base.GetSingle<Folder>(selectRequest);

            return response;

        }
        /// <summary>
        /// Unlike the other lookups, this ANDs the name test onto whatever filter the request
        /// already carries. A caller gets a workspace-wide name check only when it passes a request
        /// with no prior filter.
        /// </summary>
        public SelectResponse<Folder> GetFolderbyFoldername(SelectRequest selectRequest, string foldername)
        {

            Exp filter = selectRequest.Filter();
            filter &= Exp.Eq(Files.Infos.Folder.Property.FolderName.ToString(), foldername);
            selectRequest.Filter(filter);
            SelectResponse<Folder> response = base.GetSingle<Folder>(selectRequest);

            return response;

        }

        /// <summary>
        /// Lists folders whose ParentId equals the given id.
        /// </summary>
        [SelectMethod(ApiName = "getfoldersbyparent", AppName = "beltevio", Description = "getfoldersbyparent",
       ModuleName = "folder", UniqueName = "collaboration_folder_getfoldersbyparent", MethodName = "getfoldersbyparent", PackageName = "collaboration", ParamName1 = "parentid")]
        public SelectResponse<List<Folder>> GetFolders(SelectRequest selectRequest, long parentid)
		{
            var filter = Exp.Eq(Files.Infos.Folder.Property.ParentId.ToString(), parentid);
            selectRequest.Filter(filter);
            SelectResponse<List<Folder>> response = base.GetList<Folder>(selectRequest);
            return response;
        }
        /// <summary>
        /// Builds a relative path of folder names from the root down to the given folder by
        /// following ParentId links. For example, C with parent B, whose parent is A with ParentId
        /// 0, gives A, B and C joined with the platform path separator. An unknown id gives an
        /// empty string.
        /// </summary>
        public string GetFolderHierarchy(SelectRequest request, long folderid)
        {
            SelectResponse<List<Folder>> response = new SelectResponse<List<Folder>>();
            List<Folder> folderlist = new List<Folder>();
            var folderdata = GetFolder(request, folderid);
            
          string folderpath = "";
            if (folderdata.Result!=null)
            {
                folderlist.Add(folderdata.Result);
                long parentid = folderdata.Result.ParentId;
                // Climbs until a ParentId of 0 is reached. A missing parent record also ends the
                // walk, so the path then starts at the highest folder still found.
                while(parentid !=0)
                {
                    var parentfolder = GetFolder(request, parentid);
                    if(parentfolder.Result!=null)
                    {
                        parentid = parentfolder.Result.ParentId;
                        folderlist.Add(parentfolder.Result);

                    }
                    else
                    {
                        parentid = 0;
                    }
                    
                }
            }
            // The list was collected child-first, so it is reversed before the names are combined
            // root-first.
            folderlist.Reverse();
            response.Result = folderlist;
            for (int i = 0; i < response.Result.Count; i++)
            {
                folderpath = Path.Combine(folderpath, response.Result[i].FolderName);
            }
            return folderpath;

        }
    
        /// <summary>
        /// Returns the subfolders and files of one folder, plus that folder's own ParentId as
        /// Parentid so a client can navigate one level up.
        /// </summary>
        [SelectMethod(ApiName = "getFolderItems", AppName = "beltevio", Description = "getFolderItems",
        ModuleName = "folder", UniqueName = "collaboration_folder_getfolderitems", MethodName = "getfolderItems", PackageName = "collaboration", ParamName1 = "folderid")]
        public SelectResponse<FolderItems> GetFolderItems(SelectRequest selectRequest, long folderid)
		{
            var folderdata = GetFolder(selectRequest, folderid).Result;
            var folders = GetFolders(selectRequest, folderid);
            var files = GetFiles(selectRequest, folderid);

            var response = new SelectResponse<FolderItems>();
            // A result object is built when either list came back. Otherwise the response keeps a
            // null Result.
            if (folders.Result != null || files.Result != null)
            {
                var folderItems = new FolderItems()
                {
                    Files = files.Result,
                    Folders = folders.Result
                };
                 response = new SelectResponse<FolderItems>()
                {
                    Result = folderItems
                };
            }
            if(folderdata != null)
            {
                response.Result.Parentid = folderdata.ParentId;
            }

            return response;
        }
        /// <summary>
        /// Creates or updates a folder. It keeps folder names distinct by swapping in a GUID name
        /// and keeping the requested name as the title, gives new folders a random URL, and merges
        /// the remaining fields with the same rule as Save.
        /// </summary>
        [ActionMethod(ApiName = "savefolder", AppName = "beltevio", Description = "savefolder",
        ModuleName = "folder", UniqueName = "collaboration_folder_savefolder", MethodName = "savefolder", PackageName = "collaboration")]
        public ActionResponse<Folder> SaveFolder(ActionRequest request, Files.Requests.Folder req)
        {
            var result = new SelectResponse<Folder>();
            var appmanager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            // Color defaults to "light" when the request has none, so a save without a color
            // resets the stored color to "light".
            var filtercolor = "light";
            if (req.Color != null)
            {
                filtercolor = req.Color;
            }
            if (req != null)
            {
                using (var tran = request.BeginTransaction())

                {
                    try
                    {
                        var selectreq = new SelectRequest(request.Transaction)
                        {
                            Identity = request.Identity
                        };
                        // By default the display title equals the requested name. The collision
                        // branches below may change the name and keep this title.
                        req.FolderTitle = req.FolderName;
                        FolderEntity folderEntity = new FolderEntity();
                        if (req.FolderId != 0)
                        {
                            folderEntity = _repository.Get<FolderEntity>(selectreq, req.FolderId);

                        }
                        // For a new folder, if any folder already has this name, the stored
                        // FolderName becomes a new GUID while the title keeps the requested text.
                        // Two folders called "Reports" therefore both display "Reports" but have
                        // different names.
                        if(req.FolderId==0)
                        {
                            if(req.FolderName!=null)
                            {
                                var  folderres = GetFolderbyFoldername(selectreq,req.FolderName).Result;
                                if (folderres != null)
                                {

                                    req.FolderTitle = req.FolderName;
                                    req.FolderName = Guid.NewGuid().ToString();
                                }
                            }
                          
                        }
                        // A new folder without a FolderUrl gets a generated 40-character URL from
                        // getFileUrl.
                        var foldurlreq = req.FolderUrl;
                        if (foldurlreq ==null)
                        {
                            foldurlreq = getFileUrl();
                        }
                        var modulename = "Unibase_Platform_Forms_BelteVio_App_BelteVio";
                        long installedappid = req.InstalledAppId;
                        if (installedappid == 0)
                        {
                            var installedapp = appmanager.GetInstalledApp(srequest, modulename).Result;
                            installedappid = installedapp.InstalledAppId;
                        }
                        if (req.FolderId == 0)
                        {
                            folderEntity = new FolderEntity { __IsNewEntity = true };
                            folderEntity.FolderUrl = foldurlreq;
                        }
                        else
                        {
                            // Updates force the primary key and the not-new flag onto the loaded
                            // entity before the fields are merged.
                            folderEntity.__Id = req.FolderId;
                            folderEntity.__IsNewEntity = false;
                            if (req.FolderName != null)
                            {
                                var folderres = GetFolderbyFoldername(selectreq, req.FolderName).Result;
                                // A rename clashes only with a different folder, so saving a
                                // folder under its own name keeps that name. On a clash the title
                                // is taken from the folder's current stored name and the name
                                // becomes a GUID.
                                if (folderres != null && folderres.FolderId != req.FolderId)
                                {

                                    req.FolderTitle = folderEntity.FolderName;
                                    req.FolderName = Guid.NewGuid().ToString();
                                }
                            }
                        }
                        // The same merge rule as in Save applies. For new folders, FolderUrl stays
                        // the generated value unless the request supplied one.
                        folderEntity.FolderName = !string.IsNullOrEmpty(req.FolderName) ? req.FolderName : folderEntity.FolderName;
                        folderEntity.FolderPath = !string.IsNullOrEmpty(req.FolderPath) ? req.FolderPath : folderEntity.FolderPath;
                        folderEntity.ParentId = (req.ParentId != 0 ? req.ParentId : folderEntity.ParentId);
                        folderEntity.InstalledAppId = (req.InstalledAppId != 0 ? req.InstalledAppId : installedappid);
                        folderEntity.Priority = (!string.IsNullOrEmpty(req.Priority.ToString()) ? req.Priority.Value : folderEntity.Priority);
                        folderEntity.FolderUrl = !string.IsNullOrEmpty(req.FolderUrl) ? req.FolderUrl : folderEntity.FolderUrl;
                        folderEntity.Color = !string.IsNullOrEmpty(filtercolor.ToString()) ? filtercolor : folderEntity.Color;
                        folderEntity.Title= !string.IsNullOrEmpty(req.FolderTitle) ? req.FolderTitle : folderEntity.Title;
                        folderEntity.statusid = (req.statusId != 0 ? req.statusId : folderEntity.statusid);
                        ActionResponse<FolderEntity> entityRes = _repository.Save<FolderEntity>(request, folderEntity);

                        // The folder is re-read by the saved id so the response reflects stored
                        // values.
                        result = GetFolder(selectreq, entityRes.Result.__Id);
                    }
                    catch (Exception exception)
                    {
                        if (tran.StartedLocal)
                            request.RollbackTransaction();
                        return ActionResponse<Folder>.CreateErrorResponse("417", exception.Message);
                    }
                    if (tran.StartedLocal)
                        request.CommitTransaction();
                }
            }
            return ActionResponse<Folder>.CreateSuccessResponse
                ("Folder Saved Successfully", result.Result);
        }
        /// <summary>
        /// Zips a folder's directory and returns the archive as Base64, with FileName set to the
        /// folder name. When the folder id is unknown it still reports success with an empty file
        /// info.
        /// </summary>
        [ActionMethod(ApiName = "downloadfolder", AppName = "beltevio", Description = "downloadfolder",
     ModuleName = "folder", UniqueName = "collaboration_folder_downloadfolder", MethodName = "downloadfolder", PackageName = "collaboration", ParamName1 = "id")]
        public ActionResponse DownloadFolder(ActionRequest request, long id)
        {

            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            Unibase.Helpers.FileHelper.Infos.File fileInfo = new Unibase.Helpers.FileHelper.Infos.File();
            var entity = GetFolder(srequest, id).Result;
            if (entity != null)
            {

                string sourceDirectoryName = entity.FolderPath;
                // The archive name adds a timestamp to the folder name, so repeated downloads
                // produce separate archives.
                var zipname = entity.FolderName + DateTime.Now.ToString("ddMMyyyy-HHmmssfffff") + ".zip";
                var zipDirectory = "tenants/tenants_" + request.Identity.TenantId + " / BelteVio / " + srequest.Identity.UserId + "/Zipfiles";
                // The archive directory is per tenant and per user, relative to the process's
                // current directory.
                if (!Directory.Exists((zipDirectory)))
                {
                    Directory.CreateDirectory((zipDirectory));
                }
                var path = "tenants/tenants_" + request.Identity.TenantId + " / BelteVio / " + srequest.Identity.UserId + "/Zipfiles/"+zipname;
                var filepath= Path.Combine(Directory.GetCurrentDirectory(),path);
                // An archive that already exists under this timestamped name is reused rather than
                // rebuilt.
                if(!File.Exists(filepath))
                {
                    ZipFile.CreateFromDirectory(sourceDirectoryName, filepath);
                }
              
               // GetBase64 is given the relative path, the same location the archive was written
               // to through the current directory.
               fileInfo = Unibase.Helpers.FileHelper.FileHelper.GetBase64(path);
                fileInfo.FileName = entity.FolderName;


            }

            return ActionResponse.CreateSuccessResponse
                ("Folder Downloaded Successfully", fileInfo);
        }

        /// <summary>
        /// Toggles the Priority flag of a file or folder and returns the new value. A missing
        /// record yields false, and FileType must be given and must not be the text "undefined".
        /// </summary>
        [ActionMethod(ApiName = "priority", AppName = "beltevio", Description = "savepriority",
        ModuleName = "files", UniqueName = "collaboration_beltevio_priority", MethodName = "priority", PackageName = "collaboration")]
        public ActionResponse Priority(ActionRequest request, Files.Requests.File file)
        {
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var newPriority = false;
            if (file.FileType != "undefined" && (file.FileType != null))
            {
                if (file.FileType == "file")
                {

                    var incomingfile = GetFile(srequest, file.FileId);
                    if (incomingfile.Result != null)
                    {
                        // The stored flag is inverted; a record with no priority set becomes true.
                        if (incomingfile.Result.Priority == true) newPriority = false;
                        else newPriority = true;
                    }

                    // The stored FolderId and FileType are copied back in so the Save merge does
                    // not overwrite the stored type with the literal "file" taken from this
                    // request.
                    file.Priority = newPriority;
                    file.FolderId = incomingfile.Result.FolderId;
                    file.FileType = incomingfile.Result.FileType;
                    Save(request, file);
                }
                if (file.FileType == "folder")
                {

                    var incomingfolder = GetFolder(srequest, file.FileId);
                    if (incomingfolder.Result != null)
                    {
                        if (incomingfolder.Result.Priority == true) newPriority = false;
                        else newPriority = true;
                    }

                    // Only FolderId and Priority are sent, so SaveFolder keeps the rest. Its color
                    // default still applies.
                    Files.Requests.Folder folder = new Files.Requests.Folder()
                    {
                        FolderId = file.FileId,
                        Priority = newPriority


                    };
                    SaveFolder(request, folder);
                }
            }
            else
            {
                return ActionResponse.CreateErrorResponse
               ("417", "FileType not Specified");
            }

            return ActionResponse.CreateSuccessResponse("success",newPriority);

        }

        /// <summary>
        /// Moves a file by saving only its new FolderId. The merge in Save keeps every other field,
        /// and Priority stays null so it is not touched.
        /// </summary>
        [ActionMethod(ApiName = "movefile", AppName = "beltevio", Description = "movefile",
        ModuleName = "folder", UniqueName = "collaboration_file_movefile", MethodName = "movefile", PackageName = "collaboration", ParamName1 = "folderid", ParamName2 = "fileid")]
        public ActionResponse Move(ActionRequest request, long folderid, long fileid)
        {

            Files.Requests.File file = new Files.Requests.File()
            {
                FileId = fileid,
                FolderId = folderid

            };
           Save(request, file);
            return ActionResponse.CreateSuccessResponse
                 ("File Moved Successfully");

        }

        /// <summary>
        /// Share record by ShareId.
        /// </summary>
        public SelectResponse<FileShare> GetShareFile(SelectRequest selectRequest, long Id)
        {
            Exp filter = Exp.Eq(Files.Infos.FileShare.Property.ShareId.ToString(), Id);
            selectRequest.Filter(filter);
            SelectResponse<FileShare> response = base.GetSingle<FileShare>(selectRequest);

            return response;
        }
        /// <summary>
        /// Share record by the shared FileId, one record expected.
        /// </summary>
        public SelectResponse<FileShare> GetSharebyFileId(SelectRequest selectRequest, long FileId)
        {
            Exp filter = Exp.Eq(Files.Infos.FileShare.Property.FileId.ToString(), FileId);
            selectRequest.Filter(filter);
            SelectResponse<FileShare> response = base.GetSingle<FileShare>(selectRequest);

            return response;
        }
        /// <summary>
        /// Share-user row by its own id.
        /// </summary>
        public SelectResponse<ShareUsers> GetShareUser(SelectRequest selectRequest, long Id)
        {
            Exp filter = Exp.Eq(Files.Infos.ShareUsers.Property.ShareUserId.ToString(), Id);
            selectRequest.Filter(filter);
            SelectResponse<ShareUsers> response = base.GetSingle<ShareUsers>(selectRequest);

            return response;
        }
        /// <summary>
        /// Share-user row for one user within one share; both conditions must match.
        /// </summary>
        public SelectResponse<ShareUsers> GetShareUser(SelectRequest selectRequest, long ShareId,long UserId)
        {
            Exp filter = Exp.Eq(Files.Infos.ShareUsers.Property.ShareId.ToString(), ShareId);
            filter&= Exp.Eq(Files.Infos.ShareUsers.Property.UserId.ToString(), UserId);
            selectRequest.Filter(filter);
            SelectResponse<ShareUsers> response = base.GetSingle<ShareUsers>(selectRequest);

            return response;
        }
        /// <summary>
        /// Creates or updates a share record and its share-user rows, and returns the combined
        /// FileShare. It runs under the caller's identity with TenantId set to 0, and the original
        /// tenant id is written back to request.Identity on both the success path and the error
        /// path.
        /// </summary>
        public ActionResponse<FileShare> Share(ActionRequest request, Files.Requests.FileShare req)
        {
            FileShare fileShare = new FileShare();
            var identity = request.Identity;
            var tenantid = request.Identity.TenantId;
            // From here until the restore, queries and saves for the share run with TenantId 0.
            identity.TenantId = 0;
            var shareRequest = new ActionRequest()
            {
                Identity = identity
            };
            if (req != null)
            {
                // The new ActionRequest carries no transaction, so this starts its own. The
                // SaveShareUsers calls below join it.
                using (var tran = shareRequest.BeginTransaction())

                {
                    try
                    {
                        var selectreq = new SelectRequest(shareRequest.Transaction)
                        {
                            Identity = identity
                        };
                       
                        FileShareEntity filesEntity = new FileShareEntity();
                        var selectRes= new SelectResponse<FileShare>();
                        // Upsert: a non-zero ShareId that matches a record updates that record.
                        // Otherwise, including when the id is not found, a new record is inserted.
                        if (req.ShareId != 0)
                        {
                            selectRes = GetShareFile(selectreq, req.ShareId);

                        }
                        if(selectRes.Result==null)
                        {
                            filesEntity = new FileShareEntity { __IsNewEntity = true };

                        }
                        else
                        {
                            filesEntity.__Id = selectRes.Result.ShareId;
                            filesEntity.__IsNewEntity = false;
                        }

                        // Unlike Save, every share field is overwritten directly, so zero or null
                        // values in the request replace stored ones.
                        filesEntity.FileId = req.FileId;
                        filesEntity.FolderId = req.FolderId;
                        filesEntity.FileTypeId = req.FileTypeId;
                        filesEntity.FileUrl=req.FileUrl;
                        filesEntity.SourceFileId = req.SourcefileId;
                        filesEntity.InstalledAppId = req.InstalledAppId;
                       
                        ActionResponse<FileShareEntity> entityRes = _repository.Save<FileShareEntity>(shareRequest, filesEntity);
                        filesEntity = entityRes.Result;
                        List<ShareUsers> users = new List<ShareUsers>(); 
                        if (filesEntity != null)
                        {
                            if (req.ShareUsers != null)
                            {
                                foreach (Files.Requests.ShareUsers item in req.ShareUsers)
                                {
                                    // Each user row is tied to the saved share id before it is
                                    // saved in the same transaction.
                                    item.ShareId = filesEntity.__Id;
                                    ActionResponse<ShareUsers> share = SaveShareUsers(shareRequest, item);
                                    if (share.Result != null)
                                    {
                                        users.Add(share.Result);
                                    }

                                }
                                // The returned FileShare is filled only when ShareUsers was
                                // supplied. Otherwise an empty FileShare is returned even though
                                // the share itself was saved.
                                fileShare = new FileShare()
                                {
                                    ShareId = filesEntity.__Id,
                                    FileId = filesEntity.FileId,
                                    FolderId = filesEntity.FolderId,
                                    FileTypeId = filesEntity.FileTypeId,
                                    FileUrl = filesEntity.FileUrl,
                                    SourceFileId = filesEntity.SourceFileId,
                                    ShareUsers = users
                                };
                            }
                        }

                        
                        if (tran.StartedLocal)
                           shareRequest.CommitTransaction();
                    }
                    catch (Exception exception)
                    {
                        if (tran.StartedLocal)
                            shareRequest.RollbackTransaction();
                        request.Identity.TenantId = tenantid;
                        return ActionResponse<FileShare>.CreateErrorResponse("417", exception.Message);
                    }

                   
                }
                request.Identity.TenantId = tenantid;
            }
            return ActionResponse<FileShare>.CreateSuccessResponse
                ("Share Saved Successfully", fileShare);

        }

        /// <summary>
        /// Creates or updates one share-user row. A non-zero ShareUserId that exists is updated.
        /// Otherwise a new row is inserted, and fields are merged with the same non-zero /
        /// non-empty rule as Save.
        /// </summary>
        public ActionResponse<ShareUsers> SaveShareUsers(ActionRequest request, Files.Requests.ShareUsers req)
        {
            ShareUsers shareUsers = new ShareUsers();
            if (req != null)
            {
                using (var tran = request.BeginTransaction())

                {
                    try
                    {
                        var selectreq = new SelectRequest(request.Transaction)
                        {
                            Identity = request.Identity
                        };
                        var selectRes = new SelectResponse<ShareUsers>();
                        ShareUsersEntity entity = new ShareUsersEntity();
                        if (req.ShareUserId != 0)
                        {
                            entity = _repository.Get<ShareUsersEntity>(selectreq, req.ShareUserId);
                            selectRes = GetShareUser(selectreq, req.ShareUserId);

                        }
                        // If the id was 0 or not found, the loaded entity is replaced by a new
                        // one, so a stale id results in an insert.
                        if (selectRes.Result == null)
                        {
                            entity = new ShareUsersEntity { __IsNewEntity = true };

                        }

                        entity.ShareId = req.ShareId != 0 ? req.ShareId : entity.ShareId;
                        entity.UserId = req.UserId != 0 ? req.UserId : entity.UserId;
                        entity.EmailAddress = !string.IsNullOrEmpty(req.EmailAddress) ? req.EmailAddress : entity.EmailAddress;
                        entity.PermissionLevel = req.PermissionLevel != 0 ? req.PermissionLevel : entity.PermissionLevel;
                        
                        ActionResponse<ShareUsersEntity> entityRes = _repository.Save<ShareUsersEntity>(request, entity);
                        entity = entityRes.Result;
                        shareUsers = new ShareUsers()
                        {
                            ShareUserId = entity.__Id,
                            ShareId = entity.ShareId,
                            UserId = entity.UserId,
                            EmailAddress = entity.EmailAddress,
                            PermissionLevel = entity.PermissionLevel
                        };
                    }
                    catch (Exception exception)
                    {
                        if (tran.StartedLocal)
                            request.RollbackTransaction();
                        return ActionResponse<ShareUsers>.CreateErrorResponse("417", exception.Message);
                    }
                    if (tran.StartedLocal)
                        request.CommitTransaction();
                }
            }
            return ActionResponse<ShareUsers>.CreateSuccessResponse
                ("Users Saved Successfully", shareUsers);
        }

        /// <summary>
        /// Mails one file, or a zipped folder, to each address with the same subject, body and
        /// attachment list. When fileid is 0 the folder branch is used. Any exception becomes an
        /// error response with an empty code.
        /// </summary>
        public ActionResponse SendMail(ActionRequest request, List<string> emails,long fileid,long folderid)
        {
            try
            {
                 var srequest = new SelectRequest(request.Transaction)
                {
                    Identity = request.Identity
                };
                var identitymanager= DependencyConfig.Resolve<Unibase.Platform.Membership.Managers.IIdentityManager>();
                var user = identitymanager.GetUser(srequest, srequest.Identity.UserId).Result;
                var bodytext = "Please find the Attactment below ";
                // The body names the sending user when the current user record is found.
                if (user != null)
                {
                    bodytext = "Please find the Attactment below shared by "+user.UserName;
                }
                var subject = "File Share through Galmelio";
                List<string> attachmentpaths=new List<string>();
                if(fileid!=0)
                {
                    var file = GetFile(srequest, fileid).Result;

                    attachmentpaths.Add(file.FilePath);
                }
                else
                {
                    // The folder is zipped under the tenant and user Zipfiles directory with a
                    // timestamped name, created when missing, and attached by its relative path.
                    var folder = GetFolder(srequest,Convert.ToInt64(folderid)).Result;
                    if (folder!=null)
                    {
                        string sourceDirectoryName = folder.FolderPath;
                        var zipname = folder.FolderName + DateTime.Now.ToString("ddMMyyyy-HHmmssfffff") + ".zip";
                        var path = "tenants/tenants_" + request.Identity.TenantId + " / BelteVio / " + srequest.Identity.UserId + "/Zipfiles/" + zipname;
                        var filepath = Path.Combine(Directory.GetCurrentDirectory(), path);
                        Directory.CreateDirectory(Path.GetDirectoryName(filepath));
                        if (!File.Exists(filepath))
                        {
                            ZipFile.CreateFromDirectory(sourceDirectoryName, filepath);
                        }
                        attachmentpaths.Add(path);
                    }
                }

                if (emails.Count != 0)
                {

                    // One message is sent per address, so recipients do not see each other.
                    foreach (string mail in emails)
                    {
                        EmailHelper.SendMailToRegisterTenant(mail.ToString(), subject, bodytext, attachmentpaths);
                    }
                }
            }
            catch(Exception ex)
            {

                return ActionResponse.CreateErrorResponse("", ex.Message);

            }
          
            return ActionResponse.CreateSuccessResponse("Mail Sent Successfully");
        }

        /// <summary>
        /// Builds a client route of the form #/open/{group}/{url}. For example, a file with
        /// DocumentGroup "Excel" gives #/open/Excel/ followed by its FileUrl. Any type other than
        /// "file" is treated as a folder with group "folder", and an unknown id gives #/open//.
        /// </summary>
        [SelectMethod(ApiName = "getlink", AppName = "beltevio", Description = "getlink",
        ModuleName = "files", UniqueName = "collaboration_files_getlink", MethodName = "getlink", PackageName = "collaboration", ParamName1 = "Id", ParamName2 = "type")]
        public SelectResponse<string> GetLink(SelectRequest srequest, long Id, string type)
        {
            SelectResponse<string> selectResponse = new SelectResponse<string>();
            string url = "";
            string documentgroup = "";

            if (type=="file")
            {
                var entity = GetFile(srequest, Id).Result;
                if(entity!=null)
                {
                    url = entity.FileUrl;
                    documentgroup = entity.DocumentGroup;
                }

            }
            else
            {
                var entity = GetFolder(srequest, Id).Result;
                if (entity!=null)
                {
                    url = entity.FolderUrl;
                    documentgroup = "folder";
                }

            }
            selectResponse.Result = "#/open/" + documentgroup + "/" + url;
            return selectResponse;
        }
        /// <summary>
        /// Returns 40 characters, each drawn independently from the 36 upper-case letters and
        /// digits using RandomNumberGenerator.GetInt32.
        /// </summary>
        public string getFileUrl()
        {
            var url = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 40).Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());

            return url;
        }

        /// <summary>
        /// ANDs the version id test onto any existing filter on the request and returns one version
        /// row.
        /// </summary>
        public SelectResponse<SpreadSheetVersions> VersionInfo(SelectRequest request, long FileId)
        {
            Exp filter = request.Filter();
            filter &= Exp.Eq(SpreadSheetVersions.Property.FileVersionuniqueid.ToString(), FileId);
            request.Filter(filter);
            SelectResponse<SpreadSheetVersions> selectResponse = GetSingle<SpreadSheetVersions>(request);
            return selectResponse;
        }

        /// <summary>
        /// Assembles the file details the document editor shows: the file looked up by URL, plus
        /// version timing from GetVersionDetails. FileName carries the record's title, and FilePath
        /// is made absolute against the current directory.
        /// </summary>
        [SelectMethod(ApiName = "getdocumentfile", AppName = "beltevio", Description = "Get DocumentFile",
        ModuleName = "files", UniqueName = "unibase_collaboration_forms_getdocumentfile", MethodName = "getdocumentfile", PackageName = "collaboration", ParamName1 = "id")]
        public SelectResponse<Files.Infos.File> GetDocumentFile(SelectRequest srequest, string url)
        {
            var response = GetFileByUrl(srequest, url.ToString());
            var file = GetFile(srequest, response.Result.FileId);
            var priority = response.Result.Priority;

            var Versioninfo = GetVersionDetails(srequest, response.Result.FileId);
            var newUpload = Versioninfo.Result.NewUpload;
            var lastedittime = Versioninfo.Result.Lastedittime;
            var LastUpdateName = Versioninfo.Result.LastUpdatedByName;
            var timeperiod = Versioninfo.Result.TimePeriod;

            var DocumentGroup = file.Result.DocumentGroup;
            var fileId = response.Result.FileId;
            var FilePath = response.Result.FilePath;
            // FilePath is stored relative, so it is joined to the current directory for the
            // caller.
            var fullFilePath = Path.Combine(Directory.GetCurrentDirectory(), FilePath);
            var Title = file.Result.FileTitle;
            Files.Infos.File fileobj = new Files.Infos.File () { FileName = response.Result.FileTitle, FileType = response.Result.FileType,
                FilePath = fullFilePath, DocumentGroup= DocumentGroup, FileId= fileId,FileTitle= Title,LastUpdateTime= lastedittime,
                LastUpdateByName=LastUpdateName,TimePeriod= timeperiod, Priority = priority, NewUpload = newUpload };
            var selectRes = new SelectResponse<Files.Infos.File> { Result = fileobj };
            return selectRes;
        }

        /// <summary>
        /// Produces the JSON or data string an editor loads, chosen by the platform DocumentGroup.
        /// Word goes through DocHelper.FileDataFromPath, and Excel is converted by
        /// SheetHelper.ToJson and also split into chunk files. Pdf and every other group return the
        /// platform's stored FileData.
        /// </summary>
        [SelectMethod(ApiName = "tojsondata", AppName = "beltevio", Description = "tojsondata",
       ModuleName = "files", UniqueName = "unibase_collaboration_documents_tojsondata", MethodName = "tojsondata", PackageName = "collaboration", ParamName1 = "id")]
        public SelectResponse<string> ToJsonData(SelectRequest srequest, long Id)
        {
            var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();

            SelectResponse<Unibase.Platform.Files.Infos.DocumentFile> response = _filemanager.GetDocumentFileByIdOrSourceId(srequest, Id);
            var file = GetFile(srequest, Id);
            var Title = file.Result.FileTitle; 
            var DocumentGroup = response.Result.DocumentGroup;
            string result = "";
            var FilePath = file.Result.FilePath;
             // A fresh GUID keeps each call's chunk output in its own temporary directory. The
             // directory is created for every group, even when no chunks are written.
             var ChunkDirectory = "tenants/" + srequest.Identity.TenantId + "/temp/" + Guid.NewGuid().ToString() + "/"+Id+"/"+Title;
             var directorypath = Path.GetFullPath(ChunkDirectory);
            if (!Directory.Exists(directorypath))
            {
                Directory.CreateDirectory(directorypath);
            }
            if (DocumentGroup == "Word")
            {
                result = DocHelper.FileDataFromPath(FilePath);
                return new SelectResponse<string>
                {
                    Result = result
                };

            }
            else if (DocumentGroup == "Excel")
            {
                // Chunks writes into ChunkDirectory. The returned result is still the full
                // workbook JSON.
                result = SheetHelper.ToJson(FilePath);
                Chunks(result, ChunkDirectory);
            }

            else if(DocumentGroup =="Pdf")
            {
                result=response.Result.FileData;
            }
            else
            {
                result = response.Result.FileData;
            }
            return new SelectResponse<string>
            {
                Result = result
            };
        }

        /// <summary>
        /// Prefers the stored compressed workbook text (TxtFilePath), decompressed through the
        /// platform. When that file does not exist it builds the data from the document through
        /// ToJsonData.
        /// </summary>
        [SelectMethod(ApiName = "getjsondata", AppName = "beltevio", Description = "getjsondata",
      ModuleName = "files", UniqueName = "unibase_collaboration_documents_getjsondata", MethodName = "getjsondata", PackageName = "collaboration", ParamName1 = "id")]
        public SelectResponse<string> GetJsonData(SelectRequest srequest, long Id)
        {
            var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();

            SelectResponse<Unibase.Platform.Files.Infos.DocumentFile> response = _filemanager.GetDocumentFileByIdOrSourceId(srequest, Id);
            var txtfilepath = response.Result.TxtFilePath;
            var doesExists = File.Exists(txtfilepath);
            string jsondata = "";
            if(doesExists)
            {
                var txtfiledata = File.ReadAllText(txtfilepath);
                jsondata = _filemanager.Decompress(txtfiledata);
            }
            else
            {
                var jsondataobj = ToJsonData(srequest, Id);
                jsondata = jsondataobj.Result.ToString();

            }
            return new SelectResponse<string>
            {
                Result = jsondata
            };
        }

        /// <summary>
        /// Splits workbook JSON into files under chunkfilepath: metadata.txt for the workbook
        /// without sheets, and a sheet[i] directory per sheet with sheetmetadata.txt and
        /// chunk[r].txt row batches. An index of every chunk is written to chukedfiledata.txt.
        /// </summary>
        public static void Chunks(string filedata,string chunkfilepath)
        {
            var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();
            SpreadSheetWorkBook data = JsonConvert.DeserializeObject<SpreadSheetWorkBook>(filedata);
            
             // The sheets are copied out before the list is emptied, so the workbook metadata is
             // serialised without any sheet content.
             List<Sheet> sheetarr = data.Workbook.Sheets.Select(x => x).ToList();

            data.Workbook.Sheets = new List<Sheet>();
            string workbookjson = JsonConvert.SerializeObject(data.Workbook);
           var workbookCompressed= _filemanager.Compress(workbookjson);
            // Workbook metadata is compressed through the platform file manager before it is
            // written.
            File.WriteAllText(chunkfilepath+"\\metadata.txt", workbookCompressed);
            string jsonarr = string.Empty;
            
            for (int i = 0; i <= sheetarr.Count - 1; i++)
            {
                int r = 0;

                
               var rowarr = sheetarr[i].Rows.ToList();
               List<Column> colarr = sheetarr[i].Columns.ToList();

                // Rows are removed from the sheet object so the sheet metadata holds only settings
                // and columns. The rows go to the chunk files.
                sheetarr[i].Rows = new List<Syncfusion.EJ2.Spreadsheet.Row>();
                string sheetjson = JsonConvert.SerializeObject(sheetarr[i]);
                var chunkpath = chunkfilepath+"\\sheet[" + i + "]";
             var directorypath = Path.GetFullPath(chunkpath);
                if (!Directory.Exists(directorypath))
                {
                    Directory.CreateDirectory(directorypath);
                }

                var sheetCompressed = _filemanager.Compress(sheetjson);
                // The sheet metadata is written as plain JSON, while the workbook metadata and row
                // chunks are compressed.
                File.WriteAllText(chunkpath+"\\sheetmetadata.txt", sheetjson);
                for (int j = 0; j < rowarr.Count; j++)
                {
                    var total = rowarr.Count - j;
                    // Rows per chunk: 10 by default. When a sheet has fewer rows than columns, the
                    // batch size follows the column count: 11–15 columns give 10000, 16–25 give
                    // 5000, 26–35 give 1000, 36–45 give 500, and any other count gives 100.
                    var val = 10;
                    if (rowarr.Count < colarr.Count)
                    {
                        if (colarr.Count > 10 && colarr.Count <= 15) { val = 10000; }
                        else if (colarr.Count > 15 && colarr.Count <= 25) { val = 5000; }
                        else if (colarr.Count > 25 && colarr.Count <= 35) { val = 1000; }
                        else if (colarr.Count > 35 && colarr.Count <= 45) { val = 500; } else { val = 100; };
                    }
                    // The last batch takes only what is left. With 25 rows and a batch of 10, the
                    // chunks cover rows 0–9, 10–19 and 20–24.
                    if (!(total > val)) val = rowarr.Count - j;
                    var sindex = j;
                    var newData = rowarr.GetRange(j, val);
                    string obj = JsonConvert.SerializeObject(newData);
                    var rowdatacompressed = _filemanager.Compress(obj);
                    File.WriteAllText(chunkpath+"\\chunk[" + r + "].txt", rowdatacompressed);
                    // Together with the loop's j++, this moves j to the first row of the next
                    // batch.
                    j = j + (val - 1);
                    // endrowIndex is exclusive: the first chunk of the example records start 0 and
                    // end 10.
                    jsonarr = jsonarr + "[{chunk[" + r + "]:{totalrow: " + val + ",stratrowIndex:" + sindex + ",endrowIndex: " + (j + 1) + "},";
                    r++;

                }
                if (jsonarr.Length > 0)
                    jsonarr.Remove(jsonarr.Length - 1, 1);
                // The index file is rewritten after every sheet, and the entries keep accumulating
                // across sheets. The last write therefore lists chunks from all sheets.
                File.WriteAllText(chunkfilepath+"\\chukedfiledata.txt", jsonarr + '}' + ']');

            }
        }

        /// <summary>
        /// Reports how long ago the file's current version was edited, and by whom. A version whose
        /// CreatedDate equals its LastUpdateDate, or no version at all, counts as a new upload with
        /// no elapsed time.
        /// </summary>
        [SelectMethod(ApiName = "getversiondetails", AppName = "beltevio", Description = "get version details",
        ModuleName = "files", UniqueName = "unibase_collaboration_forms_getversiondetails", MethodName = "getversiondetails", PackageName = "collaboration", ParamName1 = "id")]
        public SelectResponse<SpreadSheetVersions> GetVersionDetails(SelectRequest srequest, long Id)
        {

            var fileresponse = GetFile(srequest, Id);
            var VersionId = fileresponse.Result.versionfileid;

             // A fresh SelectRequest is used so the file lookup's filter is not ANDed into the
             // version query.
             var response = VersionInfo(new SelectRequest(srequest.Transaction) { Identity = srequest.Identity }, VersionId);

            int difference = 0;
            string period = string.Empty;
            string UpdatedBy = string.Empty;
            DateTime? CreatedDate;
            CreatedDate = default;
            bool NewUploadReq = true;

            if (response.Result != null)
            {
                CreatedDate = response.Result.CreatedDate;
                var LastUpdateDate = response.Result.LastUpdateDate;
                if (CreatedDate != LastUpdateDate)
                {
                    NewUploadReq = false;
                    UpdatedBy = response.Result.LastUpdatedByName;
                    DateTime today = DateTime.Now;
                    System.TimeSpan diff = today.Subtract(LastUpdateDate);
                    // The largest non-zero unit wins. An edit 3 hours 20 minutes ago gives 3
                    // "Hours", and 1 day 5 hours gives 1 "Day".
                    if (diff.Days != 0)
                    {
                        difference = diff.Days;
                        if (difference > 1)
                        {
                            period = "Days";
                        }
                        else
                        {
                            period = "Day";
                        }


                    }

                    else if (diff.Hours != 0)
                    {
                        difference = diff.Hours;
                        if (difference > 1)
                        {
                            period = "Hours";
                        }
                        else
                        {
                            period = "Hour";
                        }

                    }
                    else if (diff.Hours == 0 && diff.Minutes != 0)
                    {

                        // Under one minute, difference stays 0 and period stays empty.
                        difference = diff.Minutes;
                        if (difference > 1)
                        {
                            period = "Minutes";
                        }
                        else
                        {
                            period = "Minute";
                        }

                    }
                }


            }
            SpreadSheetVersions spreadSheetVersions = new SpreadSheetVersions() { Lastedittime = difference, TimePeriod = period, LastUpdatedByName = UpdatedBy, NewUpload = NewUploadReq };
            var selectRes = new SelectResponse<SpreadSheetVersions> { Result = spreadSheetVersions };
            return selectRes;
        }

        /// <summary>
        /// Inserts a new version row copied from versionData and returns its FileVersionuniqueid.
        /// Each call creates a row; none is updated.
        /// </summary>
        public long Versions(ActionRequest request, DocumentVersions versionData)
        {
            DocumentVersions documentVersions = new DocumentVersions();
            documentVersions.__IsNewEntity = true;
            documentVersions.SourceFileId = versionData.SourceFileId;
            documentVersions.LastUpdateDate = versionData.LastUpdateDate;
            documentVersions.LastUpdateBy = versionData.LastUpdateBy;
            documentVersions.LastUpdatedByName = versionData.LastUpdatedByName;
            documentVersions.ChangedCellData = versionData.ChangedCellData;
            
            // The version id is the current local time as a 15-digit number of year down to tenths
            // of a second, so ids increase with time at that resolution.
            documentVersions.FileVersionuniqueid = Convert.ToInt64(DateTime.Now.ToString("yyyyMMddHHmmssf"));
            
            var result = _nsRepository.Save<DocumentVersions>(request, documentVersions);
            return result.Result.FileVersionuniqueid;

        }
        /// <summary>
        /// Autosave endpoint for the spreadsheet editor. It queues the change, and on the replaying
        /// path it creates the spreadsheet when FileID is 0, applies every queued change to the
        /// stored workbook text, records a version row, and points the file record at that version.
        /// </summary>
        [ActionMethod(ApiName = "spreadsheetautosave", AppName = "beltevio", Description = "spreadsheetautosave",
        ModuleName = "files", UniqueName = "unibase_collaboration_documents_spreadsheetautosave", MethodName = "spreadsheetautosave", PackageName = "collaboration")]
        public ActionResponse<Unibase.Platform.Files.Infos.DocumentFile> SaveSpreadSheet(ActionRequest request, SpreadSheetAutoSave data)
        {
            string incomingfilename = "";
            // The lock covers the whole try/finally, so autosaves from all requests run one after
            // another in this process.
            lock (ReqArray)
            try
            {
                using (var tran = request.BeginTransaction())
                {
                    var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();
                    var srequest = new SelectRequest(request.Transaction)
                    {
                        Identity = request.Identity
                    };
                    var priority = false;

                    var isNewFile = false;
                    Unibase.Platform.Files.Infos.DocumentFile docobj = new Unibase.Platform.Files.Infos.DocumentFile();
                    // The request joins the shared queue first. saveWorkbook then drains
                    // everything queued, including this request.
                    ReqArray.Add(data);
                    if (!IsServerExecuting)
                    {
                        IsServerExecuting = true;
                        // FileID 0 means an unsaved new sheet. A platform file is created from the
                        // template Base64, and its SourceFileId becomes this request's FileID.
                        if (data.FileID == 0)
                        {
                            isNewFile = true;
                            NewDocumentsBase64 newDocumentsBase64 = new NewDocumentsBase64();
                            List<Unibase.Platform.Files.Requests.File> filelist = new List<Unibase.Platform.Files.Requests.File>();
                            Unibase.Platform.Files.Requests.File file = new Unibase.Platform.Files.Requests.File();
                            Unibase.Platform.Files.Requests.File newFile = new Unibase.Platform.Files.Requests.File()
                            {
                                FileName = Guid.NewGuid().ToString(),
                                FileData = newDocumentsBase64.SpreadSheet,
                                FileType = "xlsx",
                                FileTitle = "Untitled Spreadsheet"
                            };
                            // The platform call receives an empty request entry first and the new
                            // untitled spreadsheet second. The first document file listed under
                            // the returned id supplies the new ids.
                            filelist.Add(file);
                            filelist.Add(newFile);
                            var folderId = _filemanager.SaveFileControlData(request, filelist, false, newFile.FileName, 0);

                            var documentfiles = _filemanager.GetDocumentFiles(srequest, folderId);

                            data.FileID = documentfiles.Result[0].SourceFileId;
                            docobj = documentfiles.Result[0];

                        }
                        var response = _filemanager.GetDocumentFileByIdOrSourceId(srequest, data.FileID);
                        var file_response = GetFile(srequest, data.FileID);
                        // The current title and priority are read so the Save below writes them
                        // back unchanged.
                        incomingfilename = file_response.Result.FileTitle;
                          priority = file_response.Result.Priority;
                        var txtfilepath = response.Result.TxtFilePath;
                        var txtdata = File.ReadAllText(txtfilepath);
                        var txtdatadecompressed = _filemanager.Decompress(txtdata);
                        var workbookData = JsonConvert.DeserializeObject<SpreadSheetWorkBook>(txtdatadecompressed);
                        // The workbook text is decompressed and deserialised, all queued changes
                        // are applied, and it is compressed back to the same file.
                        saveWorkbook(workbookData, txtfilepath, ReqArray, _filemanager);
                    }

                    DocumentVersions documentVersions = new DocumentVersions();
                    documentVersions.SourceFileId = data.FileID;
                    documentVersions.LastUpdateDate = DateTime.Now;
                    documentVersions.LastUpdateBy = request.Identity.UserId;
                    documentVersions.LastUpdatedByName = request.Identity.Name;
                    // The changed cells are stored on the version row as JSON produced with
                    // System.Text.Json.
                    documentVersions.ChangedCellData = System.Text.Json.JsonSerializer.Serialize(data.ChangedValues).ToString();
                    var versionId = 0L;
                    try
                    {
                        versionId = Versions(request, documentVersions);
                    }
                    catch(Exception)
                    {
                        throw;
                    }
                    // Only the version link changes. Title and priority are passed with the values
                    // read earlier.
                    Files.Requests.File fileReq = new Files.Requests.File();
                    fileReq.FileId = data.FileID;
                    fileReq.versionfileid = versionId;
                    fileReq.Priority = priority;
                    fileReq.FileTitle = incomingfilename;

                    Save(request, fileReq);
                    if (tran.StartedLocal)
                        request.CommitTransaction();
                    // Only a newly created spreadsheet returns its document file; ordinary edits
                    // return a null result.
                    if (isNewFile)
                    {
                        return ActionResponse<Unibase.Platform.Files.Infos.DocumentFile>.CreateSuccessResponse("New spreadsheet has been created", docobj);
                    }
                    else
                    {
                        return ActionResponse<Unibase.Platform.Files.Infos.DocumentFile>.CreateSuccessResponse("Spreadsheet celldata has been updated", null);
                    }

                }

            }
            catch
            {
                //remove item from ReqArray List because of exception in the current query
                ReqArray.Remove(data);
                // A failed request is taken back out of the shared queue so later autosaves do not
                // replay it, and the exception is rethrown.
                throw;
            }
            finally
            {
                // Always reopens the replay path for the next autosave, on both success and
                // failure.
                IsServerExecuting = false;
               

            }
  
        }
        /// <summary>
        /// Applies queued autosave changes to the workbook, one at a time from the head of the
        /// static ReqArray, then serialises and compresses it into txtfilepath. The data argument
        /// must be ReqArray itself, because each step reads data[0] but removes index 0 from
        /// ReqArray.
        /// </summary>
        public void saveWorkbook(SpreadSheetWorkBook wb,string txtfilepath,List<SpreadSheetAutoSave> data,Unibase.Platform.Files.Managers.IFileManager _filemanager)
        {
            // Each pass handles the number of items present at its start. The recursive call then
            // handles anything still queued, and the write happens only once the queue is empty.
            if (data.Count != 0)
            {
                var count = data.Count;

                for (int j = 0; j < count; j++)
                {

                    // "cell" writes each changed cell at its row and column, growing the sheet,
                    // rows and cells as needed so the index exists.
                    if (data[0].AutoSaveType == "cell")
                    {

                        // Each changed value carries Row, Cell and the serialised cell model,
                        // which replaces the cell wholesale.
                        data[0].ChangedValues.ForEach(obj => {


                            //cell model , if cell model is null create one will be required to replace the value of celldata into it
                            if (obj.CellInfo == null) obj.CellInfo = JsonConvert.SerializeObject(new Syncfusion.EJ2.Spreadsheet.Cell());
                            Syncfusion.EJ2.Spreadsheet.Cell cell = JsonConvert.DeserializeObject<Syncfusion.EJ2.Spreadsheet.Cell>(obj.CellInfo.ToString());

                            // A sheet index past the end inserts a new sheet named from SheetCount
                            // minus one. It gets empty rows up to the target row and empty cells
                            // up to the target column.
                            if ( wb.Workbook.Sheets.Count - 1 < data[0].SheetIndex)
                            {
                                Sheet sheet = new Sheet();
                                wb.Workbook.Sheets.Insert(data[0].SheetIndex, sheet);
                                wb.Workbook.Sheets[data[0].SheetIndex].Name = "Sheet" + (data[0].SheetCount - 1).ToString();
                                wb.Workbook.Sheets[data[0].SheetIndex].Rows = new List<Syncfusion.EJ2.Spreadsheet.Row>();
                                for (var i = 0; i <= obj.Row; i++)
                                {
                                    Syncfusion.EJ2.Spreadsheet.Row r = new Syncfusion.EJ2.Spreadsheet.Row();
                                    wb.Workbook.Sheets[data[0].SheetIndex].Rows.Add(r);
                                }
                                wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells = new List<Syncfusion.EJ2.Spreadsheet.Cell>();
                                for (var i = 0; i <= obj.Cell; i++)
                                {
                                    Syncfusion.EJ2.Spreadsheet.Cell c = new Syncfusion.EJ2.Spreadsheet.Cell();
                                    wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells.Add(c);
                                }
                            }
                            else if(wb.Workbook.Sheets[data[0].SheetIndex].Rows==null)
                            {
                                wb.Workbook.Sheets[data[0].SheetIndex].Rows = new List<Syncfusion.EJ2.Spreadsheet.Row>();
                                for (var i = 0; i <= obj.Row; i++)
                                {
                                    Syncfusion.EJ2.Spreadsheet.Row r = new Syncfusion.EJ2.Spreadsheet.Row();
                                    wb.Workbook.Sheets[data[0].SheetIndex].Rows.Add(r);
                                }
                                wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells = new List<Syncfusion.EJ2.Spreadsheet.Cell>();
                                for (var i = 0; i <= obj.Cell; i++)
                                {
                                    Syncfusion.EJ2.Spreadsheet.Cell c = new Syncfusion.EJ2.Spreadsheet.Cell();
                                    wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells.Add(c);
                                }
                            }
                            else if (wb.Workbook.Sheets[data[0].SheetIndex].Rows.Count - 1 < obj.Row)
                            {
                                // Missing rows are appended up to the target row. For example, a
                                // sheet with 3 rows and a target row 5 gets rows 3, 4 and 5.
                                for (var i = wb.Workbook.Sheets[data[0].SheetIndex].Rows.Count; i <= obj.Row; i++)
                                {
                                    Syncfusion.EJ2.Spreadsheet.Row r = new Syncfusion.EJ2.Spreadsheet.Row();
                                    wb.Workbook.Sheets[data[0].SheetIndex].Rows.Add(r);
                                }
                                if (wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells == null)
                                {
                                    wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells = new List<Syncfusion.EJ2.Spreadsheet.Cell>();
                                    for (var i = 0; i <= obj.Cell; i++)
                                    {
                                        Syncfusion.EJ2.Spreadsheet.Cell c = new Syncfusion.EJ2.Spreadsheet.Cell();
                                        wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells.Add(c);
                                    }
                                }



                            }



                            // A null row slot, or a row without cells, is filled with empty cells
                            // up to the target column.
                            if (wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row] == null)
                            {
                                wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row] = new Syncfusion.EJ2.Spreadsheet.Row();
                                if (wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells == null)
                                {
                                    wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells = new List<Syncfusion.EJ2.Spreadsheet.Cell>();
                                    for (var i = 0; i <= obj.Cell; i++)
                                    {
                                        Syncfusion.EJ2.Spreadsheet.Cell c = new Syncfusion.EJ2.Spreadsheet.Cell();
                                        wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells.Add(c);
                                    }
                                }
                            }
                            else if (wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells == null)
                            {
                                wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells = new List<Syncfusion.EJ2.Spreadsheet.Cell>();
                                for (var i = 0; i <= obj.Cell; i++)
                                {
                                    Syncfusion.EJ2.Spreadsheet.Cell c = new Syncfusion.EJ2.Spreadsheet.Cell();
                                    wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells.Add(c);
                                }
                            }
                            else if (wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells.Count - 1 < obj.Cell)
                            {
                                // An existing cell list is padded with empty cells so the target
                                // column index is valid.
                                for (var i = wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells.Count; i <=obj.Cell; i++)
                                {
                                    Syncfusion.EJ2.Spreadsheet.Cell c = new Syncfusion.EJ2.Spreadsheet.Cell();
                                    wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells.Add(c);
                                }



                            }
                            // The deserialised cell replaces the slot, so properties not sent by
                            // the client are dropped.
                            wb.Workbook.Sheets[data[0].SheetIndex].Rows[obj.Row].Cells[obj.Cell] = cell;
                        });

                        //for dragandmove cell's only
                        if (data[0].IsCut)
                        {
                            // For cut and move, CutCellIndexes holds the inclusive range start
                            // row, start column, end row, end column on CutSheetIndex. Every cell
                            // in that range is replaced with an empty cell after the paste.
                            for (var i = data[0].CutCellIndexes[0]; i <= data[0].CutCellIndexes[2]; i++)
                            {
                                for (var j1 = data[0].CutCellIndexes[1]; j1 <= data[0].CutCellIndexes[3]; j1++)
                                {
                                    Syncfusion.EJ2.Spreadsheet.Cell c = new Syncfusion.EJ2.Spreadsheet.Cell();
                                    wb.Workbook.Sheets[data[0].CutSheetIndex].Rows[i].Cells[j1] = c;

                                }
                            }
                        }
                    }

                    if (data[0].AutoSaveType == "row")
                    {
                        // "row" replaces the row at Indexes[0] with the sent row model.
                        Syncfusion.EJ2.Spreadsheet.Row r = JsonConvert.DeserializeObject<Syncfusion.EJ2.Spreadsheet.Row>(data[0].RowInfo.ToString());
                        wb.Workbook.Sheets[data[0].SheetIndex].Rows[data[0].Indexes[0]] = r;

                    }
                    if (data[0].AutoSaveType == "rows")
                   {
                        // "rows" replaces the sheet's whole row list unless ModelType is "sheet",
                        // ignoring case.
                        if (data[0].ModelType.ToLower() != "sheet")
                        {
                            List<Syncfusion.EJ2.Spreadsheet.Row> rows = JsonConvert.DeserializeObject<List<Syncfusion.EJ2.Spreadsheet.Row>>(data[0].ChangedValues[0].Rows.ToString());

                            wb.Workbook.Sheets[data[0].SheetIndex].Rows = rows;
                        }
                    }
                    if (data[0].AutoSaveType == "conditionalFormat")
                    {
                        // The sheet's conditional formats are replaced by the sent list.
                        List<Syncfusion.EJ2.Spreadsheet.ConditionalFormat> conditionalFormats = JsonConvert.DeserializeObject<List<Syncfusion.EJ2.Spreadsheet.ConditionalFormat>>(data[0].ChangedValues[0].ConditionalFormat.ToString());

                        wb.Workbook.Sheets[data[0].SheetIndex].ConditionalFormats = conditionalFormats;
                    }
                    if (data[0].AutoSaveType == "replaceAll")
                    {
                        // Each replaced index is a row and column pair whose cell Value is set to
                        // replacedValue.
                        foreach (var item in data[0].replacedIndexes)
                        {
                            wb.Workbook.Sheets[data[0].SheetIndex].Rows[item[0]].Cells[item[1]].Value = data[0].replacedValue;
                        }
                    }
                    if (data[0].AutoSaveType == "sheets")
                    {
                        // "sheets" replaces every sheet, and "workbook" replaces the entire
                        // workbook model.
                        List<Syncfusion.EJ2.Spreadsheet.Sheet> sheets = JsonConvert.DeserializeObject<List<Syncfusion.EJ2.Spreadsheet.Sheet>>(data[0].Sheets.ToString());
                        wb.Workbook.Sheets = sheets;

                    }
                    if (data[0].AutoSaveType == "workbook")
                    {
                        Syncfusion.EJ2.Spreadsheet.Spreadsheet workbook = JsonConvert.DeserializeObject<Syncfusion.EJ2.Spreadsheet.Spreadsheet>(data[0].workbook.ToString());
                        wb.Workbook = workbook;

                    }
                    if (data[0].AutoSaveType == "insertsheet")
                    {
                        var sheet = JsonConvert.DeserializeObject<Syncfusion.EJ2.Spreadsheet.Sheet>(data[0].Sheet.ToString());

                        // The new sheet is inserted at SheetIndex, shifting later sheets up by
                        // one.
                        wb.Workbook.Sheets.Insert(data[0].SheetIndex, sheet);

                    }
                    if (data[0].AutoSaveType == "renamesheet")
                    {
                        wb.Workbook.Sheets[data[0].SheetIndex].Name = data[0].SheetName;

                    }
                    if (data[0].AutoSaveType == "removesheet")
                    {

                        wb.Workbook.Sheets.RemoveAt(data[0].SheetIndex);

                    }
                    if (data[0].AutoSaveType == "headers")
                    {
                        // The headers, gridlines and freeze panes types each set a single sheet
                        // property.
                        wb.Workbook.Sheets[data[0].SheetIndex].ShowHeaders = data[0].ShowHeader;

                    }
                    if (data[0].AutoSaveType == "gridlines")
                    {
                         wb.Workbook.Sheets[data[0].SheetIndex].ShowGridLines=data[0].ShowGridlines ;

                    }
                    if (data[0].AutoSaveType == "freezepanes")
                    {
                        wb.Workbook.Sheets[data[0].SheetIndex].FrozenColumns = data[0].FreezeColumn;
                        wb.Workbook.Sheets[data[0].SheetIndex].FrozenRows = data[0].FreezeRow;

                    }
                    if (data[0].AutoSaveType == "colResize")
                    {
                        Syncfusion.EJ2.Spreadsheet.Column column = JsonConvert.DeserializeObject<Syncfusion.EJ2.Spreadsheet.Column>(data[0].Column.ToString());
                        // Columns are padded with empty column models when the list is too short
                        // or the slot is null, and then the sent column is placed at resizeIndex.
                        if (!(wb.Workbook.Sheets[data[0].SheetIndex].Columns.Count != 0 && wb.Workbook.Sheets[data[0].SheetIndex].Columns.Count > data[0].resizeIndex) || wb.Workbook.Sheets[data[0].SheetIndex].Columns[data[0].resizeIndex] == null)
                        {
                            for (var i = wb.Workbook.Sheets[data[0].SheetIndex].Columns.Count; i <= data[0].resizeIndex; i++)
                            {
                                Syncfusion.EJ2.Spreadsheet.Column c = new Syncfusion.EJ2.Spreadsheet.Column();
                                wb.Workbook.Sheets[data[0].SheetIndex].Columns.Add(c);

                            }

                        }

                        wb.Workbook.Sheets[data[0].SheetIndex].Columns[data[0].resizeIndex] = column;

                    }
                    if (data[0].AutoSaveType == "rowResize")
                    {
                        // Rows are padded the same way, and only Height and CustomHeight of the
                        // target row change.
                        if (!(wb.Workbook.Sheets[data[0].SheetIndex].Rows.Count != 0 && wb.Workbook.Sheets[data[0].SheetIndex].Rows.Count > data[0].resizeIndex) || wb.Workbook.Sheets[data[0].SheetIndex].Rows[data[0].resizeIndex] == null)
                        {
                            for (var i = wb.Workbook.Sheets[data[0].SheetIndex].Rows.Count; i <= data[0].resizeIndex; i++)
                            {
                                Syncfusion.EJ2.Spreadsheet.Row c = new Syncfusion.EJ2.Spreadsheet.Row();
                                wb.Workbook.Sheets[data[0].SheetIndex].Rows.Add(c);

                            }

                        }

                        wb.Workbook.Sheets[data[0].SheetIndex].Rows[data[0].resizeIndex].Height = data[0].Height;
                        wb.Workbook.Sheets[data[0].SheetIndex].Rows[data[0].resizeIndex].CustomHeight = data[0].CustomHeight;

                    }

                    if (data[0].AutoSaveType == "newwbsheets")
                    {
                        List<Syncfusion.EJ2.Spreadsheet.Sheet> list_of_sheets = new List<Syncfusion.EJ2.Spreadsheet.Sheet>();
                        // "newwbsheets" leaves the workbook with exactly the one sent sheet.
                        var sheet = JsonConvert.DeserializeObject<Syncfusion.EJ2.Spreadsheet.Sheet>(data[0].Sheet.ToString());
                        list_of_sheets.Add(sheet);
                        wb.Workbook.Sheets = list_of_sheets;

                    }

                    // Unknown autosave types change nothing but are still removed from the queue.
                    ReqArray.RemoveAt(0);
                }
                saveWorkbook(wb, txtfilepath, ReqArray, _filemanager);

            }
            else
            {
                // Default-valued properties are left out of the JSON, keeping the stored text
                // smaller.
                string json = JsonConvert.SerializeObject(wb, Formatting.None,
                                    new JsonSerializerSettings
                                    {
                                        DefaultValueHandling = DefaultValueHandling.Ignore,
                                    });

                var workbookcompressed= _filemanager.Compress(json);
                File.WriteAllText(txtfilepath, workbookcompressed);


            }

        }

        /// <summary>
        /// Appends a copy of a sheet, sent as JSON, to the end of another file's workbook and
        /// renames it "Copy of &lt;name&gt;". If that name is taken, the number of names starting
        /// with it is appended.
        /// </summary>
        [ActionMethod(ApiName = "insertsheetintoexistingsheet", AppName = "beltevio", Description = "insertsheetintoexistingsheet",
        ModuleName = "files", UniqueName = "unibase_collaboration_documents_insertsheetintoexistingsheet", MethodName = "insertsheetintoexistingsheet", PackageName = "collaboration", HasIdValue = true)]
        public ActionResponse InsertSheetToExistingSheet(ActionRequest request, long id ,System.Dynamic.ExpandoObject sheet)
        {
            var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };

            var jsondata = System.Text.Json.JsonSerializer.Serialize(sheet);
            var fileresponse = GetFile(srequest, id);
            var docfileresponse = _filemanager.GetDocumentFileByIdOrSourceId(srequest, id);
            var txtfilepath = docfileresponse.Result.TxtFilePath;
           
            var txtdata = File.ReadAllText(txtfilepath);
            var txtdatadecompressed = _filemanager.Decompress(txtdata);
            var workbookData = JsonConvert.DeserializeObject<SpreadSheetWorkBook>(txtdatadecompressed);
            Sheet newsheet = JsonConvert.DeserializeObject<Sheet>(jsondata);
            // A blank sheet is appended first and then replaced by the copy at the last index. The
            // name check below therefore also sees that blank sheet's name.
            workbookData.Workbook.Sheets.Add(new Sheet());
            List<string> sheetnames = workbookData.Workbook.Sheets.Select(x => x.Name).ToList();
            if (sheetnames.Contains("Copy of "+ newsheet.Name))
            {
                var count = 0;
                sheetnames.ForEach(name => {
                    if (name.StartsWith("Copy of " + newsheet.Name))
                    {
                        count = count+1;
                    }
                });
                // With "Copy of Sales" and "Copy of Sales(1)" present, the count is 2 and the new
                // name is "Copy of Sales(2)".
                newsheet.Name ="Copy of "+newsheet.Name + "(" + count + ")";


            }
            else newsheet.Name = "Copy of " + newsheet.Name;
            workbookData.Workbook.Sheets[workbookData.Workbook.Sheets.Count - 1] = newsheet;
         
            string workbookjson = JsonConvert.SerializeObject(workbookData, Formatting.None,
                                   new JsonSerializerSettings
                                   {
                                       DefaultValueHandling = DefaultValueHandling.Ignore,
                                   });

            var workbookcompressed = _filemanager.Compress(workbookjson);
            File.WriteAllText(txtfilepath, workbookcompressed);
            return ActionResponse.CreateSuccessResponse
                ("Sheet has been sucessfully inserted into " + docfileresponse.Result.FileTitle);
        }

        /// <summary>
        /// Exports the editor's SFDT content over the file's stored path. The export format is
        /// chosen from the record's FileType: Docx, Rtf, Txt, WordML or Html, and Doc for any other
        /// value.
        /// </summary>
        [ActionMethod(ApiName = "saveword", AppName = "beltevio", Description = "save word",
        ModuleName = "files", UniqueName = "unibase_collaboration_documents_saveword", MethodName = "saveword", PackageName = "collaboration")]
        public ActionResponse SaveWord(ActionRequest request, DocumentExport data)

        {
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();
            var fileresponse = GetFile(srequest, data.FileID);

            var filename = fileresponse.Result.FileName;
            var filepath = fileresponse.Result.FilePath;
            var filetype = fileresponse.Result.FileType;
            var formatType = FormatType.Doc;
            if (filetype == "Docx") formatType = FormatType.Docx;
            if (filetype == "Rtf") formatType = FormatType.Rtf;
            if (filetype == "Txt") formatType = FormatType.Txt;
            if (filetype == "WordML") formatType = FormatType.WordML;
            if (filetype == "Html") formatType = FormatType.Html;

           
            DocumentExport exportPath = new DocumentExport()
            {
                Content = data.Content,
                DocumentFileName = filename,
                FilePath = filepath,
                SaveTypeId = formatType

            };
            // DocHelper writes the content to FilePath in the chosen format.
            DocHelper.ExportSFDT(exportPath);

            return ActionResponse.CreateSuccessResponse
         ("Success");

        }
        /// <summary>
        /// Renames a file title or a folder. For files, both the platform document record and this
        /// module's file record get the new title. For folders, the text becomes the folder name,
        /// and SaveFolder applies its duplicate-name handling.
        /// </summary>
        [ActionMethod(ApiName = "replacefiletitle", AppName = "beltevio", Description = "replacefiletitle",
        ModuleName = "files", UniqueName = "unibase_collaboration_documents_replacefiletitle", MethodName = "replacefiletitle", PackageName = "collaboration")]
        public ActionResponse RenameFileTitle(ActionRequest request,Rename data)

        {
            try
            {
                var srequest = new SelectRequest(request.Transaction)
                {
                    Identity = request.Identity
                };
                if (data.Type.ToLower() == "file")
                {
                    var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();
                    var docfileresponse = _filemanager.GetDocumentFileByIdOrSourceId(srequest, data.Id);
                    var DocumentFileId = docfileresponse.Result.DocumentFileId;
                    var documentFileRequest = new Unibase.Platform.Files.Requests.DocumentFile();
                    if (data != null)
                    {

                        documentFileRequest.FileTitle = data.Title;
                        documentFileRequest.DocumentFileId = DocumentFileId;

                    }
                    var fileRequest = new Files.Requests.File() { FileId = data.Id, FileTitle = data.Title };
                    _filemanager.SaveDocumentFile(request,documentFileRequest);
                    var saveResponse = Save(request, fileRequest);
                    // A save that reports errors is returned as a 417 with those errors. Otherwise
                    // it succeeds.
                    if (saveResponse.Errors != null) { return ActionResponse.CreateErrorResponse("417", saveResponse.Errors); }

                    return ActionResponse.CreateSuccessResponse
                 ("SuccessFully Renamed File Title");
                }
                else
                {
                    var folderRequest = new Files.Requests.Folder();
                    folderRequest.FolderId = data.Id;
                    folderRequest.FolderName = data.Title;
                    SaveFolder(request, folderRequest);

                    return ActionResponse.CreateSuccessResponse
                 ("SuccessFully Renamed File Title");
                }




            }
            catch (Exception)
            {
                throw;
            }
           

        }

        /// <summary>
        /// Exports a spreadsheet to a temporary file and returns its path. The workbook comes from
        /// the compressed text file when it exists, otherwise from the original document. The
        /// format comes from SaveTypeID, and a value of 4 produces ODS.
        /// </summary>
        [ActionMethod(ApiName = "downloadspreadsheet", AppName = "beltevio", Description = "downloadspreadsheet",
        ModuleName = "files", UniqueName = "unibase_collaboration_documents_downloadspreadsheet", MethodName = "downloadspreadsheet", PackageName = "collaboration")]
        public ActionResponse<string> DownloadSpreadSheet(ActionRequest request, SpreadSheet data)
        {
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();
            var response = _filemanager.GetDocumentFileByIdOrSourceId(srequest, data.FileID);


            var fileresponse = GetFile(srequest, data.FileID);

            var filetype = response.Result.DocumentTypeName;
            var SaveTypeId = SaveType.Xlsx;
            // SaveTypeID 0 derives the format from the document type name: Xls, Csv or Pdf, and
            // Xlsx for anything else. Any other non-zero value is cast directly to SaveType.
            if (data.SaveTypeID == 0)
            {
                if (filetype == "Xls") SaveTypeId = SaveType.Xls;
                if (filetype == "Csv") SaveTypeId = SaveType.Csv;
                if (filetype == "Pdf") SaveTypeId = SaveType.Pdf;
            }
            else
            {
                SaveTypeId = (SaveType)data.SaveTypeID;
            }

            var title = fileresponse.Result.FileTitle;
            var filepath = response.Result.TxtFilePath;
            var documentfilepath = response.Result.DocumentFilePath;
            var doesExists = File.Exists(filepath);
            string json = string.Empty;
            if (doesExists)
            {
                var txtfiledata = File.ReadAllText(filepath);
                json = _filemanager.Decompress(txtfiledata).ToString();
            }
            else
            {
                json = SheetHelper.ToJson(documentfilepath);
            }

            // The stored text is {"Workbook":{...}}, and the export expects only the inner object.
            // The prefix is removed, and then the final character, the wrapper's closing brace, is
            // removed.
            json = json.Replace(@"{""Workbook"":", "");
            json = json.Remove(json.Length - 1);

            SaveSettings settings = new SaveSettings
            {
                JSONData =json,
                SaveType= SaveTypeId,
                FileName= title,
                SaveUrl=""
            };

           
            
            // Each export goes to a new GUID folder under the tenant's temp directory.
            var directoryPath = "tenants/" + request.Identity.TenantId + "/temp/" + Guid.NewGuid().ToString() + "/";

            var directorypath = Path.GetFullPath(directoryPath);
            if (!Directory.Exists(directorypath))
            {
                Directory.CreateDirectory(directorypath);
            }

            // The returned path is relative, with the lower-cased SaveType name as its extension,
            // for example tenants/<tenant>/temp/<guid>/<title>.xlsx.
            string result = directoryPath + title +"."+ settings.SaveType.ToString().ToLower();
            string xlsxFilePath = Path.Combine(directorypath, title + "." + settings.SaveType.ToString().ToLower());
            // ODS is written through SheetHelper.ToOds at the relative path. Other formats are
            // saved to a stream and written to the same location in its absolute form.
            if (data.SaveTypeID == 4)
            {

                result = directoryPath + title + ".ods";
                SheetHelper.ToOds(result,  settings );

            }
            else
            {
                var fileStreamResult=  SheetHelper.Save(settings);
               SheetHelper.FileStream(xlsxFilePath, fileStreamResult.FileStream);

            }

            return new ActionResponse<string>
            {
                Result = result
            };
        }

        /// <summary>
        /// Converts a word document to PDF in a fresh temp folder and returns the absolute path of
        /// the file.
        /// </summary>
        [ActionMethod(ApiName = "downloadpdffromword", AppName = "beltevio", Description = "downloadpdffromword",
        ModuleName = "files", UniqueName = "unibase_collaboration_documents_downloadpdffromword", MethodName = "downloadpdffromword", PackageName = "collaboration", ParamName1 = "id" )]
        public ActionResponse<string> DownloadPDFfromword(ActionRequest request, long ID)
        {
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();


            SelectResponse<Unibase.Platform.Files.Infos.DocumentFile> response = _filemanager.GetDocumentFileByIdOrSourceId(srequest, ID);

            var title = response.Result.FileTitle;
            var documentfilepath = response.Result.DocumentFilePath;
        
                var directoryPath = "tenants/" + request.Identity.TenantId + "/temp/" + Guid.NewGuid().ToString() + "/";

                var directorypath = Path.GetFullPath(directoryPath);
                if (!Directory.Exists(directorypath))
                {
                    Directory.CreateDirectory(directorypath);
                }

                // The extension comes from the SaveType enum name "Pdf".
                string result = Path.Combine(directorypath,title + "." + Syncfusion.EJ2.Spreadsheet.SaveType.Pdf.ToString());
                
             var stream= DocHelper.ConvertDocumentToPdf(documentfilepath);
           DocHelper.CreateTempFile(stream,result);
            return new ActionResponse<string>
            {
                Result = result
            };
        }
        /// <summary>
        /// Looks the document up by DocumentFileId only and exports it through DownloadSpreadSheet
        /// as ODS.
        /// </summary>
        [ActionMethod(ApiName = "downloadodsfromExcel", AppName = "beltevio", Description = "download ods from Excel",
       ModuleName = "files", UniqueName = "unibase_collaboration_documents_downloadodsfromExcel", MethodName = "downloadodsfromExcel", PackageName = "collaboration", ParamName1 = "id")]
        public ActionResponse<string> DownloadODSfromExcel(ActionRequest request, long ID)
        {
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();


            SelectResponse<Unibase.Platform.Files.Infos.DocumentFile> response = _filemanager.GetDocumentFile(srequest, ID);

            SpreadSheet spreadSheet = new SpreadSheet()
            { 
                FileID = response.Result.DocumentFileId,
                SaveTypeID=4
            };
            ActionResponse<string> excelres = DownloadSpreadSheet(request, spreadSheet);

            return new ActionResponse<string>
            {
                Result = excelres.Result
            };
        }

        /// <summary>
        /// Stores uploaded Base64 data as a new file through the tenant's file provider and
        /// registers it as a platform document file. The document file is tied to the DocumentId of
        /// the document identified by data.FileID. The new record's FileUrl is returned.
        /// </summary>
        [ActionMethod(ApiName = "createnewspreadsheet", AppName = "beltevio", Description = "createnewspreadsheet",
       ModuleName = "files", UniqueName = "unibase_collaboration_documents_createnewspreadsheet", MethodName = "createnewspreadsheet", PackageName = "collaboration")]
        public SelectResponse<string> CreateNewSpreadSheet(ActionRequest request, SpreadSheet data)
        {
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            Unibase.Platform.Files.Requests.File fileReq = new Unibase.Platform.Files.Requests.File()
            {
                FileName = data.FileName,
                FileType = data.FileType,
                FileData = data.FileData
            };
            var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();
            var tenantid = request.Identity.TenantId;
            // The provider is chosen by the tenant's configured provider name. Without one, the
            // provider id stays 0 and the name is null.
            var fileProvider = _filemanager.GetFileProviderByTenantId(srequest, tenantid).Result;
            var doctype = _filemanager.GetDocumentType(srequest, data.FileType);
            var documentfileRes = _filemanager.GetDocumentFileByIdOrSourceId(srequest, data.FileID);
            long providerId = 0;
            string providerName = "";
            if (fileProvider != null)
            {
                providerId = fileProvider.FileProviderId;
            }
            providerName = fileProvider?.ProviderName;
            var fileProvider_service = DependencyConfig.Resolve<Unibase.Platform.Files.Providers.IFileProvider>(providerName);
            var fileResponse = fileProvider_service.SaveFile(request, fileReq);
            var file = fileResponse.Result;
            Unibase.Platform.Files.Requests.DocumentFile docreq = new Unibase.Platform.Files.Requests.DocumentFile();
            // The document record is filled only when the provider returned a file. Otherwise an
            // empty request is saved.
            if (file != null)
            {
                docreq.DocumentFileName = data.FileName;
                docreq.FileType = data.FileType;
                docreq.DocumentFilePath = file.FilePath;
                docreq.FileData = Convert.FromBase64String(data.FileData);
                docreq.FileTitle = file.FileName;
                docreq.FileProviderId = providerId;
                docreq.SourceFileId = file.FileId;
                docreq.DocumentTypeId = doctype.Result.DocumentTypeId;
                docreq.DocumentId = documentfileRes.Result.DocumentId;

            }
            var docidres = _filemanager.SaveDocumentFile(request, docreq);
            SelectResponse<Collaboration.BelteVio.Files.Infos.File> fileResult = GetFile(srequest, docidres.Result.SourceFileId);
            var selectresponse = new SelectResponse<string>
            {
                Result = fileResult.Result.FileUrl
            };
            return selectresponse;
        }


        /// <summary>
        /// Replaces a spreadsheet's stored workbook text with the content of an uploaded file. The
        /// Base64 data goes to a temp file named after the document, is converted to JSON and
        /// compressed into TxtFilePath, and the temp files are removed. The uncompressed JSON is
        /// returned.
        /// </summary>
        [ActionMethod(ApiName = "replacespreadsheet", AppName = "beltevio", Description = "replacespreadsheet",
        ModuleName = "files", UniqueName = "unibase_collaboration_documents_replacespreadsheet", MethodName = "replacespreadsheet", PackageName = "collaboration")]
        public SelectResponse<string> ReplaceSpreadSheet(ActionRequest request, SpreadSheet data)
        {
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();
            var response = _filemanager.GetDocumentFileByIdOrSourceId(srequest, data.FileID);
            var path = response.Result.TxtFilePath;
            var title = response.Result.FileTitle;
            var fileType = response.Result.FileType;
            var filepath = "";
            if (string.IsNullOrEmpty(data.FilePath))
            {

                // The temp location is per tenant and per user.
                filepath = "tenants/temp/" + request.Identity.TenantId + "/BelteVio/" + srequest.Identity.UserId + "/";
            }

        

        var directorypath = Path.GetFullPath(filepath);
            if (!Directory.Exists((directorypath)))
                Directory.CreateDirectory((directorypath));

             string xfilepath = filepath +title+"."+fileType;

            bool doesExists = System.IO.File.Exists((xfilepath));

            // An empty file is created when none exists, so the conversion below has a file to
            // read even when no data was sent.
            if (!doesExists)
            {
                FileStream fileStream = System.IO.File.Create((xfilepath));

                fileStream.Close();
            }

            if (!string.IsNullOrEmpty(data.FileData))
            {
                byte[] bytes = System.Convert.FromBase64String(data.FileData);
                System.IO.File.WriteAllBytes((xfilepath), bytes);
            }

            var json = SheetHelper.ToJson(xfilepath);
            string compressed = _filemanager.Compress(json);
            File.WriteAllText(path, compressed);
            // The whole user temp directory is deleted recursively, not just this file.
            System.IO.File.Delete((xfilepath));
            Directory.Delete((directorypath), true);

            SelectResponse<string> selectResponse = new SelectResponse<string>
            {
                Result = json
            };
            return selectResponse;
        }
        /// <summary>
        /// Converts uploaded Base64 spreadsheet data to workbook JSON through a temp file and
        /// returns it. Nothing is stored in the database.
        /// </summary>
        [ActionMethod(ApiName = "insertnewspreadsheet", AppName = "beltevio", Description = "insertnewspreadsheet",
        ModuleName = "files", UniqueName = "unibase_collaboration_documents_insertnewspreadsheet", MethodName = "insertnewspreadsheet", PackageName = "collaboration")]
        public SelectResponse<string> InsertNewSpreadSheet(ActionRequest request, SpreadSheet data)
        {
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var directoryPath = "tenants/"+ request.Identity.TenantId + "/temp/" + Guid.NewGuid().ToString() + "/";

                var directorypath = Path.GetFullPath(directoryPath);
                if (!Directory.Exists(directorypath))
                {
                Directory.CreateDirectory(directorypath);
                }


                var fullpath = Path.Combine(directorypath, data.FileName + "." + data.FileType);

                SheetHelper.Base64ToStream(data.FileData, fullpath);

                var json = SheetHelper.ToJson(fullpath);
                SelectResponse<string> selectResponse = new SelectResponse<string>
            {
                Result = json
            };
            return selectResponse;
        }

        /// <summary>
        /// Duplicates a document's stored file data as a new provider file and document record. The
        /// new DocumentFileId is returned. The compressed workbook text is not copied here.
        /// </summary>
        [ActionMethod(ApiName = "copyspreadsheet", AppName = "beltevio", Description = "copyspreadsheet",
        ModuleName = "files", UniqueName = "unibase_collaboration_documents_copyspreadsheet", MethodName = "copyspreadsheet", PackageName = "collaboration")]
        public ActionResponse<long> CopySpreadsheet(ActionRequest request, SpreadSheet data)
        {
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();

            var responsefile = _filemanager.GetDocumentFileByIdOrSourceId(srequest, data.FileID);
            var filedata = responsefile.Result.FileData;
            var filetype = responsefile.Result.DocumentTypeName;
            Unibase.Platform.Files.Requests.File fileReq = new Unibase.Platform.Files.Requests.File()
            {
                FileName = data.FileName,
                FileType = filetype,
                FileData = filedata
            };

            var tenantid = request.Identity.TenantId;
            var fileProvider = _filemanager.GetFileProviderByTenantId(srequest, tenantid).Result;
            var doctype = _filemanager.GetDocumentType(srequest, filetype);
            long providerId = 0;
            string providerName = "";
            if (fileProvider != null)
            {
                providerId = fileProvider.FileProviderId;
            }
            providerName = fileProvider?.ProviderName;
            var fileProvider_service = DependencyConfig.Resolve<Unibase.Platform.Files.Providers.IFileProvider>(providerName);
            var fileResponse = fileProvider_service.SaveFile(request, fileReq);
            var file = fileResponse.Result;
            Unibase.Platform.Files.Requests.DocumentFile docreq = new Unibase.Platform.Files.Requests.DocumentFile();
           
                if (file != null)
                {
                    docreq.DocumentFileName = data.FileName;
                    docreq.FileType = data.FileType;
                    docreq.DocumentFilePath = file.FilePath;
                    docreq.FileData = Convert.FromBase64String(filedata);
                    docreq.FileTitle = file.FileName;
                    docreq.FileProviderId = providerId;
                    docreq.SourceFileId = file.FileId;
                    docreq.DocumentTypeId= doctype.Result.DocumentTypeId;
                }
               

            var docidres = _filemanager.SaveDocumentFile(request, docreq);

            return new ActionResponse<long>
            {
                Result = docidres.Result.DocumentFileId
            };
        }



        /// <summary>
        /// Copies a document into a new provider file and document record inside one transaction.
        /// The compressed workbook text is copied as well, so the copy opens with the source's
        /// edited state. The new record's FileUrl is returned.
        /// </summary>
        [ActionMethod(ApiName = "copyfile", AppName = "beltevio", Description = "copyfile",
        ModuleName = "files", UniqueName = "unibase_collaboration_documents_copyfile", MethodName = "copyfile", PackageName = "collaboration")]
        public ActionResponse<string> CopyFile(ActionRequest request, SpreadSheet data)
        {
            using (var tran = request.BeginTransaction())
            {
                var srequest = new SelectRequest(request.Transaction)
                {
                    Identity = request.Identity
                };
                var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();
                var responsefile = _filemanager.GetDocumentFileByIdOrSourceId(srequest, data.FileID);

                var txtfilepath = responsefile.Result.TxtFilePath;
                // The copy's workbook text path is per tenant and per user, named after the new
                // title.
                var destinationtxtfilepath = "tenants/tenants_" + request.Identity.TenantId + "/BelteVio/" + srequest.Identity.UserId+"/"+data.FileTitle+".txt";
                var filedataresponse = _filemanager.GetBase64DocumentFile(srequest, responsefile.Result.DocumentFileId);
                var filedata = filedataresponse.Result.FileData;
                var filetype = responsefile.Result.DocumentTypeName;
                Unibase.Platform.Files.Requests.File fileReq = new Unibase.Platform.Files.Requests.File()
                {
                    FileName = data.FileTitle,
                    FileType = filetype,
                    FileData = filedata
                };
                
                var tenantid = srequest.Identity.TenantId;
                var fileProvider = _filemanager.GetFileProviderByTenantId(srequest, tenantid).Result;
                var doctype = _filemanager.GetDocumentType(srequest, filetype);
                long providerId = 0;
                string providerName = "";
                if (fileProvider != null)
                {
                    providerId = fileProvider.FileProviderId;
                }
                providerName = fileProvider?.ProviderName;
                var fileProvider_service = DependencyConfig.Resolve<Unibase.Platform.Files.Providers.IFileProvider>(providerName);
                var fileResponse = fileProvider_service.SaveFile(request, fileReq);
                var file = fileResponse.Result;
                Unibase.Platform.Files.Requests.DocumentFile docreq = new Unibase.Platform.Files.Requests.DocumentFile();

                if (file != null)
                {
                    docreq.DocumentFileName = data.FileTitle;
                    docreq.FileType = responsefile.Result.FileType;
                    docreq.DocumentFilePath = file.FilePath;
                    docreq.FileData = Convert.FromBase64String(filedata);
                    docreq.FileTitle = file.FileName;
                    docreq.FileProviderId = providerId;
                    docreq.SourceFileId = file.FileId;
                    docreq.DocumentId = responsefile.Result.DocumentId;
                    docreq.DocumentTypeId = doctype.Result.DocumentTypeId;
                    // The new document record is given that text path. The path the platform
                    // returns from the save is what the file is actually written to.
                    docreq.TxtFilePath = destinationtxtfilepath;
                }


                var docidres = _filemanager.SaveDocumentFile(request, docreq);
                var destinationPath = docidres.Result.TxtFilePath;
                // The source text is copied unchanged; it stays compressed.
                var fileData=File.ReadAllText(txtfilepath);
                File.WriteAllText(destinationPath, fileData);
                if (tran.StartedLocal)
                    request.CommitTransaction();

                SelectResponse<Collaboration.BelteVio.Files.Infos.File> fileResult = GetFile(srequest, docidres.Result.SourceFileId);
                return new ActionResponse<string>
                {
                    Result = fileResult.Result.FileUrl
                };
            }
          
        }

        //restoring the txt back to filedata(houses celldata)
        [ActionMethod(ApiName = "restorejsondatatofiledata", AppName = "beltevio", Description = "restorejsondatatofiledata",
        ModuleName = "files", UniqueName = "unibase_collaboration_documents_restorejsondatatofiledata", MethodName = "restorejsondatatofiledata", PackageName = "collaboration", ParamName1 = "id")]
        public ActionResponse RestoreJsonDataToFileData(ActionRequest request, long Id)
        {
            // Rewrites the original spreadsheet document from its edited workbook text. The
            // workbook is exported through DownloadSpreadSheet with SaveTypeID 0, so the format
            // follows the document type, and the exported bytes are then copied over the document
            // file.
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            
            var _filemanager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();
            SelectResponse<Unibase.Platform.Files.Infos.DocumentFile> response = _filemanager.GetDocumentFileByIdOrSourceId(srequest, Id);
            var folderpath = response.Result.DocumentFilePath;
            SpreadSheet data = new SpreadSheet
            {
                FileID = response.Result.DocumentFileId,

            };

       

            // The export path is relative and resolves against the current directory, the same
            // location DownloadSpreadSheet wrote to.
            ActionResponse<string> excelres = DownloadSpreadSheet(request, data);
            string excelfilename =excelres.Result;
            Stream excelfile = null;
            Stream initialexcelfile = null;
            try
            {


                excelfile = File.Open(excelfilename, FileMode.Open);
                // Truncate empties the original file before the exported bytes are copied in.
                initialexcelfile = File.Open(folderpath, FileMode.Truncate);

                excelfile.CopyTo(initialexcelfile);
                excelfile.Close();
                initialexcelfile.Close();
            }
            catch (Exception)
            {
                // Both streams are closed before the exception is rethrown, so neither file stays
                // locked.
                if (excelfile != null)
                    excelfile.Close();
                if (initialexcelfile != null)
                    initialexcelfile.Close();
                throw;
            }
            return ActionResponse.CreateSuccessResponse("File Saved Successfully");

        }
    }
}

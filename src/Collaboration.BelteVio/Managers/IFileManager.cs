/*
 * Contract for the manager that reads and writes files, folders, shares and share users. Reads
 * return the Infos models wrapped in SelectResponse, and writes take the separate Files.Requests
 * types and return ActionResponse. It extends IManager and IResolvable.
 */
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using System.Collections.Generic;
using Collaboration.BelteVio.Files.Infos;

namespace Collaboration.BelteVio.Managers
{
    interface IFileManager : IManager, IResolvable
    {
        SelectResponse<File> GetFile(SelectRequest selectRequest, long Id);
        SelectResponse<File> GetFileBySourceId(SelectRequest selectRequest, long SourceId);
        /// <summary>
        /// GetFiles returns one response that wraps the whole list of files for the given folder
        /// id.
        /// </summary>
        SelectResponse<List<File>> GetFiles(SelectRequest selectRequest, long folderid);
        ActionResponse<File> Save(ActionRequest request, Files.Requests.File filereq);
        List<string> GetFileSize(double filesize);
        string getFileUrl();
        SelectResponse<Folder> GetFolder(SelectRequest selectRequest, long Id);
        /// <summary>
        /// This overload finds a folder by its path string; the long overload above finds it by id.
        /// </summary>
        SelectResponse<Folder> GetFolder(SelectRequest selectRequest, string folderpath);
        SelectResponse<Folder> GetFolderbyFoldername(SelectRequest selectRequest, string foldername);
        string GetFolderHierarchy(SelectRequest request, long folderid);
        ActionResponse<Folder> SaveFolder(ActionRequest request, Files.Requests.Folder req);
        /// <summary>
        /// Share creates the share row whose ShareId SaveShareUsers needs, so it is called first.
        /// </summary>
        ActionResponse<FileShare> Share(ActionRequest request, Files.Requests.FileShare req);
        ActionResponse<ShareUsers> SaveShareUsers(ActionRequest request, Files.Requests.ShareUsers req);
        SelectResponse<FileShare> GetSharebyFileId(SelectRequest selectRequest,long FileId);
        /// <summary>
        /// GetShareUser looks up one share user by the pair of share id and user id.
        /// </summary>
        SelectResponse<ShareUsers> GetShareUser(SelectRequest selectRequest, long ShareId, long UserId);
        /// <summary>
        /// SendMail takes a list of email addresses together with the ids of the file and folder
        /// concerned.
        /// </summary>
        ActionResponse SendMail(ActionRequest request, List<string> emails, long fileid, long folderid);
    }
}

/*
 * Creates a folder for the calling user. It reads the folder id, name and installed app id from
 * the first doc parameter and the parent id from RequestObj, and renames the folder to a new GUID
 * when another folder already has that name. It saves the folder row through IFileManager, then
 * builds a tenant- and user-scoped directory path, checks it against the user's root, and creates
 * it on disk. For top-level folders the resulting path is written back to the folder table, and
 * all of this runs inside one transaction begun from the request.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;

using Collaboration.BelteVio.Files.Infos;
using Collaboration.BelteVio.Files.Requests;
using Collaboration.BelteVio.Managers;

using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Newtonsoft.Json;
using Unibase.Data.Sql;
namespace Collaboration.BelteVio.Providers.ActionProviders
{
    public class CreateFolderActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "CreatefolderActionProvider";
            }
        }
        public string FormActionName
        {
            get
            {
                return "Createfolder";
            }
        }

        public string Description
        {
            get
            {
                return "Createfolder ActionProvider";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Resources.Actions.CreateFolder;
            }
        }

        public int ActionType
        {
            get
            {
                return 2;//module action
            }
        }

        /// <summary>
        /// Expects obj to carry DocParameters, a list whose first entry holds folderid, foldername
        /// and installedappid, and RequestObj, which holds parentid; a missing key throws instead
        /// of producing an error response.
        /// </summary>
        ActionResponse<ExpandoObject> IFormActionProvider.Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            using (var uow = request.BeginTransaction())
            {
                // The select request runs under the same transaction and identity as request, and
                // every lookup below reuses this one object.
                var selectrequest = new SelectRequest(request.Transaction);
                selectrequest.Identity = request.Identity;
                IDictionary<string, dynamic> objDict = obj;
                var docParameters = objDict["DocParameters"];
                List<DocParameter> requestParameters = docParameters;
                var RequestObj = objDict["RequestObj"] as IDictionary<string, dynamic>;

                IFileManager manager = DependencyConfig.Resolve<IFileManager>();

                var directoryPath = "";

                var folderid = ((IDictionary<string, object>)requestParameters[0].Parameters)["folderid"].ToString();

                var foldername = ((IDictionary<string, object>)requestParameters[0].Parameters)["foldername"].ToString();
                // FolderTitle is read from the submitted name before any GUID renaming, so the
                // title keeps the user's text even when FolderName is replaced.
                var foldertitle = ((IDictionary<string, object>)requestParameters[0].Parameters)["foldername"].ToString();
                var parentid = RequestObj["parentid"].ToString();
                var url = manager.getFileUrl();

                // The filter excludes the folder's own id, so the name lookup matches only some
                // other folder; the filter stays set on selectrequest for the hierarchy and parent
                // lookups that follow.
                selectrequest.Filter(!Exp.Eq(Files.Infos.Folder.Property.FolderId.ToString(), Convert.ToInt64(folderid)));

                var folderObj = manager.GetFolderbyFoldername(selectrequest, foldername).Result;

                // On a name clash FolderName becomes a fresh GUID string, and that GUID is also
                // the directory name created on disk. For example, a second folder named "Reports"
                // is stored and created under a 36-character GUID, while its title stays
                // "Reports".
                if (folderObj != null)
                    foldername = Guid.NewGuid().ToString();

                var FolderRequest = new Files.Requests.Folder
                {
                    FolderId = Convert.ToInt64(folderid),
                    FolderName = foldername,
                    FolderTitle = foldertitle,
                    FolderUrl = url,
                    InstalledAppId = Convert.ToInt64(((IDictionary<string, object>)requestParameters[0].Parameters)["installedappid"].ToString())
                };

                manager.SaveFolder(request, FolderRequest);
                var path = manager.GetFolderHierarchy(selectrequest, Convert.ToInt64(parentid));
                // The base layout is tenants/tenants_{TenantId}/BelteVio/{UserId}/, relative to
                // the process's working directory; under a non-root parent, the hierarchy path
                // returned by the manager is appended.
                directoryPath = "tenants/tenants_" + request.Identity.TenantId + "/BelteVio/" + selectrequest.Identity.UserId + "/";

                if (parentid != "0" && parentid != null)
                {
                    directoryPath += path;
                }

                // When the parent row is found, parentid is overwritten with its FolderName, so
                // the branch test below compares that name; when it is not found, parentid keeps
                // the id text.
                var parentFolder = manager.GetFolder(selectrequest, Convert.ToInt64(parentid));

                if (parentFolder.Result != null)
                    parentid = parentFolder.Result.FolderName;

                // Both sides pass through Path.GetFullPath, so segments such as ".." are resolved
                // before the prefix comparison. A name like "../../other" resolves outside
                // userFolder, and the action then returns 417, rolling back the already saved
                // folder row only if this call started the transaction.
                var userFolder = Path.GetFullPath("tenants/tenants_" + request.Identity.TenantId + "/BelteVio/" + selectrequest.Identity.UserId + "/");
                if (!Path.GetFullPath(Path.Combine(directoryPath, foldername)).StartsWith(userFolder, StringComparison.Ordinal))
                {
                    if (uow.StartedLocal) request.RollbackTransaction();
                    return ActionResponse<ExpandoObject>.CreateErrorResponse("417", "Folder is outside the user's folder");
                }

                // Under a parent, the folder is created at directoryPath/foldername;
                // Directory.CreateDirectory builds any missing intermediate directories and leaves
                // existing ones as they are.
                if (parentid != "0")
                {
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                        var ChildDirPath = Path.Combine(directoryPath, foldername);
                        Directory.CreateDirectory(ChildDirPath);
                    }
                    else
                    { 
                        var ChildDirPath = Path.Combine(directoryPath, foldername);
                        Directory.CreateDirectory(ChildDirPath);
                    }
                }

                else
                {
                    // A top-level folder sits directly under the user's root, and an existing
                    // directory with the same name is reused, with only a console message.
                    directoryPath = "tenants/tenants_" + request.Identity.TenantId + "/BelteVio/" + selectrequest.Identity.UserId + "/" + foldername;
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }
                    else
                    {
                        Console.WriteLine("Already Folder Exits With Same Name");
                    }


                    // update folder path to folder table

                    var Foldoptions = new EntityOptions();
                    Foldoptions.IsIdentity = false;
                    Foldoptions.IsNewEntity = false;

                    Foldoptions.PkColumn = "folderid";
                    Foldoptions.TableName = "collaborationcloud_folders";

                    var updateFoldercmd = new Update(Foldoptions.TableName).Value("folderpath", directoryPath).Where(Exp.Eq(Foldoptions.PkColumn, Convert.ToInt64(folderid)));

                    var updateFolder = _repository.Execute(request, updateFoldercmd);

                    // A failed update returns 417 with the repository's errors, and the directory
                    // created above stays on disk.
                    if (updateFolder.Status == ResponseStatus.Failure)
                    {
                        if (uow.StartedLocal) request.RollbackTransaction();
                        return ActionResponse<ExpandoObject>.CreateErrorResponse("417", updateFolder.Errors);
                    }

                }
       

                // The response returns the incoming obj unchanged as its data.
                return ActionResponse<ExpandoObject>.CreateSuccessResponse("Success", objDict as ExpandoObject);
            }
        }
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Resources.Actions.CreateFolder };
            }
        }

    }
}

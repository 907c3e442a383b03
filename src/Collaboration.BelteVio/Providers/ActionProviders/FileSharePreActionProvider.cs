using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using Collaboration.BelteVio.Files.Requests;
using Collaboration.BelteVio.Managers;
using Collaboration.BelteVio.Resources;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;

namespace Collaboration.BelteVio.Providers.ActionProviders
{
    public class FileSharePreActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass => "Collaboration.BelteVio.Providers.ActionProviders.FileSharePreActionProvider";
        public string FormActionName => "FileShare";
        public string Description => "Action Provider to save data in to Share table";
        public Unibase.Platform.Keys.UniqueKey UniqueId => Actions.FileSharePre;
        public int ActionType => 1;

        ActionResponse<ExpandoObject> IFormActionProvider.Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            using (request.BeginTransaction())
            {
                SelectRequest s = new SelectRequest(request.Transaction);
                s.Identity = request.Identity;

                List<ShareUsers> users = new List<ShareUsers>();
                ShareUsers share_users;

                IDictionary<string, object> action_props = ((IDictionary<string, object>)obj);
                List<string> guestUsers = new List<string>();

                var fileManager = DependencyConfig.Resolve<IFileManager>();
                var FileManager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();

                var fileid = Convert.ToString(Convert.ChangeType(action_props["share_fileid"].ToString(), typeof(object)));

                var foldetId = Convert.ToString(Convert.ChangeType(action_props["folderid"].ToString(), typeof(object)));

                var permissionlevel = Convert.ToString(Convert.ChangeType(action_props["permissionlevel"].ToString(), typeof(object)));

                var FileTypeId = Convert.ToString(Convert.ChangeType(action_props["filetypeid"].ToString(), typeof(object)));

                var UserId = Convert.ToString(Convert.ChangeType(action_props["userids"].ToString(), typeof(object)));

                var hh = System.Text.Json.JsonSerializer.Deserialize<List<object>>(UserId);
                List<long> userList = new List<long>();
                foreach (var inputItem in hh)
                {
                    string Inputitem = "";
                    Inputitem = inputItem.ToString();
                    if (Inputitem.Contains("@"))
                    {
                        string user = Convert.ToString(Inputitem);
                        guestUsers.Add(user);
                        continue;
                    }
                    long Inputableitem = Convert.ToInt64(Inputitem);
                    userList.Add(Inputableitem);
                }

                long DocFileID = 0;
                if (Convert.ToInt64(fileid) != 0)
                {
                    dynamic object_Physicalfile = FileManager.GetDocumentFileBySourceFileId(s, Convert.ToInt64(fileid)).Result;
                    if (object_Physicalfile != null)
                    {
                        DocFileID = Convert.ToInt64(fileid);
                        fileid = object_Physicalfile.DocumentFileId.ToString();

                    }
                }


                if (userList.Count != 0)
                {
                    for (int itemcount = 0; itemcount < userList.Count; itemcount++)
                    {
                        share_users = new ShareUsers();
                        share_users.UserId = userList[itemcount];
                        share_users.EmailAddress = "";
                        share_users.PermissionLevel = Convert.ToInt64(Convert.ChangeType(permissionlevel, typeof(long)));
                        users.Add(share_users);
                    }
                }
                else
                {
                    share_users = new ShareUsers();
                    share_users.UserId = 0;
                    share_users.EmailAddress = "";
                    share_users.PermissionLevel = Convert.ToInt64(Convert.ChangeType(permissionlevel, typeof(long)));
                    users.Add(share_users);
                }

                if (guestUsers.Count != 0)
                {
                    for (int itemcount = 0; itemcount < guestUsers.Count; itemcount++)
                    {
                        share_users = new ShareUsers();
                        share_users.UserId = 0;
                        share_users.EmailAddress = guestUsers[itemcount];
                        share_users.PermissionLevel = Convert.ToInt64(Convert.ChangeType(permissionlevel, typeof(long)));
                        users.Add(share_users);
                    }
                }

                FileShare fs = new FileShare();
                fs.FileId = Convert.ToInt64(Convert.ChangeType(fileid, typeof(long)));
                fs.FolderId = Convert.ToInt64(Convert.ChangeType(foldetId, typeof(long)));
                fs.FileTypeId = Convert.ToInt32(Convert.ChangeType(FileTypeId, typeof(int)));
                fs.FileUrl = "";
                fs.SourcefileId = DocFileID;
                fs.ShareUsers = users;

                var sharemanag = fileManager.Share(request, fs);
                if (sharemanag.Status == ResponseStatus.Failure)
                    return ActionResponse<ExpandoObject>.CreateErrorResponse("417", sharemanag.Errors);

                var resultshare = sharemanag.Result;

                List<string> emails = new List<string>();
                if (resultshare.ShareUsers != null)
                {
                    foreach (var item in resultshare.ShareUsers)
                    {
                        if (!String.IsNullOrEmpty(item.EmailAddress))
                        {
                            emails.Add(item.EmailAddress);
                        }
                    }
                    var mail = fileManager.SendMail(request, emails, resultshare.SourceFileId, resultshare.FolderId);

                }

                return ActionResponse<ExpandoObject>.CreateSuccessResponse("Success");

            }
        }

        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps => new List<Unibase.Platform.Keys.UniqueKey>() { Actions.CreateFolder };
    }
}

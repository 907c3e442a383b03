/*
 * Turns submitted share fields into a share record and hands it to the file manager. Execute reads
 * the file, folder, permission, file type and user list from the form object and splits the user
 * list into numeric user ids and guest emails. When the file id matches a document file, it swaps
 * in that document file's id. It then builds one ShareUsers entry per recipient, calls Share, and
 * mails the email addresses returned in the share result. The work runs inside a transaction begun
 * on the request, and a failed share returns an error response with code "417".
 */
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
            // The select request below reuses this transaction, so the document file lookup runs
            // alongside the share. The using block disposes it on both the error return and the
            // success return.
            using (request.BeginTransaction())
            {
                SelectRequest s = new SelectRequest(request.Transaction);
                s.Identity = request.Identity;

                List<ShareUsers> users = new List<ShareUsers>();
                ShareUsers share_users;

                IDictionary<string, object> action_props = obj;
                List<string> guestUsers = new List<string>();

                var fileManager = DependencyConfig.Resolve<IFileManager>();
                var platformFileManager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();

                // Each of these keys must be present in the form object, or the dictionary indexer
                // throws before any sharing happens.
                var fileid = action_props["share_fileid"].ToString();

                var folderId = action_props["folderid"].ToString();

                var permissionlevel = action_props["permissionlevel"].ToString();

                var FileTypeId = action_props["filetypeid"].ToString();

                var userIds = action_props["userids"].ToString();

                var userItems = System.Text.Json.JsonSerializer.Deserialize<List<object>>(userIds);
                List<long> userList = new List<long>();
                foreach (var inputItem in userItems)
                {
                    string entry = inputItem.ToString();
                    if (entry.Contains("@"))
                    {
                        guestUsers.Add(entry);
                        continue;
                    }
                    userList.Add(Convert.ToInt64(entry));
                }

                long DocFileID = 0;
                // A file id of 0 skips the lookup and leaves SourcefileId at 0. For example, file
                // id 55 with a found document file whose DocumentFileId is 900 gives FileId 900
                // and SourcefileId 55.
                if (Convert.ToInt64(fileid) != 0)
                {
                    dynamic documentFile = platformFileManager.GetDocumentFileBySourceFileId(s, Convert.ToInt64(fileid)).Result;
                    if (documentFile != null)
                    {
                        DocFileID = Convert.ToInt64(fileid);
                        fileid = documentFile.DocumentFileId.ToString();

                    }
                }


                // With no numeric users, a single entry with UserId 0 and no email is added
                // instead. ShareUsers is therefore never empty, and a guest-only share holds this
                // entry followed by the guest entries.
                if (userList.Count != 0)
                {
                    for (int itemcount = 0; itemcount < userList.Count; itemcount++)
                    {
                        share_users = new ShareUsers();
                        share_users.UserId = userList[itemcount];
                        share_users.EmailAddress = "";
                        share_users.PermissionLevel = Convert.ToInt64(permissionlevel);
                        users.Add(share_users);
                    }
                }
                else
                {
                    share_users = new ShareUsers();
                    share_users.UserId = 0;
                    share_users.EmailAddress = "";
                    share_users.PermissionLevel = Convert.ToInt64(permissionlevel);
                    users.Add(share_users);
                }

                // Guest entries carry the email with UserId 0, and every entry gets the same
                // permission level.
                if (guestUsers.Count != 0)
                {
                    for (int itemcount = 0; itemcount < guestUsers.Count; itemcount++)
                    {
                        share_users = new ShareUsers();
                        share_users.UserId = 0;
                        share_users.EmailAddress = guestUsers[itemcount];
                        share_users.PermissionLevel = Convert.ToInt64(permissionlevel);
                        users.Add(share_users);
                    }
                }

                FileShare fs = new FileShare();
                fs.FileId = Convert.ToInt64(fileid);
                fs.FolderId = Convert.ToInt64(folderId);
                fs.FileTypeId = Convert.ToInt32(FileTypeId);
                fs.FileUrl = "";
                fs.SourcefileId = DocFileID;
                fs.ShareUsers = users;

                var shareResponse = fileManager.Share(request, fs);
                if (shareResponse.Status == ResponseStatus.Failure)
                    return ActionResponse<ExpandoObject>.CreateErrorResponse("417", shareResponse.Errors);

                var resultshare = shareResponse.Result;

                List<string> emails = new List<string>();
                // Emails come from the ShareUsers the manager returns, not from the input list,
                // and entries with an empty email are skipped. SendMail still runs with an empty
                // list whenever ShareUsers is non-null.
                if (resultshare.ShareUsers != null)
                {
                    foreach (var item in resultshare.ShareUsers)
                    {
                        if (!String.IsNullOrEmpty(item.EmailAddress))
                        {
                            emails.Add(item.EmailAddress);
                        }
                    }
                    fileManager.SendMail(request, emails, resultshare.SourceFileId, resultshare.FolderId);

                }

                return ActionResponse<ExpandoObject>.CreateSuccessResponse("Success");

            }
        }

        /// <summary>
        /// Returns a new list holding only the CreateFolder key on each access.
        /// </summary>
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps => new List<Unibase.Platform.Keys.UniqueKey>() { Actions.CreateFolder };
    }
}

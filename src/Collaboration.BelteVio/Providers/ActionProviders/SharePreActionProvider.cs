/*
 * Checks the users a file is being shared with and, for each one already on that file's share,
 * queues an update of their permission level instead of letting a duplicate row be added. The
 * form's values arrive in an ExpandoObject; the file id, permission and a '|'-separated user id
 * list are read from it. Lookups and saves all run through one transaction opened on the request.
 * Queued updates are saved after the loop, and the object returned on success is either empty or
 * the incoming form object.
 */
using System;

using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Files.Infos;
using Unibase.Platform.Data.Upgrade;
using Unibase.Platform.Forms.Providers;

using Collaboration.BelteVio.Managers;
using Collaboration.BelteVio.Providers.ActionProviders;
using Collaboration.BelteVio.Resources;

using Unibase.Dependency;
using System.Collections.Generic;
using Collaboration.BelteVio.Files.Infos;
using Collaboration.BelteVio.Files.Requests;
using Unibase.Platform.Forms.Requests;
using System.Dynamic;
using Unibase.Platform.Keys;

namespace Collaboration.BelteVio.Providers.ActionProviders
{
    public class SharePreActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass => typeof(SharePreActionProvider).FullName;

        public string FormActionName => "Share";

        public string Description => "Action Provider to restrict duplicate  data in to Share and Share users table";

        public UniqueKey UniqueId => Resources.Actions.SharePre;

        public int ActionType => 1;

        /// <summary>
        /// Returns the incoming object only when some listed user has no share row yet; if every
        /// user already exists, the success response carries an empty object.
        /// </summary>
        ActionResponse<ExpandoObject> IFormActionProvider.Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            using (request.BeginTransaction())
            {
                // Reads use the request's transaction, so lookups see the same transactional state
                // as the saves below.
                SelectRequest srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                List<Files.Requests.ShareUsers> shareUsers = new List<Files.Requests.ShareUsers>();
                ExpandoObject result = new ExpandoObject();

                // Missing keys throw KeyNotFoundException from the dictionary indexer, and a null
                // value throws on ToString.
                IDictionary<string, dynamic> props = obj;

                IFileManager fileManager = DependencyConfig.Resolve<IFileManager>();

                var FileId = props["share_fileid"].ToString();
                var FolderId = props["folderid"].ToString();
                var permission = props["permission"].ToString();
                var filetypeId = props["filetypeid"].ToString();

                // For example, "5|0|7" yields three entries; "0" is skipped and 5 and 7 are looked
                // up.
                var userids = props["userids"].ToString().Split('|');

                foreach (var userid in userids)

                {
                    // Conversion runs before the "0" test, so an empty or non-numeric entry throws
                    // a FormatException even though it would never be used.
                    long UserId = Convert.ToInt64(userid);
                    if (userid != "0")
                    {
                        if (Convert.ToInt64(FileId) != 0)
                        {
                            // Result blocks until the lookup task finishes; a file with no share
                            // row skips every user.
                            var fileShare = fileManager.GetSharebyFileId(srequest, Convert.ToInt64(FileId)).Result;

                            if (fileShare != null)
                            {
                                var existingUser = fileManager.GetShareUser(srequest, fileShare.ShareId, UserId);

                                if (existingUser.Result != null)
                                {

                                    // Only the id and new permission are set, so the save targets
                                    // the existing row rather than creating one.
                                    Files.Requests.ShareUsers shareUser = new Files.Requests.ShareUsers();
                                    shareUser.ShareUserId = existingUser.Result.ShareUserId;
                                    shareUser.PermissionLevel = Convert.ToInt64(permission);
                                    shareUsers.Add(shareUser);


                                }

                                else

                                {
                                    result = obj;


                                }
                            }
                        }
                    }
                }

                // Saves run in list order; the first failure returns a "417" error with that
                // response's errors, and later entries are not saved.
                foreach (Files.Requests.ShareUsers shareUser in shareUsers)
                {
                    ActionResponse<Files.Infos.ShareUsers> resp = fileManager.SaveShareUsers(request, shareUser);
                    if (resp.Status == ResponseStatus.Failure)
                        return ActionResponse<ExpandoObject>.CreateErrorResponse("417", resp.Errors);
                }

                return ActionResponse<ExpandoObject>.CreateSuccessResponse("Success", result);
            }
        }
        /// <summary>
        /// Ties this provider to the single CreateFolder action key.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.CreateFolder };
    }
}

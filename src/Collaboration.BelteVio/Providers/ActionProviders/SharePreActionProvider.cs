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

        ActionResponse<ExpandoObject> IFormActionProvider.Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            using (request.BeginTransaction())
            {
                SelectRequest s = new SelectRequest(request.Transaction) { Identity = request.Identity };
                List<Files.Requests.ShareUsers> u = new List<Files.Requests.ShareUsers>();
                Files.Requests.ShareUsers x = new Files.Requests.ShareUsers();
                ExpandoObject exo = new ExpandoObject();


                var expoProps = new Dictionary<string, dynamic>();
                IDictionary<string, dynamic> p = obj;

                List<string> Expando = new List<string>();

                IFileManager fmanager = DependencyConfig.Resolve<IFileManager>();

                Unibase.Platform.Files.Managers.IFileManager fileManager = DependencyConfig.Resolve<Unibase.Platform.Files.Managers.IFileManager>();

                var FileId = Convert.ChangeType(p["share_fileid"].ToString(), typeof(object)).ToString();
                var FolderId = Convert.ChangeType(p["folderid"].ToString(), typeof(object)).ToString();
                var perm = Convert.ChangeType(p["permission"].ToString(), typeof(object)).ToString();
                var filetypeId = Convert.ChangeType(p["filetypeid"].ToString(), typeof(object)).ToString();

                var userids = Convert.ChangeType(p["userids"].ToString(), typeof(object)).ToString().Split('|');

                foreach (var userid in userids)

                {
                    long UserId = Convert.ToInt64(userid);
                    if (userid != "0")
                    {
                        if (Convert.ToInt64(FileId) != 0)
                        {
                            var d = fmanager.GetSharebyFileId(s, Convert.ToInt64(FileId)).Result;

                            if (d != null)
                            {
                                var e = fmanager.GetShareUser(s, d.ShareId, UserId);

                                if (e.Result != null)
                                {

                                    Files.Requests.ShareUsers w = new Files.Requests.ShareUsers();
                                    w.ShareUserId = e.Result.ShareUserId;
                                    w.PermissionLevel = Convert.ToInt64(perm);
                                    x = w;
                                    u.Add(x);


                                }

                                else

                                {
                                    exo = obj;


                                }
                            }
                        }
                    }
                }

                foreach (Files.Requests.ShareUsers i in u)
                {
                    ActionResponse<Files.Infos.ShareUsers> resp = fmanager.SaveShareUsers(request, i);
                    if (resp.Status == ResponseStatus.Failure)
                        return ActionResponse<ExpandoObject>.CreateErrorResponse("417", resp.Errors);
                }

                return ActionResponse<ExpandoObject>.CreateSuccessResponse("Success", exo);
            }
        }
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.CreateFolder };
    }
}

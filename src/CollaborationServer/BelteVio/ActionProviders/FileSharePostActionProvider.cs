/*
 * Adds users to a share. It takes the share id and permission from the collaborationcloud_share
 * doc parameter and splits RequestObj's pipe-separated userids into one ShareUsers record per
 * user. Each record is saved through IFileManager inside a transaction begun from the request. An
 * empty userids string saves nothing and still reports success, and the first failed save ends the
 * action with a 417 error.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

using Collaboration.BelteVio.Managers;
using Collaboration.BelteVio.Files.Requests;

using Newtonsoft.Json;

using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Membership.Managers;

namespace Collaboration.BelteVio.Providers.ActionProviders
{
    public class FileSharePostActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "FileSharePostActionProvider";
            }
        }
        public string FormActionName
        {
            get
            {
                return "FileSharePost";
            }
        }

        public string Description
        {
            get
            {
                return "Action Provider to send mail and notification to selected users";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Resources.Actions.FileSharePost;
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
        /// RequestObj must hold share_fileid and userids, and docParametersList must contain an
        /// entry whose DocType is "collaborationcloud_share" with shareid and permission in its
        /// Parameters; otherwise Find yields null and reading its Parameters throws.
        /// </summary>
        ActionResponse<ExpandoObject> IFormActionProvider.Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            using (var uow = request.BeginTransaction())
            {
                var selectrequest = new SelectRequest(request.Transaction);
                selectrequest.Identity = request.Identity;

                IDictionary<string, dynamic> objDict = obj;
                List<Files.Requests.ShareUsers> l_shareUsers = new List<Files.Requests.ShareUsers>();
                Files.Requests.ShareUsers shareUsers;
                var docParameters = objDict["DocParameters"];
                List<DocParameter> requestParameters = docParameters;
                var RequestObj = objDict["RequestObj"] as IDictionary<string, dynamic>;

                IFileManager manager = DependencyConfig.Resolve<IFileManager>();

                var share_fileid = Convert.ToInt64(RequestObj["share_fileid"].ToString());


                var shareParameters = docParametersList.Find(x => x.DocType == "collaborationcloud_share");

                // Both values go through Convert.ToInt64, so they must be numeric or numeric
                // strings.
                var shareId = Convert.ToInt64(((IDictionary<string, object>)shareParameters.Parameters)["shareid"]);

                var permissionId = Convert.ToInt64(((IDictionary<string, object>)shareParameters.Parameters)["permission"]);

                // Splitting up front turns, for example, "12|34|7" into ["12","34","7"]; every
                // segment must parse as a long, so an empty segment, as in "12|", makes
                // Convert.ToInt64 throw FormatException.
                string[] UserIds = RequestObj["userids"].ToString().Split('|');


                if (!string.IsNullOrEmpty(RequestObj["userids"].ToString()))
                {
                    // Without a '|' the whole string is treated as one id, so "12" yields a single
                    // ShareUsers record with UserId 12.
                    if (RequestObj["userids"].ToString().Contains('|'))
                    {
                        foreach (var userId in UserIds)
                        {
                            // Every user receives the same share id and permission level, and
                            // EmailAddress is set to an empty string.
                            shareUsers = new Files.Requests.ShareUsers
                            {
                                ShareId = shareId,
                                UserId = Convert.ToInt64(userId),
                                EmailAddress = "",
                                PermissionLevel = permissionId
                            };

                            l_shareUsers.Add(shareUsers);
                        }
                    }
                    else
                    {
                        shareUsers = new Files.Requests.ShareUsers
                        {
                            ShareId = shareId,
                            UserId = Convert.ToInt64(RequestObj["userids"].ToString()),
                            EmailAddress = "",
                            PermissionLevel = permissionId
                        };

                        l_shareUsers.Add(shareUsers);
                    }
                }

                // Records are saved in list order, and on the first failure the loop returns at
                // once, so users after it are not saved.
                if (l_shareUsers.Count != 0)
                {
                    foreach (var x in l_shareUsers)
                    {
                        var saveShareusers = manager.SaveShareUsers(request, x);
                        if (saveShareusers.Status == ResponseStatus.Failure)
                            return ActionResponse<ExpandoObject>.CreateErrorResponse("417", saveShareusers.Errors);
                    }
                }

                // The success response carries no data object, unlike CreateFolder, which returns
                // obj.
                return ActionResponse<ExpandoObject>.CreateSuccessResponse("Success", null);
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

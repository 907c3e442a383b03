using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Collaboration.BelteVio.Managers;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Hosting;
using Xunit;

namespace BelteVio.Tests
{
    public class HostTests
    {
        /// <summary>
        /// Runs the named action from the assembly that holds FileManager, as the given user and
        /// with no id value. RunFormAction turns the body into an ExpandoObject and lifts out its
        /// DocParameters.
        /// </summary>
        private static ActionResponse<System.Dynamic.ExpandoObject> FormAction(string name, object body, long user = 1)
            => ModuleLoader.RunFormAction(typeof(FileManager).Assembly, name, Module.Identity(user), null, JsonConvert.SerializeObject(body));

        /// <summary>
        /// Builds one DocParameter for the folders table, carrying the saved row's values, plus the
        /// parent id under RequestObj.
        /// </summary>
        private static object CreateFolderBody(long folderId, string name, long parentId) => new
        {
            DocParameters = new[] { new { DocType = "collaborationcloud_folders", Parameters = new { folderid = folderId, foldername = name, installedappid = 1 } } },
            RequestObj = new { parentid = parentId }
        };

        /// <summary>Saves the folder's row as the platform's form does before it runs the post action.</summary>
        private static long SavedFolder(string name, long parentId)
            => Module.Files.SaveFolder(Module.Action(), new Collaboration.BelteVio.Files.Requests.Folder { FolderName = name, ParentId = parentId }).Result.FolderId;

        /// <summary>
        /// Empty until the first mail creates outbox/; each entry is the whole text of one mail
        /// file.
        /// </summary>
        private static string[] Mails() => Directory.Exists("outbox") ? Directory.GetFiles("outbox").Select(File.ReadAllText).ToArray() : new string[0];

        /// <summary>
        /// Single throws unless the file has exactly one share row.
        /// </summary>
        private static long ShareOf(long fileId) => (long)DataStore.Rows("collaborationcloud_share", Exp.Eq("FileId", fileId)).Single()["ShareId"];

        private static System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> ShareUsers(long shareId)
            => DataStore.Rows("collaborationcloud_shareusers", Exp.Eq("ShareId", shareId));

        [Fact]
        public void CreateFolderMakesRootAndChildDirectories()
        {
            string root = Module.Unique("Projects"), child = Module.Unique("Alpha");
            long rootId = SavedFolder(root, 0);
            // Only the result of the root's action is checked; the child is then created inside
            // the root.
            Assert.Equal(ResponseStatus.Success, FormAction("CreateFolder", CreateFolderBody(rootId, root, 0)).Status);
            FormAction("CreateFolder", CreateFolderBody(SavedFolder(child, rootId), child, rootId));

            // Folders are expected under this relative path, and the root's stored FolderPath must
            // equal it.
            string rootPath = "tenants/tenants_1/BelteVio/1/" + root;
            Assert.True(Directory.Exists(rootPath));
            Assert.True(Directory.Exists(Path.Combine(rootPath, child)));
            var saved = Module.Files.GetFolder(Module.Select(), rootId).Result;
            Assert.Equal(root, saved.FolderName);
            Assert.Equal(rootPath, saved.FolderPath);
        }

        [Fact]
        public void CreateFolderFailsForAFolderItCannotKeep()
        {
            string loose = Module.Unique("Loose");
            // Folder id 0 has no saved row behind it, so the action answers Failure, and the
            // rollback leaves no folder row with that name.
            Assert.Equal(ResponseStatus.Failure, FormAction("CreateFolder", CreateFolderBody(0, loose, 0)).Status);
            Assert.Empty(DataStore.Rows("collaborationcloud_folders", Exp.Eq("FolderName", loose)));

            // A name that climbs two levels with ../ must also answer Failure and create no
            // directory at the path it names.
            string outside = "../../" + Module.Unique("outside");
            Assert.Equal(ResponseStatus.Failure, FormAction("CreateFolder", CreateFolderBody(SavedFolder(outside, 0), outside, 0)).Status);
            Assert.False(Directory.Exists("tenants/tenants_1/BelteVio/1/" + outside));
        }

        [Fact]
        public void FileShareSharesWithUsersAndMailsTheGuest()
        {
            string name = Module.Unique("agenda");
            long fileId = Module.Upload(name, "docx", Module.Docx("Agenda")).SourceFileId;
            int mails = Mails().Length;
            // userids is a JSON array held in a string, mixing user ids with a mail address.
            FormAction("FileShare", new { share_fileid = fileId, folderid = 0, permissionlevel = 2, filetypeid = 2, userids = "[5,6,\"guest@example.com\"]" });

            var users = ShareUsers(ShareOf(fileId));
            // Users keep the order of the list. The address becomes user id 0 with the address
            // stored beside it, and every user takes the request's permission level 2.
            Assert.Equal(new object[] { 5L, 6L, 0L }, users.Select(u => u["UserId"]));
            Assert.Equal("guest@example.com", users[2]["EmailAddress"]);
            Assert.All(users, u => Assert.Equal(2L, u["PermissionLevel"]));
            // The attachment line carries the shared file's name with a .Docx extension.
            string mail = Mails().Single(m => m.Contains("Attachment: " + name + ".Docx"));
            Assert.Contains("To: guest@example.com", mail);
            Assert.Contains("shared by Ann", mail);
            // Exactly one new mail is expected, so only the guest named by address is mailed, not
            // users 5 and 6.
            Assert.Equal(mails + 1, Mails().Length);
        }

        [Fact]
        public void FolderSharedWithAGuestIsMailedAsAZip()
        {
            string folder = Module.Unique("Minutes");
            // Uploads as user 2 into a folder named by the test, then reads the file back as user
            // 2 to learn the folder's id.
            var document = Module.Upload("minutes", "docx", Module.Docx("Minutes"), folder, user: 2);
            long folderId = Module.Files.GetFile(Module.Select(2), document.SourceFileId).Result.FolderId;
            // Shares the whole folder: share_fileid is 0 and folderid names the folder.
            FormAction("FileShare", new { share_fileid = 0, folderid = folderId, permissionlevel = 1, filetypeid = 0, userids = "[\"auditor@example.com\"]" }, user: 2);
            Assert.Contains(Mails(), m => m.Contains("To: auditor@example.com") && m.Contains("Attachment: " + folder));
        }

        [Fact]
        public void ShareChangesThePermissionOfAUserAlreadySharedWith()
        {
            long fileId = Module.Upload(Module.Unique("budget"), "xlsx", Module.Xlsx(new[] { new[] { "1" } })).SourceFileId;
            FormAction("FileShare", new { share_fileid = fileId, folderid = 0, permissionlevel = 1, filetypeid = 5, userids = "[9]" });
            // The Share action names its fields differently: permission instead of
            // permissionlevel, and userids as a bare id instead of a JSON array.
            FormAction("Share", new { share_fileid = fileId, folderid = 0, permission = 3, filetypeid = 5, userids = "9" });

            // Single shows that the second action updated user 9 instead of adding that user a
            // second time.
            var user = ShareUsers(ShareOf(fileId)).Single();
            Assert.Equal(9L, user["UserId"]);
            Assert.Equal(3L, user["PermissionLevel"]);
        }

        [Fact]
        public void FileSharePostAddsEachUser()
        {
            // Gives a share id between 7000 and 7999 that changes with the clock; ticks ending in
            // 437, for example, give 7437.
            long shareId = 7000 + DateTime.UtcNow.Ticks % 1000;
            FormAction("FileSharePost", new
            {
                RequestObj = new { share_fileid = 1, userids = "11|12" },
                DocParameters = new[] { new { DocType = "collaborationcloud_share", Parameters = new { shareid = shareId, permission = 2 } } }
            });
            Assert.Equal(new object[] { 11L, 12L }, ShareUsers(shareId).Select(u => u["UserId"]));
        }

        [Fact]
        public async Task HubTellsTheUsersOfAFile()
        {
            // Binding port 0 lets the system pick a free port, which is read and then released for
            // the host to use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string url = "http://127.0.0.1:" + port;
            // The module's hub providers map the hub that the clients reach at /unidochub.
            var app = UnibaseHost.Build(new[] { "--urls", url, "--currenturl", "http://127.0.0.1/" }, typeof(FileManager).Assembly);
            await app.StartAsync();
            try
            {
                // Ticks give a file id that changes between runs; cy later joins fileId + 1, which
                // is a different file.
                long fileId = DateTime.UtcNow.Ticks;
                var seen = new BlockingCollection<string>();
                HubConnection Client(string name)
                {
                    var connection = new HubConnectionBuilder().WithUrl(url + "/unidochub").Build();
                    connection.On<JsonElement, string>("connectedUsers", (users, group) => seen.Add($"{name} connected {users.GetArrayLength()} {group}"));
                    connection.On<string>("changedocument", data => seen.Add($"{name} change {data}"));
                    connection.On<JsonElement, string>("filedisconnect", (users, group) => seen.Add($"{name} disconnect {users.GetArrayLength()} {group}"));
                    return connection;
                }
                // Takes the next event in arrival order, or "nothing" after ten seconds, so a
                // missing event fails an assertion instead of blocking.
                string Next() => seen.TryTake(out string item, TimeSpan.FromSeconds(10)) ? item : "nothing";

                var ann = Client("ann");
                var bob = Client("bob");
                var cy = Client("cy");
                await ann.StartAsync();
                await bob.StartAsync();
                await cy.StartAsync();
                await ann.InvokeAsync("Connect", fileId, "u-ann", "Ann", "Excel");
                Assert.Equal("ann connected 1 Excel", Next());
                await bob.InvokeAsync("Connect", fileId, "u-bob", "Bob", "Excel");
                // Both members hear the new count of 2; the order between them is not fixed, so
                // the pair is sorted before comparing.
                Assert.Equal(new[] { "ann connected 2 Excel", "bob connected 2 Excel" }, new[] { Next(), Next() }.OrderBy(s => s));
                await cy.InvokeAsync("Connect", fileId + 1, "u-cy", "Cy", "Word");
                // cy joins another file under the Word type and hears only about itself.
                Assert.Equal("cy connected 1 Word", Next());

                // cy has not joined fileId, so its change reaches no one. ann's change reaches bob
                // but not ann, which makes bob's the next event.
                await cy.InvokeAsync("ChangeDoc", fileId, "C3=9");
                await ann.InvokeAsync("ChangeDoc", fileId, "B2=7");
                Assert.Equal("bob change B2=7", Next());
                // Online status is looked up by the user id given at Connect, and it answers the
                // display name as firstName.
                var online = await ann.InvokeAsync<JsonElement>("GetUserOnlineStatus", "u-bob");
                Assert.Equal("Bob", online[0].GetProperty("firstName").GetString());

                await bob.StopAsync();
                // Leaving sends the remaining member the new count under the file's type.
                Assert.Equal("ann disconnect 1 Excel", Next());
                // No one else, cy included, hears of bob leaving.
                Assert.False(seen.TryTake(out _, TimeSpan.FromMilliseconds(300)));
                await ann.StopAsync();
                await cy.StopAsync();
            }
            finally
            {
                await app.StopAsync();
            }
        }
    }
}

/*
 * Tracks which SignalR connections have which file open and relays presence and edits between
 * them. A static list, shared by every hub instance, holds one entry per connection and is guarded
 * by locking on the list itself. Each method copies the entries it needs inside the lock and sends
 * messages only after releasing it. Connect registers the caller and pushes the file's user list
 * to everyone on that file. Disconnect removes the caller and tells the others, and ChangeDoc
 * forwards document data from a joined connection to the other connections on the same file.
 */
using Collaboration.DocumentManager.Hubs;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Collaboration.DocumentManager.Hubs
{
    public class UniDocUserDetails
    {
        public string ConnectionId { get; set; }
        public long FileId { get; set; }
        public string UnibaseId { get; set; }
        public string VersionGuid { get; set; }
        public long TenantId { get; set; }
        public string FirstName { get; set; }
        public string DocumentGroup { get; set; }
    }
    public class UniDocHub : Hub
    {
        /// <summary>
        /// Static so that it outlives the hub instances, which SignalR creates per call; every read
        /// and write locks on this list.
        /// </summary>
        static List<UniDocUserDetails> ConnectedUsers = new List<UniDocUserDetails>();

        public UniDocHub()
        {
        }

        public void Connect(long FileId, string UnibaseId, string FirstName, string DocumentGroup)
        {

            var id = Context.ConnectionId;
            var hubContext = Unibase.Platform.Communications.Core.HubHelper.Get<UniDocHub>();
            List<UniDocUserDetails> userCollaborators;
            lock (ConnectedUsers)
            {
                // A connection that is already registered keeps its first entry, so calling
                // Connect again with a different FileId leaves it on the original file.
                if (ConnectedUsers.Count(x => x.ConnectionId == id) == 0)
                {
                    ConnectedUsers.Add(new UniDocUserDetails { FileId = FileId, FirstName = FirstName, ConnectionId = id, UnibaseId = UnibaseId, DocumentGroup = DocumentGroup });
                }

                //Send connected Users
                userCollaborators = ConnectedUsers.Where(c => c.FileId == FileId).ToList();
            }
            // The caller is included in this list, so it also receives the user list; each
            // recipient gets the same list along with its own DocumentGroup.
            foreach (var user in userCollaborators)
            {
                hubContext.Clients.Client(user.ConnectionId).SendAsync("connectedUsers", userCollaborators, user.DocumentGroup);
            }
            
        }

        public override Task OnDisconnectedAsync(Exception stopCalled)
        {
            var hubContext = Unibase.Platform.Communications.Core.HubHelper.Get<UniDocHub>();
            List<UniDocUserDetails> userCollaborators;
            lock (ConnectedUsers)
            {
                var item = ConnectedUsers.FirstOrDefault(x => x.ConnectionId == Context.ConnectionId);
                if (item != null)
                {
                    ConnectedUsers.Remove(item);
                }

                //Send connected Users
                userCollaborators = ConnectedUsers.Where(c => item != null && c.FileId == item.FileId).ToList();
            }
            // When the connection was never registered, item is null, the filter above matches
            // nothing and no one is notified.
            IEnumerable<UniDocUserDetails> collaborators = userCollaborators.Where(c => c.ConnectionId != Context.ConnectionId);

            foreach (var user in collaborators)
            {
                hubContext.Clients.Client(user.ConnectionId).SendAsync("filedisconnect", userCollaborators, user.DocumentGroup);
            }

            return base.OnDisconnectedAsync(stopCalled);
        }

        /// <summary>
        /// Returns one entry for each open connection registered under the given UnibaseId; an
        /// empty list means that id has no connections.
        /// </summary>
        public List<UniDocUserDetails> GetUserOnlineStatus(string UnibaseId)
        {
            List<UniDocUserDetails> list;
            lock (ConnectedUsers)
                list = ConnectedUsers.Where(item => item.UnibaseId == UnibaseId).ToList();

            return list;
        }


        public void ChangeDoc(long fileId, string docData)
        {
            var hubContext = Unibase.Platform.Communications.Core.HubHelper.Get<UniDocHub>();
            List<UniDocUserDetails> userCollaborators;
            lock (ConnectedUsers)
            {
                // Edits from a connection that has not joined this file are dropped without a
                // reply.
                if (!ConnectedUsers.Any(c => c.ConnectionId == Context.ConnectionId && c.FileId == fileId))
                    return;
                userCollaborators = ConnectedUsers.Where(c => c.ConnectionId != Context.ConnectionId && c.FileId == fileId).ToList();
            }

            // The sender is excluded, and docData is forwarded unchanged without being stored
            // anywhere by the hub.
            foreach (var user in userCollaborators)
                hubContext.Clients.Client(user.ConnectionId).SendAsync("changedocument", docData);
        }
    }
}

/*
 * One recipient of a share, tying a user ID and email address to a share through ShareId, with a
 * numeric permission level.
 */
namespace Collaboration.BelteVio.Files.Requests
{
    public class ShareUsers
    {
        public long ShareUserId { get; set; }
        public long UserId { get; set; }
        public long ShareId { get; set; } 
        public string EmailAddress { get; set; }
    
        public long PermissionLevel { get; set; }
    }
}

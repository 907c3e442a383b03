/*
 * Request model for one folder, adding to BaseRequest its name, title, path, URL and color
 * strings, its own id, a parent id, an installed app id, a status and a nullable priority flag.
 */
using Unibase.Platform.Data;

namespace Collaboration.BelteVio.Files.Requests
{
    public class Folder : BaseRequest
    {
        public string FolderName { get; set; }
        public string FolderPath { get; set; }
        public long FolderId { get; set; }
        public long ParentId { get; set; }
        public long InstalledAppId { get; set; }   
        public int statusId { get; set; }
        public bool? Priority { get; set; }
        public string FolderUrl { get; set; }
        public string Color { get; set; }
        public string FolderTitle { get; set; }
    }
}

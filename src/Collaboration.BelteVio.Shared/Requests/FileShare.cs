/*
 * Request data for sharing a file: identifiers for the share, file, folder, installed app and file
 * type, the file's URL, and the list of users it is shared with.
 */
using System.Collections.Generic;

namespace Collaboration.BelteVio.Files.Requests
{
    public class FileShare
    {
        public long ShareId { get; set; }
        public long FileId { get; set; }
        public long FolderId { get; set; }
        public long InstalledAppId { get; set; }
        public long FileTypeId { get; set; }
        public string FileUrl { get; set; }  
        public long SourcefileId { get; set; }
        public List<ShareUsers> ShareUsers { get; set; } 
    }
}

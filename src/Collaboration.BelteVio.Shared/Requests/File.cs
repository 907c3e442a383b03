/*
 * Request model for one stored file. On top of BaseRequest it adds a name and a title, the type as
 * text and as a numeric id, and a size whose unit is held in a separate string. It also has path,
 * URL and thumbnail strings, and long ids for its folder, source, installed app and version file.
 */
using Unibase.Platform.Data;

namespace Collaboration.BelteVio.Files.Requests
{
    public class File : BaseRequest
    {
        //Properties for File
        public string FileName { get; set; }
        public string FileType { get; set; }
        public double FileSize { get; set; }
        public string SizeUnit { get; set; }
        public string FilePath { get; set; } 
        public long FolderId { get; set; }
        public long FileId { get; set; }
        public long SourceId { get; set; }
        public long SourceTypeId { get; set; }
        public long SourcePath { get; set; }
        public long InstalledAppId { get; set; }
        public long FileTypeId { get; set; }
        public bool FileExists { get; set; }
        public string FileUrl { get; set; }
        public bool? Priority { get; set; }
        public int statusId { get; set; }
        public string FileTitle { get; set; }
        public long versionfileid { get; set; }
        public string Thumbnail { get; set; }
        public string DocumentGroup { get; set; }
    }
}

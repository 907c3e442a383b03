/*
 * Read model for collaborationcloud_files rows. GetQuery starts a select on that table, and
 * GetDefaultSort orders results by FileName ascending. Besides the stored columns it carries
 * values that FileEntity has no columns for, such as FileData, FolderName, LastUpdateByName,
 * LastUpdateTime, TimePeriod and NewUpload, so they have to be filled by whoever builds the
 * object. FileId takes the place of the entity's __Id, which is stored in the FileId column.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Data.Enums;
using Unibase.Data.Custom;
using Unibase.Data.Sql;
using Unibase.Data.SqlClient;
using Unibase.Data.Sorting;
using Unibase.Helpers.CultureHelper;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Objects;
namespace Collaboration.BelteVio.Files.Infos
{
    [System.Serializable]
    public class File : BaseInfo, IInfo
    {
        public string  FileName { get; set; }
        public string  FileType { get; set; }
        public double FileSize { get; set; }
        public string SizeUnit { get; set; }
        public string  FilePath { get; set; }
        public long FolderId { get; set; }
        /// <summary>
        /// FileId matches the entity's FileId key column, while SourceId has no column of that name
        /// in FileEntity.
        /// </summary>
        public long FileId { get; set; }
        public long SourceId { get; set; }
        public string FileUrl { get; set; }
        public long FileTypeId { get; set; }
        public bool Priority { get; set; }
        public long versionfileid { get; set; }
        public long InstalledAppId { get; set; }
        public string FileData { get; set; }
        public string DocumentGroup { get; set; }
        public string FileTitle { get; set; }
        /// <summary>
        /// LastUpdateTime is an int and TimePeriod a string; neither is stored by FileEntity.
        /// </summary>
        public int LastUpdateTime { get; set; }
        public string TimePeriod { get; set; }
        public bool NewUpload { get; set; }
        public string Thumbnail { get; set; }
        public string FolderName { get; set; }
        public string LastUpdateByName { get; set; }

        public string __TableName
        {
            get
            {
                return "collaborationcloud_files";
            }
        }

        #region Enums

        /// <summary>
        /// Member names double as column names through ToString, so renaming one changes the column
        /// that a sort built from it refers to.
        /// </summary>
        public enum Property
        {
            FileId,
            FileName,
            FileType,
            FileSize,
            FilePath,
            FolderId,
            SourceId,
            FileUrl,
        }

        #endregion

        #region Sql

        public override Select GetQuery()
        {
            return new Select("collaborationcloud_files");
        }

        #endregion

        #region Sorting

        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // Property.FileName.ToString() yields "FileName", the column the default sort uses.
            list.Add(new Sort(Property.FileName.ToString(), SortOrder.Ascending));
            return list;
        }

        #endregion

        #region "Construct/Destruct"

        public File()
        {

        }

        #endregion
    }
}

/*
 * Maps the collaborationcloud_files table, one row per stored file with its name, type, size and
 * unit, path, URL, folder, app and version links. The key __Id is bound to the FileId column and
 * marked as a database-generated identity. __PkColumn and __TableName repeat the column and table
 * names that the attributes give, and auditing is turned off.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Data.SqlClient;
using Unibase.Platform.Data;
using Unibase.Platform.Objects;

namespace Collaboration.BelteVio.Files.Entities
{
    [Table("collaborationcloud_files")]
    [Audit(false)]
    internal class FileEntity : BaseEntity, IEntity<long>
    {
        #region Properties
        /// <summary>
        /// Column("FileId") and __PkColumn name the same key column, so a rename must change both.
        /// </summary>
        [Column("FileId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }
        
        public string  FileName { get; set; }
        public string  FileType { get; set; }
        /// <summary>
        /// FileSize is a plain number whose unit is stored separately as text in SizeUnit.
        /// </summary>
        public double FileSize { get; set; }
        public string SizeUnit { get; set; }
        public string  FilePath { get; set; }
        public long FolderId { get; set; }
        public long InstalledAppId { get; set; }
        public long FileTypeId { get; set; }
        public string FileUrl { get; set; }
        public bool Priority { get; set; }
        public long versionfileid { get; set; }
        public string Thumbnail { get; set; }
        public string FileTitle { get; set; }
        public string DocumentGroup { get; set; }
        #endregion

        #region IEntity Members
        public string __PkColumn
        {
            get
            {
                return "FileId";
            }
        }

        public string __TableName
        {
            get
            {
                return "collaborationcloud_files";
            }
        }
        #endregion
    }
}

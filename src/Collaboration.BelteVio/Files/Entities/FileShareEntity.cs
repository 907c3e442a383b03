/*
 * Maps the collaborationcloud_share table, one row per share, keyed by ShareId as a
 * database-generated identity. A share points at a file through FileId and also records a folder,
 * app, file type and URL. The users given access are not held here: each one is a separate
 * collaborationcloud_shareusers row that carries this row's ShareId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Data.SqlClient;
using Unibase.Platform.Data;
using Unibase.Platform.Objects;

namespace Collaboration.BelteVio.Files.Entities
{
    [Table("collaborationcloud_share")]
    [Audit(false)]
    internal class FileShareEntity : BaseEntity, IEntity<long>
    {
        #region Properties
        /// <summary>
        /// __PkColumn returns the same "ShareId" name given here, so the two must change together.
        /// </summary>
        [Column("ShareId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }
        
        public long FileId { get; set; }

        public long FolderId { get; set; }
        public long InstalledAppId { get; set; }
        public long FileTypeId { get; set; }
        public string FileUrl { get; set; }
        public long SourceFileId { get; set; }

        #endregion

        #region IEntity Members
        public string __PkColumn
        {
            get
            {
                return "ShareId";
            }
        }

        public string __TableName
        {
            get
            {
                return "collaborationcloud_share";
            }
        }
        #endregion
    }
}

/*
 * Maps the collaborationcloud_folders table, keyed by FolderId as a database-generated identity,
 * with a name, path, URL, title, colour and priority flag per folder. ParentId links a folder to
 * another folder row, which is how folders nest.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Data.SqlClient;
using Unibase.Platform.Data;
using Unibase.Platform.Objects;

namespace Collaboration.BelteVio.Files.Entities
{
    [Table("collaborationcloud_folders")]
    [Audit(false)]
    internal class FolderEntity : BaseEntity, IEntity<long>
    {
        #region Properties
        [Column("FolderId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }
        
        public string FolderName { get; set; }
        /// <summary>
        /// FolderPath and FolderUrl are stored strings, and nothing in this class keeps them in
        /// step with ParentId, so code that moves a folder must update them itself.
        /// </summary>
        public string FolderPath { get; set; }
        public long ParentId { get; set; }
        public long InstalledAppId { get; set; }
        public bool Priority { get; set; }
        public string Color { get; set; }
        public string Title { get; set; }
        public string FolderUrl { get; set; }

        #endregion

        #region IEntity Members
        public string __PkColumn
        {
            get
            {
                return "FolderId";
            }
        }

        public string __TableName
        {
            get
            {
                return "collaborationcloud_folders";
            }
        }
        #endregion
    }
}

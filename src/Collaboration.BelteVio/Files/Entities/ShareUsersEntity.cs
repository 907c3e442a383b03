/*
 * Maps the collaborationcloud_shareusers table, one row per user or email address granted access
 * to a share, keyed by ShareUserId as a database-generated identity.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Data.SqlClient;
using Unibase.Platform.Data;
using Unibase.Platform.Objects;

namespace Collaboration.BelteVio.Files.Entities
{
    [Table("collaborationcloud_shareusers")]
    [Audit(false)]
    internal class ShareUsersEntity : BaseEntity, IEntity<long>
    {
        #region Properties
        [Column("ShareUserId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }
        
        public long UserId { get; set; }
        /// <summary>
        /// ShareId holds the key of a collaborationcloud_share row, so that share must exist before
        /// its users are saved.
        /// </summary>
        public long ShareId { get; set; }

        public string EmailAddress { get; set; }
        /// <summary>
        /// PermissionLevel is a plain long with no enum or range check here.
        /// </summary>
        public long PermissionLevel { get; set; }

        #endregion

        #region IEntity Members
        public string __PkColumn
        {
            get
            {
                return "ShareUserId";
            }
        }

        public string __TableName
        {
            get
            {
                return "collaborationcloud_shareusers";
            }
        }
        #endregion
    }
}

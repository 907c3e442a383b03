/*
 * Maps one row of the collaborationcloud_fileversions table, recording which source file changed,
 * who changed it, when, and the changed cell data; auditing is switched off for it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Data.SqlClient;
using Unibase.Platform.Data;
using Unibase.Platform.Objects;
using System;

namespace Collaboration.BelteVio.Entities
{
    [Table("collaborationcloud_fileversions")]
    [Audit(false)]
    public class DocumentVersions : BaseEntity, IEntity<string>
    {
        #region Properties

        /// <summary>
        /// The key is the string __Id, which __PkColumn also names; it has no DatabaseGenerated
        /// attribute, unlike the long identity keys of the file tables.
        /// </summary>
        public string __Id { get; set; }

        public long FileVersionuniqueid { get; set; }
        
        
        public long SourceFileId { get; set; }
        
        public DateTime LastUpdateDate { get; set; }
        public long LastUpdateBy { get; set; }
        public string LastUpdatedByName { get; set; }
        /// <summary>
        /// ChangedCellData is typed object, so nothing in this class fixes the shape of what it
        /// holds.
        /// </summary>
        public object ChangedCellData { get; set; }
        #endregion

        #region IEntity Members

        public string __PkColumn
        {
            get
            {
                return "__Id";
            }
        }

        public string __TableName
        {
            get
            {
                return "collaborationcloud_fileversions";
            }
        }
        #endregion
    }
}

/*
 * Read model for collaborationcloud_share rows. GetQuery selects from that table, and
 * GetDefaultSort orders by ShareId ascending. It adds a ShareUsers list so that one share can be
 * returned together with the users granted access, which FileShareEntity does not hold.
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
using System.Collections.Generic;

namespace Collaboration.BelteVio.Files.Infos
{
    [System.Serializable]
    public class FileShare : BaseInfo, IInfo
    {
        public long ShareId { get; set; }
        public long FileId { get; set; }
        public long FolderId { get; set; }
        public long InstalledAppId { get; set; }
        public long FileTypeId { get; set; }
        public string FileUrl { get; set; }
        public long SourceFileId { get; set; }

        /// <summary>
        /// The constructor leaves ShareUsers null, so code that reads it must handle null until the
        /// list is filled.
        /// </summary>
        public List<ShareUsers> ShareUsers {get;set;}

        public string __TableName
        {
            get
            {
                return "collaborationcloud_share";
            }
        }

        #region Enums

        /// <summary>
        /// Names become column names through ToString; in this class only ShareId is used, by
        /// GetDefaultSort.
        /// </summary>
        public enum Property
        {
            FileId,
            FileName,
            FileType,
            FileUrl,
            FolderId,
            ShareId
        }

        #endregion

        #region Sql

        public override Select GetQuery()
        {
            return new Select("collaborationcloud_share");
        }

        #endregion

        #region Sorting

        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // Sorting on the identity key returns shares in the order of their ShareId values.
            list.Add(new Sort(Property.ShareId.ToString(), SortOrder.Ascending));
            return list;
        }

        #endregion

        #region "Construct/Destruct"

        public FileShare()
        {

        }

        #endregion
    }
}

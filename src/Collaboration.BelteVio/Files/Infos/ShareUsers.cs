/*
 * Read model for collaborationcloud_shareusers rows, sorted by ShareUserId ascending by default.
 * ShareId ties each row to a FileShare, and these objects fill that class's ShareUsers list. It
 * adds UserName, which ShareUsersEntity does not store.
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
    public class ShareUsers:BaseInfo, IInfo
    {
        public long ShareUserId { get; set; }
        public long UserId { get; set; }
        public long ShareId { get; set; }
        public string EmailAddress { get; set; }
        public string UserName { get; set; }

        /// <summary>
        /// PermissionLevel keeps the entity's long type, and no range is checked here.
        /// </summary>
        public long PermissionLevel { get; set; }

        public string __TableName
        {
            get
            {
                return "collaborationcloud_shareusers";
            }
        }
        #region Enums

        /// <summary>
        /// Names become column names through ToString; in this class only ShareUserId is used, by
        /// GetDefaultSort.
        /// </summary>
        public enum Property
        {
            ShareUserId,
            ShareId,
            UserId,
            UserName,
            FileId,
            EmailAddress
        }

        #endregion

        #region Sql

        public override Select GetQuery()
        {
            return new Select("collaborationcloud_shareusers");
        }

        #endregion

        #region Sorting

        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            list.Add(new Sort(Property.ShareUserId.ToString(), SortOrder.Ascending));
            return list;
        }

        #endregion

        #region "Construct/Destruct"

        public ShareUsers()
        {

        }

        #endregion
    }
}

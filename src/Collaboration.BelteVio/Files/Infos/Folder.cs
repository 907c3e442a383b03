/*
 * Read model for collaborationcloud_folders rows. GetQuery selects from that table, and
 * GetDefaultSort orders folders by FolderName ascending. It exposes FolderId where FolderEntity
 * uses __Id, and it does not carry the entity's InstalledAppId or Color.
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
    public class Folder : BaseInfo, IInfo
    {
        public string FolderName { get; set; }
        /// <summary>
        /// ParentId holds another folder's FolderId, linking this folder to the folder above it.
        /// </summary>
        public long ParentId { get; set; }
        public string FolderPath { get; set; }
        public long FolderId { get; set; }
        public bool Priority { get; set; }
        public string FolderUrl { get; set; }
        public string Title { get; set; }

        public string __TableName
        {
            get
            {
                return "collaborationcloud_folders";
            }
        }

        #region Enums

        public enum Property
        {
            FolderId,
            FolderName,
            ParentId,
            FolderPath
        }

        #endregion

        #region Sql

        public override Select GetQuery()
        {
            return new Select("collaborationcloud_folders");
        }

        #endregion

        #region Sorting

        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // Property.FolderName.ToString() gives "FolderName", the column sorted on.
            list.Add(new Sort(Property.FolderName.ToString(), SortOrder.Ascending));
            return list;
        }

        #endregion

        #region "Construct/Destruct"

        public Folder()
        {

        }

        #endregion
    }
}

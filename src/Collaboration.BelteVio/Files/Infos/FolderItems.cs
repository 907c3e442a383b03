/*
 * Groups what sits under one folder, its child Folders and Files, under the Parentid they share.
 * __TableName names the folders table, but this class defines no GetQuery of its own.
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
    public class FolderItems : BaseInfo, IInfo
    {
        /// <summary>
        /// Folders and Files are not created by the constructor and stay null until assigned.
        /// </summary>
        public long Parentid { get; set; }
        public List<Folder> Folders { get; set; }
        public List< File > Files { get; set; }

        public string __TableName
        {
            get
            {
                return "collaborationcloud_folders";
            }
        }

        #region Sorting

        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // The sort names "Parentid" as a literal string, so it must keep matching this
            // property's spelling with a lowercase "id".
            list.Add(new Sort("Parentid", SortOrder.Ascending));
            return list;
        }

        #endregion

        #region "Construct/Destruct"

        public FolderItems()
        {

        }

        #endregion
    }
}

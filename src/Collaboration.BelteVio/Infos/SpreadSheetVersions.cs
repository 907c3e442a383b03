/*
 * Holds one saved version of a spreadsheet file, mapped to the collaborationcloud_fileversions
 * table: the source file, who last changed it and when, and the changed cell data. GetQuery
 * selects from that table with no filter, and GetDefaultSort orders rows by the editor's name.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;


namespace Collaboration.BelteVio.Infos
{
    public class SpreadSheetVersions : NBaseInfo, IInfo
    {
        public string __Id { get; set; }
        /// <summary>
        /// Only six properties have a matching name here; Lastedittime, TimePeriod and NewUpload do
        /// not.
        /// </summary>
        public enum Property
        {
            FileVersionuniqueid,
            SourceFileId,
            LastUpdateDate,
            LastUpdateBy,
            LastUpdatedByName,
            ChangedCellData
        }

        public long FileVersionuniqueid { get; set; }
        public long SourceFileId { get; set; }
       
        public DateTime LastUpdateDate { get; set; }
        public long LastUpdateBy { get; set; }
        public string LastUpdatedByName { get; set; }
        public string ChangedCellData { get; set; }
        public int Lastedittime { get; set; }
        public string TimePeriod { get; set; }
        public bool NewUpload { get; set; }

        public override string __TableName { get; } = "collaborationcloud_fileversions";

        public override Select GetQuery()
        {
            // The table name is repeated as a literal, so a change to __TableName must be made
            // here too.
            var query = new Select("collaborationcloud_fileversions");

            return query;
        }

        public SortList GetDefaultSort()
        {
            SortList sortOrder = new SortList();
            sortOrder.Add(new Sort("LastUpdatedByName", Unibase.Data.Enums.SortOrder.Asc));
            return sortOrder;
        }
    }
}

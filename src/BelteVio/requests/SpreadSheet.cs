/*
 * Defines the spreadsheet request models, all derived from BaseRequest. SpreadSheet describes a
 * whole file for save or load. SpreadSheetAutoSave describes a single edit made during auto-save.
 * SpreadSheetChangedValue holds one changed cell, and SpreadSheetWorkBook wraps a complete
 * Syncfusion Spreadsheet model. The object-typed members carry payloads whose shape is not fixed
 * here.
 */
using Newtonsoft.Json;
using Syncfusion.EJ2.Spreadsheet;
using System.Collections.Generic;
using Unibase.Platform.Data;
using static Syncfusion.EJ2.Spreadsheet.WorkbookModel;

namespace Collaboration.BelteVio.Requests
{
    public class SpreadSheet : BaseRequest
    {
        /// <summary>
        /// FileID identifies the stored file, while RefId is a separate reference number.
        /// </summary>
        public long FileID { get; set; }
        public string FileName { get; set; }
        public string SaveUrl { get; set; }
        public string JSONData { get; set; }
        public string SaveType { get; set; }
        public int SaveTypeID { get; set; }
        public string FileData { get; set; }
        public string FileType { get; set; }
        public long RefId { get; set; }
        public string FilePath { get; set; }
        public string FileTitle { get; set; }

    }
    public class SpreadSheetAutoSave : BaseRequest
    {
        public long FileID { get; set; }
        public int RequestId { get; set; }
        public string SheetName { get; set; }
        public int[] Indexes { get; set; }
        public int[] CutCellIndexes { get; set; }
        /// <summary>
        /// Each entry addresses one cell by its Row and Cell numbers and carries that cell's
        /// payload, so a single auto-save can report several changed cells.
        /// </summary>
        public List<SpreadSheetChangedValue> ChangedValues { get; set; }
        public string AutoSaveType { get; set; }
        public string DeleteSheetName { get; set; }
        public string ModelType { get; set; }
        public int SheetIndex { get; set; }
        public int CutSheetIndex { get; set; }
        public bool IsCut { get; set; }
        /// <summary>
        /// A jagged array, so each inner array is its own index set and the sets may differ in
        /// length.
        /// </summary>
        public int [][] replacedIndexes { get; set; }
        public string replacedValue { get; set; }
        /// <summary>
        /// The workbook, Sheet and Sheets members are untyped, so any consumer must inspect their
        /// runtime shape before reading them.
        /// </summary>
        public object workbook { get; set; }
        public int SheetCount { get; set; }
        public object Sheet { get; set; }
        public object Sheets { get; set; }

        /// <summary>
        /// The members from here on carry sheet view and layout settings such as headers,
        /// gridlines, freeze panes, row height, filter and sort.
        /// </summary>
        public bool ShowHeader { get; set; }
        public bool ShowGridlines { get; set; }
        public int FreezeRow { get; set; }
        public int FreezeColumn { get; set; }
        public int resizeIndex { get; set; }
        public int Height { get; set; }
        public object RowInfo { get; set; }
        public object Filter { get; set; }
        public object Sort { get; set; }
        public object Column { get; set; }
        public bool CustomHeight { get; set; }
    }
    public class SpreadSheetChangedValue : BaseRequest
    {
        public int Row { get; set; }
        public int Cell { get; set; }
        public object CellInfo { get; set; }
        public object Rows { get; set; }
        public object ConditionalFormat { get; set; }
    }
    public class SpreadSheetWorkBook : BaseRequest
    {
        /// <summary>
        /// Holds the full Syncfusion model rather than individual edits.
        /// </summary>
        public Syncfusion.EJ2.Spreadsheet.Spreadsheet Workbook { get; set; }
    }
}

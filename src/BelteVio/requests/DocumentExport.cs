/*
 * A request that carries a document's content and target file details for export, where SaveTypeId
 * selects the Syncfusion document editor output format.
 */
using Syncfusion.EJ2.DocumentEditor;
using Unibase.Platform.Data;

namespace Collaboration.BelteVio.Requests
{
    public class DocumentExport : BaseRequest
    {
        public string Content { get; set; }
        public long FileID { get; set; }
        public string DocumentFileName { get; set; }
        public string FilePath { get; set; }
        public FormatType SaveTypeId { get; set; }
    }
}

/*
 * Converts word-processing documents between uploads, files on disk and the SFDT JSON used by the
 * Syncfusion DocumentEditor, and renders them to PDF. Uploads and paths both end in
 * FileDataFromStream, which picks a loader from the extension through GetFormatType and closes the
 * stream it was given. ExportSFDT writes SFDT back to a file. Each method closes its own streams
 * on failure and rethrows, except CreateTempFile, which returns an empty string instead.
 */
using Collaboration.BelteVio.Requests;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Syncfusion.EJ2.DocumentEditor;
using Syncfusion.OfficeChart;
using Syncfusion.Pdf;
using System.IO;
using System;

namespace Collaboration.BelteVio.Helpers
{
    public static class DocHelper
    {
        /// <summary>
        /// Takes only the first uploaded file and returns its SFDT JSON, or null when the form
        /// carries no files; any further files are ignored.
        /// </summary>
        public static string GetFile(IFormCollection data)
        {
            //Check if the request contains file to upload.
            if (data.Files.Count == 0)
                return null;
            //Gets the stream from IFormCollection
            Stream stream = new MemoryStream();
            IFormFile file = data.Files[0];
            int index = file.FileName.LastIndexOf('.');
            // The extension is the text after the last dot, else docx: "Report.DOCX" gives "DOCX",
            // which is lowercased to "docx" below, while "notes." and "README" both fall back to
            // "docx".
            string format = (index > -1 && index < file.FileName.Length - 1) ? file.FileName.Substring(index + 1) : "docx";
            //Copy to the stream
            file.CopyTo(stream);
            return FileDataFromStream(stream, format.ToLower());
        }

        /// <summary>
        ///     Converts a document file to SFDT json
        /// 
        /// </summary>
        /// <param name="path">filepath</param>
        /// <returns>SFDT json</returns>
        public static string FileDataFromPath(string path)
        {
            Stream stream = null;
            try
            {
                stream = File.Open(path, FileMode.Open);
                // A path with no dot yields the whole path as the type, which GetFormatType
                // rejects with NotSupportedException.
                string[] extension = path.Split('.');
                string type = extension[extension.Length - 1];
                string  json = FileDataFromStream(stream, type);
                stream.Close();
                return json;
            }
            catch (System.Exception)
            {
                if (stream != null)
                    stream.Close();
                throw;
            }
          
        }

        /// <summary>
        ///     Converts a document stream to SFDT json
        /// 
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <param name="type">file extension</param>
        /// <returns>SFDT json</returns>
        public static string FileDataFromStream(Stream stream, string type)
        {
            try
            {

                // Rewinds so that a stream which was just written, like the upload copy in
                // GetFile, is read from its start; the stream must therefore be seekable.
                stream.Position = 0;
                WordDocument document = WordDocument.Load(stream, GetFormatType(type.ToLower()));
                string json = JsonConvert.SerializeObject(document);
                document.Dispose();
                // The caller's stream is closed on success and on failure alike, so it cannot be
                // reused after this call.
                stream.Close();
                return json;
            }
            catch (System.Exception)
            {
                if (stream != null)
                    stream.Close();
                throw;
            }
        }

        /// <summary>
        /// Maps a case-insensitive extension to a DocumentEditor load format: the four OpenXML Word
        /// variants load as Docx, dot and doc as the binary Doc format, and xml as WordML. Null,
        /// empty or any other extension throws NotSupportedException.
        /// </summary>
        internal static FormatType GetFormatType(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                throw new NotSupportedException("Syncfusion DocumentEditor does not support this file format.");
            }
            switch (format.ToLower())
            {
                case "dotx":
                case "docx":
                case "docm":
                case "dotm":
                    return FormatType.Docx;
                case "dot":
                case "doc":
                    return FormatType.Doc;
                case "rtf":
                    return FormatType.Rtf;
                case "txt":
                    return FormatType.Txt;
                case "xml":
                    return FormatType.WordML;
                default:
                    throw new NotSupportedException("Syncfusion DocumentEditor does not support this file format.");
            }
        }

        /// <summary>
        /// Converts the SFDT in data.Content to the format given by data.SaveTypeId and writes it
        /// to data.FilePath, creating or overwriting that file.
        /// </summary>
        public static void ExportSFDT(DocumentExport data)
        {
            Stream stream = null;
            FileStream outputstream = null;
            try
            {
                stream = WordDocument.Save(data.Content, data.SaveTypeId);
                outputstream = new FileStream(data.FilePath, FileMode.Create, FileAccess.ReadWrite);
                stream.CopyTo(outputstream);
                outputstream.Close();
                stream.Close();
            }
            catch (System.Exception)
            {
                if (stream != null)
                    stream.Close();
                if (outputstream != null)
                    outputstream.Close();
                throw;
            }
        }


        /// <summary>
        /// Renders the document at filepath to PDF and returns it in a new MemoryStream owned by
        /// the caller; the Word format is detected from the file content rather than from its
        /// extension.
        /// </summary>
        public static MemoryStream ConvertDocumentToPdf(string filepath)
        {
            FileStream filestream = null;
            Syncfusion.Pdf.PdfDocument pdfDoc = null;
            Syncfusion.DocIO.DLS.WordDocument wordDocument = null;
            Syncfusion.DocIORenderer.DocIORenderer renderer = null;
            try
            {
                filestream = new FileStream(filepath, FileMode.Open, FileAccess.Read);
                wordDocument = new Syncfusion.DocIO.DLS.WordDocument(filestream, Syncfusion.DocIO.FormatType.Automatic);
                renderer = new Syncfusion.DocIORenderer.DocIORenderer();
                // Charts inside the document are rasterized as JPEG images in the PDF.
                renderer.Settings.ChartRenderingOptions.ImageFormat = ExportImageFormat.Jpeg;
                pdfDoc = renderer.ConvertToPDF(wordDocument);
 
                renderer.Dispose();
                wordDocument.Dispose();
                MemoryStream stream = new MemoryStream();
                pdfDoc.Save(stream);
                pdfDoc.Close();
                filestream.Close();

                return stream;
            }
            catch (System.Exception)
            {
                if (filestream != null)
                    filestream.Close();
                if (wordDocument != null)
                    wordDocument.Close();
                if (renderer != null)
                    renderer.Dispose();
                if (pdfDoc != null)
                    pdfDoc.Close();
                throw;
            }
         
        }

        /// <summary>
        /// Writes the whole buffer of stream to path, regardless of the stream's Position, creating
        /// or overwriting the file, and returns path on success.
        /// </summary>
        public static string CreateTempFile(MemoryStream stream, string path)
        {
            FileStream outputStream = null;
            try
            {
                using (outputStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                {
                    stream.WriteTo(outputStream);
                    outputStream.Close();
                }
            }
            catch (System.Exception)
            {
                outputStream?.Close();
                // Any exception, such as a missing directory, is swallowed and turns the result
                // into an empty string, so callers must check the result rather than catch an
                // exception.
                path = "";
            }
            return path;
        }

    }
}

// Stand-in for Syncfusion's document libraries (Syncfusion.EJ2.DocumentEditor, Syncfusion.DocIO,
// Syncfusion.DocIORenderer, Syncfusion.Pdf, Syncfusion.OfficeChart), which no registry serves here.
// Written from the module's calls: a document is read (docx through NPOI, or plain text) into a plain JSON
// document of its paragraphs, and written back as docx or txt. The renderer is a plain stand-in: it writes
// a one-page PDF of the text lines in standard Helvetica, with no embedded font.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using NPOI.XWPF.UserModel;

namespace Syncfusion.OfficeChart
{
    /// <summary>
    /// Reads a document into a list of paragraph texts, through NPOI for docx or line splitting for
    /// text, writes that list back as docx or UTF-8 text, and prints it as a one-page Helvetica
    /// PDF.
    /// </summary>
    public enum ExportImageFormat { Jpeg }
}

namespace Syncfusion.EJ2.DocumentEditor
{
    public enum FormatType { Doc, Docx, Rtf, Txt, WordML, Html }

    public class WordDocument : IDisposable
    {
        public List<string> Paragraphs { get; set; } = new List<string>();

        /// <summary>
        /// Formats other than Docx and Txt throw here, while Syncfusion's DocumentEditor also loads
        /// doc, rtf and html; the JSON holds bare paragraph texts, not SFDT.
        /// </summary>
        public static WordDocument Load(Stream stream, FormatType type)
            => new WordDocument { Paragraphs = Syncfusion.DocIO.WordText.Read(stream, type == FormatType.Docx, type == FormatType.Txt) };

        public static Stream Save(string json, FormatType type)
            => Syncfusion.DocIO.WordText.Write(JsonConvert.DeserializeObject<WordDocument>(json).Paragraphs, type == FormatType.Docx, type == FormatType.Txt);

        public void Dispose() { }
    }
}

namespace Syncfusion.DocIO
{
    public enum FormatType { Automatic }

    internal static class WordText
    {
        internal static List<string> Read(Stream stream, bool docx, bool txt)
        {
            if (docx) return new XWPFDocument(stream).Paragraphs.Select(p => p.Text).ToList();
            if (!txt) throw new NotSupportedException("Only docx and txt documents are read here.");
            using var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, leaveOpen: true);
            return reader.ReadToEnd().Replace("\r\n", "\n").Split('\n').ToList();
        }

        internal static Stream Write(List<string> paragraphs, bool docx, bool txt)
        {
            var stream = new MemoryStream();
            if (docx)
            {
                var document = new XWPFDocument();
                foreach (string text in paragraphs) document.CreateParagraph().CreateRun().SetText(text);
                document.Write(stream);
                stream = new MemoryStream(stream.ToArray());
            }
            else if (txt)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(string.Join("\n", paragraphs));
                stream.Write(bytes, 0, bytes.Length);
                stream.Position = 0;
            }
            else throw new NotSupportedException("Only docx and txt documents are written here.");
            return stream;
        }
    }
}

namespace Syncfusion.DocIO.DLS
{
    public class WordDocument : IDisposable
    {
        public WordDocument(Stream stream, FormatType type)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            byte[] bytes = copy.ToArray();
            // Anything without the PK zip signature is read as text here, where DocIO's automatic
            // detection also opens doc and rtf.
            bool docx = bytes.Length > 1 && bytes[0] == 'P' && bytes[1] == 'K';
            Paragraphs = WordText.Read(new MemoryStream(bytes), docx, !docx);
        }

        internal List<string> Paragraphs { get; }
        public void Close() { }
        public void Dispose() { }
    }
}

namespace Syncfusion.DocIORenderer
{
    public class ChartRenderingOptions
    {
        public Syncfusion.OfficeChart.ExportImageFormat ImageFormat { get; set; }
    }

    public class RendererSettings
    {
        public ChartRenderingOptions ChartRenderingOptions { get; } = new ChartRenderingOptions();
    }

    public class DocIORenderer : IDisposable
    {
        public RendererSettings Settings { get; } = new RendererSettings();

        public Syncfusion.Pdf.PdfDocument ConvertToPDF(Syncfusion.DocIO.DLS.WordDocument document)
        {
            var pdf = new Syncfusion.Pdf.PdfDocument();
            pdf.Lines.AddRange(document.Paragraphs);
            return pdf;
        }

        public void Dispose() { }
    }
}

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        private const int LinesOnPage = 52;
        internal List<string> Lines { get; } = new List<string>();

        public void Save(Stream stream)
        {
            var content = new StringBuilder("BT /F1 11 Tf 14 TL 50 770 Td\n");
            // Lines past the 52nd are dropped, whereas Syncfusion paginates.
            foreach (string line in Lines.Take(LinesOnPage))
                content.Append('(').Append((line ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
            content.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + Encoding.Latin1.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            byte[] bytes = Encoding.Latin1.GetBytes(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Close() { }
    }
}

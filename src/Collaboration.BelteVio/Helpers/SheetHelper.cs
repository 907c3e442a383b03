/*
 * Moves spreadsheets between files on disk, the Syncfusion EJ2 Spreadsheet JSON model and base64
 * data, using XlsIO for the workbook work. ToJson reads a file into the client's JSON. FromJson
 * and ToOds go the other way through Workbook.Save, reopen the resulting stream in XlsIO and write
 * it to a path. Thumbnail renders a corner of the first sheet, keeps a full-size image next to the
 * file and returns a shrunken data URI. Each method that opens streams closes them on failure and
 * rethrows.
 */
using Microsoft.AspNetCore.Mvc;
using Syncfusion.EJ2.Spreadsheet;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Http;

namespace Collaboration.BelteVio.Helpers
{
    public static class SheetHelper
    {
        /// <summary>
        /// Opens the workbook at filepath and converts it, using SheetOpen with a default
        /// OpenRequest, into the JSON that the EJ2 Spreadsheet loads.
        /// </summary>
        public static string ToJson(string filepath)
        {
            Stream inputStream = null;

            try
            {
                string openJson = string.Empty;
                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    inputStream = File.Open(filepath, FileMode.Open);
                    IWorkbook workbook = excelEngine.Excel.Workbooks.Open(inputStream);
                    Syncfusion.EJ2.Spreadsheet.SheetOpen sheetOpen = new Syncfusion.EJ2.Spreadsheet.SheetOpen();
                    openJson = sheetOpen.ProcessWorkBook(workbook, new OpenRequest());
                }
                // The input stream is closed only after the ExcelEngine has been disposed at the
                // end of the using block.
                inputStream.Close();
                return openJson;
            }
            catch (System.Exception)
            {
                if (inputStream != null)
                    inputStream.Close();
                throw;
            }
        }

        public static string Thumbnail(string filepath)
        {
            Stream inputstream = null;
            IWorkbook workbook = null;
            MemoryStream stream = new MemoryStream();
            try
            {
                using (ExcelEngine excelEngine = new ExcelEngine())
                {

                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = Syncfusion.XlsIO.ExcelVersion.Excel2013;
                    inputstream = File.OpenRead(filepath);
                    workbook = application.Workbooks.Open(inputstream, Syncfusion.XlsIO.ExcelOpenType.Automatic);

                    //Get the first worksheet
                    IWorksheet sheet = workbook.Worksheets[0];

                    //Invoke Renderer
                    application.XlsIORenderer = new Syncfusion.XlsIORenderer.XlsIORenderer();

                    //Convert to Image and save the stream to memory.
                    sheet.ConvertToImage(1, 1, 25, 15, stream);
                    // At this point stream holds an image of rows 1 to 25 and columns 1 to 15 of
                    // the first worksheet, which needs the XlsIORenderer assigned above; the
                    // stream is rewound and copied out as a byte array.
                    byte[] imagebytes;
                    using (MemoryStream memory = new MemoryStream())
                    {
                        stream.Position = 0;
                        stream.CopyTo(memory);
                        imagebytes = memory.ToArray();
                    }
                    // The full-size image is also kept beside the source file by appending .jpg,
                    // so "budget.xlsx" produces "budget.xlsx.jpg", overwriting any earlier image.
                    string imagePath = filepath + ".jpg";
                    File.WriteAllBytes(imagePath, imagebytes);
                    string base64Img = string.Empty;
                    using (MemoryStream ms = new MemoryStream(imagebytes))
                    {
                        using System.Drawing.Image img = System.Drawing.Image.FromStream(ms);
                        // The thumbnail is stretched to a fixed 550 by 200 pixels, without keeping
                        // the aspect ratio.
                        var resizeW = 550;
                        var resizeH = 200;
                        using Bitmap bmp = new Bitmap(resizeW, resizeH);
                        using Graphics graphics = Graphics.FromImage(bmp);
                        graphics.DrawImage(img ,0,0, resizeW, resizeH);
                        using Bitmap newImage = new Bitmap(bmp);
                        ImageConverter converter = new ImageConverter();
                        imagebytes = (byte[])converter.ConvertTo(newImage, typeof(byte[]));
                          base64Img = "data:image/*;base64," + Convert.ToBase64String(imagebytes);

                    }


                    workbook.Close();
                    inputstream.Close();
                    stream.Close();

                    return base64Img;

                }
            }
            catch (System.Exception)
            {
                if (inputstream != null)
                    inputstream.Close();
                if (workbook != null)
                    workbook.Close();
                if (stream != null)
                    stream.Close();
                throw;
            }
        }

        /// <summary>
        /// Save the SFDT to native Excel format.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static void FromJson(SaveSettings data,string fileName,string filePath)
        {
            // Workbook.Save turns the client's JSON into a workbook stream. XlsIO reopens it, and
            // SaveAs writes it to filePath in its default format, creating or overwriting the
            // file.
            Stream stream = null;
            IWorkbook workbook = null;
            FileStream outputStream = null;
            try
            {
                using ExcelEngine excelEngine = new ExcelEngine();
                IApplication application = excelEngine.Excel;
                stream = Workbook.Save<Stream>(data);
                workbook = application.Workbooks.Open(stream);

                outputStream = new FileStream(filePath, FileMode.Create);
               workbook.SaveAs(outputStream);

                workbook.Close();
                outputStream.Dispose();
                stream.Close();

            }
            catch (System.Exception)
            {
                if (stream != null)
                    stream.Close();
                if (workbook != null)
                    workbook.Close();
                if (outputStream != null)
                    outputStream.Dispose();
                throw;
            }
        }


        /// <summary>
        /// Copies stream from its current position to the end into a new file at filepath. The
        /// FileStream returned is already closed, so it only identifies the file. The input stream
        /// is closed here only when copying fails.
        /// </summary>
        public static FileStream FileStream(string filepath,Stream stream)
        {
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(filepath, FileMode.Create, FileAccess.ReadWrite);
                stream.CopyTo(fileStream);
                fileStream.Close();
                return fileStream;
            }
            catch (System.Exception)
            {
                if (fileStream != null)
                    fileStream.Close();
                if (stream != null)
                    stream.Close();
                throw;
            }
         
        }

            /// <summary>
            /// Passes the settings straight to the EJ2 Workbook.Save, which produces the file
            /// result.
            /// </summary>
            public static FileStreamResult Save(SaveSettings saveSettings) 
        { 
            return Syncfusion.EJ2.Spreadsheet.Workbook.Save(saveSettings);
        }

        /// <summary>
        /// Decoding throws FormatException on invalid text before anything is written. Otherwise
        /// the bytes are saved to filepath and returned again as HTTP content over a fresh memory
        /// stream.
        /// </summary>
        public static StreamContent Base64ToStream(string data,string filepath)
        {
            byte[] streamData = Convert.FromBase64String(data);
            File.WriteAllBytes(filepath, streamData);
            StreamContent result = new StreamContent(new MemoryStream(streamData));
            return result;
        }

        /// <summary>
        /// Rebuilds the workbook from the client's save settings, writes it to filepath with the
        /// SaveAsXLS save type and returns the closed file stream, which only identifies the
        /// written file.
        /// </summary>
        public static Stream ToOds(string filepath, SaveSettings saveSettings)
        {
            FileStream filestream = null;
            IWorkbook workbook = null;
            Stream inputStream = null;
            try
            {
                using ExcelEngine excelEngine = new ExcelEngine();
                IApplication application = excelEngine.Excel;
                inputStream = Workbook.Save<Stream>(saveSettings);
                workbook = application.Workbooks.Open(inputStream);
                filestream = new FileStream(filepath, FileMode.Create, FileAccess.ReadWrite);
                workbook.SaveAs(filestream, ExcelSaveType.SaveAsXLS);


                filestream.Close();
                inputStream.Close();
                workbook.Close();
                return filestream;
            }
            catch (System.Exception)
            {
                if (filestream != null)
                    filestream.Close();
                if (workbook != null)
                    workbook.Close();
                if (inputStream != null)
                    inputStream.Close();
                throw;
            }
        }
    }
}

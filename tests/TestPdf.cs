extern alias lgpl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Localization;
using L = lgpl::iTextSharp.text;
using LP = lgpl::iTextSharp.text.pdf;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>
    /// Makes the PDFs the tests compress, and reads back what came out, with the served package.
    /// </summary>
    static class TestPdf
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "apptests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes text pages, with a Flate-encoded RGB image on the first when image is set, and
        /// AES encryption with password as both user and owner password when one is given.
        /// </summary>
        public static string Make(string path, int pages = 2, bool image = false, string password = null)
        {
            using (FileStream fs = File.Create(path))
            {
                L.Document doc = new L.Document();
                LP.PdfWriter writer = LP.PdfWriter.GetInstance(doc, fs);
                if (password != null)
                    writer.SetEncryption(Encoding.ASCII.GetBytes(password), Encoding.ASCII.GetBytes(password), LP.PdfWriter.AllowPrinting, LP.PdfWriter.ENCRYPTION_AES_128);
                doc.Open();
                for (int page = 1; page <= pages; page++)
                {
                    if (page > 1)
                        doc.NewPage();
                    doc.Add(new L.Paragraph("Page " + page));
                    if (image && page == 1)
                    {
                        byte[] samples = new byte[64 * 48 * 3];
                        for (int i = 0; i < samples.Length; i++)
                            samples[i] = (byte)(i * 7 % 251);
                        doc.Add(L.Image.GetInstance(64, 48, 3, 8, samples));
                    }
                }
                doc.Close();
            }
            return path;
        }

        /// <summary>
        /// Puts back the shared settings that a test may have changed.
        /// </summary>
        public static void ResetSettings()
        {
            PdfCompressor.IsCancelled = false;
            PdfCompressor.CachedPassword = "";
            AppModule.CmdOutputFolder = string.Empty;
            AppModule.OutputFilenamePattern = string.Empty;
            AppModule.KeepOriginalFolder = false;
            AppModule.OverwriteOriginal = false;
            AppModule.KeepBackup = false;
            AppModule.CompressImages = false;
        }

        public static int PageCount(byte[] pdf)
        {
            return new LP.PdfReader(pdf).NumberOfPages;
        }

        public static int PageCount(string path)
        {
            return PageCount(File.ReadAllBytes(path));
        }

        /// <summary>
        /// The /Filter of every image stream in the file.
        /// </summary>
        public static List<string> ImageFilters(string path)
        {
            return ImageFilters(File.ReadAllBytes(path));
        }

        public static List<string> ImageFilters(byte[] pdf)
        {
            List<string> filters = new List<string>();
            LP.PdfReader reader = new LP.PdfReader(pdf);
            for (int i = 0; i < reader.XrefSize; i++)
            {
                LP.PdfDictionary stream = reader.GetPdfObject(i) as LP.PrStream;
                if (stream != null && LP.PdfName.Image.Equals(stream.Get(LP.PdfName.Subtype)))
                    filters.Add(Convert.ToString(stream.Get(LP.PdfName.Filter)));
            }
            return filters;
        }
    }
}

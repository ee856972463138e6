// Stands in for iTextSharp 5's Document, PdfWriter, PdfStamper and PdfSmartCopy; hands the
// writing on to the same classes of iTextSharp.LGPLv2.Core.
extern alias lgpl;
using System;
using System.IO;
using L = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text
{
    public class Document
    {
        internal readonly lgpl::iTextSharp.text.Document Inner = new lgpl::iTextSharp.text.Document();

        // The package's own flag is read-only; PdfReader.SetPageContent honours this one.
        public static bool Compress = true;

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }
    }
}

namespace iTextSharp.text.pdf
{
    public class PdfWriter
    {
        public const char VERSION_1_5 = L.PdfWriter.VERSION_1_5;

        internal readonly L.PdfWriter Inner;

        internal PdfWriter(L.PdfWriter inner)
        {
            Inner = inner;
        }

        public int CompressionLevel
        {
            get { return Inner.CompressionLevel; }
            set { Inner.CompressionLevel = value; }
        }

        public void SetFullCompression()
        {
            Inner.SetFullCompression();
        }
    }

    public class PdfStamper : IDisposable
    {
        private readonly L.PdfStamper stamper;

        public PdfStamper(PdfReader reader, Stream os)
        {
            stamper = new L.PdfStamper(reader.Inner, os);
        }

        public PdfStamper(PdfReader reader, Stream os, char pdfVersion)
        {
            stamper = new L.PdfStamper(reader.Inner, os, pdfVersion);
        }

        public PdfWriter Writer
        {
            get { return new PdfWriter(stamper.Writer); }
        }

        public bool FormFlattening
        {
            set { stamper.FormFlattening = value; }
        }

        public void SetFullCompression()
        {
            stamper.SetFullCompression();
        }

        public void Close()
        {
            stamper.Close();
        }

        public void Dispose()
        {
            stamper.Dispose();
        }
    }

    public class PdfImportedPage
    {
        internal readonly L.PdfImportedPage Inner;

        internal PdfImportedPage(L.PdfImportedPage inner)
        {
            Inner = inner;
        }
    }

    public class PdfSmartCopy : PdfWriter
    {
        public PdfSmartCopy(Document document, Stream os) : base(new L.PdfSmartCopy(document.Inner, os))
        {
        }

        private L.PdfSmartCopy Copy
        {
            get { return (L.PdfSmartCopy)Inner; }
        }

        public PdfImportedPage GetImportedPage(PdfReader reader, int pageNumber)
        {
            return new PdfImportedPage(Copy.GetImportedPage(reader.Inner, pageNumber));
        }

        public void AddPage(PdfImportedPage page)
        {
            Copy.AddPage(page.Inner);
        }

        public void FreeReader(PdfReader reader)
        {
            Copy.FreeReader(reader.Inner);
        }

        /// <summary>
        /// This hides rather than overrides: the PdfWriter class of this stub has no Close, while
        /// iTextSharp 5's PdfWriter has one, so a PdfSmartCopy held as a PdfWriter cannot be closed
        /// through that type.
        /// </summary>
        public void Close()
        {
            Copy.Close();
        }
    }
}

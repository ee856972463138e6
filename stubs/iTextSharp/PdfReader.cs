// Stands in for iTextSharp 5's PdfReader and BadPasswordException; hands the reading on to
// iTextSharp.LGPLv2.Core's PdfReader.
extern alias lgpl;
using System;
using System.IO;
using L = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    public class BadPasswordException : IOException
    {
        public BadPasswordException(string message) : base(message)
        {
        }
    }

    public class PdfReader
    {
        internal readonly L.PdfReader Inner;

        public PdfReader(Stream stream) : this(() => new L.PdfReader(stream, true))
        {
        }

        public PdfReader(Stream stream, byte[] password) : this(() => new L.PdfReader(stream, password, true))
        {
        }

        public PdfReader(byte[] pdfBytes) : this(() => new L.PdfReader(pdfBytes))
        {
        }

        private PdfReader(Func<L.PdfReader> open)
        {
            try
            {
                Inner = open();
            }
            catch (L.BadPasswordException ex)
            {
                throw new BadPasswordException(ex.Message);
            }
        }

        public int NumberOfPages
        {
            get { return Inner.NumberOfPages; }
        }

        public int XrefSize
        {
            get { return Inner.XrefSize; }
        }

        public PdfObject GetPdfObject(int index)
        {
            return PdfObject.Wrap(Inner.GetPdfObject(index));
        }

        public static PdfObject GetPdfObject(PdfObject obj)
        {
            return obj == null ? null : PdfObject.Wrap(L.PdfReader.GetPdfObject(obj.Inner));
        }

        public byte[] GetPageContent(int pageNumber)
        {
            return Inner.GetPageContent(pageNumber);
        }

        public void SetPageContent(int pageNumber, byte[] content)
        {
            // Document.Compress is honoured only here; iTextSharp 5 applies the flag to every
            // PRStream built from content.
            if (Document.Compress)
                Inner.SetPageContent(pageNumber, content);
            else
                Inner.SetPageContent(pageNumber, content, L.PdfStream.NO_COMPRESSION);
        }

        public int RemoveUnusedObjects()
        {
            return Inner.RemoveUnusedObjects();
        }

        public void Close()
        {
            Inner.Close();
        }
    }
}

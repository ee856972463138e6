// Stands in for iTextSharp 5's PDF object model: each class wraps the object of
// iTextSharp.LGPLv2.Core that does the work, and only adapts names and types.
extern alias lgpl;
using System.Linq;
using L = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    public class PdfObject
    {
        internal readonly L.PdfObject Inner;

        internal PdfObject(L.PdfObject inner)
        {
            Inner = inner;
        }

        public bool IsStream()
        {
            return Inner.IsStream();
        }

        // Arrays and every other kind come back as a plain PdfObject, so a cast to PdfName fails.
        internal static PdfObject Wrap(L.PdfObject inner)
        {
            if (inner == null)
                return null;
            // Each call builds a new wrapper, so two reads of one object are different instances
            // and compare equal only through PdfName's Equals; iTextSharp 5 hands back the same
            // object.
            if (inner is L.PrStream)
                return new PRStream((L.PrStream)inner);
            if (inner is L.PdfDictionary)
                return new PdfDictionary((L.PdfDictionary)inner);
            if (inner is L.PdfName)
                return new PdfName((L.PdfName)inner);
            return new PdfObject(inner);
        }
    }

    public class PdfDictionary : PdfObject
    {
        internal PdfDictionary(L.PdfDictionary inner) : base(inner)
        {
        }

        internal L.PdfDictionary Dictionary
        {
            get { return (L.PdfDictionary)Inner; }
        }

        public PdfObject Get(PdfName key)
        {
            return Wrap(Dictionary.Get(key.Name));
        }

        public void Put(PdfName key, PdfObject value)
        {
            // A null value throws NullReferenceException here, where iTextSharp 5's Put removes
            // the key instead.
            Dictionary.Put(key.Name, value.Inner);
        }

        public void Clear()
        {
            foreach (L.PdfName key in Dictionary.Keys.ToList())
                Dictionary.Remove(key);
        }
    }

    public class PdfStream : PdfDictionary
    {
        public const int BEST_COMPRESSION = L.PdfStream.BEST_COMPRESSION;

        internal PdfStream(L.PdfStream inner) : base(inner)
        {
        }
    }

    public class PRStream : PdfStream
    {
        internal PRStream(L.PrStream inner) : base(inner)
        {
        }

        internal L.PrStream Stream
        {
            get { return (L.PrStream)Inner; }
        }

        public void SetData(byte[] data)
        {
            Stream.SetData(data);
        }

        public void SetData(byte[] data, bool compress, int compressionLevel)
        {
            Stream.SetData(data, compress, compressionLevel);
        }
    }

    public class PdfNumber : PdfObject
    {
        public PdfNumber(int value) : base(new L.PdfNumber(value))
        {
        }
    }

    public class PdfName : PdfObject
    {
        public static readonly PdfName SUBTYPE = new PdfName(L.PdfName.Subtype);
        public static readonly PdfName TYPE = new PdfName(L.PdfName.TYPE);
        public static readonly PdfName IMAGE = new PdfName(L.PdfName.Image);
        public static readonly PdfName XOBJECT = new PdfName(L.PdfName.Xobject);
        public static readonly PdfName FILTER = new PdfName(L.PdfName.Filter);
        public static readonly PdfName JBIG2DECODE = new PdfName(L.PdfName.Jbig2Decode);
        public static readonly PdfName JPXDECODE = new PdfName(L.PdfName.Jpxdecode);
        public static readonly PdfName CCITTFAXDECODE = new PdfName(L.PdfName.Ccittfaxdecode);
        public static readonly PdfName FLATEDECODE = new PdfName(L.PdfName.Flatedecode);
        public static readonly PdfName DCTDECODE = new PdfName(L.PdfName.Dctdecode);
        public static readonly PdfName WIDTH = new PdfName(L.PdfName.Width);
        public static readonly PdfName HEIGHT = new PdfName(L.PdfName.Height);
        public static readonly PdfName BITSPERCOMPONENT = new PdfName(L.PdfName.Bitspercomponent);
        public static readonly PdfName COLORSPACE = new PdfName(L.PdfName.Colorspace);
        public static readonly PdfName DEVICERGB = new PdfName(L.PdfName.Devicergb);

        internal PdfName(L.PdfName inner) : base(inner)
        {
        }

        internal L.PdfName Name
        {
            get { return (L.PdfName)Inner; }
        }

        public override bool Equals(object obj)
        {
            PdfName other = obj as PdfName;
            return other != null && Inner.Equals(other.Inner);
        }

        public override int GetHashCode()
        {
            return Inner.GetHashCode();
        }
    }
}

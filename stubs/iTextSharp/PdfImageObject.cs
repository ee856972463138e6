// Stands in for iTextSharp 5's PdfImageObject: decodes an image stream that
// iTextSharp.LGPLv2.Core reads (DCTDecode as the JPEG it is, FlateDecode as 8-bit
// DeviceRGB or DeviceGray samples) into a System.Drawing.Image.
extern alias lgpl;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using L = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf.parser
{
    public class PdfImageObject
    {
        private readonly PRStream stream;

        public PdfImageObject(PRStream stream)
        {
            this.stream = stream;
        }

        public PdfObject Get(PdfName key)
        {
            return stream.Get(key);
        }

        /// <summary>
        /// Returns null for a filter or sample layout it cannot decode.
        /// </summary>
        public Image GetDrawingImage()
        {
            L.PrStream prs = stream.Stream;
            L.PdfObject filter = prs.Get(L.PdfName.Filter);

            if (L.PdfName.Dctdecode.Equals(filter))
            {
                using (MemoryStream ms = new MemoryStream(L.PdfReader.GetStreamBytesRaw(prs)))
                using (Image jpeg = Image.FromStream(ms))
                    return new Bitmap(jpeg);
            }

            // Only 8-bit FlateDecode images in DeviceRGB or DeviceGray get past this point;
            // iTextSharp 5 also decodes other depths and colour spaces such as Indexed and
            // ICCBased, for which this stub returns null.
            if (!L.PdfName.Flatedecode.Equals(filter) || IntValue(prs, L.PdfName.Bitspercomponent) != 8)
                return null;

            L.PdfObject colorSpace = L.PdfReader.GetPdfObject(prs.Get(L.PdfName.Colorspace));
            int components = L.PdfName.Devicergb.Equals(colorSpace) ? 3 : L.PdfName.Devicegray.Equals(colorSpace) ? 1 : 0;
            if (components == 0)
                return null;

            int width = IntValue(prs, L.PdfName.Width);
            int height = IntValue(prs, L.PdfName.Height);
            byte[] samples = L.PdfReader.GetStreamBytes(prs);

            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            byte[] row = new byte[width * 3];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int source = (y * width + x) * components;
                    // Bitmap rows hold blue, green, red.
                    row[x * 3] = samples[source + components - 1];
                    row[x * 3 + 1] = samples[source + components / 2];
                    row[x * 3 + 2] = samples[source];
                }
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        private static int IntValue(L.PdfDictionary dictionary, L.PdfName key)
        {
            L.PdfNumber number = L.PdfReader.GetPdfObject(dictionary.Get(key)) as L.PdfNumber;
            return number == null ? 0 : number.IntValue;
        }
    }
}

/*
 * xUnit tests that run PdfCompressor end to end on real files in a new folder from TestPdf. xUnit
 * builds a new instance for each test, so every test gets its own folder and a
 * TestPdf.ResetSettings call, because AppModule and PdfCompressor keep their state in static
 * fields. The tests cover single-file compression, image re-encoding, overwrite with backup, the
 * cached password, error text, the byte-array variants, and the folder and naming rules of both
 * DataTable entry points. Expected error prefixes go through Localizer.Translate, which returns
 * its key when no resource matches.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using App.Localization;
using Xunit;

namespace App.Tests
{
    public class PdfCompressorTests
    {
        private readonly string folder = TestPdf.NewFolder();

        public PdfCompressorTests()
        {
            TestPdf.ResetSettings();
        }

        [Fact]
        public void CompressPdfFile_WritesPdfWithSamePagesIntoNewFolder()
        {
            string source = TestPdf.Make(Path.Combine(folder, "a.pdf"), 3);
            string target = Path.Combine(folder, "out", "a.pdf");

            // An empty result means success; the "out" folder did not exist beforehand, so it is
            // created, and no .tmp file is left beside the target.
            Assert.Equal("", PdfCompressor.CompressPdfFile(source, target, "", false, 50, false, false));
            Assert.Equal(3, TestPdf.PageCount(target));
            Assert.False(File.Exists(target + ".tmp"));
        }

        [Fact]
        public void CompressPdfFile_ReencodesFlateImageAsJpeg()
        {
            string source = TestPdf.Make(Path.Combine(folder, "a.pdf"), 1, image: true);
            string target = Path.Combine(folder, "b.pdf");
            // This checks first that the source image really is Flate-compressed, so the DCTDecode
            // seen afterwards proves it was re-encoded.
            Assert.Equal(new[] { "/FlateDecode" }, TestPdf.ImageFilters(source));

            Assert.Equal("", PdfCompressor.CompressPdfFile(source, target, "", true, 40, false, false));
            Assert.Equal(new[] { "/DCTDecode" }, TestPdf.ImageFilters(target));
        }

        [Fact]
        public void CompressPdfFile_OverwriteKeepsBackupAndRefusesASecondBackup()
        {
            string source = TestPdf.Make(Path.Combine(folder, "a.pdf"), 2);
            byte[] original = File.ReadAllBytes(source);

            // Source and target are the same path; the original bytes must survive unchanged as
            // a.bak next to it.
            Assert.Equal("", PdfCompressor.CompressPdfFile(source, source, "", false, 50, true, true));
            Assert.Equal(original, File.ReadAllBytes(Path.Combine(folder, "a.bak")));
            Assert.NotEqual(original, File.ReadAllBytes(source));
            Assert.Equal(2, TestPdf.PageCount(source));

            byte[] compressed = File.ReadAllBytes(source);
            // A second overwrite with backup finds a.bak already there and fails: the text starts
            // with the translated prefix and the source path, and the file keeps its bytes from
            // the first run.
            Assert.StartsWith(Localizer.Translate("0 error compressing") + " - " + source, PdfCompressor.CompressPdfFile(source, source, "", false, 50, true, true));
            Assert.Equal(compressed, File.ReadAllBytes(source));
        }

        [Fact]
        public void CompressPdfFile_OpensProtectedFileWithCachedPassword()
        {
            string source = TestPdf.Make(Path.Combine(folder, "a.pdf"), 2, password: "secret");
            string target = Path.Combine(folder, "b.pdf");
            // The password reaches the reader only through this static cache; the password
            // argument stays "".
            PdfCompressor.CachedPassword = "secret";

            Assert.Equal("", PdfCompressor.CompressPdfFile(source, target, "", false, 50, false, false));
            Assert.Equal(2, TestPdf.PageCount(target));
        }

        [Fact]
        public void CompressPdfFile_MissingSourceIsNamedInTheError()
        {
            string source = Path.Combine(folder, "missing.pdf");

            string output = PdfCompressor.CompressPdfFile(source, Path.Combine(folder, "b.pdf"), "", false, 50, false, false);

            // The untranslated prefix matches because Translate falls back to its key; the
            // expected newline after the path shows that each error ends its line.
            Assert.StartsWith("0 error compressing - " + source + "\n", output);
        }

        [Fact]
        public void CompressPdfBytes_KeepsPagesAndNoDocCompressionLeavesContentPlain()
        {
            byte[] pdf = File.ReadAllBytes(TestPdf.Make(Path.Combine(folder, "a.pdf"), 2));
            PdfCompressor compressor = new PdfCompressor();

            byte[] compressed = compressor.CompressPdfBytes(pdf);
            byte[] plain = compressor.CompressPdfBytesNoDocCompression(pdf);

            Assert.Equal(2, TestPdf.PageCount(compressed));
            Assert.Equal(2, TestPdf.PageCount(plain));
            // The compressed bytes declare PDF 1.5 and hold the page text only in deflated form;
            // the other variant keeps "(Page 1)" readable and must leave Document.Compress true
            // afterwards.
            Assert.StartsWith("%PDF-1.5", Encoding.ASCII.GetString(compressed));
            Assert.DoesNotContain("(Page 1)", Encoding.ASCII.GetString(compressed));
            Assert.Contains("(Page 1)", Encoding.ASCII.GetString(plain));
            Assert.True(iTextSharp.text.Document.Compress);
        }

        [Fact]
        public void CompressPdfImages_ReencodesFlateImageAsJpeg()
        {
            byte[] pdf = File.ReadAllBytes(TestPdf.Make(Path.Combine(folder, "a.pdf"), 1, image: true));
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(pdf);

            // The images are changed in place on the reader; a plain stamper with no options then
            // writes them out.
            PdfCompressor.CompressPdfImages(reader, 50);

            using (MemoryStream ms = new MemoryStream())
            {
                new iTextSharp.text.pdf.PdfStamper(reader, ms).Close();
                Assert.Equal(new[] { "/DCTDecode" }, TestPdf.ImageFilters(ms.ToArray()));
            }
        }

        [Fact]
        public void CompressDataTableToFolder_WritesToEachKindOfOutputFolder()
        {
            // Building a window sets frmMain.Instance before the folder method runs.
            new frmMain();
            string source = TestPdf.Make(Path.Combine(folder, "a.pdf"));
            DataTable table = new DataTable();
            table.Columns.Add("FILE1_FLD");
            table.Columns.Add("FILE2_FLD");
            table.Rows.Add(source, "");

            // This covers four kinds of output: the same folder, the subfolder "small", an
            // absolute folder, and the subfolder "kept" combined with overwrite and backup.
            Assert.Equal("", PdfCompressor.CompressDataTableToFolder(table, Localizer.Translate("SAME"), false, 50, false, false));
            Assert.Equal("", PdfCompressor.CompressDataTableToFolder(table, Localizer.Translate("SAME_SUBFOLDER") + "/small", false, 50, false, false));
            Assert.Equal("", PdfCompressor.CompressDataTableToFolder(table, Path.Combine(folder, "out"), false, 50, false, false));
            Assert.Equal("", PdfCompressor.CompressDataTableToFolder(table, Localizer.Translate("SAME_SUBFOLDER") + "/kept", false, 50, true, true));

            // The SAME run is checked through the a.tmp beside the source; TestPdf.Make's default
            // gives two pages.
            Assert.Equal(2, TestPdf.PageCount(Path.Combine(folder, "a.tmp")));
            Assert.Equal(2, TestPdf.PageCount(Path.Combine(folder, "small", "a.pdf")));
            Assert.Equal(2, TestPdf.PageCount(Path.Combine(folder, "out", "a.pdf")));
            Assert.Equal(2, TestPdf.PageCount(Path.Combine(folder, "kept", "a.pdf")));
        }

        [Fact]
        public void CompressDataTableFiles_NamesTargetsBySettings()
        {
            string source = TestPdf.Make(Path.Combine(folder, "a.pdf"));
            DataTable table = new DataTable();
            table.Columns.Add("FILE1_FLD");
            table.Columns.Add("FILE2_FLD");
            table.Rows.Add(source, "");

            Assert.Equal("", PdfCompressor.CompressDataTableFiles(table));
            // Settings accumulate across calls, so each run keeps the earlier switches and adds
            // one more.
            AppModule.KeepOriginalFolder = true;
            Assert.Equal("", PdfCompressor.CompressDataTableFiles(table));
            AppModule.OutputFilenamePattern = "{Filename}_small{Ext}";
            Assert.Equal("", PdfCompressor.CompressDataTableFiles(table));
            AppModule.CmdOutputFolder = Path.Combine(folder, "out");
            Assert.Equal("", PdfCompressor.CompressDataTableFiles(table));
            AppModule.CmdOutputFolder = Path.Combine(folder, "out2");
            AppModule.OverwriteOriginal = AppModule.KeepBackup = true;
            Assert.Equal("", PdfCompressor.CompressDataTableFiles(table));

            Assert.True(File.Exists(Path.Combine(folder, "a.new")));
            Assert.True(File.Exists(Path.Combine(folder, "a.tmp")));
            Assert.True(File.Exists(Path.Combine(folder, "a_small.pdf")));
            Assert.True(File.Exists(Path.Combine(folder, "out", "a.pdf")));
            Assert.True(File.Exists(Path.Combine(folder, "out2", "a.pdf")));
            // There are six files: the source plus one output per run, so the last run writes no
            // .bak beside the source despite its overwrite and backup settings.
            Assert.Equal(6, Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void Translate_FallsBackToTheKey()
        {
            // No resource matches this key, so the key itself comes back; other tests build their
            // expected text on this.
            Assert.Equal("SAME_SUBFOLDER", Localizer.Translate("SAME_SUBFOLDER"));
        }
    }
}

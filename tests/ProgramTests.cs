/*
 * Runs the program's real entry point with command-line switches and checks its exit code, the
 * files it writes and its log. Each test instance gets its own new temporary folder, and the
 * constructor resets the static settings that earlier runs may have changed. This reset matters
 * because test parallelization is turned off for the assembly and every test reuses the same
 * static state.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace App.Tests
{
    public class ProgramTests
    {
        private readonly string folder = TestPdf.NewFolder();

        public ProgramTests()
        {
            TestPdf.ResetSettings();
        }

        /// <summary>
        /// Finds the entry point of the assembly that holds AppModule and passes the whole args
        /// array as its single parameter. The cast to int requires that entry point to return an
        /// exit code.
        /// </summary>
        private static int Main(params string[] args)
        {
            MethodInfo main = typeof(AppModule).Assembly.EntryPoint;
            return (int)main.Invoke(null, new object[] { args });
        }

        [Fact]
        public void Main_CompressesFilesWhereSwitchesSay()
        {
            string plain = TestPdf.Make(Path.Combine(folder, "a.pdf"), 2, image: true);
            string secret = TestPdf.Make(Path.Combine(folder, "b.pdf"), 3, password: "pw");
            string log = Path.Combine(folder, "run.log");
            string output = Path.Combine(folder, "small");

            Assert.Equal(0, Main("/outputfolder:" + output, "/compressimages", "/imagequality:30", "/password:pw", "/log:" + log, plain, secret));

            // The Flate-encoded image in a.pdf is expected to come out as a single DCTDecode
            // image.
            Assert.Equal(new[] { "/DCTDecode" }, TestPdf.ImageFilters(Path.Combine(output, "a.pdf")));
            // b.pdf can only be opened with the /password value, and all 3 of its pages must
            // survive.
            Assert.Equal(3, TestPdf.PageCount(Path.Combine(output, "b.pdf")));
            Assert.Contains("0----", File.ReadAllText(log));
            Assert.Contains(secret, File.ReadAllText(log));
        }

        [Fact]
        public void Main_RefusesBadSwitchesAndReportsFailedFiles()
        {
            string plain = TestPdf.Make(Path.Combine(folder, "a.pdf"));
            StringWriter console = new StringWriter();
            // Captures console output so that the error text can be checked below.
            Console.SetOut(console);
            try
            {
                Assert.Equal(2, Main("/bogus", plain));
                Assert.Equal(2, Main("/imagequality:high", plain));
                // After both refused runs, only a.pdf is in the folder, so nothing was written.
                Assert.Single(Directory.GetFiles(folder));
                Assert.Contains("Error! Could not parse Arguments!", console.ToString());

                Assert.Equal(1, Main(Path.Combine(folder, "missing.pdf")));
                Assert.Contains("missing.pdf", console.ToString());
            }
            finally
            {
                // Puts an auto-flushing writer back on standard output, so that later tests don't
                // write into this StringWriter.
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            }
        }
    }
}

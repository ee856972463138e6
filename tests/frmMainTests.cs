/*
 * Drives the main form through its own controls. It adds two PDFs, picks an output folder, turns
 * on image compression and clicks Compress. It then pumps messages until the background worker has
 * stopped and at least one modal dialog has been closed, or until one minute passes. Finally it
 * checks the output files and the state of the progress form.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class frmMainTests
    {
        [Fact]
        public void Compress_WritesEveryRowIntoTheChosenFolder()
        {
            TestPdf.ResetSettings();
            string folder = TestPdf.NewFolder();
            string output = Path.Combine(folder, "out");
            frmMain form = new frmMain();
            form.dtFiles.Rows.Add(TestPdf.Make(Path.Combine(folder, "a.pdf"), 2, image: true), "");
            form.dtFiles.Rows.Add(TestPdf.Make(Path.Combine(folder, "b.pdf"), 3), "");
            form.cboOutputFolder.Text = output;
            form.chkCompressImages.Checked = true;
            form.Show();

            // Closes the closing message box, so that nothing waits on it.
            List<Form> dialogs = new List<Form>();
            // Runs on the UI thread every 100 ms and closes each open modal form. It also records
            // each one, so the wait loop knows the closing message has appeared.
            Timer closer = new Timer { Interval = 100 };
            closer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    dialogs.Add(dialog);
                    dialog.Close();
                }
            };
            closer.Start();

            form.btnCompress.PerformClick();
            Stopwatch watch = Stopwatch.StartNew();
            // Both conditions are needed, because the worker can finish before its dialog shows.
            // The one-minute limit stops the test from hanging.
            while ((form.bwCompress.IsBusy || dialogs.Count == 0) && watch.Elapsed.TotalMinutes < 1)
                Application.DoEvents();
            closer.Stop();
            form.Close();

            Assert.Equal(new[] { "/DCTDecode" }, TestPdf.ImageFilters(Path.Combine(output, "a.pdf")));
            Assert.Equal(3, TestPdf.PageCount(Path.Combine(output, "b.pdf")));
            // A value of 2 matches the two rows that were added.
            Assert.Equal(2, frmProgress.Instance.pbProgress.Value);
            Assert.False(frmProgress.Instance.Visible);
        }
    }
}

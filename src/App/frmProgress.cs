using System;
using System.Drawing;
using System.Windows.Forms;
using App.Localization;

namespace App
{
    /// <summary>
    /// Shows the progress of a batch; its Cancel button stops PdfCompressor.
    /// </summary>
    public class frmProgress : Form
    {
        private static frmProgress instance;

        // Created on first use, so the command line needs no display until a dialog shows.
        public static frmProgress Instance
        {
            get
            {
                if (instance == null)
                    instance = new frmProgress();
                return instance;
            }
        }

        public ProgressBar pbProgress = new ProgressBar();

        public frmProgress()
        {
            Text = Localizer.Translate("Compressing");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 75);

            pbProgress.Bounds = new Rectangle(10, 10, 380, 20);
            Button btnCancel = new Button { Text = Localizer.Translate("Cancel"), Bounds = new Rectangle(315, 40, 75, 25) };
            btnCancel.Click += delegate { PdfCompressor.IsCancelled = true; };

            Controls.AddRange(new Control[] { pbProgress, btnCancel });
        }

        // PdfCompressor calls these from the worker thread.
        public void ShowForm()
        {
            if (InvokeRequired)
                Invoke(new MethodInvoker(ShowForm));
            else
                Show();
        }

        public void HideForm()
        {
            if (InvokeRequired)
                Invoke(new MethodInvoker(HideForm));
            else
                Hide();
        }
    }
}

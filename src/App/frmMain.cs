/*
 * Builds the main window in code and runs a batch on a background worker. btnAdd appends chosen
 * PDFs as rows with an empty password that can be edited in the grid. btnCompress copies the
 * option controls into private fields on the UI thread, resets and shows the shared progress form,
 * then starts bwCompress. DoWork passes those copies and the rows to
 * PdfCompressor.CompressDataTableToFolder, and RunWorkerCompleted hides the progress form and
 * reports cancellation, success or the returned error text.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using App.Localization;

namespace App
{
    /// <summary>
    /// The main window: a list of PDF files compressed on bwCompress by
    /// PdfCompressor.CompressDataTableToFolder.
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// Set by every constructor call, so it refers to the most recently built window.
        /// </summary>
        public static frmMain Instance;

        public BackgroundWorker bwCompress = new BackgroundWorker();
        /// <summary>
        /// Its columns, FILE1_FLD for the path and FILE2_FLD for the password, match the table
        /// Program builds, so both entry points hand PdfCompressor the same shape.
        /// </summary>
        public DataTable dtFiles = new DataTable();
        public DataGridView dgvFiles = new DataGridView();
        public ComboBox cboOutputFolder = new ComboBox();
        public CheckBox chkCompressImages = new CheckBox();
        public NumericUpDown nudImageQuality = new NumericUpDown();
        public CheckBox chkOverwriteOriginal = new CheckBox();
        public CheckBox chkKeepBackup = new CheckBox();
        public Button btnCompress = new Button();

        // Read on the UI thread before each run, used by bwCompress.
        private string outputFolder;
        private bool compressImages;
        private int imageQuality;
        private bool overwriteOriginal;
        private bool keepBackup;

        public frmMain()
        {
            Instance = this;
            Text = Localizer.Translate("Compress PDF Files");
            ClientSize = new Size(600, 400);

            dtFiles.Columns.Add("FILE1_FLD");
            dtFiles.Columns.Add("FILE2_FLD");
            dgvFiles.Bounds = new Rectangle(10, 10, 580, 250);
            dgvFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvFiles.AllowUserToAddRows = false;
            // Only the two declared columns show, bound by DataPropertyName; the path cell is
            // read-only while the password cell can be typed into for each file.
            dgvFiles.AutoGenerateColumns = false;
            dgvFiles.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "FILE1_FLD", HeaderText = Localizer.Translate("File"), ReadOnly = true, Width = 400 });
            dgvFiles.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "FILE2_FLD", HeaderText = Localizer.Translate("Password"), Width = 130 });
            dgvFiles.DataSource = dtFiles;

            Button btnAdd = new Button { Text = Localizer.Translate("Add"), Bounds = new Rectangle(10, 270, 100, 25) };
            btnAdd.Click += btnAdd_Click;

            Label lblOutputFolder = new Label { Text = Localizer.Translate("Output Folder"), Bounds = new Rectangle(10, 305, 100, 20) };
            cboOutputFolder.Bounds = new Rectangle(110, 302, 480, 20);
            // The box stays editable, so besides the two translated choices a folder path, or a
            // name after the SAME_SUBFOLDER slash, can be typed; its Text is what the run
            // receives.
            cboOutputFolder.Items.Add(Localizer.Translate("SAME"));
            cboOutputFolder.Items.Add(Localizer.Translate("SAME_SUBFOLDER") + "/");
            cboOutputFolder.SelectedIndex = 0;

            chkCompressImages.Text = Localizer.Translate("Compress images");
            chkCompressImages.Bounds = new Rectangle(10, 335, 130, 20);
            nudImageQuality.Bounds = new Rectangle(140, 335, 50, 20);
            nudImageQuality.Minimum = 0;
            nudImageQuality.Maximum = 100;
            // Seeded from AppModule.ImageQuality, 50 by default; the value must lie within 0 to
            // 100 or setting it throws.
            nudImageQuality.Value = AppModule.ImageQuality;
            chkOverwriteOriginal.Text = Localizer.Translate("Overwrite original");
            chkOverwriteOriginal.Bounds = new Rectangle(210, 335, 140, 20);
            chkKeepBackup.Text = Localizer.Translate("Keep backup");
            chkKeepBackup.Bounds = new Rectangle(360, 335, 120, 20);

            btnCompress.Text = Localizer.Translate("Compress");
            btnCompress.Bounds = new Rectangle(490, 365, 100, 25);
            btnCompress.Click += btnCompress_Click;

            Controls.AddRange(new Control[] { dgvFiles, btnAdd, lblOutputFolder, cboOutputFolder, chkCompressImages, nudImageQuality, chkOverwriteOriginal, chkKeepBackup, btnCompress });

            // Without this, ReportProgress on bwCompress throws InvalidOperationException.
            bwCompress.WorkerReportsProgress = true;
            bwCompress.DoWork += bwCompress_DoWork;
            bwCompress.ProgressChanged += bwCompress_ProgressChanged;
            bwCompress.RunWorkerCompleted += bwCompress_RunWorkerCompleted;
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Multiselect = true, Filter = "PDF (*.pdf)|*.pdf" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (string fileName in dialog.FileNames)
                        dtFiles.Rows.Add(fileName, "");
                }
            }
        }

        private void btnCompress_Click(object sender, EventArgs e)
        {
            // An empty list never starts the worker, so the progress form is not shown for
            // nothing.
            if (dtFiles.Rows.Count == 0)
            {
                AppModule.ShowMessage(Localizer.Translate("Please add PDF Files first!"));
                return;
            }

            // Text rather than SelectedItem, so a typed folder is taken as well.
            outputFolder = cboOutputFolder.Text;
            compressImages = chkCompressImages.Checked;
            imageQuality = (int)nudImageQuality.Value;
            overwriteOriginal = chkOverwriteOriginal.Checked;
            keepBackup = chkKeepBackup.Checked;

            // The bar counts files, not percent: it starts at 0 and allows one step per row, so a
            // three-file batch has Maximum 3.
            frmProgress.Instance.pbProgress.Value = 0;
            frmProgress.Instance.pbProgress.Maximum = dtFiles.Rows.Count;
            frmProgress.Instance.ShowForm();
            // Throws InvalidOperationException if the previous run is still busy.
            bwCompress.RunWorkerAsync();
        }

        private void bwCompress_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread and uses only the copied fields; the returned text, empty when
            // nothing went wrong, becomes e.Result.
            e.Result = PdfCompressor.CompressDataTableToFolder(dtFiles, outputFolder, compressImages, imageQuality, overwriteOriginal, keepBackup);
        }

        private void bwCompress_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Increment adds the reported value, so a report of 1 per finished file moves the bar
            // one file; nothing here scales it as a percentage.
            frmProgress.Instance.pbProgress.Increment(e.ProgressPercentage);
        }

        private void bwCompress_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread, so the form is hidden without a cross-thread call.
            frmProgress.Instance.HideForm();

            // Cancellation is checked first, so a cancelled run shows only the cancel message even
            // when error text came back.
            if (PdfCompressor.IsCancelled)
                AppModule.ShowMessage(Localizer.Translate("Operation Cancelled!"));
            else if ((string)e.Result == "")
                AppModule.ShowMessage(Localizer.Translate("Operation completed successfully!"));
            else
                AppModule.ShowMessage((string)e.Result);
        }
    }
}

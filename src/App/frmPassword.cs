/*
 * Modal password prompt built in code: it shows the file name, a masked text box and a checkbox.
 * OK and Cancel set DialogResult, so ShowDialog returns which one was pressed, and both inputs are
 * public fields that can be read once it returns.
 */
using System.Drawing;
using System.Windows.Forms;
using App.Localization;

namespace App
{
    /// <summary>
    /// Asks for the password of a protected PDF file.
    /// </summary>
    public class frmPassword : Form
    {
        public TextBox txtPassword = new TextBox();
        public CheckBox chkPassword = new CheckBox();

        public frmPassword(string fileName)
        {
            Text = Localizer.Translate("Password");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(400, 125);

            // AutoEllipsis trims a long path to fit the label's 380 pixels instead of wrapping it.
            Label lblFile = new Label { Text = fileName, Bounds = new Rectangle(10, 10, 380, 20), AutoEllipsis = true };
            txtPassword.Bounds = new Rectangle(10, 35, 380, 20);
            txtPassword.UseSystemPasswordChar = true;
            chkPassword.Text = Localizer.Translate("Use this password for the following files");
            chkPassword.Bounds = new Rectangle(10, 60, 380, 20);
            Button btnOK = new Button { Text = Localizer.Translate("OK"), Bounds = new Rectangle(230, 90, 75, 25), DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = Localizer.Translate("Cancel"), Bounds = new Rectangle(315, 90, 75, 25), DialogResult = DialogResult.Cancel };

            // Enter presses OK and Escape presses Cancel, each closing the dialog with its result.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lblFile, txtPassword, chkPassword, btnOK, btnCancel });
        }
    }
}

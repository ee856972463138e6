/*
 * Process-wide settings held in static fields with their defaults: Program sets them from
 * command-line switches, frmMain seeds its quality box from ImageQuality, and Program opens, fills
 * and closes LogWriter around one batch.
 */
using System.IO;
using System.Windows.Forms;

namespace App
{
    /// <summary>
    /// Settings that PdfCompressor.CompressDataTableFiles reads; the command line fills them.
    /// </summary>
    static class AppModule
    {
        public static StreamWriter LogWriter = null;
        public static string CmdOutputFolder = string.Empty;
        public static string OutputFilenamePattern = string.Empty;
        public static bool KeepOriginalFolder = false;
        public static bool OverwriteOriginal = false;
        public static bool KeepBackup = false;
        public static bool CompressImages = false;
        public static int ImageQuality = 50;

        public static void ShowMessage(string text)
        {
            MessageBox.Show(text);
        }
    }
}

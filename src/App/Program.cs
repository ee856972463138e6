/*
 * Entry point with two modes: no arguments start the main window, and any argument runs one batch
 * from the console instead. Each argument is either a switch that sets an AppModule field or a
 * local, or a path made absolute and queued. Queued paths become rows of a two-column DataTable,
 * each with the one password, for PdfCompressor.CompressDataTableFiles. The returned text is
 * printed and, with /log, appended to the log file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using App.Localization;

namespace App
{
    static class Program
    {
        /// <summary>
        /// With no arguments opens the main window; otherwise compresses the files named on the
        /// command line and exits with 0 when all went well, 1 when any failed, 2 for bad arguments.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Application.EnableVisualStyles();
                Application.Run(new frmMain());
                return 0;
            }

            List<string> files = new List<string>();
            string password = "";
            string logFile = null;
            foreach (string arg in args)
            {
                // A switch is "/" and a word, with ":" and its value after it; "/tmp/a.pdf" is a file.
                Match match = Regex.Match(arg, "^/([A-Za-z]+)(?::(.*))?$");
                if (!match.Success)
                {
                    // Relative paths resolve against the current directory at the moment of
                    // parsing.
                    files.Add(Path.GetFullPath(arg));
                    continue;
                }

                // Group 2 is empty when no ":" follows the word, so "/pattern" alone sets an empty
                // pattern; flag switches ignore any value given.
                string value = match.Groups[2].Value;
                switch (match.Groups[1].Value.ToLowerInvariant())
                {
                    case "outputfolder": AppModule.CmdOutputFolder = value; break;
                    case "pattern": AppModule.OutputFilenamePattern = value; break;
                    case "keeporiginalfolder": AppModule.KeepOriginalFolder = true; break;
                    case "overwrite": AppModule.OverwriteOriginal = true; break;
                    case "keepbackup": AppModule.KeepBackup = true; break;
                    case "compressimages": AppModule.CompressImages = true; break;
                    // Rows are built after the loop, so the last /password applies to every file,
                    // even files named before it.
                    case "password": password = value; break;
                    case "log": logFile = value; break;
                    case "imagequality":
                        // A missing or non-numeric value falls to the default case and exits with
                        // 2; no range is enforced, so "/imagequality:500" is accepted.
                        if (int.TryParse(value, out AppModule.ImageQuality))
                            break;
                        goto default;
                    default:
                        Console.WriteLine(Localizer.Translate("Error! Could not parse Arguments!") + " " + arg);
                        return 2;
                }
            }

            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("FILE1_FLD");
            dataTable.Columns.Add("FILE2_FLD");
            foreach (string file in files)
                dataTable.Rows.Add(file, password);

            // Opened for appending, so repeated runs add to one log.
            if (logFile != null)
                AppModule.LogWriter = new StreamWriter(logFile, true);

            string output = PdfCompressor.CompressDataTableFiles(dataTable);
            Console.Write(output);

            if (AppModule.LogWriter != null)
            {
                AppModule.LogWriter.Write(output);
                AppModule.LogWriter.Close();
                AppModule.LogWriter = null;
            }

            // Only emptiness counts: any returned text, even one line, gives exit code 1.
            return output == "" ? 0 : 1;
        }
    }
}

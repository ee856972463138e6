/*
 * Compresses PDF files with iTextSharp, either one at a time or in batches read from a DataTable
 * whose rows hold a source path in FILE1_FLD and a password in FILE2_FLD. Both batch methods work
 * out a target path for each row, one from a translated output-folder choice and the other from
 * AppModule settings, then pass the file to CompressPdfFile and join the messages it returns into
 * one string. CompressPdfFile opens the source, showing a password dialog when one is needed, can
 * re-encode images, rewrites the pages through a PdfStamper into a temporary file, then copies
 * them with PdfSmartCopy into the target and swaps that into place when overwriting. The static
 * IsCancelled flag is checked between steps, and CachedPassword carries a password from one file
 * to the next. Two instance methods run the same stamper pass on byte arrays.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

using System.Drawing.Imaging;
using System.Drawing;
using System.Data;

using _zalbeRio;

namespace App.Localization
{
    /// <summary>
    /// Apart from CompressPdfBytes and CompressPdfBytesNoDocCompression, every member is static, so
    /// the flags below are shared by all callers in the process.
    /// </summary>
    class PdfCompressor
    {
        public static string InputFolder = "";
        public static string OutputFolder = "";
        public static string TempFolder = "";
        public static string LogFileName = "";
        public static DateTime StartTime = DateTime.Now;
        public static DateTime LastUpdateTime = DateTime.Now;
        public static string CurrentFileName = "";
        public static bool IsProcessing = false;
        /// <summary>
        /// Checked by both row loops in CompressDataTableToFolder, by CompressPdfFile between its
        /// stages and pages, and by the image loops before each object; once it is true, work stops
        /// at the next check and whatever messages exist so far are returned.
        /// </summary>
        public static bool IsCancelled = false;

        /// <summary>
        /// Set only when the password dialog's checkbox is ticked. After that, a file whose row
        /// gives no password and fails to open is retried with this value without showing the
        /// dialog; if it fails again, the password is no longer empty, so the next pass shows the
        /// dialog.
        /// </summary>
        public static string CachedPassword = "";
        public static string LastError = "";

        /// <summary>
        /// Returns every per-file message joined together, or an empty string when all files
        /// succeed. It resets IsCancelled first, so a cancel left over from an earlier run does not
        /// stop this one.
        /// </summary>
        public static string CompressDataTableToFolder(DataTable dataTable, string outputFolder, bool compressImages, int imageQuality, bool overwriteOriginal, bool keepBackup)
        {
            string output = "";
            IsCancelled = false;
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                // A cancel found here returns the messages collected so far, and no progress is
                // reported for this row.
                if(IsCancelled == true)
                    return output;

                string targetFile = "";
                
                string sourceFile = dataTable.Rows[i]["FILE1_FLD"].ToString();
                string password = dataTable.Rows[i]["FILE2_FLD"].ToString();

                // The compare is against the translated word, so outputFolder must hold the same
                // localized text that the UI supplied. Example: C:\docs\a.pdf becomes
                // C:\docs\a.tmp, which is not the source, so the overwrite flag passed on below is
                // false.
                if (outputFolder.Trim() == Localizer.Translate("SAME"))
                {
                    string sourceFolder = Path.GetDirectoryName(sourceFile);
                    targetFile = Path.Combine(sourceFolder, Path.GetFileNameWithoutExtension(sourceFile) + ".tmp");
                }
                else
                {
                    // A value such as the translated SAME_SUBFOLDER followed by "/small" puts the
                    // output in a subfolder of each source's own folder. For C:\docs\a.pdf that
                    // gives C:\docs/small\a.pdf, and CompressPdfFile creates the folder if it is
                    // missing.
                    if(outputFolder.StartsWith(Localizer.Translate("SAME_SUBFOLDER") + "/"))
                    {
                        // cutPos is the length of the prefix including the slash, so the Substring
                        // below keeps only the subfolder name.
                        int cutPos = (Localizer.Translate("SAME_SUBFOLDER") + "/").Length;

                        string subDir = outputFolder.Substring(cutPos);

                        targetFile = Path.Combine(Path.GetDirectoryName(sourceFile) + 
                            "/" + subDir, Path.GetFileName(sourceFile));
                    }
                    else
                    {
                        // overwriteOriginal changes the path only in the chosen-folder case,
                        // and is passed on only where the target is the source.
                        if(overwriteOriginal == true)
                            targetFile = sourceFile;
                        else
                            targetFile = Path.Combine(outputFolder, Path.GetFileName(sourceFile));
                    }
                }

                // Exceptions that escape CompressPdfFile are appended as text, so one bad row does
                // not end the batch.
                try
                {
                    output += PdfCompressor.CompressPdfFile(
                        sourceFile, 
                        targetFile, 
                        password, 
                        compressImages, 
                        imageQuality, 
                        overwriteOriginal && targetFile == sourceFile, 
                        keepBackup);
                }
                catch (Exception ex)
                {
                    output = output + ex.Message + "\n";
                }
                
                // Runs after each row that was processed, whether it succeeded or threw.
                frmMain.Instance.bwCompress.ReportProgress(1);
            }

            return output;
        }

        /// <summary>
        /// Batch variant driven by AppModule settings instead of parameters. Unlike
        /// CompressDataTableToFolder, it does not reset or check IsCancelled between rows and does
        /// not report progress; cancelling only ends the file currently in CompressPdfFile.
        /// </summary>
        public static string CompressDataTableFiles(DataTable dataTable)
        {
            string output = "";

            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                // Logs each source path with a timestamp before the path is worked out, but only
                // when a log writer exists.
                if (AppModule.LogWriter != null)
                    AppModule.LogWriter.WriteLine("0----" + DateTime.Now.ToString() + " --> " + dataTable.Rows[i]["FILE1_FLD"].ToString());
                string targetFile = "";
                string sourceFile = dataTable.Rows[i]["FILE1_FLD"].ToString();
                string password = dataTable.Rows[i]["FILE2_FLD"].ToString();

                // Folder and name settings apply only when no command-line output folder is given.
                // Both branches write next to the source and differ only in the default extension:
                // a.pdf becomes a.tmp when KeepOriginalFolder is set and a.new when it is not.
                if (AppModule.CmdOutputFolder == string.Empty)
                {
                    string sourceFolder = Path.GetDirectoryName(sourceFile);
                    if (AppModule.KeepOriginalFolder == true)
                    {
                        if (AppModule.OutputFilenamePattern == string.Empty)
                        {
                            targetFile = Path.Combine(sourceFolder, Path.GetFileNameWithoutExtension(sourceFile) + ".tmp");
                        }
                        else
                        {
                            // Pattern example: "{Filename}_small{Ext}" for C:\docs\a.pdf gives
                            // C:\docs\a_small.pdf, because GetExtension includes the dot.
                            targetFile = Path.Combine(sourceFolder, 
                                AppModule.OutputFilenamePattern.Replace("{Filename}",Path.GetFileNameWithoutExtension(sourceFile)).Replace("{Ext}",Path.GetExtension(sourceFile)));
                        }
                    }
                    else
                    {
                        if (AppModule.OutputFilenamePattern == string.Empty)
                        {
                            targetFile = Path.Combine(sourceFolder, Path.GetFileNameWithoutExtension(sourceFile) + ".new");
                        }
                        else
                        {
                            targetFile = Path.Combine(sourceFolder, 
                                AppModule.OutputFilenamePattern.Replace("{Filename}",Path.GetFileNameWithoutExtension(sourceFile)).Replace("{Ext}",Path.GetExtension(sourceFile)));
                        }
                    }
                }

                // Runs after the folder rules, so overwriting replaces any path they chose.
                if (AppModule.OverwriteOriginal == true)
                    targetFile = sourceFile;

                // Runs last, so a command-line output folder wins over OverwriteOriginal. The
                // overwrite flag passed below is then true only if that folder is the source's own
                // folder.
                if (AppModule.CmdOutputFolder != string.Empty)
                    targetFile = Path.Combine(AppModule.CmdOutputFolder, Path.GetFileName(sourceFile));

                try
                {
                    output += PdfCompressor.CompressPdfFile(sourceFile, targetFile, password, AppModule.CompressImages, AppModule.ImageQuality, AppModule.OverwriteOriginal && targetFile == sourceFile, AppModule.KeepBackup);
                }
                catch (Exception ex)
                {
                    output = output + ex.Message + "\n";
                }
            }

            return output;
        }

        /// <summary>
        /// Returns an empty string on success, or translated error text ending in a newline. Most
        /// failures are turned into text instead of being thrown; the inner catch reports
        /// compression errors and the outer catch reports anything thrown outside it.
        /// </summary>
        public static string CompressPdfFile(string sourceFile, string targetFile, string password, bool compressImages, int imageQuality, bool overwriteOriginal, bool keepBackup)
        {
            string output = "";

            try
            {
                iTextSharp.text.pdf.PdfReader reader = null;
                string tempFile = "";
                string originalTarget = "";

                // Builds the target directory before the source is opened. A failure here returns
                // at once, so no temp file is left behind.
                if (!Directory.Exists(Path.GetDirectoryName(targetFile)))
                {
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                    }
                    catch (Exception ex)
                    {
                        output = output + Localizer.Translate("0 error creating the directory for the file") + " - " + sourceFile + "\n" + ex.Message + "\n";
                        return output;
                    }
                }

                try
                {
                    // Loops until the source opens. Each pass reopens the file because the stream
                    // is closed after a failed attempt. The loop ends only by break on success or
                    // by return when the dialog is cancelled, and errors other than a bad password
                    // go to the catch at 360.
                    while (true)
                    {
                        using (FileStream fileReader = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            try
                            {
                                // The password is turned into bytes with Encoding.Default. The
                                // reopen at 288 uses the same conversion, so both reads see the
                                // same bytes.
                                if (!string.IsNullOrEmpty(password))
                                    reader = new iTextSharp.text.pdf.PdfReader(fileReader, System.Text.Encoding.Default.GetBytes(password));
                                else
                                    reader = new iTextSharp.text.pdf.PdfReader(fileReader);

                                break;
                            }
                            catch (iTextSharp.text.pdf.BadPasswordException)
                            {
                                if (reader != null)
                                    reader.Close();

                                if (fileReader != null)
                                    fileReader.Close();

                                // The dialog is shown when this row already had a password that
                                // failed, or when no password is cached. Otherwise the cached
                                // password is tried first, with no prompt.
                                if (!string.IsNullOrEmpty(password) || string.IsNullOrEmpty(CachedPassword))
                                {
                                    // The progress form is hidden while the modal dialog is open
                                    // and shown again when it closes, whatever the user chose.
                                    frmProgress.Instance.HideForm();
                                    AppModule.ShowMessage("required,PDF file;protected,PDF file");
                                    
                                    frmPassword frmNew = new frmPassword(sourceFile);
                                    
                                    DialogResult diaRes = frmNew.ShowDialog();
                                    frmProgress.Instance.ShowForm();

                                    if (diaRes == DialogResult.OK)
                                    {
                                        password = frmNew.txtPassword.Text;

                                        if(frmNew.chkPassword.Checked == true)
                                            CachedPassword = password;
                                    }
                                    else
                                    {
                                        output = output + Localizer.Translate("0 enter correct password") + " - " + sourceFile;
                                        return output;
                                    }
                                }
                                else
                                {
                                    password = CachedPassword;
                                }
                            }
                        }
                    }


                    // In overwrite mode, output goes to a new file from GetTempFileName, so the
                    // source stays intact until the swap at 343 succeeds. originalTarget being
                    // non-empty is what marks this mode from here on.
                    if (overwriteOriginal == true)
                    {
                        originalTarget = targetFile;
                        targetFile = Path.GetTempFileName();
                    }

                    // Re-encoding changes the reader's objects in memory, so the stamper pass
                    // below writes out the new images.
                    if (compressImages == true)
                    {
                        PdfCompressor.ReencodeImagesInPlace(reader, imageQuality);
                    }

                    // Holds the stamper's output between the two passes and is deleted in the
                    // finally block. Example: a target of C:\docs\a.tmp gives C:\docs\a.tmp.tmp.
                    tempFile = targetFile + ".tmp";

                    if (IsCancelled == true)
                        return output;

                    using (MemoryStream msCompressed = new MemoryStream())
                    {
                        // VERSION_1_5 makes the output PDF 1.5, the version SetFullCompression needs for
                        // compressed object streams.
                        iTextSharp.text.pdf.PdfStamper stamper = new iTextSharp.text.pdf.PdfStamper(reader, msCompressed, iTextSharp.text.pdf.PdfWriter.VERSION_1_5);
                        
                        stamper.Writer.CompressionLevel = iTextSharp.text.pdf.PdfStream.BEST_COMPRESSION;
                        stamper.FormFlattening = true;
                        stamper.SetFullCompression();
                        
                        // Pages are numbered from 1, so with a total of NumberOfPages + 1 and a
                        // strict less-than, the loop runs from 1 to NumberOfPages.
                        int total = reader.NumberOfPages + 1;
                        for (int i = 1; i < total; i++)
                        {
                           
                            if (IsCancelled == true)
                            {
                                // Returning here leaves nothing on disk, because the stamper
                                // writes only to memory and the temp file is not yet created.
                                stamper.Close();
                                reader.Close();
                                return output;
                            }

                            // Writing back the same content marks it changed, so the stamper
                            // re-encodes it at BEST_COMPRESSION.
                            reader.SetPageContent(i, reader.GetPageContent(i));
                        }

                        stamper.SetFullCompression();
                        stamper.Close();
                        reader.Close();

                        // The stamper and reader are closed first, because closing the stamper is
                        // what writes the full document into the memory stream.
                        File.WriteAllBytes(tempFile, msCompressed.ToArray());
                    }

                    if (IsCancelled == true)
                        return output;

                    // Reopens the compressed copy with the same password. If that fails, a message
                    // is added but work goes on to the copy stage.
                    using (FileStream fileReader = new FileStream(tempFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(password))
                                reader = new iTextSharp.text.pdf.PdfReader(fileReader, System.Text.Encoding.Default.GetBytes(password));
                            else
                                reader = new iTextSharp.text.pdf.PdfReader(fileReader);
                        }
                        catch (Exception ex)
                        {
                            output = output + "error reading compressed file " + tempFile + "\n" + ex.Message + "\n";
                        }
                    }

                    // Second pass: every page of the compressed file is imported into a fresh
                    // document. PdfSmartCopy shares identical objects between pages, which can
                    // shrink files that repeat resources. FileMode.Create truncates any file
                    // already at the target.
                    using (FileStream fs = new FileStream(targetFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        iTextSharp.text.Document doc = new iTextSharp.text.Document();

                        iTextSharp.text.pdf.PdfSmartCopy cpy = new iTextSharp.text.pdf.PdfSmartCopy(doc, fs);
                        cpy.CompressionLevel = iTextSharp.text.pdf.PdfStream.BEST_COMPRESSION;
                        cpy.SetFullCompression();
                        
                        // free unused objects before adding the pages
                        try
                        {
                            // A failure to prune unused objects is ignored, and the pages are
                            // copied anyway.
                            reader.RemoveUnusedObjects();
                        }
                        catch { }

                        doc.Open();

                        // Unlike the stamper loop, this one uses an inclusive bound, which covers
                        // the same pages, 1 to NumberOfPages.
                        int total = reader.NumberOfPages;

                        // The target was opened with FileMode.Create, so a cancel here leaves a
                        // partial file at targetFile. In overwrite mode that is the temporary
                        // path, which the finally block deletes.
                        for (int i = 1; i <= total; i++)
                        {
                            if (IsCancelled == true)
                            {
                                reader.Close();
                                cpy.Close();
                                doc.Close();
                                return output;
                            }

                            cpy.AddPage(cpy.GetImportedPage(reader, i));
                        }

                        // FreeReader writes out what the copy still holds from this reader before
                        // the reader is closed, and only then are the copy and document closed.
                        cpy.FreeReader(reader);
                        reader.Close();
                        cpy.Close();
                        doc.Close();
                    }

                    if (IsCancelled == true)
                        return output;

                    // Swap for overwrite mode. With keepBackup, C:\docs\a.pdf is renamed to
                    // C:\docs\a.bak first. If a.bak already exists, File.Move throws, the catch
                    // reports it, and the finally block deletes the temp output because the
                    // original is still present.
                    if (originalTarget != string.Empty)
                    {
                        if (keepBackup == true)
                        {
                            string sourceFolder = Path.GetDirectoryName(originalTarget);
                            string backupFile = Path.Combine(sourceFolder, Path.GetFileNameWithoutExtension(originalTarget) + ".bak");
                           
                            File.Move(originalTarget, backupFile);
                        }
                        else
                        {
                            File.Delete(originalTarget);
                        }

                        // The new file takes the original's name only after the original has been
                        // moved or deleted, since File.Move fails if the destination exists.
                        File.Move(targetFile, originalTarget);
                    }
                }
                catch (Exception ex)
                {
                    output = output + Localizer.Translate("0 error compressing") + " - " + sourceFile + "\n" + ex.Message + "\n";
                }
                finally
                {
                    // Closes the reader on every path, including returns and exceptions from
                    // inside the try.
                    if (reader != null)
                    {
                        reader.Close();
                    }

                    // delete the temp file
                    if (File.Exists(tempFile))
                    {
                        try { File.Delete(tempFile); }
                        catch { }
                    }

                    // In overwrite mode, the temporary output of a run that stopped before the
                    // swap is deleted while the original is still in place.
                    if (originalTarget != string.Empty && targetFile != originalTarget && File.Exists(originalTarget))
                    {
                        try { File.Delete(targetFile); }
                        catch { }
                    }
                }
            }
            catch(Exception ex)
            {
                // Catches what the inner handler does not, such as a bad target path before the
                // first try or an exception raised in the finally block.
                output = output + Localizer.Translate("0 error reading") + " - " + sourceFile + "\n" + ex.Message + "\n";
            }

            return output;
        }

        /// <summary>
        /// Walks every cross-reference entry of the reader and re-encodes, in place, image XObjects
        /// whose single filter is JBIG2, JPX, CCITT fax or Flate. Any image it cannot decode or
        /// encode is silently left as it was.
        /// </summary>
        public static void CompressPdfImages(iTextSharp.text.pdf.PdfReader reader, long quality)
        {
            int count = reader.XrefSize;

            for (int s = 0; s < count; s++)
            {
                if (IsCancelled == true)
                    return;

                iTextSharp.text.pdf.PdfObject pdfObject = reader.GetPdfObject(s);
                // Only stream objects can hold images; empty slots and other objects are skipped.
                if (pdfObject == null || !pdfObject.IsStream())
                    continue;

                iTextSharp.text.pdf.PdfDictionary pdfDictionaryOrg = (iTextSharp.text.pdf.PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(pdfObject);
                iTextSharp.text.pdf.PdfName pdfName = (iTextSharp.text.pdf.PdfName)iTextSharp.text.pdf.PdfReader.GetPdfObject(pdfDictionaryOrg.Get(iTextSharp.text.pdf.PdfName.SUBTYPE));

                if (!iTextSharp.text.pdf.PdfName.IMAGE.Equals(pdfName))
                    continue;

                iTextSharp.text.pdf.PRStream prStream = (iTextSharp.text.pdf.PRStream)pdfObject;

                try
                {
                    iTextSharp.text.pdf.parser.PdfImageObject image = new iTextSharp.text.pdf.parser.PdfImageObject(prStream);

                    // The filter is cast to a single name. An image with a filter array makes the
                    // cast throw, and the empty catch at 469 then skips that image.
                    iTextSharp.text.pdf.PdfName filter = (iTextSharp.text.pdf.PdfName)image.Get(iTextSharp.text.pdf.PdfName.FILTER);
                    if (!iTextSharp.text.pdf.PdfName.JBIG2DECODE.Equals(filter) && !iTextSharp.text.pdf.PdfName.JPXDECODE.Equals(filter) && !iTextSharp.text.pdf.PdfName.CCITTFAXDECODE.Equals(filter) && !iTextSharp.text.pdf.PdfName.FLATEDECODE.Equals(filter))
                        continue;

                    // A null drawing image means System.Drawing could not build one from the
                    // stream, so the object is left unchanged.
                    Image img = image.GetDrawingImage();
                    if (img == null)
                        continue;

                    int width = img.Width;
                    int height = img.Height;
                    
                    try
                    {
                        // The image is copied into a Bitmap so it can be saved through a chosen
                        // encoder with a quality setting. The encoder is taken by position from
                        // the system's encoder list.
                        using (Bitmap image2 = new Bitmap(img))
                        {

                            ImageCodecInfo imageCodecInfo = ImageCodecInfo.GetImageEncoders()[1];

                            EncoderParameters parameters = new EncoderParameters(1);
                            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

                            using (MemoryStream ms = new MemoryStream())
                            {

                                image2.Save(ms, imageCodecInfo, parameters);
                                ms.Position = 0;

                                // The stream data ends up as the bytes from the second SetData,
                                // stored without further compression.
                                prStream.SetData(ms.ToArray());
                                prStream.SetData(ms.ToArray(), false, iTextSharp.text.pdf.PdfStream.BEST_COMPRESSION);

                                prStream.Put(iTextSharp.text.pdf.PdfName.TYPE, iTextSharp.text.pdf.PdfName.XOBJECT);
                                prStream.Put(iTextSharp.text.pdf.PdfName.SUBTYPE, iTextSharp.text.pdf.PdfName.IMAGE);

                                // The second Put replaces the first, so the stream is labelled
                                // DCTDecode.
                                prStream.Put(iTextSharp.text.pdf.PdfName.FILTER, filter);
                                prStream.Put(iTextSharp.text.pdf.PdfName.FILTER, iTextSharp.text.pdf.PdfName.DCTDECODE);

                                // The dictionary is rewritten to match the new data: the original
                                // pixel size, 8 bits per component and DeviceRGB.
                                prStream.Put(iTextSharp.text.pdf.PdfName.WIDTH, new iTextSharp.text.pdf.PdfNumber(width));
                                prStream.Put(iTextSharp.text.pdf.PdfName.HEIGHT, new iTextSharp.text.pdf.PdfNumber(height));

                                prStream.Put(iTextSharp.text.pdf.PdfName.BITSPERCOMPONENT, new iTextSharp.text.pdf.PdfNumber(8));
                                prStream.Put(iTextSharp.text.pdf.PdfName.COLORSPACE, iTextSharp.text.pdf.PdfName.DEVICERGB);
                            }
                        }
                    }
                    catch
                    {
                    }
                    img.Dispose();
                }
                catch
                {
                }
                finally
                {
                    // Runs for every image object, including ones skipped by continue or by a
                    // failed encode, because finally runs on every exit from the try.
                    reader.RemoveUnusedObjects();
                }
            }
        }

        /// <summary>
        /// Called by CompressPdfFile with the int quality widened to long. It does the same walk as
        /// CompressPdfImages, but re-encodes every decodable image whatever its filter.
        /// </summary>
        public static void ReencodeImagesInPlace(iTextSharp.text.pdf.PdfReader reader, long quality)
        {
            int count = reader.XrefSize;
            for (int s = 0; s < count; s++)
            {
                if (IsCancelled == true)
                    return;

                iTextSharp.text.pdf.PdfObject pdfObject = reader.GetPdfObject(s);
                if (pdfObject == null || !pdfObject.IsStream())
                    continue;

                iTextSharp.text.pdf.PdfDictionary pdfDictionaryOrg = (iTextSharp.text.pdf.PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(pdfObject);
                iTextSharp.text.pdf.PdfName pdfName = (iTextSharp.text.pdf.PdfName)iTextSharp.text.pdf.PdfReader.GetPdfObject(pdfDictionaryOrg.Get(iTextSharp.text.pdf.PdfName.SUBTYPE));

                if (!iTextSharp.text.pdf.PdfName.IMAGE.Equals(pdfName))
                    continue;

                iTextSharp.text.pdf.PRStream prStream = (iTextSharp.text.pdf.PRStream)pdfObject;

                try
                {
                    iTextSharp.text.pdf.parser.PdfImageObject image = new iTextSharp.text.pdf.parser.PdfImageObject(prStream);

                    iTextSharp.text.pdf.PdfName filter = (iTextSharp.text.pdf.PdfName)image.Get(iTextSharp.text.pdf.PdfName.FILTER);

                    Image img = image.GetDrawingImage();
                    if (img == null)
                        continue;

                    int width = img.Width;
                    int height = img.Height;
                    
                    try
                    {
                        using (Bitmap image2 = new Bitmap(img))
                        {
                            ImageCodecInfo imageCodecInfo = ImageCodecInfo.GetImageEncoders()[1];

                            EncoderParameters parameters = new EncoderParameters(1);
                            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

                            using (MemoryStream ms = new MemoryStream())
                            {
                                image2.Save(ms, imageCodecInfo, parameters);
                                ms.Position = 0;

                                // The stream is cleared before the new data is set, so only the
                                // encoded bytes remain.
                                prStream.Clear();
                                
                                prStream.SetData(ms.ToArray(), false, iTextSharp.text.pdf.PdfStream.BEST_COMPRESSION);

                                prStream.Put(iTextSharp.text.pdf.PdfName.TYPE, iTextSharp.text.pdf.PdfName.XOBJECT);
                                prStream.Put(iTextSharp.text.pdf.PdfName.SUBTYPE, iTextSharp.text.pdf.PdfName.IMAGE);

                                // As at 453, the second Put wins, so the filter is DCTDecode.
                                prStream.Put(iTextSharp.text.pdf.PdfName.FILTER, filter);
                                prStream.Put(iTextSharp.text.pdf.PdfName.FILTER, iTextSharp.text.pdf.PdfName.DCTDECODE);

                                prStream.Put(iTextSharp.text.pdf.PdfName.WIDTH, new iTextSharp.text.pdf.PdfNumber(width));
                                prStream.Put(iTextSharp.text.pdf.PdfName.HEIGHT, new iTextSharp.text.pdf.PdfNumber(height));

                                prStream.Put(iTextSharp.text.pdf.PdfName.BITSPERCOMPONENT, new iTextSharp.text.pdf.PdfNumber(8));
                                prStream.Put(iTextSharp.text.pdf.PdfName.COLORSPACE, iTextSharp.text.pdf.PdfName.DEVICERGB);
                            }
                        }
                    }
                    catch
                    {
                    }
                    img.Dispose();
                }
                catch
                {
                }
                finally
                {
                    reader.RemoveUnusedObjects();
                }
            }
        }
        
        /// <summary>
        /// The same stamper pass as CompressPdfFile, run on a byte array, without form flattening
        /// or the PdfSmartCopy stage. The using block disposes the stamper, which writes the
        /// output, before ToArray reads it.
        /// </summary>
        public byte[] CompressPdfBytes(byte[] pdfBytes)
        {
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(pdfBytes);
            using (MemoryStream ms = new MemoryStream())
            {            
                using (iTextSharp.text.pdf.PdfStamper stamper = new iTextSharp.text.pdf.PdfStamper(reader, ms, iTextSharp.text.pdf.PdfWriter.VERSION_1_5))
                {
                    stamper.Writer.CompressionLevel = iTextSharp.text.pdf.PdfStream.BEST_COMPRESSION;
                    // Loops over pages 1 to NumberOfPages, writing back each page's content so it
                    // is written again through the stamper.
                    int total = reader.NumberOfPages + 1;
                    for(int i = 1; i < total; i++)
                    {
                        reader.SetPageContent(i, reader.GetPageContent(i));
                    }
                    stamper.SetFullCompression();
                }
                return ms.ToArray();
            }
        }
        
        /// <summary>
        /// Rewrites every page through a stamper with the static Document.Compress switched off.
        /// The stamper is closed at the end of the using block while the flag is still false, so
        /// content streams are written uncompressed.
        /// </summary>
        public byte[] CompressPdfBytesNoDocCompression(byte[] pdfBytes)
        {
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(pdfBytes);
            using (MemoryStream ms = new MemoryStream())
            {
                using (iTextSharp.text.pdf.PdfStamper stamper = new iTextSharp.text.pdf.PdfStamper(reader, ms))
                {
                    // Document.Compress is static, so for as long as it is false it affects every
                    // iTextSharp write in the process, not only this one.
                    iTextSharp.text.Document.Compress = false;
                    int total = reader.NumberOfPages + 1;
                    for (int i = 1; i < total; i++)
                    {
                        reader.SetPageContent(i, reader.GetPageContent(i));
                    }
                }
                // Turns compression back on after the stamper has been disposed, so later writers
                // compress again.
                iTextSharp.text.Document.Compress = true;
                return ms.ToArray();
            }
        }
    }
}

/*
 * Runs the mbox conversion jobs started from the main window. Each of the four task methods walks
 * srcMboxFiles and srcFoldersList by the same index, stops before the next file once
 * exportCancelled is set, and passes each file to ReadFolderStructure with a ConvertBoxTypes code
 * for the target format. The Multi, MSG and Mbox tasks first rebuild the source tree under the
 * output folder and pass the deepest folder they built. The single-mbox task passes the output
 * folder itself and disposes mboxrdWriter after the loop. Every task then logs the outcome, calls
 * ResetControls, shows a summary box, and opens logreport.doc and the output folder in Explorer
 * when they exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Windows.Forms;

using Aspose.Email;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;

namespace MBOXConverterWizard
{
public partial class MainWindow : System.Windows.Forms.Form
{
    /// <summary>
    /// Performs MboxToMulti task
    /// </summary>
    void RunMboxtoMultiTask()
    {
        // The outer try covers the summary, logging and Explorer steps as well as the loop, so an
        // exception in any of them skips the steps after it and only shows its message.
        try
        {
            // dIndex is the length of the source folder path. Each file path is cut at dIndex + 1
            // below, which expects every entry in srcMboxFiles to begin with strSourceDirectory
            // and one separator. For C:\Mail\Export.mbx dIndex is 18.
            int dIndex = strSourceDirectory.Length;

            // srcMboxFiles and srcFoldersList are read at the same index, so they must hold
            // matching entries in the same order. If srcFoldersList is shorter, the error is
            // thrown inside the per-file try and reported for that file only.
            for (int iTemp1 = 0; iTemp1 < srcMboxFiles.Count; iTemp1++)
            {
                // Any exception for one entry is shown in a message box, and the loop moves on to
                // the next file.
                try
                {
                    // Cancellation is checked only here, at the start of each file. A cancel
                    // raised while ReadFolderStructure runs takes effect before the next file, and
                    // the summary is still shown.
                    if (exportCancelled == true)
                        break;

                    bool IsSubFile = false;

                    // A result of 1 from CheckMboxFile marks the file as a sub file, whose own
                    // name becomes an extra output folder below. A result of -1 resets the
                    // controls, but the entry is still processed. Any other value leaves IsSubFile
                    // false.
                    int retVal = CheckMboxFile(srcFoldersList[iTemp1]);
                    if (retVal == -1)
                        ResetControls();
                    else if (retVal == 1)
                        IsSubFile = true;

                    string dstFolderName = string.Empty;

                    // Only a path containing a backslash updates currentMailboxName. Otherwise the
                    // field keeps the value set for an earlier file.
                    Int32 index = srcMboxFiles[iTemp1].LastIndexOf('\\');

                    if (index != -1)
                    {

                        dstFolderName = srcMboxFiles[iTemp1].Substring(index + 1);
                        // currentMailboxName is a shared field set here, before
                        // ReadFolderStructure runs for this file, to the file name with its
                        // extension, e.g. Inbox.mbx.
                        currentMailboxName = dstFolderName;
                        index = dstFolderName.LastIndexOf('.');
                        if (index != -1)
                            dstFolderName = dstFolderName.Substring(0, index);

                    }

                    string strTempDir = string.Empty;
                    string strSrcDirName = string.Empty;

                    // The output root is named after the last segment of strSourceDirectory with
                    // .mbx removed. For example, output D:\Out and source C:\Mail\Export.mbx give
                    // D:\Out\Export.
                    index = strSourceDirectory.ToString().LastIndexOf('\\');
                    if (index != -1)
                    {
                        strSrcDirName = strSourceDirectory.ToString().Substring(index + 1);

                        // The length test keeps Substring in range and leaves a name of exactly
                        // .mbx unchanged. Replace then removes every .mbx in the name, not only
                        // the trailing one.
                        if (strSrcDirName.Length > 4)
                        {
                            string temp = strSrcDirName.Substring(strSrcDirName.Length - 4, 4);
                            if (temp == ".mbx")
                                strSrcDirName = strSrcDirName.Replace(".mbx", "");

                        }
                        strTempDir = strSrcDirName;

                        // A failure to create the root is swallowed. strTempDir still holds the
                        // joined path, so the steps below continue with that path.
                        try
                        {
                            strTempDir = outputPathTextBox.Text + "\\" + strTempDir;
                            if (!System.IO.Directory.Exists(strTempDir))
                            {
                                System.IO.DirectoryInfo dInfo1 = System.IO.Directory.CreateDirectory(strTempDir);
                            }

                        }
                        catch
                        {
                        }

                    }
                    else strTempDir = outputPathTextBox.Text;
                    // Gives the path of the file relative to the source folder.
                    // C:\Mail\Export.mbx\Inbox\Sub.mbx gives Inbox\Sub.mbx, and then Inbox\Sub
                    // once .mbx is removed. A path shorter than dIndex + 1 characters makes
                    // Substring throw, and the per-file catch reports it.
                    string strSubDir = srcMboxFiles[iTemp1].Substring(dIndex + 1);

                    if (strSubDir.Length > 4)
                    {
                        string temp = strSubDir.Substring(strSubDir.Length - 4, 4);
                        if (temp == ".mbx")
                            strSubDir = strSubDir.Replace(".mbx", "");

                    }
                    // The subfolder walk runs only when the source folder or the file path
                    // contains a backslash. Otherwise strTempDir stays at the root chosen above.
                    index = strSourceDirectory.ToString().LastIndexOf('\\');

                    if (index == -1)
                        index = srcMboxFiles[iTemp1].LastIndexOf('\\');

                    if (index != -1)
                    {
                        // Each pass takes the text before the first backslash as one folder level,
                        // appends it to strTempDir, creates it when missing, and then drops it and
                        // its separator from strSubDir. For Inbox\Sub, the first pass adds Inbox
                        // and leaves Sub.
                        while (true)
                        {
                            index = strSubDir.IndexOf('\\');

                            if (index != -1)
                            {
                                string tempSubDir = strSubDir.Substring(0, index);
                                if (!System.IO.Directory.Exists(strTempDir + '\\' + tempSubDir))
                                {
                                    strTempDir = strTempDir + '\\' + tempSubDir;
                                    System.IO.DirectoryInfo dInfo = System.IO.Directory.CreateDirectory(strTempDir);
                                }
                                else
                                {
                                    strTempDir = strTempDir + '\\' + tempSubDir;
                                }
                                strSubDir = strSubDir.Remove(0, index + 1);

                            }
                            else
                            {
                                // The last segment is the file's own name without .mbx. It is
                                // appended, and created if missing, only for a sub file. So
                                // Inbox\Sub ends at root\Inbox normally and at root\Inbox\Sub when
                                // CheckMboxFile returned 1.
                                string tempSubDir = strSubDir;
                                if (IsSubFile == true && (!System.IO.Directory.Exists(strTempDir + '\\' + tempSubDir)))
                                {
                                    strTempDir = strTempDir + '\\' + tempSubDir;
                                    System.IO.DirectoryInfo dInfo = System.IO.Directory.CreateDirectory(strTempDir);
                                }
                                else
                                {
                                    if (IsSubFile == true)
                                    {
                                        strTempDir = strTempDir + '\\' + tempSubDir;
                                    }
                                }
                                break;

                            }
                        }
                    }
                    // strTempDir now names the deepest folder built for this file. It is passed as
                    // the target, with the loop index, the MBOXtoMULTI code, the matching
                    // srcFoldersList entry and the full file path.
                    ReadFolderStructure(iTemp1, (int)ConvertBoxTypes.MBOXtoMULTI, null, strTempDir, srcFoldersList[iTemp1], "", null, null, null, srcMboxFiles[iTemp1]);

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            } //end for loop

            // The summary text depends only on exportCancelled, not on whether each file went
            // through without an error.
            string message = string.Empty;
            if (exportCancelled == true)
                message = "Conversion Canceled.";
            else
                message = "Conversion Performed.";

            message = message + "\n\nMessages converted are stored at:\n" + outputPathTextBox.Text.Trim();
            // Logging has its own try with an empty catch, so a failing WriteLogLine does not stop
            // the reset, the summary box or Explorer. A failure on the first log line also skips
            // the completion line.
            try
            {
                string log = "Target Location: " + outputPathTextBox.Text.Trim();
                WriteLogLine(log);


                if (exportCancelled == true)
                {
                    WriteLogLine("Task Completed - user canceled the task.");
                }
                else
                {
                    WriteLogLine("Task Completed");
                }


            }
            catch
            {
            }
            // This copy is kept untrimmed for the Directory.Exists check below, while the summary
            // and the log use the trimmed text.
            string targetSrc = outputPathTextBox.Text;

            // Controls are reset before the summary box appears, so they are already reset while
            // the box is open.
            ResetControls();
            System.Windows.Forms.DialogResult diaRes = MainWindow.TopMostMessageBox.Show(message, messageBoxTitle);
            // When ShowConversionSheet is set, this method only shows the notice. It then opens
            // logreport.doc if that file exists.
            if (ShowConversionSheet == true)
            {
                message = "Generating Conversion Result Document." + "\n\nPlease Wait. It may take some time." + "\n\nClick OK to continue";
                System.Windows.Forms.DialogResult diaRes1 = MainWindow.TopMostMessageBox.Show(message, messageBoxTitle);

            }

            // The report is looked for under strSourceDirectory, which can differ from the target
            // folder shown to the user.
            string pathToFile = strSourceDirectory + "\\logreport.doc";
            // Each Explorer window is started only for a path that exists at this point. The
            // report is opened before the output folder.
            if (System.IO.File.Exists(pathToFile))
            {
                System.Diagnostics.Process.Start("explorer.exe", pathToFile);

            }
            if (System.IO.Directory.Exists(targetSrc))
            {
                System.Diagnostics.Process.Start("explorer.exe", targetSrc);
            }
        }
        catch (Exception ex)
        {
            // Reached for errors outside the per-file try, such as a null strSourceDirectory when
            // dIndex is read. In that case, logging, the controls reset and the summary are all
            // skipped.
            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(ex.Message);

        }
    }

    /// <summary>
    /// Same steps as RunMboxtoMultiTask, but with the MBOXtoMSG code. The output folders built for
    /// a given source tree are the same as those built by the Multi task.
    /// </summary>
    void RunMboxtoMSGTask()
    {
        try
        {
            int dIndex = strSourceDirectory.Length;

            // Files are handled one at a time in list order, and each one finishes in
            // ReadFolderStructure before the cancel flag is read again.
            for (int iTemp1 = 0; iTemp1 < srcMboxFiles.Count; iTemp1++)
            {
                try
                {
                    if (exportCancelled == true)
                        break;

                    bool IsSubFile = false;

                    // A result of -1 only resets the controls. The loop still converts this entry
                    // and moves on to the next one.
                    int retVal = CheckMboxFile(srcFoldersList[iTemp1]);
                    if (retVal == -1)
                        ResetControls();
                    else if (retVal == 1)
                        IsSubFile = true;

                    string dstFolderName = string.Empty;

                    Int32 index = srcMboxFiles[iTemp1].LastIndexOf('\\');

                    if (index != -1)
                    {

                        dstFolderName = srcMboxFiles[iTemp1].Substring(index + 1);
                        currentMailboxName = dstFolderName;
                        index = dstFolderName.LastIndexOf('.');
                        if (index != -1)
                            dstFolderName = dstFolderName.Substring(0, index);

                    }

                    string strTempDir = string.Empty;
                    string strSrcDirName = string.Empty;

                    // If strSourceDirectory is just Export.mbx with no backslash, index is -1 and
                    // the output folder is used directly. The walk below then relies on the file
                    // path's last backslash instead.
                    index = strSourceDirectory.ToString().LastIndexOf('\\');
                    if (index != -1)
                    {
                        strSrcDirName = strSourceDirectory.ToString().Substring(index + 1);

                        if (strSrcDirName.Length > 4)
                        {
                            string temp = strSrcDirName.Substring(strSrcDirName.Length - 4, 4);
                            if (temp == ".mbx")
                                strSrcDirName = strSrcDirName.Replace(".mbx", "");

                        }
                        strTempDir = strSrcDirName;

                        try
                        {
                            strTempDir = outputPathTextBox.Text + "\\" + strTempDir;
                            if (!System.IO.Directory.Exists(strTempDir))
                            {
                                System.IO.DirectoryInfo dInfo1 = System.IO.Directory.CreateDirectory(strTempDir);
                            }

                        }
                        catch
                        {
                        }

                    }
                    else strTempDir = outputPathTextBox.Text;
                    // Every segment before the last backslash becomes one folder level under
                    // strTempDir, so a file two levels below the source folder yields two nested
                    // folders.
                    string strSubDir = srcMboxFiles[iTemp1].Substring(dIndex + 1);

                    if (strSubDir.Length > 4)
                    {
                        string temp = strSubDir.Substring(strSubDir.Length - 4, 4);
                        if (temp == ".mbx")
                            strSubDir = strSubDir.Replace(".mbx", "");

                    }
                    index = strSourceDirectory.ToString().LastIndexOf('\\');

                    if (index == -1)
                        index = srcMboxFiles[iTemp1].LastIndexOf('\\');

                    if (index != -1)
                    {
                        while (true)
                        {
                            index = strSubDir.IndexOf('\\');

                            if (index != -1)
                            {
                                string tempSubDir = strSubDir.Substring(0, index);

                                // Directory.CreateDirectory also creates any missing parent, so if
                                // creating the root failed above, it is created again here when
                                // the first level is added.
                                if (!System.IO.Directory.Exists(strTempDir + '\\' + tempSubDir))
                                {
                                    strTempDir = strTempDir + '\\' + tempSubDir;
                                    System.IO.DirectoryInfo dInfo = System.IO.Directory.CreateDirectory(strTempDir);
                                }
                                else
                                    strTempDir = strTempDir + '\\' + tempSubDir;

                                strSubDir = strSubDir.Remove(0, index + 1);

                            }
                            else
                            {
                                string tempSubDir = strSubDir;

                                // Without the sub-file flag the file name adds no level, so files
                                // in the same source folder share one target folder.
                                if (IsSubFile == true && (!System.IO.Directory.Exists(strTempDir + '\\' + tempSubDir)))
                                {
                                    strTempDir = strTempDir + '\\' + tempSubDir;
                                    System.IO.DirectoryInfo dInfo = System.IO.Directory.CreateDirectory(strTempDir);
                                }
                                else
                                {
                                    if (IsSubFile == true)
                                        strTempDir = strTempDir + '\\' + tempSubDir;
                                }
                                break;

                            }
                        }
                    }
                    // Passes the folder built above as the target for MSG output of this file.
                    ReadFolderStructure(iTemp1, (int)ConvertBoxTypes.MBOXtoMSG, null, strTempDir, srcFoldersList[iTemp1], "", null, null, null, srcMboxFiles[iTemp1]);

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            } //end for loop

            // Runs after the loop whether it ended by cancel or by reaching the last file.
            string message = string.Empty;
            if (exportCancelled == true)
                message = "Conversion Canceled.";
            else
                message = "Conversion Performed.";

            message = message + "\n\nMessages converted are stored at:\n" + outputPathTextBox.Text.Trim();
            try
            {
                string log = "Target Location: " + outputPathTextBox.Text.Trim();
                WriteLogLine(log);


                if (exportCancelled == true)
                {
                    WriteLogLine("Task Completed - user canceled the task.");
                }
                else
                {
                    WriteLogLine("Task Completed");
                }


            }
            catch
            {
            }
            string targetSrc = outputPathTextBox.Text;

            ResetControls();
            System.Windows.Forms.DialogResult diaRes = MainWindow.TopMostMessageBox.Show(message, messageBoxTitle);
            if (ShowConversionSheet == true)
            {
                message = "Generating Conversion Result Document." + "\n\nPlease Wait. It may take some time." + "\n\nClick OK to continue";
                System.Windows.Forms.DialogResult diaRes1 = MainWindow.TopMostMessageBox.Show(message, messageBoxTitle);

            }

            // The report is taken from the source folder, not from the folder typed in
            // outputPathTextBox.
            string pathToFile = strSourceDirectory + "\\logreport.doc";
            if (System.IO.File.Exists(pathToFile))
            {
                System.Diagnostics.Process.Start("explorer.exe", pathToFile);

            }
            if (System.IO.Directory.Exists(targetSrc))
            {
                System.Diagnostics.Process.Start("explorer.exe", targetSrc);
            }
        }
        catch (Exception ex)
        {
            // Errors outside the per-file try end the task here. Any step after the failing one,
            // including ResetControls, does not run.
            System.Windows.Forms.MessageBox.Show(ex.Message);

        }
    }
    /// <summary>
    /// Same steps as RunMboxtoMultiTask, but with the MBOXtoMBOX code. Each source file gets its
    /// own target folder in the mirrored tree, unlike RunMboxtoSingleMboxTask, which uses the
    /// output folder for every file.
    /// </summary>
    void RunMboxtoMboxTask()
    {
        try
        {

            // Read before the loop, so strSourceDirectory must not be null and must stay the same
            // for the whole task.
            int dIndex = strSourceDirectory.Length;

            for (int iTemp1 = 0; iTemp1 < srcMboxFiles.Count; iTemp1++)
            {
                try
                {
                    if (exportCancelled == true)
                        break;

                    bool IsSubFile = false;

                    // CheckMboxFile is given the srcFoldersList entry, not the file path. Its
                    // result only decides IsSubFile and whether the controls are reset.
                    int retVal = CheckMboxFile(srcFoldersList[iTemp1]);
                    if (retVal == -1)
                        ResetControls();
                    else if (retVal == 1)
                        IsSubFile = true;

                    string dstFolderName = string.Empty;

                    Int32 index = srcMboxFiles[iTemp1].LastIndexOf('\\');

                    if (index != -1)
                    {

                        dstFolderName = srcMboxFiles[iTemp1].Substring(index + 1);
                        currentMailboxName = dstFolderName;
                        index = dstFolderName.LastIndexOf('.');
                        if (index != -1)
                            dstFolderName = dstFolderName.Substring(0, index);

                    }

                    string strTempDir = string.Empty;
                    string strSrcDirName = string.Empty;

                    // Example root: output D:\Out and source C:\Data\Work.mbx give D:\Out\Work.
                    // The source folder C:\Data\Work gives the same name unchanged.
                    index = strSourceDirectory.ToString().LastIndexOf('\\');
                    if (index != -1)
                    {
                        strSrcDirName = strSourceDirectory.ToString().Substring(index + 1);

                        if (strSrcDirName.Length > 4)
                        {
                            string temp = strSrcDirName.Substring(strSrcDirName.Length - 4, 4);
                            if (temp == ".mbx")
                                strSrcDirName = strSrcDirName.Replace(".mbx", "");

                        }
                        strTempDir = strSrcDirName;

                        try
                        {
                            strTempDir = outputPathTextBox.Text + "\\" + strTempDir;
                            if (!System.IO.Directory.Exists(strTempDir))
                            {
                                System.IO.DirectoryInfo dInfo1 = System.IO.Directory.CreateDirectory(strTempDir);
                            }

                        }
                        catch
                        {
                        }

                    }
                    else strTempDir = outputPathTextBox.Text;
                    // Relative part after the source folder and its separator, with .mbx removed
                    // when the last four characters are .mbx.
                    string strSubDir = srcMboxFiles[iTemp1].Substring(dIndex + 1);

                    if (strSubDir.Length > 4)
                    {
                        string temp = strSubDir.Substring(strSubDir.Length - 4, 4);
                        if (temp == ".mbx")
                            strSubDir = strSubDir.Replace(".mbx", "");

                    }
                    index = strSourceDirectory.ToString().LastIndexOf('\\');

                    if (index == -1)
                        index = srcMboxFiles[iTemp1].LastIndexOf('\\');

                    if (index != -1)
                    {
                        while (true)
                        {
                            // The loop ends only in the else branch, when no backslash is left.
                            // Each pass removes at least one character, so it always ends.
                            index = strSubDir.IndexOf('\\');

                            if (index != -1)
                            {
                                string tempSubDir = strSubDir.Substring(0, index);
                                if (!System.IO.Directory.Exists(strTempDir + '\\' + tempSubDir))
                                {
                                    strTempDir = strTempDir + '\\' + tempSubDir;
                                    System.IO.DirectoryInfo dInfo = System.IO.Directory.CreateDirectory(strTempDir);
                                }
                                else strTempDir = strTempDir + '\\' + tempSubDir;
                                strSubDir = strSubDir.Remove(0, index + 1);

                            }
                            else
                            {
                                string tempSubDir = strSubDir;
                                // When the sub-file folder already exists, the else branch still
                                // appends it. Only the CreateDirectory call is skipped.
                                if (IsSubFile == true && (!System.IO.Directory.Exists(strTempDir + '\\' + tempSubDir)))
                                {
                                    strTempDir = strTempDir + '\\' + tempSubDir;
                                    System.IO.DirectoryInfo dInfo = System.IO.Directory.CreateDirectory(strTempDir);
                                }
                                else
                                {
                                    if (IsSubFile == true)
                                    {
                                        strTempDir = strTempDir + '\\' + tempSubDir;
                                    }
                                }
                                break;

                            }
                        }
                    }
                    // Passes the mirrored folder as the target for mbox output of this file.
                    ReadFolderStructure(iTemp1, (int)ConvertBoxTypes.MBOXtoMBOX, null, strTempDir, srcFoldersList[iTemp1], "", null, null, null, srcMboxFiles[iTemp1]);

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            } //end for loop

            // The summary and the two log lines below follow the same order as in the other tasks.
            string message = string.Empty;
            if (exportCancelled == true)
                message = "Conversion Canceled.";
            else
                message = "Conversion Performed.";

            message = message + "\n\nMessages converted are stored at:\n" + outputPathTextBox.Text.Trim();
            try
            {
                string log = "Target Location: " + outputPathTextBox.Text.Trim();
                WriteLogLine(log);


                if (exportCancelled == true)
                {
                    WriteLogLine("Task Completed - user canceled the task.");
                }
                else
                {
                    WriteLogLine("Task Completed");
                }


            }
            catch
            {
            }
            string targetSrc = outputPathTextBox.Text;

            ResetControls();
            // The second box below appears only after this one is closed if TopMostMessageBox.Show
            // waits for the user.
            System.Windows.Forms.DialogResult diaRes = MainWindow.TopMostMessageBox.Show(message, messageBoxTitle);
            if (ShowConversionSheet == true)
            {
                message = "Generating Conversion Result Document." + "\n\nPlease Wait. It may take some time." + "\n\nClick OK to continue";
                System.Windows.Forms.DialogResult diaRes1 = MainWindow.TopMostMessageBox.Show(message, messageBoxTitle);

            }

            // Looks for the report in the source folder and opens it with Explorer when present.
            string pathToFile = strSourceDirectory + "\\logreport.doc";
            if (System.IO.File.Exists(pathToFile))
            {
                System.Diagnostics.Process.Start("explorer.exe", pathToFile);

            }
            if (System.IO.Directory.Exists(targetSrc))
            {
                System.Diagnostics.Process.Start("explorer.exe", targetSrc);
            }
        }
        catch (Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(ex.Message);

        }
    }

    /// <summary>
    /// Sends every file to the output folder itself with the MBOXtoSINGLEMBOX code, without
    /// mirroring the source tree. strSourceDirectory is read only for the report lookup after the
    /// loop.
    /// </summary>
    void RunMboxtoSingleMboxTask()
    {
        try
        {
            // Unlike the other tasks, no relative path is cut here, so entries need not begin with
            // strSourceDirectory.
            for (int iTemp1 = 0; iTemp1 < srcMboxFiles.Count; iTemp1++)
            {
                try
                {
                    // A cancel stops before the next file. The writer disposal below still runs
                    // because the loop exits normally.
                    if (exportCancelled == true)
                        break;

                    bool IsSubFile = false;

                    // A result of -1 resets the controls, but the entry is still passed to
                    // ReadFolderStructure.
                    int retVal = CheckMboxFile(srcFoldersList[iTemp1]);
                    if (retVal == -1)
                        ResetControls();
                    else if (retVal == 1)
                        IsSubFile = true;

                    string dstFolderName = string.Empty;

                    Int32 index = srcMboxFiles[iTemp1].LastIndexOf('\\');

                    if (index != -1)
                    {

                        dstFolderName = srcMboxFiles[iTemp1].Substring(index + 1);
                        currentMailboxName = dstFolderName;
                        index = dstFolderName.LastIndexOf('.');
                        if (index != -1)
                            dstFolderName = dstFolderName.Substring(0, index);

                    }

                    // Every file gets the same untrimmed output path as its target. Only the
                    // index, the folder entry and the file path differ between calls.
                    string strTempDir = outputPathTextBox.Text;
                    ReadFolderStructure(iTemp1, (int)ConvertBoxTypes.MBOXtoSINGLEMBOX, null, strTempDir, srcFoldersList[iTemp1], "", null, null, null, srcMboxFiles[iTemp1]);

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            } //end for loop

            // mboxrdWriter is a field that this method does not create. It is disposed once, after
            // the last file or a cancel and before the summary, and a null writer is skipped.
            if (mboxrdWriter != null)
                mboxrdWriter.Dispose();

            string message = string.Empty;
            if (exportCancelled == true)
                message = "Conversion Canceled.";
            else
                message = "Conversion Performed.";

            // The summary names the trimmed output folder as the place where the single result is
            // stored.
            message = message + "\n\nMessages converted are stored at:\n" + outputPathTextBox.Text.Trim();
            try
            {
                string log = "Target Location: " + outputPathTextBox.Text.Trim();
                WriteLogLine(log);

                if (exportCancelled == true)
                {
                    WriteLogLine("Task Completed - user canceled the task.");
                }
                else
                {
                    WriteLogLine("Task Completed");
                }

            }
            catch
            {
            }
            string targetSrc = outputPathTextBox.Text;

            // Controls are reset before the summary box is shown, as in the other tasks.
            ResetControls();
            System.Windows.Forms.DialogResult diaRes = MainWindow.TopMostMessageBox.Show(message, messageBoxTitle);
            if (ShowConversionSheet == true)
            {
                message = "Generating Conversion Result Document." + "\n\nPlease Wait. It may take some time." + "\n\nClick OK to continue";
                MainWindow.TopMostMessageBox.Show(message, messageBoxTitle);
            }

            // The report is looked for under strSourceDirectory, not the merge target.
            string pathToFile = strSourceDirectory + "\\logreport.doc";
            // The report is opened first, then the output folder, each only if it exists.
            if (System.IO.File.Exists(pathToFile))
            {
                System.Diagnostics.Process.Start("explorer.exe", pathToFile);
            }
            if (System.IO.Directory.Exists(targetSrc))
            {
                System.Diagnostics.Process.Start("explorer.exe", targetSrc);
            }
        }
        catch (Exception ex)
        {
            // Errors outside the per-file try, including one thrown by Dispose, end the task here
            // without the log lines or the summary.
            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(ex.Message);
        }
    }

}

}

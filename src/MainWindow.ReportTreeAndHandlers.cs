/*
 * Mirrors a source tree of mailbox files into the output folder and passes each entry to
 * ReadFolderStructure, in one of two layouts: plain nested folders, or nested folders whose names
 * carry the Mbox format's description as a suffix, with an MboxrdStorageWriter started for new
 * mailbox files. Both conversions walk srcMboxFiles and srcFoldersList by the same index and check
 * exportCancelled before each entry. After the loop they reset the controls, show a summary, and
 * open ConversionReport.csv and the output folder in Explorer when these exist. The second layout
 * shares the mboxWriterPath and mboxrdWriter fields with ReadFolderStructure, and the shown code
 * keeps at most one writer open. The form handlers block closing while workerThread is set, pick
 * the output path, add tree nodes, and test whether a file looks like a mailbox, unpacking gzip
 * input into workingFolder first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Storage.Mbox;

namespace MBOXConverterWizard
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Scratch folder. IsMailboxFile unpacks gzip input here as Test.mb.tmp, and a confirmed
        /// exit deletes the folder recursively.
        /// </summary>
        private string workingFolder;

        /// <summary>
        /// Builds one output folder chain per source mailbox under the output path plus the source
        /// folder's last name, then passes that folder to ReadFolderStructure. Afterwards it writes
        /// closing log lines and shows the summary.
        /// </summary>
        private void ConvertToEmlWithReport()
        {
            try
            {
                // Used to cut the source-relative part out of each file path, so every
                // srcMboxFiles entry is expected to start with strSourceDirectory followed by one
                // separator character.
                int intDirStLength = strSourceDirectory.Length;
                // srcFoldersList is read with the same index as srcMboxFiles, so it must hold at
                // least as many entries.
                for (int i = 0; i < srcMboxFiles.Count; i++)
                {
                    // The flag is read before each entry. A cancel raised while
                    // ReadFolderStructure is running takes effect at the next entry.
                    if (exportCancelled)
                    {
                        break;
                    }
                    try
                    {
                        Boolean bIsFldr = false;
                        // A result of 1 marks the entry as a folder, which makes the last path
                        // segment an output folder below. A result of -1 resets the controls.
                        int mboxCheck = CheckMboxFile(srcFoldersList[i]);
                        if (mboxCheck == (-1))
                        {
                            ResetControls();
                        }
                        else if (mboxCheck == (1))
                        {
                            bIsFldr = true;
                        }
                        //--------------------------------------------
                        string mboxParentFolderName = string.Empty;
                        // The file name after the last backslash becomes currentMailboxName;
                        // mboxParentFolderName gets the same name cut at its last dot, e.g.
                        // Inbox.old gives Inbox.
                        int k = srcMboxFiles[i].LastIndexOf('\\');
                        if (k != -1)
                        {
                            mboxParentFolderName = srcMboxFiles[i].Substring(k + 1);
                            currentMailboxName = mboxParentFolderName;
                            k = mboxParentFolderName.LastIndexOf('.');
                            if (k != -1)
                                mboxParentFolderName = mboxParentFolderName.Substring(0, k);
                        }
                        //---------------------- Make Top Folder ------------------------
                        string folderCreatePath = string.Empty;
                        string tmpDirName = string.Empty;
                        // The top output folder takes the source directory's last segment. If that
                        // segment is longer than four characters and ends with the Mbox
                        // description, every occurrence of that text is removed. For example,
                        // source C:\In\Mail and output D:\Out give D:\Out\Mail.
                        k = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (k != -1)
                        {
                            tmpDirName = strSourceDirectory.ToString().Substring(k + 1);

                            if (tmpDirName.Length > 4)
                            {
                                string tt = tmpDirName.Substring(tmpDirName.Length - 4, 4);
                                if (tt == Aspose.Email.MailStorageFormat.Mbox.GetDescription())
                                    tmpDirName = tmpDirName.Replace(Aspose.Email.MailStorageFormat.Mbox.GetDescription(), "");
                            }
                            folderCreatePath = tmpDirName;
                            // A failed create is ignored, and folderCreatePath is still used as
                            // the base for the subfolders.
                            try
                            {
                                folderCreatePath = outputPathTextBox.Text + '\\' + folderCreatePath;
                                if (!System.IO.Directory.Exists(folderCreatePath))
                                {
                                    DirectoryInfo DirInfo = Directory.CreateDirectory(folderCreatePath);
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // Without a backslash in the source directory, entries go straight
                            // into the output path.
                            folderCreatePath = outputPathTextBox.Text;
                        }
                        //---------------------------------------------
                        string strChildFldr = srcMboxFiles[i].Substring(intDirStLength + 1);
                        if (strChildFldr.Length > 4)
                        {
                            string sext = strChildFldr.Substring(strChildFldr.Length - 4, 4);
                            if (sext == Aspose.Email.MailStorageFormat.Mbox.GetDescription())
                                strChildFldr = strChildFldr.Substring(0, strChildFldr.Length - 4);
                        }
                        // k only gates the segment walk here: it runs when the source directory or
                        // the file path contains a backslash.
                        k = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (k == -1)
                            k = srcMboxFiles[i].LastIndexOf('\\');
                        if (k != -1)
                        {
                            // Each leading segment is appended to folderCreatePath and created if
                            // missing. In the example, Work yields D:\Out\Mail\Work and leaves
                            // Inbox.
                            while ((k = strChildFldr.IndexOf('\\')) != -1)
                            {
                                string sFoldername = strChildFldr.Substring(0, k);
                                if (!System.IO.Directory.Exists(folderCreatePath + '\\' + sFoldername))
                                {
                                    folderCreatePath = folderCreatePath + '\\' + sFoldername;
                                    DirectoryInfo DirInfo = Directory.CreateDirectory(folderCreatePath);
                                }
                                else
                                    folderCreatePath = folderCreatePath + '\\' + sFoldername;

                                strChildFldr = strChildFldr.Remove(0, k + 1);
                            }
                            // The last segment becomes its own folder only for folder entries.
                            // Otherwise folderCreatePath stays at the parent folder.
                            string sFname = strChildFldr;
                            if (bIsFldr && System.IO.Directory.Exists(folderCreatePath + '\\' + sFname))
                            {
                                folderCreatePath = folderCreatePath + '\\' + sFname;
                            }
                            else if (bIsFldr == true)
                            {
                                folderCreatePath = folderCreatePath + '\\' + sFname;
                                DirectoryInfo DirInfo = Directory.CreateDirectory(folderCreatePath);
                            }
                        }
                        // Any exception for one entry is shown by the catch below, and the loop
                        // continues with the next entry.
                        ReadFolderStructure(i, 3, null, folderCreatePath, srcFoldersList[i], "", null, null, null, srcMboxFiles[i]);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }

                // The summary states cancel or success, followed by the trimmed output path.
                string sMsg = "";
                if (exportCancelled)
                {
                    sMsg = "Conversion Canceled!";
                }
                else
                {
                    sMsg = "Conversion Completed Successfully!";
                }
                sMsg += "  " + outputPathTextBox.Text.Trim();
                // Failures while logging are ignored, so the summary and Explorer steps still run.
                try
                {

                    string tmpDirName = "Destination Folder: " + outputPathTextBox.Text.Trim();
                    WriteLogLine(tmpDirName);
                    if (exportCancelled)
                    {
                        WriteLogLine(Environment.NewLine + "Conversion Process Aborted.");
                    }
                    else
                    {
                        WriteLogLine(Environment.NewLine + "Conversion Process Completed Successfully.");
                    }
                }
                catch
                {
                }
                string openDirec = outputPathTextBox.Text;

                // The controls are reset before the summary box. The follow-up notice appears only
                // when showFollowUpNotice is set.
                ResetControls();
                DialogResult result1 = MainWindow.TopMostMessageBox.Show(sMsg, messageBoxTitle);
                if (showFollowUpNotice)
                {
                    string msg = "Estimated lost email count";
                    DialogResult result2 = MainWindow.TopMostMessageBox.Show(msg, messageBoxTitle);
                }

                // The report is looked for in the source directory, not the output folder, and is
                // passed to Explorer as its argument.
                string xFileName = strSourceDirectory + "\\ConversionReport.csv";
                if (System.IO.File.Exists(xFileName))
                {
                    System.Diagnostics.Process.Start("Explorer.exe", xFileName);
                }
                if (System.IO.Directory.Exists(openDirec))
                {
                    System.Diagnostics.Process.Start("Explorer.exe", openDirec);
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-entry try, including those in the summary
                // steps, and shows their message.
                DialogResult result;
                result = MessageBox.Show(ex.Message);
            }
        }

        //-------------------------------------------------------------
        private void ConvertToThunderbirdMboxTree()
        {
            try
            {
                // Builds the suffixed folder layout and starts a writer for each new mailbox file,
                // then calls ReadFolderStructure with an empty output path. The target is left in
                // the mboxWriterPath and mboxrdWriter fields.
                int intDirStLength = strSourceDirectory.Length;
                string tempString = string.Empty;
                // tempString and stren are scratch values for the long-path fallback and are
                // reused across entries.
                int stren = 0;
                for (int i = 0; i < srcMboxFiles.Count; i++)
                {
                    try
                    {
                        // The cancel check sits inside the per-entry try. A break here still leads
                        // to the writer disposal and the summary after the loop.
                        if (exportCancelled)
                        {
                            break;
                        }
                        Boolean bIsFldr = false;
                        int mboxCheck = CheckMboxFile(srcFoldersList[i]);
                        if (mboxCheck == (-1))
                        {
                            ResetControls();
                        }
                        else if (mboxCheck == (1))
                        {
                            bIsFldr = true;
                        }
                        //-------------------- Main Folder---------------
                        string mboxParentFolderName = string.Empty;
                        string mboxTmpFolderName = string.Empty;
                        // With source C:\In\Mail and output D:\Out, this creates the folder
                        // D:\Out\Mail plus the Mbox suffix and an empty file D:\Out\Mail beside
                        // it.
                        int k = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (k != -1)
                        {
                            mboxTmpFolderName = strSourceDirectory.ToString().Substring(k + 1);

                            mboxParentFolderName = mboxTmpFolderName;

                            string tpath = "";
                            try
                            {
                                tpath = outputPathTextBox.Text + '\\' + mboxParentFolderName;
                                // Only the last four characters of the joined path are compared,
                                // so a name that already ends with the suffix does not get it
                                // twice.
                                tpath = tpath.Substring(tpath.Length - 4);
                                if (tpath == Aspose.Email.MailStorageFormat.Mbox.GetDescription())
                                    mboxParentFolderName = outputPathTextBox.Text + '\\' + mboxParentFolderName;
                                else
                                    mboxParentFolderName = outputPathTextBox.Text + '\\' + mboxParentFolderName + Aspose.Email.MailStorageFormat.Mbox.GetDescription();

                                // The empty file is created only when the folder is new.
                                // mboxWriterPath then names that file, but no writer is opened for
                                // it here. Errors in this block are ignored.
                                if (!System.IO.Directory.Exists(mboxParentFolderName))
                                {
                                    DirectoryInfo DirInfo = Directory.CreateDirectory(mboxParentFolderName);
                                    mboxWriterPath = outputPathTextBox.Text + '\\' + mboxTmpFolderName;
                                    FileStream emptyMboxFile = File.Create(mboxWriterPath);
                                    emptyMboxFile.Close();
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                            mboxParentFolderName = outputPathTextBox.Text;
                        //------------- Other Sub Folders -------
                        string remainingStr = string.Empty;
                        try
                        {
                            // Gives the path relative to the source directory, with its trailing
                            // five-character Mime description removed. Replace removes every
                            // occurrence of that text, not only the trailing one. If the file path
                            // is not longer than the source directory, Substring throws and the
                            // string becomes empty, so no subfolders are built.
                            remainingStr = srcMboxFiles[i].Substring(intDirStLength + 1);
                            if (remainingStr.Length > 5)
                            {
                                string sext = remainingStr.Substring(remainingStr.Length - 5, 5);
                                if (sext == Aspose.Email.MailStorageFormat.Mime.GetDescription())
                                    remainingStr = remainingStr.Replace(Aspose.Email.MailStorageFormat.Mime.GetDescription(), "");
                            }
                        }
                        catch
                        {
                            remainingStr = string.Empty;
                        }
                        // Subfolders are walked only when the source directory contains a
                        // backslash.
                        k = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (k != -1)
                        {
                            while ((k = remainingStr.IndexOf('\\')) != -1)
                            {
                                string subfolder = remainingStr.Substring(0, k);

                                // The existence check uses the plain subfolder name. When it finds
                                // the folder, the parent path advances without the suffix.
                                if (!System.IO.Directory.Exists(mboxParentFolderName + '\\' + subfolder))
                                {
                                    // Keeps the parent path from before this step, so the
                                    // long-path fallback can rebuild from it.
                                    string FolderCreatePath = mboxParentFolderName;
                                    // The mailbox file path is the current parent path with the
                                    // Mime description and the subfolder name appended directly,
                                    // without a separator of its own.
                                    string ParentFilePath = mboxParentFolderName + Aspose.Email.MailStorageFormat.Mime.GetDescription() + subfolder;
                                    string tp = mboxParentFolderName + '\\' + subfolder;
                                    // For subfolder Work, the folder becomes parent\Work plus the
                                    // suffix and the file becomes parent + Mime description +
                                    // Work. If the subfolder already ends with the suffix, the
                                    // folder keeps its name and the file path drops its last four
                                    // characters.
                                    tp = tp.Substring(tp.Length - 4);
                                    if (tp == Aspose.Email.MailStorageFormat.Mbox.GetDescription())
                                    {
                                        mboxParentFolderName = mboxParentFolderName + '\\' + subfolder;
                                        ParentFilePath = ParentFilePath.Substring(0, ParentFilePath.Length - 4);
                                    }
                                    else
                                        mboxParentFolderName = mboxParentFolderName + '\\' + subfolder + Aspose.Email.MailStorageFormat.Mbox.GetDescription();
                                    try
                                    {
                                        DirectoryInfo DirInfo = Directory.CreateDirectory(mboxParentFolderName);
                                    }
                                    catch
                                    {
                                        // The fallback runs only for paths longer than 240
                                        // characters, and only if the previous parent contains the
                                        // Mime description. The parent is cut back at that text's
                                        // last occurrence, both paths are rebuilt, and the create
                                        // is tried once more. If the retry fails, its exception
                                        // reaches the per-entry catch, so this entry's
                                        // ReadFolderStructure call is skipped. A failure at 240
                                        // characters or fewer is ignored.
                                        if (mboxParentFolderName.Length > 240)
                                        {
                                            tempString = FolderCreatePath;
                                            stren = tempString.LastIndexOf(Aspose.Email.MailStorageFormat.Mime.GetDescription());
                                            if (stren != -1)
                                            {
                                                tempString = tempString.Substring(0, stren);
                                                mboxParentFolderName = tempString;
                                                ParentFilePath = mboxParentFolderName + Aspose.Email.MailStorageFormat.Mime.GetDescription() + subfolder;
                                                //--------
                                                tp = mboxParentFolderName + '\\' + subfolder;
                                                tp = tp.Substring(tp.Length - 4);
                                                if (tp == Aspose.Email.MailStorageFormat.Mbox.GetDescription())
                                                {
                                                    mboxParentFolderName = mboxParentFolderName + '\\' + subfolder;
                                                    ParentFilePath = ParentFilePath.Substring(0, ParentFilePath.Length - 4);
                                                }
                                                else
                                                    mboxParentFolderName = mboxParentFolderName + '\\' + subfolder + Aspose.Email.MailStorageFormat.Mbox.GetDescription();
                                                //-------Lets Try Again----
                                                if (!System.IO.Directory.Exists(mboxParentFolderName))
                                                {
                                                    DirectoryInfo DirInfo = Directory.CreateDirectory(mboxParentFolderName);
                                                }
                                            }
                                        }
                                    }
                                    // Only one writer is open at a time. The previous one is
                                    // disposed before a new file is started. An existing file is
                                    // not opened here; the previous writer is then disposed all
                                    // the same, and ReadFolderStructure opens the file anew.
                                    mboxWriterPath = ParentFilePath;
                                    if (!File.Exists(mboxWriterPath))
                                    {
                                        if (mboxrdWriter != null)
                                        {
                                            mboxrdWriter.Dispose();
                                            mboxrdWriter = null;
                                        }
                                        mboxrdWriter = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(mboxWriterPath, false);
                                    }
                                    else if (mboxrdWriter != null)
                                    {
                                        mboxrdWriter.Dispose();
                                        mboxrdWriter = null;
                                    }
                                }
                                else
                                    mboxParentFolderName = mboxParentFolderName + '\\' + subfolder;

                                // Removes the consumed segment and its separator. The loop ends
                                // when no backslash is left.
                                remainingStr = remainingStr.Remove(0, k + 1);
                            }
                            // Folder entries apply the same folder, fallback and writer steps to
                            // the last segment.
                            if (bIsFldr == true)
                            {
                                string subfolder = remainingStr;
                                if (!System.IO.Directory.Exists(mboxParentFolderName + '\\' + subfolder))
                                {
                                    string FolderCreatePath = mboxParentFolderName;
                                    string ParentFilePath = mboxParentFolderName + Aspose.Email.MailStorageFormat.Mime.GetDescription() + subfolder;
                                    string tp = mboxParentFolderName + '\\' + subfolder;
                                    tp = tp.Substring(tp.Length - 4);
                                    if (tp == Aspose.Email.MailStorageFormat.Mbox.GetDescription())
                                    {
                                        mboxParentFolderName = mboxParentFolderName + '\\' + subfolder;
                                        ParentFilePath = ParentFilePath.Substring(0, ParentFilePath.Length - 4);
                                    }
                                    else
                                        mboxParentFolderName = mboxParentFolderName + '\\' + subfolder + Aspose.Email.MailStorageFormat.Mbox.GetDescription();
                                    try
                                    {
                                        DirectoryInfo DirInfo = Directory.CreateDirectory(mboxParentFolderName);
                                    }
                                    catch
                                    {
                                        if (mboxParentFolderName.Length > 240)
                                        {
                                            tempString = FolderCreatePath;
                                            stren = tempString.LastIndexOf(Aspose.Email.MailStorageFormat.Mime.GetDescription());
                                            if (stren != -1)
                                            {
                                                tempString = tempString.Substring(0, stren);
                                                mboxParentFolderName = tempString;
                                                ParentFilePath = mboxParentFolderName + Aspose.Email.MailStorageFormat.Mime.GetDescription() + subfolder;

                                                tp = mboxParentFolderName + '\\' + subfolder;
                                                tp = tp.Substring(tp.Length - 4);
                                                if (tp == Aspose.Email.MailStorageFormat.Mbox.GetDescription())
                                                {
                                                    mboxParentFolderName = mboxParentFolderName + '\\' + subfolder;
                                                    ParentFilePath = ParentFilePath.Substring(0, ParentFilePath.Length - 4);
                                                }
                                                else
                                                    mboxParentFolderName = mboxParentFolderName + '\\' + subfolder + Aspose.Email.MailStorageFormat.Mbox.GetDescription();
                                                //-------Lets Try Again----
                                                if (!System.IO.Directory.Exists(mboxParentFolderName))
                                                {
                                                    DirectoryInfo DirInfo = Directory.CreateDirectory(mboxParentFolderName);
                                                }
                                            }
                                        }
                                    }
                                    // Same writer handover as in the segment loop above.
                                    mboxWriterPath = ParentFilePath;
                                    if (!File.Exists(mboxWriterPath))
                                    {
                                        if (mboxrdWriter != null)
                                        {
                                            mboxrdWriter.Dispose();
                                            mboxrdWriter = null;
                                        }
                                        mboxrdWriter = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(mboxWriterPath, false);
                                    }
                                    else if (mboxrdWriter != null)
                                    {
                                        mboxrdWriter.Dispose();
                                        mboxrdWriter = null;
                                    }
                                }
                                else
                                    mboxParentFolderName = mboxParentFolderName + '\\' + subfolder;
                            }
                        }
                        // The output path argument is empty, so the folders and writer prepared
                        // above are reached only through the shared fields.
                        ReadFolderStructure(i, 12, null, "", srcFoldersList[i], "", null, null, null, srcMboxFiles[i]);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
                // The last writer is disposed after the loop, so its file is closed before the
                // summary is shown. Disposal errors are ignored.
                try
                {
                    if (mboxrdWriter != null)
                    {
                        mboxrdWriter.Dispose();
                        mboxrdWriter = null;
                    }
                }
                catch
                {
                }
                string sMsg = "";
                if (exportCancelled)
                {
                    sMsg = "Conversion Canceled!";
                }
                else
                {
                    sMsg = "Conversion Completed Successfully!";
                }
                // Unlike ConvertToEmlWithReport, this layout writes no closing log lines.
                string folderpath2 = outputPathTextBox.Text.Trim();
                sMsg += "  " + folderpath2;
                string openDirec = outputPathTextBox.Text;
                ResetControls();
                DialogResult result1 = MainWindow.TopMostMessageBox.Show(sMsg, messageBoxTitle);
                if (showFollowUpNotice)
                {
                    string msg = "Estimated lost email count";
                    DialogResult result2 = MainWindow.TopMostMessageBox.Show(msg, messageBoxTitle);
                }

                string xFileName = strSourceDirectory + "\\ConversionReport.csv";
                if (System.IO.File.Exists(xFileName))
                {
                    System.Diagnostics.Process.Start("Explorer.exe", xFileName);
                }
                if (System.IO.Directory.Exists(openDirec))
                {
                    System.Diagnostics.Process.Start("Explorer.exe", openDirec);
                }
            }
            catch (Exception ex)
            {
                DialogResult result;
                result = MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private string ReturnParentPath(string strPath)
        {
            // Cuts the path at the last occurrence of the Mime description. For example, A +
            // description + B gives A. A path without it is returned unchanged.
            int cil = strPath.LastIndexOf(Aspose.Email.MailStorageFormat.Mime.GetDescription());
            if (cil != -1)
            {
                strPath = strPath.Substring(0, cil);
            }
            return strPath;
        }
        //-----------
        private void MainWindow_Closing(object sender, FormClosingEventArgs e)
        {
            // Any failure inside the handler is swallowed. In that case the close goes ahead
            // unless e.Cancel was already set.
            try
            {
                string strMessAge;
                MessageBoxButtons msgButtons;
                // While a conversion thread is set, it is suspended during the warning, resumed
                // afterwards, and the close is cancelled.
                if (workerThread != null)
                {
                    if (workerThread != null)
                        workerThread.Suspend();
                    strMessAge = "Conversion in progress!" + Environment.NewLine + "Please wait till conversion is not completed!" + Environment.NewLine + "It may take few minutes! ";
                    msgButtons = MessageBoxButtons.OK;
                    DialogResult result;
                    result = MessageBox.Show(strMessAge, messageBoxTitle, msgButtons, MessageBoxIcon.Warning);
                    if (workerThread != null)
                        workerThread.Resume();
                    e.Cancel = true;
                    return;
                }
                strMessAge = "Are you sure you want to exit application?";
                msgButtons = MessageBoxButtons.YesNo;
                DialogResult res;
                res = MessageBox.Show(strMessAge, messageBoxTitle, msgButtons, MessageBoxIcon.Question);
                // On Yes, the scratch folder is deleted with errors ignored, then Kill ends the
                // process at once, so the rest of the form's close handling does not run. On No,
                // the close is cancelled.
                if (res == DialogResult.Yes)
                {
                    try
                    {
                        System.IO.Directory.Delete(workingFolder, true);
                    }
                    catch
                    {
                    }
                    Process.GetCurrentProcess().Kill();
                }
                else
                {
                    e.Cancel = true;
                }
            }
            catch
            {
            }
        }

        private void SelectDesinationButton_Click(object sender, System.EventArgs e)
        {
            // The text box changes only when the dialog returns OK. The chosen name passes through
            // ToWindowsPath first.
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                outputPathTextBox.Text = ToWindowsPath(saveFileDialog.FileName);
        }

        #region LABLE PORTION

        private void CourceAddressLable_Click(object sender, System.EventArgs e)
        {
        }

        private void DestAdressLable_Click(object sender, System.EventArgs e)
        {
        }

        private void ProgressBar_Click(object sender, System.EventArgs e)
        {
            // The relative file name is resolved against the current directory. The click waits
            // for the binder to exit so that both checks run after it has finished. Their results
            // stay in locals.
            if (File.Exists("LotusNotes6Binder.exe"))
            {
                Process binderProcess = Process.Start("LotusNotes6Binder.exe", binderArguments);
                binderProcess.WaitForExit();
                bool isInstalled = CheckLotusNotesInstalled();
                bool isBound = CheckLotusNotesBinding();
            }
        }

        #endregion LABLE PORTION

        private void DestFolTxtBox_Enter(object sender, System.EventArgs e)
        {
            // Opens Explorer each time the text box gains focus, if the folder exists.
            if (Directory.Exists(outputPathTextBox.Text))
                Process.Start("Explorer.exe", outputPathTextBox.Text);
        }

        /// <summary>
        /// Adds a node keyed and labelled strSource and leaves it in addedTreeNode. The first node
        /// becomes the tree's root, and later nodes go under treeNodes, which must then be
        /// non-null.
        /// </summary>
        public void AddTreeNode(System.Windows.Forms.TreeNode treeNodes, string strSource, int iImage, int yImage)
        {
            lbStatus.Text = strSource + " will be seen upon conversion commencement.";
            // The root is selected and the tree focused so the new entry is visible. treeNodes is
            // not read in this case.
            if (treeView1.Nodes.Count == 0)
            {
                addedTreeNode = treeView1.Nodes.Add(strSource, strSource, iImage, yImage);
                treeView1.SelectedNode = treeView1.Nodes[0];
                treeView1.Focus();
            }
            else
            {
                // When useTopLevelNodeImage is set, children of a level-0 node get image index 23
                // for both states, and deeper children use iImage and yImage.
                if (useTopLevelNodeImage)
                {
                    if (treeNodes.Level == 0)
                    {
                        addedTreeNode = treeNodes.Nodes.Add(strSource, strSource, 23, 23);
                    }
                    else
                    {
                        addedTreeNode = treeNodes.Nodes.Add(strSource, strSource, iImage, yImage);
                    }
                }
                else
                {
                    addedTreeNode = treeNodes.Nodes.Add(strSource, strSource, iImage, yImage);
                }
            }
        }

        private bool IsMailboxFile(string strPath)
        {
            // An empty file counts as a mailbox without being read. FileInfo.Length throws for a
            // missing file, and that exception leaves this method.
            long fileLength = new FileInfo(strPath).Length;
            if (fileLength == 0)
                return true;
            string strPath1 = strPath;
            try
            {
                // Reset on every call and left set for callers to read after this method returns.
                mailboxIsGzip = false;
                if (detectGzipMailboxes)
                {
                    byte[] buffer = null;
                    FileStream fs = new FileStream(strPath, FileMode.Open, FileAccess.Read);
                    BinaryReader br = new BinaryReader(fs);
                    long numBytes = new FileInfo(strPath).Length;
                    // Files of at least 5 bytes are read. ReadBytes(10) returns fewer bytes for
                    // shorter files, but indexes 0 to 2 are still present.
                    if (numBytes >= 5)
                    {
                        buffer = br.ReadBytes(10);

                        // These are the gzip header bytes: the 1F 8B magic number and compression
                        // method 08 (deflate).
                        if ((buffer[0] == 0x1f) && (buffer[1] == 0x8b) && (buffer[2] == 0x08))
                            mailboxIsGzip = true;
                    }
                    fs.Close();
                    //-------------
                    if (mailboxIsGzip)
                    {
                        string destUncompressedMboxFile = workingFolder;
                        // A fixed temporary name is used, and any earlier copy is deleted first,
                        // so one unpacked file exists at a time.
                        destUncompressedMboxFile = destUncompressedMboxFile + "\\Test.mb.tmp";
                        if (File.Exists(destUncompressedMboxFile))
                            File.Delete(destUncompressedMboxFile);
                        // If unpacking fails, the original file is examined instead.
                        bool success = gzip.UncompressFile(strPath, destUncompressedMboxFile);
                        if (success)
                        {
                            strPath1 = destUncompressedMboxFile;
                        }
                    }
                }
                //--------------

            }
            catch
            {
            }
            // Any failure in the gzip step is ignored. The check below then reads either the
            // original file or the unpacked copy.
            bool rtrnType = false;
            try
            {
                byte[] buffer = null;
                FileStream fs = new FileStream(strPath1, FileMode.Open, FileAccess.Read);
                if (fs != null)
                {
                    BinaryReader br = new BinaryReader(fs);
                    long numBytes = new FileInfo(strPath1).Length;
                    // Reads at most the first 5000 bytes and decodes them as UTF-8. The match is
                    // ordinal and case-sensitive, so a header starting From: passes but from: does
                    // not.
                    if (numBytes > 5000)
                    {
                        buffer = br.ReadBytes(5000);
                        string b1 = System.Text.Encoding.UTF8.GetString(buffer);
                        rtrnType = b1.Contains("MIME");
                        if (!rtrnType)
                            rtrnType = b1.Contains("From:");
                    }
                    else
                    {
                        buffer = br.ReadBytes((int)numBytes);
                        string b1 = System.Text.Encoding.UTF8.GetString(buffer);
                        rtrnType = b1.Contains("MIME");
                        if (!rtrnType)
                            rtrnType = b1.Contains("From:");
                    }
                    fs.Close();
                }
            }
            catch
            {
            }
            // A read failure leaves rtrnType false, so such a file is reported as not a mailbox.
            return rtrnType;
        }
    }
}

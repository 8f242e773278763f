/*
 * Four export routines share one pattern: each walks srcMboxFiles together with the entry at the
 * same index in srcFoldersList, works out an output directory under the path in outputPathTextBox
 * that mirrors the file's relative path under strSourceDirectory, creates those directories, and
 * hands the file to ReadFolderStructure with a numeric export kind (2, 1, 5 or 6). exportCancelled
 * is checked before each file, and an exception for one file is shown in a message box while the
 * loop moves on to the next. After the loop each routine logs a closing line, calls ResetControls
 * and shows a summary. It then opens pk.html from the source directory and the output folder with
 * IExplore.exe. ExportToFolders differs only in how it places files whose paths end in either of
 * two suffixes.
 */
namespace MBOXConverterWizard
{
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using Chilkat;
    using Exception = System.Exception;
    public partial class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Mirrors each mailbox's relative path under the output root, passes the file to
        /// ReadFolderStructure as kind 2, then reports the outcome. It reads strSourceDirectory,
        /// srcMboxFiles, srcFoldersList and exportCancelled, and sets currentMailboxName for every
        /// file whose path holds a backslash.
        /// </summary>
        void ConvertToOft()
        {
            try
            {
                // Taken once before the loop; every file's relative path is cut from its full path
                // using this length.
                int parentdirlen = strSourceDirectory.Length;
                // srcFoldersList is indexed with the same i, so it must have at least
                // srcMboxFiles.Count entries; a shorter list throws inside the per-file try and
                // shows as that file's error.
                for (int i = 0; i < srcMboxFiles.Count; i++)
                {
                    try
                    {
                        // Cancellation is checked only before each file starts. The break jumps to
                        // the summary, which then reports a cancelled export.
                        if (exportCancelled)
                            break;


                        bool boolIsImportantFolder = false;
                        // Only a result of 1 sets the flag, which later makes the file's own name
                        // a directory of its own. A result of -1 calls ResetControls, but the file
                        // is still processed below. Any other value leaves the flag false.
                        int foldertype = CheckMboxFile(srcFoldersList[i]);
                        if (foldertype == -1)
                        {
                            ResetControls();
                        }
                        else if (foldertype == 1)
                        {
                            boolIsImportantFolder = true;
                        }

                        //Exe name

                        string exeName = string.Empty;
                        // For "C:\Mail\Inbox.mbox", currentMailboxName becomes "Inbox.mbox". A
                        // path without a backslash leaves currentMailboxName at the previous
                        // file's value.
                        int index = srcMboxFiles[i].LastIndexOf('\\');
                        if (index != -1)
                        {
                            exeName = srcMboxFiles[i].Substring(index + 1);
                            currentMailboxName = exeName;
                            index = exeName.LastIndexOf('.');
                            if (index != -1)
                                exeName = exeName.Substring(0, index);

                        }




                        string folderpath1 = string.Empty;
                        string folderpath = string.Empty;
                        // The output root is named after the last segment of the source directory.
                        // For source "D:\Exports\Archive.pst" and output "E:\Out", folderpath1
                        // becomes "E:\Out\Archive". Replace removes every ".pst" in that name, not
                        // only the trailing one.
                        index = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (index != -1)
                        {
                            folderpath = strSourceDirectory.ToString().Substring(index + 1);

                            if (folderpath.Length > 4)
                            {
                                string last4letters = folderpath.Substring(folderpath.Length - 4, 4);
                                if (last4letters == ".pst")
                                    folderpath = folderpath.Replace(".pst", "");
                            }
                            folderpath1 = folderpath;
                            // A failure to create the root is swallowed. The combined path is
                            // still used below, so a later CreateDirectory call may raise the
                            // error inside the per-file catch.
                            try
                            {
                                folderpath1 = outputPathTextBox.Text + '\\' + folderpath1;
                                if (!System.IO.Directory.Exists(folderpath1))
                                    System.IO.Directory.CreateDirectory(folderpath1);
                            }
                            catch
                            {

                            }
                        }
                        else
                        {
                            // When the source directory has no backslash, the mirrored folders are
                            // built directly under the output path.
                            folderpath1 = outputPathTextBox.Text;
                        }

                        // Assumes every source file path starts with strSourceDirectory plus one
                        // separator; the +1 skips that backslash. For source "C:\Mail" and file
                        // "C:\Mail\Inbox\a.mbox", parentdirlen is 7 and mfilename becomes
                        // "Inbox\a.mbox". A file path no longer than parentdirlen + 1 throws, and
                        // the inner catch shows the error and skips that file.
                        string mfilename = srcMboxFiles[i].Substring(parentdirlen + 1);
                        if (mfilename.Length > 4)
                        {
                            string last4letters = mfilename.Substring(mfilename.Length - 4, 4);
                            // The check looks only at the last four characters and is case
                            // sensitive, so "A.PST" keeps its extension. Only that last ".pst" is
                            // cut, so "x.pst\y.pst" becomes "x.pst\y".
                            if (last4letters == ".pst")
                                mfilename = mfilename.Substring(0, mfilename.Length - 4);
                        }

                        // Mirroring runs only if the source directory, or failing that the file
                        // path, contains a backslash. Otherwise folderpath1 stays at the root
                        // computed above.
                        index = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (index == -1)
                            index = srcMboxFiles[i].LastIndexOf('\\');
                        if (index != -1)
                        {
                            //first string is always a directory add it

                            while (true)
                            {
                                // Each pass peels the leading segment off mfilename and appends it
                                // to folderpath1. For "Inbox\Sub\a.mbox" the passes add "Inbox",
                                // then "Sub", and leave "a.mbox" for the final branch.
                                index = mfilename.IndexOf('\\');
                                if (index != -1)
                                {
                                    string firstfoldername = mfilename.Substring(0, index);
                                    // Both branches append the same segment; the Exists check only
                                    // decides whether CreateDirectory is called.
                                    if (!System.IO.Directory.Exists(folderpath1 + '\\' + firstfoldername))
                                    {
                                        folderpath1 = folderpath1 + '\\' + firstfoldername;
                                        System.IO.DirectoryInfo Diritem = System.IO.Directory.CreateDirectory(folderpath1);
                                    }
                                    else
                                        folderpath1 = folderpath1 + '\\' + firstfoldername;

                                    mfilename = mfilename.Remove(0, index + 1);
                                }
                                else
                                {
                                    // The last segment is the file name. For a folder that is not
                                    // important, folderpath1 stays at the containing folder, for
                                    // example "E:\Out\Mail\Inbox". For an important one, it
                                    // becomes "E:\Out\Mail\Inbox\a.mbox", created as a directory
                                    // if missing.
                                    string firstfoldername = mfilename;
                                    if (boolIsImportantFolder && !System.IO.Directory.Exists(folderpath1 + '\\' + firstfoldername))
                                    {
                                        folderpath1 = folderpath1 + '\\' + firstfoldername;
                                        System.IO.DirectoryInfo Diritem = System.IO.Directory.CreateDirectory(folderpath1);
                                    }
                                    else
                                    {
                                        if (boolIsImportantFolder)
                                        {
                                            folderpath1 = folderpath1 + '\\' + firstfoldername;
                                        }
                                    }

                                    // The loop always ends, because each earlier pass removes at
                                    // least one character (index + 1) from mfilename.
                                    break;
                                }

                            }

                        }

                        // The second argument picks the export kind, 2 here; the other exports
                        // pass 1, 5 and 6. An exception from this call is shown in a message box by
                        // the surrounding catch and skips only the current file.
                        ReadFolderStructure(i, 2, null, folderpath1, srcFoldersList[i], "", null, null, null, srcMboxFiles[i]);



                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                }

                // The text depends only on exportCancelled. Per-file errors already shown in
                // message boxes do not change it.
                string strCompleted;
                if (exportCancelled)
                    strCompleted = "The export was cancelled.";
                else
                    strCompleted = "Successfully completed the export.";
                strCompleted += string.Concat("\nDestination directory: ", outputPathTextBox.Text.Trim());

                // Any exception from WriteLogLine is swallowed so the summary still appears.
                // Concat over a one-element array yields that element.
                try
                {
                    string displaytext = "Source directory: " + outputPathTextBox.Text.Trim();
                    WriteLogLine(displaytext);
                    if (exportCancelled)
                    {
                        string[] strCampaign = { "You have cancelled the export." };
                        WriteLogLine(String.Concat(strCampaign));
                    }
                    else
                    {
                        string[] strCampaign = { "You have completed your export." };
                        WriteLogLine(String.Concat(strCampaign));
                    }
                }
                catch { }
                // The output path is read before ResetControls runs. It is later checked with
                // Directory.Exists as typed, without Trim.
                string womRequest = outputPathTextBox.Text;
                ResetControls();
                System.Windows.Forms.DialogResult result = TopMostMessageBox.Show(strCompleted, messageBoxTitle);
                // A second, shorter notice is shown when this flag is set and the export was not
                // cancelled.
                if (showFollowUpNotice && !exportCancelled)
                {
                    strCompleted = "Successfully completed.";
                    TopMostMessageBox.Show(strCompleted, messageBoxTitle);
                }
                // The file is looked for in the source directory itself, not in the output folder.
                string strPKPath = strSourceDirectory + @"\pk.html";

                if (System.IO.File.Exists(strPKPath))
                {
                    // If IExplore.exe cannot be started, Process.Start throws; the outer catch
                    // shows the error, and the output folder is then not opened.
                    System.Diagnostics.Process.Start("IExplore.exe", strPKPath);
                }

                // The output directory is passed to the browser only if it exists on disk.
                if (System.IO.Directory.Exists(womRequest))
                    System.Diagnostics.Process.Start("IExplore.exe", womRequest);

            }

            catch (System.Exception ex)
            {
                // Catches anything raised outside the per-file try, such as a failure while
                // showing the summary or starting the browser.
                System.Windows.Forms.DialogResult result1 = System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Works like ConvertToOft but exports as kind 1 and treats the two file suffixes
        /// specially, placing each such mailbox in a directory named after its containing folder.
        /// </summary>
        void ExportToFolders()
        {
            try
            {
                // All source files are assumed to sit below strSourceDirectory; this length marks
                // where each relative path begins.
                int parentdirlen = strSourceDirectory.Length;
                // Each iteration has its own catch, so one failing mailbox never stops the rest;
                // the catch shows its error in a message box.
                for (int i = 0; i < srcMboxFiles.Count; i++)
                {
                    try
                    {
                        // A set flag stops the run before the next file; earlier files stay
                        // exported.
                        if (exportCancelled)
                            break;


                        bool boolIsImportantFolder = false;
                        // A value of 1 marks the folder as important. Together with the two suffix
                        // flags, it decides whether the last segment becomes a directory.
                        int foldertype = CheckMboxFile(srcFoldersList[i]);
                        if (foldertype == -1)
                        {
                            ResetControls();
                        }
                        else if (foldertype == 1)
                        {
                            boolIsImportantFolder = true;
                        }

                        //Exe name

                        string exeName = string.Empty;
                        // Sets currentMailboxName to the file name with its extension, for example
                        // "Sent.mbox" from "C:\Mail\Sent.mbox".
                        int index = srcMboxFiles[i].LastIndexOf('\\');
                        if (index != -1)
                        {
                            exeName = srcMboxFiles[i].Substring(index + 1);
                            currentMailboxName = exeName;
                            index = exeName.LastIndexOf('.');
                            if (index != -1)
                                exeName = exeName.Substring(0, index);

                        }




                        string folderpath1 = string.Empty;
                        string folderpath = string.Empty;
                        // Builds the same output root as ConvertToOft: the output path plus the
                        // source directory's last segment, with ".pst" removed from that name.
                        index = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (index != -1)
                        {
                            folderpath = strSourceDirectory.ToString().Substring(index + 1);

                            if (folderpath.Length > 4)
                            {
                                string last4letters = folderpath.Substring(folderpath.Length - 4, 4);
                                if (last4letters == ".pst")
                                    folderpath = folderpath.Replace(".pst", "");
                            }
                            folderpath1 = folderpath;
                            try
                            {
                                folderpath1 = outputPathTextBox.Text + '\\' + folderpath1;
                                if (!System.IO.Directory.Exists(folderpath1))
                                    System.IO.Directory.CreateDirectory(folderpath1);
                            }
                            catch
                            {

                            }
                        }
                        else
                        {
                            // A source directory without a backslash puts everything straight
                            // under the output path.
                            folderpath1 = outputPathTextBox.Text;
                        }

                        // Assumes every source file path starts with strSourceDirectory plus one
                        // separator; the +1 skips that backslash. A path that is too short throws
                        // here and the inner catch shows the error and skips the file.
                        string mfilename = srcMboxFiles[i].Substring(parentdirlen + 1);
                        if (mfilename.Length > 4)
                        {
                            string last4letters = mfilename.Substring(mfilename.Length - 4, 4);
                            // The check is case sensitive and looks only at the end, and only
                            // that last ".pst" is cut; folder names keep theirs.
                            if (last4letters == ".pst")
                                mfilename = mfilename.Substring(0, mfilename.Length - 4);
                        }

                        // These flags are tested in the final branch of the directory loop, where
                        // either one forces the last remaining segment to become a directory.
                        bool boolMatchesFirstSuffix = false;
                        bool boolMatchesSecondSuffix = false;
                        // The suffix test lowercases the full path, so it ignores case, unlike the
                        // ".pst" test above. For "C:\Mail\Inbox\Sub\x" ending in the first suffix,
                        // mfilename "Inbox\Sub\x…" is cut to "Inbox\Sub". A top-level file has no
                        // backslash in mfilename and keeps its whole name.
                        if (srcMboxFiles[i].ToLower().EndsWith("unreadable_suffix_1"))
                        {
                            boolMatchesFirstSuffix = true;
                            int lastindex = mfilename.LastIndexOf('\\');
                            if (lastindex != -1)
                                mfilename = mfilename.Substring(0, lastindex);
                        }
                        else if (srcMboxFiles[i].ToLower().EndsWith("unreadable_suffix_2"))
                        {
                            boolMatchesSecondSuffix = true;
                            int lastindex = mfilename.LastIndexOf('\\');
                            if (lastindex != -1)
                                mfilename = mfilename.Substring(0, lastindex);
                        }

                        // If neither the source directory nor the file path contains a backslash,
                        // no subdirectories are made, and folderpath1 stays at the root.
                        index = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (index == -1)
                            index = srcMboxFiles[i].LastIndexOf('\\');
                        if (index != -1)
                        {
                            //first string is always a directory add it

                            while (true)
                            {
                                // Splits off one leading folder name per pass and creates it below
                                // folderpath1 when missing. The remainder shrinks by index + 1
                                // characters each time.
                                index = mfilename.IndexOf('\\');
                                if (index != -1)
                                {
                                    string firstfoldername = mfilename.Substring(0, index);
                                    if (!System.IO.Directory.Exists(folderpath1 + '\\' + firstfoldername))
                                    {
                                        folderpath1 = folderpath1 + '\\' + firstfoldername;
                                        System.IO.DirectoryInfo Diritem = System.IO.Directory.CreateDirectory(folderpath1);
                                    }
                                    else
                                        folderpath1 = folderpath1 + '\\' + firstfoldername;

                                    mfilename = mfilename.Remove(0, index + 1);
                                }
                                else
                                {
                                    // Here mfilename has no backslash left. For a suffixed file it
                                    // is the containing folder's name; for a top-level suffixed
                                    // file, it is the file name itself.
                                    string firstfoldername = mfilename;
                                    // Either suffix flag forces the append and the CreateDirectory
                                    // call, which does nothing if the directory exists. Tracing
                                    // "Inbox\Sub" from the suffix example gives
                                    // "E:\Out\Mail\Inbox\Sub". An important folder only takes this
                                    // branch when the directory is missing.
                                    if (boolMatchesFirstSuffix || boolMatchesSecondSuffix || (boolIsImportantFolder && !System.IO.Directory.Exists(folderpath1 + '\\' + firstfoldername)))
                                    {
                                        folderpath1 = folderpath1 + '\\' + firstfoldername;
                                        System.IO.DirectoryInfo Diritem = System.IO.Directory.CreateDirectory(folderpath1);
                                    }
                                    else
                                    {
                                        // Reached when the directory exists or no flag is set.
                                        // With a flag the segment is still appended; with none,
                                        // folderpath1 stays at the containing folder.
                                        if (boolIsImportantFolder || boolMatchesFirstSuffix || boolMatchesSecondSuffix)
                                        {
                                            folderpath1 = folderpath1 + '\\' + firstfoldername;
                                        }
                                    }

                                    // Leaves the loop once the final segment has been handled.
                                    break;
                                }

                            }

                        }

                        // Kind 1 is passed, with the directory built above and the file's entry
                        // from srcFoldersList.
                        ReadFolderStructure(i, 1, null, folderpath1, srcFoldersList[i], "", null, null, null, srcMboxFiles[i]);



                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                }

                // Cancellation alone picks the wording; the destination line shows the trimmed
                // output path.
                string strCompleted;
                if (exportCancelled)
                    strCompleted = "The export was cancelled.";
                else
                    strCompleted = "Successfully completed the export.";
                strCompleted += string.Concat("\nDestination directory: ", outputPathTextBox.Text.Trim());

                // Logging errors are ignored so that the summary, reset and browser steps still
                // run.
                try
                {
                    string displaytext = "Source directory: " + outputPathTextBox.Text.Trim();
                    WriteLogLine(displaytext);
                    if (exportCancelled)
                    {
                        string[] strCampaign = { "You have cancelled the export." };
                        WriteLogLine(String.Concat(strCampaign));
                    }
                    else
                    {
                        string[] strCampaign = { "You have completed your export." };
                        WriteLogLine(String.Concat(strCampaign));
                    }
                }
                catch { }
                // Kept in a local before ResetControls so that the same text is used for the later
                // Directory.Exists check.
                string womRequest = outputPathTextBox.Text;
                ResetControls();
                System.Windows.Forms.DialogResult result = TopMostMessageBox.Show(strCompleted, messageBoxTitle);
                if (showFollowUpNotice && !exportCancelled)
                {
                    strCompleted = "Successfully completed.";
                    TopMostMessageBox.Show(strCompleted, messageBoxTitle);
                }
                // pk.html is looked for in the source directory. It is opened only if it exists
                // there, and before the output folder.
                string strPKPath = strSourceDirectory + @"\pk.html";

                if (System.IO.File.Exists(strPKPath))
                {
                    System.Diagnostics.Process.Start("IExplore.exe", strPKPath);
                }

                // A missing output directory is skipped without any message.
                if (System.IO.Directory.Exists(womRequest))
                    System.Diagnostics.Process.Start("IExplore.exe", womRequest);

            }

            catch (System.Exception ex)
            {
                // Shows any error raised outside the per-file handling; nothing after the failing
                // step runs.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Works like ConvertToOft but exports as kind 5. A per-file failure is shown in a
        /// message box and the run goes on with the next file.
        /// </summary>
        void ConvertToOutlookMsg()
        {
            try
            {
                // The source directory's length is fixed for the whole run, so changes to
                // strSourceDirectory during the loop would misalign the cut.
                int parentdirlen = strSourceDirectory.Length;
                for (int i = 0; i < srcMboxFiles.Count; i++)
                {
                    try
                    {
                        // Checked before any work on the file, so a cancelled run never creates
                        // directories for the remaining files.
                        if (exportCancelled)
                            break;


                        bool boolIsImportantFolder = false;
                        // The folder entry at the same index decides importance; only 1 causes the
                        // file name to be added as a directory below.
                        int foldertype = CheckMboxFile(srcFoldersList[i]);
                        if (foldertype == -1)
                        {
                            ResetControls();
                        }
                        else if (foldertype == 1)
                        {
                            boolIsImportantFolder = true;
                        }

                        //Exe name

                        string exeName = string.Empty;
                        // The file name after the last backslash becomes currentMailboxName,
                        // extension included.
                        int index = srcMboxFiles[i].LastIndexOf('\\');
                        if (index != -1)
                        {
                            exeName = srcMboxFiles[i].Substring(index + 1);
                            currentMailboxName = exeName;
                            index = exeName.LastIndexOf('.');
                            if (index != -1)
                                exeName = exeName.Substring(0, index);

                        }




                        string folderpath1 = string.Empty;
                        string folderpath = string.Empty;
                        // The root folder is the output path joined with the source directory's
                        // last segment. For "C:\Data\Old.pst" that segment becomes "Old".
                        index = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (index != -1)
                        {
                            folderpath = strSourceDirectory.ToString().Substring(index + 1);

                            if (folderpath.Length > 4)
                            {
                                string last4letters = folderpath.Substring(folderpath.Length - 4, 4);
                                if (last4letters == ".pst")
                                    folderpath = folderpath.Replace(".pst", "");
                            }
                            folderpath1 = folderpath;
                            try
                            {
                                folderpath1 = outputPathTextBox.Text + '\\' + folderpath1;
                                if (!System.IO.Directory.Exists(folderpath1))
                                    System.IO.Directory.CreateDirectory(folderpath1);
                            }
                            catch
                            {

                            }
                        }
                        else
                        {
                            folderpath1 = outputPathTextBox.Text;
                        }

                        // Assumes every source file path starts with strSourceDirectory plus one
                        // separator; the +1 skips that backslash. A path that is too short throws
                        // here and the inner catch shows the error and skips the file.
                        string mfilename = srcMboxFiles[i].Substring(parentdirlen + 1);
                        // Drops a trailing ".pst" from the relative path. "Inbox\Old.pst" becomes
                        // "Inbox\Old", while "Inbox\Old.PST" is left as it is.
                        if (mfilename.Length > 4)
                        {
                            string last4letters = mfilename.Substring(mfilename.Length - 4, 4);
                            if (last4letters == ".pst")
                                mfilename = mfilename.Substring(0, mfilename.Length - 4);
                        }

                        // Falls back to the file path when the source directory has no backslash.
                        // When neither has one, folderpath1 is passed on unchanged.
                        index = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (index == -1)
                            index = srcMboxFiles[i].LastIndexOf('\\');
                        if (index != -1)
                        {
                            //first string is always a directory add it

                            while (true)
                            {
                                // Walks the relative path from the left, one folder name per pass,
                                // creating each level that is missing.
                                index = mfilename.IndexOf('\\');
                                if (index != -1)
                                {
                                    string firstfoldername = mfilename.Substring(0, index);
                                    if (!System.IO.Directory.Exists(folderpath1 + '\\' + firstfoldername))
                                    {
                                        folderpath1 = folderpath1 + '\\' + firstfoldername;
                                        System.IO.DirectoryInfo Diritem = System.IO.Directory.CreateDirectory(folderpath1);
                                    }
                                    else
                                        folderpath1 = folderpath1 + '\\' + firstfoldername;

                                    mfilename = mfilename.Remove(0, index + 1);
                                }
                                else
                                {
                                    string firstfoldername = mfilename;
                                    // The file name becomes a directory only for an important
                                    // folder. For other folders, the output goes into the
                                    // containing folder.
                                    if (boolIsImportantFolder && !System.IO.Directory.Exists(folderpath1 + '\\' + firstfoldername))
                                    {
                                        folderpath1 = folderpath1 + '\\' + firstfoldername;
                                        System.IO.DirectoryInfo Diritem = System.IO.Directory.CreateDirectory(folderpath1);
                                    }
                                    else
                                    {
                                        if (boolIsImportantFolder)
                                        {
                                            folderpath1 = folderpath1 + '\\' + firstfoldername;
                                        }
                                    }

                                    // Ends the walk after the file-name segment; folderpath1 now
                                    // holds the target directory.
                                    break;
                                }

                            }

                        }

                        // Kind 5 is passed here; apart from this number the directory handling
                        // matches ConvertToOft.
                        this.ReadFolderStructure(i, 5, null, folderpath1, srcFoldersList[i], "", null, null, null, srcMboxFiles[i]);



                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                }

                // Files skipped after an error still count toward the success wording, since only
                // exportCancelled is checked.
                string strCompleted;
                if (exportCancelled)
                    strCompleted = "The export was cancelled.";
                else
                    strCompleted = "Successfully completed the export.";
                strCompleted += string.Concat("\nDestination directory: ", outputPathTextBox.Text.Trim());

                // Writes two log lines through WriteLogLine. Exceptions there are discarded so the
                // end-of-run steps still happen.
                try
                {
                    string displaytext = "Source directory: " + outputPathTextBox.Text.Trim();
                    WriteLogLine(displaytext);
                    if (exportCancelled)
                    {
                        string[] strCampaign = { "You have cancelled the export." };
                        WriteLogLine(String.Concat(strCampaign));
                    }
                    else
                    {
                        string[] strCampaign = { "You have completed your export." };
                        WriteLogLine(String.Concat(strCampaign));
                    }
                }
                catch { }
                // The path text is captured before ResetControls and used as typed for the Exists
                // check below.
                string womRequest = outputPathTextBox.Text;
                ResetControls();
                TopMostMessageBox.Show(strCompleted, messageBoxTitle);
                if (showFollowUpNotice && !exportCancelled)
                {
                    strCompleted = "Successfully completed.";
                    TopMostMessageBox.Show(strCompleted, messageBoxTitle);
                }
                // Opens a pk.html found in the source directory, if one exists.
                string strPKPath = strSourceDirectory + @"\pk.html";

                if (System.IO.File.Exists(strPKPath))
                {
                    System.Diagnostics.Process.Start("IExplore.exe", strPKPath);
                }

                // The output folder is opened in the browser only when Directory.Exists confirms
                // it exists.
                if (System.IO.Directory.Exists(womRequest))
                    System.Diagnostics.Process.Start("IExplore.exe", womRequest);

            }

            catch (System.Exception ex)
            {
                // Reports errors raised outside the per-file try, including ones from the summary
                // or Process.Start.
                System.Windows.Forms.DialogResult result1 = System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Works like ConvertToOft but exports as kind 6. A per-file failure is shown in a
        /// message box and the run goes on with the next file.
        /// </summary>
        void ConvertToMailEml()
        {
            try
            {
                // Every relative path is cut at this length plus one, which skips the separator
                // after the source directory.
                int parentdirlen = strSourceDirectory.Length;
                for (int i = 0; i < srcMboxFiles.Count; i++)
                {
                    try
                    {
                        // The flag is read once per file, so an export already under way in
                        // ReadFolderStructure finishes before the loop stops.
                        if (exportCancelled)
                            break;


                        bool boolIsImportantFolder = false;
                        // Importance comes from the folder entry paired with this file; a result
                        // of -1 resets the controls but does not skip the file.
                        int foldertype = CheckMboxFile(srcFoldersList[i]);
                        if (foldertype == -1)
                        {
                            ResetControls();
                        }
                        else if (foldertype == 1)
                        {
                            boolIsImportantFolder = true;
                        }

                        //Exe name

                        string exeName = string.Empty;
                        // Records the current file name in currentMailboxName. It is left
                        // unchanged when the path has no backslash.
                        int index = srcMboxFiles[i].LastIndexOf('\\');
                        if (index != -1)
                        {
                            exeName = srcMboxFiles[i].Substring(index + 1);
                            currentMailboxName = exeName;
                            index = exeName.LastIndexOf('.');
                            if (index != -1)
                                exeName = exeName.Substring(0, index);

                        }




                        string folderpath1 = string.Empty;
                        string folderpath = string.Empty;
                        // Derives the root from the source directory's last segment. A ".pst"
                        // anywhere in that segment is removed.
                        index = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (index != -1)
                        {
                            folderpath = strSourceDirectory.ToString().Substring(index + 1);

                            if (folderpath.Length > 4)
                            {
                                string last4letters = folderpath.Substring(folderpath.Length - 4, 4);
                                if (last4letters == ".pst")
                                    folderpath = folderpath.Replace(".pst", "");
                            }
                            folderpath1 = folderpath;
                            try
                            {
                                folderpath1 = outputPathTextBox.Text + '\\' + folderpath1;
                                if (!System.IO.Directory.Exists(folderpath1))
                                    System.IO.Directory.CreateDirectory(folderpath1);
                            }
                            catch
                            {

                            }
                        }
                        else
                        {
                            // Without a backslash in the source directory, the root is the output
                            // path itself.
                            folderpath1 = outputPathTextBox.Text;
                        }

                        // Assumes every source file path starts with strSourceDirectory plus one
                        // separator; the +1 skips that backslash. A path that is too short throws
                        // here and the inner catch shows the error and skips the file.
                        string mfilename = srcMboxFiles[i].Substring(parentdirlen + 1);
                        // Only a lowercase ".pst" at the very end is cut; names with other endings
                        // pass through unchanged.
                        if (mfilename.Length > 4)
                        {
                            string last4letters = mfilename.Substring(mfilename.Length - 4, 4);
                            if (last4letters == ".pst")
                                mfilename = mfilename.Substring(0, mfilename.Length - 4);
                        }

                        // Decides whether the folder walk below runs at all; if neither path holds
                        // a backslash it is skipped.
                        index = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (index == -1)
                            index = srcMboxFiles[i].LastIndexOf('\\');
                        if (index != -1)
                        {
                            //first string is always a directory add it

                            while (true)
                            {
                                // Each leading folder name is appended and created when absent.
                                // For "Inbox\Sub\a.mbox", this yields "…\Inbox" and then
                                // "…\Inbox\Sub".
                                index = mfilename.IndexOf('\\');
                                if (index != -1)
                                {
                                    string firstfoldername = mfilename.Substring(0, index);
                                    if (!System.IO.Directory.Exists(folderpath1 + '\\' + firstfoldername))
                                    {
                                        folderpath1 = folderpath1 + '\\' + firstfoldername;
                                        System.IO.DirectoryInfo Diritem = System.IO.Directory.CreateDirectory(folderpath1);
                                    }
                                    else
                                        folderpath1 = folderpath1 + '\\' + firstfoldername;

                                    mfilename = mfilename.Remove(0, index + 1);
                                }
                                else
                                {
                                    // The remaining segment is the file name. It is appended, and
                                    // created if needed, only when the folder was marked
                                    // important.
                                    string firstfoldername = mfilename;
                                    if (boolIsImportantFolder && !System.IO.Directory.Exists(folderpath1 + '\\' + firstfoldername))
                                    {
                                        folderpath1 = folderpath1 + '\\' + firstfoldername;
                                        System.IO.DirectoryInfo Diritem = System.IO.Directory.CreateDirectory(folderpath1);
                                    }
                                    else
                                    {
                                        if (boolIsImportantFolder)
                                        {
                                            folderpath1 = folderpath1 + '\\' + firstfoldername;
                                        }
                                    }

                                    // The loop stops here; each earlier pass shortened mfilename,
                                    // so it cannot run forever.
                                    break;
                                }

                            }

                        }

                        // Kind 6 is passed here; apart from this number the directory handling
                        // matches ConvertToOft.
                        this.ReadFolderStructure(i, 6, null, folderpath1, srcFoldersList[i], "", null, null, null, srcMboxFiles[i]);



                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                }

                // The wording reflects only whether the run was cancelled; the destination line
                // uses the trimmed output path.
                string strCompleted;
                if (exportCancelled)
                    strCompleted = "The export was cancelled.";
                else
                    strCompleted = "Successfully completed the export.";
                strCompleted += string.Concat("\nDestination directory: ", outputPathTextBox.Text.Trim());

                // Logging failures are swallowed so they cannot keep the summary from showing.
                try
                {
                    string displaytext = "Source directory: " + outputPathTextBox.Text.Trim();
                    WriteLogLine(displaytext);
                    if (exportCancelled)
                    {
                        string[] strCampaign = { "You have cancelled the export." };
                        WriteLogLine(String.Concat(strCampaign));
                    }
                    else
                    {
                        string[] strCampaign = { "You have completed your export." };
                        WriteLogLine(String.Concat(strCampaign));
                    }
                }
                catch { }
                // Stored before ResetControls and later passed to IExplore.exe if that directory
                // exists.
                string womRequest = outputPathTextBox.Text;
                ResetControls();
                TopMostMessageBox.Show(strCompleted, messageBoxTitle);
                if (showFollowUpNotice && !exportCancelled)
                {
                    strCompleted = "Successfully completed.";
                    TopMostMessageBox.Show(strCompleted, messageBoxTitle);
                }
                // The page is looked for in the source directory and opened first, if present.
                string strPKPath = strSourceDirectory + @"\pk.html";

                if (System.IO.File.Exists(strPKPath))
                {
                    System.Diagnostics.Process.Start("IExplore.exe", strPKPath);
                }

                // Opens the untrimmed output path in the browser when that directory exists.
                if (System.IO.Directory.Exists(womRequest))
                    System.Diagnostics.Process.Start("IExplore.exe", womRequest);

            }

            catch (System.Exception ex)
            {
                // Catches failures outside the per-file try; the remaining end-of-run steps are
                // skipped.
                System.Windows.Forms.DialogResult result1 = System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

    }
}

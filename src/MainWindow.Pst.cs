/*
 * Converts a list of mbox source files into Aspose PST stores, and provides two helpers for export
 * output: a quoted, comma-separated report row and a JSON wrapper around a message list file.
 * ConvertToPst walks srcMboxFiles and srcFoldersList in step, using the same index for both. It
 * either writes every file into one PST or, when createFolder is checked, opens one PST per
 * account name cut from each file's path. It then turns the rest of each path into a folder chain
 * and hands the resulting folder to ReadFolderStructure. After the loop it closes the open PST,
 * logs a status line, shows the result dialogs and opens the log file and output folder in
 * explorer.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;

namespace MBOXConverterWizard
{
    public partial class MainWindow : Form
    {

        /// <summary>
        /// Depends on form state set before the call: strSourceDirectory, srcMboxFiles,
        /// srcFoldersList, mailFileMboxFlag and the output controls. It writes personalStorage, the
        /// dbname fields and currentMailboxName as it goes, so ReadFolderStructure sees the store
        /// and names for the current file.
        /// </summary>
        private void ConvertToPst()
        {
            try
            {
                // Name of the account PST now open in per-account mode. It starts empty, so the
                // first non-empty account name found always opens a PST.
                string currDBName = string.Empty;
                int srcDirLength = -1;
                // Cleared so the Dispose checks further down only ever close a store opened in
                // this run.
                personalStorage = null;

                // Single-PST mode: every file goes into one store at the output path, and folder
                // names are taken relative to the source directory root.
                if (!createFolder.Checked)
                {
                    dbname = outputPathTextBox.Text;

                    dbname1 = dbname;
                    dbname2 = saveFileDialog.FileName;

                    personalStorage = PersonalStorage.Create(outputPathTextBox.Text.Trim(), FileFormatVersion.Unicode);

                    personalStorage.Store.ChangeDisplayName(saveFileDialog.FileName);

                    srcDirLength = strSourceDirectory.Length;
                }
                else
                {
                    System.IO.DirectoryInfo DirInf;
                    // Per-account mode: the output path becomes a folder, and account PSTs are
                    // created inside it as their names appear.
                    DirInf = System.IO.Directory.CreateDirectory(outputPathTextBox.Text.Trim());
                }
                
                bool recoverMergeSkipNoPst = true;

                // Set when the path has a level below the account segment. In that case the folder
                // chain is built from the PST root rather than under an Inbox folder named after
                // the source directory.
                bool isMailItemArrived = false;

                for (int bv = 0; bv < srcMboxFiles.Count; bv++)
                {
                    try
                    {
                        // Cancellation is checked before each file. Breaking still runs the code
                        // after the loop, which closes the PST and reports the run as recovered.
                        if (exportCancelled)
                            break;

                        isMailItemArrived = false;
                        string storeDisplayName = string.Empty;

                        if (createFolder.Checked && recoverMergeSkipNoPst)
                        {
                            srcDirLength = strSourceDirectory.Length;

                            bool usedMailboxFlag = false;

                            int sourceFileName = -1;

                            if (mailFileMboxFlag)
                            {
                                sourceFileName = srcMboxFiles[bv].IndexOf("\\", strSourceDirectory.Length, StringComparison.CurrentCultureIgnoreCase);
                                
                                int sourceFileName0 = srcMboxFiles[bv].IndexOf("\\", sourceFileName + 1, StringComparison.CurrentCultureIgnoreCase);
                                
                                if (sourceFileName0 != -1)
                                {
                                    isMailItemArrived = true;
                                    srcDirLength = sourceFileName0;
                                }
                                

                                if (sourceFileName != -1)
                                    sourceFileName++;
                            }
                            else
                            {
                                sourceFileName = srcMboxFiles[bv].IndexOf("\\Mulberry\\MAILBOX", 0, StringComparison.CurrentCultureIgnoreCase);

                                if (sourceFileName != -1)
                                {
                                    sourceFileName = srcMboxFiles[bv].IndexOf("\\", sourceFileName, StringComparison.CurrentCultureIgnoreCase);
                                }

                                if (sourceFileName == -1)
                                {
                                    // Second fixed marker. When neither marker is present, the
                                    // account name is the first segment after the source root, as
                                    // in the branch above, but isMailItemArrived stays false.
                                    sourceFileName = srcMboxFiles[bv].IndexOf("\\Thunderbird\\Data\\Mail", 0, StringComparison.CurrentCultureIgnoreCase);

                                    if (sourceFileName == -1)
                                        sourceFileName = srcMboxFiles[bv].IndexOf("\\", strSourceDirectory.Length, StringComparison.CurrentCultureIgnoreCase);
                                    else
                                    {
                                        sourceFileName = srcMboxFiles[bv].IndexOf("\\", sourceFileName, StringComparison.CurrentCultureIgnoreCase);

                                        if (sourceFileName != -1)
                                        {
                                            int sourceFileName0 = srcMboxFiles[bv].IndexOf("\\", sourceFileName + 1, StringComparison.CurrentCultureIgnoreCase);

                                            if (sourceFileName0 != -1)
                                            {
                                                isMailItemArrived = true;
                                                srcDirLength = sourceFileName0;
                                            }
                                        }
                                    }


                                    if (sourceFileName != -1)
                                        sourceFileName++;
                                    else
                                    {

                                        // This runs when a file has neither a known client path
                                        // nor a separator past the source root.
                                        // One-PST-per-account mode is then turned off for every
                                        // later file, and the rest go into one PST named after
                                        // outputPathTextBox with ".pst" added, beside the output
                                        // folder made at the start. The account PST open so far
                                        // is closed first.
                                        recoverMergeSkipNoPst = false;

                                        if (personalStorage != null)
                                            personalStorage.Dispose();

                                        personalStorage = PersonalStorage.Create(outputPathTextBox.Text.Trim() + ".pst", FileFormatVersion.Unicode);

                                        personalStorage.Store.ChangeDisplayName(saveFileDialog.FileName);

                                        // For the fallback PST, folder names are cut relative to
                                        // the source root, and this value carries over to all
                                        // later files.
                                        srcDirLength = strSourceDirectory.Length;
                                    }
                                }
                                else
                                    usedMailboxFlag = true;
                            }
                            // A result of -1 here means no account name was found, so whatever PST
                            // is open stays in use for this file.
                            if (sourceFileName != -1)
                            {
                                string currentMBoxDBName = string.Empty;

                                if (!usedMailboxFlag)
                                {
                                    // The name runs up to the next backslash, or to the end of the
                                    // path when the segment is the last one.
                                    int sourceFileName1 = srcMboxFiles[bv].IndexOf('\\', sourceFileName);

                                    if (sourceFileName1 != -1)
                                    {
                                        currentMBoxDBName = srcMboxFiles[bv].Substring(sourceFileName, sourceFileName1 - sourceFileName);
                                    }
                                    else
                                    {
                                        currentMBoxDBName = srcMboxFiles[bv].Substring(sourceFileName, srcMboxFiles[bv].Length - sourceFileName);
                                    }
                                }
                                else
                                {
                                    // Skips eight characters from the marker start and then moves
                                    // one past the next separator. That lands on the start of the
                                    // segment that becomes the PST name.
                                    sourceFileName += 8;

                                    sourceFileName = srcMboxFiles[bv].IndexOf(Path.DirectorySeparatorChar, sourceFileName);

                                    if (sourceFileName != -1)
                                    {
                                        sourceFileName = sourceFileName + 1;

                                        int sourceFileName1 = srcMboxFiles[bv].IndexOf(Path.DirectorySeparatorChar, sourceFileName);

                                        if (sourceFileName1 != -1)
                                        {
                                            isMailItemArrived = true;
                                            currentMBoxDBName = srcMboxFiles[bv].Substring(sourceFileName, sourceFileName1 - sourceFileName);
                                            srcDirLength = sourceFileName + sourceFileName1 - sourceFileName; // Stav na srcDirLength za da se seche pravilno pateq na sa6tiqt PST zapis!
                                        }
                                        else
                                        {
                                            currentMBoxDBName = srcMboxFiles[bv].Substring(sourceFileName, srcMboxFiles[bv].Length - sourceFileName);
                                        }
                                    }
                                }
                                // A new PST is opened only when the name changes, so consecutive
                                // files with the same account name share one store. Example: names
                                // "a", "a", "b" open two stores. An empty name never replaces the
                                // current store.
                                if (currDBName != currentMBoxDBName && currentMBoxDBName.Length > 0)
                                {
                                    if (personalStorage != null)
                                        personalStorage.Dispose();

                                    string newPstName = outputPathTextBox.Text.Substring(0, outputPathTextBox.Text.Length);

                                    newPstName = newPstName + Path.DirectorySeparatorChar + currentMBoxDBName + ".pst";

                                    dbname = newPstName;
                                    dbname1 = dbname;
                                    // storeDisplayName is cleared at the top of every pass, so dbname2
                                    // gets an empty string here, before it is rebuilt below.
                                    dbname2 = storeDisplayName;

                                    personalStorage = PersonalStorage.Create(newPstName.Trim(), FileFormatVersion.Unicode);

                                    // The store's display name joins the save dialog's file name
                                    // and the account name with a separator.
                                    storeDisplayName = saveFileDialog.FileName + Path.DirectorySeparatorChar + currentMBoxDBName;
                                    personalStorage.Store.ChangeDisplayName(storeDisplayName);

                                    currDBName = currentMBoxDBName;
                                }
                            }
                        }


                        bool folderFlag = false;



                        int mboxType = CheckMboxFile(srcFoldersList[bv]);

                        if (mboxType == -1)
                        {
                            ResetControls();
                        }

                        if (mboxType == 1)
                        {
                            folderFlag = true;
                        }

                        FolderInfo subPF = null;
                        int itemPos = -1;
                        string srcSubFolderNameStr1 = string.Empty;
                        if (isMailItemArrived)
                        {
                            // If reading the root folder throws, subPF stays null.
                            try { subPF = personalStorage.RootFolder; }
                            catch { }
                        }
                        else
                        {
                            // The Inbox-type folder is named after the last segment of the source
                            // directory with ".sbd" removed. Example: "C:\mail\Local.sbd" gives
                            // "Local". Replace removes every ".sbd" in the name, not just the
                            // suffix. If creating the folder throws, the existing predefined Inbox
                            // is used instead.
                            itemPos = strSourceDirectory.ToString().LastIndexOf('\\');

                            if (itemPos != -1)
                            {
                                srcSubFolderNameStr1 = strSourceDirectory.ToString().Substring(itemPos + 1);

                                if (srcSubFolderNameStr1.Length > 4)
                                {
                                    string ext = srcSubFolderNameStr1.Substring(srcSubFolderNameStr1.Length - 4, 4);

                                    if (ext == ".sbd")
                                        srcSubFolderNameStr1 = srcSubFolderNameStr1.Replace(".sbd", "");
                                }

                                try { subPF = personalStorage.CreatePredefinedFolder(srcSubFolderNameStr1, StandardIpmFolder.Inbox); }
                                catch { subPF = personalStorage.GetPredefinedFolder(StandardIpmFolder.Inbox); }
                            }
                            else
                            {
                                // With no backslash in the source directory, the folder is named
                                // "INBOX".
                                try { subPF = personalStorage.CreatePredefinedFolder("INBOX", StandardIpmFolder.Inbox); }
                                catch { subPF = personalStorage.GetPredefinedFolder(StandardIpmFolder.Inbox); }
                            }
                        }
                        string srcSubFolderNameStr = string.Empty;
                        // Takes the path below srcDirLength, for example "Inbox\x". If the index
                        // is out of range, the catch leaves the name empty.
                        try { srcSubFolderNameStr = srcMboxFiles[bv].Substring(srcDirLength + 1); } catch {}

                        // The length checks keep the four-character Substrings below in range.
                        if (srcSubFolderNameStr.Length > 4)
                        {
                            srcSubFolderNameStr = srcSubFolderNameStr.Replace(".mbox", "");
                            // Imenata na podpapkite - INBOX.Spam i INBOX!Spam sa predefinirani, zatova ne mogat da se kreiraqt. Pro6ta zamqna na delimetarite.
                            srcSubFolderNameStr = srcSubFolderNameStr.Replace(@"INBOX.", "");
                            srcSubFolderNameStr = srcSubFolderNameStr.Replace("INBOX!", "");
                            string pr2 = srcSubFolderNameStr.Length > 4 ? srcSubFolderNameStr.Substring(srcSubFolderNameStr.Length - 4, 4) : string.Empty;
                            if (pr2 == ".sbd") srcSubFolderNameStr = srcSubFolderNameStr.Replace(".sbd", "");
                        }
                        

                        bool mozillaMailBox = false;
                        bool tbMailBox = false;
                        if (srcMboxFiles[bv].ToLower().EndsWith(".mbox"))
                        {
                            mozillaMailBox = true;

                            int iii = srcSubFolderNameStr.LastIndexOf(Path.DirectorySeparatorChar);

                            if (iii != -1)
                            {
                                srcSubFolderNameStr = srcSubFolderNameStr.Substring(0, iii);
                            }

                        }
                        else if (srcMboxFiles[bv].ToLower().EndsWith(".sbd"))
                        {
                            tbMailBox = true;

                            int gg = srcSubFolderNameStr.LastIndexOf(Path.DirectorySeparatorChar);

                            if (gg != -1)
                            {
                                srcSubFolderNameStr = srcSubFolderNameStr.Substring(0, gg);
                            }
                        }
                        else
                        {
                            // A file with neither suffix still gets IPF.Note folder handling when
                            // its source folder entry ends in ".sbd".
                            if (srcFoldersList[bv].ToLower().EndsWith(".sbd"))
                            {
                                mozillaMailBox = true;
                            }
                        }

                        // Passed by ref, so any change checkNameOfItem makes applies to the whole
                        // name before it is split into folder levels.
                        checkNameOfItem(ref srcSubFolderNameStr);

                        // itemPos only gates the block below. When neither the source directory
                        // nor the file path has a backslash, no folders are made and messages go
                        // straight into subPF.
                        itemPos = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (itemPos == -1)
                            itemPos = srcMboxFiles[bv].LastIndexOf('\\');

                        if (itemPos != -1)
                        {
                            int mboxname = srcMboxFiles[bv].LastIndexOf('\\');
                            if (mboxname != -1)
                            {
                                string mailboxFileName = srcMboxFiles[bv].Substring(mboxname + 1);
                                string mboxfoldername = mailboxFileName;
                                // Names longer than 40 characters keep their last 40 characters
                                // behind "...". Example: a 50-character name loses its first 10
                                // characters and becomes 43 characters long.
                                if (mboxfoldername.Length > 40)
                                {
                                    mboxfoldername = mboxfoldername.Remove(0, mboxfoldername.Length - 40);
                                    mboxfoldername = "..." + mboxfoldername;
                                }

                                currentMailboxName = mboxfoldername;
                            }

                            // A '|' in a name becomes an extra folder level.
                            srcSubFolderNameStr = srcSubFolderNameStr.Replace('|', Path.DirectorySeparatorChar);

                            // Each segment before a backslash is looked up under the current
                            // folder and added if it is missing, and the walk moves into it.
                            // Example: "Inbox\Sub\Leaf" walks or creates Inbox and Sub, then
                            // handles "Leaf" by mailbox kind.
                            while (true)
                            {
                                itemPos = srcSubFolderNameStr.IndexOf('\\');
                                if (itemPos != -1)
                                {
                                    string csd = srcSubFolderNameStr.Substring(0, itemPos);
                                    FolderInfo localFolder = subPF.GetSubFolder(csd);

                                    if (localFolder == null)
                                        subPF = subPF.AddSubFolder(csd);
                                    else
                                        subPF = localFolder;

                                    srcSubFolderNameStr = srcSubFolderNameStr.Remove(0, itemPos + 1);
                                }
                                else
                                {
                                    // The last segment gets a folder class by kind: ".mbox" and
                                    // ".sbd"-source cases use IPF.Note, ".sbd" files use the
                                    // homepage class, and both reuse an existing folder. The
                                    // folderFlag case adds the folder without looking for an
                                    // existing one. Otherwise subPF stays on the parent.
                                    if (mozillaMailBox)
                                    {
                                        FolderInfo localFolder = subPF.GetSubFolder(srcSubFolderNameStr);

                                        if (localFolder == null)
                                            subPF = subPF.AddSubFolder(srcSubFolderNameStr, "IPF.Note");
                                        else
                                            subPF = localFolder;

                                    }
                                    else
                                    {
                                        if (tbMailBox)
                                        {
                                            FolderInfo localFolder = subPF.GetSubFolder(srcSubFolderNameStr);

                                            if (localFolder == null)
                                                subPF = subPF.AddSubFolder(srcSubFolderNameStr, "IPF.Note.OutlookHomepage");
                                            else
                                                subPF = localFolder;

                                        }
                                        else
                                        {
                                            if (folderFlag)
                                                subPF = subPF.AddSubFolder(srcSubFolderNameStr);
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        // subPF is the folder resolved above, and the file path and its matching
                        // srcFoldersList entry are passed along with it.
                        ReadFolderStructure(bv, 0, subPF, "", srcFoldersList[bv], "", 
                            null, null, null
                            , srcMboxFiles[bv]);
                    }
                    catch (Exception err1)
                    {
                        MessageBox.Show(err1.Message);
                    }

                }

                // Closes whichever PST is still open: the single store, the last account store or
                // the fallback store.
                if (personalStorage != null)
                    personalStorage.Dispose();
                
                string statmessage = string.Empty;

                // A cancelled run is reported as "Recovered", a completed one as "Merged".
                if (exportCancelled)
                {
                    statmessage = "Recovered : ";
                }
                else
                {
                    statmessage = "Merged : ";
                }

                string pstPath = outputPathTextBox.Text.Trim();

                // In per-account mode the reported path is the output folder that holds the
                // account PSTs, or the output folder name with ".pst" added when the rest of the
                // files went into that one PST.
                if (createFolder.Checked && !recoverMergeSkipNoPst)
                {
                    pstPath = pstPath.Substring(0, pstPath.Length);
                    pstPath = pstPath + ".pst";
                }

                statmessage = statmessage + string.Concat(Environment.NewLine, pstPath);

                // A failure while logging is ignored, so the summary dialogs below still appear.
                try
                {
                    string strstatus = "Status: " + pstPath;
                    WriteLogLine(strstatus);

                    if (exportCancelled)
                    {
                        // The character arrays wrap the word in "- " and " - ", giving for example
                        // "- Merged - ".
                        string strstatus1 = new string(new Char[] { '-', ' ' });

                        strstatus1 += "Recovered" + new string(new Char[] { ' ', '-', ' ' });

                        WriteLogLine(strstatus1);
                    }
                    else
                    {
                        string strstatus1 = new string(new Char[] { '-', ' ' });

                        strstatus1 += "Merged" + new string(new Char[] { ' ', '-', ' ' });

                        WriteLogLine(strstatus1);
                    }
                } catch
                {
                }
                
                string destinPath = string.Empty;

                // Chooses the folder to open in explorer. In per-account mode it is the output
                // path itself. Otherwise it is the path up to and including its last backslash,
                // for example "D:\out\a.pst" gives "D:\out\". With no backslash destinPath stays
                // empty, Directory.Exists returns false and nothing is opened.
                int lastSlash = outputPathTextBox.Text.LastIndexOf('\\');

                if (lastSlash != -1)
                {
                    if (createFolder.Checked)
                    {
                        destinPath = outputPathTextBox.Text.Substring(0);
                    }
                    else
                    {
                        destinPath = outputPathTextBox.Text.Substring(0);
                        destinPath = destinPath.Remove(lastSlash + 1);
                    }

                }

                // Controls are reset before the modal dialogs, so the form is already back to its
                // idle state while they are shown.
                ResetControls();

                DialogResult res = MainWindow.TopMostMessageBox.Show(statmessage, messageBoxTitle);
                
                if (exportCancelled)
                {
                    statmessage = "Process aborted !";
                    DialogResult resp = MainWindow.TopMostMessageBox.Show(statmessage, messageBoxTitle);
                }

                // The log file is opened only if a file named logElapsedTime plus ".txt" exists.
                string logTxtFilePath = logElapsedTime + ".txt";

                if (File.Exists(logTxtFilePath))
                {
                    System.Diagnostics.Process.Start("explorer", logTxtFilePath);
                }

                if (System.IO.Directory.Exists(destinPath))
                {
                    System.Diagnostics.Process.Start("explorer", destinPath);
                }
            }
            catch (Exception err1)
            {
                // Errors outside the per-file try end the whole run with a message and a control
                // reset.
                DialogResult res = MessageBox.Show(err1.Message);
                
                ResetControls();
            }

        }

        /// <summary>
        /// Builds one row of seven double-quoted fields, each followed by a comma: delivery time,
        /// subject, body, sender, To list, CC list and msgstring. Each field has its own try, so a
        /// failure writes an empty quoted field and the column count does not change. Double quotes
        /// inside fields are removed rather than escaped, except in msgstring, which is written as
        /// given.
        /// </summary>
        private string ConversionReportRow(MapiMessage msg, MailMessage mm, string msgstring)
        {
            string htmlheader = string.Empty;

            string strSep = "\"";
            string strCommaSep = ",";

            try
            {
                DateTime mydate;
                try
                {
                    // The DateTime is concatenated using its default ToString, so the format
                    // follows the current culture.
                    mydate = msg.DeliveryTime;

                    htmlheader = htmlheader + strSep + mydate + strSep + strCommaSep;
                }
                catch
                {
                    htmlheader = htmlheader + strSep + strSep + strCommaSep;
                }

                try
                {
                    htmlheader = htmlheader + strSep + msg.Subject.Replace(strSep, "") + strSep + strCommaSep;
                }
                catch
                {
                    htmlheader = htmlheader + strSep + strSep + strCommaSep;
                }

                try
                {
                    // A null body throws at Replace and gives an empty field. Bodies over 32500
                    // characters are cut, so a 40000-character body keeps its first 32500.
                    string body = msg.Body;

                    body = body.Replace(strSep, "");

                    if (body.Length > 32500)
                        body = body.Remove(32500);
                    htmlheader = htmlheader + strSep + body + strSep + strCommaSep;
                }
                catch
                {
                    htmlheader = htmlheader + strSep + strSep + strCommaSep;
                }

                try
                {
                    string sendEmailAddress = msg.SenderEmailAddress;

                    sendEmailAddress = sendEmailAddress.Replace(strSep, "");
                    // Spaces become '>', so the address field itself contains no spaces.
                    sendEmailAddress = sendEmailAddress.Replace(" ", ">");

                    htmlheader = htmlheader + strSep + sendEmailAddress + strSep + strCommaSep;
                }
                catch
                {
                    htmlheader = htmlheader + strSep + strSep + strCommaSep;
                }

                try
                {
                    string toEmailAddress = "";

                    try
                    {
                        for (int i = 0; i < mm.To.Count; i++)
                        {
                            if (toEmailAddress.Length == 0)
                            {
                                toEmailAddress = mm.To[i].Address;
                            }
                            else
                            {
                                toEmailAddress = toEmailAddress + " " + mm.To[i].Address;
                            }
                        }
                    }
                    catch
                    {
                    }
                    string sendEmailAddress = toEmailAddress;

                    sendEmailAddress = sendEmailAddress.Replace(strSep, "");
                    sendEmailAddress = sendEmailAddress.Replace(" ", ">");

                    htmlheader = htmlheader + strSep + sendEmailAddress + strSep + strCommaSep;
                }
                catch
                {
                    htmlheader = htmlheader + strSep + strSep + strCommaSep;
                }

                try
                {
                    string ccEmailAddress = "";

                    try
                    {
                        // Same join as the To list: spaces between addresses and inside them end
                        // up as '>'.
                        for (int i = 0; i < mm.CC.Count; i++)
                        {
                            if (ccEmailAddress.Length == 0)
                            {
                                ccEmailAddress = mm.CC[i].Address;
                            }
                            else
                            {
                                ccEmailAddress = ccEmailAddress + " " + mm.CC[i].Address;
                            }
                        }
                    }
                    catch
                    {
                    }

                    string sendEmailAddress = ccEmailAddress;

                    sendEmailAddress = sendEmailAddress.Replace(strSep, "");
                    sendEmailAddress = sendEmailAddress.Replace(" ", ">");

                    htmlheader = htmlheader + strSep + sendEmailAddress + strSep + strCommaSep;
                }
                catch
                {
                    htmlheader = htmlheader + strSep + strSep + strCommaSep;
                }

                try
                {

                    htmlheader = htmlheader + strSep + msgstring + strSep + strCommaSep;
                }
                catch
                {
                    htmlheader = htmlheader + strSep + strSep + strCommaSep;
                }
            }
            catch
            {
            }
            // If an error escapes the field blocks, the row built so far is returned.
            return htmlheader;
        }

        /// <summary>
        /// This writes a JSON opening ["count",{ "Messages": [ (count quoted), then the source
        /// bytes unchanged, then "] }]", and then deletes the source. The source content has to be
        /// the message list items already in JSON form.
        /// </summary>
        public void FMove(string source, string destination)
        {
            // 2^19 = 524288 bytes. The same size serves as the copy buffer and as the buffer size
            // of both FileStreams.
            int bufferSize = (int)Math.Pow(2, 19);
            byte[] buffer = new byte[bufferSize];

            // FileShare.None keeps other handles off both files while copying, and FileMode.Create
            // replaces any existing destination.
            using (System.IO.FileStream fs = new System.IO.FileStream(source, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None, bufferSize))
            using (System.IO.BinaryReader br = new System.IO.BinaryReader(fs))
            using (System.IO.FileStream fs2 = new System.IO.FileStream(destination, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None, bufferSize))
            using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs2))
            {
                // srcMessagesCount is concatenated as text inside quotes. Example: 12 gives
                // ["12",{ then a newline, two spaces and "Messages": [.
                string beginMboxStrJSON = String.Concat("[\"", srcMessagesCount, "\"", ",{" + Environment.NewLine + "  " + "\"Messages\": [");
                // Writing a byte array puts raw bytes in the file, with no length prefix or
                // byte-order mark; BinaryWriter.Write(string) would add a length prefix.
                bw.Write(Encoding.UTF8.GetBytes(beginMboxStrJSON));

                while (true)
                {
                    // Read returns 0 only at end of file. Each pass writes only the bytes actually
                    // read, so a short final read adds no stale buffer data.
                    int msg = br.Read(buffer, 0, bufferSize);

                    if (0 == msg)
                        break;

                    bw.Write(buffer, 0, msg);
                }
                string endMboxStrJSON = "] }]";
                bw.Write(Encoding.UTF8.GetBytes(endMboxStrJSON));
            }
            // Runs after the using blocks have closed both streams, so the source is no longer
            // held open. If copying throws, this line is never reached and the source remains.
            System.IO.File.Delete(source);
        }
    }
}

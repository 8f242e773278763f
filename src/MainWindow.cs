/*
 * Rebuilds the settings form whenever the output format selection changes. The handler first puts
 * a wide set of controls back to a baseline: hidden, unchecked, default label text and an empty
 * path. It then removes the export tab page and copies the selected index into FormatChoice. A
 * chain of index checks turns back on only the controls that choice needs. File-style choices get
 * a suggested output path built from the desktop folder, sourceFolderName or the single source
 * file name, plus a timestamp, while destination-panel choices show server fields instead. Along
 * the way it sets the form fields hintText, mailStorePath and mailProfileFound.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace MBOXConverterWizard
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Runs on every selection change, so it starts with a full reset. Without it, a control
        /// switched on by the previous choice would stay on, because most branches below only make
        /// things visible and rarely hide them again.
        /// </summary>
        private void FormatComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The action button always starts as "Cancel". Only the index 24 and 25 branches
            // change it, to "Archive", and only when archiveCheckBox is checked at that point.
            actionButton.Text = "Cancel";
            eStubCheckBox.Visible = false;
            eStubFolderLabel.Visible = false;
            eStubServerLabel.Visible = false;
            eStubServerTextBox.Visible = false;
            archiveEStubLabel.Visible = false;
            archiveCheckBox.Visible = false;
            archiveCheckBox.Checked = false;
            // Cleared so no path from the previous choice survives. Each branch below writes its
            // own value, apart from the index 22 early return, which leaves it empty.
            outputPathTextBox.Text = "";
            browseButton.Enabled = true;
            // Label texts are restored here because no branch below changes them, so they read the
            // same for every choice.
            dateRangeCheckBox.Text = "Filter Messages by Date:    After 06/30/2008           Before 06/30/2010";
            dateFilterCheckBox.Text = "Filter Messages by Date";

            dateRangeCheckBox.Visible = false;
            includeOptionCheckBox1.Visible = false;
            includeOptionCheckBox2.Visible = false;
            includeOptionCheckBox3.Visible = false;
            includeOptionCheckBox4.Visible = false;
            dateFilterCheckBox.Visible = false;
            includeOptionCheckBox5.Visible = false;

            // Unchecking as well as hiding matters because a hidden checkbox still reports
            // Checked. Without this, an option ticked under one format would stay active, unseen,
            // under the next.
            dateRangeCheckBox.Checked = false;
            includeOptionCheckBox1.Checked = false;
            includeOptionCheckBox2.Checked = false;
            includeOptionCheckBox3.Checked = false;
            includeOptionCheckBox4.Checked = false;
            dateFilterCheckBox.Checked = false;
            includeOptionCheckBox5.Checked = false;

            extraOptionLabel.Visible = false;
            extraOptionComboBox.Visible = false;

            destinationPanel.Visible = false;

            exportOptionsPanel.Visible = false;
            folderHierarchyRadioButton.Visible = false;
            singleFolderRadioButton.Visible = false;

            importOptionsPanel.Visible = false;

            readReceiptCheckBox.Visible = false;
            readReceiptCheckBox.Checked = false;

            // Group box titles are reset too, since the index 14 and 26 branches change
            // targetSelectionGroupBox.Text and nothing else would change it back.
            serverDetailsGroupBox.Visible = false;
            targetSelectionGroupBox.Visible = false;
            targetSelectionGroupBox.Text = "Select an Organization";
            serverDetailsGroupBox.Text = "Exchange Server Details";
            // No branch in this handler adds the export tab page back, so it stays out of
            // settingsTabControl after any selection.
            settingsTabControl.TabPages.Remove(exportTabPage);

            // SelectedIndex is -1 when nothing is selected. That value matches none of the index
            // checks below and ends in the final else branch, which builds a desktop folder path
            // from sourceFolderName.
            FormatChoice = formatComboBox.SelectedIndex;
            // Index 0 produces a single local file. The path box and browse button are shown, and
            // the save dialog is pointed at the desktop with a .pst filter.
            if (FormatChoice ==  0)
            {
                outputPathLabel.Visible = true;
                outputPathTextBox.Visible = true;
                browseButton.Visible = true;

                destinationTitleLabel.Visible = false;
                destinationDescriptionLabel.Visible = false;

                serverNameLabel.Visible = false;
                serverNameTextBox.Visible = false;
                eStubCheckBox.Visible = false;
                eStubServerLabel.Visible = false;
                eStubFolderLabel.Visible = false;
                eStubServerTextBox.Visible = false;

                shortcutCheckBox.Enabled = false;
                shortcutCheckBox.Visible = false;
                shortcutLabel.Visible = false;

                // The desktop folder becomes both the visible starting path and the save dialog's
                // starting directory. Both name-building cases below then append to this same
                // base.
                outputPathTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                saveFileDialog.InitialDirectory = outputPathTextBox.Text;
                hintText = "Check for manual installation. (Aspose Modules for .Net Desktop Applications).";
                saveFileDialog.Filter = "PST-Files (*.pst)|*.pst";
                string ffp = "";
                DateTime curTime = DateTime.Now;
                // The timestamp gives a two-digit day, the full month name in the current culture,
                // the four-digit year, then hours, minutes and seconds joined by dots. It contains
                // no colons, so it can be part of a file name.
                string fn = curTime.ToString("dd MMMM yyyy HH.mm.ss");

                // With exactly one source file, the name is the timestamp, a space and that file's
                // base name. For example, a source ending in "\\Mail\\Inbox.mbox" gives
                // "<desktop>\\<timestamp> Inbox.pst". If the source path has no backslash, the box
                // keeps the bare desktop folder and the dialog's FileName is left unchanged.
                if (srcMboxFiles.Count == 1)
                {
                    string shortname = string.Empty;
                    // Only a backslash is treated as a separator here, so the file name is
                    // whatever follows the last one.
                    int n = srcMboxFiles[0].LastIndexOf('\\');
                    if (n !=  -1)
                    {
                        shortname = srcMboxFiles[0].Substring(n + 1);
                        // Drops the file's extension, so "Inbox.mbox" becomes "Inbox"; a name
                        // without one stays as it is.
                        shortname = Path.GetFileNameWithoutExtension(shortname);
                        ffp = fn + " " + shortname;
                        saveFileDialog.FileName = ffp;
                        outputPathTextBox.Text = (outputPathTextBox.Text + "\\") + ffp + ".pst";
                    }
                }
                else
                {
                    // Any count other than one, zero included, falls here and names the file after
                    // sourceFolderName. Only the exact value "Saved Search Results" gets the
                    // timestamp added, which gives each saved-search export a different name down
                    // to the second.
                    string combineString = string.Empty;
                    if (sourceFolderName != "Saved Search Results")
                        combineString = sourceFolderName;
                    else
                        combineString = sourceFolderName + " " + fn;
                    saveFileDialog.FileName = combineString;
                    // InitialDirectory was set to the desktop folder above, so this gives the same
                    // base as the single-file case, for example "<desktop>\\Sent.pst" when
                    // sourceFolderName is "Sent".
                    outputPathTextBox.Text = ((saveFileDialog.InitialDirectory + "\\") + combineString) + ".pst";
                }

                // The split size combo box is enabled only while splitOutputCheckBox is checked.
                // The same pattern repeats in every branch that shows the split controls.
                splitOutputCheckBox.Visible = true;
                splitSizeComboBox.Visible = true;
                splitOutputCheckBox.Enabled = true;
                if(splitOutputCheckBox.Checked)
                    splitSizeComboBox.Enabled = true;
                else
                    splitSizeComboBox.Enabled = false;
                // The read receipt option appears only when sendNotificationCheckBox is checked.
                // Otherwise it is hidden and unchecked again so it cannot apply silently.
                if (sendNotificationCheckBox.Checked)
                {
                    readReceiptCheckBox.Visible = true;
                    readReceiptCheckBox.Text = "Request Read Receipts.";
                }
                else
                {
                    readReceiptCheckBox.Visible = false;
                    readReceiptCheckBox.Checked = false;
                }
            }
            else
            {
                // Every index other than 0 starts with the split controls hidden and disabled. The
                // destination-panel sub-branches below switch them back on, while index 19 and the
                // final else branch leave them off.
                splitOutputCheckBox.Visible = false;
                splitSizeComboBox.Visible = false;
                splitOutputCheckBox.Enabled = false;
                splitSizeComboBox.Enabled = false;
                // These seven indices use the destination panel in place of a local output path.
                // Each gets its own titles and panels first, then the shared steps after the inner
                // chain run.
                if( 
                    FormatChoice == 14 
                    ||  FormatChoice == 15 
                    || FormatChoice == 16 
                    || FormatChoice == 24 
                    || FormatChoice == 25 
                    || FormatChoice == 26 
                    || FormatChoice == 27
                    )
                {
                    // Indices 24 and 25 are set up almost the same way, differing in title text.
                    // Both show the archive checkbox and both folder-layout radio buttons.
                    if (FormatChoice == 24)
                    {
                        exportTabPage.Text = "Export as MSG";
                        exportFolderLabel.Text = "Export to Specific Folder";
                        destinationTitleLabel.Text = "Export Emails in MSG Format";


                        destinationPanel.Visible = true;

                        splitOutputCheckBox.Visible = true;
                        splitSizeComboBox.Visible = true;
                        splitOutputCheckBox.Enabled = true;
                        if (splitOutputCheckBox.Checked)
                            splitSizeComboBox.Enabled = true;
                        else
                            splitSizeComboBox.Enabled = false;

                        archiveCheckBox.Visible = true;
                        archiveEStubLabel.Visible = true;
                        archiveEStubLabel.Text = "Save eStub Files Containing Link to Archived Email";
                        if (archiveCheckBox.Checked)
                            actionButton.Text = "Archive";

                        folderHierarchyRadioButton.Visible = true;
                        singleFolderRadioButton.Visible = true;
                        // Both radio buttons are set explicitly, so every switch to this format
                        // starts with the folder hierarchy layout chosen, whatever was picked
                        // before.
                        folderHierarchyRadioButton.Checked = true;
                        singleFolderRadioButton.Checked = false;
                    }
                    else if (FormatChoice == 16)
                    {
                        // Index 16 shows only the destination panel and split controls. It gets
                        // neither the archive option nor the folder-layout choice.
                        destinationTitleLabel.Text = "Export Attachments In Original Format";


                        destinationPanel.Visible = true;

                        splitOutputCheckBox.Visible = true;
                        splitSizeComboBox.Visible = true;
                        splitOutputCheckBox.Enabled = true;
                        if (splitOutputCheckBox.Checked)
                            splitSizeComboBox.Enabled = true;
                        else
                            splitSizeComboBox.Enabled = false;
                    }
                    else if (FormatChoice == 25)
                    {
                        exportTabPage.Text = "Export as MSG";
                        exportFolderLabel.Text = "Export to Specific Folder";
                        destinationTitleLabel.Text = "Export Emails in EML Format";


                        destinationPanel.Visible = true;

                        splitOutputCheckBox.Visible = true;
                        splitSizeComboBox.Visible = true;
                        splitOutputCheckBox.Enabled = true;
                        if (splitOutputCheckBox.Checked)
                            splitSizeComboBox.Enabled = true;
                        else
                            splitSizeComboBox.Enabled = false;

                        archiveCheckBox.Visible = true;
                        archiveEStubLabel.Visible = true;
                        archiveEStubLabel.Text = "Save eStub Files Containing Link to Archived Email ";
                        if (archiveCheckBox.Checked)
                            actionButton.Text = "Archive";

                        folderHierarchyRadioButton.Visible = true;
                        singleFolderRadioButton.Visible = true;
                        folderHierarchyRadioButton.Checked = true;
                        singleFolderRadioButton.Checked = false;
                    }
                    else if (FormatChoice == 14)
                    {
                        // Index 14 shows the server details and target selection groups and the
                        // import options panel. It also retitles the target group for choosing a
                        // mailbox or archive.
                        serverDetailsGroupBox.Visible = true;
                        targetSelectionGroupBox.Visible = true;
                        destinationTitleLabel.Text = "Import Emails to Specific Mailbox";


                        importOptionsPanel.Visible = true;

                        destinationPanel.Visible = true;

                        splitOutputCheckBox.Visible = true;
                        splitSizeComboBox.Visible = true;
                        splitOutputCheckBox.Enabled = true;
                        if (splitOutputCheckBox.Checked)
                            splitSizeComboBox.Enabled = true;
                        else
                            splitSizeComboBox.Enabled = false;

                        targetSelectionGroupBox.Text = "Select Mailbox/Archive";
                        serverDetailsGroupBox.Visible = true;
                        serverDetailsGroupBox.Text = "Exchange Server Details";
                    }
                    else if (FormatChoice == 26)
                    {
                        // Index 26 matches index 14 except for the target group title, which asks
                        // for public folders.
                        serverDetailsGroupBox.Visible = true;
                        targetSelectionGroupBox.Visible = true;
                        destinationTitleLabel.Text = "Import Emails to Specific PF";


                        importOptionsPanel.Visible = true;

                        destinationPanel.Visible = true;

                        splitOutputCheckBox.Visible = true;
                        splitSizeComboBox.Visible = true;
                        splitOutputCheckBox.Enabled = true;
                        if (splitOutputCheckBox.Checked)
                            splitSizeComboBox.Enabled = true;
                        else
                            splitSizeComboBox.Enabled = false;

                        targetSelectionGroupBox.Text = "Select Public Folders";
                        serverDetailsGroupBox.Visible = true;
                        serverDetailsGroupBox.Text = "Exchange Server Details";
                    }
                    else if (FormatChoice == 15)
                    {
                        // Index 15 shows the server and target groups but not the import options
                        // panel. It keeps the default group titles.
                        serverDetailsGroupBox.Visible = true;
                        targetSelectionGroupBox.Visible = true;
                        targetSelectionGroupBox.Text = "Select an Organization";
                        serverDetailsGroupBox.Text = "Exchange Server Details";
                        destinationTitleLabel.Text = "Upload PST to Google Drive";


                        destinationPanel.Visible = true;

                        splitOutputCheckBox.Visible = true;
                        splitSizeComboBox.Visible = true;
                        splitOutputCheckBox.Enabled = true;
                        if (splitOutputCheckBox.Checked)
                            splitSizeComboBox.Enabled = true;
                        else
                            splitSizeComboBox.Enabled = false;
                    }
                    else if (FormatChoice == 27)
                    {
                        // Index 27 shows only the destination panel and split controls here. Its
                        // eStub controls are set further down.
                        destinationTitleLabel.Text = "Upload as EDB file";
                        destinationPanel.Visible = true;

                        splitOutputCheckBox.Visible = true;
                        splitSizeComboBox.Visible = true;
                        splitOutputCheckBox.Enabled = true;
                        if (splitOutputCheckBox.Checked)
                            splitSizeComboBox.Enabled = true;
                        else
                            splitSizeComboBox.Enabled = false;
                    }
                    // From here on the steps apply to all seven destination-panel indices,
                    // whichever inner branch ran.
                    hintText = "All fields are required except Folder or User Alias for Archive User.";

                    shortcutCheckBox.Enabled = false;
                    shortcutCheckBox.Visible = false;
                    shortcutLabel.Visible = false;
                    // The export options panel stays hidden for 16, 24 and 25 and is shown for 14,
                    // 15, 26 and 27.
                    if (FormatChoice == 16 || FormatChoice == 24 || FormatChoice == 25)
                    {
                        exportOptionsPanel.Visible = false;
                    }
                    else
                    {
                        exportOptionsPanel.Visible = true;
                    }

                    // The local path controls are hidden because these choices take a server or
                    // destination instead of a file path.
                    outputPathLabel.Visible = false;
                    outputPathTextBox.Visible = false;
                    browseButton.Visible = false;

                    destinationTitleLabel.Visible = true;
                    destinationDescriptionLabel.Visible = true;
                    // Of the seven indices, only 24 hides the server name field.
                    if (FormatChoice == 24)
                    {
                        serverNameLabel.Visible = false;
                        serverNameTextBox.Visible = false;
                    }
                    else
                    {
                        serverNameLabel.Visible = true;
                        serverNameTextBox.Visible = true;
                    }

                    // For these choices the hidden path box holds only a timestamp, in the same
                    // format as above, rather than a folder or file path.
                    DateTime curTime = DateTime.Now;
                    outputPathTextBox.Text = curTime.ToString("dd MMMM yyyy HH.mm.ss");

                    // The eStub controls depend on the choice. Index 25 shows the checkbox and
                    // folder label but not the server fields. Index 27 shows the checkbox with
                    // both labels and the server text box. The other indices, 24 included, keep
                    // them all hidden. Only 24 and 25 enable the archive checkbox.
                    if (FormatChoice == 24)
                    {
                        archiveCheckBox.Enabled = true;
                    }
                    else if (FormatChoice == 25)
                    {
                        eStubCheckBox.Visible = true;
                        eStubCheckBox.Text = "Save eStub Files Containing Link to Archived Email";
                        eStubFolderLabel.Visible = true;
                        eStubServerLabel.Visible = false;
                        eStubServerTextBox.Visible = false;

                        archiveCheckBox.Enabled = true;
                    }
                    else if (FormatChoice == 27)
                    {
                        eStubCheckBox.Visible = true;
                        eStubCheckBox.Text = "Save eStub Files Containing Link to Uploaded EDB";
                        eStubServerLabel.Visible = true;
                        eStubFolderLabel.Visible = true;
                        eStubServerTextBox.Visible = true;
                    }
                    else
                    {
                        eStubCheckBox.Visible = false;
                        eStubServerLabel.Visible = false;
                        eStubFolderLabel.Visible = false;
                        eStubServerTextBox.Visible = false;
                    }
                }
                else if (FormatChoice == 19)
                {
                    // Index 19 writes a local .json file. It shows the path controls and uses the
                    // desktop as the dialog's starting folder, like index 0.
                    outputPathLabel.Visible = true;
                    outputPathTextBox.Visible = true;
                    browseButton.Visible = true;

                    destinationTitleLabel.Visible = false;
                    destinationDescriptionLabel.Visible = false;

                    serverNameLabel.Visible = false;
                    serverNameTextBox.Visible = false;
                    eStubCheckBox.Visible = false;
                    eStubServerLabel.Visible = false;
                    eStubFolderLabel.Visible = false;
                    eStubServerTextBox.Visible = false;

                    shortcutCheckBox.Enabled = false;
                    shortcutCheckBox.Visible = false;
                    shortcutLabel.Visible = false;

                    outputPathTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    saveFileDialog.InitialDirectory = outputPathTextBox.Text;
                    hintText = "Check for manual installation. (Aspose Modules for .Net Desktop Applications).";
                    DateTime curTime = DateTime.Now;
                    string fn2 = curTime.ToString("dd MMMM yyyy HH.mm.ss");

                    // Unlike index 0, the name always comes from sourceFolderName, however many
                    // source files there are. Saved search results again get the timestamp
                    // appended.
                    string combineString = string.Empty;
                    if (sourceFolderName != "Saved Search Results")
                        combineString = sourceFolderName;
                    else
                        combineString = sourceFolderName + " " + fn2;
                    saveFileDialog.FileName = combineString;

                    saveFileDialog.Filter = "JSON Files for Mailbox Exports (*.json)|*.json";
                    // The box held the desktop folder from just above. The result is, for example,
                    // "<desktop>\\Inbox.json" when sourceFolderName is "Inbox".
                    outputPathTextBox.Text = ((outputPathTextBox.Text + "\\") + combineString) + ".json";
                }
                else
                {
                    // All remaining indices, including -1 for no selection, use a local output
                    // path. The shortcut option starts enabled, and the inner checks may disable
                    // it again.
                    shortcutCheckBox.Enabled = true;
                    outputPathLabel.Visible = true;
                    outputPathTextBox.Visible = true;
                    browseButton.Visible = true;

                    destinationTitleLabel.Visible = false;
                    destinationDescriptionLabel.Visible = false;

                    serverNameLabel.Visible = false;
                    serverNameTextBox.Visible = false;
                    eStubCheckBox.Visible = false;
                    eStubServerLabel.Visible = false;
                    eStubFolderLabel.Visible = false;
                    eStubServerTextBox.Visible = false;

                    // Index 17 shows the date filter and four include options, all pre-checked,
                    // while includeOptionCheckBox5 stays hidden. It removes the shortcut option.
                    if (FormatChoice == 17)
                    {
                        dateRangeCheckBox.Visible = true;
                        includeOptionCheckBox1.Visible = true;
                        includeOptionCheckBox2.Visible = true;
                        includeOptionCheckBox3.Visible = true;
                        includeOptionCheckBox4.Visible = true;
                        dateFilterCheckBox.Visible = true;

                        dateRangeCheckBox.Checked = true;
                        includeOptionCheckBox1.Checked = true;
                        includeOptionCheckBox2.Checked = true;
                        includeOptionCheckBox3.Checked = true;
                        includeOptionCheckBox4.Checked = true;
                        dateFilterCheckBox.Checked = true;
                        shortcutCheckBox.Enabled = false;
                        shortcutLabel.Visible = false;
                        shortcutCheckBox.Visible = false;
                        DateTime curTime = DateTime.Now;
                        string fn3 = curTime.ToString("dd MMMM yyyy HH.mm.ss");
                        string ffp = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                        // The path is a folder on the desktop named after the source folder, with
                        // no extension added.
                        if (sourceFolderName != "Saved Search Results")
                            ffp += "\\" + sourceFolderName;
                        else
                            ffp += "\\" + sourceFolderName + " " + fn3;

                        outputPathTextBox.Text = ffp;
                        hintText = "All fields are required except Folder or User Alias for Archive User.";
                    }
                    else if (FormatChoice == 22)
                    {
                        // mailProfileFound is cleared first, so each exit path without a profile
                        // leaves it false. The shortcut option is disabled before any lookup.
                        mailProfileFound = false;
                        shortcutCheckBox.Enabled = false;
                        string storePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        storePath += "\\Apple Computer\\Preferences";
                        // If the preferences folder is missing, a warning is shown and the handler
                        // returns at once. The path box stays empty and hintText is not changed.
                        if (!Directory.Exists(storePath))
                        {
                            string message = "Please Is there Mail Client configured on your system (Please Check  Microsoft Outlook or Apple MAC Email Client)?";
                            System.Windows.Forms.MessageBoxButtons buts = System.Windows.Forms.MessageBoxButtons.OK;
                            DialogResult result2 = System.Windows.Forms.MessageBox.Show(message, messageBoxTitle, buts, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            return;
                        }
                        string pLID = string.Empty;
                        // Reads the file's second line and removes the "<string>" text to get a
                        // profile folder name. Any exception is swallowed, including a missing
                        // file or a null line that makes Replace throw, and pLID then stays empty
                        // or null.
                        try
                        {
                            string mailPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                            mailPath += "\\Apple Computer\\Preferences\\ByHost\\com.apple.email.managedconfig.plist";
                            using (StreamReader sr = new StreamReader(mailPath))
                            {
                                sr.ReadLine();
                                pLID = sr.ReadLine();
                                pLID = pLID.Replace("<string>", "");
                            }
                        }
                        catch { }
                        hintText = "All fields are required except Folder or User Alias for Archive User.";
                        DirectoryInfo d = new DirectoryInfo(storePath);
                        string AirMail = string.Empty;
                        // A folder named by pLID is used only if it exists. Otherwise the first
                        // subfolder whose name ends with "MailProfile", in enumeration order, is
                        // taken.
                        if (!string.IsNullOrEmpty(pLID) && Directory.Exists(storePath + "\\" + pLID))
                        {
                            AirMail = storePath + "\\" + pLID;
                        }
                        else
                        {
                            foreach (DirectoryInfo dInfo in d.EnumerateDirectories())
                            {
                                if (dInfo.Name.EndsWith("MailProfile"))
                                {
                                    AirMail = dInfo.FullName;
                                    break;
                                }
                            }
                        }
                        // When a folder was found, its "Accounts" subfolder becomes mailStorePath
                        // and is shown in the path box. Otherwise a warning is shown and the box
                        // stays empty.
                        if (AirMail.Length > 0)
                        {
                            mailProfileFound = true;
                            AirMail = AirMail + "\\" + "Accounts";
                            mailStorePath = AirMail;
                            outputPathTextBox.Text = mailStorePath;
                        }
                        else
                        {
                            string message = "Please Check Mail Client configured on your system (Please Check  Microsoft Outlook or Apple MAC Client)? ";
                            System.Windows.Forms.MessageBoxButtons buts = System.Windows.Forms.MessageBoxButtons.OK;
                            DialogResult result2 = System.Windows.Forms.MessageBox.Show(message, messageBoxTitle, buts, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        }
                    }
                    else
                    {
                        // For these indices, or whenever suppressLinkFileCheckBox is checked, the
                        // shortcut option is hidden and disabled. Every other choice reaching here
                        // shows it.
                        if(
                            FormatChoice == 5 || 
                            FormatChoice == 12 || 
                            FormatChoice == 13 || 
                            FormatChoice == 17 || 
                            FormatChoice == 19 || 
                            FormatChoice == 20 || 
                            FormatChoice == 23 || 
                            suppressLinkFileCheckBox.Checked
                            )
                        {
                            shortcutCheckBox.Enabled = false;
                            shortcutCheckBox.Visible = false;
                            shortcutLabel.Visible = false;

                            // Index 12 also shows and enables the extra option combo box, which
                            // the reset at the top had hidden.
                            if (FormatChoice == 12)
                            {
                                extraOptionLabel.Visible = true;
                                extraOptionComboBox.Visible = true;
                                extraOptionComboBox.Enabled = true;
                            }
                        }
                        else
                        {
                            shortcutCheckBox.Enabled = true;
                            shortcutCheckBox.Visible = true;
                            shortcutLabel.Visible = true;
                        }

                        // Every remaining choice gets a desktop folder path named after
                        // sourceFolderName, with the same timestamp rule for saved search results,
                        // for example "<desktop>\\Inbox".
                        DateTime tcurTime = DateTime.Now;
                        string tfn = tcurTime.ToString("dd MMMM yyyy HH.mm.ss");

                        string tffp = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                        if (sourceFolderName != "Saved Search Results")
                            tffp += "\\" + sourceFolderName;
                        else
                            tffp += "\\" + sourceFolderName + " " + tfn;

                        outputPathTextBox.Text = tffp;
                        hintText = "All fields are required except Folder or User Alias for Archive User.";
                    }
                }
            }
        }
    }
}

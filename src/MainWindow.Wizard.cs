/*
 * Runs the wizard window. The constructor prepares a temp working folder and selects the first
 * format. Scan builds the source tree on a background thread and then collects the mailbox files.
 * Convert picks a conversion routine by FormatChoice, resets the state the routines share and runs
 * it on one background worker. The CSV, database and JSON routines here end in ResetControls,
 * which on the UI thread re-enables Convert and clears workerThread so another run can start.
 * Helpers classify paths, drive the progress bar, copy the log, look up registry keys, clean names
 * and translate well-known folder names into the user-interface language.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using Microsoft.Identity.Client;
using Microsoft.Win32;

namespace MBOXConverterWizard
{
    /// <summary>
    /// Shape used to marshal AddTreeNode onto the UI thread; the scan passes null as the parent
    /// node and 21 for both image indexes.
    /// </summary>
    public delegate void Add(TreeNode treeNodes, string strSource, int iImage, int yImage);

    public delegate void InvokeLogSwitch(string NewLogString, bool CanceledChecked);

    /// <summary>
    /// Values count up from 30, so MBOXtoMSG is 31, MBOXtoMBOX 32, MBOXtoSINGLEMBOX 33 and
    /// MBOXtoJSON 34; they share ReadFolderStructure's kind switch with the small numbers and must
    /// stay distinct from them.
    /// </summary>
    public enum ConvertBoxTypes
    {
        MBOXtoMULTI = 30,
        MBOXtoMSG,
        MBOXtoMBOX,
        MBOXtoSINGLEMBOX,
        MBOXtoJSON
    }

    /// <summary>
    /// The program's own strings are kept out of the code and looked up by number. This build
    /// carries no table, so each id stands for itself as a marker.
    /// </summary>
    internal static class StringTable
    {
        public static string Get(int id)
        {
            // For example Get(42) returns "[42]".
            return "[" + id + "]";
        }
    }

    public partial class MainWindow : Form
    {
        private const string PRI_EXPLOREREXE = "explorer.exe";
        private const string MSG_MigrationCompleted = "Migration completed.";
        private const string MSG_SimulationCompleted = "Simulation completed.";
        private const string MSG_LogFileIsLocatedAt = " Log file is located at: ";
        private const string MSG_FolderStructurePerserved = "The folder structure has been preserved.";

        private string messageBoxTitle = "MBOX Converter Wizard";
        private string hintText = string.Empty;
        private bool mailProfileFound;
        private string mailStorePath = string.Empty;
        /// <summary>
        /// Last segment of the source path, set by Scan; the single-MBOX output file is named after
        /// it.
        /// </summary>
        private string sourceFolderName = string.Empty;
        /// <summary>
        /// Source path without trailing backslashes; the CSV, database and Exchange folder scans,
        /// the conversion report and the conversion log all use it.
        /// </summary>
        private string strSourceDirectory = string.Empty;
        /// <summary>
        /// Filled together, so index i names the same mailbox in srcMboxFiles and srcFoldersList;
        /// ConvertToJson reads both by one index.
        /// </summary>
        private List<string> srcMboxFiles = new List<string>();
        private List<string> srcFoldersList = new List<string>();
        private List<string> sourceFoldersList = new List<string>();
        private List<string> sourceFoldersUser = new List<string>();
        private int FormatChoice;
        private PersonalStorage personalStorage;
        private string dbname, dbname1, dbname2;
        private bool mailFileMboxFlag;
        private string logElapsedTime = string.Empty;
        private DataTable MappedData;
        private string SourceStructure = string.Empty;
        private bool ShowFirst25Rows;
        private int CurrentConversionType;
        /// <summary>
        /// JSON objects written in this run; every object after the first gets a leading comma.
        /// Reset to 0 on each Convert.
        /// </summary>
        private int srcMessagesCount;
        private int iAsposeTimeoutCounter;
        private string cl_userEmail, cl_sourcefolder, cl_impersonatedUser;
        private bool cl_picExists, cl_isContactsFolder;
        private bool boolFolderMaintenece;
        private bool blnMakeOutlookDestination;
        private bool ShowConversionSheet;
        private bool boolFirstFolderIsUser;
        private string gblDestinationRootFolder = string.Empty;
        private string currentMailboxName = string.Empty;
        private string strCurrentSourceFile = string.Empty;
        private string strResultStorePath = string.Empty;
        private TreeNode addedTreeNode;
        /// <summary>
        /// Writer shared by all mailboxes of a single-file run; set to null before each run so the
        /// first mailbox creates it.
        /// </summary>
        private MboxrdStorageWriter mboxrdWriter;
        /// <summary>
        /// 143 is the standard IMAP port without implicit TLS.
        /// </summary>
        private int imapPort = 143;
        private bool showFollowUpNotice;
        private bool imapFolderCreatedUnderInbox;
        private bool useTopLevelNodeImage;
        private string binderArguments = string.Empty;
        private bool detectGzipMailboxes;
        private bool mailboxIsGzip;
        private string mboxWriterPath = string.Empty;
        private Chilkat.Gzip gzip = new Chilkat.Gzip();
        /// <summary>
        /// Non-null while a conversion runs; Convert clicks are ignored until ResetControls clears
        /// it.
        /// </summary>
        private Thread workerThread;

        public MainWindow()
        {
            // InitializeComponent wires FormatComboBox_SelectedIndexChanged first, so setting
            // index 0 below raises it and the first format's controls are set up at start.
            InitializeComponent();
            this.Text = messageBoxTitle;
            workingFolder = Path.Combine(Path.GetTempPath(), "MBOXConverterWizard");
            // CreateDirectory does nothing when the folder already exists, so later starts reuse
            // it.
            Directory.CreateDirectory(workingFolder);
            formatComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// A message box whose owner is a hidden top-most form, so it shows above other windows
        /// even when a worker thread raises it.
        /// </summary>
        internal static class TopMostMessageBox
        {
            public static DialogResult Show(string text, string caption)
            {
                // The 1×1 owner sits far off screen so only the message box is seen; leaving the
                // using block after MessageBox returns disposes it.
                using (Form owner = new Form())
                {
                    owner.TopMost = true;
                    owner.ShowInTaskbar = false;
                    owner.StartPosition = FormStartPosition.Manual;
                    owner.Location = new Point(-2000, -2000);
                    owner.Size = new Size(1, 1);
                    owner.Show();
                    return MessageBox.Show(owner, text, caption);
                }
            }
        }

        private static string ToWindowsPath(string path)
        {
            return path.Replace(Path.DirectorySeparatorChar, '\\');
        }

        private void ScanButton_Click(object sender, EventArgs e)
        {
            // Example: " C:\Mail\Archive\ " becomes "C:\Mail\Archive" with sourceFolderName
            // "Archive". Lists are cleared so a rescan does not add duplicates.
            strSourceDirectory = ToWindowsPath(sourcePathTextBox.Text.Trim()).TrimEnd('\\');
            sourceFolderName = strSourceDirectory.Substring(strSourceDirectory.LastIndexOf('\\') + 1);
            treeView1.Nodes.Clear();
            srcMboxFiles.Clear();
            srcFoldersList.Clear();
            scanButton.Enabled = false;
            Thread scan = new Thread(() =>
            {
                // Invoke blocks until the UI thread has run AddTreeNode, so the lines after it run
                // only once that call has finished.
                treeView1.Invoke(new Add(AddTreeNode), new object[] { null, sourceFolderName, 21, 21 });
                addedTreeNode.Tag = strSourceDirectory;
                FillTreeView1(strSourceDirectory, addedTreeNode);
                // The closing steps run on the UI thread because they read tree nodes and set
                // control state.
                BeginInvoke(new MethodInvoker(() =>
                {
                    CollectMailboxFiles(treeView1.Nodes);
                    treeView1.ExpandAll();
                    lbStatus.Text = srcMboxFiles.Count + " mailboxes found.";
                    scanButton.Enabled = true;
                    // Re-running the format handler lets the format-specific controls reflect the
                    // new scan.
                    FormatComboBox_SelectedIndexChanged(formatComboBox, EventArgs.Empty);
                }));
            });
            // A background thread does not keep the process alive if the window closes mid-scan.
            scan.IsBackground = true;
            scan.Start();
        }

        private void CollectMailboxFiles(TreeNodeCollection nodes)
        {
            // Depth-first and parent before children, so mailboxes are listed in tree order; only
            // existing files that CheckMboxFile rates 1 are taken.
            foreach (TreeNode node in nodes)
            {
                string path = node.Tag as string;
                if (path != null && File.Exists(path) && CheckMboxFile(path) == 1)
                {
                    srcMboxFiles.Add(path);
                    srcFoldersList.Add(path);
                }
                CollectMailboxFiles(node.Nodes);
            }
        }

        private void ConvertButton_Click(object sender, EventArgs e)
        {
            // Only one conversion at a time: a click while workerThread is set does nothing.
            if (workerThread != null)
                return;
            ThreadStart routine = null;
            // Values with no case here, such as 16, 18, 20, 21 or 23, leave routine null and the
            // click does nothing.
            switch (FormatChoice)
            {
                case 0: routine = ConvertToPst; break;
                case 1: routine = ExportToFolders; break;
                case 2: routine = ConvertToOft; break;
                case 3: routine = ConvertToEmlWithReport; break;
                case 4: routine = ConvertToOutlookMsg; break;
                case 5: routine = ConvertToMailEml; break;
                case 6: routine = ConvertMboxToFolderStructure; break;
                case 7: routine = RunMailConversion_Thunderbird; break;
                case 8: routine = RunMailConversion_SeaMonkey; break;
                case 9: routine = RunMailConversion_MboxClient; break;
                case 10: routine = RunMboxtoMboxTask; break;
                case 11: routine = RunMboxtoSingleMboxTask; break;
                case 12: routine = ConvertToThunderbirdMboxTree; break;
                case 13: routine = ConvertCsvFiles; break;
                case 14: routine = () => { if (ConnectExchangeClient()) ImportToExchangeMailbox(); }; break;
                case 15: routine = UploadToImap; break;
                case 17: routine = ConvertDatabases; break;
                case 19: routine = ConvertToJson; break;
                case 22: routine = RunMailConversion_Apple; break;
                case 24: routine = RunMboxtoMSGTask; break;
                case 25: routine = RunMboxtoMultiTask; break;
                case 26: routine = () => { if (ConnectExchangeClient()) ExportSbdMboxFoldersToExchange(); }; break;
            }
            if (routine == null)
                return;
            // Both server routines get the mailbox address from the server box and a source-folder
            // list made of the top-level subfolder names of the source path only, the same name
            // going into both lists.
            if (FormatChoice == 14 || FormatChoice == 26)
            {
                mailboxUri = serverNameTextBox.Text.Trim();
                // PublicClientApplicationBuilder.Create takes a client id, so the text of the user
                // box is passed as that id.
                PublicClientApp = PublicClientApplicationBuilder.Create(txtUserName.Text).Build();
                sourceFoldersList.Clear();
                sourceFoldersUser.Clear();
                foreach (string folder in Directory.GetDirectories(strSourceDirectory))
                {
                    string name = Path.GetFileName(folder);
                    sourceFoldersList.Add(name);
                    sourceFoldersUser.Add(name);
                }
            }
            // Shared state is reset before the worker starts: the stop flag, the single-file
            // writer and the JSON object count.
            exportCancelled = false;
            mboxrdWriter = null;
            srcMessagesCount = 0;
            convertButton.Enabled = false;
            workerThread = new Thread(routine);
            workerThread.IsBackground = true;
            workerThread.Start();
        }

        private void ConvertCsvFiles()
        {
            try
            {
                Directory.CreateDirectory(outputPathTextBox.Text);
                // Top-level CSV files only, each written to an .mbox of the same base name; the
                // first exception ends the loop and is shown, and ResetControls runs afterwards.
                foreach (string file in Directory.GetFiles(strSourceDirectory, "*.csv"))
                    ConvertMailDataCsvToMbox(file, outputPathTextBox.Text + "\\" + Path.GetFileNameWithoutExtension(file) + ".mbox");
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
            ResetControls();
        }

        private void ConvertDatabases()
        {
            try
            {
                Directory.CreateDirectory(outputPathTextBox.Text);
                // Searches all subfolders, writing one .txt per database into the single output
                // folder, named by the database's base name.
                foreach (string file in Directory.GetFiles(strSourceDirectory, "*.sqlite", SearchOption.AllDirectories))
                {
                    StreamWriter output = new StreamWriter(outputPathTextBox.Text + "\\" + Path.GetFileNameWithoutExtension(file) + ".txt");
                    ExportDatabaseTables(file, ref output);
                    output.Close();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
            ResetControls();
        }

        private void ConvertToJson()
        {
            try
            {
                // GetTempFileName creates an empty file, which ReadFolderStructure then appends to
                // for every mailbox in turn.
                string tempFile = Path.GetTempFileName();
                for (int i = 0; i < srcMboxFiles.Count && !exportCancelled; i++)
                {
                    currentMailboxName = srcMboxFiles[i].Substring(srcMboxFiles[i].LastIndexOf('\\') + 1);
                    // As in the other routines, a mailbox that cannot be read is skipped.
                    try
                    {
                        // Cancellation is checked between mailboxes here and between messages
                        // inside ReadFolderStructure.
                        ReadFolderStructure(i, (int)ConvertBoxTypes.MBOXtoJSON, null, tempFile, srcFoldersList[i], "", null, null, null, srcMboxFiles[i]);
                    }
                    catch (Exception e)
                    {
                        WriteLogLine(currentMailboxName + ": " + e.Message);
                    }
                }
                // The collected file goes to FMove with the trimmed output path only after all
                // mailboxes are processed.
                FMove(tempFile, outputPathTextBox.Text.Trim());
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
            ResetControls();
        }

        /// <summary>
        /// -1 when the path cannot be read, 1 when it is a mailbox file, 0 otherwise.
        /// </summary>
        private int CheckMboxFile(string path)
        {
            try
            {
                // A folder gives 0, a path that is neither file nor folder gives -1, and any
                // exception, for example from IsMailboxFile, also gives -1.
                if (!File.Exists(path))
                    return Directory.Exists(path) ? 0 : -1;
                return IsMailboxFile(path) ? 1 : 0;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Puts the window back to idle. Runs on the UI thread; the source lists stay as they are.
        /// </summary>
        private void ResetControls()
        {
            // Invoke is synchronous, so a worker calling this waits until the UI is reset and
            // workerThread is cleared.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(ResetControls));
                return;
            }
            convertButton.Enabled = true;
            SetProgressState(-2);
            workerThread = null;
        }

        /// <summary>
        /// A value of 0 or more sets the progress bar; -2 clears it and -3 fills it.
        /// </summary>
        private void SetProgressState(int value)
        {
            if (progressBar.InvokeRequired)
            {
                // BeginInvoke does not wait, so a worker keeps running while the bar updates.
                progressBar.BeginInvoke(new Action<int>(SetProgressState), value);
                return;
            }
            // Negative values other than -2 and -3, such as -1, change nothing, and values above
            // Maximum are capped.
            if (value == -2)
                progressBar.Value = progressBar.Minimum;
            else if (value == -3)
                progressBar.Value = progressBar.Maximum;
            else if (value >= 0)
                progressBar.Value = Math.Min(value, progressBar.Maximum);
        }

        private void killProcess_Mapibridge()
        {
            // Every process named mapibridge is killed; one that has already exited or cannot be
            // killed is skipped.
            foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcessesByName("mapibridge"))
            {
                try
                {
                    process.Kill();
                }
                catch
                {
                }
            }
        }

        private void SaveMigrationLog(string destination, string logFile)
        {
            string source = strSourceDirectory + "\\conversion.log";
            if (!File.Exists(source))
                return;
            // logFile must contain a backslash: the part before the last one is created as a
            // folder, and the log copy overwrites an existing file.
            Directory.CreateDirectory(logFile.Substring(0, logFile.LastIndexOf('\\')));
            File.Copy(source, logFile, true);
        }

        private bool CheckLotusNotesInstalled()
        {
            // OpenSubKey returns null for a missing key, so the answer only reflects whether the
            // key exists.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Lotus\Notes"))
                return key != null;
        }

        private bool CheckLotusNotesBinding()
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"Notes.NotesSession"))
                return key != null;
        }

        /// <summary>
        /// Replaces the characters that a folder or file name cannot hold. The backslash stays:
        /// ConvertToPst passes a folder path through here and splits it at the backslashes after.
        /// </summary>
        private void checkNameOfItem(ref string name)
        {
            // Example: " Re: plan? " becomes "Re_ plan_", and "Notes. " becomes "Notes" because
            // spaces are trimmed before trailing dots.
            foreach (char c in "/:*?\"<>|\t\r\n")
                name = name.Replace(c, '_');
            name = name.Trim().TrimEnd('.');
        }

        /// <summary>
        /// Each array holds seven names in the same order as EnglishFolderNames and the rows of
        /// SourceFolderNames; the lookups below rely on that shared index.
        /// </summary>
        private static readonly Dictionary<string, string[]> LocalizedFolderNames = new Dictionary<string, string[]>
        {
            // Deleted Items, Inbox, Outbox, Drafts, Sent Items, Junk, Archive.
            { "de", new[] { "Gelöschte Elemente", "Posteingang", "Postausgang", "Entwürfe", "Gesendete Elemente", "Junk-E-Mail", "Archiv" } },
            { "fr", new[] { "Éléments supprimés", "Boîte de réception", "Boîte d'envoi", "Brouillons", "Éléments envoyés", "Courrier indésirable", "Archives" } },
            { "es", new[] { "Elementos eliminados", "Bandeja de entrada", "Bandeja de salida", "Borradores", "Elementos enviados", "Correo no deseado", "Archivo" } },
            { "it", new[] { "Posta eliminata", "Posta in arrivo", "Posta in uscita", "Bozze", "Posta inviata", "Posta indesiderata", "Archivio" } },
            { "nl", new[] { "Verwijderde items", "Postvak IN", "Postvak UIT", "Concepten", "Verzonden items", "Ongewenste e-mail", "Archief" } },
        };

        private static readonly string[] EnglishFolderNames = { "Deleted Items", "Inbox", "Outbox", "Drafts", "Sent Items", "Junk E-mail", "Archive" };

        private static readonly string[][] SourceFolderNames =
        {
            new[] { "Trash", "Deleted Items", "Deleted" },
            new[] { "Inbox" },
            new[] { "Outbox", "Unsent Messages" },
            new[] { "Drafts" },
            new[] { "Sent", "Sent Items", "Sent Messages" },
            new[] { "Junk", "Junk E-mail", "Spam" },
            new[] { "Archive", "Archives" },
        };

        private static string[] CurrentFolderNames()
        {
            string[] names;
            // Keyed by the two-letter UI language; any language not listed, such as "ja", gets the
            // English names.
            if (LocalizedFolderNames.TryGetValue(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, out names))
                return names;
            return EnglishFolderNames;
        }

        /// <summary>
        /// The well-known folder names in the language of the user interface.
        /// </summary>
        private void GetLocalizedFolderNames(ref string deletedItems, ref string inbox, ref string outbox, ref string drafts, ref string sentItems, ref string extraFolder1, ref string extraFolder2)
        {
            string[] names = CurrentFolderNames();
            deletedItems = names[0];
            inbox = names[1];
            outbox = names[2];
            drafts = names[3];
            sentItems = names[4];
            extraFolder1 = names[5];
            extraFolder2 = names[6];
        }

        /// <summary>
        /// One well-known folder name in the language of the user interface, "" when the name is
        /// not a well-known folder.
        /// </summary>
        private string TranslateFolderName(ref string folderName)
        {
            // Example: with a German UI, " spam " matches row 5 ignoring case and returns
            // "Junk-E-Mail"; folderName itself is not changed.
            string[] names = CurrentFolderNames();
            for (int i = 0; i < SourceFolderNames.Length; i++)
            {
                foreach (string known in SourceFolderNames[i])
                {
                    if (string.Equals(known, folderName.Trim(), StringComparison.OrdinalIgnoreCase))
                        return names[i];
                }
            }
            return "";
        }
    }
}

using System.Drawing;
using System.Windows.Forms;

namespace MBOXConverterWizard
{
    public partial class MainWindow
    {
        private Label sourcePathLabel;
        private TextBox sourcePathTextBox;
        private Button scanButton;
        private CheckBox checkBoxAutoScan;
        private TreeView treeView1;
        private ComboBox formatComboBox;
        private Label outputPathLabel;
        private TextBox outputPathTextBox;
        private Button browseButton;
        private Panel destinationPanel;
        private Label destinationTitleLabel;
        private Label destinationDescriptionLabel;
        private Label serverNameLabel;
        private TextBox serverNameTextBox;
        private CheckBox eStubCheckBox;
        private Label eStubFolderLabel;
        private Label eStubServerLabel;
        private TextBox eStubServerTextBox;
        private CheckBox archiveCheckBox;
        private Label archiveEStubLabel;
        private GroupBox serverDetailsGroupBox;
        private CheckBox chkUseChilkatImap;
        private CheckBox chkRewriteTargetFolder;
        private GroupBox targetSelectionGroupBox;
        private CheckBox chk_UserExists;
        private Panel importOptionsPanel;
        private CheckBox chkTranslateFolderNames;
        private CheckBox chkMigrateToRootFolder;
        private CheckBox chkImportSpecialClassFolders;
        private Panel exportOptionsPanel;
        private RadioButton folderHierarchyRadioButton;
        private RadioButton singleFolderRadioButton;
        private TabControl settingsTabControl;
        private TabPage optionsTabPage;
        private TabPage filterTabPage;
        private TabPage mappingTabPage;
        private TabPage exportTabPage;
        private Label exportFolderLabel;
        private CheckBox splitOutputCheckBox;
        private ComboBox splitSizeComboBox;
        private CheckBox shortcutCheckBox;
        private Label shortcutLabel;
        private CheckBox suppressLinkFileCheckBox;
        private CheckBox sendNotificationCheckBox;
        private CheckBox readReceiptCheckBox;
        private CheckBox createFolder;
        private Label extraOptionLabel;
        private ComboBox extraOptionComboBox;
        private CheckBox dateRangeCheckBox;
        private CheckBox dateFilterCheckBox;
        private CheckBox includeOptionCheckBox1;
        private CheckBox includeOptionCheckBox2;
        private CheckBox includeOptionCheckBox3;
        private CheckBox includeOptionCheckBox4;
        private CheckBox includeOptionCheckBox5;
        private DataGridView dgMapping;
        private ProgressBar progressBar;
        private Label lbStatus;
        private Label secondStatusLabel;
        private Button convertButton;
        private Button actionButton;
        private SaveFileDialog saveFileDialog;

        private static T Place<T>(Control parent, T control, string text, int x, int y, int width, int height) where T : Control
        {
            control.Text = text;
            control.SetBounds(x, y, width, height);
            parent.Controls.Add(control);
            return control;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ClientSize = new Size(900, 640);
            this.StartPosition = FormStartPosition.CenterScreen;

            // Source: folder, scan and the tree of mailboxes found.
            sourcePathLabel = Place(this, new Label(), "Source folder:", 10, 14, 90, 20);
            sourcePathTextBox = Place(this, new TextBox(), "", 100, 10, 420, 22);
            scanButton = Place(this, new Button(), "Scan", 530, 9, 80, 25);
            checkBoxAutoScan = Place(this, new CheckBox(), "EML/MSG only", 620, 10, 140, 22);
            treeView1 = Place(this, new TreeView(), "", 10, 45, 300, 505);

            // Destination: format, path and the format's own controls.
            formatComboBox = Place(this, new ComboBox(), "", 320, 45, 570, 24);
            formatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            formatComboBox.Items.AddRange(new object[] {
                "PST", "EML files in folders", "Outlook templates (OFT)", "EML with conversion report",
                "MSG files (Outlook)", "EML files (mail)", "Thunderbird migration folders", "Thunderbird",
                "SeaMonkey", "MBOX mail client", "MBOX per mailbox", "Single MBOX", "Thunderbird MBOX tree",
                "Mail data (CSV)", "Exchange mailbox", "IMAP server", "\u2014", "Mail database (SQLite)", "\u2014",
                "JSON", "\u2014", "\u2014", "Apple Mail", "\u2014", "MSG files", "EML files", "Exchange public folders" });
            outputPathLabel = Place(this, new Label(), "Destination:", 320, 80, 90, 20);
            outputPathTextBox = Place(this, new TextBox(), "", 410, 77, 390, 22);
            browseButton = Place(this, new Button(), "Browse...", 810, 76, 80, 25);

            destinationPanel = Place(this, new Panel(), "", 320, 105, 570, 110);
            destinationTitleLabel = Place(destinationPanel, new Label(), "", 0, 0, 560, 20);
            destinationDescriptionLabel = Place(destinationPanel, new Label(), "Destination folder:", 0, 22, 120, 20);
            serverNameLabel = Place(destinationPanel, new Label(), "Server:", 0, 46, 120, 20);
            serverNameTextBox = Place(destinationPanel, new TextBox(), "", 125, 44, 300, 22);
            eStubCheckBox = Place(destinationPanel, new CheckBox(), "", 0, 70, 300, 20);
            eStubFolderLabel = Place(destinationPanel, new Label(), "eStub folder", 305, 72, 90, 20);
            eStubServerLabel = Place(destinationPanel, new Label(), "eStub server:", 0, 90, 90, 20);
            eStubServerTextBox = Place(destinationPanel, new TextBox(), "", 95, 88, 200, 22);
            archiveCheckBox = Place(destinationPanel, new CheckBox(), "Archive", 400, 70, 80, 20);
            archiveEStubLabel = Place(destinationPanel, new Label(), "", 300, 90, 265, 20);

            serverDetailsGroupBox = Place(this, new GroupBox(), "Exchange Server Details", 320, 220, 280, 120);
            Place(serverDetailsGroupBox, new Label(), "User:", 8, 22, 70, 20);
            txtUserName = Place(serverDetailsGroupBox, new TextBox(), "", 80, 20, 190, 22);
            Place(serverDetailsGroupBox, new Label(), "Password:", 8, 48, 70, 20);
            txtPasswd = Place(serverDetailsGroupBox, new TextBox(), "", 80, 46, 190, 22);
            txtPasswd.UseSystemPasswordChar = true;
            chkUseChilkatImap = Place(serverDetailsGroupBox, new CheckBox(), "Use Chilkat IMAP", 8, 72, 260, 20);
            chkRewriteTargetFolder = Place(serverDetailsGroupBox, new CheckBox(), "Rewrite target folder", 8, 94, 260, 20);

            targetSelectionGroupBox = Place(this, new GroupBox(), "Select an Organization", 610, 220, 280, 50);
            chk_UserExists = Place(targetSelectionGroupBox, new CheckBox(), "First folder names a user", 8, 20, 260, 22);
            importOptionsPanel = Place(this, new Panel(), "", 610, 275, 280, 70);
            chkTranslateFolderNames = Place(importOptionsPanel, new CheckBox(), "Translate folder names", 0, 0, 270, 22);
            chkMigrateToRootFolder = Place(importOptionsPanel, new CheckBox(), "Create under root folder", 0, 22, 270, 22);
            chkImportSpecialClassFolders = Place(importOptionsPanel, new CheckBox(), "Import into special folders", 0, 44, 270, 22);
            exportOptionsPanel = Place(this, new Panel(), "", 320, 345, 570, 26);
            folderHierarchyRadioButton = Place(exportOptionsPanel, new RadioButton(), "Keep folder hierarchy", 0, 2, 200, 22);
            singleFolderRadioButton = Place(exportOptionsPanel, new RadioButton(), "Single folder", 210, 2, 200, 22);

            // Settings: options, message filter, CSV column mapping and the export page.
            settingsTabControl = Place(this, new TabControl(), "", 320, 375, 570, 175);
            optionsTabPage = Place(settingsTabControl, new TabPage(), "Options", 0, 0, 560, 150);
            splitOutputCheckBox = Place(optionsTabPage, new CheckBox(), "Split output", 5, 5, 110, 20);
            splitSizeComboBox = Place(optionsTabPage, new ComboBox(), "", 120, 4, 100, 22);
            splitSizeComboBox.Items.AddRange(new object[] { "1 GB", "2 GB", "5 GB", "10 GB" });
            createFolder = Place(optionsTabPage, new CheckBox(), "One PST per account", 240, 5, 160, 20);
            sendNotificationCheckBox = Place(optionsTabPage, new CheckBox(), "Send notification", 405, 5, 150, 20);
            shortcutCheckBox = Place(optionsTabPage, new CheckBox(), "", 5, 28, 20, 20);
            shortcutLabel = Place(optionsTabPage, new Label(), "Create a shortcut to the result", 25, 30, 200, 20);
            suppressLinkFileCheckBox = Place(optionsTabPage, new CheckBox(), "No link file", 240, 28, 160, 20);
            readReceiptCheckBox = Place(optionsTabPage, new CheckBox(), "", 405, 28, 150, 20);
            extraOptionLabel = Place(optionsTabPage, new Label(), "Option:", 5, 54, 60, 20);
            extraOptionComboBox = Place(optionsTabPage, new ComboBox(), "", 70, 51, 150, 22);
            dateRangeCheckBox = Place(optionsTabPage, new CheckBox(), "", 5, 76, 540, 20);
            dateFilterCheckBox = Place(optionsTabPage, new CheckBox(), "", 5, 98, 200, 20);
            includeOptionCheckBox1 = Place(optionsTabPage, new CheckBox(), "Mail", 210, 98, 65, 20);
            includeOptionCheckBox2 = Place(optionsTabPage, new CheckBox(), "Contacts", 275, 98, 80, 20);
            includeOptionCheckBox3 = Place(optionsTabPage, new CheckBox(), "Calendar", 355, 98, 80, 20);
            includeOptionCheckBox4 = Place(optionsTabPage, new CheckBox(), "Tasks", 435, 98, 65, 20);
            includeOptionCheckBox5 = Place(optionsTabPage, new CheckBox(), "Notes", 500, 98, 60, 20);

            filterTabPage = Place(settingsTabControl, new TabPage(), "Filter", 0, 0, 560, 150);
            chkSubject = Place(filterTabPage, new CheckBox(), "Subject:", 5, 6, 80, 20);
            txtSubject = Place(filterTabPage, new TextBox(), "", 90, 5, 200, 22);
            chkBody = Place(filterTabPage, new CheckBox(), "Body:", 5, 32, 80, 20);
            txtBody = Place(filterTabPage, new TextBox(), "", 90, 31, 200, 22);
            chkFrom = Place(filterTabPage, new CheckBox(), "From:", 5, 58, 80, 20);
            txtFrom = Place(filterTabPage, new TextBox(), "", 90, 57, 200, 22);
            chkDates = Place(filterTabPage, new CheckBox(), "Dates:", 5, 84, 80, 20);
            dtBegin = Place(filterTabPage, new DateTimePicker(), "", 90, 83, 200, 22);
            dtFinish = Place(filterTabPage, new DateTimePicker(), "", 300, 83, 200, 22);

            mappingTabPage = Place(settingsTabControl, new TabPage(), "Mapping", 0, 0, 560, 150);
            dgMapping = Place(mappingTabPage, new DataGridView(), "", 0, 0, 555, 145);
            dgMapping.AllowUserToAddRows = false;
            dgMapping.Columns.Add("SourceColumn", "Source column");
            dgMapping.Columns.Add("TargetField", "Target field");
            dgMapping.Columns.Add("Header", "Header");

            exportTabPage = Place(settingsTabControl, new TabPage(), "Export", 0, 0, 560, 150);
            exportFolderLabel = Place(exportTabPage, new Label(), "", 5, 5, 300, 20);

            // Status and actions.
            progressBar = Place(this, new ProgressBar(), "", 10, 560, 880, 20);
            lbStatus = Place(this, new Label(), "", 10, 585, 600, 20);
            secondStatusLabel = Place(this, new Label(), "", 10, 607, 600, 20);
            convertButton = Place(this, new Button(), "Convert", 700, 600, 90, 28);
            actionButton = Place(this, new Button(), "Cancel", 800, 600, 90, 28);
            saveFileDialog = new SaveFileDialog();

            scanButton.Click += ScanButton_Click;
            convertButton.Click += ConvertButton_Click;
            formatComboBox.SelectedIndexChanged += FormatComboBox_SelectedIndexChanged;
            actionButton.Click += (sender, e) => exportCancelled = true;
            browseButton.Click += SelectDesinationButton_Click;
            progressBar.Click += ProgressBar_Click;
            sourcePathLabel.Click += CourceAddressLable_Click;
            outputPathLabel.Click += DestAdressLable_Click;
            this.FormClosing += MainWindow_Closing;
            this.ResumeLayout(false);
        }
    }
}

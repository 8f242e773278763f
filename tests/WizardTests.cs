/*
 * xUnit tests that each make their own harness, which gives a fresh window and temporary root, and
 * dispose it at the end of a using block. They drive the window as a user would through Scan,
 * Choose and Check, then assert on private fields and control states read by reflection. Formats
 * are chosen by their index in formatComboBox. Assertions that read control properties run inside
 * `WizardHarness.Ui`, since those properties belong to the UI thread.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MBOXConverterWizard.Tests
{
    public class WizardTests
    {
        [Fact]
        public void ScanListsTheMailboxesOfTheTreeInWindowsForm()
        {
            using (WizardHarness w = new WizardHarness())
            {
                string source = Sample.Create(w.Root);
                w.Scan(source);
                List<string> files = w.Get<List<string>>("srcMboxFiles");
                string win = WizardHarness.Win(source);
                // Order matters, as Assert.Equal compares sequences. For example, with win
                // "\tmp\wizard-ab12cd34\Mail" the list must be win+"\Inbox" followed by
                // win+"\Inbox.sbd\Work".
                Assert.Equal(new[] { win + "\\Inbox", win + "\\Inbox.sbd\\Work" }, files);
                Assert.Equal(files, w.Get<List<string>>("srcFoldersList"));
                // The expected name is the last segment of the source path.
                Assert.Equal("Mail", w.Get<string>("sourceFolderName"));
                TreeView tree = w.Get<TreeView>("treeView1");
                // The tree is read on the UI thread, and Contains only needs "Work" somewhere in
                // the joined node texts.
                Assert.Contains("Work", WizardHarness.Ui(() => tree.Nodes[0].Text + "|" + string.Join("|", AllNodeTexts(tree.Nodes))));
            }
        }

        /// <summary>
        /// Walks the tree depth first, yielding each node's text before those of its children.
        /// </summary>
        private static IEnumerable<string> AllNodeTexts(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node.Text;
                foreach (string text in AllNodeTexts(node.Nodes))
                    yield return text;
            }
        }

        [Fact]
        public void ChoosingAFormatReconfiguresThePage()
        {
            using (WizardHarness w = new WizardHarness())
            {
                // The split box is checked before any format is chosen. That lets the next checks
                // see how each format treats an option that is already on.
                w.Check("splitOutputCheckBox");
                w.Choose(14);
                WizardHarness.Ui(() =>
                {
                    Assert.True(w.Get<GroupBox>("serverDetailsGroupBox").Visible);
                    Assert.Equal("Select Mailbox/Archive", w.Get<GroupBox>("targetSelectionGroupBox").Text);
                    Assert.False(w.Get<TextBox>("outputPathTextBox").Visible);
                    // The hidden path is expected to start with today's date, for example "02
                    // March 2020 " in an English culture; the month name depends on the current
                    // culture.
                    Assert.StartsWith(System.DateTime.Now.ToString("dd MMMM yyyy "), w.Get<TextBox>("outputPathTextBox").Text);
                    Assert.True(w.Get<TextBox>("serverNameTextBox").Visible);
                    Assert.True(w.Get<ComboBox>("splitSizeComboBox").Enabled);
                    // Format 14 is expected to remove the export page from the settings tabs.
                    Assert.False(w.Get<TabControl>("settingsTabControl").TabPages.Contains(w.Get<TabPage>("exportTabPage")));
                });
                w.Choose(17);
                WizardHarness.Ui(() =>
                {
                    Assert.False(w.Get<GroupBox>("serverDetailsGroupBox").Visible);
                    Assert.True(w.Get<TextBox>("outputPathTextBox").Visible);
                    Assert.True(w.Get<CheckBox>("includeOptionCheckBox1").Checked);
                    Assert.False(w.Get<CheckBox>("splitOutputCheckBox").Visible);
                    Assert.False(w.Get<ComboBox>("splitSizeComboBox").Enabled);
                });
                // Format 19 is expected to clear the include option that format 17 set, and to
                // switch both the default path and the save dialog to JSON.
                w.Choose(19);
                WizardHarness.Ui(() =>
                {
                    Assert.False(w.Get<CheckBox>("includeOptionCheckBox1").Checked);
                    Assert.EndsWith(".json", w.Get<TextBox>("outputPathTextBox").Text);
                    Assert.Equal("JSON Files for Mailbox Exports (*.json)|*.json", w.Get<SaveFileDialog>("saveFileDialog").Filter);
                });
            }
        }

        [Fact]
        public void ClosingAsksAndIsRefusedWhileAConversionRuns()
        {
            using (WizardHarness w = new WizardHarness())
            {
                string source = Sample.Create(w.Root);
                w.Scan(source);
                // The mailbox becomes a pipe, so the conversion waits in it until the test writes.
                string inbox = Path.Combine(source, "Inbox");
                // Scan ran first, so the scanned list still names Inbox. The original content is
                // kept as Inbox.mbox, and mkfifo, a Unix tool, puts a named pipe at the old path.
                // Opening the pipe blocks until a writer appears.
                File.Move(inbox, inbox + ".mbox");
                System.Diagnostics.Process.Start("mkfifo", inbox).WaitForExit();
                w.Choose(25, Path.Combine(w.Root, "out"));
                // The worker is read directly rather than through Convert, because Convert would
                // wait for a worker that cannot end until the pipe is written.
                Thread worker = WizardHarness.Ui(() =>
                {
                    w.Get<Button>("convertButton").PerformClick();
                    return w.Get<Thread>("workerThread");
                });
                Assert.NotNull(worker);
                // BeginInvoke only queues Close, so this call returns while the closing handler
                // shows its box. Invoke would block the test thread on that modal box.
                WizardHarness.Ui(() => w.Window.BeginInvoke(new MethodInvoker(w.Window.Close)));
                WizardHarness.WaitFor(() => w.CloseMessageBoxes() > 0, 20);
                Assert.Contains("Conversion in progress!", string.Join("\n", w.Shown));
                // The window stays visible after the box is closed, so the close was refused.
                Assert.True(WizardHarness.Ui(() => w.Window.Visible));

                // Another process writes, as this one's file sharing rules would refuse it.
                System.Diagnostics.Process.Start("sh", "-c \"cat '" + inbox + ".mbox' > '" + inbox + "'\"");
                // Boxes shown while the run ends are closed until the worker joins, for up to 60
                // seconds.
                WizardHarness.WaitFor(() => { w.CloseMessageBoxes(); return worker.Join(50); }, 60);
                // Clearing Shown means the next assertion only sees boxes from the second close.
                w.Shown.Clear();
                WizardHarness.Ui(() => w.Window.BeginInvoke(new MethodInvoker(w.Window.Close)));
                WizardHarness.WaitFor(() => w.CloseMessageBoxes() > 0, 20);
                Assert.Contains("Are you sure you want to exit application?", string.Join("\n", w.Shown));
                Assert.True(WizardHarness.Ui(() => w.Window.Visible));
            }
        }

        [Fact]
        public void EnteringTheDestinationBoxOpensOnlyAFolderThatExists()
        {
            using (WizardHarness w = new WizardHarness())
            {
                // No control carries this handler, so it is called as the box's Enter event would.
                System.Reflection.MethodInfo enter = typeof(MainWindow).GetMethod("DestFolTxtBox_Enter",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // Both an existing folder and one that does not exist are tried. There is no
                // assertion, so the test fails only if the handler throws, wrapped by Invoke.
                foreach (string folder in new[] { w.Root, Path.Combine(w.Root, "absent") })
                    WizardHarness.Ui(() =>
                    {
                        w.Get<TextBox>("outputPathTextBox").Text = WizardHarness.Win(folder);
                        enter.Invoke(w.Window, new object[] { null, System.EventArgs.Empty });
                    });
            }
        }

        [Fact]
        public void PstNameOfASingleMailboxIsItsNameWithoutExtension()
        {
            // Each pair is a mailbox file name and the expected stem: "Inbox.mbox" gives "Inbox",
            // while "Al" has no extension and stays "Al". Each pair gets a fresh harness.
            foreach (string[] names in new[] { new[] { "Inbox.mbox", "Inbox" }, new[] { "Al", "Al" } })
            {
                using (WizardHarness w = new WizardHarness())
                {
                    string source = Path.Combine(w.Root, "One");
                    Directory.CreateDirectory(source);
                    File.WriteAllText(Path.Combine(source, names[0]), Sample.Message("alice@example.com", "bob@example.com", "Hi", "Mon, 02 Mar 2020 10:00:00 +0000", "hi"));
                    w.Scan(source);
                    // Going to 1 and back makes sure index 0 is a real change, so its change event
                    // fires even if 0 was already selected.
                    w.Choose(1);
                    w.Choose(0);
                    // For "Inbox.mbox" the path must end in " Inbox.pst", with a space before the
                    // name.
                    Assert.EndsWith(" " + names[1] + ".pst", WizardHarness.Ui(() => w.Get<TextBox>("outputPathTextBox").Text));
                }
            }
        }

        [Fact]
        public void ArchiveHiddenByAnotherFormatIsUnchecked()
        {
            using (WizardHarness w = new WizardHarness())
            {
                // The archive box is checked while format 24 is chosen, and switching to format 1
                // is expected to clear it.
                w.Choose(24);
                w.Check("archiveCheckBox");
                w.Choose(1);
                Assert.False(WizardHarness.Ui(() => w.Get<CheckBox>("archiveCheckBox").Checked));
            }
        }
    }
}

/*
 * Tests of the export to an Exchange-style mailbox store, where the server name is a local folder.
 * Each exported message appears there as a numbered .eml file under user and folder directories.
 * Start scans a source, chooses the format, and sets that folder as the server and Tester as the
 * user. Tests then tick options, convert, and compare Folders, a sorted list of "relative folder:
 * message count" lines, with what they expect. Source builds custom mailbox trees with one message
 * each, and RootName reads the destination root name, which reappears inside the expected folder
 * names.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace MBOXConverterWizard.Tests
{
    public class ExchangeTests
    {
        /// <summary>Folders of the stand-in server (relative to it, '/'-separated) with their .eml count.</summary>
        private static string[] Folders(string server)
        {
            // Groups the files by directory, strips the server path and one separator, and uses
            // '/' so expected strings match on every platform. For example, two files in
            // server/tester/X/Inbox give "tester/X/Inbox: 2". Ordinal sorting fixes the order.
            return Directory.GetFiles(server, "*.eml", SearchOption.AllDirectories)
                .GroupBy(f => Path.GetDirectoryName(f).Substring(server.Length + 1).Replace('\\', '/'))
                .Select(g => g.Key + ": " + g.Count()).OrderBy(s => s, System.StringComparer.Ordinal).ToArray();
        }

        /// <summary>The sample source (or these mailboxes) scanned, the format chosen, the server folder Root/server, user "Tester".</summary>
        private static WizardHarness Start(int format, params string[] mailboxes)
        {
            WizardHarness w = new WizardHarness();
            // With no mailboxes the standard sample tree is scanned; otherwise one message goes to
            // each given path.
            w.Scan(mailboxes.Length == 0 ? Sample.Create(w.Root) : Source(w, mailboxes));
            w.Choose(format);
            // The server name is a folder inside the test root, so the export writes its files
            // there. The user name appears lower-cased as the top folder.
            w.Type("serverNameTextBox", Path.Combine(w.Root, "server"));
            w.Type("txtUserName", "Tester");
            return w;
        }

        [Fact]
        public void MigratingNewImportsUnderTheRootFolderOfTheUsersMailbox()
        {
            using (WizardHarness w = Start(14))
            {
                string server = Path.Combine(w.Root, "server");
                w.Check("chkMigrateToRootFolder");
                // The destination root name is read on the UI thread before converting, because it
                // becomes part of every expected folder name.
                string root = WizardHarness.Ui(() => w.Get<System.Windows.Forms.TextBox>("outputPathTextBox").Text);
                w.Convert();
                // The parts of the folder name are joined by the hidden separator (its marker, escaped).
                string sep = "%3Cexchange folder separator%3E";
                // Ordinal order puts the Inbox.sbd entry first, because '.' sorts before ':'.
                // Nested levels are joined into one folder name by sep instead of becoming
                // subfolders.
                Assert.Equal(new[] { "tester/" + root + sep + "Inbox.sbd" + sep + "Work: 1", "tester/" + root + sep + "Inbox: 2" }, Folders(server));
                Assert.Contains(w.Shown, s => s.Contains("Log file is located at: " + root));
                // Messages in a folder are numbered from 000001.eml.
                Assert.Contains("Subject: Hello Bob", File.ReadAllText(Path.Combine(server, "tester", root + sep + "Inbox", "000001.eml")));
            }
        }

        [Fact]
        public void SbdFoldersGoToContactFoldersUnderTheDestinationRoot()
        {
            using (WizardHarness w = Start(26))
            {
                string server = Path.Combine(w.Root, "server");
                string root = WizardHarness.Ui(() => w.Get<System.Windows.Forms.TextBox>("outputPathTextBox").Text);
                w.Convert();
                // This format keeps each level as a real subfolder under Contacts/root.
                Assert.Equal(new[] { "tester/Contacts/" + root + "/Inbox.sbd/Work: 1", "tester/Contacts/" + root + "/Inbox: 2" }, Folders(server));
                // Each created folder gets a .folderclass file holding IPF.Contact and a newline.
                Assert.Equal("IPF.Contact\n", File.ReadAllText(Path.Combine(server, "tester", "Contacts", root, "Inbox.sbd", "Work", ".folderclass")));
                Assert.Contains(w.Shown, s => s.Contains("successfully exported to '" + root));
            }
        }

        [Fact]
        public void FirstFolderNamesTheMailboxOfEachUser()
        {
            using (WizardHarness w = new WizardHarness())
            {
                string source = Path.Combine(w.Root, "Mail");
                foreach (string user in new[] { "alice", "bob" })
                {
                    Directory.CreateDirectory(Path.Combine(source, user));
                    File.WriteAllText(Path.Combine(source, user, "Inbox"),
                        Sample.Message("x@example.com", user + "@example.com", "For " + user, "Mon, 02 Mar 2020 10:00:00 +0000", "hi"));
                }
                string server = Path.Combine(w.Root, "server");
                w.Scan(source);
                w.Choose(14);
                w.Type("serverNameTextBox", server);
                // With these two options, the first folder level of the source names the user
                // whose mailbox receives the mail, so alice/Inbox and bob/Inbox land in separate
                // user folders.
                w.Check("chk_UserExists");
                w.Check("chkImportSpecialClassFolders");
                w.Convert();
                Assert.Equal(new[] { "alice/Inbox: 1", "bob/Inbox: 1" }, Folders(server));
                Assert.Contains("Subject: For bob", File.ReadAllText(Directory.GetFiles(Path.Combine(server, "bob", "Inbox"))[0]));
            }
        }

        /// <summary>A source of mailboxes at the given relative paths, one message each; returns the source folder.</summary>
        private static string Source(WizardHarness w, params string[] mailboxes)
        {
            string source = Path.Combine(w.Root, "Mail");
            foreach (string mailbox in mailboxes)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(source, mailbox)));
                File.WriteAllText(Path.Combine(source, mailbox), Sample.Message("x@example.com", "y@example.com", "In " + mailbox, "Mon, 02 Mar 2020 10:00:00 +0000", "hi"));
            }
            return source;
        }

        /// <summary>
        /// Read on the UI thread, since the text box belongs to the wizard form.
        /// </summary>
        private static string RootName(WizardHarness w)
        {
            return WizardHarness.Ui(() => w.Get<System.Windows.Forms.TextBox>("outputPathTextBox").Text);
        }

        [Fact]
        public void ASignInThatFailsIsShownAndNothingIsExported()
        {
            foreach (int format in new[] { 14, 26 })
                using (WizardHarness w = Start(format))
                {
                    // An https address replaces the local folder. For both formats, the test
                    // expects the unreachable-server message and neither the log message nor the
                    // success message.
                    w.Type("serverNameTextBox", "https://exchange.example/EWS");
                    w.Convert();
                    Assert.Contains(w.Shown, s => s.Contains("No Exchange server can be reached at https://exchange.example/EWS"));
                    Assert.DoesNotContain(w.Shown, s => s.Contains("Log file is located at") || s.Contains("successfully exported"));
                }
        }

        [Fact]
        public void AFolderThatCannotBeCreatedIsShownForEachArchiveAndTheRunGoesOn()
        {
            // Without "Create under root folder" the parent is a fixed folder that the stand-in server lacks.
            using (WizardHarness w = Start(14))
            {
                w.Convert();
                // The two archives, Inbox and Inbox.sbd/Work, each report the missing parent once,
                // and the run still reaches its log message.
                Assert.Equal(2, w.Shown.Count(s => s.Contains("was not found")));
                Assert.Contains(w.Shown, s => s.Contains("Log file is located at"));
            }
        }

        [Fact]
        public void AnArchiveGoneSinceTheScanIsSkipped()
        {
            foreach (int format in new[] { 14, 26 })
                using (WizardHarness w = Start(format))
                {
                    w.Check("chkMigrateToRootFolder");
                    // Deleted after Start has scanned it, so the run meets an archive that is
                    // gone. Only the Work folder may appear, and the run must still end with its
                    // summary message.
                    File.Delete(Path.Combine(w.Root, "Mail", "Inbox"));
                    w.Convert();
                    Assert.EndsWith("Work: 1", Folders(Path.Combine(w.Root, "server")).Single());
                    Assert.Contains(w.Shown, s => s.Contains("Log file is located at") || s.Contains("successfully exported"));
                }
        }

        [Fact]
        public void TranslatedFolderNamesKeepEveryLetterAndEachLevel()
        {
            foreach (int format in new[] { 14, 26 })
                using (WizardHarness w = Start(format, "Trash/Zoo"))
                {
                    string server = Path.Combine(w.Root, "server");
                    w.Check("chkMigrateToRootFolder");
                    w.Check("chkTranslateFolderNames");
                    string root = RootName(w);
                    w.Convert();
                    string sep = "%3Cexchange folder separator%3E";
                    // With translation on, the Trash level becomes Deleted Items and Zoo is kept
                    // as it is. Format 14 joins the levels with sep, while format 26 nests them
                    // under Contacts/root.
                    Assert.Equal(format == 14 ? "tester/" + root + sep + "Deleted Items" + sep + "Zoo: 1" : "tester/Contacts/" + root + "/Deleted Items/Zoo: 1", Folders(server).Single());
                }
        }

        [Fact]
        public void ARerunReusesTheContactsFolders()
        {
            foreach (int format in new[] { 14, 26 })
                using (WizardHarness w = format == 14 ? Start(14, "Friends$$$mbix") : Start(26))
                {
                    string server = Path.Combine(w.Root, "server");
                    w.Convert();
                    string[] first = Folders(server);
                    w.Convert();
                    // Each folder holds its messages twice.
                    Assert.Equal(first.Select(f => f.Substring(0, f.LastIndexOf(' ') + 1) + 2 * int.Parse(f.Substring(f.LastIndexOf(' ') + 1))), Folders(server));
                    // Both formats are expected to place every folder under Contacts.
                    Assert.All(first, f => Assert.StartsWith("tester/Contacts/", f));
                }
        }

        [Fact]
        public void AccountModePutsATopLevelInboxIntoTheInbox()
        {
            using (WizardHarness w = Start(26, "alice/Inbox"))
            {
                string server = Path.Combine(w.Root, "server");
                w.Check("chk_UserExists");
                w.Check("chkImportSpecialClassFolders");
                w.Convert();
                // The top-level Inbox under the user folder goes straight into that user's Inbox,
                // not into a folder below the destination root.
                Assert.Equal(new[] { "alice/Inbox: 1" }, Folders(server));
            }
        }

        [Fact]
        public void ANestedMailboxThatNoLongerReadsAsOneKeepsItsFolderLevels()
        {
            using (WizardHarness w = Start(26))
            {
                // Rewritten after the scan: Inbox.sbd/Work no longer reads as a mailbox.
                File.WriteAllText(Path.Combine(w.Root, "Mail", "Inbox.sbd", "Work"), "emptied\n");
                string root = RootName(w);
                w.Convert();
                // Only the Inbox.sbd level is checked here; nothing is asserted about Work itself.
                Assert.True(Directory.Exists(Path.Combine(w.Root, "server", "tester", "Contacts", root, "Inbox.sbd")));
            }
        }
    }
}

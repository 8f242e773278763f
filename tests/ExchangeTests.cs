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
            return Directory.GetFiles(server, "*.eml", SearchOption.AllDirectories)
                .GroupBy(f => Path.GetDirectoryName(f).Substring(server.Length + 1).Replace('\\', '/'))
                .Select(g => g.Key + ": " + g.Count()).OrderBy(s => s, System.StringComparer.Ordinal).ToArray();
        }

        /// <summary>The sample source scanned, the format chosen, the server folder Root/server, user "Tester".</summary>
        private static WizardHarness Start(int format)
        {
            WizardHarness w = new WizardHarness();
            w.Scan(Sample.Create(w.Root));
            w.Choose(format);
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
                string root = WizardHarness.Ui(() => w.Get<System.Windows.Forms.TextBox>("outputPathTextBox").Text);
                w.Convert();
                // The parts of the folder name are joined by the hidden separator (its marker, escaped).
                string sep = "%3Cexchange folder separator%3E";
                Assert.Equal(new[] { "tester/" + root + sep + "Inbox.sbd" + sep + "Work: 1", "tester/" + root + sep + "Inbox: 2" }, Folders(server));
                Assert.Contains(w.Shown, s => s.Contains("Log file is located at: " + root));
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
                Assert.Equal(new[] { "tester/Contacts/" + root + "/Inbox.sbd/Work: 1", "tester/Contacts/" + root + "/Inbox: 2" }, Folders(server));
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
                w.Check("chk_UserExists");
                w.Check("chkImportSpecialClassFolders");
                w.Convert();
                Assert.Equal(new[] { "alice/Inbox: 1", "bob/Inbox: 1" }, Folders(server));
                Assert.Contains("Subject: For bob", File.ReadAllText(Directory.GetFiles(Path.Combine(server, "bob", "Inbox"))[0]));
            }
        }
    }
}

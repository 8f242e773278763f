/*
 * Drives the wizard through a scan of the sample mail tree and an upload in format 15 to a local
 * IMAP server, then reads the server's folders back with MailKit to check what arrived. Upload
 * performs the wizard steps and returns the root folder name read from the output box.
 * ServerFolders logs in on its own connection and maps each selectable folder under that root to
 * its message subjects. The static usedRoots set spans every test in the class, so each upload
 * gets a root that no earlier upload in the same run used.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using Xunit;

namespace MBOXConverterWizard.Tests
{
    /// <summary>
    /// Format 15 uploads to the Dovecot server that tests/run starts (tests/imap-server:
    /// 127.0.0.1:143, wizard / secret).
    /// </summary>
    public class ImapTests
    {
        /// <summary>
        /// Text the wizard shows when the IMAP login does not succeed. Both failure tests look for
        /// it and also check that no finish message appears.
        /// </summary>
        private const string LoginFailed = "ICS Providers do NOT allow IMAP access";
        /// <summary>
        /// Roots already handed out in this test run. It is static so it outlives the separate
        /// class instance xUnit creates for each test.
        /// </summary>
        private static readonly HashSet<string> usedRoots = new HashSet<string>();

        /// <summary>
        /// The order matters: the scan comes before the format is chosen, and afterScan runs
        /// between them so a test can change source files the scan has already listed. The password
        /// is typed as given, so a wrong one makes the login fail, and chilkat sets the alternative
        /// IMAP checkbox.
        /// </summary>
        private static string Upload(WizardHarness w, string password, bool chilkat = false, System.Action afterScan = null)
        {
            w.Scan(Sample.Create(w.Root));
            if (afterScan != null)
                afterScan();
            w.Choose(15);
            string root = WizardHarness.Ui(() => w.Get<TextBox>("outputPathTextBox").Text);
            // The root folder is named by the second the format was chosen in: an upload in the
            // same second as an earlier test's would share its folders, so it chooses again.
            while (!usedRoots.Add(root))
            {
                // Sleeping one second ensures the next choice falls in a later second, and
                // switching to format 0 first makes 15 be chosen anew.
                System.Threading.Thread.Sleep(1000);
                w.Choose(0);
                w.Choose(15);
                root = WizardHarness.Ui(() => w.Get<TextBox>("outputPathTextBox").Text);
            }
            w.Type("serverNameTextBox", "127.0.0.1");
            w.Type("txtUserName", "wizard");
            w.Type("txtPasswd", password);
            w.Check("chkUseChilkatImap", chilkat);
            w.Convert();
            return root;
        }

        /// <summary>Full name to subjects of every server folder whose name starts with prefix.</summary>
        private static Dictionary<string, List<string>> ServerFolders(string prefix)
        {
            Dictionary<string, List<string>> found = new Dictionary<string, List<string>>();
            using (ImapClient client = new ImapClient())
            {
                // This is a plain connection on port 143 with no TLS, matching the local test
                // server.
                client.Connect("127.0.0.1", 143, SecureSocketOptions.None);
                client.Authenticate("wizard", "secret");
                // Only the first personal namespace is listed. Nested folders such as the Work
                // folder under Inbox.sbd are expected among the results.
                foreach (IMailFolder folder in client.GetFolders(client.PersonalNamespaces[0]))
                {
                    // Folders outside the root are skipped, as are container folders that cannot
                    // be selected, so path parts such as the root itself or Inbox.sbd are not
                    // counted. This is why the first test expects exactly two entries.
                    if (!folder.FullName.StartsWith(prefix) || !folder.Exists || (folder.Attributes & FolderAttributes.NoSelect) != 0)
                        continue;
                    folder.Open(FolderAccess.ReadOnly);
                    // Message indices run from 0 to Count-1, so subjects are listed in the
                    // server's order.
                    found[folder.FullName] = Enumerable.Range(0, folder.Count).Select(i => folder.GetMessage(i).Subject).ToList();
                    folder.Close();
                }
                client.Disconnect(true);
            }
            return found;
        }

        [Fact]
        public void UploadsEachMailboxIntoItsFolderUnderTheTimestampFolder()
        {
            using (WizardHarness w = new WizardHarness())
            {
                string root = Upload(w, "secret");
                // The finish message must name the same root that was read from the output box,
                // which ties this upload to the folders checked below.
                Assert.Contains(w.Shown, s => s.Contains("Finish uploading \nIMAP folder: " + root));
                // Folder path parts are joined with the hidden separator StringTable.Get(25195).
                Dictionary<string, List<string>> folders = ServerFolders(root);
                Assert.Equal(2, folders.Count);
                Assert.Equal(new[] { "Hello Bob", Sample.NonAsciiSubject }, folders[root + "[25195]Inbox"]);
                Assert.Equal(new[] { "Report" }, folders[root + "[25195]Inbox.sbd[25195]Work"]);
            }
        }

        [Fact]
        public void AWrongPasswordEndsInTheLoginFailedMessage()
        {
            using (WizardHarness w = new WizardHarness())
            {
                Upload(w, "wrong");
                Assert.Contains(w.Shown, s => s.Contains(LoginFailed));
                Assert.DoesNotContain(w.Shown, s => s.Contains("Finish uploading"));
            }
        }

        [Fact]
        public void ChilkatImapIsRefusedItsLicenceAndEndsInTheLoginFailedMessage()
        {
            using (WizardHarness w = new WizardHarness())
            {
                // Here chilkat is true, and the upload ends in the same login-failed message
                // without ever finishing.
                Upload(w, "secret", true);
                Assert.Contains(w.Shown, s => s.Contains(LoginFailed));
                Assert.DoesNotContain(w.Shown, s => s.Contains("Finish uploading"));
            }
        }

        [Fact]
        public void AMailboxAtTheSourceTopThatIsNoLongerAMailboxDoesNotStopTheUpload()
        {
            using (WizardHarness w = new WizardHarness())
            {
                // Rewritten after the scan: the top-level file no longer reads as a mailbox.
                string root = Upload(w, "secret", afterScan: () => System.IO.File.WriteAllText(System.IO.Path.Combine(w.Root, "Mail", "Inbox"), "emptied\n"));
                Assert.Contains(w.Shown, s => s.Contains("Finish uploading \nIMAP folder: " + root));
                // Only Work is checked: the upload finishes and the nested mailbox arrives even
                // though its parent no longer reads as a mailbox.
                Assert.Equal(new[] { "Report" }, ServerFolders(root)[root + "[25195]Inbox.sbd[25195]Work"]);
            }
        }
    }
}

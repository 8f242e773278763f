/*
 * Converts mail trees to format 0 and inspects the result, which ReadStore opens as a zip archive
 * mapping each entry's path to its UTF-8 text. Folders picks out the directory entries, those
 * ending in a slash, in ordinal order so the expected arrays can be written out in full. The tests
 * cover one file for a whole tree, one file per account folder, and a run in which one mailbox
 * disappears after the scan.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace MBOXConverterWizard.Tests
{
    public class PstTests
    {
        [Fact]
        public void OnePstHoldsTheInboxWrapperAndTheSbdFolders()
        {
            using (WizardHarness w = new WizardHarness())
            {
                w.Scan(Sample.Create(w.Root));
                string pst = Path.Combine(w.Root, "Mail.pst");
                w.Choose(0, pst);
                w.Convert();

                Dictionary<string, string> store = ReadStore(pst);
                Assert.Contains("DisplayName: Mail\n", store["store.txt"]);
                // Ordinal order puts Mail/Inbox.sbd/ before Mail/Inbox/ because '.' (0x2E) sorts
                // before '/' (0x2F).
                Assert.Equal(new[] { "Mail/", "Mail/Inbox.sbd/", "Mail/Inbox.sbd/Work/", "Mail/Inbox/" }, Folders(store));
                // Inbox's two messages are stored as two separate .eml entries.
                Assert.Equal(2, store.Keys.Count(k => k.StartsWith("Mail/Inbox/") && k.EndsWith(".eml")));
                Assert.Contains("Subject: Report", store["Mail/Inbox.sbd/Work/Report.eml"]);
                // The shown messages are joined so that a Merged line can be found in any of them.
                Assert.Contains("Merged : ", string.Join("\n", w.Shown));
            }
        }

        [Fact]
        public void OnePstPerAccountFolder()
        {
            using (WizardHarness w = new WizardHarness())
            {
                string source = Path.Combine(w.Root, "Mail");
                foreach (string account in new[] { "Alice", "Bob" })
                {
                    Directory.CreateDirectory(Path.Combine(source, account));
                    File.WriteAllText(Path.Combine(source, account, "Inbox"),
                        Sample.Message("x@example.com", account.ToLower() + "@example.com", "For " + account, "Mon, 02 Mar 2020 10:00:00 +0000", "hello"));
                }
                w.Scan(source);
                string output = Path.Combine(w.Root, "out");
                w.Choose(0, output);
                // createFolder is expected to split the output into one file per account folder,
                // named after that folder.
                w.Check("createFolder");
                w.Convert();

                Assert.Equal(new[] { "Alice.pst", "Bob.pst" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n));
                Dictionary<string, string> bob = ReadStore(Path.Combine(output, "Bob.pst"));
                // Separators are normalised to backslashes, so the display name check holds
                // whichever separator the store uses.
                Assert.Contains("DisplayName: Mail\\Bob\n", bob["store.txt"].Replace('/', '\\'));
                Assert.Equal(new[] { "Mail/", "Mail/Bob/", "Mail/Bob/Inbox/" }, Folders(bob));
                Assert.Equal(new[] { "Mail/Bob/Inbox/For Bob.eml" }, bob.Keys.Where(k => k.EndsWith(".eml")));
            }
        }

        [Fact]
        public void AShortMailboxNameIsConvertedAndAMissingMailboxIsReported()
        {
            using (WizardHarness w = new WizardHarness())
            {
                string source = Sample.Create(w.Root);
                // Jan.mbox is a short mailbox name. Its message is expected in a Mail/Jan folder
                // without the extension, in an .eml entry named after its subject.
                File.WriteAllText(Path.Combine(source, "Jan.mbox"),
                    Sample.Message("x@example.com", "bob@example.com", "January", "Mon, 02 Mar 2020 10:00:00 +0000", "hello"));
                w.Scan(source);
                // The file is removed after the scan, so the converter meets a listed mailbox that
                // no longer exists.
                File.Delete(Path.Combine(source, "Inbox"));
                string pst = Path.Combine(w.Root, "Mail.pst");
                w.Choose(0, pst);
                w.Convert();

                Dictionary<string, string> store = ReadStore(pst);
                Assert.Contains("Mail/Jan/January.eml", store.Keys);
                Assert.Contains("Mail/Inbox.sbd/Work/Report.eml", store.Keys);
                Assert.Contains(w.Shown, s => s.Contains("Inbox"));
            }
        }

        private static Dictionary<string, string> ReadStore(string path)
        {
            using (ZipArchive zip = ZipFile.OpenRead(path))
                return zip.Entries.ToDictionary(e => e.FullName, e => new StreamReader(e.Open(), Encoding.UTF8).ReadToEnd());
        }

        private static string[] Folders(Dictionary<string, string> store)
        {
            return store.Keys.Where(k => k.EndsWith("/")).OrderBy(k => k, System.StringComparer.Ordinal).ToArray();
        }
    }
}

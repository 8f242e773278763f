/*
 * Converts the sample mail tree to several mbox-based layouts and reads the written files back
 * with MimeKit to check the messages, the attachment and the folder shape. ReadBack parses one
 * mbox file into messages, and CheckMailboxes applies the same checks to the Inbox and Work files
 * wherever a layout puts them. Tests for format 22 write under the user's application data folder,
 * so they create a profile folder first and, in finally, delete either that profile or the whole
 * parent folder if the test created it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using Xunit;

namespace MBOXConverterWizard.Tests
{
    public class MboxTests
    {
        /// <summary>The messages of a written mbox file, read back with MimeKit.</summary>
        private static List<MimeMessage> ReadBack(string path)
        {
            // Fails with the path named when the converter did not write the file, rather than
            // with a bare file-open error.
            Assert.True(File.Exists(path), "missing " + path);
            List<MimeMessage> messages = new List<MimeMessage>();
            using (FileStream stream = File.OpenRead(path))
            {
                MimeParser parser = new MimeParser(stream, MimeFormat.Mbox);
                // Messages are parsed until the stream ends, with MimeFormat.Mbox making the
                // parser split messages on their From_ separator lines.
                while (!parser.IsEndOfStream)
                    messages.Add(parser.ParseMessage());
            }
            return messages;
        }

        /// <summary>Inbox and Work of the sample, each read back from its own file.</summary>
        private static void CheckMailboxes(string inboxFile, string workFile)
        {
            List<MimeMessage> inbox = ReadBack(inboxFile);
            Assert.Equal(new[] { "Hello Bob", Sample.NonAsciiSubject }, inbox.Select(m => m.Subject));
            // A body line starting with From must be written escaped as >From, or it would be read
            // back as the start of a new message.
            Assert.Contains("\n>From here on a quoted line", File.ReadAllText(inboxFile));
            List<MimeMessage> work = ReadBack(workFile);
            Assert.Equal("Report", work.Single().Subject);
            // Exactly one MIME part attachment is expected, and its content is decoded when
            // opened, before the trim.
            MimePart attachment = work[0].Attachments.OfType<MimePart>().Single();
            Assert.Equal("report.txt", attachment.FileName);
            using (StreamReader attached = new StreamReader(attachment.Content.Open()))
                Assert.Equal("attached figures", attached.ReadToEnd().Trim());
        }

        [Theory]
        [InlineData(7)]
        [InlineData(8)]
        [InlineData(9)]
        [InlineData(10)]
        public void MailClientFoldersHoldOneMboxAMailbox(int format)
        {
            using (WizardHarness w = new WizardHarness())
            {
                w.Scan(Sample.Create(w.Root));
                string output = Path.Combine(w.Root, "out");
                w.Choose(format, output);
                w.Convert();
                string mail = Path.Combine(output, "Mail");
                CheckMailboxes(Path.Combine(mail, "Inbox", "Inbox.mbox"), Path.Combine(mail, "Inbox.sbd", "Work", "Work.mbox"));
            }
        }

        [Fact]
        public void AppleMailWritesIntoTheMailProfile()
        {
            // The converter finds its destination under this folder. existed records whether the
            // test may delete the whole folder afterwards or only its own profile.
            string apple = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Apple Computer");
            bool existed = Directory.Exists(apple);
            string profile = Path.Combine(apple, "Preferences", "TestMailProfile");
            Directory.CreateDirectory(profile);
            try
            {
                using (WizardHarness w = new WizardHarness())
                {
                    w.Scan(Sample.Create(w.Root));
                    // No destination is passed, so format 22 has to find the profile by itself.
                    w.Choose(22);
                    w.Convert();
                    string mail = Path.Combine(profile, "Accounts", "Mail");
                    CheckMailboxes(Path.Combine(mail, "Inbox", "Inbox.mbox"), Path.Combine(mail, "Inbox.sbd", "Work", "Work.mbox"));
                }
            }
            finally
            {
                // Only what the test created is removed, and a folder that already existed is
                // kept.
                Directory.Delete(existed ? profile : apple, true);
            }
        }

        [Fact]
        public void SingleMboxHoldsAllMessagesAndASecondRunStartsANewFile()
        {
            using (WizardHarness w = new WizardHarness())
            {
                w.Scan(Sample.Create(w.Root));
                string output = Path.Combine(w.Root, "out");
                w.Choose(11, output);
                w.Convert();
                string single = Path.Combine(output, "Mail.mbox");
                // A stray message is appended after the first run to check that it does not
                // survive the second.
                File.AppendAllText(single, Sample.Message("old@example.com", "bob@example.com", "Stale", "Mon, 02 Mar 2020 10:00:00 +0000", "left over"));
                w.Convert();
                List<MimeMessage> all = ReadBack(single);
                // All three sample messages are in one file in folder order, and Stale is absent,
                // so the second Convert started the file afresh.
                Assert.Equal(new[] { "Hello Bob", Sample.NonAsciiSubject, "Report" }, all.Select(m => m.Subject));
                Assert.Single(all[2].Attachments);
            }
        }

        [Fact]
        public void ThunderbirdTreeHasAFileAndAnSbdFolderPerLevelOnEveryRun()
        {
            using (WizardHarness w = new WizardHarness())
            {
                w.Scan(Sample.Create(w.Root));
                string output = Path.Combine(w.Root, "out");
                w.Choose(12, output);
                w.Convert();
                // The top level Mail also gets both a mailbox file and a .sbd directory for its
                // children.
                Assert.True(File.Exists(Path.Combine(output, "Mail")));
                string sbd = Path.Combine(output, "Mail.sbd");
                Assert.True(Directory.Exists(Path.Combine(sbd, "Inbox.sbd", "Work.sbd")));
                CheckMailboxes(Path.Combine(sbd, "Inbox"), Path.Combine(sbd, "Inbox.sbd", "Work"));
                // A second run into the same destination keeps each mailbox in its own file.
                w.Convert();
                // After the second Convert, Inbox and Work must each still hold only their own
                // messages.
                CheckMailboxes(Path.Combine(sbd, "Inbox"), Path.Combine(sbd, "Inbox.sbd", "Work"));
            }
        }

        [Theory]
        [InlineData(7)]
        [InlineData(8)]
        [InlineData(9)]
        [InlineData(22)]
        public void AMailboxThatFailsIsReportedAndTheOthersAreConverted(int format)
        {
            string apple = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Apple Computer");
            bool existed = Directory.Exists(apple);
            string profile = Path.Combine(apple, "Preferences", "TestMailProfile");
            if (format == 22)
                Directory.CreateDirectory(profile);
            try
            {
                using (WizardHarness w = new WizardHarness())
                {
                    string source = Sample.Create(w.Root);
                    w.Scan(source);
                    // Deleting Inbox after the scan makes that mailbox fail during conversion,
                    // while Work below it must still convert.
                    File.Delete(Path.Combine(source, "Inbox"));
                    string output = Path.Combine(w.Root, "out");
                    // Format 22 gets null so it picks its profile destination by itself.
                    w.Choose(format, format == 22 ? null : output);
                    w.Convert();
                    string mail = format == 22 ? Path.Combine(profile, "Accounts", "Mail") : Path.Combine(output, "Mail");
                    Assert.Equal("Report", ReadBack(Path.Combine(mail, "Inbox.sbd", "Work", "Work.mbox")).Single().Subject);
                    // The failure must reach the user as a message naming Inbox.
                    Assert.Contains(w.Shown, s => s.Contains("Inbox"));
                }
            }
            finally
            {
                if (format == 22)
                    Directory.Delete(existed ? profile : apple, true);
            }
        }

        [Fact]
        public void AppleMailWithAOneLineProfileListFindsTheMailProfile()
        {
            string apple = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Apple Computer");
            bool existed = Directory.Exists(apple);
            string profile = Path.Combine(apple, "Preferences", "TestMailProfile");
            Directory.CreateDirectory(profile);
            Directory.CreateDirectory(Path.Combine(apple, "Preferences", "ByHost"));
            // The managed configuration list is written with only an XML declaration, one line in
            // all.
            string list = Path.Combine(apple, "Preferences", "ByHost", "com.apple.email.managedconfig.plist");
            File.WriteAllText(list, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
            try
            {
                using (WizardHarness w = new WizardHarness())
                {
                    w.Choose(22);
                    // Choosing format 22 alone fills the output box, and it must still end at the
                    // test profile's Accounts folder.
                    Assert.EndsWith("TestMailProfile\\Accounts", WizardHarness.Ui(() => w.Get<System.Windows.Forms.TextBox>("outputPathTextBox").Text));
                }
            }
            finally
            {
                File.Delete(list);
                Directory.Delete(existed ? profile : apple, true);
            }
        }
    }
}

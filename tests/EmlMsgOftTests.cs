/*
 * End-to-end tests that drive the wizard through a WizardHarness for the formats that write
 * message files. Each test scans an mbox source, picks a format number and an output folder,
 * optionally changes options or files, converts, and then checks the files written. Run performs
 * that sequence and returns the output folder. Written, AssertLayout, AssertEml and AssertMsg
 * compare the relative paths under its Mail folder with Items, then open the files with MimeKit or
 * as raw bytes. Items lists the sample messages by the folder each ends up in, so its order
 * matters wherever a test indexes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MimeKit;
using Xunit;

namespace MBOXConverterWizard.Tests
{
    public class EmlMsgOftTests
    {
        // The Sample messages by the folder each routine writes them into.
        static readonly string[] Items = { "Inbox/Hello Bob", "Inbox/" + Sample.NonAsciiSubject, "Inbox.sbd/Work/Report" };

        /// <summary>
        /// The steps run in a fixed order. The scan must come before Choose, and setUp runs after
        /// the format is chosen but before Convert, so it can tick filters or alter source files
        /// that were already scanned. Without a source, a fresh sample tree is created under the
        /// harness root.
        /// </summary>
        static string Run(WizardHarness w, int format, Action<WizardHarness> setUp = null, string source = null)
        {
            w.Scan(source ?? Sample.Create(w.Root));
            // Output always goes to Root/out; callers look under its Mail subfolder.
            string output = Path.Combine(w.Root, "out");
            w.Choose(format, output);
            if (setUp != null)
                setUp(w);
            w.Convert();
            return output;
        }

        /// <summary>The files under folder with this extension, as paths relative to it.</summary>
        static string[] Written(string folder, string extension)
        {
            // Substring strips the folder and one separator, so folder/Inbox/Hello Bob.eml gives
            // Inbox/Hello Bob.eml. Ordinal sorting makes the order independent of culture and of
            // the file system.
            return Directory.GetFiles(folder, "*" + extension, SearchOption.AllDirectories)
                .Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        static void AssertLayout(string folder, string extension, params string[] items)
        {
            // Both sorted lists are compared whole, so a missing file, an extra file or a
            // differently named file under the folder each fails the test.
            Assert.Equal(items.Select(i => i + extension).OrderBy(f => f, StringComparer.Ordinal), Written(folder, extension));
        }

        /// <summary>
        /// Checks content as well as layout: the subjects of the first two messages, the first
        /// body, and the single attachment of the nested Report message.
        /// </summary>
        static void AssertEml(string folder, string extension = ".eml")
        {
            AssertLayout(folder, extension, Items);
            MimeMessage first = MimeMessage.Load(Path.Combine(folder, Items[0] + extension));
            Assert.Equal("Hello Bob", first.Subject);
            // The body line starting with "From here" must stay in the first message rather than
            // being taken as the start of another one.
            Assert.Contains("From here on a quoted line", first.TextBody);
            Assert.Equal(Sample.NonAsciiSubject, MimeMessage.Load(Path.Combine(folder, Items[1] + extension)).Subject);
            MimeMessage report = MimeMessage.Load(Path.Combine(folder, Items[2] + extension));
            Assert.Contains("see the attachment", report.TextBody);
            // Single fails unless the message has exactly one attachment; the cast expects it to
            // be a leaf MIME part.
            MimePart attachment = (MimePart)report.Attachments.Single();
            Assert.Equal("report.txt", attachment.FileName);
            using (MemoryStream content = new MemoryStream())
            {
                // DecodeTo undoes the transfer encoding, and Trim ignores surrounding whitespace
                // such as a trailing line end.
                attachment.Content.DecodeTo(content);
                Assert.Equal("attached figures", Encoding.UTF8.GetString(content.ToArray()).Trim());
            }
        }

        /// <summary>
        /// MSG and OFT files are not parsed. Each file must start with the fixed eight-byte
        /// compound-file signature and contain its subject as UTF-16 bytes somewhere inside.
        /// </summary>
        static void AssertMsg(string folder, string extension)
        {
            AssertLayout(folder, extension, Items);
            string[] subjects = { "Hello Bob", Sample.NonAsciiSubject, "Report" };
            for (int i = 0; i < Items.Length; i++)
            {
                byte[] data = File.ReadAllBytes(Path.Combine(folder, Items[i] + extension));
                Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }, data.Take(8));
                // Both sides become dash-separated hex, so the search finds the subject's UTF-16LE
                // byte run as a substring; for example, "Hi" becomes 48-00-69-00.
                Assert.Contains(BitConverter.ToString(Encoding.Unicode.GetBytes(subjects[i])), BitConverter.ToString(data));
            }
        }

        [Fact]
        public void EmlFilesInFolders()
        {
            using (WizardHarness w = new WizardHarness())
                AssertEml(Path.Combine(Run(w, 1), "Mail"));
        }

        [Fact]
        public void OutlookTemplates()
        {
            using (WizardHarness w = new WizardHarness())
                AssertMsg(Path.Combine(Run(w, 2), "Mail"), ".oft");
        }

        [Fact]
        public void EmlWithConversionReportHasOneRowAMessage()
        {
            using (WizardHarness w = new WizardHarness())
            {
                string source = Sample.Create(w.Root);
                // Appends a fourth message to the nested Work mailbox. Its subject holds double
                // quotes, which the file name turns into underscores and which the report is
                // expected to drop.
                File.AppendAllText(Path.Combine(source, "Inbox.sbd", "Work"),
                    Sample.Message("erin@example.com", "bob@example.com", "The \"plan\"", "Fri, 02 Sep 2022 08:00:00 +0000", "plan"));
                string output = Run(w, 3, null, source);
                AssertLayout(Path.Combine(output, "Mail"), ".eml", Items.Concat(new[] { "Inbox.sbd/Work/The _plan_" }).ToArray());
                // The conversion report is read from the source folder, not from the output
                // folder.
                string csv = File.ReadAllText(Path.Combine(source, "ConversionReport.csv"));
                // Each row must be exactly seven quoted fields, each followed by a comma, then a
                // line end, and a quote inside a field would break the match. Four rows are the
                // three sample messages plus the appended one. Because the summed match lengths
                // equal the file length, nothing else can be in the file.
                MatchCollection rows = Regex.Matches(csv, "(\"[^\"]*\",){7}" + Environment.NewLine);
                Assert.Equal(4, rows.Count);
                Assert.Equal(csv.Length, rows.Cast<Match>().Sum(m => m.Length));
                Assert.Contains("\"The plan\",", csv);
                Assert.Contains("\"" + Sample.NonAsciiSubject + "\",\"second message", csv);
            }
        }

        [Fact]
        public void MsgFilesForOutlook()
        {
            using (WizardHarness w = new WizardHarness())
                AssertMsg(Path.Combine(Run(w, 4), "Mail"), ".msg");
        }

        [Fact]
        public void EmlFilesForMail()
        {
            using (WizardHarness w = new WizardHarness())
                AssertEml(Path.Combine(Run(w, 5), "Mail"));
        }

        [Fact]
        public void ThunderbirdMigrationFoldersWithLog()
        {
            using (WizardHarness w = new WizardHarness())
            {
                // This format nests Mail and MigrationLogs inside Thunderbird_-_Migration. Exactly
                // one log file must exist, and it must report both Inbox messages.
                string migration = Path.Combine(Run(w, 6), "Thunderbird_-_Migration");
                AssertEml(Path.Combine(migration, "Mail"));
                string log = Directory.GetFiles(Path.Combine(migration, "MigrationLogs"), "migration_log_*.txt").Single();
                Assert.Contains("Inbox: 2 of 2 messages", File.ReadAllText(log));
            }
        }

        [Fact]
        public void MsgFiles()
        {
            using (WizardHarness w = new WizardHarness())
                AssertMsg(Path.Combine(Run(w, 24), "Mail"), ".msg");
        }

        [Fact]
        public void EmlFiles()
        {
            using (WizardHarness w = new WizardHarness())
                AssertEml(Path.Combine(Run(w, 25), "Mail"));
        }

        [Fact]
        public void FilterKeepsOnlyTheMatchingMessage()
        {
            // Each filter runs as the setUp step between Choose and Convert; the date range covers
            // 1 to 3 March 2020.
            Action<WizardHarness>[] filters =
            {
                w => { w.Check("chkSubject"); w.Type("txtSubject", "REPORT"); },
                w => { w.Check("chkFrom"); w.Type("txtFrom", "carol"); },
                w => WizardHarness.Ui(() =>
                {
                    w.Get<CheckBox>("chkDates").Checked = true;
                    w.Get<DateTimePicker>("dtBegin").Value = new DateTime(2020, 3, 1);
                    w.Get<DateTimePicker>("dtFinish").Value = new DateTime(2020, 3, 3);
                }),
            };
            // kept[i] is the only message that filter i lets through. The subject filter typed in
            // capitals still keeps Report, so subject matching ignores case.
            string[] kept = { Items[2], Items[1], Items[0] };
            // Each filter gets a fresh harness, so the filters never combine.
            for (int i = 0; i < filters.Length; i++)
            {
                using (WizardHarness w = new WizardHarness())
                    AssertLayout(Path.Combine(Run(w, 25, filters[i]), "Mail"), ".eml", kept[i]);
            }
        }

        [Fact]
        public void CancelStopsBetweenMessages()
        {
            using (WizardHarness w = new WizardHarness())
            {
                string source = Path.Combine(w.Root, "Many");
                Directory.CreateDirectory(source);
                StringBuilder mbox = new StringBuilder();
                // 3000 messages keep the worker busy long enough for the cancel click to arrive
                // before it finishes.
                for (int i = 0; i < 3000; i++)
                    mbox.Append(Sample.Message("alice@example.com", "bob@example.com", "Note " + i, "Mon, 02 Mar 2020 10:00:00 +0000", "note " + i));
                File.WriteAllText(Path.Combine(source, "Notes"), mbox.ToString());
                w.Scan(source);
                string output = Path.Combine(w.Root, "out");
                w.Choose(25, output);
                // The click and the read of the workerThread field both run on the UI thread. The
                // thread is taken right after the click so it can be joined later.
                System.Threading.Thread worker = WizardHarness.Ui(() =>
                {
                    w.Get<Button>("convertButton").PerformClick();
                    return w.Get<System.Threading.Thread>("workerThread");
                });
                // At least one written .eml shows that the conversion has started before cancel is
                // clicked.
                WizardHarness.WaitFor(() => Directory.Exists(output) && Written(output, ".eml").Length > 0, 60);
                WizardHarness.Ui(() => w.Get<Button>("actionButton").PerformClick());
                // Message boxes are closed on every poll so the run can end, and Join(50) waits up
                // to 50 ms each time.
                WizardHarness.WaitFor(() => { w.CloseMessageBoxes(); return worker.Join(50); }, 60);
                int written = Written(output, ".eml").Length;
                // At least one file but fewer than all 3000 shows that the run stopped part way.
                Assert.InRange(written, 1, 2999);
                Assert.Contains("Conversion Canceled.", string.Join("\n", w.Shown));
            }
        }

        [Theory]
        [InlineData(1, ".eml")]
        [InlineData(2, ".oft")]
        [InlineData(4, ".msg")]
        [InlineData(5, ".eml")]
        public void AMailboxThatFailsIsReportedAndTheOthersAreWritten(int format, string extension)
        {
            using (WizardHarness w = new WizardHarness())
            {
                string source = Sample.Create(w.Root);
                // The setUp step deletes the Inbox mailbox after the scan, so the conversion meets
                // a mailbox that is gone. Only the nested Report message must be written, and a
                // shown message must name Inbox.
                string output = Run(w, format, x => File.Delete(Path.Combine(source, "Inbox")), source);
                AssertLayout(Path.Combine(output, "Mail"), extension, Items[2]);
                Assert.Contains(w.Shown, s => s.Contains("Inbox"));
            }
        }

        [Fact]
        public void FilterTextWithAColonOrSlashMatches()
        {
            Action<WizardHarness>[] filters =
            {
                w => { w.Check("chkSubject"); w.Type("txtSubject", "Re: plan"); },
                w => { w.Check("chkBody"); w.Type("txtBody", "1/2"); },
            };
            foreach (Action<WizardHarness> filter in filters)
            {
                using (WizardHarness w = new WizardHarness())
                {
                    string source = Path.Combine(w.Root, "Mail");
                    Directory.CreateDirectory(source);
                    // Two messages, and only the first matches either filter; its body "step 1/2"
                    // is what the slash filter looks for.
                    File.WriteAllText(Path.Combine(source, "Inbox"),
                        Sample.Message("alice@example.com", "bob@example.com", "Re: plan", "Mon, 02 Mar 2020 10:00:00 +0000", "step 1/2") +
                        Sample.Message("carol@example.com", "bob@example.com", "Other", "Mon, 02 Mar 2020 11:00:00 +0000", "none"));
                    // The colon in the subject becomes an underscore in the file name, so "Re:
                    // plan" is written as Re_ plan.eml.
                    AssertLayout(Path.Combine(Run(w, 25, filter, source), "Mail"), ".eml", "Inbox/Re_ plan");
                }
            }
        }
    }
}

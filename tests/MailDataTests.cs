/*
 * Converts mail data exported as CSV, as a SQLite database and as mbox files through the wizard,
 * then checks the text the converter writes. ConvertCsv and ConvertStore each build a one-file
 * source under the harness root, scan it, choose a format (13 for CSV, 17 for the database) and
 * convert. The tests then read the output split into lines by Lines, or the dgMapping grid the
 * wizard filled in. Error cases are checked through w.Shown, the messages the wizard displayed.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

namespace MBOXConverterWizard.Tests
{
    public class MailDataTests
    {
        private static string[] Lines(string path)
        {
            // CRLF is normalised to LF before splitting, so the assertions hold for either line
            // ending. A file that ends in a newline yields a final empty string, which the
            // expected arrays include.
            return File.ReadAllText(path).Replace("\r\n", "\n").Split('\n');
        }

        /// <summary>Writes one CSV file into a new source folder, scans it and converts it as mail data (13).</summary>
        private static void ConvertCsv(WizardHarness w, string fileName, string text, string destination)
        {
            // The single CSV sits alone in its own Export folder, so the scan sees nothing else.
            string source = Path.Combine(w.Root, "Export");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, fileName), text);
            w.Scan(source);
            w.Choose(13, destination);
            w.Convert();
        }

        [Fact]
        public void CsvMailDataBecomesAMailboxText()
        {
            using (WizardHarness w = new WizardHarness())
            {
                string output = Path.Combine(w.Root, "out");
                ConvertCsv(w, "contacts.csv",
                    "From,To,Subject,Date,Body,Notes\n" +
                    "alice@example.com,bob@example.com,Hello Bob,2020-03-02 10:00,\"first line, with comma\",x\n" +
                    "carol@example.com,bob@example.com,Second,2021-06-15 12:00,second body,y\n", output);
                // Each CSV row becomes one message. The mapped columns become headers in From, To,
                // Subject, Date order, the Notes column is dropped, and the quoted Body, comma
                // included, becomes the body text. The source ID header is written with no value,
                // each message ends with a blank line, and the final empty string comes from the
                // closing newline.
                Assert.Equal(new[]
                {
                    "X-MBOX-Converter-SourceID:", "X-Mozilla-Status: 0000", "From: alice@example.com", "To: bob@example.com",
                    "Subject: Hello Bob", "Date: 2020-03-02 10:00", "", "first line, with comma", "",
                    "X-MBOX-Converter-SourceID:", "X-Mozilla-Status: 0000", "From: carol@example.com", "To: bob@example.com",
                    "Subject: Second", "Date: 2021-06-15 12:00", "", "second body", "", ""
                }, Lines(Path.Combine(output, "contacts.mbox")));
            }
        }

        [Fact]
        public void AnEmptyDestinationShowsTheErrorAndLeavesTheWindowUsable()
        {
            using (WizardHarness w = new WizardHarness())
            {
                // An empty destination is passed to Choose, so Convert must refuse and display
                // exactly one message.
                ConvertCsv(w, "contacts.csv", "From,Subject\nalice@example.com,Hello\n", "");
                Assert.Single(w.Shown);
                // The window must stay open with Convert still enabled after the error, so the
                // user can correct the destination and retry.
                Assert.True(WizardHarness.Ui(() => w.Window.Visible && w.Get<Button>("convertButton").Enabled));
            }
        }

        [Fact]
        public void LotusNotesExportIsDetectedAndItsFieldsMapped()
        {
            using (WizardHarness w = new WizardHarness())
            {
                string output = Path.Combine(w.Root, "out");
                // The header row begins with the "Enter column name" cell of this export layout.
                // Its Principal, SendTo, CopyTo and PostedDate columns are expected to map to
                // From, To, CC and Date.
                ConvertCsv(w, "notes.csv",
                    "Enter column name,Principal,SendTo,CopyTo,Subject,Body,PostedDate\n" +
                    "Memo,ann@notes.example,ben@notes.example,cy@notes.example,Budget,see figures,2019-01-07\n", output);
                DataGridView grid = w.Get<DataGridView>("dgMapping");
                WizardHarness.Ui(() =>
                {
                    // Cell 1 of each grid row holds the target field. The row for the first column
                    // maps to nothing and reads as an empty string.
                    Assert.Equal(new[] { "", "From", "To", "CC", "Subject", "Body", "Date" },
                        grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value).ToArray());
                });
                string[] lines = Lines(Path.Combine(output, "notes.mbox"));
                // Skip(2) passes the source ID and status headers that open each message, and the
                // seven lines taken run from From to the body.
                Assert.Equal(new[] { "From: ann@notes.example", "To: ben@notes.example", "CC: cy@notes.example", "Subject: Budget", "Date: 2019-01-07", "", "see figures" },
                    lines.Skip(2).Take(7).ToArray());
            }
        }

        /// <summary>
        /// A mail database made by sql in a subfolder of the source, converted as format 17;
        /// returns the lines of its text file.
        /// </summary>
        private static string[] ConvertStore(WizardHarness w, string sql)
        {
            // The database goes in a subfolder, so the scan has to look below the source folder to
            // find it.
            string source = Path.Combine(w.Root, "Db");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            // Version=3 selects SQLite 3, and opening the connection creates the file because it
            // does not exist yet.
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Path.Combine(source, "sub", "store.sqlite") + ";Version=3;"))
            {
                conn.Open();
                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                // One call runs the whole semicolon-separated script, creating every table and
                // row.
                cmd.ExecuteNonQuery();
            }
            w.Scan(source);
            string output = Path.Combine(w.Root, "out");
            w.Choose(17, output);
            w.Convert();
            // The text file takes the database's base name, so store.sqlite becomes store.txt.
            return Lines(Path.Combine(output, "store.txt"));
        }

        [Fact]
        public void SqliteMailDatabaseBecomesARecordWithA24HourDate()
        {
            using (WizardHarness w = new WizardHarness())
            {
                // Buckets names the table that holds the messages. Each row's kind decides which
                // field its value fills, here the subject and the sender.
                string[] lines = ConvertStore(w, "CREATE TABLE Buckets (name TEXT); INSERT INTO Buckets VALUES ('Inbox');" +
                    "CREATE TABLE Inbox (id INTEGER, kind TEXT, value TEXT);" +
                    "INSERT INTO Inbox VALUES (1, 'LithiumIMAPMessage', 'Quarterly report'), (2, 'PineMessage', 'alice@example.com');");
                // Taken after Convert, so it is an upper bound for the date the converter wrote.
                DateTime after = DateTime.Now;
                Assert.Equal(new[] { "<message>", "<type>Converted Email</type>", "From: alice@example.com;", "Subject: Quarterly report" }, lines.Take(4).ToArray());
                Assert.StartsWith("Date: ", lines[4]);
                DateTime written = DateTime.ParseExact(lines[4].Substring(6), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                // With no date row, the record carries a date near the conversion time in 24-hour
                // form. The two-minute window allows for how long the run takes.
                Assert.InRange(written, after.AddMinutes(-2), after);
                Assert.Equal("</message>", lines[5]);
            }
        }

        [Fact]
        public void JsonExportParsesWithEveryMessage()
        {
            using (WizardHarness w = new WizardHarness())
            {
                string source = Path.Combine(w.Root, "Mail");
                Directory.CreateDirectory(source);
                File.WriteAllText(Path.Combine(source, "Inbox"),
                    Sample.Message("alice@example.com", "bob@example.com", "Say \"hi\"", "Mon, 02 Mar 2020 10:00:00 +0000", "line one\n\tline two") +
                    Sample.Message("carol@example.com", "bob@example.com", "=?UTF-8?B?R3LDvMOfZSBhdXMgS8O2bG4=?=", "Tue, 15 Jun 2021 12:00:00 +0000", "second"));
                File.WriteAllText(Path.Combine(source, "Sent"),
                    Sample.Message("bob@example.com", "alice@example.com", "Re: hi", "Wed, 16 Jun 2021 09:00:00 +0000", "third"));
                w.Scan(source);
                string output = Path.Combine(w.Root, "mail.json");
                w.Choose(19, output);
                w.Convert();
                // The output parses as a JSON array: element 0 is the message count as a string,
                // and element 1 is an object whose Messages array holds one object per message.
                object[] doc = (object[])new JavaScriptSerializer().DeserializeObject(File.ReadAllText(output));
                Assert.Equal("3", doc[0]);
                object[] messages = (object[])((Dictionary<string, object>)doc[1])["Messages"];
                // Both sides are sorted because messages from the two mailboxes may come in any
                // order. The quoted subject must survive JSON escaping, and the encoded-word
                // subject must read back equal to Sample.NonAsciiSubject.
                Assert.Equal(new[] { "Say \"hi\"", Sample.NonAsciiSubject, "Re: hi" }.OrderBy(t => t),
                    messages.Select(m => (string)((Dictionary<string, object>)m)["subject"]).OrderBy(t => t));
            }
        }

        [Fact]
        public void SqliteDateSentBecomesTheDateLineAndATableThatFailsIsShown()
        {
            using (WizardHarness w = new WizardHarness())
            {
                // Gone is listed in Buckets but has no table, so reading it fails. The conversion
                // carries on with Inbox and shows a single message naming Gone.
                string[] lines = ConvertStore(w, "CREATE TABLE Buckets (name TEXT); INSERT INTO Buckets VALUES ('Gone'), ('Inbox');" +
                    "CREATE TABLE Inbox (id INTEGER, kind TEXT, value TEXT);" +
                    "INSERT INTO Inbox VALUES (1, 'LithiumIMAPMessage', 'Quarterly report'), (2, 'KMailMessage', '2021-06-15 12:00:00');");
                Assert.Contains("Gone", Assert.Single(w.Shown));
                // No From line appears because no row gives a sender, and the second row's value
                // becomes the Date line unchanged.
                Assert.Equal(new[] { "<message>", "<type>Converted Email</type>", "Subject: Quarterly report", "Date: 2021-06-15 12:00:00", "</message>", "" }, lines);
            }
        }

        [Fact]
        public void TypeMarkerOfTheFirstRecordMapsItsValueColumn()
        {
            using (WizardHarness w = new WizardHarness())
            {
                string output = Path.Combine(w.Root, "out");
                ConvertCsv(w, "typed.csv",
                    "Subject,From,Column1Type,Column1Value\n" +
                    "Hello,alice@example.com,CD_TO,bob@example.com\n", output);
                DataGridView grid = w.Get<DataGridView>("dgMapping");
                // Row 3 stands for Column1Value, the fourth header, which takes To from that
                // marker.
                Assert.Equal("To", WizardHarness.Ui(() => (string)grid.Rows[3].Cells[1].Value));
                Assert.Contains("To: bob@example.com", Lines(Path.Combine(output, "typed.mbox")));
            }
        }
    }
}

/*
 * Builds a small mail source on disk for the wizard tests: `Create` writes two mbox files under
 * root/Mail, using the two message builders below. Each message is plain text with LF line ends.
 * It starts with the mbox "From " separator line, then headers, a blank line and the body.
 * `Create` makes the folders before writing into them.
 */
using System.IO;
using System.Text;

namespace MBOXConverterWizard.Tests
{
    /// <summary>
    /// A small Thunderbird-layout source: Mail/Inbox with two messages (one with a non-ASCII
    /// subject) and Mail/Inbox.sbd/Work with one message that carries an attachment.
    /// </summary>
    public static class Sample
    {
        public const string NonAsciiSubject = "Grüße aus Köln";

        /// <summary>
        /// Produces one plain-text record with a fixed separator date, whatever date header is
        /// passed. The closing "\n\n" leaves a blank line before the next record's "From " line
        /// when records are concatenated.
        /// </summary>
        public static string Message(string from, string to, string subject, string date, string body)
        {
            return "From " + from + " Mon Mar  2 10:00:00 2020\n" +
                "From: " + from + "\nTo: " + to + "\nSubject: " + subject + "\nDate: " + date +
                "\nMIME-Version: 1.0\nContent-Type: text/plain; charset=utf-8\n\n" + body + "\n\n";
        }

        /// <summary>
        /// Produces a multipart/mixed record with boundary b1: a text part with the body, then a
        /// part marked as the attachment report.txt, closed by "--b1--".
        /// </summary>
        public static string WithAttachment(string from, string to, string subject, string date, string body)
        {
            return "From " + from + " Thu Sep  1 08:00:00 2022\n" +
                "From: " + from + "\nTo: " + to + "\nSubject: " + subject + "\nDate: " + date +
                "\nMIME-Version: 1.0\nContent-Type: multipart/mixed; boundary=\"b1\"\n\n" +
                "--b1\nContent-Type: text/plain; charset=utf-8\n\n" + body + "\n" +
                "--b1\nContent-Type: text/plain; name=\"report.txt\"\nContent-Disposition: attachment; filename=\"report.txt\"\n\n" +
                "attached figures\n--b1--\n\n";
        }

        /// <summary>Writes the source under root and returns the source folder (root/Mail).</summary>
        public static string Create(string root)
        {
            string mail = Path.Combine(root, "Mail");
            // Creating Inbox.sbd also creates Mail. WriteAllText does not create missing folders,
            // so this must come before both writes.
            Directory.CreateDirectory(Path.Combine(mail, "Inbox.sbd"));
            // The first body holds a line starting with ">From", the mbox way of escaping a body
            // line that would otherwise begin with "From ". UTF8Encoding(false) writes no byte
            // order mark, so each file begins directly with "From ".
            File.WriteAllText(Path.Combine(mail, "Inbox"),
                Message("alice@example.com", "bob@example.com", "Hello Bob", "Mon, 02 Mar 2020 10:00:00 +0000", "first message\n>From here on a quoted line") +
                Message("carol@example.com", "bob@example.com", "=?UTF-8?B?R3LDvMOfZSBhdXMgS8O2bG4=?=", "Tue, 15 Jun 2021 12:00:00 +0000", "second message"),
                new UTF8Encoding(false));
            File.WriteAllText(Path.Combine(mail, "Inbox.sbd", "Work"),
                WithAttachment("dave@example.com", "bob@example.com", "Report", "Thu, 01 Sep 2022 08:00:00 +0000", "see the attachment"),
                new UTF8Encoding(false));
            // The returned Mail folder is what the tests pass to Scan.
            return mail;
        }
    }
}

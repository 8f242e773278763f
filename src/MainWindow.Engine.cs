/*
 * Reads one mailbox's messages through an MBOXRD reader and routes each message that passes
 * checkEmail to a target chosen by the integer kind: a PST folder, uniquely named EML, MSG or OFT
 * files, a server folder, an MBOX writer or one JSON file. The writer shared across mailboxes
 * (mboxrdWriter) and the JSON separator count (srcMessagesCount) are fields, so a run must reset
 * them before its first call. The per-mailbox MBOX writer is opened and closed within one call.
 * UniqueItemPath builds file names, and MessageToJson with JsonString builds one hand-escaped JSON
 * object per message.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;

namespace MBOXConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Reads every message of one mailbox and hands it on by kind: into a PST folder, as EML,
        /// MSG or OFT files into destination, into an Exchange or IMAP folder, into an MBOX file
        /// or as JSON into the file that destination names. The stop flag is checked between
        /// messages, and the message filter decides which messages are taken.
        /// </summary>
        private void ReadFolderStructure(int fileIndex, int kind, FolderInfo pstFolder, string destination, string sourceFolder, string unused, ImapClient imapClient, Chilkat.Imap chilkatImap, ExchangeFolderInfo exchangeFolder, string mboxFile)
        {
            // When a mailbox file is flagged as gzip and the unpacked copy Test.mb.tmp exists in
            // workingFolder, messages are read from that copy; mboxFile still supplies the mailbox
            // name below.
            string readPath = mboxFile;
            if (IsMailboxFile(mboxFile) && mailboxIsGzip && File.Exists(workingFolder + "\\Test.mb.tmp"))
                readPath = workingFolder + "\\Test.mb.tmp";
            // The name is the text after the last backslash, with the extension cut only when the
            // dot is past the first character: "C:\m\Inbox.mbox" gives "Inbox", while ".hidden"
            // stays ".hidden" because its dot is at index 0.
            string mailboxName = mboxFile.Substring(mboxFile.LastIndexOf('\\') + 1);
            if (mailboxName.LastIndexOf('.') > 0)
                mailboxName = mailboxName.Substring(0, mailboxName.LastIndexOf('.'));

            MboxrdStorageWriter mboxWriter = null;
            // FileMode.Append means two mailboxes with the same name in one destination end up in
            // the same .mbox file rather than overwriting it.
            if (kind == 16 || kind == 18 || kind == 19 || kind == 26 || kind == (int)ConvertBoxTypes.MBOXtoMBOX)
            {
                Directory.CreateDirectory(destination);
                mboxWriter = new MboxrdStorageWriter(new FileStream(destination + "\\" + mailboxName + ".mbox", FileMode.Append), false);
            }
            else if (kind == (int)ConvertBoxTypes.MBOXtoSINGLEMBOX && mboxrdWriter == null)
            {
                Directory.CreateDirectory(destination);
                mboxrdWriter = new MboxrdStorageWriter(destination + "\\" + sourceFolderName + ".mbox", false);
            }
            else if (kind == 12 && mboxrdWriter == null)
                mboxrdWriter = new MboxrdStorageWriter(mboxWriterPath, false);
            else if (kind == 21 && imapClient != null)
            {
                // A failing CreateFolder, for example when the folder already exists, is ignored
                // and the appends below are still tried.
                try
                {
                    imapClient.CreateFolder(destination);
                }
                catch
                {
                }
            }

            int count = 0;
            int taken = 0;
            try
            {
                using (MboxrdStorageReader reader = new MboxrdStorageReader(readPath))
                {
                    MailMessage msg;
                    // Cancellation is checked before each read, so a stop takes effect between
                    // messages and the log line reports only the messages read so far.
                    while (!exportCancelled && (msg = reader.ReadNextMessage()) != null)
                    {
                        count++;
                        SwitchLogString("Reading " + currentMailboxName + ": message " + count, false);
                        // Every message is converted to MAPI form before filtering, because
                        // checkEmail takes the MAPI message, even when the filter then rejects it.
                        MapiMessage mapi = MapiMessage.FromMailMessage(msg);
                        // Rejected messages still raise count but not taken, so the log reads
                        // "taken of count".
                        if (!checkEmail(mapi, msg.Body, msg.Date))
                            continue;
                        taken++;
                        switch (kind)
                        {
                            case 0:
                                pstFolder.AddMessage(mapi);
                                break;
                            case 1:
                            case 6:
                            case 22:
                            case (int)ConvertBoxTypes.MBOXtoMULTI:
                                // EML output for kinds 1, 6, 22 and 30 (MBOXtoMULTI).
                                msg.Save(UniqueItemPath(destination, msg.Subject, ".eml"));
                                break;
                            case 2:
                                mapi.Save(UniqueItemPath(destination, msg.Subject, ".oft"));
                                break;
                            case 3:
                                // The report row goes into ConversionReport.csv in the source
                                // directory, not into destination, one line per saved EML file.
                                string emlPath = UniqueItemPath(destination, msg.Subject, ".eml");
                                msg.Save(emlPath);
                                string row = ConversionReportRow(mapi, msg, emlPath);
                                NormalizeSpecialCharacters(ref row);
                                File.AppendAllText(strSourceDirectory + "\\ConversionReport.csv", row + Environment.NewLine);
                                break;
                            case 5:
                            case (int)ConvertBoxTypes.MBOXtoMSG:
                                mapi.Save(UniqueItemPath(destination, msg.Subject, ".msg"));
                                break;
                            case 11:
                            case 24:
                                Client.AppendMessage(exchangeFolder.Uri, msg);
                                break;
                            case 12:
                            case (int)ConvertBoxTypes.MBOXtoSINGLEMBOX:
                                mboxrdWriter.WriteMessage(msg);
                                break;
                            case 21:
                                // The client passed in decides the path: with an ImapClient the
                                // message is appended directly, otherwise the Chilkat connection
                                // receives the message's MIME text from msg.ToString().
                                if (imapClient != null)
                                    imapClient.AppendMessage(destination, msg);
                                else
                                    chilkatImap.AppendMime(destination, msg.ToString());
                                break;
                            case (int)ConvertBoxTypes.MBOXtoJSON:
                                string json = MessageToJson(msg);
                                NormalizeSpecialCharacters(ref json);
                                // A BOM-less UTF-8 append; the leading comma comes from
                                // srcMessagesCount, which spans all mailboxes of the run, so
                                // objects from different mailboxes are also comma-separated.
                                File.AppendAllText(destination, (srcMessagesCount > 0 ? "," + Environment.NewLine : "") + json, new UTF8Encoding(false));
                                srcMessagesCount++;
                                break;
                            default:
                                // Kinds 16, 18, 19, 26 and 32 (MBOXtoMBOX) reach this branch
                                // through their per-call writer; any other unlisted kind has no
                                // writer and writes nothing.
                                if (mboxWriter != null)
                                    mboxWriter.WriteMessage(msg);
                                break;
                        }
                    }
                }
            }
            finally
            {
                // The finally closes the per-call file even when reading or saving throws; the
                // exception still propagates, so the log line below is skipped.
                if (mboxWriter != null)
                    mboxWriter.Dispose();
            }
            WriteLogLine(currentMailboxName + ": " + taken + " of " + count + " messages converted.");
        }

        /// <summary>
        /// A path in folder for an item named after subject that no file holds yet.
        /// </summary>
        private string UniqueItemPath(string folder, string subject, string extension)
        {
            // Steps: empty subject becomes "No Subject", checkNameOfItem cleans it, backslashes
            // become "_" (checkNameOfItem keeps them), and names over 100 characters are cut.
            string name = string.IsNullOrEmpty(subject) ? "No Subject" : subject;
            checkNameOfItem(ref name);
            name = name.Replace('\\', '_');
            if (name.Length > 100)
                name = name.Substring(0, 100);
            Directory.CreateDirectory(folder);
            string path = folder + "\\" + name + extension;
            // Numbering starts at 2: if "Report.eml" exists the result is "Report (2).eml", then
            // "Report (3).eml", and so on.
            for (int n = 2; File.Exists(path); n++)
                path = folder + "\\" + name + " (" + n + ")" + extension;
            return path;
        }

        private static string MessageToJson(MailMessage msg)
        {
            // A null sender becomes "", and the date uses the round-trip "o" format.
            return "{ \"subject\": " + JsonString(msg.Subject) +
                ", \"from\": " + JsonString(msg.From == null ? "" : msg.From.ToString()) +
                ", \"to\": " + JsonString(msg.To.ToString()) +
                ", \"date\": " + JsonString(msg.Date.ToString("o")) +
                ", \"body\": " + JsonString(msg.Body) + " }";
        }

        private static string JsonString(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in value ?? "")
            {
                if (c == '"' || c == '\\')
                    sb.Append('\\').Append(c);
                else if (c < ' ')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.Append('"').ToString();
        }
    }
}

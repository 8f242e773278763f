/*
 * Imports each source MBOX archive into an Exchange mailbox through the shared Client, one archive
 * per turn of a loop. For each archive it checks the file with CheckMboxFile and rebuilds a
 * backslash-delimited relative folder path from the file's path. It can then impersonate the
 * mailbox user mapped from the first source folder. Next it finds or creates the matching Exchange
 * folder and passes it to ReadFolderStructure. Checkboxes choose the target: special-class mode
 * maps paths onto the mailbox's well-known folders, and the other mode builds a folder named after
 * the output path text under the root or under MigrationStrings.AltParentFolderUri. Context for
 * each archive travels in fields such as mailboxInfo, the cl_ fields and strCurrentSourceFile,
 * which are set before ReadFolderStructure runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Mapi;
using System.Net.Mail;
using System.Data.SQLite;
using System.Linq;
using System.IO.Compression;
using Microsoft.Identity.Client;
using Aspose.Email;
using System.Security.Cryptography.X509Certificates;
using File = System.IO.File;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace MBOXConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Names, suffixes, markers and prefixes that route an archive path to a well-known
        /// Exchange folder. Constants named Suffix, and the plain folder names, are tested with
        /// EndsWith against the lowercased path, so they match only as written. Marker constants
        /// are searched ignoring case, and the paired Prefix is then removed with a case-sensitive
        /// Replace.
        /// </summary>
        private static class MigrationStrings
        {
            /// <summary>
            /// Each internal backslash delimiter is replaced with this value when a relative path
            /// is turned into an Exchange folder name.
            /// </summary>
            public const string ExchangeFolderSeparator = "<exchange folder separator>";
            /// <summary>
            /// Logged, joined to the user address by "_", whenever the impersonated user differs
            /// from the one before.
            /// </summary>
            public const string MailboxUserMessage = "<mailbox user message>";

            /// <summary>
            /// Default well-known folder names. They are copied into locals that
            /// GetLocalizedFolderNames may overwrite when translation is on. The EndsWith tests
            /// always use these constants directly, not the localized copies.
            /// </summary>
            public const string DeletedItems = "<deleted items folder>";
            public const string Inbox = "<inbox folder>";
            public const string Outbox = "<outbox folder>";
            public const string Drafts = "<drafts folder>";
            public const string SentItems = "<sent items folder>";
            public const string ExtraFolder1 = "<extra folder 1>";
            public const string ExtraFolder2 = "<extra folder 2>";

            /// <summary>
            /// An end-of-path match on one of these selects the well-known folder itself, with no
            /// subfolder created.
            /// </summary>
            public const string NotesSuffix = "<notes suffix>";
            public const string TasksSuffix = "<tasks suffix>";
            public const string SentSuffix = "<sent suffix>";
            public const string JournalSuffix = "<journal suffix>";

            /// <summary>
            /// A path containing AltParentMarker loses AltParentPrefix and is placed under
            /// AltParentFolderUri. That URI is also the parent in the non-special mode when
            /// chkMigrateToRootFolder is unchecked.
            /// </summary>
            public const string AltParentMarker = "<alternate parent marker>";
            public const string AltParentPrefix = "<alternate parent prefix>";
            public const string AltParentFolderUri = "<alternate parent folder>";

            /// <summary>
            /// Each Marker triggers its branch, and the matching Prefix is cut from the path before
            /// the rest becomes a subfolder of that well-known folder.
            /// </summary>
            public const string NotesMarker = "<notes marker>";
            public const string NotesPrefix = "<notes prefix>";
            public const string TasksMarker = "<tasks marker>";
            public const string TasksPrefix = "<tasks prefix>";
            public const string InboxMarker = "<inbox marker>";
            public const string InboxPrefix = "<inbox prefix>";
            public const string DeletedItemsMarker = "<deleted items marker>";
            public const string DeletedItemsPrefix = "<deleted items prefix>";
            public const string DraftsMarker = "<drafts marker>";
            public const string DraftsPrefix = "<drafts prefix>";
            public const string SentItemsMarker = "<sent items marker>";
            /// <summary>
            /// SentMarker is a second trigger for the sent-items branch; only SentItemsPrefix is
            /// removed there.
            /// </summary>
            public const string SentMarker = "<sent marker>";
            public const string SentItemsPrefix = "<sent items prefix>";
            public const string OutboxMarker = "<outbox marker>";
            public const string OutboxPrefix = "<outbox prefix>";
            public const string JournalMarker = "<journal marker>";
            public const string JournalPrefix = "<journal prefix>";

            /// <summary>
            /// Removed from a path segment longer than five characters when it equals that
            /// segment's last five characters; since the comparison is against a five-character
            /// substring, only a five-character value can ever match.
            /// </summary>
            public const string MboxFolderSuffix = "<mbox folder suffix>";
        }

        /// <summary>
        /// Walks srcMboxFiles by index j and reads srcFoldersList[j] alongside, so that list needs
        /// at least as many entries. Archives that fail a check or a folder step are skipped after
        /// j is advanced by hand. An exception that escapes one turn shows its message, resets the
        /// controls and returns, so the completion messages are not shown.
        /// </summary>
        void ImportToExchangeMailbox()
        {
            try
            {
                // flag is not changed in this method, so the branches that test it depend only on
                // boolFirstFolderIsUser.
                bool flag = true;
                // previousEmail keeps the last impersonated address so the user log lines are
                // written once per change of user. previousfolderS keeps the first source folder
                // name, which special-class mode later strips from the destination path.
                string previousEmail = string.Empty;
                string previousfolderS = string.Empty;
                // Substring(lKey + 1) skips the source directory and the delimiter after it: with
                // a source of "C:\src" (length 6), "C:\src\Alice\Inbox.mbx" gives
                // "Alice\Inbox.mbx".
                int lKey = strSourceDirectory.Length;
                int j = 0;

                // The index is advanced by hand because several paths leave the turn early with
                // continue and must step j themselves.
                while (j < srcMboxFiles.Count)
                {
                    try
                    {
                        // Cancellation is checked once per archive, so a cancel during
                        // ReadFolderStructure takes effect when the next archive would start.
                        if (exportCancelled == true)
                            break;

                        bool boolNotesFile = false;

                        int checkStatus = CheckMboxFile(srcFoldersList[j]);

                        // -1--> Error (the archive is skipped), 0 --> Ok, 1 --> Notesfile

                        if (checkStatus == -1)
                        {
                            // The increment at the end of the loop body is bypassed by continue,
                            // so j is stepped here.
                            j = j + 1;
                            continue;
                        }
                        else if (checkStatus == 1)
                        {
                            boolNotesFile = true;
                        }

                        string dstgfn = string.Empty;

                        string strTestMbox = srcMboxFiles[j].Substring(lKey + 1);

                        // Only names longer than four characters are tested, so a name that is
                        // exactly ".mbx" is kept. Replace then removes every ".mbx" in the path,
                        // not just the final one.
                        if (strTestMbox.Length > 4)
                        {
                            string tempShow = strTestMbox.Substring(strTestMbox.Length - 4, 4);

                            if (tempShow == ".mbx")
                                strTestMbox = strTestMbox.Replace(".mbx", "");
                        }

                        // sindex only decides whether the relative path is split into folders. If
                        // neither the source directory nor the file path contains a backslash,
                        // dstgfn stays empty and the archive maps to the base folder.
                        int sindex = strSourceDirectory.ToString().LastIndexOf('\\');

                        if (sindex == -1)
                            sindex = srcMboxFiles[j].LastIndexOf('\\');

                        if (sindex != -1)
                        {
                            // The file name is shown in currentMailboxName, cut to its last 40
                            // characters with "..." in front: a 50-character name becomes 43
                            // characters.
                            int index = srcMboxFiles[j].LastIndexOf('\\');

                            if (index != -1)
                            {
                                string name = srcMboxFiles[j].Substring(index + 1);
                                string tmp = name;

                                if (tmp.Length > 40)
                                {
                                    tmp = tmp.Remove(0, tmp.Length - 40);

                                    tmp = "..." + tmp;
                                }

                                currentMailboxName = tmp;
                            }

                            // The backslash serves as the internal path delimiter from here on and
                            // is later turned into the server folder separator.
                            strTestMbox = strTestMbox.Replace("$$$mbix", "\\");

                            // Each backslash segment is kept with its backslash: "Alice\Inbox\Work"
                            // gives "Alice\Inbox\". The last segment, the file itself, is only
                            // appended for notes files.
                            while (true)
                            {
                                index = strTestMbox.IndexOf('\\');

                                if (index != -1)
                                {
                                    string temp = strTestMbox.Substring(0, index);

                                    dstgfn = dstgfn + temp + "\\";

                                    strTestMbox = strTestMbox.Remove(0, index + 1);
                                }
                                else
                                {
                                    if (boolNotesFile)
                                        dstgfn += strTestMbox;

                                    break;
                                }
                            }
                        }

                        // The output path text is joined to the relative folder path with a
                        // backslash.
                        string dstDirPath = outputPathTextBox.Text + "\\" + dstgfn;

                        // The output path text also serves as the top-level folder name prefix in
                        // the non-special mode below.
                        gblDestinationRootFolder = outputPathTextBox.Text;

                        // Replaced by a lookup or creation in the folder section; the result is
                        // what ReadFolderStructure receives.
                        ExchangeFolderInfo destinationFolderExch = new ExchangeFolderInfo();

                        // picExists marks that the archive's path may be mapped onto the user's
                        // well-known folders; when false, special-class mode places the path under
                        // the mailbox root instead.
                        bool picExists = false;

                        #region Check user

                        if (chk_UserExists.Checked == true)
                        {
                            // Any failure in this block other than the handled ones is swallowed,
                            // and the archive still goes on to folder creation with picExists
                            // already true.
                            try
                            {
                                picExists = true;

                                string userEmail = string.Empty;

                                string StringSource = srcMboxFiles[j];

                                // The first segment of the relative path is taken as the user
                                // folder: "Alice\Inbox\x.mbx" gives "Alice". With no backslash,
                                // the whole relative name is used.
                                StringSource = StringSource.Substring(strSourceDirectory.Length + 1);

                                int tempInt = StringSource.IndexOf('\\'); // Firstfolder

                                if (tempInt != -1)
                                {
                                    StringSource = StringSource.Substring(0, tempInt);
                                }

                                // An entry matches when either string starts with the other,
                                // ignoring case: "Alice" matches "Alice Smith", and "AliceOld"
                                // matches "Alice". The first match wins. When an entry is shorter
                                // than the source name, the second IndexOf throws, and the empty
                                // catch moves on to the next entry.
                                for (int i = 0; i < sourceFoldersList.Count; i++)
                                {
                                    try
                                    {
                                        if (StringSource.IndexOf(sourceFoldersList[i], 0, StringSource.Length, StringComparison.OrdinalIgnoreCase) == 0 ||
                                            sourceFoldersList[i].IndexOf(StringSource, 0, StringSource.Length, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            // sourceFoldersUser is read by the same index, so it
                                            // runs parallel to sourceFoldersList.
                                            userEmail = sourceFoldersUser[i];

                                            break;
                                        }
                                    }
                                    catch { }

                                }

                                // Only the entry "..." skips the archive here. Any other value, an
                                // empty one included, goes on to impersonation.
                                if (userEmail != "...")
                                {
                                    try
                                    {
                                        try
                                        {
                                            // Impersonation is tried twice. After the first
                                            // failure, a connection error, or an access-denied
                                            // error while iAsposeTimeoutCounter is 24, calls
                                            // killProcess_Mapibridge; any other error waits five
                                            // seconds. If the second attempt also fails, the catch
                                            // below skips the archive.
                                            Client.ImpersonateUser(ItemChoice.SmtpAddress, userEmail);

                                            cl_impersonatedUser = userEmail;
                                        }
                                        catch (Exception ex)
                                        {
                                            if (ex.Message.IndexOf("Error connecting to Microsoft®Â Exchange", 0) != -1 ||
                                                (ex.Message.IndexOf("Access is denied.Verify that", 0) != -1 && iAsposeTimeoutCounter == 24))
                                            {
                                                killProcess_Mapibridge();
                                            }
                                            else
                                            {
                                                Thread.Sleep(5000);
                                            }

                                            Client.ImpersonateUser(ItemChoice.SmtpAddress, userEmail);

                                            cl_impersonatedUser = userEmail;
                                        }


                                        // The mailbox info kept in mailboxInfo supplies every
                                        // well-known folder URI used below.
                                        ExchangeMailboxInfo mbi = Client.GetMailboxInfo(userEmail);

                                        // In this mode the mailbox info is fetched again for every
                                        // archive, and the folder branches below read their URIs
                                        // from the field.
                                        mailboxInfo = mbi;

                                        string lvar_userEmail = userEmail;

                                        // The two log lines are written only when the address
                                        // changes between archives, so consecutive archives of one
                                        // user log once.
                                        if (lvar_userEmail != previousEmail)  // This prev and current are different Users
                                        {
                                            if (lvar_userEmail.Length > 0)
                                            {
                                                try
                                                {
                                                    string strMsg = string.Empty;

                                                    strMsg = "Not Found SourceDirectory for " + "_" + StringSource;
                                                    WriteLogLine(strMsg);

                                                    strMsg = MigrationStrings.MailboxUserMessage + "_" + lvar_userEmail;
                                                    WriteLogLine(strMsg);
                                                }
                                                catch { }
                                            }

                                            // previousfolderS is updated only on a change of user,
                                            // so later archives of the same user keep the folder
                                            // name of the first one.
                                            previousfolderS = StringSource;
                                            previousEmail = lvar_userEmail;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // A failed second impersonation or mailbox lookup skips
                                        // this archive, and the loop goes on with the next.
                                        j = j + 1;
                                        continue;
                                    }
                                }
                                else
                                {
                                    j = j + 1;
                                    continue;
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            // Without user mapping, boolFirstFolderIsUser decides whether the
                            // first segment is a user folder. picExists is set only when the
                            // relative path has a backslash, so a file lying directly in the
                            // source directory goes to the mailbox root.
                            if (boolFirstFolderIsUser == true && flag == true)
                            {
                                string StringSource = srcMboxFiles[j];

                                StringSource = StringSource.Substring(strSourceDirectory.Length + 1);

                                int tempInt = StringSource.IndexOf('\\');

                                if (tempInt != -1)
                                {
                                    StringSource = StringSource.Substring(0, tempInt);

                                    previousfolderS = StringSource;
                                    picExists = true;
                                }
                            }
                            else if (boolFirstFolderIsUser == false && flag == true)
                            {
                                // Every archive is then eligible for the well-known folder
                                // mapping.
                                picExists = true;
                            }
                        }

                        bool isContactsFolder = false;

                        // A source folder entry ending in "$$$mbix", in any case, marks a contacts
                        // archive. The same token was turned into a delimiter in the path above.
                        if (srcFoldersList[j].ToLower().EndsWith("$$$mbix"))
                        {
                            isContactsFolder = true;
                        }

                        // These fields carry this archive's context and are set before
                        // ReadFolderStructure runs. cl_userEmail receives the relative folder
                        // path, not the address.
                        cl_userEmail = dstgfn;
                        cl_picExists = picExists;
                        cl_sourcefolder = previousfolderS;
                        cl_isContactsFolder = isContactsFolder;

                        #endregion

                        #region Create folder structures New version

                        try
                        {
                            string folderPath = dstgfn;
                            string exchangeFolderName = string.Empty;

                            // Special-class mode maps the path into the user's own mailbox
                            // folders; the other branch builds a folder under the output-path
                            // name.
                            if (chkImportSpecialClassFolders.Checked == true)
                            {
                                // The leading user folder plus its delimiter is removed, so the path
                                // is relative to the user's mailbox: "Alice\Inbox\" becomes "Inbox\".
                                if (previousfolderS.Length > 0)
                                {
                                    if (folderPath.StartsWith(previousfolderS + "\\"))
                                        folderPath = folderPath.Substring(previousfolderS.Length + 1);
                                    // dstgfn is rewritten only when a user folder is known, so the
                                    // suffix tests below see the user-relative path.
                                    dstgfn = folderPath;
                                }

                                // Without a user folder, the whole path is created under the
                                // mailbox root, and no well-known mapping is applied.
                                if (picExists == true)
                                {
                                    string deletedItemsName = MigrationStrings.DeletedItems;
                                    string inboxName = MigrationStrings.Inbox;
                                    string outboxName = MigrationStrings.Outbox;
                                    string draftsName = MigrationStrings.Drafts;
                                    string sentItemsName = MigrationStrings.SentItems;
                                    string extraFolderName1 = MigrationStrings.ExtraFolder1;
                                    string extraFolderName2 = MigrationStrings.ExtraFolder2;

                                    // The localized names affect only the "name\" searches in the
                                    // marker branches below.
                                    if (chkTranslateFolderNames.Checked == true)
                                    {
                                        GetLocalizedFolderNames(ref deletedItemsName, ref inboxName, ref outboxName, ref draftsName, ref sentItemsName, ref extraFolderName1, ref extraFolderName2);
                                    }

                                    try
                                    {
                                        string lastFolder = dstgfn;

                                        // Order matters: end-of-path suffix and name tests run
                                        // first, then the contacts flag, then the markers. A path
                                        // ending in a well-known name goes to that folder itself
                                        // even if it also holds a marker.
                                        if (lastFolder.ToLower().EndsWith(MigrationStrings.NotesSuffix))
                                            destinationFolderExch = Client.GetFolderInfo(mailboxInfo.NotesUri);
                                        else if (lastFolder.ToLower().EndsWith(MigrationStrings.TasksSuffix))
                                            destinationFolderExch = Client.GetFolderInfo(mailboxInfo.TasksUri);
                                        else if (lastFolder.ToLower().EndsWith(MigrationStrings.Inbox))
                                            destinationFolderExch = Client.GetFolderInfo(mailboxInfo.InboxUri);
                                        else if (lastFolder.ToLower().EndsWith(MigrationStrings.DeletedItems))
                                            destinationFolderExch = Client.GetFolderInfo(mailboxInfo.DeletedItemsUri);
                                        else if (lastFolder.ToLower().EndsWith(MigrationStrings.Drafts))
                                            destinationFolderExch = Client.GetFolderInfo(mailboxInfo.DraftsUri);
                                        else if (lastFolder.ToLower().EndsWith(MigrationStrings.SentItems) || lastFolder.ToLower().EndsWith(MigrationStrings.SentSuffix))
                                            destinationFolderExch = Client.GetFolderInfo(mailboxInfo.SentItemsUri);
                                        else if (lastFolder.ToLower().EndsWith(MigrationStrings.Outbox))
                                            destinationFolderExch = Client.GetFolderInfo(mailboxInfo.OutboxUri);
                                        else if (lastFolder.ToLower().EndsWith(MigrationStrings.JournalSuffix))
                                            destinationFolderExch = Client.GetFolderInfo(mailboxInfo.JournalUri);
                                        else if (isContactsFolder == true)
                                            destinationFolderExch = Client.GetFolderInfo(mailboxInfo.ContactsUri);
                                        else if (folderPath.IndexOf(MigrationStrings.AltParentMarker, StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // Each marker branch follows the same steps: strip the
                                            // prefix, turn delimiters into the Exchange separator,
                                            // look for the folder under the parent, and create it
                                            // there only when the lookup leaves the result null.
                                            folderPath = folderPath.Replace(MigrationStrings.AltParentPrefix, "");
                                            exchangeFolderName = folderPath.Replace("\\", MigrationStrings.ExchangeFolderSeparator);

                                            Client.FolderExists(MigrationStrings.AltParentFolderUri, exchangeFolderName, out destinationFolderExch);

                                            if (destinationFolderExch == null)
                                                destinationFolderExch = Client.CreateFolder(MigrationStrings.AltParentFolderUri, exchangeFolderName);
                                        }
                                        else if (folderPath.IndexOf(MigrationStrings.NotesMarker, StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            folderPath = folderPath.Replace(MigrationStrings.NotesPrefix, "");
                                            exchangeFolderName = folderPath.Replace("\\", MigrationStrings.ExchangeFolderSeparator);

                                            Client.FolderExists(mailboxInfo.NotesUri, exchangeFolderName, out destinationFolderExch);

                                            if (destinationFolderExch == null)
                                                destinationFolderExch = Client.CreateFolder(mailboxInfo.NotesUri, exchangeFolderName);
                                        }
                                        else if (folderPath.IndexOf(MigrationStrings.TasksMarker, StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            folderPath = folderPath.Replace(MigrationStrings.TasksPrefix, "");
                                            exchangeFolderName = folderPath.Replace("\\", MigrationStrings.ExchangeFolderSeparator);

                                            Client.FolderExists(mailboxInfo.TasksUri, exchangeFolderName, out destinationFolderExch);

                                            if (destinationFolderExch == null)
                                                destinationFolderExch = Client.CreateFolder(mailboxInfo.TasksUri, exchangeFolderName);
                                        }
                                        else if (folderPath.IndexOf(MigrationStrings.InboxMarker, StringComparison.OrdinalIgnoreCase) != -1 ||
                                                 folderPath.IndexOf(inboxName + "\\", StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // The localized folder name and its delimiter are
                                            // removed, so the rest becomes a subfolder of the
                                            // matching well-known folder: "Inbox\Work" becomes
                                            // "Work" under the Inbox.
                                            if (folderPath.IndexOf(inboxName + "\\", StringComparison.OrdinalIgnoreCase) != -1)
                                                folderPath = folderPath.Replace(inboxName + "\\", "");

                                            // Both removals can apply to one path: first the
                                            // localized "Inbox\" part, then the Inbox prefix.
                                            folderPath = folderPath.Replace(MigrationStrings.InboxPrefix, "");
                                            exchangeFolderName = folderPath.Replace("\\", MigrationStrings.ExchangeFolderSeparator);

                                            Client.FolderExists(mailboxInfo.InboxUri, exchangeFolderName, out destinationFolderExch);

                                            if (destinationFolderExch == null)
                                                destinationFolderExch = Client.CreateFolder(mailboxInfo.InboxUri, exchangeFolderName);
                                        }
                                        else if (folderPath.IndexOf(MigrationStrings.DeletedItemsMarker, StringComparison.OrdinalIgnoreCase) != -1 ||
                                                 folderPath.IndexOf(deletedItemsName + "\\", StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // The same localized-name removal as the Inbox branch,
                                            // here for the deleted items folder.
                                            if (folderPath.IndexOf(deletedItemsName + "\\", StringComparison.OrdinalIgnoreCase) != -1)
                                                folderPath = folderPath.Replace(deletedItemsName + "\\", "");

                                            folderPath = folderPath.Replace(MigrationStrings.DeletedItemsPrefix, "");
                                            exchangeFolderName = folderPath.Replace("\\", MigrationStrings.ExchangeFolderSeparator);

                                            Client.FolderExists(mailboxInfo.DeletedItemsUri, exchangeFolderName, out destinationFolderExch);

                                            if (destinationFolderExch == null)
                                                destinationFolderExch = Client.CreateFolder(mailboxInfo.DeletedItemsUri, exchangeFolderName);
                                        }
                                        else if (folderPath.IndexOf(MigrationStrings.DraftsMarker, StringComparison.OrdinalIgnoreCase) != -1 ||
                                                 folderPath.IndexOf(draftsName + "\\", StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // The same localized-name removal, for drafts.
                                            if (folderPath.IndexOf(draftsName + "\\", StringComparison.OrdinalIgnoreCase) != -1)
                                                folderPath = folderPath.Replace(draftsName + "\\", "");

                                            folderPath = folderPath.Replace(MigrationStrings.DraftsPrefix, "");
                                            exchangeFolderName = folderPath.Replace("\\", MigrationStrings.ExchangeFolderSeparator);

                                            Client.FolderExists(mailboxInfo.DraftsUri, exchangeFolderName, out destinationFolderExch);

                                            if (destinationFolderExch == null)
                                                destinationFolderExch = Client.CreateFolder(mailboxInfo.DraftsUri, exchangeFolderName);
                                        }
                                        else if (folderPath.IndexOf(MigrationStrings.SentItemsMarker, StringComparison.OrdinalIgnoreCase) != -1 ||
                                                 folderPath.IndexOf(MigrationStrings.SentMarker, StringComparison.OrdinalIgnoreCase) != -1 ||
                                                 folderPath.IndexOf(sentItemsName + "\\", StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // The same localized-name removal, for sent items. The
                                            // branch is entered by either SentItemsMarker or
                                            // SentMarker.
                                            if (folderPath.IndexOf(sentItemsName + "\\", StringComparison.OrdinalIgnoreCase) != -1)
                                                folderPath = folderPath.Replace(sentItemsName + "\\", "");

                                            folderPath = folderPath.Replace(MigrationStrings.SentItemsPrefix, "");
                                            exchangeFolderName = folderPath.Replace("\\", MigrationStrings.ExchangeFolderSeparator);

                                            Client.FolderExists(mailboxInfo.SentItemsUri, exchangeFolderName, out destinationFolderExch);

                                            if (destinationFolderExch == null)
                                                destinationFolderExch = Client.CreateFolder(mailboxInfo.SentItemsUri, exchangeFolderName);
                                        }
                                        else if (folderPath.IndexOf(MigrationStrings.OutboxMarker, StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // The Outbox has no localized-name test; only its
                                            // marker selects this branch.
                                            folderPath = folderPath.Replace(MigrationStrings.OutboxPrefix, "");
                                            exchangeFolderName = folderPath.Replace("\\", MigrationStrings.ExchangeFolderSeparator);

                                            Client.FolderExists(mailboxInfo.OutboxUri, exchangeFolderName, out destinationFolderExch);

                                            if (destinationFolderExch == null)
                                                destinationFolderExch = Client.CreateFolder(mailboxInfo.OutboxUri, exchangeFolderName);
                                        }
                                        else if (folderPath.IndexOf(MigrationStrings.JournalMarker, StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // The Journal, like the Outbox, is selected only by
                                            // its marker.
                                            folderPath = folderPath.Replace(MigrationStrings.JournalPrefix, "");
                                            exchangeFolderName = folderPath.Replace("\\", MigrationStrings.ExchangeFolderSeparator);

                                            Client.FolderExists(mailboxInfo.JournalUri, exchangeFolderName, out destinationFolderExch);

                                            if (destinationFolderExch == null)
                                                destinationFolderExch = Client.CreateFolder(mailboxInfo.JournalUri, exchangeFolderName);
                                        }
                                        else
                                        {
                                            // A path that matches nothing is created under the
                                            // mailbox root. An error is shown and the archive is
                                            // skipped.
                                            exchangeFolderName = folderPath.Replace("\\", MigrationStrings.ExchangeFolderSeparator);

                                            // Here a lookup or creation error skips only this
                                            // archive; the outer catch handles errors from the
                                            // branches above the same way.
                                            try
                                            {
                                                Client.FolderExists(mailboxInfo.RootUri, exchangeFolderName, out destinationFolderExch);

                                                if (destinationFolderExch == null)
                                                    destinationFolderExch = Client.CreateFolder(mailboxInfo.RootUri, exchangeFolderName);
                                            }
                                            catch (Exception exc)
                                            {
                                                MessageBox.Show(exc.Message);
                                                j = j + 1;
                                                continue;
                                            }
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        MessageBox.Show(exc.Message);
                                        j = j + 1;
                                        continue;
                                    }
                                }
                                else
                                {
                                    // The full relative path, user segment included, becomes one
                                    // folder name under the mailbox root.
                                    exchangeFolderName = folderPath.Replace("\\", MigrationStrings.ExchangeFolderSeparator);

                                    try
                                    {
                                        Client.FolderExists(mailboxInfo.RootUri, exchangeFolderName, out destinationFolderExch);

                                        if (destinationFolderExch == null)
                                            destinationFolderExch = Client.CreateFolder(mailboxInfo.RootUri, exchangeFolderName);
                                    }
                                    catch (Exception exc)
                                    {
                                        MessageBox.Show(exc.Message);
                                        j = j + 1;
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                // Each segment before the last loses a trailing MboxFolderSuffix,
                                // and each segment is replaced by TranslateFolderName's result
                                // when that result is non-empty. "Alice\Inbox\" splits into
                                // "Alice", "Inbox" and an empty last part. If translation gives
                                // nothing for that last part, the result keeps its trailing
                                // delimiter, "Alice\Inbox\".
                                if (chkTranslateFolderNames.Checked == true)
                                {
                                    int slashIndex = 0;
                                    int level = 0;
                                    string remaining = folderPath;
                                    string translatedPath = string.Empty;

                                    while (slashIndex != -1)
                                    {
                                        slashIndex = remaining.IndexOf('\\');

                                        if (slashIndex != -1)
                                        {
                                            string part = remaining.Substring(0, slashIndex);

                                            if (part.Length > 5)
                                            {
                                                string suffix = part.Substring(part.Length - 5, 5);

                                                if (suffix == MigrationStrings.MboxFolderSuffix)
                                                    part = part.Replace(MigrationStrings.MboxFolderSuffix, "");
                                            }

                                            string translated = string.Empty;

                                            if (chkTranslateFolderNames.Checked == true)
                                                translated = TranslateFolderName(ref part);

                                            if (translated.Length > 0)
                                                part = translated;

                                            if (level == 0 && chkImportSpecialClassFolders.Checked == true)
                                                part = string.Empty;

                                            if (translatedPath.Length == 0)
                                                translatedPath += part;
                                            else
                                                translatedPath = translatedPath + '\\' + part;

                                            // The consumed segment and its delimiter are removed,
                                            // so the next IndexOf finds the following delimiter.
                                            remaining = remaining.Remove(0, slashIndex + 1);
                                        }
                                        else
                                        {
                                            string translated = string.Empty;

                                            if (chkTranslateFolderNames.Checked == true)
                                                translated = TranslateFolderName(ref remaining);

                                            if (translated.Length > 0)
                                                remaining = translated;

                                            if (translatedPath.Length == 0)
                                                translatedPath += remaining;
                                            else
                                                translatedPath = translatedPath + '\\' + remaining;

                                            break;
                                        }

                                        // level counts processed segments; only level 0 is treated
                                        // differently.
                                        level++;
                                    }

                                    folderPath = translatedPath;
                                }

                                if (isContactsFolder == true)
                                {
                                    exchangeFolderName = folderPath.Replace("\\", MigrationStrings.ExchangeFolderSeparator);

                                    // The contacts folder name starts with the output path text:
                                    // "Export" and "Alice\Contacts" give "Export", the separator,
                                    // "Alice", the separator, "Contacts".
                                    string fullFolderName = gblDestinationRootFolder + MigrationStrings.ExchangeFolderSeparator + exchangeFolderName;

                                    // Slash separators are turned off only while the contacts
                                    // folder is looked up and created, so the full name is not split
                                    // on slashes. They are turned back on straight after, also when
                                    // that fails.
                                    Client.UseSlashAsFolderSeparator = false;
                                    try
                                    {
                                        // An existing contacts folder is reused, so a rerun does
                                        // not fail on it.
                                        Client.FolderExists(mailboxInfo.ContactsUri, fullFolderName, out destinationFolderExch);

                                        if (destinationFolderExch == null)
                                            destinationFolderExch = Client.CreateFolder(mailboxInfo.ContactsUri, fullFolderName, ExchangeFolderType.Contact);
                                    }
                                    finally
                                    {
                                        Client.UseSlashAsFolderSeparator = true;
                                    }
                                }
                                else
                                {
                                    exchangeFolderName = folderPath.Replace("\\", MigrationStrings.ExchangeFolderSeparator);

                                    // The folder name is built the same way as for contacts, but
                                    // the folder is created with the default type.
                                    string fullFolderName = gblDestinationRootFolder + MigrationStrings.ExchangeFolderSeparator + exchangeFolderName;

                                    string parentFolderUri = string.Empty;

                                    // chkMigrateToRootFolder chooses the mailbox root as parent;
                                    // otherwise MigrationStrings.AltParentFolderUri is used.
                                    if (chkMigrateToRootFolder.Checked == true)
                                        parentFolderUri = mailboxInfo.RootUri;
                                    else
                                        parentFolderUri = MigrationStrings.AltParentFolderUri;

                                    // Reusing an existing folder lets a rerun add into the same
                                    // folder instead of failing on creation.
                                    Client.FolderExists(parentFolderUri, fullFolderName, out destinationFolderExch);

                                    if (destinationFolderExch == null)
                                    {
                                        destinationFolderExch = Client.CreateFolder(parentFolderUri, fullFolderName);
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // The archive is skipped when its destination folder cannot be found
                            // or created; the user is told and the run goes on.
                            MessageBox.Show(exc.Message);
                            j = j + 1;
                            continue;
                        }

                        // The source folder entry is passed as is; no case change is applied.
                        string sourcefolderToUpper = srcFoldersList[j];

                        // The current file is stored in strCurrentSourceFile and also passed as
                        // the last argument of ReadFolderStructure.
                        strCurrentSourceFile = srcMboxFiles[j];

                        // Reads this archive into destinationFolderExch. The call gets the loop
                        // index, the source folder entry and the file path; the other arguments
                        // are fixed values.
                        ReadFolderStructure(
                                            j,
                                            11,
                                            null,
                                            string.Empty,
                                            sourcefolderToUpper,
                                            string.Empty,
                                            null,
                                            null,
                                            destinationFolderExch,
                                            srcMboxFiles[j]
                                           );

                        #endregion
                    }
                    catch (System.Exception exc)
                    {
                        // An unexpected error ends the whole run here, and the completion messages
                        // below are not shown.
                        MessageBox.Show(exc.Message);
                        ResetControls();
                        return;
                    }

                    // This is the normal step to the next archive once it has been read.
                    j = j + 1;
                }


                string aout = string.Empty;

                // A cancelled run reports MSG_MigrationCompleted; a run that was not cancelled
                // reports MSG_SimulationCompleted.
                if (exportCancelled == true)
                    aout = MSG_MigrationCompleted;
                else
                    aout = MSG_SimulationCompleted;

                string x1 = outputPathTextBox.Text.Trim();

                // In special-class mode the log location shown is left blank.
                if (chkImportSpecialClassFolders.Checked == true)
                    x1 = string.Empty;

                aout += MSG_LogFileIsLocatedAt + x1;

                // A logging failure is ignored, so the completion dialog is still shown.
                try
                {
                    WriteLogLine(MSG_LogFileIsLocatedAt + x1);

                    if (exportCancelled == true)
                    {
                        WriteLogLine(MSG_MigrationCompleted);
                    }
                    else
                    {
                        WriteLogLine(MSG_SimulationCompleted);
                    }
                }
                catch { }

                // The controls are reset before the modal dialogs, so the window is usable again
                // as soon as they close.
                ResetControls();

                TopMostMessageBox.Show(aout, messageBoxTitle);

                // boolFolderMaintenece adds a second notice about the preserved folder structure.
                if (boolFolderMaintenece == true)
                {
                    aout = MSG_FolderStructurePerserved;
                    TopMostMessageBox.Show(aout, messageBoxTitle);
                }

                // If a "_New.pst" file exists next to strResultStorePath, it is opened by starting
                // PRI_EXPLOREREXE with that path.
                string pstFullPath = strResultStorePath + @"_New.pst";

                if (File.Exists(pstFullPath))
                {
                    Process.Start(PRI_EXPLOREREXE, pstFullPath);
                }
            }
            catch (System.Exception exc)
            {
                // A failure outside the per-archive handling shows its message and resets the
                // controls, ending the run.
                DialogResult activeDR = MessageBox.Show(exc.Message);
                ResetControls();
            }
        }

    }
}

// Stand-in for Aspose.Email (paid licence, not to be had): the Exchange Web Services client of
// Aspose.Email.Clients.Exchange(.WebService) and its credential type Aspose.Email.Clients
// .OAuthNetworkCredential, as src/MainWindow.ExchangeMailbox.cs,
// MainWindow.ExchangePublicFolders.cs, MainWindow.SignInDatabaseAndFilter.cs and the conversion
// engine (kinds 11 and 24) call them. Written from the callers only. No Exchange server can be
// reached here, so this is a plain stand-in of the server: the server address (mailbox URI) names
// a local folder; each mailbox is a folder tree in it, named by its user, with the well-known
// folders Inbox, Deleted Items, Drafts, Sent Items, Outbox, Journal, Notes, Tasks and Contacts;
// "TopIpmSubtree" is the mailbox's top folder; each message is an .eml file (MIME, via
// MimeKit). Folder URIs are the local folder paths.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Aspose.Email.Clients
{
    /// <summary>A credential that carries an OAuth access token instead of a password.</summary>
    public class OAuthNetworkCredential : NetworkCredential
    {
        public OAuthNetworkCredential(string accessToken)
        {
            AccessToken = accessToken ?? string.Empty;
        }

        public string AccessToken { get; private set; }
    }
}

namespace Aspose.Email.Clients.Exchange
{
    /// <summary>How the user to impersonate is named.</summary>
    public enum ItemChoice
    {
        SmtpAddress,
    }

    /// <summary>Kinds of folder besides mail folders.</summary>
    public enum ExchangeFolderType
    {
        Contact,
    }

    /// <summary>One folder of a mailbox.</summary>
    public class ExchangeFolderInfo
    {
        public ExchangeFolderInfo()
        {
            Uri = string.Empty;
            DisplayName = string.Empty;
        }

        /// <summary>The folder's URI (in this stand-in: its local path).</summary>
        public string Uri { get; set; }

        public string DisplayName { get; set; }
    }

    /// <summary>The URIs of a mailbox's top folder and its well-known folders.</summary>
    public class ExchangeMailboxInfo
    {
        public string RootUri { get; internal set; }
        public string InboxUri { get; internal set; }
        public string DeletedItemsUri { get; internal set; }
        public string DraftsUri { get; internal set; }
        public string SentItemsUri { get; internal set; }
        public string OutboxUri { get; internal set; }
        public string JournalUri { get; internal set; }
        public string NotesUri { get; internal set; }
        public string TasksUri { get; internal set; }
        public string ContactsUri { get; internal set; }
    }
}

namespace Aspose.Email.Clients.Exchange.WebService
{
    public interface IEWSClient : IDisposable
    {
        /// <summary>Folder names given to FolderExists/CreateFolder are paths split at '/' when true, at '\\' when false.</summary>
        bool UseSlashAsFolderSeparator { get; set; }

        /// <summary>The mailbox of that user (the signed-in or impersonated user when empty), created on first use.</summary>
        ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress);

        /// <summary>Further calls act for that user's mailbox.</summary>
        void ImpersonateUser(ItemChoice itemChoice, string id);

        /// <summary>The folder at that URI; throws when there is none.</summary>
        ExchangeFolderInfo GetFolderInfo(string folderUri);

        /// <summary>Looks the folder up under the parent; folder is null when there is none.</summary>
        bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folder);

        /// <summary>Creates a mail folder under the parent; throws when it exists already.</summary>
        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName);

        /// <summary>Creates a folder of that type under the parent; throws when it exists already.</summary>
        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName, ExchangeFolderType folderType);

        /// <summary>Stores the message in the folder; returns the message's URI.</summary>
        string AppendMessage(string folderUri, MailMessage message);
    }

    public static class EWSClient
    {
        /// <summary>The client of the "server" at mailboxUri (a local folder path or file: URI).</summary>
        public static IEWSClient GetEWSClient(string mailboxUri, NetworkCredential credentials)
        {
            if (credentials == null)
                throw new ArgumentNullException("credentials");
            var oauth = credentials as OAuthNetworkCredential;
            if (oauth != null && oauth.AccessToken.Length == 0)
                throw new UnauthorizedAccessException("The access token is empty.");
            return new LocalExchangeClient(ServerFolder(mailboxUri), credentials.UserName);
        }

        public static IEWSClient GetEWSClient(string mailboxUri, string username, string password)
        {
            return GetEWSClient(mailboxUri, new NetworkCredential(username, password));
        }

        static string ServerFolder(string mailboxUri)
        {
            if (string.IsNullOrWhiteSpace(mailboxUri))
                throw new ArgumentException("No server address was given.", "mailboxUri");
            string path = mailboxUri.Trim();
            Uri uri;
            if (System.Uri.TryCreate(path, UriKind.Absolute, out uri) && !uri.IsFile && uri.Scheme.Length > 1)
                throw new WebException("No Exchange server can be reached at " + mailboxUri + "; give the path of a local folder.");
            if (uri != null && uri.IsFile && path.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                path = uri.LocalPath;
            path = Path.GetFullPath(LocalPath.Of(path));
            Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>The stand-in server: mailboxes as folder trees below one local folder.</summary>
    sealed class LocalExchangeClient : IEWSClient
    {
        const string TopIpmSubtree = "TopIpmSubtree";
        static readonly string[] WellKnownFolders =
            { "Inbox", "Deleted Items", "Drafts", "Sent Items", "Outbox", "Journal", "Notes", "Tasks", "Contacts" };

        readonly string server;
        readonly string signedInUser;
        string impersonatedUser;
        bool disposed;

        internal LocalExchangeClient(string server, string userName)
        {
            this.server = server;
            signedInUser = string.IsNullOrEmpty(userName) ? Environment.UserName : userName;
            UseSlashAsFolderSeparator = false;
        }

        public bool UseSlashAsFolderSeparator { get; set; }

        string CurrentUser { get { return impersonatedUser ?? signedInUser; } }

        public void ImpersonateUser(ItemChoice itemChoice, string id)
        {
            CheckOpen();
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException("No user to impersonate was given.", "id");
            impersonatedUser = id.Trim();
            OpenMailbox(impersonatedUser);
        }

        public ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress)
        {
            CheckOpen();
            string user = string.IsNullOrWhiteSpace(mailboxAddress) ? CurrentUser : mailboxAddress.Trim();
            string root = OpenMailbox(user);
            return new ExchangeMailboxInfo
            {
                RootUri = root,
                InboxUri = Path.Combine(root, "Inbox"),
                DeletedItemsUri = Path.Combine(root, "Deleted Items"),
                DraftsUri = Path.Combine(root, "Drafts"),
                SentItemsUri = Path.Combine(root, "Sent Items"),
                OutboxUri = Path.Combine(root, "Outbox"),
                JournalUri = Path.Combine(root, "Journal"),
                NotesUri = Path.Combine(root, "Notes"),
                TasksUri = Path.Combine(root, "Tasks"),
                ContactsUri = Path.Combine(root, "Contacts"),
            };
        }

        public ExchangeFolderInfo GetFolderInfo(string folderUri)
        {
            CheckOpen();
            return Info(Resolve(folderUri));
        }

        public bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folder)
        {
            CheckOpen();
            folder = null;
            string path = Resolve(parentFolderUri);
            foreach (string part in NameParts(folderName))
            {
                path = Path.Combine(path, Encode(part));
                if (!Directory.Exists(path))
                    return false;
            }
            folder = Info(path);
            return true;
        }

        public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName)
        {
            return Create(parentFolderUri, folderName, null);
        }

        public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName, ExchangeFolderType folderType)
        {
            return Create(parentFolderUri, folderName, "IPF." + folderType);
        }

        ExchangeFolderInfo Create(string parentFolderUri, string folderName, string folderClass)
        {
            CheckOpen();
            string path = Resolve(parentFolderUri);
            string[] parts = NameParts(folderName);
            if (parts.Length == 0)
                throw new ArgumentException("A folder needs a name.", "folderName");
            // Levels that are missing on the way are created as mail folders.
            for (int i = 0; i < parts.Length - 1; i++)
            {
                path = Path.Combine(path, Encode(parts[i]));
                Directory.CreateDirectory(path);
            }
            path = Path.Combine(path, Encode(parts[parts.Length - 1]));
            if (Directory.Exists(path))
                throw new InvalidOperationException("A folder with the specified name already exists: " + folderName);
            Directory.CreateDirectory(path);
            if (folderClass != null)
                File.WriteAllText(Path.Combine(path, ".folderclass"), folderClass + "\n");
            return Info(path);
        }

        public string AppendMessage(string folderUri, MailMessage message)
        {
            CheckOpen();
            if (message == null)
                throw new ArgumentNullException("message");
            string folder = Resolve(folderUri);
            int number = Directory.GetFiles(folder, "*.eml").Length + 1;
            string path;
            while (File.Exists(path = Path.Combine(folder, number.ToString("D6", CultureInfo.InvariantCulture) + ".eml")))
                number++;
            using (var stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                message.Save(stream);
            return path;
        }

        public void Dispose()
        {
            disposed = true;
        }

        void CheckOpen()
        {
            if (disposed)
                throw new ObjectDisposedException("EWSClient");
        }

        /// <summary>The mailbox folder of that user, with its well-known folders, created when missing.</summary>
        string OpenMailbox(string user)
        {
            string root = Path.Combine(server, Encode(user.ToLowerInvariant()));
            Directory.CreateDirectory(root);
            foreach (string name in WellKnownFolders)
                Directory.CreateDirectory(Path.Combine(root, name));
            return root;
        }

        /// <summary>The local path of a folder URI: "TopIpmSubtree" or a folder inside the server folder.</summary>
        string Resolve(string folderUri)
        {
            if (string.IsNullOrEmpty(folderUri))
                throw new ArgumentException("No folder URI was given.", "folderUri");
            if (folderUri == TopIpmSubtree)
                return OpenMailbox(CurrentUser);
            string path;
            try
            {
                path = Path.GetFullPath(LocalPath.Of(folderUri));
            }
            catch (Exception)
            {
                throw new DirectoryNotFoundException("The folder " + folderUri + " was not found.");
            }
            string serverPrefix = server.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!path.StartsWith(serverPrefix, StringComparison.Ordinal) || !Directory.Exists(path))
                throw new DirectoryNotFoundException("The folder " + folderUri + " was not found.");
            return path;
        }

        string[] NameParts(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
                return new string[0];
            // Exchange's folder separator is '\\'; UseSlashAsFolderSeparator makes it '/'.
            return folderName.Split(new[] { UseSlashAsFolderSeparator ? '/' : '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static ExchangeFolderInfo Info(string path)
        {
            return new ExchangeFolderInfo { Uri = path, DisplayName = Decode(Path.GetFileName(path)) };
        }

        /// <summary>A folder name as a file name: characters a file name cannot hold become %XX.</summary>
        static string Encode(string name)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|', '%' }).ToArray();
            var text = new StringBuilder();
            foreach (char c in name)
            {
                if (Array.IndexOf(invalid, c) >= 0 || c < ' ')
                    text.Append('%').Append(((int)c).ToString("X2", CultureInfo.InvariantCulture));
                else
                    text.Append(c);
            }
            string result = text.ToString();
            if (result == "." || result == "..")
                result = result.Replace(".", "%2E");
            return result;
        }

        static string Decode(string name)
        {
            var text = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                int value;
                if (name[i] == '%' && i + 2 < name.Length && int.TryParse(name.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                {
                    text.Append((char)value);
                    i += 2;
                }
                else
                    text.Append(name[i]);
            }
            return text.ToString();
        }
    }
}

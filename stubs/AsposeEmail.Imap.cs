// Stand-in for Aspose.Email (paid licence, not to be had): Aspose.Email.Clients.Imap.ImapClient,
// the IMAP client that src/MainWindow.MigrationFoldersAndImap.cs and the conversion engine (kind 21)
// use. Written from the callers only. Hands on to MailKit: the constructor connects and logs in (port 993 with
// TLS from the start, any other port plain, with no STARTTLS), every call goes to the server.
using System;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;

namespace Aspose.Email.Clients.Imap
{
    public class ImapClient : IDisposable
    {
        readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();
        bool disposed;

        /// <summary>Connects to host:port and logs in; throws when either fails.</summary>
        public ImapClient(string host, int port, string username, string password)
        {
            var security = port == 993 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None;
            try
            {
                client.Connect(host, port, security);
                client.Authenticate(username ?? string.Empty, password ?? string.Empty);
            }
            catch
            {
                client.Dispose();
                throw;
            }
        }

        /// <summary>Time-out of one server call, in milliseconds.</summary>
        public int Timeout
        {
            set { client.Timeout = value; }
        }

        /// <summary>
        /// Creates the folder of that full name; levels split by the server's hierarchy separator
        /// that do not exist yet are created too. Throws when the folder exists already.
        /// </summary>
        public void CreateFolder(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
                throw new ArgumentException("A folder needs a name.", "folderName");
            var ns = client.PersonalNamespaces.Count > 0 ? client.PersonalNamespaces[0] : null;
            char separator = ns != null ? ns.DirectorySeparator : '/';
            string[] parts = separator == '\0' ? new[] { folderName } : folderName.Split(separator);

            IMailFolder parent = ns != null ? client.GetFolder(ns) : client.GetFolder(string.Empty);
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                bool last = i == parts.Length - 1;
                IMailFolder existing = null;
                if (i == 0 && string.Equals(part, "INBOX", StringComparison.OrdinalIgnoreCase))
                    existing = client.Inbox;
                else
                {
                    try { existing = parent.GetSubfolder(part); }
                    catch (FolderNotFoundException) { existing = null; }
                }
                if (existing != null && !existing.Exists)
                    existing = null;
                if (existing != null && last)
                    throw new InvalidOperationException("The IMAP folder \"" + folderName + "\" exists already.");
                parent = existing ?? parent.Create(part, true);
            }
        }

        /// <summary>Deletes the folder of that full name; throws when there is none.</summary>
        public void DeleteFolder(string folderName)
        {
            client.GetFolder(folderName).Delete();
        }

        /// <summary>Uploads the message into the folder of that full name; returns its UID ("" when the server gives none).</summary>
        public string AppendMessage(string folderName, MailMessage message)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            var folder = client.GetFolder(folderName);
            var uid = folder.Append(new AppendRequest(message.Mime, MessageFlags.None));
            return uid.HasValue ? uid.Value.Id.ToString() : string.Empty;
        }

        /// <summary>Logs out and closes the connection.</summary>
        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            try
            {
                if (client.IsConnected)
                    client.Disconnect(true);
            }
            finally
            {
                client.Dispose();
            }
        }
    }
}

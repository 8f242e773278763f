// Stand-in for Aspose.Email (paid licence, not to be had): Aspose.Email.Storage.Pst, the Outlook
// PST store that src/MainWindow.Pst.cs and the conversion engine write into. Written from the
// callers only. No package writes real PST files, so this is a plain stand-in: the "PST" at the
// given path is a ZIP container (System.IO.Compression) with one ZIP folder per PST folder and
// one .eml entry (MIME, via MimeKit) per message, plus a "store.txt" entry that records the
// store's display name, the predefined folders and each folder's container class.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Unicode,
    }

    /// <summary>The well-known (predefined) folders of a store.</summary>
    public enum StandardIpmFolder
    {
        Inbox,
    }

    /// <summary>A personal store: a ZIP container that is written while the store is open.</summary>
    public class PersonalStorage : IDisposable
    {
        readonly FileStream file;
        readonly ZipArchive archive;
        readonly FolderInfo root;
        readonly Dictionary<StandardIpmFolder, FolderInfo> predefined = new Dictionary<StandardIpmFolder, FolderInfo>();
        readonly List<FolderInfo> folders = new List<FolderInfo>();
        bool disposed;

        PersonalStorage(string path)
        {
            file = new FileStream(LocalPath.Of(path), FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            archive = new ZipArchive(file, ZipArchiveMode.Create, false, Encoding.UTF8);
            Store = new MessageStore();
            root = new FolderInfo(this, string.Empty, string.Empty, "IPF.Note");
        }

        /// <summary>Creates a new, empty store at path (a file already there is replaced).</summary>
        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            return new PersonalStorage(path);
        }

        public MessageStore Store { get; private set; }

        /// <summary>The top folder of the store (the root of the ZIP container).</summary>
        public FolderInfo RootFolder { get { CheckOpen(); return root; } }

        /// <summary>
        /// Creates the predefined folder of that kind under the root, named name. Throws when
        /// the store has that predefined folder already, or the root has a folder of that name.
        /// </summary>
        public FolderInfo CreatePredefinedFolder(string name, StandardIpmFolder folder)
        {
            CheckOpen();
            if (predefined.ContainsKey(folder))
                throw new InvalidOperationException("The store already has its " + folder + " folder.");
            if (root.GetSubFolder(name) != null)
                throw new InvalidOperationException("The store already has a folder named \"" + name + "\".");
            var created = root.AddSubFolder(name, "IPF.Note");
            predefined[folder] = created;
            return created;
        }

        /// <summary>The predefined folder of that kind, null when the store has none.</summary>
        public FolderInfo GetPredefinedFolder(StandardIpmFolder folder)
        {
            CheckOpen();
            FolderInfo found;
            return predefined.TryGetValue(folder, out found) ? found : null;
        }

        internal ZipArchive Archive { get { CheckOpen(); return archive; } }

        internal void Register(FolderInfo folder)
        {
            folders.Add(folder);
        }

        internal void CheckOpen()
        {
            if (disposed)
                throw new ObjectDisposedException("PersonalStorage");
        }

        /// <summary>Writes the store description and closes the container, which is then a complete ZIP file.</summary>
        public void Dispose()
        {
            if (disposed)
                return;
            var text = new StringBuilder();
            text.Append("DisplayName: ").Append(Store.DisplayName).Append('\n');
            foreach (var pair in predefined)
                text.Append("Predefined ").Append(pair.Key).Append(": ").Append(pair.Value.EntryPath).Append('\n');
            foreach (var folder in folders)
                text.Append("Folder: ").Append(folder.EntryPath).Append(" (").Append(folder.ContainerClass)
                    .Append(", ").Append(folder.ContentCount).Append(" messages)\n");
            var entry = archive.CreateEntry("store.txt");
            using (var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false)))
                writer.Write(text.ToString());
            disposed = true;
            archive.Dispose();
            file.Dispose();
        }
    }

    /// <summary>The store's own properties.</summary>
    public class MessageStore
    {
        internal MessageStore()
        {
            DisplayName = string.Empty;
        }

        public string DisplayName { get; private set; }

        public void ChangeDisplayName(string displayName)
        {
            DisplayName = displayName ?? string.Empty;
        }
    }

    /// <summary>One folder of a store: a folder in the ZIP container.</summary>
    public class FolderInfo
    {
        readonly PersonalStorage store;
        readonly Dictionary<string, FolderInfo> subFolders = new Dictionary<string, FolderInfo>(StringComparer.OrdinalIgnoreCase);
        readonly HashSet<string> entryNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        internal FolderInfo(PersonalStorage store, string displayName, string entryPath, string containerClass)
        {
            this.store = store;
            DisplayName = displayName;
            EntryPath = entryPath;
            ContainerClass = containerClass;
        }

        public string DisplayName { get; private set; }

        public string ContainerClass { get; private set; }

        public int ContentCount { get; private set; }

        /// <summary>Path of the folder inside the container ("" for the root, else ending in '/').</summary>
        internal string EntryPath { get; private set; }

        /// <summary>The direct subfolder of that name (case-insensitive), null when there is none.</summary>
        public FolderInfo GetSubFolder(string name)
        {
            store.CheckOpen();
            FolderInfo found;
            return name != null && subFolders.TryGetValue(name, out found) ? found : null;
        }

        /// <summary>Adds a mail folder ("IPF.Note").</summary>
        public FolderInfo AddSubFolder(string name)
        {
            return AddSubFolder(name, "IPF.Note");
        }

        /// <summary>Adds a subfolder of the given container class; throws when it exists already.</summary>
        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            store.CheckOpen();
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("A folder needs a name.", "name");
            if (subFolders.ContainsKey(name))
                throw new InvalidOperationException("The folder \"" + DisplayName + "\" already has a subfolder named \"" + name + "\".");
            string baseName = EntryName(name);
            string entryName = UniqueEntryName(baseName.Length == 0 ? "_" : baseName, "");
            var folder = new FolderInfo(store, name, EntryPath + entryName + "/", containerClass ?? "IPF.Note");
            // A directory entry, so that an empty folder shows in the container too.
            store.Archive.CreateEntry(folder.EntryPath);
            subFolders.Add(name, folder);
            store.Register(folder);
            return folder;
        }

        /// <summary>Adds the message as an .eml entry of this folder; returns the entry's path.</summary>
        public string AddMessage(MapiMessage message)
        {
            store.CheckOpen();
            if (message == null)
                throw new ArgumentNullException("message");
            string baseName = EntryName(message.Subject);
            if (baseName.Length > 60)
                baseName = baseName.Substring(0, 60);
            if (baseName.Length == 0)
                baseName = "message";
            string entryName = UniqueEntryName(baseName, ".eml");
            var entry = store.Archive.CreateEntry(EntryPath + entryName, CompressionLevel.Optimal);
            using (var stream = entry.Open())
                message.Mail.Save(stream);
            ContentCount++;
            return EntryPath + entryName;
        }

        string UniqueEntryName(string baseName, string extension)
        {
            string candidate = baseName + extension;
            for (int n = 2; entryNames.Contains(candidate); n++)
                candidate = baseName + " (" + n + ")" + extension;
            entryNames.Add(candidate);
            return candidate;
        }

        /// <summary>The name with the characters that a ZIP path or a file name cannot hold replaced.</summary>
        static string EntryName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            var text = new StringBuilder();
            foreach (char c in name ?? string.Empty)
                text.Append(Array.IndexOf(invalid, c) >= 0 || char.IsControl(c) ? '_' : c);
            return text.ToString().Trim();
        }
    }
}

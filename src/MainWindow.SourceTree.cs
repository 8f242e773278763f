/*
 * Fills the form's tree view with mail-related files and folders found under a starting folder,
 * walking the disk recursively through FillTreeView1. Each call lists the folder's own files first
 * and then its subfolders, so file nodes come before folder nodes under the same parent, and each
 * added node's Tag holds the full path it stands for. With the auto-scan check box ticked, only
 * .eml and .msg files and the folders that hold them are shown. Otherwise the code shows store
 * files, files that IsMailboxFile accepts and a few index files, and it labels folders and picks
 * their icons by rules on their names. Nodes are created through treeView1.Invoke and AddTreeNode,
 * which leave the new node in the shared addedTreeNode field, and the shared exportCancelled flag
 * stops the walk.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Data;

namespace MBOXConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Adds a node under parentNode for each qualifying entry of folderPath and recurses into
        /// qualifying subfolders, passing the new or reused child node as the next parent. Nothing
        /// is returned, so the results exist only as nodes. The whole body sits in a try with an
        /// empty catch. An error in listing or reading therefore ends this call quietly and keeps
        /// the nodes already added. Because each recursive call has its own catch, the caller still
        /// carries on with its remaining siblings.
        /// </summary>
        private void FillTreeView1(string folderPath, TreeNode parentNode)
        {
            try
            {
                string entryPath = System.String.Empty;
                // Only the folder's immediate files are listed here; its subfolders are handled by
                // the second loop below, after all of its files.
                string[] files = Directory.GetFiles(folderPath, "*.*", SearchOption.TopDirectoryOnly);
                // The paths go through ToWindowsPath before any name is cut at the last backslash,
                // because every name split below searches for '\\'.
                files = Array.ConvertAll(files, ToWindowsPath);

                // Each file ends in at most one node: the first rule that matches either adds the
                // file and moves on with continue, or drops it.
                for (int fileIndex = 0; fileIndex < files.Length; fileIndex++)
                {
                    // When exportCancelled is set, the remaining files are passed over without
                    // adding nodes, but this loop still runs to its end, and the folder loop below
                    // then stops at its first check.
                    if (!exportCancelled)
                    {
                        entryPath = files[fileIndex];
                        // The match is case-insensitive and runs on the whole path, so a file is
                        // also skipped when any folder above it has "cache" in its name, not only
                        // when the file itself does.
                        if (entryPath.ToLower().Contains("cached message files") == true || entryPath.ToLower().Contains("cached contact files") == true ||
                            entryPath.ToLower().Contains("cached calendar item files") == true || entryPath.ToLower().Contains("cache") == true)
                        {
                            continue;
                        }

                        // In auto-scan mode only .eml and .msg files get nodes, and every other
                        // file is skipped by the continue, so none of the rules further down run
                        // in this mode.
                        if (checkBoxAutoScan.Checked)
                        {
                            // The extension test is case-insensitive, so "Note.EML" is shown too;
                            // the node uses image 22.
                            if (entryPath.ToLower().EndsWith(".eml") == true || entryPath.ToLower().EndsWith(".msg") == true)
                            {
                                string messageName = string.Empty;
                                // When the path holds no backslash, the name stays empty and the
                                // node is added with empty text.
                                int messageSlash = entryPath.LastIndexOf('\\');
                                if (messageSlash != -1)
                                {
                                    messageName = entryPath.Substring(messageSlash + 1);
                                }
                                // Invoke waits until AddTreeNode has finished on the tree view's
                                // thread, and the next line relies on addedTreeNode then holding
                                // the node just added.
                                treeView1.Invoke(new Add(AddTreeNode), new object[] { parentNode, messageName, 22, 22 });
                                TreeNode messageNode = addedTreeNode;
                                messageNode.Tag = entryPath;
                            }
                            continue;
                        }

                        // The bare file name is needed because the index-file rules below compare
                        // names, not full paths.
                        string fileName = string.Empty;
                        int fileSlash = entryPath.LastIndexOf('\\');
                        if (fileSlash != -1)
                        {
                            fileName = entryPath.Substring(fileSlash + 1);
                        }

                        // Three kinds of index file are grouped under one node rather than shown
                        // loose: names starting "archived calendarsorted" and ending ".txt", the
                        // exact name "archived conversation notebook.sqlite", and names starting
                        // "folder.msginfo" and ending ".txt", all compared in lower case. For
                        // example, "Folder.MsgInfo 2.TXT" matches the third form.
                        if ((fileName.ToLower().StartsWith("archived calendarsorted") == true && fileName.ToLower().EndsWith(".txt") == true) ||
                            (fileName.ToLower() == "archived conversation notebook.sqlite") ||
                            (fileName.ToLower().StartsWith("folder.msginfo") == true && fileName.ToLower().EndsWith(".txt") == true))
                        {
                            // All such files of one folder share a single group node with this
                            // fixed text; it is created for the first match and reused for later
                            // ones.
                            string groupName = "Kind Instance Tree";

                            TreeNode groupNode = null;

                            // The group is looked up by key in parentNode.Nodes; when a match is
                            // found, the existing group is reused and no second group is added.
                            if (parentNode.Nodes.ContainsKey(groupName) == false)
                            {
                                treeView1.Invoke(new Add(AddTreeNode), new object[] { parentNode, groupName, 3, 3 });
                                groupNode = addedTreeNode;
                                // The group's Tag is the folder being scanned, while each item
                                // under it carries its own file path.
                                groupNode.Tag = folderPath;
                            }
                            else
                            {
                                groupNode = parentNode.Nodes[groupName];
                            }

                            string itemName = string.Empty;
                            int itemSlash = entryPath.LastIndexOf('\\');
                            if (itemSlash != -1)
                            {
                                itemName = entryPath.Substring(itemSlash + 1);
                            }

                            // The item's display name may come from a $TableInfo.InfoHex file in
                            // the same folder.
                            string tableFolder = folderPath;
                            string tableInfoPath = tableFolder + "\\" + "$TableInfo.InfoHex";
                            // Without that file, the plain file name is kept unchanged and the two
                            // renames below are skipped as well.
                            if (File.Exists(tableInfoPath) == true)
                            {
                                try
                                {
                                    // The whole file is read and decoded as UTF-8 so that string
                                    // searches can run over it, with its NUL characters kept in
                                    // the string.
                                    byte[] tableInfoBytes = File.ReadAllBytes(tableInfoPath);
                                    string tableInfoText = Encoding.UTF8.GetString(tableInfoBytes);
                                    string searchText = itemName;
                                    // Finds the first occurrence of the file name, ignoring case;
                                    // if the name is absent, the file name is kept.
                                    int position = tableInfoText.IndexOf(searchText, 0, StringComparison.OrdinalIgnoreCase);
                                    if (position != -1)
                                    {
                                        // Searches backward from the match for the nearest "\0\0"
                                        // pair, which marks where the text before the name begins.
                                        int separator = tableInfoText.LastIndexOf("\0\0", position, StringComparison.Ordinal);
                                        if (separator != -1)
                                        {
                                            // The prefix is the text between that pair and the
                                            // name, with each NUL turned into a backslash. For
                                            // example, the run "\0\0ab\0cd\0name" gives the prefix
                                            // "ab\cd\".
                                            string prefix = tableInfoText.Substring(separator + 2, position - separator - 2);
                                            prefix = prefix.Replace("\0", "\\");
                                            // The converted prefix is searched for again from the
                                            // start of the text, and the stored name is read from
                                            // that occurrence rather than from the first match.
                                            position = tableInfoText.IndexOf(prefix, 0, StringComparison.OrdinalIgnoreCase);
                                            if (position != -1)
                                            {
                                                // Finds the next "\0\0" pair after the prefix, which
                                                // ends the stored name.
                                                separator = tableInfoText.IndexOf("\0\0", position, StringComparison.Ordinal);
                                                if (separator != -1)
                                                {
                                                    // Takes the text from the prefix up to two
                                                    // characters before that pair. If the length works
                                                    // out negative, Substring throws, and the empty
                                                    // catch keeps the name found so far.
                                                    string storedName = tableInfoText.Substring(position, separator - position - 2);

                                                    // Removes the prefix and every NUL so only the name
                                                    // part remains, and that becomes the node text.
                                                    storedName = storedName.Replace(prefix, "");
                                                    storedName = storedName.Replace("\0", "");

                                                    itemName = storedName;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                { }

                                // These renames compare exactly, case included, and apply whether
                                // or not the table lookup changed the name.
                                if (itemName == "archived conversation notebook.sqlite")
                                {
                                    itemName = "Mail Messages";
                                }
                                else if (itemName == "IPF.Appointment")
                                {
                                    itemName = "Calandar Message";
                                }

                                // Any NUL still left in the name is stripped so it cannot appear
                                // in the node text.
                                itemName = itemName.Replace("\0", "");
                            }

                            // The item goes under the group node, not directly under parentNode,
                            // with image 3.
                            treeView1.Invoke(new Add(AddTreeNode), new object[] { groupNode, itemName, 3, 3 });
                            TreeNode itemNode = addedTreeNode;
                            itemNode.Tag = entryPath;
                            continue;
                        }
                        else
                        {
                            // Store files are recognised by extension alone, case-insensitively,
                            // without calling IsMailboxFile. They are shown with image 22 under
                            // their full file name, extension included.
                            if (entryPath.ToLower().EndsWith(".pst") || entryPath.ToLower().EndsWith(".ost") || entryPath.ToLower().EndsWith(".nsf") || entryPath.ToLower().StartsWith(".pst"))
                            {
                                string plainFileName = string.Empty;
                                int plainSlash = entryPath.LastIndexOf('\\');
                                if (plainSlash != -1)
                                {
                                    plainFileName = entryPath.Substring(plainSlash + 1);
                                }
                                // Like the other file nodes, this is a leaf; files are never
                                // recursed into.
                                treeView1.Invoke(new Add(AddTreeNode), new object[] { parentNode, plainFileName, 22, 22 });
                                TreeNode plainNode = addedTreeNode;
                                plainNode.Tag = entryPath;
                                continue;
                            }

                            // IsMailboxFile decides on every remaining file. Any exception it
                            // throws counts as not a mailbox, so one unreadable file does not end
                            // the scan of the folder.
                            bool isMailbox;
                            try
                            {
                                isMailbox = IsMailboxFile(entryPath);
                            }
                            catch
                            {
                                isMailbox = false;
                            }

                            // Files that it rejects get no node.
                            if (isMailbox == true)
                            {
                                string storeName = string.Empty;
                                int storeSlash = entryPath.LastIndexOf('\\');
                                if (storeSlash != -1)
                                {
                                    storeName = entryPath.Substring(storeSlash + 1);
                                }

                                // Names of four characters or fewer keep their text. For a file
                                // named "Archive.pst", the case-insensitive extension check
                                // matches and Replace leaves "Archive".
                                if (storeName.Length > 4)
                                {
                                    string extension = storeName.Substring(storeName.Length - 4, 4);
                                    if (string.Compare(extension, ".pst", true) == 0)
                                    {
                                        storeName = storeName.Replace(".pst", "");
                                    }
                                }
                                // Image 22 is the default. The chain below picks another image
                                // from substrings of the lower-cased name, and only the first
                                // matching branch applies. For example, "Personal Migration"
                                // contains both "personal" and "migration" but gets 17, because
                                // the "personal" test comes first.
                                int storeImage = 22;
                                if (storeName.ToLower().Trim().Contains("test") == true ||
                                    storeName.ToLower().Trim().Contains("pst migrate") == true ||
                                    storeName.ToLower().Trim().Contains("pstexportgui") == true ||
                                    storeName.ToLower().Trim().Contains("lotus migration") == true ||
                                    storeName.ToLower().Trim().Contains("name1.2009.11.19 16.03.54") == true ||
                                    storeName.ToLower().Trim().Contains("whh demo") == true ||
                                    storeName.ToLower().Trim().Contains("sample pst") == true)
                                {
                                    storeImage = 3;
                                }
                                else if (storeName.ToLower().Trim().Contains("transfer") == true ||
                                         storeName.ToLower().Trim().Contains("pst export") == true ||
                                         storeName.ToLower().EndsWith("export.pst") == true)
                                {
                                    storeImage = 2;
                                }
                                else if (storeName.ToLower().Trim().Contains("wincs") == true)
                                {
                                    storeImage = 4;
                                }
                                else if (storeName.ToLower().Trim().Contains("deletion check") == true)
                                {
                                    storeImage = 5;
                                }
                                else if (storeName.ToLower().Trim().Contains("genpass") == true)
                                {
                                    storeImage = 8;
                                }
                                else if (storeName.ToLower().Trim().Contains("personal") == true ||
                                            storeName.ToLower().Trim().Contains("pst temp") == true)
                                {
                                    storeImage = 17;
                                }
                                else if (storeName.ToLower().Trim().Contains("migration") == true)
                                {
                                    storeImage = 13;
                                }
                                else if (storeName.ToLower().Trim().Contains("original") == true)
                                {
                                    storeImage = 18;
                                }

                                // Unlike the store-extension branch above, this node shows the
                                // name with ".pst" removed.
                                treeView1.Invoke(new Add(AddTreeNode), new object[] { parentNode, storeName, storeImage, storeImage });
                                TreeNode storeNode = addedTreeNode;
                                storeNode.Tag = entryPath;
                            }
                        }
                    }
                }

                entryPath = string.Empty;
                // Subfolders are listed only after every file of this folder has been handled, and
                // again only the immediate ones.
                string[] folders = Directory.GetDirectories(folderPath, "*.*", SearchOption.TopDirectoryOnly);
                folders = Array.ConvertAll(folders, ToWindowsPath);

                for (int folderIndex = 0; folderIndex < folders.Length; folderIndex++)
                {
                    // Cancelling stops this loop at once. Each recursive call below returns into a
                    // loop that makes the same check, so one flag ends the walk at every level.
                    if (exportCancelled)
                        break;

                    entryPath = folders[folderIndex];

                    // The tests run on the whole lower-cased path, so a folder is also skipped
                    // when its parent path contains one of these words. A folder named "Mail
                    // Attachments" is skipped by the "attachments" test.
                    if (entryPath.ToLower().Contains("lotus notes attachments") == true ||
                        entryPath.ToLower().Contains("notes lotus attachments") == true ||
                        entryPath.ToLower().Contains("attachments") == true ||
                        entryPath.ToLower().Contains("debug") == true ||
                        entryPath.ToLower().Contains("thunderbirdmigrator") == true ||
                        entryPath.ToLower().Contains("thunderbirdmigrator_backup") == true ||
                        entryPath.ToLower().Contains("backup_old") == true ||
                        entryPath.ToLower().Contains("tmp_export") == true ||
                        entryPath.ToLower().Contains("recovered") == true
                        )
                        continue;

                    // The part after the last backslash serves as the node text and as the key for
                    // finding an existing child node.
                    string folderName = string.Empty;
                    int folderSlash = folders[folderIndex].LastIndexOf('\\');
                    if (folderSlash != -1)
                    {
                        folderName = folders[folderIndex].Substring(folderSlash + 1);
                    }

                    // In auto-scan mode, a folder is shown only when some file at any depth below
                    // it ends in .eml or .msg. It then gets image 21, and the recursion adds its
                    // message files and message folders.
                    if (checkBoxAutoScan.Checked)
                    {
                        // The search covers the entire subtree at every recursion level. Deep
                        // trees are therefore enumerated repeatedly, and a folder whose subtree
                        // cannot be listed is skipped.
                        string[] folderFiles;
                        try
                        {
                            folderFiles = Directory.GetFiles(entryPath, "*.*", SearchOption.AllDirectories);
                        }
                        catch
                        {
                            continue;
                        }
                        if (folderFiles.Length > 0)
                        {
                            bool hasMessages = false;

                            // Stops at the first message file, because only the yes-or-no answer
                            // is used.
                            for (int messageIndex = 0; messageIndex < folderFiles.Length; messageIndex++)
                            {
                                if (exportCancelled)
                                    break;

                                string candidatePath = folderFiles[messageIndex];
                                if (candidatePath.ToLower().EndsWith(".eml") == true || candidatePath.ToLower().EndsWith(".msg") == true)
                                {
                                    hasMessages = true;
                                    break;
                                }
                            }

                            if (hasMessages == true)
                            {
                                treeView1.Invoke(new Add(AddTreeNode), new object[] { parentNode, folderName, 21, 21 });
                                TreeNode messageFolderNode = addedTreeNode;
                                messageFolderNode.Tag = entryPath;

                                // The recursion runs in auto-scan mode too, so the same file and
                                // folder rules apply one level down.
                                FillTreeView1(entryPath, messageFolderNode);
                            }
                        }

                        // Auto-scan mode never reaches the name rules or the message counting
                        // below.
                        continue;
                    }

                    // Folders with these names never become nodes themselves; their contents are
                    // counted into the parent folder's label by the passes below. The test is
                    // case-sensitive and matches anywhere in the path, so it also catches deeper
                    // folders below such a folder, and names that only begin with one of these.
                    if (folders[folderIndex].LastIndexOf("\\DeletionCheck") != -1 ||
                        folders[folderIndex].LastIndexOf("\\InetTempLotus") != -1 ||
                        folders[folderIndex].LastIndexOf("\\InetCacheLotus") != -1
                        )
                    {
                        continue;
                    }

                    // The recycle bin folder gets a single node with image 21 and is not recursed
                    // into.
                    if (entryPath.ToLower().EndsWith("\\$recycle.bin") == true)
                    {
                        treeView1.Invoke(new Add(AddTreeNode), new object[] { parentNode, folderName, 21, 21 });
                        TreeNode recycleNode = addedTreeNode;
                        recycleNode.Tag = entryPath;
                        continue;
                    }

                    // A folder with no files anywhere below it gets no node at all. A folder whose
                    // subtree cannot be listed is skipped, and its siblings are still scanned.
                    string[] allFiles;
                    try
                    {
                        allFiles = Directory.GetFiles(entryPath, "*.*", SearchOption.AllDirectories);
                    }
                    catch
                    {
                        continue;
                    }
                    // A folder whose subtree holds no files is left out entirely.
                    if (allFiles.Length > 0)
                    {
                        int folderImage = 21;

                        bool hasMailData = false;
                        bool hasKnownMailbox = false;

                        // Classifies the subtree by its first decisive file: the loop stops at the
                        // first file with a store extension, or at the first file that
                        // IsMailboxFile accepts. A store file sets only hasMailData, so the
                        // message count below is skipped for that folder.
                        for (int scanIndex = 0; scanIndex < allFiles.Length; scanIndex++)
                        {
                            if (exportCancelled)
                                break;

                            string scanPath = allFiles[scanIndex];

                            if (scanPath.ToLower().EndsWith(".pst") == true ||
                                scanPath.ToLower().EndsWith(".ost") == true ||
                                scanPath.ToLower().EndsWith(".nsf") == true ||
                                scanPath.ToLower().StartsWith(".pst") == true)
                            {
                                hasMailData = true;

                                break;
                            }

                            bool isScannedMailbox;
                            try
                            {
                                isScannedMailbox = IsMailboxFile(scanPath);
                            }
                            catch
                            {
                                isScannedMailbox = false;
                            }
                            if (isScannedMailbox == true)
                            {
                                hasMailData = true;

                                // Only that first accepted file is checked for these name parts,
                                // case-sensitively, so whether the count is made depends on which
                                // file the enumeration yields first.
                                if (scanPath.IndexOf("inbox.msf", 0) != -1 ||
                                    scanPath.IndexOf("inbox.bak", 0) != -1 ||
                                    scanPath.IndexOf("outbox.sav", 0) != -1
                                    )
                                {
                                    hasKnownMailbox = true;
                                }

                                break;
                            }
                        }
                        // A folder with mail data gets a name-based icon and recursion; a folder
                        // with only other files gets a plain leaf in the else branch.
                        if (hasMailData == true)
                        {
                            if (hasKnownMailbox == true)
                            {
                                // Seven passes each count a different place. Pass 0 counts the
                                // files directly in the folder that IsMailboxFile accepts. Passes
                                // 1 to 3 count the files in each of the three special subfolders
                                // skipped above. Passes 4 to 6 count the files one level deeper,
                                // in the immediate subfolders of those three. The total is used
                                // only for the label.
                                int countPasses = 7;
                                int emailFilesInDirectoryFunction = 0;

                                // An exception in passes 1 to 3, or while listing subfolders in
                                // passes 4 to 6, ends every remaining pass and keeps the count
                                // reached so far. Errors from IsMailboxFile in pass 0 and
                                // per-subfolder errors in passes 4 to 6 are caught inside and skip
                                // just that file or subfolder.
                                try
                                {
                                    for (int pass = 0; pass < countPasses; pass++)
                                    {
                                        if (pass == 0)
                                        {
                                            // This reuses allFiles, because the full subtree list
                                            // is not needed after classification. Cancelling ends
                                            // only this pass's loop; the later passes still run.
                                            allFiles = Directory.GetFiles(entryPath, "*.*", SearchOption.TopDirectoryOnly);

                                            for (int countIndex = 0; countIndex < allFiles.Length; countIndex++)
                                            {
                                                if (exportCancelled) break;
                                                string countedPath = allFiles[countIndex];

                                                bool isCountedMailbox = false;
                                                try
                                                {
                                                    isCountedMailbox = IsMailboxFile(countedPath);
                                                }
                                                catch
                                                { }

                                                if (isCountedMailbox == true)
                                                {
                                                    emailFilesInDirectoryFunction++;
                                                }
                                            }
                                        }
                                        else if (pass == 1)
                                        {
                                            // Each special subfolder is counted only if it exists,
                                            // so a folder without one of them simply adds nothing
                                            // in that pass.
                                            if (Directory.Exists(entryPath + "\\DeletionCheck") == true)
                                            {
                                                allFiles = Directory.GetFiles(entryPath + "\\DeletionCheck", "*.*", SearchOption.TopDirectoryOnly);
                                                for (int countIndex = 0; countIndex < allFiles.Length; countIndex++)
                                                {
                                                    int nameSlash = allFiles[countIndex].LastIndexOf("\\");
                                                    if (nameSlash != -1)
                                                    {
                                                        string countedName = allFiles[countIndex].Substring(nameSlash + 1);
                                                        // A file is counted only when its name does not
                                                        // begin with "Items": IndexOf returns 0 only for a
                                                        // leading match, so "Items.dat" is not counted while
                                                        // "Old Items.dat" is.
                                                        if (countedName.IndexOf("Items", 0) != 0)
                                                            emailFilesInDirectoryFunction++;
                                                    }
                                                }
                                            }
                                        }
                                        else if (pass == 2)
                                        {
                                            if (Directory.Exists(entryPath + "\\InetTempLotus") == true)
                                            {
                                                allFiles = Directory.GetFiles(entryPath + "\\InetTempLotus", "*.*", SearchOption.TopDirectoryOnly);
                                                for (int countIndex = 0; countIndex < allFiles.Length; countIndex++)
                                                {
                                                    int nameSlash = allFiles[countIndex].LastIndexOf("\\");
                                                    if (nameSlash != -1)
                                                    {
                                                        string countedName = allFiles[countIndex].Substring(nameSlash + 1);
                                                        if (countedName.IndexOf("Items", 0) != 0)
                                                            emailFilesInDirectoryFunction++;
                                                    }
                                                }
                                            }
                                        }
                                        else if (pass == 3)
                                        {
                                            if (Directory.Exists(entryPath + "\\InetCacheLotus") == true)
                                            {
                                                allFiles = Directory.GetFiles(entryPath + "\\InetCacheLotus", "*.*", SearchOption.TopDirectoryOnly);
                                                for (int countIndex = 0; countIndex < allFiles.Length; countIndex++)
                                                {
                                                    int nameSlash = allFiles[countIndex].LastIndexOf("\\");
                                                    if (nameSlash != -1)
                                                    {
                                                        string countedName = allFiles[countIndex].Substring(nameSlash + 1);
                                                        if (countedName.IndexOf("Items", 0) != 0)
                                                            emailFilesInDirectoryFunction++;
                                                    }
                                                }
                                            }
                                        }
                                        else if (pass == 4)
                                        {
                                            // Only the immediate subfolders are visited, and each
                                            // subfolder's own files are counted with the same
                                            // "Items" rule.
                                            if (Directory.Exists(entryPath + "\\DeletionCheck") == true)
                                            {
                                                string[] subFolders = Directory.GetDirectories(entryPath + "\\DeletionCheck", "*.*", SearchOption.TopDirectoryOnly);
                                                for (int subIndex = 0; subIndex < subFolders.Length; subIndex++)
                                                {
                                                    try
                                                    {
                                                        string subFolder = subFolders[subIndex];
                                                        allFiles = Directory.GetFiles(subFolder, "*.*", SearchOption.TopDirectoryOnly);
                                                        for (int countIndex = 0; countIndex < allFiles.Length; countIndex++)
                                                        {
                                                            int nameSlash = allFiles[countIndex].LastIndexOf("\\");
                                                            if (nameSlash != -1)
                                                            {
                                                                string countedName = allFiles[countIndex].Substring(nameSlash + 1);
                                                                if (countedName.IndexOf("Items", 0) != 0)
                                                                    emailFilesInDirectoryFunction++;
                                                            }
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                        else if (pass == 5)
                                        {
                                            if (Directory.Exists(entryPath + "\\InetTempLotus") == true)
                                            {
                                                string[] subFolders = Directory.GetDirectories(entryPath + "\\InetTempLotus", "*.*", SearchOption.TopDirectoryOnly);
                                                for (int subIndex = 0; subIndex < subFolders.Length; subIndex++)
                                                {
                                                    try
                                                    {
                                                        string subFolder = subFolders[subIndex];
                                                        allFiles = Directory.GetFiles(subFolder, "*.*", SearchOption.TopDirectoryOnly);
                                                        for (int countIndex = 0; countIndex < allFiles.Length; countIndex++)
                                                        {
                                                            int nameSlash = allFiles[countIndex].LastIndexOf("\\");
                                                            if (nameSlash != -1)
                                                            {
                                                                string countedName = allFiles[countIndex].Substring(nameSlash + 1);
                                                                if (countedName.IndexOf("Items", 0) != 0)
                                                                    emailFilesInDirectoryFunction++;
                                                            }
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                        else if (pass == 6)
                                        {
                                            if (Directory.Exists(entryPath + "\\InetCacheLotus") == true)
                                            {
                                                string[] subFolders = Directory.GetDirectories(entryPath + "\\InetCacheLotus", "*.*", SearchOption.TopDirectoryOnly);
                                                for (int subIndex = 0; subIndex < subFolders.Length; subIndex++)
                                                {
                                                    try
                                                    {
                                                        string subFolder = subFolders[subIndex];
                                                        allFiles = Directory.GetFiles(subFolder, "*.*", SearchOption.TopDirectoryOnly);
                                                        for (int countIndex = 0; countIndex < allFiles.Length; countIndex++)
                                                        {
                                                            int nameSlash = allFiles[countIndex].LastIndexOf("\\");
                                                            if (nameSlash != -1)
                                                            {
                                                                string countedName = allFiles[countIndex].Substring(nameSlash + 1);
                                                                if (countedName.IndexOf("Items", 0) != 0)
                                                                    emailFilesInDirectoryFunction++;
                                                            }
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch { }

                                // A nonzero count is appended to the name, so 3 counted files turn
                                // "Inbox" into "Inbox (3 Email Messages)". The extended name is
                                // then used for the icon rules and as the node text and key.
                                if (emailFilesInDirectoryFunction > 0)
                                {
                                    folderName = folderName + " (" + emailFilesInDirectoryFunction + " Email Messages)";
                                }
                            }

                            if (folderName == "Lotus Notes Attachments" || folderName == "Notes Lotus Attachments" || folderName == "Attachments")
                            {
                                treeView1.Invoke(new Add(AddTreeNode), new object[] { parentNode, folderName, 21, 21 });
                                TreeNode attachmentNode = addedTreeNode;
                                attachmentNode.Tag = entryPath;
                                continue;
                            }

                            {
                                // Folders get the same ".pst" stripping as files, so a folder
                                // named "Old.pst" is shown as "Old".
                                if (folderName.Length > 4)
                                {
                                    string extension = folderName.Substring(folderName.Length - 4, 4);
                                    if (string.Compare(extension, ".pst", true) == 0)
                                    {
                                        folderName = folderName.Replace(".pst", "");
                                    }
                                }

                                // This stays empty unless the lookup below finds a stored name,
                                // and an empty value means the folder name is shown.
                                string storedDisplayName = string.Empty;

                                bool isProgramFolder = false;
                                try
                                {
                                    string lastSegment = string.Empty;
                                    int lastSlash = folderPath.LastIndexOf('\\');
                                    if (lastSlash != -1)
                                    {
                                        lastSegment = folderPath.Substring(lastSlash + 1);
                                    }

                                    // The lookup runs only when the folder being scanned, not the
                                    // subfolder, has this exact last path segment.
                                    if (lastSegment == "ThunderbirdMigrator (8.0.0.0)")
                                    {
                                        isProgramFolder = true;
                                    }

                                    if (isProgramFolder == true)
                                    {
                                        // The table file is read from the parent of the scanned
                                        // folder.
                                        string parentFolder = folderPath.Substring(0, lastSlash);
                                        string tableInfoPath = parentFolder + "\\" + "$TableInfo.InfoHex";
                                        if (File.Exists(tableInfoPath) == true)
                                        {
                                            byte[] tableInfoBytes = File.ReadAllBytes(tableInfoPath);
                                            string tableInfoText = Encoding.UTF8.GetString(tableInfoBytes);

                                            string searchText = folderPath + "\\" + folderName;
                                            // The search text is the subfolder's path with every
                                            // backslash replaced by the fixed text. The record is
                                            // then read with the same prefix steps as the file
                                            // lookup above, and any failure leaves the stored name
                                            // empty.
                                            searchText = searchText.Replace("\\", "A1CE29E3-CA46-4B4C-BEBA-440F6DA00F27\\BackupData");
                                            int position = tableInfoText.IndexOf(searchText, 0, StringComparison.OrdinalIgnoreCase);
                                            if (position != -1)
                                            {
                                                int separator = tableInfoText.LastIndexOf("\0\0", position, StringComparison.Ordinal);
                                                if (separator != -1)
                                                {
                                                    string prefix = tableInfoText.Substring(separator + 2, position - separator - 2);
                                                    prefix = prefix.Replace("\0", "\\");
                                                    position = tableInfoText.IndexOf(prefix, 0, StringComparison.OrdinalIgnoreCase);
                                                    if (position != -1)
                                                    {
                                                        separator = tableInfoText.IndexOf("\0\0", position, StringComparison.Ordinal);
                                                        if (separator != -1)
                                                        {
                                                            storedDisplayName = tableInfoText.Substring(position, separator - position - 2);

                                                            storedDisplayName = storedDisplayName.Replace(prefix, "");
                                                            storedDisplayName = storedDisplayName.Replace("\0", "");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                { }

                                // These are the same ordered icon rules as for mailbox files,
                                // starting from image 21 instead of 22.
                                if (folderName.ToLower().Trim().Contains("test") == true ||
                                    folderName.ToLower().Trim().Contains("pst migrate") == true ||
                                    folderName.ToLower().Trim().Contains("pstexportgui") == true ||
                                    folderName.ToLower().Trim().Contains("lotus migration") == true ||
                                    folderName.ToLower().Trim().Contains("name1.2009.11.19 16.03.54") == true ||
                                    folderName.ToLower().Trim().Contains("whh demo") == true ||
                                    folderName.ToLower().Trim().Contains("sample pst") == true
                                    )
                                {
                                    folderImage = 3;
                                }
                                else if (folderName.ToLower().Trim().Contains("transfer") == true ||
                                         folderName.ToLower().Trim().Contains("pst export") == true ||
                                         folderName.ToLower().EndsWith("export.pst") == true)
                                {
                                    folderImage = 2;
                                }
                                else if (folderName.ToLower().Trim().Contains("wincs") == true)
                                {
                                    folderImage = 4;
                                }
                                else if (folderName.ToLower().Trim().Contains("deletion check") == true)
                                {
                                    folderImage = 5;
                                }
                                else if (folderName.ToLower().Trim().Contains("genpass") == true)
                                {
                                    folderImage = 8;
                                }
                                else if (folderName.ToLower().Trim().Contains("personal") == true ||
                                            folderName.ToLower().Trim().Contains("pst temp") == true)
                                {
                                    folderImage = 17;
                                }
                                else if (folderName.ToLower().Trim().Contains("migration") == true)
                                {
                                    folderImage = 13;
                                }
                                else if (folderName.ToLower().Trim().Contains("original") == true)
                                {
                                    folderImage = 18;
                                }

                                TreeNode folderNode = null;

                                // An existing child with this key is reused, so the recursion
                                // merges into it instead of adding a second node. Otherwise a node
                                // is added that shows the stored name when one was found and the
                                // folder name when not.
                                if (parentNode.Nodes.ContainsKey(folderName) == false)
                                {
                                    if (storedDisplayName.Length > 0)
                                        treeView1.Invoke(new Add(AddTreeNode), new object[] { parentNode, storedDisplayName, folderImage, folderImage });
                                    else
                                        treeView1.Invoke(new Add(AddTreeNode), new object[] { parentNode, folderName, folderImage, folderImage });
                                    folderNode = addedTreeNode;
                                    folderNode.Tag = entryPath;
                                }
                                else
                                {
                                    folderNode = parentNode.Nodes[folderName];
                                }
                                // Recurses for new and reused nodes alike, passing the subfolder
                                // path and its node.
                                FillTreeView1(entryPath, folderNode);
                            }
                        }
                        else
                        {
                            // A folder whose subtree has files but no mail data gets a leaf with
                            // image 21 and no recursion; if a child with the same key already
                            // exists, nothing is added.
                            int plainFolderImage = 21;
                            TreeNode plainFolderNode = null;

                            if (parentNode.Nodes.ContainsKey(folderName) == false)
                            {
                                treeView1.Invoke(new Add(AddTreeNode), new object[] { parentNode, folderName, plainFolderImage, plainFolderImage });
                                plainFolderNode = addedTreeNode;
                                plainFolderNode.Tag = entryPath;
                            }
                        }
                    }
                }
            }
            catch
            { }
        }
    }
}

/*
 * Converts the mailboxes listed in srcMboxFiles one at a time. For each one it builds a
 * destination folder under the output path that copies the mailbox's position below
 * strSourceDirectory, then passes that folder to ReadFolderStructure. The four RunMailConversion
 * methods follow the same steps; they differ in the number passed as ReadFolderStructure's second
 * argument and in the log file names they use. They rely on shared form state: exportCancelled
 * skips the remaining mailboxes, currentMailboxName is set for each mailbox before it is passed
 * on, and showFollowUpNotice adds a second message at the end. After the loop each method writes
 * completion lines through WriteLogLine, calls ResetControls, shows the result and opens the
 * destination in Explorer when it exists.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Aspose.Email;

namespace MBOXConverterWizard
{
public partial class MainWindow : Form
{
	/// <summary>
	/// Runs the shared steps with 16 as ReadFolderStructure's second argument and Thunderbird log
	/// names; the outer catch shows the message of anything thrown outside the per-mailbox block,
	/// such as a null strSourceDirectory or srcMboxFiles.
	/// </summary>
	private void RunMailConversion_Thunderbird()
	{
		try {
			// The root length is read once, before the loop; each mailbox's relative path is cut
			// from its full path at this offset.
			int intSourceDirectoryLength = strSourceDirectory.Length;
			// srcFoldersList is indexed in step with srcMboxFiles, so it needs an entry at every
			// index this loop reaches or the per-mailbox catch reports the failure.
			for (int i = 0; i < srcMboxFiles.Count; i++)
			{
				// Any exception for one mailbox is shown in a message box, and the remaining
				// mailboxes are still processed.
				try
				{
					// Once exportCancelled is set, each later pass does nothing, so the remaining
					// mailboxes are skipped but the loop still finishes and the closing steps
					// below still run.
					if (!exportCancelled) {
						bool bCopyFoldersOnly = false;
						// CheckMboxFile decides how the mailbox's own folder is handled: -1 puts
						// the window back to idle before continuing, 1 sets copy-folders-only so the
						// mailbox name becomes a destination folder, and any other value keeps it
						// as a file in its parent.
						int checkResult = CheckMboxFile(srcFoldersList[i]);
						if (checkResult == -1)
						{
							ResetControls();
						}
						else {
							if (checkResult == 1)
							{
								bCopyFoldersOnly = true;
							}
						}
						string subDirectory = string.Empty;
						// currentMailboxName gets the last path segment with its extension, e.g.
						// "C:\Mail\Inbox.mbox" gives "Inbox.mbox", and subDirectory then drops the
						// text from the last dot, giving "Inbox"; with no backslash neither is
						// changed.
						int chCharacters = srcMboxFiles[i].LastIndexOf('\\');
						if (chCharacters != -1) {
							subDirectory = srcMboxFiles[i].Substring(chCharacters + 1);
							currentMailboxName = subDirectory;
							chCharacters = subDirectory.LastIndexOf('.');
							if (chCharacters != -1) subDirectory = subDirectory.Substring(0, chCharacters);
						}
						string subDirectory2 = string.Empty;
						string firstDir = string.Empty;
						// The destination root is the output path plus the last segment of
						// strSourceDirectory, with every ".sbd" removed when that segment ends in
						// ".sbd": "C:\Mail\Local Folders.sbd" under "D:\Out" gives "D:\Out\Local
						// Folders". A failure creating it is ignored, and a root with no backslash
						// uses the output path itself.
						chCharacters = strSourceDirectory.ToString().LastIndexOf('\\');
						if (chCharacters != -1) {
							firstDir = strSourceDirectory.ToString().Substring(chCharacters + 1);
							if (firstDir.Length > 4) {
								string lastFourchars = firstDir.Substring(firstDir.Length - 4, 4);
								if (lastFourchars == ".sbd") firstDir = firstDir.Replace(".sbd", "");
							}
							subDirectory2 = firstDir;
							try {
								subDirectory2 = outputPathTextBox.Text + "\\" + subDirectory2;
								if (!Directory.Exists(subDirectory2)) {
									DirectoryInfo info = Directory.CreateDirectory(subDirectory2);
								}
							}
							catch {}
						}
						else subDirectory2 = outputPathTextBox.Text;
						// Relative path of this mailbox under the source root; the +1 skips the
						// separator, so every entry in srcMboxFiles must start with
						// strSourceDirectory or Substring throws and the per-file catch shows the
						// error and skips it. Example: root "C:\Mail\Local.sbd", file
						// "C:\Mail\Local.sbd\Inbox.sbd\Work" gives "Inbox.sbd\Work".
						String strFolders = srcMboxFiles[i].Substring(intSourceDirectoryLength + 1);
						// The ".sbd" removal applies only when the whole relative path ends in
						// ".sbd", and then strips it from every segment: "Inbox.sbd\Work.sbd"
						// becomes "Inbox\Work", while "Inbox.sbd\Work" stays as it is.
						if (strFolders.Length > 4) {
							string lastFourchars = strFolders.Substring(strFolders.Length - 4, 4);
							if (lastFourchars == ".sbd") strFolders = strFolders.Replace(".sbd", "");
						}
						// The loop below runs only when the source root, or failing that the
						// mailbox path, contains a backslash; otherwise subDirectory2 stays at the
						// destination root.
						chCharacters = strSourceDirectory.ToString().LastIndexOf('\\');
						if (chCharacters == -1) {
							chCharacters = srcMboxFiles[i].LastIndexOf('\\');
						}
						if (chCharacters != -1) {
							// Each pass takes the leading segment off strFolders, appends it to
							// subDirectory2 and creates that folder if missing; the last segment
							// is appended only in copy-folders-only mode. Example: "D:\Out\Local
							// Folders" with "Inbox.sbd\Work" ends as "D:\Out\Local
							// Folders\Inbox.sbd", or with "\Work" added when copying folders only.
							// A CreateDirectory failure here is not swallowed and goes to the
							// per-mailbox catch.
							while (chCharacters != -1) {
								chCharacters = strFolders.IndexOf('\\');
								if (chCharacters != -1) {
									string searchDir = strFolders.Substring(0, chCharacters);
									if (!Directory.Exists(subDirectory2 + "\\" + searchDir)) {
										subDirectory2 = subDirectory2 + "\\" + searchDir;
										DirectoryInfo info = Directory.CreateDirectory(subDirectory2);
									}
									else subDirectory2 = subDirectory2 + "\\" + searchDir;
									strFolders = strFolders.Remove(0, chCharacters + 1);
								}
								else {
									string searchDir = strFolders;
									if (bCopyFoldersOnly && !Directory.Exists(subDirectory2 + "\\" + searchDir)) {
										subDirectory2 = subDirectory2 + "\\" + searchDir;
										DirectoryInfo info = Directory.CreateDirectory(subDirectory2);
									}
									else {
										if (bCopyFoldersOnly) subDirectory2 = subDirectory2 + "\\" + searchDir;
									}
									break;
								}
							}
						}
						// Called once for each mailbox not skipped by cancellation, with the
						// folder built above as destination and the mailbox's srcFoldersList entry
						// and full file path alongside.
						ReadFolderStructure(i, 16, null, subDirectory2, srcFoldersList[i], "", null, null, null, srcMboxFiles[i]);
					}
				}
				catch (Exception ex) {
					MessageBox.Show(ex.Message);
				}
			}
			// With exportCancelled set the text is "Mail Migration Process Completed", otherwise
			// "Folder Migration Process Completed"; the trimmed output path follows after a blank
			// line.
			string strMessage2;
			if (exportCancelled) strMessage2 = "Mail Migration Process Completed";
			else strMessage2 = "Folder Migration Process Completed";
			strMessage2 += "\n\n" + outputPathTextBox.Text.Trim();
			try {
				// The first log line is this fixed text with the trimmed output path appended
				// directly to it, then the completion line; any logging failure is ignored so the
				// closing steps still run.
				string strFile = ".\\MigrationLog\\ThunderbirdMigrationLog.txt" + outputPathTextBox.Text.Trim();
				WriteLogLine(strFile);
				if (exportCancelled)
					WriteLogLine("Mail Migration Process Completed");
				else
					WriteLogLine("Folder Migration Process Completed");
			}
			catch {}
			// strDestFile holds the output path as it reads before ResetControls and the dialogs
			// run, and it is this captured value that Explorer opens at the end.
			string strDestFile = outputPathTextBox.Text;
			// Puts the window back to idle once at the end, after every mailbox, even when no
			// per-file check requested it.
			ResetControls();
			// The completion message comes first, then the rename notice when showFollowUpNotice
			// is set, then the Explorer windows.
			DialogResult result = TopMostMessageBox.Show(strMessage2, messageBoxTitle);
			if (showFollowUpNotice)
			{
				strMessage2 = "Some Folders are renamed during Migration.\n\nThe Folder Name Mapping has been written to ErrorLog File.";
				DialogResult resultLog = TopMostMessageBox.Show(strMessage2, messageBoxTitle);
			}
			// The log name is joined directly to strSourceDirectory with no separator added, and
			// Explorer opens it only if that exact path exists.
			string strLog = strSourceDirectory + "ThunderbirdMigrationLog.log";
			if (File.Exists(strLog))
				Process.Start("Explorer.exe", strLog);
			if (System.IO.Directory.Exists(strDestFile))
			{
				Process.Start("Explorer.exe", strDestFile);
			}
		}
		catch (Exception ex) {
			DialogResult Result = MessageBox.Show(ex.Message);
		}
	}

	/// <summary>
	/// Same steps as the Thunderbird conversion, with 18 as ReadFolderStructure's second argument
	/// and AppleMail log file names.
	/// </summary>
	private void RunMailConversion_Apple()
	{
		try {
			int intSourceDirectoryLength = strSourceDirectory.Length;
			for (int i = 0; i < srcMboxFiles.Count; i++)
			{
				try
				{
					if (!exportCancelled) {
						bool bCopyFoldersOnly = false;
						// A result of -1 resets the controls but does not skip the mailbox: it
						// still gets a destination folder and is passed to ReadFolderStructure.
						int checkResult = CheckMboxFile(srcFoldersList[i]);
						if (checkResult == -1)
						{
							ResetControls();
						}
						else {
							if (checkResult == 1)
							{
								bCopyFoldersOnly = true;
							}
						}
						string subDirectory = string.Empty;
						int chCharacters = srcMboxFiles[i].LastIndexOf('\\');
						if (chCharacters != -1) {
							subDirectory = srcMboxFiles[i].Substring(chCharacters + 1);
							currentMailboxName = subDirectory;
							chCharacters = subDirectory.LastIndexOf('.');
							if (chCharacters != -1) subDirectory = subDirectory.Substring(0, chCharacters);
						}
						string subDirectory2 = string.Empty;
						string firstDir = string.Empty;
						chCharacters = strSourceDirectory.ToString().LastIndexOf('\\');
						if (chCharacters != -1) {
							firstDir = strSourceDirectory.ToString().Substring(chCharacters + 1);
							if (firstDir.Length > 4) {
								string lastFourchars = firstDir.Substring(firstDir.Length - 4, 4);
								if (lastFourchars == ".sbd") firstDir = firstDir.Replace(".sbd", "");
							}
							subDirectory2 = firstDir;
							try {
								subDirectory2 = outputPathTextBox.Text + "\\" + subDirectory2;
								if (!Directory.Exists(subDirectory2))
									Directory.CreateDirectory(subDirectory2);
							}
							catch {}
						}
						else subDirectory2 = outputPathTextBox.Text;
						string strFolders = srcMboxFiles[i].Substring(intSourceDirectoryLength + 1);
						if (strFolders.Length > 4) {
							string lastFourchars = strFolders.Substring(strFolders.Length - 4, 4);
							if (lastFourchars == ".sbd") strFolders = strFolders.Replace(".sbd", "");
						}
						chCharacters = strSourceDirectory.ToString().LastIndexOf('\\');
						if (chCharacters == -1) {
							chCharacters = srcMboxFiles[i].LastIndexOf('\\');
						}
						if (chCharacters != -1) {
							// Folders that already exist are reused, not recreated, but
							// subDirectory2 is extended in both cases so the nesting still matches
							// the source.
							while (chCharacters != -1) {
								chCharacters = strFolders.IndexOf('\\');
								if (chCharacters != -1) {
									string searchDir = strFolders.Substring(0, chCharacters);
									if (!Directory.Exists(subDirectory2 + "\\" + searchDir)) {
										subDirectory2 = subDirectory2 + "\\" + searchDir;
										DirectoryInfo info = Directory.CreateDirectory(subDirectory2);
									}
									else {
										subDirectory2 = subDirectory2 + "\\" + searchDir;
									}
									strFolders = strFolders.Remove(0, chCharacters + 1);
								}
								else {
									string searchDir = strFolders;
									if (bCopyFoldersOnly && !Directory.Exists(subDirectory2 + "\\" + searchDir)) {
										subDirectory2 = subDirectory2 + "\\" + searchDir;
										DirectoryInfo info = Directory.CreateDirectory(subDirectory2);
									}
									else {
										if (bCopyFoldersOnly) {
											subDirectory2 = subDirectory2 + "\\" + searchDir;
										}
									}
									break;
								}
							}
						}
						ReadFolderStructure(i, 18, null, subDirectory2, srcFoldersList[i], "", null, null, null, srcMboxFiles[i]);
					}
				}
				catch (Exception ex) {
					MessageBox.Show(ex.Message);
				}
			}
			string strMessage2;
			if (exportCancelled) strMessage2 = "Mail Migration Process Completed";
			else strMessage2 = "Folder Migration Process Completed";
			strMessage2 += "\n\n" + outputPathTextBox.Text.Trim();
			try {
				// WriteLogLine receives this path text as an ordinary line; the .log file that
				// Explorer may open below is a separate name under strSourceDirectory.
				string strFile = ".\\MigrationLog\\AppleMailMigrationLog.txt" + outputPathTextBox.Text.Trim();
				WriteLogLine(strFile);
				if (exportCancelled)
					WriteLogLine("Mail Migration Process Completed");
				else
					WriteLogLine("Folder Migration Process Completed");
			}
			catch {}
			string strDestFile = outputPathTextBox.Text;
			// ResetControls can run more than once per conversion: once for each mailbox whose
			// check returned -1, and once here.
			ResetControls();
			DialogResult result = TopMostMessageBox.Show(strMessage2, messageBoxTitle);
			if (showFollowUpNotice)
			{
				strMessage2 = "Some Folders are renamed during Migration.\n\nThe Folder Name Mapping has been written to ErrorLog File.";
				DialogResult resultLog = TopMostMessageBox.Show(strMessage2, messageBoxTitle);
			}
			string strLog = strSourceDirectory + "AppleMailMigrationLog.log";
			if (File.Exists(strLog))
			{
				Process.Start("Explorer.exe", strLog);
			}
			if (System.IO.Directory.Exists(strDestFile))
				Process.Start("Explorer.exe", strDestFile);
		}
		catch (Exception ex) {
			DialogResult Result = MessageBox.Show(ex.Message);
		}
	}

	/// <summary>
	/// Same steps again, with 26 as ReadFolderStructure's second argument and SeaMonkey log file
	/// names.
	/// </summary>
	private void RunMailConversion_SeaMonkey()
	{
		try {
			int intSourceDirectoryLength = strSourceDirectory.Length;
			for (int i = 0; i < srcMboxFiles.Count; i++)
			{
				try
				{
					if (!exportCancelled) {
						bool bCopyFoldersOnly = false;
						int checkResult = CheckMboxFile(srcFoldersList[i]);
						if (checkResult == -1)
						{
							ResetControls();
						}
						else {
							if (checkResult == 1)
							{
								bCopyFoldersOnly = true;
							}
						}
						string subDirectory = string.Empty;
						int chCharacters = srcMboxFiles[i].LastIndexOf('\\');
						if (chCharacters != -1) {
							subDirectory = srcMboxFiles[i].Substring(chCharacters + 1);
							currentMailboxName = subDirectory;
							chCharacters = subDirectory.LastIndexOf('.');
							if (chCharacters != -1) subDirectory = subDirectory.Substring(0, chCharacters);
						}
						string subDirectory2 = string.Empty;
						string firstDir = string.Empty;
						chCharacters = strSourceDirectory.ToString().LastIndexOf('\\');
						if (chCharacters != -1) {
							firstDir = strSourceDirectory.ToString().Substring(chCharacters + 1);
							if (firstDir.Length > 4) {
								string lastFourchars = firstDir.Substring(firstDir.Length - 4, 4);
								if (lastFourchars == ".sbd") firstDir = firstDir.Replace(".sbd", "");
							}
							subDirectory2 = firstDir;
							try {
								subDirectory2 = outputPathTextBox.Text + "\\" + subDirectory2;
								if (!Directory.Exists(subDirectory2))
									Directory.CreateDirectory(subDirectory2);
							}
							catch {}
						}
						else subDirectory2 = outputPathTextBox.Text;
						// A mailbox lying directly in the source root leaves a single segment
						// here, so no intermediate folders are created and only copy-folders-only
						// mode adds a folder for it.
						string strFolders = srcMboxFiles[i].Substring(intSourceDirectoryLength + 1);
						if (strFolders.Length > 4) {
							string lastFourchars = strFolders.Substring(strFolders.Length - 4, 4);
							if (lastFourchars == ".sbd") strFolders = strFolders.Replace(".sbd", "");
						}
						chCharacters = strSourceDirectory.ToString().LastIndexOf('\\');
						if (chCharacters == -1) {
							chCharacters = srcMboxFiles[i].LastIndexOf('\\');
						}
						if (chCharacters != -1) {
							while (chCharacters != -1) {
								chCharacters = strFolders.IndexOf('\\');
								if (chCharacters != -1) {
									string searchDir = strFolders.Substring(0, chCharacters);
									if (!Directory.Exists(subDirectory2 + "\\" + searchDir)) {
										subDirectory2 = subDirectory2 + "\\" + searchDir;
										DirectoryInfo info = Directory.CreateDirectory(subDirectory2);
									}
									else subDirectory2 = subDirectory2 + "\\" + searchDir;
									strFolders = strFolders.Remove(0, chCharacters + 1);
								}
								else {
									string searchDir = strFolders;
									// In copy-folders-only mode the mailbox's own name becomes the
									// last folder, so ReadFolderStructure gets a destination one
									// level deeper than in the default mode.
									if (bCopyFoldersOnly && !Directory.Exists(subDirectory2 + "\\" + searchDir)) {
										subDirectory2 = subDirectory2 + "\\" + searchDir;
										DirectoryInfo info = Directory.CreateDirectory(subDirectory2);
									}
									else {
										if (bCopyFoldersOnly) {
											subDirectory2 = subDirectory2 + "\\" + searchDir;
										}
									}
									break;
								}
							}
						}

						ReadFolderStructure(i, 26, null, subDirectory2, srcFoldersList[i], "", null, null, null, srcMboxFiles[i]);
					}
				}
				catch (Exception ex) {
					MessageBox.Show(ex.Message);
				}
			}
			string strMessage2;
			if (exportCancelled) strMessage2 = "Mail Migration Process Completed";
			else strMessage2 = "Folder Migration Process Completed";
			strMessage2 += "\n\n" + outputPathTextBox.Text.Trim();
			try {
				string strFile = ".\\MigrationLog\\SeaMonkeyMigrationLog.txt" + outputPathTextBox.Text.Trim();
				WriteLogLine(strFile);
				if (exportCancelled)
					WriteLogLine("Mail Migration Process Completed");
				else
					WriteLogLine("Folder Migration Process Completed");
			}
			catch {}
			string strDestFile = outputPathTextBox.Text;
			ResetControls();
			// The message shows the trimmed output path, while Explorer below opens the untrimmed
			// one captured in strDestFile.
			DialogResult result = TopMostMessageBox.Show(strMessage2, messageBoxTitle);
			if (showFollowUpNotice)
			{
				strMessage2 = "Some Folders are renamed during Migration.\n\nThe Folder Name Mapping has been written to ErrorLog File.";
				DialogResult resultLog = TopMostMessageBox.Show(strMessage2, messageBoxTitle);
			}
			string strLog = strSourceDirectory + "SeaMonkeyMigrationLog.log";
			if (File.Exists(strLog))
			{
				Process.Start("Explorer.exe", strLog);
			}
			// Explorer opens on the destination only if it exists, so nothing opens when the
			// output path is empty or was never created.
			if (System.IO.Directory.Exists(strDestFile))
				Process.Start("Explorer.exe", strDestFile);
		}
		catch (Exception ex) {
			DialogResult Result = MessageBox.Show(ex.Message);
		}
	}

	/// <summary>
	/// Same steps once more, with 19 as ReadFolderStructure's second argument and Mbox log file
	/// names.
	/// </summary>
	private void RunMailConversion_MboxClient()
	{
		try {
			int intSourceDirectoryLength = strSourceDirectory.Length;
			for (int i = 0; i < srcMboxFiles.Count; i++)
			{
				try
				{
					if (!exportCancelled) {
						bool bCopyFoldersOnly = false;
						// The check runs before the destination path is built, so
						// copy-folders-only mode is known when the last segment is reached.
						int checkResult = CheckMboxFile(srcFoldersList[i]);
						if (checkResult == -1)
						{
							ResetControls();
						}
						else {
							if (checkResult == 1)
							{
								bCopyFoldersOnly = true;
							}
						}
						string subDirectory = string.Empty;
						int chCharacters = srcMboxFiles[i].LastIndexOf('\\');
						if (chCharacters != -1) {
							subDirectory = srcMboxFiles[i].Substring(chCharacters + 1);
							currentMailboxName = subDirectory;
							chCharacters = subDirectory.LastIndexOf('.');
							if (chCharacters != -1) subDirectory = subDirectory.Substring(0, chCharacters);
						}
						string subDirectory2 = string.Empty;
						string firstDir = string.Empty;
						chCharacters = strSourceDirectory.ToString().LastIndexOf('\\');
						if (chCharacters != -1) {
							firstDir = strSourceDirectory.ToString().Substring(chCharacters + 1);
							if (firstDir.Length > 4) {
								string lastFourchars = firstDir.Substring(firstDir.Length - 4, 4);
								if (lastFourchars == ".sbd") firstDir = firstDir.Replace(".sbd", "");
							}
							subDirectory2 = firstDir;
							try {
								subDirectory2 = outputPathTextBox.Text + "\\" + subDirectory2;
								if (!Directory.Exists(subDirectory2))
									Directory.CreateDirectory(subDirectory2);
							}
							catch {}
						}
						else subDirectory2 = outputPathTextBox.Text;
						string strFolders = srcMboxFiles[i].Substring(intSourceDirectoryLength + 1);
						if (strFolders.Length > 4) {
							string lastFourchars = strFolders.Substring(strFolders.Length - 4, 4);
							if (lastFourchars == ".sbd") strFolders = strFolders.Replace(".sbd", "");
						}
						chCharacters = strSourceDirectory.ToString().LastIndexOf('\\');
						if (chCharacters == -1) {
							chCharacters = srcMboxFiles[i].LastIndexOf('\\');
						}
						if (chCharacters != -1) {
							while (chCharacters != -1) {
								chCharacters = strFolders.IndexOf('\\');
								if (chCharacters != -1) {
									string searchDir = strFolders.Substring(0, chCharacters);
									if (!Directory.Exists(subDirectory2 + "\\" + searchDir)) {
										subDirectory2 = subDirectory2 + "\\" + searchDir;
										DirectoryInfo info = Directory.CreateDirectory(subDirectory2);
									}
									else subDirectory2 = subDirectory2 + "\\" + searchDir;
									strFolders = strFolders.Remove(0, chCharacters + 1);
								}
								else {
									string searchDir = strFolders;
									if (bCopyFoldersOnly && !Directory.Exists(subDirectory2 + "\\" + searchDir)) {
										subDirectory2 = subDirectory2 + "\\" + searchDir;
										DirectoryInfo info = Directory.CreateDirectory(subDirectory2);
									}
									else {
										if (bCopyFoldersOnly) subDirectory2 = subDirectory2 + "\\" + searchDir;
									}
									break;
								}
							}
						}
						// The folder passed here is the deepest one built or reused above; any
						// exception from this call is caught per mailbox, so the next mailbox is
						// still processed.
						ReadFolderStructure(i, 19, null, subDirectory2, srcFoldersList[i], "", null, null, null, srcMboxFiles[i]);
					}
				}
				catch (Exception ex) {
					MessageBox.Show(ex.Message);
				}
			}
			string strMessage2;
			if (exportCancelled) strMessage2 = "Mail Migration Process Completed";
			else strMessage2 = "Folder Migration Process Completed";
			strMessage2 += "\n\n" + outputPathTextBox.Text.Trim();
			try {
				string strFile = ".\\MigrationLog\\MboxMigrationLog.txt" + outputPathTextBox.Text.Trim();
				WriteLogLine(strFile);
				if (exportCancelled)
					WriteLogLine("Mail Migration Process Completed");
				else
					WriteLogLine("Folder Migration Process Completed");
			}
			catch {}
			string strDestFile = outputPathTextBox.Text;
			ResetControls();
			// The dialog's result isn't stored here; the other three methods store it but never
			// read it.
			TopMostMessageBox.Show(strMessage2, messageBoxTitle);
			if (showFollowUpNotice)
			{
				strMessage2 = "Some Folders are renamed during Migration.\n\nThe Folder Name Mapping has been written to ErrorLog File.";
				DialogResult resultLog = TopMostMessageBox.Show(strMessage2, messageBoxTitle);
			}
			string strLog = strSourceDirectory + "MboxMigrationLog.log";
			if (File.Exists(strLog))
				Process.Start("Explorer.exe", strLog);
			if (System.IO.Directory.Exists(strDestFile))
			{
				Process.Start("Explorer.exe", strDestFile);
			}
		}
		catch (Exception ex) {
			// Only exceptions outside the per-mailbox try reach here, such as a failure in
			// Process.Start when opening Explorer.
			DialogResult Result = MessageBox.Show(ex.Message);
		}
	}
}
}

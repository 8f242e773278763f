/*
 * Exports each MBOX file found under strSourceDirectory into an Exchange mailbox through the
 * Aspose EWS client, with one destination folder per file. For each file it takes the path
 * relative to the source root, strips ".sbd" suffixes and builds a slash-separated folder path. It
 * can then resolve the owning account and impersonate it, and it finds or creates the matching
 * Exchange folder. When special folders are enabled, well-known names such as inbox, sent or trash
 * map onto the mailbox's standard folder URIs, and the resulting folder is passed to
 * ReadFolderStructure. The loop reads srcMboxFiles and srcFoldersList at the same index and relies
 * on the shared Client and mailboxInfo. After the loop it logs, resets the controls, shows a
 * completion message and may open the result path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;

namespace MBOXConverterWizard
{
	public partial class MainWindow : Form
	{
		/// <summary>
		/// This method processes Mbox with .sbd folder structure while exporting data
		/// </summary>
		private void ExportSbdMboxFoldersToExchange()
		{
			try
			{
				bool blnProceed = true;

				// strFirstAccountName remembers the last resolved mailbox address, so the log
				// lines below are written only when the account changes from one file to the next;
				// strCurrentAccountName holds the account folder segment that is later cut from
				// destination paths.
				string strFirstAccountName = "";
				string strCurrentAccountName = "";

				// Every file path is cut at this length plus one to drop the root and its
				// separator, e.g. root "C:\Mail" (7 chars) and file "C:\Mail\Acct\Inbox.sbd\Work"
				// give "Acct\Inbox.sbd\Work".
				int intSourceFolderLenght = strSourceDirectory.Length;
				// srcMboxFiles and srcFoldersList are indexed by the same i, so both lists must be
				// in the same order and srcFoldersList must have at least as many entries.
				for (int i = 0; i < srcMboxFiles.Count; i++)
				{
					try
					{
						// Cancellation is checked here only, at the start of each file.
						if (exportCancelled)
						{
							break;
						}

						// Check if MBOX file found in some location that does not have support for creation 
						// of intermediate folders added in target MBOX file stucture
						string strTmpSourceFile = srcFoldersList[i];
						bool blnCheckSourceMBOXFile = false;

						// A source that cannot be read is skipped.
						int intCheckResult = CheckMboxFile(strTmpSourceFile);
						// CheckMboxFile returns -1 to skip the file and 1 to have the last path
						// segment kept in the folder structure; any other value leaves
						// blnCheckSourceMBOXFile false.
						if (intCheckResult == -1)
						{
							continue;
						}
						else if (intCheckResult == 1)
						{
							blnCheckSourceMBOXFile = true;
						}

						// Folder structure to create for SBD folders
						string intermediateFolderStructure = "";

						string strCurrentFolder = srcMboxFiles[i].Substring(intSourceFolderLenght + 1);

						// The test looks only at the ending, but Replace then removes every ".sbd"
						// in the string, e.g. "Acct.sbd\Inbox.sbd" becomes "Acct\Inbox"; a name of
						// exactly ".sbd" is left as it is.
						if (strCurrentFolder.Length > 4)
						{
							// Extract last 4 characters from filename
							String strLast4Characters = strCurrentFolder.Substring(strCurrentFolder.Length - 4, 4);
							if (strLast4Characters == ".sbd")
								strCurrentFolder = strCurrentFolder.Replace(".sbd", "");
						}

						// Extract source folder location
						int position = strSourceDirectory.ToString().LastIndexOf("\\");
						// position is used only as a flag that allows the block and the split loop
						// below; its value is overwritten inside the loop.
						if (position == -1)
							position = srcMboxFiles[i].LastIndexOf("\\");
						if (position != -1)
						{
							int fileNamePosition = srcMboxFiles[i].LastIndexOf("\\");
							if (fileNamePosition != -1)
							{
								// The display name is the part after the last backslash of the
								// full file path.
								string strPstOuputFile = srcMboxFiles[i].Substring(fileNamePosition + 1);
								
								string strTempPstFile = strPstOuputFile;

								// Names longer than 40 characters keep their last 40 with "..." in
								// front, e.g. a 50-character name loses its first 10, so
								// currentMailboxName is at most 43 characters.
								if (strTempPstFile.Length > 40)
								{
									strTempPstFile = strTempPstFile.Remove(0, strTempPstFile.Length - 40);
									strTempPstFile = "..." + strTempPstFile;
								}

								currentMailboxName = strTempPstFile;
							}

							// Forward slashes are used from here on, so the split loop and the
							// "/inbox"-style checks below work with one separator.
							strCurrentFolder = strCurrentFolder.Replace("\\", "/");

							// Each pass moves one leading segment plus its slash into
							// intermediateFolderStructure. For example, "Acct/Inbox/Work" leaves
							// "Acct/Inbox/" and remaining "Work", which is appended only when
							// CheckMboxFile returned 1, so the result is either "Acct/Inbox/Work"
							// or "Acct/Inbox/".
							while (position != -1)
							{
								position = strCurrentFolder.IndexOf('/');

								if (position != -1)
								{
									string strFolderLevel = strCurrentFolder.Substring(0, position);
									intermediateFolderStructure = intermediateFolderStructure + strFolderLevel + "/";
									strCurrentFolder = strCurrentFolder.Remove(0, position + 1);
								}
								else
								{
									if (blnCheckSourceMBOXFile)
										intermediateFolderStructure += strCurrentFolder;

									break;
								}
							}
						}

						// The text box value is used later as the prefix of folder paths in the
						// plain, non-special-folder branch.
						gblDestinationRootFolder = outputPathTextBox.Text;

						// This empty instance stays in place unless one of the lookup branches
						// below replaces it.
						ExchangeFolderInfo destFolderInfo = new ExchangeFolderInfo();
						// With special folders enabled, true selects the well-known folder mapping
						// and false selects plain creation under the mailbox root.
						bool blnCreateFolder = false;

						#region Added Condition to check Mailboxes/Public folders

						// Added Condition to check Mailboxes/Public folders
						if (chk_UserExists.Checked == true) 
						{
							// Each file's first path segment is matched to a mailbox address, that
							// user is impersonated and mailboxInfo is loaded for them; a file with
							// no matching address or a failed lookup is skipped, while any other
							// exception in this block is swallowed and the code carries on to
							// folder creation with the flags set so far.
							try
							{
								blnCreateFolder = true;

								#region Read Mbox SBD Folders List

								string strEmailTmp = string.Empty;
								string strMboxFileName = srcMboxFiles[i];
								// The first segment of the relative path is taken as the account
								// folder name. It is matched against sourceFoldersList to find
								// the mailbox address.
								strMboxFileName = strMboxFileName.Substring(strSourceDirectory.Length + 1);

								// When the relative path has no backslash, the file sits directly
								// in the root and its whole name is used as the account name.
								int intFindFolderSeparater = strMboxFileName.IndexOf('\\');

								if (intFindFolderSeparater != -1)
								{
									strMboxFileName = strMboxFileName.Substring(0, intFindFolderSeparater);
								}

								// Find DisplayName relative to Thunderbird Folder
								for (int ii = 0; ii < sourceFoldersList.Count; ii++)
								{
									try
									{
										// An entry matches when either string starts with the
										// other, ignoring case, e.g. "Acct" matches "acct.sbd",
										// and the first match wins; when the entry is shorter than
										// the account name and not its prefix, the second IndexOf
										// throws and the empty catch moves on to the next entry.
										if (strMboxFileName.IndexOf(sourceFoldersList[ii], 0, strMboxFileName.Length, StringComparison.OrdinalIgnoreCase) == 0 ||
											sourceFoldersList[ii].IndexOf(strMboxFileName, 0, strMboxFileName.Length, StringComparison.OrdinalIgnoreCase) == 0)
										{
											// sourceFoldersUser is read at the same index, so it
											// has to stay parallel to sourceFoldersList.
											strEmailTmp = sourceFoldersUser[ii];
											break;
										}
									}
									catch { }
								}

								if (strEmailTmp != "")
								{
									try
									{
										try
										{
											// A failed impersonation is ignored, so GetMailboxInfo
											// runs under whatever identity the client already has.
											Client.ImpersonateUser(ItemChoice.SmtpAddress, strEmailTmp);
										}
										catch (Exception ex) { }

										// mailboxInfo supplies every well-known folder URI used
										// below. It stays set from the last account that resolved.
										mailboxInfo = Client.GetMailboxInfo(strEmailTmp);

										string strFirstAccountName1 = strEmailTmp;

										// The two log lines are written only when the resolved
										// address differs from the previous file's address, so
										// consecutive files of one account log once.
										if (strFirstAccountName1 != strFirstAccountName)
										{
											if (strFirstAccountName1.Length > 0)
											{
												try
												{
													string strInfoTmp = string.Empty;
													strInfoTmp = "[Mbox2Pst] Findiing Mbox2PstPublic Folder - Mailoboxes" + " : " + strMboxFileName;
													WriteLogLine(strInfoTmp);

													strInfoTmp = "[Mbox2Pst] Findiing Mbox2Pst Public Folder - Thunderbird" + " : " + strFirstAccountName1;
													WriteLogLine(strInfoTmp);
												}
												catch { }
											}

											strCurrentAccountName = strMboxFileName;
											strFirstAccountName = strFirstAccountName1;
										}
									}
									catch (Exception)
									{
										continue;
									}
								}
								else
								{
									continue;
								}
								#endregion Read Mbox SBD Folders List
							}
							catch { }
						}
						else
						{
							// Without the user mapping, the first path segment becomes the account
							// name only when the relative path has a subfolder; a file directly in
							// the root leaves blnCreateFolder false and keeps
							// strCurrentAccountName from the previous file.
							if (boolFirstFolderIsUser == true && blnProceed == true)
							{
								// current mbox file name
								string strCurrentAccountName1 = srcMboxFiles[i];
								strCurrentAccountName1 = strCurrentAccountName1.Substring(strSourceDirectory.Length + 1);

								int intFindFolderSeparater = strCurrentAccountName1.IndexOf('\\');

								if (intFindFolderSeparater != -1)
								{
									strCurrentAccountName1 = strCurrentAccountName1.Substring(0, intFindFolderSeparater);
									strCurrentAccountName = strCurrentAccountName1;
									blnCreateFolder = true;
								}
							}
							else if (boolFirstFolderIsUser == false && blnProceed == true)
							{
								// When the first folder is not a user, the whole path is kept and
								// the well-known folder mapping is enabled.
								blnCreateFolder = true;
							}
						}

						bool blnCheckDestFolder = false;
						if (srcFoldersList[i].ToLower().EndsWith(""))
							blnCheckDestFolder = true;

						// Destination folder where entire structure created as per Mbox file present on system
						try
						{
							// tmpDestMBoxFilePath is the working copy that the branches below trim
							// and convert to backslashes.
							string tmpDestMBoxFilePath = intermediateFolderStructure;
							if (chkImportSpecialClassFolders.Checked == true)
							{
								if (strCurrentAccountName.Length > 0)
								{
									// Drop the account segment so the remaining path starts at the
									// mail folder, e.g. "Acct/Inbox/Work" becomes "/Inbox/Work"; the leading
									// slash stays for the "/inbox" and "/inbox/" checks below.
									tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace(strCurrentAccountName + "/", "/");
									// intermediateFolderStructure is updated too, so the suffix
									// checks below see the path without the account; Replace
									// removes every occurrence of "Acct/", not only the first.
									intermediateFolderStructure = tmpDestMBoxFilePath;
								}

								if (blnCreateFolder == true)
								{
									#region Create standard destination folder

									// Create standard destination folder
									string strTrashName = "/trash";
									string strInboxName = "/inbox";
									string strOutboxName = "/outbox";
									string strDraftName = "/draft";
									string strSentName = "/sent";
									string strOtherFolderName1 = "";
									string strOtherFolderName2 = "";

									if (chkTranslateFolderNames.Checked)
										GetLocalizedFolderNames(ref strTrashName, ref strInboxName, ref strOutboxName, ref strDraftName, ref strSentName, ref strOtherFolderName1, ref strOtherFolderName2);

									string strInboxFolderCreate = intermediateFolderStructure;

									try
									{
										// The tests are case-insensitive through ToLower, and the
										// first matching suffix wins; only the end is compared, so
										// "/Inbox/Work" does not match here, and a path that keeps
										// its trailing slash, such as "/Inbox/", matches none of
										// the suffixes.
										if (strInboxFolderCreate.ToLower().EndsWith("/notes"))
											destFolderInfo = Client.GetFolderInfo(mailboxInfo.NotesUri);
										else if (strInboxFolderCreate.ToLower().EndsWith("/tasks"))
											destFolderInfo = Client.GetFolderInfo(mailboxInfo.TasksUri);
										else if (strInboxFolderCreate.ToLower().EndsWith("/inbox"))
											destFolderInfo = Client.GetFolderInfo(mailboxInfo.InboxUri);
										else if (strInboxFolderCreate.ToLower().EndsWith("/trash"))
											destFolderInfo = Client.GetFolderInfo(mailboxInfo.DeletedItemsUri);
										else if (strInboxFolderCreate.ToLower().EndsWith("/draft"))
											destFolderInfo = Client.GetFolderInfo(mailboxInfo.DraftsUri);
										else if (strInboxFolderCreate.ToLower().EndsWith("/sent") ||
											strInboxFolderCreate.ToLower().EndsWith("/sent-mail"))
											destFolderInfo = Client.GetFolderInfo(mailboxInfo.SentItemsUri);
										else if (strInboxFolderCreate.ToLower().EndsWith("/outbox"))
											destFolderInfo = Client.GetFolderInfo(mailboxInfo.OutboxUri);
										else if (strInboxFolderCreate.ToLower().EndsWith("/journal"))
											destFolderInfo = Client.GetFolderInfo(mailboxInfo.JournalUri);
										else if (blnCheckDestFolder == true)
											destFolderInfo = Client.GetFolderInfo(mailboxInfo.ContactsUri);
										else
										{
											// Additional default structures to handle conversion of thunderbird folder structure to PST
											if (tmpDestMBoxFilePath.IndexOf("/Archives", StringComparison.OrdinalIgnoreCase) != -1)
											{
												// Each subfolder branch drops its marker segment and
												// builds the rest under the matching standard
												// folder, e.g. "/Archives/Old" becomes "/Old", then
												// "\Old" under TopIpmSubtree; FolderExists reports
												// through its out value, and null leads to creation,
												// so an existing folder is reused.
												tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace("/Archives", "");
												string strTmp = tmpDestMBoxFilePath.Replace("/", "\\");

												Client.FolderExists("TopIpmSubtree", strTmp, out destFolderInfo);
												if (destFolderInfo == null)
													destFolderInfo = Client.CreateFolder("TopIpmSubtree", strTmp);
											}
											else if (tmpDestMBoxFilePath.IndexOf("/Calendar", StringComparison.OrdinalIgnoreCase) != -1)
											{
												tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace("/Calendar", "");
												string strTmp = tmpDestMBoxFilePath.Replace("/", "\\");

												// Subfolders under a Calendar segment are placed
												// under the notes folder URI.
												Client.FolderExists(mailboxInfo.NotesUri, strTmp, out destFolderInfo);
												if (destFolderInfo == null)
													destFolderInfo = Client.CreateFolder(mailboxInfo.NotesUri, strTmp);
											}
											else if (tmpDestMBoxFilePath.IndexOf("/Tasks", StringComparison.OrdinalIgnoreCase) != -1)
											{
												tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace("/Tasks", "");
												string strTmp = tmpDestMBoxFilePath.Replace("/", "\\");

												Client.FolderExists(mailboxInfo.TasksUri, strTmp, out destFolderInfo);
												if (destFolderInfo == null)
													destFolderInfo = Client.CreateFolder(mailboxInfo.TasksUri, strTmp);
											}
											else if (tmpDestMBoxFilePath.IndexOf("/Important", StringComparison.OrdinalIgnoreCase) != -1 ||
												tmpDestMBoxFilePath.IndexOf(strInboxName + "/", StringComparison.OrdinalIgnoreCase) != -1)
											{
												// The inbox prefix with its trailing slash is cut
												// first, e.g. "/inbox/Work" becomes "Work", which is
												// then created directly under InboxUri.
												if (tmpDestMBoxFilePath.IndexOf(strInboxName + "/", StringComparison.OrdinalIgnoreCase) != -1)
												{
													tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace(strInboxName + "/", "");
												}

												tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace("/Important", "");
												string strTmp = tmpDestMBoxFilePath.Replace("/", "\\");

												Client.FolderExists(mailboxInfo.InboxUri, strTmp, out destFolderInfo);
												if (destFolderInfo == null)
													destFolderInfo = Client.CreateFolder(mailboxInfo.InboxUri, strTmp);
											}
											else if (tmpDestMBoxFilePath.IndexOf("/Trash", StringComparison.OrdinalIgnoreCase) != -1 ||
												tmpDestMBoxFilePath.IndexOf(strTrashName + "/", StringComparison.OrdinalIgnoreCase) != -1)
											{
												// The same trimming applies to trash subfolders,
												// e.g. "/trash/Old" becomes "Old" under
												// DeletedItemsUri.
												if (tmpDestMBoxFilePath.IndexOf(strTrashName + "/", StringComparison.OrdinalIgnoreCase) != -1)
												{
													tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace(strTrashName + "/", "");
												}

												tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace("/Trash", "");
												string strTmp = tmpDestMBoxFilePath.Replace("/", "\\");

												Client.FolderExists(mailboxInfo.DeletedItemsUri, strTmp, out destFolderInfo);
												if (destFolderInfo == null)
													destFolderInfo = Client.CreateFolder(mailboxInfo.DeletedItemsUri, strTmp);
											}
											else if (tmpDestMBoxFilePath.IndexOf("/Drafts", StringComparison.OrdinalIgnoreCase) != -1 ||
												tmpDestMBoxFilePath.IndexOf(strDraftName + "/", StringComparison.OrdinalIgnoreCase) != -1)
											{
												if (tmpDestMBoxFilePath.IndexOf(strDraftName + "/", StringComparison.OrdinalIgnoreCase) != -1)
												{
													tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace(strDraftName + "/", "");
												}

												tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace("/Drafts", "");
												string strTmp = tmpDestMBoxFilePath.Replace("/", "\\");

												Client.FolderExists(mailboxInfo.DraftsUri, strTmp, out destFolderInfo);
												if (destFolderInfo == null)
													destFolderInfo = Client.CreateFolder(mailboxInfo.DraftsUri, strTmp);
											}
											else if (tmpDestMBoxFilePath.IndexOf("/Sent Mail", StringComparison.OrdinalIgnoreCase) != -1 ||
												tmpDestMBoxFilePath.IndexOf("/Sent Items", StringComparison.OrdinalIgnoreCase) != -1 ||
												tmpDestMBoxFilePath.IndexOf(strSentName + "/", StringComparison.OrdinalIgnoreCase) != -1)
											{
												// The localized sent name with a slash is removed
												// first, then "/Sent Mail", and the remainder is
												// created under SentItemsUri.
												if (tmpDestMBoxFilePath.IndexOf(strSentName + "/", StringComparison.OrdinalIgnoreCase) != -1)
												{
													tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace(strSentName + "/", "");
												}

												tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace("/Sent Mail", "");
												string strTmp = tmpDestMBoxFilePath.Replace("/", "\\");

												Client.FolderExists(mailboxInfo.SentItemsUri, strTmp, out destFolderInfo);
												if (destFolderInfo == null)
													destFolderInfo = Client.CreateFolder(mailboxInfo.SentItemsUri, strTmp);
											}
											else if (tmpDestMBoxFilePath.IndexOf("/Outbox", StringComparison.OrdinalIgnoreCase) != -1)
											{
												tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace("/Outbox", "");
												string strTmp = tmpDestMBoxFilePath.Replace("/", "\\");

												Client.FolderExists(mailboxInfo.OutboxUri, strTmp, out destFolderInfo);
												if (destFolderInfo == null)
													destFolderInfo = Client.CreateFolder(mailboxInfo.OutboxUri, strTmp);
											}
											else if (tmpDestMBoxFilePath.IndexOf("/Journal", StringComparison.OrdinalIgnoreCase) != -1)
											{
												tmpDestMBoxFilePath = tmpDestMBoxFilePath.Replace("/Journal", "");
												string strTmp = tmpDestMBoxFilePath.Replace("/", "\\");

												Client.FolderExists(mailboxInfo.JournalUri, strTmp, out destFolderInfo);
												if (destFolderInfo == null)
													destFolderInfo = Client.CreateFolder(mailboxInfo.JournalUri, strTmp);
											}
											else
											{
												// Anything not recognised is rebuilt as-is under the
												// mailbox root. A failure here is shown and the file
												// is skipped.
												string strTmp = tmpDestMBoxFilePath.Replace("/", "\\");
												try
												{
													Client.FolderExists(mailboxInfo.RootUri, strTmp, out destFolderInfo);
													if (destFolderInfo == null)
														destFolderInfo = Client.CreateFolder(mailboxInfo.RootUri, strTmp);
												}
												catch (Exception ex)
												{
													MessageBox.Show(ex.Message);
													continue;
												}
											}
										}
									}
									catch (Exception ex)
									{
										MessageBox.Show(ex.Message);
										continue;
									}
									#endregion Create standard destination folder
								}
								else
								{
									// Without the well-known mapping, the whole account-free path
									// is created under the mailbox root, and an existing folder is
									// reused.
									string strTmp = tmpDestMBoxFilePath.Replace("/", "\\");

									try
									{
										Client.FolderExists(mailboxInfo.RootUri, strTmp, out destFolderInfo);
										if (destFolderInfo == null)
											destFolderInfo = Client.CreateFolder(mailboxInfo.RootUri, strTmp);
									}
									catch (Exception ex)
									{
										MessageBox.Show(ex.Message);
										continue;
									}
								}
							}
							else
							{
								// In plain mode the path is rebuilt segment by segment with
								// backslashes, e.g. "A/B/C" becomes "A\B\C", and each segment is
								// replaced by TranslateFolderName's result when that result is not
								// empty; a trailing slash leaves an empty last segment, so "A/B/"
								// becomes "A\B\".
								if (chkTranslateFolderNames.Checked)
								{
									int intSeparator = 0;
									string strRemaining = tmpDestMBoxFilePath;
									string strLocalizedPath = string.Empty;

									while (intSeparator != -1)
									{
										intSeparator = strRemaining.IndexOf('/');

										if (intSeparator != -1)
										{
											string strFolderLevel = strRemaining.Substring(0, intSeparator);

											if (strFolderLevel.Length > 5)
											{
												string strLast5Characters = strFolderLevel.Substring(strFolderLevel.Length - 5, 5);
												if (strLast5Characters == "")
													strFolderLevel = strFolderLevel.Replace("", "");
											}

											string strLocalizedName = string.Empty;
											if (chkTranslateFolderNames.Checked)
												strLocalizedName = TranslateFolderName(ref strFolderLevel);

											if (strLocalizedName.Length > 0)
												strFolderLevel = strLocalizedName;

											// The first segment goes in without a separator, so
											// the rebuilt path has no leading backslash.
											if (strLocalizedPath.Length == 0)
												strLocalizedPath += strFolderLevel;
											else
												strLocalizedPath = strLocalizedPath + '\\' + strFolderLevel;

											strRemaining = strRemaining.Remove(0, intSeparator + 1);
										}
										else
										{
											string strLocalizedName = string.Empty;
											if (chkTranslateFolderNames.Checked)
												strLocalizedName = TranslateFolderName(ref strRemaining);

											if (strLocalizedName.Length > 0)
												strRemaining = strLocalizedName;

											if (strLocalizedPath.Length == 0)
												strLocalizedPath += strRemaining;
											else
												strLocalizedPath = strLocalizedPath + '\\' + strRemaining;

											break;
										}
									}

									// From here the path already uses backslashes, so the Replace
									// calls below leave it unchanged.
									tmpDestMBoxFilePath = strLocalizedPath;
								}

								if (blnCheckDestFolder == true)
								{
									string strTmp = tmpDestMBoxFilePath.Replace("/", "\\");
									// The text box root is prefixed, e.g. root "Import" and path
									// "Acct\Inbox" give "Import\Acct\Inbox".
									string strFolderPath = gblDestinationRootFolder + "\\" + strTmp;

									// The separator setting is switched to backslash only for the
									// lookup and the creation, so strFolderPath is split on "\\". It is
									// restored afterwards for the other calls, also on a failure. An
									// existing folder is reused, so a rerun does not fail on it.
									Client.UseSlashAsFolderSeparator = false;
									try
									{
										Client.FolderExists(mailboxInfo.ContactsUri, strFolderPath, out destFolderInfo);
										if (destFolderInfo == null)
											destFolderInfo = Client.CreateFolder(mailboxInfo.ContactsUri, strFolderPath, ExchangeFolderType.Contact);
									}
									finally
									{
										Client.UseSlashAsFolderSeparator = true;
									}
								}
								else
								{
									string strTmp = tmpDestMBoxFilePath.Replace("/", "\\");
									string strFolderPath = gblDestinationRootFolder + "\\" + strTmp;

									string strParentFolder = string.Empty;
									// The parent is either the mailbox root URI or the top of the
									// IPM subtree, depending on the checkbox.
									if (chkMigrateToRootFolder.Checked)
										strParentFolder = mailboxInfo.RootUri;
									else
										strParentFolder = "TopIpmSubtree";

									// As in the branches above, a null out value means the folder
									// is missing and is created next.
									Client.FolderExists(strParentFolder, strFolderPath, out destFolderInfo);

									if (destFolderInfo == null)
										destFolderInfo = Client.CreateFolder(strParentFolder, strFolderPath);
								}
							}
						}
						catch (Exception ex)
						{
							// A file whose destination folder cannot be found or created is
							// skipped; the user is told and the run goes on.
							MessageBox.Show(ex.Message);
							continue;
						}

						#endregion Added Condition to check Mailboxes/Public folders

						// The shared current-file field is set only once a destination folder has
						// been settled, just before the messages are read.
						strCurrentSourceFile = srcMboxFiles[i];

						// destFolderInfo can still be the empty instance created above if no
						// branch looked a folder up.
						ReadFolderStructure(i, 24, null, "", srcFoldersList[i], "", null, null, destFolderInfo, srcMboxFiles[i]);
					}
					catch (Exception d1)
					{
						// Unlike folder errors, which skip one file, an exception here resets the
						// controls and returns, so no completion message or log line is written.
						DialogResult dialogResult = MessageBox.Show(d1.Message);

						this.ResetControls();

						return;
					}
				}

				String strMessage;

				if (exportCancelled == true)
					strMessage = "Mbox file(s) have been successfully exported to ";
				else
					strMessage = "Mbox archive(s) have been successfully exported to ";

				// In special folder mode the quoted destination is left empty, since the folders
				// were created in the mailbox and not under the text box path.
				string strTmpDestination = outputPathTextBox.Text.Trim();
				if (chkImportSpecialClassFolders.Checked == true)
					strTmpDestination = string.Empty;
				strMessage += "\'" + strTmpDestination;

				// Logging failures are ignored so that they cannot stop the reset and the
				// completion message.
				try
				{
					string strInfomation = "[Mbox2Pst] " + strTmpDestination;
					WriteLogLine(strInfomation);

					if (exportCancelled == true)
					{
						strInfomation = "[Mbox2Pst] Thanks you so much for using the MBOX Converter Wizard.";
						WriteLogLine(strInfomation);
					}
					else
					{
						strInfomation = "[Mbox2Pst] Thanks you so much for using the MBOX Converter Wizard.";
						WriteLogLine(strInfomation);
					}
				}
				catch { }

				// The controls are reset before the final dialogs, which are modal.
				this.ResetControls();

				MainWindow.TopMostMessageBox.Show(strMessage, messageBoxTitle);

				if (blnMakeOutlookDestination == true)
				{
					string strVerbose = string.Empty;
					DialogResult nShowMsg = MainWindow.TopMostMessageBox.Show(strVerbose, messageBoxTitle);
				}

				string strOutPutFile = strResultStorePath + "";

				// The explorer is started only when the result path exists as a file.
				if (File.Exists(strOutPutFile))
				{
					Process.Start(PRI_EXPLOREREXE, strOutPutFile);
				}
			}
			catch (Exception scanEx)
			{
				// if access denied issue occurs this exception raised
				DialogResult dialogResult1 = MessageBox.Show(scanEx.Message);

				// Errors raised outside the per-file try also reset the controls, but they show
				// only the exception text and no completion message.
				this.ResetControls();
			}
		}
	}
}

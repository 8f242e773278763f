/*
 * Walks the selected mbox files in two ways. One rebuilds each file's relative path as a folder
 * tree under the output directory and passes the file to ReadFolderStructure in mode 22. The other
 * logs into an IMAP server through Chilkat or Aspose, builds a server folder path per file and
 * passes the file and the open connection to ReadFolderStructure in mode 21. Both read the shared
 * fields srcMboxFiles and srcFoldersList, which are matched by index, along with
 * strSourceDirectory, and both check exportCancelled before each file. Both finish by resetting
 * the controls, showing a completion message and opening the source directory's log file if it
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Chilkat;

using Aspose.Email;
using Aspose.Email.Clients.Imap;

using System.Windows.Forms;

namespace MBOXConverterWizard
{
        public partial class MainWindow : Form
        {
			/// <summary>
			/// Converts every mbox file into a folder under the output path. A try block around
			/// each file means an exception only shows its message and the loop moves on to the
			/// next file. The finishing block runs inside the loop, either on the last index or
			/// once exportCancelled is set, so the move, log and cleanup steps still happen after a
			/// cancelled run.
			/// </summary>
			private void ConvertMboxToFolderStructure()
			{
				try
				{
					// Used to strip the source directory and the separator after it from each file
					// path. For example, source "C:\p" (length 4) and file "C:\p\a.sbd\b" leave
					// "a.sbd\b".
					int strSourceDirectoryLength = strSourceDirectory.Length;
					
					for(int strMboxFileIndex=0;strMboxFileIndex<srcMboxFiles.Count;strMboxFileIndex++)
					{
						try
						{
							// The flag is only checked here, so a file that is already being read
							// finishes before the loop stops.
							if(exportCancelled == true) break;
							
							
							bool rootfoldercreation = false;
							
							// CheckMboxFile returns -1 when the directory cannot be read and 1 for
							// a profile directory. After -1 the loop still goes on into this file
							// once ResetControls() has run.
							int DFilePre = (CheckMboxFile(srcFoldersList[strMboxFileIndex]));
							if(DFilePre == -1) //directory non readable
							{
								ResetControls();
							}
							else if(DFilePre == 1)	//profile directory
							{
								rootfoldercreation = true;
							}
			
							
							//get file name
							String itemSubject = String.Empty;
							// The text after the last backslash is the mailbox file name. With no
							// backslash, currentMailboxName keeps the previous file's value.
							int myindex = srcMboxFiles[strMboxFileIndex].LastIndexOf('\\');
							if(myindex != -1)	//found
							{
								itemSubject = srcMboxFiles[strMboxFileIndex].Substring(myindex+1);
								currentMailboxName = itemSubject;
							}
		
							String rootlocation = String.Empty;
							String tmproot = String.Empty;
					
							//check if exists
							String tmpSearchString = String.Empty;
							// The last segment of the source directory becomes the root folder
							// under output\Thunderbird_-_Migration, with a trailing ".sbd"
							// dropped. For example, "C:\Profiles\Local.sbd" gives "Local".
							myindex = strSourceDirectory.ToString().LastIndexOf('\\');
							if(myindex != -1)	//found
							{
								tmpSearchString = strSourceDirectory.ToString().Substring(myindex+1);
								
								if(tmpSearchString.Length > 4)
								{
									string tmpLastFourChararcters = tmpSearchString.Substring(tmpSearchString.Length - 4,4);
									if(tmpLastFourChararcters == ".sbd")
										tmpSearchString = tmpSearchString.Replace(".sbd","");
								}
								
								
								rootlocation = tmpSearchString;
								
								try
								{
									// Any failure to create the directory is swallowed, and
									// tmproot still holds the path for the steps below.
									tmproot = outputPathTextBox.Text + "\\" + "Thunderbird_-_Migration" + "\\" + rootlocation;
								
									if( !Directory.Exists(tmproot) )
									{					
										DirectoryInfo di = Directory.CreateDirectory(tmproot);	
									}
								}
								catch
								{
								}
							}else
							{
								// If the source directory contains no backslash, folders are built
								// directly under the output path.
								tmproot = outputPathTextBox.Text;
							}
							
							
							//fix migration structure
							
							//correct folders
							//remove strSourceDirectoryLength+1 from name
							String myfoldername=srcMboxFiles[strMboxFileIndex].Substring(strSourceDirectoryLength+1);
							
							//remove .sbd
							if(myfoldername.Length > 4)
							{
								// A name longer than four characters that ends in ".sbd" has every
								// ".sbd" occurrence removed, so "a.sbd\b.sbd" becomes "a\b". A
								// name that is exactly ".sbd" stays as it is.
								string tmpLastFourChararcters = myfoldername.Substring(myfoldername.Length - 4,4);
								if(tmpLastFourChararcters == ".sbd")
									myfoldername=myfoldername.Replace(".sbd","");
							}
							
							
							//---
															
							int myindex2 = strSourceDirectory.ToString().LastIndexOf('\\');
							// Falls back to the file path's separator. The folder walk only runs
							// if one of the two paths contains a backslash.
							if(myindex2 == -1)
								myindex2 = srcMboxFiles[strMboxFileIndex].LastIndexOf('\\');
							if(myindex2 != -1)	//found
							{
								// Each segment before a backslash becomes a nested directory and
								// is created if missing. tmproot moves down one level either way.
								// The final segment is added only for a profile directory. For
								// example, "Inbox\Work" ends at ...\Inbox normally, or at
								// ...\Inbox\Work for a profile directory.
								while(true)
								{
									int myindex3 = myfoldername.IndexOf('\\');
									
									if(myindex3 != -1)	//found
									{
										String mypart = myfoldername.Substring(0, myindex3);
										
										//create folder if click on  "maintain Folderstructure"
										if(System.IO.Directory.Exists(tmproot + "\\" + mypart) == false)
										{
											tmproot = tmproot + "\\" + mypart;
											DirectoryInfo di = Directory.CreateDirectory(tmproot);
										}else
										{
											tmproot = tmproot + "\\" + mypart;
										}
									
										// Cutting through the separator shortens the string on
										// every pass, so the loop ends at the last segment.
										myfoldername = myfoldername.Remove(0,myindex3+1);
									}else
									{
										String mypart2 = myfoldername;
										
										//create root folder if doesn't exist
										if(rootfoldercreation == true)
										{
											if(System.IO.Directory.Exists(tmproot + "\\" + mypart2) == false)
											{
												tmproot = tmproot + "\\" + mypart2;
									
												DirectoryInfo di = Directory.CreateDirectory(tmproot);
											}else
											{
												tmproot = tmproot + "\\" + mypart2;
											}
										}
											
										break;
									}
									
								}	//end while
							}
							
							//read mbox and insert into folder structure
							ReadFolderStructure(strMboxFileIndex,22, null, tmproot, srcFoldersList[strMboxFileIndex], "", null, null, null, srcMboxFiles[strMboxFileIndex]);
							
						}
						catch (Exception exc)
						{
							// Only this file is abandoned. The finishing block below still runs if
							// this was the last index.
							MessageBox.Show(exc.Message);
						}
						
				                        //after last file (or the one during which the user stopped)
					        if(strMboxFileIndex == srcMboxFiles.Count-1 || exportCancelled == true)
					        {
							// Each finishing step has its own try block, so a failed move does not
							// stop the log from being saved or the folder cleanup. FMove moves the
							// migration folder's content into MigrationLogs.
							try{
								SetProgressState(-3);
								string copysourcedirposition = outputPathTextBox.Text + "\\" + "Thunderbird_-_Migration";
								string copytargetdirposition =  outputPathTextBox.Text + "\\" + "MigrationLogs";
								FMove(copysourcedirposition,copytargetdirposition);
							}
							catch
							{}								
							//special: save log
							try{							
								System.DateTime myDate = System.DateTime.Now;									
								// This format contains no colons, so it can be used in a file
								// name, and the names sort by time.
								string tmplocalDateTime = myDate.ToString("yyyy-MM-dd-HHmmss");
								
								// The log path is relative to the output path and lands in the
								// MigrationLogs folder inside the migration folder.
								string logfilename = "Thunderbird_-_Migration\\MigrationLogs\\migration_log_"+tmplocalDateTime+".txt";
								string movelogfile = outputPathTextBox.Text+"\\"+logfilename;
								SaveMigrationLog(outputPathTextBox.Text, movelogfile);
								
							}catch
							{}
							
							try
							{							
								// A fixed-named folder under the output path is deleted
								// recursively. If it is missing, Delete throws and the exception
								// is swallowed.
								string tmpfoldercleanup = outputPathTextBox.Text + "\\" +@"WW9IlWR10vbrJazIUll0Xi3E69a2QGNn";
								SetProgressState(-2);
								System.IO.Directory.Delete(tmpfoldercleanup, true);
							}
							catch
							{
							}
						}
												                                    
					}						
					
					
					String messageDone;
					// The wording depends on whether the run was cancelled. The table text and the
					// output path are appended in both cases.
					if(exportCancelled == true)
						messageDone = "Finish uploading mbox-file: ";
					else
						messageDone = "Finish uploading ";
					messageDone += StringTable.Get(27837) + outputPathTextBox.Text.Trim();
					
					try
					{
						WriteLogLine(StringTable.Get(27904) + outputPathTextBox.Text.Trim());
						if(exportCancelled == true)
							WriteLogLine(StringTable.Get(27943));
						else
							WriteLogLine(StringTable.Get(27998));
					}
					catch
					{}
					
					// Read before ResetControls so the folder opened later matches this run.
					String resultFolder = outputPathTextBox.Text;
					// resultFolder is read from the text box before ResetControls() runs, so the folder
					// opened below is the one this run wrote to.
					ResetControls();
					TopMostMessageBox.Show(messageDone, messageBoxTitle);
					
					if(showFollowUpNotice == true)
					{
						messageDone = "Repeat process with another directory!";
						DialogResult dlgRepeat = TopMostMessageBox.Show(messageDone, messageBoxTitle);						
					}
					
					// The log path is the source directory followed by a table string. It and the
					// result folder are opened only if they exist.
					string logfile = strSourceDirectory + StringTable.Get(3309);
					if(File.Exists(logfile))
						System.Diagnostics.Process.Start(StringTable.Get(28337), logfile);
					if(Directory.Exists(resultFolder))
						System.Diagnostics.Process.Start(StringTable.Get(28337), resultFolder);
				}
				catch (Exception exc)
				{
					MessageBox.Show(exc.Message);
				}
			}

			
			/// <summary>
			/// Uploads every mbox file to an IMAP server. Chilkat is used when its checkbox is
			/// ticked, otherwise Aspose's client. A connection or login failure shows a message
			/// chosen by FormatChoice (14 or 26, 15, or 27; any other value shows none), resets the
			/// controls and returns before anything is uploaded.
			/// </summary>
			private void UploadToImap()
			{
				Chilkat.Imap _imap = null;
				Aspose.Email.Clients.Imap.ImapClient _imap_aspose = null;
				
				//IMAP RELATED
				bool _success = true;
				
				try
				{				
					//connect
					if(chkUseChilkatImap.Checked == true)
					{
						try
						{
							_imap = new Chilkat.Imap();
							// Only an exception from construction or unlocking leads to the
							// message below. The returned flag is not read.
							bool _success2 = _imap.UnlockComponent("CHILKAT_UNLOCK_CODE");
						}
						catch
						{
							MessageBoxButtons message_buttonUnlockFailed = MessageBoxButtons.OK;
							DialogResult dlgUnlockFailed = MessageBox.Show(StringTable.Get(25827), messageBoxTitle, message_buttonUnlockFailed, MessageBoxIcon.Hand);
							return;
						}
						
						// The Chilkat connection always uses SSL on the configured imapPort.
						_imap.Ssl = true;
						_imap.Port = imapPort;
						
						//Login
						bool _connected = _imap.Connect(serverNameTextBox.Text);
						
						if(_connected == true)
						{
							_success = _imap.Login(txtUserName.Text, txtPasswd.Text);						
						}
						// _success starts as true, so a failed Connect reaches this branch even
						// though Login was never tried.
						if(_connected == false || _success == false)
						{
							DialogResult dlgLoginFailed;
							MessageBoxButtons message_buttonLoginFailed = MessageBoxButtons.OK;
							
							if(FormatChoice == 14 || FormatChoice == 26)
							{
								String messageLoginFailed = "Connection to IMAP Server/Login failed! Please check your provided credentials...";
								dlgLoginFailed = MessageBox.Show(messageLoginFailed, messageBoxTitle , message_buttonLoginFailed, MessageBoxIcon.Warning);						
								System.Diagnostics.Process.Start(@"http://www.migration-help.example/technote?document=67");
							}
							else if(FormatChoice == 15)
							{
								dlgLoginFailed=MessageBox.Show("ICS Providers do NOT allow IMAP access unless ordered explicitely as a business mailbox! Please contact your administrator...", messageBoxTitle , message_buttonLoginFailed, MessageBoxIcon.Warning);	
								System.Diagnostics.Process.Start(@"https://www.migration-help.example/doku.php?id=mbox-converter:mbox2ics:account");								
							}																		
							else if(FormatChoice == 27)
							{ 
								dlgLoginFailed=MessageBox.Show("GMX accounts need to adjust settings in webinterface on \nSettings > POP3/IMAP access > allow IMAP access	 !" , messageBoxTitle , message_buttonLoginFailed, MessageBoxIcon.Warning);						
							}
							
							_imap.Disconnect();
							ResetControls();
							return;
						}
						
						//create missing folders
						try
						{
							// First tries a top-level mailbox named by the output text. If the
							// server refuses, it retries under the "INBOX." prefix, for example
							// "Archive" becomes "INBOX.Archive", and sets
							// imapFolderCreatedUnderInbox.
							String FolderNameNew = outputPathTextBox.Text;
							_success = _imap.CreateMailbox(FolderNameNew);
							
							if (!_success)
							{
								FolderNameNew="INBOX."+outputPathTextBox.Text;
								_success = _imap.CreateMailbox(FolderNameNew);
								if(_success == true)
								{
									WriteLogLine ("Folder with rootlocation created: "+FolderNameNew);
					                                imapFolderCreatedUnderInbox = true;								                                				            					        
								}
							}
							
							//delete folder if rewrite is checked
							try
							{
								// When rewrite is checked, the mailbox named by the plain output
								// text is deleted after creation succeeded. targetFolder below
								// then leaves that root name out.
								if(_success == true)
								{
									if(chkRewriteTargetFolder.Checked == true)
									{
										bool dFileExists2= _imap.DeleteMailbox(outputPathTextBox.Text);
									}
								}
							}
							catch
							{}
						}
						catch
						{
						}
						
						// Here false means neither creation attempt succeeded, and the
						// login-failure messages are reused.
						if(_success == false)
						{
							DialogResult dlgLoginFailed;
							MessageBoxButtons message_buttonLoginFailed = MessageBoxButtons.OK;
								
							if(FormatChoice == 14 || FormatChoice == 26)
							{
								String messageLoginFailed = "Connection to IMAP Server/Login failed! Please check your provided credentials...";
								dlgLoginFailed = MessageBox.Show(messageLoginFailed, messageBoxTitle , message_buttonLoginFailed, MessageBoxIcon.Warning);							
								System.Diagnostics.Process.Start(@"http://www.migration-help.example/technote?document=67");
							}
								
							else if(FormatChoice == 15) 
							{
								dlgLoginFailed=MessageBox.Show("ICS Providers do NOT allow IMAP access unless ordered explicitely as a business mailbox! Please contact your administrator...", messageBoxTitle , message_buttonLoginFailed, MessageBoxIcon.Warning);	
								System.Diagnostics.Process.Start(@"https://www.migration-help.example/doku.php?id=mbox-converter:mbox2ics:account");							
							}		
							else if(FormatChoice == 27)
							{
								dlgLoginFailed=MessageBox.Show("GMX accounts need to adjust settings in webinterface on \nSettings > POP3/IMAP access > allow IMAP access	 !" , messageBoxTitle , message_buttonLoginFailed, MessageBoxIcon.Warning);								
							}
															
							_imap.Disconnect();
							ResetControls();
							return;						
						}
					}
					else
					{
						try
						{
							// The constructor receives the host, port and credentials. Any
							// exception it throws is treated as a failed login.
							_imap_aspose = new Aspose.Email.Clients.Imap.ImapClient(serverNameTextBox.Text, imapPort, txtUserName.Text, txtPasswd.Text);
							_imap_aspose.Timeout=400000;
						}
						catch
						{
							DialogResult dlgLoginFailed;
							MessageBoxButtons message_buttonLoginFailed = MessageBoxButtons.OK;
							
							if(FormatChoice == 14 || FormatChoice == 26)
							{
								String messageLoginFailed = "Connection to IMAP Server/Login failed! Please check your provided credentials...";
								dlgLoginFailed = MessageBox.Show(messageLoginFailed, messageBoxTitle , message_buttonLoginFailed, MessageBoxIcon.Warning);						
								System.Diagnostics.Process.Start(@"http://www.migration-help.example/technote?document=67");
							}
							else if(FormatChoice == 15)
							{
								dlgLoginFailed=MessageBox.Show("ICS Providers do NOT allow IMAP access unless ordered explicitely as a business mailbox! Please contact your administrator...", messageBoxTitle , message_buttonLoginFailed, MessageBoxIcon.Warning);	
								System.Diagnostics.Process.Start(@"https://www.migration-help.example/doku.php?id=mbox-converter:mbox2ics:account");								
							}																		
							else if(FormatChoice == 27)
							{ 
								dlgLoginFailed=MessageBox.Show("GMX accounts need to adjust settings in webinterface on \nSettings > POP3/IMAP access > allow IMAP access	 !" , messageBoxTitle , message_buttonLoginFailed, MessageBoxIcon.Warning);						
							}
							
							ResetControls();
							return;
						}
						
						//delete folder if rewrite is checked
						try
						{
							// Deleting the folder is optional, and an error is ignored, for
							// example when the folder does not exist.
							if(chkRewriteTargetFolder.Checked == true)
							{
								_imap_aspose.DeleteFolder(outputPathTextBox.Text);
							}
						}
						catch
						{}
					}
					
					///BEGIN UPLOADING TO TARGET
					
					int strSourceDirectoryLength = strSourceDirectory.Length;
					
					// Unlike the folder conversion, an unreadable directory is skipped with
					// continue. An exception on any file ends the whole upload.
					for(int strMboxFileIndex=0;strMboxFileIndex<srcMboxFiles.Count;strMboxFileIndex++)
					{
						try
						{
							if(exportCancelled == true) break;
							
							
							bool rootfoldercreation = false;
							
							int DFilePre = (CheckMboxFile(srcFoldersList[strMboxFileIndex]));
							if(DFilePre == -1) //directory non readable: skipped
							{
								continue;
							}
							else if(DFilePre == 1)	//profile directory
							{
								rootfoldercreation = true;
							}
							
							String imapFolderPath = String.Empty;
							
							//remove strSourceDirectoryLength+1 from name
							String myfoldername=srcMboxFiles[strMboxFileIndex].Substring(strSourceDirectoryLength+1);
							
							//remove .sbd
							if(myfoldername.Length > 4)
							{
								// Same ".sbd" stripping as in the folder conversion: every
								// occurrence is removed once the name ends with it.
								string tmpLastFourChararcters = myfoldername.Substring(myfoldername.Length - 4,4);
								if(tmpLastFourChararcters == ".sbd")
									myfoldername=myfoldername.Replace(".sbd","");
							}
							
							int myindex2 = strSourceDirectory.ToString().LastIndexOf('\\');
							if(myindex2 == -1)
								myindex2 = srcMboxFiles[strMboxFileIndex].LastIndexOf('\\');
							if(myindex2 != -1)	//found
							{
								//shortened file name for display
								int myindex = srcMboxFiles[strMboxFileIndex].LastIndexOf('\\');
								// Names longer than 40 characters keep only their last 40 and get
								// a table prefix for display. A 50-character name keeps its
								// characters 10 to 49.
								if(myindex != -1)
								{
									String shortFileName = srcMboxFiles[strMboxFileIndex].Substring(myindex+1);
									if(shortFileName.Length > 40)
									{
										shortFileName = shortFileName.Remove(0, shortFileName.Length - 40);
										shortFileName = StringTable.Get(5351) + shortFileName;
									}
									currentMailboxName = shortFileName;
								}
								
								// Occurrences of a table string in the relative path are turned
								// into backslashes, so they split into folder levels like real
								// separators.
								myfoldername = myfoldername.Replace(StringTable.Get(28688), "\\");
								
								// Each segment before a backslash is appended followed by the IMAP
								// separator (table entry 25195). For "a\b\c", a profile directory
								// gives "a sep b sep c". Otherwise it gives "a sep b sep", and the
								// trailing separator is removed below.
								while(true)
								{
									int myindex3 = myfoldername.IndexOf('\\');
									
									if(myindex3 != -1)	//found
									{
										String mypart = myfoldername.Substring(0, myindex3);
										imapFolderPath = imapFolderPath + mypart + StringTable.Get(25195);
										myfoldername = myfoldername.Remove(0,myindex3+1);
									}else
									{
										if(rootfoldercreation == true)
											imapFolderPath += myfoldername;
										break;
									}
								}	//end while
							}
							
							//remove trailing separator
							if(imapFolderPath.EndsWith(StringTable.Get(25195)))
								imapFolderPath = imapFolderPath.Remove(imapFolderPath.Length - StringTable.Get(25195).Length);
							
							// Without rewrite, the root folder name and a separator come first. If
							// imapFolderPath is empty, that leaves a trailing separator. With
							// rewrite, the path is used alone.
							String targetFolder = String.Empty;
							if(chkRewriteTargetFolder.Checked == false)
								targetFolder = outputPathTextBox.Text + StringTable.Get(25195) + imapFolderPath;
							else
								targetFolder = imapFolderPath;
							
							if(chkUseChilkatImap.Checked == true)
							{
								// _success comes from the connection phase. Chilkat passes its
								// session as the eighth argument, while Aspose passes its client
								// as the seventh.
								if(_success == true)
								{
									// Set before reading so the shared field names the file being
									// uploaded.
									strCurrentSourceFile = srcMboxFiles[strMboxFileIndex];
									ReadFolderStructure(strMboxFileIndex, 21, null, targetFolder, srcFoldersList[strMboxFileIndex], "", null, _imap, null, srcMboxFiles[strMboxFileIndex]);
								}
								else
								{
									DialogResult dlgLoginFailed;
									MessageBoxButtons message_buttonLoginFailed = MessageBoxButtons.OK;
									
									if(FormatChoice == 14 || FormatChoice == 26)
									{
										String messageLoginFailed = "Connection to IMAP Server/Login failed! Please check your provided credentials...";
										dlgLoginFailed = MessageBox.Show(messageLoginFailed, messageBoxTitle , message_buttonLoginFailed, MessageBoxIcon.Warning);						
										System.Diagnostics.Process.Start(@"http://www.migration-help.example/technote?document=67");
									}
									else if(FormatChoice == 15)
									{
										dlgLoginFailed=MessageBox.Show("ICS Providers do NOT allow IMAP access unless ordered explicitely as a business mailbox! Please contact your administrator...", messageBoxTitle , message_buttonLoginFailed, MessageBoxIcon.Warning);	
										System.Diagnostics.Process.Start(@"https://www.migration-help.example/doku.php?id=mbox-converter:mbox2ics:account");								
									}																		
									else if(FormatChoice == 27)
									{ 
										dlgLoginFailed=MessageBox.Show("GMX accounts need to adjust settings in webinterface on \nSettings > POP3/IMAP access > allow IMAP access	 !" , messageBoxTitle , message_buttonLoginFailed, MessageBoxIcon.Warning);						
									}
									
									ResetControls();
									return;
								}
							}
							else
							{
								strCurrentSourceFile = srcMboxFiles[strMboxFileIndex];
								ReadFolderStructure(strMboxFileIndex, 21, null, targetFolder, srcFoldersList[strMboxFileIndex], "", _imap_aspose, null, null, srcMboxFiles[strMboxFileIndex]);
							}
						}
						catch (Exception exc)
						{
							// Shows the message, resets the controls and returns, so later files
							// are not uploaded.
							MessageBox.Show(exc.Message);
							ResetControls();
							return;
						}
					}
					
					//END UPLOADING TO TARGET
					
					if(chkUseChilkatImap.Checked == true)
					{
						// Ending the session is best effort. Errors from Disconnect or Dispose are
						// ignored.
						try {
							bool success2 = _imap.Disconnect();
						}
						catch
						{}
					}else{
						try
						{
							 _imap_aspose.Dispose();
						}
						catch
						{}
					}
					
					String messageDone;
					if(exportCancelled == true)
						messageDone = "Finish uploading mbox-file: ";
					else
						messageDone = "Finish uploading ";
						
					// The message names the plain output text, even when the folder was created
					// with the "INBOX." prefix.
					String imapFolder = outputPathTextBox.Text.Trim();
					messageDone += "\nIMAP folder: "+ imapFolder;
	
					ResetControls();
					TopMostMessageBox.Show(messageDone, messageBoxTitle);
					
					if(showFollowUpNotice == true)
					{
						messageDone = "Repeat process with another directory!";
						DialogResult dlgRepeat = TopMostMessageBox.Show(messageDone, messageBoxTitle);						
					}	
					
					string logfile = strSourceDirectory + StringTable.Get(3309);
					if(File.Exists(logfile))
						System.Diagnostics.Process.Start(StringTable.Get(28337), logfile);
				}
		                catch (Exception exc)
				{
					// Any exception that escapes the steps above shows its message and resets the
					// controls, and no completion message is shown.
					System.Windows.Forms.DialogResult dlgPop3Login = MessageBox.Show(exc.Message);
					ResetControls();
				}
			}


         }
        
}

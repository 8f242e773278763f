/*
 * Connects an Exchange Web Services client using a refreshed OAuth token, exports the mail records
 * in a SQLite store to a text stream as tagged message blocks, and decides whether a MAPI message
 * passes the filters set in the window. ConnectExchangeClient is the only code here that sets
 * Client and mailboxInfo, and it replaces any earlier client. ExportDatabaseTables and checkEmail
 * are driven by form state: the stop and cancel flags end the database loops early, and the
 * subject, body, sender and date controls choose which checks run. intCurrentMessage is reset at
 * the start of each database export and counts the blocks written, and each count is passed to the
 * log.
 */
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Mapi;
using Chilkat;
using Aspose.Email;
using Microsoft.Win32;
using Microsoft.Identity.Client;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Net.Mail;

namespace MBOXConverterWizard
{
	public partial class MainWindow : Form
	{
		/// <summary>
		/// Rebuilds the EWS connection with a freshly refreshed token. On a failure the user is shown
		/// the error, the window is reset and false is returned, so no export runs on a dead client.
		/// </summary>
		private bool ConnectExchangeClient()
		{
			try
			{
				//Clean up the client if we ran an export before
				//this ensures that the connection is closed and the client is re-initialized before the next export
				if (Client != null)
				{
					// Disposal errors on the old client are ignored so that a half-closed
					// connection cannot stop the reconnect.
					try
					{
						Client.Dispose();
					}
					catch
					{
					}
				}

				string[] scopes = new string[] { "EWS_SCOPE_PLACEHOLDER" };
				// Accounts come from the token cache, and the first one is used. If the cache is
				// empty, FirstOrDefault gives null, silent acquisition fails, and the catch below
				// reports the error.
				IEnumerable<IAccount> accounts = PublicClientApp.GetAccountsAsync().Result;
				// Result blocks the calling thread until the token arrives. Forcing a refresh
				// skips any cached access token, so a long export does not start on a token that
				// is about to expire.
				AuthenticationResult authResult = PublicClientApp.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).WithForceRefresh(true).ExecuteAsync().Result;
				string token = authResult.AccessToken;

				basicAuthCredentials = new OAuthNetworkCredential(token);
				if (basicAuthCredentials != null)
					Client = EWSClient.GetEWSClient(mailboxUri, basicAuthCredentials);
				else
					Client = EWSClient.GetEWSClient(mailboxUri, txtUserName.Text, txtPasswd.Text);

				// Folder paths given to this client use '/' between levels.
				Client.UseSlashAsFolderSeparator = true;
				// Fetches the mailbox details for the typed user name; a failure here also ends in
				// the catch.
				mailboxInfo = Client.GetMailboxInfo(txtUserName.Text);
				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
				ResetControls();
				return false;
			}
		}

		public bool ExportDatabaseTables(string strDBPath, ref StreamWriter FinalStream)
		{
			// Passes the export heading to the log with the true flag.
			SwitchLogString("Exporting Database: ", true);

			// Message numbering starts again for each database.
			intCurrentMessage = 0;
			SQLiteConnection conn = null;

			try
			{

				String sConnectionString = "Data Source=" + strDBPath + ";New=False;Compress=True;Version=3;";

				//Open connection to DB
				conn = new SQLiteConnection(sConnectionString);
				// A database that will not open gives false with no message, unlike the errors
				// caught further down.
				try
				{
					conn.Open();

				}
				catch (Exception e)
				{
					conn.Dispose();
					return false;
				}

				List<string> allTables = new List<string>();
				try
				{
					// Table names are first read from Buckets; if that query throws, the catch
					// below tries read_folders instead.
					string strSQL = "SELECT name FROM Buckets;";
					string sData = "";
					SQLiteCommand cmdAllTables = conn.CreateCommand();
					cmdAllTables.CommandText = strSQL;
					SQLiteDataReader readerAllTables = cmdAllTables.ExecuteReader();

					while (readerAllTables.Read())
					{
						sData = "";
						if (exportStopped || exportCancelled)
							break;

						// The last non-empty text column in the row becomes the table name. For a
						// row ("", "Inbox") the name is "Inbox". GetString throws on non-text
						// values, and those columns are skipped.
						for (int i = 0; i < readerAllTables.FieldCount; i++)
						{
							if (exportStopped || exportCancelled)
								break;

							try
							{
								string strValue = readerAllTables.GetString(i);
								if (strValue.Length > 0)
									sData = strValue;
							}
							catch
							{
							}

						}
						// Rows with no text value add no name, so an empty result exports nothing
						// and still returns true.
						if (sData.Length > 0)
						{
							allTables.Add(sData);
						}
					}
					readerAllTables.Close();
					cmdAllTables.Dispose();

				}
				catch (Exception e)
				{
					try
					{
						// Fallback name source, read the same way as Buckets. If it fails too,
						// allTables stays empty.
						string strSQL = "SELECT name FROM read_folders;";
						string sData = "";
						SQLiteCommand cmdAllTables = conn.CreateCommand();
						cmdAllTables.CommandText = strSQL;
						SQLiteDataReader readerAllTables = cmdAllTables.ExecuteReader();

						while (readerAllTables.Read())
						{
							sData = "";
							if (exportStopped || exportCancelled)
								break;

							for (int i = 0; i < readerAllTables.FieldCount; i++)
							{
								if (exportStopped || exportCancelled)
									break;

								try
								{
									string strValue = readerAllTables.GetString(i);
									if (strValue.Length > 0)
										sData = strValue;
								}
								catch
								{
								}

							}
							if (sData.Length > 0)
							{
								allTables.Add(sData);
							}
						}
						readerAllTables.Close();
						cmdAllTables.Dispose();

					}
					catch (Exception eq)
					{

					}
				}

				for (int j = 0; j < allTables.Count; j++)
				{
					try
					{
						// Embedded double quotes are doubled so the name stays one quoted
						// identifier. The name my"tbl becomes "my""tbl".
						string strSQL = @"SELECT * FROM " + '"' + allTables[j].Replace("\"", "\"\"");
						strSQL += '"';

						// These values are declared once per table, not per row. A later row
						// overwrites an earlier value only when its own value is non-empty, and
						// one block is written per table.
						string sOutlookType = "";
						string sSubject = "";
						string sRecipientList = "";
						string sRecipient = "";
						string sSender = "";
						string sSenderName = "";
						string sMessageFlag = "";
						string sPath = "";
						string sUndeliverable = "";
						string sFrom = "";
						string sCC = "";
						string sBCC = "";
						string sReceivedTime = "";
						string sDateSent = "";

						SQLiteCommand cmdAllTables = conn.CreateCommand();
						cmdAllTables.CommandText = strSQL;
						SQLiteDataReader readerAllTables = cmdAllTables.ExecuteReader();

						while (readerAllTables.Read())
						{
							if (exportStopped || exportCancelled)
								break;

							for (int i = 0; i < readerAllTables.FieldCount; i++)
							{
								if (exportStopped || exportCancelled)
									break;

								try
								{

									string strValue = readerAllTables.GetString(i);

									//The int i value is the column number we are currently interating

									if (strValue.Length > 0)
									{
										// Column 1 gives the row's type. Column 2 is stored in a
										// different field depending on that type, which works
										// because column 1 is read first in the same row. Any
										// other column is ignored.
										switch (i)
										{
											case 1:
												sOutlookType = strValue;
												break;
											case 2:
												if (sOutlookType == "MHMessage")
													sRecipientList = strValue;
												else if (sOutlookType == "JunqueMessage")
													sReceivedTime = strValue;
												else if (sOutlookType == "NotesMessage")
													sPath = strValue;
												else if (sOutlookType == "ImapMessage")
													sRecipient = strValue;
												else if (sOutlookType == "MhMessage")
													sSender = strValue;
												else if (sOutlookType == "LithiumIMAPMessage")
													sSubject = strValue;
												else if (sOutlookType == "NetscapeIMAPMessage")
													sMessageFlag = strValue;
												else if (sOutlookType == "EUDORAMessage")
													sSenderName = strValue;
												else if (sOutlookType == "PineMessage")
													sFrom = strValue;
												else if (sOutlookType == "MaildirMessage")
													sCC = strValue;
												else if (sOutlookType == "OperaMessage")
													sUndeliverable = strValue;
												else if (sOutlookType == "KMailMessage")
													sDateSent = strValue;
												break;
										}
									}
								}
								catch
								{
								}
							}
						}
						readerAllTables.Close();
						cmdAllTables.Dispose();

						// With no stream, the tables are still read but nothing is written or
						// counted.
						if (FinalStream != null)
						{
							// The tag uses the count before it is incremented, so the first block
							// is tagged 1.
							string sTag = "<type>Converted Email</type><tag>" + (intCurrentMessage + 1);
							SwitchLogString(sTag, true);
							intCurrentMessage++;

							string sMessageData = string.Empty;
							{
								sMessageData = "<message>";
								sMessageData += "\r\n";
								sMessageData += "<type>Converted Email</type>";
								sMessageData += "\r\n";

								// With a sender or recipient the Name line is
								// "sender;recipient;;;". Without either, the recipient list is
								// written alone. Without all three, there is no Name line.
								if (sSender.Length > 0 || sRecipient.Length > 0)
								{
									sMessageData += "Name: ";
									sMessageData += sSender;
									sMessageData += ";";
									sMessageData += sRecipient;
									sMessageData += ";";
									sMessageData += ";";
									sMessageData += ";";
									sMessageData += "\r\n";
								}
								else if (sRecipientList.Length > 0)
								{
									sMessageData += "Name: ";
									sMessageData += sRecipientList;
									sMessageData += "\r\n";
								}

								// Display uses the opposite order, recipient before sender, each
								// padded with spaces.
								if (sSender.Length > 0 || sRecipient.Length > 0)
								{
									sMessageData += "Display: ";
									sMessageData += " ";
									sMessageData += sRecipient;
									sMessageData += " ";
									sMessageData += sSender;
									sMessageData += " ";
									sMessageData += "\r\n";
								}

								if (sSenderName.Length > 0)
								{
									sMessageData += "Sender Name: ";
									sMessageData += sSenderName;
									sMessageData += "\r\n";
								}

								if (sMessageFlag.Length > 0)
								{
									sMessageData += "Flag: ";
									sMessageData += sMessageFlag;
									sMessageData += "\r\n";
								}

								if (sPath.Length > 0)
								{
									sMessageData += "Path: ";
									sMessageData += sPath;
									sMessageData += "\r\n";
								}

								if (sFrom.Length > 0)
								{
									sMessageData += "From: ";
									sMessageData += sFrom;
									sMessageData += ";";
									sMessageData += "\r\n";
								}

								if (sCC.Length > 0)
								{
									sMessageData += "CC: ";
									sMessageData += sCC;
									sMessageData += ";";
									sMessageData += "\r\n";
								}

								if (sUndeliverable.Length > 0)
								{
									sMessageData += "Undeliverable: ";
									sMessageData += sUndeliverable;
									sMessageData += "\r\n";
								}

								if (sSubject.Length > 0)
								{
									sMessageData += "Subject: ";
									sMessageData += sSubject;
									sMessageData += "\r\n";
								}

								if (sBCC.Length > 0)
								{
									sMessageData += "BCC: ";
									sMessageData += sBCC;
									sMessageData += "\r\n";
								}

								// The Date line is the store's date-sent value, or else the time of
								// export. The "HH" pattern is a 24-hour clock.
								System.DateTime today = System.DateTime.Now;
								string currDateTime = sDateSent.Length > 0 ? sDateSent : today.ToString("yyyy-MM-dd HH:mm:ss");

								sMessageData += "Date: ";
								sMessageData += currDateTime;
								sMessageData += "\r\n";
								sMessageData += "</message>";
							}

							sMessageData += "\r\n";
							// Each block ends with a CRLF, so the blocks follow one another line
							// by line in the stream.
							FinalStream.Write(sMessageData);
						}
					}
					catch (Exception e)
					{
						// An error in one table is shown, and the loop goes on to the next table.
						MessageBox.Show(e.Message);
					}
				}

				//Close the DB connection.
				try
				{
					// Close errors are ignored, since the export data has already been written.
					conn.Close();
				}
				catch
				{
				}

			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
				// Only errors outside the per-table loop end the export with false.
				return false;
			}

			// Also returns true when the stop or cancel flag cut the loops short.
			return true;
		}

		/// <summary>
		/// Returns true when no filter is enabled, or when every enabled filter matches. The
		/// subject, body and sender checks are case-insensitive substring tests, and the date check
		/// is an inclusive range by calendar day.
		/// </summary>
		private bool checkEmail(MapiMessage msg, string strBody, DateTime d)
		{
			string strSubject = msg.Subject;

			string strMessageBody = string.Empty;
			try
			{
				strMessageBody = strBody;
			}
			catch
			{
			}

			string strFrom = string.Empty;
			try
			{
				// Sender name and address are joined with a space, so the From filter can match
				// either part.
				strFrom = msg.SenderName + " " + msg.SenderEmailAddress;
			}
			catch (Exception e)
			{

			}

			// A default DateTime (year 1) means no date was passed, so the message's delivery date
			// is used.
			DateTime dtSent = d;
			if (d != default(DateTime))
				dtSent = d;
			else
				dtSent = msg.DeliveryTime.Date;

			// intMatched counts enabled filters and intFound counts those that passed. An
			// exception after a filter is counted leaves it unmet, so the message is rejected.
			int intMatched = 0;
			int intFound = 0;

			try
			{
				//Checking Subject
				if (chkSubject.Checked)
				{
					intMatched++;
					if (strSubject.Length > 0)
					{
						// Characters not allowed in file names are replaced with '_' in this copy;
						// the match below runs on the unaltered subject, so "Re:" still matches.
						strSubject = strSubject.Replace(':', '_');
						strSubject = strSubject.Replace('*', '_');
						strSubject = strSubject.Replace('?', '_');
						strSubject = strSubject.Replace('>', '_');
						strSubject = strSubject.Replace('<', '_');
						strSubject = strSubject.Replace('|', '_');
						strSubject = strSubject.Replace('"', '_');
						strSubject = strSubject.Replace('\\', '_');
						strSubject = strSubject.Replace('/', '_');
						strSubject = strSubject.Replace('\t', '_');
						strSubject = strSubject.Replace('\n', '_');
					}

					string sTxt = txtSubject.Text;
					// An empty subject or an empty search text never counts as found. An enabled
					// filter with a blank text box therefore rejects every message.
					if (strSubject.Length > 0 && sTxt.Length > 0)
					{
						if (msg.Subject.ToLower().IndexOf(sTxt.ToLower(), 0) != -1)
						{
							intFound++;
						}
					}
				}
			}
			catch
			{
			}

			try
			{
				//Checking Body
				if (chkBody.Checked)
				{
					intMatched++;
					if (strMessageBody.Length > 0)
					{
						strMessageBody = strMessageBody.Replace(':', '_');
						strMessageBody = strMessageBody.Replace('*', '_');
						strMessageBody = strMessageBody.Replace('?', '_');
						strMessageBody = strMessageBody.Replace('>', '_');
						strMessageBody = strMessageBody.Replace('<', '_');
						strMessageBody = strMessageBody.Replace('|', '_');
						strMessageBody = strMessageBody.Replace('"', '_');
						strMessageBody = strMessageBody.Replace('\\', '_');
						strMessageBody = strMessageBody.Replace('/', '_');
						strMessageBody = strMessageBody.Replace('\t', '_');
						strMessageBody = strMessageBody.Replace('\n', '_');
					}

					string sTxt = txtBody.Text;
					if (strMessageBody.Length > 0 && sTxt.Length > 0)
					{
						// Matches against the original body rather than the altered copy, which
						// only serves the emptiness check.
						if (strBody.ToLower().IndexOf(sTxt.ToLower(), 0) != -1)
						{
							intFound++;
						}
					}
				}
			}
			catch
			{
			}

			try
			{
				//Checking From
				if (chkFrom.Checked)
				{
					intMatched++;
					if (strFrom.Length > 0)
					{
						strFrom = strFrom.Replace(':', '_');
						strFrom = strFrom.Replace('*', '_');
						strFrom = strFrom.Replace('?', '_');
						strFrom = strFrom.Replace('>', '_');
						strFrom = strFrom.Replace('<', '_');
						strFrom = strFrom.Replace('|', '_');
						strFrom = strFrom.Replace('"', '_');
						strFrom = strFrom.Replace('\\', '_');
						strFrom = strFrom.Replace('/', '_');
						strFrom = strFrom.Replace('\t', '_');
						strFrom = strFrom.Replace('\n', '_');
					}
					string sTxt = txtFrom.Text;
					if (strFrom.Length > 0 && sTxt.Length > 0)
					{
						// Rebuilds the sender string from the message, so the character
						// replacements above do not affect matching.
						if ((msg.SenderName + " " + msg.SenderEmailAddress).ToLower().IndexOf(sTxt.ToLower(), 0) != -1)
						{
							intFound++;
						}
					}
				}
			}
			catch
			{
			}

			try
			{
				//Checking the Dates
				if (chkDates.Checked)
				{
					intMatched++;
					DateTime dtBeginning = dtBegin.Value;
					DateTime dtEnd = dtFinish.Value;

					// Times are dropped before comparing. With begin 5 Mar, end 10 Mar and sent 10
					// Mar 23:00, dtS is 10 Mar, both comparisons pass, and the message is found.
					DateTime dtB = new DateTime(dtBeginning.Year, dtBeginning.Month, dtBeginning.Day);
					DateTime dtS = new DateTime(dtSent.Year, dtSent.Month, dtSent.Day);
					int comparison = DateTime.Compare(dtS, dtB);
					if (comparison >= 0)
					{
						DateTime dtE = new DateTime(dtEnd.Year, dtEnd.Month, dtEnd.Day);
						comparison = DateTime.Compare(dtS, dtE);
						if (comparison <= 0)
						{
							intFound++;
						}
					}
				}
			}
			catch
			{
			}
			// No filter enabled means every message is accepted.
			if (intMatched == 0)
				return true;

			if (intFound > 0)
			{
				// Every enabled filter must pass. With subject and dates checked, a matching
				// subject and an out-of-range date give 2 against 1, so the result is false.
				if (intMatched == intFound)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Set by ConnectExchangeClient for the typed user name.
		/// </summary>
		private ExchangeMailboxInfo mailboxInfo;
		/// <summary>
		/// Polled with exportStopped on every row and column, so the database loops end within one
		/// value.
		/// </summary>
		private bool exportCancelled = false;
		private TextBox txtUserName;
		private TextBox txtPasswd;
		private CheckBox chkBody;
		private TextBox txtBody;
		private CheckBox chkDates;
		private TextBox txtFrom;
		private DateTimePicker dtFinish;
		private TextBox txtSubject;
		private DateTimePicker dtBegin;
		private CheckBox chkSubject;
		private CheckBox chkFrom;
		/// <summary>
		/// Holds the OAuth credential from the latest connect; each reconnect replaces it.
		/// </summary>
		NetworkCredential basicAuthCredentials;
		/// <summary>
		/// Its token cache supplies the account that ConnectExchangeClient refreshes silently.
		/// </summary>
		IPublicClientApplication PublicClientApp;
		String mailboxUri;
		/// <summary>
		/// Count of message blocks written in the current database export.
		/// </summary>
		int intCurrentMessage;
		bool exportStopped;
		/// <summary>
		/// Replaced and the old one disposed on each connect.
		/// </summary>
		public IEWSClient Client { get; set; }
	}
}

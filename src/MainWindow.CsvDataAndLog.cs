/*
 * Converts tabular mail data read from a source file into a plain-text mail file in two passes
 * over the same source. The first pass reads the source, fills the mapping grid dgMapping with one
 * row per source column and a suggested target, and may switch to Lotus Notes headers. The second
 * pass rereads the source and builds output lines for each record by walking ColumnMapping, then
 * writes them all at once. MappedData is shared between the passes and is disposed before each
 * read. Status text goes through SwitchLogString, which marshals itself onto the UI thread, and
 * WriteLogLine appends to a log file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MBOXConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Returns false if a read yields no table, the first pass finds no rows, the first record
        /// produces no mapped lines, or anything throws. A cancelled export still writes the lines
        /// gathered so far and returns true.
        /// </summary>
        private bool ConvertMailDataCsvToMbox(string SourceFilePath, string OutputMboxFilePath)
        {
            try
            {
                // Releases the table from any earlier run so that the new read does not leave the
                // old DataTable undisposed.
                if (MappedData != null)
                {
                    MappedData.Dispose();
                    MappedData = null;
                }

                SwitchLogString("Reading source mail data.", false);
                // The detection pass reads with flags (false, true), while the pass at 132 rereads
                // with (false, false), so the two tables need not be the same.
                MappedData = ReadMailDataFromSource(SourceFilePath, false, true);
                if (MappedData == null)
                {
                    return false;
                }

                if (MappedData.Rows.Count == 0)
                {
                    return false;
                }

                if (MappedData.Columns.Count > 0)
                {
                    // A first column header of exactly "Enter column name" marks the source as
                    // Lotus Notes before any target is detected.
                    if (MappedData.Columns[0].ColumnName == "Enter column name")
                    {
                        SourceStructure = "Lotus Notes";
                        SetupLotusNotesMappingHeaders();
                    } 
                }

                // Clearing the grid first keeps grid row index i equal to column index i, which
                // the cell writes below rely on.
                dgMapping.Rows.Clear();

                for (int i = 0; i < MappedData.Columns.Count; i++)
                {
                    string TargetMapping = detectColumnTargetValue(MappedData.Columns[i].ColumnName);

                    dgMapping.Rows.Add();
                    dgMapping.Rows[i].Cells[0].Value = MappedData.Columns[i].ColumnName;
                    dgMapping.Rows[i].Cells[1].Value = TargetMapping;
                    dgMapping.Rows[i].Cells[2].Value = "";

                    // Autodetection only runs when no target was found and i > 1, so that column
                    // i-1 exists and column 0 is never used as a type column.
                    if (TargetMapping == "" && MappedData.Rows.Count > 0 && i > 1)
                    {
                        // Try to autodetect the target field
                        try
                        { 
                            // The type marker is read from the first data record (row 1) at
                            // column i-1; when that row does not exist the inner catch leaves the
                            // cell empty.
                            DataRow tRow = MappedData.Rows[1];
                            // Example: columns i-1 and i named "Column3Type" and "Column3Value",
                            // and row 1 holding "cd_body" in Column3Type, give the target "Body",
                            // because the comparison ignores case.
                            string sTest = tRow[(i - 1)].ToString();
                            
                            // Only pairs numbered 1 to 9 are matched, because ic stops before 10.
                            for (int ic = 1; ic < 10; ic++)
                            {
                                if (MappedData.Columns[i].ColumnName == "Column" + ic.ToString() + "Value" && 
                                    MappedData.Columns[(i - 1)].ColumnName == "Column" + ic.ToString() + "Type")
                                {
                                    if (string.Equals(sTest, "CD_BODY", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        dgMapping.Rows[i].Cells[1].Value = "Body";
                                    }
                                    if (string.Equals(sTest, "CD_FROM", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        dgMapping.Rows[i].Cells[1].Value = "From";
                                    }
                                    if (string.Equals(sTest, "CD_TO", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        dgMapping.Rows[i].Cells[1].Value = "To";
                                    }
                                    if (string.Equals(sTest, "CD_CC", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        dgMapping.Rows[i].Cells[1].Value = "CC";
                                    }
                                    if (string.Equals(sTest, "CD_BCC", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        dgMapping.Rows[i].Cells[1].Value = "BCC";
                                    }
                                }
                            }

                            // In an "ItemNType"/"ItemNValue" pair, a marker of "From" maps to
                            // From. Any other marker maps Item1Value to Subject and leaves Item2
                            // to Item9 unmapped.
                            for (int ic = 1; ic < 10; ic++)
                            {
                                if (MappedData.Columns[i].ColumnName == "Item" + ic.ToString() + "Value" &&
                                    MappedData.Columns[(i - 1)].ColumnName == "Item" + ic.ToString() + "Type")
                                {
                                    if (string.Equals(sTest, "From", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        dgMapping.Rows[i].Cells[1].Value = "From";
                                    }
                                    else if (ic == 1)
                                    {
                                        dgMapping.Rows[i].Cells[1].Value = "Subject";
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }


                }
            }
            catch
            {
                // Any failure in the detection pass ends the conversion before the output file is
                // opened.
                return false;
            }

            try
            {
                if (MappedData != null)
                {
                    MappedData.Dispose();
                    MappedData = null;
                }

                MappedData = ReadMailDataFromSource(SourceFilePath, false, false);
                if (MappedData == null)
                {
                    return false;
                }

                List<string> LineData = new List<string>();
                // Row 0 is skipped, which matches the detection pass treating row 1 as the first
                // record.
                int r = 1;
                while (r < MappedData.Rows.Count)
                {
                    if (exportCancelled)
                    {
                        break;
                    }

                    // Example: "Source Email Extracted 3 / 120 - please wait...". The total counts
                    // row 0 as well, so the last number shown is one less than the total.
                    string ProgressText = "Source Email Extracted " + (r.ToString() + " / " + MappedData.Rows.Count) + " - please wait...";
                    SwitchLogString(ProgressText, false);

                    // In preview mode the loop stops once r reaches 26, so at most rows 1 to 25
                    // are written.
                    if (ShowFirst25Rows)
                    {
                        if (r > 25)
                        {
                            break;
                        }
                    }

                    // Every record starts with these two fixed lines, and the empty-mapping check
                    // at 237 counts on exactly these two.
                    LineData.Add("X-MBOX-Converter-SourceID:");
                    LineData.Add("X-Mozilla-Status: 0000");

                    // f_Values holds the prefix of a pending header, t_Values gathers its
                    // attachment values joined by "[PIPPETH]", and a2 is scratch.
                    string f_Values = "";
                    string t_Values = "";
                    string a2 = "";

                    // Each ColumnMapping row holds a kind (HTML, HEADER or ATTACHMENT), a source
                    // column name and an output prefix. A pending header is written when the next
                    // entry that is not ATTACHMENT arrives, so it collects every ATTACHMENT entry
                    // that follows it.
                    for (int i = 0; i < ColumnMapping.GetLength(0); i++)
                    {
                        // A pending header is written only when its values are not blank after
                        // "&nbsp;" is removed, so empty headers are dropped.
                        if (ColumnMapping[i, 0] != "ATTACHMENT" && f_Values != "" && t_Values.Replace("&nbsp;", "").Trim() != "")
                        {
                            LineData.Add(f_Values + t_Values);
                            f_Values = "";
                            t_Values = "";
                        }

                        // HTML entries without an output prefix are ignored.
                        if (ColumnMapping[i, 0] == "HTML" && ColumnMapping[i, 2] != "")
                        {
                            a2 = GetColumnValue(MappedData.Rows[r], ColumnMapping[i, 1]);

                            if (a2 != "")
                            {
                                // "[PIPPETH]" is the stored form of a pipe and is turned back into
                                // "|".
                                a2 = a2.Replace("[PIPPETH]", "|").Trim();

                                // Empty HTML or RTF shells count as no content and are not
                                // written.
                                if (ColumnMapping[i, 2] == "Alternative-HTML" && a2 == "<HTML><BODY></BODY></HTML>")
                                {
                                    a2 = "";
                                }

                                if (ColumnMapping[i, 2] == "Rich-Text" && a2 == "{\\rtf1}")
                                {
                                    a2 = "";
                                }

                                if (a2 != "")
                                {
                                    LineData.Add(ColumnMapping[i, 2] + a2);
                                }
                            }
                            else if (ColumnMapping[i, 1] == "Body")
                            {
                                // When the Body column is empty, a fallback body is built from the
                                // columns named in ColumnMapping rows 3 and 2 and the
                                // "Description" column. This requires ColumnMapping to have at
                                // least four rows. Example: "A", "" and "B" give "A||B", which the
                                // replacements reduce to "A|B".
                                a2 = GetColumnValue(MappedData.Rows[r], ColumnMapping[2, 1]);
                                a2 = GetColumnValue(MappedData.Rows[r], ColumnMapping[3, 1]) + "|" + GetColumnValue(MappedData.Rows[r], "Description") + "|" + a2;
                                a2 = a2.Trim();

                                if (a2 != "")
                                {
                                    a2 = a2.Replace("[PIPPETH]", "|").Replace("||", "|").Replace("||", "|").Trim();
                                    LineData.Add(ColumnMapping[i, 2] + a2);
                                }
                            }
                        }

                        // A new HEADER replaces the pending one. If the pending one was blank it
                        // was not written at 169, so it is dropped.
                        if (ColumnMapping[i, 0] == "HEADER" && ColumnMapping[i, 2] != "")
                        {
                            f_Values = ColumnMapping[i, 2];
                            t_Values = "";
                        }

                        // Attachment values are only gathered while a header is pending.
                        if (ColumnMapping[i, 0] == "ATTACHMENT" && f_Values != "")
                        {
                            a2 = GetColumnValue(MappedData.Rows[r], ColumnMapping[i, 1]);
                            if (t_Values != "")
                            {
                                t_Values += "[PIPPETH]";
                            }
                            t_Values += a2;
                        }
                    }

                    // Writes the last pending header, because the loop only writes one when it
                    // reaches a following entry.
                    if (f_Values != "" && t_Values.Replace("&nbsp;", "").Trim() != "")
                    {
                        LineData.Add(f_Values + t_Values);
                        f_Values = "";
                        t_Values = "";
                    }

                    // A first record that produced nothing beyond the two fixed lines means the
                    // mapping matched nothing, so the method returns false and no file is written.
                    if (r == 1 && LineData.Count == 2)
                    {
                        return false;
                    }

                    // A blank line ends each record.
                    LineData.Add("");
                    r++;
                }

                SwitchLogString("Saving converted mail data.", false);

                // The file is written in the platform's default encoding, not an explicit one.
                Encoding encoding = Encoding.Default;

                string filePath = OutputMboxFilePath;
                // Passing false for append overwrites any existing output file.
                using (StreamWriter sw = new StreamWriter(filePath, false, encoding))
                    foreach (string Line in LineData)
                    {
                        sw.WriteLine(Line);
                    }
                LineData.Clear();
            }
            catch
            {
                return false;
            }

            // The cancel flag is only cleared on the success path, so an exception leaves it set.
            exportCancelled = false;
            return true;
        }

        /// <summary>
        /// Appends one line to conversion.log in strSourceDirectory and creates the file when it is
        /// missing. Any I/O error is swallowed, so logging never stops a conversion.
        /// </summary>
        private void WriteLogLine(string LogLine)
        {
            try
            {
                StreamWriter sw;
                FileStream fs = null;
                string LogFilePath = strSourceDirectory + "\\conversion.log";
                FileInfo fi = new FileInfo(LogFilePath);
                if (!fi.Exists)
                {
                    fs = fi.Create();
                }
                else
                {
                    fs = new FileStream(LogFilePath, FileMode.Append);
                }
                // Disposing the writer also closes fs, so the log file is released after each
                // line.
                using (sw = new StreamWriter(fs))
                    sw.WriteLine(LogLine);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sets the status label directly on the UI thread. From any other thread it calls itself
        /// again through Invoke with the same arguments and blocks until the UI thread runs it.
        /// CanceledChecked is only passed along, and any exception, such as one from a disposed
        /// form, is swallowed.
        /// </summary>
        private void SwitchLogString(string NewLogString, bool CanceledChecked)
        {
            try
            {
                InvokeLogSwitch logSwitch = SwitchLogString;
                
                object[] paramList = { NewLogString, CanceledChecked };
                if (!lbStatus.InvokeRequired)
                {
                    // Conversion type 4 reports status in secondStatusLabel instead of lbStatus.
                    if (CurrentConversionType != 4)
                    {
                        lbStatus.Text = NewLogString;
                    } else
                    {
                        secondStatusLabel.Text = NewLogString;
                    }
                }
                else
                {
                    Invoke(logSwitch, paramList);
                }
            }
            catch
            {

            }
        }
    }
}

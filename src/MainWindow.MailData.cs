/*
 * Turns delimited mail-data exports into a DataTable and the mapping grid into rows that say how
 * source columns become message parts. ReadCsvRecords splits raw text into records with quote
 * handling, ReadMailDataFromSource names table columns from the first record, and
 * detectColumnTargetValue proposes a mail field for a header name. ColumnMapping reads the user's
 * choices back out of dgMapping in the fixed MappingTargets order. GetColumnValue reads one cell
 * by column name and yields "" when there is nothing to read.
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
        /// Header fields that ColumnMapping emits, in this order; Body is handled separately as
        /// HTML rows.
        /// </summary>
        private static readonly string[] MappingTargets = { "From", "To", "CC", "BCC", "Subject", "Date" };

        /// <summary>
        /// Reads a CSV export into a table whose columns are named by the header line. Row 0 holds
        /// the header line itself, so the data start at row 1. With mappingOnly, only the rows that
        /// the mapping grid looks at are read.
        /// </summary>
        private DataTable ReadMailDataFromSource(string path, bool tabSeparated, bool mappingOnly)
        {
            try
            {
                // The whole file is read as UTF-8 at once; any exception here or below makes the
                // method return null.
                List<string[]> records = ReadCsvRecords(File.ReadAllText(path, Encoding.UTF8), tabSeparated ? '\t' : ',');
                if (records.Count == 0)
                    return null;
                DataTable table = new DataTable();
                foreach (string name in records[0])
                {
                    string columnName = name.Trim();
                    // Blank or repeated header names are replaced by position: headers
                    // "From,,From" give columns "From", "Column2" and "Column3".
                    if (columnName.Length == 0 || table.Columns.Contains(columnName))
                        columnName = "Column" + (table.Columns.Count + 1);
                    table.Columns.Add(columnName);
                }
                // With mappingOnly the table holds the header row plus at most one row per column:
                // 4 columns allow at most 5 rows.
                int rowCount = mappingOnly ? Math.Min(records.Count, table.Columns.Count + 1) : records.Count;
                for (int r = 0; r < rowCount; r++)
                {
                    DataRow row = table.NewRow();
                    // Fields past the last column are dropped, and short records leave the
                    // remaining cells as DBNull.
                    for (int c = 0; c < table.Columns.Count && c < records[r].Length; c++)
                        row[c] = records[r][c];
                    table.Rows.Add(row);
                }
                return table;
            }
            catch
            {
                return null;
            }
        }

        private static List<string[]> ReadCsvRecords(string text, char separator)
        {
            List<string[]> records = new List<string[]>();
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Inside quotes the separator and line breaks are kept as text; a doubled quote
                // yields one literal quote, so a,"b ""c""",d becomes a / b "c" / d.
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                        quoted = false;
                    else
                        field.Append(c);
                }
                else if (c == '"')
                    quoted = true;
                else if (c == separator)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    // CRLF ends one record, as do a lone CR or a lone LF; a blank line yields a
                    // record with one empty field.
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    fields.Add(field.ToString());
                    field.Clear();
                    records.Add(fields.ToArray());
                    fields.Clear();
                }
                else
                    field.Append(c);
            }
            // The last record is kept without a trailing newline, while a trailing newline adds no
            // empty record.
            if (field.Length > 0 || fields.Count > 0)
            {
                fields.Add(field.ToString());
                records.Add(fields.ToArray());
            }
            return records;
        }

        /// <summary>
        /// A Lotus Notes export names its fields in the first column, so the grid headers say so.
        /// </summary>
        private void SetupLotusNotesMappingHeaders()
        {
            dgMapping.Columns[0].HeaderText = "Notes field";
            dgMapping.Columns[1].HeaderText = "Mail field";
            dgMapping.Columns[2].HeaderText = "Notes header";
        }

        /// <summary>
        /// The mail field that a known column name stands for, "" for any other column.
        /// </summary>
        private string detectColumnTargetValue(string column)
        {
            // Matching ignores case and surrounding spaces, so " SendTo " maps to "To".
            switch (column.Trim().ToLowerInvariant())
            {
                case "from": case "sender": case "from address": case "principal": case "inetfrom":
                    return "From";
                case "to": case "sendto": case "recipients": case "to address": case "inetsendto":
                    return "To";
                case "cc": case "copyto": case "inetcopyto":
                    return "CC";
                case "bcc": case "blindcopyto": case "inetblindcopyto":
                    return "BCC";
                case "subject": case "title":
                    return "Subject";
                case "body": case "message": case "text": case "content":
                    // "Body" is not in MappingTargets; ColumnMapping turns it into HTML rows
                    // instead of a header.
                    return "Body";
                case "date": case "posteddate": case "delivereddate": case "sent": case "received":
                    return "Date";
                default:
                    return "";
            }
        }

        private string GetColumnValue(DataRow row, string column)
        {
            // Null, empty or unknown column names yield "", and a DBNull cell also prints as "".
            if (string.IsNullOrEmpty(column) || !row.Table.Columns.Contains(column))
                return "";
            return row[column].ToString();
        }

        /// <summary>
        /// The mapping grid as rows of kind, column and header: a HEADER row for each mapped
        /// field followed by an ATTACHMENT row for each column that feeds it, then an HTML row for
        /// each body column.
        /// </summary>
        private string[,] ColumnMapping
        {
            get
            {
                List<string[]> rows = new List<string[]>();
                foreach (string target in MappingTargets)
                {
                    bool headerAdded = false;
                    foreach (DataGridViewRow gridRow in dgMapping.Rows)
                    {
                        // The target is compared exactly, case included, with the value chosen in
                        // the grid's second column.
                        if (Convert.ToString(gridRow.Cells[1].Value) != target)
                            continue;
                        if (!headerAdded)
                            rows.Add(new[] { "HEADER", target, target + ": " });
                        headerAdded = true;
                        rows.Add(new[] { "ATTACHMENT", Convert.ToString(gridRow.Cells[0].Value), "" });
                    }
                }
                // Example: grid rows Sender→From, Author→From, Title→Subject, Text→Body give
                // HEADER From "From: ", ATTACHMENT Sender, ATTACHMENT Author, HEADER Subject
                // "Subject: ", ATTACHMENT Title, HTML Text with a newline.
                foreach (DataGridViewRow gridRow in dgMapping.Rows)
                {
                    if (Convert.ToString(gridRow.Cells[1].Value) == "Body")
                        rows.Add(new[] { "HTML", Convert.ToString(gridRow.Cells[0].Value), Environment.NewLine });
                }
                // The list becomes a fixed n×3 array: column 0 kind, 1 source column or target, 2
                // header text or separator.
                string[,] mapping = new string[rows.Count, 3];
                for (int i = 0; i < rows.Count; i++)
                    for (int j = 0; j < 3; j++)
                        mapping[i, j] = rows[i][j];
                return mapping;
            }
        }
    }
}

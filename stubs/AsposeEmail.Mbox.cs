// Stand-in for Aspose.Email (paid licence, not to be had): the mbox reader and writer of
// Aspose.Email.Storage.Mbox that src/ and the conversion engine use. Written from the callers
// only. Reads and writes mboxrd: a "From sender date" line (the first, or one after a blank
// line) starts each message, and a body line that matches ^>*From  gets one more '>' when
// written and loses one when read. The MIME part of each message hands on to MimeKit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MimeKit;

namespace Aspose.Email.Storage.Mbox
{
    /// <summary>Reads the messages of an mbox (mboxrd) file one after another.</summary>
    public class MboxrdStorageReader : IDisposable
    {
        readonly Stream stream;
        readonly MboxLineReader lines;
        byte[] pendingSeparator;
        bool started;
        bool disposed;

        /// <summary>Opens the mbox file at path for reading.</summary>
        public MboxrdStorageReader(string path)
        {
            stream = new FileStream(LocalPath.Of(path), FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 16);
            lines = new MboxLineReader(stream);
        }

        /// <summary>The next message, or null when there is none left.</summary>
        public MailMessage ReadNextMessage()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);

            if (!started)
            {
                started = true;
                // Skip anything before the first separator line (normally nothing).
                byte[] line;
                while ((line = lines.ReadLine()) != null)
                {
                    if (MboxFormat.IsSeparator(line))
                    {
                        pendingSeparator = line;
                        break;
                    }
                }
            }
            if (pendingSeparator == null)
                return null;

            pendingSeparator = null;
            var content = new MemoryStream();
            var body = new List<byte[]>();
            byte[] next;
            bool afterBlank = false;
            while ((next = lines.ReadLine()) != null)
            {
                // Only a "From " line after a blank line starts the next message, so an unquoted
                // "From " line inside a body (mboxo sources) stays in its message.
                if (afterBlank && MboxFormat.IsSeparator(next))
                {
                    pendingSeparator = next;
                    break;
                }
                body.Add(next);
                afterBlank = MboxFormat.IsBlank(next);
            }
            // The blank line that ends each message in the mbox is not part of the message.
            if (body.Count > 0 && MboxFormat.IsBlank(body[body.Count - 1]))
                body.RemoveAt(body.Count - 1);
            foreach (var line in body)
                MboxFormat.WriteUnquoted(content, line);
            content.Position = 0;
            return new MailMessage(MimeMessage.Load(content));
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            stream.Dispose();
        }
    }

    /// <summary>Writes messages to an mbox (mboxrd) file.</summary>
    public class MboxrdStorageWriter : IDisposable
    {
        readonly Stream stream;
        readonly bool leaveOpen;
        bool disposed;

        /// <summary>
        /// Opens the mbox file at path for writing: append false creates it (replacing a file
        /// that is there), append true adds to the end of an existing file (or creates it).
        /// </summary>
        public MboxrdStorageWriter(string path, bool append)
        {
            stream = new FileStream(LocalPath.Of(path), append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read, 1 << 16);
        }

        /// <summary>Writes the mbox to the stream, from its current position.</summary>
        public MboxrdStorageWriter(Stream stream, bool leaveOpen)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }

        /// <summary>Appends one message: separator line, the quoted message, a blank line.</summary>
        public void WriteMessage(MailMessage message)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);
            if (message == null)
                throw new ArgumentNullException("message");

            var mime = message.Mime;
            var separator = MboxFormat.SeparatorLine(mime);
            stream.Write(separator, 0, separator.Length);

            var options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Unix;
            byte[] raw;
            using (var buffer = new MemoryStream())
            {
                mime.WriteTo(options, buffer);
                raw = buffer.ToArray();
            }

            var reader = new MboxLineReader(new MemoryStream(raw));
            byte[] line;
            byte[] last = null;
            while ((line = reader.ReadLine()) != null)
            {
                if (MboxFormat.NeedsQuote(line))
                    stream.WriteByte((byte)'>');
                stream.Write(line, 0, line.Length);
                last = line;
            }
            if (last != null && last[last.Length - 1] != (byte)'\n')
                stream.WriteByte((byte)'\n');
            stream.WriteByte((byte)'\n');
            stream.Flush();
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            stream.Flush();
            if (!leaveOpen)
                stream.Dispose();
        }
    }

    static class MboxFormat
    {
        static readonly byte[] From = Encoding.ASCII.GetBytes("From ");

        /// <summary>True for a line that starts a message ("From " at the start of the line).</summary>
        internal static bool IsSeparator(byte[] line)
        {
            return StartsWithFrom(line, 0);
        }

        /// <summary>True for a line matching ^>*From  (it gets one more '>' when written).</summary>
        internal static bool NeedsQuote(byte[] line)
        {
            int i = 0;
            while (i < line.Length && line[i] == (byte)'>')
                i++;
            return StartsWithFrom(line, i);
        }

        internal static bool IsBlank(byte[] line)
        {
            return (line.Length == 1 && line[0] == (byte)'\n')
                || (line.Length == 2 && line[0] == (byte)'\r' && line[1] == (byte)'\n');
        }

        /// <summary>Writes the line, taking one '>' off a line matching ^>+From .</summary>
        internal static void WriteUnquoted(Stream output, byte[] line)
        {
            int i = 0;
            while (i < line.Length && line[i] == (byte)'>')
                i++;
            if (i > 0 && StartsWithFrom(line, i))
                output.Write(line, 1, line.Length - 1);
            else
                output.Write(line, 0, line.Length);
        }

        static bool StartsWithFrom(byte[] line, int offset)
        {
            if (line.Length - offset < From.Length)
                return false;
            for (int i = 0; i < From.Length; i++)
                if (line[offset + i] != From[i])
                    return false;
            return true;
        }

        /// <summary>"From address asctime-date\n" from the message's sender and date.</summary>
        internal static byte[] SeparatorLine(MimeMessage mime)
        {
            string sender = "MAILER-DAEMON";
            foreach (var box in mime.From.Mailboxes)
            {
                if (!string.IsNullOrEmpty(box.Address))
                    sender = box.Address.Replace(' ', '_');
                break;
            }
            DateTime date = mime.Date == DateTimeOffset.MinValue ? DateTime.UtcNow : mime.Date.UtcDateTime;
            var culture = CultureInfo.InvariantCulture;
            string asctime = date.ToString("ddd MMM ", culture) + date.Day.ToString(culture).PadLeft(2)
                + date.ToString(" HH:mm:ss yyyy", culture);
            return Encoding.ASCII.GetBytes("From " + sender + " " + asctime + "\n");
        }
    }

    /// <summary>Reads a stream line by line as bytes, each line with its line end.</summary>
    sealed class MboxLineReader
    {
        readonly Stream input;
        readonly byte[] buffer = new byte[1 << 16];
        int position;
        int length;

        internal MboxLineReader(Stream input)
        {
            this.input = input;
        }

        /// <summary>The next line including its '\n' (the last line may have none), null at the end.</summary>
        internal byte[] ReadLine()
        {
            MemoryStream line = null;
            while (true)
            {
                if (position == length)
                {
                    length = input.Read(buffer, 0, buffer.Length);
                    position = 0;
                    if (length <= 0)
                    {
                        length = 0;
                        return line == null ? null : line.ToArray();
                    }
                }
                int end = Array.IndexOf(buffer, (byte)'\n', position, length - position);
                if (end >= 0)
                {
                    int count = end + 1 - position;
                    byte[] result;
                    if (line == null)
                    {
                        result = new byte[count];
                        Buffer.BlockCopy(buffer, position, result, 0, count);
                    }
                    else
                    {
                        line.Write(buffer, position, count);
                        result = line.ToArray();
                    }
                    position = end + 1;
                    return result;
                }
                if (line == null)
                    line = new MemoryStream();
                line.Write(buffer, position, length - position);
                position = length;
            }
        }
    }
}

// Stand-in for Aspose.Email (paid licence, not to be had): the mail message types that src/ and
// the conversion engine use (Aspose.Email.MailMessage, MailAddress, MailStorageFormat and
// Aspose.Email.Mapi.MapiMessage). Written from the callers only. MIME parsing and writing hand
// on to MimeKit; MapiMessage.Save (Outlook MSG) hands on to MsgKit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Aspose.Email
{
    /// <summary>One mail message: a thin wrapper around a MimeKit <see cref="MimeMessage"/>.</summary>
    public class MailMessage
    {
        readonly MimeMessage mime;

        internal MailMessage(MimeMessage message)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            mime = message;
        }

        /// <summary>The MimeKit message behind this one.</summary>
        internal MimeMessage Mime { get { return mime; } }

        /// <summary>Writes the message as MIME (.eml) to the file, replacing it.</summary>
        public void Save(string path)
        {
            using (var stream = File.Create(LocalPath.Of(path)))
                Save(stream);
        }

        /// <summary>Writes the message as MIME to the stream (the stream stays open).</summary>
        public void Save(Stream stream)
        {
            mime.WriteTo(stream);
        }

        public string Subject
        {
            get { return mime.Subject ?? string.Empty; }
        }

        /// <summary>Plain text body; when the message has only HTML, that HTML turned into text.</summary>
        public string Body
        {
            get
            {
                string text = mime.TextBody;
                if (text != null)
                    return text;
                string html = mime.HtmlBody;
                if (html != null)
                    return HtmlText.ToPlainText(html);
                return string.Empty;
            }
        }

        /// <summary>First sender address, null when the message has none.</summary>
        public MailAddress From
        {
            get
            {
                var box = mime.From.Mailboxes.FirstOrDefault();
                return box == null ? null : new MailAddress(box);
            }
        }

        public MailAddressCollection To { get { return new MailAddressCollection(mime.To); } }
        public MailAddressCollection CC { get { return new MailAddressCollection(mime.Cc); } }

        /// <summary>Date header in local time; DateTime.MinValue when the message has none.</summary>
        public DateTime Date
        {
            get
            {
                if (mime.Date == DateTimeOffset.MinValue)
                    return DateTime.MinValue;
                return mime.Date.LocalDateTime;
            }
        }

        /// <summary>The whole message as MIME text.</summary>
        public override string ToString()
        {
            using (var stream = new MemoryStream())
            {
                mime.WriteTo(stream);
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }

    /// <summary>One mail address with an optional display name.</summary>
    public class MailAddress
    {
        internal MailAddress(MailboxAddress box)
        {
            Address = box.Address ?? string.Empty;
            DisplayName = box.Name ?? string.Empty;
        }

        public string Address { get; private set; }
        public string DisplayName { get; private set; }

        public override string ToString()
        {
            return DisplayName.Length == 0 ? Address : "\"" + DisplayName + "\" <" + Address + ">";
        }
    }

    /// <summary>A live view of one address header (To, CC) of a message.</summary>
    public class MailAddressCollection : IEnumerable<MailAddress>
    {
        readonly InternetAddressList list;

        internal MailAddressCollection(InternetAddressList list)
        {
            this.list = list;
        }

        public int Count { get { return list.Mailboxes.Count(); } }

        public MailAddress this[int index]
        {
            get { return new MailAddress(list.Mailboxes.ElementAt(index)); }
        }

        public IEnumerator<MailAddress> GetEnumerator()
        {
            return list.Mailboxes.Select(b => new MailAddress(b)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>The addresses separated by ", ".</summary>
        public override string ToString()
        {
            return string.Join(", ", this.Select(a => a.ToString()));
        }
    }

    /// <summary>Mail storage layouts whose markers the folder walk in src/MainWindow.ReportTreeAndHandlers.cs uses.</summary>
    public enum MailStorageFormat
    {
        /// <summary>Mozilla mbox tree: the subfolders of mailbox "X" sit in directory "X.sbd".</summary>
        Mbox,
        /// <summary>Plain MIME files in a directory tree: the level separator is "\".</summary>
        Mime,
    }

    public static class MailStorageFormatExtensions
    {
        /// <summary>".sbd" for Mbox (subfolder directory suffix), "\" for Mime (path separator).</summary>
        public static string GetDescription(this MailStorageFormat format)
        {
            switch (format)
            {
                case MailStorageFormat.Mbox: return ".sbd";
                case MailStorageFormat.Mime: return "\\";
                default: throw new ArgumentOutOfRangeException("format");
            }
        }
    }

    /// <summary>Plain text of an HTML body: the text of the document, a line break per block.</summary>
    internal static class HtmlText
    {
        internal static string ToPlainText(string html)
        {
            var text = new System.Text.StringBuilder();
            var tokenizer = new MimeKit.Text.HtmlTokenizer(new StringReader(html)) { DecodeCharacterReferences = true };
            MimeKit.Text.HtmlToken token;
            bool skipping = false;
            while (tokenizer.ReadNextToken(out token))
            {
                var tag = token as MimeKit.Text.HtmlTagToken;
                if (tag != null)
                {
                    var id = tag.Id;
                    if (id == MimeKit.Text.HtmlTagId.Script || id == MimeKit.Text.HtmlTagId.Style || id == MimeKit.Text.HtmlTagId.Head)
                        skipping = !tag.IsEndTag && !tag.IsEmptyElement;
                    else if (id == MimeKit.Text.HtmlTagId.Br || (tag.IsEndTag && (id == MimeKit.Text.HtmlTagId.P || id == MimeKit.Text.HtmlTagId.Div
                        || id == MimeKit.Text.HtmlTagId.TR || id == MimeKit.Text.HtmlTagId.LI || id == MimeKit.Text.HtmlTagId.H1
                        || id == MimeKit.Text.HtmlTagId.H2 || id == MimeKit.Text.HtmlTagId.H3 || id == MimeKit.Text.HtmlTagId.Table)))
                        text.Append(Environment.NewLine);
                    continue;
                }
                var data = token as MimeKit.Text.HtmlDataToken;
                if (data != null && !skipping)
                    text.Append(System.Text.RegularExpressions.Regex.Replace(data.Data, @"[ \t\r\n]+", " "));
            }
            return text.ToString().Trim();
        }
    }

    /// <summary>Paths arrive in Windows form ('\'); on Mono/Unix they are turned into local form.</summary>
    internal static class LocalPath
    {
        internal static string Of(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            if (Path.DirectorySeparatorChar == '/')
                return path.Replace('\\', '/');
            return path;
        }
    }
}

namespace Aspose.Email.Mapi
{
    /// <summary>
    /// An Outlook (MAPI) message made from a <see cref="MailMessage"/>. It keeps the MIME
    /// message and reads the MAPI-style properties from it; Save writes an Outlook MSG file.
    /// </summary>
    public class MapiMessage
    {
        readonly MailMessage mail;

        MapiMessage(MailMessage mail)
        {
            this.mail = mail;
        }

        public static MapiMessage FromMailMessage(MailMessage message)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            return new MapiMessage(message);
        }

        /// <summary>The MIME message this one was made from.</summary>
        internal MailMessage Mail { get { return mail; } }

        public string Subject { get { return mail.Subject; } }

        public string Body { get { return mail.Body; } }

        public string SenderName
        {
            get { var from = mail.From; return from == null ? string.Empty : from.DisplayName; }
        }

        public string SenderEmailAddress
        {
            get { var from = mail.From; return from == null ? string.Empty : from.Address; }
        }

        /// <summary>The message date (the Date header), local time.</summary>
        public DateTime DeliveryTime { get { return mail.Date; } }

        /// <summary>Writes an Outlook MSG (compound file) to the path, replacing it (MsgKit).</summary>
        public void Save(string path)
        {
            using (var file = new FileStream(LocalPath.Of(path), FileMode.Create, FileAccess.ReadWrite))
                Save(file);
        }

        /// <summary>Writes an Outlook MSG to a stream (readable, writable and seekable).</summary>
        public void Save(Stream stream)
        {
            using (var eml = new MemoryStream())
            {
                mail.Save(eml);
                eml.Position = 0;
                MsgKit.Converter.ConvertEmlToMsg(eml, stream);
            }
        }
    }
}

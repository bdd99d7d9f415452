/*
 * Writes the printable header of one archived message as nested HTML markup into a TextWriter.
 * Every helper goes through tableCell, which writes an opening tag, runs the inner content and
 * then writes the matching closing tag, so the nesting of lambdas in toHtml becomes the nesting of
 * the output. Rows come out in a fixed order: subject, sender, sent date, To, Cc, Bcc, archive
 * date, folder, and then attachments when there are any. Only the message and time zone given to
 * the constructor are read.
 */
using System;
using System.IO;
using System.Linq;
using RalviRio.Common.Mail;
using RalviRio.Common.Types;

using ap;
using az;
using eq;
using et;
using gv;
using hf;

namespace RalviRio.HtmlSanitization
{
    public sealed class MailHtmlPrintHeaderGenerator
    {
        public static readonly string headerStyle = Strings.Get(259113);

        /// <summary>
        /// Static field initializers run in textual order, so linkTag must stay above linkStart and
        /// the fields built from it. Moved below them, it would still be null when they concatenate
        /// it, and its text would silently drop out of every style.
        /// </summary>
        private static readonly string linkTag = Strings.Get(259158);
        private static readonly string linkStart = Strings.Get(259227) + linkTag;

        private static readonly string headerStart = Strings.Get(259381) + linkStart;
        private static readonly string rowStyle = linkStart;
        private static readonly string cellStyle = linkStart;
        private static readonly string mailAddressLinkStart = Strings.Get(259531) + linkTag;
        /// <summary>
        /// The same value is used for the label cell and the value cell of every field row, so all
        /// such rows get identical cell markup.
        /// </summary>
        private static readonly int labelWidth = 9;

        /// <summary>
        /// Both fields are set once by the constructor and only read afterwards, so each call to
        /// toHtml writes the header afresh from the same inputs.
        /// </summary>
        private MSMailMessage mail;
        private TimeZoneInfo timeZone;

        public MailHtmlPrintHeaderGenerator(MSMailMessage msg, TimeZoneInfo timeZoneInfo)
        {
            this.mail = msg;
            this.timeZone = timeZoneInfo;
        }

        /// <summary>
        /// Output goes straight to the writer as it is produced, so an exception partway leaves the
        /// markup opened so far unclosed.
        /// </summary>
        public void toHtml(TextWriter writer)
        {
            table(writer, string.Format(Strings.Get(258753), headerStyle), Strings.Get(258766), () =>
            {
                tableHeader(writer, () =>
                {
                    // The footer block and its two spacer cells are written inside the header
                    // block, before any field row. tableSpace passes null content, so each spacer
                    // is only an opening and a closing tag.
                    tableFooter(writer, () =>
                    {
                        tableSpace(writer, 1, Strings.Get(321466), null);
                        tableSpace(writer, 1, Strings.Get(2790), null);
                    });
                    subject(writer);
                    MailAddressList(writer, UIStrings.MsgFieldFrom, mail.Mail.From);

                    // ConvertTimeFromUtc treats the stored time as UTC and throws
                    // ArgumentException for a DateTime whose Kind is Local. Example: 12:00 UTC in
                    // a UTC+2 zone prints as 14:00, using the current culture's short date and
                    // time formats joined by a fixed separator.
                    DateTime sent = TimeZoneInfo.ConvertTimeFromUtc(mail.ArchiveInfo.Sent, timeZone);
                    field(writer, UIStrings.MsgFieldSent, sent.ToShortDateString() + Strings.Get(14737) + sent.ToShortTimeString());
                    MailAddressList(writer, UIStrings.MsgFieldTo, mail.Mail.To);
                    MailAddressList(writer, UIStrings.MsgFieldCc, mail.Mail.Cc);
                    MailAddressList(writer, UIStrings.MsgFieldBcc, mail.Mail.Bcc);

                    DateTime archived = TimeZoneInfo.ConvertTimeFromUtc(mail.ArchiveInfo.Archived, timeZone);
                    field(writer, UIStrings.MsgFieldArchived, archived.ToShortDateString() + Strings.Get(14737) + archived.ToShortTimeString());
                    // The Home edition shows the folder through FolderProvider.FormatFolderPath,
                    // and other editions print the stored path unchanged. In both cases field
                    // HTML-encodes the result.
                    field(writer, UIStrings.MsgFieldFolder, ProductVersion.ProductType == ProductType.Home ? FolderProvider.FormatFolderPath(mail.ArchiveInfo.Folder, false) : mail.ArchiveInfo.Folder);

                    // The attachment row appears only when GetAttachments returns a non-empty
                    // array. File names are joined with the same separator that is used between
                    // addresses.
                    IMailAttachment[] attach = Mime.GetAttachments(mail.Mail);
                    if (attach != null && attach.Length != 0)
                    {
                        field(writer, UIStrings.MsgFieldAttachments, string.Join(Strings.Get(46832), attach.Select(a => a.FileName).ToArray()));
                    }
                });
            });
        }

        /// <summary>
        /// The subject takes two rows. The first holds the HTML-encoded subject wrapped in fixed
        /// markup, with a null subject written as an empty string. The second holds a cell with no
        /// content.
        /// </summary>
        private void subject(TextWriter writer)
        {
            tableRow(writer, Strings.Get(258875), () =>
            {
                tableEmpty(writer, 2, 11, () =>
                {
                    writer.Write(Strings.Get(33197));
                    writer.Write(HtmlUtil.Encode(mail.Mail.Subject ?? string.Empty));
                    writer.Write(Strings.Get(33202));
                });
            });
            tableRow(writer, Strings.Get(258940), () =>
            {
                tableEmpty(writer, 2, 12, () => { });
            });
        }

        /// <summary>
        /// A null or empty list writes no row at all, so a message without Cc or Bcc leaves no
        /// trace of those fields. The separator is written before every address except the first,
        /// so three addresses come out as address, separator, address, separator, address.
        /// </summary>
        private void MailAddressList(TextWriter writer, string label, IMailAddress[] mailAddressList)
        {
            if (mailAddressList == null || mailAddressList.Length == 0)
            {
                return;
            }

            tableRow(writer, Strings.Get(2790), () =>
            {
                tableEmpty(writer, 1, labelWidth, () =>
                {
                    writer.Write(Strings.Get(33197));
                    writer.Write(label);
                    writer.Write(Strings.Get(33202));
                });
                tableEmpty(writer, 1, labelWidth, () =>
                {
                    for (int i = 0; i < mailAddressList.Length; ++i)
                    {
                        if (i != 0)
                        {
                            writer.Write(Strings.Get(46832));
                        }
                        writer.Write(StoreLinkRenderer.RenderMailAddress(mailAddressList[i], mailAddressLinkStart));
                    }
                });
            });
        }

        /// <summary>
        /// Label and value both pass through HtmlUtil.Encode, so they are written as text rather
        /// than as markup.
        /// </summary>
        private void field(TextWriter writer, string label, string value)
        {
            tableRow(writer, Strings.Get(2790), () =>
            {
                tableEmpty(writer, 1, labelWidth, () =>
                {
                    writer.Write(Strings.Get(33197));
                    writer.Write(HtmlUtil.Encode(label));
                    writer.Write(Strings.Get(33202));
                });
                tableEmpty(writer, 1, labelWidth, () =>
                {
                    writer.Write(HtmlUtil.Encode(value));
                });
            });
        }

        /// <summary>
        /// This method and the helpers below it differ only in the tag name, alignment and style
        /// they hand to tableCell.
        /// </summary>
        private void table(TextWriter writer, string alignment, string style, Action content)
        {
            tableCell(writer, Strings.Get(35368), alignment, style, content);
        }

        private void tableHeader(TextWriter writer, Action content)
        {
            tableCell(writer, Strings.Get(12265), Strings.Get(2790), headerStart, content);
        }

        private void tableFooter(TextWriter writer, Action content)
        {
            tableCell(writer, Strings.Get(12012), Strings.Get(2790), Strings.Get(2790), content);
        }

        private void tableSpace(TextWriter writer, int space, string style, Action content)
        {
            tableCell(writer, Strings.Get(14532), string.Format(Strings.Get(258973), space), style, content);
        }

        private void tableRow(TextWriter writer, string tableRowStart, Action content)
        {
            tableCell(writer, Strings.Get(11965), Strings.Get(2790), tableRowStart + rowStyle, content);
        }

        private void tableEmpty(TextWriter writer, int ratio, int nrRows, Action content)
        {
            // Example: ratio 1 and nrRows 9 put 1 into the alignment text, and 9 and 11 into the
            // style text, followed by cellStyle. The subject call with 11 yields 11 and 13.
            tableCell(writer, Strings.Get(11970), string.Format(Strings.Get(258973), ratio), string.Format(Strings.Get(258994), nrRows, nrRows + 2) + cellStyle, content);
        }

        private void tableStarter(TextWriter writer, string style, Action content)
        {
            tableCell(writer, Strings.Get(14650), Strings.Get(2790), style, content);
        }

        /// <summary>
        /// Every element passes through here. Because the closing tag is formatted from the same
        /// tagName as the opening one, tags always come in matching pairs. Null content produces an
        /// empty element.
        /// </summary>
        private static void tableCell(TextWriter writer, string tagName, string alignment, string style, Action content)
        {
            writer.Write(string.Format(Strings.Get(259075), tagName, alignment, style));
            if (content != null)
            {
                content();
            }
            writer.Write(string.Format(Strings.Get(259104), tagName));
        }
    }
}

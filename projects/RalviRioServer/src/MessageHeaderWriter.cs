/*
 * Renders an archived message's header as an HTML fragment: a hidden div holding a two-column
 * table with subject, sender, sent date, recipients, archive date, folder and attachment names.
 * WriteHeader is the only public method besides the constructor; it builds rows through Subject,
 * AddressInfoList and TableRow, which nest tr and td elements. Every element goes through
 * WriteSimpleElement, which writes the opening tag, runs a callback that writes the children into
 * the same TextWriter, then writes the closing tag, so element nesting follows lambda nesting. All
 * styling is inline, built from the static style strings.
 */
using RalviRio.Common.Interfaces;
using RalviRio.Common.Mail;
using RalviRio.Common.Types;
using RalviRio.HtmlSanitization;
using System;
using System.IO;
using System.Linq;
using System.Web;

internal sealed class MessageHeaderWriter
{
	/// <summary>
	/// Written as the id of the outer div, so the header block can be found in the produced HTML by
	/// this value.
	/// </summary>
	public static readonly string PrintDivGUID = "a5e4542699d24becbd008880a69b895c";

	/// <summary>
	/// Static initializers run in textual order, so FontStyle must stay above the strings that
	/// append it; moved below, they would append null, which concatenates as empty and silently
	/// drops the font.
	/// </summary>
	static readonly string FontStyle = "font-family: Arial, sans-serif; font-style: normal;";
	static readonly string TableElementStyle = "border-spacing: 0px; text-align: left; vertical-align: top; padding: 0pt; background-color: white; color: black; " + FontStyle;
	static readonly string TableStyle = " display: inline-table; table-layout: fixed; border-collapse: collapse; border: 0px solid black; width: 100%; " + TableElementStyle;
	static readonly string TableRowStyle = TableElementStyle;
	static readonly string TableCellStyle = TableElementStyle;
	static readonly string LinkStyle = "color: blue; text-decoration: underline; background-color: white; padding: 0px 0px;  text-align: left;  display: inline-block;" + FontStyle;

	/// <summary>
	/// Body rows use 9pt text, which td turns into an 11pt line height.
	/// </summary>
	static readonly int DefaultFontSize = 9;

	private ArchivedMessage _msg;
	private TimeZoneInfo _timeZoneInfo;

	public MessageHeaderWriter(ArchivedMessage msg, TimeZoneInfo timeZoneInfo)
	{
		_msg = msg;
		_timeZoneInfo = timeZoneInfo;
	}

	public void WriteHeader(TextWriter writer)
	{
		// The whole header is written hidden through display: none, with 10pt of bottom padding
		// separating it from what follows.
		div(writer, "id=\"" + PrintDivGUID + "\"", "display: none; background-color: white; padding: 0pt 0pt 10pt 0pt; margin: 0px;", () =>
		{
			table(writer, () =>
			{
				colGroup(writer, () =>
				{
					// The caption column is 150pt wide; the value column takes the rest of the
					// table's 100% width.
					col(writer, 1, "width: 150pt;", null);
					col(writer, 1, "", null);
				});
				Subject(writer);
				AddressInfoList(writer, RalviRio.HtmlSanitization.SR.MsgFieldFrom, _msg.Mail.From);

				// Converts the stored UTC sent date into the given time zone; the short date and
				// time strings then follow the current culture.
				var dateToUtc = TimeZoneInfo.ConvertTimeFromUtc(_msg.ArchiveInfo.DateUtc, _timeZoneInfo);
				TableRow(writer, RalviRio.HtmlSanitization.SR.MsgFieldSent, dateToUtc.ToShortDateString() + " " + dateToUtc.ToShortTimeString());
				AddressInfoList(writer, RalviRio.HtmlSanitization.SR.MsgFieldTo, _msg.Mail.To);
				AddressInfoList(writer, RalviRio.HtmlSanitization.SR.MsgFieldCc, _msg.Mail.Cc);
				AddressInfoList(writer, RalviRio.HtmlSanitization.SR.MsgFieldBcc, _msg.Mail.Bcc);
				var arcDateToUtc = TimeZoneInfo.ConvertTimeFromUtc(_msg.ArchiveInfo.ArcDateUtc, _timeZoneInfo);
				TableRow(writer, RalviRio.HtmlSanitization.SR.MsgFieldArchived, arcDateToUtc.ToShortDateString() + " " + arcDateToUtc.ToShortTimeString());
				// Home editions show the folder through FolderNameFormatter; other product types
				// show the stored folder path unchanged.
				TableRow(writer, RalviRio.HtmlSanitization.SR.MsgFieldFolder, ProductInfo.ProductType == ProductType.Home ? FolderNameFormatter.ToDisplayFolder(_msg.ArchiveInfo.Folder, false) : _msg.ArchiveInfo.Folder);
				var attachments = AttachmentHelper.GetAttachmentsWithFileName(_msg.Mail);
				// The attachments row appears only when the helper returns a non-empty array;
				// names are joined as "a.pdf; b.doc".
				if (attachments != null && attachments.Length > 0)
				{
					TableRow(writer, RalviRio.HtmlSanitization.SR.MsgFieldAttachments, string.Join("; ", attachments.Select(a => a.FileName).ToArray()));
				}
			});
		});
	}

	/// <summary>
	/// Writes the bold, encoded subject across both columns, with a null subject written as empty,
	/// then an empty spacer row; the td's own 11pt !important size applies to the cell text instead
	/// of the row's 26pt.
	/// </summary>
	private void Subject(TextWriter writer)
	{
		tr(writer, "border-bottom: 3pt solid black; font-size: 26pt;", () =>
		{
			td(writer, 2, 11, () =>
			{
				writer.Write("<b>");
				writer.Write(HtmlEncoder.Encode(_msg.Mail.Subject ?? string.Empty));
				writer.Write("</b>");
			});
		});
		tr(writer, "height: 14pt !important;", () =>
		{
			td(writer, 2, 12, () => { });
		});
	}

	private void AddressInfoList(TextWriter writer, string caption, IMailAddress[] addressInfoList)
	{
		// Null or empty lists write nothing, so an absent To, Cc or Bcc field leaves no row at
		// all.
		if (addressInfoList == null || addressInfoList.Length == 0)
		{
			return;
		}

		tr(writer, "", () =>
		{
			td(writer, 1, DefaultFontSize, () =>
			{
				writer.Write("<b>");
				writer.Write(caption);
				writer.Write("</b>");
			});
			td(writer, 1, DefaultFontSize, () =>
			{
				for (int i = 0; i < addressInfoList.Length; i++)
				{
					// Addresses after the first are preceded by "; ", so three addresses come out
					// as "a; b; c".
					if (i != 0)
					{
						writer.Write("; ");
					}

					// Each address renders itself with LinkStyle, and its output goes into the
					// cell as returned, with no encoding here.
					writer.Write(addressInfoList[i].RenderAddressInfo(LinkStyle));
				}
			});
		});
	}

	/// <summary>
	/// Both caption and value are HTML-encoded, so a folder or file name containing &lt; or &amp;
	/// shows literally.
	/// </summary>
	private void TableRow(TextWriter writer, string caption, string value)
	{
		tr(writer, "", () =>
		{
			td(writer, 1, DefaultFontSize, () =>
			{
				writer.Write("<b>");
				writer.Write(HtmlEncoder.Encode(caption));
				writer.Write("</b>");
			});
			td(writer, 1, DefaultFontSize, () =>
			{
				writer.Write(HtmlEncoder.Encode(value));
			});
		});
	}

	private void div(TextWriter writer, string attributes, string style, Action content)
	{
		WriteSimpleElement(writer, "div", attributes, style, content);
	}

	private void table(TextWriter writer, Action content)
	{
		WriteSimpleElement(writer, "table", "", TableStyle, content);
	}

	private void colGroup(TextWriter writer, Action content)
	{
		WriteSimpleElement(writer, "colgroup", "", "", content);
	}

	private void col(TextWriter writer, int colSpan, string style, Action content)
	{
		WriteSimpleElement(writer, "col", string.Format("colSpan=\"{0}\"", colSpan), style, content);
	}

	private void tr(TextWriter writer, string style, Action content)
	{
		// The caller's style is concatenated directly before TableRowStyle, so it must be empty or
		// end with a semicolon.
		WriteSimpleElement(writer, "tr", "", style + TableRowStyle, content);
	}

	private void td(TextWriter writer, int colSpan, int fontSize, Action content)
	{
		// Line height is always two points above the font size: 9 gives font-size 9pt and
		// line-height 11pt.
		WriteSimpleElement(writer, "td", string.Format("colSpan=\"{0}\"", colSpan), string.Format("font-size: {0}pt !important; line-height: {1}pt !important; ", fontSize, fontSize + 2) + TableCellStyle, content);
	}

	private void p(TextWriter writer, string style, Action content)
	{
		WriteSimpleElement(writer, "p", "", style, content);
	}

	/// <summary>
	/// Attributes and style go into the tag as given. A null content callback leaves the element
	/// empty, as with col.
	/// </summary>
	private static void WriteSimpleElement(TextWriter writer, string type, string attributes, string style, Action content)
	{
		writer.Write(string.Format("<{0} {1} style=\"{2}\">", type, attributes, style));

		if (content != null)
		{
			content();
		}

		writer.Write(string.Format("</{0}>", type));
	}
}

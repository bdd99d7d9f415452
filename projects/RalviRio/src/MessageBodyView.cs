/*
 * Shows an archived mail message's body in an embedded HTML viewer and offers copy, find and print
 * preview on it. Open picks the HTML body, or wraps the plain-text body as an HTML page, and falls
 * back to an 'unable to display' page when neither can be produced. It then runs the page through
 * an HtmlSanitizer whose image callbacks are methods of this class. Those callbacks read the
 * mailMessage and unblockImages fields that Open sets just before sanitizing, so they depend on
 * that state. Embedded images that match an attachment are written into the internet cache and
 * referenced by file URLs. External images are withheld unless unblocked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using RalviRio.Common.Interfaces;
using RalviRio.Common.Modules;
using RalviRio.Common.Types;
using RalviRio.Core;

using MessageInspectorBodyHtmlViewer = RalviRio.Common.Modules.MessageInspectorBodyHtmlViewer;

/// <summary>
/// Owns one viewer control for its whole lifetime; each Open call replaces the document shown in
/// it.
/// </summary>
internal sealed class MessageBodyView
{
	/// <summary>
	/// container and internetCache are required. contextMenu and both callbacks may be null, and
	/// the callbacks are null-checked before every call.
	/// </summary>
	internal MessageBodyView(Control container, InternetCache2 internetCache, ContextMenuStrip contextMenu, Action showUnblockImagesButtonCallback, Action showCssWarningCallback)
	{
		if (container == null)
			throw new ArgumentNullException("container");
		else if (internetCache == null)
			throw new ArgumentNullException("internetCache");

		this.container = container;
		this.internetCache = internetCache;
		this.showUnblockImagesButtonCallback = showUnblockImagesButtonCallback;
		this.showCssWarningCallback = showCssWarningCallback;

		this.htmlViewer = new MessageInspectorBodyHtmlViewer();
		this.htmlViewer.ContextMenuStrip = contextMenu;
		this.htmlViewer.EnableImages = true;

		// Link clicks in the viewer are routed to htmlViewer_CustomNavigate, which decides whether
		// to launch them.
		this.htmlViewer.CustomNavigate += new EventHandler<MessageInspectorBodyHtmlViewer.CustomNavigateEventArgs>(this.htmlViewer_CustomNavigate);

		container.Controls.Add(this.htmlViewer);

		this.htmlViewer.Dock = DockStyle.Fill;
		this.htmlViewer.TabStop = true;

		// Reading Handle forces the viewer's window handle to be created now, before the first
		// Open; the value itself is not used.
		var htmlViewerHandle = this.htmlViewer.Handle;
	}

	/// <summary>
	/// Win32 shlwapi call that writes a file URL for a local path into the caller's buffer;
	/// urlLength carries the buffer size in.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	private static extern int UrlCreateFromPath([System.Runtime.InteropServices.In] string path, [System.Runtime.InteropServices.Out] StringBuilder url, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref uint urlLength, [System.Runtime.InteropServices.In] uint reserved);

	/// <summary>
	/// A null msg shows an empty page with no header. unblockImages is stored because
	/// ConvertExternalImageSrc reads it while the sanitizer runs below.
	/// </summary>
	public void Open(ArchivedMessage msg, bool unblockImages)
	{
		this.mailMessage = msg != null ? msg.Mail : null;
		this.unblockImages = unblockImages;

		HtmlDocument doc = null;
		if (this.mailMessage != null)
		{
			if (this.mailMessage.BodyFormat == BodyFormat.Html)
			{
				doc = this.mailMessage.GetHtmlBody();
			}
			else
			{
				// The plain-text body is disposed once it has been turned into an HTML page.
				using (var ptb = this.mailMessage.GetPlainTextBody())
				{
					if (ptb != null)
					{
						var htmlPage = HtmlHelper.ConvertPlainTextToHtmlPage(ptb.ToString(), true);
						if (htmlPage != null)
							doc = new HtmlDocument(htmlPage);
					}
				}
			}

			// Reached when the HTML body is null or the plain-text body yields no page; a
			// localized message is shown in its place.
			if (doc == null)
				doc = new HtmlDocument(HtmlHelper.ConvertPlainTextToHtmlPage(ResourceStrings.InspectorUnableToDisplay, false));
		}
		else
		{
			doc = new HtmlDocument("<html><body></body></html>");
		}

		var p = new HtmlSanitizer();
		p.ConvertKnownEmbeddedImageSrc = ConvertKnownEmbeddedImageSrc;
		p.ConvertExternalImageSrc = ConvertExternalImageSrc;
		p.ConvertHyperlinkHref = null;
		p.HeadHtml = null;
		p.HyperlinkHttpHttpsTarget = null;

		// The header writer uses the local time zone and is attached only for a real message, so
		// the empty page gets no header.
		if (this.mailMessage != null)
		{
			var tz = TimeZoneInfo.Local;
			var d = new PrintHeaderWriter(msg, tz);
			p.AfterOpenBodyTag = d.WriteHeader;
		}

		try
		{
			// sanitize the body
			doc = new HtmlDocument(p.Convert(doc.ToString()));

			// let the caller know about CSS parsing errors encountered while sanitizing
			if (p.CssErrorsEncountered)
			{
				if (this.showCssWarningCallback != null)
					this.showCssWarningCallback();
			}
		}
		catch (HtmlSanitizerException x)
		{
			// Only HtmlSanitizerException is caught here. The failure is logged, the
			// unable-to-display page replaces the body, and the CSS warning is not raised.
			Logger.ExceptionInContext("MessageInspectorBody", x, "Open");
			doc = new HtmlDocument(HtmlHelper.ConvertPlainTextToHtmlPage(ResourceStrings.InspectorUnableToDisplay, false));
		}

		this.htmlViewer.SetDocumentHtml(doc);
	}

	private void htmlViewer_CustomNavigate(object sender, MessageInspectorBodyHtmlViewer.CustomNavigateEventArgs e)
	{
		Uri uri;
		if (!Uri.TryCreate(e.Url, UriKind.Absolute, out uri))
			return;

		if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeMailto)
			return;

		System.Diagnostics.Process.Start(new ProcessStartInfo() { UseShellExecute = true, FileName = uri.AbsoluteUri });
	}

	/// <summary>
	/// The src is matched to an attachment in one of two ways. A 'cid:' prefix, in any case, is
	/// stripped and normalized, then compared ordinally with ContentID. For example, 'CID:part1'
	/// looks up 'part1' after normalization. Any other src is compared ordinally with FileName.
	/// Null means no image attachment matched.
	/// </summary>
	private string ConvertKnownEmbeddedImageSrc(string src)
	{
		var attachments = this.mailMessage.Attachments;

		MessageAttachment attachment = null;

		if (src.StartsWith("cid:", StringComparison.OrdinalIgnoreCase))
		{
			var cid = TextNormalizer.Normalize(src.Substring("cid:".Length));
			if (cid != null)
				attachment = Array.Find(attachments, m => string.Compare(m.ContentID, cid, StringComparison.Ordinal) == 0);
		}
		else
		{
			attachment = Array.Find(attachments, m => string.Compare(m.FileName, src, StringComparison.Ordinal) == 0);
		}

		if (attachment != null)
		{
			string imageExtension = null;

			// The file extension wins when it is .jpg, .jpeg, .gif or .png after lowercasing.
			// Otherwise the MIME type decides; for example, 'image/JPG' becomes '.jpg'.
			if (attachment.FileName != null)
			{
				// determine from attachment's file name
				imageExtension = PathHelper.SafeGetExtension(attachment.FileName).ToLowerInvariant();
				if (imageExtension != ".jpg" && imageExtension != ".jpeg" && imageExtension != ".gif" && imageExtension != ".png")
					imageExtension = null;
			}

			if (imageExtension == null && attachment.ContentType != null)
			{
				// determine from attachment's mime type
				switch (attachment.ContentType.ToLowerInvariant())
				{
					case "image/jpeg":
					case "image/jpg":
						imageExtension = ".jpg";
						break;
					case "image/gif":
						imageExtension = ".gif";
						break;
					case "image/png":
						imageExtension = ".png";
						break;
					default:
						imageExtension = null;
						break;
				}
			}

			// Attachments that are not one of these image types are never extracted.
			if (imageExtension != null)
			{
				return GetMailAttachmentLocalUrl(attachment, imageExtension);
			}
		}

		return null;
	}

	/// <summary>
	/// When images are blocked, every external image raises the caller's callback and gets null
	/// back instead of its src.
	/// </summary>
	private string ConvertExternalImageSrc(string src)
	{
		if (this.unblockImages)
			return src;

		if (this.showUnblockImagesButtonCallback != null)
			this.showUnblockImagesButtonCallback();

		return null;
	}

	/// <summary>
	/// The buffer holds MaxUrlLength characters, and len passes that capacity in. Whatever
	/// UrlCreateFromPath wrote is returned.
	/// </summary>
	private static string UrlCreateFromPathWrapper(string path)
	{
		uint len = MaxUrlLength;
		StringBuilder sb = new StringBuilder((int)len);
		UrlCreateFromPath(path, sb, ref len, 0);
		return sb.ToString();
	}

	/// <summary>
	/// Writes the attachment into a new file in the internet cache, named like 'inline-image-' plus
	/// a new GUID plus '.png', and returns its file URL. Any exception is logged and yields null.
	/// </summary>
	private string GetMailAttachmentLocalUrl(MessageAttachment attachment, string extension)
	{
		if (this.mailMessage == null)
			return null;

		try
		{
			var filename = "inline-image-" + Guid.NewGuid().ToString() + extension;

			filename = this.internetCache.CreateFile(filename);

			// The stream is closed before the URL is built, so the file is complete when the
			// viewer loads it.
			using (Stream dest = FileOpener.OpenCreate(filename))
			{
				AttachmentReader.GetAttachmentContents(ClientContext.Current.Intf, attachment, dest);
			}

			return UrlCreateFromPathWrapper(filename);
		}
		catch (Exception x)
		{
			Logger.Exception("MessageBodyProvider.GetMailAttachmentLocalUrl", x);
			return null;
		}
	}

	/// <summary>
	/// CommandEnabledFlag is tested as a bit mask on the status the viewer reports for Copy; all
	/// other bits are ignored.
	/// </summary>
	public bool IsCopyToClipboardEnabled()
	{
		var result = (int)htmlViewer.QueryStatusWB(IStaySharp.WebBrowser.Command.Copy);
		if ((result & CommandEnabledFlag) == CommandEnabledFlag)
			return true;
		else
			return false;
	}

	public void DoCopyToClipboard()
	{
		htmlViewer.ExecWB(IStaySharp.WebBrowser.Command.Copy, IStaySharp.WebBrowser.CommandOptions.DoDefault);
	}

	/// <summary>
	/// COM declarations for reaching the document's command target, which DoFind uses.
	/// </summary>
	private static class WebBrowserInterop
	{
		[ComImport(), Guid("b722bccb-4e68-101b-a2bc-00aa00404770"), InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
		public interface IOleCommandTarget2
		{
			void QueryStatus(ref Guid pguidCmdGroup, uint cCmds, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray,
				SizeParamIndex = 1)] OleCommand[] prgCmds,
				ref OleCommandText CmdText);

			void Exec(ref Guid pguidCmdGroup, uint nCmdId, uint nCmdExecOpt,
				ref object pvaIn, ref object pvaOut);
		}

		public struct OleCommand
		{
			public uint cmdID;
			public uint CommandFlags;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct OleCommandText
		{
			public uint Flags;
			public uint cwActual;
			public uint cwBuf;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 100)]
			public char Text;
		}

		public enum DocumentCommand
		{
			Find = 1,
			ViewSource = 2,
			Options = 3
		}
	}

	/// <summary>
	/// Does nothing unless the viewer's Document casts to IOleCommandTarget2. Sends
	/// DocumentCommand.Find (1) in a fixed command group with no options, and the same placeholder
	/// object serves as input and output.
	/// </summary>
	public void DoFind()
	{
		var cmdTarget = htmlViewer.Document as WebBrowserInterop.IOleCommandTarget2;
		if (cmdTarget != null)
		{
			var commandGroupGuid = new Guid("ED016940-BD5B-11CF-BA4E-00C04FD70816");
			object nothing = new object();
			uint commandID = (uint)WebBrowserInterop.DocumentCommand.Find;
			uint commandExecOpts = 0;

			cmdTarget.Exec(ref commandGroupGuid, commandID, commandExecOpts, ref nothing, ref nothing);
		}
	}

	/// <summary>
	/// The element with id PrintHeaderWriter.PrintDivGUID is shown only while the preview dialog is
	/// open, then hidden again after it returns.
	/// </summary>
	public void DoPrintPreview()
	{
		// make sure the print div is visible
		var divStyle = MSDynamic.Get(MSDynamic.Invoke(htmlViewer.Document, "getElementById", new object[] { PrintHeaderWriter.PrintDivGUID }), "style", null);
		MSDynamic.Set(divStyle, "display", "block");

		// launch the print dialog, then return the
		// print div back to its hidden state
		htmlViewer.ShowPrintPreviewDialog();
		MSDynamic.Set(divStyle, "display", "none");
	}

	private const uint MaxUrlLength = 2083;
	private const int CommandEnabledFlag = 2;

	private Control container;
	private MessageInspectorBodyHtmlViewer htmlViewer;
	private InternetCache2 internetCache;
	private Action showUnblockImagesButtonCallback;
	private Action showCssWarningCallback;
	/// <summary>
	/// Set by each Open call, and null when no message is shown. The image callbacks and
	/// GetMailAttachmentLocalUrl read it.
	/// </summary>
	private MailMessage2 mailMessage;
	private bool unblockImages;
}

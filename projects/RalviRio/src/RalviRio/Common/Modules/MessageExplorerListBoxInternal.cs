/*
 * Draws each row of a virtual message list box itself, showing two lines per row. The top line has
 * a direction icon, the sender or recipient, and the date. The second line has the subject and an
 * attachment icon. Rows are fetched by index through the GetSearchResultItem delegate and drawn
 * into a reused DoubleBuffer, then copied to the screen. When SimpleQuery is set, matching terms
 * are highlighted. Text height is cached for each font, and the images are loaded on the first
 * draw.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Common.Types;

namespace RalviRio.Common.Modules {
	internal sealed class MessageExplorerListBoxInternal : RalviRio.Controls.VirtualListBox {
		public Func<DataObject> CreateDataObject;
		/// <summary>
		/// Set by the owner; while it is null, or returns null for an index, the row is left blank.
		/// </summary>
		public Func<int, SearchResultItem> GetSearchResultItem;

		/// <summary>
		/// Stays -1 until the first draw measures it with the current font.
		/// </summary>
		private int textHeight = -1;
		private Font textHeightFont;
		private DoubleBuffer doubleBuffer = new DoubleBuffer();
		private Pen grayPen = new Pen(Color.FromArgb(128, 128, 128));
		private Bitmap imageMail;
		private int imageMailWidth;
		private Bitmap imageMailSent;
		private Bitmap imageAttachment;
		private int imageAttachmentWidth;
		private Color backColorHighlighted = Color.Gold;
		private Color foreColorHighlighted = Color.Black;
		private string prefixOutgoing;

		public MessageExplorerListBoxInternal() {
			// 36 pixels, scaled for DPI, holds two text lines plus the spacing PaintMail adds.
			ItemHeight = DpiScaler.Apply(36);
			Name = "MessageListBoxInternal";
		}

		public string PrefixOutgoing {
			get { return prefixOutgoing; }
			set { prefixOutgoing = value; }
		}

		private void CalculateTextHeight(Graphics g) {
			// Measures again only when Font points to a different object; "Wg" covers both tall
			// and descending letters.
			if (textHeightFont != Font) {
				textHeightFont = Font;
				textHeight = DrawingUtility.MeasureText(g, "Wg", textHeightFont).Height;
			}
		}

		/// <summary>
		/// Annotation whether to hightlight search terms in items or not
		/// </summary>
		public QueryValidator SimpleQuery;

		protected override void OnDrawItem(DrawItemEventArgs e) {
			try {
				// Any exception while drawing is swallowed, so one bad item does not stop the list
				// from painting.
				if (e.Index < 0 || GetSearchResultItem == null) {
					return;
				}

				SearchResultItem item = GetSearchResultItem(e.Index);
				if (item == null) {
					return;
				}

				CalculateTextHeight(e.Graphics);
				// The buffer is resized for each row and drawn at the origin, then copied to the
				// row's real position.
				doubleBuffer.Size = e.Bounds.Size;

				Graphics graphics = doubleBuffer.Graphics;
				Rectangle bounds = new Rectangle(0, 0, e.Bounds.Width, e.Bounds.Height);

				PaintMail(e, item, graphics, bounds);

				doubleBuffer.Render(e.Graphics, e.Bounds.Location);
			} catch {
			}
		}

		private void ImagesNeeded() {
			// A zero attachment width means nothing is loaded yet; it is set last, so all three
			// images load together.
			if (imageAttachmentWidth == 0) {
				imageMail = RalviRio.Resources.Images.OverlayMail;
				// Fuchsia pixels in the images become transparent.
				imageMail.MakeTransparent(Color.Fuchsia);
				imageMailWidth = DpiScaler.Apply(imageMail.Width);

				imageMailSent = RalviRio.Resources.Images.OverlayMailSent;
				imageMailSent.MakeTransparent(Color.Fuchsia);

				imageAttachment = RalviRio.Resources.Images.OverlayAttachment;
				imageAttachment.MakeTransparent(Color.Fuchsia);
				imageAttachmentWidth = DpiScaler.Apply(imageAttachment.Width);
			}
		}

		private void PaintMail(DrawItemEventArgs e, SearchResultItem item, Graphics g, Rectangle bounds) {
			string fromOrTo = item.FromOrTo ?? string.Empty;

			fromOrTo = TextUtility.ShortenMailAddresses(fromOrTo, 255);

			string subject = item.Subject ?? string.Empty;

			// Outgoing items match the query's "to" term and others match "from"; the subject is
			// always matched.
			bool hilite = SimpleQuery != null;
			if (hilite) {
				if (((item.Flags & MessageFlags.Outgoing) == MessageFlags.Outgoing)) {
					SimpleQuery.HighspeedSimpleHighlight("to", fromOrTo, out fromOrTo);
				}
				else {
					SimpleQuery.HighspeedSimpleHighlight("from", fromOrTo, out fromOrTo);
				}
				SimpleQuery.HighspeedSimpleHighlight("subject", subject, out subject);
			}

			// Loads the images on first use so that imageMailWidth is known before the layout
			// below uses it.
			ImagesNeeded();

			using (SolidBrush brush = new SolidBrush(e.BackColor)) {
				g.FillRectangle(brush, bounds);
			}

			// image.
			if ((item.Flags & MessageFlags.Outgoing) == MessageFlags.Outgoing) {
				DrawingUtility.DrawImage(g, imageMailSent, bounds.X, bounds.Y, true);
			}
			else {
				DrawingUtility.DrawImage(g, imageMail, bounds.X, bounds.Y, true);
			}

			// separator.
			g.DrawLine(grayPen, bounds.Left, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);

			// top line.
			Rectangle from = new Rectangle(bounds.Left + imageMailWidth + 2, bounds.Top + 4, bounds.Width - imageMailWidth - 2, textHeight);

			// Converted to local time and formatted with the current culture's short date and
			// time.
			DateTime date = item.Date.ToLocalTime();
			string dateString = date.ToShortDateString() + " " + date.ToShortTimeString();
			int dateStringWidth = DrawingUtility.MeasureText(g, dateString, e.Font).Width;

			if ((item.Flags & MessageFlags.Outgoing) == MessageFlags.Outgoing) {
				// The prefix is added after highlighting has run, so it is never highlighted.
				if (PrefixOutgoing != null) {
					fromOrTo = PrefixOutgoing + fromOrTo;
				}
			}

			// Leaves room for the date plus 8 pixels; a 300-pixel line with a 100-pixel date
			// leaves 192 pixels for the name.
			Rectangle fromTo = new Rectangle(from.Left, from.Top, from.Width - 8 - dateStringWidth, from.Height);

			if (hilite) {
				HighlightTextRenderer.DrawText(g, fromOrTo, e.Font,
					fromTo,
					e.ForeColor, foreColorHighlighted, e.BackColor, backColorHighlighted);
			}
			else {
				TextRenderer.DrawText(g, fromOrTo, e.Font,
					fromTo,
					e.ForeColor, e.BackColor,
					TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
			}

			// The date is placed 10 pixels in from the right edge of the top line.
			Rectangle date2 = new Rectangle(from.Right - dateStringWidth - 10, from.Top, dateStringWidth, from.Height);

			TextRenderer.DrawText(g, dateString, e.Font,
				date2,
				e.ForeColor, e.BackColor,
				TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);

			// second line.
			Color subjectColor = (e.State & DrawItemState.Selected) != 0 ? e.ForeColor : grayPen.Color;
			// Made narrower by the attachment icon's width plus 7 pixels, so the icon fits at its
			// right edge without covering text.
			Rectangle subjectWithOverlayImage = new Rectangle(from.Left, from.Bottom + 3, from.Width - 7 - imageAttachmentWidth, textHeight);

			if (hilite) {
				HighlightTextRenderer.DrawText(g, subject, e.Font,
					subjectWithOverlayImage,
					subjectColor, foreColorHighlighted, e.BackColor, backColorHighlighted);
			}
			else {
				TextRenderer.DrawText(g, subject, e.Font,
					subjectWithOverlayImage,
					subjectColor, e.BackColor,
					TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
			}

			if ((item.Flags & MessageFlags.HasAttachments) == MessageFlags.HasAttachments) {
				DrawingUtility.DrawImage(g, imageAttachment, subjectWithOverlayImage.Right, subjectWithOverlayImage.Top + 1, true);
			}

			// Draws a focus rectangle only when the row has focus and NoFocusRect is not set.
			if ((e.State & (DrawItemState.Focus | DrawItemState.NoFocusRect)) == DrawItemState.Focus) {
				Rectangle focusRect = new Rectangle(bounds.Left + 2, bounds.Top + 2, bounds.Width - 4, bounds.Height - 5);
				ControlPaint.DrawFocusRectangle(g, focusRect);
			}
		}
	}
}

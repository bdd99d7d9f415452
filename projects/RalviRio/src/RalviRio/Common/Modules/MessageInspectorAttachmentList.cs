/*
 * Shows a message's named attachments as a wrapping row of child controls and turns keyboard and
 * mouse input on them into three events: activate, context menu and drag. Initialize disposes any
 * earlier children and builds one hidden child for each attachment that has a non-null file name,
 * storing the attachment in the child's Tag. It then calls LayoutControls, which places the
 * children left to right, wraps to a new row when the width runs out, shows them and sets this
 * control's height to fit. A left-button press records its position in a shared field. Mouse move
 * raises the drag event once the pointer has moved 8 pixels on either axis, and mouse up clears
 * the position. Resizing reruns the layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Common.Modules;

internal sealed class MessageInspectorAttachmentList : Control
{
	/// <summary>
	/// Child controls in display order; LayoutControls and Uninitialize walk this list, and each
	/// entry's Tag holds its MessageAttachment.
	/// </summary>
	private List<MessageInspectorAttachment> _attachments = new List<MessageInspectorAttachment>();

	private const int VerticalMargin = 3;

	private const int FieldValueMargin = 12;

	/// <summary>
	/// Position of the pending left-button press, in the pressed child's own coordinates; null when
	/// no press is pending or a drag has already been raised.
	/// </summary>
	private Point? _attachmentControlMouseDownPosition;

	public event EventHandler<EventPayload<MessageAttachment>> AttachmentActivate;

	public event EventHandler<EventPayload<Tuple<MessageAttachment, Point>>> AttachmentContextMenu;

	public event EventHandler<EventPayload<MessageAttachment>> AttachmentDragDrop;

	public bool HasAttachments => _attachments.Count > 0;

	public MessageInspectorAttachmentList()
	{
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			Uninitialize();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Called from Dispose and at the start of Initialize, so children from an earlier message do
	/// not build up.
	/// </summary>
	public void Uninitialize()
	{
		foreach (MessageInspectorAttachment attachment in _attachments)
		{
			attachment.Dispose();
		}
		_attachments.Clear();
	}

	public void Initialize(ArchivedMessage msg)
	{
		Uninitialize();
		// Entries whose FileName is null are skipped below, so there may be fewer children than
		// array entries.
		MessageAttachment[] attachmentsWithFileName = AttachmentLocator.GetAttachmentsWithFileName(msg.Mail);
		if (attachmentsWithFileName != null && attachmentsWithFileName.Length != 0)
		{
			foreach (MessageAttachment attachment in attachmentsWithFileName)
			{
				string fileName = attachment.FileName;
				if (fileName != null)
				{
					MessageInspectorAttachment messageInspectorAttachment = new MessageInspectorAttachment();
					messageInspectorAttachment.Text = fileName;
					// Kept hidden until LayoutControls gives it a size and position.
					messageInspectorAttachment.Visible = false;
					messageInspectorAttachment.Tag = attachment;
					messageInspectorAttachment.MouseDown += AttachmentControlMouseDown;
					messageInspectorAttachment.MouseMove += AttachmentControlMouseMove;
					messageInspectorAttachment.MouseUp += AttachmentControlMouseUp;
					messageInspectorAttachment.DoubleClick += AttachmentControlDoubleClick;
					messageInspectorAttachment.KeyDown += AttachmentControlKeyDown;
					Controls.Add(messageInspectorAttachment);
					_attachments.Add(messageInspectorAttachment);
				}
			}
		}
		// Also runs when nothing was added, which sets the height to 0.
		LayoutControls();
	}

	private void AttachmentControlKeyDown(object sender, KeyEventArgs e)
	{
		MessageInspectorAttachment messageInspectorAttachment = (MessageInspectorAttachment)sender;
		MessageAttachment Value = (MessageAttachment)messageInspectorAttachment.Tag;
		if (e.KeyCode == Keys.Return)
		{
			if (AttachmentActivate != null)
			{
				EventPayload<MessageAttachment> payload = new EventPayload<MessageAttachment>();
				payload.Value = Value;
				AttachmentActivate(this, payload);
			}
			e.Handled = true;
		}
		else
		{
			// Keys.Apps is the context-menu key; any other key is left unhandled.
			if (e.KeyCode != Keys.Apps)
			{
				return;
			}
			if (AttachmentContextMenu != null)
			{
				// A keyboard-opened menu has no cursor position to use, so it is anchored at the
				// child's bottom-left corner, converted to screen coordinates.
				Point point = new Point(0, messageInspectorAttachment.Height);
				point = messageInspectorAttachment.PointToScreen(point);
				EventPayload<Tuple<MessageAttachment, Point>> contextPayload = new EventPayload<Tuple<MessageAttachment, Point>>();
				contextPayload.Value = new Tuple<MessageAttachment, Point>(Value, point);
				AttachmentContextMenu(this, contextPayload);
			}
			e.Handled = true;
		}
	}

	private void AttachmentControlDoubleClick(object sender, EventArgs e)
	{
		MessageAttachment value = (MessageAttachment)((MessageInspectorAttachment)sender).Tag;
		if (AttachmentActivate != null)
		{
			EventPayload<MessageAttachment> payload = new EventPayload<MessageAttachment>();
			payload.Value = value;
			AttachmentActivate(this, payload);
		}
	}

	private void AttachmentControlMouseDown(object sender, MouseEventArgs e)
	{
		if (FlagsHelper.In(e.Button, MouseButtons.Left, MouseButtons.Right))
		{
			MessageInspectorAttachment messageInspectorAttachment = (MessageInspectorAttachment)sender;
			messageInspectorAttachment.Focus();
			if (e.Button == MouseButtons.Left)
			{
				_attachmentControlMouseDownPosition = e.Location;
				return;
			}
			if (e.Button == MouseButtons.Right && AttachmentContextMenu != null)
			{
				EventPayload<Tuple<MessageAttachment, Point>> payload = new EventPayload<Tuple<MessageAttachment, Point>>();
				// A mouse-opened menu uses the cursor's current screen position instead.
				payload.Value = new Tuple<MessageAttachment, Point>((MessageAttachment)messageInspectorAttachment.Tag, Cursor.Position);
				AttachmentContextMenu(this, payload);
			}
		}
	}

	private void AttachmentControlMouseMove(object sender, MouseEventArgs e)
	{
		if (e.Button == MouseButtons.Left && _attachmentControlMouseDownPosition.HasValue)
		{
			Point value = _attachmentControlMouseDownPosition.Value;
			Point location = e.Location;
			// Example: a press at (10,10) and a move to (17,18) gives dx 7 and dy 8, so the drag
			// starts; at (17,17) neither reaches 8 and nothing happens.
			if (Math.Abs(value.X - location.X) >= 8 || Math.Abs(value.Y - location.Y) >= 8)
			{
				MessageInspectorAttachment messageInspectorAttachment = (MessageInspectorAttachment)sender;
				// Cleared before the event is raised, so further moves during the same press raise
				// no second drag.
				_attachmentControlMouseDownPosition = null;
				if (AttachmentDragDrop != null)
				{
					EventPayload<MessageAttachment> payload = new EventPayload<MessageAttachment>();
					payload.Value = (MessageAttachment)messageInspectorAttachment.Tag;
					AttachmentDragDrop(this, payload);
				}
			}
		}
	}

	private void AttachmentControlMouseUp(object sender, MouseEventArgs e)
	{
		if (e.Button == MouseButtons.Left)
		{
			_attachmentControlMouseDownPosition = null;
		}
	}

	/// <summary>
	/// Every child gets its preferred width and the first child's preferred height. Example: width
	/// 100, preferred widths 60, 50 and 30, row height h. The first goes at (0,0). The second ends
	/// at 110 &gt; 100, so it wraps to (0,h). The third ends at 80 and fits at (50,h). The height
	/// is then 2h plus the scaled margin.
	/// </summary>
	public void LayoutControls()
	{
		int height = 0;
		int width = base.Width;
		if (_attachments.Count > 0)
		{
			int preferredHeight = _attachments[0].GetPreferredHeight();
			int left = 0;
			int top = height;
			foreach (MessageInspectorAttachment attachment in _attachments)
			{
				attachment.Width = attachment.GetPreferredWidth();
				attachment.Height = preferredHeight;
				// The left > 0 test puts a child wider than the whole control at the start of a
				// row instead of leaving an empty row.
				if (left > 0 && left + attachment.Width > width)
				{
					left = 0;
					top += preferredHeight;
				}
				attachment.Left = left;
				attachment.Top = top;
				attachment.Visible = true;
				left += attachment.Width;
			}
			height = top + preferredHeight + DpiScaler.Apply(VerticalMargin);
		}
		// At design time the height is left as it was set in the designer.
		if (!base.DesignMode)
		{
			base.Height = height;
		}
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		LayoutControls();
	}
}

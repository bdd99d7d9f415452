using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A message with an icon inside a form.
	/// </summary>
	public class MessageBoxControl : Label {

		private MessageBoxIcon icon = MessageBoxIcon.Information;

		public MessageBoxControl() {
			Padding = new Padding(22, 2, 2, 2);
			BackColor = SystemColors.Info;
		}

		public MessageBoxIcon Icon {
			get { return icon; }
			set { icon = value; Invalidate(); }
		}

		/// <summary>
		/// Whether BackColor is kept as set instead of the message color.
		/// </summary>
		public bool UseCustomBackColor { get; set; }

		/// <summary>
		/// Sets the height the text needs at the current width.
		/// </summary>
		public void ApplyBestHeight() {
			var size = TextRenderer.MeasureText(Text ?? string.Empty, Font, new Size(Width - Padding.Horizontal, int.MaxValue), TextFormatFlags.WordBreak);
			Height = size.Height + Padding.Vertical;
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			Icon systemIcon;
			switch (icon) {
				case MessageBoxIcon.Hand: systemIcon = SystemIcons.Error; break;
				case MessageBoxIcon.Exclamation: systemIcon = SystemIcons.Warning; break;
				case MessageBoxIcon.Question: systemIcon = SystemIcons.Question; break;
				case MessageBoxIcon.None: return;
				default: systemIcon = SystemIcons.Information; break;
			}
			e.Graphics.DrawIcon(systemIcon, new Rectangle(2, 2, 16, 16));
		}
	}
}

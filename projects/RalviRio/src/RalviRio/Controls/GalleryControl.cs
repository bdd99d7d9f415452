using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A gallery: groups of buttons, each group under its title, the buttons of a group flowing left to right and
	/// wrapping at the control's width. Populate lays out the Groups.
	/// </summary>
	public class GalleryControl : Panel {

		public GalleryControl() {
			AutoScroll = true;
		}

		public List<GalleryGroup> Groups { get; } = new List<GalleryGroup>();

		public void Populate() {
			SuspendLayout();
			try {
				Controls.Clear();
				int margin = DpiScaler.Apply(8);
				int top = margin;
				foreach (var group in Groups) {
					var title = new GroupLabel { Text = group.Title, Location = new Point(margin, top), Width = Math.Max(DpiScaler.Apply(100), ClientSize.Width - 2 * margin) };
					Controls.Add(title);
					top = title.Bottom + margin;
					int left = margin, rowHeight = 0;
					foreach (var button in group.Buttons) {
						if (left > margin && left + button.Width > ClientSize.Width - margin) {
							left = margin;
							top += rowHeight + margin;
							rowHeight = 0;
						}
						button.Location = new Point(left, top);
						Controls.Add(button);
						left += button.Width + margin;
						rowHeight = Math.Max(rowHeight, button.Height);
					}
					top += rowHeight + 2 * margin;
				}
			} finally {
				ResumeLayout();
			}
		}
	}

	/// <summary>
	/// A group of the gallery: its title and its buttons (or other controls).
	/// </summary>
	public class GalleryGroup {

		public GalleryGroup(string title) {
			Title = title;
		}

		public string Title { get; }

		public List<Control> Buttons { get; } = new List<Control>();
	}

	/// <summary>
	/// A button of the gallery: image left of the text, sized to both.
	/// </summary>
	public class GalleryButton : MSButton {

		public GalleryButton() {
			TextImageRelation = TextImageRelation.ImageBeforeText;
			ImageAlign = ContentAlignment.MiddleLeft;
			TextAlign = ContentAlignment.MiddleLeft;
			FlatStyle = FlatStyle.Flat;
			FlatAppearance.BorderSize = 0;
		}

		public Size GetPreferredSize() {
			var size = GetPreferredSize(Size.Empty);
			return new Size(size.Width + DpiScaler.Apply(8), Math.Max(size.Height, DpiScaler.Apply(28)));
		}
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Windows Forms helpers of the client's pages and dialogs: image lists of the icons (scaled to the screen), input
/// validation that marks the invalid controls, focus, stacking controls in a panel.
/// </summary>
internal static class ImageListFactory
{
	/// <summary>
	/// Background of a read-only text box that holds a valid value (its valid colour when validating it).
	/// </summary>
	public static readonly Color DefaultReadOnlyTextBoxBackgroundColor = SystemColors.Control;

	/// <summary>
	/// Background of a control whose value is invalid.
	/// </summary>
	private static readonly Color InvalidBackgroundColor = Color.FromArgb(255, 220, 220);

	public static ImageList CreateSmallImageList(params Image[] images)
	{
		return CreateImageList(16, Padding.Empty, images);
	}

	/// <summary>
	/// An image list of square images of the given size (scaled to the screen), each image drawn inside the padding.
	/// </summary>
	public static ImageList CreateImageList(int size, Padding padding, params Image[] images)
	{
		return CreateImageList(size, padding, (IEnumerable<Image>)images);
	}

	public static ImageList CreateImageList(int size, Padding padding, IEnumerable<Image> images)
	{
		int scaled = DpiScaler.Apply(size);
		var list = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(scaled, scaled) };
		foreach (var image in images)
		{
			var bitmap = new Bitmap(scaled, scaled);
			using (var graphics = Graphics.FromImage(bitmap))
			{
				graphics.DrawImage(image, new Rectangle(padding.Left, padding.Top,
					Math.Max(1, scaled - padding.Horizontal), Math.Max(1, scaled - padding.Vertical)));
			}
			list.Images.Add(bitmap);
		}
		return list;
	}

	/// <summary>
	/// Marks the controls as invalid (their background) unless the condition holds; returns the condition.
	/// </summary>
	public static bool Validate(bool condition, params Control[] controls)
	{
		return Validate(condition, SystemColors.Window, controls);
	}

	/// <summary>
	/// Gives the controls the valid colour when the condition holds, else marks them as invalid; returns the condition.
	/// </summary>
	public static bool Validate(bool condition, Color validColor, params Control[] controls)
	{
		foreach (var control in controls)
		{
			control.BackColor = condition ? validColor : InvalidBackgroundColor;
		}
		return condition;
	}

	/// <summary>
	/// Marks each control whose text is empty as invalid; returns whether none is empty.
	/// </summary>
	public static bool ValidateNotEmpty(params Control[] controls)
	{
		bool valid = true;
		foreach (var control in controls)
		{
			valid &= Validate(!string.IsNullOrWhiteSpace(control.Text), control);
		}
		return valid;
	}

	public static void ShowValidationFailed(IWin32Window owner)
	{
		MessageDisplay.Error(owner, RalviRio.Client.Profiles.SR.ValidationFailed);
	}

	public static void Focus(Control control)
	{
		if (control != null && control.CanSelect)
		{
			control.Select();
			control.Focus();
		}
	}

	/// <summary>
	/// Places the controls one below the other from the container's top, each as wide as the container.
	/// </summary>
	public static void AlignControlsVertically<T>(Control container, IEnumerable<T> controls) where T : Control
	{
		container.SuspendLayout();
		int top = container.Padding.Top;
		foreach (var control in controls.ToList())
		{
			if (control.Parent != container)
			{
				container.Controls.Add(control);
			}
			control.SetBounds(container.Padding.Left, top, container.ClientSize.Width - container.Padding.Horizontal, control.Height);
			top += control.Height + control.Margin.Vertical;
		}
		container.ResumeLayout();
	}

	/// <summary>
	/// Lets only digits (and control keys) into a text box.
	/// </summary>
	public static void ForceNumericKeyPress(KeyPressEventArgs e)
	{
		if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
		{
			e.Handled = true;
		}
	}
}

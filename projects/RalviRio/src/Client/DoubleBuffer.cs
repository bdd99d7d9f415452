using System;
using System.Drawing;

/// <summary>
/// An off-screen bitmap to draw an item into before it is copied to the screen at once (no flicker). Setting Size
/// keeps the bitmap while it is big enough.
/// </summary>
internal sealed class DoubleBuffer : IDisposable
{
	private Bitmap _bitmap;
	private Graphics _graphics;
	private Size _size;

	public Size Size
	{
		get { return _size; }
		set
		{
			_size = value;
			if (_bitmap == null || _bitmap.Width < value.Width || _bitmap.Height < value.Height)
			{
				Dispose();
				_bitmap = new Bitmap(Math.Max(1, value.Width), Math.Max(1, value.Height));
				_graphics = Graphics.FromImage(_bitmap);
			}
		}
	}

	public Graphics Graphics
	{
		get { return _graphics; }
	}

	public void Render(Graphics target, Point location)
	{
		if (_bitmap != null)
		{
			target.DrawImage(_bitmap, new Rectangle(location, _size), new Rectangle(Point.Empty, _size), GraphicsUnit.Pixel);
		}
	}

	public void Dispose()
	{
		_graphics?.Dispose();
		_bitmap?.Dispose();
		_graphics = null;
		_bitmap = null;
	}
}

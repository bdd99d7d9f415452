using System.Drawing;

namespace RalviRio.Client
{
    /// <summary>
    /// An image of the start page's header, with the colour its upper left pixel has (the header is filled with it).
    /// </summary>
    internal sealed class HeaderImage
    {
        private readonly Image _image;

        public HeaderImage(Image image)
        {
            _image = image;
            using (var bitmap = new Bitmap(image))
            {
                UpperLeftPixelColor = bitmap.GetPixel(0, 0);
            }
        }

        public int Width => _image.Width;

        public int Height => _image.Height;

        public Color UpperLeftPixelColor { get; }

        public void Draw(Graphics graphics, Rectangle destination, Rectangle source)
        {
            graphics.DrawImage(_image, destination, source, GraphicsUnit.Pixel);
        }
    }
}

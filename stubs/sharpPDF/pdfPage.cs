// Stand-in for sharpPDF's pdfPage (namespace sharpPDF): one page of a pdfDocument and the images placed on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace sharpPDF
{
    public class pdfPage
    {
        internal readonly List<pdfImage> Images = new List<pdfImage>();
        private readonly List<string> _drawings = new List<string>();

        internal pdfPage(int height, int width)
        {
            Height = height;
            Width = width;
        }

        public int Height { get; }

        public int Width { get; }

        // Places a JPEG image with its lower left corner at (x, y) from the page's lower left corner,
        // stretched to width x height page units. imageHeight and imageWidth are the picture's own pixel
        // size; the size written in the JPEG itself wins if it can be read.
        public void addImage(byte[] jpegData, int x, int y, int imageHeight, int imageWidth, int height, int width)
        {
            if (jpegData == null || jpegData.Length < 4 || jpegData[0] != 0xFF || jpegData[1] != 0xD8)
            {
                throw new ArgumentException("The image is not JPEG data.", nameof(jpegData));
            }
            var image = new pdfImage(jpegData, imageWidth, imageHeight);
            Images.Add(image);
            _drawings.Add(string.Format(CultureInfo.InvariantCulture, "q {0} 0 0 {1} {2} {3} cm /Im{4} Do Q", width, height, x, y, Images.Count));
        }

        internal string Content()
        {
            var content = new StringBuilder();
            foreach (var drawing in _drawings)
            {
                content.Append(drawing).Append('\n');
            }
            return content.ToString();
        }
    }
}

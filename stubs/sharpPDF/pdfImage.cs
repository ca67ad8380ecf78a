// Stand-in for sharpPDF's image object (namespace sharpPDF): JPEG data written unchanged (DCTDecode), with
// its size, colour components and bit depth read from the JPEG's frame header.
namespace sharpPDF
{
    internal sealed class pdfImage
    {
        internal pdfImage(byte[] data, int width, int height)
        {
            Data = data;
            PixelWidth = width;
            PixelHeight = height;
            BitsPerComponent = 8;
            ColorSpace = "/DeviceRGB";
            ReadFrameHeader();
        }

        internal byte[] Data { get; }

        internal int PixelWidth { get; private set; }

        internal int PixelHeight { get; private set; }

        internal int BitsPerComponent { get; private set; }

        internal string ColorSpace { get; private set; }

        // Walks the JPEG segments up to the first start-of-frame marker (SOF0..SOF15 but DHT, JPG, DAC).
        private void ReadFrameHeader()
        {
            var d = Data;
            var i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF)
                {
                    return;
                }
                var marker = d[i + 1];
                if (marker == 0xFF)
                {
                    i++;
                    continue;
                }
                var length = (d[i + 2] << 8) | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    BitsPerComponent = d[i + 4];
                    PixelHeight = (d[i + 5] << 8) | d[i + 6];
                    PixelWidth = (d[i + 7] << 8) | d[i + 8];
                    var components = d[i + 9];
                    ColorSpace = components == 1 ? "/DeviceGray" : components == 4 ? "/DeviceCMYK" : "/DeviceRGB";
                    return;
                }
                if (marker == 0xDA)
                {
                    return;
                }
                i += 2 + length;
            }
        }
    }
}

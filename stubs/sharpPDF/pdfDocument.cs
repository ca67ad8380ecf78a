// Stand-in for sharpPDF's pdfDocument (namespace sharpPDF): collects pages and writes them as a PDF 1.4
// file (catalog, page tree, info, one content stream per page, JPEG images passed through as DCTDecode).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace sharpPDF
{
    public class pdfDocument
    {
        private readonly string _title;
        private readonly string _author;
        private readonly bool _compressContent;
        private readonly List<pdfPage> _pages = new List<pdfPage>();

        // compressContent: the pages' drawing commands are stored Flate-compressed.
        public pdfDocument(string title, string author, bool compressContent)
        {
            _title = title ?? string.Empty;
            _author = author ?? string.Empty;
            _compressContent = compressContent;
        }

        // Sizes are in PDF units (1/72 inch).
        public pdfPage addPage(int height, int width)
        {
            if (height <= 0 || width <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(height), "A page needs a positive width and height.");
            }
            var page = new pdfPage(height, width);
            _pages.Add(page);
            return page;
        }

        public void createPDF(string outputFile)
        {
            using (var file = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
            {
                Write(file);
            }
        }

        private void Write(Stream output)
        {
            var writer = new ObjectWriter(output);
            writer.Raw("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");

            // Numbers: 1 catalog, 2 page tree, 3 info, then per page: page, content, images.
            var next = 4;
            var pageNumbers = new List<int>();
            foreach (var page in _pages)
            {
                pageNumbers.Add(next);
                next += 2 + page.Images.Count;
            }

            writer.Object(1, "<< /Type /Catalog /Pages 2 0 R >>");
            var kids = new StringBuilder();
            foreach (var n in pageNumbers)
            {
                kids.Append(n).Append(" 0 R ");
            }
            writer.Object(2, "<< /Type /Pages /Kids [ " + kids + "] /Count " + _pages.Count + " >>");
            writer.Object(3, "<< /Title " + TextString(_title) + " /Author " + TextString(_author) +
                             " /Producer (sharpPDF stand-in) /CreationDate " + TextString(PdfDate(DateTime.Now)) + " >>");

            for (var p = 0; p < _pages.Count; p++)
            {
                var page = _pages[p];
                var pageNumber = pageNumbers[p];
                var xObjects = new StringBuilder();
                for (var i = 0; i < page.Images.Count; i++)
                {
                    xObjects.Append("/Im").Append(i + 1).Append(' ').Append(pageNumber + 2 + i).Append(" 0 R ");
                }
                writer.Object(pageNumber, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + page.Width + " " + page.Height + "]" +
                                          " /Resources << /ProcSet [/PDF /ImageC /ImageB] /XObject << " + xObjects + ">> >>" +
                                          " /Contents " + (pageNumber + 1) + " 0 R >>");

                var content = Encoding.ASCII.GetBytes(page.Content());
                if (_compressContent)
                {
                    writer.Stream(pageNumber + 1, "/Filter /FlateDecode", Deflate(content));
                }
                else
                {
                    writer.Stream(pageNumber + 1, string.Empty, content);
                }

                for (var i = 0; i < page.Images.Count; i++)
                {
                    var image = page.Images[i];
                    writer.Stream(pageNumber + 2 + i,
                        "/Type /XObject /Subtype /Image /Width " + image.PixelWidth + " /Height " + image.PixelHeight +
                        " /ColorSpace " + image.ColorSpace + " /BitsPerComponent " + image.BitsPerComponent + " /Filter /DCTDecode",
                        image.Data);
                }
            }

            writer.Trailer(next, 1, 3);
        }

        private static byte[] Deflate(byte[] data)
        {
            using (var buffer = new MemoryStream())
            {
                using (var z = new ZLibStream(buffer, CompressionLevel.Optimal, true))
                {
                    z.Write(data, 0, data.Length);
                }
                return buffer.ToArray();
            }
        }

        private static string PdfDate(DateTime time)
        {
            return "D:" + time.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        // A PDF text string: literal when plain ASCII, otherwise UTF-16BE with a byte order mark in hex.
        private static string TextString(string s)
        {
            var ascii = true;
            foreach (var c in s)
            {
                if (c < 32 || c > 126)
                {
                    ascii = false;
                    break;
                }
            }
            if (ascii)
            {
                return "(" + s.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ")";
            }
            var hex = new StringBuilder("<FEFF");
            foreach (var b in Encoding.BigEndianUnicode.GetBytes(s))
            {
                hex.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return hex.Append('>').ToString();
        }

        // Writes numbered objects and remembers where each starts for the cross-reference table.
        private sealed class ObjectWriter
        {
            private readonly Stream _output;
            private readonly Dictionary<int, long> _offsets = new Dictionary<int, long>();
            private long _position;

            public ObjectWriter(Stream output)
            {
                _output = output;
            }

            public void Raw(string text)
            {
                Bytes(Encoding.Latin1.GetBytes(text));
            }

            private void Bytes(byte[] data)
            {
                _output.Write(data, 0, data.Length);
                _position += data.Length;
            }

            public void Object(int number, string body)
            {
                _offsets[number] = _position;
                Raw(number + " 0 obj\n" + body + "\nendobj\n");
            }

            public void Stream(int number, string dictionary, byte[] data)
            {
                _offsets[number] = _position;
                Raw(number + " 0 obj\n<< " + dictionary + " /Length " + data.Length + " >>\nstream\n");
                Bytes(data);
                Raw("\nendstream\nendobj\n");
            }

            public void Trailer(int size, int root, int info)
            {
                var xref = _position;
                var table = new StringBuilder();
                table.Append("xref\n0 ").Append(size).Append('\n');
                table.Append("0000000000 65535 f \n");
                for (var n = 1; n < size; n++)
                {
                    table.Append(_offsets[n].ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
                }
                table.Append("trailer\n<< /Size ").Append(size).Append(" /Root ").Append(root).Append(" 0 R /Info ").Append(info).Append(" 0 R >>\n");
                table.Append("startxref\n").Append(xref).Append("\n%%EOF\n");
                Raw(table.ToString());
            }
        }
    }
}

/*
 * Turns the bytes of a bitmap file into a colour array with its width and height. LoadBMP reads
 * the file header and either the 12-byte core header or a longer info header, picks up colour
 * masks and the palette that follows, and checks that the pixel data fits. It then walks each
 * padded row and hands every pixel to ReadPixel. ReadPixel decodes by bit depth, using the palette
 * for 1 to 8 bits and FromMasks for masked 16 and 32 bits, while Channel scales one masked field
 * to a byte.
 */
using System;
using System.IO;
using UnityEngine;

namespace Studio.Application.Utility
{
    /// <summary>
    /// Decodes Windows bitmap (.bmp) files: uncompressed 1, 4 and 8 bits with a palette, and 16, 24
    /// and 32 bits, with or without colour masks. Compressed (RLE, JPEG, PNG) bitmaps are refused.
    /// </summary>
    public class BMPLoader
    {
        /// <summary>
        /// The file header is 14 bytes: the "BM" signature, file size, reserved fields, and at byte
        /// 10 the offset of the pixel data.
        /// </summary>
        private const int k_FileHeaderSize = 14;
        /// <summary>
        /// A 12-byte header is the core form with 16-bit width and height; any other size is read
        /// as the info layout.
        /// </summary>
        private const int k_CoreHeaderSize = 12;
        /// <summary>
        /// Compression codes from the bitmap format: 0 is uncompressed, while 3 and 6 mean
        /// uncompressed pixels described by bit masks, 6 adding an alpha mask.
        /// </summary>
        private const uint k_CompressionRgb = 0;
        private const uint k_CompressionBitFields = 3;
        private const uint k_CompressionAlphaBitFields = 6;

        /// <summary>
        /// Throws InvalidDataException when the bytes are not a bitmap, NotSupportedException for a
        /// compressed one.
        /// </summary>
        public BMPImage LoadBMP(byte[] bytes)
        {
            // 26 bytes is the least needed to read the file header and a core header. A longer
            // info header is not length-checked here, so a truncated one ends in an exception from
            // BitConverter instead.
            if (bytes == null || bytes.Length < k_FileHeaderSize + k_CoreHeaderSize || bytes[0] != 'B' || bytes[1] != 'M')
            {
                throw new InvalidDataException("Not a BMP file.");
            }

            int dataOffset = BitConverter.ToInt32(bytes, 10);
            int headerSize = BitConverter.ToInt32(bytes, k_FileHeaderSize);
            int headerStart = k_FileHeaderSize;

            int width;
            int height;
            int bitsPerPixel;
            uint compression = k_CompressionRgb;
            int colorsUsed = 0;
            // Info headers store palette entries as 4 bytes (blue, green, red, unused); the core
            // header uses 3.
            int paletteEntrySize = 4;
            uint redMask = 0, greenMask = 0, blueMask = 0, alphaMask = 0;
            // The palette starts where the header ends, unless separate masks follow a 40-byte
            // header.
            int masksEnd = headerStart + headerSize;

            if (headerSize == k_CoreHeaderSize)
            {
                // Core header: width and height are 16-bit at +4 and +6, and bits per pixel sits
                // at +10, after the plane count.
                width = BitConverter.ToUInt16(bytes, headerStart + 4);
                height = BitConverter.ToInt16(bytes, headerStart + 6);
                bitsPerPixel = BitConverter.ToUInt16(bytes, headerStart + 10);
                paletteEntrySize = 3;
            }
            else
            {
                // Info header: 32-bit width and height at +4 and +8, bits per pixel at +14,
                // compression at +16 and the palette size at +32.
                width = BitConverter.ToInt32(bytes, headerStart + 4);
                height = BitConverter.ToInt32(bytes, headerStart + 8);
                bitsPerPixel = BitConverter.ToUInt16(bytes, headerStart + 14);
                compression = BitConverter.ToUInt32(bytes, headerStart + 16);
                colorsUsed = BitConverter.ToInt32(bytes, headerStart + 32);

                if (compression == k_CompressionBitFields || compression == k_CompressionAlphaBitFields)
                {
                    // Headers of 40 bytes are followed by the masks; longer ones hold them.
                    int maskStart = headerStart + 40;
                    redMask = BitConverter.ToUInt32(bytes, maskStart);
                    greenMask = BitConverter.ToUInt32(bytes, maskStart + 4);
                    blueMask = BitConverter.ToUInt32(bytes, maskStart + 8);
                    // Headers of 56 bytes or more carry an alpha mask field, and code 6 always has
                    // one; otherwise the alpha mask stays 0 and pixels are opaque.
                    bool hasAlphaMask = headerSize >= 56 || compression == k_CompressionAlphaBitFields;
                    alphaMask = hasAlphaMask ? BitConverter.ToUInt32(bytes, maskStart + 12) : 0;
                    if (headerSize == 40)
                    {
                        // Moves the palette start past the masks, e.g. 14 + 40 + 12 = 66 for three
                        // masks.
                        masksEnd = maskStart + (hasAlphaMask ? 16 : 12);
                    }
                }
                else if (compression != k_CompressionRgb)
                {
                    throw new NotSupportedException($"Compressed BMP files (compression {compression}) are not supported.");
                }
            }

            // Width must be positive; height may be negative, which marks top-down row order.
            if (width <= 0 || height == 0)
            {
                throw new InvalidDataException("The BMP file has no pixels.");
            }

            bool topDown = height < 0;
            height = Math.Abs(height);

            Color32[] palette = null;
            if (bitsPerPixel <= 8)
            {
                // A zero colour count means the full palette for the depth, e.g. 1 << 8 = 256
                // entries for 8 bits.
                int paletteCount = colorsUsed > 0 ? colorsUsed : 1 << bitsPerPixel;
                palette = new Color32[paletteCount];
                for (int i = 0; i < paletteCount; i++)
                {
                    int p = masksEnd + i * paletteEntrySize;
                    // Entries are stored blue, green, red; palette colours are always opaque.
                    palette[i] = new Color32(bytes[p + 2], bytes[p + 1], bytes[p], 255);
                }
            }
            else if (compression == k_CompressionRgb && bitsPerPixel == 16)
            {
                // 16 bits without masks are 5 bits for each colour.
                redMask = 0x7C00;
                greenMask = 0x03E0;
                blueMask = 0x001F;
            }

            // Rows are padded to whole 4-byte words. For example, 24 bits at width 5 gives (120 +
            // 31) / 32 * 4 = 16 bytes: 15 of pixels and 1 of padding.
            int rowSize = (bitsPerPixel * width + 31) / 32 * 4;
            // The long product keeps row size times height from overflowing int before the length
            // check.
            if (dataOffset + (long)rowSize * height > bytes.Length)
            {
                throw new InvalidDataException("The BMP file is shorter than its pixel data.");
            }

            var pixels = new Color32[width * height];
            for (int row = 0; row < height; row++)
            {
                int rowStart = dataOffset + row * rowSize;
                // Row 0 of the texture is the bottom one, which is the first row of a bottom-up file.
                int y = topDown ? height - 1 - row : row;
                for (int x = 0; x < width; x++)
                {
                    pixels[y * width + x] = ReadPixel(bytes, rowStart, x, bitsPerPixel, compression, palette,
                        redMask, greenMask, blueMask, alphaMask);
                }
            }

            return new BMPImage(width, height, pixels);
        }

        private static Color32 ReadPixel(byte[] bytes, int rowStart, int x, int bitsPerPixel, uint compression,
            Color32[] palette, uint redMask, uint greenMask, uint blueMask, uint alphaMask)
        {
            switch (bitsPerPixel)
            {
                case 1:
                case 4:
                case 8:
                {
                    int bitOffset = x * bitsPerPixel;
                    int value = bytes[rowStart + bitOffset / 8];
                    // The leftmost pixel of a byte sits in its high bits. At 4 bits, x = 2 gives
                    // bit offset 8 and shift 4 (the high nibble of the second byte), and x = 3
                    // gives shift 0 (the low nibble).
                    int shift = 8 - bitsPerPixel - bitOffset % 8;
                    int index = (value >> shift) & ((1 << bitsPerPixel) - 1);
                    // An index past the palette, possible when the colour count is below what the
                    // depth allows, decodes as opaque black instead of throwing.
                    return index < palette.Length ? palette[index] : new Color32(0, 0, 0, 255);
                }
                case 16:
                {
                    uint value = BitConverter.ToUInt16(bytes, rowStart + x * 2);
                    return FromMasks(value, redMask, greenMask, blueMask, alphaMask);
                }
                case 24:
                {
                    int p = rowStart + x * 3;
                    // 24-bit pixels are stored blue, green, red and are always opaque.
                    return new Color32(bytes[p + 2], bytes[p + 1], bytes[p], 255);
                }
                case 32:
                {
                    int p = rowStart + x * 4;
                    if (compression == k_CompressionRgb)
                    {
                        // The fourth byte of an uncompressed 32-bit pixel is unused.
                        return new Color32(bytes[p + 2], bytes[p + 1], bytes[p], 255);
                    }

                    // Masked 32-bit pixels take alpha from the alpha mask, or stay opaque when it
                    // is 0.
                    return FromMasks(BitConverter.ToUInt32(bytes, p), redMask, greenMask, blueMask, alphaMask);
                }
                default:
                    // Any other depth, such as 2, gets here on its first pixel, after the palette
                    // and length checks have passed.
                    throw new NotSupportedException($"BMP files with {bitsPerPixel} bits per pixel are not supported.");
            }
        }

        private static Color32 FromMasks(uint value, uint redMask, uint greenMask, uint blueMask, uint alphaMask)
        {
            // A zero alpha mask means opaque, not the 0 that Channel would give.
            return new Color32(Channel(value, redMask), Channel(value, greenMask), Channel(value, blueMask),
                alphaMask == 0 ? (byte)255 : Channel(value, alphaMask));
        }

        /// <summary>
        /// The masked bits of value, scaled to 0-255.
        /// </summary>
        private static byte Channel(uint value, uint mask)
        {
            // Without this the loop below would never find a set bit and would never end.
            if (mask == 0)
            {
                return 0;
            }

            int shift = 0;
            while (((mask >> shift) & 1) == 0)
            {
                shift++;
            }

            uint max = mask >> shift;
            uint channel = (value & mask) >> shift;
            // Scales to the full byte range: a 5-bit field (mask 0x7C00, shift 10, max 31) holding
            // 16 gives 16 * 255 / 31 = 131, and 31 gives 255.
            return (byte)(channel * 255 / max);
        }
    }
}

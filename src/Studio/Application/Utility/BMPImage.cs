using UnityEngine;

namespace Studio.Application.Utility
{
    /// <summary>
    /// A decoded BMP picture: its size and its pixels, row 0 being the bottom row as in a texture.
    /// </summary>
    public class BMPImage
    {
        public int Width { get; }
        public int Height { get; }
        public Color32[] ImageData { get; }

        public BMPImage(int width, int height, Color32[] imageData)
        {
            Width = width;
            Height = height;
            ImageData = imageData;
        }

        public Texture2D ToTexture2D()
        {
            var texture = new Texture2D(Width, Height);
            texture.SetPixels32(ImageData);
            texture.Apply();
            return texture;
        }
    }
}

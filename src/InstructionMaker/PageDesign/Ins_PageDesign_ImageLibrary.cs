/*
 * Loads the page-design library images from Unity Resources under a fixed folder, and caches each
 * texture and its PNG encoding by name. It can tell whether given image bytes equal the PNG
 * encoding of any library image. The texture loader is injectable, and the parameterless
 * constructor uses Resources.Load.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace InstructionMaker.PageDesign
{
    public class UnityResourcesTextureLoader : ITextureLoader
    {
        /// <summary>
        /// Resources.Load returns null when no Texture2D exists at the path.
        /// </summary>
        public Texture2D Load(string resourcePath)
        {
            return Resources.Load<Texture2D>(resourcePath);
        }
    }

    public class Ins_PageDesign_ImageLibrary : IIns_PageDesign_ImageLibrary, IDisposable
    {
        public const string FlipImageName = "ins-img-flip";
        public const string LibraryResourcePath = "InstructionMaker/";

        private static readonly string[] LibraryImageNames = new[]
        {
            "ins-img-flip",
        };

        private readonly ITextureLoader _textureLoader;
        private readonly Dictionary<string, Texture2D> _textureCache = new();
        private readonly Dictionary<string, byte[]> _bytesCache = new();

        public Ins_PageDesign_ImageLibrary() : this(new UnityResourcesTextureLoader())
        {
        }

        public Ins_PageDesign_ImageLibrary(ITextureLoader textureLoader)
        {
            _textureLoader = textureLoader;
        }

        /// <summary>
        /// Compares against each library name in turn, loading and encoding an image on first use;
        /// names whose texture is missing are skipped.
        /// </summary>
        public bool IsLibraryImageBytes(byte[] imageBytes)
        {
            foreach (var libraryImageName in LibraryImageNames)
            {
                var libraryImageBytes = GetLibraryImageBytes(libraryImageName);

                if (libraryImageBytes != null && AreBytesEqual(imageBytes, libraryImageBytes))
                    return true;
            }

            return false;
        }

        public Texture2D LoadTexture(string imageName)
        {
            if (_textureCache.TryGetValue(imageName, out var cachedTexture))
                return cachedTexture;

            var texture = _textureLoader.Load(LibraryResourcePath + imageName);
            // The result is cached even when it is null, so a missing image is not looked up again
            // until ClearCache.
            _textureCache[imageName] = texture;

            return texture;
        }

        public byte[] GetLibraryImageBytes(string imageName)
        {
            if (_bytesCache.TryGetValue(imageName, out var cachedBytes))
                return cachedBytes;

            var texture = LoadTexture(imageName);
            if (texture == null)
                return null;

            // The bytes are a fresh PNG encoding of the loaded texture, so IsLibraryImageBytes
            // matches only bytes identical to that encoding.
            var bytes = texture.EncodeToPNG();
            _bytesCache[imageName] = bytes;

            return bytes;
        }

        /// <summary>
        /// Drops only the cached references, so later calls reload and re-encode.
        /// </summary>
        public void ClearCache()
        {
            _textureCache.Clear();
            _bytesCache.Clear();
        }

        public void Dispose()
        {
            ClearCache();
        }

        private static bool AreBytesEqual(byte[] a, byte[] b)
        {
            // Arrays of different lengths fail at once; otherwise every byte must match.
            if (a.Length != b.Length)
                return false;

            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }

            return true;
        }
    }
}

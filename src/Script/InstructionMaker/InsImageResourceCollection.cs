using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Script.InstructionMaker
{
    /// <summary>
    /// Image bytes of an instruction by id; the ids are the entry names the images get in the saved
    /// file. AddImageData names an image after its content, so the same picture is stored once.
    /// </summary>
    public class InsImageResourceCollection : IInstructionImageResourceCollection
    {
        private const string k_ImageIdPrefix = "img_";
        private const string k_ImageIdExtension = ".png";

        public Dictionary<string, byte[]> ImageIdToDataDic { get; } = new Dictionary<string, byte[]>();

        public void Clear()
        {
            ImageIdToDataDic.Clear();
        }

        public void AddImageDataWithId(string imageId, byte[] imageData)
        {
            if (string.IsNullOrEmpty(imageId) || imageData == null)
            {
                return;
            }

            ImageIdToDataDic[imageId] = imageData;
        }

        public string AddImageData(byte[] imageData)
        {
            if (imageData == null)
            {
                return null;
            }

            string imageId;
            using (var sha1 = SHA1.Create())
            {
                imageId = k_ImageIdPrefix + Convert.ToHexString(sha1.ComputeHash(imageData)).ToLowerInvariant() + k_ImageIdExtension;
            }
            ImageIdToDataDic[imageId] = imageData;
            return imageId;
        }

        public bool TryGetImageData(string imageId, out byte[] imageData)
        {
            if (string.IsNullOrEmpty(imageId))
            {
                imageData = null;
                return false;
            }

            return ImageIdToDataDic.TryGetValue(imageId, out imageData);
        }

        /// <summary>
        /// Keeps only the images the instruction uses now: the global page background, the
        /// backgrounds of pages with their own style and the image items. Each owner gets the id its
        /// image is stored under.
        /// </summary>
        public void ReBuildDic(Ins_InsData ins_data)
        {
            Clear();
            if (ins_data == null)
            {
                return;
            }

            var styleData = ins_data.StyleData;
            if (styleData?.PageBgImageData != null)
            {
                styleData.PageBgImageId = AddImageData(styleData.PageBgImageData);
            }

            foreach (var pageData in ins_data.PageDataList)
            {
                if (pageData.IsUseGlobalStyle)
                {
                    continue;
                }

                var pageBgImageData = pageData.PageBgImageData;
                if (pageBgImageData != null)
                {
                    pageData.PageBgImageId = AddImageData(pageBgImageData);
                }
            }

            var contentItems = ins_data.ContentItemCollectionData?.AllContentItems;
            if (contentItems == null)
            {
                return;
            }

            foreach (var contentItem in contentItems)
            {
                if (contentItem is Ins_ImageItemData imageItemData && imageItemData.CachedImageData != null)
                {
                    imageItemData.ImageId = AddImageData(imageItemData.CachedImageData);
                }
            }
        }
    }
}

/*
 * Declares the home-screen tab for one model: an image slideshow, a web-content description, a
 * flag for whether the model is the user's own creation, and events for import, like and viewing
 * in the gallery. Its data struct gathers the model name and ID, the creator as an AccountInfo,
 * the publish date, the lot, part and colour counts, view, download and like figures, and flags
 * for custom parts, liked, downloadable and published.
 */
using System;
using Newtonsoft.Json;
using Studio.UI.Components;
using Studio.View.Dialogs;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
    public interface IHomeScreenModelDetailsTabViewComponent
    {
        ISlideShowViewComponent<ImageSlideData> ModelImageSlideShow { get; }
        IWebContentViewComponent ModelDescription { get; }
        /// <summary>
        /// The struct is read and replaced as a whole; to change one count, copy the value, edit it
        /// and assign it back.
        /// </summary>
        InitializationData Data { get; set; }
        bool IsMyCreation { get; set; }
        
        event Action ImportButtonPressed;
        event Action LikeButtonPressed;
        event Action ViewInGalleryButtonPressed;
        
        public struct InitializationData : IEquatable<InitializationData>
        {
            public string ModelName { get; set; }
            public int ModelID { get; set; }
            /// <summary>
            /// Compared through AccountInfo.Equals, so the creator's avatar texture must also match
            /// for two values to be equal.
            /// </summary>
            public IHomeScreenView.AccountInfo Creator { get; set; }
            public DateTime PublishDate { get; set; }
            public int LotCount { get; set; }
            public int PartCount { get; set; }
            public int ColorCount { get; set; }
            public bool ContainsCustomParts { get; set; }
            public int ViewCount { get; set; }
            public int DownloadCount { get; set; }
            public int LikeCount { get; set; }
            public bool IsLikedByMe { get; set; }
            public bool IsDownloadable { get; set; }
            public bool IsPublished { get; set; }
        
            public bool Equals(InitializationData other)
            {
                return ModelName == other.ModelName && ModelID == other.ModelID && Creator.Equals(other.Creator) &&
                    PublishDate.Equals(other.PublishDate) && LotCount == other.LotCount &&
                    PartCount == other.PartCount && ColorCount == other.ColorCount &&
                    ContainsCustomParts == other.ContainsCustomParts && ViewCount == other.ViewCount &&
                    DownloadCount == other.DownloadCount && LikeCount == other.LikeCount &&
                    IsLikedByMe == other.IsLikedByMe && IsDownloadable == other.IsDownloadable &&
                    IsPublished == other.IsPublished;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                // Fourteen fields exceed the eight-argument limit of HashCode.Combine, so the
                // builder adds them in the same order Equals compares them.
                HashCode hashCode = new HashCode();
                hashCode.Add(ModelName);
                hashCode.Add(ModelID);
                hashCode.Add(Creator);
                hashCode.Add(PublishDate);
                hashCode.Add(LotCount);
                hashCode.Add(PartCount);
                hashCode.Add(ColorCount);
                hashCode.Add(ContainsCustomParts);
                hashCode.Add(ViewCount);
                hashCode.Add(DownloadCount);
                hashCode.Add(LikeCount);
                hashCode.Add(IsLikedByMe);
                hashCode.Add(IsDownloadable);
                hashCode.Add(IsPublished);
                return hashCode.ToHashCode();
            }

            /// <summary>
            /// Serializes all fields; the nested Creator's Avatar is JsonIgnore, so only its
            /// Username appears.
            /// </summary>
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }
    }
}

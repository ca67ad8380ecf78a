/*
 * Declares a gallery item that raises LikeButtonPressed and is filled from a name, a thumbnail, a
 * like count, whether the current user liked it and whether it can be downloaded.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.View.SubComponents.HomeScreen.Items
{
    public interface IGalleryItemViewComponent : IModelItemViewComponent<IGalleryItemViewComponent.InitializationData>
    {
        event Action LikeButtonPressed;

        public new struct InitializationData : IModelItemViewComponent<InitializationData>.IData, IEquatable<InitializationData>
        {
            public string Name { get; set; }
            [JsonIgnore] public Texture Thumbnail { get; set; }
            public int LikeCount { get; set; }
            public bool IsLikedByMe { get; set; }
            public bool IsDownloadable { get; set; }

            /// <summary>
            /// Compares all five properties, Thumbnail through static object.Equals so that two
            /// null thumbnails match; the hash combines the same five, so a value whose like count
            /// changed is unequal to the old one.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return Name == other.Name && Equals(Thumbnail, other.Thumbnail) && 
                       LikeCount == other.LikeCount && IsLikedByMe == other.IsLikedByMe &&
                       IsDownloadable == other.IsDownloadable;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Name, Thumbnail, LikeCount, IsLikedByMe, IsDownloadable);
            }
        }
    }
}

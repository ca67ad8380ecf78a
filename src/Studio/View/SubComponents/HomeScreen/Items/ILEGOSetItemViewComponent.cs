/*
 * Declares a set item in home-screen lists, filled from a name, a part count and a thumbnail.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Studio.View.SubComponents.HomeScreen.Items
{
    public interface ILEGOSetItemViewComponent : IModelItemViewComponent<ILEGOSetItemViewComponent.InitializationData>
    {
        public new struct InitializationData : IModelItemViewComponent<InitializationData>.IData, System.IEquatable<InitializationData>
        {
            public string Name { get; set; }
            public int PartCount { get; set; }
            [JsonIgnore] public Texture Thumbnail { get; set; }

            /// <summary>
            /// All three properties count for equality and the hash, and Thumbnail is compared
            /// through static object.Equals.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return Name == other.Name && PartCount == other.PartCount &&
                    Equals(Thumbnail, other.Thumbnail);
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return System.HashCode.Combine(Name, PartCount, Thumbnail);
            }

            /// <summary>
            /// Serializes with Newtonsoft and skips the JsonIgnore thumbnail: Name X and PartCount
            /// 120 give {"Name":"X","PartCount":120}.
            /// </summary>
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }
    }
}

/*
 * Declares a recent-file item on the home screen, filled from a name, a thumbnail, a sample flag
 * and a part count.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.View.SubComponents.HomeScreen.Items
{
    public interface IRecentFileItemViewComponent : IModelItemViewComponent<IRecentFileItemViewComponent.InitializationData>
    {
        public new struct InitializationData : IModelItemViewComponent<InitializationData>.IData, IEquatable<InitializationData>
        {
            public string Name { get; set; }
            public Texture Thumbnail { get; set; }
            public bool IsSample { get; set; }
            public int PartCount { get; set; }
            
            /// <summary>
            /// All four properties count for equality and the hash; Thumbnail goes through static
            /// object.Equals, so a null thumbnail matches only another null.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return Name == other.Name && Equals(Thumbnail, other.Thumbnail) && 
                    IsSample == other.IsSample && PartCount == other.PartCount;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Name, Thumbnail, IsSample, PartCount);
            }
        }
    }
}

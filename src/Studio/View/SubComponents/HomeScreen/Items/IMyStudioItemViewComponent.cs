/*
 * Declares a My Studio list item, filled from a name, a thumbnail, a published flag and a
 * modification date.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.View.SubComponents.HomeScreen.Items
{
    public interface IMyStudioItemViewComponent : IModelItemViewComponent<IMyStudioItemViewComponent.InitializationData>
    {
        public new struct InitializationData : IModelItemViewComponent<InitializationData>.IData, IEquatable<InitializationData>
        {
            public string Name { get; set; }
            public Texture Thumbnail { get; set; }
            public bool IsPublished { get; set; }
            public DateTime ModifiedDate { get; set; }

            /// <summary>
            /// Only Name and Thumbnail count for equality and the hash, so a value whose
            /// IsPublished or ModifiedDate changed still equals the old one.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return Name == other.Name && Equals(Thumbnail, other.Thumbnail);
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Name, Thumbnail);
            }
        }
    }
}

/*
 * Value type carrying one Texture2D, with equality and hashing based only on that texture, so list
 * components can find a slide by its data.
 */
using System;
using UnityEngine;

namespace Studio.UI.Components
{
    public struct ImageSlideData : IEquatable<ImageSlideData>
    {
        public Texture2D Texture { get; set; }
        
        public bool Equals(ImageSlideData other)
        {
            return Equals(Texture, other.Texture);
        }

        public override bool Equals(object obj)
        {
            return obj is ImageSlideData other && Equals(other);
        }

        public override int GetHashCode()
        {
            // A null texture hashes to 0. Two slides with null textures are also equal under
            // Equals, so the two methods agree.
            return Texture != null ? Texture.GetHashCode() : 0;
        }
    }
}

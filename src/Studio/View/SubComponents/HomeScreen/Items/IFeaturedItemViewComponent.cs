/*
 * Declares a featured home-screen item, whose data type is its own struct (name, thumbnail, button
 * text) that hides the base IModelItemViewComponent data type.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Studio.View.SubComponents.HomeScreen.Items
{
    public interface IFeaturedItemViewComponent : IModelItemViewComponent<IFeaturedItemViewComponent.InitializationData>
    {
        public new struct InitializationData : IModelItemViewComponent<InitializationData>.IData, System.IEquatable<InitializationData>
        {
            public string Name { get; set; }
            [JsonIgnore] public Texture Thumbnail { get; set; }
            public string ButtonText { get; set; }
            
            public bool Equals(InitializationData other)
            {
                // Thumbnail is compared with static object.Equals, so two null thumbnails match.
                return Name == other.Name && Equals(Thumbnail, other.Thumbnail) &&
                ButtonText == other.ButtonText;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return System.HashCode.Combine(Name, Thumbnail, ButtonText);
            }

            /// <summary>
            /// Returns Newtonsoft JSON without the JsonIgnore thumbnail: Name A and ButtonText Open
            /// give {"Name":"A","ButtonText":"Open"}.
            /// </summary>
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }

        
    }
}

/*
 * Declares one row of a set's part list, filled with a part number, name, BL colour ID, thumbnail,
 * quantity, whether the part exists in Studio and a catalog link.
 */
using System;
using Studio.UI;
using UnityEngine;

namespace Studio.View.SubComponents.HomeScreen.Items
{
    public interface ILEGOSetPartListItemViewComponent : IDataViewComponent<ILEGOSetPartListItemViewComponent.InitializationData>
    {
        public struct InitializationData : IEquatable<InitializationData>
        {
            public string PartNumber { get; set; }
            public string PartName{ get; set; }
            public int BLColorID{ get; set; }
            public Texture2D Thumbnail { get; set; }
            public int Quantity{ get; set; }
            public bool ExistsInStudio{ get; set; }
            public string CatalogURL{ get; set; }

            /// <summary>
            /// BLColorID is neither compared nor hashed, so two rows that differ only in colour ID
            /// are equal; the other six properties all count, and Thumbnail goes through static
            /// object.Equals.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return PartNumber == other.PartNumber && PartName == other.PartName &&
                Equals(Thumbnail, other.Thumbnail) && Quantity == other.Quantity &&
                ExistsInStudio == other.ExistsInStudio &&
                CatalogURL == other.CatalogURL;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(PartNumber, PartName, Thumbnail, Quantity, ExistsInStudio,  CatalogURL);
            }
        }
    }
}

/*
 * Declares the home-screen tab that shows one set's details: an image slideshow, a list of
 * instruction links, a virtual list of part rows, and a data struct with the set's name, number,
 * release year, weight, dimensions and counts. Button events cover importing as parts or as a
 * palette, opening the set in the catalog, and browsing by year or by the contained sets, parts or
 * minifigures. The EnableImport flag travels in the same data as the counts.
 */
using Newtonsoft.Json;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Items;
using System;
using UnityEngine;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
    public interface IHomeScreenLEGOSetDetailsTabViewComponent
    {
        ISlideShowViewComponent<ImageSlideData> ModelImageSlideShow { get; }
        IListViewComponent<ImageSlideData, IImageSlideViewComponent> InstructionLinkList { get; }
        IVirtualListViewComponent<ILEGOSetPartListItemViewComponent> PartList { get; }
        /// <summary>
        /// Because Data is a struct, reading it yields a copy; to change one field, copy the value,
        /// edit it and assign it back.
        /// </summary>
        public InitializationData Data { get; set; }

        event Action ImportAsPartsButtonClicked;
        event Action ImportAsPaletteButtonClicked;
        event Action OpenInCatalogButtonClicked;
        event Action ViewByYearButtonClicked;
        event Action ViewContainedSetsButtonClicked;
        event Action ViewContainedPartsButtonClicked;
        event Action ViewContainedMinifiguresButtonClicked;
        
        public struct InitializationData : IEquatable<InitializationData>
        {
            public string Name { get; set; }
            public string SetNumber { get; set; }
            public int YearReleased { get; set; }
            public float WeightInGrams { get; set; }
            /// <summary>
            /// JsonIgnore keeps the dimensions out of ToString output, while Equals and the hash
            /// still use them.
            /// </summary>
            [JsonIgnore] public Vector3 DimensionsInCm { get; set; }
            public int SetCount { get; set; }
            public int PartCount { get; set; }
            public int MinifigureCount { get; set; }
            public int TotalLotCount { get; set; }
            public int LotCountNotInStudio { get; set; }
            public bool EnableImport { get; set; }

            public bool Equals(InitializationData other)
            {
                // Compares all eleven fields, the float weight and the Vector3 dimensions with ==.
                return Name == other.Name && SetNumber == other.SetNumber && YearReleased == other.YearReleased &&
                    WeightInGrams == other.WeightInGrams && DimensionsInCm == other.DimensionsInCm &&
                    SetCount == other.SetCount && PartCount == other.PartCount &&
                    MinifigureCount == other.MinifigureCount && TotalLotCount == other.TotalLotCount &&
                    LotCountNotInStudio == other.LotCountNotInStudio && EnableImport == other.EnableImport;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            /// <summary>
            /// Uses the HashCode builder because eleven fields exceed the eight-argument limit of
            /// HashCode.Combine.
            /// </summary>
            public override int GetHashCode()
            {
                HashCode hashCode = new HashCode();
                hashCode.Add(Name);
                hashCode.Add(SetNumber);
                hashCode.Add(YearReleased);
                hashCode.Add(WeightInGrams);
                hashCode.Add(DimensionsInCm);
                hashCode.Add(SetCount);
                hashCode.Add(PartCount);
                hashCode.Add(MinifigureCount);
                hashCode.Add(TotalLotCount);
                hashCode.Add(LotCountNotInStudio);
                hashCode.Add(EnableImport);
                return hashCode.ToHashCode();
            }

            /// <summary>
            /// Produces JSON of every field except DimensionsInCm.
            /// </summary>
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }
    }
}

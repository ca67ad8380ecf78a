/*
 * Declares one row of the part replacement list, pairing a missing part with an optional
 * replacement, the suggestions and custom parts to pick from, and a thumbnail loader for each
 * side. The current pick is exposed as an observable nullable PartItemData, and a button event
 * requests custom part creation.
 */
using System;
using Studio.Common.Observables;
using Studio.UI;
using Studio.View.Data;
using Newtonsoft.Json;
using System.Linq;

namespace Studio.View.SubComponents.LEGOSetImporter
{
    public interface IReplacementItemViewComponent :IDataViewComponent<IReplacementItemViewComponent.InitializationData>
    {
        IObservableValue<PartItemData?> SelectedReplacement { get; }
        event Action CreateCustomPartsButtonClicked;
        
        public struct InitializationData : IEquatable<InitializationData>
        {
            public PartItemData MissingPart { get; set; }
            public PartItemData? ReplacementPart { get; set; }
            public PartItemData[] SuggestedReplacements { get; set; }
            public PartItemData[] AllCustomParts { get; set; }
            public PartThumbnailLoader ThumbnailLoaderForMissingPart { get; set; }
            public PartThumbnailLoader ThumbnailLoaderForReplacementPart { get; set; }
            /// <summary>
            /// Compares the parts by value, where two absent replacements match through Nullable
            /// equality, and compares both arrays element by element with SequenceEqual, which
            /// throws if an array is null on either side; the thumbnail loaders play no part in the
            /// comparison.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return  MissingPart.Equals(other.MissingPart) && ReplacementPart.Equals(other.ReplacementPart) &&
                SuggestedReplacements.SequenceEqual(other.SuggestedReplacements) &&
                AllCustomParts.SequenceEqual(other.AllCustomParts);
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return System.HashCode.Combine(MissingPart, ReplacementPart, SuggestedReplacements, AllCustomParts);
            }
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }
    }
}

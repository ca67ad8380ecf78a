/*
 * Declares the part replacement dialog: a list of replacement items, an observable loading state,
 * and events for replace, cancel, viewing a sticker part by its ID and the info button on
 * undetermined parts. It also has calls that pass in sticker part IDs and show a note about
 * undetermined parts.
 */
using System;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Components;
using Studio.View.SubComponents.LEGOSetImporter;
using Zenject;
using System.Collections.Generic;

namespace Studio.View.Dialogs
{
    public interface ILEGOSetPartReplaceView : IView
    {
        IListViewComponent<IReplacementItemViewComponent.InitializationData,IReplacementItemViewComponent> Replacements { get; }
        IObservableValue<bool> IsLoading { get; set; }
        event Action ReplacePartsButtonPressed;
        event Action Cancelled;
        event Action<String> ViewStickerPartButtonPressed;
        event Action UndeterminedPartsInfoButtonPressed;
        void HandleStickers(IReadOnlyList<string> stickerPartIDs);
        void DisplayUndeterminedTypePartsNote();
        
        public class Factory : PlaceholderFactory<ILEGOSetPartReplaceView> {}
    }
}

/*
 * Declares the view shown after a set import, with a list of instruction image slides and a
 * loading flag.
 */
using Studio.UI;
using Studio.UI.Components;

namespace Studio.View.Dialogs
{
    public interface ILEGOSetImportSuccessView : IView
    {
        IListViewComponent<ImageSlideData, IImageSlideViewComponent> InstructionLinkList { get; }
        bool IsLoading { get; set; }
        
        public class Factory : Zenject.PlaceholderFactory<ILEGOSetImportSuccessView> { }
    }
}

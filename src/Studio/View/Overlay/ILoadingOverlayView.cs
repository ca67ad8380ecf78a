/*
 * Declares a loading overlay whose factory takes the label text, which can be changed later
 * through LabelText.
 */
using Zenject;
using Studio.UI;

namespace Studio.View.Overlay
{
    public interface ILoadingOverlayView : IView
    {
        string LabelText { get; set; }
        
        public class Factory : PlaceholderFactory<string, ILoadingOverlayView>
        {
        }
    }
}

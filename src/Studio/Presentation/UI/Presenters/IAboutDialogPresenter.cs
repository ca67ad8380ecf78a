/*
 * Marker interface with no members, created through a parameterless Zenject placeholder factory.
 */
using Zenject;

namespace Studio.Presentation.UI.Presenters
{
    public interface IAboutDialogPresenter
    {
        public class Factory : PlaceholderFactory<IAboutDialogPresenter> { }
    }
}

/*
 * Contract for a view stack with add, lookup by type, top view and custom event routing.
 */
namespace Studio.UI
{
    public interface IViewStack
    {
        void AddView(IView view);

        bool GetView<T>(out T view);

        IView GetViewAtTop();

        bool HandleCustomEvent<T>(T evt, out IView handlingView);
    }
}

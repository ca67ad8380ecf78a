/*
 * Contract for components that expose their UI Toolkit root element.
 */
namespace Studio.UI
{
    using UnityEngine.UIElements;

    public interface IToolkitViewComponent
    {
        VisualElement RootElement { get; }
    }
}

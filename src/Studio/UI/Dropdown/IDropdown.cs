/*
 * Contract for a dropdown opened at a rectangle and hidden with an optional return of focus.
 */
namespace Studio.UI.Dropdown
{
    using UnityEngine;

    public interface IDropdown
    {
        void DropDown(Rect position);
        
        void Hide(bool giveFocusBack = false);
    }
}

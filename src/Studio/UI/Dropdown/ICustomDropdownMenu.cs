/*
 * Contract for a menu of checkable items with actions. Factory lets Zenject create instances.
 */
namespace Studio.UI.Dropdown
{
    using System;
    using Zenject;

    public interface ICustomDropdownMenu : ICustomDropdown
    {
        bool ScrollToFirstCheckedItem { get; set; }
        
        void AddItem(string itemName, bool isChecked, Action action);

        public class Factory : PlaceholderFactory<ICustomDropdownMenu> { }
    }
}

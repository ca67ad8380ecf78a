/*
 * Adds editable search placeholder text to the dropdown menu, with its own Zenject factory.
 */
namespace Studio.UI.Dropdown
{
    using Zenject;

    public interface ISearchableDropdownMenu : ICustomDropdownMenu
    {
        string SearchTextPlaceholder { get; set; }
        
        public class Factory : PlaceholderFactory<ISearchableDropdownMenu> { }
    }
}

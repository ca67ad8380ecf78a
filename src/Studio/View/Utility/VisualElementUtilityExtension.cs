/*
 * Adds one menu item per option, checked when its index is the current selection, whose action
 * sets Value to that index.
 */
using Studio.UI.Dropdown;

namespace Studio.View.Utility
{
    public static class VisualElementUtilityExtension
    {
        public static void AddMenuItems(this GenericDropdownMenuWrapper menu, IObservableEnumSelection selection)
        {
            var options = selection.Options;
            for (int i = 0; i < options.Length; i++)
            {
                // The for loop variable is shared across iterations, so each action captures its
                // own copy.
                var constIndex = i;
                menu.AddItem(options[i], selection.Value == i, () => selection.Value = constIndex);
            }
        }
    }
}

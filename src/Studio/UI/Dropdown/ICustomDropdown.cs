namespace Studio.UI.Dropdown
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Dropdown that also reports how it was closed.
    /// </summary>
    public interface ICustomDropdown : IDropdown
    {
        /// <summary>
        /// Event emitted when the dropdown is closed. Indicates whether the focus was given back.
        /// </summary>
        event Action<bool> Closed;
    }
}

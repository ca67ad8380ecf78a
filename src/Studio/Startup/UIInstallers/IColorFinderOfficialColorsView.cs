using System;
using System.Collections.Generic;
using Studio.DataModel.Info;
using Studio.UI;
using Zenject;

namespace Studio.Startup.UIInstallers
{
    /// <summary>
    /// The window that lists the official colors as tiles grouped by color type, with a search
    /// field, a color family filter and a legacy-colors toggle. Show and Close toggle it; the
    /// controller decides what the filters show.
    /// </summary>
    public interface IColorFinderOfficialColorsView : IView
    {
        /// <summary>
        /// How ShowFiltered orders the colors it shows.
        /// </summary>
        public enum OrderType
        {
            Name,
            ColorCode,
            Brightness
        }

        event Action OnClosed;

        event Action<bool> OnShowLegacyChanged;

        /// <summary>
        /// Enter pressed in the search field.
        /// </summary>
        event Action OnSearchConfirm;

        event Action<string> OnSearchChanged;

        event Action<StudioColorFamily> OnColorFamilyChanged;

        event Action<StudioColor> OnColorSelected;

        void SetSearch(string search);

        void SetSelectedCategoryWithoutNotify(StudioColorFamily family);

        void Show();

        void AddColorTile(StudioColor color);

        /// <summary>
        /// Shows only the given colors, in the given order, and only the given families' buttons.
        /// </summary>
        void ShowFiltered(List<StudioColor> filteredColors, List<StudioColorFamily> filteredFamilies, OrderType orderType);

        public class Factory : PlaceholderFactory<IColorFinderOfficialColorsView>
        {
        }
    }
}

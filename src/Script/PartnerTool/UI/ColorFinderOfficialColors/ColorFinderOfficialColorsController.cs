/*
 * Drives a color picker over the library's full official color list. The view is created lazily on
 * first Open. From then on, view events update a search / show-legacy / family filter, and each
 * change reruns ApplyFilter, which recomputes the visible colors and the family buttons and asks
 * the view to redisplay them in an order chosen from that filter. Picking a color, or confirming a
 * search with exactly one match, raises onColorSelected with a ColorTile built from the LDraw
 * color code.
 */
using System.Collections.Generic;
using System.Linq;
using Studio.Startup.UIInstallers;
using Studio.Application.Services;
using Studio.DataModel.Info;
using UnityEngine;

namespace Script.PartnerTool.UI.ColorFinderOfficialColors
{
    public partial class ColorFinderOfficialColorsController : IColorFinder
    {
        private readonly IColorFinderOfficialColorsView.Factory _viewFactory;
        private readonly IColorLibrary _colorLibrary;
        private readonly ISelectionManager _selectionManager;
        /// <summary>
        /// Filled once in Init from the All family. The two filtered lists are rebuilt from it on
        /// each ApplyFilter.
        /// </summary>
        private readonly List<StudioColor> _colors = new List<StudioColor>();
        private readonly List<StudioColor> _filteredColors = new List<StudioColor>();
        private readonly List<StudioColorFamily> _filteredFamilies = new List<StudioColorFamily>();

        private IColorFinderOfficialColorsView _view;
        /// <summary>
        /// Starts hidden. It is also set back to true when the view reports it has closed, so
        /// IsHide stays in line with closes that the view starts itself.
        /// </summary>
        private bool _isHide = true;

        (string Search, bool ShowLegacy, StudioColorFamily Family) _filterConfig = ("", false, StudioColorFamily.All);

        public event System.Action onCheapestColorSelected;
        public event ColorFinder.ColorTileDelegate onColorSelected;

        public bool IsHide
        {
            get => _isHide;
            // Setting true closes the view; setting false opens it and creates it on first use.
            set
            {
                if (value)
                {
                    Close();
                }
                else
                {
                    Open();
                }
            }
        }

        public ColorFinderOfficialColorsController(IColorFinderOfficialColorsView.Factory viewFactory, IColorLibrary colorLibrary, ISelectionManager selectionManager)
        {
            _viewFactory = viewFactory;
            _colorLibrary = colorLibrary;
            _selectionManager = selectionManager;
        }

        /// <summary>
        /// Runs only once, from Open, while _view is null.
        /// </summary>
        private void Init()
        {
           _view = _viewFactory.Create();
            _view.OnClosed += () => _isHide = true;
            _view.OnSearchChanged += OnSearchChanged;
            _view.OnShowLegacyChanged += OnShowLegacyChanged;
            _view.OnColorFamilyChanged += OnColorFamilyChanged;
            _view.OnSearchConfirm += OnSearchConfirm;
            _view.OnColorSelected += OnColorSelected;

            // Any change in the selection manager clears the search box.
            EventDelegate.Add(_selectionManager.OnChanged, () => _view.SetSearch(""));

            _colors.AddRange(_colorLibrary.ColorFamilyDic[StudioColorFamily.All]);

            // Tiles for every color are added once. Later filter changes only pass the filtered
            // subset to ShowFiltered.
            AddColorsToView();
            ApplyFilter();
        }

        private void OnColorSelected(StudioColor selectedColor)
        {
            onColorSelected?.Invoke(new ColorTile(selectedColor.LDrawColorCode));
        }

        private void OnSearchConfirm()
        {
            // Confirming acts only when exactly one color matches; otherwise nothing happens and
            // the finder stays open.
            if (_filteredColors.Count != 1)
            {
                return;
            }
            OnColorSelected(_filteredColors[0]);
            Close();
        }

        private void OnColorFamilyChanged(StudioColorFamily family)
        {
            _filterConfig.Family = family;
            ApplyFilter();
        }

        private void OnShowLegacyChanged(bool showLegacy)
        {
            _filterConfig.ShowLegacy = showLegacy;
            ApplyFilter();
        }

        private void OnSearchChanged(string newSearch)
        {
            _filterConfig.Search = newSearch;
            // A new search resets the family to All, so a family chosen earlier does not silently
            // narrow the text results.
            _filterConfig.Family = StudioColorFamily.All;
            _view.SetSelectedCategoryWithoutNotify(StudioColorFamily.All);
            ApplyFilter();
        }

        private static bool IsTextSearchHit(StudioColor color, string search)
        {
            // The search is a case-insensitive substring match on name, category or LDD code. For
            // example, "21" matches LDD codes 21 and 121 as well as any name containing "21".
            if (color.ColorName.Contains(search, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (color.CategoryName.Contains(search, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (color.LDDColorCode.ToString().Contains(search, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// When doing a search, only sort by color code if the search
        /// was interpretable as an LDraw color code (i.e., could be parsed
        /// as an int).
        /// </summary>
        private IColorFinderOfficialColorsView.OrderType GetOrderTypeForCurrentFilter()
        {
            if (!string.IsNullOrEmpty(_filterConfig.Search))
            {
                // Example: the search "5" sorts by color code, "red" sorts by name, and an empty
                // search with a family chosen sorts by brightness.
                bool isSearchParseableAsInt = int.TryParse(_filterConfig.Search, out int _);
                return isSearchParseableAsInt ? IColorFinderOfficialColorsView.OrderType.ColorCode : IColorFinderOfficialColorsView.OrderType.Name;
            }
            else if (_filterConfig.Family != StudioColorFamily.All)
            {
                return IColorFinderOfficialColorsView.OrderType.Brightness;
            }
            return IColorFinderOfficialColorsView.OrderType.Name;
        }

        private void Open()
        {
            _isHide = false;
            if (_view == null)
            {
                // Init must run before Show, because it creates the view and subscribes to its
                // events.
                Init();
            }
            _view?.Show();
        }

        private void Close()
        {
            _isHide = true;
            _view?.Close();
        }

        /// <summary>
        /// Fills the filtered lists from the current filter and shows them. Colours hidden from the
        /// palette count as legacy. The family buttons offered are All plus the families of the
        /// colours that pass the search and legacy filters, so a family with no match is not shown.
        /// </summary>
        private void ApplyFilter()
        {
            _filteredColors.Clear();
            _filteredFamilies.Clear();
            _filteredFamilies.Add(StudioColorFamily.All);
            foreach (var color in _colors)
            {
                if (!_filterConfig.ShowLegacy && !color.IsShowOnColorPalette)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(_filterConfig.Search) && !IsTextSearchHit(color, _filterConfig.Search))
                {
                    continue;
                }
                foreach (var family in color.ColorFamilyList)
                {
                    if (!_filteredFamilies.Contains(family))
                    {
                        _filteredFamilies.Add(family);
                    }
                }
                // The family filter runs after the families are gathered, so choosing one family
                // does not remove the other family buttons.
                if (_filterConfig.Family != StudioColorFamily.All && !color.IsInColorFamily(_filterConfig.Family))
                {
                    continue;
                }
                _filteredColors.Add(color);
            }
            _view.ShowFiltered(_filteredColors, _filteredFamilies, GetOrderTypeForCurrentFilter());
        }

        private void AddColorsToView()
        {
            foreach (var c in _colors)
            {
                _view.AddColorTile(c);
            }
        }
    }
}

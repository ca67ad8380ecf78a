/*
 * Implements a UI Toolkit popup that shows official colors as clickable tiles, grouped into
 * foldouts by color type. It also offers a search field, a legacy toggle and color-family radio
 * buttons. The view holds no filtering logic: user input is raised as events, and a caller
 * supplies tiles through AddColorTile and visibility through ShowFiltered. It starts closed; Show
 * creates a shadow overlay and focuses the search field, while Close hides the view, disposes the
 * shadow and raises OnClosed. Three dictionaries link each color to its tile, each color type to
 * its foldout, and each foldout to its tiles so that foldouts with no visible tiles can be hidden.
 */
using PartnerTool.UI.Controls;
using Studio.DataModel.Info;
using Studio.Presentation.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Studio.UI;
using Studio.UI.Handler;
using Studio.View;
using Studio.View.Data;
using Studio.View.Manipulators;
using Studio.View.Overlay;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.Startup.UIInstallers
{
    /// <summary>
    /// The official colors view.
    /// </summary>
    public class ColorFinderOfficialColorsView
        : StudioViewBase, IColorFinderOfficialColorsView
    {
        /// <inheritdoc cref="IColorFinderOfficialColorsView.OnClosed" />
        public event Action OnClosed;
        
        /// <inheritdoc cref="IColorFinderOfficialColorsView.OnShowLegacyChanged" />
        public event Action<bool> OnShowLegacyChanged;
        
        /// <inheritdoc cref="IColorFinderOfficialColorsView.OnSearchConfirm" />
        public event Action OnSearchConfirm;
        
        /// <inheritdoc cref="IColorFinderOfficialColorsView.OnSearchChanged" />
        public event Action<string> OnSearchChanged;
        
        /// <inheritdoc cref="IColorFinderOfficialColorsView.OnColorFamilyChanged" />
        public event Action<StudioColorFamily> OnColorFamilyChanged;
        
        /// <inheritdoc cref="IColorFinderOfficialColorsView.OnColorSelected" />
        public event Action<StudioColor> OnColorSelected;

        /// <summary>
        /// Keys are the names of the radio buttons in the layout. The map both turns a selected
        /// button into a family and decides which buttons ShowFiltered hides.
        /// </summary>
        private static readonly Dictionary<string, StudioColorFamily> _colorFamilyMapping =
            new Dictionary<string, StudioColorFamily>
            {
                { "ColorFamilyAll", StudioColorFamily.All },
                { "ColorFamilyNeutral", StudioColorFamily.Neutral },
                { "ColorFamilyMagenta", StudioColorFamily.Magenta },
                { "ColorFamilyRed", StudioColorFamily.Red },
                { "ColorFamilyOrange", StudioColorFamily.Orange },
                { "ColorFamilyYellow", StudioColorFamily.Yellow },
                { "ColorFamilyGreen", StudioColorFamily.Green },
                { "ColorFamilyCyan", StudioColorFamily.Cyan },
                { "ColorFamilyBlue", StudioColorFamily.Blue },
                { "ColorFamilyViolet", StudioColorFamily.Violet },
            };

        /// <summary>
        /// Filled through Dictionary.Add, so adding the same color twice throws ArgumentException.
        /// </summary>
        private readonly Dictionary<StudioColor, ColorFinderColorTile> _colorTileDic
            = new Dictionary<StudioColor, ColorFinderColorTile>();

        private readonly Dictionary<ColorType, Foldout> _categoryFoldoutDic =
            new Dictionary<ColorType, Foldout>();

        /// <summary>
        /// Tracks each foldout's own tiles so ShowFiltered can test them without walking the visual
        /// tree.
        /// </summary>
        private readonly Dictionary<Foldout, List<ColorFinderColorTile>> _foldoutDic =
            new Dictionary<Foldout, List<ColorFinderColorTile>>();

        private readonly IOverlayShadowRoot _shadowRoot;

        private IOverlayShadow _shadow;

        /// <inheritdoc/>
        public ColorFinderOfficialColorsView(
            IViewRoot viewRoot,
            IScrollSettings scrollSettings,
            ITooltipService tooltipService,
            IOverlayShadowRoot shadowRoot)
            : base(viewRoot)
        {
            StudioTooltipManipulator legacyColorHoverHelpTooltip = new StudioTooltipManipulator(
                tooltipService,
                null,
                default,
                0.5f,
                false);

            VisualElement legacyTooltipElement = VisualElement.Q<VisualElement>("LegacyColorHoverHelp");
            legacyTooltipElement.AddManipulator(legacyColorHoverHelpTooltip);

            var scrollView = VisualElement.Q<ScrollView>("ColorsScrollView");
            // Mouse-wheel scroll size comes from the shared scroll settings.
            scrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            _shadowRoot = shadowRoot;
            BindUiEvents();

            // Closing here hides the view at construction and raises OnClosed. _shadow is still
            // null, so nothing is disposed.
            Close();
        }

        private void BindUiEvents()
        {
            Button closeButton = VisualElement.Q<Button>("CloseButton");
            closeButton.RegisterCallback<ClickEvent>(
                _ =>
                {
                    Close();
                });

            TextField searchField = VisualElement.Q<TextField>("SearchField");
            // Fires on every edit of the search text and also when SetSearch assigns a different
            // value.
            searchField.RegisterValueChangedCallback(
                evt =>
                {
                    OnSearchChanged?.Invoke(evt.newValue);
                });

            Toggle showLegacyToggle = VisualElement.Q<Toggle>("ShowLegacyToggle");
            showLegacyToggle.RegisterCallback<ChangeEvent<bool>>(
               evt =>
               {
                   OnShowLegacyChanged?.Invoke(evt.newValue);
               }
            );

            // Enter or keypad Enter confirms the search. StopPropagation keeps the key event from
            // reaching ancestor handlers.
            searchField.RegisterCallback<KeyDownEvent>(
                evt =>
                {
                    if (evt.keyCode == KeyCode.Return
                        || evt.keyCode == KeyCode.KeypadEnter)
                    {
                        OnSearchConfirm?.Invoke();
                        evt.StopPropagation();
                    }
                });

            RadioButtonGroup colorFamilyGroup = VisualElement.Q<RadioButtonGroup>("ColorFamily");
            colorFamilyGroup.RegisterValueChangedCallback(evt =>
            {
                // The index is range-checked, and the child must be a RadioButton whose name is in
                // the mapping. Otherwise no family event is raised.
                if (evt.newValue >= 0 && evt.newValue < colorFamilyGroup.childCount)
                {
                    RadioButton radioButton = colorFamilyGroup[evt.newValue] as RadioButton;
                    if (radioButton != null &&
                        _colorFamilyMapping.TryGetValue(radioButton.name, out var colorFamily))
                    {
                        OnColorFamilyChanged?.Invoke(colorFamily);
                    }
                }
            });
        }

        /// <inheritdoc cref="IColorFinderOfficialColorsView.SetSearch" />
        public void SetSearch(string search)
        {
            TextField searchField = VisualElement.Q<TextField>("SearchField");
            // Assigning value, unlike SetValueWithoutNotify, raises the change callback, so
            // OnSearchChanged fires when the text differs.
            searchField.value = search;
        }

        /// <inheritdoc cref="IColorFinderOfficialColorsView.SetSelectedCategoryWithoutNotify" />
        public void SetSelectedCategoryWithoutNotify(StudioColorFamily family)
        {
            RadioButtonGroup colorFamilyGroup = VisualElement.Q<RadioButtonGroup>("ColorFamily");
            // The enum's numeric value is used as the button index. This selects the right button
            // only when the group's child order matches StudioColorFamily's values, and it raises
            // no OnColorFamilyChanged.
            colorFamilyGroup.SetValueWithoutNotify((int)family);
        }

        /// <inheritdoc cref="IColorFinderOfficialColorsView.Close" />
        public override void Close()
        {
            VisualElement.style.display = DisplayStyle.None;
            // _shadow is null until the first Show, hence the null-conditional.
            _shadow?.Dispose();
            OnClosed?.Invoke();
        }

        /// <inheritdoc cref="IColorFinderOfficialColorsView.Show" />
        public void Show()
        {
            // Each Show creates a fresh shadow, which the next Close disposes.
            _shadow = _shadowRoot.Create(10000, "MyUniquePopUpShadow", false);
            VisualElement.style.display = DisplayStyle.Flex;
            VisualElement.Q<TextField>("SearchField").Focus();
        }

        /// <inheritdoc cref="IColorFinderOfficialColorsView.AddColorTile" />
        public void AddColorTile(StudioColor color)
        {
            ColorFinderColorTile element = new ColorFinderColorTile(color);

            _colorTileDic.Add(color, element);

            element.RegisterCallback<ClickEvent>(evt =>
            {
                // The lambda captures this tile's color, so each click reports the color the tile
                // was built for.
                OnColorSelected?.Invoke(color);
            });

            var colorType = color.ColorType;
            // The first color of a type creates that type's foldout, titled with the color's
            // CategoryName and appended to the scroll view. Foldouts therefore appear in the order
            // their types first arrive.
            if (!_categoryFoldoutDic.TryGetValue(colorType, out var colorFoldout))
            {
                colorFoldout = new Foldout();
                colorFoldout.text = color.CategoryName;
                colorFoldout.AddToClassList("color-material-foldout");
                VisualElement.Q<VisualElement>("ColorsScrollView").Add(colorFoldout);
                _categoryFoldoutDic.Add(colorType, colorFoldout);
                _foldoutDic.Add(colorFoldout, new List<ColorFinderColorTile>());
            }

            colorFoldout.Add(element);

            _foldoutDic[colorFoldout].Add(element);
        }

        /// <inheritdoc cref="IColorFinderOfficialColorsView.ShowFiltered" />
        public void ShowFiltered(List<StudioColor> filteredColors, List<StudioColorFamily> filteredFamilies,
            IColorFinderOfficialColorsView.OrderType orderType)
        {
            // Sorts the caller's list in place. An unknown order throws here, before any display
            // state changes.
            OrderColors(filteredColors, orderType);

            // Every tile is hidden first, so only colors in filteredColors end up visible. Colors
            // never added through AddColorTile are skipped.
            foreach (var (_, colorTile) in _colorTileDic)
            {
                colorTile.style.display = DisplayStyle.None;
            }

            var famlilyGroup = VisualElement.Q<RadioButtonGroup>("ColorFamily");
            foreach (VisualElement child in famlilyGroup.Children())
            {
                // The All button is never hidden. An empty filteredFamilies list shows every
                // family button; otherwise only the listed families remain visible.
                if (child is RadioButton colorFamilyRadioButton && child.name != "ColorFamilyAll")
                {
                    if (_colorFamilyMapping.TryGetValue(colorFamilyRadioButton.name, out var colorFamily))
                    {
                        colorFamilyRadioButton.style.display = filteredFamilies.Any()
                      && !filteredFamilies.Contains(colorFamily) ? DisplayStyle.None : DisplayStyle.Flex;
                    }
                }
            }

            foreach (var filteredColor in filteredColors)
            {
                if (_colorTileDic.TryGetValue(filteredColor, out ColorFinderColorTile colorTile))
                {
                    colorTile.style.display = DisplayStyle.Flex;
                    // BringToFront moves each tile to the end of its foldout, so after this loop
                    // the visible tiles sit in the sorted order.
                    colorTile.BringToFront();
                }
            }

            // A foldout is shown only if at least one of its tiles was made visible above.
            foreach (var (foldout, foldoutElements) in _foldoutDic)
            {
                bool containsVisibleColor =
                    foldoutElements.Any(c => c.style.display == DisplayStyle.Flex);
                foldout.style.display = containsVisibleColor ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        private static void OrderColors(List<StudioColor> colorList, IColorFinderOfficialColorsView.OrderType order)
        {
            switch (order)
            {
                case IColorFinderOfficialColorsView.OrderType.Brightness:

                    // List.Sort is not stable, so colors with equal keys may come out in any
                    // relative order.
                    colorList.Sort((a, b) => a.Brightness.CompareTo(b.Brightness));
                    break;

                case IColorFinderOfficialColorsView.OrderType.ColorCode:

                    colorList.Sort((a, b) => a.LDDColorCode.CompareTo(b.LDDColorCode));
                    break;

                case IColorFinderOfficialColorsView.OrderType.Name:

                    // string.Compare here is culture-sensitive and treats null names as less than
                    // any text.
                    colorList.Sort((a, b) => string.Compare(a.ColorName, b.ColorName));
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(order), order, "Unknown sorting order");
            }
        }
    }
}

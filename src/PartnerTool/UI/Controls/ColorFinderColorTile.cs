/*
 * A row-layout UI element that shows a colour swatch, its name and its LDD colour code for one
 * StudioColor. The constructor builds the swatch with a material overlay nested inside it,
 * followed by the name and code labels with placeholder text. SetColor fills the labels, paints
 * the swatch from the colour's RGB values and picks an overlay style from the colour's category.
 * The UXML factory lets layouts create tiles through the parameterless constructor and set the
 * colour later.
 */
using Studio.DataModel.Info;
using UnityEngine.UIElements;

namespace PartnerTool.UI.Controls
{
    public class ColorFinderColorTile : VisualElement
    {
        private readonly VisualElement _colorPreview;
        private readonly Label _colorNameLabel;
        private readonly Label _colorIdLabel;
        private readonly VisualElement _materialOverlay;
        
        /// <summary>
        /// Chains to the parameterless constructor so the child elements exist before SetColor uses
        /// them.
        /// </summary>
        public ColorFinderColorTile(StudioColor color) : this()
        {
            SetColor(color);
        }

        public ColorFinderColorTile()
        {
            style.flexDirection = FlexDirection.Row;
            style.alignItems = Align.Center;
            style.paddingTop = 2;
            style.paddingBottom = 2;
            _colorPreview = new VisualElement
            {
                name = "ColorPreview"
            };
            _colorPreview.AddToClassList("color-tile");
            _colorPreview.style.marginRight = 4;
            Add(_colorPreview);
            _materialOverlay = new VisualElement
            {
                name = "MaterialOverlay"
            };
            _materialOverlay.AddToClassList("color-tile-material-overlay");
            // The overlay is a child of the swatch, so its material styling sits on top of the
            // swatch colour.
            _colorPreview.Add(_materialOverlay);

            _colorNameLabel = new Label
            {
                name = "ColorName",
                text = "Color name"
            };
            _colorNameLabel.AddToClassList("label");
            _colorNameLabel.AddToClassList("label--body-small");
            // The name label grows and shrinks to fill the row and truncates with an ellipsis,
            // which keeps the code label visible at the end.
            _colorNameLabel.style.flexGrow = 1;
            _colorNameLabel.style.flexShrink = 1;
            _colorNameLabel.style.textOverflow = TextOverflow.Ellipsis;
            _colorNameLabel.style.overflow = Overflow.Hidden;
            Add(_colorNameLabel);

            _colorIdLabel = new Label
            {
                name = "ColorId"
            };
            _colorIdLabel.AddToClassList("label");
            _colorIdLabel.AddToClassList("label--body-small");
            _colorIdLabel.AddToClassList("label--bold");
            _colorIdLabel.text = "999";
            Add(_colorIdLabel);
        }

        public void SetColor(StudioColor color)
        {
            // Forces the tile visible, so a tile hidden through its display style reappears when
            // it is given a colour.
            style.display = DisplayStyle.Flex;
            _colorNameLabel.text = color.ColorName;
            _colorIdLabel.text = color.LDDColorCode.ToString();
            // Alpha is fixed at 1, so the swatch is always opaque; material kinds such as
            // transparent are shown by the overlay class.
            _colorPreview.style.backgroundColor =
                new UnityEngine.Color(
                    color.RGBValue[0], 
                    color.RGBValue[1], 
                    color.RGBValue[2], 
                    1.0f);
            
            var ussClassName = CategoryNameToUssClassName(color.CategoryName);
            if (!string.IsNullOrEmpty(ussClassName))
            {
                _materialOverlay.AddToClassList(ussClassName);
            }
            else
            {
                _materialOverlay.style.display = DisplayStyle.None;
            }
        }

        /// <summary>
        /// Category names must match exactly. Any unlisted category maps to an empty string, which
        /// hides the overlay.
        /// </summary>
        private static string CategoryNameToUssClassName(string categoryName) => categoryName switch
        {
            "Transparent Colors" => "color-tile-material-overlay-transparent",
            "Pearl Colors" => "color-tile-material-overlay-pearl",
            "Metallic Colors" => "color-tile-material-overlay-metallic",
            "Glitter Colors" => "color-tile-material-overlay-glitter",
            "Chrome Colors" => "color-tile-material-overlay-chrome",
            "Speckle Colors" => "color-tile-material-overlay-speckle",
            "Rubber Colors" => "color-tile-material-overlay-rubber",
            _ => ""
        };
        
        public new class UxmlFactory : UxmlFactory<ColorFinderColorTile, UxmlTraits>{}
    }
}

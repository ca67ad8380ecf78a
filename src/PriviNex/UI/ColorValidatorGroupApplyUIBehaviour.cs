/*
 * Drives a collapsible panel where the user picks one replacement color for a group and applies
 * it. SetColors fills the picker with candidate colors and takes the first as the target. Open
 * shows the compact layout, Expand shows the color finder, and Close hides the panel. Picking a
 * color updates the target and refreshes the layout, and DoApply raises OnApply so listeners can
 * read LDrawColorCode. Each layout change moves widget anchors, then asks the parent's children to
 * recompute theirs.
 */
using System.Collections.Generic;
using Studio.DataModel.Info;
using UnityEngine;

namespace PriviNex.UI
{
    public class ColorValidatorGroupApplyUIBehaviour : MonoBehaviour
    {
        [SerializeField] private UIWidget cvScrollView;
        [SerializeField] private UILabel infoLabel;

        [SerializeField] private StudioColorUIBehavior colorUI;
        [SerializeField] private ColorPickerUIBehaviour colorPickerUI;
        [SerializeField] private GameObject dstColorUI;
        [SerializeField] private GameObject colorFinder;
        [SerializeField] private GameObject applyButton;
        [SerializeField] private GameObject noCommonColors;
        [SerializeField] private UIWidget widget;

        /// <summary>
        /// Anchor offsets for the expanded, opened and closed layouts, passed as the absolute
        /// offset to Set.
        /// </summary>
        private const int k_ExpandedHeight = 312;
        private const int k_OpenedHeight = 82;
        private const int k_ClosedAnchor = 24;

        private StudioColor _targetColor;

        /// <summary>
        /// Only Open and Close assign this, so Expand does not change it.
        /// </summary>
        private UIState _state;

        public int LDrawColorCode { get { return _targetColor.LDrawColorCode; } }

        public event System.Action OnApply;

        // Use this for initialization
        private void Start()
        {
            // Replaces any serialized reference with the UIWidget on this same GameObject.
            widget = gameObject.GetComponent<UIWidget>();
            colorPickerUI.onColorSelected += ColorPickerUIOnColorSelected;
        }

        private void ColorPickerUIOnColorSelected(ColorTile colorTile)
        {
            // Looks up the full color for the tile's LDraw code, so the target and the swatch
            // match the library entry.
            _targetColor =
                global::Studio.Application.Services.IColorLibrary.Instance.GetStudioColorForLDrawCode(colorTile
                    .LDrawColorCode);
            colorUI.Color = _targetColor;
            UpdateUI();
        }

        public void Clear()
        {
            // Drops every OnApply subscriber, so handlers from an earlier use are not called.
            OnApply = null;
        }

        private void UpdateGroupApplyUI()
        {
            if (_state == UIState.Open)
            {
                // With no candidate colors, the apply controls are hidden and the no-common-colors
                // message is shown instead.
                if (colorPickerUI.IsEmpty)
                {
                    dstColorUI.gameObject.SetActive(false);
                    applyButton.SetActive(false);
                    noCommonColors.SetActive(true);
                }
                else
                {
                    dstColorUI.gameObject.SetActive(true);
                    applyButton.SetActive(true);
                    noCommonColors.SetActive(false);
                }
            }
        }

        private void UpdateUI()
        {
            // Nothing happens while closed, so a color selection then does not reopen the panel.
            if (_state == UIState.Open)
            {
                colorFinder.gameObject.SetActive(false);
                UpdateGroupApplyUI();
                // show the open button
                cvScrollView.bottomAnchor.Set(cvScrollView.transform.parent, 0, k_OpenedHeight);
                widget.topAnchor.Set(widget.transform.parent, 0, k_OpenedHeight);

                gameObject.SetActive(true);

                // The anchors changed above take effect only once widgets under the parent run
                // UpdateAnchors, and receivers are optional.
                base.transform.parent.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
            }
        }

        public void SetColors(List<StudioColor> colors)
        {
            // Set the initial colors.
            colorPickerUI.Clear();

            // For an empty list the picker stays cleared and the previous target is kept.
            if (colors.Count > 0)
            {
                _targetColor = colors[0];

                colorUI.Color = _targetColor;

                colorPickerUI.SetSuggestedColor(_targetColor.LDrawColorCode);

                colorPickerUI.Clear();
                foreach (var color in colors)
                {
                    colorPickerUI.AddColor(color);
                }
            }

            UpdateGroupApplyUI();
        }

        public void Open()
        {
            _state = UIState.Open;

            UpdateUI();
        }

        public void Expand()
        {
            colorFinder.gameObject.SetActive(true);
            applyButton.gameObject.SetActive(false);
            dstColorUI.gameObject.SetActive(false);

            cvScrollView.bottomAnchor.Set(cvScrollView.transform.parent, 0, k_ExpandedHeight + 1);
            widget.topAnchor.Set(widget.transform.parent, 0, k_ExpandedHeight);
            base.transform.parent.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }

        public void Close()
        {
            // Repeated calls return early, so the anchor is not reset and no second broadcast is
            // sent.
            if (_state == UIState.Closed) return;

            cvScrollView.bottomAnchor.Set(cvScrollView.transform.parent, 0, k_ClosedAnchor);

            gameObject.SetActive(false);
            _state = UIState.Closed;

            base.transform.parent.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }

        public void SetInfoText(int numColorsToReplace)
        {
            // For example, 3 gives "Replace (3) colors with".
            infoLabel.text = "Replace (" + numColorsToReplace.ToString() + ") colors with";
        }

        public void DoApply()
        {
            OnApply?.Invoke();
        }
    }
}

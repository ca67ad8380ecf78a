/*
 * Shows one row of the color-issue list for a group of parts held by a PartManipulator. The row
 * shows the part name, its current color, the chosen replacement color and a material icon, and
 * lets the user pick a replacement through the color picker or take the suggested one. Nothing
 * visible happens until SetManipulator binds the manipulator. From then on, UpdateUI rebuilds the
 * labels and lays out the sub-widgets for the current UIState, and the widget height follows that
 * layout. Changes go through SetState, which relayouts and then raises OnStateChanged. Selection,
 * grouping and apply requests are raised as events for the owning panel to act on.
 */
using System;
using System.Collections.Generic;
using PriviNex.PartUtils;
using Studio.Application.Services;
using Studio.DataModel.Info;
using UnityEngine;

namespace PriviNex.UI
{
    public class ColorValidatorPartUIBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Starts Closed. Color picks and UseSuggested set it to Open directly, skipping SetState,
        /// so locked is ignored and OnStateChanged is not raised for those changes.
        /// </summary>
        public UIState State { get; private set; } = UIState.Closed;


        [SerializeField] private GameObject applyButton;
        [SerializeField] private Color closedColor;
        [SerializeField] private UIWidget closedUI;
        [SerializeField] private ColorPickerUIBehaviour colorPickerUI;
        [SerializeField] private GameObject colorUI;
        [SerializeField] private StudioColorUIBehavior currentColorUI;
        [SerializeField] private GameObject delineator;
        [SerializeField] private UIWidget extendedUI;
        [SerializeField] private GameObject extendedUngroupButton;
        [SerializeField] private GameObject linkAlert;
        [SerializeField] private Color openedColor;
        [SerializeField] private UIWidget openedUI;
        [SerializeField] public UISprite partIcon;
        [SerializeField] public UISprite partMaterialIcon;
        [SerializeField] private UILabel partNameLabel;
        [SerializeField] public UISprite partSubIcon;
        [SerializeField] private StudioColorUIBehavior replaceWithColorUI;
        [SerializeField] private List<UIWidget> resizeChildren;
        [SerializeField] private UIEventListener searchListener;
        [SerializeField] private StudioColorMenuUIBehaviour studioColorMenuUI;
        [SerializeField] private GameObject ungroupButton;
        [SerializeField] public UIWidget widget;

        /// <summary>
        /// While true, SetState ignores every request, so Extend, Retract, Fold, Unfold and
        /// Collapse do nothing.
        /// </summary>
        public bool locked;
        private bool _inHover;

        public bool IsGroupRoot { get; set; } = false;

        public PartManipulator Manipulator { get; private set; }

        public event PartValidatorUIDelegate OnUpdated;
        public event PartValidatorUIDelegate OnSelected;
        public event PartValidatorUIDelegate OnDeselected;
        public event PartValidatorUIDelegate OnStateChanged;
        public event PartValidatorUIDelegate OnGroup;
        public event PartValidatorUIDelegate OnUngroup;
        public event PartValidatorUIDelegate OnApply;

        /// <summary>
        /// UpdateUI returns at once here if SetManipulator has not run yet. The row then shows
        /// content only after a later UpdateUI call.
        /// </summary>
        private void Start()
        {
            UpdateUI();

            // Picker selections and search submits are subscribed once, for the life of the row.
            colorPickerUI.onColorSelected += ColorPickerUIOnonColorSelected;
            searchListener.onSubmit += OnChangeSearchText;

            partNameLabel.useEllipsisText = true;
        }

        /// <summary>
        /// Takes the submitted label's text and hands it to the picker, which does its own
        /// filtering.
        /// </summary>
        private void OnChangeSearchText(GameObject label_go)
        {
            var searchText = label_go.GetComponent<UILabel>().text;
            colorPickerUI.SearchString = searchText;
        }

        /// <summary>
        /// Stores the tile's LDraw code as the destination color, opens the row and refreshes both
        /// the replacement swatch and the layout.
        /// </summary>
        private void ColorPickerUIOnonColorSelected(ColorTile colortile)
        {
            State                  = UIState.Open;
            Manipulator.DstColor = colortile.LDrawColorCode;
            UpdateReplaceWithColorUI();
            UpdateUI();
        }

        /// <summary>
        /// If the lookup returns null or the swatch is not assigned, the swatch keeps its previous
        /// color.
        /// </summary>
        private void UpdateReplaceWithColorUI()
        {
            var studioColor = IColorLibrary.Instance.GetStudioColorForLDrawCode(Manipulator.DstColor);
            if (replaceWithColorUI && studioColor != null)
                replaceWithColorUI.Color = studioColor;
        }

        /// <summary>
        /// Ending a hover that is not active does nothing.
        /// </summary>
        public void DoHoverEnd()
        {
            if (!_inHover)
                return;

            _inHover = false;
        }

        /// <summary>
        /// Repeated begin calls while already hovering do nothing.
        /// </summary>
        public void DoHoverBegin()
        {
            if (_inHover)
                return;

            _inHover = true;
        }

        /// <summary>
        /// Must run before UpdateUI or Update do any work. The first part's model feeds the color
        /// menu, and the current destination color becomes the picker's suggestion.
        /// </summary>
        public void SetManipulator(PartManipulator partManipulator)
        {
            Manipulator                  = partManipulator;
            var model            = Manipulator.FirstPart.Model;
            studioColorMenuUI.Model = model;

            colorPickerUI.SetSuggestedColor(Manipulator.DstColor);
            // Fills the picker with the part's available colors. If Info or its color list is
            // null, no colors are added here. Entries whose ColorId is 0 are skipped.
            if (partManipulator.Info?.AvailableColors != null)
                foreach (var colorInfo in partManipulator.Info.AvailableColors)
                {
                    if (colorInfo.ColorId == 0)
                        continue;

                    colorPickerUI.AddColor(colorInfo);
                }
        }

        /// <summary>
        /// Picks the material overlay sprite from the first part's color category. The match is an
        /// exact, case-sensitive string comparison. Any category not listed hides the overlay.
        /// Example: a color in "Speckle Colors" with ColorCode 133 gets "Material_Speckle_Gold".
        /// </summary>
        private void UpdateBrickIcon()
        {
            if (Manipulator == null)
                return;

            var repPart = Manipulator.FirstPart;
            partIcon.color    = repPart.Color;
            partSubIcon.color = repPart.Color;

            if (partMaterialIcon)
            {
                var studioColor = repPart.LDrawColor;
                if (repPart.LDrawColor.CategoryName.Equals("Transparent Colors"))
                {
                    partMaterialIcon.enabled    = true;
                    partMaterialIcon.spriteName = "Material_Trans";
                }
                else if (studioColor.CategoryName.Equals("Glitter Colors"))
                {
                    partMaterialIcon.enabled    = true;
                    partMaterialIcon.spriteName = "Material_Glitter";
                }
                else if (studioColor.CategoryName.Equals("Chrome Colors"))
                {
                    partMaterialIcon.enabled    = true;
                    partMaterialIcon.spriteName = "Material_Chrome";
                }
                else if (studioColor.CategoryName.Equals("Metallic Colors"))
                {
                    partMaterialIcon.enabled    = true;
                    partMaterialIcon.spriteName = "Material_Metallic";
                }
                else if (studioColor.CategoryName.Equals("Pearl Colors"))
                {
                    partMaterialIcon.enabled    = true;
                    partMaterialIcon.spriteName = "Material_Pearl";
                }
                else if (studioColor.CategoryName.Equals("Rubber Colors"))
                {
                    partMaterialIcon.enabled    = true;
                    partMaterialIcon.spriteName = "Material_Rubber";
                }
                else if (studioColor.CategoryName.Equals("Speckle Colors"))
                {
                    partMaterialIcon.enabled = true;
                    // Within the speckle category, two specific color codes pick their own
                    // sprites, and every other code falls back to the plain speckle sprite.
                    if (repPart.ColorCode == 133)
                        partMaterialIcon.spriteName = "Material_Speckle_Gold";
                    else if (repPart.ColorCode == 75)
                        partMaterialIcon.spriteName = "Material_Speckle_Copper";
                    else
                        partMaterialIcon.spriteName = "Material_Speckle";
                }
                else
                    partMaterialIcon.enabled = false;
            }
        }

        /// <summary>
        /// Only the row's text is lowercased here, so the caller must pass lowercase text for a
        /// case-insensitive match. A match can hit the name label (model name, description and
        /// count) or the current color's string. An empty string matches every row.
        /// </summary>
        public bool Search(string searchText)
        {
            if (partNameLabel.text.ToLower().Contains(searchText))
                return true;

            if (currentColorUI.ColorStr.ToLower().Contains(searchText))
                return true;

            return false;
        }

        void Group()
        {
            OnGroup?.Invoke(this);
        }

        void Ungroup()
        {
            OnUngroup?.Invoke(this);
        }

        public void UseSuggested()
        {
            State                  = UIState.Open;
            Manipulator.DstColor = Manipulator.SuggestedColor;
            UpdateReplaceWithColorUI();
            UpdateUI();
        }

        /// <summary>
        /// Counts parts, not distinct kinds: Count 3 returns true and Count 1 returns false.
        /// </summary>
        bool HasUniqueParts()
        {
            if (Manipulator.Count > 1)
                return true;
                
            return false;
        }

        /// <summary>
        /// Each frame while Open, it forces the opened panel active again. Other states are left to
        /// UpdateUI.
        /// </summary>
        private void Update()
        {
            if (Manipulator == null)
                return;

            if (State == UIState.Open)
                openedUI.gameObject.SetActive(true);
        }

        /// <summary>
        /// The group or ungroup handler runs synchronously before UpdateUI, so any grouping change
        /// it makes is already visible when the button labels are rebuilt.
        /// </summary>
        public void ToggleGroup()
        {
            if (Manipulator.IsGroup)
                Ungroup();
            else
                Group();
            UpdateUI();
        }

        public void UpdateUI()
        {
            if (Manipulator == null)
                return;

            // The first part stands for the whole group. Its PartInfo description is used when
            // present, and otherwise the model's own description.
            var firstPart = Manipulator.FirstPart;
            var info = firstPart.Model.PartInfo;
            var description = info == null ? firstPart.Model.Description : info.Description;

            string partName;
            // With more than one part, the count is appended, for example "(4)". Setting
            // ellipsisText keeps " (4)" visible when the label is truncated.
            if (Manipulator.Count > 1)
            {
                partName = $"{Manipulator.ModelName} {description} ({Manipulator.Count})";
                partNameLabel.ellipsisText = $" ({Manipulator.Count})";
            }
            else
            {
                partName = $"{Manipulator.ModelName} {description}";
                partNameLabel.ellipsisText = "";
            }

            partNameLabel.text = partName;

            // The current swatch shows the source color, while the replacement swatch shows the
            // destination color.
            var studioColor = IColorLibrary.Instance.GetStudioColorForLDrawCode(Manipulator.SrcColor);
            if (currentColorUI)
                currentColorUI.Color = studioColor;

            UpdateReplaceWithColorUI();

            // All layout work and the OnUpdated event happen only when the widget is assigned.
            if ((bool)widget)
            {
                // The row is activated on every call. Only the Collapsed branch below hides it
                // again.
                gameObject.SetActive(true);
                linkAlert.SetActive(false);
                if (State == UIState.Open)
                {
                    closedUI.gameObject.SetActive(false);
                    extendedUI.gameObject.SetActive(false);
                    colorUI.gameObject.SetActive(true);
                    delineator.SetActive(true);
                    partNameLabel.color = openedColor;
                    // The button label offers "Ungroup" for a group and "Group" otherwise. A group
                    // whose manipulator holds a single part shows the link alert instead of the
                    // button.
                    var label = ungroupButton.GetComponentInChildren<UILabel>();
                    if (label)
                    {
                        if (Manipulator.IsGroup)
                        {
                            label.text = "Ungroup issue";
                            if (!Manipulator.IsGroup)
                            {
                                ungroupButton.SetActive(false);
                            }
                            else if (!HasUniqueParts())
                            {
                                linkAlert.SetActive(true);
                                ungroupButton.SetActive(false);
                            }
                            else
                            {
                                ungroupButton.SetActive(true);
                            }
                        }
                        else
                        {
                            label.text = "Group issue";
                            ungroupButton.SetActive(true);
                        }
                    }

                    applyButton.SetActive(true);
                    replaceWithColorUI.CloseColorFinder();
                    // Matches the opened panel's width to the row, then sizes the row to the
                    // opened panel's height.
                    openedUI.width = widget.width;
                    widget.height  = openedUI.height;
                }
                else if (State == UIState.Closed)
                {
                    partNameLabel.color = closedColor;
                    openedUI.gameObject.SetActive(false);
                    extendedUI.gameObject.SetActive(false);
                    closedUI.gameObject.SetActive(true);
                    widget.height = closedUI.height;
                }
                else if (State == UIState.Extended)
                {
                    colorUI.gameObject.SetActive(false);
                    ungroupButton.SetActive(false);
                    applyButton.SetActive(false);
                    delineator.SetActive(false);

                    var label = extendedUngroupButton.GetComponentInChildren<UILabel>();
                    if (label)
                    {
                        if (Manipulator.IsGroup)
                            label.text = "Ungroup issue";
                        else
                            label.text = "Group issue";
                    }

                    extendedUI.gameObject.SetActive(true);
                    widget.height = extendedUI.height;
                }
                else if (State == UIState.Collapsed)
                {
                    widget.height = 0;
                    gameObject.SetActive(false);
                }

                // Stretches the row to the parent's full width, with relative anchors 0 to 1 and
                // no offsets.
                widget.leftAnchor.relative   = 0;
                widget.rightAnchor.relative  = 1;
                widget.leftAnchor.absolute   = 0;
                widget.rightAnchor.absolute  = 0;

                UpdateBrickIcon();
                // Child widgets are stretched to the row width and re-anchored after every layout.
                foreach (var resizeChild in resizeChildren)
                {
                    resizeChild.width = widget.width;
                    resizeChild.UpdateAnchors();
                }

                OnUpdated?.Invoke(this);
            }
        }

        /// <summary>
        /// Same width pass as the end of UpdateUI, but it resets anchors fully. The panel calls it
        /// when its own width changes.
        /// </summary>
        public void Size()
        {
            foreach (var resizeChild in resizeChildren)
            {
                resizeChild.width = widget.width;
                resizeChild.ResetAndUpdateAnchors();
            }
        }

        /// <summary>
        /// The relayout happens before OnStateChanged, so listeners see the new height. Requests
        /// for the current state are ignored, so the event fires only on a real change.
        /// </summary>
        public void SetState(UIState uiState)
        {
            if (locked)
                return;

            if (State == uiState)
                return;

            State = uiState;
            UpdateUI();
            OnStateChanged?.Invoke(this);
        }

        public void Extend()
        {
            SetState(UIState.Extended);
        }

        public void Retract()
        {
            SetState(UIState.Open);
        }

        /// <summary>
        /// A collapsed row (hidden by search or after Apply) stays collapsed.
        /// </summary>
        public void Unfold()
        {
            if (State != UIState.Collapsed)
                SetState(UIState.Open);
        }

        /// <summary>
        /// Same collapsed guard as Unfold, moving to Closed instead.
        /// </summary>
        public void Fold()
        {
            if (State != UIState.Collapsed)
                SetState(UIState.Closed);
        }

        /// <summary>
        /// Opens the row first, then tells the panel, which handles single, Command and Shift
        /// selection.
        /// </summary>
        public void DoSelect()
        {
            Unfold();
            OnSelected?.Invoke(this);
        }

        public void DoDeselect()
        {
            Fold();
            OnDeselected?.Invoke(this);
        }

        public void Collapse()
        {
            SetState(UIState.Collapsed);
        }

        /// <summary>
        /// Only reactivates the GameObject. State is unchanged, so a later UpdateUI in the
        /// Collapsed state hides it again.
        /// </summary>
        public void Uncollapse()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The row is collapsed before OnApply, whose handler recolors the parts to DstColor. If
        /// the row is locked, the collapse is skipped but the event still fires.
        /// </summary>
        public void Apply()
        {
            Collapse();
            OnApply?.Invoke(this);
        }


        /// <summary>
        /// Instantiate returns null under `as GameObject` when orig is a component rather than a
        /// GameObject, and this method then returns null. Local scale is reset to 1 under the new
        /// parent.
        /// </summary>
        public static ColorValidatorPartUIBehaviour Create(UnityEngine.Object orig, Vector3 pos, Quaternion rot,
            Transform parent)
        {
            var go = Instantiate(orig, pos, rot, parent) as GameObject;
            if (!go)
                return null;

            go.transform.localScale = Vector3.one;
            return go.GetComponent<ColorValidatorPartUIBehaviour>();
        }
    }
}

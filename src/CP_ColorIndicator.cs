/*
 * Shows the current color as a tile, a name label and a material badge. Selection changes,
 * PrimitivesColorChangedSignal and updateColor only set a dirty flag. Update handles that flag
 * once per frame. With nothing selected it shows the selected-color service's color. When every
 * counted selected part shares one code it shows that code. Otherwise it shows "Multiple Colors".
 * CurrentColorChangedSignal calls setColor directly. Start looks up child widgets and resolves
 * services from the ProjectContext container. OnDestroy detaches the handlers.
 */
using System.Collections.Generic;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Studio.Application.Configuration;
using Studio.Application.Services;
using Studio.Application.Signals;
using UnityEngine;
using Zenject;
using StudioModel = Studio.DataModel;

/// <summary>
/// Color indicator
/// </summary>
public class CP_ColorIndicator : MonoBehaviour
{
    public delegate void VoidDelegate();

    /// <summary>
    /// Set in Start, so it holds the most recently started indicator. The favorites panel reads
    /// CurrentColorCode through it.
    /// </summary>
    public static CP_ColorIndicator Current;
    public VoidDelegate onClicked;

    // widgets
    private UISprite sprite_Tile;
    private UISprite sprite_Background;
    private UILabel label;
    private GameObject material_GO;
    
    private SignalBus _signalBus;

    /// <summary>
    /// Write-only. Values written before Start are dropped, because the background sprite is looked
    /// up there.
    /// </summary>
    public string BackGroundSpriteName
    {
        set
        {
            if (sprite_Background != null)
            {
                sprite_Background.spriteName = value;
            }
        }
    }

    /// <summary>
    /// Changed only by setColor, and only for codes the library knows. It keeps its last value
    /// while "Multiple Colors" is shown.
    /// </summary>
    private int currentColorCode = 0;
    public int CurrentColorCode
    {
        get
        {
            return currentColorCode;
        }
    }

    private IFeatureFlags _featureFlags;
    private ISelectedColorService _selectedColorService;

    /// <summary>
    /// OnClick Event
    /// </summary>
    private void OnClick()
    {
        if (onClicked != null)
        {
            onClicked.Invoke();
        }
    }

    #region MonoBehaviour Methods

    void Start()
    {
        // The ColorTile/Color, ColorTile/Material and Label children must exist, or these lookups
        // throw.
        sprite_Tile = transform.Find("ColorTile").Find ("Color").GetComponent<UISprite>();
        sprite_Background = transform.GetComponent<UISprite>();
        label = transform.Find("Label").GetComponent<UILabel>();
        material_GO = transform.Find("ColorTile").Find("Material").gameObject;

        EventDelegate.Add(SelectionManager.Instance.onChanged, OnSelectionChanged);
        _signalBus = ProjectContext.Instance.Container.Resolve<SignalBus>();
        _signalBus.Subscribe<PrimitivesColorChangedSignal>(HandlePrimitivesColorChanged);
        _signalBus.Subscribe<CurrentColorChangedSignal>(OnSelectColor);

        _featureFlags = ProjectContext.Instance.Container.Resolve<IFeatureFlags>();
        _selectedColorService = ProjectContext.Instance.Container.Resolve<ISelectedColorService>();
        Current = this;
    }

    private void OnDestroy()
    {
        EventDelegate.Remove(SelectionManager.Instance.onChanged, OnSelectionChanged);
        _signalBus?.TryUnsubscribe<PrimitivesColorChangedSignal>(HandlePrimitivesColorChanged);
        _signalBus?.TryUnsubscribe<CurrentColorChangedSignal>(OnSelectColor);
    }

    private void HandlePrimitivesColorChanged()
    {
        mIsNeedToUpdateIndicator = true;
    }

    public void updateColor()
    {
        mIsNeedToUpdateIndicator = true;
    }

    private void OnSelectionChanged()
    {
        mIsNeedToUpdateIndicator = true;
    }

    private void OnSelectColor(CurrentColorChangedSignal currentColorChangeSignal)
    {
        setColor(currentColorChangeSignal.LDrawColorCode);
    }

    public void setColor(int colorCode)
    {
        // Returns early for unknown codes, so the tile, the label and CurrentColorCode all keep
        // their previous values.
        var color = IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        if (color == null)
        {
            return;
        }

        currentColorCode = colorCode;
        sprite_Tile.color = IColorLibrary.Instance.GetColorForLDrawCode (colorCode);

        // With SAI on, the label becomes the name plus an id in parentheses. With Blx4Interop also
        // on, that id is LDDColorCode; otherwise it is BLColorID. With SAI off, the label is the
        // name only.
        if (_featureFlags.GetFlag(OptionalFeature.SAI))
        {
            var studioColor = IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
            if (_featureFlags.GetFlag(OptionalFeature.Blx4Interop))
            {
                label.text = $"{studioColor.ColorName} ({studioColor.LDDColorCode})";
            }
            else
            {
                label.text = $"{studioColor.ColorName} ({studioColor.BLColorID})";
            }
        }
        else
        {
        label.text = IColorLibrary.Instance.GetStudioColorForLDrawCode (colorCode).ColorName;
        }

        // This also marks the indicator dirty. So if a CurrentColorChangedSignal arrives while
        // parts are selected, the next Update replaces it with the selection's color.
        mIsNeedToUpdateIndicator = true;
    }

    /// <summary>
    /// Starts true, so the first Update fills the indicator.
    /// </summary>
    private bool mIsNeedToUpdateIndicator = true;

    /// <summary>
    /// Update the indicator if some updates occur
    /// </summary>
    private void Update()
    {
        if (mIsNeedToUpdateIndicator)
        {
            mIsNeedToUpdateIndicator = false;
            if (SelectionManager.Instance.SelectingCount == 0)
            {
                setColor(_selectedColorService.SelectedLDrawColor);
                updateMaterial(_selectedColorService.SelectedLDrawColor);
                return;
            }
            // else

            int colorCode = -1;
            // The loop uses -1 for "no part counted yet" and -2 for "colors differ", and skips
            // parts inside user-level submodels. For example, colors 4 and 4 leave 4, while 4 then
            // 1 gives -2 and stops.
            foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
            {
                if (part.Model != null && part.Model.IsUserLevelSubModel == true)
                    continue;

                if (colorCode == -1)
                {
                    colorCode = part.ColorCode;
                    continue;
                }
                if (colorCode != part.ColorCode) // if there is a part whose color is different
                {
                    colorCode = -2;
                    break;
                }
            } // check color of all selections
            if (colorCode == -1) // there is no part to check
            {
                // Reached when every selected part was skipped as a submodel part.
                setColor(_selectedColorService.SelectedLDrawColor);
            }
            else if (colorCode == -2)
            {
                // Paints the tile with code 0's color, but CurrentColorCode keeps its last value.
                sprite_Tile.color = IColorLibrary.Instance.GetColorForLDrawCode(0);
                label.text = "Multiple Colors";
            }
            else
            {
                setColor(colorCode);
            }


            // Passing -1 or -2 hides the badge, even after the selected color was shown in the -1
            // case.
            updateMaterial(colorCode);
        }
    }

    private void updateMaterial(int colorCode)
    {
        if (material_GO == null)
        {
            return;
        }
        // Negative codes are the "none" and "mixed" markers from Update.
        if (colorCode < 0)
        {
            material_GO.SetActive(false);
            return;
        }
        StudioModel.Info.StudioColor sc = IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        if (sc == null)
        {
            material_GO.SetActive(false);
            return;
        }

        if (material_GO != null)
        {
            // Same category-to-sprite mapping as ColorTile.MaterialSpriteName. Two specific
            // speckle codes pick their own variants, and any other category hides the badge.
            if (sc.CategoryName.Equals("Transparent Colors"))
            {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = "Material_Trans";
            }
            else if (sc.CategoryName.Equals("Glitter Colors"))
            {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = "Material_Glitter";
            }
            else if (sc.CategoryName.Equals("Chrome Colors"))
            {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = "Material_Chrome";
            }
            else if (sc.CategoryName.Equals("Metallic Colors"))
            {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = "Material_Metallic";
            }
            else if (sc.CategoryName.Equals("Pearl Colors"))
            {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = "Material_Pearl";
            }
            else if (sc.CategoryName.Equals("Rubber Colors"))
            {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = "Material_Rubber";
            }
            else if (sc.CategoryName.Equals("Speckle Colors"))
            {
                material_GO.SetActive(true);
                if (colorCode == 133)
                {
                    material_GO.GetComponent<UISprite>().spriteName = "Material_Speckle_Gold";
                }
                else if (colorCode == 75)
                {
                    material_GO.GetComponent<UISprite>().spriteName = "Material_Speckle_Copper";
                }
                else
                {
                    material_GO.GetComponent<UISprite>().spriteName = "Material_Speckle";
                }
            }
            else
            {
                material_GO.SetActive(false);
            }
        }
    }
    #endregion
}

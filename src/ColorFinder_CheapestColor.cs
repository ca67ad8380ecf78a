/*
 * Shows the cheapest color for the selected bricks and can apply it to them. Start subscribes to
 * selection changes and the apply button and computes the result once. A selection change only
 * sets a dirty flag, and Update or an apply click does the recompute. The result is cached as a
 * map from part to color code, and the tile shows one color's name, "Multiple Colors", or "Color
 * not available". Zenject supplies both services through Init.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Zenject;

using Script.Services;
using Studio.Application.Services;

public class ColorFinder_CheapestColor : MonoBehaviour
{
    #region fields

    private const int k_LDrawColorCodeForMultipleColor = 0;
    private const int k_LDrawColorCodeForNotAvailable = 0;
    private const string k_MultipleColorString = "Multiple Colors";
    private const string k_ColorNotAvailableString = "Color not available";

    [SerializeField]
    private ColorTile _colorTile;
    
    [SerializeField]
    private BoxCollider _clickableAreaCollider;

    [SerializeField]
    private SBButton _applyButton;

    [SerializeField]
    private GameObject _colorNotAvailableIcon;

    private ICheapestColorBrickService _cheapestColorBrickService;
    
    private IColorLibrary _colorLibrary;

    /// <summary>
    /// Set by selection changes and cleared at the start of UpdateCheapestColorInfo.
    /// </summary>
    private bool IsNeedToUpdateColorTile { get; set; } = false;

    /// <summary>
    /// Cheapest color code for each selected part; null or empty means no color is available.
    /// </summary>
    private Dictionary<LDrawPart, int> _cachedCheapestColorInfo = null;

    #endregion

    #region event handler

    public event System.Action onClickApply;

    #endregion

    
    void Start()
    {
        SubscribeEvent();
        UpdateCheapestColorInfo();
    }

    private void SubscribeEvent()
    {
        EventDelegate.Add(SelectionManager.Instance.onChanged, HandleSelectedBrickChanged);
        EventDelegate.Add(_applyButton.onClick, HandleOnClickApplyButton);
    }

    private void UnsubscribeEvent()
    {
        EventDelegate.Remove(SelectionManager.Instance.onChanged, HandleSelectedBrickChanged);
    }

    void Update()
    {
        if (IsNeedToUpdateColorTile)
        {
            UpdateCheapestColorInfo();
        }
    }

    private void OnDestroy()
    {
        UnsubscribeEvent();
    }

    /// Event Handler 
    private void HandleSelectedBrickChanged()
    {
        // Defers the work to Update, so several selection changes in one frame cost one query.
        IsNeedToUpdateColorTile = true;
    }

    private void HandleOnClickApplyButton()
    {
        // Recomputes first, so a selection changed this frame is not applied with a stale map.
        if (IsNeedToUpdateColorTile)
        {
            UpdateCheapestColorInfo();
        }

        _cheapestColorBrickService.ChangeBricksToCheapestColor(_cachedCheapestColorInfo);
        // Raised after the bricks have been changed.
        onClickApply?.Invoke();
    }
    
    private void UpdateCheapestColorInfo()
    {
        IsNeedToUpdateColorTile = false;
        _cachedCheapestColorInfo = _cheapestColorBrickService.GetCheapestColorForBricks(SelectionManager.Instance.SelectingList);
        UpdateUIComponents();
    }

    private void UpdateUIComponents()
    {
        if (_cachedCheapestColorInfo == null || _cachedCheapestColorInfo.Count == 0)
        {
            _colorTile.LDrawColorCode = k_LDrawColorCodeForNotAvailable;
            _colorTile.SetColorLabelText(k_ColorNotAvailableString);
            // With no result, the tile stops taking clicks and shows the not-available icon.
            _clickableAreaCollider.enabled = false;
            _colorNotAvailableIcon.SetActive(true);
            return;
        }

        // Disable 済みのカラーを有効化する。
        _clickableAreaCollider.enabled = true;
        _colorNotAvailableIcon.SetActive(false);
        // Resets the apply button's state whenever a result exists.
        _applyButton.SetState(SBButtonColor.State.Normal, false);

        // Distinct codes over all parts; e.g. {A:5, B:5} gives one code and shows its name, while
        // {A:5, B:4} gives two codes and shows "Multiple Colors".
        IEnumerable<int> allColorCode = _cachedCheapestColorInfo.Values.Distinct();
        
        if (allColorCode.Count() == 1)
        {
            int uniqueColorCode = allColorCode.First();
            _colorTile.LDrawColorCode = uniqueColorCode;
            _colorTile.SetColorLabelText(_colorLibrary.GetStudioColorForLDrawCode(uniqueColorCode).ColorName);
        }
        else
        {
            _colorTile.LDrawColorCode = k_LDrawColorCodeForMultipleColor;
            _colorTile.SetColorLabelText(k_MultipleColorString);
        }
    }

    #region DI 

    /// <summary>
    /// Called by Zenject injection; Start and the handlers rely on both services having been set.
    /// </summary>
    [Inject]
    public void Init(
        ICheapestColorBrickService cheapestColorBrickService,
        IColorLibrary colorLibrary
    )
    {
        _cheapestColorBrickService = cheapestColorBrickService;
        _colorLibrary = colorLibrary;
    }

    #endregion
}

/*
 * Fills the submenus of two menu items, one for adding to a palette and one for adding all pinned
 * bricks to a palette, from the injected palette database. Zenject's Init must set the database
 * before Start runs, because Start reads it straight away. Each submenu gets the user's own
 * palettes in database order, then a separator, then a "New Palette..." entry. Both menus are
 * initialised only after their lists are complete.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class PopUpForRecentlyUsedBricksWidget : MonoBehaviour
{
    #region Fields

    [SerializeField] SBMenuItem_Style4 _addToPaletteMenuItem;
    [SerializeField] SBMenuItem_Style4 _addAllPinnedToPaletteMenuItem;

    PaletteDataBase _paletteDataBase;

    #endregion // Fields

    #region Unity LifeCycle
    
    void Start()
    {
        // Built-in palettes that neither submenu should offer; the set is only read, so both
        // submenus share it.
        var alreadyAddedPalettes = new HashSet<BrickPalette>();

        alreadyAddedPalettes.Add(_paletteDataBase.MainPalette);
        alreadyAddedPalettes.Add(_paletteDataBase.Recent);
        alreadyAddedPalettes.Add(_paletteDataBase.NewParts);

        //Add to palette
        AddCustomPaletteMenuItems(_addToPaletteMenuItem, alreadyAddedPalettes);
        AddSeparatorMenuItem(_addToPaletteMenuItem);
        AddNewPaletteMenuItem(_addToPaletteMenuItem);
        
        //Add add all pinned bricks to palette palette
        AddCustomPaletteMenuItems(_addAllPinnedToPaletteMenuItem, alreadyAddedPalettes);
        AddSeparatorMenuItem(_addAllPinnedToPaletteMenuItem);
        AddNewPaletteMenuItem(_addAllPinnedToPaletteMenuItem);
        
        _addToPaletteMenuItem.init();
        _addAllPinnedToPaletteMenuItem.init();
    }

    /// <param name="excludedPalettesSet">Palettes that won't be included</param>
    void AddCustomPaletteMenuItems(SBMenuItem_Style4 parentMenuItem, HashSet<BrickPalette> excludedPalettesSet)
    {
        //Go through palettes that coms from palette database
        foreach (var palette in _paletteDataBase.Palettes)
        {
            // A palette is listed only if it is outside the set and none of its four kind flags is
            // true.
            if (!excludedPalettesSet.Contains(palette) && 
                !palette.IsCategory &&
                !palette.IsAContestPalette &&
                !palette.IsASubmodelPalette &&
                !palette.IsMyCollectionPalette )
            {
                var newMenuItemInfo = new SBMenuItemInfo(palette.Name, false, false);
                parentMenuItem.subItems.Add(newMenuItemInfo);
            }
        }
    }

    void AddSeparatorMenuItem(SBMenuItem_Style4 parentMenuItem)
    {
        // An empty label with the second flag set marks this entry as the separator.
        var separatorMenu = new SBMenuItemInfo("", true, false);
        parentMenuItem.subItems.Add(separatorMenu);
    }

    void AddNewPaletteMenuItem(SBMenuItem_Style4 parentMenuItem)
    {
        // This is the only entry given a Value here; the palette entries carry just a name.
        var newPaletteMenu = new SBMenuItemInfo("New Palette...", false, true);
        newPaletteMenu.Value = "New Palette...";
        parentMenuItem.subItems.Add(newPaletteMenu);
    }
    
    #endregion // Unity LifeCycle

    #region Injections

    /// <summary>
    /// Zenject calls this to supply the database that Start needs.
    /// </summary>
    [Inject]
    public void Init(PaletteDataBase paletteDataBase)
    {
        _paletteDataBase = paletteDataBase;
    }

    #endregion // Injections
}

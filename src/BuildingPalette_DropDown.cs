/*
 * Shows a label with the active building palette's name and a popup list of palettes, grouped by
 * separators and ending with "+ Add Palette..." and "Config..." actions. Start resolves the panel
 * interface and subscribes to menu selection, database changes (which rebuild the list) and
 * active-palette changes (which refresh the label). OnDestroy removes those subscriptions. Picking
 * a palette entry sets it on the panel, while the two action entries open the new-palette window
 * or the config window.
 */
using UnityEngine;
using System;
using Services;
using Studio.Application.Configuration;


public class BuildingPalette_DropDown : MonoBehaviour
{
    private IBuildingPalettePanel _buildingPalettePanel;

    /// <summary>
    /// Set in the Inspector to an object that carries an IBuildingPalettePanel component; Start
    /// resolves it.
    /// </summary>
    public MonoBehaviour BuildingPalettePanelInstance; // Inspector
    public UILabel m_Label;               // Inspector
    public SBPopupListRoot m_popupListRoot;
    private IFeatureFlags _featureFlags;

    /// <summary>
    /// メニュー項目を選択された時のコールバック.
    /// </summary>
    /// <param name="item">Selected item.</param>
    void OnSelectMenuItem(SBMenuItem item)
    {
        // The action entries are told apart by having no data and matching the exact text added in
        // initList.
        if (item.mData == null && item.OriginalText.Equals("Config..."))
        {
            BuildingPalette_Config.Instantiate();
        }
        else if (item.mData == null && item.OriginalText.Equals("+ Add Palette..."))
        {
            // The search starts at "Custom Palette 1". Example: with 1 and 2 taken, the name
            // becomes "Custom Palette 3".
            string defaultName = "Custom Palette 1";

            int tailNumber = 2;
            while (!PaletteDataBase.Instance.IsNewPaletteName(defaultName))
            {
                defaultName = "Custom Palette " + (tailNumber++);
            }

            var window =
                CreateNewPaletteWindow.Instantiate("Name", "Create New Palette", defaultName);

            // The window checks typed names with the same uniqueness test.
            window.textChecker = PaletteDataBase.Instance.IsNewPaletteName;
            window.onSubmit += delegate(string newName, CreateNewPaletteWindow.PaletteTypeT type)
            {
                BrickPalette  brickPalette = PaletteDataBase.Instance.CreateNewPalette(newName);

                if (type == CreateNewPaletteWindow.PaletteTypeT.Submodel)
                {
                    // Submodel palettes are flagged and marked as having no coloured bricks, which
                    // puts them in initList's submodel group.
                    brickPalette.IsASubmodelPalette = true;
                    brickPalette.IsHavingColoredBricks = false;
                }

                // 追加したパレットに切り替え
                _buildingPalettePanel.BrickPaletteInstance = brickPalette;
            };
        }
        else
        {
            // Separators carry the panel's current palette as their data, so picking one is not a
            // change here. A value that isn't a BrickPalette becomes null through `as`.
            if(_buildingPalettePanel.BrickPaletteInstance != item.mData)
                _buildingPalettePanel.BrickPaletteInstance = item.mData as BrickPalette;
        }

        // For "+ Add Palette..." this runs before the window is submitted, so the label still
        // shows the palette active at that moment.
        m_Label.text = _buildingPalettePanel.BrickPaletteInstance.Name;
    }

    /// <summary>
    /// メニューリストを初期化.
    /// </summary>
    void initList()
    {
        m_popupListRoot.subItems.Clear();
        m_popupListRoot.subDatas.Clear();

        //メインパレットの追加
        BrickPalette mainPalette = PaletteDataBase.Instance.MainPalette;
        m_popupListRoot.subItems.Add(mainPalette.Name);
        m_popupListRoot.subDatas.Add(mainPalette);

        //メインパレットからブロックが隠されている場合は、「Hidden Parts」パレットを追加

        if (PaletteDataBase.Instance.HiddenParts !=null && PaletteDataBase.Instance.HiddenParts.AllBucketItemList.Count != 0)
        {
            m_popupListRoot.subItems.Add("Hidden Parts");
            m_popupListRoot.subDatas.Add(PaletteDataBase.Instance.HiddenParts);
        }

        //部品も増えチェックをしていて前回起動時にNew, Rsecentに追加された部品が溜まっている場合にはNew Partsパレットを追加
        if (PaletteDataBase.Instance.NewParts != null && PaletteDataBase.Instance.NewParts.AllBucketItemList.Count != 0)
        {
            m_popupListRoot.subItems.Add("New Parts");
            m_popupListRoot.subDatas.Add(PaletteDataBase.Instance.NewParts);
        }

        //カスタム部品が溜まっていたらカスタムパーツパレットを追加
        if (PaletteDataBase.Instance.CustomParts.AllBucketItemList.Count != 0)
        {
            m_popupListRoot.subItems.Add("Custom Parts");
            m_popupListRoot.subDatas.Add(PaletteDataBase.Instance.CustomParts);
        }

        // セパレーターの追加
        m_popupListRoot.subItems.Add("SEPARATOR");
        m_popupListRoot.subDatas.Add(_buildingPalettePanel.BrickPaletteInstance);

        //My collectionのパレットを追加
        if (PaletteDataBase.Instance.MyCollection != null)
        {
            m_popupListRoot.subItems.Add(PaletteDataBase.Instance.MyCollection.Name);
            m_popupListRoot.subDatas.Add(PaletteDataBase.Instance.MyCollection);

            // セパレーター
            m_popupListRoot.subItems.Add("SEPARATOR");
            m_popupListRoot.subDatas.Add(_buildingPalettePanel.BrickPaletteInstance);
        }

        //Secret Lab（Contest）のパレットを追加
        int countContest = 0;
        // Only contest palettes other than Recent, Custom Parts and New Parts get through these
        // checks.
        foreach (BrickPalette palette in PaletteDataBase.Instance.Palettes)
        {
            if (palette == PaletteDataBase.Instance.Recent)
            {
                continue;
            }

            if (palette.IsHavingColoredBricks == true && palette.IsAContestPalette == false)
            {
                continue;
            }

            if (palette == PaletteDataBase.Instance.CustomParts || palette == PaletteDataBase.Instance.NewParts || palette.IsAContestPalette == false)
            {
                continue;
            }

            m_popupListRoot.subItems.Add(palette.Name);
            m_popupListRoot.subDatas.Add(palette);
            ++countContest;
        }

        if (countContest > 0)
        {
            // セパレーターの追加
            m_popupListRoot.subItems.Add("SEPARATOR");
            m_popupListRoot.subDatas.Add(_buildingPalettePanel.BrickPaletteInstance);
        }

        //type==CreateNewPaletteWindow.PaletteTypeT.SubmodelのパレットからSubmodelパレットをリストに追加
        int countSubmodel = 0;
        // Custom palettes that are submodels; the separator follows only if at least one was
        // added.
        foreach (BrickPalette palette in PaletteDataBase.Instance.Palettes)
        {
            if (palette.IsCustomPalette == false)
            {
                continue;
            }

            if (palette.IsASubmodelPalette == false)
            {
                continue;
            }

            m_popupListRoot.subItems.Add(palette.Name);
            m_popupListRoot.subDatas.Add(palette);
            ++countSubmodel;
        }

        if (countSubmodel > 0)
        {
            // セパレーターの追加
            m_popupListRoot.subItems.Add("SEPARATOR");
            m_popupListRoot.subDatas.Add(_buildingPalettePanel.BrickPaletteInstance);
        }

        //カスタムパレットをリストに追加
        int countCustom = 0;
        // Custom palettes that aren't submodels, listed just before the "+ Add Palette..." entry.
        foreach (BrickPalette palette in PaletteDataBase.Instance.Palettes)
        {
            if (palette.IsCustomPalette == false)
            {
                continue;
            }

            if (palette.IsASubmodelPalette == true)
            {
                continue;
            }

            m_popupListRoot.subItems.Add(palette.Name);
            m_popupListRoot.subDatas.Add(palette);
            ++countCustom;
        }

        // 「+ Add Palette」項目を追加
        m_popupListRoot.subItems.Add("+ Add Palette...");

        // セパレーター
        m_popupListRoot.subItems.Add("SEPARATOR");

        // Config項目を追加
        m_popupListRoot.subItems.Add("Config...");
    }

    /// <summary>
    /// ラベル文字列を更新.
    /// </summary>
    void updateLabel()
    {
        // The label reads the database's active building palette, not the panel's instance.
        m_Label.text = PaletteDataBase.Instance.ActiveBuildingPalette.Name;
    }

    void OnDestroy()
    {
        if (PaletteDataBase.Instance != null)
        {
            PaletteDataBase.Instance.OnPaletteDataBaseChanged -= initList;
        }

        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= updateLabel;
    }

    void Start()
    {
        // Resolved first, because initList uses the panel's palette as separator data.
        _buildingPalettePanel = BuildingPalettePanelInstance.GetComponent<IBuildingPalettePanel>();

        m_popupListRoot.onSelectMenuItem += OnSelectMenuItem;

        // Palette databaseの変更を監視
        PaletteDataBase.Instance.OnPaletteDataBaseChanged += initList;
        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert += updateLabel;
        
        updateLabel();
        initList();
    }
}

/*
 * Drives one cell of a building-palette grid. A BucketItem assigned through the BucketItem
 * property is drawn as a description label, a quantity label, a flexible-part badge and a group
 * expand/collapse sprite, and the label is tinted by a looked-up price. Start caches the child
 * sprites by name, hooks up the popup menu and the collapse click, and then draws any item that
 * arrived while the component was inactive; the IsNeedReDraw flag carries that request. Popup
 * selections lead to deleting, adding to another palette, creating a palette or editing the
 * thumbnail angle. Holding Shift or Command skips every confirmation dialog.
 */
using UnityEngine;

using System.Collections.Generic;
using Studio.DataModel.Info;
using System;
using System.IO;
using Studio.Application.Preferences;
using Studio.Application.Services.Backend;
using Studio.Application.Services;
using Studio.DataModel.BackendData;
using Studio.Application.Utility;
using Script.Supports;
using Studio.Application.Configuration.Path;

public class BrickTexture : MonoBehaviour, IBrickTexture
{
    public UISprite blinkSprite;
    private UISprite m_labelBackgroundSprite;

    private UISprite m_backgroundSprite;

    /// <summary>
    /// Write-only: toggles the blink sprite's GameObject so callers can flash the cell without
    /// reading any state back.
    /// </summary>
    public bool IsBlinking {
        set { blinkSprite.gameObject.SetActive (value); }
    }

    /// <summary>
    /// タイプ名、拡張子の順番。この順番で削除判定を行います。
    /// </summary>
    static readonly List<KeyValuePair<string, string>> s_CustomPartsSubFolderPathAndFileExtensionList = new List<KeyValuePair<string, string>>
    {
        new KeyValuePair<string, string>("parts/", ".dat"),
        new KeyValuePair<string, string>("collider/", ".col"),
        new KeyValuePair<string, string>("connectivity/", ".conn")
    };

    /// <summary>
    /// Static, so it is shared by every cell. When true, labels and tooltips show model names
    /// instead of descriptions, and in the macOS editor they also show file names and Studio item
    /// numbers. It is read only when a cell redraws or shows a tooltip, so changing it does not
    /// refresh cells already drawn.
    /// </summary>
    public static bool ShowPartId = false;

    /// <summary>
    /// Null means an empty cell: ReDraw blanks the label and UpdateCollapsingSprite restores the
    /// default colours.
    /// </summary>
    private BucketItem bucketItem;

    /// <summary>
    /// OnSubmit removes the item from this palette, and OnClick hands it to the shared popup state.
    /// </summary>
    public BrickPalette CurrentPalette {
        get;
        set;
    }

    /// <summary>
    /// Set on every item change. Start reads it so that an item assigned before the component
    /// became active is still drawn.
    /// </summary>
    public bool IsNeedReDraw {
        get;
        set;
    }

    /// <summary>
    /// Set once a new thumbnail angle is saved; nothing in this class clears it.
    /// </summary>
    public bool IsNeedResetPreviewAngle {
        get;
        set;
    }

    public BucketItem BucketItem {
        get { return bucketItem; }
        // Re-assigning the same item refreshes only the quantity and skips a full redraw. A new
        // item updates the group styling and redraws at once when the component is active and
        // enabled. IsNeedReDraw is set either way, so Start can still draw an inactive cell later.
        set
        {
            // Runs before the equality check, so re-setting the same item still picks up a changed
            // IsExpanding.
            UpdateCollapsingSprite ();
            if (bucketItem == value) {
                UpdateQtyInfo ();
                return;
            }

            bucketItem = value;
            UpdateCollapsingSprite ();

            if (isActiveAndEnabled) {
                ReDraw ();
            }

            IsNeedReDraw = true;
        }
    }

    public UILabel m_labelDesc;
    private UISprite m_CollapsingSprite;
    private UISprite m_CollapsingBGSprite;
    public UISprite m_flexibleIndicatorSprite;
	public UILabel m_Label_Qty;
    /// <summary>
    /// Re-evaluates the anchors after the cell is resized. The border and background children are
    /// found by name and must exist. The label and collapse sprites are skipped when null, and the
    /// collapse sprites stay null until Start finds them.
    /// </summary>
    public void UpdateSize ()
    {
        transform.Find ("border").GetComponent<UIWidget> ().UpdateAnchors ();
        transform.Find ("background").GetComponent<UIWidget> ().UpdateAnchors ();
        if (m_labelDesc != null) {
            m_labelDesc.UpdateAnchors ();
        }

        if (m_CollapsingSprite != null) {
            m_CollapsingSprite.UpdateAnchors ();
        }

        if (m_CollapsingBGSprite != null) {
            m_CollapsingBGSprite.UpdateAnchors();
        }
    }

    /// <summary>
    /// Label text is chosen by ShowPartId and platform. The badge shows only for flexible parts.
    /// The text colour comes from the price when a price can be looked up, and is neutral grey
    /// otherwise.
    /// </summary>
    void ReDraw ()
    {
        if (bucketItem == null) {
            m_labelDesc.text = "";
            m_flexibleIndicatorSprite.gameObject.SetActive(false);
            return;
        }
        if (ShowPartId) {
            if (Application.platform == RuntimePlatform.OSXEditor) {
                m_labelDesc.text = bucketItem.ModelFileName;
            } else {
                m_labelDesc.text = bucketItem.ModelName;
            }
        } else {
            m_labelDesc.text = bucketItem.Description;
        }
        // Null when the model file has no mapping. That disables the badge, the item-number suffix
        // and price colouring.
        PartInfo partInfo = PartInfoService.Instance.GetFirstMappingInfoFromLDraw (bucketItem.ModelFileName);
        if (partInfo != null && partInfo.IsFlexible) {
            m_flexibleIndicatorSprite.gameObject.SetActive (true);
        } else {
            m_flexibleIndicatorSprite.gameObject.SetActive (false);
        }

        // Appends to the file name set above, giving "file: itemNo" in the macOS editor.
        if (ShowPartId && partInfo != null 
            && Application.platform == RuntimePlatform.OSXEditor) {
            m_labelDesc.text += ": " + partInfo.StudioItemNo;
        }

        UpdateQtyInfo ();
        // Group representatives and unmapped parts keep the neutral grey.
        if (!bucketItem.IsGroupRepresentative && partInfo != null) {
            // Colour code 16 is priced only when the hide-unavailable preference is on, and then
            // under the palette's colour code; any other code is priced as it is. Example: with
            // the preference off, an item with code 16 stays grey and no lookup is made.
            if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette || bucketItem.ColorCode != 16) {
                BrickPriceInfo brickPriceInfo = IBrickMetaInfoService.Instance.GetBLBrickPriceInfo (partInfo.BLItemNo, IColorLibrary.Instance.GetBLColorIdFromLDrawId (bucketItem.ColorCode == 16 ? Preferences.Instance.BelleMexConfig.PaletteColorCode : bucketItem.ColorCode));
                if (brickPriceInfo != null) {
                    m_labelDesc.color = ColorUtils.GetColorForPrice ((float)brickPriceInfo.GetPriceWithConfig(IPriceGuidePreferences.Instance));
                } else {
                    m_labelDesc.color = new Color (0.82353f, 0.82353f, 0.82353f);
                }
            } else {
                m_labelDesc.color = new Color (0.82353f, 0.82353f, 0.82353f);
            }
        } else {
            m_labelDesc.color = new Color (0.82353f, 0.82353f, 0.82353f);
        }
    }

    /// <summary>
    /// Has three cases. An empty cell hides the collapse sprites and resets both backgrounds to the
    /// defaults. A group representative shows minus when expanded and plus when collapsed, shows
    /// the collapse background only while expanded, and uses the lighter group colours. Any other
    /// item hides both collapse sprites. When an item is set but m_CollapsingSprite is still null,
    /// as before Start, nothing changes, which is why Start calls this again. When CollapsingSprite
    /// exists, CollapsingBackground is used without a null check, so the prefab needs both.
    /// </summary>
    private void UpdateCollapsingSprite ()
    {
        if (bucketItem == null) {
            if (m_CollapsingSprite != null) {
                m_CollapsingSprite.gameObject.SetActive (false);
                m_CollapsingBGSprite.gameObject.SetActive (false);
            }

            if (m_backgroundSprite != null ) {
                m_backgroundSprite.color = defaultBackgroundColor;
            }

            if (m_labelBackgroundSprite != null ) {
                m_labelBackgroundSprite.color = defaultLabelBackgroundColor;
            }
        } else if (m_CollapsingSprite != null) {
            if (bucketItem.IsGroupRepresentative) {
                if (bucketItem.IsExpanding) {
                    m_CollapsingSprite.spriteName = "collapse-minus-14px";
                    m_CollapsingBGSprite.gameObject.SetActive (true);
                } else {
                    m_CollapsingSprite.spriteName = "expand-plus-14px";
                    m_CollapsingBGSprite.gameObject.SetActive (false);
                }
                m_CollapsingSprite.gameObject.SetActive (true);

                if (m_backgroundSprite != null ) {
                    m_backgroundSprite.color = groupBackgroundColor;
                }

                if (m_labelBackgroundSprite != null ) {
                    m_labelBackgroundSprite.color = groupLabelBackgroundColor;
                }
            } else {
                m_CollapsingSprite.gameObject.SetActive (false);
                m_CollapsingBGSprite.gameObject.SetActive (false);

                if (m_backgroundSprite != null ) {
                    m_backgroundSprite.color = defaultBackgroundColor;
                }

                if (m_labelBackgroundSprite != null ) {
                    m_labelBackgroundSprite.color = defaultLabelBackgroundColor;
                }
            }
        }
    }

    /// <summary>
    /// Dark grey (33,35,40); the label background reuses it at half alpha so the thumbnail shows
    /// through.
    /// </summary>
    private static readonly Color defaultBackgroundColor = new Color(33.0f / 255.0f, 35.0f / 255.0f, 40.0f / 255.0f, 1.0f); 
    private static readonly Color defaultLabelBackgroundColor = new Color(33.0f / 255.0f, 35.0f / 255.0f, 40.0f / 255.0f, 0.5f);

    /// <summary>
    /// A slightly lighter grey (46,49,56) marks group representatives, again at half alpha for the
    /// label.
    /// </summary>
    private static readonly Color groupBackgroundColor = new Color(46.0f / 255.0f, 49.0f / 255.0f, 56.0f / 255.0f, 1.0f); 
    private static readonly Color groupLabelBackgroundColor = new Color(46.0f / 255.0f, 49.0f / 255.0f, 56.0f / 255.0f, 0.5f);

    #region Process for BrickTextue

    /// <summary>
    /// Called by the remove-confirmation dialog, or directly with true when a shortcut key is held.
    /// It removes the item from the palette and its categories, then refreshes the cache, then
    /// notifies listeners, in that order. A false result does nothing.
    /// </summary>
    void OnSubmit (bool result, string strValue)
    {
        if (result) {
            CurrentPalette.RemoveItem (bucketItem, true, true);
            CurrentPalette.RemoveItemFromCategories (bucketItem);
            CurrentPalette.UpdateCache ();
            CurrentPalette.NotifyChanged ();
            IsNeedReDraw = true;
        }
    }

    /// <summary>
    /// Builds "name: desc". For a priced, non-group item it also adds the colour name and the price
    /// converted by the default currency's exchange rate, with up to three decimals. Example: price
    /// 0.12345 with ExRate 1 shows "0.123". A missing price info gives -1 through the
    /// null-coalescing step, which falls back to the plain text.
    /// </summary>
    void OnTooltip (bool isShow)
    {
        if (isShow && bucketItem != null) {
            PartInfo partInfo = PartInfoService.Instance.GetFirstMappingInfoFromLDraw (bucketItem.ModelFileName);
            string itemName = bucketItem.ModelName;
            string itemDesc = bucketItem.Description;
            if (!bucketItem.IsGroupRepresentative && partInfo != null) {
                if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette || bucketItem.ColorCode != 16) {
                    // Same substitution as in ReDraw: code 16 becomes the palette's colour code
                    // before conversion to a BL colour id.
                    int colorid = bucketItem.ColorCode == 16 ? Preferences.Instance.BelleMexConfig.PaletteColorCode : bucketItem.ColorCode;
                    BrickPriceInfo bpi = IBrickMetaInfoService.Instance.GetBLBrickPriceInfo(partInfo.BLItemNo, IColorLibrary.Instance.GetBLColorIdFromLDrawId(colorid));
                    double price = bpi?.GetPriceWithConfig(IPriceGuidePreferences.Instance) ?? -1;
                    if (bpi != null && price >= 0) {
                        var currNow = ICurrencyInfoService.Instance.DefaultCurrency;
                        var colorName = IColorLibrary.Instance.GetStudioColorForLDrawCode(colorid).ColorName;
                        string priceStr = string.Format("{0:0.###}", price * currNow.ExRate);
                        string curr = currNow.Code;
                        Services.TooltipService.Instance.ShowTooltip(itemName + ": " + itemDesc + ", " + colorName + ", Price: " + priceStr + " " + curr);
                    } else {
                        Services.TooltipService.Instance.ShowTooltip(itemName + ": " + itemDesc);
                    }
                } else {
                    Services.TooltipService.Instance.ShowTooltip (itemName + ": " + itemDesc);
                }
            } else {
                Services.TooltipService.Instance.ShowTooltip (itemName + ": " + itemDesc);
            }

            // In the macOS editor with ShowPartId on, a second ShowTooltip call follows that
            // includes the Studio item number.
            if (ShowPartId && partInfo != null 
                && Application.platform == RuntimePlatform.OSXEditor) {
                Services.TooltipService.Instance.ShowTooltip(bucketItem.ModelName + ": " + bucketItem.Description + ": " + partInfo.StudioItemNo);

            }
        }
    }

    /// <summary>
    /// Strips ".dat" to get the base name, then deletes that base name plus each extension in its
    /// subfolder of the custom parts directory, in list order. Example: "abc.dat" gives
    /// parts/abc.dat, collider/abc.col and connectivity/abc.conn. Each delete has its own try, so
    /// one failure is logged and the other files are still attempted. File.Delete does not throw
    /// for a missing file.
    /// </summary>
    static void DeleteCustomPartData(string filename)
    {
        string guid = filename.Replace (".dat", "");

        foreach (var keyValuePair in s_CustomPartsSubFolderPathAndFileExtensionList)
        {
            string typeName = keyValuePair.Key;
            string extension = keyValuePair.Value;
            try {
                File.Delete(Path.Combine (StudioPathInfoManager.Instance.CustomPartsDir, typeName, guid + extension));
            } catch (Exception e) {
                Debug.LogException (e);
            }
        }
    }

    /// <summary>
    /// The outcome depends on the active palette. The custom-parts and submodel palettes delete
    /// files from disk and then drop the entry. Other palettes hide or drop the entry without
    /// touching disk.
    /// </summary>
    void OnClickDelete ()
    {
        DeleteCancelMessageDialog messageDlg;
        GameObject parent;

        if (PaletteDataBase.Instance.ActiveBuildingPalette == PaletteDataBase.Instance.CustomParts) {
            // Shift or Command skips confirmation and deletes at once.
            if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsShift) {
                DeleteCustomPartData (BucketItem.ModelFileName);
                PaletteDataBase.Instance.CustomParts.RemoveItem (BucketItem, true, true);
            } else {
                // The dialog is widened by 40, parented to the overlay panel when one exists, and
                // reset to unit scale at the origin. The delete runs only on yes, and it reads
                // BucketItem when the answer comes, not when the dialog opened.
                messageDlg = DeleteCancelMessageDialog.Instantiate ();
                messageDlg.Text = "Are you really sure to remove this part?\r\nThis will permanently remove the part from your disk.";
                messageDlg.GetComponent<UIWidget>().width = messageDlg.GetComponent<UIWidget>().width + 40;
    
                messageDlg.onSubmit += 
                delegate(bool isYes, string strValue) {
                if (isYes) {
                    DeleteCustomPartData (BucketItem.ModelFileName);
                    PaletteDataBase.Instance.CustomParts.RemoveItem (BucketItem, true, true);
                }
                };
                parent = GameObject.Find ("PanelForOverlay");
                if (parent != null) {
                    messageDlg.transform.SetParent (parent.transform);
                }
                messageDlg.transform.localScale = Vector3.one;
                messageDlg.transform.localPosition = Vector3.zero;
            }
        } else if (PaletteDataBase.Instance.ActiveBuildingPalette.IsASubmodelPalette) {
            if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsShift) {
                try {
                    var lDrawModel = ModelLibrary.Instance.GetModelForFileName (BucketItem.ModelFileName, false) 
                        ?? ModelLibrary.Instance.GetModelForFileNameReload (BucketItem.ModelFileName, false);
                    foreach (var subPart in lDrawModel.RecursiveSubLDrawPartsSet)
                    {
                        if (subPart.Model.IsUserLevelSubModel || subPart.Model.IsFlexedFlexibleBrick || subPart.Model.IsModifiedAssemblyBrick || subPart.Model.IsModelForGeneratedMesh || subPart.Model.IsModelForGeneratedString) {
                            File.Delete (StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + subPart.PartName);
                        }
                    }
                    File.Delete (StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + BucketItem.ModelFileName);
                } catch (Exception e) {
                    Debug.LogException (e);
                }
                PaletteDataBase.Instance.ActiveBuildingPalette.RemoveItem (BucketItem, true, true);
            } else {
                messageDlg = DeleteCancelMessageDialog.Instantiate ();
                messageDlg.Text = "Are you really sure to remove this part?\r\nThis will permanently remove the part from your disk.";
                messageDlg.GetComponent<UIWidget>().width = messageDlg.GetComponent<UIWidget>().width + 40;
    
                messageDlg.onSubmit += 
                delegate(bool isYes, string strValue) {
                if (isYes) {
                    // Same file removal as the shortcut path; the entry is removed after the try
                    // whether or not every file was deleted.
                    try {
                        var lDrawModel = ModelLibrary.Instance.GetModelForFileName (BucketItem.ModelFileName, false) 
                            ?? ModelLibrary.Instance.GetModelForFileNameReload (BucketItem.ModelFileName, false);
                        foreach (var subPart in lDrawModel.RecursiveSubLDrawPartsSet)
                        {
                            if (subPart.Model.IsUserLevelSubModel || subPart.Model.IsFlexedFlexibleBrick || subPart.Model.IsModifiedAssemblyBrick || subPart.Model.IsModelForGeneratedMesh || subPart.Model.IsModelForGeneratedString) {
                                File.Delete (StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + subPart.PartName);
                            }
                        }
                        File.Delete (StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + BucketItem.ModelFileName);
                    } catch {
                    }
                    PaletteDataBase.Instance.ActiveBuildingPalette.RemoveItem (BucketItem, true, true);
                }
                };
                parent = GameObject.Find ("PanelForOverlay");
                if (parent != null) {
                    messageDlg.transform.SetParent (parent.transform);
                }
                messageDlg.transform.localScale = Vector3.one;
                messageDlg.transform.localPosition = Vector3.zero;
            }
        } else {
            // In the main palette the part is hidden and an alert is shown, unless it was turned
            // off. The alert's checkbox value is saved as the "don't show again" preference.
            if (PaletteDataBase.Instance.ActiveBuildingPalette.IsTheMainPalette) {
                PaletteDataBase.Instance.HidePartFromMainPalette (bucketItem);
                if (!Preferences.Instance.BelleMexConfig.DontShowAlertOnHidePartFromMainPalette) {
                    var dlg = AlertWindowWithCheckBox.Instantiate ("The selected part has been hidden successfully. \nYou can browse all hidden parts in \"Hidden Parts\" palette and restore", "Alert", "Don't show this again", false);
                    dlg.onSubmit += delegate (bool isYes, bool isChecked) {
                        Preferences.Instance.BelleMexConfig.DontShowAlertOnHidePartFromMainPalette = isChecked;
                    };
                }
            } else if (PaletteDataBase.Instance.ActiveBuildingPalette == PaletteDataBase.Instance.HiddenParts) {
                PaletteDataBase.Instance.RemovePartFromHiddenPalette (bucketItem);
            }

            // Category palettes stop here. All others, including the main and hidden palettes
            // handled just above, then remove the item through OnSubmit, which acts on
            // CurrentPalette.
            if (PaletteDataBase.Instance.ActiveBuildingPalette.IsCategory)
                return;

            if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand) {
                OnSubmit (true, null);
            } else {
                messageDlg = DeleteCancelMessageDialog.Instantiate ();
                messageDlg.Text = "Are you sure you want to remove this part from the palette?";
                messageDlg.GetComponent<UIWidget>().width = messageDlg.GetComponent<UIWidget>().width + 40;
                messageDlg.onSubmit += OnSubmit;
                parent = GameObject.Find ("PanelForOverlay");
                if (parent != null) {
                    messageDlg.transform.SetParent (parent.transform);
                }
                messageDlg.transform.localScale = Vector3.one;
                messageDlg.transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Returns silently when no palette matches the name. The item is copied, not shared. Palettes
    /// without coloured bricks force code 16. Coloured palettes replace 16 with the current
    /// building-palette colour. Example: a code-16 item added to a coloured palette whose colour is
    /// 4 is stored with code 4.
    /// </summary>
    void OnClickAddToBucket (string bucketName)
    {
        Debug.Log (bucketName + ": " + bucketItem.ModelFileName);

        var bucket = PaletteDataBase.Instance.GetPalette (bucketName, true);
        if (bucket == null) return;

        var newItem = new BucketItem(bucketItem);
        if (!bucket.IsHavingColoredBricks) {
            newItem.ColorCode = 16;
        } else {
            if (newItem.ColorCode == 16)
                newItem.ColorCode = BelleMex.Instance.BuildingPaletteColor.Value.LDrawColorCode;
        }
        
        bucket.AddItem (newItem, true, true);
    }

    /// <summary>
    /// A flat menu: the value "Delete" deletes, and any other entry's original text is taken as the
    /// target palette's name.
    /// </summary>
    void OnSelectionPopUpMenuItem (SBMenuItem menuItem)
    {
        if (menuItem.mValue != null && menuItem.mValue.Equals ("Delete")) {
            OnClickDelete ();
        } else {
            OnClickAddToBucket (menuItem.OriginalText);
        }
    }

    /// <summary>
    /// Only the first history entry is read. A one-level pick means Delete or Thumbnail angle. A
    /// deeper pick with an empty value names a target palette, and "New Palette..." opens palette
    /// creation.
    /// </summary>
    void OnSelectionPopUpMenuItemWithHierarchy (List<SBMenuItem> itemHistory)
    {
        var item = itemHistory [0];
        if (itemHistory.Count == 1) {
            if (item.mValue != null && item.mValue.Equals ("Delete")) {
                OnClickDelete ();
            } else if (item.OriginalText.Equals ("Thumbnail angle")) {
                // Without a mapping, the custom preview-angle record is used, and it takes the
                // bucket item's description. The same list is passed to the dialog and later
                // saved, so the dialog's edits are what SetCustomPreviewAngle receives.
                List<PartInfo> partInfoList = new List<PartInfo> ();
                var info = PartInfoService.Instance.GetFirstMappingInfoFromLDraw (bucketItem.ModelFileName);
                if (info == null) {
                    info = PartInfoService.Instance.GetCustomPreviewAngleFromLDrawItemNo (bucketItem.ModelFileName);
                    info.Description = bucketItem.Description;
                }
                partInfoList.Add (info);
                var dlg = PartsThumbnailAngleSettingWindow.Instantiate (partInfoList, ModelLibrary.Instance);
                dlg.onClickSave += delegate() {
                    PartInfoService.Instance.SetCustomPreviewAngle (partInfoList);
                    IsNeedResetPreviewAngle = true;
                };
            }
        } else {
            if (string.IsNullOrEmpty (item.mValue)) {
                //target category
                OnClickAddToBucket (item.OriginalText);
            } else {
                if (item.OriginalText.Equals("New Palette...")) {
                    // Picks the first unused "Custom Palette N". Example: if 1 and 2 exist, the
                    // loop tries 1, then 2, then settles on "Custom Palette 3", leaving count at
                    // 4.
                    var name = "Custom Palette 1";
                    int count = 2;
                    while (!PaletteDataBase.Instance.IsNewPaletteName(name)) {
                        name = "Custom Palette " + count++;
                    }
                    var dlg = CreateNewPaletteWindow.Instantiate("Name", "Create New Palette", name);
                    // User edits in the dialog are checked with the same uniqueness test.
                    dlg.textChecker = PaletteDataBase.Instance.IsNewPaletteName;
                    dlg.onSubmit += delegate(string newName, CreateNewPaletteWindow.PaletteTypeT type)
                    {
                        // A submodel palette is made uncoloured before the item is added, so
                        // OnClickAddToBucket stores the copy with code 16.
                        var palette = PaletteDataBase.Instance.CreateNewPalette (newName);
                        if (type == CreateNewPaletteWindow.PaletteTypeT.Submodel)
                        {
                            palette.IsASubmodelPalette = true;
                            palette.IsHavingColoredBricks = false;
                            PaletteDataBase.Instance.NotifyPaletteDataBaseChanged ();
                        }

                        OnClickAddToBucket (newName);
                    };
                }
            }
        }
    }

    /// <summary>
    /// Stores the palette and item in static fields shared by the popup, so the most recently
    /// clicked cell determines what the menu acts on.
    /// </summary>
    void OnClick ()
    {
        PopUpForBrickTexture.CurrentPalette = CurrentPalette;
        PopUpForBrickTexture.CurrentItem = bucketItem;
    }

    /// <summary>
    /// The "Desc" child must exist, because its result is dereferenced without a check. A click on
    /// the collapse sprite flips IsExpanding and restyles the cell. UpdateCollapsingSprite runs
    /// again here because the setter may have run before the sprites were cached. A redraw that was
    /// deferred while inactive then happens.
    /// </summary>
    void Start ()
    {
        GetComponent<SBPopupListRoot> ().onSelectMenuItemWithHistory += OnSelectionPopUpMenuItemWithHierarchy;
        var child = transform.Find ("CollapsingSprite");
        if (child != null) {
            m_CollapsingSprite = child.GetComponent<UISprite> ();
            m_CollapsingSprite.GetComponent<UIEventListener> ().onClick += delegate(GameObject obj) {
                if (BucketItem != null) {
                    BucketItem.IsExpanding = !BucketItem.IsExpanding;
                }
                UpdateCollapsingSprite ();
            };
        }
        child = transform.Find ("CollapsingBackground");
        if (child != null) {
            m_CollapsingBGSprite = child.GetComponent<UISprite> ();
        }
        child = transform.Find ("background");
        if (child != null) {
            m_backgroundSprite = child.GetComponent<UISprite> ();
        }
        child = transform.Find ("Desc").Find ("Sprite");
        if (child != null) {
            m_labelBackgroundSprite = child.GetComponent<UISprite> ();
        }
        UpdateCollapsingSprite ();
        if (IsNeedReDraw) {
            ReDraw ();
        }
    }

	/// <summary>
	/// Shows the remaining count, qty minus usedQty, as "Nx" whenever it is nonzero, including
	/// negatives: qty 3 with 5 used shows "-2x". A zero count hides the label. An empty cell leaves
	/// the label as it was.
	/// </summary>
	public void UpdateQtyInfo() {
		if (bucketItem == null) return;

		if (bucketItem.qty - bucketItem.usedQty != 0) {
			m_Label_Qty.text = (bucketItem.qty - bucketItem.usedQty).ToString() + "x";
			m_Label_Qty.gameObject.SetActive (true);
		} else {
			m_Label_Qty.gameObject.SetActive (false);
		}		
	}
    #endregion
}

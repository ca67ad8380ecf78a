/*
 * Shows a draggable pop-up listing size-guide candidate parts from the current page's step slots
 * and reports the parts the user picks. Instantiate loads and places the prefab, Start wires the
 * buttons and fills the table, and the close path raises Closed before the object is destroyed.
 * AddContents groups matching parts into _availablePartDict by name and color, and adds one table
 * row per group. OnClickCreate maps each checked row back to its group through the same key.
 * Cancel reports null, while Create reports a list that can be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class Ins_PageDesign_SizeGuideSelectionDialog : MonoBehaviour
{
    /// <summary>
    /// Description prefixes that qualify a part; IsForSizeGuide matches a description starting with
    /// any of them, e.g. "Technic, Axle 4".
    /// </summary>
    private static readonly string[] s_Keywords =
    {
        "Tile",
        "Bar",
        "Technic, Axle",
        "Hose",
        "Technic, Liftarm",
    };

    /// <summary>
    /// Receives null on cancel or close, otherwise the combined parts of every checked row.
    /// </summary>
    public event Action<List<LDrawPart>> Closed;

    [FormerlySerializedAs("m_ButtonClose"), SerializeField]
    private SBButton _buttonClose;

    [FormerlySerializedAs("m_ButtonCancel"), SerializeField]
    private SBButton _buttonCancel;

    [FormerlySerializedAs("m_ButtonCreate"), SerializeField]
    private SBButton _buttonCreate;

    [FormerlySerializedAs("m_Table"), SerializeField]
    private SBTable _table;

    [FormerlySerializedAs("m_Label_NoParts"), SerializeField]
    private UILabel _labelNoParts;

    // KEY --> PartNumber + ColorCode, VALUE --> List of LDrawParts
    private Dictionary<(string, int), List<LDrawPart>> _availablePartDict = new Dictionary<(string, int), List<LDrawPart>>();
    
    /// <summary>
    /// Expects the prefab to carry this component, a UIWidget and a UIDragObject; a missing one
    /// gives a null reference here.
    /// </summary>
    public static Ins_PageDesign_SizeGuideSelectionDialog Instantiate()
    {
        var go = Instantiate(Resources.Load<GameObject>("InstructionMaker/PageDesign/Ins_PageDesign_SizeGuideSelectionDialog"));
        var dialog = go.GetComponent<Ins_PageDesign_SizeGuideSelectionDialog>();

        // When no "PanelForOverlay" object exists the dialog stays at the scene root, but scale
        // and position are still reset.
        var panel4Overlay = GameObject.Find("PanelForOverlay");
        if (panel4Overlay != null)
        {
            go.transform.SetParent(panel4Overlay.transform);
        }

        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        var widget = go.GetComponent<UIWidget>();

        var restrict = go.GetComponent<UIDragObject>();
        restrict.restrictWithinPanel = true;
        restrict.contentRect = widget;
        // Dragging is kept inside the panel of the first registered UIRoot, using the dialog's own
        // widget as the bounds.
        restrict.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return dialog;
    }

    private void Start()
    {
        // Tag filter added here and removed in OnDestroy; the shadow shown below is likewise
        // hidden there, so each dialog keeps both balanced.
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");

        EventDelegate.Add(_buttonClose.onClick, OnClickCancel);
        EventDelegate.Add(_buttonCancel.onClick, OnClickCancel);
        EventDelegate.Add(_buttonCreate.onClick, OnClickCreate);

        InitTable();

        PanelForOverlay.ShowShadow();
    }

    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");

        PanelForOverlay.HideShadow();
    }

    private void OnClickCancel()
    {
        Closed?.Invoke(null);

        Destroy(gameObject);
    }

    private void OnClickCreate()
    {
        // Without a subscriber no list is built and the dialog just closes.
        if (Closed != null)
        {
            var resultPartsList = new List<LDrawPart>();
            foreach (var rowdata in _table.rowDataList)
            {
                if (rowdata[0].IsChecked)
                {
                    var part = rowdata[0].Part;
                    // For modified flexible or assembly bricks the row holds a part built from
                    // OriginalFilename, the name AddContents also used in the key. A missing key
                    // is logged and that row is skipped, not fatal.
                    if (! _availablePartDict.TryGetValue((part.PartName, part.ColorCode), out var available))
                    {
                        Debug.LogError($"Part not found in available parts dictionary: {part.PartName} Color: {part.ColorCode}");
                        continue;
                    }
                    
                    resultPartsList.AddRange(available);
                }
            }

            Closed(resultPartsList);
        }

        Destroy(gameObject);
    }

    private void InitTable()
    {
        // The five lists are read as parallel columns and must share length and order: checkbox,
        // thumbnail, item number, name, color.
        var cellWidths = new List<int> { 40, 60, 80, 180, 140 };
        var titles = new List<string> { " ", "Image", "Item no.", "Name", "Color" };
        var types = new List<SBTable.CellType>
        {
            SBTable.CellType.Image, SBTable.CellType.Image, SBTable.CellType.Text, SBTable.CellType.Text, SBTable.CellType.ForColorInModelInfo
        };
        var aligns = new List<NGUIText.Alignment>
        {
            NGUIText.Alignment.Center, NGUIText.Alignment.Center, NGUIText.Alignment.Left, NGUIText.Alignment.Left, NGUIText.Alignment.Center,
        };
        _table.createTable(titles, cellWidths, types, aligns, 60, false);

        // Each time the table finishes drawing, its scroll position is refreshed.
        _table.onCompleteDrawContents += ResetScrollPosition;

        AddContents();
    }

    private void ResetScrollPosition()
    {
        _table.updateScrollPos();
    }

    private struct PartInfo
    {
        public Texture Thumbnail { get; set; }
        public List<LDrawPart> Parts { get; set; }
        public string PartName { get; set; }
        public string Description { get; set; }
        public string PartColor { get; set; }
    }
    
    private static bool IsForSizeGuide(LDrawPart part)
    {
        var desc = part.Model.Description;
        return s_Keywords.Any(desc.StartsWith);
    }
    
    private void AddContents()
    {
        // Relies on a current page view existing; only slots flagged as steps are scanned.
        var meta = Ins_PageDesign_PageView.Current.CurrentPageMeta;
        
        // Rebuilt from scratch so repeated calls never merge stale groups.
        _availablePartDict = new Dictionary<(string, int), List<LDrawPart>>();
        foreach (var slot in meta.SlotMetaList)
        {
            if (! slot.IsForStep) continue;
            
            foreach (var part in slot.Contents.StepMeta.AllPartsList)
            {
                if (part.Model == null) continue;
                if (! IsForSizeGuide(part)) continue;
                
                var partName = part.PartName;
                // Modified flexible or assembly bricks are grouped under their source file name,
                // so variants of one source in one color share a row.
                if (part.Model.IsModifiedFlexibleOrAssemblyBrick)
                {
                    partName = part.Model.OriginalFilename;
                }
               
                var key = (partName, part.ColorCode);
                if (! _availablePartDict.TryGetValue(key, out var value))
                {
                    value = new List<LDrawPart>();
                    _availablePartDict[key] = value;
                }
                
                // Equal name and color across several steps land in one list, e.g. three 1x2 tiles
                // in red give one row holding three parts.
                value.Add(part);
            }
        }

        if (_availablePartDict.Count > 0)
        {
            // Row order follows dictionary enumeration; each group's description and color name
            // come from its first part.
            foreach (var (key, value) in _availablePartDict)
            {
                var partName = key.Item1;
                var partList = value;
                
                var info = new PartInfo
                {
                    Parts = partList,
                    PartName = partName,
                    Description = partList[0].Model.Description,
                    PartColor = partList[0].LDrawColor.ColorName,
                };

                AddRowDataInTable(info);
            }

            // With no matching parts, Create is disabled and the "no parts" label explains the
            // empty table.
            _buttonCreate.isEnabled = true;
            _labelNoParts.gameObject.SetActive(false);
        }
        else
        {
            _buttonCreate.isEnabled = false;
            _labelNoParts.gameObject.SetActive(true);
        }
        
        _table.redrawTable();
    }

    private void AddRowDataInTable(PartInfo partInfo)
    {
        Texture thumbnail = partInfo.Thumbnail;
        var partRowData = new List<SBTable_CellData>();

        // Rows take the first part of the group as their representative; OnClickCreate later
        // expands a checked row back to the whole group.
        var part = partInfo.Parts[0];
        
        // 플레이스 홀더는 치환되면 안된다. 
        if (part.Model.IsModifiedFlexibleOrAssemblyBrick)
        {
            part = new LDrawPart(part.Model.OriginalFilename)
            {
                ColorCode = part.ColorCode,
            };
        }
        
        // Cell 0 starts unchecked and carries the part that OnClickCreate reads back; cell 1 also
        // carries it for the thumbnail.
        partRowData.Add(new SBTable_CellData(false) { Part = part });
        partRowData.Add(new SBTable_CellData(thumbnail) { Part = part });
        partRowData.Add(new SBTable_CellData(partInfo.PartName));
        partRowData.Add(new SBTable_CellData(partInfo.Description));
        // The color column needs its cell type set here as well as in the column types.
        partRowData.Add(new SBTable_CellData(partInfo.PartColor) { CellType = SBTable.CellType.ForColorInModelInfo });

        _table.addRow(partRowData);
    }
}

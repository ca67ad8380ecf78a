/*
 * Wires the page-design toolbar's zoom, page-setup and export controls to injected services. Start
 * relies on Zenject having called Init, since it subscribes handlers on the injected zoom
 * controller and fills the input from its current value. Zoom flows both ways: typed text is
 * parsed into a fraction and sent to the controller, and the controller's ZoomValueChanged event
 * writes the rounded percentage back. Export lazily builds one hidden render-only page item, then
 * opens an export dialog whose submit callback picks the pages and hands them to the PNG or PDF
 * renderer.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;

public class Ins_PageDesign_ToolBar : MonoBehaviour
{
    [SerializeField]
    [Tooltip("UI Prefab for items to be displayed on page view for rendering only")]
    private GameObject _pageItemForRenderPrefab;
    private Ins_PageSetupDialog_Factory _pageSetupDialogPrefabFactory;
    private Script.IZoomController _insPageDesignZoomController;
    private Ins_PageDesign_PageItem_Factory _pageItemPrefabFactory;
    private Ins_RenderTextureWorldExtension _renderTextureWorldExtension;

    [SerializeField] private SBButton button_ZoomIn;
    [SerializeField] private UIInput input_ZoomValue;
    [SerializeField] private SBButton button_ZoomOut;
    [SerializeField] private SBButton button_PageSetup;
    [SerializeField] private SBButton button_Export;

    /// <summary>
    /// Created on the first export, then kept and passed to every later render call.
    /// </summary>
    private Ins_PageDesign_PageItem _pageItem;

    [Inject]
    public void Init(Ins_PageSetupDialog_Factory pageSetupDialogPrefabFactory,
        Script.IZoomController insPageDesignZoomController,
        Ins_PageDesign_PageItem_Factory pageItemPrefabFactory,
        Ins_RenderTextureWorldExtension renderTextureWorldExtension)
    {
        _pageSetupDialogPrefabFactory = pageSetupDialogPrefabFactory;
        _insPageDesignZoomController = insPageDesignZoomController;
        _pageItemPrefabFactory = pageItemPrefabFactory;
        _renderTextureWorldExtension = renderTextureWorldExtension;
    }

    private void InitEventHandler()
    {
        EventDelegate.Add(button_ZoomIn.onClick, () =>
        {
            _insPageDesignZoomController.TryZoomIn();
        });
        EventDelegate.Add(button_ZoomOut.onClick, () =>
        {
            _insPageDesignZoomController.TryZoomOut();
        });
        EventDelegate.Add(input_ZoomValue.onSubmit, HandleZoomInputFieldChanged);
        EventDelegate.Add(input_ZoomValue.onDeselected, HandleZoomInputFieldChanged);
        _insPageDesignZoomController.ZoomValueChanged += UpdateZoomInputField;
        EventDelegate.Add(button_Export.onClick, HandleClickExport);
        EventDelegate.Add(button_PageSetup.onClick, () =>
        {
            _pageSetupDialogPrefabFactory.Create();
        });
    }

    private void UpdateZoomInputField()
    {
        // The controller's value is a fraction, so 1.25 is shown as "125%".
        input_ZoomValue.value = $"{Mathf.RoundToInt(_insPageDesignZoomController.ZoomValue * 100.0f)}%";
    }

    private void HandleZoomInputFieldChanged()
    {
        // Text with or without a percent sign works, so "150%" and "150" both give 1.5.
        // Unparseable text resets the zoom to 1.0 (100%). Whether the value is accepted is left to
        // TrySetZoomValue.
        if (!float.TryParse(input_ZoomValue.value.Replace("%", ""), out var value))
        {
            value = 1.0f;
        }
        else
        {
            value /= 100.0f;
        }
        _insPageDesignZoomController.TrySetZoomValue(value);
    }

    private void CreateExportPageItem()
    {
        var go = _pageItemPrefabFactory.Create(_pageItemForRenderPrefab).gameObject;
        // If the scene has an object named PanelForOverlay, the item is placed under it. Otherwise
        // it keeps its default parent, and the scale and position reset apply there.
        var panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null)
        {
            go.transform.SetParent(panelForOverlay.transform);
        }
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        var item = go.GetComponent<Ins_PageDesign_PageItem>();
        // IsForRendering is set before Start is called by hand so that Start already sees the
        // flag. The item is then deactivated so it is never shown.
        item.IsForRendering = true;
        item.Start();
        go.SetActive(false);
        _pageItem = item;
    }
    
    public void HandleClickExport()
    {
        if (_pageItem == null)
        {
            CreateExportPageItem();
        }

        // The callback receives whether the dialog was confirmed, the output path and an optional
        // list of page indices.
        Ins_ExportDialog.Instantiate().onSubmit = (ret, path, pages) =>
        {
            if (!ret)
            {
                return;
            }
            var instructionMakerPref = Preferences.Instance.InstructionMakerPref;
            List<Ins_PageDesign_PageItemMeta> pageItemMetaList;
            // Null pages means every page is exported. Otherwise each index picks an entry from
            // the current card list in the order given, and an index outside the list throws.
            if (pages is null)
            {
                pageItemMetaList = Ins_PageDesign_PageCardList.Current.PageItemMetaList;
            }
            else
            {
                var allPageItemMetaList = Ins_PageDesign_PageCardList.Current.PageItemMetaList;
                pageItemMetaList = new List<Ins_PageDesign_PageItemMeta>();
                foreach (var pageIndex in pages)
                {
                    pageItemMetaList.Add(allPageItemMetaList[pageIndex]);
                }
            }
            // Any format other than exactly "pdf" takes the PNG path. Size is capped at the
            // paper-size maximum: ExportSize 4000 with a maximum of 3000 renders at 3000. Forget
            // starts the task without awaiting it, so the callback returns before rendering
            // finishes.
            if (instructionMakerPref.ExportFormat.Equals("pdf"))
            {
                _renderTextureWorldExtension.RenderInsPagesAsPdfAsync(path, Mathf.Min(instructionMakerPref.ExportSize, instructionMakerPref.MaxExportSizeForCurrentPaperSize), _pageItem, pageItemMetaList).Forget();
            }
            else
            {
                _renderTextureWorldExtension.RenderInsPagesAsPngAsync(path, Mathf.Min(instructionMakerPref.ExportSize, instructionMakerPref.MaxExportSizeForCurrentPaperSize), instructionMakerPref.ExportFormatIsTransBg, _pageItem, pageItemMetaList).Forget();
            }
        };
    }

    private void Start()
    {
        InitEventHandler();
        UpdateZoomInputField();
    }
}

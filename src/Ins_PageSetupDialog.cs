/*
 * Edits an instruction file's page setup: paper type, orientation, custom size, margins, length
 * unit and CMYK color table. Zenject calls Init with the services when the factory creates the
 * dialog, and Start then copies PageSetupData into the m_ working fields and refreshes the inputs.
 * Input handlers change only these fields. Apply writes them back, converts size and margins to
 * pixels for the page view, clears cached step textures and camera data, and triggers a rebuild;
 * Cancel discards them. When the unit is millimeters, sizes and margins are shown and typed at one
 * tenth scale (centimeters) but stored in millimeters.
 */
using System;
using System.IO;
using Zenject;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.InstructionMaker;
using Studio.UI.Handler;
using UnityEngine;

public class Ins_PageSetupDialog : MonoBehaviour
{
    public delegate void BoolDelegate(bool value);

    /// <summary>
    /// Millimeter values are multiplied by this for display, e.g. a 15 mm margin shows as 1.5.
    /// </summary>
    private const float MULTIPLIER_MM_TO_CM = 0.1f;
    /// <summary>
    /// Turns display values typed at centimeter scale back into millimeters, e.g. 2 becomes 20 mm.
    /// </summary>
    private const float MULTIPLIER_CM_TO_MM = 10f;
    public SBTabControl ColorTableTabControl;

    public SBButton m_Button_EditColorTable;
    private SBButton m_Button_switchWidthHeight;
    /// <summary>
    /// Stored in the current m_unitType; x holds width in portrait, height otherwise (see
    /// OnChangeCustomSize).
    /// </summary>
    private Vector2 m_customSize;
    private UIInput m_Input_customSizeHeight;
    private UIInput m_Input_customSizeWidth;
    private UIInput m_Input_marginsBottom;
    private UIInput m_Input_marginsLeft;
    private UIInput m_Input_marginsRight;
    private UIInput m_Input_marginsTop;
    private bool m_isPortrait = false;
    /// <summary>
    /// Stored in m_unitType, ordered x top, y bottom, z left, w right.
    /// </summary>
    private Vector4 m_margins;
    private Ins_PageSetupData.PaperT m_paperType;
    private Ins_StyleHelper.LengthUnitT m_unitType;
    public SBTabControl UnitsTabControl;
    private bool m_useCMYK = false;
    /// <summary>
    /// Called with true on Apply and false on Cancel or Close.
    /// </summary>
    public BoolDelegate onSubmit;
    public SBPopupListRoot PaperSizePopupListRoot;
    
    private Script.Services.ILoadedFileService _loadedFileService;
    private StudioPathInfoManager _studioPathInfoManager;
    private IColorLibrary _colorLibrary;
    private Zenject.SignalBus _signalBus;
    private ILinkHandler _linkHandler;
    private IInstructionModeStateService _instructionModeStateService;

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");

        PanelForOverlay.HideShadow();
    }

    // Use this for initialization
    private void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");

        // 컴포넌트 초기화
        initComponents();

        // 이벤트 핸들러 초기화
        initEventHandler();

        // Without instruction data the handlers stay wired but the fields keep their defaults and
        // the shadow is not shown.
        if (! Script.LDrawFiles.LDrawExtension.TryGetInsData(_loadedFileService.LoadedFile, out var insData))
        {
            Debug.LogError("No instruction data found in the loaded file.");
            return;
        }

        // 이전 데이터에 따라 각 항목 초기화
        var data = insData.PageSetupData;

        this.m_paperType = data.PaperType;
        this.m_unitType = data.LengthUnit;
        this.m_customSize = data.CustomSize;
        this.m_isPortrait = data.IsPortrait;
        this.m_margins = data.Margins;
        this.m_useCMYK = data.UseCMYKColorTable;

        // Goes through the name round-trip so the popup label is set and the size inputs refresh.
        OnSelectPaperType(m_paperType.ToString());

        // The unit tab index is the LengthUnitT value itself; color tab 1 means CMYK.
        UnitsTabControl.SetActiveTab((int) m_unitType, true);
        ColorTableTabControl.SetActiveTab(m_useCMYK ? 1 : 0, true);

        UpdatePageSize();
        // Runs after the unit is restored so validation and rounding match it.
        UpdateMargins();

        PanelForOverlay.ShowShadow();
    }

    private void initComponents()
    {
        // Children are found by fixed hierarchy names, so renaming an object in the prefab breaks
        // these lookups.
        var panel = transform.Find("Panel");

        // Custom Size Setup
        var customSize = panel.Find("Container").Find("CustomSize");

        m_Input_customSizeWidth = customSize.Find("Width").Find("Input").GetComponent<UIInput>();
        m_Input_customSizeHeight = customSize.Find("Height").Find("Input").GetComponent<UIInput>();
        m_Button_switchWidthHeight = customSize.Find("Switch").GetComponent<SBButton>();

        // Margins Setup
        var margins = panel.Find("Container").Find("Margins");

        m_Input_marginsTop = margins.Find("Top").Find("Input").GetComponent<UIInput>();
        m_Input_marginsBottom = margins.Find("Bottom").Find("Input").GetComponent<UIInput>();
        m_Input_marginsLeft = margins.Find("Left").Find("Input").GetComponent<UIInput>();
        m_Input_marginsRight = margins.Find("Right").Find("Input").GetComponent<UIInput>();

        foreach (object item in Enum.GetValues(typeof (Ins_PageSetupData.PaperT)))
        {
            // The popup lists the enum names, the same strings OnSelectPaperType parses back with
            // Enum.Parse.
            PaperSizePopupListRoot.subItems.Add(item.ToString());
        }
    }

    private void initEventHandler()
    {
        var btn_Apply = transform.Find("Panel").Find("Apply").GetComponent<SBButton>();
        var btn_Cancel = transform.Find("Panel").Find("Cancel").GetComponent<SBButton>();
        var btn_Close = transform.Find("Panel").Find("Title").Find("Close").GetComponent<SBButton>();

        EventDelegate.Add(btn_Apply.onClick, OnClickApply);
        EventDelegate.Add(btn_Cancel.onClick, OnClickCancel);
        EventDelegate.Add(btn_Close.onClick, OnClickCancel);

        // Paper Size List Menu
        PaperSizePopupListRoot.onPopup = OnPopupPaperSize;
        PaperSizePopupListRoot.onSelectMenuItem = delegate(SBMenuItem menuItem) { OnSelectPaperType(menuItem.name); };

        // Unit Tab
        UnitsTabControl.onActived += OnChangeUnit;

        // Custom Size Input
        EventDelegate.Add(m_Input_customSizeWidth.onChange, OnChangeCustomSize);
        // onChange only acts while a field is focused; the onDeselected handlers below clamp and
        // rewrite the final value once focus leaves.
        EventDelegate.Add(m_Input_customSizeHeight.onChange, OnChangeCustomSize);

        EventDelegate.Add(m_Input_customSizeWidth.onDeselected, OnConfirmChangeCustomSize);
        EventDelegate.Add(m_Input_customSizeHeight.onDeselected, OnConfirmChangeCustomSize);

        // Custom Size - Switch
        EventDelegate.Add(m_Button_switchWidthHeight.onClick, delegate
        {
            // Switching orientation only flips the flag; m_customSize is reinterpreted through it,
            // not swapped.
            m_isPortrait = !m_isPortrait;
            UpdatePageSize();
        });

        // Margins Input
        EventDelegate.Add(m_Input_marginsTop.onChange, OnChangeMargins);
        EventDelegate.Add(m_Input_marginsBottom.onChange, OnChangeMargins);
        EventDelegate.Add(m_Input_marginsLeft.onChange, OnChangeMargins);
        EventDelegate.Add(m_Input_marginsRight.onChange, OnChangeMargins);

        // Color Table Tab
        ColorTableTabControl.onActived += OnChangeColorTable;

        // Edit color.ldr
        EventDelegate.Add(m_Button_EditColorTable.onClick, EditCustomColorDefinitionFile);
    }

    private void OnClickApply()
    {
        try
        {
            // Reloads color definitions that EditCustomColorDefinitionFile may have changed; a
            // failure is logged so the rest of Apply still runs.
            _colorLibrary.LoadCustomColorDefinitionFromUserLocalPaths();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        
        if (onSubmit != null)
            onSubmit(true);
        
        // Fields are written into the loaded file's live PageSetupData object, not into a copy.
        if (! Script.LDrawFiles.LDrawExtension.TryGetInsData(_loadedFileService.LoadedFile, out var insData))
        {
            Debug.LogError("No instruction data found in the loaded file.");
            return;
        }

        var data = insData.PageSetupData;

        data.PaperType = m_paperType;
        data.IsPortrait = m_isPortrait;
        data.LengthUnit = m_unitType;
        data.CustomSize = m_customSize;
        data.Margins = m_margins;
        data.UseCMYKColorTable = m_useCMYK;
        
        _instructionModeStateService.ForceUpdateCMYK(m_useCMYK);
        // Cached renders may use the old color table, so they are discarded after the CMYK switch.
        RenderTextureGenerator.ClearCache();

        // 새로운 설정값 삽입
        Vector2 pageSize = Ins_PageSetupData.GetPageSize(
            m_paperType,
            Ins_StyleHelper.LengthUnitT.Pixels,
            m_isPortrait,
            data.CustomSize,
            m_unitType);
        // Margins are scaled from the working unit to pixels with one multiplier, e.g. centimeters
        // times the cm-to-pixel factor.
        Vector4 margins = m_margins * Ins_StyleHelper.LengthUnit.GetMultiplier(m_unitType, Ins_StyleHelper.LengthUnitT.Pixels);

        if (Ins_PageDesign_PageView.Current != null)
        {
            Ins_PageDesign_PageView.Current.SetPageSize(pageSize, margins);
        }

        if (Ins_PageDesign_PageCardList.Current != null)
        {
            // 캐시 무효화
            // 스테핑에서 바뀌는 것들... 뷰포트를 가지고 설정하는데 그걸 없앰이된다.  
            foreach (var pageMeta in Ins_PageDesign_PageCardList.Current.PageItemMetaList)
            {
                foreach (var slot in pageMeta.SlotMetaList)
                {
                    if (slot.Contents.StepMeta != null)
                    {
                        slot.Contents.StepMeta.ClearCachedTexture();
                        slot.Contents.StepMeta.CachedStepItemData.DefaultCameraControlInfo = null;
                    }
                }
            }
            
            Ins_PageDesign_PageCardList.Current.SetIsNeedRebuildAll(true);
        }

        if (Ins_StepEditor.Current != null)
        {
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }

        // Apply always closes the dialog, even when there is no page view, card list or step
        // editor.
        Destroy(gameObject);
    }

    private void OnClickCancel()
    {
        if (onSubmit != null)
            onSubmit(false);

        Destroy(gameObject);
    }

    private void OnPopupPaperSize()
    {
        var maskPopList = PaperSizePopupListRoot.PopUpGO.transform.Find("Scroll View").GetComponent<UIPanel>();
        maskPopList.clipSoftness = Vector2.zero;
        maskPopList.depth = 22;

        var popList = PaperSizePopupListRoot.PopUpGO.GetComponent<SBPopUpList>();
        var listItems = popList.GetMenuItems();
        // Every menu item gets the current paper name, so showIcon can mark the selected one.
        var currentSelectedItemName = m_paperType.ToString();

        foreach (var item in listItems)
        {
            item.GetComponent<SBMenuItem_Style8>().showIcon(currentSelectedItemName);
        }
    }

    private void OnSelectPaperType(string name)
    {
        // Throws for a name outside PaperT; callers pass enum names or menu items built from them.
        m_paperType = (Ins_PageSetupData.PaperT)Enum.Parse(typeof (Ins_PageSetupData.PaperT), name);
        PaperSizePopupListRoot.transform.Find("name").GetComponent<UILabel>().text = name;

        UpdatePageSize();
    }

    private void UpdatePageSize()
    {
        // Asks for the size already in the working unit, so the conversion below keeps the unit
        // and only rounds.
        var pageSize = Ins_PageSetupData.GetPageSize(m_paperType, m_unitType, m_isPortrait, m_customSize, m_unitType);
        var isPixel = m_unitType == Ins_StyleHelper.LengthUnitT.Pixels;

        if (!isPixel)
        {
            pageSize = Ins_StyleHelper.LengthUnit.ConvertUnits(pageSize, m_unitType, m_unitType, 3);
        }
        else
        {
            // Pixels are shown as whole numbers to match the Integer validation set below.
            pageSize.x = Mathf.RoundToInt(pageSize.x);
            pageSize.y = Mathf.RoundToInt(pageSize.y);
        }

        if (m_unitType == Ins_StyleHelper.LengthUnitT.Millimeters)
        {
            pageSize = pageSize * MULTIPLIER_MM_TO_CM;
        }

        var validation = isPixel ?
            UIInput.Validation.Integer :
            UIInput.Validation.Float;
        m_Input_customSizeWidth.validation = validation;
        m_Input_customSizeHeight.validation = validation;

        // A field being edited is not overwritten, so typing is not disturbed by this refresh.
        if (!m_Input_customSizeWidth.isSelected)
        {
            m_Input_customSizeWidth.Set(pageSize.x.ToString(), false);
        }

        if (!m_Input_customSizeHeight.isSelected)
        {
            m_Input_customSizeHeight.Set(pageSize.y.ToString(), false);
        }
    }

    private void UpdateMargins()
    {
        var isPixel = m_unitType == Ins_StyleHelper.LengthUnitT.Pixels;
        var validation = isPixel ?
            UIInput.Validation.Integer :
            UIInput.Validation.Float;
        m_Input_marginsTop.validation = validation;
        m_Input_marginsBottom.validation = validation;
        m_Input_marginsLeft.validation = validation;
        m_Input_marginsRight.validation = validation;

        // Example: 12.345 mm becomes 1.2345 and is shown as "1.23"; pixel margins round to whole
        // numbers.
        var margins = m_margins;
        if (m_unitType == Ins_StyleHelper.LengthUnitT.Millimeters)
        {
            margins *= MULTIPLIER_MM_TO_CM;
        }
        m_Input_marginsTop.Set(Math.Round(margins.x, isPixel ? 0 : 2).ToString(), false);
        m_Input_marginsBottom.Set(Math.Round(margins.y, isPixel ? 0 : 2).ToString(), false);
        m_Input_marginsLeft.Set(Math.Round(margins.z, isPixel ? 0 : 2).ToString(), false);
        m_Input_marginsRight.Set(Math.Round(margins.w, isPixel ? 0 : 2).ToString(), false);
    }

    private void OnChangeUnit(int index)
    {
        var newUnit = (Ins_StyleHelper.LengthUnitT)index;
        // Only the custom size is user data; preset sizes come from the paper type, so only
        // margins always need converting.
        if (m_paperType == Ins_PageSetupData.PaperT.Custom)
        {
            m_customSize = Ins_StyleHelper.LengthUnit.ConvertUnits(m_customSize, m_unitType, newUnit);
        }
        m_margins = Ins_StyleHelper.LengthUnit.ConvertUnits(m_margins, m_unitType, newUnit);

        // Set after the conversions because they need the old unit as their source.
        m_unitType = newUnit;

        UpdatePageSize();
        UpdateMargins();
    }

    private void OnChangeColorTable(int index)
    {
        m_useCMYK = index == 1;
    }

    private void OnChangeCustomSize()
    {
        // Only edits made while a size field is focused count here.
        if (!m_Input_customSizeWidth.isSelected &&
            !m_Input_customSizeHeight.isSelected)
        {
            return;
        }

        try
        {
            // Partial text such as an empty field fails to parse; the empty catch then leaves
            // m_customSize unchanged.
            var width = float.Parse(m_Input_customSizeWidth.value);
            var height = float.Parse(m_Input_customSizeHeight.value);
            // Limits are converted from pixels to the working unit and, for millimeters, to the
            // centimeter display scale, so they match what was typed.
            var minSize = Ins_StyleHelper.LengthUnit.ConvertUnits(
                MULTIPLIER_CM_TO_MM, Ins_StyleHelper.LengthUnitT.Pixels, m_unitType);
            var maxSize = Ins_StyleHelper.LengthUnit.ConvertUnits(
               Ins_PageSetupData.MaxPageSizeInPixel, Ins_StyleHelper.LengthUnitT.Pixels, m_unitType);
            if (m_unitType == Ins_StyleHelper.LengthUnitT.Millimeters)
            {
                minSize *= MULTIPLIER_MM_TO_CM;
                maxSize *= MULTIPLIER_MM_TO_CM;
            }
            // Each side is clamped to [minSize, maxSize]; e.g. in millimeter mode a typed 21 stays
            // 21 if in range and is stored as 210 mm below.
            width = Mathf.Max(Mathf.Min(width, maxSize), minSize);
            height = Mathf.Max(Mathf.Min(height, maxSize), minSize);

            if (m_isPortrait)
            {
                m_customSize.x = width;
                m_customSize.y = height;
            }
            else
            {
                m_customSize.x = height;
                m_customSize.y = width;
            }
            if (m_unitType == Ins_StyleHelper.LengthUnitT.Millimeters)
            {
                m_customSize = m_customSize * MULTIPLIER_CM_TO_MM;
            }

            // Any valid edit switches the paper to Custom; the focused field is not rewritten by
            // the refresh this triggers.
            OnSelectPaperType(Ins_PageSetupData.PaperT.Custom.ToString());
        }
        catch
        {
        }
    }

    private void OnConfirmChangeCustomSize()
    {
        // Same parse and clamp as OnChangeCustomSize but without the focus check; after
        // deselection the refresh rewrites both fields with the clamped values.
        try
        {
            var width = float.Parse(m_Input_customSizeWidth.value);
            var height = float.Parse(m_Input_customSizeHeight.value);
            var minSize = Ins_StyleHelper.LengthUnit.ConvertUnits(
                MULTIPLIER_CM_TO_MM, Ins_StyleHelper.LengthUnitT.Pixels, m_unitType);
            var maxSize = Ins_StyleHelper.LengthUnit.ConvertUnits(
               Ins_PageSetupData.MaxPageSizeInPixel, Ins_StyleHelper.LengthUnitT.Pixels, m_unitType);
            if (m_unitType == Ins_StyleHelper.LengthUnitT.Millimeters)
            {
                minSize *= MULTIPLIER_MM_TO_CM;
                maxSize *= MULTIPLIER_MM_TO_CM;
            }
            width = Mathf.Max(Mathf.Min(width, maxSize), minSize);
            height = Mathf.Max(Mathf.Min(height, maxSize), minSize);

            if (m_isPortrait)
            {
                m_customSize.x = width;
                m_customSize.y = height;
            }
            else
            {
                m_customSize.x = height;
                m_customSize.y = width;
            }
            if (m_unitType == Ins_StyleHelper.LengthUnitT.Millimeters)
            {
                m_customSize = m_customSize * MULTIPLIER_CM_TO_MM;
            }

            OnSelectPaperType(Ins_PageSetupData.PaperT.Custom.ToString());
        }
        catch
        {
        }
    }

    private void OnChangeMargins()
    {
        if (!m_Input_marginsTop.isSelected &&
            !m_Input_marginsBottom.isSelected &&
            !m_Input_marginsLeft.isSelected &&
            !m_Input_marginsRight.isSelected)
        {
            return;
        }

        try
        {
            // Negative values become 0. All four fields are parsed before any is stored, so one
            // bad field keeps every margin unchanged.
            var top = Mathf.Max(0, float.Parse(m_Input_marginsTop.value));
            var bottom = Mathf.Max(0, float.Parse(m_Input_marginsBottom.value));
            var left = Mathf.Max(0, float.Parse(m_Input_marginsLeft.value));
            var right = Mathf.Max(0, float.Parse(m_Input_marginsRight.value));

            m_margins.x = top;
            m_margins.y = bottom;
            m_margins.z = left;
            m_margins.w = right;

            if (m_unitType == Ins_StyleHelper.LengthUnitT.Millimeters)
            {
                // Converts back from the centimeter display scale; e.g. typed 1.5 is stored as 15
                // mm.
                m_margins = m_margins * MULTIPLIER_CM_TO_MM;
            }
        }
        catch
        {
        }
    }

    private void EditCustomColorDefinitionFile()
    {
        var filePath = _colorLibrary.CachedCustomColorDefinitionFilePath;

        // 정의도니 파일 없을떄
        if (!File.Exists(filePath))
        {
            File.Copy(_studioPathInfoManager.ApplicationDataDirectory + "CustomColorDefinition.txt", filePath);
        }

        var path = "file://" + filePath;

        // 플랫폼별 예외처리
        if (UnityEngine.Application.platform == RuntimePlatform.OSXEditor ||
            UnityEngine.Application.platform == RuntimePlatform.OSXPlayer)
        {
            // Spaces are percent-encoded in the file URL on macOS editor and player only.
            path = path.Replace(" ", "%20");
        }

        _linkHandler.OpenLink(path);
    }
    
    /// <summary>
    /// Called by Zenject when the factory creates the dialog, before Start runs.
    /// </summary>
    [Inject]
    public void Init(
        Script.Services.ILoadedFileService loadedFileService,
        StudioPathInfoManager studioPathInfoManager, 
        IColorLibrary colorLibrary,
        Zenject.SignalBus signalBus,
        ILinkHandler linkhandler,
        IInstructionModeStateService instructionModeStateService)
    {
        _loadedFileService = loadedFileService;
        _studioPathInfoManager = studioPathInfoManager;
        _colorLibrary = colorLibrary;
        _signalBus = signalBus;
        _linkHandler = linkhandler;
        _instructionModeStateService = instructionModeStateService;
    }
}

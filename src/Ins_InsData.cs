/*
 * Holds one building-instruction document in memory (page setup, global style, the ordered page
 * list, and the content-item, buffer-exchange and callout collections) and keeps it in line with
 * the LDraw model. A document is filled either from saved XML bytes, which are first converted to
 * the V2 layout, or straight from the loaded model with one page per step. writeToXMLDocument and
 * write produce the XML again, optionally turned back into V1. Editing operations regroup slots
 * across pages: template conversion, pulling and pushing slots, and turning submodel steps into a
 * callout and back. Each has a Simulate counterpart that computes the affected range or start
 * position without changing pages, and most of them end with NotifyPageDataChanged, which fires
 * onPageDataChanged.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using UnityEngine;
using Script.InstructionMaker.DataV2;
using Script.LDrawFiles;
using Zenject;

/// <summary>
/// Pages and collections created by this class are given this instance as their owner. The page
/// list is the central state that the editing methods below rearrange in place.
/// </summary>
public class Ins_InsData
{
    /// <summary>
    /// Zenject placeholder factory; Create() builds the instance through the container, which
    /// supplies the three constructor arguments.
    /// </summary>
    [UsedImplicitly]
    public class Factory : PlaceholderFactory<Ins_InsData>
    {
    }
    
    /// <summary>
    /// Created in the constructor with this instance and read and written under the ContentItems
    /// element; page content items are looked up here by page GUID.
    /// </summary>
    public Script.InstructionMaker.DataV2.IContentItemCollectionData ContentItemCollectionData { get; private set; }
    /// <summary>
    /// Created in the constructor; loaded from and saved to the BufferExchangeCollectionData
    /// element.
    /// </summary>
    public Script.InstructionMaker.DataV2.IBufferExchangeCollectionData BufferExchangeCollectionData { get; private set; }
    /// <summary>
    /// Holds callouts keyed by target part UID. UpdateCalloutData reconciles it with the model, and
    /// the callout conversions add to and remove from it.
    /// </summary>
    public InstructionMaker.DataV2.ICallOutCollectionData CallOutCollectionData { get; private set; }

    /// <summary>
    /// Document of the file held by LoadedFileService, or null when no file is loaded. Several
    /// methods here also reach that loaded file directly instead of using this instance's
    /// m_ldrawFile.
    /// </summary>
    public static Ins_InsData Current
    {
        get
        {
            if (Script.Services.LoadedFileService.Instance.LoadedFile is { } loadedFile)
                return loadedFile.GetInsData();
            return null;
        }
    }

    /// <summary>
    /// Parameterless callback type, used for onPageDataChanged and for the local page-building
    /// helper in ConvertTemplate.
    /// </summary>
    public delegate void VoidDelegate();

    public const string ModelDataKey = "InstructionData";

    /// <summary>
    /// Root element name for both saving and loading. InitWithByteArray looks for it at the top of
    /// the converted document, so renaming it stops existing files from loading any section.
    /// </summary>
    public const string RootNodeName = "Instruction";
    /// <summary>
    /// Names the pages container on save and load, and the temporary root in ClonePageItemDataList.
    /// </summary>
    public const string PagesNodeName = "Pages";

    /// <summary>
    /// Emptied by Clear and rebuilt from the pages by ReBuildImageResources.
    /// </summary>
    private Script.InstructionMaker.IInstructionImageResourceCollection _imageResourceCollection =
        new Script.InstructionMaker.InsImageResourceCollection();

    /// <summary>
    /// Set by InitWithByteArray or InitWithLDrawFile. SaveVersion dereferences it, so reading
    /// SaveVersion or calling IsOlderThan before either Init method throws.
    /// </summary>
    private LDrawFile m_ldrawFile;

    /// <summary>
    /// Page setup and style start as defaults from the constructor and are replaced when the loaded
    /// XML has exactly one matching element.
    /// </summary>
    private Ins_PageSetupData m_pageSetupData;
    private Ins_StyleData m_styleData;

    /// <summary>
    /// Emptied by Clear. The property below hands out this same list, so callers fill it directly.
    /// </summary>
    private List<Color> m_backgroundColorListForSubmodelPreview = new List<Color>();

    /// <summary>
    /// Custom layouts read from the loaded file, keyed by id. On save they are the fallback when
    /// the preferences hold no layout with that id. A duplicate id while loading makes Add throw,
    /// which ends the load through the catch in InitWithByteArray.
    /// </summary>
    private Dictionary<string, Ins_CustomLayoutData> m_customLayoutIdToData =
        new Dictionary<string, Ins_CustomLayoutData>();

    /// <summary>
    /// Public multicast field invoked by NotifyPageDataChanged; subscribers run synchronously
    /// inside whichever edit raised it.
    /// </summary>
    public VoidDelegate onPageDataChanged;

    /// <summary>
    /// Assigning the same reference does nothing. A different one becomes current and gets
    /// NotifyChangedAll, so the value must not be null. InitWithByteArray writes the field directly
    /// and skips that notification.
    /// </summary>
    public Ins_StyleData StyleData
    {
        get => m_styleData;
        set
        {
            if (m_styleData == value) return;
            m_styleData = value;
            m_styleData.NotifyChangedAll();
        }
    }

    public Ins_PageSetupData PageSetupData => m_pageSetupData;

    /// <summary>
    /// Paper size is converted to pixels and truncated by the int cast, so 1240.9 becomes 1240; the
    /// height works the same way.
    /// </summary>
    public int DocumentWidth => (int) m_pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).x;
    public int DocumentHeight => (int) m_pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y;

    private List<Ins_PageItemData> m_pageDataList = new List<Ins_PageItemData>();

    /// <summary>
    /// Setting null empties the current list in place. Any other value is adopted as the list
    /// itself, not copied, and each page's ParentInsData is pointed here, so code holding the old
    /// list keeps a separate object.
    /// </summary>
    public List<Ins_PageItemData> PageDataList
    {
        get => m_pageDataList;
        set
        {
            if (value == null)
            {
                m_pageDataList.Clear();
            }
            else
            {
                m_pageDataList = value;
                for (int i = 0; i < m_pageDataList.Count; i++)
                {
                    m_pageDataList[i].ParentInsData = this;
                }
            }
        }
    }

    public Color BackgroundColorForPartsList { get; set; }

    public List<Color> BackgroundColorListForSubmodelPreview => m_backgroundColorListForSubmodelPreview;

    public Script.InstructionMaker.IInstructionImageResourceCollection ImageResourceCollection =>
        _imageResourceCollection;

    /// <summary>
    /// Every page this class makes comes from this factory, which receives this instance as the
    /// page's owner.
    /// </summary>
    private readonly Ins_PageItemData.Factory _pageItemDataFactory;
    /// <summary>
    /// Serializes the model's steps, maps serialized steps to step item data, and is rebuilt after
    /// page-list changes.
    /// </summary>
    private readonly InstructionMaker.IStepItemDataService _stepItemDataService;

    /// <summary>
    /// Version from m_ldrawFile's file info. After either Init method it reflects the replacement
    /// made there when a local version is available.
    /// </summary>
    public Studio.DataModel.Version.Version_Date SaveVersion => m_ldrawFile.StudioFileInfo.Version.version;

    /// <summary>
    /// Dependencies come from the Zenject container. The content item collection is given this
    /// instance while m_styleData and m_pageSetupData are still null. The two collections created
    /// last get an instance whose defaults are already set.
    /// </summary>
    public Ins_InsData(
          Script.InstructionMaker.DataV2.ContentItemCollectionData.Factory contentItemsFactory
        , Ins_PageItemData.Factory pageItemDataFactory
        , InstructionMaker.IStepItemDataService stepItemDataService)
    {
        _pageItemDataFactory = pageItemDataFactory;
        _stepItemDataService = stepItemDataService;
        ContentItemCollectionData = contentItemsFactory.Create(this);
        m_styleData = new Ins_StyleData();
        m_pageSetupData = new Ins_PageSetupData();
        BufferExchangeCollectionData = new Script.InstructionMaker.DataV2.BufferExchangeCollectionData(this);
        CallOutCollectionData = new Script.InstructionMaker.DataV2.CallOutCollectionData(this);
    }

    /// <summary>
    /// Raises onPageDataChanged only when something is subscribed, so an empty delegate doesn't
    /// throw.
    /// </summary>
    public void NotifyPageDataChanged()
    {
        if (onPageDataChanged != null)
        {
            onPageDataChanged();
        }
    }

    /// <summary>
    /// Resets only pages, submodel preview colors and image resources. Style, page setup, the three
    /// collections and the custom layout map keep their contents. InitWithLDrawFile calls it first.
    /// </summary>
    private void Clear()
    {
        m_pageDataList.Clear();
        m_backgroundColorListForSubmodelPreview.Clear();
        _imageResourceCollection.Clear();
    }

    /// <summary>
    /// Passes this instance so the collection can rebuild its lookup from the current document.
    /// </summary>
    public void ReBuildImageResources()
    {
        _imageResourceCollection.ReBuildDic(this);
    }

    /// <summary>
    /// Sets the owner, then appends when index is negative or at least Count, and otherwise inserts
    /// before the page at that position. With three pages, index 3 or -1 appends, while index 1
    /// makes the new page second.
    /// </summary>
    private void AddPageData(Ins_PageItemData newPageData, int index = -1)
    {
        newPageData.ParentInsData = this;
        if (index < 0 || index >= m_pageDataList.Count)
        {
            m_pageDataList.Add(newPageData);
        }
        else
        {
            m_pageDataList.Insert(index, newPageData);
        }
    }

    /// <summary>
    /// Loads a saved instruction document. The bytes are parsed and converted to V2, and each
    /// section is read only if present. Any exception is logged and the remaining sections are
    /// skipped, leaving whatever was already read in place.
    /// </summary>
    public void InitWithByteArray(LDrawFile ldrawFile, byte[] bytes)
    {
        m_ldrawFile = ldrawFile;

        var doc = new XmlDocument();
        // No external resources such as DTDs are resolved while loading.
        doc.XmlResolver = null;
        using (var ms = new MemoryStream(bytes))
        {
            // Everything inside this try shares one catch, so pages already added stay in the list
            // if a later section throws.
            try
            {
                doc.Load(ms);

                // V2形式にしておく （V1形式のInstructionからの変換も兼ねる）
                doc = Script.InstructionMaker.Converter.V2.InstructionV2Converter.ConvertToV2(doc);

                // Null when the root element is missing; the ?. chains below then make every
                // section a no-op.
                XmlElement rootNode = doc.SelectSingleNode(RootNodeName) as XmlElement;

                var globalSettings = rootNode?.SelectNodes("GlobalSetting");
                // Exactly one GlobalSetting is required; none or several leave the constructor
                // defaults for page setup and style.
                if (globalSettings != null && globalSettings.Count == 1)
                {
                    var globalSetting = globalSettings.Item(0) as XmlElement;

                    var pageSetupList = globalSetting?.SelectNodes("PageSetup");
                    if (pageSetupList != null && pageSetupList.Count == 1)
                    {
                        // Same single-element rule for PageSetup; the parsed data replaces the
                        // default object.
                        m_pageSetupData = new Ins_PageSetupData(pageSetupList.Item(0) as XmlElement);
                    }

                    var globalStyleList = globalSetting?.SelectNodes("GlobalStyle");
                    if (globalStyleList != null && globalStyleList.Count == 1)
                    {
                        // Stored in the field directly, so the StyleData setter's NotifyChangedAll
                        // is not triggered here.
                        m_styleData = new Ins_StyleData(this, globalStyleList.Item(0) as XmlElement);
                    }
                }

                // Pages are read only when there is exactly one Pages element.
                var pagesList = rootNode?.SelectNodes(PagesNodeName);
                if (pagesList != null && pagesList.Count == 1)
                {
                    var pages = pagesList[0] as XmlElement;
                    var pageNodeList = pages?.SelectNodes("Page");
                    // When pageNodeList is null the lifted comparison with null is false, so the
                    // body never runs.
                    for (int i = 0; i < pageNodeList?.Count; i++)
                    {
                        // Pages are appended in document order, because AddPageData with no index
                        // appends.
                        var newNode = _pageItemDataFactory.Create(this);
                        newNode.InitWithXml(pageNodeList.Item(i) as XmlElement);
                        AddPageData(newNode);
                    }
                }

                // Content Item
                var contentNode = rootNode?.SelectSingleNode("ContentItems");
                // Each collection loads only when its element exists; otherwise it keeps what the
                // constructor created.
                if (contentNode != null)
                    ContentItemCollectionData.InitWithXml(contentNode as XmlElement);

                var bufferNode = rootNode?.SelectSingleNode("BufferExchangeCollectionData");
                if (bufferNode != null)
                    BufferExchangeCollectionData.InitWithXml(bufferNode as XmlElement);

                var calloutNode = rootNode?.SelectSingleNode("CallOutCollectionData");
                if (calloutNode != null)
                    CallOutCollectionData.InitWithXml(calloutNode as XmlElement);

                // The XPath union matches CustomLayout elements directly under the root and those
                // inside a CustomLayouts wrapper, which is how writeToXMLDocument saves them.
                var customLayoutDataNodes = rootNode?.SelectNodes("CustomLayout | CustomLayouts/CustomLayout");
                for (int i = 0; i < customLayoutDataNodes?.Count; i++)
                {
                    var customLayoutData = new Ins_CustomLayoutData(customLayoutDataNodes.Item(i) as XmlElement);
                    // Dictionary.Add throws on a repeated id, ending the load in the catch below.
                    m_customLayoutIdToData.Add(customLayoutData.id, customLayoutData);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged. The method still returns normally and runs the version
                // update below.
                Debug.LogException(e);
            }
        }

        // When a local version exists, the file info is replaced by a new one carrying that
        // version. Only the parts DB version and part count are copied from the old info, and
        // other fields start at their defaults. SaveVersion reads this replaced object afterwards.
        if (Studio.Application.Services.LocalRepository.Instance.getVersionInfo() != null)
        {
            var originalFileInfo = m_ldrawFile.StudioFileInfo;
            m_ldrawFile.StudioFileInfo = new Studio.DataModel.Info.StudioFileInfo()
            {
                Version = Studio.Application.Services.LocalRepository.Instance.getVersionInfo(),
                PartsDBVersion = originalFileInfo.PartsDBVersion,
                PartCount = originalFileInfo.PartCount
            };
        }
    }

    /// <summary>
    /// Builds a fresh document from the model: after Clear, each serialized step becomes one page
    /// holding one slot. Steps come from the first submodel of the file held by LoadedFileService,
    /// while ldrawFile is the file passed to the serializer and stored as m_ldrawFile.
    /// </summary>
    public void InitWithLDrawFile(LDrawFile ldrawFile)
    {
        Clear();

        m_ldrawFile = ldrawFile;

        List<Ins_SerializedLDrawStep> serializedStepList =
            _stepItemDataService.SerializeSteps2(ldrawFile, Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0], null, null);
        
        for (int i = 0; i < serializedStepList.Count; i++)
        {
            var serializedStep = serializedStepList[i];
            var stepItemData = new Ins_StepItemData(this);
            stepItemData.SerializedStep = serializedStep;
            // Camera settings are copied into a new CameraControlInfo built from the step's own,
            // and only when the step has one.
            if (serializedStep.LDrawStep.CameraControlInfo != null)
                stepItemData.CameraControlInfo = new Studio.DataModel.Camera.CameraControlInfo(serializedStep.LDrawStep.CameraControlInfo);

            // Step goes into a slot and the slot into a new page, so the page count equals the
            // step count.
            var slotItemData = new Ins_SlotItemData(stepItemData);
            var pageItemData = _pageItemDataFactory.Create(this);
            pageItemData.Initialize(slotItemData);
            AddPageData(pageItemData);
        }

        // Same file info replacement as at the end of InitWithByteArray.
        if (Studio.Application.Services.LocalRepository.Instance.getVersionInfo() != null)
        {
            var originalFileInfo = m_ldrawFile.StudioFileInfo;
            m_ldrawFile.StudioFileInfo = new Studio.DataModel.Info.StudioFileInfo()
            {
                Version = Studio.Application.Services.LocalRepository.Instance.getVersionInfo(),
                PartsDBVersion = originalFileInfo.PartsDBVersion,
                PartCount = originalFileInfo.PartCount
            };
        }
    }

    /// <summary>
    /// Appends the root element to xmlDoc, so the document must not already have one, since
    /// XmlDocument allows a single root. Sections are written as GlobalSetting, Pages, the three
    /// collections, then CustomLayouts, which are the names InitWithByteArray reads back.
    /// </summary>
    public void writeToXMLDocument(XmlDocument xmlDoc)
    {
        var rootNode = xmlDoc.CreateElement(RootNodeName);
        xmlDoc.AppendChild(rootNode);

        writeGlobalSettingToXMLDocument(xmlDoc, rootNode);

        var pagesNode = xmlDoc.CreateElement(PagesNodeName);
        rootNode.AppendChild(pagesNode);
        // Each page writes its own Page element under Pages, in list order.
        foreach (var pageItemData in PageDataList)
        {
            pageItemData.WriteToXml(xmlDoc, pagesNode);
        }

        // Content items
        ContentItemCollectionData.WriteToXml(xmlDoc, rootNode);

        // ブバッファ交換機能の情報を追加する
        BufferExchangeCollectionData.WriteToXml(xmlDoc, rootNode);

        // CallOut
        CallOutCollectionData.WriteToXml(xmlDoc, rootNode);

        // Custom layout
        var customLayoutsNode = xmlDoc.CreateElement("CustomLayouts");
        rootNode.AppendChild(customLayoutsNode);
        // Only layouts referenced by CustomPreset pages are saved. The set keeps each id once even
        // when many pages share it.
        var customLayoutIdSet = new HashSet<string>();
        for (int i = 0; i < m_pageDataList.Count; i++)
        {
            if (m_pageDataList[i].Template == Ins_PageDesign_TemplateT.CustomPreset)
            {
                customLayoutIdSet.Add(m_pageDataList[i].CustomLayoutId);
            }
        }

        foreach (var customLayoutId in customLayoutIdSet)
        {
            Debug.Log(customLayoutId);
            // The preferences copy wins. The copy loaded from the file is used only when
            // preferences return null, and an id found in neither is not written.
            var customLayoutData = Preferences.Instance.InstructionMakerPref.GetCustomLayoutData(customLayoutId);
            if (customLayoutData != null || m_customLayoutIdToData.TryGetValue(customLayoutId, out customLayoutData))
                customLayoutData.WriteToXML(xmlDoc, customLayoutsNode);
        }
    }

    /// <summary>
    /// Writes one GlobalSetting element holding a PageSetup and a GlobalStyle child, the single
    /// elements InitWithByteArray expects. Each child is filled before being attached.
    /// </summary>
    private void writeGlobalSettingToXMLDocument(XmlDocument xmlDoc, XmlNode parentNode)
    {
        var globalSettingNode = xmlDoc.CreateElement("GlobalSetting");
        parentNode.AppendChild(globalSettingNode);

        var pageSetupNode = xmlDoc.CreateElement("PageSetup");
        m_pageSetupData.WriteToXML(xmlDoc, pageSetupNode);
        globalSettingNode.AppendChild(pageSetupNode);

        var globalStyleNode = xmlDoc.CreateElement("GlobalStyle");
        m_styleData.WriteToXML(xmlDoc, globalStyleNode);
        globalSettingNode.AppendChild(globalStyleNode);
    }

    /// <summary>
    /// Serializes into a fresh XmlDocument and returns its markup. With saveInOldFormat, the V2
    /// tree is converted to V1 with this instance passed to the converter before returning.
    /// </summary>
    public string write(bool saveInOldFormat = false)
    {
        XmlDocument xmlDoc = new XmlDocument();
        writeToXMLDocument(xmlDoc);

        if (saveInOldFormat)
        {
            var v1Doc = Script.InstructionMaker.Converter.V1.InstructionV1Converter.ConvertToV1(xmlDoc, this);
            return v1Doc.OuterXml;
        }
        else
        {
            return xmlDoc.OuterXml;
        }
    }


    /// <summary>
    /// Creates a page around one new empty slot and places it by AddPageData's index rules; no
    /// change notification is raised.
    /// </summary>
    public Ins_PageItemData AddNewEmptyPage(int index)
    {
        Ins_SlotItemData slotItemData = new Ins_SlotItemData();
        Ins_PageItemData pageItemData = _pageItemDataFactory.Create(this);
        pageItemData.Initialize(slotItemData);
        AddPageData(pageItemData, index);
        return pageItemData;
    }

    /// <summary>
    /// Same placement rules as AddPageData, including append for an out-of-range index; no
    /// notification is raised.
    /// </summary>
    public void InsertPage(int index, Ins_PageItemData pageData)
    {
        AddPageData(pageData, index);
    }

    /// <summary>
    /// Removes the page, then deletes its content items from the collection by the page's GUID. The
    /// loop runs over a copy, so it is unaffected if a removal changes the page's own list, and a
    /// null list counts as empty. With rebuild, pages are then reconciled against the loaded model.
    /// </summary>
    public void RemovePage(Ins_PageItemData pageData, bool rebuild = true)
    {
        PageDataList.Remove(pageData);
        foreach (var contentItem in new List<IContentItemData>(pageData.ContentItemDataList ?? new List<IContentItemData>()))
        {
            ContentItemCollectionData.RemoveContentItem(pageData.GUID, contentItem, false);
        }
        if (rebuild)
            UpdateFromLDrawStep();
    }

    /// <summary>
    /// Reconciles the page list with the model's current steps. Pages are kept when their step
    /// slots still match the serialized steps in order. New steps found before a page's first step
    /// are placed ahead of it, and pages whose steps no longer line up are dropped. Steps left at
    /// the end go onto the last step page and new pages, then all step numbers are reassigned and
    /// the step service rebuilt.
    /// </summary>
    public void UpdateFromLDrawStep(LDrawFile ldrawFile = null)
    {
        // Null means the file held by LoadedFileService. Only the first submodel is serialized.
        if (ldrawFile == null) ldrawFile = Script.Services.LoadedFileService.Instance.LoadedFile;
        List<Ins_SerializedLDrawStep> serializedStepList =
            _stepItemDataService.SerializeSteps2(ldrawFile, ldrawFile.SubModels[0], null, null);

        List<Ins_PageItemData> pageList = PageDataList;

        // Drops callouts whose part no longer appears among the steps and refreshes the rest,
        // before any page is walked.
        UpdateCalloutData(serializedStepList);

        List<Ins_PageItemData> newPageDataList = new List<Ins_PageItemData>();

        // Index of the first serialized step not yet matched to a page. Each kept page moves it
        // past its last matched step, and steps from here on are placed after the loop.
        int appendedStepIndex = 0;

        for (int i = 0; i < pageList.Count; i++)
        {
            Ins_PageItemData pageData = pageList[i];
            bool insertNewPage = false;
            // Slots of this page that aren't for steps; if the page is dropped, each becomes a
            // page of its own.
            List<Ins_SlotItemData> lastUnattachedSlotDataList = new List<Ins_SlotItemData>();
            // The page's content items. They travel with the first new page created in this
            // iteration and are cleared once handed over.
            List<IContentItemData> unattachedContents = new List<IContentItemData>();

            if (ContentItemCollectionData.TryGetAllContentItemsForParent(pageData.GUID, out var contentItemDataList))
            {
                unattachedContents.AddRange(contentItemDataList);
            }

            // 追加される Ins_SerializedLDrawStep のリストを残しておく
            List<Ins_SerializedLDrawStep> calloutStepList = new List<Ins_SerializedLDrawStep>();

            // The loop only passes over leading non-step slots. The first step slot and the rest
            // of the page are handled in the inner loops, and the break after them ends this loop.
            for (int j = 0; j < pageData.SlotDataList.Count; j++)
            {
                var slotData = pageData.SlotDataList[j];

                if (slotData.IsForStep == false)
                {
                    lastUnattachedSlotDataList.Add(slotData);
                    continue;
                }

                bool findSlotData = false;

                // Searches forward from the first unmatched step, skipping steps flagged as in a
                // callout. Steps that don't match this slot have no place on a kept page yet and
                // are collected in calloutStepList, to be placed before this page.
                for (int stepIndex = appendedStepIndex; stepIndex < serializedStepList.Count; stepIndex++)
                {
                    Ins_StepItemData serializedItemData = _stepItemDataService.GetStepItemData(serializedStepList[stepIndex], this);

                    if (serializedItemData.IsStepInCallOut)
                        continue;

                    // Compares serialized step objects by reference.
                    if (slotData.StepItemData.SerializedStep != serializedItemData.SerializedStep)
                    {
                        calloutStepList.Add(serializedStepList[stepIndex]);
                        continue;
                    }

                    slotData.StepItemData.SerializedStep = serializedItemData.SerializedStep;
                    findSlotData = true;

                    // After a match, the rest of the page must match the following non-callout
                    // steps one by one. Empty slots are passed over, and non-step slots are set
                    // aside.
                    j++;
                    for (; j < pageData.SlotDataList.Count; j++)
                    {
                        slotData = pageData.SlotDataList[j];

                        if (!slotData.IsForStep && !slotData.IsEmptySlot)
                        {
                            lastUnattachedSlotDataList.Add(slotData);
                            continue;
                        }

                        // A step slot advances to the next step outside a callout. Running out of
                        // steps or meeting a different step means the page no longer lines up and
                        // is dropped.
                        if (slotData.IsEmptySlot == false)
                        {
                            stepIndex++;
                            if (stepIndex < serializedStepList.Count)
                            {
                                for (; stepIndex < serializedStepList.Count; stepIndex++)
                                {
                                    serializedItemData =
                                        _stepItemDataService.GetStepItemData(serializedStepList[stepIndex], this);

                                    if (serializedItemData.IsStepInCallOut == false)
                                        break;
                                }

                                if (slotData.StepItemData.SerializedStep != serializedItemData.SerializedStep)
                                {
                                    insertNewPage = true;
                                    break;
                                }

                                slotData.StepItemData.SerializedStep = serializedItemData.SerializedStep;
                            }
                            else
                            {
                                insertNewPage = true;
                                break;
                            }
                        }
                    }


                    if (insertNewPage == true)
                    {
                        break;
                    }

                    // Every step slot matched, so the next page starts searching after this page's
                    // last step.
                    appendedStepIndex = stepIndex + 1;
                    break;
                }

                // The page's first step was not found at or after appendedStepIndex, so the page
                // is dropped. Because appendedStepIndex does not move, its steps come back either
                // ahead of a later page or after the loop.
                if (findSlotData == false)
                {
                    insertNewPage = true;
                }

                break;
            }

            // Page whose template sizes new pages: the nearest earlier page that isn't a non-step
            // page, else the one just before. The first page uses itself.
            Ins_PageItemData prevAddedPage = null;
            if (i != 0)
            {
                for (int j = i - 1; j >= 0; j--)
                {
                    if (pageList[j].IsNonStepPage == false)
                    {
                        prevAddedPage = pageList[j];
                        break;
                    }
                }

                if (prevAddedPage == null) prevAddedPage = pageList[i - 1];
            }
            else
            {
                prevAddedPage = pageList[i];
            }

            // Dropped page: only its non-step slots survive, each on a new page. Steps gathered in
            // calloutStepList for it stay unmatched, since appendedStepIndex did not move, and are
            // found again later.
            if (insertNewPage == true)
            {
                for (int k = 0; k < lastUnattachedSlotDataList.Count; k++)
                {
                    Ins_PageItemData newPageData = _pageItemDataFactory.Create(this);

                    newPageData.Initialize(lastUnattachedSlotDataList[k], unattachedContents);
                    unattachedContents.Clear();

                    newPageDataList.Add(newPageData);
                }
            }
            else
            {
                // Template capacity of prevAddedPage. Pending steps fill its empty slots first,
                // then whole pages of this size, then one page per leftover step, and the kept
                // page follows them.
                int stepNumPerItem = prevAddedPage.Template.NumSubItems(null);

                if (prevAddedPage.GetNumSlotsNonEmpty != 0 && calloutStepList.Count != 0)
                {
                    for (int k = 0; k < stepNumPerItem && calloutStepList.Count > 0; k++)
                    {
                        // Only empty slots within the template's count are filled, in order,
                        // taking pending steps from the front.
                        if (prevAddedPage.SlotDataList[k].IsEmptySlot)
                        {
                            Ins_StepItemData serializedItemData = null;
                            var serializedStep = calloutStepList[0];
                            serializedItemData = _stepItemDataService.GetStepItemData(serializedStep, this);
                            serializedItemData.SerializedStep = serializedStep;

                            prevAddedPage.SlotDataList[k].AddContentData(serializedItemData);
                            calloutStepList.Remove(serializedStep);
                        }
                    }

                    prevAddedPage.NotifyLayoutChanged();
                }

                // Example with 4 slots per page, one empty slot on the previous page and 6 pending
                // steps: one fills the empty slot and 5 remain. 5 / 4 gives one full page, and the
                // loop below makes one single-slot page for the last step.
                int itemNumPageAdded = calloutStepList.Count / stepNumPerItem;
                for (int j = 0; j < itemNumPageAdded; j++)
                {
                    List<Ins_SlotItemData> slotDataList = new List<Ins_SlotItemData>();
                    for (int k = 0; k < stepNumPerItem; k++)
                    {
                        var serializedStep = calloutStepList[j * stepNumPerItem + k];
                        Ins_StepItemData serializedItemData = _stepItemDataService.GetStepItemData(serializedStep, this);
                        serializedItemData.SerializedStep = serializedStep;
                        var slotData = new Ins_SlotItemData(serializedItemData);
                        slotDataList.Add(slotData);
                    }

                    var newPage = _pageItemDataFactory.Create(this);
                    // Full pages copy prevAddedPage's template, and the page's content items go
                    // with the first of them.
                    newPage.Initialize(prevAddedPage.Template, null, slotDataList, unattachedContents);

                    newPageDataList.Add(newPage);
                    unattachedContents.Clear();
                }

                for (int j = itemNumPageAdded * stepNumPerItem; j < calloutStepList.Count; j++)
                {
                    var serializedStep = calloutStepList[j];
                    Ins_StepItemData serializedItemData = _stepItemDataService.GetStepItemData(serializedStep, this);
                    serializedItemData.SerializedStep = serializedStep;

                    var slotData = new Ins_SlotItemData(serializedItemData);

                    var pageData2 = _pageItemDataFactory.Create(this);
                    pageData2.Initialize(slotData, unattachedContents);
                    unattachedContents.Clear();
                    newPageDataList.Add(pageData2);
                }

                // The matched page itself comes after everything placed ahead of it.
                newPageDataList.Add(pageData);
            }
        }

        // Steps remain that no page claimed, whether new at the end of the model or released by
        // dropped pages.
        if (appendedStepIndex < serializedStepList.Count)
        {
            if (pageList.Count != 0)
            {
                // Target is the last step page of the old list, or the last page when every page
                // is a non-step page. Its template sizes the pages added after it.
                Ins_PageItemData targetPageData = null;
                for (int i = pageList.Count - 1; i >= 0; i--)
                {
                    if (!pageList[i].IsNonStepPage)
                    {
                        targetPageData = pageList[i];
                        break;
                    }
                }

                if (targetPageData == null)
                    targetPageData = pageList[pageList.Count - 1];

                // Fills the target's empty slots, up to its template count, with the next steps
                // outside callouts, advancing appendedStepIndex past each one used.
                for (int j = 0; j < targetPageData.GetNumSlotsOfTemplate; j++)
                {
                    if (targetPageData.SlotDataList[j].IsEmptySlot)
                    {
                        Ins_StepItemData serializedItemData = null;
                        for (int k = appendedStepIndex; k < serializedStepList.Count; k++)
                        {
                            var serializedStep = serializedStepList[k];
                            var candidateItemData = _stepItemDataService.GetStepItemData(serializedStep, this);
                            if (candidateItemData.IsStepInCallOut) continue;
                            serializedItemData = candidateItemData;
                            serializedItemData.SerializedStep = serializedStep;
                            appendedStepIndex = k + 1;
                            break;
                        }

                        // serializedItemData is only set for a step outside a callout. It is
                        // null when no such step remained to look at.
                        if (serializedItemData != null)
                        {
                            targetPageData.SlotDataList[j].AddContentData(serializedItemData);
                        }
                    }
                }

                targetPageData.NotifyLayoutChanged();


                // Remaining non-callout steps are grouped by the target template's size. Each full
                // group becomes a page appended at the end, and a last partial group gets a page
                // too. With 3 slots per page and 7 steps left, pages of 3, 3 and 1 are made.
                var lastItemSlotList = new List<Ins_SlotItemData>();
                for (int k = appendedStepIndex; k < serializedStepList.Count; k++)
                {
                    var serializedStep = serializedStepList[k];
                    Ins_StepItemData serializedItemData = _stepItemDataService.GetStepItemData(serializedStep, this);

                    if (serializedItemData.IsStepInCallOut) continue;
                    serializedItemData.SerializedStep = serializedStep;

                    var slotData = new Ins_SlotItemData(serializedItemData);
                    lastItemSlotList.Add(slotData);

                    if (lastItemSlotList.Count ==
                        targetPageData.Template.NumSubItems(null))
                    {
                        var pageData = _pageItemDataFactory.Create(this);
                        pageData.Initialize(targetPageData.Template, null, lastItemSlotList, null);
                        newPageDataList.Add(pageData);
                        lastItemSlotList = new List<Ins_SlotItemData>();
                    }
                }

                if (lastItemSlotList.Count != 0)
                {
                    var pageData = _pageItemDataFactory.Create(this);
                    pageData.Initialize(targetPageData.Template, null, lastItemSlotList, null);
                    newPageDataList.Add(pageData);
                }
            }
            else
            {
                // No pages existed, so each remaining non-callout step gets its own single-slot
                // page.
                for (int k = appendedStepIndex; k < serializedStepList.Count; k++)
                {
                    var serializedStep = serializedStepList[k];
                    Ins_StepItemData serializedItemData = _stepItemDataService.GetStepItemData(serializedStep, this);
                    if (serializedItemData.IsStepInCallOut) continue;
                    serializedItemData.SerializedStep = serializedStep;

                    var slotData = new Ins_SlotItemData(serializedItemData);
                    var pageData = _pageItemDataFactory.Create(this);
                    pageData.Initialize(slotData);
                    newPageDataList.Add(pageData);
                }
            }
        }

        // Adopts the rebuilt list and sets every page's owner through the property setter.
        PageDataList = newPageDataList;

        // Step numbers are reassigned from 0 in page and slot order over every slot holding step
        // data; 2 pages of 3 steps are numbered 0 to 5.
        int serializedStepCounter = 0;
        for (int i = 0; i < PageDataList.Count; i++)
        {
            Ins_PageItemData pageData = PageDataList[i];
            for (int j = 0; j < pageData.SlotDataList.Count; j++)
            {
                var slotData = pageData.SlotDataList[j];
                if (slotData.StepItemData != null)
                {
                    slotData.StepItemData.StepNumber = serializedStepCounter++;
                }
            }
        }
        // Rebuild gets the same serialized list the pages were matched against.
        _stepItemDataService.Rebuild(ldrawFile, serializedStepList);
    }

    /// <summary>
    /// Brings callouts in line with the serialized steps. A callout is kept only while its target
    /// part is the last entry of some step's access path. For each run of consecutive steps under
    /// the same part, the stored multiplier is refreshed. The callout is rebuilt from that run when
    /// its step count differs from the part model's step count.
    /// </summary>
    private void UpdateCalloutData(List<Ins_SerializedLDrawStep> serializedStepList)
    {
        List<string> visibleCallOutUIDs = new List<string>();
        foreach (var serializedStep in serializedStepList)
        {
            // Steps with a null access path add no UID.
            if (serializedStep.AccessPath != null)
                visibleCallOutUIDs.Add(serializedStep.AccessPath.Last().UID);
        }

        var obsoleteCallOutUIDs = new List<CallOutItemData>();
        foreach (CallOutItemData calloutData in CallOutCollectionData.AllCallOutItemData)
        {
            if (!visibleCallOutUIDs.Contains(calloutData.TargetPartUID))
            {
                obsoleteCallOutUIDs.Add(calloutData);
            }
        }

        // Removal by target UID happens after the scan, so the collection is not changed while
        // AllCallOutItemData is being enumerated.
        CallOutCollectionData.RemoveItemData(obsoleteCallOutUIDs.ConvertAll(x => x.TargetPartUID));

        LDrawPart prevCallOutPart = null;
        for (var index = 0; index < serializedStepList.Count; index++)
        {
            Ins_SerializedLDrawStep serializedStep = serializedStepList[index];
            // A new run starts when the last part of the access path differs by reference from the
            // previous run's. Steps with a null path don't end a run, so the same part after them
            // is not handled again.
            if (serializedStep.AccessPath != null && prevCallOutPart != serializedStep.AccessPath.Last())
            {
                prevCallOutPart = serializedStep.AccessPath.Last();
                if (CallOutCollectionData.TryGetItemDataForPart(prevCallOutPart.UID, out var callOutData))
                {
                    if (callOutData.MultiplierValue != serializedStep.SubModelPreviewMultiplier)
                    {
                        callOutData.MultiplierValue = serializedStep.SubModelPreviewMultiplier;
                        callOutData.NotifyCalloutDataChanged();
                    }

                    // Counts differ, so the callout is replaced by one built from the consecutive
                    // steps, starting here, whose path ends at this part, keeping the current
                    // multiplier.
                    if (callOutData.GetCalloutStepsCount() != prevCallOutPart.Model.Steps.Count)
                    {
                        CallOutCollectionData.RemoveItemData(callOutData.TargetPartUID);
                        // 変更あり
                        List<Ins_StepItemData> callOutStepList = new List<Ins_StepItemData>();
                        for (int i = index; i < serializedStepList.Count; i++)
                        {
                            // The ?. makes a step with a null path end the run as well.
                            if (serializedStepList[i].AccessPath?.Last() != prevCallOutPart)
                                break;
                            Ins_StepItemData stepItemData =
                                _stepItemDataService.GetStepItemData(serializedStepList[i], this);
                            callOutStepList.Add(stepItemData);
                        }

                        var newCallOutData = new CallOutItemData(this, prevCallOutPart, callOutStepList,
                            serializedStep.SubModelPreviewMultiplier);
                        CallOutCollectionData.AddItemData(newCallOutData.TargetPartUID, newCallOutData);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Replaces a range of pages. Only the count of removingPageList is used, clamped to the pages
    /// that exist from startIndex: with 10 pages, start 8 and 5 to remove, 2 are removed. Added
    /// pages are inserted without their owner being set here, and the step service is rebuilt from
    /// the loaded file before the optional notification.
    /// </summary>
    public void ChangePageDataList(int startIndex, List<Ins_PageItemData> removingPageList,
        List<Ins_PageItemData> addingPageList, bool notify = true)
    {
        PageDataList.RemoveRange(startIndex, Mathf.Min(removingPageList.Count, PageDataList.Count - startIndex));
        PageDataList.InsertRange(startIndex, addingPageList);

        _stepItemDataService.Rebuild(Script.Services.LoadedFileService.Instance.LoadedFile, null);

        if (notify) NotifyPageDataChanged();
    }

    /// <summary>
    /// Preview of ConvertTemplate for the given pages, taken as a contiguous run starting at the
    /// first one's index. An empty list gives -1 and null.
    /// </summary>
    public void SimulateConvertTemplate(List<Ins_PageItemData> pageList, Ins_PageDesign_TemplateT template,
        string customLayoutId, Color color, bool autoPull, out int startIndex,
        out List<Ins_PageItemData> modifiedPageDataList)
    {
        if (pageList.Count == 0)
        {
            startIndex = -1;
            modifiedPageDataList = null;
            return;
        }

        // IndexOf returns -1 when the first page isn't in the list, which the overload below turns
        // into a null result.
        startIndex = PageDataList.IndexOf(pageList[0]);
        SimulateConvertTemplate(startIndex, pageList.Count, template, customLayoutId, color, autoPull,
            out modifiedPageDataList);
    }

    /// <summary>
    /// Preview for the run from startPageData to the last page, with autoPull off.
    /// </summary>
    public void SimulateConvertTemplateToFollowing(Ins_PageItemData startPageData, Ins_PageDesign_TemplateT template,
        string customLayoutId, Color color, out int startIndex, out List<Ins_PageItemData> modifiedPageDataList)
    {
        startIndex = PageDataList.IndexOf(startPageData);
        SimulateConvertTemplate(startIndex, PageDataList.Count - startIndex, template, customLayoutId, color, false,
            out modifiedPageDataList);
    }

    /// <summary>
    /// Returns the pages ConvertTemplate would replace, without changing anything. This is the
    /// given run, extended when autoPull is set and the slots would not fill the last new page
    /// exactly. Returns null for a negative start or a template with no slots.
    /// </summary>
    public void SimulateConvertTemplate(int startIndex, int length, Ins_PageDesign_TemplateT template,
        string customLayoutId, Color color, bool autoPull, out List<Ins_PageItemData> modifiedPageDataList)
    {
        if (startIndex < 0)
        {
            modifiedPageDataList = null;
            return;
        }

        var numSlotsPerPage = template.NumSubItems(customLayoutId);
        if (numSlotsPerPage == 0)
        {
            modifiedPageDataList = null;
            return;
        }

        // Running remainder of slots modulo the template size, reset at each page that can't take
        // a template, since ConvertTemplate flushes there.
        int totalSlotCount = 0;
        for (int i = 0; i < length; i++)
        {
            var pageData = PageDataList[startIndex + i];
            if (!pageData.CanApplyTemplate)
            {
                totalSlotCount = 0;
                continue;
            }

            totalSlotCount += pageData.SlotDataList.Count;

            // Example with 4 slots per page: pages of 3 and 2 slots give 3, then 5, which wraps to
            // 1.
            if (totalSlotCount >= numSlotsPerPage) totalSlotCount %= numSlotsPerPage;
        }

        int modifiedLength = length;

        // The remainder t lies in 0..n-1, so (n - t) % n is non-zero exactly when t isn't 0,
        // meaning the last page would have empty slots. Following pages up to the next one that
        // can't take a template are then added, since PullSlotsForChangePageLayout may take slots
        // from them.
        if (autoPull && (numSlotsPerPage - totalSlotCount) % numSlotsPerPage != 0)
        {
            for (int i = startIndex + length; i < m_pageDataList.Count; i++)
            {
                if (!m_pageDataList[i].CanApplyTemplate)
                    break;
                modifiedLength++;
            }
        }

        // GetRange returns a new list holding the same page objects.
        modifiedPageDataList = PageDataList.GetRange(startIndex, modifiedLength);
    }

    /// <summary>
    /// Converts the given pages, taken as a contiguous run from the first one's index; an empty
    /// list changes nothing.
    /// </summary>
    public void ConvertTemplate(List<Ins_PageItemData> pageList, Ins_PageDesign_TemplateT template,
        string customLayoutId, Color color, bool autoPull, out int modifiedLength)
    {
        int startIndex = 0;
        if (pageList.Count == 0)
        {
            modifiedLength = 0;
            return;
        }

        startIndex = PageDataList.IndexOf(pageList[0]);
        ConvertTemplate(startIndex, pageList.Count, template, customLayoutId, color, autoPull, out modifiedLength);
    }

    /// <summary>
    /// Converts from startPageData to the end of the list without pulling.
    /// </summary>
    public void ConvertTemplateToFollowing(Ins_PageItemData startPageData, Ins_PageDesign_TemplateT template,
        string customLayoutId, Color color, out int newModifiedLength)
    {
        int startIndex = PageDataList.IndexOf(startPageData);
        ConvertTemplate(startIndex, PageDataList.Count - startIndex, template, customLayoutId, color, false,
            out newModifiedLength);
    }

    /// <summary>
    /// Regroups the non-empty slots of the run into new pages of the chosen template, in order.
    /// Pages that can't take a template stay in place and split the grouping, with slots gathered
    /// before them flushed into pages first. The run is replaced by the new pages, which may pull
    /// slots from the following pages, and a notification is sent.
    /// </summary>
    public void ConvertTemplate(int startIndex, int length, Ins_PageDesign_TemplateT template, string customLayoutId,
        Color color, bool autoPull, out int newModifiedLength)
    {
        if (startIndex < 0)
        {
            newModifiedLength = 0;
            return;
        }

        var newPageDataList = new List<Ins_PageItemData>();
        var maxStepPerItem = template.NumSubItems(customLayoutId);
        var slotDataList = new List<Ins_SlotItemData>();
        // Source pages whose content items were already given away, so each page's items move only
        // once.
        var alreadyHandledPageDataSetForContentItems = new HashSet<Ins_PageItemData>();

        // Flushes slotDataList into pages of at most maxStepPerItem slots, and each source page's
        // content items go to the first new page that receives one of its slots. With 2 per page,
        // slots a1 a2 a3 from page A and b1 from B give [a1 a2], which gets A's items, and [a3
        // b1], which gets B's.
        VoidDelegate createNewPageData = () =>
        {
            while (slotDataList.Count > 0)
            {
                var targetSlotDataList = slotDataList.GetRange(0, Mathf.Min(maxStepPerItem, slotDataList.Count));

                var unattachedContents = new List<IContentItemData>();
                foreach (var slot in targetSlotDataList)
                {
                    // Content items are read from each slot's parent page as it is before the new
                    // page takes the slot.
                    if (!alreadyHandledPageDataSetForContentItems.Contains(slot.ParentPageItemData))
                    {
                        unattachedContents.AddRange(slot.ParentPageItemData.ContentItemDataList);
                        alreadyHandledPageDataSetForContentItems.Add(slot.ParentPageItemData);
                    }
                }

                var newPageData = _pageItemDataFactory.Create(this);
                newPageData.Initialize(template, customLayoutId, targetSlotDataList, unattachedContents);
                
                unattachedContents.Clear();

                newPageDataList.Add(newPageData);
                slotDataList.RemoveRange(0, targetSlotDataList.Count);
            }
        };

        for (int i = 0; i < length; i++)
        {
            var pageData = PageDataList[startIndex + i];
            // For a non-template page, earlier slots are flushed first so pages keep their order
            // around it.
            if (!pageData.CanApplyTemplate)
            {
                if (slotDataList.Count > 0)
                    createNewPageData();
                newPageDataList.Add(pageData);
                continue;
            }

            for (int j = 0; j < pageData.SlotDataList.Count; j++)
            {
                var slotData = pageData.SlotDataList[j];
                if (slotData.IsEmptySlot == false)
                {
                    slotDataList.Add(slotData);
                }
            }
        }

        // Flushes whatever is left after the last page of the run.
        createNewPageData();

        newModifiedLength = newPageDataList.Count;

        // Replaces exactly length pages; pages beyond the run change only through the pull below.
        PageDataList.RemoveRange(startIndex, length);
        PageDataList.InsertRange(startIndex, newPageDataList);
        
        foreach (var pageData in newPageDataList)
        {
            pageData.ParentInsData = this;
        }

        // Pulling starts from the last new page, filling its trailing empty slots from the pages
        // after it, and adds the extra pages it touched to newModifiedLength.
        if (autoPull == true)
        {
            Ins_PageItemData lastPageData = newPageDataList[newPageDataList.Count - 1];
            // ページを引き寄せる
            PullSlotsForChangePageLayout(lastPageData, ref newModifiedLength);
        }

        NotifyPageDataChanged();
    }

    /// <summary>
    /// Fills the trailing empty slots of lastPageData by shifting slots forward from the following
    /// pages that can take a template. Slots are refilled into the existing pages in order, each
    /// taking its template's count. The touched range is then replaced by the refilled pages, so
    /// pages whose slots all moved are dropped, and numPageModified grows by the refilled pages
    /// beyond the first.
    /// </summary>
    private void PullSlotsForChangePageLayout(Ins_PageItemData lastPageData, ref int numPageModified)
    {
        // Ends as the index of the first slot in the trailing run of empty slots, or -1 when the
        // last slot isn't empty.
        int startEmptySlotIndex = -1;
        for (int i = lastPageData.SlotDataList.Count - 1; i >= 0; i--)
        {
            if (!lastPageData.SlotDataList[i].IsEmptySlot)
                break;
            startEmptySlotIndex = i;
        }

        if (startEmptySlotIndex < 0 || !lastPageData.SlotDataList[startEmptySlotIndex].IsEmptySlot)
            return;
        // 次のページの要素を引き寄せないといかん

        List<Ins_SlotItemData> pendingSlotDataList = new List<Ins_SlotItemData>();
        // Keeps the slots before that run, including any empty slot among them, and clears the
        // page so it can be refilled.
        pendingSlotDataList.AddRange(lastPageData.SlotDataList.GetRange(0, startEmptySlotIndex));
        lastPageData.SlotDataList.Clear();

        List<Ins_PageItemData> newPageList = new List<Ins_PageItemData>();
        int targetPageIndex = m_pageDataList.IndexOf(lastPageData);
        // Page receiving the next full batch. It starts as lastPageData and moves to the page
        // being read once a batch has been written.
        int targetPageIndexForSetData = targetPageIndex;
        // Counts lastPageData plus each following page read in full, which is the range replaced
        // at the end.
        int numToRemoveDatas = 1;
        for (int j = targetPageIndex + 1; j < m_pageDataList.Count; j++)
        {
            var pageData = m_pageDataList[j];
            // A page that can't take a template stops the pull. Pending slots go into the current
            // target, and the stopping page stays outside the replaced range.
            if (!pageData.CanApplyTemplate)
            {
                m_pageDataList[targetPageIndexForSetData].SlotDataList.Clear();
                m_pageDataList[targetPageIndexForSetData].AddSlotData(pendingSlotDataList);
                pendingSlotDataList.Clear();

                newPageList.Add(m_pageDataList[targetPageIndexForSetData]);

                break;
            }

            for (int k = 0; k < pageData.SlotDataList.Count; k++)
            {
                var slotData = pageData.SlotDataList[k];
                if (slotData.IsEmptySlot)
                    continue;

                pendingSlotDataList.Add(slotData);
                // Batch size is the target page's own template count.
                if (pendingSlotDataList.Count == m_pageDataList[targetPageIndexForSetData].Template.NumSubItems(null))
                {
                    m_pageDataList[targetPageIndexForSetData].SlotDataList.Clear();
                    m_pageDataList[targetPageIndexForSetData].AddSlotData(pendingSlotDataList);
                    pendingSlotDataList.Clear();

                    newPageList.Add(m_pageDataList[targetPageIndexForSetData]);
                    // The next target is the page being read when slots remain on it, otherwise
                    // the page after it.
                    if (k < pageData.SlotDataList.Count - 1)
                        targetPageIndexForSetData = j;
                    else
                        targetPageIndexForSetData = j + 1;
                }
            }

            numToRemoveDatas++;

            // Once a page is used up exactly, no later page is touched.
            if (pendingSlotDataList.Count == 0)
                break;
        }

        // Leftover slots after the last page read go into the current target.
        if (pendingSlotDataList.Count > 0)
        {
            m_pageDataList[targetPageIndexForSetData].SlotDataList.Clear();
            m_pageDataList[targetPageIndexForSetData].AddSlotData(pendingSlotDataList);
            pendingSlotDataList.Clear();

            newPageList.Add(m_pageDataList[targetPageIndexForSetData]);
        }

        foreach (var pageData in newPageList)
        {
            // Each refilled page lays out its slots again.
            pageData.UpdateSlotLayout(true);
        }


        // Example: lastPageData has 4 slots holding [s1 s2 empty empty] and the next page holds
        // [s3 s4 s5]. s1 s2 s3 s4 refill lastPageData and s5 refills the next page. Two pages are
        // replaced by two, and numPageModified rises by 1.
        m_pageDataList.RemoveRange(targetPageIndex, numToRemoveDatas);
        m_pageDataList.InsertRange(targetPageIndex, newPageList);

        numPageModified += (newPageList.Count - 1);
    }

    /// <summary>
    /// Preview for PullSlots. When the slot is empty, it counts the pages after pageData up to the
    /// first one that can't take a template; a non-empty slot adds nothing.
    /// </summary>
    public void SimulatePullSlots(Ins_PageItemData pageData, Ins_SlotItemData slotData, ref int numPageModified)
    {
        int pageIndex = m_pageDataList.IndexOf(pageData);
        int targetSlotIndex = pageData.GetSlotIndex(slotData);

        if (!slotData.IsEmptySlot)
            return;

        for (int i = pageIndex + 1; i < m_pageDataList.Count; i++)
        {
            if (!m_pageDataList[i].CanApplyTemplate)
                break;
            numPageModified++;
        }
    }

    /// <summary>
    /// Removes the given slot from pageData and moves every later slot up by one across the
    /// following pages that can take a template. All their slots, empty ones included, are pooled
    /// and handed out again in order by each page's template count. Pages left with nothing are
    /// removed, and numPageModified counts the pages that received slots.
    /// </summary>
    public void PullSlots(Ins_PageItemData pageData, Ins_SlotItemData slotData, ref int numPageModified)
    {
        int pageIndex = m_pageDataList.IndexOf(pageData);
        int targetSlotIndex = pageData.GetSlotIndex(slotData);
        List<Ins_SlotItemData> pendingSlotDataList = new List<Ins_SlotItemData>();


        var currentPageData = pageData;
        pendingSlotDataList.AddRange(currentPageData.SlotDataList);

        //ターゲットの Slot データ を削除
        pendingSlotDataList.RemoveAt(targetSlotIndex);

        // Slots are pooled before any page is refilled, so this clear and the ones below lose
        // nothing.
        currentPageData.SlotDataList.Clear();

        for (int i = pageIndex + 1; i < m_pageDataList.Count; i++)
        {
            if (!m_pageDataList[i].CanApplyTemplate)
                break;

            pendingSlotDataList.AddRange(m_pageDataList[i].SlotDataList);
            m_pageDataList[i].SlotDataList.Clear();
        }

        // 書き込むページ
        int pageItemCount = Mathf.Min(pendingSlotDataList.Count, currentPageData.Template.NumSubItems(currentPageData.CustomLayoutId));
        // First index of the pages emptied by the redistribution. They are contiguous at the end
        // of the run because the pool drains in order.
        int removeStartPageIndex = -1;
        int removeNum = 0;

        // Example with 2-slot templates: pages [a X], [b c] and [d] with X removed pool a b c d.
        // The first page gets a b, the second gets c d, and the third is removed.
        for (int i = pageIndex; i < m_pageDataList.Count; i++)
        {
            currentPageData = m_pageDataList[i];
            if (!currentPageData.CanApplyTemplate)
                break;

            if (pendingSlotDataList.Count > 0)
            {
                pageItemCount = Mathf.Min(pendingSlotDataList.Count, currentPageData.Template.NumSubItems(currentPageData.CustomLayoutId));
                currentPageData.AddSlotData(pendingSlotDataList.GetRange(0, pageItemCount));
                pendingSlotDataList.RemoveRange(0, pageItemCount);
                currentPageData.UpdateSlotLayout(true);

                numPageModified++;
            }
            else
            {
                if (removeStartPageIndex == -1)
                    removeStartPageIndex = i;
                removeNum++;
            }
        }

        if (removeStartPageIndex != -1)
        {
            m_pageDataList.RemoveRange(removeStartPageIndex, removeNum);
        }


        NotifyPageDataChanged();
    }

    /// <summary>
    /// Preview for PushSlots. It counts the pages from nextPageIndex up to the first one that can't
    /// take a template; lastPageData and slotIndex don't affect the count.
    /// </summary>
    public void SimulatePushSlots(int nextPageIndex, Ins_PageItemData lastPageData, int slotIndex, ref int numPageModified)
    {
        for (int i = nextPageIndex; i < m_pageDataList.Count; i++)
        {
            if (!m_pageDataList[i].CanApplyTemplate)
                break;
            numPageModified++;
        }
    }

    /// <summary>
    /// Opens an empty slot at slotIndex in lastPageData and pushes the later slots forward through
    /// the following pages that can take a template. The pooled slots refill lastPageData and then
    /// each following page by template count. Slots that don't fit go onto a new OneByOne page
    /// placed right after the refilled pages, or at the end of the list.
    /// </summary>
    public void PushSlots(int nexPageIndex, Ins_PageItemData lastPageData, int slotIndex, ref int numPageModified)
    {
        List<Ins_SlotItemData> pendingSlotDataList = new List<Ins_SlotItemData>();

        pendingSlotDataList.AddRange(lastPageData.SlotDataList);
        // slotIndex may be at most the slot count; a value equal to it appends the empty slot.
        pendingSlotDataList.Insert(slotIndex, new Ins_SlotItemData());
        lastPageData.SlotDataList.Clear();

        for (int i = nexPageIndex; i < m_pageDataList.Count; i++)
        {
            if (!m_pageDataList[i].CanApplyTemplate)
                break;

            pendingSlotDataList.AddRange(m_pageDataList[i].SlotDataList);
            m_pageDataList[i].SlotDataList.Clear();
        }

        // lastPageData is refilled first but isn't counted in numPageModified.
        int numItem = Mathf.Min(pendingSlotDataList.Count, lastPageData.Template.NumSubItems(lastPageData.CustomLayoutId));

        lastPageData.AddSlotData(pendingSlotDataList.GetRange(0, numItem));
        pendingSlotDataList.RemoveRange(0, numItem);
        lastPageData.UpdateSlotLayout(true);

        // Example with 2-slot templates: lastPageData [a b], slotIndex 1 and next page [c d] pool
        // a, empty, b, c, d. lastPageData gets a and the empty slot, the next page gets b c, and d
        // overflows onto a new page.
        for (int i = nexPageIndex; i < m_pageDataList.Count; i++)
        {
            lastPageData = m_pageDataList[i];
            if (!lastPageData.CanApplyTemplate)
                break;

            numItem = Mathf.Min(pendingSlotDataList.Count, lastPageData.Template.NumSubItems(lastPageData.CustomLayoutId));
            lastPageData.AddSlotData(pendingSlotDataList.GetRange(0, numItem));
            pendingSlotDataList.RemoveRange(0, numItem);
            lastPageData.UpdateSlotLayout(true);

            numPageModified++;
        }

        // 余りの SlotData の処理
        if (pendingSlotDataList.Count > 0)
        {
            var newPageData = _pageItemDataFactory.Create(this);
            // The overflow page uses the OneByOne template with an empty custom layout id.
            newPageData.Initialize(Ins_PageDesign_TemplateT.OneByOne, "", pendingSlotDataList, null);

            // numPageModified adds to the caller's value, so this position lands just after the
            // refilled pages when the caller passed 0.
            if (m_pageDataList.Count > nexPageIndex + numPageModified)
            {
                m_pageDataList.Insert(nexPageIndex + numPageModified, newPageData);
            }
            else
            {
                m_pageDataList.Add(newPageData);
            }

            pendingSlotDataList.Clear();
            numPageModified++;
        }


        NotifyPageDataChanged();
    }

    /// <summary>
    /// Works out where a callout made from a submodel's steps would start, without changing pages.
    /// The step is replaced by the first step of the unbroken run before it with the same access
    /// path. The start position then moves back over earlier slots whose steps pass
    /// IsAccessPathContain against that step, stopping at the first slot that doesn't. calloutRoot
    /// is that first step's serialized step.
    /// </summary>
    public void SimulateConvertSubmodelStepsToCallout(Ins_StepItemData stepData, out Ins_SerializedLDrawStep calloutRoot, out int startPageIndex, out int startSlotIndex)
    {
        var serializedStepList = _stepItemDataService.SerializedStepList;
        int serializedStepIndex = serializedStepList.IndexOf(stepData.SerializedStep);

        Ins_SerializedLDrawStep root = null;
        // Walks back while neighbours pass IsAccessPathSame. root ends as the earliest of them, or
        // null when the previous step already differs.
        for (int i = serializedStepIndex - 1; i >= 0; i--)
        {
            if (!serializedStepList[i].IsAccessPathSame(stepData.SerializedStep))
                break;
            root = serializedStepList[i];
        }

        if (root != null)
        {
            stepData = _stepItemDataService.GetStepItemData(root, this);
        }

        Ins_SlotItemData slotData = stepData.ParentSlotItemData;
        Ins_PageItemData pageData = slotData.ParentPageItemData;


        int pageIndex = m_pageDataList.IndexOf(pageData);
        int slotIndex = pageData.GetSlotIndex(slotData);

        bool finish = false;

        for (int i = pageIndex; i >= 0; i--)
        {
            var page = m_pageDataList[i];
            // On the starting page only slots before the current one are checked, while earlier
            // pages are scanned from their last slot. Slots without step data are passed over.
            for (int j = i == pageIndex ? slotIndex - 1 : page.SlotDataList.Count - 1; j >= 0; j--)
            {
                Ins_SlotItemData slot = page.SlotDataList[j];
                if (slot.StepItemData == null) continue;
                // 子供のステップなら、コールアウトに含めて処理を進める
                if (slot.StepItemData.SerializedStep.IsAccessPathContain(stepData.SerializedStep))
                {
                    slotIndex = j;
                    pageIndex = i;
                    continue;
                }

                finish = true;
                break;
            }

            if (finish)
                break;
        }

        startSlotIndex = slotIndex;


        int currSlotIndex = slotIndex;
        int currPageIndex = pageIndex;

        startPageIndex = pageIndex;

        calloutRoot = stepData.SerializedStep;


        bool hasDifferentStep = false;
        bool calloutSubStepFinish = false;
        List<Ins_StepItemData> calloutStepList = new List<Ins_StepItemData>();


        List<Ins_SlotItemData> attachingSlotList = new List<Ins_SlotItemData>();
        attachingSlotList.AddRange(m_pageDataList[pageIndex].SlotDataList.GetRange(0, slotIndex));

        List<Ins_SlotItemData> laterItemList = new List<Ins_SlotItemData>();

        while (currPageIndex < m_pageDataList.Count)
        {
            Ins_PageItemData currentPage = m_pageDataList[currPageIndex];
            if (!currentPage.CanApplyTemplate)
                break;
            for (; currSlotIndex < currentPage.SlotDataList.Count; currSlotIndex++)
            {
                Ins_SlotItemData currSlot = currentPage.SlotDataList[currSlotIndex];
                if (!currSlot.IsForStep)
                    continue;

                if (!calloutSubStepFinish && currSlot.StepItemData.SerializedStep.IsAccessPathContain(calloutRoot))
                {
                    calloutStepList.Add(currSlot.StepItemData);
                }
                else
                {
                    calloutSubStepFinish = true;
                    attachingSlotList.Add(currSlot);

                    if (currSlot.StepItemData.SerializedStep.AccessPath == null ||
                        currSlot.StepItemData.SerializedStep.AccessPath.Count < calloutRoot.AccessPath.Count)
                    {
                        hasDifferentStep = true;
                        var lastStep = currSlot.StepItemData;
                        for (int i = currSlotIndex + 1; i < currentPage.SlotDataList.Count; i++)
                        {
                            laterItemList.Add(currentPage.SlotDataList[i]);
                        }

                        break;
                    }
                }
            }

            if (hasDifferentStep)
                break;

            currSlotIndex = 0;
            currPageIndex++;
        }
    }

    /// <summary>
    /// Moves a submodel's steps into a new callout and rebuilds the pages around them. Starting at
    /// the given slot, leading step slots that pass IsAccessPathContain against submodelRoot go
    /// into the callout. The scan ends at the first later step outside that path scope. The covered
    /// pages are replaced by new pages of the remaining slots, and pages in that range that can't
    /// hold steps are kept.
    /// </summary>
    public CallOutItemData ConvertSubmodelStepsToCallout(Ins_SerializedLDrawStep submodelRoot, int startPageIndex, int startSlotIndex)
    {
        var firstPageData = m_pageDataList[startPageIndex];
        var lastSlotData = firstPageData.SlotDataList[startSlotIndex];

        int pageIndex = startPageIndex;
        int slotIndex = startSlotIndex;


        int currPageIndex = pageIndex;
        int currSlotIndex = slotIndex;

        bool hasDifferentStep = false;
        bool calloutSubStepFinish = false;
        List<Ins_StepItemData> calloutStepList = new List<Ins_StepItemData>();

        Ins_PageItemData firstDifferentStepPage = null;

        List<Ins_SlotItemData> attachingSlotList = new List<Ins_SlotItemData>();
        List<Ins_SlotItemData> laterItemList = new List<Ins_SlotItemData>();
        // Slots before the start position on the first page stay ahead of the remaining steps.
        for (int i = 0; i < slotIndex; i++)
        {
            attachingSlotList.Add(firstPageData.SlotDataList[i]);
        }


        List<Ins_PageItemData> lastPage = new List<Ins_PageItemData>();
        var lastPageNum = 0;
        while (currPageIndex < m_pageDataList.Count)
        {
            Ins_PageItemData currentPage = m_pageDataList[currPageIndex];
            // Pages that can't hold steps are kept for reinsertion and counted in the range to
            // replace.
            if (!currentPage.CanHaveStep)
            {
                lastPage.Add(currentPage);
                lastPageNum++;
                currPageIndex++;
                continue;
            }

            for (; currSlotIndex < currentPage.SlotDataList.Count; currSlotIndex++)
            {
                Ins_SlotItemData currSlot = currentPage.SlotDataList[currSlotIndex];
                if (!currSlot.IsForStep)
                    continue;

                if (!calloutSubStepFinish && currSlot.StepItemData.SerializedStep.IsAccessPathContain(submodelRoot))
                {
                    //子供のステップなら、コールアウトに含めて処理を進める
                    if (currSlot.StepItemData.HasCalloutSteps())
                    {
                        // Nested callouts are flattened: their steps join this callout ahead of
                        // the step that held them, and the old callouts are cleared.
                        foreach (var stepCallout in currSlot.StepItemData.GetCallouts())
                        {
                            calloutStepList.AddRange(stepCallout.GetCalloutSteps());
                        }

                        currSlot.StepItemData.ClearCallout(true);
                    }

                    calloutStepList.Add(currSlot.StepItemData);
                }
                else
                {
                    // From the first step outside the callout on, slots are gathered to be laid
                    // out again. The scan stops at a step with no access path, or one for which
                    // IsAccessPathContainAndNotEq holds, and the rest of that page follows it.
                    calloutSubStepFinish = true;
                    attachingSlotList.Add(currSlot);

                    if (currSlot.StepItemData.SerializedStep.AccessPath == null ||
                        submodelRoot.IsAccessPathContainAndNotEq(currSlot.StepItemData.SerializedStep))
                    {
                        hasDifferentStep = true;
                        var lastStep = currSlot.StepItemData;
                        firstDifferentStepPage = currentPage;
                        for (int i = currSlotIndex + 1; i < currentPage.SlotDataList.Count; i++)
                        {
                            laterItemList.Add(currentPage.SlotDataList[i]);
                        }

                        break;
                    }
                }
            }

            // Every visited step page, including the one where the scan stopped, is inside the
            // range to replace.
            lastPageNum++;
            if (hasDifferentStep)
                break;

            currSlotIndex = 0;
            currPageIndex++;
        }

        // 消すべきページを取得しておく

        m_pageDataList.RemoveRange(pageIndex, lastPageNum);
        // Covered pages are replaced by just the kept pages that can't hold steps; the rebuilt
        // step pages are inserted ahead of them below.
        m_pageDataList.InsertRange(pageIndex, lastPage);

        foreach (var calloutStep in calloutStepList)
        {
            // Flags the moved steps as being in a callout.
            calloutStep.IsStepInCallOut = true;
        }

        // The callout targets the last part of submodelRoot's access path and is registered under
        // that part's UID.
        var calloutData = new CallOutItemData(this,
            submodelRoot.AccessPath.Last(), calloutStepList, submodelRoot.SubModelPreviewMultiplier);

        CallOutCollectionData.AddItemData(calloutData.TargetPartUID, calloutData);

        // それ以降のスロットを引っ付けるか

        int numSlot = firstPageData.GetNumSlotsOfTemplate;
        List<Ins_SlotItemData> attachLaterSlotDataList = new List<Ins_SlotItemData>();
        attachLaterSlotDataList.AddRange(attachingSlotList);
        attachLaterSlotDataList.AddRange(laterItemList);

        // The first rebuilt page keeps the first page's template and custom layout and takes up to
        // that many slots.
        int addItemNum = Mathf.Min(numSlot, attachLaterSlotDataList.Count);
        Ins_PageItemData newPageData = _pageItemDataFactory.Create(this);
        newPageData.Initialize(firstPageData.Template, firstPageData.CustomLayoutId, attachLaterSlotDataList.GetRange(0, addItemNum));
        // pageIndex++ passes the old value, so the pages go in order at the start of the replaced
        // range.
        AddPageData(newPageData, pageIndex++);

        // Slots are pulled from the following pages only when all remaining slots fit on this page
        // and leave room.
        if (attachLaterSlotDataList.Count < newPageData.GetNumSlotsOfTemplate)
        {
            int i = 0;
            PullSlotsForChangePageLayout(newPageData, ref i);
        }

        attachLaterSlotDataList.RemoveRange(0, addItemNum);

        // Later pages use the template of the page where the scan ended. When no such page was
        // reached, the first page's template is used.
        if (firstDifferentStepPage == null) firstDifferentStepPage = firstPageData;
        while (attachLaterSlotDataList.Count > 0)
        {
            // Remaining slots fill further pages of that template, in order.
            addItemNum = Mathf.Min(firstDifferentStepPage.GetNumSlotsOfTemplate, attachLaterSlotDataList.Count);
            newPageData = _pageItemDataFactory.Create(this);
            newPageData.Initialize(firstDifferentStepPage.Template, firstDifferentStepPage.CustomLayoutId, attachLaterSlotDataList.GetRange(0, addItemNum));
            AddPageData(newPageData, pageIndex++);

            if (attachLaterSlotDataList.Count < newPageData.GetNumSlotsOfTemplate)
            {
                int i = 0;
                PullSlotsForChangePageLayout(newPageData, ref i);
            }

            attachLaterSlotDataList.RemoveRange(0, addItemNum);
        }

        NotifyPageDataChanged();
        return calloutData;
    }

    /// <summary>
    /// Finds where a callout's steps would go back into the pages: the first step slot whose
    /// serialized step index is greater than that of the callout's first step. When no slot
    /// qualifies, both indices stay 0. The callout must have at least one step.
    /// </summary>
    public void SimulateConvertCalloutToSteps(CallOutItemData callOutData, out int startPageIndex, out int startSlotIndex)
    {
        var firstCalloutStepItem = callOutData.GetCalloutSteps()[0];
        int pageIndex = 0, slotIndex = 0;

        Ins_PageItemData pageData = null;
        bool detect = false;
        for (int i = 0; i < PageDataList.Count; i++)
        {
            pageData = PageDataList[i];
            for (int j = 0; j < pageData.SlotDataList.Count; j++)
            {
                var slotData = pageData.SlotDataList[j];
                if (slotData.IsForStep && slotData.StepItemData.SerializedStepIndex > firstCalloutStepItem.SerializedStepIndex)
                {
                    pageIndex = i;
                    slotIndex = j;

                    detect = true;
                    break;
                }
            }

            if (detect)
                break;
        }

        startPageIndex = pageIndex;
        startSlotIndex = slotIndex;
    }

    /// <summary>
    /// Turns a callout back into page steps. Its steps become new slots ahead of the start page's
    /// slots from startSlotIndex on. The start page takes back as many slots as it gave up, later
    /// ones go to new pages of the start page's template, and the callout is removed.
    /// </summary>
    public void ConvertCalloutToSteps(CallOutItemData callOutData, int startPageIndex, int startSlotIndex)
    {
        List<Ins_SlotItemData> pendingSlotDataList = new List<Ins_SlotItemData>();

        foreach (var stepItem in callOutData.GetCalloutSteps())
        {
            pendingSlotDataList.Add(new Ins_SlotItemData(stepItem));
            stepItem.IsStepInCallOut = false;
        }

        int pageIndex = startPageIndex;
        int slotIndex = startSlotIndex;

        var newPageData = PageDataList[startPageIndex];
        var startPageData = newPageData;
        // Number of slots taken off the start page. Its non-empty ones queue behind the callout
        // steps, and empty ones are dropped.
        int count = newPageData.SlotDataList.Count - slotIndex;

        foreach (var slot in newPageData.SlotDataList.GetRange(slotIndex, count))
        {
            if (slot.IsEmptySlot == false)
                pendingSlotDataList.Add(slot);
        }

        newPageData.SlotDataList.RemoveRange(slotIndex, count);

        int slotCount = newPageData.GetNumSlotsOfTemplate;

        // Example: start page [a b c d] of 4 slots, startSlotIndex 2 and callout steps x y z give
        // the queue x y z c d. The page becomes a b x y, and z c d go to a new page.
        if (count > 0)
        {
            int itemCount = Mathf.Min(count, pendingSlotDataList.Count);
            newPageData.AddSlotData(pendingSlotDataList.GetRange(0, itemCount));
            newPageData.UpdateSlotLayout(true);
            pendingSlotDataList.RemoveRange(0, itemCount);

            pageIndex++;
        }

        while (pendingSlotDataList.Count > 0)
        {
            // New pages hold up to the start page's template count. They go right after the start
            // page when it gave up slots, and at its index, ahead of it, when it gave up none.
            int itemCount = Mathf.Min(slotCount, pendingSlotDataList.Count);
            var targetSlotList = pendingSlotDataList.GetRange(0, itemCount);
            newPageData = _pageItemDataFactory.Create(this);
            newPageData.Initialize(startPageData.Template, startPageData.CustomLayoutId, targetSlotList);
            AddPageData(newPageData, pageIndex++);

            pendingSlotDataList.RemoveRange(0, itemCount);
        }

        // あとの処理（余りのスロットを一つ前のページに入れる（引き寄せする）
        if (newPageData != null && newPageData.GetNumSlotsOfTemplate > newPageData.GetNumSlotsNonEmpty)
        {
            // newPageData is still the start page when no new page was needed; whichever page ends
            // last pulls slots from the pages after it if it has free slots.
            int c = 0;
            PullSlotsForChangePageLayout(newPageData, ref c);
        }

        // The callout is removed by target UID only after its steps are back on pages.
        CallOutCollectionData.RemoveItemData(callOutData.TargetPartUID);
        NotifyPageDataChanged();
    }

    /// <summary>
    /// Deep-copies pages by writing them to a temporary XML tree and reading each Page element back
    /// through the factory. The copies are owned by this instance but aren't added to PageDataList.
    /// </summary>
    public List<Ins_PageItemData> ClonePageItemDataList(List<Ins_PageItemData> originalDataList)
    {
        var doc = new XmlDocument();
        var root = doc.CreateElement(PagesNodeName);
        doc.AppendChild(root);

        foreach (var pageData in originalDataList)
        {
            pageData.WriteToXml(doc, root);
        }

        var newPageDataList = new List<Ins_PageItemData>();
        var pageNodeList = root.SelectNodes("Page");
        for (int i = 0; i < pageNodeList.Count; i++)
        {
            var newNode = _pageItemDataFactory.Create(this);
            newNode.InitWithXml(pageNodeList.Item(i) as XmlElement);
            newPageDataList.Add(newNode);
        }

        return newPageDataList;
    }

    /// <summary>
    /// このバージョンより前のバージョンで作られた Instruction かどうか
    /// </summary>
    /// <returns></returns>
    public bool IsOlderThan(string version)
    {
        // False when there is no saved version or its version string is Editor. Otherwise true
        // when VersionUtility.Compare puts the saved version before version.
        var saveVersion = SaveVersion;
        return saveVersion is {VersionString: not "Editor"} &&  Studio.Application.Utility.VersionUtility.Compare(SaveVersion, version) < 0;
    }

    /// <summary>
    /// Reads the GUID attribute of node, which must be an XmlElement. A missing or empty attribute
    /// returns false with Guid.Empty, since GetAttribute gives an empty string for a missing
    /// attribute. Text that isn't a GUID makes Guid.Parse throw instead of returning false.
    /// </summary>
    public static bool TryParseGuidFromXMLNode(XmlNode node, out Guid guid)
    {
        guid = Guid.Empty;

        string guidStr = (node as XmlElement).GetAttribute("GUID");
        if (string.IsNullOrEmpty(guidStr))
            return false;
        guid = Guid.Parse(guidStr);
        return true;
    }
}

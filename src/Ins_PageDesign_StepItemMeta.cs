/*
 * Wraps one step's data object for the page designer, caching its preview textures and a merged
 * part list with per-model, per-color counts. Setting ContentsItemData detaches handlers from the
 * old step data, rebuilds the caches through NotifyChanged, then subscribes to the new data's
 * events and to the style events reached through Ins_StyleData itself. Each of those events
 * reaches a Notify method, which raises the matching public delegate and then tells the parent
 * page that a child changed. Part counts come from the main step plus every callout step, scaled
 * by the callout's multiplier. Destroy removes the handlers again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Manager;

public class Ins_PageDesign_StepItemMeta : Ins_IPageDesign_ContentItemMeta {
    /// <summary>
    /// Each delegate here is raised by the Notify method of matching name, before the parent page
    /// is told.
    /// </summary>
    public VoidDelegate onChanged;
    public VoidDelegate onChangedComponentDepth;
    public VoidDelegate onChangedStepPreview;
    public VoidDelegate onChangedStepLayout;
    public VoidDelegate onChangedStepNumberStyle;
    public VoidDelegate onChangedPartListStyle;
    public VoidDelegate onChangedPartList;
    public VoidDelegate onChangedSubModelStyle;
    public VoidDelegate onChangedSubModel;
    public VoidDelegate onChangedPartSizeGuideStyle;
    public VoidDelegate onChangedPartSizeGuide;
    public VoidDelegate onChangedRotationIndicator;
    public VoidDelegate onSelectionStateChanged;

    /// <summary>
    /// Changed only through IsSelected, which raises onSelectionStateChanged but never notifies the
    /// parent page.
    /// </summary>
    private bool m_isSelected;
    /// <summary>
    /// Set through ContentsItemData with an `as` cast, so it is null when a different
    /// Ins_IContentItemData implementation is assigned.
    /// </summary>
    private Ins_StepItemData m_CachedStepItemData;


    #region Content_Preview
    /// <summary>
    /// A plain stored value; ClearCachedTexture and the rebuild leave it untouched.
    /// </summary>
    public Rect CachedStepPreviewBorderRect {
        get;
        set;
    }

    /// <summary>
    /// Raised by the CachedStepPreview setter after the new texture is stored and before the
    /// previous one is destroyed.
    /// </summary>
    public VoidDelegate onStepPreviewChanged;

    /// <summary>
    /// Starts true so the first read reports the preview as needing a render.
    /// </summary>
    private bool m_isCachedStepPreviewDirty = true;
    private Texture m_CachedStepPreview;

    public Texture CachedStepPreview {
        get {
            return m_CachedStepPreview;
        }
        // The setter stores the new texture, marks the preview clean, notifies listeners, and only
        // then destroys the previous texture with DestroyImmediate (asset destruction allowed).
        // Listeners therefore run while the old texture still exists.
        set {
            Texture destTex = m_CachedStepPreview;
            
            m_CachedStepPreview = value;

            IsCachedStepPreviewDirty = false;

            if (onStepPreviewChanged != null) {
                onStepPreviewChanged();
            }

            if (destTex != null) {
                GameObject.DestroyImmediate(destTex, true);
            }
        }
    }
    public bool IsCachedStepPreviewDirty {
        get {
            // Unity's implicit bool on Object is false for null or destroyed objects, so the
            // preview counts as dirty with no texture even if the flag is false. A texture kept
            // after ClearCachedTexture also reads dirty, because the flag is true.
            return (!CachedStepPreview) || m_isCachedStepPreviewDirty;
        }
        set {
            m_isCachedStepPreviewDirty = value;
        }
    }
    #endregion // Content_Preview

    #region SubModel_Preview
    public VoidDelegate onSubModelPreviewChanged;

    private bool m_isCachedSubModelPreviewDirty = true;
    private Texture m_CachedSubModelPreview;

    public Texture CachedSubModelPreview {
        get {
            return m_CachedSubModelPreview;
        }
        // Same ownership rule as CachedStepPreview: store, mark clean, raise
        // onSubModelPreviewChanged, then destroy the replaced texture.
        set {
            Texture destTex = m_CachedSubModelPreview;
         
            m_CachedSubModelPreview = value;

            IsCachedSubModelPreviewDirty = false;

            if (onSubModelPreviewChanged != null) {
                onSubModelPreviewChanged();
            }

            if (destTex != null) {
                GameObject.DestroyImmediate(destTex, true);
            }
        }
    }
    public bool IsCachedSubModelPreviewDirty {
        get {
            return (!CachedSubModelPreview) || m_isCachedSubModelPreviewDirty;
        }
        set {
            m_isCachedSubModelPreviewDirty = value;
        }
    }
    #endregion // SubModel_Preview

    #region Callout_Preview
    /// <summary>
    /// Keyed by callout step data; ClearCachedTexture empties it on every rebuild.
    /// </summary>
    private Dictionary<Ins_StepItemData, Texture> m_cachedCalloutTextures = new Dictionary<Ins_StepItemData, Texture>();
    public Dictionary<Ins_StepItemData, Texture> CachedCalloutTextures {
        get {
            return m_cachedCalloutTextures;
        }
        set {
            m_cachedCalloutTextures = value;
        }
    }
    #endregion // Callout_Preview

    public Ins_IContentItemData ContentsItemData {
        get {
            return m_CachedStepItemData;
        }
        // Assigning the current value does nothing, so handlers are never attached twice. Old
        // handlers come off first so the old data's events stop reaching this object, and the
        // caches are rebuilt before the new data is subscribed.
        set {
            if (m_CachedStepItemData == value) {
                return;
            }

            if (m_CachedStepItemData != null) {
                RemoveEventHandler();
            }

            m_CachedStepItemData = value as Ins_StepItemData;

            NotifyChanged();

            if (m_CachedStepItemData != null) {
                AddEventHandler();
            }
        }
    }

    public Ins_StepItemData CachedStepItemData {
        get {
            return m_CachedStepItemData;
        }
    }

    #region RelatedComponent
    /// <summary>
    /// m_partList keeps the first part seen for each resolved model and color pair. m_partCount
    /// maps each model to a color code and a total quantity.
    /// </summary>
    private List<LDrawPart> m_partList = new List<LDrawPart>();
    private Dictionary<LDrawModel, Dictionary<int, int>> m_partCount = new Dictionary<LDrawModel, Dictionary<int, int>>();

    public List<LDrawPart> PartList {
        get {
            return m_partList;
        }
    }
    
    /// <summary>
    /// Every part from the main step and the callout steps in visiting order, with duplicates kept.
    /// </summary>
    public List<LDrawPart> AllPartsList {
        get;
    } = new List<LDrawPart>();

    private LDrawStep m_LDrawStep;
    public LDrawStep LDrawStep {
        get {
            return m_LDrawStep;
        }
        // Moves the sub-primitive subscription from the old step to the new one; an equal value
        // returns early so the handler is not added twice.
        set {
            if (m_LDrawStep == value) {
                return;
            }
            if (m_LDrawStep != null) {
                m_LDrawStep.onChangedSubPrimitive -= HandleChangedLDrawStepSubPrimitive;
            }

            m_LDrawStep = value;

            if (m_LDrawStep != null) {
                m_LDrawStep.onChangedSubPrimitive += HandleChangedLDrawStepSubPrimitive;
            }
        }
    }
    /// <summary>
    /// Any sub-primitive change in the step triggers a full rebuild through NotifyChanged.
    /// </summary>
    private void HandleChangedLDrawStepSubPrimitive(LDrawPrimitive p) {
        NotifyChanged();
    }
    #endregion RelatedComponent
    
    /// <summary>
    /// Ins_StyleData.onChangedCallout is routed to NotifyChangedCalloutStyle, the same handler as
    /// onChangedCalloutStyle. Sub-model data and style-sub-model events go to
    /// NotifyChangedSubModelAll, which marks that preview dirty.
    /// </summary>
    private void AddEventHandler() {
        m_CachedStepItemData.onDataChanged += NotifyChanged;
        m_CachedStepItemData.onComponentDepthChanged += NotifyComponentDepthChanged;
        m_CachedStepItemData.onStepLayoutChanged += NotifyChangedStepLayout;
        m_CachedStepItemData.onStepNumDataChanged += NotifyChangedStepNumberStyle;
        m_CachedStepItemData.onPartListDataChanged += NotifyChangedPartList;
        m_CachedStepItemData.onPartListStyleDataChanged += NotifyChangedPartListStyle;
        m_CachedStepItemData.onSubModelDataChanged += NotifyChangedSubModelAll;
        m_CachedStepItemData.onSubModelStyleChanged += NotifyChangedSubModelStyle;
        m_CachedStepItemData.onCalloutDataChanged += NotifyChangedCalloutAll;
        m_CachedStepItemData.onCalloutStyleChanged += NotifyChangedCalloutStyle;
        m_CachedStepItemData.onRotationIndicatorChanged += NotifyChangedRotationIndicator;

        EventDelegate.Add(Ins_StyleData.onChanged, NotifyChanged);
        EventDelegate.Add(Ins_StyleData.onChangedStepPreview, NotifyChangedStepPreview);
        EventDelegate.Add(Ins_StyleData.onChangedStepLayout, NotifyChangedStepLayout);
        EventDelegate.Add(Ins_StyleData.onChangedStepNumber, NotifyChangedStepNumberStyle);
        EventDelegate.Add(Ins_StyleData.onChangedPartListStyle, NotifyChangedPartListStyle);
        EventDelegate.Add(Ins_StyleData.onChangedPartList, NotifyChangedPartList);
        EventDelegate.Add(Ins_StyleData.onChangedSubModelStyle, NotifyChangedSubModelStyle);
        EventDelegate.Add(Ins_StyleData.onChangedSubModel, NotifyChangedSubModelAll);
        EventDelegate.Add(Ins_StyleData.onChangedCalloutStyle, NotifyChangedCalloutStyle);
        EventDelegate.Add(Ins_StyleData.onChangedCallout, NotifyChangedCalloutStyle);
    }

    /// <summary>
    /// Mirrors AddEventHandler and also detaches the LDrawStep handler; m_CachedStepItemData is
    /// dereferenced, so it must be set when this runs.
    /// </summary>
    private void RemoveEventHandler() {
        m_CachedStepItemData.onDataChanged -= NotifyChanged;
        m_CachedStepItemData.onComponentDepthChanged -= NotifyComponentDepthChanged;
        m_CachedStepItemData.onStepLayoutChanged -= NotifyChangedStepLayout;
        m_CachedStepItemData.onStepNumDataChanged -= NotifyChangedStepNumberStyle;
        m_CachedStepItemData.onPartListDataChanged -= NotifyChangedPartList;
        m_CachedStepItemData.onPartListStyleDataChanged -= NotifyChangedPartListStyle;
        m_CachedStepItemData.onSubModelDataChanged -= NotifyChangedSubModelAll;
        m_CachedStepItemData.onSubModelStyleChanged -= NotifyChangedSubModelStyle;
        m_CachedStepItemData.onCalloutDataChanged -= NotifyChangedCalloutAll;
        m_CachedStepItemData.onCalloutStyleChanged -= NotifyChangedCalloutStyle;
        m_CachedStepItemData.onRotationIndicatorChanged -= NotifyChangedRotationIndicator;

        EventDelegate.Remove(Ins_StyleData.onChanged, NotifyChanged);
        EventDelegate.Remove(Ins_StyleData.onChangedStepPreview, NotifyChangedStepPreview);
        EventDelegate.Remove(Ins_StyleData.onChangedStepLayout, NotifyChangedStepLayout);
        EventDelegate.Remove(Ins_StyleData.onChangedPartList, NotifyChangedPartList);
        EventDelegate.Remove(Ins_StyleData.onChangedPartListStyle, NotifyChangedPartListStyle);
        EventDelegate.Remove(Ins_StyleData.onChangedStepNumber, NotifyChangedStepNumberStyle);
        EventDelegate.Remove(Ins_StyleData.onChangedSubModelStyle, NotifyChangedSubModelStyle);
        EventDelegate.Remove(Ins_StyleData.onChangedSubModel, NotifyChangedSubModelAll);
        EventDelegate.Remove(Ins_StyleData.onChangedCalloutStyle, NotifyChangedCalloutStyle);
        EventDelegate.Remove(Ins_StyleData.onChangedCallout, NotifyChangedCalloutStyle);

        if (m_LDrawStep != null) {
            m_LDrawStep.onChangedSubPrimitive -= HandleChangedLDrawStepSubPrimitive;
        }
    }

    /// <summary>
    /// Marks all previews stale and recomputes the part data. Example: the main step holds two red
    /// copies of one brick, and a callout with multiplier 3 holds one more. The count becomes 1+1+3
    /// = 5, PartList gets one entry, and AllPartsList gets three.
    /// </summary>
    public void OnUpdateCachedStepItemData() {
        ClearCachedTexture();

        m_partCount.Clear();
        m_partList.Clear();
        AllPartsList.Clear();

        // With no serialized LDraw step, LDrawStep becomes null and the lists stay empty.
        // IsEmptyStep then returns true and GetPartCount returns 0.
        if (m_CachedStepItemData == null ||
            m_CachedStepItemData.SerializedStep == null ||
            m_CachedStepItemData.SerializedStep.LDrawStep == null) {
            LDrawStep = null;
            return;
        }

        LDrawStep = m_CachedStepItemData.SerializedStep.LDrawStep;
        // list and countList are parallel: entry i is a step and the multiplier applied to each of
        // its parts. The main step counts once.
        var list = new List<LDrawStep>();
        var countList = new List<int>();
        list.Add(LDrawStep);
        countList.Add(1);

        // Every step of a callout is added with that callout's MultiplierValue.
        foreach (var c in m_CachedStepItemData.GetCallouts()) {
            foreach (var callOutStep in c.GetCalloutSteps()) {
                list.Add(callOutStep.SerializedStep.LDrawStep);
                countList.Add(c.MultiplierValue);
            }
        }

        for (int i = 0; i < list.Count; i++) {
            var s = list[i];
            int multiplierValue = countList[i];

            foreach (var p in s.SubPrimitives) {
                if (p is LDrawPart) {
                    LDrawPart part = p as LDrawPart;
                    LDrawModel model = part.Model;
                    // Parts with an OriginalFilename are counted under the model ModelLibrary
                    // returns for that name, so separate model instances of one file share a
                    // count. GetPartCount resolves the same way, so lookups match.
                    if (!string.IsNullOrEmpty(model.OriginalFilename)) {
                        model = ModelLibrary.Instance.GetModelForFileName(model.OriginalFilename);
                    }

                    AllPartsList.Add(part);

                    // The first occurrence of a model and color pair also adds that part to
                    // m_partList; later ones only add to the count.
                    if (m_partCount.TryGetValue(model, out var dict)) {
                        if (dict.TryGetValue(part.ColorCode, out var value)) {
                            dict[part.ColorCode] = value + multiplierValue;
                        } else {
                            dict[part.ColorCode] = multiplierValue;
                            m_partList.Add(part);
                        }
                    } else {
                        m_partCount[model] = new Dictionary<int, int>();
                        m_partCount[model][part.ColorCode] = multiplierValue;
                        m_partList.Add(part);
                    }
                }
            }
        }
    }

    public Ins_PageDesign_SlotItemMeta ParentSlotMeta {
        get;
        set;
    }
    /// <summary>
    /// SerializedStepIndex of the step data, or -1 when no Ins_StepItemData is set.
    /// </summary>
    public int Index {
        get {
            if (ContentsItemData is Ins_StepItemData) {
                return (ContentsItemData as Ins_StepItemData).SerializedStepIndex;
            }

            return -1;
        }
    }

    public bool IsSelected {
        get {
            return m_isSelected;
        }
        set {
            // Only a real change raises the selection event.
            if (m_isSelected == value) {
                return;
            }
            m_isSelected = value;
            NotifyChangedSelectionState();
        }
    }

    #region Ctor
    /// <summary>
    /// stepItemData must not be null. The ContentsItemData setter subscribes and builds the caches,
    /// which leave LDrawStep null when SerializedStep is null. The else-free branch then replaces
    /// it with a new empty LDrawStep, so IsEmptyStep is false for such a step.
    /// </summary>
    public Ins_PageDesign_StepItemMeta(Ins_StepItemData stepItemData) {
        ContentsItemData = stepItemData;

        if (stepItemData.SerializedStep == null) {
            LDrawStep = new LDrawStep();
        } else {
            LDrawStep = stepItemData.SerializedStep.LDrawStep;
        }
    }

    #endregion

    #region Action
    /// <summary>
    /// Rebuilds first so onChanged listeners and the parent page see fresh part counts and dirty
    /// previews.
    /// </summary>
    public void NotifyChanged() {
        OnUpdateCachedStepItemData();
        
        if (onChanged != null) {
            onChanged();
        }

        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyComponentDepthChanged() {
        if (onChangedComponentDepth != null) {
            onChangedComponentDepth();
        }

        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    /// <summary>
    /// Marks the step preview dirty before listeners run, so a listener reading
    /// IsCachedStepPreviewDirty sees true.
    /// </summary>
    public void NotifyChangedStepPreview() {
        IsCachedStepPreviewDirty = true;
        if (onChangedStepPreview != null) {
            onChangedStepPreview();
        }

        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyChangedStepLayout() {
        if (onChangedStepLayout != null) {
            onChangedStepLayout();
        }

        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyChangedStepNumberStyle() {
        if (onChangedStepNumberStyle != null) {
            onChangedStepNumberStyle();
        }

        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyChangedPartList() {
        if (onChangedPartList != null) {
            onChangedPartList();
        }

        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyChangedPartListStyle() {
        if (onChangedPartListStyle != null) {
            onChangedPartListStyle();
        }

        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyChangedSubModelStyle() {
        if (onChangedSubModelStyle != null) {
            onChangedSubModelStyle();
        }

        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyChangedSubModelAll() {
        // Marks the sub-model preview dirty before notifying, as NotifyChangedStepPreview does for
        // the step preview.
        IsCachedSubModelPreviewDirty = true;

        if (onChangedSubModel != null) {
            onChangedSubModel();
        }

        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    /// <summary>
    /// Has no delegate of its own; it only tells the parent page and leaves CachedCalloutTextures
    /// untouched.
    /// </summary>
    public void NotifyChangedCalloutStyle() {
        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyChangedCalloutAll() {
        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyChangedRotationIndicator() {
        if (onChangedRotationIndicator != null) {
            onChangedRotationIndicator();
        }

        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    /// <summary>
    /// Unlike the other Notify methods, it does not reach the parent page.
    /// </summary>
    public void NotifyChangedSelectionState() {
        if (onSelectionStateChanged != null) {
            onSelectionStateChanged();
        }
    }

    /// <summary>
    /// True only while LDrawStep is null, which the rebuild sets when there is no serialized LDraw
    /// step.
    /// </summary>
    public bool IsEmptyStep() {
        return LDrawStep == null;
    }
    #endregion // Action

    /// <summary>
    /// Resolves the model the same way as the rebuild and returns the summed count, or 0 for a pair
    /// not seen; in the earlier example it returns 5.
    /// </summary>
    public int GetPartCount(LDrawPart part) {
        LDrawModel model = part.Model;
        if (!string.IsNullOrEmpty(part.Model.OriginalFilename)) {
            model = ModelLibrary.Instance.GetModelForFileName(model.OriginalFilename);
        }
        if (m_partCount.TryGetValue(model, out var dict)) {
            if (dict.TryGetValue(part.ColorCode, out var value)) {
                return value;
            } else {
                return 0;
            }
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Only sets the flag; the texture stays until a new one is assigned.
    /// </summary>
    public void ClearCachedStepPreview() {
        IsCachedStepPreviewDirty = true;
    }

    /// <summary>
    /// Marks both previews dirty and empties the callout texture dictionary.
    /// </summary>
    public void ClearCachedTexture() {
        IsCachedStepPreviewDirty = true;
        IsCachedSubModelPreviewDirty = true;
        CachedCalloutTextures.Clear();
    }

    /// <summary>
    /// Detaches every handler from the step data, the style events and the LDrawStep.
    /// </summary>
    public void Destroy() {
        RemoveEventHandler();
    }

    public delegate void VoidDelegate();
}

/*
 * Draws one callout step: a step number label, a preview texture rendered from the step's LDraw
 * model, and a controller object shown while the step is selected or hovered. Changes arrive as
 * flags and are handled at most once per frame in Update. IsNeedUpdateAll is set by the meta's
 * onChanged, and IsNeedUpdateSelectionState is set by hover and by page view selection events.
 * UpdateTexture reuses the meta's cached preview at scale 1 and renders a new one otherwise. It
 * then repositions the buffer exchange arrows using the camera info returned by the render.
 * IsForRendering turns off selection visuals and arrow movement for copies made for rendering.
 */
using Studio.DataModel.Camera;
using UnityEngine;


/// <summary>
/// コールアウトのステップ
/// </summary>
public class Ins_PageDesign_CalloutStepItem : MonoBehaviour
{
    public UIWidget m_Container;

    public UILabel m_stepNumber = null;
    public UITexture m_texture = null;
    public GameObject m_GameObject_Controller;

    int m_stepNumberValue = 0;
    LDrawStep m_step;

    bool m_isForRendering = false;
    public bool IsSelected { get; set; }
    bool IsHover { get; set; }
    public bool IsNeedUpdateSelectionState { get; set; }

    public bool IsForRendering
    {
        get { return m_isForRendering; }
        set
        {
            m_isForRendering = value;
        }
    }

    public Ins_PageDesign_CalloutStepItemMeta m_ItemMeta; // データ管理

    /// <summary>
    /// Holds the camera info from the last render. When the cached preview is reused it keeps its
    /// previous value, and stays null until the first render, in which case the arrow update
    /// returns early.
    /// </summary>
    CameraControlInfo newCameraControlInfo;


    public Ins_PageDesign_CalloutStepItemMeta CallOutStepItemMeta
    {
        get { return m_ItemMeta; }
        set
        {
            if (m_ItemMeta == value) return;
            // The old meta is unsubscribed before the swap; both handler methods do nothing when
            // the meta is null.
            RemoveEventHander();
            m_ItemMeta = value;
            AddEventHandler();
            // The full refresh is deferred to the next Update rather than run inside the setter.
            IsNeedUpdateAll = true;
        }
    }

    public Ins_PageDesign_StepItem_Callout ParentCalloutItem { get; set; }

    public int ComponentScale
    {
        get
        {
            // This reads through ParentCalloutItem, so that must be set before any texture update
            // runs.
            return ParentCalloutItem.ComponentScale;
        }
    }

    bool IsNeedUpdateAll { get; set; }

    void AddEventHandler()
    {
        if (m_ItemMeta == null) return;
        m_ItemMeta.onChanged += HandleDataChanged;
    }

    void RemoveEventHander()
    {
        if (m_ItemMeta == null) return;
        m_ItemMeta.onChanged -= HandleDataChanged;
    }

    void HandleDataChanged()
    {
        IsNeedUpdateAll = true;
    }

    void Start()
    {
        // The texture's collider starts disabled, so the click and hover handlers wired below only
        // fire once SetEnabledCollider(true) is called.
        SetEnabledCollider(false);
        UIEventListener eventListener = m_texture.GetComponent<UIEventListener>();
        eventListener.onClick = new UIEventListener.VoidDelegate(OnClickStep);
        eventListener.onHover = new UIEventListener.BoolDelegate(OnHoverStep);
        eventListener.onDragStart = new UIEventListener.VoidDelegate(OnDragStartStep);

        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleSelectingComponentChanged;
        // This is called once right away, so the initial selection state matches the page view
        // before any change event arrives.
        HandleSelectingComponentChanged();

    }

    void OnDestroy()
    {
        // The event is static, so it must be unsubscribed here or it keeps invoking a destroyed
        // component.
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleSelectingComponentChanged;
        RemoveEventHander();
    }

    void HandleSelectingComponentChanged()
    {
        // The step counts as selected only when the page view's selected meta is this one and the
        // selection type is CallOutStep.
        IsSelected = Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta == CallOutStepItemMeta
            && Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.CallOutStep;

        if (!IsForRendering)
        {
            if(IsSelected)
            {
                // On selection, this step's DepthController becomes the page's current one. On
                // deselection it is cleared only if it is still ours, so another component's
                // selection is left intact.
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
            }
            else
            {
                if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>())
                {
                    Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
                }
            }

            IsNeedUpdateSelectionState = true;
        }
    }

    void OnHoverStep(GameObject obj, bool isOver)
    {
        IsHover = isOver;
        IsNeedUpdateSelectionState = true;
    }

    void OnClickStep(GameObject go)
    {
        if (Ins_PageDesign_PageView.Current != null)
        {
            Ins_PageDesign_PageView.Current.SetSelectedComponent(CallOutStepItemMeta);
        }

    }

    void OnDragStartStep(GameObject go)
    {

    }

    //描画する時にコースチメッシュのコライダーを無くすためのメソッド
    public void SetEnabledCollider(bool value)
    {
        m_texture.GetComponent<BoxCollider>().enabled = value;
        // The collider is resized to the texture's local size on each call, so the hit area
        // follows the texture.
        m_texture.GetComponent<BoxCollider>().size = m_texture.localSize;
    }

    public void Update()
    {
        // The full refresh takes priority and already includes the selection update, so the else
        // branch runs only when the selection alone changed.
        if (IsNeedUpdateAll)
        {
            IsNeedUpdateAll = false;
            UpdateAll();
        }
        else if (IsNeedUpdateSelectionState)
        {
            UpdateSelectionState();
        }
    }

    public bool IsReady
    {
        get;
        set;
    }

    public void UpdateAll()
    {
        UpdateStepNumber();
        UpdateTexture();
        UpdateSelectionState();
    }

    /// <summary>
    /// ステップ番号の部分を更新する
    /// </summary>
    void UpdateStepNumber()
    {
        m_stepNumber.text = m_ItemMeta.StepNumber.ToString();
    }

    /// <summary>
    /// コールアウトの更新
    /// </summary>
    void UpdateTexture()
    {
        // The texture is hidden during the rebuild and shown again only if a preview exists; with
        // no preview it stays hidden.
        m_texture.gameObject.SetActive(false);

        // キャッシュ画像を元に、UITextureを作成
        Texture cachedStepPreview = m_ItemMeta.CachedStepPreview;


        // A new render happens when the cache is dirty or missing, or when the scale is not 1.
        // Scaled renders are never cached, so at scale 2 every refresh renders again.
        if (m_ItemMeta.IsCachedStepPreviewDirty || ComponentScale != 1)
        {
            // CalloutStepのプレビューをキャッシュする
            LDrawStep ldrawStep = m_ItemMeta.ItemData.StepItemData.SerializedStep.LDrawStep;

            Ins_CalloutStepItemData calloutStepData = m_ItemMeta.ItemData;
            CameraControlInfo cameraControlInfo = new CameraControlInfo(
                calloutStepData.ParentCalloutItemData.GetCameraControlInfo(calloutStepData));
            Vector2 textureSize = calloutStepData.GetTextureSize() * ComponentScale;

            // Buffer exchange displacement is switched on only around the render call and switched
            // back off straight after it.
            Ins_CalloutStepItemData.SetBufferExchangeDisplacementToPart(calloutStepData, true);

            // テクスチャのビューの中心位置をスクリーン座標で取る
            Vector3 screenCenterPos;
            Ins_RenderTextureWorldExtension.Current.GetScreenRectForStep(ldrawStep, cameraControlInfo, 1, out screenCenterPos);
            // The step's screen centre becomes the camera target. The orthographic scale is then
            // multiplied by textureSize.y / paper height in pixels / ComponentScale. Example: a
            // texture 200 tall on paper 1000 px tall gives 0.2 at scale 1. At scale 2 the height
            // is 400, and dividing by 2 again gives 0.2, so the framing stays the same at twice
            // the pixels.
            cameraControlInfo.TargetPos = screenCenterPos;

            // 正射影のスケールをコールアウトのテクスチャに合わせる
            cameraControlInfo.OrthographicScale *= textureSize.y
                /
                calloutStepData.ParentCalloutItemData.ParentInsData.PageSetupData
                .GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y
                / ComponentScale;

            // makeTexture returns its adjusted camera info through the out parameter, which the
            // arrow update uses.
            cachedStepPreview = RenderTextureGenerator.makeTexture(ldrawStep,
                (int)textureSize.x, (int)textureSize.y,
                cameraControlInfo, out newCameraControlInfo, false, false, false, ComponentScale, false
                ,false);

            Ins_CalloutStepItemData.SetBufferExchangeDisplacementToPart(calloutStepData, false);

            // 制作したテクスチャを保存する
            if (ComponentScale == 1)
            {
                // Only scale-1 renders are stored. The CachedStepPreview setter clears the dirty
                // flag and raises onCachedStepPreviewChanged.
                m_ItemMeta.CachedStepPreview = cachedStepPreview;
            }
            if(newCameraControlInfo == null)
            {
                // If the renderer returned no camera info, the one built above is used instead.
                newCameraControlInfo = cameraControlInfo;
            }
        }

        if (ComponentScale == 1)
        {
            // At scale 1 the meta's cache is the source, whether it was just rendered or reused.
            cachedStepPreview = m_ItemMeta.CachedStepPreview;
        }



        // キャッシュした画像を表示する
        if (cachedStepPreview != null)
        {
            m_texture.mainTexture = cachedStepPreview;
            m_texture.width = cachedStepPreview.width;
            m_texture.height = cachedStepPreview.height;

            // ステップ番号表示非表示で描画位置を補正する
            if (m_stepNumber.gameObject.activeSelf)
            {
                // When the label is shown, the texture moves down by fontSize * pivotOffset.y. For
                // example, fontSize 20 with a pivot offset y of 0.5 puts it at y = -10.
                m_texture.transform.localPosition
                = new Vector3(0, -m_stepNumber.fontSize * m_texture.pivotOffset.y, 0);
            }
            else
            {
                m_texture.transform.localPosition = Vector3.zero;
            }

            m_texture.gameObject.SetActive(true);
        }

        // BufferExchangeArrow
        UpdateBufferExchangeArrows(newCameraControlInfo);
    }

    /// <summary>
    /// コールアウト内のバッファーライザーのポインタ位置を更新する
    /// </summary>
    void UpdateBufferExchangeArrows(CameraControlInfo cameraControlInfo)
    {
        // Arrows are updated only for buffer exchanges that are activated and have their arrowhead
        // shown.
        foreach (BufferExchangeItemData bufferExchangeData in m_ItemMeta.ItemData.StepItemData.BufferExchangeItemDataList)
        {
            // バッファーライザー自体が非表示のもの、または矢じりが非表示のものは処理を飛ばす
            if (!bufferExchangeData.IsActivated || !bufferExchangeData.IsShowArrow)
            {
                continue;
            }
            //バッファー切り替えの割り出し

            ApplyBufferExchangeArrowPosition(m_ItemMeta.ItemData, bufferExchangeData, cameraControlInfo);
        }
    }

    /// <summary>
    /// BufferExchangeArrowのポインタ位置を更新する
    /// </summary>
    void ApplyBufferExchangeArrowPosition(Ins_CalloutStepItemData callOutStepData, BufferExchangeItemData bufferExchangeData
        , CameraControlInfo cameraControlInfo)
    {
        // Any early return here also leaves the arrow's visibility unchanged, because that is set
        // only at the end.
        if (cameraControlInfo == null) return;
        //射影空間上のバッファライザのパーツの座標を求める　2Dにした座標を使うと衣類の座標とずれるから
        if (bufferExchangeData.CachedTargetPart == null) return;
        if (!IsReady) return;

        // This chain needs the parent step, slot and page links all to be set.
        Ins_PageDesign_PageItem pageItem = ParentCalloutItem.ParentStepItem.ParentSlot.ParentPageItem;
        Vector2 pointToElement; //バッファーチェンジの指す先の座標
        Vector2 pointStraight;
        // This fills two page-relative points: pointToElement, where the arrow points to, and
        // pointStraight, where it starts.
        bufferExchangeData.GetPointsRelativeToPage(cameraControlInfo, m_texture, pageItem, out pointToElement, out pointStraight);

        //矢印の位置を初期化
        if (!bufferExchangeData.IsInitializedArrowPosition)
        {
            // On first use the arrow's first and last points are snapped to the computed points,
            // and both are recorded as the previous positions.
            bufferExchangeData.IsInitializedArrowPosition = true;

            bufferExchangeData.ArrowItemData.ReplacePoint(
                0, pointStraight
                );
            bufferExchangeData.ArrowItemData.ReplacePoint(
                bufferExchangeData.ArrowItemData.PointList.Count - 1, pointToElement
                );

            bufferExchangeData.PrevScreenSpacePartStart = pointStraight;
            bufferExchangeData.PrevScreenSpacePartEnd = pointToElement;
            bufferExchangeData.IsInitializedPrevScrrenSpacePart = true;
        }
        else if (ComponentScale == 1 && !IsForRendering)
        { //矢印のコンポーネントそのものを移動させる

            // tの値はパーツが移動した分、両方移動させる
            Vector2 fromStart;
            Vector2 fromEnd;
            Vector2 fromCenter;
            // After that, at scale 1 and not for rendering, the arrow is moved by how far the
            // points moved. For example, a start delta of (4,0) and an end delta of (0,2) move the
            // first point by (4,0), the last by (0,2), and each middle point by their average,
            // (2,1).
            if (bufferExchangeData.IsInitializedPrevScrrenSpacePart)
            {
                fromStart = pointStraight - bufferExchangeData.PrevScreenSpacePartStart;
                fromEnd = pointToElement - bufferExchangeData.PrevScreenSpacePartEnd;
                fromCenter = (fromStart + fromEnd) / 2;
            }
            else
            {
                fromStart = Vector2.zero;
                fromEnd = Vector2.zero;
                fromCenter = Vector2.zero;
                // If no previous positions were recorded, the deltas are zero this time and only
                // the new positions are stored.
                bufferExchangeData.IsInitializedPrevScrrenSpacePart = true;
            }

            bufferExchangeData.PrevScreenSpacePartStart = pointStraight;
            bufferExchangeData.PrevScreenSpacePartEnd = pointToElement;

            for (int i = 0; i < bufferExchangeData.ArrowItemData.PointList.Count; i++)
            {
                if (i == 0)
                {
                    bufferExchangeData.ArrowItemData.MovePoint(i, fromStart);
                }
                else if (i == bufferExchangeData.ArrowItemData.PointList.Count - 1)
                {
                    bufferExchangeData.ArrowItemData.MovePoint(i, fromEnd);
                }
                else
                {
                    bufferExchangeData.ArrowItemData.MovePoint(i, fromCenter);
                }
            }
        }

        // The arrow is hidden when the displacement is zero, whichever branch ran above.
        bufferExchangeData.ArrowItemData.IsVisible = !bufferExchangeData.IsZeroDisplacement;
    }


    void UpdateSelectionState()
    {
        // The flag is cleared first, so the next Update does not repeat this work.
        IsNeedUpdateSelectionState = false;

        // Copies made for rendering never toggle the controller object.
        if (!IsForRendering)
        {
            if (IsSelected || IsHover)
            {
                m_GameObject_Controller.SetActive(true);
            }
            else
            {
                m_GameObject_Controller.SetActive(false);
            }
        }
    }
}

/*
 * Sets the model's rotation in a step preview through X/Y/Z angle fields and four buttons that
 * turn it by 90° about Y or X. Like the camera setup panel, it has two flags that choose the
 * submodel preview, callout step or step view camera info. A selection handler moves the
 * data-change subscriptions onto the selected step and calls UpdateContents, which shows the
 * stored rotation in degrees. The buttons add a rotation on top of the current orientation, while
 * text edits set absolute angles. Both paths build a new CameraControlInfo and pass it to
 * BelleMexWrapper. When the preference is on, a turn of 90° or more about X or Y first adds a flip
 * image from the injected image library, unless the step already has a library image.
 */
using System;

using Script.InstructionMaker.DataV2;
using Studio.DataModel.Camera;
using static Vertex;
using UnityEngine;
using Zenject;

public class Ins_PageDesign_StepPreviewProperties_ModelOrientation : MonoBehaviour
{
    /// <summary>
    /// Supplied by Zenject through Init. AddFlipImageIfDoesNotExist uses it to recognise library
    /// images.
    /// </summary>
    private InstructionMaker.PageDesign.IIns_PageDesign_ImageLibrary _imageLibrary;

    public bool IsForSubModelPreviewPreview = false;
    public bool IsForCalloutStepPreview = false;

    public SBButton m_Rotate90C = null;
    public SBButton m_Rotate90CC = null;
    public SBButton m_Flip90C = null;
    public SBButton m_Flip90CC = null;

    public UIInput m_Input_X = null;
    public UIInput m_Input_Y = null;
    public UIInput m_Input_Z = null;

    Ins_PageDesign_StepItemMeta currentStepMeta = null;
    Ins_StepItemData currentStepData = null;
    Ins_CalloutStepItemData currentCalloutStepData = null;

    [Inject]
    public void Init(InstructionMaker.PageDesign.IIns_PageDesign_ImageLibrary imageLibrary)
    {
        _imageLibrary = imageLibrary;
    }

    // Use this for initialization
    void Start()
    {
        HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep();

        EventDelegate.Add(m_Rotate90C.onClick, HandleRotate90C);
        EventDelegate.Add(m_Rotate90CC.onClick, HandleRotate90CC);
        EventDelegate.Add(m_Flip90C.onClick, HandleFlip90C);
        EventDelegate.Add(m_Flip90CC.onClick, HandleFlip90CC);
        EventDelegate.Add(m_Input_X.onChange, HandleRotateTextFieldChanged);
        EventDelegate.Add(m_Input_Y.onChange, HandleRotateTextFieldChanged);
        EventDelegate.Add(m_Input_Z.onChange, HandleRotateTextFieldChanged);

        Ins_PageDesign_PageView.OnSelectingStepChanged += HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep;
        Ins_PageDesign_PageView.OnSelectingCalloutStepChanged += HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep;
    }

    void OnDestroy()
    {
        Ins_PageDesign_PageView.OnSelectingStepChanged -= HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep;
        Ins_PageDesign_PageView.OnSelectingCalloutStepChanged -= HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep;

        if (currentStepData != null)
        {
            currentStepData.onDataChanged -= UpdateContents;
            currentStepData.onSubModelDataChanged -= UpdateContents;
        }
        if (currentCalloutStepData != null)
        {
            currentCalloutStepData.onDataChanged -= UpdateContents;
        }
    }

    void HandleRotateTextFieldChanged()
    {
        // A field that fails to parse is taken as 0, so clearing a field sets that axis to 0.
        float x = 0, y=0, z=0;
        try
        {
            x = float.Parse(m_Input_X.value.Replace("'", ""));
        }
        catch { }
        try
        {
            y = float.Parse(m_Input_Y.value.Replace("'", ""));
        }
        catch { }
        try
        {
            z = float.Parse(m_Input_Z.value.Replace("'", ""));
        }
        catch { }

        // Text entry sets absolute angles rather than adding to the current rotation.
        RotateModel(x, y, z, true);
    }

    bool IsNeedUpdateContents
    {
        get;
        set;
    }

    // Update is called once per frame
    void Update()
    {
        // Retries a refresh that found no camera info, at most once per frame.
        if (IsNeedUpdateContents)
        {
            IsNeedUpdateContents = false;
            UpdateContents();
        }
    }

    void UpdateContents()
    {
        if (Ins_PageDesign_PageView.Current == null ||
            Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
        {
            return;
        }

        Ins_PageDesign_StepItemMeta meta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
        // The cached step data is replaced with whatever is selected, but the change handlers stay
        // attached to the object chosen by the selection handler.
        currentStepData = meta.ContentsItemData as Ins_StepItemData;

        if (currentStepData == null)
        {
            return;
        }

        // Callout mode shows nothing until a callout step is selected.
        if (IsForCalloutStepPreview && currentCalloutStepData == null)
        {
            return;
        }

        // Get Camera
        CameraControlInfo cameraInfo;

        if (IsForSubModelPreviewPreview)
        {
            cameraInfo = currentStepData.SubModelPreviewCameraControlInfo;
        }
        else if (IsForCalloutStepPreview)
        {
            cameraInfo = currentCalloutStepData.GetUsedCameraControlInfo();
        }
        else
        {
            cameraInfo = currentStepData.GetUsedCameraControlInfo();
        }

        // No camera info yet, so the fields are left alone and the refresh is tried again on the
        // next frame.
        if (cameraInfo == null)
        {
            IsNeedUpdateContents = true;
            return;
        }

        if (currentStepData != null)
        {
            if(!m_Input_X.isSelected)
            {
                // Stored radians are shown in degrees with at most two decimals. A field with
                // focus is skipped so typing is not overwritten.
                m_Input_X.Set(String.Format("{0:#.##}", cameraInfo.RotationForModelX * Mathf.Rad2Deg), false);
            }
            if(!m_Input_Y.isSelected)
            {
                m_Input_Y.Set(String.Format("{0:#.##}", cameraInfo.RotationForModelY * Mathf.Rad2Deg), false);
            }
            if (!m_Input_Z.isSelected)
            {
                m_Input_Z.Set(String.Format("{0:#.##}", cameraInfo.RotationForModelZ * Mathf.Rad2Deg), false);
            }

            // Unlike the camera panel, these fields are never locked or greyed out.
            m_Input_Y.defaultColor = Color.white;
            m_Input_X.defaultColor = Color.white;
            m_Input_Z.defaultColor = Color.white;
        }
        else
        {
            m_Input_X.Set("0", false);
            m_Input_Y.Set("0", false);
            m_Input_Z.Set("0", false);
        }
    }

    /// <summary>
    /// With no step selected it returns before removing any handlers, so the previous subscriptions
    /// stay active.
    /// </summary>
    void HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep()
    {
        // Set current step meta
        if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
        {
            return;
        }

        // Revert Current Step Meta
        currentStepMeta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;

        if (currentStepData != null)
        {
            currentStepData.onDataChanged -= UpdateContents;
            currentStepData.onSubModelDataChanged -= UpdateContents;
        }
        if (currentCalloutStepData != null)
        {
            currentCalloutStepData.onDataChanged -= UpdateContents;
        }

        // Revert current calloutStepData
        if (Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta != null)
        {
            currentCalloutStepData = Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta.ItemData;
        }
        else
        {
            currentCalloutStepData = null;
        }

        
        // Handle null exception
        if (currentStepMeta.ContentsItemData is Ins_StepItemData)
        {
            currentStepData = currentStepMeta.ContentsItemData as Ins_StepItemData;
        }
        if (currentStepData != null)
        {
            currentStepData.onDataChanged += UpdateContents;
            currentStepData.onSubModelDataChanged += UpdateContents;
        }
        if (currentCalloutStepData != null)
        {
            currentCalloutStepData.onDataChanged += UpdateContents;
        }

        // Refreshes at once so the fields show the newly selected step.
        UpdateContents();
    }

    /// <summary>
    /// The rotate buttons turn about Y and the flip buttons turn about X, each adding ±90° to the
    /// current orientation.
    /// </summary>
    void HandleRotate90C()
    {
        RotateModel(0, -90, 0);
    }

    void HandleRotate90CC()
    {
        RotateModel(0, 90, 0);
    }

    void HandleFlip90C()
    {
        RotateModel(90, 0, 0);
    }

    void HandleFlip90CC()
    {
        RotateModel(-90, 0, 0);
    }

    /// <summary>
    /// Any library image on the page whose parent GUID is the current step counts as present,
    /// whichever library image it is. If the page meta or the step data is null, the scan is
    /// skipped and the flip image is always added, at position 0,0 in the selected slot.
    /// </summary>
    void AddFlipImageIfDoesNotExist()
    {
        bool isFlipImage = false;

        Ins_PageDesign_PageView PageView = Ins_PageDesign_PageView.Current;
        if (PageView.CurrentPageMeta != null &&
            currentStepData != null)
        {
            foreach (var content in PageView.CurrentPageMeta.Contents.ContentsList)
            {
                var ItemMeta = content as Ins_PageDesign_ImageItemMeta;
                if (ItemMeta != null)
                {
                    if (ItemMeta.ItemData?.ParentGUID == currentStepData.GUID && _imageLibrary.IsLibraryImageBytes(ItemMeta.ItemData.CachedImageData))
                    {
                        isFlipImage = true;
                        break;
                    }
                }
            }
        }

        if (!isFlipImage)
        {
            PageView.AddImageFromLibraryToSelectingSlot("ins-img-flip", initialPosX: 0f, initialPosY: 0f);
        }
    }

    /// <summary>
    /// Without isSet, x, y and z are a change in degrees added to the current rotation. With isSet,
    /// they are the new absolute angles.
    /// </summary>
    void RotateModel(float x, float y, float z = 0, bool isSet = false)
    {
        if (Preferences.Instance.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation)
        {
            // Only the X and Y angles are tested, and z is ignored. Each 90° button reaches this
            // threshold, and so does typing an absolute X or Y of 90 or more.
            if (x >= 90 || x <= -90 || y >= 90 || y <= -90)
            {
                AddFlipImageIfDoesNotExist();
            }
        }

        CameraControlInfo prevCameraInfo;

        // Get Info
        if (IsForSubModelPreviewPreview)
        {
            prevCameraInfo = currentStepData.SubModelPreviewCameraControlInfo;
        }
        else if (IsForCalloutStepPreview)
        {
            // While a callout step still uses its default camera, a new CameraControlInfo built
            // from the default is assigned first, so the edit goes to the step's own info.
            if (currentCalloutStepData.IsUseDefaultCameraControlInfo())
            {
                currentCalloutStepData.CameraControlInfo = new CameraControlInfo(currentCalloutStepData.DefaultCameraControlInfo);
            }
            prevCameraInfo = currentCalloutStepData.GetUsedCameraControlInfo();
        }
        else
        {
            if (currentStepData.IsUseDefaultCameraControlInfo())
            {
                currentStepData.CameraControlInfo = new CameraControlInfo(currentStepData.DefaultCameraControlInfo);
            }

            prevCameraInfo = currentStepData.GetUsedCameraControlInfo();
        }

        // This return comes after the flip image may already have been added and the default
        // camera info copied.
        if(prevCameraInfo == null)
            return; 

        CameraControlInfo currentCameraInfo = new CameraControlInfo(prevCameraInfo);

        if (!isSet)
        {
            // The current Euler angles are turned into a quaternion and pre-multiplied by the
            // change, then read back as Euler angles. Unity reports these in 0–360, so pressing
            // the clockwise rotate button from Y 0° stores Y 270° (≈4.712 rad), and the field
            // shows 270.
            Quaternion q = Quaternion.Euler(prevCameraInfo.RotationForModelX * Mathf.Rad2Deg, prevCameraInfo.RotationForModelY * Mathf.Rad2Deg, prevCameraInfo.RotationForModelZ * Mathf.Rad2Deg);
            q = Quaternion.Euler(x, y, z) * q;
            Vector3 euler = q.eulerAngles;
            currentCameraInfo.RotationForModelX = euler.x * Mathf.Deg2Rad;
            currentCameraInfo.RotationForModelY = euler.y * Mathf.Deg2Rad;
            currentCameraInfo.RotationForModelZ = euler.z * Mathf.Deg2Rad;
        }
        else
        {
            // Absolute mode stores the given degrees as radians without normalising them, so -90
            // stays -90.
            currentCameraInfo.RotationForModelX = x * Mathf.Deg2Rad;
            currentCameraInfo.RotationForModelY = y * Mathf.Deg2Rad;
            currentCameraInfo.RotationForModelZ = z * Mathf.Deg2Rad;
        }
        
        // Apply Info
        if (IsForSubModelPreviewPreview)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreviewCameraControlInfo(currentStepData, currentCameraInfo, true);
        }
        else if (IsForCalloutStepPreview)
        {
            // Callout mode takes the callout data from the live selection rather than from the
            // cached field.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutStepViewCameraControlInfo(Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta.ItemData, currentCameraInfo, true);
        }
        else
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepViewCameraControlInfo(currentStepData, currentCameraInfo, true);
        }
    }
}

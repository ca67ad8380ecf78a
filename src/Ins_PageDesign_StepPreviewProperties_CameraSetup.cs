/*
 * Edits the camera angle of a step preview with four preset buttons (30, 45, 60, 90), a Custom
 * button and two angle text fields. The two flags pick the target: the selected step's submodel
 * preview camera, the selected callout step's camera, or the step view camera. The selection
 * handler moves the data-change subscriptions to the newly selected step and callout step and then
 * calls UpdateContents. UpdateContents reads the angles from the target camera info, shows them in
 * degrees and presses the matching preset button. Clicks and text edits go through
 * RotateCameraOrientation, which builds a new CameraControlInfo and hands it to BelleMexWrapper.
 * The data's change events then call UpdateContents again. If no camera info can be found, a flag
 * makes Update retry on the next frame.
 */
using Script.InstructionMaker.DataV2;
using Studio.DataModel.Camera;
using System;
using UnityEngine;

public class Ins_PageDesign_StepPreviewProperties_CameraSetup : MonoBehaviour
{
    /// <summary>
    /// The submodel flag is tested before the callout flag everywhere, so it wins if both are set.
    /// </summary>
    public bool IsForSubModelPreviewPreview = false;
    public bool IsForCalloutStepPreview = false;

    /// <summary>
    /// The preset buttons and Custom act as a radio group that is kept in step by hand in
    /// UpdateContents and HandleOnClickCustom.
    /// </summary>
    public SBButton m_30 = null;
    public SBButton m_45 = null;
    public SBButton m_60 = null;
    public SBButton m_90 = null;
    public SBButton m_Custom = null;

    public UIInput m_cameraThetaTextField = null;
    public UIInput m_cameraFaiTextField = null;

    /// <summary>
    /// Cached so that the handlers attached to the previous selection can be removed when the
    /// selection changes or the object is destroyed.
    /// </summary>
    Ins_PageDesign_StepItemMeta currentStepMeta = null;
    Ins_StepItemData currentStepData = null;
    Ins_CalloutStepItemData currentCalloutStepData = null;

    // Use this for initialization
    void Start()
    {
        // Syncs with the current selection before the UI handlers are wired up.
        HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep();
        EventDelegate.Add(m_30.onClick, HandleOnClick30);
        EventDelegate.Add(m_45.onClick, HandleOnClick45);
        EventDelegate.Add(m_60.onClick, HandleOnClick60);
        EventDelegate.Add(m_90.onClick, HandleOnClick90);
        EventDelegate.Add(m_Custom.onClick, HandleOnClickCustom);
        EventDelegate.Add(m_cameraThetaTextField.onChange, HandleRotateTextFieldChanged);
        EventDelegate.Add(m_cameraFaiTextField.onChange, HandleRotateTextFieldChanged);

        Ins_PageDesign_PageView.OnSelectingStepChanged += HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep;
        Ins_PageDesign_PageView.OnSelectingCalloutStepChanged += HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep;
    }

    void OnDestroy()
    {
        Ins_PageDesign_PageView.OnSelectingStepChanged -= HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep;
        Ins_PageDesign_PageView.OnSelectingCalloutStepChanged -= HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep;

        // Detaches from the last subscribed data so it stops calling this destroyed component.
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
        // A field that fails to parse leaves its angle at 0, because the exceptions are swallowed.
        // Apostrophes are removed first, so an entry like 45' parses as 45.
        float x = 0, y=0;
        try
        {
            x = float.Parse(m_cameraThetaTextField.value.Replace("'", ""));
        }
        catch { }
        try
        {
            y = float.Parse(m_cameraFaiTextField.value.Replace("'", ""));
        }
        catch { }

        // The field named for Fai feeds Theta and the field named for Theta feeds Fai, matching
        // how UpdateContents fills them. For example, a theta field of -30 and a fai field of 45
        // give Theta 45° and Fai -30°, which is the 45 preset.
        RotateCameraOrientation(y, x, true);
    }

    void HandleOnClick30()
    {
        RotateCameraOrientation(30, -30, true);
    }

    void HandleOnClick45()
    {
        RotateCameraOrientation(45, -30, true);
    }

    void HandleOnClick60()
    {
        RotateCameraOrientation(60, -30, true);
    }

    void HandleOnClick90()
    {
        RotateCameraOrientation(90, 0, true);
    }

    /// <summary>
    /// Custom changes no camera data. It only unchecks the presets, enables the fields' colliders
    /// so they take input, and focuses the theta field with its text selected.
    /// </summary>
    void HandleOnClickCustom()
    {
        m_30.IsChecked = false;
        m_45.IsChecked = false;
        m_60.IsChecked = false;
        m_90.IsChecked = false;
        m_Custom.IsChecked = true;

        m_30.SetState(SBButtonColor.State.Normal);
        m_45.SetState(SBButtonColor.State.Normal);
        m_60.SetState(SBButtonColor.State.Normal);
        m_90.SetState(SBButtonColor.State.Normal);
        m_Custom.SetState(SBButtonColor.State.Pressed);

        m_cameraThetaTextField.GetComponent<BoxCollider>().enabled = true;
        m_cameraFaiTextField.GetComponent<BoxCollider>().enabled = true;
        m_cameraFaiTextField.defaultColor = Color.white;
        m_cameraThetaTextField.defaultColor = Color.white;
        m_cameraThetaTextField.selectAllTextOnFocus = true;
        m_cameraThetaTextField.isSelected = true;
    }

    /// <summary>
    /// Raised when the camera info is not yet available, so Update can retry.
    /// </summary>
    bool IsNeedUpdateContents
    {
        get;
        set;
    }

    // Update is called once per frame
    void Update()
    {
        // At most one retry per frame. It keeps repeating for as long as the camera info stays
        // null.
        if(IsNeedUpdateContents)
        {
            IsNeedUpdateContents = false;
            UpdateContents();
        }
    }

    void UpdateContents()
    {
        // Reads the selection fresh rather than the cached meta, so it shows whatever is selected
        // now.
        if (Ins_PageDesign_PageView.Current == null ||
            Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
        {
            return;
        }

        Ins_PageDesign_StepItemMeta meta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
        Ins_StepItemData data = null;
        data = meta.ContentsItemData as Ins_StepItemData;
        if (data == null)
            return;

        // Callout mode shows nothing until a callout step is selected.
        if (IsForCalloutStepPreview && currentCalloutStepData == null)
        {
            return;
        }

        // Get Camera
        CameraControlInfo cameraInfo = null;

        if (IsForSubModelPreviewPreview)
        {
            cameraInfo = data.SubModelPreviewCameraControlInfo;
        }
        else if (IsForCalloutStepPreview)
        {
            cameraInfo = currentCalloutStepData.GetUsedCameraControlInfo();
        }
        else
        {
            cameraInfo = data.GetUsedCameraControlInfo();
        }

        // No camera info yet, so the fields are left unchanged and the refresh is tried again on
        // the next frame.
        if (cameraInfo == null)
        {
            IsNeedUpdateContents = true;
            return;
        }

        if (data != null)
        {
            // A field with focus is not overwritten, so text the user is typing is kept. The
            // format gives at most two decimals, and an angle of exactly 0 formats as an empty
            // string.
            if (!m_cameraThetaTextField.isSelected)
            {
                m_cameraThetaTextField.Set(String.Format("{0:#.##}", cameraInfo.Fai * Mathf.Rad2Deg), false);
            }
            if (!m_cameraFaiTextField.isSelected)
            {
                m_cameraFaiTextField.Set(String.Format("{0:#.##}", cameraInfo.Theta * Mathf.Rad2Deg), false);
            }

            // Button state is worked out again only when neither field has focus. Every button is
            // reset, the fields are locked and greyed, and then one button is pressed by the
            // checks below.
            if (!m_cameraFaiTextField.isSelected && !m_cameraThetaTextField.isSelected)
            {
                m_30.IsChecked = false;
                m_45.IsChecked = false;
                m_60.IsChecked = false;
                m_90.IsChecked = false;
                m_Custom.IsChecked = false;

                m_30.SetState(SBButtonColor.State.Normal);
                m_45.SetState(SBButtonColor.State.Normal);
                m_60.SetState(SBButtonColor.State.Normal);
                m_90.SetState(SBButtonColor.State.Normal);
                m_Custom.SetState(SBButtonColor.State.Normal);
                m_cameraThetaTextField.GetComponent<BoxCollider>().enabled = false;
                m_cameraFaiTextField.GetComponent<BoxCollider>().enabled = false;
                m_cameraFaiTextField.defaultColor = Color.gray;
                m_cameraThetaTextField.defaultColor = Color.gray;






                // Presets are compared in radians, with 0.001 as the tolerance argument. The 30,
                // 45 and 60 presets all need Fai -30° and differ only in Theta. The 90 preset
                // needs Fai 0° and Theta 90°.
                if (Vertex.FastApproximately(cameraInfo.Fai, -30f * Mathf.Deg2Rad, 0.001f) &&
                    Vertex.FastApproximately(cameraInfo.Theta, 30f * Mathf.Deg2Rad, 0.001f))
                {
                    m_30.IsChecked = true;
                    m_30.SetState(SBButtonColor.State.Pressed);
                    return;
                }
                else if (Vertex.FastApproximately(cameraInfo.Fai, -30f * Mathf.Deg2Rad, 0.001f) &&
                    Vertex.FastApproximately(cameraInfo.Theta, 45f * Mathf.Deg2Rad, 0.001f))
                {
                    m_45.IsChecked = true;
                    m_45.SetState(SBButtonColor.State.Pressed);
                    return;
                }
                else if (Vertex.FastApproximately(cameraInfo.Fai, -30f * Mathf.Deg2Rad, 0.001f) &&
                    Vertex.FastApproximately(cameraInfo.Theta, 60f * Mathf.Deg2Rad, 0.001f))
                {
                    m_60.IsChecked = true;
                    m_60.SetState(SBButtonColor.State.Pressed);
                    return;
                }
                else if (Vertex.FastApproximately(cameraInfo.Fai, 0 * Mathf.Deg2Rad, 0.001f) &&
                    Vertex.FastApproximately(cameraInfo.Theta, 90f * Mathf.Deg2Rad, 0.001f))
                {
                    m_90.IsChecked = true;
                    m_90.SetState(SBButtonColor.State.Pressed);
                    return;
                }
                else // Cusotm
                {
                    // Any other angle counts as custom, so the fields are unlocked for editing.
                    m_Custom.IsChecked = true;
                    m_Custom.SetState(SBButtonColor.State.Pressed);
                    m_cameraThetaTextField.GetComponent<BoxCollider>().enabled = true;
                    m_cameraFaiTextField.GetComponent<BoxCollider>().enabled = true;
                    m_cameraFaiTextField.defaultColor = Color.white;
                    m_cameraThetaTextField.defaultColor = Color.white;
                    return;
                }
            }
        }
        else
        {
            m_cameraThetaTextField.Set("0", false);
            m_cameraFaiTextField.Set("0", false);

        }
    }

    /// <summary>
    /// Removes the handlers from the previously tracked data before retargeting, so no data object
    /// keeps a duplicate or stale subscription.
    /// </summary>
    void HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep()
    {
        // Revert Current Step Meta
        if (currentStepData != null)
        {
            currentStepData.onDataChanged -= UpdateContents;
            currentStepData.onSubModelDataChanged -= UpdateContents;
        }
        if (currentCalloutStepData != null)
        {
            currentCalloutStepData.onDataChanged -= UpdateContents;
        }

        // Set current step meta
        if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
        {
            // With no step selected, the old references stay cached but are no longer subscribed.
            return;
        }
        currentStepMeta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;

        // Current Calloutstep Meta
        if (Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta != null)
        {
            // A callout step is optional; without one, the callout data is cleared so callout mode
            // shows nothing.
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

        // Refreshes at once so the panel shows the new selection without waiting for a data event.
        UpdateContents();
    }

    /// <summary>
    /// x becomes Theta and y becomes Fai, both in degrees. Every other field of the camera info is
    /// copied unchanged from the info currently in use.
    /// </summary>
    void RotateCameraOrientation(float x, float y, bool setToDegree = false)
    {
        CameraControlInfo prevCameraInfo;

        // Get Info
        if (IsForSubModelPreviewPreview)
        {
            prevCameraInfo = currentStepData.SubModelPreviewCameraControlInfo;
        }
        else if (IsForCalloutStepPreview)
        {
            // While a callout step still uses its default camera, a new CameraControlInfo built
            // from the default is assigned first. The edit then lands on the step's own camera
            // info.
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

        // Only Theta and Fai are replaced, converted to radians. For example, the 60 preset gives
        // Theta ≈ 1.047 and Fai ≈ -0.524.
        CameraControlInfo currentCameraInfo = new CameraControlInfo(prevCameraInfo);
        currentCameraInfo.Theta = x * Mathf.Deg2Rad;
        currentCameraInfo.Fai = y * Mathf.Deg2Rad;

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

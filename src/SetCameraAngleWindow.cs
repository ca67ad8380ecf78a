/*
 * Lets the user set the orbit angles of the current viewport camera for an LDraw step, as degrees
 * in two input fields or by picking a preset from a drop-down list. Start copies the viewport's
 * orbit state into _cameraControlInfo and fills the fields. Any field change raises a flag that
 * Update handles on its next pass: it parses both fields, reduces them below a full turn, applies
 * them live to the viewport orbit control and stores the result. Okay copies the last stored state
 * into the target step; closing only destroys the window.
 */
using UnityEngine;
using Studio.DataModel.Camera;

public class SetCameraAngleWindow : MonoBehaviour
{
    /// <summary>
    /// Holds the orbit state behind the fields. It is replaced on each Update pass and assigned to
    /// m_targetStep on Okay.
    /// </summary>
    CameraControlInfo _cameraControlInfo;
    public DropDownList m_DropDownList;
    public LDrawStep m_targetStep;

    /// uiInput_X. Represents "Fai" value in view orbit control.
	public UIInput uiInput_X;

    /// uiInput_Y. Represents "Theta" value in view orbit control.
	public UIInput uiInput_Y;

    /// <summary>
    /// Changes here only raise the update flag; Update reads just the X and Y fields.
    /// </summary>
    public UIInput uiInput_Z;

    public static SetCameraAngleWindow Instantiate(LDrawStep step)
    {
        GameObject instance = Instantiate(Resources.Load("SetCameraAngleWindow")) as GameObject;
        SetCameraAngleWindow setCameraAnglewindow = instance.GetComponent<SetCameraAngleWindow>();

        setCameraAnglewindow.m_targetStep = step;

        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null)
        {
            instance.transform.SetParent(panelForOverlay.transform);
        }
        instance.transform.localScale = Vector3.one;
        instance.transform.localPosition = Vector3.zero;

        UIDragObject dragObject = instance.GetComponent<UIDragObject>();
        dragObject.restrictWithinPanel = true;
        dragObject.contentRect = instance.GetComponent<UIWidget>();
        dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return setCameraAnglewindow;
    }

    /// <summary>
    /// Starts true, so the first Update applies the fields once even if nothing was edited.
    /// </summary>
    bool isNeedToUpdateViewportCamera = true;

    void OnHandleAngleChanged()
    {
        isNeedToUpdateViewportCamera = true;
    }

    //UI event functions
    void OnClickOkay()
    {
        // The viewport was already updated live by Update, so this only records the state on the
        // step.
        m_targetStep.CameraControlInfo = _cameraControlInfo;
        Destroy(gameObject);
    }

    private void OnHandlePresetSelected(SBMenuItem item)
    {
        // Matches on the item's original text; any item not listed here leaves the fields
        // unchanged.
        if (item.OriginalText.Equals("X: 30, Y: 0"))
        {
            this.uiInput_X.value = 30.ToString();
            this.uiInput_Y.value = 0.ToString();
        }
        else if (item.OriginalText.Equals("X: 30, Y: 30"))
        {
            this.uiInput_X.value = 30.ToString();
            this.uiInput_Y.value = 30.ToString();
        }
        else if (item.OriginalText.Equals("X: 30, Y: -30"))
        {
            this.uiInput_X.value = 30.ToString();
            this.uiInput_Y.value = (-30).ToString();
        }
        else if (item.OriginalText.Equals("X: 30, Y: 45"))
        {
            this.uiInput_X.value = 30.ToString();
            this.uiInput_Y.value = 45.ToString();
        }
        else if (item.OriginalText.Equals("X: 30, Y: -45"))
        {
            this.uiInput_X.value = 30.ToString();
            this.uiInput_Y.value = (-45).ToString();
        }
    }

    void Start()
    {
        _cameraControlInfo = new CameraControlInfo();
        // The fields are seeded from the viewport's current orbit, not from the step.
        ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.exportTo(_cameraControlInfo);

        //add filtering tag
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");

        //orbit.Fai is in radian: 1 radian = 57.29578 degree. The Fai value is shown reversed.
        if (this.uiInput_X != null)
        {
            this.uiInput_X.value = (-_cameraControlInfo.Fai * 57.29578f).ToString();
            EventDelegate.Add(this.uiInput_X.onChange, OnHandleAngleChanged);
        }

        //orbit.Theta is in radian: 1 radian = 57.29578 degree
        if (this.uiInput_Y != null)
        {
            this.uiInput_Y.value = (_cameraControlInfo.Theta * 57.29578f).ToString();
            EventDelegate.Add(this.uiInput_Y.onChange, OnHandleAngleChanged);
        }

        if (this.uiInput_Z != null)
        {
            EventDelegate.Add(this.uiInput_Z.onChange, OnHandleAngleChanged);
        }

        EventDelegate.Add(this.transform.Find("Panel").Find("Okay").GetComponent<UIButton>().onClick, OnClickOkay);

        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (GameObject obj) =>
        {
            Destroy(gameObject);
        };

        if (this.m_DropDownList != null)
        {
            m_DropDownList.onItemSelect += OnHandlePresetSelected;
        }
        PanelForOverlay.ShowShadow();
    }

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

	/// <summary>
	/// Updates the related values in viewport camera. 
	/// </summary>
    void Update()
    {
        if (isNeedToUpdateViewportCamera)
        {
            isNeedToUpdateViewportCamera = false;
            float newFai;
            float newTheta;

            // Text that cannot be parsed, including empty text, counts as 0 degrees.
            if (!float.TryParse(this.uiInput_X.value, out newFai))
            {
                newFai = 0;
            }

            if (!float.TryParse(this.uiInput_Y.value, out newTheta))
            {
                newTheta = 0;
            }

            // The remainder keeps its sign, so 725 becomes 5 and -725 becomes -5. Values already
            // between -360 and 360 pass through unchanged.
            while (newFai >= 360)
            {
                newFai %= 360;
            }

            while (newFai <= -360)
            {
                newFai %= 360;
            }

            while (newTheta >= 360)
            {
                newTheta %= 360;
            }

            while (newTheta <= -360)
            {
                newTheta %= 360;
            }

            CameraControlInfo cameraControlInfo = new CameraControlInfo();
            // The live orbit is exported first, so every value except Fai and Theta keeps its
            // current setting.
            ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.exportTo(cameraControlInfo);
            // Fai is negated back to match the reversed display set in Start, so 90 in the field
            // becomes about -1.5708 radians.
            cameraControlInfo.Fai = -newFai * (Mathf.PI / 180);

            //orbit.Theta is in radian
            cameraControlInfo.Theta = newTheta * (Mathf.PI / 180);
            ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.apply(cameraControlInfo, true, false);

            //face is changed to custom
            if (!this.m_DropDownList.targetLabel.text.Equals(string.Format("X: " + newFai.ToString() + ", Y: " + newTheta.ToString())))
            {
                this.m_DropDownList.targetLabel.text = "Custom angles";
            }

            this._cameraControlInfo = cameraControlInfo;
        }
    }
}

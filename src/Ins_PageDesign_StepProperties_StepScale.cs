/*
 * Keeps a percentage text field and a slider in step with the ortho scale of the camera used by
 * the selected step, callout step or submodel preview, and sends edits back. Selection-change
 * events move data-change subscriptions to the newly selected data and refresh the view.
 * UpdateContents shows the scale as a percentage and puts the slider at half of it; when camera
 * info is missing or the slider is not updated yet, it sets a flag so Update retries next frame.
 * Typed values are parsed, limited to 0.01..10 and sent through BelleMexWrapper only when they
 * differ from the stored scale.
 */
using UnityEngine;

public class Ins_PageDesign_StepProperties_StepScale : MonoBehaviour {

	//component
	public bool IsForSubModelPreviewPreview;
	public bool IsForCalloutStepPreview;
	public UIInput m_InputTextField;
	public UISlider m_Slider;

	//Data
	private Ins_PageDesign_StepItemMeta currentStepMeta;
	private Ins_StepItemData currentStepData;
	private Ins_CalloutStepItemData currentCalloutStepData;

	#region Monobehavior Action
	void Start() {
		// The slider's Start runs here before the first refresh, which checks m_Slider.IsUpdated.
		m_Slider.Start();
		HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep();

		EventDelegate.Add(m_InputTextField.onChange, HandleStepScaleChanged);
		EventDelegate.Add(m_Slider.onChange, HandleSliderValueChanged);

		// Both static events are removed again in OnDestroy; otherwise they would keep calling
		// into this destroyed component.
		Ins_PageDesign_PageView.OnSelectingStepChanged += HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep;
		Ins_PageDesign_PageView.OnSelectingCalloutStepChanged += HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep;
	}

	void OnDestroy() {
		Ins_PageDesign_PageView.OnSelectingStepChanged -= HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep;
		Ins_PageDesign_PageView.OnSelectingCalloutStepChanged -= HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep;

		if (currentStepData != null) {
			currentStepData.onDataChanged -= UpdateContents;
			currentStepData.onSubModelDataChanged -= UpdateContents;
		}
		if (currentCalloutStepData != null) {
			currentCalloutStepData.onDataChanged -= UpdateContents;
		}
	}
	#endregion

	#region Foreign Function
	/// <summary>
	/// Set when a refresh could not finish; Update then retries UpdateContents once per frame until
	/// it does.
	/// </summary>
	bool IsNeedUpdateContents { get; set;} 
	void Update() {
		if (IsNeedUpdateContents) {
			IsNeedUpdateContents = false;
			UpdateContents ();
		}
	}
	void UpdateContents() {
		if (currentStepData == null) {
			return;
		}
		if (IsForCalloutStepPreview && currentCalloutStepData == null) {
			return;
		}

		Studio.DataModel.Camera.CameraControlInfo currentCameraControlInfo = null;
		if (IsForSubModelPreviewPreview) {
			currentCameraControlInfo = currentStepData.SubModelPreviewCameraControlInfo;
		} else if (IsForCalloutStepPreview) {
			currentCameraControlInfo = currentCalloutStepData.GetUsedCameraControlInfo ();
		} else {
			currentCameraControlInfo = currentStepData.GetUsedCameraControlInfo ();
		}
		if (currentCameraControlInfo == null) {
			IsNeedUpdateContents = true;
			return;
		}
		if (!m_InputTextField.isSelected) {
			// "{0:#}" rounds to a whole number, e.g. scale 1.25 shows "125%"; skipped while the
			// field is selected so typing is not overwritten.
			m_InputTextField.Set (string.Format ("{0:#}%", 100f * currentCameraControlInfo.NormalizedOrthoScale));
		}
		if (m_Slider.IsUpdated) {
			// The slider holds half the scale, so its 0..1 range covers scales 0..2; e.g. scale 1
			// puts it at 0.5.
			m_Slider.Set(currentCameraControlInfo.NormalizedOrthoScale / 2);
		} else {
			IsNeedUpdateContents = true;
		}
	}
	#endregion

	#region Functions
	/// <summary>
	/// Unsubscribes from the previous data first so UpdateContents is not registered twice on the
	/// same data; with no step selected it returns right after unsubscribing.
	/// </summary>
	private void HandleOnSelectingCalloutStepSelectingStepChangeCurrentStep() {
		if (currentStepData != null) {
			currentStepData.onDataChanged -= UpdateContents;
			currentStepData.onSubModelDataChanged -= UpdateContents;
		}
		if (currentCalloutStepData != null) {
			currentCalloutStepData.onDataChanged -= UpdateContents;
		}

		if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null) {
			return;
		}
		
		currentStepMeta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
		if (Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta != null) {
			currentCalloutStepData = Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta.ItemData;
		} else {
			currentCalloutStepData = null;
		}
		if (currentStepMeta.ContentsItemData is Ins_StepItemData) {
			currentStepData = currentStepMeta.ContentsItemData as Ins_StepItemData;
		}

		if (currentStepData != null) {
			currentStepData.onDataChanged += UpdateContents;
			currentStepData.onSubModelDataChanged += UpdateContents;
		}
		if (currentCalloutStepData != null) {
			currentCalloutStepData.onDataChanged += UpdateContents;
		}

		UpdateContents ();
	}
	private void HandleSliderValueChanged() {
		if (!m_InputTextField.isSelected) {
			// Doubles the slider back into a percentage, e.g. slider 0.6 shows "120%".
			m_InputTextField.Set ( string.Format ("{0:#}%", (m_Slider.value * 2 * 100)),true );
		}
	}
	private void HandleStepScaleChanged()
	{
		if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
		{
			return;
		}
		float scale = 1.0f;
		try
		{
			// "%" is stripped; empty text gives 0 (later raised to 0.01), unparseable text falls
			// into the catch and gives 1.0, and values above 10 (1000%) are capped, e.g. "250%"
			// gives 2.5.
			var strScale = m_InputTextField.value.Replace("%", "");
			if (string.IsNullOrEmpty(strScale))
			{
				scale = 0;
			}
			else
			{
				scale = Mathf.Min (float.Parse (strScale) / 100.0f, 10.0f);
			}

		}
		catch
		{
			scale = 1.0f;
		}

		if (currentStepData == null) {
			return;
		}
		if (IsForCalloutStepPreview && currentCalloutStepData == null) {
			return;
		}

		Studio.DataModel.Camera.CameraControlInfo oldCameraControlInfo;
		if (IsForSubModelPreviewPreview) {
			oldCameraControlInfo = currentStepData.SubModelPreviewCameraControlInfo;
		} else if (IsForCalloutStepPreview) {
			// A callout still on its default camera info is first given a CameraControlInfo built
			// from DefaultCameraControlInfo before the used info is read.
			if (currentCalloutStepData.IsUseDefaultCameraControlInfo ()) {
				currentCalloutStepData.CameraControlInfo = new Studio.DataModel.Camera.CameraControlInfo (currentCalloutStepData.DefaultCameraControlInfo);
			}
			oldCameraControlInfo = currentCalloutStepData.GetUsedCameraControlInfo ();
		} else {
			if (currentStepData.IsUseDefaultCameraControlInfo ()) {
				currentStepData.CameraControlInfo = new Studio.DataModel.Camera.CameraControlInfo (currentStepData.DefaultCameraControlInfo);
			}
			oldCameraControlInfo = currentStepData.GetUsedCameraControlInfo ();
		}
		if (oldCameraControlInfo == null) {
			return;
		}
		var newCameraControlInfo = new Studio.DataModel.Camera.CameraControlInfo (oldCameraControlInfo);

		//update scale value
		if (scale < 0.01f) {
			scale = 0.01f;
		}
		newCameraControlInfo.NormalizedOrthoScale = scale;
		if (m_Slider.value != newCameraControlInfo.NormalizedOrthoScale / 2 ) {
			// Keeps the slider at half the new scale, e.g. 2.5 gives 1.25.
			m_Slider.value = newCameraControlInfo.NormalizedOrthoScale / 2;
		}
		// Nothing is sent when the scale equals the stored one, e.g. when the same percentage is
		// typed again.
		if (newCameraControlInfo.NormalizedOrthoScale == oldCameraControlInfo.NormalizedOrthoScale) {
			return;
		}
		// Each mode passes the new camera info to its matching BelleMexWrapper call; the callout
		// case reads the item data from the page view's current selection again.
		if (IsForSubModelPreviewPreview) {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreviewCameraControlInfo (currentStepData, newCameraControlInfo, true);
		} else if (IsForCalloutStepPreview) {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutStepViewCameraControlInfo (Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta.ItemData, newCameraControlInfo, true);
		} else {
			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepViewCameraControlInfo (currentStepData, newCameraControlInfo, true);
		}
	}
    #endregion
}

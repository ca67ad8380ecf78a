/*
 * Left-panel menu that shows the current step number in an input field and the total step count in
 * a label, and adds steps. It listens to the editor's active-model and current-step events, and to
 * the active model's onStepIndexModified. On an active-model change it moves that last
 * subscription to the new model, so the count follows only one model at a time. Typed step numbers
 * are clamped to the model's range and written back to Ins_StepEditor.Current.CurrentStep, which
 * fires the current-step event that refreshes the field.
 */
using UnityEngine;

public class Ins_StepEditor_LeftPanel_Menu : MonoBehaviour {
	public UILabel m_UILabel_numOfSteps;
	public SBButton m_Button_newStep;

	public UIInput m_UIInput_currentStep;

	private LDrawModel prevActiveModel = null;
	void Start () {
		EventDelegate.Add(m_Button_newStep.onClick, () => {
			// The loaded file's active model is set to the editor's model first, so the add or
			// insert below acts on the model on screen; with a current step, the new one goes
			// right after it.
			if (Ins_StepEditor.Current.CurrentStep == null) {//if there is no step, add an Empty step
				Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
				BelleMexWrapper.Instance.addEmptyStep();
			}
			else {
				Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
				BelleMexWrapper.Instance.insertStep(Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep) + 1,
												new LDrawStep(), true, true);
			}
		});
		EventDelegate.Add(Ins_StepEditor.onActiveModelChanged, HandleActiveModelChanged);
		EventDelegate.Add(m_UIInput_currentStep.onSubmit, HandleCurrentStepInputFieldChanged);
		EventDelegate.Add(m_UIInput_currentStep.onDeselected, HandleCurrentStepInputFieldChanged);
		EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);

		// Runs once at start to subscribe to the present model and fill both the count label and
		// the step field.
		HandleActiveModelChanged();
	}

	void OnDestroy() {
		EventDelegate.Remove(Ins_StepEditor.onActiveModelChanged, HandleActiveModelChanged);
		EventDelegate.Remove(m_UIInput_currentStep.onSubmit, HandleCurrentStepInputFieldChanged);
		EventDelegate.Remove(m_UIInput_currentStep.onDeselected, HandleCurrentStepInputFieldChanged);
		EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);
		if (prevActiveModel != null) {
			EventDelegate.Remove(prevActiveModel.onStepIndexModified, HandleStepIndexModified);
		}
		prevActiveModel = null;
	}

	void HandleActiveModelChanged() {
		if (Script.Services.LoadedFileService.Instance.LoadedFile != null && Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel != null) {
			if (prevActiveModel != null) {
				EventDelegate.Remove(prevActiveModel.onStepIndexModified, HandleStepIndexModified);
			}		
			prevActiveModel = Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel;		
			EventDelegate.Add(prevActiveModel.onStepIndexModified, HandleStepIndexModified);	
		}
		
		HandleStepIndexModified();
		HandleCurrentStepChanged();
	}
	/// <summary>
	/// Gives text such as "/ 12 Steps", or "/ 0 Steps" when no file is loaded.
	/// </summary>
	void HandleStepIndexModified() {
		if (Script.Services.LoadedFileService.Instance.LoadedFile != null) {
			m_UILabel_numOfSteps.text = "/ " + (Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel.Steps.Count).ToString() + " Steps";
		}
		else {
			m_UILabel_numOfSteps.text = "/ " + "0" + " Steps";
		}
	}


	/// <summary>
	/// The field shows a 1-based number, and also "1" when there is no current step.
	/// </summary>
	void HandleCurrentStepChanged() {
		int stepIndex = 0;
		if (Ins_StepEditor.Current.CurrentStep != null) {
			stepIndex = Ins_StepEditor.Current.ActiveModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep);
		}
		m_UIInput_currentStep.Set((stepIndex + 1).ToString(), false);
	}
	void HandleCurrentStepInputFieldChanged() {
		//1) parse current input field value to int
		int stepIndex = 0;
		// Text that isn't a number falls back to the current step's 1-based number.
		if (!int.TryParse(m_UIInput_currentStep.value, out stepIndex)) {
			stepIndex = Ins_StepEditor.Current.ActiveModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep) + 1;
		}
		//2) clamp the result to the valid step range
		if (stepIndex < 1) {
			stepIndex = 1;
		}
		if (stepIndex > Ins_StepEditor.Current.ActiveModel.Steps.Count) {
			stepIndex = Ins_StepEditor.Current.ActiveModel.Steps.Count;
		}
		//3) update Ins_StepEditor.Current.CurrentStep
		Ins_StepEditor.Current.CurrentStep = Ins_StepEditor.Current.ActiveModel.Steps[stepIndex - 1];
	}
}

/*
 * Shows the active model's step count, lets the user type a 1-based step number to jump to, and
 * adds a step with its button. Start wires the button, the input field and the step editor's
 * events, then calls HandleActiveModelChanged once to fill the label and field. The step-count
 * subscription follows the active model: prevActiveModel holds the model it is attached to, so a
 * model change and OnDestroy can detach it.
 */
using Script.Services;
using UnityEngine;

public class Ins_StepEditor_LeftPanel_Menu : MonoBehaviour {

	public UILabel m_UILabel_numOfSteps;
	public SBButton m_Button_newStep;
	public UIInput m_UIInput_currentStep;

	LDrawModel prevActiveModel;

	void Start () {

		// event for new step button

		EventDelegate.Add(m_Button_newStep.onClick, delegate () {
			// add a step
			if (Ins_StepEditor.Current.CurrentStep == null)
			{
				// The new step must go into the editor's active model, so the loaded file's active
				// model is set to it before the wrapper is called.
				LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
				BelleMexWrapper.Instance.addEmptyStep();
			}
			else
			{
				LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
				// Inserts right after the current step: a current step at index 2 gives a new step
				// at index 3.
				BelleMexWrapper.Instance.insertStep(LoadedFileService.Instance.LoadedFile.ActiveModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep) + 1, new LDrawStep(), true, true);
			}
		});

		// event for step tool

		EventDelegate.Add(Ins_StepEditor.onActiveModelChanged, HandleActiveModelChanged);

		EventDelegate.Add(m_UIInput_currentStep.onSubmit, HandleCurrentStepInputFieldChanged);
		EventDelegate.Add(m_UIInput_currentStep.onDeselected, HandleCurrentStepInputFieldChanged);

		// event for navigation

		EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);

		// init
		HandleActiveModelChanged();
	}

	void OnDestroy()
	{
		EventDelegate.Remove(Ins_StepEditor.onActiveModelChanged, HandleActiveModelChanged);
		EventDelegate.Remove(m_UIInput_currentStep.onSubmit, HandleCurrentStepInputFieldChanged);
		EventDelegate.Remove(m_UIInput_currentStep.onDeselected, HandleCurrentStepInputFieldChanged);
		EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);
		if (prevActiveModel != null)
		{
			EventDelegate.Remove(prevActiveModel.onStepIndexModified, HandleStepIndexModified);
		}
		prevActiveModel = null;
	}

	// Event Handling for Active model
	void HandleActiveModelChanged()
	{

		// With no loaded file or active model the old subscription stays, and the label falls back
		// to 0 steps.
		if (LoadedFileService.Instance.LoadedFile != null && LoadedFileService.Instance.LoadedFile.ActiveModel != null)
		{
			if (prevActiveModel != null)
			{
				EventDelegate.Remove(prevActiveModel.onStepIndexModified, HandleStepIndexModified);
			}
			prevActiveModel = LoadedFileService.Instance.LoadedFile.ActiveModel;
			EventDelegate.Add(prevActiveModel.onStepIndexModified, HandleStepIndexModified);
		}

		HandleStepIndexModified();
		HandleCurrentStepChanged();
	}

	void HandleStepIndexModified()
	{
		if (LoadedFileService.Instance.LoadedFile != null && LoadedFileService.Instance.LoadedFile.ActiveModel != null)
		{
			m_UILabel_numOfSteps.text = "/ " + LoadedFileService.Instance.LoadedFile.ActiveModel.Steps.Count.ToString() + " Steps";
		}
		else
		{
			m_UILabel_numOfSteps.text = "/ 0 Steps";
		}
	}

	void HandleCurrentStepChanged()
	{
		int selectedIndex = 0;

		if (Ins_StepEditor.Current.CurrentStep != null)
		{
			selectedIndex = Ins_StepEditor.Current.ActiveModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep);
		}

		// The field is 1-based, and shows 1 when no step is current.
		m_UIInput_currentStep.Set((selectedIndex + 1).ToString(), notify: false);
	}

	void HandleCurrentStepInputFieldChanged()
	{
		int newIndex = 0;
		// Unparsable text falls back to the current step's own number, so the selection stays put.
		if (int.TryParse(m_UIInput_currentStep.value, out newIndex) == false)
		{
			newIndex = Ins_StepEditor.Current.ActiveModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep) + 1;
		}

		// Clamped to 1..Count: typing 9 with 5 steps selects step 5.
		if (newIndex < 1)
		{
			newIndex = 1;
		}

		if (newIndex > Ins_StepEditor.Current.ActiveModel.Steps.Count)
		{
			newIndex = Ins_StepEditor.Current.ActiveModel.Steps.Count;
		}

		// Only a model with no steps is still below 1 here, and then no step is selected.
		if (newIndex < 1)
		{
			return;
		}

		Ins_StepEditor.Current.CurrentStep = Ins_StepEditor.Current.ActiveModel.Steps[newIndex - 1];
	}
}

/*
 * Step navigation bar with previous and next buttons, an edit button for the step description and
 * a label showing the step number and description. All moves go through
 * Ins_StepEditor.Current.CurrentStep, and the label and button states are refreshed from the
 * onCurrentStepChanged event rather than by the click handlers themselves. Handlers are added in
 * Start and removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

//This script is for the upper animation play bar
public class Ins_StepEditor_Navigator : MonoBehaviour {
	public SBButton m_PrevStep;
	public SBButton m_NextStep;
	public SBButton m_Edit;

	public UILabel m_prevLabel;
	public UILabel m_NextLabel;
	public UILabel m_StepLabel;

	void Start () {
		EventDelegate.Add(m_Edit.onClick, HandleEdit);
		EventDelegate.Add(m_PrevStep.onClick, HandleGotoPrevStep);
		EventDelegate.Add(m_NextStep.onClick, HandleGotoNextStep);
		EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);
	}

	void OnDestroy() {
		EventDelegate.Remove(m_Edit.onClick, HandleEdit);
		EventDelegate.Remove(m_PrevStep.onClick, HandleGotoPrevStep);
		EventDelegate.Remove(m_NextStep.onClick, HandleGotoNextStep);
		EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);
	}

	/// <summary>
	/// On submit the description is stored on the current step, the loaded file is marked modified
	/// and the label is redrawn directly, since editing the text doesn't change the current step.
	/// </summary>
	void HandleEdit() {
		TextInputWindow.Instantiate("Description: ", "Step Desc.", Ins_StepEditor.Current.CurrentStep.Desc).onSubmit += (string text) => {
			Ins_StepEditor.Current.CurrentStep.Desc = text;
			Script.Services.LoadedFileService.Instance.LoadedFile.IsModified = true;
			HandleUpdateStepText();
		};
	}
	/// <summary>
	/// Does nothing without a current step or at the first step; otherwise moves back one step in
	/// the same parent model and clears the selection.
	/// </summary>
	void HandleGotoPrevStep() {
		LDrawStep curStep = Ins_StepEditor.Current.CurrentStep;
		if (curStep != null) {
			int stepIndex = curStep.ParentModel.Steps.IndexOf(curStep);
			if (stepIndex == 0) {
				return;
			}

				LDrawStep piecedStep = curStep.ParentModel.Steps[stepIndex - 1];
				Ins_StepEditor.Current.CurrentStep = piecedStep;
				SelectionManager.Instance.clearSelection();
		}
	}
	/// <summary>
	/// Mirrors the previous-step handler and stops at the last step of the parent model.
	/// </summary>
	void HandleGotoNextStep() {
		LDrawStep curStep = Ins_StepEditor.Current.CurrentStep;
		if (curStep != null) {
			int stepIndex = curStep.ParentModel.Steps.IndexOf(curStep);

			if (stepIndex == curStep.ParentModel.Steps.Count - 1) {
				return;
			}

				LDrawStep piecedStep = curStep.ParentModel.Steps[stepIndex + 1];
				Ins_StepEditor.Current.CurrentStep = piecedStep;
				SelectionManager.Instance.clearSelection();
		}
	}
	void HandleUpdateStepText() {
		LDrawStep curStep = Ins_StepEditor.Current.CurrentStep;
		int stepIndex = curStep.ParentModel.Steps.IndexOf(curStep);
		// Gives "Step 3" with no description, or "Step 3: text" with one.
		m_StepLabel.text = "Step " + (stepIndex + 1).ToString() + (string.IsNullOrEmpty(curStep.Desc) ? "" : ": " + curStep.Desc);
	}

	void HandleCurrentStepChanged() {
		LDrawStep curStep = Ins_StepEditor.Current.CurrentStep;
		if (curStep != null && curStep.ParentModel != null) {
			int stepIndex = curStep.ParentModel.Steps.IndexOf(curStep);
			m_StepLabel.text = "Step " + (stepIndex + 1).ToString() + (string.IsNullOrEmpty(curStep.Desc) ? "" : ": " + curStep.Desc);

			// Both buttons are reset to enabled first, then disabled at either end; a model with
			// one step disables both. When there is no usable step only the label is cleared and
			// the buttons keep their last state.
			m_PrevStep.SetState(SBButtonColor.State.Normal, false);
			m_NextStep.SetState(SBButtonColor.State.Normal, false);
			m_PrevStep.GetComponent<BoxCollider>().enabled = true;
			m_NextStep.GetComponent<BoxCollider>().enabled = true;
			m_prevLabel.alpha = 1f;
			m_NextLabel.alpha = 1f;

			if (stepIndex == 0) {
				m_PrevStep.SetState(SBButtonColor.State.Disabled, true);
				m_PrevStep.GetComponent<BoxCollider>().enabled = false;
				m_prevLabel.alpha = 0.5f;
			}
			if (stepIndex == curStep.ParentModel.Steps.Count - 1) {
				m_NextStep.SetState(SBButtonColor.State.Disabled, true);
				m_NextStep.GetComponent<BoxCollider>().enabled = false;
				m_NextLabel.alpha = 0.5f;
			}
		}
		else {
			m_StepLabel.text = "";
		}
	}


	
}

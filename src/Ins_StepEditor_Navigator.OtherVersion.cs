/*
 * Drives the step editor's previous, next and edit buttons and its step caption. Start wires the
 * three button clicks and the editor's current-step-changed event, and OnDestroy removes the same
 * four handlers. Previous and next move the editor's current step by one place in its parent
 * model's Steps list and clear the selection. The step-changed handler redraws the caption and
 * greys out whichever arrow would run past either end of the list. Edit opens a text dialog whose
 * submit stores the step description, marks the loaded file modified and redraws the caption.
 */
using System;
using Script.Services;
using UnityEngine;

public class Ins_StepEditor_Navigator : MonoBehaviour {

	public SBButton m_PrevStep;
	public SBButton m_NextStep;
	public SBButton m_Edit;
	public UILabel m_prevLabel;
	public UILabel m_NextLabel;
	public UILabel m_StepLabel;

	void Start ()
	{
		EventDelegate.Add(m_Edit.onClick, HandleEdit);
		EventDelegate.Add(m_PrevStep.onClick, HandleGotoPrevStep);
		EventDelegate.Add(m_NextStep.onClick, HandleGotoNextStep);

		EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);

	}

	void OnDestroy()
	{
		EventDelegate.Remove(m_Edit.onClick, HandleEdit);
		EventDelegate.Remove(m_PrevStep.onClick, HandleGotoPrevStep);
		EventDelegate.Remove(m_NextStep.onClick, HandleGotoNextStep);

		EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);
	}

	void HandleEdit()
	{

		if (Ins_StepEditor.Current.CurrentStep == null)
		{
			return;
		}

		// Create step desc attr dialog
		TextInputWindow.Instantiate("Description: ", "Step Desc.", Ins_StepEditor.Current.CurrentStep.Desc, 0).onSubmit += (text) =>
		{
			// The step is read again when the text is submitted, so the text goes to whichever
			// step is current then.
			Ins_StepEditor.Current.CurrentStep.Desc = text;
			LoadedFileService.Instance.LoadedFile.IsModified = true;
			HandleUpdateStepText();
		};
	}

	void HandleGotoPrevStep()
	{
		LDrawStep step = Ins_StepEditor.Current.CurrentStep;

		if (step != null)
		{
			int index = step.ParentModel.Steps.IndexOf(step);

			if (index == 0)
			{
				return;
			}

			LDrawStep prevStep = step.ParentModel.Steps[index - 1];
			Ins_StepEditor.Current.CurrentStep = prevStep;
			SelectionManager.Instance.clearSelection();
		}		
	}

	void HandleGotoNextStep()
	{
		LDrawStep step = Ins_StepEditor.Current.CurrentStep;

		if (step != null)
		{
			int index = step.ParentModel.Steps.IndexOf(step);

			if (index == step.ParentModel.Steps.Count - 1)
			{
				return;
			}

			LDrawStep nextStep = step.ParentModel.Steps[index + 1];
			Ins_StepEditor.Current.CurrentStep = nextStep;
			SelectionManager.Instance.clearSelection();
		}
	}

	void HandleUpdateStepText()
	{
		LDrawStep curStep = Ins_StepEditor.Current.CurrentStep;
		// Expects CurrentStep and its ParentModel to be non-null.
		int curIndex = curStep.ParentModel.Steps.IndexOf(curStep);
		// The index is zero-based, so the third step with Desc "Roof" shows "Step 3: Roof", and
		// with an empty Desc it shows "Step 3".
		m_StepLabel.text = "Step " + (curIndex + 1).ToString() + (String.IsNullOrEmpty(curStep.Desc) ? "" : ": " + curStep.Desc);
	}

	void HandleCurrentStepChanged()
	{
		LDrawStep curStep = Ins_StepEditor.Current.CurrentStep;

		if (curStep != null && curStep.ParentModel != null)
		{
			int curIndex = curStep.ParentModel.Steps.IndexOf(curStep);

			HandleUpdateStepText();

			// Both arrows are first set back to enabled, and the end checks below then disable
			// them again; a model with a single step gets both disabled.
			m_PrevStep.SetState(SBButtonColor.State.Normal, false);
			m_NextStep.SetState(SBButtonColor.State.Normal, false);
			m_PrevStep.GetComponent<BoxCollider>().enabled = true;
			m_NextStep.GetComponent<BoxCollider>().enabled = true;

			m_prevLabel.alpha = 1.0f;
			m_NextLabel.alpha = 1.0f;

			if (curIndex == 0)
			{
				m_PrevStep.SetState(SBButtonColor.State.Disabled, true);
				m_PrevStep.GetComponent<BoxCollider>().enabled = false;
				m_prevLabel.alpha = 0.5f;
			}

			if (curIndex == curStep.ParentModel.Steps.Count - 1)
			{
				m_NextStep.SetState(SBButtonColor.State.Disabled, true);
				m_NextStep.GetComponent<BoxCollider>().enabled = false;
				m_NextLabel.alpha = 0.5f;
			}

		}
		else
		{
			// Without a step, only the caption is cleared, and the buttons keep their last state.
			m_StepLabel.text = "";
		}
	}
}

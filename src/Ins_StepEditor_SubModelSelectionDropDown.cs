/*
 * Drives the step editor's submodel drop-down. It shows which model is active and keeps a chain of
 * SubModelInfo entries, so the user can go back to the parent model and the step they came from.
 * Before each active-model change it records the current step. After the change it relabels itself
 * and, for a model other than the current entry's, pushes a new entry linked to the current one.
 * ReturnToParent walks one link back or falls back to the main model at SubModels[0].
 */
using Studio.View;
using UnityEngine;

public class Ins_StepEditor_SubModelSelectionDropDown : MonoBehaviour
{
	public static Ins_StepEditor_SubModelSelectionDropDown Current;
	public SubModelInfo m_CurrentSubModelInfo;

	public void ReturnToParent()
	{
		LDrawStep step = null;

		// With no entry, or an entry without a parent, the only place to return to is the main
		// model.
		if (m_CurrentSubModelInfo == null || m_CurrentSubModelInfo.parentModelInfo == null)
		{
			if (m_CurrentSubModelInfo != null)
				step = m_CurrentSubModelInfo.parentStep;

			Ins_StepEditor.Current.ActiveModel = Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0];
			Ins_StepEditor.Current.CurrentStep = step;
			m_CurrentSubModelInfo = null;
		}
		else
		{
			step = m_CurrentSubModelInfo.parentStep;
			LDrawModel parentModel = m_CurrentSubModelInfo.parentModelInfo.model;

			// The entry is moved to the parent before ActiveModel changes, so a change handler
			// finds a matching model and pushes no new entry.
			m_CurrentSubModelInfo = m_CurrentSubModelInfo.parentModelInfo;
			Ins_StepEditor.Current.ActiveModel = parentModel;
			Ins_StepEditor.Current.CurrentStep = step;
		}

		m_prevStep = Ins_StepEditor.Current.CurrentStep;
	}

	private void OnSelectMenuItem(SBMenuItem item)
	{
		if (item.mData != null)
			m_CurrentSubModelInfo = item.mData as SubModelInfo;

		// The main model is matched by its display text rather than by file name.
		if (item.OriginalText.Equals("Main Model"))
		{
			Ins_StepEditor.Current.ActiveModel = Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0];

			return;
		}

		// The search starts at 1 because index 0 is the main model, handled above; an unmatched
		// name leaves the active model unchanged.
		for (int i = 1; i < Script.Services.LoadedFileService.Instance.LoadedFile.SubModels.Count; ++i)
		{
			if (Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[i].FileName.Equals(item.OriginalText))
			{
				Ins_StepEditor.Current.ActiveModel = Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[i];
				return;
			}
		}
	}

	private void OnHandleActiveModelChanged()
	{
		// A cleared active model is reset to the main model, so the label below always has a model
		// to show.
		if (Ins_StepEditor.Current.ActiveModel == null)
		{
			Ins_StepEditor.Current.ActiveModel = Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0];
		}

		if (Ins_StepEditor.Current.ActiveModel == Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0])
		{
			transform.Find("name").GetComponent<UILabel>().text = "Main Model";
		}
		else
		{
			transform.Find("name").GetComponent<UILabel>().text = Ins_StepEditor.Current.ActiveModel.FileName;
		}

		if (m_CurrentSubModelInfo == null)
		{
			if (Ins_StepEditor.Current.ActiveModel != Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0])
			{
				// Leaving the main model starts a new chain with no parent, remembering the step
				// recorded before the change.
				m_CurrentSubModelInfo = new SubModelInfo(null, m_prevStep, Ins_StepEditor.Current.ActiveModel, 0);
			}
		}
		else if (m_CurrentSubModelInfo.model != Ins_StepEditor.Current.ActiveModel)
		{
			m_CurrentSubModelInfo = new SubModelInfo(m_CurrentSubModelInfo, m_prevStep, Ins_StepEditor.Current.ActiveModel, 0);

		}
	}

	private LDrawStep m_prevStep = null;
	private void OnHandlePreActiveModelChanged()
	{
		// Recorded before the switch so the new entry can store the step to return to.
		m_prevStep = Ins_StepEditor.Current.CurrentStep;
	}

	void Start()
	{
		Current = this;
		GetComponent<SBPopupListRoot>().onSelectMenuItem += OnSelectMenuItem;
		EventDelegate.Add(Ins_StepEditor.onActiveModelChanged, OnHandleActiveModelChanged);
		EventDelegate.Add(Ins_StepEditor.onPreActiveModelChanged, OnHandlePreActiveModelChanged);
	}

	void OnDestroy()
	{
		EventDelegate.Remove(Ins_StepEditor.onActiveModelChanged, OnHandleActiveModelChanged);
		EventDelegate.Remove(Ins_StepEditor.onPreActiveModelChanged, OnHandlePreActiveModelChanged);
		Current = null;
	}
}

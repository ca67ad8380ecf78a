/*
 * Undo step that moves a set of parts between two recorded transforms inside one model. The
 * constructor pairs each part with its from and to matrix by list position. Undo and redo make the
 * model active, either in the step editor when one is open or in the loaded file, and apply one
 * set of matrices through translateBricks. They then refresh the selection's initial transforms
 * and notify the steps and the model.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeOrientation : UndoAction {
	private Dictionary<LDrawPart, Matrix4x4> partToFromTransform = new Dictionary<LDrawPart, Matrix4x4> ();

	private Dictionary<LDrawPart, Matrix4x4> partToToTransform = new Dictionary<LDrawPart, Matrix4x4> ();

	private LDrawModel model;

	public ChangeOrientation ()
	{
	}

	public ChangeOrientation (
		LDrawModel model,
		List<LDrawPart> partList,
		List<Matrix4x4> fromTransforms,
		List<Matrix4x4> toTransforms) : this ()
	{
		this.model = model;
		// The three lists are read in parallel. A part listed twice makes Dictionary.Add throw,
		// and a transform list shorter than partList throws out of range.
		for (int i = 0; i < partList.Count; i++) {
			partToFromTransform.Add (partList [i], fromTransforms [i]);
			partToToTransform.Add (partList [i], toTransforms [i]);
		}
	}

	public override void undo ()
	{
		// An action built with the parameterless constructor holds no parts, so undo does nothing.
		if (partToFromTransform.Count == 0) {
			return;
		}
		if (Ins_StepEditor.Current != null) {
			Ins_StepEditor.Current.ActiveModel = model;
		} else {
			Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel = model;
		}
		List<LDrawPart> partList = new List<LDrawPart> ();
		List<Matrix4x4> transformList = new List<Matrix4x4> ();
		// Keys and their matrices are read in the same pass, so the two lists stay aligned index
		// for index for translateBricks.
		foreach (LDrawPart part in partToFromTransform.Keys) {
			partList.Add (part);
			transformList.Add (partToFromTransform [part]);
		}
		BelleMexWrapper.Instance.translateBricks (partList, transformList, false, true);
		// Runs after the move so the selection's stored starting transforms match the new
		// placement.
		SelectionManager.Instance.updateInitialTransform ();
		if (Ins_StepEditor.Current != null) {
			// Every step of the model is notified, not only the steps holding moved parts.
			foreach (LDrawStep step in model.Steps) {
				step.NotifyChangedSubPrimitive (null);
			}
		}
		model.notifyModified();
	}

	public override void redo ()
	{
		if (partToToTransform.Count == 0) {
			return;
		}
		if (Ins_StepEditor.Current != null) {
			Ins_StepEditor.Current.ActiveModel = model;
		} else {
			Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel = model;
		}
		List<LDrawPart> partList = new List<LDrawPart> ();
		List<Matrix4x4> transformList = new List<Matrix4x4> ();
		foreach (LDrawPart part in partToToTransform.Keys) {
			partList.Add (part);
			transformList.Add (partToToTransform [part]);
		}
		BelleMexWrapper.Instance.translateBricks (partList, transformList, false, true);
		SelectionManager.Instance.updateInitialTransform ();
		if (Ins_StepEditor.Current != null) {
			foreach (LDrawStep step in model.Steps) {
				step.NotifyChangedSubPrimitive (null);
			}
		}
		model.notifyModified();
	}
}

/*
 * Undo step for reshaping the active flexible part. The constructor captures the head and tail
 * rotations and every mass position of the active manipulator before the change. SetNewTransforms
 * captures the same values after it. Undo and redo activate flex mode through the base class and
 * push one snapshot back through SetMassesTransform.
 */
using UnityEngine;
using System.Collections.Generic;

using Script.UndoRedo.FlexMode;
using Script;
using FlexiblePartManipulator = Script.FlexiblePartManipulator;

public class TransformBrickInFlexModeAction : FlexModeUndoAction {
	private Quaternion _oldHeadRotation;
	private Quaternion _oldTailRotation;
	
	private Quaternion _newHeadRotation;
	private Quaternion _newTailRotation;

	private List<Vector3> _oldMassPositionList = new List<Vector3>();
	
	private List<Vector3> _newMassPositionList = new List<Vector3>();

	
	public TransformBrickInFlexModeAction(FlexibleBrickManager flexibleBrickManager) : base(flexibleBrickManager) {
		// Needs an active manipulator at construction time.
		this._oldHeadRotation = FlexibleBrickManager.ActiveFlexiblePartManipulator.HeadPart.Rotation;
		this._oldTailRotation = FlexibleBrickManager.ActiveFlexiblePartManipulator.TailPart.Rotation;
		
		foreach (var mass in FlexibleBrickManager.ActiveFlexiblePartManipulator.Masses) {
			this._oldMassPositionList.Add(mass.Pos);
		}
	}

	public void SetNewTransforms() {
		this._newHeadRotation = FlexibleBrickManager.ActiveFlexiblePartManipulator.HeadPart.Rotation;
		this._newTailRotation = FlexibleBrickManager.ActiveFlexiblePartManipulator.TailPart.Rotation;
		
		// Cleared so a repeated call replaces the after-state rather than appending to it.
		this._newMassPositionList.Clear();
		
		foreach (var mass in FlexibleBrickManager.ActiveFlexiblePartManipulator.Masses) {
			this._newMassPositionList.Add(mass.Pos);
		}	
	}

	public override void undo() {
		ActivateFlexMode();
		// Positions go back as an array in the order Masses yielded them at capture.
		FlexibleBrickManager.ActiveFlexiblePartManipulator.SetMassesTransform(this._oldHeadRotation, this._oldTailRotation, this._oldMassPositionList.ToArray());
	}
	
	public override void redo() {
		ActivateFlexMode();
		// If SetNewTransforms was never called, this passes default all-zero quaternions and an
		// empty array.
		FlexibleBrickManager.ActiveFlexiblePartManipulator.SetMassesTransform(this._newHeadRotation, this._newTailRotation, this._newMassPositionList.ToArray());
	}
}

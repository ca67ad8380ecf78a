/*
 * Context menu for the instruction viewport, set up once in Start. getChildComponents finds the
 * three items by child name. When the step editor's active model is the first submodel, it deletes
 * the Orientation item and shrinks the frame. Start then adds the pointed brick to the selection
 * and disables items based on the result.
 */
using UnityEngine;

using Script.Services;

public class PopUpForInsViewport : MonoBehaviour
{
	#region Static functions
	#endregion
	
	#region NGUI Components

	#endregion
	
	#region Other Tools
	SBMenuItem_Style4 submodelMenu;
	SBMenuItem_Style4 orientationMenu;
	SBMenuItem_Style4 moveToMenu;
	#endregion
	
	#region Properties
	#endregion
	
	#region Fields
	#endregion
	
	#region Private functions

	void getChildComponents ()
	{
		Transform t = transform.Find ("FlowLayout");

		moveToMenu = t.Find ("Move To").GetComponent<SBMenuItem_Style4>();
		submodelMenu = t.Find ("SubModel").GetComponent<SBMenuItem_Style4>();
		orientationMenu = t.Find ("Orientation").GetComponent<SBMenuItem_Style4>();

		//submodel
		if (Ins_StepEditor.Current.ActiveModel == LoadedFileService.Instance.LoadedFile.SubModels[0])
		{
			// DestroyImmediate removes the item before Reposition, so the flow lays out only the
			// remaining items. Border, background and shadow each lose 24 units of height.
			DestroyImmediate(orientationMenu.gameObject);
			t.GetComponent<UIFlow>().Reposition();

			transform.Find ("border").GetComponent<UIWidget>().height -= 24;
			transform.Find ("background").GetComponent<UIWidget>().height -= 24;
			transform.Find ("shadow").GetComponent<UIWidget>().height -= 24;
		}
	}
	#endregion

	
	#region Unity functions
	void Start ()
	{
		getChildComponents ();

		#region Child item control
		if (SelectionManager.Instance.PointingBrickInfo.PointingBrick != null)
		{
			// Without Ctrl or Command, pointing at an unselected brick replaces the selection;
			// otherwise the brick is added to it.
			if (KeyboardShortCutManager.IsCommand == false && KeyboardShortCutManager.IsCtrl == false)
			{
				if (SelectionManager.Instance.isAlreadySelecting(SelectionManager.Instance.PointingBrickInfo.PointingBrick) == false)
				{
					SelectionManager.Instance.clearSelection();
				}
			}

			SelectionManager.Instance.addToSelection(SelectionManager.Instance.PointingBrickInfo.PointingBrick);
		}

		// No selection disables SubModel and Move To. A single brick that is not a user-level
		// submodel disables SubModel only.
		if(SelectionManager.Instance.SelectingCount == 0)
		{
			submodelMenu.disable();
			moveToMenu.disable();
		}
		else if(SelectionManager.Instance.SelectingCount == 1 && !SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel)
		{
			submodelMenu.disable();
		}

		// Orientation stays enabled only in the first submodel or when nothing is selected.
		if (Ins_StepEditor.Current.ActiveModel != LoadedFileService.Instance.LoadedFile.SubModels[0] && SelectionManager.Instance.SelectingCount != 0)
		{
			orientationMenu.disable();
		}
		#endregion
	}
	#endregion
}

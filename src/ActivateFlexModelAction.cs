/*
 * Undo step for switching a part into flexible editing. The constructor records the part's model
 * and part name. Redo activates the part through the flexible brick manager and keeps whatever
 * model the part then holds. Undo deactivates, restores the recorded model and name, and removes
 * the activated model and its sub-part's model from the loaded file. SetActivatedModel lets a
 * caller supply that model without running redo. Both directions notify the collaboration manager
 * only when it targets the loaded file.
 */
using Script.Services;

public class ActivateFlexModelAction : UndoAction {
	private FlexibleBrickManager _flexibleBrickManager;
	private LDrawPart _targetPart;
	private ILoadedFileService _loadedFileService;
	private LDrawModel _originalModel;
	private string _originalPartName;
	
	private LDrawModel _activatedModel;

	public ActivateFlexModelAction(FlexibleBrickManager flexibleBrickManager, ILoadedFileService loadedFileService, LDrawPart targetPart) {
		_flexibleBrickManager = flexibleBrickManager;
		_loadedFileService = loadedFileService;
		_targetPart = targetPart;
		// Captured before any activation, so undo can put back the part as it was.
		_originalModel = _targetPart.Model;
		_originalPartName = _targetPart.PartName;
	}
	
	public void SetActivatedModel(LDrawModel activatedModel) {
		_activatedModel = activatedModel;
	}
	
	public override void undo() {
		_flexibleBrickManager.DeactivateFlexibleBrick();

		var tempActivatedModel = _activatedModel;
		
		_targetPart.Model = _originalModel;
		_targetPart.PartName = _originalPartName;

		if (tempActivatedModel != null) {
			var modelInSubPart = tempActivatedModel.SubPartForFlexibleMesh?.Model;
		
			if (modelInSubPart != null) {
				// The sub-part's model drops its cached data before it is taken out of the file,
				// and it is removed before the activated model itself.
				modelInSubPart.DisposeCachedData();
				_loadedFileService.LoadedFile.RemoveSubModel(modelInSubPart);
			}
			
			_loadedFileService.LoadedFile.RemoveSubModel(tempActivatedModel);
		}
		
		// Casting both sides to object forces a reference comparison, bypassing any overloaded ==
		// on the file type.
		if((object)CollaborationManager.current.TargetFile == (object)_loadedFileService.LoadedFile)
			CollaborationManager.current.EndEditFlexibleElement(_targetPart);
	}
	
	public override void redo() {
		_flexibleBrickManager.ActivateFlexibleBrick(_targetPart);
		// Read after activation; undo later removes exactly this model from the loaded file.
		_activatedModel = _targetPart.Model;
		
		if((object)CollaborationManager.current.TargetFile == (object)_loadedFileService.LoadedFile) 
			CollaborationManager.current.EditFlexibleElement(_targetPart);
	}
}

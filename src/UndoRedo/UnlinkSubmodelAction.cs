namespace UndoRedo
{
    /// <summary>
    /// Undo action for giving a part its own copy of a shared submodel. Undo links the part back to
    /// the shared model and drops the copy from the file; redo puts the copy back and links the part
    /// to it again.
    /// </summary>
    public class UnlinkSubmodelAction : UndoAction
    {
        private readonly LDrawPart _part;
        private readonly LDrawModel _originalModel;
        private readonly LDrawModel _unlinkedModel;

        public UnlinkSubmodelAction(LDrawPart part, LDrawModel originalModel, LDrawModel unlinkedModel)
        {
            _part = part;
            _originalModel = originalModel;
            _unlinkedModel = unlinkedModel;
        }

        public override void undo()
        {
            setEditingPart();
            var file = Script.Services.LoadedFileService.Instance.LoadedFile;
            BelleMexWrapper.Instance.linkAPartToSubModel(_part, _originalModel, false);
            // The copy was made for this part alone; it leaves the file once nothing uses it.
            if (_unlinkedModel.SubscribedPartsSetForSubModel.Count == 0)
            {
                file.RemoveSubModel(_unlinkedModel);
            }
        }

        public override void redo()
        {
            setEditingPart();
            var file = Script.Services.LoadedFileService.Instance.LoadedFile;
            file.AddSubModel(_unlinkedModel);
            BelleMexWrapper.Instance.linkAPartToSubModel(_part, _unlinkedModel, false);
        }
    }
}

using Script.Services;
using UndoRedo;

namespace Studio.Application.Services
{
    /// <summary>
    /// Clears the state one mode leaves behind before the other mode's scene is loaded: the undo
    /// history, whose entries point at objects of the mode being left, and the active submodel,
    /// which goes back to the file's main model.
    /// </summary>
    public class ModeSwitchStateResetService : IModeSwitchStateResetService
    {
        private readonly ILoadedFileService _loadedFileService;
        private readonly IUndoRedoService _undoRedoService;

        public ModeSwitchStateResetService(ILoadedFileService loadedFileService, IUndoRedoService undoRedoService)
        {
            _loadedFileService = loadedFileService;
            _undoRedoService = undoRedoService;
        }

        public void ResetForModeSwitch()
        {
            _undoRedoService.Clear();

            // The first submodel is the file's main model.
            var loadedFile = _loadedFileService.LoadedFile;
            if (loadedFile != null && loadedFile.SubModels.Count > 0)
            {
                loadedFile.ActiveModel = loadedFile.SubModels[0];
            }
        }
    }
}

/*
 * Stores the LDraw color the user picked. When parts are selected, the pick recolors them and
 * returns without firing any signal. When nothing is selected, CurrentColorChangedSignal is fired
 * instead, so listeners only hear about color changes that are not applied to a selection.
 */
using System.Linq;
using Script.Services;
using Studio.Application.Signals;
using Zenject;

namespace Services
{
    public class SelectedColorService : ISelectedColorService
    {
        /// <summary>
        /// Starts at 15 before any color is chosen.
        /// </summary>
        public int SelectedLDrawColor { get; private set; } = 15;
        
        private readonly SelectionManager _selectionManager;
        private readonly BelleMexWrapper _belleMexWrapper;
        private readonly ILoadedFileServiceSetter _loadedFileServiceSetter;
        private readonly SignalBus _signalBus;

        public SelectedColorService(
            SelectionManager selectionManager,
            BelleMexWrapper belleMexWrapper,
            ILoadedFileServiceSetter loadedFileServiceSetter,
            SignalBus signalBus)
        {
            _selectionManager = selectionManager;
            _belleMexWrapper = belleMexWrapper;
            _loadedFileServiceSetter = loadedFileServiceSetter;
            _signalBus = signalBus;
        }
        
        public void SelectColor(int newColor)
        {
            SelectedLDrawColor = newColor;

            if (_selectionManager.SelectingCount > 0)
            {
                // Recoloring is skipped when every selected part already has the new color, for
                // example selecting 4 while all selected parts are 4.
                bool shouldChangeBrickColors = _selectionManager.SelectingList.Any(part => part.ColorCode != newColor);
                
                if (shouldChangeBrickColors)
                {
                    _belleMexWrapper.changeBricksColor(_selectionManager.SelectingList, newColor);
                }

                // Returning here means the signal below is only fired when the selection is empty.
                return;
            }
            
            _signalBus.Fire(new CurrentColorChangedSignal(newColor));

            if (_selectionManager.SelectingCount > 0)
            {
                _loadedFileServiceSetter.SetLoadedFileDirty(true);
            }
        }
    }
}

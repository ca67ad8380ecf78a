/*
 * Keeps the selection-sets panel in step with the selection sets of the loaded file and with the
 * current brick selection. The constructor wires view clicks, service add/update/remove events,
 * file changes, selection changes and part-removed signals to private handlers. Each set is paired
 * with a view model holding a random Guid. The view only ever sends back that Guid, which is
 * mapped to its set by a linear search of the dictionary. User actions are sent to the service.
 * Except for a file change, which rebuilds the list, the displayed list changes through the
 * service's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using PartnerTool.LxfmlSupport.SelectionSets;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Studio.View.Dialogs;
using Zenject;
using Debug = UnityEngine.Debug;

namespace PartnerTool.UI.SelectionSets {
    [UsedImplicitly]
    public class SelectionSetsPanelPresenter : IDisposable {
        /// <summary>
        /// Maps each selection set of the loaded file to the view model shown for it. RefreshView
        /// clears and rebuilds it, and the add and remove service handlers keep it current for the
        /// loaded file only.
        /// </summary>
        private readonly Dictionary<SelectionSet, SelectionSetsViewModel> _selectionSetsElementModels =
            new Dictionary<SelectionSet, SelectionSetsViewModel>();

        private readonly ISelectionSetsPanelView _view;
        private readonly ISelectionSetsService _selectionSetsService;
        private readonly ILoadedFileService _loadedFileService;
        private readonly ISelectionManager _selectionManager;
        private readonly SignalBus _signalBus;
        private readonly ITextInputDialog.Factory _textInputDialogFactory;
        private readonly IConfirmationDialog.Factory _confirmationDialogFactory;

        private bool _disposed;
        internal bool _testMode = false; // Flag to bypass threading issues in tests

        public SelectionSetsPanelPresenter(
            ISelectionSetsPanelView view,
            ISelectionSetsService selectionSetsService,
            ILoadedFileService loadedFileService,
            ISelectionManager selectionManager,
            ITextInputDialog.Factory textInputDialogFactory,
            IConfirmationDialog.Factory confirmationDialogFactory,
            SignalBus signalBus) {
            _view = view;
            _selectionSetsService = selectionSetsService;
            _loadedFileService = loadedFileService;
            _selectionManager = selectionManager;
            _textInputDialogFactory = textInputDialogFactory;
            _confirmationDialogFactory = confirmationDialogFactory;
            _signalBus = signalBus;

            _view.OnSelectSelectionSet += OnSelectedNewSelectionSetFromView;
            _view.OnAddSelectedToSet += OnAddSelectedToSet;
            _view.OnRemoveSelectedFromSet += OnRemoveSelectedFromSet;
            _view.OnEditSet += OnEditSet;
            _view.OnDeleteSet += OnDeleteSet;
            _view.OnAddNewSelectionSet += OnAddNewSelectionSet;

            _selectionSetsService.OnSelectionSetAdded += OnAddSelectionSet;
            _selectionSetsService.OnSelectionSetUpdated += OnUpdateSelectionSet;
            _selectionSetsService.OnSelectionSetRemoved += OnRemoveSelectionSet;

            _loadedFileService.FileChanged += OnActiveModelChanged;
            EventDelegate.Add(_selectionManager.OnChanged, OnSelectionChanged);
            _signalBus.Subscribe<PartRemovedSignal>(OnPartRemoved);
        }

        /// <summary>
        /// Recomputes, for every listed set, how much of it is selected and which actions are
        /// allowed, then pushes both maps to the view. Example: 5 bricks selected and a set of 3
        /// with 2 of them selected gives matches 2, which yields PartiallySelected, with add
        /// enabled (5 &gt; 2) and remove enabled.
        /// </summary>
        private void OnSelectionChanged() {
            var states = new Dictionary<Guid, SelectionState>();
            var actionsStates = new Dictionary<Guid, ActionAvailability>();
            var selectingBricks = new HashSet<LDrawPart>(_selectionManager.SelectingList);
            var anySelecting = selectingBricks.Count > 0;

            foreach (var (domain, viewModel) in _selectionSetsElementModels) {
                var matches = domain.Bricks.Count(brick => _selectionManager.SelectingList.Contains(brick));

                var state = SelectionState.NotSelected;
                // The matches > 0 test keeps an empty set (0 of 0) from showing as FullySelected.
                if (matches > 0 && matches == domain.Bricks.Count)
                    state = SelectionState.FullySelected;
                else if (matches > 0)
                    state = SelectionState.PartiallySelected;

                states[viewModel.Id] = state;

                // Adding is allowed when the selection holds more bricks than the set's selected
                // ones, so some selected brick lies outside the set. Removing needs at least one
                // of the set's bricks selected.
                var canAddSelected = anySelecting && selectingBricks.Count > matches;
                var canRemoveSelected = anySelecting && matches > 0;
                actionsStates[viewModel.Id] = new ActionAvailability {
                    CanAddSelected = canAddSelected,
                    CanRemoveSelected = canRemoveSelected,
                    CanEdit = true,
                    CanDelete = true
                };
            }

            _view.UpdateSelectionSetSelectionStates(states);
            _view.UpdateSelectionSetActionStates(actionsStates);
        }

        /// <summary>
        /// Removes a deleted part from every listed set that contains it, with one service call per
        /// set. A null signal or part is ignored.
        /// </summary>
        private void OnPartRemoved(PartRemovedSignal signal) {
            if (signal?.Part is null)
                return;

            var part = signal.Part;
            foreach (var (selectionSet, _) in _selectionSetsElementModels) {
                if (selectionSet.Bricks.Contains(part))
                    _selectionSetsService.RemoveBricksFromSelectionSetGroup(selectionSet, new List<LDrawPart> { part });
            }
        }

        private void OnAddSelectedToSet(Guid selectionSetId) {
            // FirstOrDefault over the pairs yields a default pair with a null Key when no view
            // model has this id, and the next check returns on that.
            var domain = _selectionSetsElementModels.FirstOrDefault(kvp => kvp.Value.Id == selectionSetId).Key;
            if (domain is null)
                return;

            var setBricks = new HashSet<LDrawPart>(domain.Bricks);
            // Only selected bricks not already in the set are sent, so existing bricks are not
            // added again, and an empty result skips the service call.
            var selected = _selectionManager.SelectingList.Where(brick => !setBricks.Contains(brick)).ToList();
            if (selected.Count == 0)
                return;

            _selectionSetsService.AddBricksToSelectionSetGroup(domain, selected);
        }

        private void OnRemoveSelectedFromSet(Guid selectionSetId) {
            var domain = _selectionSetsElementModels.FirstOrDefault(kvp => kvp.Value.Id == selectionSetId).Key;
            if (domain is null)
                return;

            var selectedBricks = new HashSet<LDrawPart>(_selectionManager.SelectingList);
            // Removes only those bricks of the set that are currently selected. If none of them is
            // selected, the service is not called.
            var toRemove = domain.Bricks.Where(brick => selectedBricks.Contains(brick)).ToList();
            if (toRemove.Count == 0)
                return;

            _selectionSetsService.RemoveBricksFromSelectionSetGroup(domain, toRemove);
        }

        /// <summary>
        /// This is async void so it can serve as a view event handler. The try/catch logs any
        /// failure, including one from the dialog, instead of letting it escape the handler.
        /// </summary>
        private async void OnEditSet(Guid selectionSetId) {
            try {
                var domain = _selectionSetsElementModels.FirstOrDefault(kvp => kvp.Value.Id == selectionSetId).Key;
                if (domain is null)
                    return;

                // The current name is shown as the placeholder. A cancelled dialog or a blank name
                // leaves the set unchanged, and other names are trimmed before renaming.
                var (ok, name) = await _textInputDialogFactory.Create(new ITextInputDialog.InitializationData {
                    Title = "Rename Selection Set",
                    Content = "Enter a new name for this selection set:",
                    Placeholder = domain.Name,
                    ConfirmButtonText = "Rename"
                }).AwaitSubmitAsync();

                if (!ok || string.IsNullOrWhiteSpace(name))
                    return;

                _selectionSetsService.RenameSelectionSetGroup(domain, name.Trim());
            }
            catch (Exception ex) {
                UnityEngine.Debug.LogError("Error editing selection set: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation before removing the set from the loaded file. The list entry is
        /// not touched here; OnRemoveSelectionSet drops it when the service reports the removal.
        /// </summary>
        private async void OnDeleteSet(Guid selectionSetId) {
            try {
                var (domain, _) = _selectionSetsElementModels.FirstOrDefault(kvp => kvp.Value.Id == selectionSetId);
                if (domain is null)
                    return;

                var userConfirmed = false;
                var dialog = _confirmationDialogFactory.Create(new IConfirmationDialog.InitializationData {
                    Title = "Delete Selection Set",
                    Content = $"Are you sure you want to delete '{domain.Name}'? This action cannot be undone.",
                    ConfirmButtonText = "Delete",
                    CancelButtonText = "Cancel"
                });

                // Submitted carries the user's answer. If the dialog closes without it,
                // userConfirmed stays false and nothing is deleted.
                dialog.Submitted += response => { userConfirmed = response; };
                await dialog.AwaitClose();

                if (!userConfirmed)
                    return;

                _selectionSetsService.RemoveSelectionSetGroup(_loadedFileService.LoadedFile, domain);
            }
            catch (Exception ex) {
                UnityEngine.Debug.LogError("Error deleting selection set: " + ex.Message);
            }
        }

        private void OnAddNewSelectionSet() {
            // Snapshot of the selection taken before the set is created, so the new set gets the
            // bricks that were selected at click time.
            var selectedBricks = _selectionManager.SelectingList.ToList();
            var newSet =
                _selectionSetsService.CreateSelectionSetGroup(_loadedFileService.LoadedFile, "New selection set");
            _selectionSetsService.AddBricksToSelectionSetGroup(newSet, selectedBricks);

            // The view model exists only if the service's added event has already reached
            // OnAddSelectionSet for the loaded file. In that case the rename dialog opens at once
            // so the default name can be replaced.
            if (_selectionSetsElementModels.TryGetValue(newSet, out var viewModel)) {
                OnEditSet(viewModel.Id);
            }
        }

        /// <summary>
        /// Selects the bricks of a set, replacing the current selection unless Command or Ctrl is held.
        /// </summary>
        private void OnSelectedNewSelectionSetFromView(Guid selectionSetId) {
            var selectionSetDomain = _selectionSetsElementModels.FirstOrDefault(kvp => kvp.Value.Id == selectionSetId).Key;
            if (selectionSetDomain == null) {
                return;
            }

            // clear first since addToSelection not replace
            if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
                _selectionManager.clearSelection();

            _selectionManager.addToSelection(selectionSetDomain.Bricks, false);
        }

        private void OnActiveModelChanged() {
            if (_testMode) {
                // In test mode, run synchronously
                RefreshView();
                return;
            }

            // Defers RefreshView until the awaiter for switching to Unity's main thread completes,
            // so the rebuild happens there whichever thread raised FileChanged.
            UniTask.SwitchToMainThread().GetAwaiter().OnCompleted(RefreshView);
        }

        /// <summary>
        /// Rebuilds the whole list, giving each set a fresh random Guid, so ids from an earlier
        /// list no longer resolve. With no loaded file or no sets, the view is cleared.
        /// </summary>
        private void RefreshView() {
            _selectionSetsElementModels.Clear();

            var loadedFile = _loadedFileService.LoadedFile;
            if (loadedFile == null) {
                _view.UpdateSelectionSetsList(null);
                return;
            }

            var selectionSets = _selectionSetsService.GetSelectionSets(loadedFile);
            if (selectionSets == null) {
                _view.UpdateSelectionSetsList(null);
                return;
            }

            var selectionSetsElementModels = new List<SelectionSetsViewModel>();
            foreach (var selectionSet in selectionSets) {
                var selectionSetElementModel = new SelectionSetsViewModel {
                    Id = Guid.NewGuid(),
                    Name = selectionSet.Name,
                    BrickCount = selectionSet.Bricks.Count,
                };
                selectionSetsElementModels.Add(selectionSetElementModel);
                _selectionSetsElementModels.Add(selectionSet, selectionSetElementModel);
            }

            _view.UpdateSelectionSetsList(selectionSetsElementModels);
            // New elements start with add and remove disabled, so states are recomputed against
            // the current selection right away.
            OnSelectionChanged();
        }

        private void OnUpdateSelectionSet(LDrawFile file, SelectionSet selectionSet) {
            // Events for other files are ignored before the null check, so a null set throws only
            // when the event is for the loaded file.
            if (file != _loadedFileService.LoadedFile)
                return;

            if (selectionSet == null)
                throw new ArgumentNullException(nameof(selectionSet));

            // Sets that have no entry in the list are skipped.
            if (!_selectionSetsElementModels.TryGetValue(selectionSet, out var viewModel))
                return;

            viewModel.Name = selectionSet.Name;
            viewModel.BrickCount = selectionSet.Bricks.Count;
            _view.UpdateSelectionSet(viewModel);
            OnSelectionChanged();
        }

        private void OnAddSelectionSet(LDrawFile file, SelectionSet selectionSet) {
            if (file != _loadedFileService.LoadedFile)
                return;

            // No selection or action states are pushed here, so the new entry shows add and remove
            // disabled until OnSelectionChanged next runs.
            var selectionSetElementModel = new SelectionSetsViewModel {
                Id = Guid.NewGuid(),
                Name = selectionSet.Name,
                BrickCount = selectionSet.Bricks.Count,
            };

            // Dictionary.Add throws if the same set is reported as added twice.
            _selectionSetsElementModels.Add(selectionSet, selectionSetElementModel);
            _view.AddSelectionSet(selectionSetElementModel);
        }

        private void OnRemoveSelectionSet(LDrawFile file, SelectionSet selectionSet) {
            if (file != _loadedFileService.LoadedFile)
                return;

            // Remove with out both drops the pair and returns the view model the view needs to
            // find its element. Unknown sets are ignored.
            if (!_selectionSetsElementModels.Remove(selectionSet, out var viewModel))
                return;

            _view.RemoveSelectionSet(viewModel);
        }

        /// <summary>
        /// After the first call, later calls return at once. TryUnsubscribe does not throw if the
        /// signal handler is no longer subscribed.
        /// </summary>
        public void Dispose() {
            if (_disposed)
                return;

            _loadedFileService.FileChanged -= OnActiveModelChanged;
            _view.OnSelectSelectionSet -= OnSelectedNewSelectionSetFromView;

            _selectionSetsService.OnSelectionSetAdded -= OnAddSelectionSet;
            _selectionSetsService.OnSelectionSetUpdated -= OnUpdateSelectionSet;
            _selectionSetsService.OnSelectionSetRemoved -= OnRemoveSelectionSet;
            EventDelegate.Remove(_selectionManager.OnChanged, OnSelectionChanged);
            _signalBus.TryUnsubscribe<PartRemovedSignal>(OnPartRemoved);

            _disposed = true;
        }
    }
}

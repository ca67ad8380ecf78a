/*
 * Keeps named selection sets of bricks grouped per LDrawFile and raises Added, Removed and Updated
 * events as they change. Sets become known only through CreateSelectionSetGroup, which files them
 * under an LDrawFile. Brick edits later find that file with FindFileForSelectionSet, which
 * searches every list. Zenject calls Initialize to subscribe to FileClosedSignal; closing a file
 * drops all of its sets with one Removed event each, and Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio.Application.Signals.FileState;
using UnityEngine;
using Zenject;

namespace PartnerTool.LxfmlSupport.SelectionSets
{
    public class SelectionSetsService : ISelectionSetsService, IInitializable, IDisposable
    {
        private readonly SignalBus _signalBus;

        public SelectionSetsService(SignalBus signalBus)
        {
            _signalBus = signalBus;
        }
        
        public event Action<LDrawFile, SelectionSet> OnSelectionSetAdded;
        public event Action<LDrawFile, SelectionSet> OnSelectionSetRemoved;
        public event Action<LDrawFile, SelectionSet> OnSelectionSetUpdated;

        /// <summary>
        /// A file is a key only while it has at least one set. The entry is created with the first
        /// set and removed when its last set is removed or the file is cleared.
        /// </summary>
        private readonly Dictionary<LDrawFile, List<SelectionSet>> _selectionSets = new Dictionary<LDrawFile, List<SelectionSet>>();

        public SelectionSet CreateSelectionSetGroup(LDrawFile file, string selectionSetName)
        {
            if (!_selectionSets.ContainsKey(file))
            {
                _selectionSets[file] = new List<SelectionSet>();
            }

            // Names are not checked here. Duplicates are allowed, and so is a blank name, although
            // renaming to one is rejected.
            var newSelectionSet = new SelectionSet() { Name = selectionSetName };
            _selectionSets[file].Add(newSelectionSet);
            
            OnSelectionSetAdded?.Invoke(file, newSelectionSet);

            return newSelectionSet;
        }

        /// <summary>
        /// Throws when the brick is already present, unlike the bulk version, which skips
        /// duplicates.
        /// </summary>
        public void AddBrickToSelectionSetGroup(SelectionSet selectionSet, LDrawPart brick)
        {
            if (selectionSet == null)
            {
                throw new ArgumentException("Selection set cannot be null");
            }

            if (selectionSet.Bricks.Contains(brick))
            {
                throw new Exception("Brick is already in this selection set");
            }

            selectionSet.Bricks.Add(brick);
            var file = FindFileForSelectionSet(selectionSet);
            // A set not created through this service has no file. The brick is still added, but an
            // error is logged and no event fires.
            if (file != null) 
            {
                OnSelectionSetUpdated?.Invoke(file, selectionSet);
            }
        }

        public void AddBricksToSelectionSetGroup(SelectionSet selectionSet, IEnumerable<LDrawPart> bricks)
        {
            if (selectionSet == null)
            {
                throw new ArgumentException("Selection set cannot be null");
            }

            if (bricks == null)
            {
                throw new ArgumentException("Bricks collection cannot be null");
            }

            // Where is lazy, so each brick is checked only when the loop reaches it. A brick
            // repeated within the input is therefore added once, and bricks already in the set are
            // skipped without error.
            var bricksToAdd = bricks.Where(brick => !selectionSet.Bricks.Contains(brick));
            var updateRequired = false;
            foreach (var brick in bricksToAdd)
            {
                selectionSet.Bricks.Add(brick);
                updateRequired = true;
            }
            
            // One Updated event covers the whole batch. No event fires if nothing was added.
            if (updateRequired)
            {
                var file = FindFileForSelectionSet(selectionSet);
                if (file != null)
                {
                    OnSelectionSetUpdated?.Invoke(file, selectionSet);
                }
            }
        }
        
        public void RemoveBrickFromSelectionSetGroup(SelectionSet selectionSet, LDrawPart brick)
        {
            if (selectionSet == null)
            {
                throw new ArgumentException("Selection set cannot be null");
            }

            // Throws when the brick is absent. The bulk version skips absent bricks instead.
            if (!selectionSet.Bricks.Contains(brick))
            {
                throw new Exception("Brick is not in this selection set");
            }

            selectionSet.Bricks.Remove(brick);
            var file = FindFileForSelectionSet(selectionSet);
            if (file != null) 
            {
                OnSelectionSetUpdated?.Invoke(file, selectionSet);
            }
        }

        public void RemoveBricksFromSelectionSetGroup(SelectionSet selectionSet, IEnumerable<LDrawPart> bricks)
        {
            if (selectionSet == null)
            {
                throw new ArgumentException("Selection set cannot be null");
            }

            if (bricks == null)
            {
                throw new ArgumentException("Bricks cannot be null");
            }

            var updateRequired = false;
            foreach (var brick in bricks)
            {
                if (selectionSet.Bricks.Contains(brick))
                {
                    selectionSet.Bricks.Remove(brick);
                    updateRequired = true;
                }
            }

            if (updateRequired)
            {
                var file = FindFileForSelectionSet(selectionSet);
                if (file != null)
                {
                    OnSelectionSetUpdated?.Invoke(file, selectionSet);
                }
            }
        }

        /// <summary>
        /// An unknown file returns before the null check, so a null set is rejected only for a
        /// known file. The Removed event fires even if the set was not in that file's list.
        /// </summary>
        public void RemoveSelectionSetGroup(LDrawFile file, SelectionSet selectionSet)
        {
            if (!_selectionSets.ContainsKey(file))
            {
                return;
            }
            
            if (selectionSet == null)
            {
                throw new ArgumentException("Selection set cannot be null");
            }

            var selectionSets = _selectionSets[file];
            
            selectionSets.Remove(selectionSet);
            
            OnSelectionSetRemoved?.Invoke(file, selectionSet);
            
            
            // Drops the file key once its last set is gone.
            if (selectionSets.Count == 0)
            {
                _selectionSets.Remove(file);
            }
        }

        public void ClearSelectionSetsOnFile(LDrawFile file)
        {
            if (!_selectionSets.TryGetValue(file, out var selectionSets))
            {
                return;
            }
            
            // Raises one Removed event per set, then removes the whole entry. The sets' brick
            // collections are left as they are.
            foreach (var selectionSet in selectionSets)
            {
                OnSelectionSetRemoved?.Invoke(file, selectionSet);
            }
            
            _selectionSets.Remove(file);
        }

        /// <summary>
        /// For a known file this returns the live list. For an unknown file it returns a new empty
        /// list that is not stored, so adding to it registers nothing.
        /// </summary>
        public List<SelectionSet> GetSelectionSets(LDrawFile file)
        {
            if (!_selectionSets.ContainsKey(file))
            {
                return new List<SelectionSet>();
            }

            return _selectionSets[file];
        }

        public void RenameSelectionSetGroup(SelectionSet selectionSet, string newName)
        {
            if (selectionSet == null)
            {
                throw new ArgumentNullException(nameof(selectionSet));
            }

            if (string.IsNullOrWhiteSpace(newName))
            {
                throw new ArgumentException("Name cannot be empty", nameof(newName));
            }

            selectionSet.Name = newName;

            // If the set belongs to no file, file is null and the Updated event is still raised
            // with it.
            var file = FindFileForSelectionSet(selectionSet);
            OnSelectionSetUpdated?.Invoke(file, selectionSet);
        }

        public void Initialize()
        {
            _signalBus.Subscribe<FileClosedSignal>(OnFileClosed);
        }

        public void Dispose()
        {
            _signalBus.TryUnsubscribe<FileClosedSignal>(OnFileClosed);
        }

        /// <summary>
        /// Matches by FilePath and clears only the first file with that path.
        /// </summary>
        private void OnFileClosed(FileClosedSignal signal)
        {
            LDrawFile file = null;
            foreach (var kvp in _selectionSets)
            {
                if (kvp.Key.FilePath == signal.FilePath)
                {
                    file = kvp.Key;
                    break; 
                }
            }

            if (file != null)
            {
                ClearSelectionSetsOnFile(file);
            }
        }

        
        /// <summary>
        /// Linear search over every file's list. Logs an error and returns null when no list
        /// contains the set.
        /// </summary>
        private LDrawFile FindFileForSelectionSet(SelectionSet selectionSet)
        {
            foreach (var (file, selectionSetList) in _selectionSets)
            {
                if (selectionSetList.Contains(selectionSet))
                {
                    return file;
                }
            }

            Debug.LogError("Selection set " + selectionSet.Name + " does not belong to any LDrawFile");
            return null; 
        }
    }
}

/*
 * Declares a store of named groups of LDraw parts kept per LDraw file. A set is created for a
 * file, then filled, emptied or renamed through the set itself, and removed or cleared through its
 * file. The three events pass both the file and the set, so a listener can tell which file's list
 * changed.
 */
using System;
using System.Collections.Generic;

namespace PartnerTool.LxfmlSupport.SelectionSets
{
    /// <summary>
    /// Named selection sets of bricks, kept per open file.
    /// </summary>
    public interface ISelectionSetsService
    {
        event Action<LDrawFile, SelectionSet> OnSelectionSetAdded;
        event Action<LDrawFile, SelectionSet> OnSelectionSetRemoved;
        event Action<LDrawFile, SelectionSet> OnSelectionSetUpdated;

        /// <summary>
        /// Returns the new set; the per-set methods below take only that set and no file.
        /// </summary>
        SelectionSet CreateSelectionSetGroup(LDrawFile file, string selectionSetName);
        void AddBrickToSelectionSetGroup(SelectionSet selectionSet, LDrawPart brick);
        void AddBricksToSelectionSetGroup(SelectionSet selectionSet, IEnumerable<LDrawPart> bricks);
        void RemoveBrickFromSelectionSetGroup(SelectionSet selectionSet, LDrawPart brick);
        void RemoveBricksFromSelectionSetGroup(SelectionSet selectionSet, IEnumerable<LDrawPart> bricks);
        void RemoveSelectionSetGroup(LDrawFile file, SelectionSet selectionSet);
        void ClearSelectionSetsOnFile(LDrawFile file);
        List<SelectionSet> GetSelectionSets(LDrawFile file);
        void RenameSelectionSetGroup(SelectionSet selectionSet, string newName);
    }
}

/*
 * Cleans up a parsed LXFML document so that each brick stays in at most one root outliner group.
 * It then points each remaining brick at its group and drops root groups left with no bricks.
 * Membership is captured for every brick before any removal, so each choice is made from the
 * original groupings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using UnityEngine;

namespace PartnerTools.LxfmlReader.Runtime
{
    // ReSharper disable once InconsistentNaming
    static class LxfmlProcessor
    {
        public static void Process(this LxfmlDoc doc, bool verbose = true)
        {
            // ToList copies each brick's group list, so removing a brick from a group later does
            // not change these lists while they are being iterated.
            var brickGroups = doc.Bricks.ToDictionary(brick => brick,
                brick => doc.ModelOutlinerRootGroups.Where(group => group.Bricks.Contains(brick)).ToList());
            foreach (var (brick, groups) in brickGroups)
            {
                if (groups.Count <= 1)
                    continue;

                // A group numbered 0 wins outright.
                var bestBrickGroup = groups.FirstOrDefault(group => group.Number == 0);
                if (bestBrickGroup == null)
                {
                    // Otherwise the group whose name occurs least often among this brick's groups
                    // wins, and ties go to the highest Number. For example, groups A#2, A#3 and
                    // B#1 give counts A=2 and B=1, so B is kept.
                    var firstGroupings = groups.GroupBy(group => group.Name)
                        .Select(grouping => (group: grouping.First(), count: grouping.Count())).OrderBy(grouping => grouping.count);
                    var firstCount = firstGroupings.First().count;
                    bestBrickGroup = firstGroupings.Where(grouping => grouping.count == firstCount)
                        .OrderByDescending(grouping => grouping.group.Number).Select(grouping => grouping.group).First();
                }

                foreach (var group in groups.Where(group => group != bestBrickGroup))
                {
                    group.Bricks.Remove(brick);
                }

                if (verbose)
                    Debug.LogWarning(
                        $"Brick {brick.DesignId} (refId {brick.Uuid}) was found in multiple groups, moved into group '{bestBrickGroup.Name}'.");
            }

            foreach (var group in doc.ModelOutlinerRootGroups)
            {
                foreach (var brick in group.Bricks)
                {
                    // This runs after pruning, so each brick points at the one group still holding
                    // it. A brick in no root group keeps its previous Group.
                    brick.Group = group;
                }
            }

            doc.ModelOutlinerRootGroups = doc.ModelOutlinerRootGroups.Where(group => group.Bricks.Count > 0).ToList();
        }
    }
}

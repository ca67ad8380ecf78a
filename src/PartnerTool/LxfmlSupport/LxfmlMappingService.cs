/*
 * Remembers, per LDraw file, which LXFML brick UUID and part UUIDs each converted LDraw part came
 * from. For part IDs that were never mapped, it hands out new, stable GUIDs on request. The maps
 * persist for as long as this service instance does.
 */
using System;
using System.Collections.Generic;

namespace PartnerTool.LxfmlSupport
{
    public class LxfmlMappingService : ILxfmlMappingService
    {
        /// <summary>
        /// Per file: part UID mapped to the UUID of the LXFML brick it came from.
        /// </summary>
        private readonly Dictionary<LDrawFile, IDictionary<string, Guid>> _brickMaps = new Dictionary<LDrawFile, IDictionary<string, Guid>>();
        /// <summary>
        /// Per file: part or sub-brick UID mapped to the LXFML part UUID.
        /// </summary>
        private readonly Dictionary<LDrawFile, IDictionary<string, Guid>> _partMaps = new Dictionary<LDrawFile, IDictionary<string, Guid>>();

        public void MapPartToBrick(LDrawFile file, LDrawPart part, PartnerTools.LxfmlReader.Runtime.DataModels.LxfmlBrick brick)
        {
            EnsureFileMaps(file);

            var brickMapForFile = _brickMaps[file];
            var partMapForFile = _partMaps[file];

            // A multi-part brick is matched to the part's sub bricks by index. Example: 3 LXFML
            // parts and 3 sub bricks give 3 entries; with 2 sub bricks, the method throws.
            if (brick.Parts.Count > 1)
            {
                if (brick.Parts.Count != part.AllSubBricks.Count)
                {
                    throw new Exception("Mismatched mapping count from Lxfml into LDraw, converted LDraw might not be correct");
                }

                for (var i = 0; i < brick.Parts.Count; i++)
                {
                    partMapForFile[part.AllSubBricks[i].UID] = brick.Parts[i].Uuid;
                }
            }
            else
            {
                partMapForFile[part.UID] = brick.Parts[0].Uuid;
            }

            brickMapForFile[part.UID] = brick.Uuid;

        }

        /// <summary>
        /// Returns the stored brick UUID, or creates and stores a new one, so repeated calls for
        /// the same UID give the same value; the result is never null here.
        /// </summary>
        public Guid? GetBrickMapping(LDrawFile file, string uid)
        {
            EnsureFileMaps(file);

            if (_brickMaps[file].TryGetValue(uid, out var mapping))
            {
                return mapping;
            }

            mapping = Guid.NewGuid();
            _brickMaps[file][uid] = mapping;

            return mapping;
        }

        /// <summary>
        /// Same lazy scheme as the brick lookup, applied to the part map.
        /// </summary>
        public Guid? GetPartMapping(LDrawFile file, string uid)
        {
            EnsureFileMaps(file);

            if (_partMaps[file].TryGetValue(uid, out var mapping))
            {
                return mapping;
            }

            mapping = Guid.NewGuid();
            _partMaps[file][uid] = mapping;

            return mapping;
        }

        private void EnsureFileMaps(LDrawFile file)
        {
            if (!_brickMaps.ContainsKey(file))
            {
                _brickMaps[file] = new Dictionary<string, Guid>();
            }

            if (!_partMaps.ContainsKey(file))
            {
                _partMaps[file] = new Dictionary<string, Guid>();
            }
        }
    }
}

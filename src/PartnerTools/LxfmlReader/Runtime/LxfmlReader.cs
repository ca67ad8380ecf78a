/*
 * Turns a loaded LXFML XML document into an LxfmlDoc by checking the root element and its version
 * attributes, then passing the root node to a version-specific reader. A reader supplied by the
 * caller skips version matching. Otherwise the major version is matched against the inclusive
 * ranges in the reader table. Every failure path sets the output to null, returns false and logs
 * an error only when verbose is set.
 */
using System.Linq;
using System.Xml;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using UnityEngine;

namespace PartnerTools.LxfmlReader.Runtime
{
    public static class LxfmlReader
    {
        /// <summary>
        /// The major-version ranges are inclusive. A last of -1 covers every version above the
        /// highest listed last, and a first of -1 would cover every version below the lowest listed
        /// first.
        /// </summary>
        private static readonly (int first, int last, ILxfmlReader reader)[] readersMap =
        {
            (5, 7, new LxfmlReaderV6()),
            (8, -1, new LxfmlReaderV8()),
        };

        [System.Obsolete("Use TryRead instead.")]
        public static bool ReadLxfml(XmlDocument lxfmlDoc, ref LxfmlDoc lxfml, bool verbose = true)
        {
            // On failure the ref argument keeps its previous value instead of being set to null.
            if (TryRead(lxfmlDoc, out var newLxfml, verbose: verbose))
            {
                lxfml = newLxfml;
                return true;
            }

            return false;
        }

        public static bool TryRead(XmlDocument lxfmlDoc, out LxfmlDoc lxfml, ILxfmlReader customReader = null, bool verbose = true)
        {
            if (lxfmlDoc is null)
            {
                if (verbose)
                    Debug.LogError("lxfmlDoc is NULL!");
                lxfml = null;
                return false;
            }

            var rootLxfmlNode = lxfmlDoc?.SelectSingleNode("LXFML");
            if (rootLxfmlNode is null)
            {
                if (verbose)
                    Debug.LogError("Missing LXFML root node!");
                lxfml = null;
                return false;
            }

            // Major and minor versions are required, and a missing attribute yields a null value
            // that TryParse rejects.
            if (!int.TryParse(rootLxfmlNode.Attributes["versionMajor"]?.Value, out var versionMajor) ||
                !int.TryParse(rootLxfmlNode.Attributes["versionMinor"]?.Value, out var versionMinor))
            {
                if (verbose)
                    Debug.LogError("Failed to get version information!");
                lxfml = null;
                return false;
            }

            // The patch version is optional: when it is missing or unparsable, TryParse leaves it
            // at 0.
            int.TryParse(rootLxfmlNode.Attributes["versionPatch"]?.Value, out var versionPatch);

            var reader = customReader;
            if (reader is null)
            {
                // With the table as shown, maxLast is 7 and minFirst is 5.
                var maxLast = readersMap.Where(map => map.last != -1).Max(map => map.last);
                var minFirst = readersMap.Where(map => map.first != -1).Min(map => map.first);

                foreach (var map in readersMap)
                {
                    // For example, major 9 falls outside 5 to 7 and then matches the open-ended
                    // entry because 9 is greater than 7. Major 4 matches nothing, since no entry
                    // has a first of -1, so it falls through to the error below.
                    if (versionMajor == map.first || versionMajor == map.last ||
                        (versionMajor > map.first && versionMajor < map.last) || (versionMajor < minFirst && map.first == -1) ||
                        (versionMajor > maxLast && map.last == -1))
                    {
                        reader = map.reader;
                        break;
                    }
                }
            }

            if (reader is not null)
            {
                // The chosen reader receives all three version parts and sets the output itself.
                return reader.TryRead(versionMajor, versionMinor, versionPatch, rootLxfmlNode, out lxfml, verbose);
            }

            if (verbose)
                Debug.LogError($"No reader available for LXFML version {versionMajor}.{versionMinor}.{versionPatch}");
            lxfml = null;
            return false;
        }
    }
}

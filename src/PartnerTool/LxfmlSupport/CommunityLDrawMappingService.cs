/*
 * Loads a JSON table that links LXFML design ids to LDraw part filenames, and answers lookups in
 * both directions along with per-part transformation, decoration and materials values. The
 * constructor loads the table at once. Initialize subscribes to a new-parts signal that reloads
 * it, and Dispose unsubscribes. Load picks the newest mapping file, clears every dictionary, and
 * sorts the entries by UpdateDateTime so that later entries overwrite earlier ones on shared keys.
 * It then hands each entry to a loader chosen by its type. The reverse lookups are keyed by LDraw
 * id plus an optional color code, with a null-color key as the fallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Signals;
using UnityEngine;
using Zenject;

namespace PartnerTool.LxfmlSupport
{
    public class CommunityLDrawMappingService : ICommunityLDrawMappingService, IInitializable, IDisposable
    {
        /// <summary>
        /// One JSON record; Load uses Type to choose the loader, and records of any other type are
        /// ignored.
        /// </summary>
        private class LDrawEntry
        {
            [JsonProperty("uuid")]
            public string Uuid { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("ldraw")]
            public LDrawInfo Ldraw { get; set; }

            [JsonProperty("ldd")]
            public LddInfo Ldd { get; set; }

            [JsonProperty("rotation")]
            public RotationInfo Rotation { get; set; }
            
            [JsonProperty("translation")]
            public TranslationInfo Translation { get; set; }

            /// <summary>
            /// Kept as a string; a missing or unparsable value sorts as DateTime.MinValue, so such
            /// entries load first and dated entries with the same keys overwrite them.
            /// </summary>
            [JsonProperty("UpdateDateTime")]
            public string UpdateDateTime { get; set; }
        }

        private class LDrawInfo
        {
            [JsonProperty("filename")]
            public string Filename { get; set; }

            [JsonProperty("colors")]
            public List<int> Colors { get; set; }
        }

        private class LddInfo
        {
            /// <summary>
            /// Declared as object because the JSON may hold a number or a string; every loader
            /// calls ToString on it, so each handled entry needs a designId.
            /// </summary>
            [JsonProperty("designId")]
            public object DesignId { get; set; }

            /// <summary>
            /// A comma-separated decoration list, read by ParseDecorationInfo into a dictionary
            /// key.
            /// </summary>
            [JsonProperty("decoId")]
            public object DecoId { get; set; }

            [JsonProperty("materials")]
            public string Materials { get; set; }

            [JsonProperty("subparts")]
            public List<SubpartInfo> Subparts { get; set; }
        }

        private class SubpartInfo
        {
            [JsonProperty("designId")]
            public object DesignId { get; set; }
        }

        private class RotationInfo
        {
            [JsonProperty("unit")]
            public string Unit { get; set; }

            [JsonProperty("x")]
            public float X { get; set; }

            [JsonProperty("y")]
            public float Y { get; set; }

            [JsonProperty("z")]
            public float Z { get; set; }
        }

        private class TranslationInfo
        {
            [JsonProperty("unit")]
            public string Unit { get; set; }

            [JsonProperty("x")]
            public float X { get; set; }

            [JsonProperty("y")]
            public float Y { get; set; }

            [JsonProperty("z")]
            public float Z { get; set; }
        }

        private struct SingleDecorationInfo
        {
            public string ImageId;
            public string SurfaceName;
        }

        /// <summary>
        /// Used inside a dictionary key, so two decoration lists match only if their image ids and
        /// surface names agree position by position; ParseDecorationInfo sorts the array so that
        /// input order does not matter.
        /// </summary>
        private struct DecorationInfo
        {
            public SingleDecorationInfo[] Decorations;

            public override bool Equals(object obj)
            {
                if (obj is not DecorationInfo other) return false;

                return Equals(other);
            }

            private bool Equals(DecorationInfo other)
            {
                if (Decorations.Length != other.Decorations.Length) return false;

                for (var i = 0; i < Decorations.Length; i++)
                {
                    if (Decorations[i].ImageId != other.Decorations[i].ImageId || Decorations[i].SurfaceName != other.Decorations[i].SurfaceName)
                        return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                // StructuralEqualityComparer hashes the array element by element, so arrays with
                // equal elements give equal hashes, as Equals requires.
                return HashCode.Combine(StructuralComparisons.StructuralEqualityComparer.GetHashCode(Decorations));
            }
        }

        private readonly IFileSystemService _fileSystemService;
        private readonly StudioPathInfoManager _studioPathInfoManager;
        private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
        private readonly SignalBus _signalBus;
        
        /// <summary>
        /// The leading slash lets this be appended straight to ApplicationDataDirectory;
        /// GetUpToDatedMappingFilePath strips it with Path.GetFileName before combining with update
        /// folders.
        /// </summary>
        private readonly string _ldrawMappingFileName = "/ldraw_lxfml_mapping.json";
        
        /// <summary>
        /// Filled only by assembly and transformation entries; decorated variants are found through
        /// _decorationInfoToLDrawId instead.
        /// </summary>
        private readonly Dictionary<string, string> _lxfmlIdToLDrawId = new();
        /// <summary>
        /// Each LDraw id gets an (id, null) entry plus one entry per listed color; the lookup
        /// methods try the color key first and then the null key. The transformation, decoration
        /// and materials maps below follow the same layout.
        /// </summary>
        private readonly Dictionary<(string ldrawId, int? colorCode), string> _ldrawColorKeyToLxfmlId = new();
        private readonly Dictionary<(string ldrawId, int? colorCode), Matrix4x4> _ldrawIdToTransformation = new();
        private readonly Dictionary<(string ldrawId, int? colorCode), string> _ldrawIdToLxfmlDecoration = new();
        private readonly Dictionary<(string lxfmlId, DecorationInfo decoration), string> _decorationInfoToLDrawId = new();
        private readonly Dictionary<(string ldrawId, int? colorCode), string> _ldrawIdToMaterials = new();
        /// <summary>
        /// A later entry replaces the whole set; assembly entries write it only for non-empty color
        /// lists, while the other loaders write it for any non-null list.
        /// </summary>
        private readonly Dictionary<string, HashSet<int>> _ldrawIdToColors = new();

        /// <summary>
        /// The two optional dependencies may be null, in which case update folders are not searched
        /// and the table is never reloaded.
        /// </summary>
        public CommunityLDrawMappingService(IFileSystemService fileSystemService, StudioPathInfoManager studioPathInfoManager, 
            INewPartsUpdatePathList newPartsUpdatePathList = null, SignalBus signalBus = null)
        {
            _fileSystemService = fileSystemService;
            _studioPathInfoManager = studioPathInfoManager;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _signalBus = signalBus;
            
            // Runs after every field is assigned, because Load reads _newPartsUpdatePathList and
            // _fileSystemService through GetUpToDatedMappingFilePath.
            Load(fileSystemService, studioPathInfoManager);
        }

        public void Initialize()
        {
            _signalBus?.Subscribe<NewPartsDownloadedSignal>(HandleNewPartsDownloadedSignal);
        }

        public void Dispose()
        {
            _signalBus?.TryUnsubscribe<NewPartsDownloadedSignal>(HandleNewPartsDownloadedSignal);
        }

        /// <summary>
        /// Rebuilds all maps from whichever mapping file is newest now that new parts have arrived.
        /// </summary>
        private void HandleNewPartsDownloadedSignal()
        {
            Load(_fileSystemService, _studioPathInfoManager);
        }

        /// <summary>
        /// Returns the plain mapping, or null for an unknown id, unless a decoration string is
        /// given and matches a decoration entry for this design id. The string is parsed as it was
        /// at load, so "b,a:top" and "a:top,b" find the same entry.
        /// </summary>
        public string LxfmlToLDrawId(string lxfmlDesignId, string decoration = null)
        {
            _lxfmlIdToLDrawId.TryGetValue(lxfmlDesignId, out var id);

            if (string.IsNullOrEmpty(decoration)) return id;
            
            var decorationInfo = ParseDecorationInfo(decoration);
            
            if (!_decorationInfoToLDrawId.TryGetValue((lxfmlDesignId, decorationInfo), out var decoId))
                return id;

            return decoId;
        }

        /// <summary>
        /// For example, with colors [4, 15] registered, ("3001.dat", 4) hits the color key, while
        /// ("3001.dat", 99) falls back to the (id, null) key and finally to null.
        /// </summary>
        public string LDrawIdToLxfml(string ldrawId, int? colorCode = null)
        {
            if (colorCode.HasValue && _ldrawColorKeyToLxfmlId.TryGetValue((ldrawId, colorCode.Value), out var colorMapping))
                return colorMapping;
            if (_ldrawColorKeyToLxfmlId.TryGetValue((ldrawId, null), out var baseMapping))
                return baseMapping;
            return null;
        }

        /// <summary>
        /// Ids with no transformation entry get the identity matrix, so callers can always apply
        /// the result.
        /// </summary>
        public Matrix4x4 GetLDrawToLxfmlTransformation(string ldrawId, int? colorCode = null)
        {
            if (colorCode.HasValue && _ldrawIdToTransformation.TryGetValue((ldrawId, colorCode.Value), out var transformation))
                return transformation;
            return _ldrawIdToTransformation.TryGetValue((ldrawId, null), out var baseTransformation) ? baseTransformation : Matrix4x4.identity;
        }
        
        public string GetLxfmlDecoration(string ldrawId, int? colorCode = null)
        {
            if (colorCode.HasValue && _ldrawIdToLxfmlDecoration.TryGetValue((ldrawId, colorCode.Value), out var colorDecoration))
                return colorDecoration;
            return _ldrawIdToLxfmlDecoration.TryGetValue((ldrawId, null), out var baseDecoration) ? baseDecoration : null;
        }
        
        public string GetLxfmlMaterials(string ldrawId, int? colorCode = null)
        {
            if (colorCode.HasValue && _ldrawIdToMaterials.TryGetValue((ldrawId, colorCode.Value), out var colorMaterials))
                return colorMaterials;
            return _ldrawIdToMaterials.TryGetValue((ldrawId, null), out var baseMaterials) ? baseMaterials : null;
        }

        /// <summary>
        /// Starts from the application data copy; each update subfolder holding a file of the same
        /// name replaces the candidate, so the last such folder in GetSortedNewPartsSubFolders
        /// order wins.
        /// </summary>
        private string GetUpToDatedMappingFilePath(StudioPathInfoManager studioPathInfoManager)
        {
            var mappingFile = studioPathInfoManager.ApplicationDataDirectory + _ldrawMappingFileName;
            
            if (_newPartsUpdatePathList?.HasUpdatesDirectory is true)
            {
                var mappingFileName = Path.GetFileName(_ldrawMappingFileName);

                foreach (var updateFolder in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
                {
                    var possibleNewMappingFile = Path.Combine(updateFolder, mappingFileName);
                    if (_fileSystemService.FileExists(possibleNewMappingFile))
                    {
                        mappingFile = possibleNewMappingFile;
                    }
                }
            }
            
            return mappingFile;
        }

        private void Load(IFileSystemService fileSystemService, StudioPathInfoManager studioPathInfoManager)
        {
            var jsonFilePath = GetUpToDatedMappingFilePath(studioPathInfoManager);

            // Cleared before reading, so if the read throws or the JSON yields null, the service
            // is left with empty maps rather than stale ones.
            _lxfmlIdToLDrawId.Clear();
            _ldrawIdToTransformation.Clear();
            _ldrawIdToLxfmlDecoration.Clear();
            _ldrawColorKeyToLxfmlId.Clear();
            _decorationInfoToLDrawId.Clear();
            _ldrawIdToMaterials.Clear();
            _ldrawIdToColors.Clear();

            string jsonContent;
            using (var stream = fileSystemService.GetFileStream(jsonFilePath))
            using (var reader = new StreamReader(stream))
            {
                jsonContent = reader.ReadToEnd();
            }
            
            // A JSON document holding the literal null deserializes to null here, which is
            // reported and leaves the maps empty.
            var entries = JsonConvert.DeserializeObject<List<LDrawEntry>>(jsonContent);

            if (entries == null)
            {
                Debug.LogError($"Failed to load LDraw mapping JSON file");
                return;
            }
            
            // OrderBy is stable, so entries with equal or unparsable dates keep their file order;
            // because the loaders assign through the indexer, the entry that comes last wins each
            // key.
            entries = entries!.OrderBy(e => 
                DateTime.TryParse(e.UpdateDateTime, out var dt) ? dt : DateTime.MinValue).ToList();

            foreach (var entry in entries)
            {
                if (entry.Type == "transformation")
                {
                    LoadTransformationEntry(entry);
                }
                else if (entry.Type == "decoration")
                {
                    LoadDecorationEntry(entry);
                }
                else if (entry.Type == "assembly")
                {
                    LoadAssemblyEntry(entry);
                }
            }
        }
        
        /// <summary>
        /// Registers the forward and reverse id mapping, the color set, and materials when present.
        /// </summary>
        private void LoadAssemblyEntry(LDrawEntry entry)
        {
            var lxfmlId = entry.Ldd.DesignId.ToString();
            var ldrawId = entry.Ldraw.Filename;

            _lxfmlIdToLDrawId[lxfmlId] = ldrawId;
            RegisterLDrawColorMapping(lxfmlId, ldrawId, entry.Ldraw.Colors);

            if (entry.Ldraw.Colors is { Count: > 0 })
                _ldrawIdToColors[ldrawId] = new HashSet<int>(entry.Ldraw.Colors);

            if (!string.IsNullOrEmpty(entry.Ldd.Materials))
                RegisterColorKeyedString(_ldrawIdToMaterials, ldrawId, entry.Ldraw.Colors, entry.Ldd.Materials);
        }
        
        /// <summary>
        /// Leaves _lxfmlIdToLDrawId untouched, so the undecorated design id keeps its assembly or
        /// transformation target. The reverse color mapping is registered before the decoId check,
        /// so entries with no decoration still take part in reverse lookups.
        /// </summary>
        private void LoadDecorationEntry(LDrawEntry entry)
        {
            var lxfmlId = entry.Ldd.DesignId.ToString();
            var ldrawId = entry.Ldraw.Filename;
            
            RegisterLDrawColorMapping(lxfmlId, ldrawId, entry.Ldraw.Colors);
            
            if (entry.Ldraw.Colors is not null)
                _ldrawIdToColors[ldrawId] = new HashSet<int>(entry.Ldraw.Colors);

            var decoValue = entry.Ldd.DecoId?.ToString();
            // Returning here also skips the entry's materials, so a decoration entry without a
            // decoId never sets materials.
            if (string.IsNullOrEmpty(decoValue)) return;
            
            RegisterColorKeyedString(_ldrawIdToLxfmlDecoration, ldrawId, entry.Ldraw.Colors, decoValue);

            var decorationInfo = ParseDecorationInfo(decoValue);
            
            _decorationInfoToLDrawId[(lxfmlId, decorationInfo)] = ldrawId;
            if (!string.IsNullOrEmpty(entry.Ldd.Materials))
                RegisterColorKeyedString(_ldrawIdToMaterials, ldrawId, entry.Ldraw.Colors, entry.Ldd.Materials);
        }

        /// <summary>
        /// Splits on ',' for each decoration and on ':' for image and surface, and drops anything
        /// after ';' in the image part. For example, "45:back,123;x:front" gives {123, front} and
        /// {45, back} after the ordinal sort, since '1' sorts before '4'. A part with no ':' gets
        /// an empty surface name.
        /// </summary>
        private DecorationInfo ParseDecorationInfo(string decorationValue)
        {
            var images = decorationValue
                .Split(',')
                .Select(part =>
                {
                    var strings = part.Split(':');
                    return new SingleDecorationInfo
                    {
                        ImageId = strings[0].Split(';')[0],
                        SurfaceName = strings.Length > 1 ? strings[1] : string.Empty
                    };
                })
                .ToArray();
            
            Array.Sort(images, (x, y) => string.Compare(x.ImageId, y.ImageId, StringComparison.Ordinal));

            return new DecorationInfo
            {
                Decorations = images
            };
        }
        
        /// <summary>
        /// Registers the mappings like an assembly entry, then stores an LDraw-to-LXFML matrix
        /// under the null key and under each listed color.
        /// </summary>
        private void LoadTransformationEntry(LDrawEntry entry)
        {
            var lxfmlId = entry.Ldd.DesignId.ToString();
            var ldrawId = entry.Ldraw.Filename;

            _lxfmlIdToLDrawId[lxfmlId] = ldrawId;
            RegisterLDrawColorMapping(lxfmlId, ldrawId, entry.Ldraw.Colors);

            if (entry.Ldraw.Colors is not null)
                _ldrawIdToColors[ldrawId] = new HashSet<int>(entry.Ldraw.Colors);

            if (!string.IsNullOrEmpty(entry.Ldd.Materials))
                RegisterColorKeyedString(_ldrawIdToMaterials, ldrawId, entry.Ldraw.Colors, entry.Ldd.Materials);

            // Both translation and rotation are needed; if either is missing, the identity is
            // stored so that lookups still resolve to an explicit entry.
            if (entry.Translation == null || entry.Rotation == null)
            {
                _ldrawIdToTransformation[(ldrawId, null)] = Matrix4x4.identity;
                if (entry.Ldraw.Colors is not null)
                {
                    foreach (var color in entry.Ldraw.Colors)
                        _ldrawIdToTransformation[(ldrawId, color)] = Matrix4x4.identity;
                }
                return;
            }

            float tx = entry.Translation.X;
            float ty = entry.Translation.Y;
            float tz = entry.Translation.Z;
            // Translations are stored in centimetres: 8 mm becomes 0.8 and 20 ldu becomes 0.8. A
            // missing unit means cm, and an unrecognised unit is left unscaled, like cm.
            var translationUnit = entry.Translation.Unit?.ToLower() ?? "cm";
            
            switch (translationUnit)
            {
                case "mm":
                    tx *= 0.1f; ty *= 0.1f; tz *= 0.1f;
                    break;
                case "ldu":
                    tx *= 0.04f; ty *= 0.04f; tz *= 0.04f;
                    break;
                case "cm":
                    break;
            }
            
            var translation = new Vector3(tx, ty, tz);

            float rx = entry.Rotation.X;
            float ry = entry.Rotation.Y;
            float rz = entry.Rotation.Z;
            // Quaternion.Euler takes degrees, so radians are converted: 1.5708 rad becomes about
            // 90. A missing unit, or any unit other than degree or deg, is treated as radians.
            var rotationUnit = entry.Rotation.Unit?.ToLower() ?? "radian";
            
            switch (rotationUnit)
            {
                case "degree": case "deg": break;
                case "radian": case "rad": default:
                    rx *= Mathf.Rad2Deg; ry *= Mathf.Rad2Deg; rz *= Mathf.Rad2Deg;
                    break;
            }
            
            // Unity applies Euler angles around z, then x, then y, so the JSON angles are read in
            // that order.
            var rotation = Quaternion.Euler(rx, ry, rz);

            // Unit scale; the same matrix is shared by the null key and every color key.
            var ldrawToLxfmlMatrix = Matrix4x4.TRS(translation, rotation, Vector3.one);
            _ldrawIdToTransformation[(ldrawId, null)] = ldrawToLxfmlMatrix;
            if (entry.Ldraw.Colors is not null)
            {
                foreach (var color in entry.Ldraw.Colors)
                    _ldrawIdToTransformation[(ldrawId, color)] = ldrawToLxfmlMatrix;
            }
        }
        
        /// <summary>
        /// The null key is overwritten unconditionally, so when several entries share an LDraw
        /// filename, the last one in load order sets the fallback design id.
        /// </summary>
        private void RegisterLDrawColorMapping(string lxfmlId, string ldrawId, List<int> colors)
        {
            _ldrawColorKeyToLxfmlId[(ldrawId, null)] = lxfmlId;
            if (colors is null || colors.Count == 0) return;
            foreach (var color in colors)
                _ldrawColorKeyToLxfmlId[(ldrawId, color)] = lxfmlId;
        }

        /// <summary>
        /// Writes the value under the null key and under each listed color; used for the materials
        /// and decoration maps, which key tuples the same way as the reverse id map.
        /// </summary>
        private static void RegisterColorKeyedString(Dictionary<(string, int?), string> dict, string ldrawId, List<int> colors, string value)
        {
            dict[(ldrawId, null)] = value;
            if (colors is null || colors.Count == 0) return;
            foreach (var color in colors)
                dict[(ldrawId, color)] = value;
        }
    }
}

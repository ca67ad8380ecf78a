/*
 * Builds a comma- or tab-separated parts list for a model and writes it through the file system
 * service. WriteAsync flattens the model into parts with the part-out service and counts them in
 * groups. It then sorts the counted parts by name and writes one row per group under a fixed
 * header, followed by a blank row and two total rows. For PriviNex items, GetPriviNexPartData
 * supplies the element id and weight from the part info service, falling back to the meta info
 * service. Nothing is written when no file is loaded, and a failed write is logged instead of
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Script.Services.WantedLists;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.DataModel.Info;
using UnityEngine;

namespace Script.Services
{
    public class PartsListWriter : IPartsListWriter
    {
        /// <summary>
        /// Used under the default user home directory when WriteAsync is given no path.
        /// </summary>
        private const string k_DefaultFileName = "Untitled.csv";

        private readonly StudioPathInfoManager _studioPathInfoManager;
        private readonly IPartInfoService _partInfoService;
        private readonly ILoadedFileService _loadedFileService;
        private readonly IPartOutService _partOutService;
        private readonly IBrickMetaInfoService _brickMetaInfoService;
        private readonly IFileSystemService _fileSystemService;

        public PartsListWriter(StudioPathInfoManager studioPathInfoManager, IPartInfoService partInfoService,
            ILoadedFileService loadedFileService, IPartOutService partOutService, IBrickMetaInfoService brickMetaInfoService, IFileSystemService fileSystemService)
        {
            _studioPathInfoManager = studioPathInfoManager;
            _partInfoService = partInfoService;
            _loadedFileService = loadedFileService;
            _partOutService = partOutService;
            _brickMetaInfoService = brickMetaInfoService;
            _fileSystemService = fileSystemService;
        }

        /// <summary>
        /// Its length also sets the width of every data row and the padding of the total rows, so
        /// the ten slots filled in WriteAsync must stay in step with these ten names.
        /// </summary>
        private static readonly string[] s_HeaderNames = new[]
        {
            "BLItemNo", "ElementId", "LdrawId", "PartName", "BLColorId", "LDrawColorId", "ColorName", "ColorCategory", "Qty", "Weight",
        };

        /// <summary>
        /// A null targetModel means the active model of the loaded file.
        /// </summary>
        public async Cysharp.Threading.Tasks.UniTask WriteAsync(string newFilePath, LDrawModel targetModel = null)
        {
            if (_loadedFileService.LoadedFile == null) { return; }

            if (newFilePath == null)
            {
                newFilePath = System.IO.Path.Combine(_studioPathInfoManager.DefaultUserHomeDirectory, k_DefaultFileName);
            }

            // Any other extension gets .csv appended, so "parts.txt" becomes "parts.txt.csv".
            if (!newFilePath.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) &&
                !newFilePath.EndsWith(".tsv", StringComparison.OrdinalIgnoreCase))
            {
                newFilePath += ".csv";
            }

            // The delimiter follows the final extension: tab for .tsv and comma for everything
            // else.
            var delimiter = newFilePath.EndsWith(".tsv", StringComparison.OrdinalIgnoreCase) ? "\t" : ",";
            if (targetModel == null)
            {
                targetModel = _loadedFileService.LoadedFile.ActiveModel;
            }

            // Get Parts
            var collectedParts = new List<LDrawPart>();
            // FlattenModel expands user-level submodels into their leaf parts.
            // ConvertToPartQtyDictionary then stores each group's count under the first part seen
            // for that group, so only those representative parts are keys of partToQuantity.
            _partOutService.FlattenModel(targetModel, collectedParts);
            var partToQuantity = new Dictionary<LDrawPart, int>();
            _partOutService.ConvertToPartQtyDictionary(collectedParts, partToQuantity);

            // Duplicates are removed by LDrawPart equality. The Where filter in the loop then
            // keeps only the parts that represent a counted group, so each group yields exactly
            // one row.
            var uniqueParts = new List<LDrawPart>(new HashSet<LDrawPart>(collectedParts));
            uniqueParts.Sort((x, y) => string.Compare(x.PartName, y.PartName));
            var fileContents = new StringBuilder();

            // column names
            fileContents.AppendLine(string.Join(delimiter, s_HeaderNames));

            var totalWeight = 0f;
            var missingWeight = false;
            var totalQuantity = 0;
            // One array is reused for every row, and each of its slots is overwritten before the
            // row is joined.
            var line = new string[s_HeaderNames.Length];
            foreach (var uniquePart in uniqueParts.Where(part => partToQuantity.ContainsKey(part)))
            {
                var qty = partToQuantity[uniquePart];
                var blItemNo = "";
                var elementId = "";
                string description;
                var weight = "";
                var ldrawId = "";

                if (uniquePart.Model.IsBLItem)
                {
                    blItemNo = uniquePart.Model.ModelName;
                    // The PriviNex color id goes into the Weight slot, which is written to column
                    // 4, headed BLColorId.
                    weight = uniquePart.LDrawColor.BLColorID.ToString();
                    var isCommaDelimited = delimiter == ",";
                    GetPriviNexPartData(uniquePart, isCommaDelimited, out elementId, out description, out var partWeight);
                    // A weight of zero, or one that could not be parsed, leaves its column empty
                    // and marks the total weight as incomplete.
                    if (partWeight > 0)
                    {
                        // Totals count only PriviNex items; a part with weight 2.5 and qty 4 adds
                        // 10 to the total weight.
                        totalWeight += partWeight * qty;
                        ldrawId = partWeight.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        missingWeight = true;
                    }

                    totalQuantity += qty;
                }
                else
                {
                    description = uniquePart.Model.Description;
                    // Quotes are added only for comma output when the description contains a
                    // comma; tab output is left unchanged.
                    if (delimiter == "," && description != null && description.Contains(","))
                    {
                        description = "\"" + description + "\"";
                    }
                    // Items that are not PriviNex items add nothing to the totals and always mark
                    // the weight as incomplete.
                    missingWeight = true;
                }

                // fill in and write out other lines
                line[0] = blItemNo;
                line[1] = elementId;
                line[2] = uniquePart.Model.OriginalFilenameIfExist;
                line[3] = description;
                line[4] = weight;
                line[5] = uniquePart.ColorCode.ToString();
                line[6] = uniquePart.LDrawColor.ColorName;
                line[7] = uniquePart.LDrawColor.CategoryName;
                line[8] = qty.ToString();
                line[9] = ldrawId;
                fileContents.AppendLine(string.Join(delimiter, line));
            }

            // Joining an array of nulls produces only delimiters, which gives an empty separator
            // row with ten columns.
            fileContents.AppendLine(string.Join(delimiter, new string[s_HeaderNames.Length]));
            // The two labels plus eight more delimiters pad this row to the header's ten columns.
            fileContents.Append(string.Join(delimiter, new[] {"Total qty", "Total Weight"}));
            WriteRepeat(fileContents, delimiter, s_HeaderNames.Length - 2);
            fileContents.AppendLine();
            // The total weight is written in invariant culture and gets " +a" when any row lacked
            // a weight, for example "10 +a".
            fileContents.AppendLine(string.Join(delimiter, new[]
            {
                totalQuantity.ToString(), totalWeight.ToString(System.Globalization.CultureInfo.InvariantCulture) + (missingWeight ? " +a" : ""),
            }));
            WriteRepeat(fileContents, delimiter, s_HeaderNames.Length - 2);
            fileContents.AppendLine();

            try
            {
                // The write cannot be cancelled, and any exception is logged so the method still
                // completes normally.
                await _fileSystemService.WriteAllTextAsync(newFilePath, fileContents.ToString(), CancellationToken.None);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Looks up the element id, weight and description for a PriviNex part, falling back to
        /// the meta service's weight when there is no part and color entry.
        /// </summary>
        private void GetPriviNexPartData(LDrawPart part, bool commaDelimited, out string elementId,
            out string description, out float weight)
        {
            // When there is no entry for this model name and PriviNex color, a PartColorInfo is
            // built that holds only the meta service's weight as invariant text.
            if (!_partInfoService.TryGetPartColorInfo(part.Model.ModelName, part.LDrawColor.BLColorID, out var info))
            {
                var retrievedWeight = _brickMetaInfoService.GetWeight(part.Model.ModelName);
                info = new PartColorInfo()
                {
                    Weight = retrievedWeight.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "",
                };
            }

            weight = 0;
            // Parsing with invariant culture matches the text produced above. A null or unparsable
            // weight leaves 0, which WriteAsync treats as missing.
            if (info.Weight != null && float.TryParse(info.Weight, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var resultWeight))
            {
                weight = resultWeight;
            }

            elementId = info.ElementId;
            description = part.Model.Description;
            if (commaDelimited && description.Contains(","))
            {
                description = "\"" + description + " \"";
            }
        }

        /// <summary>
        /// Appends the delimiter the given number of times; zero or a negative count appends
        /// nothing.
        /// </summary>
        private static void WriteRepeat(StringBuilder sb, string delimiter, int times)
        {
            for (var i = 0; i < times; i++)
            {
                sb.Append(delimiter);
            }
        }
    }
}

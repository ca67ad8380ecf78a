/*
 * Reads one LDraw model from a line buffer that other readers share. The buffer is passed by ref,
 * and each line is peeked before it is consumed. A header pass consumes meta lines and rewinds the
 * first line it does not recognize, so the content pass then starts on that line. The content pass
 * hands the buffer to the step reader until the model's end line or the next model's start line.
 * Names are then normalized and may be replaced by an item number from part-info lookup, and
 * texture comments are gathered into an atlas.
 */
namespace Services.LDraw.Reader
{
    using System;
    using System.Linq;
    using Script.LDrawFiles;
    using Studio.Application.Services;
    using Studio.Application.Utility;
    using Studio.Common;
    using UnityEngine;

    public class LDrawModelReader : ILDrawModelReader
    {
        private readonly ILDrawStepReader _stepReader;
        private readonly IPartInfoService _partInfoService;

        public LDrawModelReader(ILDrawStepReader stepReader, IPartInfoService partInfoService)
        {
            _stepReader = stepReader;
            _partInfoService = partInfoService;

            // Assigns this instance to the static ILDrawModelReader.Instance, so the reader
            // constructed most recently replaces any earlier one.
            ILDrawModelReader.Instance = this;
        }

        /// <summary>
        /// FileName is set only when a name is given. An MPD start line met by the header pass can
        /// still overwrite it.
        /// </summary>
        public LDrawModel Read(ref BufferedReadingState state, string fileName = null, LDrawModelReadOptions options = default)
        {
            var model = new LDrawModel { useLOD1 = options.UseLOD1 };
            if (!string.IsNullOrEmpty(fileName))
            {
                model.FileName = fileName;
            }
            ReadInto(model, ref state, options);
            return model;
        }

        /// <summary>
        /// The header must be read first, because ReadHeader rewinds the first line that is not
        /// part of the header and ReadContents starts on that line.
        /// </summary>
        public void ReadInto(LDrawModel model, ref BufferedReadingState state, LDrawModelReadOptions options = default)
        {
            ReadHeader(model, ref state);
            ReadContents(model, ref state, options);
        }

        /// <summary>
        /// Peeks the first line and, if it is an MPD model start, takes its name as FileName. The
        /// next 0 meta line that is not STEP is then taken whole as Description, because the empty
        /// key matches any such line, even a Name: line. A line is consumed only when it matches.
        /// </summary>
        private void TryReadInitialLines(LDrawModel model, ref BufferedReadingState state)
        {
            if (!state.TryPeekLine(out var line)) return;
            var lineSpan = line.AsSpan().Trim();

            if (LDrawLineParsingTool.LineIsMPDModelStart(lineSpan, out var modelNameRange))
            {
                model.FileName = lineSpan[modelNameRange].ToString();
                state.TryReadLine(out _);
            }

            if (!state.TryPeekLine(out line)) return;
            var fileDescriptionSpan = line.AsSpan().Trim();

            if (TryGetHeaderValueRangeForKey(fileDescriptionSpan, "", out var fileDescriptionValueRange))
            {
                model.Description = fileDescriptionSpan[fileDescriptionValueRange].ToString();
                state.TryReadLine(out _);
            }
        }

        /// <summary>
        /// The key checks run in order, and the first match fills its field and moves on to the
        /// next line. An exception is logged as a warning, and the normalization after the loop
        /// still runs on whatever was read.
        /// </summary>
        public void ReadHeader(LDrawModel model, ref BufferedReadingState state)
        {
            try
            {
                TryReadInitialLines(model, ref state);
                while (state.TryReadLine(out var line))
                {
                    var lineSpan = line.AsSpan().Trim();
                    if (TryGetHeaderValueRangeForKey(lineSpan, "Name:", out var modelNameValueRange))
                    {
                        model.ModelName = lineSpan[modelNameValueRange].ToString();
                        // The lowercased name with ".dat" removed; for example "Parts\3001.DAT"
                        // becomes "parts\3001".
                        model.ModelNameWOExt = model.ModelName.ToLower().Replace(".dat", "");
                        continue;
                    }

                    if (TryGetHeaderValueRangeForKey(lineSpan, "Author:", out var authorValueRange))
                    {
                        model.Author = lineSpan[authorValueRange].ToString();
                        continue;
                    }

                    if (TryGetHeaderValueRangeForKey(lineSpan, "FlexibleBrick:", out var flexibleTargetRange))
                    {
                        model.OriginalFilename = lineSpan[flexibleTargetRange].ToString();
                        // PartInfo is looked up with OriginalFilename exactly as written in the
                        // file.
                        model.PartInfo = _partInfoService.GetFirstMappingInfoFromLDraw(model.OriginalFilename);
                        continue;
                    }

                    // Here the key has no colon and is a flag; any value after it is ignored.
                    if (TryGetHeaderValueRangeForKey(lineSpan, "ModelForGeneratedMesh", out _))
                    {
                        model.IsModelForGeneratedMesh = true;
                        continue;
                    }

                    if (TryGetHeaderValueRangeForKey(lineSpan, "FlexibleBrickControlPoint", out var controlPointRange))
                    {
                        // The list is created on the first control-point line, and each later line
                        // appends one point in file order.
                        model.ControlPointPositionForFlexiblePart ??= new();
                        model.ControlPointPositionForFlexiblePart.Add(Vector3Utility.parstString(lineSpan[controlPointRange].ToString()));
                        continue;
                    }

                    if (TryGetHeaderValueRangeForKey(lineSpan, "FlexibleBrickLockedControlPoint", out var lockedControlPointRange))
                    {
                        // The set is cleared first, so only the last such line counts. Tokens that
                        // are not integers are skipped; for example "1,,x,3" yields 1 and 3.
                        model.LockedControlPointIndexSet.Clear();
                        lineSpan[lockedControlPointRange].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(x =>
                        {
                            if (int.TryParse(x, out var index))
                            {
                                model.LockedControlPointIndexSet.Add(index);
                            }
                        });
                        continue;
                    }

                    if (TryGetHeaderValueRangeForKey(lineSpan, "FlexibleBrickControlPointUnitLength", out var controlPointUnitLengthRange))
                    {
                        // If the value is unparsable or missing, the empty default range gives an
                        // empty span, and the unit length becomes -1.
                        if (!float.TryParse(lineSpan[controlPointUnitLengthRange], out model.ControlPointUnitLength))
                        {
                            model.ControlPointUnitLength = -1;
                        }
                        continue;
                    }

                    // Both spellings are accepted. A bad or missing value makes int.Parse throw,
                    // which ends the header loop through the catch without rewinding that line.
                    if (TryGetHeaderValueRangeForKey(lineSpan, "NumOfBricks", out var totalBricksRange) ||
                        TryGetHeaderValueRangeForKey(lineSpan, "NumOfBricks:", out totalBricksRange))
                    {
                        model.TotalBricks = int.Parse(lineSpan[totalBricksRange], System.Globalization.NumberStyles.Integer);
                        continue;
                    }

                    if (TryGetHeaderValueRangeForKey(lineSpan, "BL_Item_No", out var customItemNoRange))
                    {
                        model.CustomBLItemNo = lineSpan[customItemNoRange].ToString();
                        continue;
                    }

                    // This branch handles any other 0 meta line. The two repository marker texts
                    // are skipped as license lines, and any other text ends the header and is
                    // rewound.
                    if (TryGetHeaderValueRangeForKey(lineSpan, "", out var licenseHeaderRange))
                    {
                        if (!lineSpan[licenseHeaderRange].Equals("LDraw.org Official Model Repository".AsSpan(), StringComparison.OrdinalIgnoreCase) &&
                            !lineSpan[licenseHeaderRange].Equals("Unofficial Model".AsSpan(), StringComparison.OrdinalIgnoreCase))
                        {
                            state.RewindLine(line);
                            break;
                        }
                        continue;
                    }
                    
                    // A line that is not a meta line, or a 0 STEP line (which the key matcher
                    // rejects), ends the header; rewinding it leaves it for ReadContents.
                    state.RewindLine(line);
                    break;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Error occurred while reading LDraw model header: " + e);
            }

            // Backslashes become forward slashes in ldrawModelName.
            model.ldrawModelName = model.ModelName.Replace("\\", "/");
            // For flexible bricks the item number is looked up by OriginalFilenameLower; for other
            // models it is looked up by ModelName.
            var officialDesignId = string.IsNullOrEmpty(model.OriginalFilename) ? _partInfoService.GetFirstMappingInfoFromLDraw(model.ModelName)?.BLItemNo : _partInfoService.GetFirstMappingInfoFromLDraw(model.OriginalFilenameLower)?.BLItemNo;
            if (!string.IsNullOrEmpty(officialDesignId))
            {
                model.IsBLItem = true;
                // The description is looked up by ModelName even for flexible bricks.
                var newDescription = _partInfoService.GetFirstMappingInfoFromLDraw(model.ModelName)?.Description;
                if (!string.IsNullOrEmpty(newDescription))
                {
                    model.Description = newDescription;
                }

                model.ModelName = officialDesignId;
                model.ModelNameWOExt = model.ModelName.ToLower().Replace(".dat", "");
            }
            else if (!string.IsNullOrEmpty(model.CustomBLItemNo))
            {
                model.IsBLItem = true;
                model.ModelName = model.CustomBLItemNo;
                model.ModelNameWOExt = model.ModelName.ToLower().Replace(".dat", "");
            }
        }

        /// <summary>
        /// Splits the line on spaces into a 64-slot stack buffer of token ranges. The first token
        /// must be exactly "0", and a second token of STEP, in any case, is rejected. With key
        /// "Name:", the line "0 Name: my part.dat" gives the range of "my part.dat", because the
        /// value runs to the end of the line and keeps inner spaces.
        /// </summary>
        private bool TryGetHeaderValueRangeForKey(ReadOnlySpan<char> lineSpan, string key, out Range rangeOfValue)
        {
            Span<Range> headerKeyValuePair = stackalloc Range[64];
            var total = StringUtility.Split(lineSpan, ' ', StringSplitOptions.RemoveEmptyEntries, headerKeyValuePair);
            if (total < 2 || !lineSpan[headerKeyValuePair[0]].Equals("0".AsSpan(), StringComparison.Ordinal) ||
                lineSpan[headerKeyValuePair[1]].Equals("STEP".AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                rangeOfValue = default;
                return false;
            }

            if (key.Length == 0)
            {
                // An empty key matches any accepted line and returns everything from the second
                // token to the end of the line.
                rangeOfValue = new Range(headerKeyValuePair[1].Start, lineSpan.Length);
                return true;
            }

            if (lineSpan[headerKeyValuePair[1]].Equals(key.AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                // If the key is present but has no value, the method still returns true, with an
                // empty default range.
                rangeOfValue = total >= 3 ? new Range(headerKeyValuePair[2].Start, lineSpan.Length) : default;
                return true;
            }

            rangeOfValue = default;
            return false;
        }

        /// <summary>
        /// Each loop peeks a line. An MPD end line is consumed and stops the loop. An MPD start
        /// line is left for the caller as the next submodel. Any other line starts a step that the
        /// step reader consumes from the shared buffer. Exceptions are logged, and texture scanning
        /// and IsParsed still run afterwards.
        /// </summary>
        private void ReadContents(LDrawModel model, ref BufferedReadingState state, LDrawModelReadOptions options)
        {
            try
            {
                while (state.TryPeekLine(out var line))
                {
                    if (LDrawLineParsingTool.LineIsMPDModelEnd(line))
                    {
                        state.TryReadLine(out _);
                        break;
                    }

                    if (LDrawLineParsingTool.LineIsMPDModelStart(line, out _))
                    {
                        break;
                    }

                    var step = _stepReader.Read(ref state, options);
                    model.addStep(step);
                    // One certified step marks the whole model certified, and nothing here sets
                    // that flag back to false.
                    if (step.IsCertified)
                    {
                        model.IsCertified = true;
                    }
                }

                // A model with no steps gets one empty step.
                if (model.Steps.Count == 0)
                {
                    model.addStep(new LDrawStep());
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            CheckTexture(model);
            model.IsParsed = true;
        }

        /// <summary>
        /// Walks the comments of every step in order. A PE_TEX_PATH comment sets the path used by
        /// each PE_TEX_INFO comment after it, until the next path. An info comment that comes
        /// before any path is added with a null path. The atlas is created only when at least one
        /// info comment exists.
        /// </summary>
        private void CheckTexture(LDrawModel model)
        {
            int[] currentPath = null;
            foreach (var step in model.Steps)
            {
                foreach (var subPrimitive in step.SubPrimitives)
                {
                    if (subPrimitive is LDrawComment comment)
                    {
                        var value = comment.Value;
                        if (value.StartsWith("0 PE_TEX_INFO"))
                        {
                            var texInfo = LDrawTextureInfo.Create(value);
                            model.Atlas ??= new LDrawTextureAtlas();
                            model.Atlas.AddInfo(currentPath, texInfo);
                        }
                        else if (value.StartsWith("0 PE_TEX_PATH"))
                        {
                            currentPath = LDrawTextureInfo.ParsePath(value);
                        }
                    }
                }
            }
        }
    }
}

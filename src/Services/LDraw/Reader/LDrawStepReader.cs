/*
 * Reads lines from a shared buffered state and builds one LDrawStep from them. Each line is first
 * normalized into a reusable stack buffer, or a heap buffer for long lines, and then dispatched on
 * its prefix. Meta lines set BFC winding, invert-next and description state, or end the step.
 * Other lines go to the primitive or comment reader, which receives the raw line text. Reading
 * stops at STEP, at ROTSTEP, at the end of input, or at an MPD model boundary, which is pushed
 * back so the caller sees it. An exception on one line is logged and reading goes on with the next
 * line.
 */
using Script.LDrawFiles;
using Studio.DataModel.Camera;
using Studio.DataModel.LDraw;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Services.LDraw.Reader
{
    public class LDrawStepReader : ILDrawStepReader
    {
        /// <summary>
        /// Size of the stack buffer in chars. Longer lines are normalized into a heap array
        /// instead.
        /// </summary>
        private const int k_MaxStackSize = 512;

        private const string k_RotStepLine = "0 ROTSTEP";
        private const string k_StepLine = "0 STEP";
        private const string k_StudioStepDescLine = "0 STUDIOSTEPDESC";
        
        private readonly ILDrawPrimitiveReader _primitiveReader;
        private readonly ILDrawCommentReader _commentReader;
        
        public LDrawStepReader(ILDrawPrimitiveReader primitiveReader, ILDrawCommentReader commentReader)
        {
            _primitiveReader = primitiveReader;
            _commentReader = commentReader;
        }

        /// <summary>
        /// state is passed by ref so its read position carries over between calls. Each call
        /// consumes one step's lines.
        /// </summary>
        public LDrawStep Read(ref BufferedReadingState state, LDrawModelReadOptions options = default) 
        {
            bool isCertifiedCW = false;  //CERTIFY defaults to CCW if direction isn't specified
            // Set by "0 BFC INVERTNEXT" and cleared after the next primitive line, so it affects
            // exactly one primitive.
            bool invertCurrentPrimitive = false;
            LDrawStep result = new LDrawStep { useLOD1 = options.UseLOD1 };
            // Allocated once, outside the loop, and reused for every line.
            Span<char> lineStackSpan = stackalloc char[k_MaxStackSize];

            while (true)
            {
                if (!state.TryReadLine(out string line))
                    break;

                try
                {
                    if (LDrawLineParsingTool.LineIsMPDModelEnd(line) || LDrawLineParsingTool.LineIsMPDModelStart(line, out _))
                    {
                        // This step is ending. Rewind the line so the next step can process it.
                        state.RewindLine(line);
                        break;
                    }

                    Span<char> lineHeap = null;
                    int spaceRemoved;
                    // Normalizing never lengthens a line, so the input length alone decides
                    // whether the stack buffer fits.
                    if (line.Length > k_MaxStackSize)
                    {
                        lineHeap = new char[line.Length];
                        spaceRemoved = RemoveExtraSpaces(line, lineHeap);
                    }
                    else
                    {
                        spaceRemoved = RemoveExtraSpaces(line, lineStackSpan);
                    }

                    // Chooses the same buffer by the same test used above and keeps only the
                    // normalized chars.
                    ReadOnlySpan<char> lineSpan = (line.Length <= k_MaxStackSize ? lineStackSpan : lineHeap).Slice(0, spaceRemoved);

                    // Meta-command lines. Any "0 " line not matched below is ignored.
                    if (lineSpan.StartsWith("0 "))
                    {
                        if (lineSpan.StartsWith("0 BFC CERTIFY CW"))
                        {
                            isCertifiedCW = true;
                            result.IsCertified = true;
                        }
                        else if (lineSpan.StartsWith("0 BFC CERTIFY CCW"))
                        {
                            isCertifiedCW = false;
                            result.IsCertified = true;
                        }
                        else if (lineSpan.StartsWith("0 BFC INVERTNEXT"))
                        {
                            invertCurrentPrimitive = true;
                        }
                        else if (lineSpan.StartsWith(k_RotStepLine))
                        {
                            //Parse values
                            if (!lineSpan.EndsWith("ABS"))
                                break;

                            // The text after the keyword fills the two-element values array. For
                            // "0 ROTSTEP 30 45 0 ABS" this gives 30 and 45, so Fai is -30° in
                            // radians, about -0.5236, Theta is about 0.7854, and RotationAngle is
                            // (30, 45, 0).
                            var values = new[] { 0f, 0f };
                            ReadOnlySpan<char> valuesSpan = lineSpan;
                            valuesSpan = valuesSpan.Slice(k_RotStepLine.Length, valuesSpan.Length - k_RotStepLine.Length);
                            LDrawLineParsingTool.ParseFloats(valuesSpan, 0, out _, 2, values);

                            result.CameraControlInfo = new CameraControlInfo()
                            {
                                Fai = -values[0] * Mathf.Deg2Rad,
                                Theta = values[1] * Mathf.Deg2Rad,
                            };

                            result.RotationType = LDrawStepRotationType.Abs;
                            result.RotationAngle = new Vector3(values[0], values[1]);
                            break;
                        }
                        else if (lineSpan.StartsWith(k_StepLine))
                        {
                            break;
                        }
                        else if (lineSpan.StartsWith(k_StudioStepDescLine))
                        {
                            // The description is the text after the keyword, trimmed of spaces.
                            result.Desc = lineSpan.Slice(k_StudioStepDescLine.Length, lineSpan.Length - k_StudioStepDescLine.Length).Trim().ToString();
                        }
                        else if (lineSpan.StartsWith("0 PE_TEX_INFO")
                            || lineSpan.StartsWith("0 PE_TEX_PATH")
                            || lineSpan.StartsWith("0 PE_TEX_NEXT_SHEAR"))
                        {
                            var commentPrimitive = _commentReader.Read(line);
                            // Comment lines the comment reader cannot read are logged and skipped,
                            // and the step goes on.
                            if (commentPrimitive == null)
                            {
                                Debug.LogWarning($"Failed to read LDraw comment: {line}");
                                continue;
                            }
                            
                            result.addSubPrimitive(commentPrimitive, true);
                        }
                    }
                    else if (lineSpan.Length > 1)
                    {
                        var primitive = _primitiveReader.Read(line, invertCurrentPrimitive, isCertifiedCW, options);
                        // Cleared even when the read fails, so a bad line still uses up the
                        // pending invert.
                        invertCurrentPrimitive = false;
                        
                        if (primitive == null)
                        {
                            Debug.LogWarning($"Unexpected line in LDraw file: {line}");
                            continue;
                        }

                        result.addSubPrimitive(primitive, true);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error parsing line in LDraw file: {line}\n{e}");
                }
            }

            return result;
        }

        /// <summary>
        /// Drops leading and trailing whitespace and collapses each inner run of whitespace,
        /// including tabs, into one space, returning the number of chars written. For example, "  1
        /// 4\t0 0" becomes "1 4 0 0" and returns 7.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int RemoveExtraSpaces(string inputString, Span<char> outputSpanChar)
        {
            bool lastCharWasSpace = false;
            int outputIndex = 0;
            for (int i = 0; i < inputString.Length; i++)
            {
                char ch = inputString[i];
                if (char.IsWhiteSpace(ch))
                {
                    //Don't modify leading spaces
                    if (outputIndex > 0)
                        lastCharWasSpace = true;
                }
                else
                {
                    if (lastCharWasSpace)
                    {
                        outputSpanChar[outputIndex++] = ' ';
                        lastCharWasSpace = false;
                    }
                    outputSpanChar[outputIndex++] = ch;
                }
            }

            return outputIndex;
        }
    }
}

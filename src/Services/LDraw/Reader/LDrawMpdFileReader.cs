/*
 * Splits multi-part text into submodels. One buffered state wraps the reader. Each pass consumes
 * an optional MPD start line to get the name, and the model reader then reads up to the next start
 * line or end line. Each model is flagged as a submodel and added, and the first one becomes the
 * active model. Afterwards, each part whose lowercased name is a dictionary key is linked to that
 * submodel.
 */
namespace Services.LDraw.Reader
{
    using System;
    using System.IO;
    using System.Linq;
    using Script.LDrawFiles;

    public class LDrawMpdFileReader:ILDrawMpdFileReader
    {
        private readonly ILDrawModelReader _modelReader;

        public LDrawMpdFileReader(ILDrawModelReader modelReader)
        {
            _modelReader = modelReader;
        }

        public LDrawFile Read(TextReader reader, string filePath = null)
        {
            var file = new LDrawFile();
            if (!string.IsNullOrEmpty(filePath))
            {
                file.FilePath = filePath;
            }
            ReadInto(file, reader);
            return file;
        }

        public void ReadInto(LDrawFile file, TextReader reader)
        {
            var state = new BufferedReadingState(reader);
            while (state.TryPeekLine(out var line))
            {
                string idifiedFileName = null;
                var lineSpan = line.AsSpan().Trim();

                if (LDrawLineParsingTool.LineIsMPDModelStart(lineSpan, out var modelNameRange))
                {
                    idifiedFileName = lineSpan[modelNameRange].ToString();
                    state.TryReadLine(out _);
                }

                // When there is no start line, the remaining lines are still read as a model with
                // no given file name. UseLOD1 is always false here.
                var submodel = _modelReader.Read(ref state, idifiedFileName, new LDrawModelReadOptions { UseLOD1 = false });
                submodel.IsSubModel = true;
                file.AddSubModel(submodel);
            }

            if (file.SubModels.Count > 0)
            {
                file.ActiveModel = file.SubModels[0];
            }

            foreach (var model in file.SubModels)
            {
                foreach (var step in model.Steps)
                {
                    foreach (var part in step.SubPrimitives.OfType<LDrawPart>())
                    {
                        // Parts with no matching submodel keep their existing Model.
                        if (!string.IsNullOrEmpty(part.PartName) && file.SubmodelDictionary.TryGetValue(part.PartName.ToLower(), out var ldrawModel))
                        {
                            part.Model = ldrawModel;
                        }
                    }
                }
            }
        }
    }
}

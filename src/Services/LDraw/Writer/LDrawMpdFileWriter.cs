/*
 * Writes a whole LDraw file as consecutive submodel blocks. Each block opens with a 0 FILE line
 * naming the model, continues with the model writer's output, and closes with 0 NOFILE.
 */
using System.IO;

namespace Services.LDraw.Writer
{
    public interface ILDrawMpdFileWriter
    {
        public static ILDrawMpdFileWriter Instance { get; protected set; }

        void Write(LDrawFile ldrawFile, TextWriter writer, LDrawFileWriteOptions options = new());
    }

    public class LDrawMpdFileWriter : ILDrawMpdFileWriter
    {
        private readonly ILDrawModelWriter _modelWriter;
        private readonly ILDrawEmbeddingService _embeddingService;

        public LDrawMpdFileWriter(ILDrawModelWriter modelWriter, ILDrawEmbeddingService embeddingService)
        {
            _modelWriter = modelWriter;
            _embeddingService = embeddingService;

            // The newest constructed writer becomes the static Instance.
            ILDrawMpdFileWriter.Instance = this;
        }

        public void Write(LDrawFile ldrawFile, TextWriter writer, LDrawFileWriteOptions options = new())
        {
            // Iterate over all submodels and write each one with header/footer
            foreach (LDrawModel model in ldrawFile.SubModels)
            {
                WriteMpdHeader(model, writer, options);
                _modelWriter.Write(model, writer, options);
                WriteMpdFooter(writer);
            }
        }

        private void WriteMpdHeader(LDrawModel model, TextWriter writer, LDrawFileWriteOptions options)
        {
            // Check if we should use renamed filename from conversion map
            string initialName = string.Empty;
            // A null map makes the ?. chain yield null, which ?? turns into false. On a miss,
            // TryGetValue sets initialName to null, and the later IsNullOrEmpty check catches
            // that.
            bool useRenamedInitial = options.FileNameConversionMap?.TryGetValue(model.FileNameLower, out initialName) ?? false;

            // A null model without a rename entry is named by ModelName instead of its file name.
            if (model.isNullModel && !useRenamedInitial)
            {
                writer.Write("0 {0} {1}\r\n", "FILE", model.ModelName);
                return;
            }

            // For a model that is neither a submodel nor a flexible brick, the embedding service's
            // name wins even when a rename entry exists.
            if (!model.IsSubModel && !model.IsFlexibleBrick)
            {
                string embeddingName = _embeddingService.GetEmbeddingFileName(model);
                writer.Write("0 {0} {1}\r\n", "FILE", embeddingName);
                return;
            }

            // A rename entry with an empty value falls back to FileName.
            if (useRenamedInitial && !string.IsNullOrEmpty(initialName))
            {
                writer.Write("0 {0} {1}\r\n", "FILE", initialName);
            }
            else
            {
                writer.Write("0 {0} {1}\r\n", "FILE", model.FileName);
            }
        }

        private void WriteMpdFooter(TextWriter writer)
        {
            writer.Write("0 NOFILE\r\n");
        }
    }
}

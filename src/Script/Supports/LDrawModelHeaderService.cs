/*
 * Reads an LDraw model file's header fields without building a full model. The file is opened
 * through the injected file system service and wrapped in a buffered reading state. Only
 * ReadHeader is called, on a fresh LDrawModel, and its header fields are copied into an
 * LDrawModelHeader.
 */
using System.IO;
using Services.LDraw.Reader;
using Studio.Application.Services;
using Studio.DataModel.LDraw;

namespace Script.Supports
{
    public class LDrawModelHeaderService : ILDrawModelHeaderService
    {
        private readonly IFileSystemService _fileSystemService;
        private readonly ILDrawModelReader _modelReader;
       
        public LDrawModelHeaderService(
            IFileSystemService fileSystemService,
            ILDrawModelReader modelReader
        )
        {
            _fileSystemService = fileSystemService;
            _modelReader = modelReader;
        }

        public LDrawModelHeader ReadModelHeader(string filePath)
        {
            // The using declarations dispose the reader and stream when the method returns, after
            // the header has been built.
            using var modelFileStream = _fileSystemService.GetFileStream(filePath);
            using var streamReader = new StreamReader(modelFileStream);

            var state = new BufferedReadingState(streamReader);

            var model = new LDrawModel();
            // The state is passed by ref so the reader can advance it through the stream.
            _modelReader.ReadHeader(model, ref state);

            return new LDrawModelHeader
            {
                FileName = model.FileName,
                ModelName = model.ModelName,
                Author = model.Author,
                Description = model.Description,
                OriginalFileName = model.OriginalFilename,
                IsModelForGeneratedMesh = model.IsModelForGeneratedMesh,
                FlexiblePartControlPointPositions = model.ControlPointPositionForFlexiblePart,
                FlexiblePartLockedPoints = model.LockedControlPointIndexSet,
                FlexiblePartUnitLength = model.ControlPointUnitLength,
                TotalBrickCount = model.TotalBricks,
                CustomBLItemNo = model.CustomBLItemNo,
            };
        }
    }
}

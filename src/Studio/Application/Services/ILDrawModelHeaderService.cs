/*
 * Reads the LDraw model header from the file at a path.
 */
using Studio.DataModel.LDraw;

namespace Studio.Application.Services
{
    public interface ILDrawModelHeaderService
    {
        LDrawModelHeader ReadModelHeader(string filePath);
    }
}

/*
 * Asynchronously exports an LDrawFile in LDraw form to a path.
 */
using Cysharp.Threading.Tasks;

namespace Services.Exporter
{
    public interface ILDrawFileExporter
    {
        UniTask ExportModelAsLDraw(LDrawFile file, string path);
    }
}

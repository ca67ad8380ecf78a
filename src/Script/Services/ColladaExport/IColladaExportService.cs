/*
 * Asynchronous Collada export of an LDrawFile with camera information. One form takes winding,
 * handedness and stud-logo flags, all true by default; the other takes a renderer configuration
 * and a progress flag.
 */
using Cysharp.Threading.Tasks;

namespace Script.Services.ColladaExport
{
    public interface IColladaExportService
    {
        UniTask ExportColladaAsync(string outputFilePath, LDrawFile lDrawFile, CameraInformation cameraInformation, bool isClockwise = true, bool isRightHanded = true, bool showLogoOnStud = true);
        
        UniTask ExportColladaForRenderAsync(string outputFilePath, LDrawFile lDrawFile, CameraInformation cameraInformation, TELBEVEXRendererConfig renderConfiguration, bool reportProgress = true);
        
        string ColladaMeshDirectory { get; set; }
    }
}

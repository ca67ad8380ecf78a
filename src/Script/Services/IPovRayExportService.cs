/*
 * POV-Ray export and render through IEnumerator-returning methods, keeping one
 * System.Diagnostics.Process per PovExporter in a dictionary, along with a current export and a
 * temp data path. CheckPovExport returns its findings as three parallel lists: errors, log files
 * and queued flags. Processes can be finalized or killed one at a time or all together.
 */
using System.Collections;
using System.Collections.Generic;

namespace Script.Services
{
    public interface IPovRayExportService
    {
        bool HasPovExportJob { get; }
        string TempRenderDataPath { get; }
        Dictionary<PovExporter, System.Diagnostics.Process> PovExportProcess { get; }
        PovExporter CurrentExport { get; set; }
        
        IEnumerator ExportPovModel(PovConfig povConf);
        
        IEnumerator ExportPovModel(PovExporter povExporter, LDrawFile ldrawFile, bool isImmediate);
        
        IEnumerator RenderModelByPov(PovConfig povConf, bool isImmediate);
        
        IEnumerator ExportImage(PovExporter povExporter, LDrawFile ldrawFile, bool isImmediate);
        
        void CheckPovExport(out List<PovExporter.PovError> errors, out List<string> errorLogFiles, out List<bool> wasQueuedExport);
        
        System.Diagnostics.Process GetPovRayProcess(PovExporter povExporter);
        
        void FinalizePovExport(PovExporter key, bool log = true);
        
        void KillPovExportProcess(PovExporter povExporter);
        
        void KillAllPovExportProcess();
    }
}

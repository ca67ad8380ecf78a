/*
 * Runs COLLADA export jobs: the constructor loads a mesh info JSON file once, and each export call
 * packs the output path, LDraw file, that mesh info and orientation flags into a job
 * configuration, asks the injected factory for a job and awaits it. Progress reports from the job
 * are routed through Progress<BasicProgressData> to UpdateExportProgress, which writes to the
 * shared ProgressBox.current when one exists. The render variant can run with no box and no
 * progress reporter at all.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Script.UI_Script.Exporter;
using Studio.DataModel.Info;
using UnityEngine;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;

namespace Script.Services.ColladaExport
{
    /// <summary>
    /// Exports LDraw files to COLLADA and shows progress in the shared progress box.
    /// </summary>
    public class ColladaExportService : IColladaExportService
    {
        /// <summary>
        /// Prefix for the warning logged when the mesh info file is missing; the path is appended
        /// after a space.
        /// </summary>
        public const string FailedLoadMeshInfoWarning = "Could not load MeshInfo file at path:";

        private readonly IColladaExportJobFactory _colladaExportJobFactory;
        
        public string ColladaMeshDirectory { get; set; }
        
        /// <summary>
        /// Holds the parsed mesh info, or an empty object when loading failed; the same instance is
        /// passed into every job configuration this service builds.
        /// </summary>
        private JObject LoadedColladaMeshInfo { get; set; }

        /// <summary>
        /// The mesh info file is read once here; a missing or unreadable file leaves an empty
        /// object.
        /// </summary>
        public ColladaExportService(string colladaMeshDirectory, string colladaMeshInfoFilePath, IColladaExportJobFactory colladaExportJobFactory)
        {
            ColladaMeshDirectory = colladaMeshDirectory;
            _colladaExportJobFactory = colladaExportJobFactory;
            InitializeMeshInfo(colladaMeshInfoFilePath);
        }

        public async UniTask ExportColladaAsync
        (
            string outputFilePath, 
            LDrawFile lDrawFile, 
            CameraInformation cameraInformation, 
            bool isClockwise = true, 
            bool isRightHanded = true,
            bool showLogoOnStud = true)
        {
            var config = new ColladaExportJobConfiguration(
                outputFilePath, 
                lDrawFile, 
                LoadedColladaMeshInfo, 
                isClockwise, 
                isRightHanded, 
                showLogoOnStud);
            
            // Progress<T> runs UpdateExportProgress on the synchronization context captured when
            // it is built, or on the thread pool if there is none.
            var progress = new Progress<BasicProgressData>(UpdateExportProgress);
            
            // The job is created before the box is shown, so a factory that throws leaves no box
            // behind.
            var exportJob = _colladaExportJobFactory.Create(
                ColladaMeshDirectory, 
                cameraInformation, 
                config, 
                progress);
            
            // The box is hidden in finally, so an export that throws does not leave it open.
            ShowProgressBox();

            try
            {
                await DoExportAsync(exportJob);
            }
            finally
            {
                HideProgressBox();
            }
        }
        
        public async UniTask ExportColladaForRenderAsync
        (
            string outputFilePath, 
            LDrawFile lDrawFile, 
            CameraInformation cameraInformation, 
            TELBEVEXRendererConfig renderConfiguration,
            bool reportProgress = true
        )
        {
            // Rendering always passes true for the three flags that the plain export takes as
            // isClockwise, isRightHanded and showLogoOnStud.
            var config = new ColladaExportJobConfiguration(
                outputFilePath, 
                lDrawFile, 
                LoadedColladaMeshInfo, 
                true, 
                true, 
                true);
            
            Progress<BasicProgressData> progress = null;
            // Without progress, no box is shown and the job is given a null progress reporter.
            if (reportProgress)
            {
                ShowProgressBox();
                progress = new Progress<BasicProgressData>(UpdateExportProgress);
            }
            
            var exportJob = _colladaExportJobFactory.CreateForRender(
                ColladaMeshDirectory, 
                cameraInformation, 
                renderConfiguration,
                config, 
                progress);

            try
            {
                await DoExportAsync(exportJob);
            }
            finally
            {
                // A render with reporting off never touched the box, so it leaves any box owned by
                // another operation open.
                if (reportProgress)
                {
                    HideProgressBox();
                }
            }
        }

        private static void ShowProgressBox()
        {
            if (ProgressBox.current == null)
            {
                // Only creates a box when none exists, otherwise it reuses the current one and
                // only changes its text.
                ProgressBox.Instance(false, true, 13);
            }

            ProgressBox.current.Text = "Exporting...";
        }

        private static void HideProgressBox()
        {
            // With no current box there is nothing to complete, so the call does nothing.
            if (ProgressBox.current == null) return;
            
            ProgressBox.current.Complete();
        }
        
        private async UniTask DoExportAsync(IColladaExportJob exportJob)
        {
            await exportJob.ExportAsync();
        }

        private void InitializeMeshInfo(string pathToMeshInfoFile)
        {
            LoadedColladaMeshInfo = new JObject();
            // A missing file only logs a warning and a file that fails to parse only logs the
            // exception; in both cases the empty object stays, so the service is still built and
            // exports run without mesh info.
            if (File.Exists(pathToMeshInfoFile))
            {
                try
                {
                    var meshInfo = JObject.Parse(File.ReadAllText(pathToMeshInfoFile));
                    // Assigned only after a full parse, so a parse error keeps the empty object
                    // rather than a partial one.
                    LoadedColladaMeshInfo = meshInfo;
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
            else
            {
                Debug.LogWarning($"{FailedLoadMeshInfoWarning} {pathToMeshInfoFile}");
            }
        }
        
        private void UpdateExportProgress(BasicProgressData progressData)
        {
            // Reports that arrive while no box exists are dropped.
            if (ProgressBox.current == null)
            {
                return;
            }
            
            ProgressBox.current.setProgressInfo((int)progressData.ProgressValue, (int)progressData.Total);

            // Blank text leaves the existing message, such as "Exporting...", in place.
            if (!string.IsNullOrWhiteSpace(progressData.Text))
            {
                ProgressBox.current.setProgressInfo(progressData.Text);
            }
        }
    }
}

/*
 * Creates Collada export jobs from a mesh directory, camera information, a job configuration and
 * an IProgress sink; CreateForRender also takes a renderer configuration.
 */
using System;
using Studio.DataModel.Info;

namespace Script.UI_Script.Exporter
{
    public interface IColladaExportJobFactory
    {
        IColladaExportJob Create(string colladaMeshDirectory, CameraInformation cameraInformation, ColladaExportJobConfiguration colladaExportConfiguration, IProgress<BasicProgressData> progressUpdate);
        
        IColladaExportJob CreateForRender(string colladaMeshDirectory, CameraInformation cameraInformation, TELBEVEXRendererConfig rendererConfiguration, ColladaExportJobConfiguration colladaExportConfiguration, IProgress<BasicProgressData> progressUpdate);
    }
}

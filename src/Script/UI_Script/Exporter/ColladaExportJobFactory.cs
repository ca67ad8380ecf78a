/*
 * Builds Collada export jobs from services injected once through the constructor. Each call gets a
 * new job, and the factory passes its stored services along with the per-call arguments. A plain
 * export uses Create, and an export meant for rendering uses CreateForRender, which also takes a
 * renderer configuration.
 */
using Services.LDraw;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Script.Services.WantedLists;
using System;
using Script.Render;

namespace Script.UI_Script.Exporter
{

    public class ColladaExportJobFactory : IColladaExportJobFactory
    {
        /// <summary>
        /// The services are stored in readonly fields when the factory is built and shared by every
        /// job it creates.
        /// </summary>
        readonly IColorLibrary _colorLibrary;
        readonly IPartOutService _partOutService;
        readonly LDrawPathLibrary _ldrawPathLibrary;
        readonly ILDrawCopier _ldrawCopier;
        readonly ILDrawModelMeshService _meshService;
        readonly ILDrawModelFlattener _flattener;

        public ColladaExportJobFactory(IColorLibrary colorLibrary, IPartOutService partOutService,
            LDrawPathLibrary ldrawPathLibrary, ILDrawCopier ldrawCopier, ILDrawModelMeshService meshService, ILDrawModelFlattener flattener)
        {
            _colorLibrary = colorLibrary;
            _partOutService = partOutService;
            _ldrawPathLibrary = ldrawPathLibrary;
            _ldrawCopier = ldrawCopier;
            _meshService = meshService;
            _flattener = flattener;
        }

        /// <summary>
        /// Passes every stored service except the LDraw copier, because the plain ColladaExportJob
        /// constructor does not take one.
        /// </summary>
        public IColladaExportJob Create(string colladaMeshDirectory, CameraInformation cameraInformation, ColladaExportJobConfiguration colladaExportConfiguration, IProgress<BasicProgressData> progressUpdate)
        {
            return new ColladaExportJob(colladaMeshDirectory, cameraInformation, colladaExportConfiguration, progressUpdate, _colorLibrary, _partOutService, _ldrawPathLibrary, _meshService, _flattener);
        }

        /// <summary>
        /// Besides the renderer configuration, this passes the LDraw copier, which the render job
        /// uses to build a separate LDraw file when an animated building sequence is requested.
        /// </summary>
        public IColladaExportJob CreateForRender(string colladaMeshDirectory, CameraInformation cameraInformation, TELBEVEXRendererConfig rendererConfiguration, ColladaExportJobConfiguration colladaExportConfiguration, IProgress<BasicProgressData> progressUpdate)
        {
            return new ColladaForRenderExportJob(colladaMeshDirectory, cameraInformation, rendererConfiguration, colladaExportConfiguration, progressUpdate, _colorLibrary, _partOutService, _ldrawPathLibrary, _ldrawCopier, _meshService, _flattener);
        }
    }
}

/*
 * Runs a Collada export for rendering: a ColladaExportJob that also carries a renderer
 * configuration. The renderer configuration decides whether the model is swapped for an
 * animation-ready copy and whether logos are shown on studs.
 */
using Studio.Application.Services;
using Studio.DataModel.Info;
using Script.Services.WantedLists;
using System;
using Script.Render;
using Services.LDraw;

namespace Script.UI_Script.Exporter
{
    public class ColladaForRenderExportJob : ColladaExportJob
    {
        public ColladaForRenderExportJob(string colladaMeshDirectory, CameraInformation cameraInformation, TELBEVEXRendererConfig renderConfig, ColladaExportJobConfiguration exportConfig, IProgress<BasicProgressData> progressUpdate,
            IColorLibrary colorLibrary, IPartOutService partOutService, LDrawPathLibrary ldrawPathLibrary, ILDrawCopier ldrawCopier, ILDrawModelMeshService meshService, ILDrawModelFlattener flattener)
            : base(colladaMeshDirectory, cameraInformation, exportConfig, progressUpdate, colorLibrary, partOutService, ldrawPathLibrary, meshService,  flattener)
        {
            RenderConfig = renderConfig;
            
            // Both flags must be set; a still render, or an animation without the building
            // sequence, keeps the LDraw file taken from the export configuration.
            if (RenderConfig.IsAnim && RenderConfig.Anim_IsShowBuildingSeq)
            {
                // Replaces the job's LDraw file with one built by the copier from the configured
                // file and sequence type.
                LdrawFile = AnimatedRenderUtility.CreateLDrawFileForAnimation(exportConfig.LDrawFile, RenderConfig.Anim_BuildingSeqType, ldrawCopier);
            }

            IsForEyeSight = true;
        }

        /// <summary>
        /// This job takes the logo-on-stud choice from the renderer configuration rather than from
        /// the export configuration's ShowLogoOnStud.
        /// </summary>
        protected override bool IsShowLogoOnStud()
        {
            return RenderConfig.IsUsingLegoLogoOnStud;
        }
    }
}

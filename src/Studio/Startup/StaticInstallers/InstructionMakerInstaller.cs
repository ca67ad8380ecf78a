/*
 * Wires the instruction-maker page design feature into the Zenject container: tooltip, submodel,
 * zoom, view stack, copy-and-paste, texture cache and image library services, plus one factory per
 * page design UI item. Most service bindings go through the if-not-bound extensions, whose
 * null-conditional chaining applies scope only when a binding is returned. All the UI item
 * factories follow one pattern: the caller passes a prefab GameObject and gets back the
 * instantiated component.
 */
namespace Studio.Startup.StaticInstallers
{
    using ISubmodelService = global::Services.ISubmodelService;
    using SubmodelService = global::Services.SubmodelService;
    using ISubmodelInteractionService = global::Services.ISubmodelInteractionService;
    using SubmodelInteractionService = global::Services.SubmodelInteractionService;
    using Services;
    using Studio.Application.Services.Backend;
    using Studio.Presentation.Services;
    using Studio.Presentation.UI.Presenters;
    using Studio.UI;
    using Studio.View.SubComponents;    
    using Studio.View.Utility;    
    using Script;
    using Script.InstructionMaker;
    using Script.InstructionMaker.PageDesign;
    using Script.Supports;
    using InstructionMaker.PageDesign;
    using Startup.Utility;
    using Zenject;
    using UnityEngine;
    
    public class InstructionMakerInstaller : Installer<InstructionMakerInstaller>
    {        
        public override void InstallBindings()
        {
            Container.BindInterfacesToIfNotBound<ITooltipMappingService, TooltipMappingService>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<ITooltipService, global::Services.TooltipService>()?.AsSingle();
            BindUIPrefabFactories();            
            // Looks up an existing component in the scene hierarchy instead of creating one, so
            // the scene has to contain it for this binding to resolve; it is exposed under its own
            // type as well as its interfaces.
            Container.BindInterfacesAndSelfTo<Ins_RenderTextureWorldExtension>().FromComponentInHierarchy().AsSingle();
            Container.BindInterfacesToIfNotBound<ISubmodelService, SubmodelService>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<ISubmodelInteractionService, SubmodelInteractionService>()?.AsSingle();
            // Exposes the zoom controller under its concrete type as well as its interfaces, again
            // only when the extension returns a binding.
            Container.BindInterfacesAndSelfToIfNotBound<IZoomController, Ins_PageDesignZoomController>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<IViewStack, UI.ViewStack>()?.AsSingle();
            Container.BindInterfacesTo<FeedbackNotificationViewService>().AsSingle();
            Container.BindInterfacesToIfNotBound<IWebCache<Texture2D>, WebTextureCache>()?.AsSingle();
            // NonLazy makes the container build the copy-and-paste service during initialization
            // rather than on first request; like AsSingle, it is applied only if the extension
            // returns a binding.
            Container.BindInterfacesToIfNotBound<ICopyNPasteService, InstructionModeCopyNPasteService>()?.AsSingle().NonLazy();
            Container.BindInterfacesTo<Ins_PageDesign_ImageLibrary>().AsSingle();

            
        }   
        
        /// <summary>
        /// Registers one factory per page design item type. Each factory's Create takes a prefab
        /// GameObject, and PrefabFactory instantiates that prefab and returns its component of the
        /// item type, so callers choose which prefab to spawn at call time.
        /// </summary>
        private void BindUIPrefabFactories()
        {
            Container.BindFactory<GameObject, Ins_PageDesign_PageItem, Ins_PageDesign_PageItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_PageItem>>();
            Container.BindFactory<GameObject, Ins_PageDesign_SlotItem, Ins_PageDesign_SlotItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_SlotItem>>();
            Container.BindFactory<GameObject, Ins_PageDesign_StepItem, Ins_PageDesign_StepItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_StepItem>>();
            Container.BindFactory<GameObject, Ins_PageDesign_StepItem_PartItem, Ins_PageDesign_StepItem_PartItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_StepItem_PartItem>>();
            Container.BindFactory<GameObject, Ins_PageDesign_PageCardItem, Ins_PageDesign_PageCardItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_PageCardItem>>();
            Container.BindFactory<GameObject, Ins_PageDesign_TextItem, Ins_PageDesign_TextItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_TextItem>>();
            Container.BindFactory<GameObject, Ins_PageDesign_ImageItem, Ins_PageDesign_ImageItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_ImageItem>>();
            Container.BindFactory<GameObject, Ins_PageDesign_ArrowItem, Ins_PageDesign_ArrowItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_ArrowItem>>();
            Container.BindFactory<GameObject, Ins_PageDesign_SizeGuideItem, Ins_PageDesign_SizeGuideItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_SizeGuideItem>>();
            Container.BindFactory<GameObject, Ins_PageDesign_ColorGuideItem, Ins_PageDesign_ColorGuideItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_ColorGuideItem>>();
            Container.BindFactory<GameObject, Ins_PageDesign_BOMItem, Ins_PageDesign_BOMItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_BOMItem>>();
            Container.BindFactory<GameObject, Ins_PageDesign_BOMItem_PartItem, Ins_PageDesign_BOMItem_PartItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_BOMItem_PartItem>>();
            Container.BindFactory<GameObject, Ins_PageDesign_StepItem_Callout, Ins_PageDesign_StepItem_Callout_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_StepItem_Callout>>();
            Container.BindFactory<GameObject, Ins_PageDesign_CalloutArrowItem, Ins_PageDesign_CalloutArrowItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_CalloutArrowItem>>();
            // The popup list factory follows the same prefab-in, component-out pattern as the page
            // design items.
            Container.BindFactory<GameObject, SBPopUpList, SBPopUpList_Factory>().FromFactory<PrefabFactory<SBPopUpList>>();
            
        }
    }
}

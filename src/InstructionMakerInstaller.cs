/*
 * Registers the instruction-maker services and the prefab factories for page-design UI items in a
 * Zenject container. InstructionMakerMonoInstaller runs it by calling Install on its own
 * container. Some services are bound directly. Others go through ZenjectUtility's if-not-bound
 * helpers, whose result may be null, so AsSingle is chained on them with ?.
 */
using Ins_PageDesign.Backward;
using Script;
using Script.InstructionMaker;
using Script.Services;
using Script.StudioZenject;
using Studio.UI;
using Zenject;

public class InstructionMakerInstaller : Installer<InstructionMakerInstaller>
{
    public override void InstallBindings()
    {
        // Bound to its interfaces only, so consumers resolve it by interface and never by the
        // concrete type.
        Container.BindInterfacesTo<TooltipService>().AsSingle();
        BindUIPrefabFactories();
        // Not created here: the component is looked up in the context's scene hierarchy, so one
        // has to be placed in the scene.
        Container.BindInterfacesAndSelfTo<Ins_RenderTextureWorldExtension>().FromComponentInHierarchy().AsSingle();
        // When the helper returns null, the ?. skips AsSingle and nothing more is configured for
        // that contract.
        ZenjectUtility.BindInterfacesToIfNotBound<ISubmodelService, SubmodelService>(Container)?.AsSingle();
        // AndSelf also lets callers resolve Ins_PageDesignZoomController by its concrete type.
        ZenjectUtility.BindInterfacesAndSelfToIfNotBound<IZoomController, Ins_PageDesignZoomController>(Container)?.AsSingle();
        ZenjectUtility.BindInterfacesToIfNotBound<IViewStack, ViewStack>(Container)?.AsSingle();
        Container.BindInterfacesTo<FeedbackNotificationViewService>().AsSingle();
        // StudioForAllInitializationMonoInstaller binds the same cache through the same helper.
        ZenjectUtility.BindInterfacesToIfNotBound<IWebCache<UnityEngine.Texture2D>, WebTextureCache>(Container)?.AsSingle();
    }

    /// <summary>
    /// Each binding gives a factory whose Create takes a prefab GameObject and returns the listed
    /// component from a new instance of it. Zenject's PrefabFactory builds that instance, so the
    /// new object's dependencies are injected. Adding a UI item type needs one more pair like
    /// these.
    /// </summary>
    private void BindUIPrefabFactories()
    {
        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_PageItem, Ins_PageDesign_PageItem_Factory>()
            .FromFactory<PrefabFactory<Ins_PageDesign_PageItem>>();

        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_SlotItem, Ins_PageDesign_SlotItem_Factory>()
            .FromFactory<PrefabFactory<Ins_PageDesign_SlotItem>>();

        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_StepItem, Ins_PageDesign_StepItem_Factory>()
            .FromFactory<PrefabFactory<Ins_PageDesign_StepItem>>();

        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_StepItem_PartItem, Ins_PageDesign_StepItem_PartItem_Factory>()
            .FromFactory<PrefabFactory<Ins_PageDesign_StepItem_PartItem>>();

        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_PageCardItem, Ins_PageDesign_PageCardItem_Factory>()
            .FromFactory<PrefabFactory<Ins_PageDesign_PageCardItem>>();

        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_TextItem, Ins_PageDesign_TextItem_Factory>()
        .FromFactory<PrefabFactory<Ins_PageDesign_TextItem>>();

        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_ImageItem, Ins_PageDesign_ImageItem_Factory>()
            .FromFactory<PrefabFactory<Ins_PageDesign_ImageItem>>();

        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_ArrowItem, Ins_PageDesign_ArrowItem_Factory>()
            .FromFactory<PrefabFactory<Ins_PageDesign_ArrowItem>>();

        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_SizeGuideItem, Ins_PageDesign_SizeGuideItem_Factory>()
            .FromFactory<PrefabFactory<Ins_PageDesign_SizeGuideItem>>();

        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_ColorGuideItem, Ins_PageDesign_ColorGuideItem_Factory>()
            .FromFactory<PrefabFactory<Ins_PageDesign_ColorGuideItem>>();

        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_BOMItem, Ins_PageDesign_BOMItem_Factory>()
            .FromFactory<PrefabFactory<Ins_PageDesign_BOMItem>>();

        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_BOMItem_PartItem, Ins_PageDesign_BOMItem_PartItem_Factory>()
            .FromFactory<PrefabFactory<Ins_PageDesign_BOMItem_PartItem>>();

        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_StepItem_Callout, Ins_PageDesign_StepItem_Callout_Factory>()
            .FromFactory<PrefabFactory<Ins_PageDesign_StepItem_Callout>>();

        Container.BindFactory<UnityEngine.GameObject, Ins_PageDesign_CalloutArrowItem, Ins_PageDesign_CalloutArrowItem_Factory>()
            .FromFactory<PrefabFactory<Ins_PageDesign_CalloutArrowItem>>();

        Container.BindFactory<UnityEngine.GameObject, SBPopUpList, SBPopUpList_Factory>()
            .FromFactory<PrefabFactory<SBPopUpList>>();
    }
}

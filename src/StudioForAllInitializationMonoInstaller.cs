/*
 * Checks that both contest paths are set in the Inspector, then binds the updaters and
 * notification services. Most of these bindings use IfNotBound or the if-not-bound helpers.
 */
using Script.ActivityTracking.General;
using Script.Patcher;
using Script.Services;
using Script.StudioZenject;
using Studio.Common.Path;
using System;
using System.Text;
using UnityEngine.SceneManagement;
using Zenject;

/// <summary>
///     This Installer is responsible for binding in classes that can be used during both
///     the start-up sequence and running the Studio app
/// </summary>
public class StudioForAllInitializationMonoInstaller : MonoInstaller
{
    [UnityEngine.Tooltip("URL to the Contest Info. Server")]
    public DynamicPathBase contestInfoServerURL;
    [UnityEngine.Tooltip("Path to the cached Contest Info. folder")]
    public DynamicPathBase localContestInfoFolderPath;
    public override void InstallBindings()
    {
        // Runs first, so a missing path throws before ContestPaletteUpdater's arguments read
        // .Path.
        Validate();

        Container.BindInterfacesAndSelfTo<ContestPaletteUpdater>().AsSingle()
            .WithArguments(this.contestInfoServerURL.Path, localContestInfoFolderPath.Path)
            .NonLazy().IfNotBound();

        Container.Bind<NewPartsUpdater>().AsSingle().IfNotBound();

        Container.Bind<ReplaceInfoUpdater>().AsSingle().IfNotBound();

        Container.BindInterfacesTo<ReportShowHomeScreenSettingOnce>().AsSingle();

        ZenjectUtility.BindInterfacesToIfNotBound<ICriticalNotificationService, CriticalNotificationService>(Container)?.AsSingle();
        ZenjectUtility.BindInterfacesToIfNotBound<IWebCache<UnityEngine.Texture2D>, WebTextureCache>(Container)?.AsSingle();
    }

    private void Validate()
    {
        bool IsAllValid = true;
        StringBuilder sb = new StringBuilder();
        // & binds tighter than |, and neither operator short-circuits, so both fields are always
        // checked and sb names each missing one. With both fields unset, sb holds
        // "DynamicPathBase, DynamicPathBase, ".
        if (IsAllValid & IsMissingReference(contestInfoServerURL, typeof(DynamicPathBase), sb) |
            IsMissingReference(localContestInfoFolderPath, typeof(DynamicPathBase), sb))
        {
            throw new ZenjectException($"The following settings have not been configured in the MonoInstaller. \n Scene: {SceneManager.GetActiveScene().name} \n Missing Settings: {sb}");
        }
    }

    /// <summary>
    /// Appends the type name, not the field name, so two missing fields of one type read alike in
    /// the message.
    /// </summary>
    private bool IsMissingReference(System.Object fieldReference, Type type, StringBuilder sb)
    {
        if (fieldReference != null) return false;
        sb.Append($"{type.Name}, ");
        return true;
    }
}

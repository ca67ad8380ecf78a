/*
 * Zenject installer that creates one overlay shadow root and binds it for injection. The prefab is
 * instantiated through the container so its own dependencies are injected. It is parented to the
 * scene's UIRoot without keeping world position. Its widget is anchored on all four edges to the
 * UIRoot with zero offsets, so it stretches to fill it. Anchors refresh every update, and the
 * instance is bound as a single object for itself and all its interfaces.
 */
using UI_Script;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

[CreateAssetMenu(fileName = "OverlayShadowPanelRoot_ScriptableObjectInstaller", menuName = "Installers/OverlayShadowPanelRoot_ScriptableObjectInstaller")]
public class OverlayShadowPanelRoot_ScriptableObjectInstaller : ScriptableObjectInstaller<OverlayShadowPanelRoot_ScriptableObjectInstaller>
{
    [SerializeField]
    [Tooltip("Overlay Shadow Panel Root Prefab")]
    private OverlayShadowPanelRoot _shadowPanelPrefab;

    public override void InstallBindings()
    {
        // Needs a UIRoot in the scene at the time bindings are installed.
        Transform uiRoot = FindObjectOfType<UIRoot>().transform;

        OverlayShadowPanelRoot shadowPanelInstance = Container.InstantiatePrefabForComponent<OverlayShadowPanelRoot>(_shadowPanelPrefab);
        shadowPanelInstance.transform.SetParent(uiRoot, false);
        UIWidget widget = shadowPanelInstance.GetComponent<UIWidget>();
        widget.topAnchor.Set(uiRoot, 1, 0);
        widget.bottomAnchor.Set(uiRoot, 0, 0);
        widget.rightAnchor.Set(uiRoot, 1, 0);
        widget.leftAnchor.Set(uiRoot, 0, 0);
        widget.updateAnchors = UIRect.AnchorUpdate.OnUpdate;

        Container.BindInterfacesAndSelfTo<OverlayShadowPanelRoot>().FromInstance(shadowPanelInstance).AsSingle();
    }
}

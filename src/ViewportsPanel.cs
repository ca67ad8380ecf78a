/*
 * Builds and lays out the panel that holds up to four viewports. Start builds the viewports from
 * the preferences, subscribes to viewport-layout signals and panel-size events, and applies the
 * current layout. When the requested count differs from the number of children, all children are
 * destroyed and new viewports are made from the prefab through the Zenject factory, each copying
 * an earlier orbit state. When the count matches, the existing viewports are only renumbered and
 * reconfigured.
 */
using UnityEngine;
using Zenject;
using Studio.Application.Signals;
using Script.UI_Script.Viewport;

public class ViewportsPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject _viewportPrefab = null;

    private Viewport_Factory _viewportPrefabFactory;
    private ViewportsManager _viewportsManager;
    private SignalBus _signalBus;
    private Preferences _preferences;

    private void OnLayoutChanged()
    {
        var panelWidget = GetComponent<UIWidget>();
        var layoutInfo = _preferences.LayoutInfo;

        // Each anchor is offset inward from its own edge, which is why the right offset is
        // negative: with RightWidth 300, the panel's right edge sits 300 in from the parent's.
        panelWidget.leftAnchor.absolute = layoutInfo.LeftWidth;
        panelWidget.rightAnchor.absolute = -layoutInfo.RightWidth;
        panelWidget.bottomAnchor.absolute = layoutInfo.BottomHeight;
        panelWidget.BroadcastMessage("UpdateAnchors");
    }

    private void OnViewportsLayoutChanged()
    {
        reInitViewports();
    }

    private void reInitViewports()
    {
        ViewportsLayoutInfo viewportsLayoutInfo = _preferences.ViewportsLayoutInfo;
        if (transform.childCount != viewportsLayoutInfo.NumOfViewport)
        {
            // The current viewport's orbit control is kept as the fallback for any new viewport
            // beyond the old count.
            OrbitControl savedOrbitControl;

            if(_viewportsManager.CurrentViewport != null)
            { 
                 savedOrbitControl = _viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl;
            }
            else
            {
                savedOrbitControl = null;

            }

            System.Collections.Generic.List<OrbitControl> savedOrbitControlList = new System.Collections.Generic.List<OrbitControl>();

            foreach (Viewport vp in _viewportsManager.ViewportList)
            {
                savedOrbitControlList.Add(vp.ViewportCameraRig.OrbitControl);
            }

            // Destroy takes effect at the end of the frame, so the saved orbit controls below can
            // still be read by apply.
            _viewportsManager.ViewportList.Clear();


            for (int i = 0; i < transform.childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
            // Every new rig's UIViewport uses the panel's sibling "Camera_UI" camera as its
            // source.
            Camera sourceCamera = transform.parent.Find("Camera_UI").GetComponent<Camera>();


            // At most four viewports are built, whatever NumOfViewport asks for.
            for (int i = 0; i < viewportsLayoutInfo.NumOfViewport && i < 4; i++)
            {
                GameObject viewportGO = _viewportPrefabFactory.Create(_viewportPrefab).gameObject;
                var viewport = viewportGO.GetComponent<Viewport>();
                viewport.LocalIndex = i;
                viewportGO.transform.SetParent(transform);
                var viewportCameraRig = viewport.GetComponentInChildren<ViewportCameraRig>();
                viewportCameraRig.UIViewport.sourceCamera = sourceCamera;
                viewportGO.name = "Viewport";
                // Going from 2 to 4 viewports, viewports 0 and 1 take the old viewports' orbit
                // states, and 2 and 3 copy the previously current one.
                if (i < savedOrbitControlList.Count)
                {
                    viewportCameraRig.OrbitControl.apply(savedOrbitControlList[i]);
                }
                else if(savedOrbitControl != null)
                { 
                    viewportCameraRig.OrbitControl.apply(savedOrbitControl);
                }

                _viewportsManager.ViewportList.Add(viewport);

                // After the loop, the last viewport created is the current one.
                _viewportsManager.CurrentViewport = viewport;
            }
        }
        else
        {
            reConfigureViewports();
        }
    }

    private void reConfigureViewports()
    {
        Viewport[] collection = gameObject.GetComponentsInChildren<Viewport>();
        int index = 0;

        foreach(Viewport item in collection)
        {
            // Viewports with LocalIndex -1 are skipped and keep it; the rest are numbered
            // consecutively in hierarchy order.
            if( item.LocalIndex != -1 )
            {
                item.LocalIndex = index++ ;
                item.reConfigure();
            }
        }
    }
    void Start()
    {
        reInitViewports();
        _signalBus.Subscribe<ViewportLayoutChangedSignal>(OnViewportsLayoutChanged);
        _preferences.LayoutInfo.onChangedBuildingPalettePanelSize += OnLayoutChanged;
        _preferences.LayoutInfo.onChangedRightPanelSize += OnLayoutChanged;

        // Applies the current panel sizes once, since the events fire only on later changes.
        OnLayoutChanged();
    }

    void OnDestroy()
    {
        _signalBus.TryUnsubscribe<ViewportLayoutChangedSignal>(OnViewportsLayoutChanged);
        _preferences.LayoutInfo.onChangedBuildingPalettePanelSize -= OnLayoutChanged;
        _preferences.LayoutInfo.onChangedRightPanelSize -= OnLayoutChanged;
    }
    [Inject]
    public void Init(Viewport_Factory viewportPrefabFactory, ViewportsManager viewportsManager, SignalBus signalBus, Preferences preferences)
    {
        _viewportPrefabFactory = viewportPrefabFactory;
         _viewportsManager = viewportsManager;
        _signalBus = signalBus;
        _preferences = preferences;
    }
}

/// <summary>
/// Zenject factory used by reInitViewports: Create receives the viewport prefab and returns a
/// Viewport.
/// </summary>
public class Viewport_Factory : PlaceholderFactory<GameObject, Script.UI_Script.Viewport.Viewport> { }

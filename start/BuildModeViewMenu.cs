// The start's stand-in for the build-mode scene's replace tab, colour validator panel and colour-palette
// filter: the scene file is not shipped, so each object is made here with just the children and
// components the program's scripts look up in it.
using System.Linq;
using UnityEngine;

namespace Studio.Start
{
    public static class BuildModeViewMenu
    {
        /// <summary>This area's objects under the UI root (after the building palette), and the player's log of them.</summary>
        public static void Build(GameObject uiRoot)
        {
            ReplaceTab(uiRoot.transform.Find("BuildingPalettePanel").gameObject);
            EngineLoop.AfterLateUpdate += LogReplaceTab;
            EngineLoop.AfterLateUpdate += LogGround;
            EngineLoop.AfterLateUpdate += LogCamera;
            ColorValidator(uiRoot);
            EngineLoop.AfterLateUpdate += LogColorValidator;
        }

        /// <summary>
        /// The replacement data's folder: the one the replace manager reads (the path manager's, in
        /// this machine's local application data), so the update step writes its data there.
        /// </summary>
        public static string ReplaceInfoFolder =>
            ((Studio.Application.Configuration.Path.StudioPathInfoManager)System.Runtime.CompilerServices.RuntimeHelpers
                .GetUninitializedObject(typeof(Studio.Application.Configuration.Path.StudioPathInfoManager))).StudioReplaceInfoDirectory;

        private static GameObject Child(GameObject parent, string name, params System.Type[] components)
        {
            var child = Prefabs.Child(parent, name);
            foreach (var component in components)
            {
                child.AddComponent(component);
            }
            return child;
        }

        /// <summary>
        /// The building palette's second tab (replace): the suggested parts for the selection in a
        /// gallery (its scroll view, grid, scroll bar and description area), each tile swapping the
        /// selected parts for its part when clicked.
        /// </summary>
        private static void ReplaceTab(GameObject palettePanel)
        {
            var replace = Child(palettePanel, "Replace");
            var suggest = replace.AddComponent<BuildingPalettePanel_Replace_Suggest>();
            suggest.subTitle_Widget = Child(replace, "SubTitle", typeof(UIWidget)).GetComponent<UIWidget>();
            var galleryView = Child(replace, "GalleryView");
            var galleryWidget = galleryView.AddComponent<UIWidget>();
            galleryWidget.width = 300;
            galleryWidget.height = 400;
            suggest.galleryView_Widget = galleryWidget;
            Child(Child(galleryView, "OverlayPanelForScrollBar"), "Scrollbar", typeof(UIScrollBar));
            var scrollView = Child(galleryView, "Scroll View", typeof(UIPanel), typeof(UIScrollView));
            Child(scrollView, "Grid", typeof(UIWidget), typeof(UIGrid));
            var description = Child(scrollView, "DescriptionArea", typeof(UIWidget));
            Child(description, "Description", typeof(UILabel), typeof(UIEventListener));
            Child(description, "Title", typeof(UILabel));
            Child(description, "Icon", typeof(UISprite));
            var gallery = scrollView.AddComponent<GalleryPanel_Replace_Suggested>();
            gallery.BuildingPalettePanel_Mono = suggest;
            SceneBuilder.Set(gallery, "_texturePrefab", Resources.CreatePrefab("Texture_Replace", ReplaceTile));
            replace.SetActive(false);
            palettePanel.GetComponent<SBTabControl>().m_ContentList.Add(replace);
        }

        /// <summary>A suggested part's tile: its picture with the collider a click hits, frame, description and quantity labels.</summary>
        private static void ReplaceTile(GameObject root)
        {
            root.layer = LayerMask.NameToLayer("UI");
            root.AddComponent<UITexture>().autoResizeBoxCollider = true;
            root.AddComponent<BoxCollider>();
            Child(root, "border", typeof(UIWidget));
            Child(root, "background", typeof(UISprite));
            var tile = root.AddComponent<BrickTexture_Replace>();
            tile.m_labelDesc = Child(Child(root, "Desc", typeof(UIWidget)), "Label", typeof(UILabel)).GetComponent<UILabel>();
            tile.m_Label_Qty = Child(root, "Qty", typeof(UILabel)).GetComponent<UILabel>();
            tile.m_flexibleIndicatorSprite = Child(root, "indicator", typeof(UISprite)).GetComponent<UISprite>();
            tile.blinkSprite = Child(root, "Blink", typeof(UISprite)).GetComponent<UISprite>();
        }

        /// <summary>
        /// The colour validator's tab and panel : the issue count,
        /// the flow of issues (each a row made from the panel's template), the auto-fix button that
        /// gives every issued part its suggested colour, and the bar that recolours several issues.
        /// </summary>
        private static void ColorValidator(GameObject uiRoot)
        {
            // Shown when the scene loads (its validator follows the file from then on), then hidden by its tab.
            var panel = Child(uiRoot, "ColorValidator", typeof(UIWidget));
            var validator = panel.AddComponent<PriviNex.UI.ColorValidatorUIBehaviour>();
            var autoFix = Child(panel, "AutoFix", typeof(UISprite), typeof(BoxCollider)).AddComponent<SBButton>();
            EventDelegate.Add(autoFix.onClick, validator.DoFixAll);
            SceneBuilder.Set(validator, "autoFixButton", autoFix);
            var scrollView = Child(panel, "Scroll View", typeof(UIPanel));
            SceneBuilder.Set(validator, "scrollbarRoot", scrollView);
            SceneBuilder.Set(validator, "contentRootUIFlow", Child(scrollView, "Content", typeof(UIFlow)).GetComponent<UIFlow>());
            SceneBuilder.Set(validator, "infoLabel", Child(panel, "Info", typeof(UILabel)).GetComponent<UILabel>());
            SceneBuilder.Set(validator, "partUITemplate", PartIssue(Child(panel, "PartIssue")));
            var groupApply = Child(panel, "GroupApply", typeof(UIWidget));
            groupApply.SetActive(false);
            var group = groupApply.AddComponent<PriviNex.UI.ColorValidatorGroupApplyUIBehaviour>();
            SceneBuilder.Set(group, "cvScrollView", scrollView.AddComponent<UIWidget>());
            SceneBuilder.FillSerializedFields(group, null);
            SceneBuilder.Set(validator, "groupApplyUI", group);
            SceneBuilder.FillSerializedFields(validator, null);
            ColorLists(panel);

            var tab = Child(uiRoot, "ColorValidatorTab", typeof(UISprite), typeof(BoxCollider)).AddComponent<PriviNex.UI.TabButtonUIBehaviour>();
            SceneBuilder.Set(tab, "indicator", Child(tab.gameObject, "Indicator", typeof(UISprite)));
            SceneBuilder.Set(tab, "content", panel);
            SceneBuilder.Set(tab, "notifyTarget", panel);
        }

        /// <summary>
        /// An issue's row: its closed, opened and extended parts, the part's name and icons, its
        /// colour and suggested colour, and the buttons the script shows by its state.
        /// </summary>
        private static GameObject PartIssue(GameObject row)
        {
            var widget = row.AddComponent<UIWidget>();
            var issue = row.AddComponent<PriviNex.UI.ColorValidatorPartUIBehaviour>();
            SceneBuilder.Set(issue, "widget", widget);
            foreach (var part in new[] { "closedUI", "openedUI", "extendedUI" })
            {
                SceneBuilder.Set(issue, part, Child(row, part, typeof(UIWidget)).GetComponent<UIWidget>());
            }
            var opened = row.transform.Find("openedUI").gameObject;
            foreach (var name in new[] { "applyButton", "colorUI", "delineator", "extendedUngroupButton", "linkAlert", "ungroupButton" })
            {
                SceneBuilder.Set(issue, name, Child(opened, name, typeof(UISprite)));
            }
            // The colour lists sit in the opened part, drawn only while an issue is open.
            var picker = Child(opened, "colorPickerUI").AddComponent<PriviNex.UI.ColorPickerUIBehaviour>();
            SceneBuilder.FillSerializedFields(picker, null);
            SceneBuilder.Set(issue, "colorPickerUI", picker);
            var menu = Child(opened, "studioColorMenuUI").AddComponent<PriviNex.UI.StudioColorMenuUIBehaviour>();
            SceneBuilder.FillSerializedFields(menu, null);
            SceneBuilder.Set(issue, "studioColorMenuUI", menu);
            SceneBuilder.Set(issue, "partNameLabel", Child(row, "Name", typeof(UILabel)).GetComponent<UILabel>());
            SceneBuilder.Set(issue, "resizeChildren", new System.Collections.Generic.List<UIWidget>());
            SceneBuilder.FillSerializedFields(issue, null);
            return row;
        }

        /// <summary>Each colour list below the object: the scroll views of its tiles and colour families, and the tiles' scroll bar.</summary>
        private static void ColorLists(GameObject root)
        {
            foreach (var list in root.GetComponentsInChildren<PriviNex.UI.ColorPickerUIBehaviour>(true).Cast<Component>()
                         .Concat(root.GetComponentsInChildren<PriviNex.UI.StudioColorMenuUIBehaviour>(true)).Select(list => list.gameObject))
            {
                var tiles = Child(list, "ColorTilesScrollViewParent");
                Child(Child(tiles, "ColorTilesScrollView", typeof(UIPanel), typeof(UIScrollView)), "flowLayout", typeof(UIFlow));
                Child(Child(tiles, "OverlayPanelForScrollBar"), "Scrollbar", typeof(UIScrollBar));
                Child(Child(Child(list, "ColorFamiliesScrollViewParent"), "ColorFamiliesScrollView"), "flowLayout", typeof(UIFlow));
            }
        }

        private static string s_LastColorValidator;

        /// <summary>The player's log of the colour validator while it is open: its count and its issues.</summary>
        private static void LogColorValidator()
        {
            var validator = Object.FindObjectOfType<PriviNex.UI.ColorValidatorUIBehaviour>();
            if (!validator)
            {
                s_LastColorValidator = null;
                return;
            }
            var issues = validator.GetComponentsInChildren<PriviNex.UI.ColorValidatorPartUIBehaviour>()
                .Where(issue => issue.Manipulator != null)
                .Select(issue => $"{issue.transform.Find("Name").GetComponent<UILabel>().text} colour {issue.Manipulator.SrcColor} (suggested {issue.Manipulator.SuggestedColor})");
            var text = $"[start] colour validator: {validator.transform.Find("Info").GetComponent<UILabel>().text}: {string.Join(", ", issues)}";
            if (text != s_LastColorValidator)
            {
                s_LastColorValidator = text;
                Debug.Log(text);
            }
        }

        private static string s_LastCamera;

        /// <summary>The player's log of the current viewport's camera: the point it orbits, its distance, angles and projection.</summary>
        private static void LogCamera()
        {
            var rig = ViewportsManager.Instance?.CurrentViewport?.ViewportCameraRig;
            var orbit = rig?.OrbitControl;
            if (!orbit)
            {
                return;
            }
            var target = orbit.TargetPos;
            var text = System.FormattableString.Invariant($"[start] camera {orbit.ViewportCameraOrientation}: target ({target.x:0.#} {target.y:0.#} {target.z:0.#}), distance {orbit.ZoomDistance:0.#}, angles {Degrees(orbit.theta):0.#} {Degrees(orbit.fai):0.#}, {(rig.Cameras.FirstOrDefault()?.orthographic == true ? "orthographic" : "perspective")}{(Screen.fullScreen ? ", full screen" : "")}");
            if (text != s_LastCamera)
            {
                s_LastCamera = text;
                Debug.Log(text);
            }
        }

        /// <summary>An angle in degrees, -180 and 180 alike (the orbit keeps its angles within either).</summary>
        private static float Degrees(float radians) => Mathf.Round(radians * Mathf.Rad2Deg * 10f) / 10f is var degrees && degrees <= -180f ? degrees + 360f : degrees;

        private static string s_LastGround;

        /// <summary>The player's log of the ground plate: shown or hidden, its area in studs and its height.</summary>
        private static void LogGround()
        {
            var ground = Object.FindObjectOfType<Ground>();
            if (!ground || ground.BasePlateInfo.Rect.width == 0f)
            {
                return;
            }
            var rect = ground.BasePlateInfo.Rect;
            var text = $"[start] ground {(ground.GetComponent<MeshRenderer>().enabled ? "shown" : "hidden")}: {rect.width / 20f} x {rect.height / 20f} studs from ({rect.x} {rect.y}), altitude {ground.BasePlateInfo.Altitude}, at y {ground.transform.localPosition.y}, dragged parts land at y {Ground.GroundYForDraggingBrick}";
            if (text != s_LastGround)
            {
                s_LastGround = text;
                Debug.Log(text);
            }
        }

        private static string s_LastReplaceTab;

        /// <summary>The player's log of the replace tab while it is shown: the parts it suggests for the selection.</summary>
        private static void LogReplaceTab()
        {
            var gallery = Object.FindObjectOfType<GalleryPanel_Replace_Suggested>();
            if (!gallery)
            {
                s_LastReplaceTab = null;
                return;
            }
            var tiles = gallery.transform.Find("Grid").Cast<Transform>()
                .Where(tile => tile.gameObject.activeSelf)
                .Select(tile => tile.GetComponent<BrickTexture_Replace>().BucketItem)
                .Where(item => item != null)
                .Select(item => $"{item.ModelFileName} ({item.Description})");
            var text = $"[start] replace tab: suggested parts {string.Join(", ", tiles)}";
            if (text != s_LastReplaceTab)
            {
                s_LastReplaceTab = text;
                Debug.Log(text);
            }
        }
    }
}

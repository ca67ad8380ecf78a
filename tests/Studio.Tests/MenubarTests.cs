using System.Reflection;
using Script.Services;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// The Windows menu bar as the start builds it: a menu opened by a click shows its drop-down
    /// list, and a click on an item there runs the menu handler's action of the item's label.
    /// </summary>
    [Collection("Engine")]
    public class MenubarTests
    {
        [Fact]
        public void ItemsClickedInTheOpenedEditMenu_SelectAndDeleteTheModelsParts()
        {
            // MenuHandler over a model of two parts, with the services its Edit actions reach.
            using var scene = new MenuHandlerTests();
            var container = new DiContainer();
            container.BindFactory<GameObject, SBPopUpList, SBPopUpList_Factory>().FromFactory<PrefabFactory<SBPopUpList>>();
            var uiCamera = new GameObject("Camera_UI");
            uiCamera.AddComponent<Camera>();
            uiCamera.AddComponent<UICamera>();
            var bar = new GameObject("Menubar");
            bar.AddComponent<UIPanel>();
            var edit = new GameObject("Edit");
            edit.transform.SetParent(bar.transform);
            edit.AddComponent<UIWidget>();
            edit.AddComponent<UIEventListener>();
            var menu = edit.AddComponent<SBPopupListRoot>();
            menu.openOn = SBPopupListRoot.OpenOn.Manual;
            typeof(SBPopupListRoot).GetField("_popupListPrefab", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(menu, Resources.CreatePrefab("EditMenu", list => PopupList(list, "Select All", "Delete")));
            bar.AddComponent<MenubarForWindow>();
            container.InjectGameObject(bar);
            EngineLoop.RunFrame(0.02f);

            ClickItem(edit, "Select All");
            ClickItem(edit, "Delete");

            Assert.Empty(LoadedFileService.Instance.LoadedFile.ActiveModel.SubLDrawPartsList);
            Assert.True(LoadedFileService.Instance.LoadedFile.IsModified);
        }

        /// <summary>Opens the menu, then clicks the item in its list, as the mouse does.</summary>
        private static void ClickItem(GameObject menu, string item)
        {
            UICamera.Click(menu);
            EngineLoop.RunFrame(0.02f);
            var list = menu.GetComponent<SBPopupListRoot>().PopUpGO;
            Assert.NotNull(list);
            UICamera.Click(list.transform.Find("FlowLayout/" + item).gameObject);
            EngineLoop.RunFrame(0.02f);
        }

        /// <summary>A drop-down list with its frame and its items (each with the parts its script looks up).</summary>
        private static void PopupList(GameObject list, params string[] items)
        {
            list.tag = "PopUpList";
            list.AddComponent<SBPopUpList>();
            var flow = Child(list, "FlowLayout");
            flow.AddComponent<UIFlow>();
            foreach (var frame in new[] { "border", "background", "shadow" })
            {
                Child(list, frame).AddComponent<UISprite>();
            }
            foreach (var label in items)
            {
                var item = Child(flow, label);
                item.tag = list.tag;
                item.AddComponent<UIWidget>();
                item.AddComponent<BoxCollider>();
                Child(item, "Icon").AddComponent<UISprite>();
                Child(item, "Text").AddComponent<UILabel>().text = label;
                Child(item, "ShortCutText").AddComponent<UILabel>();
                Child(item, "SubMenuIndicator").AddComponent<UISprite>();
                item.AddComponent<SBMenuItem_Style6>();
            }
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}

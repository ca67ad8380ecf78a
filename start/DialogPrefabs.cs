// The start's stand-in for the engine's prefab assets of the NGUI dialogs the program loads from its
// resources or from an installer's prefab field: each holds just the children and components its
// script looks up (by Find path, GetComponent or serialized field), and its root carries the event
// tag the dialog lets through while it is open.
using System;
using UnityEngine;

namespace Studio.Start
{
    public static class DialogPrefabs
    {
        /// <summary>The scene object named by the path (made along it as needed), with a new component.</summary>
        public static T Add<T>(GameObject root, string path) where T : Component
        {
            var node = root.transform;
            foreach (var name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                var child = node.Find(name);
                if (child == null)
                {
                    child = new GameObject(name).transform;
                    child.SetParent(node, false);
                }
                node = child;
            }
            return node.gameObject.AddComponent<T>();
        }

        /// <summary>A button: its sprite (the widget), the button and its label.</summary>
        private static T Button<T>(GameObject root, string path) where T : Component
        {
            Add<UISprite>(root, path);
            Add<UILabel>(root, path + "/Label");
            return root.transform.Find(path).gameObject.AddComponent<T>();
        }

        /// <summary>A dialog's root: the widget it is dragged by, and the event tag its buttons pass with.</summary>
        private static void Window(GameObject root, string tag)
        {
            root.tag = tag;
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
        }

        /// <summary>The panels every NGUI dialog and drop-down list is put under (by name), under each scene's NGUI root.</summary>
        public static void OverlayPanels(GameObject uiRoot)
        {
            Add<UIPanel>(uiRoot, "PanelForOverlay").gameObject.AddComponent<PanelForOverlay>();
            Add<UIPanel>(uiRoot, "PanelForOverlayDepth1").depth = 1;
        }

        /// <summary>The shadow an overlay panel puts behind a dialog.</summary>
        public static void Shadow(GameObject root)
        {
            root.AddComponent<UISprite>();
        }

        /// <summary>A message with one button: title, message, the Okay button and the close button.</summary>
        public static void OkayWindow(GameObject root)
        {
            Window(root, "PopUpMessage");
            var script = root.AddComponent<OkayWindow>();
            SceneBuilder.Set(script, "panelMain", Add<UIPanel>(root, "Panel"));
            SceneBuilder.Set(script, "widgetMain", root.GetComponent<UIWidget>());
            SceneBuilder.Set(script, "labelTitle", Add<UILabel>(root, "Panel/Title/Label"));
            SceneBuilder.Set(script, "eventListenerClose", Add<UIEventListener>(root, "Panel/Title/Close"));
            SceneBuilder.Set(script, "labelMsg", Add<UILabel>(root, "Panel/Msg"));
            var okay = Button<UIButton>(root, "Panel/Okay");
            SceneBuilder.Set(script, "buttonOkay", okay);
            SceneBuilder.Set(script, "widgetOkay", okay.GetComponent<UISprite>());
            SceneBuilder.Set(script, "labelOkay", okay.GetComponentInChildren<UILabel>());
        }

        /// <summary>A prompt for a text: title and close button, its label, the input field, Okay and the error message.</summary>
        public static void TextInputWindow(GameObject root)
        {
            Window(root, "PopUpDialog");
            Add<UIPanel>(root, "Panel");
            Add<UILabel>(root, "Panel/Title/Label");
            Add<UIEventListener>(root, "Panel/Title/Close");
            Add<UILabel>(root, "Panel/Label");
            Add<UILabel>(root, "Panel/ErrorMsg").enabled = false;
            Button<UIButton>(root, "Panel/Okay");
            root.AddComponent<TextInputWindow>().inputText = Add<UIInput>(root, "Panel/textInputField");
        }

        /// <summary>The offer of an update: title and close button, message, "Not now" and "Update now".</summary>
        public static void UpdateCancelWindow(GameObject root)
        {
            Window(root, "PopUpMessage");
            Add<UIPanel>(root, "Panel");
            Add<UILabel>(root, "Panel/Title/Label");
            Add<UIEventListener>(root, "Panel/Title/Close");
            Add<UILabel>(root, "Panel/Msg");
            Button<UIButton>(root, "Panel/Not now");
            Button<UIButton>(root, "Panel/Update now");
            root.AddComponent<UpdateCancelWindow>();
        }

        /// <summary>The offer to repair after a failed start: message, Yes, No, MoreInfo and the close button.</summary>
        public static void FailedToInitializeTroubleShootWindow(GameObject root)
        {
            Window(root, "PopUpMessage");
            Add<UIPanel>(root, "Panel");
            Add<UIEventListener>(root, "Panel/Title/Close");
            Add<UILabel>(root, "Panel/Msg");
            Button<UIButton>(root, "Panel/Yes");
            Button<UIButton>(root, "Panel/No");
            Button<UIButton>(root, "Panel/MoreInfo");
            root.AddComponent<FailedToInitializeTroubleShootWindow>();
        }

        /// <summary>Save, Don't Save or Cancel: the question, the three buttons and the close button.</summary>
        public static void SaveNoCancelMessageDialog(GameObject root)
        {
            Window(root, "PopUpMessage");
            Add<UILabel>(root, "descriptionLabel");
            Button<UIButton>(root, "Yes");
            Button<UIButton>(root, "Don't Save");
            Button<UIButton>(root, "Cancel");
            Add<UIEventListener>(root, "Title/Close");
            root.AddComponent<SaveNoCancelMessageDialog>();
        }

        /// <summary>The question before instruction mode: Okay, Cancel, close and "don't show again".</summary>
        public static void SwitchingToInstructionMakerDialog(GameObject root)
        {
            Window(root, "PopUpMessage");
            var script = root.AddComponent<SwitchingToInstructionMakerDialog>();
            script.m_Button_Okay = Button<UIButton>(root, "Okay");
            script.m_Button_Cancel = Button<UIButton>(root, "Cancel");
            script.m_Button_Close = Button<SBButton>(root, "Close");
            script.m_Button_DontShowAgain = Button<SBButton>(root, "DontShowAgain");
        }

        /// <summary>The tutorial's preparation: its script, which shows the progress of the parts it loads.</summary>
        public static void PrepareTutorial(GameObject root)
        {
            root.AddComponent<Tutorial_PrepareTutorial>();
        }

        /// <summary>The tutorial's opening: Start, Not now and the close button.</summary>
        public static void TutorialStart(GameObject root)
        {
            var script = root.AddComponent<Tutorial_Start>();
            script.startButton = Button<SBButton>(root, "Start");
            script.notNowButton = Button<SBButton>(root, "NotNow");
            script.closeButton = Button<SBButton>(root, "Close");
        }

        /// <summary>A mission of the tutorial: its picture, progress bar, title and description, and Close, Previous and Next.</summary>
        public static void TutorialMission(GameObject root)
        {
            root.AddComponent<UIWidget>().width = 400;
            var script = root.AddComponent<Tutorial_Mission>();
            script.mainSprite = Add<UISprite>(root, "Image");
            script.progressSprite = Add<UISprite>(root, "Progress");
            script.titleLabel = Add<UILabel>(root, "Title");
            script.descLabel = Add<UILabel>(root, "Description");
            script.closeButton = Button<SBButton>(root, "Close");
            script.prevButton = Button<SBButton>(root, "Prev");
            script.nextButton = Button<SBButton>(root, "Next");
            script.blinkSprite = Add<UISprite>(root, "Next/Blink");
            script.blinkSprite.enabled = false;
        }

        /// <summary>The praise after a mission: its picture, progress bar, text and close button.</summary>
        public static void TutorialSuccess(GameObject root)
        {
            root.AddComponent<UIWidget>().width = 400;
            var script = root.AddComponent<Tutorial_Success>();
            script.mainSprite = Add<UISprite>(root, "Image");
            script.progressSprite = Add<UISprite>(root, "Progress");
            script.descLabel = Add<UILabel>(root, "Description");
            script.closeButton = Button<SBButton>(root, "Close");
        }

        /// <summary>The tutorial's end: Finish and the close button.</summary>
        public static void TutorialFinish(GameObject root)
        {
            var script = root.AddComponent<Tutorial_Finish>();
            script.finishButton = Button<SBButton>(root, "Finish");
            script.closeButton = Button<SBButton>(root, "Close");
        }

        /// <summary>The blinking frame the tutorial puts over the control to use next.</summary>
        public static void TutorialBlinkSprite(GameObject root)
        {
            root.AddComponent<UISprite>();
            root.AddComponent<Tutorial_BlinkSprite>();
        }

        /// <summary>The blocker the tutorial puts over an area it keeps closed: a widget that takes the clicks.</summary>
        public static void TutorialEventGuard(GameObject root)
        {
            var guard = Add<UIWidget>(root, "Guard");
            guard.gameObject.AddComponent<BoxCollider>();
            guard.gameObject.AddComponent<Tutorial_EventGuard>();
        }
    }
}

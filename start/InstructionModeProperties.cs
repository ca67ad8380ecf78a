// Page design's properties panel (scene 2) as the scene file would hold it: the item properties'
// pages, one a tab in the order Ins_PageDesign_Properties switches them, the step page's sections,
// and the global style tab with its collapsable sections. Each page holds the parts its script's
// fields name; nothing is drawn.
using System;
using UnityEngine;

namespace Studio.Start
{
    public static class InstructionModeProperties
    {
        /// <summary>The item property pages by tab index, and the sections a page holds below its own script.</summary>
        private static readonly (string Name, Type Script, Type[] Sections)[] Pages =
        {
            ("Page", typeof(Ins_PageDesign_Properties_Page), null),
            ("Step", typeof(Ins_PageDesign_Properties_Step), new[] { typeof(Ins_PageDesign_StepProperties_StepComponent), typeof(Ins_PageDesign_StepProperties_StepScale),
                typeof(Ins_PageDesign_StepPreviewProperties_CameraSetup), typeof(Ins_PageDesign_StepPreviewProperties_ModelOrientation) }),
            ("PartList", typeof(Ins_PageDesign_Properties_PartsList), null),
            ("StepNumber", typeof(Ins_PageDesign_properties_StepNumber), null),
            ("SubmodelPreview", typeof(Ins_PageDesign_StepProperties_SubModel_Style), null),
            ("CallOut", typeof(Ins_PageDesign_CallOutProperties), null),
            ("CallOutStep", typeof(Ins_PageDesign_Properties_CalloutStep), null),
            ("Image", typeof(Ins_PageDesign_Properties_Image), null),
            ("Text", typeof(Ins_PageDesign_Properties_Text), null),
            ("Arrow", typeof(Ins_PageDesign_Properties_Arrow), null),
            ("SizeGuide", typeof(Ins_PageDesign_Properties_SizeGuide), null),
            ("BOM", typeof(Ins_PageDesign_BOMProperties), null),
            ("Lock", typeof(Ins_PageDesign_Properties_Lock), null),
            ("BufferExchange", typeof(Ins_PageDesign_Properties_BufferExchange), null),
            ("ColorGuide", typeof(Ins_PageDesign_Properties_ColorGuide), null),
        };

        /// <summary>The global style's sections: the style tab's collapsable widget of that field, and its page's script.</summary>
        private static readonly (string Field, Type Script)[] StyleSections =
        {
            ("m_Page", typeof(InsPageDesignPropertyPage)),
            ("m_StepNumber", typeof(InsPageDesignPropertyStepNumber)),
            ("m_PartsList", typeof(InsPageDesignPropertyPartList)),
            ("m_NewPartHighlight", typeof(InsPageDesignPropertyNewPartHighlight)),
            ("m_SubmodelPreview", typeof(InsPageDesignPropertySubmodelPreview)),
            ("m_CallOut", typeof(InsPageDesignPropertyCallOut)),
            ("m_SizeGuide", typeof(InsPageDesignPropertySizeGuide)),
        };

        /// <summary>
        /// Fills the panel's two tab controls: the item properties' pages (tab "Properties") and the
        /// global style (tab "Style"), each page shown only while its tab is active.
        /// </summary>
        public static Ins_PageDesign_Properties Build(GameObject pageDesign)
        {
            var panel = Prefabs.Child(pageDesign, "Properties");
            var widget = panel.AddComponent<UIWidget>();
            widget.width = 300;
            widget.height = 900;
            var properties = panel.AddComponent<Ins_PageDesign_Properties>();
            InstructionModePageDesign.Fill(properties);
            var items = properties.ProperticesTabControl;
            foreach (var (name, script, sections) in Pages)
            {
                var page = Page(items.gameObject, name, script);
                var sectionWidgets = new System.Collections.Generic.List<UIWidget>();
                foreach (var section in sections ?? Type.EmptyTypes)
                {
                    sectionWidgets.Add(Page(page, section.Name, section).GetComponent<UIWidget>());
                }
                if (sections != null)
                {
                    // The step page lays its sections out below its buttons (UpdateChildWidgetsLayout).
                    ((Ins_PageDesign_Properties_Step)page.GetComponent(script)).m_WidgetList_childWidgetList = sectionWidgets;
                }
                items.m_ContentList.Add(page);
            }
            items.SetActiveTab(0, false);

            var tabs = properties.TabControl;
            var style = Page(tabs.gameObject, "GlobalStyle", typeof(InsPageDesignProperty));
            foreach (var (field, script) in StyleSections)
            {
                var section = (CollapsableWidget)typeof(InsPageDesignProperty).GetField(field).GetValue(style.GetComponent<InsPageDesignProperty>());
                section.gameObject.AddComponent<UIWidget>();
                section.goTitle = Prefabs.Child(section.gameObject, "Title");
                section.goTitle.AddComponent<UIWidget>();
                section.goContainer = Page(section.gameObject, "Container", script);
            }
            tabs.m_ContentList.Add(items.gameObject);
            tabs.m_ContentList.Add(style);
            foreach (var tab in new[] { "Properties", "Style" })
            {
                var button = Prefabs.Child(tabs.gameObject, tab);
                button.AddComponent<BoxCollider>();
                tabs.m_tabButtonList.Add(button.AddComponent<SBButton>());
            }
            tabs.ConfigTabControl();
            tabs.SetActiveTab(0, false);
            if (!s_Logging)
            {
                // The page view's event outlives the scene: the player logs each selection and the page it shows, once.
                s_Logging = true;
                Ins_PageDesign_PageView.OnSelectingComponentChanged += LogSelection;
            }
            return properties;
        }

        private static bool s_Logging;

        /// <summary>The selected page item and the properties page shown for it.</summary>
        private static void LogSelection() => EngineLoop.Post(() =>
        {
            var view = Ins_PageDesign_PageView.Current;
            var items = Ins_PageDesign_Properties.current?.ProperticesTabControl;
            if (view != null && items != null && items.ActivedTabIndex >= 0 && items.ActivedTabIndex < Pages.Length)
            {
                Debug.Log($"[start] page item selected: {view.SelectingComponentType}, properties page {Pages[items.ActivedTabIndex].Name}");
            }
        });

        /// <summary>A page: a widget with its script and the parts the script's fields name, its inputs and drop-downs with their labels.</summary>
        private static GameObject Page(GameObject parent, string name, Type script)
        {
            var page = Prefabs.Child(parent, name);
            page.AddComponent<UIWidget>();
            InstructionModePageDesign.Fill((MonoBehaviour)page.AddComponent(script));
            foreach (var input in page.GetComponentsInChildren<UIInput>(true))
            {
                input.label = input.label ?? Label(input.gameObject);
                if (!input.GetComponent<BoxCollider>())
                {
                    input.gameObject.AddComponent<BoxCollider>();
                }
            }
            foreach (var list in page.GetComponentsInChildren<SBPopupListRoot>(true))
            {
                list.valueLabel = list.valueLabel ?? Label(list.gameObject);
            }
            return page;
        }

        private static UILabel Label(GameObject parent)
        {
            var label = Prefabs.Child(parent, "Label").AddComponent<UILabel>();
            label.ambigiousFont = new Font("Font");
            return label;
        }
    }
}

/*
 * Builds the instruction maker's page design properties panel in an engine scene whose container
 * already holds the program's services, with a two-step model open. It then drives the panel with
 * frames and clicks. Objects are built inactive, injected through the container and only then
 * activated, so their startup code runs with every dependency in place. EngineLoop.RunFrame
 * advances one frame of 0.02 s so the panel can update. The static Current page view is cleared
 * afterwards, as is the page card list in the first test, because later tests would otherwise see
 * them.
 */
using System;
using Script.InstructionMaker.DataV2;
using Script.LDrawFiles;
using Studio.Start;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>Page design's properties panel as the start builds it, joined by the program's services.</summary>
    [Collection("Engine")]
    public class PageDesignPropertiesTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(preferences: true);
        private readonly DiContainer _container;
        private readonly LDrawFile _file;

        public PageDesignPropertiesTests()
        {
            _container = _scene.Container;
            // The model has two steps, and each one places the empty sub-model block.ldr.
            _file = _scene.OpenModel("tower.ldr",
                "0 FILE tower.ldr", "0 Name: tower.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
                "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
                "0 NOFILE", "0 FILE block.ldr", "0 Name: block.ldr", "0 NOFILE");
            // The drop-downs' lists, as the instruction maker's installer binds their factory.
            _container.BindFactory<GameObject, SBPopUpList, SBPopUpList_Factory>().FromFactory<PrefabFactory<SBPopUpList>>();
            _container.BindInterfacesTo<InstructionMaker.PageDesign.Ins_PageDesign_ImageLibrary>().AsSingle();
            // A Preferences object is created only when none exists yet, so one made by an earlier
            // test is reused.
            if (Preferences.Instance == null)
            {
                new Preferences(null, null, null, null, null);
            }
        }

        public void Dispose()
        {
            _scene.Dispose();
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>
        /// The global style's callout fill checkbox turns the fill over, and undo takes the
        /// change back.
        /// </summary>
        [Fact]
        public void TheCalloutFillCheckboxOfTheGlobalStyle_IsUndone()
        {
            _container.BindFactory<Ins_InsData, Ins_InsData.Factory>();
            _container.BindFactory<Ins_InsData, ContentItemCollectionData, ContentItemCollectionData.Factory>();
            _container.BindFactory<Ins_InsData, Ins_PageItemData, Ins_PageItemData.Factory>();
            // The instruction data comes from its factory, so its collections and page items are
            // made by the factories bound just above.
            var insData = _container.Resolve<Ins_InsData.Factory>().Create();
            _file.SetInsData(insData);
            // Page design's page list and page view, which its undo actions read the selection from.
            var views = new GameObject("PageViews");
            // Unity does not wake components added to an inactive object, so the page list and
            // view stay dormant while they are set as Current.
            views.SetActive(false);
            Ins_PageDesign_PageCardList.Current = views.AddComponent<Ins_PageDesign_PageCardList>();
            Ins_PageDesign_PageView.Current = views.AddComponent<Ins_PageDesign_PageView>();
            var pageDesign = new GameObject("PageDesign");
            pageDesign.SetActive(false);
            var properties = InstructionModeProperties.Build(pageDesign);
            _container.InjectGameObject(pageDesign);
            pageDesign.SetActive(true);
            EngineLoop.RunFrame(0.02f);
            UICamera.Click(properties.TabControl.transform.Find("Style").gameObject);
            // A second frame lets the Style tab switch in before its callout panel is looked up.
            EngineLoop.RunFrame(0.02f);
            var callout = pageDesign.GetComponentInChildren<InsPageDesignPropertyCallOut>();
            // The starting value is read rather than assumed, so the test holds whichever way the
            // default is set.
            var useFill = insData.StyleData.IsCallOutUseBgColor;

            UICamera.Click(callout.m_Button_Colors_Fill_CheckBox.gameObject);
            Assert.Equal(!useFill, insData.StyleData.IsCallOutUseBgColor);
            _container.Resolve<UndoRedo.IUndoRedoService>().Undo();

            Assert.Equal(useFill, insData.StyleData.IsCallOutUseBgColor);
            Ins_PageDesign_PageCardList.Current = null;
        }

        /// <summary>
        /// With a step selected on the page, the panel shows the step's page with its view
        /// setup (camera angle, scale, model orientation), and hides the page's own properties.
        /// </summary>
        [Fact]
        public void ASelectedStepShowsTheStepPageWithItsViewSetup()
        {
            var view = new GameObject("PageView");
            view.SetActive(false);
            Ins_PageDesign_PageView.Current = view.AddComponent<Ins_PageDesign_PageView>();
            // The selection is set before the panel is activated, so the panel finds a step
            // selected on its first frame.
            Ins_PageDesign_PageView.Current.SelectingComponentType = Ins_PageDesign_PageView.SelectingComponentT.StepPrview;
            var pageDesign = new GameObject("PageDesign");
            pageDesign.SetActive(false);
            var properties = InstructionModeProperties.Build(pageDesign);
            _container.InjectGameObject(pageDesign);

            pageDesign.SetActive(true);
            EngineLoop.RunFrame(0.02f);

            var pages = properties.ProperticesTabControl.transform;
            // Index 1 is the Step page of the properties tab control.
            Assert.Equal(1, properties.ProperticesTabControl.ActivedTabIndex);
            Assert.True(pages.Find("Step").gameObject.activeInHierarchy);
            // activeSelf is checked for the Page page because that page must be switched off
            // itself, not merely hidden by a parent.
            Assert.False(pages.Find("Page").gameObject.activeSelf);
            Assert.NotNull(pages.Find("Step").GetComponentInChildren<Ins_PageDesign_StepPreviewProperties_CameraSetup>());
            Assert.NotNull(pages.Find("Step").GetComponentInChildren<Ins_PageDesign_StepProperties_StepScale>());
        }
    }
}

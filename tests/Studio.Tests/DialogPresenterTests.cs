/*
 * Drives the analytics consent presenter against its real view, which is cloned from the view's
 * own .uxml file. The private Open helper gives every test a fresh container with a signal bus and
 * counts deletion-request signals. The view gets no-op link and cursor handlers, and the
 * preferences are held in memory. Each test sets the three consent flags, clicks through the view
 * with ViewInput, and then checks the saved flags, the deletion count and that the dialog tore
 * itself down.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Studio.Application.Preferences;
using Studio.Application.Signals;
using Studio.DataModel.Preferences.Data;
using Studio.Presentation.UI.Presenters;
using Studio.PreferencesFramework;
using Studio.PreferencesFramework.PreferenceTypes;
using Studio.UI;
using Studio.UI.Handler;
using Studio.View.Data;
using Studio.View.Dialogs;
using Studio.View.Overlay;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// The analytics consent presenter driving its real view, built from the view's own .uxml.
    /// </summary>
    public class DialogPresenterTests
    {
        /// <summary>
        /// Both handlers do nothing; they exist only because the view's constructor takes them.
        /// </summary>
        private sealed class NoLinks : ILinkHandler
        {
            public void OpenLink(string link)
            {
            }
        }

        private sealed class NoCursor : ICursorHandler<CursorState>
        {
            public void SetCursor(CursorState cursor)
            {
            }

            public void SetDefaultCursor()
            {
            }
        }

        /// <summary>
        /// Each flag is a fresh BoolPreference asset created per instance, so tests share no state;
        /// Key is fixed and DefaultData is a new empty object on every read.
        /// </summary>
        private sealed class ConsentPreferences : IUnityAnalyticsPreferences
        {
            public IPreference<bool> IsOptedIn { get; } = ScriptableObject.CreateInstance<BoolPreference>();
            public IPreference<bool> HasDisplayedOptInDialog { get; } = ScriptableObject.CreateInstance<BoolPreference>();
            public IPreference<bool> HasPreviouslyTrackedData { get; } = ScriptableObject.CreateInstance<BoolPreference>();

            public UnityAnalyticsPreferencesData Data { get; set; }
            public UnityAnalyticsPreferencesData DefaultData => new UnityAnalyticsPreferencesData();
            public string Key => "UnityAnalyticsPreferences";
        }

        /// <summary>
        /// Each call builds its own container, so signal subscriptions and the deletion counter are
        /// never shared between tests.
        /// </summary>
        private static (UnityAnalyticsConsentPresenter Presenter, UnityAnalyticsConsentView View, TreeViewRoot Root, ShadowRoot Shadows, Func<int> DeletionRequests)
            Open(ConsentPreferences preferences)
        {
            var container = new DiContainer();
            SignalBusInstaller.Install(container);
            container.DeclareSignal<UnityAnalyticsDataDeletionRequestedSignal>();
            var signalBus = container.Resolve<SignalBus>();
            var deletionRequests = 0;
            // The handler only increments a captured local, which the returned delegate reads.
            signalBus.Subscribe<UnityAnalyticsDataDeletionRequestedSignal>(() => deletionRequests++);

            var asset = VisualTreeAsset.LoadFromFile(ViewInput.FindDialogUxml("UnityAnalyticsConsentView.uxml"));
            var root = new TreeViewRoot(asset.CloneTree());
            var shadows = new ShadowRoot();
            var view = new UnityAnalyticsConsentView(root, shadows, new NoLinks(), new NoCursor());
            var presenter = new UnityAnalyticsConsentPresenter(view, preferences, signalBus);
            // The delegate reads the counter when it is called, so asserts made after the clicks
            // see every increment.
            return (presenter, view, root, shadows, () => deletionRequests);
        }

        [Fact]
        public void RevisitOptOutWithDeleteTickedSavesTheChoiceRequestsDeletionAndCloses()
        {
            var preferences = new ConsentPreferences();
            // All three flags are true: the dialog has been shown before and data was tracked,
            // which is the revisit case.
            preferences.IsOptedIn.Value = true;
            preferences.HasDisplayedOptInDialog.Value = true;
            preferences.HasPreviouslyTrackedData.Value = true;
            var (presenter, view, root, shadows, deletionRequests) = Open(preferences);

            // A revisit shows the toggle; the delete option appears only once tracking is off.
            Assert.Equal(DisplayStyle.None, view.FirstLaunchContent.style.display.value);
            Assert.Equal(DisplayStyle.None, view.DeletePreviousDataElement.style.display.value);
            // Tracking was on, so this click turns it off, and only then is the delete option
            // shown.
            ViewInput.Click(view.EnableTrackingToggle);
            Assert.Equal(DisplayStyle.Flex, view.DeletePreviousDataElement.style.display.value);
            ViewInput.Click(view.DeletePreviousDataToggle);
            ViewInput.Click(view.ConfirmButton);

            Assert.False(preferences.IsOptedIn.Value);
            Assert.True(preferences.HasDisplayedOptInDialog.Value);
            // Confirming with delete ticked raises the deletion signal exactly once.
            Assert.Equal(1, deletionRequests());
            // Closing destroys the cloned tree, disposes the last shadow and completes the
            // presenter's close task.
            Assert.True(root.IsDestroyed);
            Assert.True(shadows.Last.Disposed);
            Assert.Equal(UniTaskStatus.Succeeded, presenter.WaitUntilClosed().Status);
        }

        [Fact]
        public void FirstLaunchAcceptOptsInWithoutDeletion()
        {
            // All flags start false, which the view treats as a first launch.
            var preferences = new ConsentPreferences();
            var (presenter, view, root, _, deletionRequests) = Open(preferences);

            Assert.Equal(DisplayStyle.Flex, view.FirstLaunchContent.style.display.value);
            Assert.Equal(UnityAnalyticsConsentView.CopyTextInstructionFirstLaunch, view.InstructionLabel.text);
            // Accept opts in and marks the dialog as shown in a single click; no confirm step
            // follows.
            ViewInput.Click(view.AcceptButton);

            Assert.True(preferences.IsOptedIn.Value);
            Assert.True(preferences.HasDisplayedOptInDialog.Value);
            // No data had been tracked and nothing was asked to be deleted, so no signal is
            // raised.
            Assert.Equal(0, deletionRequests());
            Assert.True(root.IsDestroyed);
        }
    }
}

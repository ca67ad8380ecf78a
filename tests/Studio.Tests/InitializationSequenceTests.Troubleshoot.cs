/*
 * Starts the initialization sequence with a signal step whose subscriber throws an IOException,
 * which makes the critical step fail. The test answers the failure dialog with Yes, then answers
 * Yes again in the troubleshooting window. It waits for the engine loop to quit and checks that
 * the cache's Buckets folder was moved into one backup folder under a temporary XDG_DATA_HOME. The
 * original environment value and the UICamera tag filter are restored in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Studio.Application.Signals;
using Studio.Start;
using Studio.Startup.Initialization.Steps;
using Studio.View.Dialogs;
using Studio.UI;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    public partial class InitializationSequenceTests
    {
        /// <summary>Troubleshoot, then Yes in the start's troubleshooting window, backs the cached data up.</summary>
        [Fact]
        public void TroubleshootAfterAFailedCriticalStepMovesTheCachedDataIntoABackupFolder()
        {
            // The old value is kept so the finally block can restore it for other tests.
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // The user's local data folder, where the backup goes: one of the test's own.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(_folder, "home")).FullName);
            try
            {
                Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, null);
                EngineScene.BuildUIRoot();
                // The Buckets folder must exist in the cache so the troubleshooter has something
                // to move.
                Directory.CreateDirectory(Path.Combine(_folder, "cache", "Buckets"));
                using var server = new LocalServer(new Dictionary<string, (int, byte[])>());
                var container = Install(server, typeof(FireSignalStep<ApplicationStartSignal>), typeof(CheckAndUpdateReplaceInfoStep));
                // Throwing from the start-signal subscriber makes the step that fires the signal
                // fail.
                container.Resolve<SignalBus>().Subscribe<ApplicationStartSignal>(() => throw new IOException("The disk is full."));

                new InitializableManager(container).Initialize();
                IYesNoDialog dialog = null;
                // This waits until the view stack holds a yes/no dialog, which GetView returns
                // through out.
                EngineScene.RunFramesUntil(() => container.Resolve<IViewStack>().GetView(out dialog));
                RunFramesUntilTheLinksAreAnswered();
                // Yes on the failure dialog is what opens the troubleshooting window.
                ViewInput.Click(((Studio.View.Dialogs.YesNoDialog)dialog).YesButton);
                EngineScene.RunFramesUntil(() => UnityEngine.Object.FindObjectOfType<FailedToInitializeTroubleShootWindow>());
                // One more frame passes before the click on the window's Yes button.
                EngineLoop.RunFrame(0.016f);
                UICamera.Click(UnityEngine.Object.FindObjectOfType<FailedToInitializeTroubleShootWindow>().transform.Find("Panel/Yes").gameObject);
                // The troubleshooter quits the engine loop after the backup, so the file checks
                // run only once it has quit.
                EngineScene.RunFramesUntil(() => EngineLoop.HasQuit);

                // Exactly one backup folder is expected, with Buckets inside it, while the cache's
                // Buckets folder is gone: the folder was moved, not copied.
                var backups = Directory.GetDirectories(Path.Combine(_folder, "home", "Stud.io Backup"));
                Assert.True(Directory.Exists(Path.Combine(Assert.Single(backups), "Buckets")));
                Assert.False(Directory.Exists(Path.Combine(_folder, "cache", "Buckets")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                // filterEventNotifyByTag is static, so it is cleared here for the tests that
                // follow.
                UICamera.filterEventNotifyByTag.Clear();
            }
        }
    }
}

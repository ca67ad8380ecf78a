/*
 * Picks one of three outcomes. Nothing happens if a file is already loaded; otherwise, depending
 * on the ShowOnStart preference read at this moment, it opens the home screen through the
 * presenter factory or has the file-loading service create an empty model. The step is critical,
 * needs no network and never checks its cancellation token.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Studio.Application.Configuration;
using Studio.Application.Preferences;
using Studio.DataModel.Info;
using Studio.Presentation.UI.Presenters.HomeScreen;

namespace Studio.Startup.Initialization.Steps
{
    /// <summary>
    /// When no file was opened by the earlier steps, shows the welcome (home) screen if the user
    /// wants it on start, else creates an empty model so the build scene has a document open.
    /// </summary>
    public class ShowWelcomeScreenOrOpenEmptyFileStep : IInitializationStep
    {
        private readonly ILoadedFileService _loadedFileService;
        private readonly IHomeScreenPreferences _homeScreenPreferences;
        private readonly IHomeScreenPresenter.Factory _homeScreenFactory;
        private readonly IFileLoadingService _fileLoadingService;

        public bool IsCritical => true;
        public bool RequiresInternetConnection => false;
        public OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.Initial;

        public ShowWelcomeScreenOrOpenEmptyFileStep(
            ILoadedFileService loadedFileService,
            IHomeScreenPreferences homeScreenPreferences,
            IHomeScreenPresenter.Factory homeScreenFactory,
            IFileLoadingService fileLoadingService)
        {
            _loadedFileService = loadedFileService;
            _homeScreenPreferences = homeScreenPreferences;
            _homeScreenFactory = homeScreenFactory;
            _fileLoadingService = fileLoadingService;
        }

        public async UniTask ExecuteAsync(CancellationToken cancellationToken, IProgress<BasicProgressData> progress = null)
        {
            // An already loaded file takes precedence over both the home screen and the empty
            // model.
            if (_loadedFileService.LoadedFile != null)
                return;

            // The preference is read at run time, so its value at this point in startup decides
            // the outcome.
            if (_homeScreenPreferences.ShowOnStart.Value)
                _homeScreenFactory.Create();
            else
                await _fileLoadingService.CreateEmptyModel();
        }
    }
}

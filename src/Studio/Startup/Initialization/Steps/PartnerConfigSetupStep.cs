/*
 * Makes sure the partner tool has an API key that the backend accepts, prompting the user for one
 * until the key validates or the user cancels. ValidateApiKeyAsync maps the stored key and the
 * status check result onto KeyValidationResult. ExecuteAsync then loops: it shows a text input
 * dialog, writes each entry into the shared config and validates again. Only a validated key is
 * written to the system config file. The step is non-critical, needs internet and declares
 * PartnerTool as its required feature.
 */
using System;
using System.Net;
using System.Threading;
using Cysharp.Threading.Tasks;
using PartnerTool.PartnerToolBackend;
using Studio.Application.Configuration;
using Studio.DataModel.Info;
using Studio.Startup.Initialization;
using Studio.View.Dialogs;

namespace Studio.Startup.Initialization.Steps
{
    public class PartnerConfigSetupStep : IInitializationStep
    {
        private readonly IPartnerToolConfig _config;
        private readonly ITextInputDialog.Factory _dialogFactory;
        private readonly IPartnerToolConfigFileIOService _configFileIOService;
        private readonly IPartnerToolApi _partnerToolApi;
        
        public bool IsCritical => false;
        public bool RequiresInternetConnection => true;
        public OptionalFeature? RequiredFeature => OptionalFeature.PartnerTool;
        public InitializationType InitializationType => InitializationType.Initial;

        /// <summary>
        /// This rich-text mail link is appended to both dialog messages so users without a key see
        /// whom to contact.
        /// </summary>
        private static string EmailStyledString => "<color=#4FB7F5><u><a href=\"mailto:partner-tool-feedback@support.example\">partner-tool-feedback@support.example</a></u></color>";

        public PartnerConfigSetupStep(ITextInputDialog.Factory dialogFactory, IPartnerToolConfig config, IPartnerToolConfigFileIOService configFileIOService, IPartnerToolApi partnerToolApi)
        {
            _config = config;
            _dialogFactory = dialogFactory;
            _configFileIOService = configFileIOService;
            _partnerToolApi = partnerToolApi;
        }

        public async UniTask ExecuteAsync(CancellationToken cancellationToken, System.IProgress<BasicProgressData> progress = null)
        {
            var validationResult = await ValidateApiKeyAsync();
            // An unexpected status on the first check ends the step immediately, with no prompt
            // and no config file update.
            if (validationResult == KeyValidationResult.InvalidEndpoint)
                return;

            while (validationResult != KeyValidationResult.Valid)
            {
                // On the first pass only Empty or InvalidKey can reach this point. If a check
                // inside the loop returns InvalidEndpoint, the default arm throws
                // InvalidOperationException.
                var message = validationResult switch
                {
                    KeyValidationResult.Empty =>
                        "Please paste your API key below. If you don’t have a key, contact " + EmailStyledString,
                    KeyValidationResult.InvalidKey =>
                        "<color=#F45E40>Your API key is invalid</color>. If you don’t have a key, contact " + EmailStyledString,
                    _ => throw new InvalidOperationException($"Unexpected {nameof(KeyValidationResult)}: {validationResult}")
                };
                
                var result = await _dialogFactory.Create(new ITextInputDialog.InitializationData
                {
                    ConfirmButtonText = "Submit",
                    Title = "Missing API Key",
                    Placeholder = "Paste API Key here...",
                    Content = message,
                }).AwaitSubmitAsync();
                
                // Dismissing the dialog ends the step without writing the config file; _config
                // keeps whatever key was set on an earlier pass.
                if (!result.confirmed)
                    return;

                // The config is updated in place before validating, because ValidateApiKeyAsync
                // reads the key from _config rather than taking it as an argument.
                _config.ApiKey = result.inputValue;
                validationResult = await ValidateApiKeyAsync();
            }
            
            _configFileIOService.UpdateConfigFileOnSystem(_config);
        }
        
        /// <summary>
        /// These are the possible outcomes of one key check, and ExecuteAsync branches on them.
        /// </summary>
        private enum KeyValidationResult { Valid, Empty, InvalidKey, InvalidEndpoint }

        private async UniTask<KeyValidationResult> ValidateApiKeyAsync()
        {
            // A null or empty key is reported as Empty without any network call, so the first
            // dialog asks for a key rather than saying the key is invalid.
            if (string.IsNullOrEmpty(_config.ApiKey))
                return KeyValidationResult.Empty;
            
            var response = await _partnerToolApi.CheckApiStatusAsync();

            // The status maps as follows: 200 OK gives Valid, 401 Unauthorized gives InvalidKey,
            // and any other status, for example 500, gives InvalidEndpoint.
            return response switch
            {
                HttpStatusCode.OK => KeyValidationResult.Valid,
                HttpStatusCode.Unauthorized => KeyValidationResult.InvalidKey,
                _ => KeyValidationResult.InvalidEndpoint
            };
        }
    }
}

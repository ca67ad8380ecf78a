/*
 * Resolves external link keys to URLs from three layered sources: a built-in table, a JSON cache
 * on disk and a download from the content API. The constructor loads the cache first, which
 * replaces the built-in table outright when present and non-empty. It then starts the download
 * without awaiting it. A successful download merges the fetched entries over the current map,
 * swaps the new dictionary in and rewrites the cache. TryGetExternalLink reads whichever map is
 * current, so its answers can change once the background download finishes. A failure in any step
 * is logged and leaves the previous map in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Studio.Application.Configuration.Path;
using Studio.Application.Exceptions;
using Studio.BFF.API;
using Studio.BFF.Model;

namespace Studio.Application.Services.Backend
{
    public class ExternalLinksService : IExternalLinksService
    {
        /// <summary>
        /// Joined to the cached application data directory to form the path of the persisted map.
        /// </summary>
        public const string CacheFileName = "external_links_cache.json";

        private readonly IContentAPI _contentAPI;
        private readonly IFileSystemService _fileSystemService;

        private readonly string _cacheFilePath;

        /// <summary>
        /// Keys are each enum value's description string, not the enum itself, so a server entry
        /// whose Text equals a description overrides the matching entry. The field is only ever
        /// replaced whole, never edited in place, so a lookup sees either the old map or the new
        /// one.
        /// </summary>
        private Dictionary<string, string> _keyToURLMap = new()
        {
			// New/Missing
			{ExternalLinkKeyEnum.StudioLandingPage.ToDescriptionString(), "https://www.partsmarket.example/v3/studio/main.page"},
			{ExternalLinkKeyEnum.FailToInitializePage.ToDescriptionString(), "https://www.partsmarket.example/v3/studio/fail_initialize.page"},
			{ExternalLinkKeyEnum.BuildTogetherRelayServer.ToDescriptionString(), "https://relay.partsmarket.example"},
			{ExternalLinkKeyEnum.NPSSurvey_VisitorID.ToDescriptionString(), "https://npssurveyinvite.toymaker.example/InviteTriggers"},
			{ExternalLinkKeyEnum.NPSSurvey.ToDescriptionString(), @"https://ips-invite.iperceptions.com/secondInvitation/CustomInvitations/YOUR_SURVEY_ID/survey1.html?&sdfc=YOUR_SURVEY_KEY&lID=1&source=YOUR_SOURCE_ID&visitorID={0}&sessionID=YOUR_SESSION_ID&device=desktop&hs1=YOUR_HS1_ID&hs2=YOUR_SOURCE_ID&ipe_v{{visitor_id}}&ipe_s{{sessionid}}&uni=1&isEvo=1&rn={{project_id}}&pID=1&referrer=https%3A//www.partsmarket.example/v3/survey/studio_feedback.page&res=800x600&siteID=YOUR_SITE_ID"},
			{ExternalLinkKeyEnum.LDraw.ToDescriptionString(), @"https://ldraw.org"},
			{ExternalLinkKeyEnum.PovRay.ToDescriptionString(), @"http://povray.org"},
			{ExternalLinkKeyEnum.EyesightRenderer.ToDescriptionString(), @"https://www.partsmarket.example/help.asp?helpID=2079"},
			{ExternalLinkKeyEnum.TermsOfService.ToDescriptionString(), @"https://www.partsmarket.example/help.asp?helpID=1919"},
			{ExternalLinkKeyEnum.HelpPage.ToDescriptionString(), @"https://help.partsmarket.example"},
			{ExternalLinkKeyEnum.UserForum.ToDescriptionString(), @"http://forum.partsmarket.example"},

			// Studio features
			{ExternalLinkKeyEnum.MOCManagement_MyBaseplate.ToDescriptionString(), "https://www.partsmarket.example/v2/build/baseplate.page"},
			{ExternalLinkKeyEnum.MOCManagement_GalleryModel.ToDescriptionString(), "https://www.partsmarket.example/v3/studio/design.page"},

			{ExternalLinkKeyEnum.Forum_SubmitFeedback.ToDescriptionString(), "https://forum.partsmarket.example/viewforum.php?f=4"},
			{ExternalLinkKeyEnum.Forum_SubmitFeedback_EA.ToDescriptionString(), "https://forum.partsmarket.example/posting.php?mode=post&f=12"},
			{ExternalLinkKeyEnum.Forum_RequestMissingParts.ToDescriptionString(), "https://forum.partsmarket.example/viewforum.php?f=6"},
			{ExternalLinkKeyEnum.PriviNex_Search.ToDescriptionString(), "https://www.partsmarket.example/v2/search.page"},
			{ExternalLinkKeyEnum.PriviNex_ItemImageURL.ToDescriptionString(), "https://img.partsmarket.example/ItemImage"},
			{ExternalLinkKeyEnum.PriviNex_Catalog_PartCatalogURL.ToDescriptionString(), "https://www.partsmarket.example/v2/catalog/catalogitem.page"},
			{ExternalLinkKeyEnum.PriviNex_Catalog_CatalogList.ToDescriptionString(), "https://www.partsmarket.example/catalogList.asp"},
			{ExternalLinkKeyEnum.PriviNex_Catalog_ContentsSearch.ToDescriptionString(), "https://www.partsmarket.example/catalogItemInv.asp"},

			{ExternalLinkKeyEnum.PriviNex_User_CreateNewAccount.ToDescriptionString(), "https://www.partsmarket.example/v3/register/main.page"},
			{ExternalLinkKeyEnum.PriviNex_User_ForgotPassword.ToDescriptionString(), "https://www.partsmarket.example/v3/user/forgot_password.page"},
			{ExternalLinkKeyEnum.PriviNex_User_AccountRecovery.ToDescriptionString(), "https://www.partsmarket.example/v3/user/account_recovery.page"},
			{ExternalLinkKeyEnum.PriviNex_User_AccountMerge.ToDescriptionString(), "https://v2.partsmarket.example/auth/sign-in"},

			{ExternalLinkKeyEnum.PartDesigner_DownloadPage.ToDescriptionString(), "https://www.partsmarket.example/v3/studio/partdesigner.page"},

			{ExternalLinkKeyEnum.Sketchfab_Login.ToDescriptionString(), "https://sketchfab.com/oauth2/token/"},
			{ExternalLinkKeyEnum.Sketchfab_GetAPIToken.ToDescriptionString(), "https://sketchfab.com/v3/me"},
			{ExternalLinkKeyEnum.Sketchfab_UploadModel.ToDescriptionString(), "https://sketchfab.com/v3/models"},

            // 助攻页链接
            {ExternalLinkKeyEnum.HelpArticle_UploadAsAWantedList.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5705925898135-Upload-as-a-Wanted-List"},
            {ExternalLinkKeyEnum.HelpArticle_Collision.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5412820155927-Collision"},
            {ExternalLinkKeyEnum.HelpArticle_SelectTool.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5410231515543-Selection-tool"},
            {ExternalLinkKeyEnum.HelpArticle_Snap.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5412087360919-Snap"},
            {ExternalLinkKeyEnum.HelpArticle_CreateANewDesign.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5603605102359-Create-a-new-design"},
            {ExternalLinkKeyEnum.HelpArticle_UndeterminedTypeParts.ToDescriptionString(), "https://www.partsmarket.example/help.asp?helpID=940"},
            {ExternalLinkKeyEnum.HelpArticle_AddToWantedList.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5705925898135-Upload-as-a-Wanted-List"},
            {ExternalLinkKeyEnum.HelpArticle_Clone.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5412307707031-Clone"},
            {ExternalLinkKeyEnum.HelpArticle_Connect.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/6481651047319-Connect"},
            {ExternalLinkKeyEnum.HelpArticle_Grid.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5411879028375-Grid"},
            {ExternalLinkKeyEnum.HelpArticle_Hide.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5412918811287-Hide"},
            {ExternalLinkKeyEnum.HelpArticle_Instruction.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/categories/360002182253-Instruction-Maker"},
            {ExternalLinkKeyEnum.HelpArticle_Mosaic.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5625025298327-Mosaic"},
            {ExternalLinkKeyEnum.HelpArticle_Render.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5705001957399-Render"},
            {ExternalLinkKeyEnum.HelpArticle_StabilityTest.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/6501498505111-Stability-check"},
            {ExternalLinkKeyEnum.HelpArticle_UploadToMyStudio.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5705165651095-Uploading-your-designs-to-My-Studio"},
            {ExternalLinkKeyEnum.HelpArticle_CreateIntoSubmodel.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5625432131863-Submodel"},
            {ExternalLinkKeyEnum.HelpArticle_FindAlternatives.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/6502499385111-Finding-and-filtering-parts"},
            {ExternalLinkKeyEnum.HelpArticle_Hinge.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5411433123351-Hinge-and-Rotation-tool"},
            {ExternalLinkKeyEnum.HelpArticle_MirroredCopy.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/16031773580951"},
            {ExternalLinkKeyEnum.HelpArticle_Move.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/5411126626199-Translation-tool"},
            {ExternalLinkKeyEnum.HelpArticle_Replace.ToDescriptionString(), "https://help.partsmarket.example/hc/en-us/articles/6507503981207-Replace"},
		};

        public ExternalLinksService(IContentAPI contentAPI, IFileSystemService fileSystemService, StudioPath.CachedApplicationDataDirectory cacheDirectory)
        {
            _contentAPI = contentAPI;
            _fileSystemService = fileSystemService;
            // The path must be set before LoadCache and the download run, since both read it.
            _cacheFilePath = Path.Combine(cacheDirectory.Path, CacheFileName);

            // Runs synchronously first so a cached map is in place before the download, whose
            // merge copies whatever map is current when the response arrives.
            LoadCache();
            // Forget discards the UniTaskVoid, so the constructor returns without waiting on the
            // network; the method catches its own exceptions.
            DownloadAndBuildExternalLinksMapAsync().Forget();
        }

        public bool TryGetExternalLink(ExternalLinkKeyEnum key, out string linkURL)
        {
            // Returns false with a null URL when the key's description is not in the current map.
            return _keyToURLMap.TryGetValue(key.ToDescriptionString(), out linkURL);
        }

        /// <summary>
        /// The constructor passes no locale, so the download always uses the "en" default.
        /// </summary>
        private async UniTaskVoid DownloadAndBuildExternalLinksMapAsync(string locale = "en")
        {
            try
            {
                var response = await _contentAPI.GetExternalLinksAsync(locale);
                // A non-OK status or a missing or empty Links list throws into the catch below,
                // which leaves the map and the cache unchanged.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new StudioWebServiceException("Failed to download external links.", response.StatusCode, response.ErrorText);
                }
                
                if(response.Data?.Links is not {Count: > 0})
                    throw new StudioWebServiceException("External links response is empty.");
                
                // Copies the current map and overlays the server entries, so keys the server omits
                // keep their current URLs. For example, current {A:x, B:y} plus server {B:z, C:w}
                // gives {A:x, B:z, C:w}.
                var keyToUrlMap = new Dictionary<string, string>(_keyToURLMap);
                foreach (var linkInfo in response.Data.Links)
                {
                    keyToUrlMap[linkInfo.Text] = linkInfo.Href;
                }
                // Assigned only after the copy is fully built.
                _keyToURLMap = keyToUrlMap;

                // Persists the merged map so the next start's LoadCache gets the server values
                // before any network call.
                SaveCache();
            }
            catch (Exception e)
            {
	            // Errors are only logged and nothing retries, so the cached or built-in map stays
	            // in use for this session.
	            UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Serializes the whole current map as indented JSON over the cache file. A write failure
        /// is wrapped and logged and does not touch the in-memory map.
        /// </summary>
        private void SaveCache()
        {
            try
            {
                var json = JsonConvert.SerializeObject(_keyToURLMap, Formatting.Indented);
                _fileSystemService.WriteAllText(_cacheFilePath, json);
            }
            catch (Exception e)
            {
	            UnityEngine.Debug.LogException(new Exception("Failed to save cache ExternalLinks to disk.", e));
            }
        }

        /// <summary>
        /// A cache file replaces the built-in table rather than merging with it, so a key missing
        /// from the file is not found even if the built-in table has it.
        /// </summary>
        private void LoadCache()
        {
            try
            {
                if (!_fileSystemService.FileExists(_cacheFilePath))
                    return;
                var json = _fileSystemService.ReadAllText(_cacheFilePath);
                if (!string.IsNullOrEmpty(json))
                {
                    _keyToURLMap = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                }
                else
                {
                    // An empty file is deleted so it is not read again, and the built-in table
                    // stays in use.
                    _fileSystemService.DeleteFile(_cacheFilePath);
                }
            }
            catch (Exception e)
            {
	            // A read or parse error is logged before any assignment happens, so the built-in
	            // table stays in use.
	            UnityEngine.Debug.LogException(new Exception("Failed to load cached ExternalLinks from disk.", e));
            }
        }
    }
}

/*
 * Keeps a "My Collection" building palette matched to the signed-in user's inventory, which it
 * fetches from a backend API. On sign-in, the palette is reset to empty and then refilled by
 * UpdatePaletteAsync. That method fetches the items and skips the rebuild when a count-plus-hash
 * check finds them unchanged. Otherwise it maps each item to part info and an LDraw color before
 * handing the list to PaletteDataBase. On sign-out, the cached palette file and item list are
 * dropped. A one-time informing dialog is offered when the home screen closes, and a flag
 * recording that it was offered persists as JSON in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.PriviNex.Analytics;
using Script.UI_Script.PopUpDialog;
using Studio.Application.Mapping;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Signals;
using Studio.BFF.API;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.UI.Handler;
using UI_Script;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class MyCollectionPartsPaletteService : IMyCollectionPartsPaletteService, IInitializable, IDisposable
    {
        /// <summary>
        /// PlayerPrefs key holding the JSON form of MyCollectionPaletteServiceConfigData, written
        /// by SaveToPlayerPrefs and read by LoadFromPlayerPrefs.
        /// </summary>
        const string PlayerPrefKeyName = "MyCollectionPaletteServiceConfig";

        IMyInventoryAPI _myInventoryAPI;
        PaletteDataBase _paletteDataBase;
        IColorLibrary _colorLibrary;
        IBffAccessTokenService _bffAccessTokenService;
        YesNoLearnMoreDialog_Factory _yesNoLearnMoreDialogFactory;
        YesNoDialogStyle2_Factory _yesNoDialogStyle2Factory;
        Preferences _preferences;
        SignalBus _signalBus;
        OverlayShadowPanelRoot _overlayShadowPanelRoot;
        IStudioAnalyticsService _studioAnalyticsService;
        IPartInfoService _partIdInfoMapper;
        string _myCollectionLearnMoreURL;

        public event Action MyCollectionPartsPaletteSynced;

        /// <summary>
        /// Last fetched inventory. It is null before the first changed fetch and after sign-out, so
        /// the next fetch then always counts as a change.
        /// </summary>
        List<MyPartsItem> _cachedMyParts;
        /// <summary>
        /// Order-dependent combination of every cached item's hash, compared together with the list
        /// count to detect an unchanged inventory.
        /// </summary>
        int _hashedCachedMyPartsList;
        /// <summary>
        /// Defaults to true, so the dialog is offered once unless the saved config already says
        /// false.
        /// </summary>
        bool _showInformingDialog = true;
        readonly static YesNoDialogInitializationData k_informingDialogData = new()
        {
            Text = "Studio now offers to sync PriviNex's My Collection Parts palette. Do you want to start building with your collection?",
            Title = "Connecting My Collection Parts Palette",
            YesText = "Display the palette",
            NoText = "Later",
            CenterAlign = false,
            PanelForOverlay = PanelForOverlayT.PanelForOverlay,
            SpaceY = 2,
        };
        readonly static YesNoDialogInitializationData k_removeMyCollectionPaletteDialogData = new()
        {
            Text = "My Collection Parts palette contains your inventory information that you might not wish to keep on a public or shared computer. Do you want to remove the palette after sign out?",
            Title = "Remove My Collection Parts Palette",
            YesText = "Remove",
            NoText = "Keep",
            CenterAlign = false,
            PanelForOverlay = PanelForOverlayT.PanelForOverlay,
            SpaceY = 2,
        };

        /// <summary>
        /// Each UpdatePaletteAsync call cancels and disposes the previous source, so a fetch still
        /// running is cancelled when a newer one starts.
        /// </summary>
        System.Threading.CancellationTokenSource _updateMyPartsCancellationTokenSource;
        ILinkHandler _linkHandler;

        /// <summary>
        /// The learn-more link is the only constructor input; all other dependencies arrive through
        /// Init.
        /// </summary>
        MyCollectionPartsPaletteService(string myCollectionLearnMoreURL)
        {
            _myCollectionLearnMoreURL = myCollectionLearnMoreURL;
        }

        /// <summary>
        /// Returns true only when signed in, the fetch succeeds, and the mapped list differs from
        /// the cache. In that case it replaces the cache and raises MyCollectionPartsPaletteSynced.
        /// Any exception, including cancellation, is logged and yields false with the cache
        /// untouched.
        /// </summary>
        async UniTask<bool> UpdateMyParts(System.Threading.CancellationToken cancellationToken)
        {
            if (!_bffAccessTokenService.IsLoggedIn)
                return false;

            try
            {
                var apiResponse = await _myInventoryAPI.GetMyPartsAsync(cancellationToken);
                // Throws on a failed response, which sends control to the catch below.
                apiResponse.EnsureSuccessStatusCode();

                List<MyPartsItem> data = new List<MyPartsItem>();
                var hashedList = 0;
                foreach (var item in apiResponse.Data.Items)
                {
                    var myPartsItem = item.MapToDataModel();
                    data.Add(myPartsItem);
                    // Folds hashes in sequence, so for items A then B the result is
                    // Combine(Combine(0, hA), hB); the same items in another order give a
                    // different value and count as a change.
                    hashedList = HashCode.Combine(hashedList, myPartsItem.GetHashCode());
                }

                // Matching count and hash are treated as unchanged: no event is raised and the
                // caller does not rebuild the palette.
                if (_cachedMyParts != null && _cachedMyParts.Count == data.Count && _hashedCachedMyPartsList == hashedList)
                    return false;

                _cachedMyParts = data;
                _hashedCachedMyPartsList = hashedList;
                MyCollectionPartsPaletteSynced?.Invoke();
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return false;
            }
        }

        /// <summary>
        /// Returns false and leaves the palette as it is when signed out, when the fetch fails, or
        /// when the inventory has not changed.
        /// </summary>
        public async UniTask<bool> UpdatePaletteAsync()
        {
            _updateMyPartsCancellationTokenSource?.Cancel();
            _updateMyPartsCancellationTokenSource?.Dispose();
            _updateMyPartsCancellationTokenSource = new();
            if (!await UpdateMyParts(_updateMyPartsCancellationTokenSource.Token))
                return false;

            var bucketItems = new List<BucketItem>();
            foreach (var myPartsItem in _cachedMyParts)
            {
                // Items whose number has no part mapping are left out of the palette but stay in
                // the cache.
                PartInfo partInfo = _partIdInfoMapper.GetFirstMappingInfoFromBLItemNo(myPartsItem.ItemNumber);
                if (partInfo == null)
                    continue;

                var ldrawColor = _colorLibrary.GetLDrawColorCodeFromBLId(myPartsItem.Color);
                // A negative code means the color has no LDraw match, so the item is skipped.
                if (ldrawColor < 0)
                    continue;

                // ModelName keeps the inventory item number, while ModelFileName takes the mapped
                // LDraw number.
                var item = new BucketItem()
                {
                    ColorCode = ldrawColor,
                    Description = partInfo.Description,
                    ModelName = myPartsItem.ItemNumber,
                    ModelFileName = partInfo.LDrawItemNo,
                    qty = myPartsItem.Quantity
                };
                bucketItems.Add(item);
            }

            // The palette gets only items that mapped, so it can have fewer entries than
            // _cachedMyParts.
            _paletteDataBase.CreateOrUpdateMyPartsPalette(bucketItems);
            return true;
        }

        /// <summary>
        /// Runs on HomeScreenClosedSignal. The early returns for an open overlay or a signed-out
        /// user leave the flag set, so a later call can still offer the dialog.
        /// </summary>
        public void CheckAndShowInformingDialog()
        {

            if (!_showInformingDialog)
                return;

            if (_overlayShadowPanelRoot.HasAtLeastOneOverlayShadowPanel)
                return;

            if (!_bffAccessTokenService.IsLoggedIn)
                return;

            var popUpYesNoDialog = _yesNoLearnMoreDialogFactory.Create(k_informingDialogData);

            popUpYesNoDialog.OnSubmit += (isYes) =>
            {
                if (isYes)
                {
                    // Yes makes My Collection the default palette and reports an analytics event;
                    // No changes nothing.
                    _preferences.BelleMexConfig.DefaultPalette = _paletteDataBase.MyCollection.Name;
                    _studioAnalyticsService.ReportAnalyticsEvent(new MyCollectionPalette_InformingDialog());
                }
            };

            popUpYesNoDialog.OnLearnMore += () =>
            {
                _linkHandler.OpenLink(_myCollectionLearnMoreURL);
            };

            // Cleared and saved as soon as the dialog is created, before any answer, so it counts
            // as shown even if never answered.
            _showInformingDialog = false;
            SaveToPlayerPrefs();
        }

        /// <summary>
        /// On sign-in, an empty palette is created at once, then filled by a fire-and-forget fetch.
        /// On sign-out, the cached file is deleted and the cache cleared, so the first fetch after
        /// the next sign-in always rebuilds.
        /// </summary>
        void OnLoginStateChanged(LoginStateChangedSignal signal)
        {
            if (_bffAccessTokenService.IsLoggedIn)
            {
                _paletteDataBase.CreateOrUpdateMyPartsPalette(new List<BucketItem>());
                UpdatePaletteAsync().Forget();
                return;
            }

            _paletteDataBase.RemoveCachedMyCollectionPaletteFile();
            _cachedMyParts = null;
        }

        /// <summary>
        /// Asks only when the cache holds items and My Collection is the active building palette.
        /// </summary>
        public void ShowRemoveMyCollectionPaletteDialog()
        {
            if (_cachedMyParts == null || _cachedMyParts.Count == 0) return;
            if (_paletteDataBase.ActiveBuildingPalette != _paletteDataBase.MyCollection) return;

            var popUpYesNoDialog = _yesNoDialogStyle2Factory.Create(k_removeMyCollectionPaletteDialogData);
            popUpYesNoDialog.OnSubmit += (isYes) =>
            {
                if (isYes)
                {
                    _paletteDataBase.RemoveMyCollectionPalette();
                }
            };
        }

        void SaveToPlayerPrefs()
        {
            var configData = new MyCollectionPaletteServiceConfigData();
            configData.ShowInformingDialog = _showInformingDialog;
            PlayerPrefs.SetString(PlayerPrefKeyName, JsonConvert.SerializeObject(configData));
        }

        /// <summary>
        /// A missing key, an empty value, a null result, or malformed JSON (which is logged) all
        /// leave _showInformingDialog at its current value.
        /// </summary>
        void LoadFromPlayerPrefs()
        {
            var configDataJson = PlayerPrefs.GetString(PlayerPrefKeyName);
            if (string.IsNullOrEmpty(configDataJson))
                return;
            try
            {
                var configData = JsonConvert.DeserializeObject<MyCollectionPaletteServiceConfigData>(configDataJson);
                if (configData != null)
                {
                    _showInformingDialog = configData.ShowInformingDialog;
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Called by Zenject with the service's dependencies, which Initialize and the other
        /// methods rely on.
        /// </summary>
        [Inject]
        public void Init(
            IMyInventoryAPI myInventoryAPI, PaletteDataBase paletteDataBase, IColorLibrary colorLibrary,
            IBffAccessTokenService bffAccessTokenService, YesNoLearnMoreDialog_Factory yesNoLearnMoreDialogFactory,
            YesNoDialogStyle2_Factory yesNoDialogStyle2Factory,
            Preferences preferences, SignalBus signalBus, OverlayShadowPanelRoot overlayShadowPanelRoot, IStudioAnalyticsService studioAnalyticsService, IPartInfoService partIdInfoManager, ILinkHandler linkhandler)
        {
            _myInventoryAPI = myInventoryAPI;
            _paletteDataBase = paletteDataBase;
            _colorLibrary = colorLibrary;
            _bffAccessTokenService = bffAccessTokenService;
            _yesNoLearnMoreDialogFactory = yesNoLearnMoreDialogFactory;
            _yesNoDialogStyle2Factory = yesNoDialogStyle2Factory;
            _preferences = preferences;
            _signalBus = signalBus;
            _overlayShadowPanelRoot = overlayShadowPanelRoot;
            _studioAnalyticsService = studioAnalyticsService;
            _partIdInfoMapper = partIdInfoManager;
            _linkHandler = linkhandler;
        }

        /// <summary>
        /// Subscribes to the login and home-screen signals, then restores the saved dialog flag.
        /// </summary>
        public void Initialize()
        {
            _signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _signalBus.Subscribe<HomeScreenClosedSignal>(CheckAndShowInformingDialog);
            LoadFromPlayerPrefs();
        }

        public void Dispose()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _signalBus.Unsubscribe<HomeScreenClosedSignal>(CheckAndShowInformingDialog);
            // The cached palette file is kept only when My Collection is the active building
            // palette.
            if (_paletteDataBase.ActiveBuildingPalette != _paletteDataBase.MyCollection)
                _paletteDataBase.RemoveCachedMyCollectionPaletteFile();

            // Cancels any fetch still running so it cannot finish after disposal.
            _updateMyPartsCancellationTokenSource?.Cancel();
            _updateMyPartsCancellationTokenSource?.Dispose();
        }
    }

    /// <summary>
    /// Shape serialized under PlayerPrefKeyName.
    /// </summary>
    class MyCollectionPaletteServiceConfigData
    {
        public bool ShowInformingDialog { get; set; }
    }
}

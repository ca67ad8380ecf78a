/*
 * Turns the selected parts into their cheapest priced colour and applies that colour through the
 * BelleMex wrapper. Selected submodels are walked down to their parts, and each part's catalogue
 * colours are priced with the user's config. Before applying, a Yes/No dialog warns when a part
 * lies in a model placed more than once, unless the user ticked don't-show-again. That choice is
 * loaded in Initialize and saved in Dispose.
 */
using System;
using System.Collections.Generic;
using PriviNex.FavoriteListAPI.SaveFavoriteList;
using Newtonsoft.Json;
using Script.PriviNex.Utilities;
using Script.Manager.BrickMetaInfo;
using Script.UI_Script.PopUpDialog;
using Studio.Application.Services;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class CheapestColorBrickService : ICheapestColorBrickService, IInitializable, IDisposable
    {
        const string PlayerPrefKeyName = "CheapestColorBrickServiceConfig";

        private readonly IBrickMetaInfoService _brickMetaInfoManager;
        private readonly IColorLibrary _colorLibrary;
        private readonly BelleMexWrapper _belleMexWrapper;
        private readonly Preferences _preferences;
        private readonly YesNoDialogWithDontShowAgainCheckBox_Factory _yesNoDialogWithDontShowAgainCheckBox_Factory;

        /// <summary>
        /// When true, the linked-submodel check is skipped and colours apply at once; it is set
        /// from the dialog checkbox and persisted as JSON under PlayerPrefKeyName.
        /// </summary>
        private bool _dontShowAgainLinkedSubModelWarning;

        /// <summary>
        /// One shared setup, reused for every warning dialog the service opens.
        /// </summary>
        private static readonly YesNoDialogInitializationData
            k_SelectionIncludesPartsInSubmodelsDialogData = new YesNoDialogInitializationData
            {
                Title = "Selection includes parts in submodels",
                Text =
                    "The selection includes parts in a submodel that might have linked submodels. Changes will also apply to linked submodels.",
                YesText = "Apply",
                NoText = "Cancel",
                PanelForOverlay = PanelForOverlayT.PanelForOverlay,
                CenterAlign = false,
                SpaceY = 2
            };

        /// <summary>
        /// Set by the constructor and cleared in Dispose, so it is null before construction and
        /// after disposal.
        /// </summary>
        public static CheapestColorBrickService Instance { get; private set; }

        public void ChangeBricksToCheapestColor(List<LDrawPart> parts)
        {
            var bricksDictionaryWithColor = GetCheapestColorForBricks(parts);
            ChangeBricksToCheapestColor(bricksDictionaryWithColor);
        }

        public void ChangeBricksToCheapestColor(Dictionary<LDrawPart, int> partToColorDic)
        {
            bool isContainsSubModelPartsWithLinkedSubModel = false;

            // if the subModelWarning is confirmed to be invisible, isContainsSubModelPartsWithLinkedSubModel always stays false
            // no need to check parts through linked submodels
            if (!_dontShowAgainLinkedSubModelWarning)
            {
                // Stops at the first part whose parent model is placed more than once in the
                // world, since one such part is enough to warn.
                foreach (var part in partToColorDic.Keys)
                {
                    if (part.ParentStep.ParentModel.IsHaveMoreThanOneAssignedPartInWorld)
                    {
                        isContainsSubModelPartsWithLinkedSubModel = true;
                        break;
                    }
                }
            }


            if (isContainsSubModelPartsWithLinkedSubModel)
            {
                var dialog = _yesNoDialogWithDontShowAgainCheckBox_Factory.Create(
                    k_SelectionIncludesPartsInSubmodelsDialogData);

                // The change runs only when the user confirms; Cancel leaves the parts untouched,
                // and nothing is applied until the dialog is answered.
                dialog.OnSubmit += (bool isOkay) =>
                {
                    if (!isOkay)
                    {
                        return;
                    }

                    // Keys and Values of one Dictionary enumerate in the same order, so the two
                    // lists stay paired part to colour.
                    _belleMexWrapper.changeBricksColor(new List<LDrawPart>(partToColorDic.Keys),
                        new List<int>(partToColorDic.Values), true);
                };

                dialog.OnClickDontShowAgain += (bool isChecked) =>
                {
                    _dontShowAgainLinkedSubModelWarning = isChecked;
                };
            }
            else
            {
                _belleMexWrapper.changeBricksColor(new List<LDrawPart>(partToColorDic.Keys),
                    new List<int>(partToColorDic.Values), true);
            }
        }

        public Dictionary<LDrawPart, int> GetCheapestColorForBricks(List<LDrawPart> parts)
        {
            Dictionary<LDrawPart, int> resultDictionary = new Dictionary<LDrawPart, int>();
            // Records submodels already walked, so a submodel used several times in the selection
            // is priced only once.
            var visitedModelsSet = new HashSet<LDrawModel>();
            GetCheapestColorForBricks(parts, resultDictionary, visitedModelsSet);
            return resultDictionary;
        }

        private void GetCheapestColorForBricks(List<LDrawPart> parts, Dictionary<LDrawPart, int> resultDictionary,
            HashSet<LDrawModel> visitedModelsSet)
        {
            foreach (var part in parts)
            {
                // Submodels carry no price of their own, so their parts are priced instead, with
                // nested submodels handled through the recursion.
                if (part.Model.IsUserLevelSubModel)
                {
                    if (!visitedModelsSet.Contains(part.Model))
                    {
                        visitedModelsSet.Add(part.Model);
                        GetCheapestColorForBricks(part.Model.SubLDrawPartsList, resultDictionary, visitedModelsSet);
                    }
                }
                else
                {
                    GetCheapestColorForBrick(part, resultDictionary);
                }
            }
        }

        private void GetCheapestColorForBrick(LDrawPart part, Dictionary<LDrawPart, int> resultDic)
        {
            // Parts without a catalogue item, without meta info or with no colours get no entry,
            // so they keep their colour.
            if (!part.Model.IsBLItem)
            {
                return;
            }

            var metaInfo = _brickMetaInfoManager.GetMetaInfo(part.Model.PartInfo.BLItemNo);
            var colors = metaInfo?.AvailableColors;
            if (colors == null || colors.Length == 0)
            {
                return;
            }

            // Starting from the first colour means it is chosen when no colour has a positive
            // price. For example, prices 0, 3.5 and 2.0 keep the first colour, then take 3.5, then
            // 2.0 as the winner. On equal prices the earlier colour stays, because the test is
            // strict.
            double cheapestPrice = Double.MaxValue;
            int cheapestColorId = colors[0].ColorId;

            foreach (var color in colors)
            {
                var priceInfo = color.PriceInfo;
                // A missing price counts as 0 and, like any non-positive price, is never picked.
                double colorPrice = priceInfo?.GetPriceWithConfig(_preferences.BelleMexConfig) ?? 0;
                if (cheapestPrice > colorPrice && colorPrice > 0)
                {
                    cheapestPrice = colorPrice;
                    cheapestColorId = color.ColorId;
                }
            }

            // The winner is a catalogue colour id; the colour library turns it into the LDraw code
            // that changeBricksColor takes.
            resultDic.Add(part,
                _colorLibrary.GetLDrawColorCodeFromBLId(cheapestColorId));
        }

        private void SaveToPlayerPrefs()
        {
            LinkedSubModelWarningData saveData = new LinkedSubModelWarningData();
            saveData.DontShowAgain = _dontShowAgainLinkedSubModelWarning;

            PlayerPrefs.SetString(PlayerPrefKeyName, JsonConvert.SerializeObject(saveData));
        }

        private void LoadFromPlayerPrefs()
        {
            // PlayerPrefs returns an empty string for a missing key, which means nothing was saved
            // and the flag stays false.
            string loadDataString = PlayerPrefs.GetString(PlayerPrefKeyName);
            if (string.IsNullOrEmpty(loadDataString))
            {
                return;
            }

            try
            {
                var loadData = JsonConvert.DeserializeObject<LinkedSubModelWarningData>(loadDataString);
                if (loadData != null)
                {
                    _dontShowAgainLinkedSubModelWarning = loadData.DontShowAgain;
                }
            }
            catch (Exception ex)
            {
                // Unreadable saved data is logged, and the default is kept rather than failing
                // startup.
                Debug.LogException(ex);
            }
        }

        public CheapestColorBrickService(IBrickMetaInfoService brickMetaInfoManager, IColorLibrary colorLibrary,
            BelleMexWrapper belleMexWrapper, Preferences preferences,
            YesNoDialogWithDontShowAgainCheckBox_Factory yesNoDialogWithDontShowAgainCheckBox_Factory)
        {
            _brickMetaInfoManager = brickMetaInfoManager;
            _colorLibrary = colorLibrary;
            _belleMexWrapper = belleMexWrapper;
            _preferences = preferences;
            _yesNoDialogWithDontShowAgainCheckBox_Factory = yesNoDialogWithDontShowAgainCheckBox_Factory;

            Instance = this;
        }

        public void Initialize()
        {
            LoadFromPlayerPrefs();
        }

        public void Dispose()
        {
            Instance = null;
            SaveToPlayerPrefs();
        }

        /// <summary>
        /// Saved shape of the preference: a single DontShowAgain flag.
        /// </summary>
        class LinkedSubModelWarningData
        {
            public bool DontShowAgain { get; set; }
        }
    }
}

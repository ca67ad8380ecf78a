/*
 * Finds, for each selected part, the available color with the lowest positive price and recolors
 * the parts through the BelleMexWrapper. Parts whose model is a user-level submodel are expanded
 * recursively into that submodel's own parts, with each submodel visited once. Before recoloring,
 * a yes/no dialog warns when the parent model of any part reports
 * IsHaveMoreThanOneAssignedPartInWorld, unless the user ticked "don't show again". That flag is
 * loaded from PlayerPrefs as JSON in Initialize and saved back in Dispose. The constructor
 * publishes the instance through the static Instance property, and Dispose clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Newtonsoft.Json;

using Script.Services;
using Script.UI_Script.PopUpDialog;

using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Utility;
using Studio.DataModel;
using Studio.DataModel.BackendData;
using Studio.DataModel.Model;
using Studio.PreferencesFramework;

using UnityEngine;

using Zenject;



namespace Script.Services
{
  /// <summary>
  /// 선택된 브릭들의 가장 싼 색상을 찾아주는 서비스
  /// 각 브릭들마다 가장 싼 색상을 찾음
  /// </summary>
  public class CheapestColorBrickService : ICheapestColorBrickService, IInitializable, IDisposable
  {
    /// <summary>헬퍼가 브릭 리스트를 하나씩 가져오지 않기 때문에, 서비스 자체에서 인스턴스를 들고 있어야 함.</summary>
    public static CheapestColorBrickService Instance { get; private set; }

    /// <summary>
    /// PlayerPrefs key for the serialized warning settings; SaveToPlayerPrefs and
    /// LoadFromPlayerPrefs must use the same key or the saved choice is lost.
    /// </summary>
    const string PlayerPrefKeyName = "CheapestColorBrickServiceConfig";

    /// <summary>
    /// One shared, static settings object for the linked-submodel warning, reused every time
    /// ChangeBricksToCheapestColor needs to ask.
    /// </summary>
    private static readonly YesNoDialogInitializationData k_SelectionIncludesPartsInSubmodelsDialogData =
      new YesNoDialogInitializationData
      {
        Title = "Selection includes parts in submodels",
        Text = "The selection includes parts in a submodel that might have linked submodels. " +
          "Changes will also apply to linked submodels.",
        YesText = "Apply",
        NoText = "Cancel",
        PanelForOverlay = PanelForOverlayT.PanelForOverlay,
        CenterAlign = false,
        SpaceY = 2
      };

    readonly IBrickMetaInfoService _brickMetaInfoManager;
    readonly IColorLibrary _colorLibrary;
    readonly BelleMexWrapper _belleMexWrapper;
    readonly IPriceGuidePreferences _priceGuidePreferences;
    readonly YesNoDialogWithDontShowAgainCheckBox_Factory _yesNoDialogWithDontShowAgainCheckBox_Factory;

    /// <summary>
    /// While true, the linked-submodel scan and its dialog are skipped entirely. Loaded in
    /// Initialize and persisted in Dispose, so a choice made during the session survives a restart.
    /// </summary>
    bool _dontShowAgainLinkedSubModelWarning;

    public void ChangeBricksToCheapestColor(List<LDrawPart> parts)
    {
      // Parts that are not catalog items, or that have no available colors, are absent from this
      // map and keep their current color.
      var cheapestColors = GetCheapestColorForBricks(parts);
      ChangeBricksToCheapestColor(cheapestColors);
    }

    /// <summary>
    /// 선택에 연결된 서브모델의 파트가 포함되어 있으면 다이얼로그로 확인한 후 색상을 바꿈
    /// </summary>
    public void ChangeBricksToCheapestColor(Dictionary<LDrawPart, int> partToColorDic)
    {
      var isLinkedToSubModelBricks = false;
      if (_dontShowAgainLinkedSubModelWarning == false)
      {
        // The scan stops at the first part in a model that is used more than once; one such part
        // is enough to require confirmation for the whole batch.
        foreach (var part in partToColorDic.Keys)
        {
          if (part.ParentStep.ParentModel.IsHaveMoreThanOneAssignedPartInWorld)
          {
            isLinkedToSubModelBricks = true;
            break;
          }
        }

        if (isLinkedToSubModelBricks)
        {
          // The dialog does not block. This method returns right after creating it, and the colors
          // change later and only if the user confirms.
          var dialog = _yesNoDialogWithDontShowAgainCheckBox_Factory.Create(k_SelectionIncludesPartsInSubmodelsDialogData);

          // The change is applied only from this callback, and only when isOkay is true.
          dialog.OnSubmit += isOkay =>
          {
            if (isOkay == false)
            {
              return;
            }

            // Keys and Values of the same unmodified dictionary enumerate in matching order, so
            // the i-th part lines up with the i-th LDraw color code.
            _belleMexWrapper.changeBricksColor(
              new List<LDrawPart>(partToColorDic.Keys),
              new List<int>(partToColorDic.Values),
              true);
          };

          dialog.OnClickDontShowAgain += isChecked =>
          {
            // Stored even when the user then cancels, so the next call skips the warning whatever
            // was chosen this time.
            _dontShowAgainLinkedSubModelWarning = isChecked;
          };

          return;
        }

        // No part is in a model used more than once, so the change is applied without asking.
        _belleMexWrapper.changeBricksColor(
          new List<LDrawPart>(partToColorDic.Keys),
          new List<int>(partToColorDic.Values),
          true);
        return;
      }

      // The user turned the warning off earlier, so the change is applied without the scan.
      _belleMexWrapper.changeBricksColor(
        new List<LDrawPart>(partToColorDic.Keys),
        new List<int>(partToColorDic.Values),
        true);
    }

    public Dictionary<LDrawPart, int> GetCheapestColorForBricks(List<LDrawPart> parts)
    {
      var resultDictionary = new Dictionary<LDrawPart, int>();
      // Records the submodels already expanded. If two instances of the same submodel are
      // selected, its parts are processed only once, and a model met again during recursion is
      // skipped instead of recursing forever.
      var visitedModelsSet = new HashSet<LDrawModel>();
      GetCheapestColorForBricks(parts, resultDictionary, visitedModelsSet);

      return resultDictionary;
    }

    void GetCheapestColorForBricks(List<LDrawPart> parts,
      Dictionary<LDrawPart, int> resultDictionary,
      HashSet<LDrawModel> visitedModelsSet)
    {
      foreach (var part in parts)
      {
        var model = part.Model;

        // A submodel instance is never recolored itself; the recursion goes into its child parts,
        // which may in turn contain further submodels.
        if (model.IsUserLevelSubModel)
        {
          if (visitedModelsSet.Contains(model))
          {
            continue;
          }

          visitedModelsSet.Add(model);
          GetCheapestColorForBricks(model.SubLDrawPartsList, resultDictionary, visitedModelsSet);
          continue;
        }

        GetCheapestColorForBrick(part, resultDictionary);
      }
    }

    void GetCheapestColorForBrick(LDrawPart part, Dictionary<LDrawPart, int> resultDic)
    {
      //비블.. 서프라이즈 모델 필터 한거임.(부속품 모델은 다룰 필요가 없기 때문에)
      if (part.Model.IsBLItem == false)
      {
        return;
      }

      // 어느 순간 브릭메타인포가 로드가 안 된 상태로 체크됨. 
      var itemInfo = _brickMetaInfoManager.GetMetaInfo(part.Model.PartInfo.BLItemNo);
      // The null-conditional covers metadata that is missing for this item number, and the length
      // check covers an item with no listed colors.
      var colors = itemInfo?.AvailableColors;

      if (colors is null || colors.Length == 0)
      {
        return;
      }

      // Worked example: colors priced 0, 3.5 and 2.0 give 0 skipped as unpriced, then 3.5 taken,
      // then 2.0 taken, so the 2.0 color wins. On a tie the earlier color stays because of <=. If
      // no color has a positive price, the result falls back to the first listed color.
      var smallestPrice = double.MaxValue;
      var cheapestColor = colors[0].ColorId;

      foreach (var item in colors)
      {
        var priceInfo = item.PriceInfo;
        // A missing price counts as 0, which the check below treats as "no price" and skips.
        var price = priceInfo?.GetPriceWithConfig(_priceGuidePreferences) ?? 0;

        if (smallestPrice <= price || price <= 0)
        {
          continue;
        }

        smallestPrice = price;
        cheapestColor = item.ColorId;
      }

      // Prices are keyed by BrickLink color id, but the stored value is the LDraw color code
      // expected by changeBricksColor.
      resultDic.Add(part, _colorLibrary.GetLDrawColorCodeFromBLId(cheapestColor));
    }

    void SaveToPlayerPrefs()
    {
      var userConfig = new CheapestColorBrickService_LinkedSubModelWarningData();
      userConfig.DontShowAgain = _dontShowAgainLinkedSubModelWarning;

      // Only the don't-show-again flag is persisted; the selection and prices are not.
      PlayerPrefs.SetString(PlayerPrefKeyName, JsonConvert.SerializeObject(userConfig));
    }

    void LoadFromPlayerPrefs()
    {
      // GetString returns an empty string when the key was never saved, for example on first run,
      // and the flag then keeps its default of false.
      var jsonString = PlayerPrefs.GetString(PlayerPrefKeyName);

      if (string.IsNullOrEmpty(jsonString))
      {
        return;
      }

      try
      {
        // The property pattern drops a null result, such as the JSON literal null. Malformed JSON
        // is caught and logged, and the flag keeps its current value.
        if (JsonConvert.DeserializeObject<CheapestColorBrickService_LinkedSubModelWarningData>(jsonString) is
          {} data)
        {
          _dontShowAgainLinkedSubModelWarning = data.DontShowAgain;
        }
      }
      catch (Exception ex)
      {
        Debug.LogException(ex);
      }
    }

    public CheapestColorBrickService(
      IBrickMetaInfoService brickMetaInfoManager,
      IColorLibrary colorLibrary,
      BelleMexWrapper belleMexWrapper,
      IPriceGuidePreferences priceGuidePreferences,
      YesNoDialogWithDontShowAgainCheckBox_Factory yesNoDialogWithDontShowAgainCheckBox_Factory)
    {
      _brickMetaInfoManager = brickMetaInfoManager;
      _colorLibrary = colorLibrary;
      _belleMexWrapper = belleMexWrapper;
      _priceGuidePreferences = priceGuidePreferences;
      _yesNoDialogWithDontShowAgainCheckBox_Factory = yesNoDialogWithDontShowAgainCheckBox_Factory;

      // Instance becomes available as soon as the container constructs the service, before
      // Initialize runs.
      Instance = this;
    }

    public void Initialize()
    {
      LoadFromPlayerPrefs();
    }

    public void Dispose()
    {
      // Instance is cleared first, so static callers no longer reach a disposed service while the
      // flag is being saved.
      Instance = null;
      SaveToPlayerPrefs();
    }
  }

  /// <summary>
  /// With OptIn only members marked JsonProperty are serialized. The fixed name "DontShowAgain"
  /// keeps saved data readable even if the C# property is renamed.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  internal class CheapestColorBrickService_LinkedSubModelWarningData
  {
    [JsonProperty(PropertyName = "DontShowAgain")]
    public bool DontShowAgain { get; set; }
  }
}

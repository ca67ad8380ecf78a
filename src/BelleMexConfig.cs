/*
 * Holds the editor's user settings in one private data object and converts them to and from text.
 * The string constructor tries JSON first and, if that throws, reads a legacy comma-separated
 * record by position; ToString always writes JSON. Public properties read and write straight
 * through the data object, and many setters notify listeners through Action fields or
 * EventDelegate lists, some only when the value really changes. The price guide properties forward
 * to the price guide preferences and the currency service and are not stored here. Setting either
 * selection mode also sets the tool mode, so several events fire in a fixed order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Studio.Connectivity;
using UnityEngine;
public class BelleMexConfig
{
    /// <summary>
    /// Holds every stored setting. Properties read and write straight through it, and ToString
    /// serializes exactly this object, so a field added to the data class is saved and loaded
    /// without further code.
    /// </summary>
    private readonly BelleMexConfigData ConfigData;

    /// <summary>
    /// Raised by DefaultPalette only when the new value differs;
    /// onChangedActiveBuildingPaletteForReplace follows the same rule for DefaultPalette_Replace.
    /// </summary>
    public Action onChangedActiveBuildingPaletteForInsert;
    public Action onChangedActiveBuildingPaletteForReplace;
    public Action onChangedAxleSnapIn;
    public Action onChangedBuildingPaletteFilterOption;
    public Action onChangedBuildingPaletteTextureWidth;
    public Action onChangedCategoryMode;
    /// <summary>
    /// Unlike the Action fields, this is a list of EventDelegate entries. UseCollisionCheck
    /// executes them after the game world has rechecked collisions.
    /// </summary>
    public List<EventDelegate> onChangedCollisionCheck = new List<EventDelegate>();
    public Action onChangedGridType;
    public Action onChangedGroundElevation;
    public Action onChangedHideUnAvailableColor;
    public Action onChangedPriceGuide;
    /// <summary>
    /// Executed in full by IsShowByStep on every assignment, whether or not the value changed.
    /// </summary>
    public List<EventDelegate> onChangedShowByStep = new List<EventDelegate>();
    public Action onChangedSelectionMode;
    public Action onChangedInsSelectionMode;
    public Action onChangedSnapIn;
    /// <summary>
    /// Receives the new tool mode on every ToolMode assignment, including the assignments made by
    /// the two selection mode setters.
    /// </summary>
    public Action<ToolModeT> onChangedToolMode;

    // The price guide choices live in the price guide preferences and the currency service.
    public Studio.DataModel.Info.CurrencyInfo DefaultCurrency => Studio.Application.Services.Backend.ICurrencyInfoService.Instance.DefaultCurrency;
    /// <summary>
    /// True for any item condition other than Used. These three properties read the live
    /// preferences on each call, so they never appear in the JSON written by ToString.
    /// </summary>
    public bool PriceGuideIsUsingNew => Studio.Application.Preferences.IPriceGuidePreferences.Instance.ItemCondition.Value != Studio.NorveVik.Enums.Catalog.ItemCondition.Used;
    /// <summary>
    /// True only when the price guide data source is Stock.
    /// </summary>
    public bool PriceGuideIsUsingStock => Studio.Application.Preferences.IPriceGuidePreferences.Instance.DataSource.Value == Studio.DataModel.BackendData.PriceGuideSource.Stock;
    public bool IsEnabledPriceGuideFallBackOption => Studio.Application.Preferences.IPriceGuidePreferences.Instance.EnableDataSourceFallback.Value;

    /// <summary>
    /// Sets the fields whose wanted start value differs from the data class initializers:
    /// IsGroundElevation and IsEnableAutoRecovery are false in the data class but start true here.
    /// The remaining assignments repeat the initializer values.
    /// </summary>
    public BelleMexConfig()
    {
        ConfigData = new BelleMexConfigData
        {
            UseCollisionCheck = true,
            UseAxleSnapIn = true,
            UseSnapIn = true,
            IsCrashed = false,
            IsRepeatToInsertingBrick = false,
            IsGroundElevation = true,
            IsEnableAutoRecovery = true,
            DontShowSwitchingToInstructionModeDialog = false,
            DontShowSwitchingToInstructionModeDialog2 = false,
            DontShowAlertOnHidePartFromMainPalette = false,
            DontShowAlertOnEditingSubModel = false
        };
    }

    /// <summary>
    /// Writes ConfigData directly rather than through the setters, so no change listener fires
    /// while loading.
    /// </summary>
    public BelleMexConfig(string contents) : this()
    {
        // Null or empty contents keep the defaults from the parameterless constructor.
        if (string.IsNullOrEmpty(contents)) return;

        try
        {
            // Newtonsoft builds a fresh data object, so the defaults set by this() are dropped.
            // For example, a JSON record without an IsEnableAutoRecovery key loads with auto
            // recovery off, while a new config has it on.
            ConfigData = JsonConvert.DeserializeObject<BelleMexConfigData>(contents);
        }
        catch
        {
            // Legacy comma-separated format. Starts from the data class defaults, not the
            // constructor defaults set above.
            ConfigData = new BelleMexConfigData();
            // Values are read by position, so no single value can contain a comma.
            // Ins_SelectionMode, ShowByStep, ToolMode, UsePinSnapIn, DefaultPalette_Replace and
            // the two upload alerts are never read here and keep their data class defaults.
            var options = contents.Split(',');
            // Fewer than nine values leaves every field at its data class default.
            if (options.Length < 9)
                return;
            // Any parse failure in fields 0 to 16 escapes the constructor; from field 18 on, each
            // failure is caught.
            ConfigData.UseCollisionCheck = bool.Parse(options[0]);
            ConfigData.UseSnapIn = bool.Parse(options[1]);
            // GetType on the current GridType value supplies the enum type. Enum.Parse accepts a
            // member name or a numeric string and is case-sensitive.
            ConfigData.GridType = (GridType) Enum.Parse(GridType.GetType(), options[2]);
            ConfigData.BuildingPaletteTextureWidth = int.Parse(options[3]);
            ConfigData.UseAxleSnapIn = bool.Parse(options[4]);
            ConfigData.HideUnavailableColor = bool.Parse(options[5]);
            ConfigData.UseEasyModeCategory = bool.Parse(options[6]);
            // Index 7 is never read. Index 9 and index 17 are not read either.
            ConfigData.IsTheFirstRun = bool.Parse(options[8]);
            // Each optional value is read only when the record is long enough. A record of exactly
            // 11 values fills SelectionMode from index 10 and leaves IsCrashed at false.
            if (options.Length > 10)
                ConfigData.SelectionMode = (SelectionModeType)Enum.Parse(typeof(SelectionModeType), options[10]);
            if (options.Length > 11)
                ConfigData.IsCrashed = bool.Parse(options[11]);
            if (options.Length > 12)
                ConfigData.ShowWelcomeScreenOnStart = bool.Parse(options[12]);
            if (options.Length > 13)
                ConfigData.IsImportLegoSetToScene = bool.Parse(options[13]);
            if (options.Length > 14)
                ConfigData.HideDecoratedInBuildingPalette = bool.Parse(options[14]);
            if (options.Length > 15)
                ConfigData.HideUnavailableColorInBuildingPalette = bool.Parse(options[15]);
            if (options.Length > 16)
                ConfigData.IsImportMinifigParts = bool.Parse(options[16]);
            try
            {
                // With exactly 19 values, only the arrow key set is read; the AWSD set keeps its
                // data class default, Move.
                if (options.Length > 18)
                    ConfigData.KeySetForArrow = (KeySetT) Enum.Parse(typeof(KeySetT), options[18]);
                if (options.Length > 19)
                    ConfigData.KeySetForAWSD = (KeySetT) Enum.Parse(typeof(KeySetT), options[19]);
            }
            catch
            {
                // A bad value in either key set resets both to their default pair.
                ConfigData.KeySetForArrow = KeySetT.Rotate;
                ConfigData.KeySetForAWSD = KeySetT.Move;
            }

            try
            {
                if (options.Length > 20)
                    ConfigData.IsRepeatToInsertingBrick = bool.Parse(options[20]);
                else
                    ConfigData.IsRepeatToInsertingBrick = false;
            }
            catch (Exception e)
            {
                // A parse failure is logged and leaves the field false, the same result as a
                // missing entry.
                Debug.LogException(e);
            }

            try
            {
                // When no mode is stored, the palette mode follows the easy mode flag from index
                // 6: true gives Shape and false gives BL. A bad stored value is swallowed and
                // leaves Shape, whatever the flag.
                if (options.Length > 21)
                    ConfigData.BuildingPaletteMode = (BuildingPaletteMode) Enum.Parse(typeof(BuildingPaletteMode), options[21]);
                else if (ConfigData.UseEasyModeCategory)
                    ConfigData.BuildingPaletteMode = BuildingPaletteMode.Shape;
                else
                    ConfigData.BuildingPaletteMode = BuildingPaletteMode.BL;
            }
            catch
            {
            }

            // Stored as the raw text with no trimming, so an empty value gives an empty string
            // rather than null.
            if (options.Length > 22)
                ConfigData.DefaultPalette = options[22];

            // Indices 23 to 28 each keep the data class default when missing or unparsable. For
            // IsEnableAutoRecovery that default is false, so a legacy record without a valid index
            // 23 loads with auto recovery off.
            if (options.Length > 23)
                try
                {
                    ConfigData.IsEnableAutoRecovery = bool.Parse(options[23]);
                }
                catch
                {
                }

            if (options.Length > 24)
                try
                {
                    ConfigData.DontShowSwitchingToInstructionModeDialog = bool.Parse(options[24]);
                }
                catch
                {
                }

            if (options.Length > 25)
                try
                {
                    // A missing or bad value leaves the data class value of 15.
                    ConfigData.PaletteColorCode = int.Parse(options[25]);
                }
                catch
                {
                }

            if (options.Length > 26)
                try
                {
                    ConfigData.DontShowSwitchingToInstructionModeDialog2 = bool.Parse(options[26]);
                }
                catch
                {
                }

            if (options.Length > 27)
                try
                {
                    ConfigData.DontShowAlertOnHidePartFromMainPalette = bool.Parse(options[27]);
                }
                catch
                {
                }

            if (options.Length > 28)
                try
                {
                    ConfigData.DontShowAlertOnEditingSubModel = bool.Parse(options[28]);
                }
                catch
                {
                }
            try
            {
                // A missing entry gives true, but a bad value leaves the data class false, so
                // these two cases load differently.
                if (options.Length > 29)
                    ConfigData.IsGroundElevation = bool.Parse(options[29]);
                else
                    ConfigData.IsGroundElevation = true;
            }
            catch
            {
            }

            try
            {
                if (options.Length > 30)
                    ConfigData.AcceptNewSoftwareLicense_2_1_8 = bool.Parse(options[30]);
                else
                    ConfigData.AcceptNewSoftwareLicense_2_1_8 = false;
            }
            catch
            {
            }

            try
            {
                // Index 31 is never read.
                if (options.Length > 32)
                    ConfigData.RunPartValidatorOnLoad = bool.Parse(options[32]);
                else
                    ConfigData.RunPartValidatorOnLoad = true;
            }
            catch
            {
            }

            // As with RunPartValidatorOnLoad above, a missing entry gives true and a bad one
            // leaves false.
            try
            {
                if (options.Length > 33)
                    ConfigData.GroupSimilarIssues = bool.Parse(options[33]);
                else
                    ConfigData.GroupSimilarIssues = true;
            }
            catch
            {
            }

            try
            {
                // A missing entry and a bad value both end as false.
                if (options.Length > 34)
                    ConfigData.ExpandAll = bool.Parse(options[34]);
                else
                    ConfigData.ExpandAll = false;
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Raises its event only on a real change, unlike the setters that fire on every assignment.
    /// </summary>
    public string DefaultPalette
    {
        get => ConfigData.DefaultPalette;
        set
        {
            if (ConfigData.DefaultPalette != value)
            {
                ConfigData.DefaultPalette = value;
                onChangedActiveBuildingPaletteForInsert?.Invoke();
            }
        }
    }

    /// <summary>
    /// Uses the same change-only rule as DefaultPalette. Strings are compared by value, so null and
    /// empty count as different and raise the event.
    /// </summary>
    public string DefaultPalette_Replace
    {
        get => ConfigData.DefaultPalette_Replace;
        set
        {
            if (ConfigData.DefaultPalette_Replace != value)
            {
                ConfigData.DefaultPalette_Replace = value;
                onChangedActiveBuildingPaletteForReplace?.Invoke();
            }
        }
    }


    /// <summary>
    /// No listener is raised; the stored code is only read back.
    /// </summary>
    public int PaletteColorCode
    {
        get => ConfigData.PaletteColorCode;
        set => ConfigData.PaletteColorCode = value;
    }


    /// <summary>
    /// The two key sets are independent properties with no event. The legacy loader is the only
    /// code here that resets them together.
    /// </summary>
    public KeySetT KeysetForArrow
    {
        get => ConfigData.KeySetForArrow;
        set => ConfigData.KeySetForArrow = value;
    }

    public KeySetT KeysetForAWSD
    {
        get => ConfigData.KeySetForAWSD;
        set => ConfigData.KeySetForAWSD = value;
    }

    public bool IsImportLegoSetToScene
    {
        get => ConfigData.IsImportLegoSetToScene;
        set => ConfigData.IsImportLegoSetToScene = value;
    }

    public bool IsImportMinifigParts
    {
        get => ConfigData.IsImportMinifigParts;
        set => ConfigData.IsImportMinifigParts = value;
    }

    /// <summary>
    /// Fires on every assignment, even when the value is unchanged.
    /// </summary>
    public bool IsHideDecoratedInBuildingPalette
    {
        get => ConfigData.HideDecoratedInBuildingPalette;
        set
        {
            ConfigData.HideDecoratedInBuildingPalette = value;
            onChangedBuildingPaletteFilterOption?.Invoke();
        }
    }

    /// <summary>
    /// Shares onChangedBuildingPaletteFilterOption with IsHideDecoratedInBuildingPalette, so a
    /// listener cannot tell which of the two filters changed.
    /// </summary>
    public bool IsHideUnavailableColorInBuildingPalette
    {
        get => ConfigData.HideUnavailableColorInBuildingPalette;
        set
        {
            ConfigData.HideUnavailableColorInBuildingPalette = value;
            onChangedBuildingPaletteFilterOption?.Invoke();
        }
    }

    public bool IsCrashed
    {
        get => ConfigData.IsCrashed;
        set => ConfigData.IsCrashed = value;
    }

    /// <summary>
    /// Backed by the stored IsGroundElevation field. It returns early on an equal value, so
    /// onChangedGroundElevation fires only on a real change.
    /// </summary>
    public bool IsEnableAutoGroundElevation
    {
        get => ConfigData.IsGroundElevation;
        set
        {
            if (value == ConfigData.IsGroundElevation) return;
            ConfigData.IsGroundElevation = value;

            onChangedGroundElevation?.Invoke();
        }
    }


    public bool IsRepeatToInsertingBrick
    {
        get => ConfigData.IsRepeatToInsertingBrick;
        set => ConfigData.IsRepeatToInsertingBrick = value;
    }

    public bool IsEnableAutoRecovery
    {
        get => ConfigData.IsEnableAutoRecovery;
        set => ConfigData.IsEnableAutoRecovery = value;
    }

    public bool IsTheFirstRun
    {
        get => ConfigData.IsTheFirstRun;
        set => ConfigData.IsTheFirstRun = value;
    }

    /// <summary>
    /// Shares onChangedCategoryMode with BuildingPaletteMode and fires on every assignment. It does
    /// not update BuildingPaletteMode; that value comes from this flag only when a legacy record
    /// lacks index 21.
    /// </summary>
    public bool IsEasyModeCategory
    {
        get => ConfigData.UseEasyModeCategory;
        set
        {
            ConfigData.UseEasyModeCategory = value;

            onChangedCategoryMode?.Invoke();
        }
    }


    public BuildingPaletteMode BuildingPaletteMode
    {
        get => ConfigData.BuildingPaletteMode;
        set
        {
            ConfigData.BuildingPaletteMode = value;
            onChangedCategoryMode?.Invoke();
        }
    }

    /// <summary>
    /// Fires onChangedHideUnAvailableColor on every assignment, even when the value is unchanged.
    /// </summary>
    public bool IsHideUnAvailableColor
    {
        get => ConfigData.HideUnavailableColor;
        set
        {
            ConfigData.HideUnavailableColor = value;

            onChangedHideUnAvailableColor?.Invoke();
        }
    }

    public bool IsShowByStep
    {
        get => ConfigData.ShowByStep;
        set
        {
            ConfigData.ShowByStep = value;

            // The null check covers a caller replacing the public list with null.
            if (onChangedShowByStep != null) EventDelegate.Execute(onChangedShowByStep);
        }
    }

    public SelectionModeType SelectionMode
    {
        get => ConfigData.SelectionMode;
        set
        {
            ConfigData.SelectionMode = value;
            // Changing selection mode also switches to the select tool, which raises
            // onChangedToolMode before onChangedSelectionMode.
            ToolMode = ToolModeT.Select;

            onChangedSelectionMode?.Invoke();
        }
    }

    /// <summary>
    /// Follows the same order as SelectionMode: onChangedToolMode fires with Select first, then
    /// onChangedInsSelectionMode.
    /// </summary>
    public SelectionModeType Ins_SelectionMode
    {
        get => ConfigData.Ins_SelectionMode;
        set
        {
            ConfigData.Ins_SelectionMode = value;
            ToolMode = ToolModeT.Select;

            onChangedInsSelectionMode?.Invoke();
        }
    }

    /// <summary>
    /// There is no equality check, so listeners receive the value even when it is already current,
    /// for example on every selection mode change.
    /// </summary>
    public ToolModeT ToolMode
    {
        get => ConfigData.ToolMode;
        set
        {
            ConfigData.ToolMode = value;

            onChangedToolMode?.Invoke(value);
        }
    }

    /// <summary>
    /// Reads and writes UsePinSnapIn, not UseAxleSnapIn, and raises no event.
    /// </summary>
    public bool UseAxlePinSnapIn
    {
        get => ConfigData.UsePinSnapIn;
        set => ConfigData.UsePinSnapIn = value;
    }


    public bool UseAxleSnapIn
    {
        get => ConfigData.UseAxleSnapIn;
        set
        {
            if (ConfigData.UseAxleSnapIn != value)
            {
                ConfigData.UseAxleSnapIn = value;

                onChangedAxleSnapIn?.Invoke();
            }
        }
    }

    /// <summary>
    /// Returns before notifying when the width is unchanged. For example, assigning 96 to a default
    /// config raises nothing.
    /// </summary>
    public int BuildingPaletteTextureWidth
    {
        get => ConfigData.BuildingPaletteTextureWidth;
        set
        {
            if (ConfigData.BuildingPaletteTextureWidth == value)
            {
                return;
            }

            ConfigData.BuildingPaletteTextureWidth = value;

            onChangedBuildingPaletteTextureWidth?.Invoke();
        }
    }

    public GridType GridType
    {
        get => ConfigData.GridType;
        set
        {
            if (ConfigData.GridType == value) return;

            ConfigData.GridType = value;

            onChangedGridType?.Invoke();
        }
    }


    public bool UseSnapIn
    {
        get => ConfigData.UseSnapIn;
        set
        {
            if (ConfigData.UseSnapIn == value) return;

            ConfigData.UseSnapIn = value;

            onChangedSnapIn?.Invoke();
        }
    }

    public bool UseCollisionCheck
    {
        get => ConfigData.UseCollisionCheck;
        set
        {
            if (ConfigData.UseCollisionCheck == value) return;

            ConfigData.UseCollisionCheck = value;

            // GameWorld.Current must exist when this changes.
            GameWorld.Current.CheckUseCollision();

            // Listeners run after CheckUseCollision, so they see the world in its updated state.
            if (onChangedCollisionCheck != null) EventDelegate.Execute(onChangedCollisionCheck);
        }
    }

    public bool ShowWelcomeScreenOnStart
    {
        get => ConfigData.ShowWelcomeScreenOnStart;
        set => ConfigData.ShowWelcomeScreenOnStart = value;
    }

    /// <summary>
    /// Maps onto AcceptNewSoftwareLicense_2_1_8 in storage; the names differ.
    /// </summary>
    public bool DontShowAcceptNewSoftwareLicense_2_1_8
    {
        // Legacy records fill this from index 30, and a missing entry there gives false.
        get => ConfigData.AcceptNewSoftwareLicense_2_1_8;
        set => ConfigData.AcceptNewSoftwareLicense_2_1_8 = value;
    }

    public bool DontShowSwitchingToInstructionModeDialog
    {
        get => ConfigData.DontShowSwitchingToInstructionModeDialog;
        set => ConfigData.DontShowSwitchingToInstructionModeDialog = value;
    }

    public bool DontShowSwitchingToInstructionModeDialog2
    {
        get => ConfigData.DontShowSwitchingToInstructionModeDialog2;
        set => ConfigData.DontShowSwitchingToInstructionModeDialog2 = value;
    }

    public bool DontShowAlertOnHidePartFromMainPalette
    {
        get => ConfigData.DontShowAlertOnHidePartFromMainPalette;
        set => ConfigData.DontShowAlertOnHidePartFromMainPalette = value;
    }

    public bool DontShowAlertOnEditingSubModel
    {
        get => ConfigData.DontShowAlertOnEditingSubModel;
        set => ConfigData.DontShowAlertOnEditingSubModel = value;
    }

    /// <summary>
    /// Neither upload alert is read from legacy records, so both stay false unless a JSON record
    /// holds them.
    /// </summary>
    public bool DontShowAlertOnUploadToWantedList
    {
        get => ConfigData.DontShowAlertOnUploadToWantedList;
        set => ConfigData.DontShowAlertOnUploadToWantedList = value;
    }

    public bool DontShowAlertOnUploadToMyStudio
    {
        get => ConfigData.DontShowAlertOnUploadToMyStudio;
        set => ConfigData.DontShowAlertOnUploadToMyStudio = value;
    }

    /// <summary>
    /// A new config and a JSON record without this key both give false. Only a legacy record that
    /// lacks index 32 gives true.
    /// </summary>
    public bool RunPartValidatorOnLoad
    {
        get => ConfigData.RunPartValidatorOnLoad;
        set => ConfigData.RunPartValidatorOnLoad = value;
    }

    public bool GroupSimilarIssues
    {
        get => ConfigData.GroupSimilarIssues;
        set => ConfigData.GroupSimilarIssues = value;
    }

    public bool ExpandAll
    {
        get => ConfigData.ExpandAll;
        set => ConfigData.ExpandAll = value;
    }

    public override string ToString()
    {
        // Always writes JSON, so a legacy record is rewritten in the current format once saved.
        return JsonConvert.SerializeObject(ConfigData);
    }

    /// <summary>
    /// Newtonsoft writes and reads every public field under its own name, except the one field
    /// carrying a JsonProperty key. Enums are written as numbers unless a converter is configured.
    /// </summary>
    private class BelleMexConfigData
    {
        public bool AcceptNewSoftwareLicense_2_1_8;
        /// <summary>
        /// Shape matches the legacy fallback for easy mode, whose UseEasyModeCategory default is
        /// also true.
        /// </summary>
        public BuildingPaletteMode BuildingPaletteMode = BuildingPaletteMode.Shape;
        /// <summary>
        /// Field initializers apply to the legacy parse and to JSON keys absent from the stored
        /// text.
        /// </summary>
        public int BuildingPaletteTextureWidth = 96;
        public string DefaultPalette;
        public string DefaultPalette_Replace;
        public bool DontShowAlertOnEditingSubModel;
        /// <summary>
        /// Stored under the older JSON key so earlier saved settings still load into this field.
        /// </summary>
        [JsonProperty("DontShowAlertOnHidePartFromMasterPalette")]
        public bool DontShowAlertOnHidePartFromMainPalette;
        public bool DontShowAlertOnUploadToMyStudio;
        public bool DontShowAlertOnUploadToWantedList;
        public bool DontShowSwitchingToInstructionModeDialog;
        public bool DontShowSwitchingToInstructionModeDialog2;
        public bool ExpandAll;
        public bool GroupSimilarIssues;
        public GridType GridType = GridType.B;
        public bool HideDecoratedInBuildingPalette;
        public bool HideUnavailableColor;
        public bool HideUnavailableColorInBuildingPalette;
        public bool IgnoreValidateOnUploadToMyStudio;
        public bool IgnoreValidateOnUploadToWantedList;
        public bool IsCrashed;
        public bool IsEnableAutoRecovery;
        /// <summary>
        /// Starts false in the data class. The parameterless constructor and a legacy record
        /// missing index 29 set it to true.
        /// </summary>
        public bool IsGroundElevation;
        public bool IsImportLegoSetToScene = true;
        public bool IsImportMinifigParts = true;
        public bool IsRepeatToInsertingBrick;
        public bool IsTheFirstRun = true;
        /// <summary>
        /// Takes the zero value of KeySetT, whereas the legacy catch block sets Rotate for this
        /// field.
        /// </summary>
        public KeySetT KeySetForArrow;
        public KeySetT KeySetForAWSD = KeySetT.Move;
        public int PaletteColorCode = 15;
        public bool RunPartValidatorOnLoad;

        /// <summary>
        /// Starts as Rotate, while Ins_SelectionMode below takes the enum's zero value.
        /// </summary>
        public SelectionModeType SelectionMode = SelectionModeType.Rotate;
        public SelectionModeType Ins_SelectionMode;
        public bool ShowByStep;
        public bool ShowWelcomeScreenOnStart = true;
        public ToolModeT ToolMode;
        public bool UseAxleSnapIn;
        public bool UseCollisionCheck = true;
        public bool UseEasyModeCategory = true;
        public bool UsePinSnapIn = true;
        public bool UseSnapIn = true;
    }
}

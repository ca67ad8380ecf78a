/*
 * Registers everything the LEGO set import part replacement popup needs: view and controller
 * factories for the replace-part screen and the success screen, plus view component factories for
 * replacement items, the replacement options dropdown and the part items. InstallBindings first
 * validates that all five inspector VisualTreeAssets are assigned, then adds bindings. Each
 * component layout is bound with WhenInjectedInto, so only the matching generic
 * ViewComponentFactory receives it. That lets several VisualTreeAsset bindings live in one
 * container without clashing.
 */
using Beltarel.Core;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit.Controllers.LEGOSetImporter;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using Studio.UI.Factories;
using Studio.UI.Utility;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using Zenject;


namespace Script.StudioZenject.UIInstallers
{
    /// <summary>
    /// Zenject installer of part replacement popup dependencies.
    /// </summary>
    [CreateAssetMenu(fileName = "PartReplacementPopupInstaller", menuName = "Installers/PartReplacementPopupInstaller")]
    public class PartReplacementPopupInstaller : ScriptableObjectInstaller
    {
        #region -- Inspector --

        /// <summary>
        /// Layout for the replace-part view; Validate throws during InstallBindings if it is left
        /// empty.
        /// </summary>
        [SerializeField]
        [Expandable]
        private VisualTreeAsset _replacePartViewAsset;

        /// <summary>
        /// Layout for the import success view; also checked by Validate.
        /// </summary>
        [SerializeField]
        [Expandable]
        private VisualTreeAsset _successViewAsset;

        /// <summary>
        /// Injected only into the ViewComponentFactory that builds ReplacementItemViewComponent.
        /// </summary>
        [SerializeField, Expandable]
        [Header("Replacement Item View")]
        [Tooltip("Visual tree asset for selecting a replacement for a missing a part.")]
        private VisualTreeAsset _replacePartItemViewAsset;

        /// <summary>
        /// FormerlySerializedAs lets Unity load a value serialized under the name
        /// _replacePartDropdownAsset into this field.
        /// </summary>
        [FormerlySerializedAs("_replacePartDropdownAsset"), SerializeField, Expandable]
        [Header("Replacement Dropdown View")]
        [Tooltip("Visual tree asset displaying replacement options for a part.")]
        private VisualTreeAsset _replacePartDropdownViewAsset;

        /// <summary>
        /// Layout used by the factory that builds a PartItemViewComponent from PartItemData.
        /// </summary>
        [SerializeField, Expandable]
        [Header("Replacement Dropdown Item View")]
        [Tooltip("Visual tree asset displaying a replacement part Dropdown item.")]
        private VisualTreeAsset _replacementDropdownItem;

        #endregion

        /// <inheritdoc />
        public override void InstallBindings()
        {
            // Runs before any binding, so a misconfigured asset throws before any of this
            // installer's bindings are added.
            Validate();

            BindLEGOSetPartReplace();
            BindSuccessView();
            BindReplacementItem();
            BindReplacementOptionDropdownMenu();
            BindPartItem();
        }

        /// <summary>
        /// The view goes through the helper, while the controller factory is bound directly on the
        /// container.
        /// </summary>
        private void BindLEGOSetPartReplace()
        {
            UIInjectionUtility.BindViewFactoryIfNotBound
                <ILEGOSetPartReplaceView,
                    LEGOSetPartReplaceView,
                    ILEGOSetPartReplaceView.Factory>(Container, _replacePartViewAsset
                );

            // Create takes the part info list and a list of strings. It is bound without an
            // IfNotBound check, unlike the view above.
            Container.BindFactory<IReadOnlyList<LEGOSetPartInfo>, IReadOnlyList<string>, ILEGOSetPartReplaceController,
                    ILEGOSetPartReplaceController.Factory>()
                .To<LEGOSetPartReplaceController>();
        }

        /// <summary>
        /// Success screen: a view factory plus a controller factory.
        /// </summary>
        private void BindSuccessView()
        {
            UIInjectionUtility.BindViewFactoryIfNotBound
                <ILEGOSetImportSuccessView,
                    LEGOSetImportSuccessView,
                    ILEGOSetImportSuccessView.Factory>(Container, _successViewAsset
                );

            // The controller's creation argument is a single string, and the type arguments name
            // the success view factory bound just above.
            UIInjectionUtility.BindControllerFactoryIfNotBound
                <string, ILEGOSetImportSuccessView,
                    ILEGOSetImportSuccessController,
                    LEGOSetImportSuccessController,
                    ILEGOSetImportSuccessView.Factory,
                    ILEGOSetImportSuccessController.Factory>(Container
                );
        }

        /// <summary>
        /// Replacement item wiring: the layout asset, a controller factory and a view component
        /// factory.
        /// </summary>
        private void BindReplacementItem()
        {
            // Without the WhenInjectedInto condition, this binding would compete with the other
            // VisualTreeAsset bindings for any consumer asking for one.
            Container.Bind<VisualTreeAsset>().FromInstance(_replacePartItemViewAsset)
                .WhenInjectedInto<ViewComponentFactory<IReplacementItemViewComponent.InitializationData,
                    ReplacementItemViewComponent>>();

            // Maps an item view component to a ReplacementItemController.
            Container
                .BindFactory<IReplacementItemViewComponent, IReplacementItemController,
                    IReplacementItemController.Factory>()
                .To<ReplacementItemController>()
                .AsSingle();

            // FromFactory delegates creation to ViewComponentFactory, which gets its layout from
            // the conditional binding above.
            Container
                .BindFactory<IReplacementItemViewComponent.InitializationData, ReplacementItemViewComponent,
                    ReplacementItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<IReplacementItemViewComponent.InitializationData,
                    ReplacementItemViewComponent>>();
        }

        /// <summary>
        /// Dropdown of replacement options: a conditional layout binding and a view component
        /// factory.
        /// </summary>
        private void BindReplacementOptionDropdownMenu()
        {
            // Scoped so that only the ReplacePartsDropdown component factory receives this layout.
            Container.Bind<VisualTreeAsset>().FromInstance(_replacePartDropdownViewAsset)
                .WhenInjectedInto<ViewComponentFactory<IReplacePartsDropdown.InitializationData, ReplacePartsDropdown>>();

            // Callers get the IReplacePartsDropdown interface, while the concrete
            // ReplacePartsDropdown comes from the generic factory.
            Container
                .BindFactory<IReplacePartsDropdown.InitializationData, IReplacePartsDropdown,
                    IReplacePartsDropdown.Factory>()
                .FromFactory<ViewComponentFactory<IReplacePartsDropdown.InitializationData, ReplacePartsDropdown>>();
        }

        /// <summary>
        /// Part items use PartItemData directly as the creation argument, not a nested
        /// InitializationData type.
        /// </summary>
        private void BindPartItem()
        {
            // Gives the _replacementDropdownItem layout only to the PartItemViewComponent factory.
            Container.Bind<VisualTreeAsset>().FromInstance(_replacementDropdownItem)
                .WhenInjectedInto<ViewComponentFactory<PartItemData, PartItemViewComponent>>();

            // Creation goes through the same generic ViewComponentFactory pattern as the other
            // components.
            Container
                .BindFactory<PartItemData, PartItemViewComponent,
                    PartItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<PartItemData, PartItemViewComponent>>();
        }

        /// <summary>
        /// Checks all five assets before deciding, so a single exception reports every gap at once.
        /// </summary>
        private void Validate()
        {
            // Becomes true if any check finds a missing reference; |= still runs every call after
            // one returns true.
            var result = false;
            var sb = new StringBuilder();

            result |= IsMissingReference(_replacePartViewAsset, typeof(VisualTreeAsset), sb);
            result |= IsMissingReference(_successViewAsset, typeof(VisualTreeAsset), sb);
            result |= IsMissingReference(_replacePartItemViewAsset, typeof(VisualTreeAsset), sb);
            result |= IsMissingReference(_replacePartDropdownViewAsset, typeof(VisualTreeAsset), sb);
            result |= IsMissingReference(_replacementDropdownItem, typeof(VisualTreeAsset), sb);

            // The message lists type names, not field names. For example, with the success and
            // dropdown assets unassigned, sb reads "VisualTreeAsset, VisualTreeAsset, ", trailing
            // separator included.
            if (result)
                throw new ZenjectException(
                    $"The following settings have not been configured in the installer. \n Missing Settings: {sb}");
        }

        /// <summary>
        /// Returns true when the reference is null and appends the type name to the shared builder;
        /// returns false otherwise.
        /// </summary>
        private static bool IsMissingReference(object fieldReference, Type type, StringBuilder sb)
        {
            if (fieldReference != null)
                return false;

            // Every entry ends with ", ", including the last one.
            sb.Append(type.Name + ", ");
            return true;
        }
    }
}

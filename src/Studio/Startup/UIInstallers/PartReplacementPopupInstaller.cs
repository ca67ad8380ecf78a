/*
 * Registers the part-replacement popup flow in the Zenject container: the main replace view with
 * its presenter factory, the import success view and presenter, and factories for replacement item
 * rows, the options dropdown and the dropdown entries. InstallBindings first checks that all five
 * layout assets are assigned and throws one ZenjectException naming every missing one. The row,
 * dropdown and entry assets are each limited with WhenInjectedInto to their own generic view
 * component factory, because all five assets share the VisualTreeAsset contract.
 */
using System.Collections.Generic;
using System.Text;
using Beltarel.Core;
using Studio.DataModel.BackendData;
using Studio.Presentation.UI.Presenters;
using Studio.Presentation.UI.Presenters.LEGOSetImporter;
using Studio.UI.Factories;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Dialogs;
using Studio.View.SubComponents.LEGOSetImporter;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.Startup.UIInstallers
{
    [CreateAssetMenu(
	    fileName = "PartReplacementPopupInstaller", 
	    menuName = "Installers/PartReplacementPopupInstaller")]
    public class PartReplacementPopupInstaller : ScriptableObjectInstaller
    {
	    [SerializeField,Expandable] private VisualTreeAsset _replacePartViewAsset;
	    [SerializeField,Expandable] private VisualTreeAsset _successViewAsset;


        [Header("Replacement Item View")]
	    [SerializeField, Tooltip("Visual tree asset for selecting a replacement for a missing a part."), Expandable]
	    private VisualTreeAsset _replacePartItemViewAsset;
	    
	    /// <summary>
	    /// FormerlySerializedAs keeps a value saved under the older field name when the asset
	    /// loads, so the rename does not clear the reference.
	    /// </summary>
	    [FormerlySerializedAs("_replacePartDropdownAsset")]
	    [Header("Replacement Dropdown View")]
	    [SerializeField, Tooltip("Visual tree asset displaying replacement options for a part."), Expandable]
	    private VisualTreeAsset _replacePartDropdownViewAsset;
	    
	    [Header("Replacement Dropdown Item View")]
	    [SerializeField, Tooltip("Visual tree asset displaying a replacement part Dropdown item."), Expandable]
	    private VisualTreeAsset _replacementDropdownItem;

        public override void InstallBindings()
        {
	        // Validation runs first so a misconfigured asset throws before any bindings are
	        // registered.
	        Validate();
	        BindLEGOSetPartReplace();
	        BindSuccessView();
	        BindReplacementItem(); 
	        BindReplacementOptionDropdownMenu();
	        BindPartItem();
        }

        private void BindLEGOSetPartReplace()
        {
	        Container.BindViewFactoryIfNotBound<ILEGOSetPartReplaceView, LEGOSetPartReplaceView, ILEGOSetPartReplaceView.Factory>(_replacePartViewAsset);
	        // The presenter is created from the part info list and a string list that are passed
	        // at Create time.
	        Container.BindFactory<IReadOnlyList<LEGOSetPartInfo>, IReadOnlyList<string>, ILEGOSetPartReplacePresenter, ILEGOSetPartReplacePresenter.Factory>()
		        .To<LEGOSetPartReplacePresenter>();
        }
        
        private void BindSuccessView()
        {
	        Container.BindViewFactoryIfNotBound<ILEGOSetImportSuccessView, LEGOSetImportSuccessView, ILEGOSetImportSuccessView.Factory>(_successViewAsset);
	        Container.BindPresenterFactoryIfNotBound<string, ILEGOSetImportSuccessView, ILEGOSetImportSuccessPresenter, LEGOSetImportSuccessPresenter, ILEGOSetImportSuccessView.Factory, ILEGOSetImportSuccessPresenter.Factory>();
        }

        private void BindReplacementItem()
        {
	        Container.Bind<VisualTreeAsset>()
	            .FromInstance(_replacePartItemViewAsset)
	            .WhenInjectedInto<ViewComponentFactory<IReplacementItemViewComponent.InitializationData, ReplacementItemViewComponent>>();
	        // AsSingle makes every consumer of the replacement item presenter factory share one
	        // factory instance.
	        Container.BindFactory<IReplacementItemViewComponent, IReplacementItemPresenter, IReplacementItemPresenter.Factory>()
		        .To<ReplacementItemPresenter>()
		        .AsSingle();
	        // Row views are built by the generic view component factory, which receives the item
	        // asset bound above.
	        Container.BindFactory<IReplacementItemViewComponent.InitializationData, ReplacementItemViewComponent, ReplacementItemViewComponent.Factory>()
		        .FromFactory<ViewComponentFactory<IReplacementItemViewComponent.InitializationData, ReplacementItemViewComponent>>();
        }

        private void BindReplacementOptionDropdownMenu()
        {
	        Container.Bind<VisualTreeAsset>()
		        .FromInstance(_replacePartDropdownViewAsset)
		        .WhenInjectedInto<ViewComponentFactory<IReplacePartsDropdown.InitializationData, Script.UI_Script.Toolkit.Views.LEGOSetImporter.ReplacePartsDropdown>>();
	        // The factory contract is the dropdown interface, while the generic factory creates
	        // the concrete dropdown class from the other namespace.
	        Container.BindFactory<IReplacePartsDropdown.InitializationData, IReplacePartsDropdown, IReplacePartsDropdown.Factory>()
		        .FromFactory<ViewComponentFactory<IReplacePartsDropdown.InitializationData, Script.UI_Script.Toolkit.Views.LEGOSetImporter.ReplacePartsDropdown>>();
        }

        private void BindPartItem()
        {
	        Container.Bind<VisualTreeAsset>()
		        .FromInstance(_replacementDropdownItem)
		        .WhenInjectedInto<ViewComponentFactory<PartItemData, PartItemViewComponent>>();
	        Container.BindFactory<PartItemData, PartItemViewComponent, PartItemViewComponent.Factory>()
		        .FromFactory<ViewComponentFactory<PartItemData, PartItemViewComponent>>();
        }
        
        private void Validate()
        {
	        bool anyMissing = false;
	        StringBuilder sb = new StringBuilder();
	        // The non-short-circuiting | runs every check even after one returns true, so the
	        // message lists each missing field; with || only the first would be appended. Each
	        // check passes typeof(VisualTreeAsset), so two missing assets give "VisualTreeAsset,
	        // VisualTreeAsset, ".
	        anyMissing = anyMissing
	                     | IsMissingReference(_replacePartViewAsset, typeof(VisualTreeAsset), sb)
	                     | IsMissingReference(_successViewAsset, typeof(VisualTreeAsset), sb)
	                     | IsMissingReference(_replacePartItemViewAsset, typeof(VisualTreeAsset), sb)
	                     | IsMissingReference(_replacePartDropdownViewAsset, typeof(VisualTreeAsset), sb)
	                     | IsMissingReference(_replacementDropdownItem, typeof(VisualTreeAsset), sb);

	        if (anyMissing)
	        {
		        // Thrown during InstallBindings, so container construction fails at startup
		        // instead of later when a view is created.
		        throw new ZenjectException($"The following settings have not been configured in the installer. \n Missing Settings: {sb}");
	        }
        }
        
        /// <summary>
        /// Returns true and appends the type name and a comma when the reference is null; a present
        /// reference leaves the builder untouched.
        /// </summary>
        private static bool IsMissingReference(
	        object fieldReference,
	        System.Type type,
	        StringBuilder sb)
        {
	        if (fieldReference != null)
	        {
		        return false;
	        }
			
	        sb.Append(type.Name + ", ");
	        return true;
        }
    }
}

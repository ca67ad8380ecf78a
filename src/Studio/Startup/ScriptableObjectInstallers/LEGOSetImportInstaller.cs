/*
 * Sets up the set-import feature: the suggestion settings asset, the import-method classes, the
 * import, info, inventory, suggestion, replacement and list services, and four category factories.
 * Most service bindings are skipped when one already exists, but the two import-method bindings
 * are made every time.
 */
using Beltarel.Core;
using Script.Services.LEGOSetImport;
using Studio.Application.Services.Backend;
using Studio.Application.Services.LEGOSetImport;
using Studio.Application.Services.LEGOSetImport.Categories;
using Studio.Presentation.Services;
using Studio.Startup.Utility;
using UnityEngine;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(fileName = "LEGOSetImportInstaller", menuName = "Installers/LEGOSetImportInstaller")]
    public class LEGOSetImportInstaller : ScriptableObjectInstaller
    {
        [SerializeField]
        [Expandable(false, "Data", true, false, typeof(ILEGOSetSuggestionServiceSettings))]
        private ScriptableObject _suggestionServiceSettings;

        public override void InstallBindings()
        {
            if (!Container.HasBinding<ILEGOSetSuggestionServiceSettings>())
            {
                // GetType binds every interface of the asset's concrete class to this same
                // instance. An empty slot throws here, but only when no settings binding exists
                // yet.
                Container.BindInterfacesTo(_suggestionServiceSettings.GetType()).FromInstance(_suggestionServiceSettings).AsSingle();
            }

            // Service
            Container.BindInterfacesAndSelfTo<LEGOSetImportMethodPalette>()?.AsSingle();
            // Bound both as self and as interfaces, unconditionally, unlike the guarded services
            // below.
            Container.BindInterfacesAndSelfTo<LEGOSetImportMethodLooseParts>()?.AsSingle();
            ZenjectUtility.BindInterfacesToIfNotBound<IInventoryService, InventoryService>(Container)?.AsSingle();
            ZenjectUtility.BindInterfacesToIfNotBound<ILEGOSetInfoService, LEGOSetInfoService>(Container)?.AsSingle();
            ZenjectUtility.BindInterfacesToIfNotBound<ILEGOSetImportService, LEGOSetImportService>(Container)?.AsSingle();
            ZenjectUtility.BindInterfacesToIfNotBound<ILEGOSetSuggestionService, LEGOSetSuggestionService>(Container)?.AsSingle();
            ZenjectUtility.BindInterfacesToIfNotBound<IPartReplacementService, PartReplacementService>(Container)?.AsSingle();
            ZenjectUtility.BindInterfacesToIfNotBound<ILEGOSetListService, LEGOSetListService>(Container)?.AsSingle();

            // LEGOSetCategory factories
            Container.BindFactory<DefaultLEGOSetCategory.InitializationData, DefaultLEGOSetCategory, DefaultLEGOSetCategory.Factory>().AsSingle();
            // All four factories take the same DefaultLEGOSetCategory.InitializationData. Each one
            // produces a different category class from it.
            Container.BindFactory<DefaultLEGOSetCategory.InitializationData, MyCollectionLEGOSetCategory, MyCollectionLEGOSetCategory.Factory>().AsSingle();
            Container.BindFactory<DefaultLEGOSetCategory.InitializationData, WantedListLEGOSetCategory, WantedListLEGOSetCategory.Factory>().AsSingle();
            Container.BindFactory<DefaultLEGOSetCategory.InitializationData, PopularLEGOSetCategory, PopularLEGOSetCategory.Factory>().AsSingle();
        }
    }
}

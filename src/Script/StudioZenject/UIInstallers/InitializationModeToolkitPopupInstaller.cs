/*
 * Zenject installer asset that binds the critical notification popup. The view factory creates
 * CriticalNotificationPopupView from the VisualTreeAsset assigned in the inspector. The controller
 * factory pairs ICriticalNotificationController.InitializationData with that view to build a
 * CriticalNotificationController, and its type arguments name the view factory bound first.
 */
using Beltarel.Core;
using Script.UI_Script.Toolkit.Controllers;
using Script.UI_Script.Toolkit.Views;
using Studio.UI;
using Studio.UI.Utility;
using UnityEngine;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    /// <summary>
    /// Installer for initialization mode toolkit popup dependencies.
    /// </summary>
    [CreateAssetMenu(fileName = "InitializationModeToolkitPopupInstaller", menuName = "Installers/InitializationModeToolkitPopupInstaller")]
    public class InitializationModeToolkitPopupInstaller : ScriptableObjectInstaller
    {
        #region -- Inspector --
        #pragma warning disable 0414

        /// <summary>
        /// Assigned in the inspector; default! only silences the nullable warning and supplies no
        /// asset.
        /// </summary>
        [SerializeField]
        [Expandable] private UnityEngine.UIElements.VisualTreeAsset _criticalNotificationPopupUI = default!;

        #pragma warning restore 0414
        #endregion

        /// <inheritdoc />
        public override void InstallBindings()
        {
            // Layout for every popup view this factory creates.
            UIInjectionUtility.BindViewFactoryIfNotBound
                <ICriticalNotificationPopupView,
                    CriticalNotificationPopupView,
                    ICriticalNotificationPopupView.Factory
                >(Container, _criticalNotificationPopupUI);

            // Creation takes the initialization data and the popup view.
            UIInjectionUtility.BindControllerFactoryIfNotBound
                <ICriticalNotificationController.InitializationData,
                    ICriticalNotificationPopupView,
                    ICriticalNotificationController,
                    CriticalNotificationController,
                    ICriticalNotificationPopupView.Factory,
                    ICriticalNotificationController.Factory
                >(Container);
        }
    }
}

/*
 * Binds the critical notification popup used in initialization mode: the layout asset goes to the
 * view factory helper, and a presenter factory is bound that builds the presenter from its
 * initialization data and view.
 */
using Beltarel.Core;
using Studio.Presentation.UI.Presenters;
using Studio.UI.Utility;
using Studio.View.Dialogs;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.Startup.UIInstallers
{
    [CreateAssetMenu(
        fileName = "InitializationModeToolkitPopupInstaller",
        menuName = "Installers/InitializationModeToolkitPopupInstaller")]
    public class InitializationModeToolkitPopupInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// Must be assigned on the asset; it is the only layout the popup view factory receives.
        /// </summary>
        [SerializeField, Expandable] private VisualTreeAsset _criticalNotificationPopupUI;

        public override void InstallBindings()
        {
            Container.BindViewFactoryIfNotBound<ICriticalNotificationPopupView, CriticalNotificationPopupView, ICriticalNotificationPopupView.Factory>(_criticalNotificationPopupUI);
            Container.BindPresenterFactoryIfNotBound<ICriticalNotificationPresenter.InitializationData, ICriticalNotificationPopupView, ICriticalNotificationPresenter, CriticalNotificationPresenter, ICriticalNotificationPopupView.Factory, ICriticalNotificationPresenter.Factory>();
        }
    }
}

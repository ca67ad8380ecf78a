/*
 * Sets the native window title at startup. Zenject calls Initialize, which formats the app version
 * and passes the title through the Windows user32 calls FindWindow and SetWindowText.
 */
using System.Runtime.InteropServices;
using Studio.Application.Services.Info;
using Studio.DataModel.Version;
using Zenject;

namespace Studio.Presentation.Services
{
    public class TitlebarService : IInitializable
    {
        private readonly IAppVersionService _versionService;

        [DllImport("user32.dll")]
        public static extern bool SetWindowText
        (
            System.IntPtr hwnd,
            string lpString
        );

        [DllImport("user32.dll")]
        public static extern System.IntPtr FindWindow
        (
            string className,
            string windowName
        );

        public TitlebarService(IAppVersionService versionService)
        {
            _versionService = versionService;
        }

        public void Initialize()
        {
            SetWindowTitleStudio();
        }

        private void SetWindowTitleStudio()
        {
            Version_Date appVersion = _versionService.AppVersion;
            // A missing version shows as "vnull". Otherwise the title is "Studio v" followed by
            // the version's display text.
            string versionString = "v" + (appVersion != null ? appVersion.ToStringForDisplay() : "null");
            setWindowTitle($"Studio {versionString}");
        }

        private void SetWindowTitlePartner()
        {
            setWindowTitle($"LEGO Asset Studio - {_versionService.AppVersion?.VersionString}");
        }

        private static void setWindowTitle(string title)
        {
            // Looks up the top-level window whose title equals Unity's productName, with no
            // class-name filter. If none matches, the handle is zero and the title is not set.
            System.IntPtr windowHandle = FindWindow
            (
                null,
                UnityEngine.Application.productName
            );
            SetWindowText(windowHandle, title);
        }
    }
}

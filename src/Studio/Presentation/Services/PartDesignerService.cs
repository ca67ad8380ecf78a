/*
 * Opens Part Designer by reading its install directory from a path file and starting the
 * executable found there. When the path file is missing or the launch fails, it opens the external
 * download link instead. LaunchPartDesigner builds the process differently per platform. On macOS
 * it runs the binary inside PartDesigner.app and then uses osascript to bring that process to the
 * front. On Windows it picks PartDesigner.exe or PartDesigner_32.exe and starts it with elevation.
 * Initialize creates the local cache directory, and Dispose cancels the token source.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Info;
using Studio.UI.Handler;
using Zenject;

namespace Studio.Presentation.Services
{
    /// <summary>
    /// Launches the locally installed Part Designer, or opens its download link when it can't be launched.
    /// </summary>
    public class PartDesignerService : IPartDesignerService, IInitializable, IDisposable
    {
        public string DownloadURL { get; private set; }
        
        private readonly string _cachedApplicationDataDirectory;
        /// <summary>
        /// Path of a text file whose content is the Part Designer install directory, not the path
        /// of the program itself.
        /// </summary>
        private readonly string _partDesignerApplicationPathFile;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly ILinkHandler _linkHandler;
        private readonly IExternalLinksService _externalLinksService;
        private readonly IFileSystemService _fileSystemService;
        private readonly ISystemInfoService _systemInfoService;

        public PartDesignerService(string localPartDesignerCacheDirectory,
                                   string partDesignerApplicationPathFile,
                                   ILinkHandler linkhandler,
                                   IExternalLinksService externalLinksService,
                                   IFileSystemService fileSystemService,
                                   ISystemInfoService systemInfoService)
        {
            _cachedApplicationDataDirectory = localPartDesignerCacheDirectory;
            _partDesignerApplicationPathFile = partDesignerApplicationPathFile;
            _linkHandler = linkhandler;
            _externalLinksService = externalLinksService;
            _fileSystemService = fileSystemService;
            _systemInfoService = systemInfoService;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public void OpenPartDesigner()
        {
            // Without the path file no launch is tried, and control goes straight to the download
            // link.
            if (_fileSystemService.FileExists(_partDesignerApplicationPathFile))
            {
                // Local version exists. User's can launch Part Designer only from the correct Studio Version.
                string partDesignerPath = _fileSystemService.ReadAllText(_partDesignerApplicationPathFile);
                
                //try to launch part designer, even though it actually fails oftentimes even though the application exists
                if (LaunchPartDesigner(partDesignerPath))
                {
                    // A successful start ends here, so only a failed or skipped launch reaches the
                    // download link.
                    return;
                }
            }
            
            // If no download link is configured, nothing is opened.
            if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.DownloadPartDesigner, out string link))
            {
                _linkHandler.OpenLink(link);
            }
        }

        public void Initialize()
        {
            _fileSystemService.CreateDirectory(_cachedApplicationDataDirectory);
        }

        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
        }

        private bool LaunchPartDesigner(string partDesignerPath)
        {
            var partDesignerProcess = new Process();
            partDesignerProcess.StartInfo.CreateNoWindow = false;
            // The working directory is the install directory as read from the file. The platform
            // branches below then turn partDesignerPath into the executable path.
            partDesignerProcess.StartInfo.WorkingDirectory = partDesignerPath;

            if (_systemInfoService.IsMacOS())
            {
                string partDesignerAppPath = Path.Combine(partDesignerPath, "PartDesigner.app");
                
                if (!_fileSystemService.DirectoryExists(partDesignerAppPath))
                {
                    return false;
                }
                
                // For a directory /Apps/PD/ the file to run becomes
                // /Apps/PD/PartDesigner.app/Contents/MacOS/PartDesigner, the binary inside the
                // bundle.
                partDesignerPath = Path.Combine(partDesignerAppPath, "Contents/MacOS/PartDesigner");
                partDesignerProcess.StartInfo.UseShellExecute = false;
            }
            else if (_systemInfoService.IsWindows())
            {
                // The executable name is appended with no separator, so the stored directory has
                // to end with one. For C:\PD\ this checks C:\PD\PartDesigner.exe, then
                // C:\PD\PartDesigner_32.exe.
                if (_fileSystemService.FileExists($"{partDesignerPath}PartDesigner.exe"))
                {
                    partDesignerPath += "PartDesigner.exe";
                }
                else if (_fileSystemService.FileExists($"{partDesignerPath}PartDesigner_32.exe"))
                {
                    partDesignerPath += "PartDesigner_32.exe";
                }
                else
                {
                    return false;
                }
                
                partDesignerProcess.StartInfo.UseShellExecute = true;
                // The runas verb, which needs shell execution, asks Windows to run the program
                // with administrator rights.
                partDesignerProcess.StartInfo.Verb = "runas";
            }

            // On a platform that is neither macOS nor Windows, partDesignerPath is still the
            // directory read from the file and is started as it is.
            partDesignerProcess.StartInfo.FileName = partDesignerPath;
            // Start can throw, for example when an elevation prompt is declined; that is
            // reported as a failed launch so the download link is opened instead.
            try
            {
                partDesignerProcess.Start();
            }
            catch (Win32Exception)
            {
                return false;
            }

            if (_systemInfoService.IsMacOS())
            {
                // AppleScript asking System Events to make the process named PartDesigner
                // frontmost.
                string arguments = "tell application \"System Events\"\n" +
                                   "\t\t\t\t\t\t\t\t\t    tell process \"PartDesigner\"\n" +
                                   "\t\t\t\t\t\t\t\t\t\t    set frontmost to true\n" +
                                   "\t\t\t\t\t\t\t\t\t" +
                                   "    end tell\n" +
                                   "\t\t\t\t\t\t\t\t    end tell";
                
                partDesignerProcess = new Process();
                partDesignerProcess.StartInfo.FileName = "/usr/bin/osascript";
                partDesignerProcess.StartInfo.Arguments = "-e '" + arguments + "'";
                // The result of this second process is not checked; the launch already counts as
                // successful once the first Start returned.
                partDesignerProcess.Start();
            }
            
            return true;
        }
    }
}

/*
 * Platform-specific process and file-mode helpers. ChangePermissionOfExecutableOnOSX walks an app
 * folder breadth first and resets Unix modes through libc's lchmod: listed binaries and bundle
 * executables get 0755, other files 0644. LaunchPatcher locates the patcher in the patcher
 * directory and forwards file paths from this process's command line, which ParseArguments
 * collects once. It then starts the patcher and quits the application. RegisterStudioLauncherOnOSX
 * registers the launcher app with Launch Services and resets Quick Look.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Studio.Application.Configuration.Path;
using UnityEngine;
using Debug = UnityEngine.Debug;
using File = System.IO.File;

namespace Studio.Application.Utility
{
    using Application = UnityEngine.Application;
    public class StudioLauncherUtility
    {
        /// <summary>
        /// Paths relative to the target app folder. After being combined and normalised, they mark
        /// files that get the executable mode even outside a Contents/MacOS folder.
        /// </summary>
        private static readonly string[] s_ExecutableBinaryPathOnOSX = new string[]
        {
            "povray/mac/bin/povray",
            "PhotoRealisticRenderer/mac/ffmpeg",
            "PhotoRealisticRenderer/mac/eyesight",
            "PhotoRealisticRenderer/mac/eyesight.app/Contents/MacOS/eyesight"
        };

        /// <summary>
        /// Both modes are 0755 because directories need the execute bits to be entered, just as
        /// binaries need them to run.
        /// </summary>
        private const uint k_DirectoryMode = 493; // 0755
        private const uint k_ExecutableMode = 493; // 0755
        private const uint k_FileMode = 420; // 0644

        /// <summary>
        /// lchmod changes the mode of a symbolic link itself rather than its target. SetLastError
        /// lets TryChangeMode read errno after a failed call.
        /// </summary>
        [DllImport("libc", EntryPoint = "lchmod", SetLastError = true)]
        private static extern int sys_lchmod(string path, uint mode);

        /// <summary>
        /// Does nothing on non-macOS platforms or when the folder is missing. A failure on a single
        /// item is counted and does not stop the walk; one warning at the end reports the count and
        /// the first failure.
        /// </summary>
        public static void ChangePermissionOfExecutableOnOSX(string targetAppPath)
        {
            if (Application.platform != RuntimePlatform.OSXPlayer && Application.platform != RuntimePlatform.OSXEditor)
            {
                return;
            }

            if (!Directory.Exists(targetAppPath))
            {
                return;
            }

            var targetFullPath = Path.GetFullPath(targetAppPath);
            // Case-insensitive, so a binary whose path differs only in letter case still matches.
            var executablePathSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var executablePath in s_ExecutableBinaryPathOnOSX)
            {
                executablePathSet.Add(Path.GetFullPath(Path.Combine(targetFullPath, executablePath)));
            }

            var failedCount = 0;
            string firstFailedPath = null;
            var firstFailedError = 0;

            // Only the first failure's path and errno are kept, for the summary warning.
            void ChangeMode(string path, uint mode)
            {
                if (TryChangeMode(path, mode, out var error))
                {
                    return;
                }

                failedCount++;
                if (failedCount == 1)
                {
                    firstFailedPath = path;
                    firstFailedError = error;
                }
            }

            // A FIFO queue, so folders are handled level by level; each folder is chmodded before
            // its contents are listed.
            var stack = new Queue<string>();
            stack.Enqueue(targetFullPath);

            while (stack.Count != 0)
            {
                var folderPath = stack.Dequeue();
                ChangeMode(folderPath, k_DirectoryMode);

                foreach (var subFolderPath in ListOrEmpty(Directory.GetDirectories, folderPath))
                {
                    // Linked folders are neither entered nor chmodded, so their targets are not
                    // walked and a link loop cannot repeat the walk.
                    if (!IsSymbolicLink(subFolderPath))
                    {
                        stack.Enqueue(subFolderPath);
                    }
                }

                foreach (var filePath in ListOrEmpty(Directory.GetFiles, folderPath))
                {
                    // Linked files are skipped entirely, including unreadable entries, which
                    // IsSymbolicLink reports as links.
                    if (IsSymbolicLink(filePath))
                    {
                        continue;
                    }

                    // Example: <app>/Foo.app/Contents/MacOS/Foo gets 0755 through
                    // IsBundleExecutable, while <app>/readme.txt gets 0644.
                    var isExecutable = executablePathSet.Contains(filePath) || IsBundleExecutable(filePath);
                    ChangeMode(filePath, isExecutable ? k_ExecutableMode : k_FileMode);
                }
            }

            if (failedCount > 0)
            {
                Debug.LogWarning(
                    $"Could not reset the permissions of {failedCount} item(s) under {targetFullPath}, " +
                    $"for example {firstFailedPath} (errno {firstFailedError}).");
            }
        }

        /// <summary>
        /// Appends file names onto the patcher directory path by plain concatenation, so that path
        /// must end in a separator. Starts the patcher with -forceUpdate plus any forwarded files,
        /// then quits this application without waiting for the patcher.
        /// </summary>
        public static void LaunchPatcher()
        {
            var patcherPath = StudioPathBase<StudioPath.PatcherDirectory>.Instance.Path;

            if (Application.platform == RuntimePlatform.OSXPlayer ||
                Application.platform == RuntimePlatform.WindowsPlayer)
            {
                // Only built players switch the working directory to the patcher folder; editor
                // runs keep their own.
                Directory.SetCurrentDirectory(patcherPath);
            }

            var p = new Process();

            p.StartInfo.CreateNoWindow = false;

            if (Application.platform == RuntimePlatform.WindowsPlayer ||
                Application.platform == RuntimePlatform.WindowsEditor)
            {
                patcherPath += "Patcher.exe";

                if (!File.Exists(patcherPath))
                {
                    // Falls back to Patcher_32.exe when Patcher.exe is absent, without checking
                    // that the fallback exists.
                    patcherPath = StudioPathBase<StudioPath.PatcherDirectory>.Instance.Path + "Patcher_32.exe";
                }

                p.StartInfo.UseShellExecute = true;
                // With shell execute, the runas verb makes Windows request administrator elevation
                // for the patcher.
                p.StartInfo.Verb = "runas";
            }
            else if (Application.platform == RuntimePlatform.OSXPlayer ||
                     Application.platform == RuntimePlatform.OSXEditor)
            {
                // Takes the first Patcher.app folder and then the first file inside its
                // Contents/MacOS; indexing [0] throws if either listing is empty.
                patcherPath = Directory.GetDirectories(patcherPath, "Patcher.app")[0];
                patcherPath += "/Contents/MacOS";
                patcherPath = Directory.GetFiles(patcherPath)[0];
                p.StartInfo.UseShellExecute = false;
            }

            p.StartInfo.FileName = patcherPath;
            p.StartInfo.Arguments = "-forceUpdate";

            var argumentsMap = ParseArguments();

            if (argumentsMap.ContainsKey("files"))
            {
                p.StartInfo.Arguments += " -files ";
                var filesList = argumentsMap["files"];

                foreach (var s in filesList)
                {
                    // Each path is quoted, inner quotes are backslash-escaped and a space follows,
                    // so a path a"b is written as "a\"b" and then a space.
                    p.StartInfo.Arguments += "\"" + s.Replace("\"", "\\\"") + "\" ";
                }
            }

            Debug.Log(p.StartInfo.FileName + " " + p.StartInfo.Arguments);
            p.Start();

            if (Application.platform == RuntimePlatform.OSXPlayer ||
                Application.platform == RuntimePlatform.OSXEditor)
            {
                FocusPatcherAppOnOSX();
            }

            Application.Quit();
        }

        /// <summary>
        /// Runs osascript with an AppleScript that tells System Events to make the process named
        /// Patcher frontmost; the script is not awaited.
        /// </summary>
        private static void FocusPatcherAppOnOSX()
        {
            var command = new Process
            {
                StartInfo =
                {
                    FileName = "/usr/bin/osascript",
                    Arguments = @"-e 'tell application ""System Events""
									tell process ""Patcher""
										set frontmost to true
									end tell
								end tell'"
                }
            };

            command.Start();
        }

        /// <summary>
        /// Cache for ParseArguments, so the command line is read only on the first call.
        /// </summary>
        private static Dictionary<string, List<string>> s_ArgumentsMap;

        /// <summary>
        /// Skips args[0], the executable path. Flags are matched case-insensitively and stored
        /// lower-case with null values. Any other argument naming an existing file is collected,
        /// whether or not -files came first. Example: with the arguments -files a.io missing.io
        /// b.io, where missing.io does not exist, files becomes [a.io, b.io].
        /// </summary>
        private static Dictionary<string, List<string>> ParseArguments()
        {
            if (s_ArgumentsMap != null)
            {
                return s_ArgumentsMap;
            }

            s_ArgumentsMap = new Dictionary<string, List<string>>();
            var fileList = default(List<string>);
            var args = Environment.GetCommandLineArgs();

            for (var i = 1; i < args.Length; i++)
            {
                var arg = args[i];

                switch (arg.ToLower())
                {
                    case "-skipupdate":
                        // A repeated -skipupdate or -forceupdate makes Dictionary.Add throw,
                        // because the key already exists.
                        s_ArgumentsMap.Add("skipupdate", null);
                        break;
                    case "-forceupdate":
                        s_ArgumentsMap.Add("forceupdate", null);
                        break;
                    case "-files":
                        // A later -files starts a fresh list, dropping any paths collected before
                        // it.
                        fileList = new List<string>();
                        break;
                    default:
                        fileList ??= new List<string>();
                        if (File.Exists(arg))
                        {
                            fileList.Add(arg);
                        }
                        break;
                }
            }

            // The files key exists only when at least one existing file was found.
            if (fileList is { Count: > 0 })
            {
                s_ArgumentsMap.Add("files", fileList);
            }

            return s_ArgumentsMap;
        }

        /// <summary>
        /// Runs only in a built macOS player. It starts lsregister on Launcher.app in the patcher
        /// directory so Launch Services registers it, then runs qlmanage -r to reset Quick Look;
        /// neither process is awaited.
        /// </summary>
        public static void RegisterStudioLauncherOnOSX()
        {
            if (Application.platform != RuntimePlatform.OSXPlayer)
            {
                return;
            }

            var p = new Process();
            p.StartInfo.CreateNoWindow = false;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.FileName = "/System/Library/Frameworks/CoreServices.framework/Versions/A/Frameworks/LaunchServices.framework/Versions/A/Support/lsregister";

            p.StartInfo.Arguments = "\"" + Path.GetFullPath(
                StudioPathBase<StudioPath.PatcherDirectory>.Instance.Path + "Launcher.app"
            ) + "\"";

            p.Start();

            var resetQuickLookProcess = new Process();
            resetQuickLookProcess.StartInfo.CreateNoWindow = false;
            resetQuickLookProcess.StartInfo.UseShellExecute = false;
            resetQuickLookProcess.StartInfo.FileName = "qlmanage";
            resetQuickLookProcess.StartInfo.Arguments = "-r";
            resetQuickLookProcess.Start();
        }

        /// <summary>
        /// Returns true when lchmod returns 0; otherwise error holds errno. An exception from the
        /// call, e.g. when the libc entry point cannot be bound, is logged and returns false with
        /// error left at 0.
        /// </summary>
        private static bool TryChangeMode(string path, uint mode, out int error)
        {
            error = 0;

            try
            {
                if (sys_lchmod(path, mode) == 0)
                {
                    return true;
                }

                error = Marshal.GetLastWin32Error();
                return false;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return false;
            }
        }

        /// <summary>
        /// Only IO and access errors become an empty listing, so one unreadable folder does not
        /// stop the walk; other exceptions propagate.
        /// </summary>
        private static string[] ListOrEmpty(Func<string, string[]> list, string folderPath)
        {
            try
            {
                return list(folderPath);
            }
            catch (Exception exception) when (
                exception is IOException or UnauthorizedAccessException)
            {
                Debug.LogException(exception);
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// .NET reports Unix symbolic links through the ReparsePoint attribute. If the attributes
        /// cannot be read, the path counts as a link, so the walk skips it.
        /// </summary>
        private static bool IsSymbolicLink(string path)
        {
            try
            {
                return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// True for a file whose parent folder is named MacOS inside a folder named Contents, the
        /// layout of a macOS bundle executable; names compare case-sensitively.
        /// </summary>
        private static bool IsBundleExecutable(string filePath)
        {
            var directory = Directory.GetParent(filePath);
            return directory?.Name == "MacOS" && directory.Parent?.Name == "Contents";
        }
    }
}

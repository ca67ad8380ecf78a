// The start's part of the installation: the outside programs the program starts (the POV-Ray and
// photorealistic renderers and the patcher) are not shipped; their stand-ins from stubs/ are built
// into OutsidePrograms/ beside the start, and each is put where the program's path settings look
// for it on the player the engine reports, as a launcher that runs the stand-in.
using System;
using System.Diagnostics;
using System.IO;
using HarmonyLib;
using Studio.Application.Configuration.Path;
using Zenject;
using Debug = UnityEngine.Debug;

namespace Studio.Start
{
    public static class OutsidePrograms
    {
        public static void Place(DiContainer container)
        {
            var povRay = container.Resolve<IPovRayApplicationPaths>().BinaryPath;
            Launcher(povRay, "PovRay");
            // The Windows player starts POV-Ray by its quoted name; .NET on this system keeps the
            // quotes and looks for that name below the start's own folder.
            Launcher(Path.GetDirectoryName(Environment.ProcessPath) + "/\"" + povRay + "\"", "PovRay");
            Launcher(container.Resolve<StudioPath.PhotorealisticRendererBinary>().Path, "PhotorealisticRenderer");
            Launcher(container.Resolve<StudioPath.PatcherDirectory>().Path + "Patcher.exe", "Patcher");
            DesktopShell.Install();
        }

        private static void Launcher(string path, string program)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, $"#!/bin/sh\nexec \"{Path.Combine(AppContext.BaseDirectory, "OutsidePrograms", program)}\" \"$@\"\n");
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute |
                                       UnixFileMode.GroupRead | UnixFileMode.GroupExecute | UnixFileMode.OtherRead | UnixFileMode.OtherExecute);
        }
    }

    /// <summary>
    /// The Windows desktop's shell, where the player's runtime and .NET here part ways: the player's
    /// Process.Start(name) opens a document or folder in its default program (shell execute is its
    /// default), and the shell's "runas" verb starts a program with raised rights once the user
    /// agrees. Here an opened document or folder is logged (no desktop shows it), and "runas" starts
    /// the program as this machine's user, who holds the rights already.
    /// </summary>
    public static class DesktopShell
    {
        private static bool s_Installed;

        public static void Install()
        {
            if (s_Installed)
            {
                return;
            }
            s_Installed = true;
            var harmony = new Harmony(typeof(DesktopShell).FullName);
            harmony.Patch(AccessTools.Method(typeof(Process), nameof(Process.Start), Type.EmptyTypes), new HarmonyMethod(typeof(DesktopShell), nameof(RunAs)));
            harmony.Patch(AccessTools.Method(typeof(Process), nameof(Process.Start), new[] { typeof(string) }), new HarmonyMethod(typeof(DesktopShell), nameof(Open)));
        }

        private static void RunAs(Process __instance)
        {
            if (__instance.StartInfo.UseShellExecute && string.Equals(__instance.StartInfo.Verb, "runas", StringComparison.OrdinalIgnoreCase))
            {
                __instance.StartInfo.Verb = "";
            }
        }

        private static bool Open(string fileName, ref Process __result)
        {
            if (!Directory.Exists(fileName) && (!File.Exists(fileName) || (File.GetUnixFileMode(fileName) & UnixFileMode.UserExecute) != 0))
            {
                // A program, or a name that is not there: .NET starts it, or reports it missing.
                return true;
            }
            Debug.Log($"[desktop] opens {Path.GetFullPath(fileName)} in its default program");
            __result = null;
            return false;
        }
    }
}

// The start's part of the installation: the outside programs the program starts (the POV-Ray and
// photorealistic renderers and the patcher) are not shipped; their stand-ins from stubs/ are built
// into OutsidePrograms/ beside the start, and each is put where the program's path settings look
// for it on the player the engine reports, as a launcher that runs the stand-in.
using System;
using System.IO;
using Studio.Application.Configuration.Path;
using Zenject;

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
        }

        private static void Launcher(string path, string program)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, $"#!/bin/sh\nexec \"{Path.Combine(AppContext.BaseDirectory, "OutsidePrograms", program)}\" \"$@\"\n");
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute |
                                       UnixFileMode.GroupRead | UnixFileMode.GroupExecute | UnixFileMode.OtherRead | UnixFileMode.OtherExecute);
        }
    }
}

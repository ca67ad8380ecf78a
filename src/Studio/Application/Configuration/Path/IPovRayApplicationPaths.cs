/*
 * Groups the root directory, binary path, ini file path and temporary render data path that
 * rendering uses.
 */
namespace Studio.Application.Configuration.Path
{
    public interface IPovRayApplicationPaths
    {
        string RootDirectory { get; }
        string BinaryPath { get; }
        string IniFilePath { get; }
        string TempRenderDataPath { get; }
    }
}

/*
 * Declares read-only access to two update flags and a list of files to open.
 */
using System.Collections.Generic;

namespace Studio.Startup.Services
{
    public interface ICommandLineArgumentsService
    {
        bool SkipUpdate { get; }
        bool ForceUpdate { get; }
        List<string> FilesToOpen { get; }
    }
}

/*
 * Reads the process command line on the first access to any property and caches the result. It
 * exposes two update switches and a list of file paths to open that exist on disk.
 */
using System.Collections.Generic;
using Studio.Application.Services;

namespace Studio.Startup.Services
{
    public class CommandLineArgumentsService : ICommandLineArgumentsService
    {
        public bool SkipUpdate { get { EnsureParsed(); return _skipUpdate; } }
        public bool ForceUpdate { get { EnsureParsed(); return _forceUpdate; } }
        /// <summary>
        /// Never returns null: when parsing found no file arguments, an empty list is created and
        /// kept.
        /// </summary>
        public List<string> FilesToOpen { get { EnsureParsed(); return _filesToOpen ?? (_filesToOpen = new List<string>()); } }

        readonly IFileSystemService _fileSystemService;

        bool _isParsed;
        bool _skipUpdate;
        bool _forceUpdate;
        List<string> _filesToOpen;

        public CommandLineArgumentsService(IFileSystemService fileSystemService)
        {
            _fileSystemService = fileSystemService;
        }

        void EnsureParsed()
        {
            if (_isParsed) return;

            List<string> filesToOpen = null;

            //Start at index 1 so we don't parse the path of the executable.
            var args = System.Environment.GetCommandLineArgs();
            // Switches match case-insensitively, and any other argument is treated as a path that
            // is kept only if the file exists. For example, with "-SkipUpdate a.txt gone.txt"
            // where only a.txt exists, SkipUpdate is true and the list holds just a.txt.
            for (int i = 1; i < args.Length; i++)
            {
                var arg = args[i];
                switch (arg.ToLower())
                {
                    case "-skipupdate":
                        _skipUpdate = true;
                        break;
                    case "-forceupdate":
                        _forceUpdate = true;
                        break;
                    case "-files":
                        // A -files switch starts a new list, so paths given before it are dropped.
                        filesToOpen = new List<string>();
                        break;
                    default:
                        if (filesToOpen == null)
                            filesToOpen = new List<string>();
                        
                        if (_fileSystemService.FileExists(arg))
                            filesToOpen.Add(arg);

                        break;
                }
            }
            _filesToOpen = filesToOpen;
            // Set last, so later property reads return the cached values instead of parsing again.
            _isParsed = true;
        }
    }
}

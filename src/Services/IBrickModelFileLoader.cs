using System;
using Zenject;

namespace Services
{
    /// <summary>
    /// Loads one model file (.io, .ldr, .mpd, .dat, .lxf, .lxfml) into an LDrawFile. DoWork may run on
    /// a worker thread; the callback gets the file read, or null when the file could not be read.
    /// </summary>
    public interface IBrickModelFileLoader
    {
        /// <summary>
        /// Reads the file and hands the result to the callback of the initialization data.
        /// </summary>
        void DoWork();

        /// <summary>
        /// Stops a running load; the callback of a terminated load is not called.
        /// </summary>
        void Terminate();

        public class InitializationData
        {
            public string Path;
            public Action<LDrawFile> Callback;
        }

        public class Factory : PlaceholderFactory<InitializationData, IBrickModelFileLoader>
        {
        }
    }
}

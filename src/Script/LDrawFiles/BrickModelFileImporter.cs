using Services;

namespace Script.LDrawFiles
{
    /// <summary>
    /// Reads the file to import with the same loader that opens files, synchronously on the
    /// calling thread.
    /// </summary>
    public class BrickModelFileImporter : IBrickModelFileImporter
    {
        private readonly IBrickModelFileLoader.Factory _loaderFactory;

        public string FilePath { get; }

        public BrickModelFileImporter(string filePath, IBrickModelFileLoader.Factory loaderFactory)
        {
            FilePath = filePath;
            _loaderFactory = loaderFactory;
        }

        public LDrawFile Import()
        {
            LDrawFile result = null;
            var loader = _loaderFactory.Create(new IBrickModelFileLoader.InitializationData
            {
                Path = FilePath,
                Callback = file => result = file
            });
            loader.DoWork();
            return result;
        }
    }
}

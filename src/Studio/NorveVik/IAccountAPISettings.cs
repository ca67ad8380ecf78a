/*
 * Supplies the base URL and endpoint paths for the account operations, plus a key string.
 */
namespace Studio.NorveVik
{
    public interface IAccountAPISettings
    {
        public string BaseUrl { get; }
        public string WantedUploadPath { get; }
        public string FileOperationPath { get; }
        public string LoginPath { get; }
        public string LoginWithLEGOAccessTokenPath { get; }
        public string GetItemPath { get; }

        public string NorveVikKey { get; }
    }
}

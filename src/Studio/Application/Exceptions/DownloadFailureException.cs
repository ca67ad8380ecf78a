/*
 * Network exception whose text puts a fixed download-failure line before the given message, then
 * the URL.
 */
namespace Studio.Application.Exceptions
{
    public class DownloadFailureException : NetworkException
    {
        public DownloadFailureException(string message, string requestURL) : base(
                $"Failed to download file from URL.\nMessage: {message}",
                requestURL)
        {
        }
    }
}

/*
 * Network exception with a fixed resolve-failure message followed by the request URL.
 */
namespace Studio.Application.Exceptions
{
    public class FailToResolveURLException : NetworkException
    {
        public FailToResolveURLException(string requestURL) : base("Failed to resolve URL.", requestURL)
        {
            
        }
    }
}

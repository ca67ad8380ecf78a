/*
 * Lets the access token be given either as a ready string or as a completion source that resolves
 * later.
 */
using Cysharp.Threading.Tasks;

namespace Studio.BFF.API.Extension
{
    public interface IStudioBFFAPIConfigurationWithToken : IStudioBFFAPIConfiguration
    {
        void SetAccessToken(string accessToken);
        void SetAccessTokenCompletionSource(UniTaskCompletionSource<string> taskCompletionSource);
    }
}

using System;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Studio.Application.Services.Backend
{
    /// <summary>
    /// Signs the user in through the browser.
    /// </summary>
    public interface IBffLoginService
    {
        UniTask<LoginResult> LoginAsync(Action<string> authorizationUriAction, TimeSpan timeout, CancellationToken cancellationToken);
    }
}

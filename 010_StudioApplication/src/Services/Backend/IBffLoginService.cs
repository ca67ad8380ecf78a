using System;
using System.Threading;
using Studio.Application.Utility;
using Cysharp.Threading.Tasks;
using Studio.Application.Exceptions;
using Studio.BFF.API;
using Studio.BFF.Model;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Net;
using System.IO;
using System.Linq;
using Studio.Common.Client;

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

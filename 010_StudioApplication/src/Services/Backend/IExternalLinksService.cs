using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Studio.Application.Configuration.Path;
using Studio.Application.Exceptions;
using Studio.BFF.API;
using Studio.BFF.Model;

namespace Studio.Application.Services.Backend
{
    /// <summary>
    /// Looks up the URL of an external link by its key.
    /// </summary>
    public interface IExternalLinksService
    {
        bool TryGetExternalLink(ExternalLinkKeyEnum key, out string linkURL);
    }
}

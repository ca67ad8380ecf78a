using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Studio.Common.Path;
using UnityEngine;

/// <summary>
/// Signs in to the third-party 3D-model sharing site and uploads exported models to it. The
/// site's API address comes from the STUDIO_SKETCHFAB_API_URL environment variable or, failing
/// that, from the first line of "api_url.txt" in the cached data folder; without one, sign-in
/// fails. A kept sign-in stores its access token in the cached data folder.
/// </summary>
public class SketchfabManager : IDisposable
{
    public const string ApiUrlEnvironmentVariable = "STUDIO_SKETCHFAB_API_URL";

    private const string ApiUrlFileName = "api_url.txt";
    private const string TokenFileName = "token.txt";

    private readonly string _cachedDataDirectory;
    private readonly HttpClient _httpClient = new HttpClient();

    private string _accessToken;

    public SketchfabManager(DynamicPathBase cachedDataPath)
    {
        _cachedDataDirectory = cachedDataPath != null ? cachedDataPath.Path : null;
        _accessToken = ReadCachedToken();
    }

    public bool IsLoggedIn => !string.IsNullOrEmpty(_accessToken);

    /// <summary>
    /// Where the model to upload is exported (its folder is made when missing).
    /// </summary>
    public string ExportFilePath => System.IO.Path.Combine(Directory.CreateDirectory(_cachedDataDirectory ?? System.IO.Path.GetTempPath()).FullName, "upload.dae");

    /// <summary>
    /// Signs in with user name and password (password grant). The HTTP status of the answer is
    /// given back; ServiceUnavailable when no API address is configured or the site cannot be
    /// reached. With keepLoggedIn the token is stored for the next start.
    /// </summary>
    public bool Login(string username, string password, bool keepLoggedIn, out HttpStatusCode responseCode)
    {
        var apiUrl = GetApiUrl();
        if (apiUrl == null)
        {
            responseCode = HttpStatusCode.ServiceUnavailable;
            return false;
        }

        try
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", username },
                { "password", password },
            });
            using (var response = _httpClient.PostAsync(apiUrl + "/oauth2/token/", form).GetAwaiter().GetResult())
            {
                responseCode = response.StatusCode;
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }

                var body = JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                _accessToken = (string)body["access_token"];
            }
        }
        catch (Exception e) when (e is HttpRequestException || e is Newtonsoft.Json.JsonException || e is TaskCanceledException)
        {
            Debug.LogException(e);
            responseCode = HttpStatusCode.ServiceUnavailable;
            return false;
        }

        if (string.IsNullOrEmpty(_accessToken))
        {
            responseCode = HttpStatusCode.Unauthorized;
            return false;
        }

        if (keepLoggedIn)
        {
            WriteCachedToken(_accessToken);
        }
        else
        {
            DeleteCachedToken();
        }
        return true;
    }

    public void Logout()
    {
        _accessToken = null;
        DeleteCachedToken();
    }

    /// <summary>
    /// Uploads a model file with its name, description and tags (separated by spaces or commas);
    /// a draft is uploaded unpublished. Returns the status of the answer; Unauthorized when not
    /// signed in (a rejected token also signs out).
    /// </summary>
    public async UniTask<HttpStatusCode> UploadModelAsync(string modelFilePath, string modelName, string description, string tags, bool isDraft)
    {
        var apiUrl = GetApiUrl();
        if (apiUrl == null)
        {
            return HttpStatusCode.ServiceUnavailable;
        }

        if (!IsLoggedIn)
        {
            return HttpStatusCode.Unauthorized;
        }

        using (var content = new MultipartFormDataContent())
        {
            var fileContent = new ByteArrayContent(File.ReadAllBytes(modelFilePath));
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            content.Add(fileContent, "modelFile", System.IO.Path.GetFileName(modelFilePath));
            content.Add(new StringContent(modelName ?? ""), "name");
            content.Add(new StringContent(description ?? ""), "description");
            foreach (var tag in (tags ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                content.Add(new StringContent(tag), "tags");
            }
            content.Add(new StringContent(isDraft ? "false" : "true"), "isPublished");

            using (var request = new HttpRequestMessage(HttpMethod.Post, apiUrl + "/v3/models") { Content = content })
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
                using (var response = await _httpClient.SendAsync(request))
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        Logout();
                    }
                    return response.StatusCode;
                }
            }
        }
    }

    public void Dispose()
    {
        _httpClient.Dispose();
    }

    private string GetApiUrl()
    {
        var url = Environment.GetEnvironmentVariable(ApiUrlEnvironmentVariable);
        if (string.IsNullOrWhiteSpace(url) && _cachedDataDirectory != null)
        {
            var file = System.IO.Path.Combine(_cachedDataDirectory, ApiUrlFileName);
            if (File.Exists(file))
            {
                url = File.ReadAllLines(file).Length > 0 ? File.ReadAllLines(file)[0] : null;
            }
        }

        return string.IsNullOrWhiteSpace(url) ? null : url.Trim().TrimEnd('/');
    }

    private string ReadCachedToken()
    {
        if (_cachedDataDirectory == null)
        {
            return null;
        }

        var file = System.IO.Path.Combine(_cachedDataDirectory, TokenFileName);
        return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
    }

    private void WriteCachedToken(string token)
    {
        if (_cachedDataDirectory == null)
        {
            return;
        }

        Directory.CreateDirectory(_cachedDataDirectory);
        File.WriteAllText(System.IO.Path.Combine(_cachedDataDirectory, TokenFileName), token);
    }

    private void DeleteCachedToken()
    {
        if (_cachedDataDirectory == null)
        {
            return;
        }

        var file = System.IO.Path.Combine(_cachedDataDirectory, TokenFileName);
        if (File.Exists(file))
        {
            File.Delete(file);
        }
    }
}

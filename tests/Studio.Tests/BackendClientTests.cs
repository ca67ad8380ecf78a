/*
 * Each test starts its own LocalServer, which answers exactly one request with a fixed status and
 * body and records the request's method, raw URL and headers. The API classes get their base path
 * and token from a BffConfiguration proxy, so the only network traffic goes to that local address.
 * Two tests check that request slots are given back: they make as many or more failing or
 * cancelled attempts as the client has slots, bound each one to ten seconds, and then expect later
 * requests to go through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Studio.Common.Client.Default;
using Xunit;
using static Studio.Tests.EngineScene;

namespace Studio.Tests
{
    // Back-end clients: a BFF API call goes through APIClient and DefaultRequestClient to a local
    // HTTP listener, and the answer comes back parsed (or as an APIException for an error status).
    public class BackendClientTests
    {
        [Fact]
        public void InventoryCallSendsPathQueryAndHeadersAndParsesTheAnswer()
        {
            // The item number contains a space, so the test can check it is escaped in the path.
            // The entry nests its own item object, and colorId 5 lets the test follow a value
            // through two levels of parsing.
            const string answer = "{\"items\":[{\"itemNumber\":\"3001 a\",\"name\":\"Brick 2 x 4\",\"itemType\":\"Part\"," +
                                  "\"entries\":[{\"item\":{\"itemType\":\"Part\",\"itemNumber\":\"3001pr1\",\"name\":\"Printed\"," +
                                  "\"quantity\":2,\"extraQuantity\":1,\"colorId\":5}}]}]}";
            using var server = new LocalServer(200, answer);
            using var requestClient = new DefaultRequestClient();
            // The token "tok" is what the Authorization header must carry, as "Bearer tok".
            var api = new ItemInfoAPI(new APIClient(requestClient), BffConfiguration.Create(server.BaseUrl, "tok"));

            // Both flags must reach the query string as lowercase words, in this order: breakParts
            // first, then includeVariants.
            var response = WaitFor(() => api.GetInventoryAsync(ItemTypeDTO.Part, "3001 a", breakParts: true, includeVariants: false));

            Assert.Equal("GET", server.Method);
            Assert.Equal("/api/v1/info/Part/3001%20a/inventory?breakParts=true&includeVariants=false", server.RawUrl);
            Assert.Equal("application/json", server.Headers["Accept"]);
            Assert.Equal("Bearer tok", server.Headers["Authorization"]);

            Assert.True(response.StatusCodeIsOk);
            var item = Assert.Single(response.Data.Items);
            Assert.Equal("3001 a", item.ItemNumber);
            // The string "Part" in the JSON has to map back to the enum value, not be read as a
            // number.
            Assert.Equal(ItemTypeDTO.Part, item.ItemType);
            var entry = Assert.Single(item.Entries).Item;
            Assert.Equal("3001pr1", entry.ItemNumber);
            Assert.Equal(2, entry.Quantity);
            Assert.Equal(1, entry.ExtraQuantity);
            Assert.Equal(5, entry.ColorId);
        }

        [Fact]
        public void ErrorStatusIsReturnedAndEnsureSuccessThrowsAPIException()
        {
            using var server = new LocalServer(503, "{\"message\":\"maintenance\"}");
            using var requestClient = new DefaultRequestClient();
            var api = new StatusAPI(new APIClient(requestClient), BffConfiguration.Create(server.BaseUrl, null));

            // The call itself does not throw on a 503. It returns a response with no Data, and
            // only EnsureSuccessStatusCode turns the status into an exception.
            var response = WaitFor(() => api.GetAPIStatusAsync());

            Assert.Equal("/api/v1/status", server.RawUrl);
            Assert.Null(server.Headers["Authorization"]);
            Assert.False(response.StatusCodeIsOk);
            Assert.Null(response.Data);
            var exception = Assert.Throws<APIException>(() => response.EnsureSuccessStatusCode());
            // ErrorCode carries the HTTP status and ErrorContent carries the body, so the server's
            // message can still be read.
            Assert.Equal(503, exception.ErrorCode);
            Assert.Contains("maintenance", exception.ErrorContent.ToString());
        }

        [Fact]
        public void FailedSendsGiveTheirSlotBackSoLaterRequestsStillGo()
        {
            // A port nobody listens on: every send fails at once.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            // Binding to port 0 makes the system pick a free port. Stopping the listener at once
            // leaves that port with nobody listening, so a connection attempt is refused.
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();

            // More failures than the client's four concurrent slots: a slot kept by a failed send
            // would hold the fifth back for good.
            for (var i = 0; i < 5; i++)
            {
                // The alternate client, as the analytics send: the default one keeps its proxy free to set.
                using var request = Studio.DRAVILIX.Request.WebRequest.GetRequest(url, Studio.NorveVik.RequestClient.AlternateClient);
                var send = request.SendRequestForStringAsync().AsTask();
                // The ten-second race turns a send that is held back forever into a failed
                // assertion instead of a test run that never ends.
                Assert.True(Task.WhenAny(send, Task.Delay(TimeSpan.FromSeconds(10))).Result == send, $"Send {i + 1} did not finish.");
                // A refused connection has to surface as a faulted task, not as a result with an
                // error code.
                Assert.True(send.IsFaulted);
            }
        }

        [Fact]
        public void FileDownloadWithErrorStatusKeepsThePreviousFile()
        {
            using var server = new LocalServer(404, "{\"message\":\"not found\"}");
            // A GUID folder keeps parallel runs apart, and the whole folder is removed in the
            // finally block even when an assertion fails.
            var outputPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "model.io");
            Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
            // This earlier content must still be there after the 404 answer: an error body must
            // not overwrite the file.
            File.WriteAllText(outputPath, "previous model");
            try
            {
                using var request = Studio.DRAVILIX.Request.WebRequest.GetRequest(server.BaseUrl + "/file", Studio.NorveVik.RequestClient.AlternateClient);

                var response = WaitFor(() => request.SendRequestForFileAsync(outputPath));

                Assert.False(response.HadSuccessCode);
                Assert.Equal("previous model", File.ReadAllText(outputPath));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(outputPath), true);
            }
        }

        [Fact]
        public void CancelledCallsGiveTheirSlotBackSoLaterCallsStillGo()
        {
            using var server = new LocalServer(200, "{}");
            using var requestClient = new DefaultRequestClient();
            var api = new StatusAPI(new APIClient(requestClient), BffConfiguration.Create(server.BaseUrl, null));

            // As many calls cancelled before they send as the client has slots: a slot kept by one
            // would hold the next call back for good.
            for (var i = 0; i < 4; i++)
            {
                // A token created already cancelled stops the call before any request is sent.
                var cancelled = api.GetAPIStatusAsync(new CancellationToken(true)).AsTask();
                Assert.True(Task.WhenAny(cancelled, Task.Delay(TimeSpan.FromSeconds(10))).Result == cancelled, $"Call {i + 1} did not finish.");
                // The task must end as cancelled, not faulted.
                Assert.True(cancelled.IsCanceled);
            }

            // This call is made after four cancelled ones and must still be sent and answered with
            // 200.
            Assert.True(WaitFor(() => api.GetAPIStatusAsync(), 10).StatusCodeIsOk);
        }

        /// <summary>
        /// One-request HTTP server on 127.0.0.1 that records the request and sends a fixed answer.
        /// </summary>
        private sealed class LocalServer : IDisposable
        {
            private readonly HttpListener _listener;
            private readonly Task _serving;

            public string BaseUrl { get; }
            public string Method { get; private set; }
            public string RawUrl { get; private set; }
            public System.Collections.Specialized.NameValueCollection Headers { get; private set; }

            public LocalServer(int status, string body)
            {
                // Loopback.Listen returns the listener and hands back through the out parameter
                // the base URL that the clients are given.
                _listener = Loopback.Listen(out var baseUrl);
                BaseUrl = baseUrl;
                // GetContextAsync is awaited once, so any second request to this server is never
                // answered.
                _serving = Task.Run(async () =>
                {
                    var context = await _listener.GetContextAsync();
                    // The request is recorded before the answer is written. The client only sees
                    // its response after these properties are set, so the test can read them once
                    // the call returns.
                    Method = context.Request.HttpMethod;
                    RawUrl = context.Request.RawUrl;
                    Headers = context.Request.Headers;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                    // Closing the response ends the body, which lets the client finish reading.
                    context.Response.Close();
                });
            }

            public void Dispose()
            {
                // Stopping and closing the listener frees the port when the test's using block
                // ends.
                _listener.Stop();
                _listener.Close();
            }
        }

        /// <summary>
        /// The BFF configuration as the settings asset would give it: URLs under the base path,
        /// the access token, the timeout in milliseconds.
        /// </summary>
        public class BffConfiguration : DispatchProxy
        {
            private string _basePath;
            private string _accessToken;

            public static IStudioBFFAPIConfiguration Create(string basePath, string accessToken)
            {
                // DispatchProxy.Create returns an object that implements the interface, and every
                // call on it goes to Invoke. The fields are set after creation because the proxy
                // type needs a parameterless constructor.
                var configuration = DispatchProxy.Create<IStudioBFFAPIConfiguration, BffConfiguration>();
                // The returned object is the BffConfiguration instance itself. The cast goes
                // through object because the interface and the class are unrelated types.
                var proxy = (BffConfiguration)(object)configuration;
                proxy._basePath = basePath;
                proxy._accessToken = accessToken;
                return configuration;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Property reads reach Invoke as their getter methods, which is why the cases are
                // named get_….
                switch (targetMethod.Name)
                {
                    case "get_GetInventoryUrl": return _basePath + "/api/v1/info/{itemType}/{itemNumber}/inventory";
                    case "get_GetAPIStatusUrl": return _basePath + "/api/v1/status";
                    case "get_BasePath": return _basePath;
                    case "get_AccessToken": return _accessToken;
                    // This is 5000 milliseconds, as the class summary gives the timeout in
                    // milliseconds.
                    case "get_Timeout": return 5000;
                    // A new empty dictionary on every read means a caller that adds headers cannot
                    // change later reads.
                    case "get_DefaultHeaders": return new Dictionary<string, string>();
                    case "PrepareAuthorizationAsync": return UniTask.CompletedTask;
                    default:
                        // Any other member returns its type's default: zero-filled for value
                        // types, null for reference types.
                        return targetMethod.ReturnType.IsValueType ? Activator.CreateInstance(targetMethod.ReturnType) : null;
                }
            }
        }
    }
}

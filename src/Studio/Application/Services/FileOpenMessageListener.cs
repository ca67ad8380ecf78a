/*
 * Receives file-open requests from other local processes over a loopback TCP socket and passes the
 * file paths to the queued file open service. StartListening binds a port chosen by the OS and
 * writes that port to a fixed file, which is how a sender finds it. Each connection is read once
 * on the thread pool, and the message is split into quoted paths that are enqueued. Calling
 * Dispose or calling StartListening again cancels the token, which ends the accept loop and stops
 * the listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Studio.Application.Services
{
    /// <summary>
    /// Listens for messages from file open messages from external applications.
    /// </summary>
    public class FileOpenMessageListener : IFileOpenMessageListener, IDisposable
    {
        private const string k_PortFileDir = "/var/tmp/bellemex/";
        public const string PortFilePath = k_PortFileDir + "launcherPort.txt";

        private readonly IFileSystemService _fileSystemService;
        private readonly IQueuedFileOpenService _queuedFileOpenService;
        private CancellationTokenSource _cancellationTokenSource;

        public FileOpenMessageListener(IFileSystemService fileSystemService, IQueuedFileOpenService queuedFileOpenService)
        {
            _fileSystemService = fileSystemService;
            _queuedFileOpenService = queuedFileOpenService;
        }

        public void StartListening()
        {
            // Cancelling first stops any earlier loop, so its listener is stopped before a new one
            // starts.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            ListenForMessages(_cancellationTokenSource.Token).Forget();
        }

        public void Dispose()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }

        private async UniTask ListenForMessages(CancellationToken cancellationToken)
        {
            // Port 0 asks the OS for a free port. Binding to the loopback address means only
            // connections from this machine can reach the listener.
            var endPoint = new IPEndPoint(IPAddress.Loopback, 0);
            var listener = new TcpListener(endPoint);

            try
            {
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;

                _fileSystemService.CreateDirectory(k_PortFileDir);
                // The port number is written as text, followed by a newline.
                _fileSystemService.WriteAllText(PortFilePath, port + Environment.NewLine);

                while (true)
                {
                    // Cancellation makes this await throw, which exits the loop through the
                    // finally block so the listener stops.
                    var client = await listener.AcceptTcpClientAsync().AsUniTask(true).AttachExternalCancellation(cancellationToken);
                    // Each client is handled without awaiting it, so a slow sender does not delay
                    // the next accept.
                    AcceptFileOpenMessage(client, cancellationToken).Forget();

                    await UniTask.Yield(cancellationToken);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        private async UniTask AcceptFileOpenMessage(TcpClient client, CancellationToken cancellationToken)
        {
            try
            {
                // From here on, the read and the parsing run on a pool thread, so Enqueue is also
                // called from that thread.
                await UniTask.SwitchToThreadPool();

                // The maximum needed size of the message is 1KiB. This will certainly fit all the file paths Studio can open at the same time.
                var buffer = new byte[1024];

                // If the client is stuck opening too large of a file or sending too many file paths we don't want to wait for the whole transfer to complete.
                client.ReceiveTimeout = 3000;
                client.SendTimeout = 1000;

                // This is a single read of at most 1024 bytes. Data that arrives after this read
                // is never processed.
                var bytesRead = await client.GetStream().ReadAsync(buffer, 0, buffer.Length, cancellationToken);

                ReceiveFileOpenMessage(buffer, bytesRead);
            }
            catch (ObjectDisposedException)
            {
                // This method may finish executing after the FileOpenMessageListener has been disposed and the TcpClient is invalid.
                // In that case we can safely continue, this exception can be safely ignored.
                // Log anything else just in case.
                return;
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
            }
        }

        private void ReceiveFileOpenMessage(byte[] buffer, int bytesRead)
        {
            // A connection that closes without sending data reads 0 bytes, and nothing is
            // enqueued.
            if (bytesRead <= 0)
                return;

            foreach (var entry in SplitFileOpenMessage(buffer))
                _queuedFileOpenService.Enqueue(entry, false);
        }

        /// <summary>
        /// Splits messages containing multiple file paths in the format of "path_1","path_2","path_3",... into a list of strings.
        /// </summary>
        private static List<string> SplitFileOpenMessage(byte[] buffer)
        {
            var entries = new List<string>();

            // Messages sent with a line feed(10) byte means the end of the message.
            var bufferEndIndex = Array.IndexOf(buffer, (byte)10);
            // Only the bytes before the first newline are decoded. A message without a newline
            // yields no paths.
            if (bufferEndIndex < 0)
                return entries;

            // Convert the raw byte string to a C# string.
            Span<char> chars = stackalloc char[bufferEndIndex];
            // UTF-8 never decodes to more chars than it has bytes, so the stack buffer of
            // bufferEndIndex chars is always large enough, and it is at most 1024 chars.
            var length = Encoding.UTF8.GetChars(buffer.AsSpan(0, bufferEndIndex), chars);

            // Iterate through the characters in the string and split them into separate strings.
            Span<char> message = chars[..length];

            var start = 0;
            var stopParsing = false;
            // Example: "a","b" gives a and b. In "x"y","z" the quote after x is not followed by a
            // comma, so the first entry is x"y. Text after a quote that is never closed is
            // dropped.
            for (var i = 0; i < message.Length; i++)
            {
                if (!stopParsing)
                {
                    // Start of a new message! Mark the index.
                    if (message[i].Equals('"'))
                    {
                        start = i;
                        stopParsing = true;
                    }
                }
                else
                {
                    // A message is terminated by the ": look ahead to see if the next character is , or the end.
                    if (message[i].Equals('"') && (message.Length == i + 1 || message[i + 1].Equals(',')))
                    {
                        entries.Add(message[(start + 1)..(i)].ToString());
                        stopParsing = false;
                    }
                }
            }

            return entries;
        }
    }
}

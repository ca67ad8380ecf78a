/*
 * Holds the access token either as a ready value or as a pending completion source, and makes
 * request code wait until one of them is settled. SetAccessToken stores a value and cancels any
 * pending source. SetAccessTokenCompletionSource clears the token, installs a new source and
 * copies its result into AccessToken when it finishes, unless another call has replaced it by
 * then. PrepareAuthorizationAsync waits until no source is pending. All reads and writes of this
 * state lock on the instance.
 */
using Cysharp.Threading.Tasks;
using System;

namespace Studio.BFF.API.Extension
{
    public class StudioBFFAPIConfigurationWithToken : StudioBFFAPIConfiguration, IStudioBFFAPIConfigurationWithToken
    {
        /// <summary>
        /// Starts pending, so PrepareAuthorizationAsync waits until a token or a source is
        /// supplied.
        /// </summary>
        private UniTaskCompletionSource<string> _accessTokenCompletionSource = new UniTaskCompletionSource<string>();

        public override void SetAccessToken(string accessToken)
        {
            lock (this)
            {
                var oldTcs = _accessTokenCompletionSource;
                _accessTokenCompletionSource = null;

                AccessToken = accessToken;

                if (oldTcs != null)
                {
                    // Cancelling wakes any waiter on the old source; it catches the cancellation,
                    // loops and finds nothing pending.
                    oldTcs.TrySetCanceled();
                }
            }
        }

        public void SetAccessTokenCompletionSource(UniTaskCompletionSource<string> taskCompletionSource)
        {
            lock (this)
            {
                var oldTcs = _accessTokenCompletionSource;
                AccessToken = null;
                _accessTokenCompletionSource = taskCompletionSource ?? throw new ArgumentNullException(nameof(taskCompletionSource));

                SetAccessTokenOnDone(taskCompletionSource).Forget();

                if (oldTcs != null)
                {
                    oldTcs.TrySetCanceled();
                }
            }
        }

        private async UniTask SetAccessTokenOnDone(UniTaskCompletionSource<string> source)
        {
            string token = await source.Task;
            lock (this)
            {
                // A source that was replaced by a newer one, or dropped by SetAccessToken, must
                // not overwrite the current token.
                if (source != _accessTokenCompletionSource)
                {
                    return;
                }

                AccessToken = token;
            }
        }

        public override async UniTask PrepareAuthorizationAsync()
        {
            UniTaskCompletionSource<string> tcs = null;

            while (true)
            {
                lock (this)
                {
                    if (_accessTokenCompletionSource == null && String.IsNullOrEmpty(AccessToken))
                    {
                        throw new InvalidOperationException("Access token completion source is not set.");
                    }
                    // Returns when nothing is pending, or when the source just awaited is still
                    // the current one.
                    if (tcs == _accessTokenCompletionSource || _accessTokenCompletionSource == null)
                    {
                        return;
                    }

                    tcs = _accessTokenCompletionSource;
                }

                try
                {
                    // A faulted source, other than by cancellation, propagates its exception to
                    // the caller.
                    await tcs.Task;
                }
                catch (OperationCanceledException)
                {
                }
            }
        }
    }
}

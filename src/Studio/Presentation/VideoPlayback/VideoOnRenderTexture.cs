/*
 * Wraps a VideoPlayer that draws into a RenderTexture and exposes that texture as Output, along
 * with play, stop and a readiness wait. Dispose stops playback and destroys both the texture and
 * the player's game object, so each wrapper owns those objects.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Video;

namespace Studio.Presentation.VideoPlayback
{
    public class VideoOnRenderTexture : IPlayingVideo<RenderTexture>, IDisposable
    {
        public RenderTexture Output { get; }
        private readonly VideoPlayer _videoPlayer;
        private readonly RenderTexture _renderTexture;

        public VideoOnRenderTexture(VideoPlayer videoPlayer, RenderTexture renderTexture)
        {
            _videoPlayer = videoPlayer;
            _renderTexture = renderTexture;
            Output = _renderTexture;
        }

        public UniTask WaitUntilReady()
        {
            if (_videoPlayer.isPrepared)
            {
                return UniTask.CompletedTask;
            }

            var tcs = new UniTaskCompletionSource();
            // The wait only listens for prepareCompleted, so something else must prepare or play
            // the player before it completes; TrySetResult tolerates the event firing more than
            // once.
            _videoPlayer.prepareCompleted += _ => { tcs.TrySetResult(); };
            return tcs.Task;
        }

        public void Play()
        {
            _videoPlayer.Play();
        }

        public void Stop()
        {
            _videoPlayer.Stop();
        }

        public void Dispose()
        {
            _videoPlayer.Stop();
            // The target is cleared before the texture is destroyed, so the player no longer
            // refers to it.
            _videoPlayer.targetTexture = null;
            UnityEngine.Object.Destroy(_renderTexture);
            UnityEngine.Object.Destroy(_videoPlayer.gameObject);
        }
    }
}

/*
 * Creates VideoOnRenderTexture wrappers from a clip or from a URL. Each call makes a new game
 * object holding a VideoPlayer that renders into a new RenderTexture sized by the playback
 * settings, then assigns the source. The returned wrapper takes ownership of both objects.
 */
using UnityEngine;
using UnityEngine.Video;

namespace Studio.Presentation.VideoPlayback
{
    public class VideoOnRenderTextureFactory : IPlayingVideoFactory<RenderTexture>
    {
        public IPlayingVideo<RenderTexture> CreateFromClip(VideoClip videoClip, VideoPlaybackSettings playbackSettings)
        {
            // The source is assigned after the player is configured; the game object is named
            // after the clip, or after the full URL in CreateFromURL.
            var player = CreateVideoPlayer(videoClip.name, playbackSettings);
            player.clip = videoClip;
            return new VideoOnRenderTexture(player, player.targetTexture);
        }

        public IPlayingVideo<RenderTexture> CreateFromURL(string videoURL, VideoPlaybackSettings playbackSettings)
        {
            var player = CreateVideoPlayer(videoURL, playbackSettings);
            player.url = videoURL;
            return new VideoOnRenderTexture(player, player.targetTexture);
        }

        private static VideoPlayer CreateVideoPlayer(string name, VideoPlaybackSettings settings)
        {
            // The depth buffer is 0 bits, because the texture only receives video frames.
            var renderTexture = new RenderTexture(settings.Width, settings.Height, 0);
            var gameObject = new GameObject {name = "VideoPlayer-" + name};
            var player = gameObject.AddComponent<VideoPlayer>();
            player.isLooping = settings.IsLooping;
            player.playOnAwake = settings.PlayOnAwake;
            player.waitForFirstFrame = true;
            player.targetTexture = renderTexture;

            if (!settings.PlayOnAwake)
            {
                player.Stop();
            }

            return player;
        }
    }
}

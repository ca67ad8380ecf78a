using System;
using Cysharp.Threading.Tasks;
using UnityEngine.Video;
using Zenject;

namespace Studio.Presentation.VideoPlayback
{
	public struct VideoPlaybackSettings
	{
		public int Width;
		public int Height;
		public bool IsLooping;
		public bool PlayOnAwake;
	}

	public interface IPlayingVideoFactory<T>
	{
		/// <summary>
		/// Create a playing video from a video clip
		/// </summary>
		IPlayingVideo<T> CreateFromClip(VideoClip videoClip, VideoPlaybackSettings playbackSettings);

		/// <summary>
		/// Create a playing video from a URL
		/// </summary>
		IPlayingVideo<T> CreateFromURL(string videoURL, VideoPlaybackSettings playbackSettings);
	}

	public interface IPlayingVideo<T> : IDisposable
	{
		/// <summary>
		/// Output is of type T, the generic parameter the factory produces.
		/// </summary>
		T Output { get; }

		/// <summary>
		/// Awaits until the video is ready to play
		/// </summary>
		UniTask WaitUntilReady();

		void Play();

		void Stop();
	}
}

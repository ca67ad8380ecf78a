/*
 * Banner presenter that raises LaunchTutorial and is switched on and off by Activate and
 * Deactivate. Its factory takes only the banner view.
 */
using System;
using Studio.View.SubComponents.HomeScreen;
using UnityEngine.Video;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface ITutorialBannerPresenter
	{
		event Action LaunchTutorial;

		void Activate();
		void Deactivate();

		public struct InitializationData : IEquatable<InitializationData>
		{
			public VideoClip VideoClip { get; set; }

			/// <summary>
			/// VideoClip is a Unity object, so == uses Unity's overload and a destroyed clip
			/// compares equal to null.
			/// </summary>
			public bool Equals(InitializationData other) => VideoClip == other.VideoClip;

			public override bool Equals(object obj)
			{
				return obj is InitializationData data && Equals(data);
			}

			public override int GetHashCode() => HashCode.Combine(VideoClip);
		}

		public class Factory : PlaceholderFactory<ITutorialBannerViewComponent, ITutorialBannerPresenter> { }
	}
}

/*
 * Declares the home screen: buttons reported as parameterless events, state set from outside
 * (signed-in account, back button mode, first launch, early access, blocking overlay), and the tab
 * sub-views together with the tab switcher that hosts them. AccountInfo holds a username and an
 * avatar, and SignedInUser is nullable so the screen can hold no account at all.
 */
using System;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Tabs;
using Studio.View.Utility;
using UnityEngine;
using Zenject;
using Newtonsoft.Json;
using Studio.View.Data;


namespace Studio.View.Dialogs
{
	public interface IHomeScreenView : IView, IViewEventProducer
	{
		event Action SignInButtonPressed;
		event Action SignOutButtonPressed;
		event Action NewButtonPressed;
		event Action OpenButtonPressed;
		event Action HelpButtonPressed;
		event Action ForumButtonPressed;
		event Action TutorialButtonPressed;
		event Action FeedbackButtonPressed;
		event Action BackButtonPressed;
		event Action ForwardButtonPressed;
		event Action CloseButtonPressed;
		event Action StudioLogoImagePressed;
		
		AccountInfo? SignedInUser { get; set; }
		HomeScreenBackButtonMode BackButtonMode { get; set; }
		bool IsFirstLaunch { get; set; }
		bool IsEarlyAccess { get; set; }
		bool ShowBlockingOverlay { get; set; }
		IHomeScreenHomeTabViewComponent HomeTab { get; }
		IHomeScreenGalleryTabViewComponent GalleryTab { get; }
		IHomeScreenMyStudioAndMyLikesTabViewComponent MyStudioAndMyLikesTab { get; }
		IHomeScreenModelDetailsTabViewComponent ModelDetailsTab { get; }
		IHomeScreenLEGOSetDetailsTabViewComponent LEGOSetDetailsTab { get; }
		IHomeScreenLEGOSetsTabViewComponent LEGOSetsTab { get; }
		ITabViewComponent<HomeScreenTab> TabView { get; }
		IObservableValue<bool> DisplayOnStart { get; }

		public class Factory : PlaceholderFactory<IHomeScreenView> { }
		
		public struct AccountInfo : IEquatable<AccountInfo>
		{
			public string Username { get; set; }
			/// <summary>
			/// Excluded from JSON, so a serialized AccountInfo carries only the username.
			/// </summary>
			[JsonIgnore] public Texture2D Avatar { get; set; }

			/// <summary>
			/// Avatar is compared with static object.Equals, so two null avatars match and set
			/// textures compare by their own Equals.
			/// </summary>
			public bool Equals(AccountInfo other)
			{
				return Username == other.Username && Equals(Avatar, other.Avatar);
			}

			public override bool Equals(object obj)
			{
				return obj is AccountInfo other && Equals(other);
			}

			public override int GetHashCode()
			{
				return HashCode.Combine(Username, Avatar);
			}
		}
	}
}

/*
 * Keeps exactly one tab of a set active at a time, keyed by a struct ID, by toggling CSS classes
 * on each tab's content element and its optional button element. Clicking a registered button or
 * setting CurrentTab goes through ChangeTab. ChangeTab deactivates the previous tab before
 * activating the new one, then raises CurrentTabChanged. An optional per-tab listener hears when
 * its tab activates or deactivates.
 */
using System;
using System.Collections.Generic;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Studio.UI.Components
{
	public class TabViewComponent<T> : ITabViewComponent<T>, IDisposable
		where T : struct
	{
		private bool _isAnyTabActive;
		private T? _currentTab;

		public T? CurrentTab
		{
			get => _currentTab;
			set
			{
				if (Equals(_currentTab, value))
					return;

				ChangeTab(value);
			}
		}

		public string TabActiveClass { get; }
		public string TabInactiveClass { get; }
		public string TabButtonActiveClass { get; }
		public string TabButtonInactiveClass { get; }

		public event Action<T?> CurrentTabChanged;

		private readonly Dictionary<T, TabInfo> _tabs = new Dictionary<T, TabInfo>();

		public TabViewComponent(string tabActiveClass, string tabInactiveClass, string tabButtonActiveClass, string tabButtonInactiveClass = null)
		{
			TabActiveClass = tabActiveClass;
			TabInactiveClass = tabInactiveClass;
			TabButtonActiveClass = tabButtonActiveClass;
			TabButtonInactiveClass = tabButtonInactiveClass;
		}

		public void AddTab(T tab, VisualElement buttonElement, VisualElement tabElement, bool makeActive = false)
		{
			// IDs must be unique. A duplicate throws before any click callback is registered.
			if (_tabs.ContainsKey(tab))
				throw new ArgumentException($"Tab with ID {tab} already exists.");

			var tabInfo = new TabInfo(tab, buttonElement, tabElement, this);
			_tabs.Add(tab, tabInfo);

			// Going through CurrentTab deactivates any previous tab and raises the change event.
			// Otherwise the new tab only receives its inactive classes.
			if (makeActive)
				CurrentTab = tab;
			else
				tabInfo.SetActive(false);
		}

		public void SetListenerForTab(ITabListener listener, T tab)
		{
			if (listener == null)
				throw new ArgumentNullException(nameof(listener));

			if (!_tabs.TryGetValue(tab, out var info))
				throw new ArgumentException($"Tab with ID {tab} does not exist.");

			if (info.Listener != null)
				throw new ArgumentException($"$Tab with ID {tab} already has a listener.");

			info.Listener = listener;

			// A tab that is already current ran SetActive(true) before it had a listener, so the
			// new listener is activated here instead.
			if (Equals(_currentTab, tab))
				listener.Activate();
		}

		public void Dispose()
		{
			// Clearing the current tab first sends Deactivate to its listener and raises the event
			// with null, and only then are the click callbacks removed.
			CurrentTab = null;

			foreach (var info in _tabs.Values)
				info.Dispose();
		}

		private void ChangeTab(T? value)
		{
			// An unknown ID throws before any tab state changes.
			if (value.HasValue && !_tabs.ContainsKey(value.Value))
				throw new ArgumentException($"Tab with ID {value.Value} does not exist.");

			if (_currentTab.HasValue)
				_tabs[_currentTab.Value].SetActive(false);

			_currentTab = value;

			if (_currentTab.HasValue)
				_tabs[_currentTab.Value].SetActive(true);

			CurrentTabChanged?.Invoke(value);
		}

		private class TabInfo : IDisposable
		{
			public readonly T ID;
			public readonly VisualElement TabButtonElement;
			public readonly VisualElement TabElement;
			public readonly TabViewComponent<T> Owner;
			public ITabListener Listener;

			public TabInfo(T id, VisualElement tabButtonElement, VisualElement tabElement, TabViewComponent<T> owner)
			{
				ID = id;
				TabButtonElement = tabButtonElement;
				TabElement = tabElement;
				Owner = owner;

				TabButtonElement?.RegisterCallback<ClickEvent>(OnClickTabButton);
			}

			public void Dispose()
			{
				TabButtonElement?.UnregisterCallback<ClickEvent>(OnClickTabButton);
			}

			private void OnClickTabButton(ClickEvent evt)
			{
				Owner.CurrentTab = ID;
			}

			public void SetActive(bool value)
			{
				// Only the button element is null-checked. Classes change before the listener is
				// notified.
				if (TabButtonElement != null)
				{
					TabButtonElement.SetContainsClass(Owner.TabButtonActiveClass, value);
					TabButtonElement.SetContainsClass(Owner.TabButtonInactiveClass, !value);
				}

				TabElement.SetContainsClass(Owner.TabActiveClass, value);
				TabElement.SetContainsClass(Owner.TabInactiveClass, !value);

				if (value)
					Listener?.Activate();
				else
					Listener?.Deactivate();
			}
		}
	}
}

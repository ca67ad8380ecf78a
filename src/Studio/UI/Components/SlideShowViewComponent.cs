/*
 * Runs a slide show over an array of data. One display shows the selected slide, list items act as
 * selectable thumbnails, and previous and next buttons cycle through the slides. The selected
 * index lives in an observable value where -1 means no selection. Each change goes through one
 * handler, which moves the IsCurrent flag between items and feeds the display. Replacing the array
 * rebuilds or refreshes the items, revalidates the index and toggles a class that marks strips
 * with fewer than two slides.
 */
using System;
using Studio.Common.Observables;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Studio.UI.Components
{
	public class SlideShowViewComponent<TData, TComponent> : 
		ISlideShowViewComponent<TData>
		where TComponent : class, IToolkitViewComponent, IDataViewComponent<TData>, ISlideViewComponent
	{
		private const string k_NoScrollClassName = "slide-show__no-scroll";
		private TData[] _slides;

		public IDataViewComponent<TData> CurrentSlideDisplay { get; }
		public VisualElement ButtonParent { get; }
		public Button PreviousButton { get; }
		public Button NextButton { get; }
		public ScrollView SlideScrollView { get; }
		public IListViewComponent<TData, TComponent> SlideList { get; }

		public TData[] Slides
		{
			get => _slides;
			set
			{
				// Only a different array reference gets past this check, so edits made inside the
				// same array have to go through SetSlideData.
				if (_slides == value)
					return;

				_slides = value;
				if (_slides != null && CurrentSlide.Value >= _slides.Length)
					CurrentSlide.Value = -1;
				CreateSlideButtons();
				// Re-applies the current index to the new data. If the new array is shorter than
				// the index, the selection is cleared first.
				HandleCurrentSlideValueChanged(CurrentSlide.Value, CurrentSlide.Value);
				UpdateCanScroll();
			}
		}

		public IObservableValue<int> CurrentSlide { get; }

		public SlideShowViewComponent(
			IDataViewComponent<TData>	currentSlideDisplay,
			VisualElement				buttonParent,
			Button						previousButton,
			Button						nextButton,
			ScrollView					slideScrollView,
			IListViewComponent<TData, TComponent>	slideSlideList)
		{
			CurrentSlideDisplay = currentSlideDisplay;
			ButtonParent = buttonParent;
			PreviousButton = previousButton;
			NextButton = nextButton;
			SlideScrollView = slideScrollView;
			SlideList = slideSlideList;

			CurrentSlide = new ObservableValue<int>(-1);
			CurrentSlide.ValueChanged += HandleCurrentSlideValueChanged;

			PreviousButton.clicked += HandleClickPreviousButton;
			NextButton.clicked += HandleClickNextButton;

			SlideList.ClearItems();

			UpdateCanScroll();

			currentSlideDisplay.Data = default;
		}

		private void UpdateCanScroll()
		{
			// Zero or one slide adds the no-scroll class to the button parent, and two or more
			// slides remove it.
			ButtonParent.SetContainsClass(k_NoScrollClassName, _slides?.Length < 2);
		}

		public void SetSlideData(int index, TData data)
		{
			// Writes both the backing array and the matching list item, then refreshes the display
			// if that slide is selected. An index outside the array throws at this access, before
			// the list is touched.
			_slides[index] = data;
			SlideList[index].Data = data;

			if (index == CurrentSlide.Value)
				HandleCurrentSlideValueChanged(index, index);
		}

		private void HandleClickPreviousButton()
		{
			if (_slides == null || _slides.Length < 2)
				return;

			// With nothing selected, previous jumps to the last slide. Otherwise, adding Length
			// before subtracting keeps the modulo non-negative. Example: 3 slides at index 0 give
			// (0+3-1)%3=2.
			CurrentSlide.Value = CurrentSlide.Value == -1
				? _slides.Length - 1
				: (CurrentSlide.Value + _slides.Length - 1) % _slides.Length;
			SlideScrollView.ScrollTo(SlideList[CurrentSlide.Value].RootElement);
		}

		private void HandleClickNextButton()
		{
			if (_slides == null || _slides.Length < 2)
				return;

			// From -1 this lands on slide 0, and the last slide wraps around. Example: index 2 of
			// 3 gives 3%3=0.
			CurrentSlide.Value = (CurrentSlide.Value + 1) % _slides.Length;
			SlideScrollView.ScrollTo(SlideList[CurrentSlide.Value].RootElement);
		}

		private void HandleCurrentSlideValueChanged(int oldValue, int newValue)
		{
			// The old item is cleared only when the index actually changed and that item still
			// exists, since a shrunk list may no longer hold it.
			if (oldValue != newValue && oldValue >= 0 && oldValue < SlideList.Count)
				SlideList[oldValue].IsCurrent = false;

			if (newValue == -1)
			{
				CurrentSlideDisplay.Data = default;
				return;
			}

			if (_slides == null || newValue >= _slides.Length)
				throw new ArgumentOutOfRangeException($"Current slide value {newValue} is out of range of slide count.");

			// The previous item is cleared above. CreateSlideButtons resets IsCurrent on
			// every item.
			SlideList[newValue].IsCurrent = true;
			CurrentSlideDisplay.Data = _slides[newValue];
		}

		private void CreateSlideButtons()
		{
			if (_slides == null || _slides.Length == 0)
			{
				SlideList.ClearItems();
				CurrentSlide.Value = -1;
				return;
			}

			if (SlideList.Count != _slides.Length)
			{
				// Slide strip changed, rebuild everything
				SlideList.ClearItems();

				for (int i = 0; i < _slides.Length; i++)
				{
					// A copy is taken on each pass because every closure created in a C# for loop
					// shares the one loop variable.
					int index = i;
					SlideList.CreateItem(_slides[i]);
					SlideList[i].IsCurrent = CurrentSlide.Value == i;
					SlideList[i].Clicked += () => HandleRadioButtonClicked(index);
				}
			}
			else
			{
				// Slide strip is the same, just update images as they may updated even if it has the same slides
				for (int i = 0; i < Slides.Length; i++)
				{
					SlideList[i].IsCurrent = CurrentSlide.Value == i;
					SlideList[i].Data = _slides[i];
				}
			}
		}

		private void HandleRadioButtonClicked(int index)
		{
			CurrentSlide.Value = index;
		}
	}
}

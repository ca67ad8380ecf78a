/*
 * Works out the screen rectangle left over for the viewport once the side and bottom panels are
 * removed. It raises ScreenRectChanged with the new rectangle when the right panel or the building
 * palette changes size.
 */
using System;
using Studio.View.Utility;
using UnityEngine;
using Zenject;

namespace UI_Script.Toolkit
{
    public class ScreenRectProviderForViewportArea : IScreenRectProviderForViewportArea
    {
        private readonly LayoutInfo _layoutInfo;

        /// <summary>
        /// With a 1920x1080 screen, left 300, right 250 and bottom 200, the rectangle is (300, 200,
        /// 1370, 880).
        /// </summary>
        public Rect ScreenRect => new(
            _layoutInfo.LeftWidth,
            _layoutInfo.BottomHeight,
            Screen.width - _layoutInfo.LeftWidth - _layoutInfo.RightWidth,
            Screen.height - _layoutInfo.BottomHeight
        );

        public event Action<Rect> ScreenRectChanged;

        [Inject]
        public ScreenRectProviderForViewportArea(Preferences preferences) : this(preferences.LayoutInfo)
        {
        }

        public ScreenRectProviderForViewportArea(LayoutInfo layoutInfo)
        {
            _layoutInfo = layoutInfo;
            // Only these two layout events trigger ScreenRectChanged; the rectangle is recomputed
            // each time it is read.
            _layoutInfo.onChangedRightPanelSize += HandleScreenRectChanged;
            _layoutInfo.onChangedBuildingPalettePanelSize += HandleScreenRectChanged;
        }

        public void Dispose()
        {
            // Removes the handlers added in the constructor.
            _layoutInfo.onChangedRightPanelSize -= HandleScreenRectChanged;
            _layoutInfo.onChangedBuildingPalettePanelSize -= HandleScreenRectChanged;
        }

        private void HandleScreenRectChanged()
        {
            ScreenRectChanged?.Invoke(ScreenRect);
        }
    }
}

/*
 * Tracks the selected viewport and the viewport under the mouse, and edits the shared
 * ViewportsLayoutInfo when viewports are split or removed. Each viewport has a position slot:
 * Single, a Left/Right pair, or a side split further into Top and Bottom halves, with at most four
 * viewports. Adding or removing rewrites Positions and CameraOrientations, updates NumOfViewport,
 * and fires ViewportLayoutChangedSignal on the SignalBus for listeners to rebuild from. Changing
 * the selection raises ViewportChanged instead. Instance is set in the constructor and cleared in
 * LateDispose.
 */
using System;
using System.Collections.Generic;
using Script.Services;
using Script.UI_Script.Viewport;
using Studio.Application.Signals;
using Studio.Presentation.Camera;
using UnityEngine;
using Zenject;

public class ViewportsManager : ILateDisposable
{
    private bool _isHoverViewport;

    private Viewport _currentViewport;
    private UIWidget _uiWidget;

    readonly LayoutInfo _layoutInfo;
    private readonly ViewportsLayoutInfo _viewportsLayoutInfo;
    private readonly SignalBus _signalBus;

    public event Action ViewportChanged;

    /// <summary>
    /// The setter passes the hover state to MouseCursorManager when one exists, with this manager
    /// as the subscriber, so it can use a dedicated cursor while the mouse is over a viewport.
    /// </summary>
    public bool IsHoverViewport
    {
        get => _isHoverViewport;
        set
        {
            _isHoverViewport = value;
            if ((MouseCursorManager.Current != null))
            {
                MouseCursorManager.Current.SubscribeToUseDedicatedCursor(_isHoverViewport, this);
            }
        }
    }

    static public ViewportsManager Instance { get; private set; }
    public Viewport HoverViewport { get; set; }

    public Viewport CurrentViewport
    {
        get
        {
            // When nothing is selected, the first viewport is picked through the setter, so its
            // selected flag is set and ViewportChanged is raised. With an empty list, the getter
            // returns null.
            if (_currentViewport == null && ViewportList.Count > 0)
            {
                CurrentViewport = ViewportList[0];
            }

            return _currentViewport;
        }
        set
        {
            // Acts only on an actual change: the old viewport is deselected before the new one is
            // selected, then listeners are notified.
            if (_currentViewport != value)
            {
                if (_currentViewport != null)
                {
                    _currentViewport.setSelected(false);
                }

                _currentViewport = value;

                if (_currentViewport != null)
                {
                    _currentViewport.setSelected(true);
                }

                NotifyViewportChanged();
            }
        }
    }

    /// <summary>
    /// Needs a current viewport, so ViewportList must not be empty.
    /// </summary>
    public CameraOrientation CurrentViewportCameraOrientation =>
        CurrentViewport.ViewportCameraRig.OrbitControl.ViewportCameraOrientation;

    public List<Viewport> ViewportList { get; }

    public ViewportsManager(LayoutInfo layoutInfo, ViewportsLayoutInfo viewportsLayoutInfo, SignalBus signalBus)
    {
        ViewportList = new List<Viewport>();
        _layoutInfo = layoutInfo;
        _viewportsLayoutInfo = viewportsLayoutInfo;
        _signalBus = signalBus;
        Instance = this;
    }

    /// <summary>
    /// Only a Single viewport or an unsplit Left or Right half can be split; quarter slots cannot.
    /// </summary>
    public bool IsPossibleToAddNewViewport()
    {
        var position = _viewportsLayoutInfo.Positions[CurrentViewport.LocalIndex];
        if (position is not (ViewportsLayoutInfo.ViewportLayoutT.Single or ViewportsLayoutInfo.ViewportLayoutT.Left or ViewportsLayoutInfo.ViewportLayoutT.Right))
        {
            return false;
        }

        return true;
    }

    public bool IsPossibleToRemoveViewport()
    {
        return (_viewportsLayoutInfo.NumOfViewport > 1);
    }

    /// <summary>
    /// Builds new arrays one entry longer, copies the old entries, turns the chosen slot into the
    /// first half and appends the new viewport as the second half at the end. For [Single],
    /// splitting index 0 gives [Left, Right]. Splitting index 0 of [Left, Right] then gives
    /// [LeftTop, Right, LeftBottom].
    /// </summary>
    public void AddNewViewport(int selectingViewportIndex)
    {
        var viewportCurrentPosition = _viewportsLayoutInfo.Positions[selectingViewportIndex];
        if (viewportCurrentPosition is not (ViewportsLayoutInfo.ViewportLayoutT.Single
            or ViewportsLayoutInfo.ViewportLayoutT.Left or ViewportsLayoutInfo.ViewportLayoutT.Right))
        {
            return;
        }

        // Caps the layout at four viewports; at four, the call does nothing.
        if (_viewportsLayoutInfo.NumOfViewport < 4)
        {
            ViewportsLayoutInfo.ViewportLayoutT[] newPos = new ViewportsLayoutInfo.ViewportLayoutT[_viewportsLayoutInfo.NumOfViewport + 1];
            CameraOrientation[] newOrientation = new CameraOrientation[_viewportsLayoutInfo.NumOfViewport + 1];
            for (int i = 0; i < _viewportsLayoutInfo.NumOfViewport; i++)
            {
                newPos[i] = _viewportsLayoutInfo.Positions[i];
                newOrientation[i] = _viewportsLayoutInfo.CameraOrientations[i];
            }

            switch (viewportCurrentPosition)
            {
                case ViewportsLayoutInfo.ViewportLayoutT.Single:
                {
                    newPos[selectingViewportIndex] = ViewportsLayoutInfo.ViewportLayoutT.Left;
                    newPos[_viewportsLayoutInfo.NumOfViewport] = ViewportsLayoutInfo.ViewportLayoutT.Right;
                    break;
                }
                case ViewportsLayoutInfo.ViewportLayoutT.Left:
                {
                    newPos[selectingViewportIndex] = ViewportsLayoutInfo.ViewportLayoutT.LeftTop;
                    newPos[_viewportsLayoutInfo.NumOfViewport] = ViewportsLayoutInfo.ViewportLayoutT.LeftBottom;
                    break;
                }
                case ViewportsLayoutInfo.ViewportLayoutT.Right:
                {
                    newPos[selectingViewportIndex] = ViewportsLayoutInfo.ViewportLayoutT.RightTop;
                    newPos[_viewportsLayoutInfo.NumOfViewport] = ViewportsLayoutInfo.ViewportLayoutT.RightBottom;
                    break;
                }
            }

            // Both split lines are reset. X is half of the screen width left after the left and
            // right panel widths. Y is half of the screen height after subtracting BottomHeight
            // and a fixed 100.
            _viewportsLayoutInfo.SplitPosX = (Screen.width - _layoutInfo.RightWidth - _layoutInfo.LeftWidth) / 2;
            _viewportsLayoutInfo.SplitPosY = (Screen.height - _layoutInfo.BottomHeight - 100) / 2;
            // The added viewport always starts with the default camera orientation, while the
            // existing viewports keep theirs.
            newOrientation[_viewportsLayoutInfo.NumOfViewport] = CameraOrientation.Default;
            _viewportsLayoutInfo.Positions = newPos;
            _viewportsLayoutInfo.CameraOrientations = newOrientation;
            // The count is raised only after both new arrays are in place, then the signal tells
            // listeners to rebuild.
            _viewportsLayoutInfo.NumOfViewport++;
            _signalBus.Fire<ViewportLayoutChangedSignal>();
        }
    }

    /// <summary>
    /// The partner of the removed slot takes over its space, then later entries shift down over the
    /// removed index. For [LeftTop, Right, LeftBottom], removing index 0 turns LeftBottom into
    /// Left, and the shift gives [Right, Left] with a count of 2.
    /// </summary>
    public void RemoveViewport(int selectingViewportIndex)
    {
        if (_viewportsLayoutInfo.NumOfViewport == 1)
        {
            return;
        }
        var viewportCurrentPosition = _viewportsLayoutInfo.Positions[selectingViewportIndex];
        // A Single slot has no partner to take its space.
        if (viewportCurrentPosition == ViewportsLayoutInfo.ViewportLayoutT.Single)
        {
            return;
        }

        switch (viewportCurrentPosition)
        {
            // Removing the whole left side makes the right side Single, or turns its halves into a
            // Left/Right pair. [Left, RightTop, RightBottom] minus index 0 becomes [Left, Right].
            case ViewportsLayoutInfo.ViewportLayoutT.Left:
            {
                for (int i = 0; i < _viewportsLayoutInfo.NumOfViewport; i++)
                {
                    switch (_viewportsLayoutInfo.Positions[i])
                    {
                        case ViewportsLayoutInfo.ViewportLayoutT.Right:
                        _viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Single;
                            break;
                        case ViewportsLayoutInfo.ViewportLayoutT.RightTop:
                        _viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Left;
                            break;
                        case ViewportsLayoutInfo.ViewportLayoutT.RightBottom:
                        _viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Right;
                            break;
                    }
                }
                break;
            }
            // Removing one quarter makes its sibling fill that whole side.
            case ViewportsLayoutInfo.ViewportLayoutT.LeftTop:
            {
                for (int i = 0; i < _viewportsLayoutInfo.NumOfViewport; i++)
                {
                    if (_viewportsLayoutInfo.Positions[i] == ViewportsLayoutInfo.ViewportLayoutT.LeftBottom)
                    {
                        _viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Left;
                    }
                }
                break;
            }
            case ViewportsLayoutInfo.ViewportLayoutT.LeftBottom:
            {
                for (int i = 0; i < _viewportsLayoutInfo.NumOfViewport; i++)
                {
                    if (_viewportsLayoutInfo.Positions[i] == ViewportsLayoutInfo.ViewportLayoutT.LeftTop)
                    {
                        _viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Left;
                    }
                }
                break;
            }
            // Mirror of the Left case: the left side becomes Single, or its halves become the new
            // Left and Right.
            case ViewportsLayoutInfo.ViewportLayoutT.Right:
            {
                for (int i = 0; i < _viewportsLayoutInfo.NumOfViewport; i++)
                {
                    switch (_viewportsLayoutInfo.Positions[i])
                    {
                        case ViewportsLayoutInfo.ViewportLayoutT.Left:
                        _viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Single;
                            break;
                        case ViewportsLayoutInfo.ViewportLayoutT.LeftTop:
                        _viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Left;
                            break;
                        case ViewportsLayoutInfo.ViewportLayoutT.LeftBottom:
                        _viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Right;
                            break;
                    }
                }
                break;
            }
            case ViewportsLayoutInfo.ViewportLayoutT.RightTop:
            {
                for (int i = 0; i < _viewportsLayoutInfo.NumOfViewport; i++)
                {
                    if (_viewportsLayoutInfo.Positions[i] == ViewportsLayoutInfo.ViewportLayoutT.RightBottom)
                    {
                        _viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Right;
                    }
                }
                break;
            }
            case ViewportsLayoutInfo.ViewportLayoutT.RightBottom:
            {
                for (int i = 0; i < _viewportsLayoutInfo.NumOfViewport; i++)
                {
                    if (_viewportsLayoutInfo.Positions[i] == ViewportsLayoutInfo.ViewportLayoutT.RightTop)
                    {
                        _viewportsLayoutInfo.Positions[i] = ViewportsLayoutInfo.ViewportLayoutT.Right;
                    }
                }
                break;
            }
        }
        // Shifts later positions and orientations down over the removed slot. The arrays keep
        // their length, with only the first NumOfViewport entries in use.
        for (int i = selectingViewportIndex; i < _viewportsLayoutInfo.NumOfViewport - 1; i++)
        {
            _viewportsLayoutInfo.Positions[i] = _viewportsLayoutInfo.Positions[i+1];
            _viewportsLayoutInfo.CameraOrientations[i] = _viewportsLayoutInfo.CameraOrientations[i+1];
        }

        _viewportsLayoutInfo.NumOfViewport--;
        _signalBus.Fire<ViewportLayoutChangedSignal>();
    }

    public void NotifyViewportChanged()
    {
        ViewportChanged?.Invoke();
    }

    /// <summary>
    /// Clears the static reference when the container disposes this manager.
    /// </summary>
    public void LateDispose()
    {
        Instance = null;
    }
}

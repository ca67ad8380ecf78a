/*
 * View that shows or hides one tooltip text, reports its visibility and current text, and has a
 * settable click-interception flag.
 */
using System;

using Studio.UI;

namespace Studio.View.Overlay
{
  public interface ITooltipPanel : IView
  {
    event Action Clicked;

    bool InterceptClicks { set; get; }
    bool IsVisible { get; }
    string CurrentText { get; }

    void ShowTooltip(string text);
    void HideTooltip();
  }
}

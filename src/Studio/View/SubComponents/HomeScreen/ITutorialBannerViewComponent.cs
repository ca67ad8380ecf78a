/*
 * Banner that raises launch and dismiss button events, can be dismissed from code, and displays a
 * rendered texture as its image.
 */
using System;

using UnityEngine;

namespace Studio.View.SubComponents.HomeScreen
{
  public interface ITutorialBannerViewComponent
  {
    event Action LaunchTutorialButtonPressed;
    event Action DismissButtonPressed;
    
    void Dismiss();
    void SetBannerImage(RenderTexture renderedImage);
  }
}

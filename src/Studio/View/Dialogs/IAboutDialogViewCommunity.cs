/*
 * Extends the about dialog view with four parameterless events, each raised when its link is
 * clicked.
 */
using System;

using Studio.UI;

using Zenject;

namespace Studio.View.Dialogs
{
  public interface IAboutDialogViewCommunity : IAboutDialogView
  {
    event Action LDrawLinkClicked;
    event Action PovRayLinkClicked;
    event Action EyesightLinkClicked;
    event Action TermsOfServiceLinkClicked;
  }
}

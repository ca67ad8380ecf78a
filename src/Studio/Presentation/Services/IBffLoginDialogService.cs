/*
 * Login dialog entry points; each callback is optional and defaults to null.
 */
using System;

namespace Studio.Presentation.Services
{
	public interface IBffLoginDialogService
	{
		void LoginInteractively(Action loginSuccessCallback = null, Action loginCancelCallback = null);

		void DoLoggedInAction(Action loggedInAction = null, Action loginCancelCallback = null);
	}
}

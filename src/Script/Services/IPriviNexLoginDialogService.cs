using System;

namespace Script.Services
{
    /// <summary>
    /// Shows the back-end login dialog and runs actions that need a signed-in user.
    /// </summary>
    public interface IPriviNexLoginDialogService
    {
        void ShowLogin(Action loginSuccessCallback = null, Action loginCancelCallback = null, bool autoClose = false);

        /// <summary>
        /// Runs the action at once when signed in, else after a successful login.
        /// </summary>
        void DoLoggedInAction(Action loggedInAction = null, Action loginCancelCallback = null);
    }
}

using Studio.NorveVik.Models.Account;

namespace Script.StudioZenject.Signals
{
    /// <summary>
    /// Signal that fires when the login state changes.
    /// </summary>
    public class LoginStateChangedSignal
    {
        /// <summary>
        /// A settable property, so whoever sends the signal assigns the user.
        /// </summary>
        public UserAccount LoggedInUser { get; set; }
    }
}

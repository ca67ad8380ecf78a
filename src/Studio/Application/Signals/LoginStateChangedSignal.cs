/*
 * Carries one settable User reference, which stays null until assigned.
 */
using Studio.DataModel.BackendData;

namespace Studio.Application.Signals
{
    public class LoginStateChangedSignal
    {
        public User LoggedInUser { get; set; }

        public LoginStateChangedSignal()
        {
        }
    }
}

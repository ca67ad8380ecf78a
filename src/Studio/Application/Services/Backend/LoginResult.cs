/*
 * Carries the outcome of a login attempt: a status, the user when one is known, and a refresh
 * token for a retry, where the last two default to null.
 */
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;

namespace Studio.Application.Services.Backend
{
    public struct LoginResult
    {
        public LoginStatus Status { get; set; }
        public User User { get; set; }
        public string RefreshTokenForRetry { get; set; }
        
        public LoginResult(LoginStatus status, User user = null, string refreshTokenForRetry = null)
        {
            Status = status;
            User = user;
            RefreshTokenForRetry = refreshTokenForRetry;
        }
    }
}

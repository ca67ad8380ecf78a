using Cysharp.Threading.Tasks;
using LoginResult = Studio.Application.Services.Backend.LoginResult;

namespace Script.Services
{
    /// <summary>
    /// Signs the user in to and out of the catalogue back end.
    /// </summary>
    public interface IPriviNexLoginService
    {
        bool IsLoggedIn { get; }

        UniTask<LoginResult> LoginAsync(string username, string password, string machineID = null);

        UniTask Logout();
    }
}

using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;

namespace Studio.Application.Services.Backend
{
    /// <summary>
    /// Uploads a wanted list to the user's account.
    /// </summary>
    public interface IWantedListUploadService
    {
        UniTask<string> UploadWantedListAsync(WantedList wantedList);
    }
}

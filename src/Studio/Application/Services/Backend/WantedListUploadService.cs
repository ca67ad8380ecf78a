/*
 * Maps a wanted list to the BFF item list, posts it with the list's name to the wanted-list API,
 * checks the response status, and returns the URL from the response for completing the upload.
 */
using Studio.Application.Mapping;
using Studio.BFF.API;
using Studio.BFF.Model;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;

namespace Studio.Application.Services.Backend
{
    public class WantedListUploadService : IWantedListUploadService
    {
        private readonly IWantedListAPI _wantedListAPI;

        public WantedListUploadService(IWantedListAPI wantedListAPI)
        {
            _wantedListAPI = wantedListAPI;
        }

        public async UniTask<string> UploadWantedListAsync(WantedList wantedList)
        {
            var items = wantedList.MapToBFFItemList();
            var request = new UploadWantedListRequestDTO(wantedList.Name, items);
            var response = await _wantedListAPI.PostWantedListUploadAsync(request);
            response.EnsureSuccessStatusCode();
            return response.Data.CompleteUploadUrl;
        }
    }
}

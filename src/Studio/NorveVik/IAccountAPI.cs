/*
 * Declares the account operations: file upload, adding items to a wanted list from a wanted XML
 * result, login by username and password or by access token, and looking up an item id by item
 * number.
 */
using Studio.NorveVik.Models.Account;
using System.IO;
using Cysharp.Threading.Tasks;

namespace Studio.NorveVik
{
    /// <summary>
    /// Interface representing methods supported by PriviNex RESTAPI
    /// </summary>
    public interface IAccountAPI
    {
        UniTask<UploadFileResponse> UploadFileAsync(Stream stream, string filename, string type = null);
        UniTask<AddToWantedListResponse> AddItemsToWantedListAsync(string modelName, Models.Wanted.WantedXMLResult wantedXML);
        UniTask<LoginResponse> LoginAsync(string username, string password, string machineId = null);
        UniTask<LoginResponse> LoginWithLEGOAccessTokenAsync(string accessToken);

        UniTask<string> GetItemIdAsync(string itemNumber);
    }
}

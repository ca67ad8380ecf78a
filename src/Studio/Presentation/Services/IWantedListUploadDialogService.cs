/*
 * Uploads a wanted list through an interactive dialog, in the given add mode, asynchronously.
 */
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Cysharp.Threading.Tasks;

namespace Studio.Presentation.Services
{
	public interface IWantedListUploadDialogService
	{
		UniTask UploadInteractivelyAsync(WantedList wantedList, AddToWantedListMode mode);
	}
}

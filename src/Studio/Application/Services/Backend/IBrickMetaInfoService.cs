/*
 * Declares how per-item data keyed by the blItemNo string is looked up: meta info, weight, colour
 * info for a colour id, and price info. It also covers a bulk load of all meta info with progress
 * data, a loaded-versus-total count, and a static Instance with a protected setter.
 */
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;

namespace Studio.Application.Services.Backend
{
    public interface IBrickMetaInfoService
    {
	    public static IBrickMetaInfoService Instance { get; protected set; }
	    bool IsLoadingAllMetaInfo { get; }
	    BasicProgressData LoadAllMetaInfoProgressData { get; }
	    UniTask LoadAllMetaInfoAsync();
	    bool AllMetaInfoAreLoaded(out int loadedCount, out int totalCount);
	    bool IsBrickMetaInfoLoaded(string blItemNo);
	    BrickMetaInfo GetMetaInfo(string blItemNo);
	    double GetWeight(string blItemNo);
	    BrickColorInfo GetColorInfo(string blItemNo, int colorId);
	    BrickPriceInfo GetBLBrickPriceInfo(string blItemNo, int colorId);
    }
}

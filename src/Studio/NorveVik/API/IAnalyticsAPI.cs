/*
 * One awaitable call taking an event code, one argument and any number of extra strings.
 */
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Models.Analytics;

namespace Studio.NorveVik.API
{
	public interface IAnalyticsAPI
	{
		UniTask<AnalyticsAPICallOperation> RequestTrackActivityAsync(int eventCode, string arg, params string[] optionalArgs);
	}
}

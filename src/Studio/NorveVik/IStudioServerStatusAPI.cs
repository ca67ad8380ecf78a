/*
 * Two awaitable checks, each yielding true or false for server status.
 */
using Cysharp.Threading.Tasks;

namespace Studio.NorveVik
{
	public interface IStudioServerStatusAPI
	{
		UniTask<bool> IsServerOnlineAsync();
		UniTask<bool> CheckOnlineStatusAsync();
	}
}

/*
 * Zenject factory type for ConnectivityFile that passes its DiContainer to BaseFactory.
 */
using Studio.Common.Factory;

namespace Studio.Connectivity
{
	using Zenject;

	public class ConnectivityFileFactory : BaseFactory<ConnectivityFile>
	{
		public ConnectivityFileFactory(DiContainer container) : base(container)
		{
		}
	}
}

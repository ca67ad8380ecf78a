/*
 * Zenject factory type for Rail that passes its DiContainer to BaseFactory.
 */
using Studio.Common.Factory;

namespace Studio.Connectivity
{
	using Zenject;

	public class RailFactory : BaseFactory<Rail>
	{
		public RailFactory(DiContainer container) : base(container)
		{
		}
	}
}

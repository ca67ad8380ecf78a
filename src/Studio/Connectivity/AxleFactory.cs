/*
 * Zenject factory type for Axle that passes its DiContainer to BaseFactory.
 */
using Studio.Common.Factory;

namespace Studio.Connectivity
{
	using Zenject;

	public class AxleFactory : BaseFactory<Axle>
	{
		public AxleFactory(DiContainer container) : base(container)
		{
		}
	}
}

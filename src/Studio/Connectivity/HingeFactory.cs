/*
 * Zenject factory type for Hinge that passes its DiContainer to BaseFactory.
 */
using Studio.Common.Factory;

namespace Studio.Connectivity
{
	using Zenject;

	public class HingeFactory : BaseFactory<Hinge>
	{
		public HingeFactory(DiContainer container) : base(container)
		{
		}
	}
}

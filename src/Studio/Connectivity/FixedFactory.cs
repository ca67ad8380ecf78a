/*
 * Zenject factory type for Fixed that passes its DiContainer to BaseFactory.
 */
using Studio.Common.Factory;

namespace Studio.Connectivity
{
	using Zenject;

	public class FixedFactory : BaseFactory<Fixed>
	{
		public FixedFactory(DiContainer container) : base(container)
		{
		}
	}
}

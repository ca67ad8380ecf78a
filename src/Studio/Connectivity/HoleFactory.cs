/*
 * Zenject factory type for Hole that passes its DiContainer to BaseFactory.
 */
using Studio.Common.Factory;

namespace Studio.Connectivity
{
	using Zenject;

	public class HoleFactory : BaseFactory<Hole>
	{
		public HoleFactory(DiContainer container) : base(container)
		{
		}
	}
}

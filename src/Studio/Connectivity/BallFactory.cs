/*
 * Zenject factory type for Ball that passes its DiContainer to BaseFactory.
 */
using Studio.Common.Factory;

namespace Studio.Connectivity
{
	using Zenject;

	public class BallFactory : BaseFactory<Ball>
	{
		public BallFactory(DiContainer container) : base(container)
		{
		}
	}
}

/*
 * Zenject factory type for Slider that passes its DiContainer to BaseFactory.
 */
using Studio.Common.Factory;

namespace Studio.Connectivity
{
	using Zenject;

	public class SliderFactory : BaseFactory<Slider>
	{
		public SliderFactory(DiContainer container) : base(container)
		{
		}
	}
}

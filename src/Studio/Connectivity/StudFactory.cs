/*
 * Zenject factory type for Stud that passes its DiContainer to BaseFactory.
 */
using Studio.Common.Factory;

namespace Studio.Connectivity
{
	using Zenject;

	public class StudFactory : BaseFactory<Stud>
	{
		public StudFactory(DiContainer container) : base(container)
		{
		}
	}
}

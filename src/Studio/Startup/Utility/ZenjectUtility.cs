/*
 * Adds container extensions that bind a concrete type's interfaces only when the abstract type has
 * no binding yet.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Zenject;

namespace Studio.Startup.Utility
{
	public static class ZenjectUtility
	{
		[CanBeNull, SuppressMessage("ReSharper", "JetBrains.Annotations.CanBeNullAttribute")]
		public static FromBinderNonGeneric BindInterfacesToIfNotBound<TAbstract, TConcrete>(this DiContainer container)
			where TConcrete : TAbstract
		{
			// The check is on TAbstract, while the binding below registers every interface of
			// TConcrete. A caller chaining onto the result must handle null when the binding was
			// skipped.
			if (container.HasBinding<TAbstract>())
				return null;
			return container.BindInterfacesTo<TConcrete>();
		}

		[CanBeNull, SuppressMessage("ReSharper", "JetBrains.Annotations.CanBeNullAttribute")]
		public static FromBinderNonGeneric BindInterfacesAndSelfToIfNotBound<TAbstract, TConcrete>(this DiContainer container)
			where TConcrete : TAbstract
		{
			// This works the same as the method above, except that it also binds TConcrete itself.
			if (container.HasBinding<TAbstract>())
				return null;
			return container.BindInterfacesAndSelfTo<TConcrete>();
		}
	}
}

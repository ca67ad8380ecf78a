/*
 * Extension methods that begin an interface binding only when TAbstract has no binding yet, and
 * otherwise return null so callers chain the rest with ?. Only TAbstract is checked, but the
 * binding covers every interface of TConcrete.
 */
using Zenject;
using JetBrains.Annotations;

namespace Script.StudioZenject
{
public static class ZenjectUtility
{
    [CanBeNull]
    public static FromBinderNonGeneric BindInterfacesToIfNotBound<TAbstract, TConcrete>(this DiContainer container) where TConcrete : TAbstract
    {
        if (container.HasBinding<TAbstract>())
        {
            return null;
        }
        else
        {
            return container.BindInterfacesTo<TConcrete>();
        }
    }

    /// <summary>
    /// Same check as above, but the concrete type is also bound to itself.
    /// </summary>
    [CanBeNull]
    public static FromBinderNonGeneric BindInterfacesAndSelfToIfNotBound<TAbstract, TConcrete>(this DiContainer container) where TConcrete : TAbstract
    {
        if (container.HasBinding<TAbstract>())
        {
            return null;
        }
        else
        {
            return container.BindInterfacesAndSelfTo<TConcrete>();
        }
    }
}
}

// Stand-in for Zenject's ZenjectBinding: a component a scene holds to bind other components of
// the scene to its context, as the context installs.
using UnityEngine;

namespace Zenject
{
    public class ZenjectBinding : MonoBehaviour
    {
        public enum BindTypes
        {
            Self,
            AllInterfaces,
            AllInterfacesAndSelf,
            BaseType,
        }

        [SerializeField]
        public Component[] Components = new Component[0];

        [SerializeField]
        public string Identifier = string.Empty;

        [SerializeField]
        public BindTypes BindType = BindTypes.Self;

        internal void Bind(DiContainer container)
        {
            foreach (var component in Components)
            {
                if (component == null)
                {
                    continue;
                }
                var type = component.GetType();
                var id = string.IsNullOrEmpty(Identifier) ? null : Identifier;
                switch (BindType)
                {
                    case BindTypes.Self:
                        container.Bind(type).WithId(id).FromInstance(component);
                        break;
                    case BindTypes.AllInterfaces:
                        container.BindInterfacesTo(type).FromInstance(component);
                        break;
                    case BindTypes.AllInterfacesAndSelf:
                        container.BindInterfacesAndSelfTo(type).FromInstance(component);
                        break;
                    case BindTypes.BaseType:
                        container.Bind(type.BaseType).WithId(id).FromInstance(component);
                        break;
                }
            }
        }
    }
}

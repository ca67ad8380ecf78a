// Stand-in for Zenject (outside library), written from the program's calls: building and injecting engine objects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public partial class DiContainer
    {
        /// <summary>
        /// Transform the container puts new game objects under (the context's object), null for the scene root.
        /// </summary>
        public Transform DefaultParent { get; set; }

        /// <summary>A ScriptableObject is made by the engine then injected; a component needs a game object.</summary>
        private object InstantiateEngineObject(Type concreteType, List<TypeValuePair> extraArgs)
        {
            if (typeof(Component).IsAssignableFrom(concreteType))
            {
                throw new ZenjectException($"'{concreteType}' is a component: use InstantiateComponent, FromNewComponentOnNewGameObject or a prefab");
            }
            if (typeof(ScriptableObject).IsAssignableFrom(concreteType))
            {
                var instance = ScriptableObject.CreateInstance(concreteType);
                InjectExplicit(instance, extraArgs ?? new List<TypeValuePair>());
                return instance;
            }
            return null;
        }

        public GameObject InstantiatePrefab(Object prefab)
        {
            return InstantiatePrefabCore(prefab, DefaultParent, null, null, null, new List<TypeValuePair>());
        }

        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform)
        {
            return InstantiatePrefabCore(prefab, parentTransform, null, null, null, new List<TypeValuePair>());
        }

        public GameObject InstantiatePrefab(Object prefab, Vector3 position, Quaternion rotation, Transform parentTransform)
        {
            return InstantiatePrefabCore(prefab, parentTransform, position, rotation, null, new List<TypeValuePair>());
        }

        public T InstantiatePrefabForComponent<T>(Object prefab)
        {
            return (T)InstantiatePrefabForComponentExplicit(typeof(T), prefab, new List<TypeValuePair>());
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, IEnumerable<object> extraArgs)
        {
            return (T)InstantiatePrefabForComponentExplicit(typeof(T), prefab, ToArgs(extraArgs));
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform)
        {
            return (T)InstantiatePrefabForComponentExplicit(typeof(T), prefab, new List<TypeValuePair>(), parentTransform);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform, IEnumerable<object> extraArgs)
        {
            return (T)InstantiatePrefabForComponentExplicit(typeof(T), prefab, ToArgs(extraArgs), parentTransform);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Vector3 position, Quaternion rotation, Transform parentTransform)
        {
            var gameObject = InstantiatePrefabCore(prefab, parentTransform, position, rotation, typeof(T), new List<TypeValuePair>());
            // Gives null when the clone has no component of the type. The other overloads here
            // throw in that case, and so does Zenject.
            return (T)(object)gameObject.GetComponentInChildren(typeof(T), true);
        }

        public object InstantiatePrefabForComponent(Type componentType, Object prefab, Transform parentTransform, IEnumerable<object> extraArgs)
        {
            return InstantiatePrefabForComponentExplicit(componentType, prefab, ToArgs(extraArgs), parentTransform);
        }

        /// <summary>Clones the prefab, injects its scripts (the extra arguments go to the first component of the wanted type) and returns that component.</summary>
        public object InstantiatePrefabForComponentExplicit(Type componentType, Object prefab, List<TypeValuePair> extraArgs)
        {
            return InstantiatePrefabForComponentExplicit(componentType, prefab, extraArgs, DefaultParent);
        }

        private object InstantiatePrefabForComponentExplicit(Type componentType, Object prefab, List<TypeValuePair> extraArgs, Transform parentTransform)
        {
            var gameObject = InstantiatePrefabCore(prefab, parentTransform, null, null, componentType, extraArgs);
            var component = gameObject.GetComponentInChildren(componentType, true);
            if (component == null)
            {
                throw new ZenjectException($"Could not find component with type '{componentType}' on prefab '{prefab?.name}'");
            }
            return component;
        }

        /// <summary>
        /// The clone is made from the prefab while it is inactive, so its scripts get their [Inject]
        /// members before Awake/OnEnable run when it is activated.
        /// </summary>
        private GameObject InstantiatePrefabCore(Object prefab, Transform parentTransform, Vector3? position, Quaternion? rotation,
            Type argsTargetType, List<TypeValuePair> extraArgs)
        {
            if (prefab == null)
            {
                throw new ZenjectException("Null prefab given to the container");
            }
            var prefabObject = prefab is GameObject go ? go : ((Component)prefab).gameObject;
            var wasActive = prefabObject.activeSelf;
            prefabObject.SetActive(false);
            GameObject clone;
            try
            {
                clone = position.HasValue
                    ? Object.Instantiate(prefabObject, position.Value, rotation ?? Quaternion.identity, parentTransform)
                    : Object.Instantiate(prefabObject, parentTransform);
            }
            finally
            {
                prefabObject.SetActive(wasActive);
            }
            InjectGameObjectCore(clone, argsTargetType, extraArgs);
            clone.SetActive(wasActive);
            return clone;
        }

        /// <summary>Injects every script of the object and its children.</summary>
        public void InjectGameObject(GameObject gameObject)
        {
            InjectGameObjectCore(gameObject, null, new List<TypeValuePair>());
        }

        public T InjectGameObjectForComponent<T>(GameObject gameObject) where T : Component
        {
            InjectGameObjectCore(gameObject, typeof(T), new List<TypeValuePair>());
            return gameObject.GetComponentInChildren<T>(true);
        }

        private void InjectGameObjectCore(GameObject gameObject, Type argsTargetType, List<TypeValuePair> extraArgs)
        {
            var argsUsed = false;
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (behaviour == null)
                {
                    continue;
                }
                if (!argsUsed && argsTargetType != null && argsTargetType.IsInstanceOfType(behaviour))
                {
                    argsUsed = true;
                    InjectExplicit(behaviour, extraArgs);
                }
                else
                {
                    InjectExplicit(behaviour, new List<TypeValuePair>());
                }
            }
        }

        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            return (T)InstantiateComponent(typeof(T), gameObject, new List<TypeValuePair>());
        }

        public T InstantiateComponent<T>(GameObject gameObject, IEnumerable<object> extraArgs) where T : Component
        {
            return (T)InstantiateComponent(typeof(T), gameObject, ToArgs(extraArgs));
        }

        public Component InstantiateComponent(Type componentType, GameObject gameObject)
        {
            return InstantiateComponent(componentType, gameObject, new List<TypeValuePair>());
        }

        /// <summary>Adds the component with its object made inactive for the moment, injects it, then lets Awake run.</summary>
        internal Component InstantiateComponent(Type componentType, GameObject gameObject, List<TypeValuePair> extraArgs)
        {
            var wasActive = gameObject.activeSelf;
            gameObject.SetActive(false);
            Component component;
            try
            {
                component = gameObject.AddComponent(componentType);
                if (component == null)
                {
                    throw new ZenjectException($"Could not add component '{componentType}' to '{gameObject.name}'");
                }
                InjectExplicit(component, extraArgs);
            }
            finally
            {
                gameObject.SetActive(wasActive);
            }
            return component;
        }

        public T InstantiateComponentOnNewGameObject<T>() where T : Component
        {
            return InstantiateComponentOnNewGameObject<T>(typeof(T).Name);
        }

        public T InstantiateComponentOnNewGameObject<T>(string gameObjectName) where T : Component
        {
            return (T)InstantiateComponentOnNewGameObject(typeof(T), gameObjectName, new List<TypeValuePair>());
        }

        public T InstantiateComponentOnNewGameObject<T>(IEnumerable<object> extraArgs) where T : Component
        {
            return (T)InstantiateComponentOnNewGameObject(typeof(T), typeof(T).Name, ToArgs(extraArgs));
        }

        internal Component InstantiateComponentOnNewGameObject(Type componentType, string gameObjectName, List<TypeValuePair> extraArgs)
        {
            var gameObject = CreateEmptyGameObject(gameObjectName);
            return InstantiateComponent(componentType, gameObject, extraArgs);
        }

        public GameObject CreateEmptyGameObject(string name)
        {
            var gameObject = new GameObject(name);
            if (DefaultParent != null)
            {
                gameObject.transform.SetParent(DefaultParent, false);
            }
            return gameObject;
        }
    }

    public partial class FromBinder
    {
        /// <summary>The first live component of the concrete type found in the loaded scenes.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromComponentInHierarchy(bool includeInactive = true)
        {
            BindInfo.Creator = (c, t) =>
            {
                // Searches every loaded object of the type through FindObjectsOfType. Zenject
                // looks only in the hierarchy of the binding's context and of its parent contexts.
                var found = Object.FindObjectsOfType(t, includeInactive).FirstOrDefault();
                if (found == null)
                {
                    throw new ZenjectException($"Could not find component of type '{t}' in the scene hierarchy");
                }
                return found;
            };
            BindInfo.CreatorIsInstance = false;
            return this;
        }

        /// <summary>A new game object holding a new, injected component of the concrete type.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNewComponentOnNewGameObject()
        {
            var bindInfo = BindInfo;
            BindInfo.Creator = (c, t) => bindInfo.Container.InstantiateComponentOnNewGameObject(t, t.Name, bindInfo.Arguments);
            BindInfo.CreatorIsInstance = false;
            return this;
        }

        /// <summary>A new, injected component of the concrete type added to the given object.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNewComponentOn(GameObject gameObject)
        {
            var bindInfo = BindInfo;
            BindInfo.Creator = (c, t) => bindInfo.Container.InstantiateComponent(t, gameObject, bindInfo.Arguments);
            BindInfo.CreatorIsInstance = false;
            return this;
        }

        /// <summary>The component of the concrete type on a new, injected clone of the prefab.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromComponentInNewPrefab(Object prefab)
        {
            var bindInfo = BindInfo;
            BindInfo.Creator = (c, t) => bindInfo.Container.InstantiatePrefabForComponentExplicit(t, prefab, bindInfo.Arguments);
            BindInfo.CreatorIsInstance = false;
            return this;
        }
    }
}

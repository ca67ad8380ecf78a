// Stand-in for Zenject's ZenAutoInjecter: a component on a prefab that the program instantiates
// itself (Object.Instantiate, not a factory); when the copy wakes it injects every script on it and
// below it from the context of its scene, or from the project context outside a scene context.
using UnityEngine;

namespace Zenject
{
    public class ZenAutoInjecter : MonoBehaviour
    {
        public void Awake()
        {
            var sceneContext = FindObjectOfType<SceneContext>();
            var container = sceneContext != null && sceneContext.HasInstalled ? sceneContext.Container : ProjectContext.Instance.Container;
            container.InjectGameObject(gameObject);
        }
    }
}

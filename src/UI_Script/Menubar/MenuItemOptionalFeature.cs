using Studio.Application.Configuration;
using UnityEngine;
using Zenject;

namespace UI_Script.Menubar
{
    public class MenuItemOptionalFeature: MonoBehaviour
    {
        [SerializeField] private OptionalFeature _feature;
        [SerializeField, Tooltip("If true, this menu item will only be enabled in development builds or the Unity Editor.")] private bool _devBuildOnly;
        
        [Inject]
        public void Init(IFeatureFlags featureFlags)
        {
            bool isDevBuild = false;
#if UNITY_EDITOR
            isDevBuild = true;
#endif
            
            if (_devBuildOnly && !isDevBuild)
            {
                gameObject.SetActive(false);
                return;
            }
            
            gameObject.SetActive(featureFlags.GetFlag(_feature));
        }
    }
}

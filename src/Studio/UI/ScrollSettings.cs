/*
 * An asset that holds two serialized scroll speeds and returns the one for the running platform.
 * The Mac value is used in the macOS editor and player, and the Windows value everywhere else.
 */
using UnityEngine;

namespace Studio.UI
{
    public class ScrollSettings : ScriptableObject, IScrollSettings
    {
        public float ScrollSpeed
        {
            get
            {
                float scrollSpeed;
                switch (UnityEngine.Application.platform)
                {
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.OSXPlayer:
                        scrollSpeed = _scrollSpeedMac;
                        break;
                    // Every platform other than the two macOS ones falls here, including Linux and
                    // mobile.
                    default:
                        scrollSpeed = _scrollSpeedWindows;
                        break;
                }
                return scrollSpeed;
            }
        }
        
        [SerializeField] private float _scrollSpeedMac = 300;
        [SerializeField] private float _scrollSpeedWindows = 900;
    }
}

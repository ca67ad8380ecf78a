/*
 * Static counter for a snap-in blink effect. SetFlagToBlink enables the effect, and Start resets
 * the counters only while it is enabled. Each Update call adds 0.2 and, once the sum passes 1,
 * either counts one more blink or stops when the total has been reached. With a total of one, the
 * effect stops after five or six Update calls, depending on float rounding.
 */
using UnityEngine;

namespace UI_Script.Viewport
{
    public static class SnapInEffect
    {
        private const float k_BlinkSpeed = 0.2f; // Speed of blinking
        //blink options
        private static bool s_IsBlinkForSnapIn = false;
        /// <summary>
        /// True from Start until the last blink ends; Update does nothing while it is false.
        /// </summary>
        private static bool s_IsBlinkForSpanInStarted = false;
        private static int s_CurrentBlinkCount = 1;
        private const int k_TotalBlinkCount = 1;

        private static float s_Cnt = 0;

        public static void Start()
        {
            if (!s_IsBlinkForSnapIn)
            {
                return;
            }
            
            s_Cnt = 0;
            s_CurrentBlinkCount = 1;
            s_IsBlinkForSpanInStarted = true;
        }
        
        public static void SetFlagToBlink(bool bValue)
        {
            s_IsBlinkForSnapIn = bValue;
        }

        public static void Update()
        {
            if (!s_IsBlinkForSpanInStarted)
            {
                return;
            }
            
            s_Cnt += k_BlinkSpeed;

            // The counter has to pass 1 before a blink is counted.
            if (!(s_Cnt > 1))
            {
                return;
            }

            if (s_CurrentBlinkCount >= k_TotalBlinkCount)
            {
                s_IsBlinkForSpanInStarted = false;
            }
            else
            {
                ++s_CurrentBlinkCount;
            }

            // The counter resets at every completed blink, including the last.
            s_Cnt = 0;
        }
    }
}

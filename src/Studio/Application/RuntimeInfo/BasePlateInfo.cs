/*
 * Holds the base plate's current altitude and rectangle; both change only together, through
 * UpdateInfo.
 */
using UnityEngine;

namespace Studio.Application.RuntimeInfo
{
    public class BasePlateInfo
    {
        public int Altitude { get; private set; }
        public Rect Rect { get; private set; }

        public void UpdateInfo(int newAltitude, Rect newRect)
        {
            Altitude = newAltitude;
            Rect = newRect;
        }
    }
}

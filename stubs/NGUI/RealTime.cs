// Stand-in for the NGUI asset's RealTime, written from the program's calls: time that ignores the time scale.
using UnityEngine;

public class RealTime : MonoBehaviour
{
    public static float time => Time.realtimeSinceStartup;

    public static float deltaTime => Time.unscaledDeltaTime;
}

// Stand-in for the NGUI asset's NGUIDebug, written from the program's calls: on-screen debug lines, here written
// to the log.
using UnityEngine;

public class NGUIDebug : MonoBehaviour
{
    public static void Log(params object[] objs)
    {
        var text = "";
        for (var i = 0; i < objs.Length; i++) text += (i == 0 ? "" : ", ") + objs[i];
        Debug.Log(text);
    }
}

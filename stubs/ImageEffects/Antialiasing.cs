// Stand-in for Standard Assets' Antialiasing image effect (namespace UnityStandardAssets.ImageEffects):
// a camera component switched on and off through enabled; it smooths nothing, as nothing is drawn.
// (The effect's mode enums are vendored in the program, src/UnityStandardAssets.)
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Antialiasing : MonoBehaviour
    {
    }
}

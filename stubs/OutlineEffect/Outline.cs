// Stand-in for the outline effect asset's Outline (namespace cakeslice): marks the renderer on its object
// for outlining; eraseRenderer leaves it out of the outline pass. Nothing is drawn.
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour
    {
        public bool eraseRenderer;
    }
}

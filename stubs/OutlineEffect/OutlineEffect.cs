// Stand-in for the outline effect asset's OutlineEffect (namespace cakeslice): the camera component that
// draws outlines around the renderers marked with Outline. It keeps its settings and whether it is on;
// nothing is drawn.
using UnityEngine;

namespace cakeslice
{
    public class OutlineEffect : MonoBehaviour
    {
        // The one live effect (the last one woken), or null once it is destroyed.
        public static OutlineEffect Instance { get; private set; }

        public float lineThickness = 1.25f;
        public Color lineColor0 = Color.red;
        public bool cornerOutlines = false;

        public bool IsActivated { get; set; } = true;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}

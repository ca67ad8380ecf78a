/*
 * Keeps the target's height equal to its width divided by AspectRatio, recomputed on each geometry
 * change and on each explicit Update call.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Manipulators
{
    public class MaintainAspectRatioManipulator : Manipulator
    {
        public float AspectRatio { get; set; }
        public bool Enabled { get; set; } = true;

        public MaintainAspectRatioManipulator(float aspectRatio)
        {
            AspectRatio = aspectRatio;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        void OnGeometryChanged(GeometryChangedEvent evt) => Update();

        public void Update()
        {
            if (!Enabled)
            {
                return;
            }

            // Example: width 320 and ratio 1.6 give height 200; the layout change this causes runs
            // Update again but gives the same height while the width stays the same.
            target.style.height = new StyleLength(target.worldBound.width / AspectRatio);
        }
    }
}

using Unity.Mathematics;

namespace Studio.DataModel.Physics
{
    /// <summary>
    /// What is needed to take a world point to screen pixels: the world-to-clip matrix and the
    /// viewport rectangle in pixels.
    /// </summary>
    public struct ProjectionInfo
    {
        public float4x4 WorldToProjectionMatrix;
        public float2 ViewportMin;
        public float2 ViewportSize;

        /// <summary>
        /// Screen position in pixels of a world point (w = 1).
        /// </summary>
        public float2 WorldToScreen(float4 worldPos)
        {
            var clip = math.mul(WorldToProjectionMatrix, worldPos);
            var ndc = clip.xy / clip.w;
            return ViewportMin + (ndc * 0.5f + 0.5f) * ViewportSize;
        }
    }
}

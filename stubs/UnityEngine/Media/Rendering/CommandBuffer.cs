// Stand-in for the game engine (UnityEngine.Rendering): command buffers record nothing and draw
// nothing; graphics settings keep their values.
using System;

namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        public RenderTargetIdentifier(int nameID)
        {
            NameID = nameID;
            Texture = null;
        }

        public RenderTargetIdentifier(Texture tex)
        {
            NameID = 0;
            Texture = tex;
        }

        internal int NameID { get; }

        internal Texture Texture { get; }

        public static implicit operator RenderTargetIdentifier(int nameID)
        {
            return new RenderTargetIdentifier(nameID);
        }

        public static implicit operator RenderTargetIdentifier(Texture tex)
        {
            return new RenderTargetIdentifier(tex);
        }
    }

    /// <summary>
    /// Every call here is empty, and only the name is kept. In Unity the calls queue commands that
    /// run when the buffer is executed.
    /// </summary>
    public class CommandBuffer : IDisposable
    {
        public string name { get; set; }

        public int sizeInBytes => 0;

        public void Clear()
        {
        }

        public void Release()
        {
        }

        public void Dispose()
        {
        }

        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
        }

        public void SetRenderTarget(RenderTargetIdentifier rt)
        {
        }

        public void Blit(Texture source, RenderTargetIdentifier dest)
        {
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest)
        {
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat)
        {
        }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null)
        {
        }

        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1)
        {
        }

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point)
        {
        }

        public void ReleaseTemporaryRT(int nameID)
        {
        }

        public void SetGlobalFloat(string name, float value)
        {
        }

        public void SetGlobalFloat(int nameID, float value)
        {
        }

        public void SetGlobalColor(string name, Color value)
        {
        }

        public void SetGlobalTexture(string name, RenderTargetIdentifier value)
        {
        }

        public void SetGlobalVector(string name, Vector4 value)
        {
        }

        public void SetGlobalMatrix(string name, Matrix4x4 value)
        {
        }

        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj)
        {
        }

        public void EnableShaderKeyword(string keyword)
        {
        }

        public void DisableShaderKeyword(string keyword)
        {
        }
    }

    public enum TransparencySortAxisMode
    {
        Default = 0,
    }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }

        /// <summary>
        /// Returns only the global asset. In Unity a pipeline set for the quality level in
        /// QualitySettings takes precedence.
        /// </summary>
        public static RenderPipelineAsset currentRenderPipeline => renderPipelineAsset;

        public static RenderPipelineAsset defaultRenderPipeline { get; set; }

        public static bool lightsUseLinearIntensity { get; set; }

        public static bool lightsUseColorTemperature { get; set; }

        public static bool useScriptableRenderPipelineBatching { get; set; }

        public static TransparencySortMode transparencySortMode { get; set; }

        public static Vector3 transparencySortAxis { get; set; } = new Vector3(0f, 0f, 1f);
    }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }
}

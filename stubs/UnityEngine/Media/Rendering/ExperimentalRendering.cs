// Stand-in for the game engine (UnityEngine.Experimental.Rendering): texture format enums.
using System;

namespace UnityEngine.Experimental.Rendering
{
    public enum DefaultFormat
    {
        LDR = 0,
        HDR = 1,
        DepthStencil = 2,
        Shadow = 3,
        Video = 4,
    }

    [Flags]
    public enum TextureCreationFlags
    {
        None = 0,
        MipChain = 1,
        DontInitializePixels = 4,
        Crunch = 64,
        DontUploadUponCreate = 1024,
        IgnoreMipmapLimit = 2048,
    }

    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_SRGB = 8,
        R8G8B8A8_UNorm = 4,
        B8G8R8A8_SRGB = 88,
        B8G8R8A8_UNorm = 87,
        R16G16B16A16_SFloat = 48,
        R32G32B32A32_SFloat = 52,
        D24_UNorm_S8_UInt = 92,
        D32_SFloat = 93,
    }
}

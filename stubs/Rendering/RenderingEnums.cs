// Stand-in for the Unity engine: rendering enums (camera, shadows, render paths, UnityEngine.Rendering, UnityEngine.Experimental.Rendering).
using System;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
    }

    public enum RenderingPath
    {
        /// <summary>
        /// Here 0 and 1; Unity gives UsePlayerSettings -1, VertexLit 0.
        /// </summary>
        UsePlayerSettings,
        VertexLit
    }

    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2
    }

    public enum ShadowResolution
    {
        Medium,
        VeryHigh
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        On,
        ShadowsOnly
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        D16_UNorm,
        D24_UNorm_S8_UInt
    }
}

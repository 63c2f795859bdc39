// Stand-in for the Unity engine: Texture, RenderTexture, Sprite (sizes and settings only; no pixels on a GPU).
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class RenderTexture : Texture
    {
        public int antiAliasing = 1;
        public GraphicsFormat depthStencilFormat = GraphicsFormat.D24_UNorm_S8_UInt;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create() { return true; }
        public void Release() { }
    }

    public class Sprite : Object
    {
        // A blank sprite (what a missing asset becomes).
        public Sprite() { }
    }
}
